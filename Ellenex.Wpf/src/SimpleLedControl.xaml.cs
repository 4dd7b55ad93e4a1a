/*
 * A user control that owns a SimpleLed model, created in the constructor and set to YELLOW. It
 * exposes the model as a dependency property and makes the control itself its layout root's data
 * context.
 */
using System.Windows;
using System.Windows.Controls;


namespace Ellenex.Wpf
{
    /// <summary>
    /// Interaction logic for SimpleLedControl.xaml
    /// </summary>
    public partial class SimpleLedControl : UserControl
    {
        public static readonly DependencyProperty SimpleLedProperty = DependencyProperty.Register("SimpleLed", typeof(SimpleLed), typeof(SimpleLedControl), new PropertyMetadata());        
        public SimpleLed SimpleLed
        {
            get { return (SimpleLed)GetValue(SimpleLedProperty); }
            set { SetValue(SimpleLedProperty, value); }
        }

        public SimpleLedControl()
        {
            SimpleLed = new SimpleLed();
            SimpleLed.SetState(SimpleLedState.YELLOW);
            InitializeComponent();
            LayoutRoot.DataContext = this;
        }
    }
}

/*
 * A user control with one Text dependency property, which defaults to an empty string; its layout
 * root takes the control itself as data context.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ellenex.Wpf
{
    /// <summary>
    /// Interaction logic for BlinkingTextBlock.xaml
    /// </summary>
    public partial class BlinkingTextBlock : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(BlinkingTextBlock), new UIPropertyMetadata(""));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public BlinkingTextBlock()
        {
            InitializeComponent();
            // Bindings under LayoutRoot then resolve against this instance's Text.
            LayoutRoot.DataContext = this;
        }
    }
}

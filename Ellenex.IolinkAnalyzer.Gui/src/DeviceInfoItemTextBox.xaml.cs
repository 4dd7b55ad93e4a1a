/*
 * Text box control for one device info item, built the same way as the check box control: a
 * ViewModel dependency property, and a constructor that binds the XAML root to the control itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Ellenex.IolinkAnalyzer.Gui
{
    /// <summary>
    /// Interaction logic for DeviceInfoItemTextBox.xaml
    /// </summary>
    public partial class DeviceInfoItemTextBox : UserControl
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(IolinkDeviceInfoItemViewModel), typeof(DeviceInfoItemTextBox), new PropertyMetadata());


        public IolinkDeviceInfoItemViewModel ViewModel
        {
            get { return (IolinkDeviceInfoItemViewModel)GetValue(ViewModelProperty); }
            set
            {
                SetValue(ViewModelProperty, value);
            }
        }
        public DeviceInfoItemTextBox()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates LayoutRoot; done earlier, LayoutRoot
            // would still be null.
            this.LayoutRoot.DataContext = this;
        }
    }
}

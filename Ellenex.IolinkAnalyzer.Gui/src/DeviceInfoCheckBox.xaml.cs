/*
 * User control that displays one device info item through its ViewModel dependency property. The
 * constructor points the XAML root's DataContext at the control, so inner bindings read ViewModel
 * while the control's own DataContext stays inherited from its parent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Ellenex.IolinkAnalyzer.Gui
{
    public partial class DeviceInfoCheckBox : UserControl
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(IolinkDeviceInfoItemViewModel), typeof(DeviceInfoCheckBox), new PropertyMetadata());


        public IolinkDeviceInfoItemViewModel ViewModel
        {
            get { return (IolinkDeviceInfoItemViewModel)GetValue(ViewModelProperty); }
            set
            {
                SetValue(ViewModelProperty, value);
            }
        }

        public DeviceInfoCheckBox()
        {
            InitializeComponent();
            this.LayoutRoot.DataContext = this;
     
        }
    }
}

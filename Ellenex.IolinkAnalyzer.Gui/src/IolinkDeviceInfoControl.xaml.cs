/*
 * Hosts the device info panel; its ViewModel dependency property carries the
 * IolinkDeviceInfoControlViewModel whose item view models the XAML binds to, with the root
 * element's DataContext set to the control itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Ellenex.IolinkAnalyzer.Gui
{
    public partial class IolinkDeviceInfoControl : UserControl
    {

        /// <summary>
        /// No default value is given, so ViewModel stays null until a parent binds or sets it.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(IolinkDeviceInfoControlViewModel), typeof(IolinkDeviceInfoControl), new PropertyMetadata());


        public IolinkDeviceInfoControlViewModel ViewModel
        {
            get { return (IolinkDeviceInfoControlViewModel)GetValue(ViewModelProperty); }
            set
            {
                SetValue(ViewModelProperty, value);
            }
        }

        public IolinkDeviceInfoControl()
        {
            InitializeComponent();
            this.LayoutRoot.DataContext = this;
        }
    }
}

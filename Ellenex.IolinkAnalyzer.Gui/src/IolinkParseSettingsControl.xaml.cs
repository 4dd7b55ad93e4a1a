/*
 * Hosts the parser settings panel: the ViewModel dependency property carries an
 * IolinkParseSettingsViewModel, and the constructor binds the XAML root to the control so inner
 * bindings read ViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Ellenex.IolinkAnalyzer.Gui
{
    /// <summary>
    /// Interaction logic for IolinkParseSettingsControl.xaml
    /// </summary>
    public partial class IolinkParseSettingsControl : UserControl
    {
        /// <summary>
        /// Registered without metadata, so ViewModel defaults to null until set or bound.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(IolinkParseSettingsViewModel), typeof(IolinkParseSettingsControl));
        public IolinkParseSettingsViewModel ViewModel
        {
            get { return (IolinkParseSettingsViewModel)GetValue(ViewModelProperty); }
            set
            {
                SetValue(ViewModelProperty, value);
            }
        }

        public IolinkParseSettingsControl()
        {
            InitializeComponent();
            this.LayoutRoot.DataContext = this;
        }
    }
}

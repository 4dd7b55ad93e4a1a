/*
 * List control for event view models. EventList is a dependency property holding an observable
 * collection, so adding or removing events updates the XAML list, and the root element's
 * DataContext is the control itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using Ellenex.Iolink;

namespace Ellenex.IolinkAnalyzer.Gui
{
    public partial class EventListView : UserControl
    {
        public static readonly DependencyProperty EventListProperty = DependencyProperty.Register("EventList", typeof(ObservableCollection<IolinkEventViewModel>), typeof(EventListView), new PropertyMetadata());

        public ObservableCollection<IolinkEventViewModel> EventList
        {
            get { return (ObservableCollection<IolinkEventViewModel>)GetValue(EventListProperty); }
            set
            {
                SetValue(EventListProperty, value);
            }
        }

        public EventListView()
        {
            // Set through SetValue on each instance before InitializeComponent, so every view owns
            // a separate list and the XAML bindings find it non-null when they load.
            EventList = new ObservableCollection<IolinkEventViewModel>();
            InitializeComponent();
            this.LayoutRoot.DataContext = this;
        }

    }

}

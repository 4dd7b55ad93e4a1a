/*
 * List control for frame view models, bound through FramesList, a batching collection that the
 * control creates itself before the XAML loads. The root element's DataContext is the control, and
 * the list's selection event is hooked once the XAML has built listView.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Ellenex.Misc;
using System.Timers;

namespace Ellenex.IolinkAnalyzer.Gui
{
    public partial class FramesListView : UserControl
    {

        public static readonly DependencyProperty FramesListProperty = DependencyProperty.Register("FramesList", typeof(BatchingObservableIntervalUpdateCollection<FrameViewModel>), typeof(FramesListView), new PropertyMetadata());

        public BatchingObservableIntervalUpdateCollection<FrameViewModel> FramesList
        {
            get { return (BatchingObservableIntervalUpdateCollection<FrameViewModel>)GetValue(FramesListProperty); }
            set
            {
                SetValue(FramesListProperty, value);
            }
        }

        public FramesListView()
        {
            FramesList = new BatchingObservableIntervalUpdateCollection<FrameViewModel>();
            InitializeComponent();
            // Must come after InitializeComponent, which creates listView; earlier, listView would
            // be null.
            listView.SelectionChanged += selectionChangedHandler;
            this.LayoutRoot.DataContext = this;
        }

        private void selectionChangedHandler(Object sender, SelectionChangedEventArgs e)
        {
        }

    }

}

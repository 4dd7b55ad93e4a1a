/*
 * Code-behind for a WPF view that keeps an IolinkParserStatistics object in a dependency property
 * and binds its layout to the view itself, so the XAML reaches the counters through Statistics.
 */
using System.Windows;
using Ellenex.Iolink;

namespace Ellenex.IolinkAnalyzer.Gui
{
    public partial class IolinkStatisticsView
    {
        public static readonly DependencyProperty StatisticsProperty = DependencyProperty.Register(
            "Statistics",
            typeof (IolinkParserStatistics),
            typeof (IolinkStatisticsView),
            new PropertyMetadata());

        public IolinkStatisticsView()
        {
            // Starts with an empty statistics object, so bindings see zero values until a caller
            // assigns another one.
            Statistics = new IolinkParserStatistics();
            InitializeComponent();
            LayoutRoot.DataContext = this;
        }

        public IolinkParserStatistics Statistics
        {
            get => (IolinkParserStatistics) GetValue(StatisticsProperty);
            set => SetValue(StatisticsProperty, value);
        }
    }
}

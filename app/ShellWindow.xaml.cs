/*
 * Main window code-behind: it copies the content region's active view into its own ContentRegion
 * control and retitles itself on each application change event. Its Home button navigates back to
 * the dashboard.
 */
using System.Windows;
using Pegasus.Client.Core.Infrastructure;
using Prism.Events;
using Prism.Regions;
using static Pegasus.Client.Core.Infrastructure.Events;

namespace Pegasus.Client.App
{
    /// <summary>
    /// The main window: shows the active view of "ContentRegion" and the name of the application
    /// screen shown.
    /// </summary>
    public partial class ShellWindow : Window
    {
        private readonly IRegionManager _regionManager;

        public ShellWindow(IRegionManager regionManager, IEventAggregator eventAggregator)
        {
            InitializeComponent();
            _regionManager = regionManager;
            var region = regionManager.Regions["ContentRegion"];
            // Both handlers go through Dispatcher.Invoke because the events may be raised off the
            // UI thread; Invoke blocks the raiser until the update is done.
            region.ActiveViewChanged += (s, e) => Dispatcher.Invoke(() => ContentRegion.Content = region.ActiveView);
            eventAggregator.GetEvent<ApplicationChangeEvent>().Subscribe(name =>
                Dispatcher.Invoke(() => Title = "Pegasus - " + (name == ApplicationViewName.MethodsView ? "Chemometric methods" : name.ToString())));
        }

        private void Home_OnClick(object sender, RoutedEventArgs e)
        {
            _regionManager.RequestNavigate("ContentRegion", "PegasusDashboardView");
        }
    }
}

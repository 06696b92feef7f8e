/*
 * Code-behind of the dashboard view; its DataContext is set by the container registration in App.
 */
using System.Windows.Controls;

namespace Pegasus.Client.App
{
    public partial class DashboardView : UserControl
    {
        public DashboardView()
        {
            InitializeComponent();
        }
    }
}

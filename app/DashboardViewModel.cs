/*
 * Backs the dashboard's two buttons, each of which navigates the content region: one to the
 * chemometric setup screen, the other to the chemometric run screen with the stored
 * "ChemometricMethod" measurements attached as a navigation parameter.
 */
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Client.Modules.AppBase;
using Pegasus.Client.Modules.ChemometricMethod;
using Prism.Commands;
using Prism.Regions;

namespace Pegasus.Client.App
{
    /// <summary>
    /// The start screen: opens the chemometric methods, or the stored chemometric measurements.
    /// </summary>
    public class DashboardViewModel
    {
        public DashboardViewModel(IRegionManager regionManager, IDataEngineClient dataEngineClient)
        {
            MethodsCommand = new DelegateCommand(() => regionManager.RequestNavigate("ContentRegion", nameof(ChemometricSetupView)));
            // The measurements are fetched each time the command runs. The presence of this
            // parameter makes the run screen create its history processor instead of its measure
            // processor.
            HistoryCommand = new DelegateCommand(() => regionManager.RequestNavigate("ContentRegion", nameof(ChemometricRunView), new NavigationParameters
            {
                { ViewModelBase<ChemometricSpectralData>.HistoryMeasurementsParameter, dataEngineClient.GetMeasurements("ChemometricMethod") }
            }));
        }

        public DelegateCommand MethodsCommand { get; }

        public DelegateCommand HistoryCommand { get; }
    }
}

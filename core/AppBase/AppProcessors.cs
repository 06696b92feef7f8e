/*
 * Processors do the work of an application's run screen for its view model. The view model creates
 * one on navigation, hands itself over through SetupViewModel, then forwards OnNavigatedTo,
 * OnNavigatedFrom and its blank and sample commands. The measure processor listens for completed
 * measurements only between those two navigation calls. It saves each measurement through the data
 * engine and adds the rows that the derived class builds. The history processor instead turns the
 * stored measurements passed with the navigation into rows once. Rows are added on the UI thread
 * through Extensions.RunOnUI.
 */
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Pegasus.Client.Core.CommonUI.Header;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Messaging;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Modules.AppBase
{
    /// <summary>
    /// What a run screen's view model asks of its application's processor.
    /// </summary>
    public interface IAppProcessor
    {
        void SetupViewModel<T1>(ViewModelBase<T1> viewModel);
        void OnNavigatedTo(NavigationContext navigationContext);
        void OnNavigatedFrom(NavigationContext navigationContext);
        bool SendBlankMeasureCommand();
        bool SendSampleMeasureCommand();
    }

    /// <summary>
    /// The clients and the view model that every processor of an application works with. It
    /// measures nothing: the send commands answer false.
    /// </summary>
    public abstract class AppProcessorBase<T, TViewModel> : IAppProcessor where TViewModel : ViewModelBase<T>
    {
        protected AppProcessorBase(IMeasureEngineClient measureEngineClient,
                                   IRegionManager regionManager,
                                   IEventAggregator eventAggregator,
                                   IDialogService dialogService,
                                   IDataEngineClient dataEngineClient,
                                   ISignatureEngineClient signatureEngineClient)
        {
            MeasureEngineClient = measureEngineClient;
            RegionManager = regionManager;
            EventAggregator = eventAggregator;
            DialogService = dialogService;
            DataEngineClient = dataEngineClient;
            SignatureEngineClient = signatureEngineClient;
        }

        protected IMeasureEngineClient MeasureEngineClient { get; }
        protected IRegionManager RegionManager { get; }
        protected IEventAggregator EventAggregator { get; }
        protected IDialogService DialogService { get; }
        protected IDataEngineClient DataEngineClient { get; }
        protected ISignatureEngineClient SignatureEngineClient { get; }

        public TViewModel ViewModel { get; private set; }

        protected HeaderViewModel HeaderViewModel => ViewModel.HeaderViewModel;

        public virtual void SetupViewModel<T1>(ViewModelBase<T1> viewModel)
        {
            // The as-cast leaves ViewModel null when the view model is not a TViewModel, and
            // reading HeaderViewModel then throws a NullReferenceException.
            ViewModel = viewModel as TViewModel;
        }

        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public virtual bool SendBlankMeasureCommand()
        {
            return false;
        }

        public virtual bool SendSampleMeasureCommand()
        {
            return false;
        }
    }

    /// <summary>
    /// Takes measurements for an application: while its screen is shown, each finished measurement
    /// is tagged with the application's type names, saved through the data server and added to the
    /// screen's rows.
    /// </summary>
    public abstract class AppMeasureProcessorBase<T, TViewModel> : AppProcessorBase<T, TViewModel> where TViewModel : ViewModelBase<T>
    {
        private SubscriptionToken _measurementToken;

        protected AppMeasureProcessorBase(IMeasureEngineClient measureEngineClient,
                                          IRegionManager regionManager,
                                          IEventAggregator eventAggregator,
                                          IDialogService dialogService,
                                          IDataEngineClient dataEngineClient,
                                          ISignatureEngineClient signatureEngineClient)
            : base(measureEngineClient, regionManager, eventAggregator, dialogService, dataEngineClient, signatureEngineClient)
        {
        }

        /// <summary>
        /// Resolved through the service locator on every read, so it gives the configuration at
        /// that moment and needs Composition.Start to have run.
        /// </summary>
        protected InstrumentConfiguration ConfigurationData => ServiceLocator.Current.GetInstance<IInstrumentConfigClient>().GetConfiguration();

        /// <summary>
        /// The quant results of the measurement being converted, by component name.
        /// </summary>
        protected IDictionary<string, object> QuantResults { get; private set; }

        /// <summary>
        /// Set by an accepted blank and cleared only when a MeasurementCompletedEvent arrives.
        /// </summary>
        public bool IsMeasurementRunning { get; private set; }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Only the latest token is kept, so each OnNavigatedTo must be followed by
            // OnNavigatedFrom before the next one for the unsubscribe to match.
            _measurementToken = EventAggregator.GetEvent<MeasurementCompletedEvent>().Subscribe(OnMeasurementCompleted);
        }

        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            EventAggregator.GetEvent<MeasurementCompletedEvent>().Unsubscribe(_measurementToken);
        }

        /// <summary>
        /// A blank is started only while no measurement is running.
        /// </summary>
        public override bool SendBlankMeasureCommand()
        {
            if (IsMeasurementRunning)
            {
                return false;
            }

            // Returns true to report that the blank was accepted; a second request before a
            // measurement completes gets false.
            IsMeasurementRunning = true;
            return true;
        }

        protected abstract List<T> GetSpectralDataList(MeasurementTO measurementTo);

        private void OnMeasurementCompleted(MeasurementTO measurementTo)
        {
            IsMeasurementRunning = false;
            // Tagged before saving, so the saved record carries the screen's application types.
            measurementTo.ApplicationMajorType = ViewModel.ApplicationMajorType;
            measurementTo.ApplicationType = ViewModel.ApplicationType;
            DataEngineClient.SaveMeasurement(measurementTo);

            // QuantResults is set before GetSpectralDataList runs, so the derived class can read
            // this measurement's results while building its rows.
            QuantResults = measurementTo.QuantResults;
            var rows = GetSpectralDataList(measurementTo);
            // Rows are built on the event's thread; only the collection change and the sample-name
            // step run on the UI thread, since both feed bound properties.
            Extensions.RunOnUI(() =>
            {
                // Only samples advance the header's next sample name, so "Sample 3" becomes
                // "Sample 4" after a sample and stays after a blank.
                if (measurementTo.IsSample)
                {
                    HeaderViewModel.AdvanceSampleName();
                }
                ViewModel.Rows.AddRange(rows);
            });
        }
    }

    /// <summary>
    /// Shows stored measurements of an application, as they came with the navigation.
    /// </summary>
    public abstract class AppHistoryProcessorBase<T, TViewModel> : AppProcessorBase<T, TViewModel> where TViewModel : ViewModelBase<T>
    {
        protected AppHistoryProcessorBase(IMeasureEngineClient measureEngineClient,
                                          IRegionManager regionManager,
                                          IEventAggregator eventAggregator,
                                          IDialogService dialogService,
                                          IDataEngineClient dataEngineClient,
                                          ISignatureEngineClient signatureEngineClient)
            : base(measureEngineClient, regionManager, eventAggregator, dialogService, dataEngineClient, signatureEngineClient)
        {
        }

        public List<MeasurementTO> MeasurementTOs { get; private set; } = new List<MeasurementTO>();

        /// <summary>
        /// The row of the first sample, or null when the history has none.
        /// </summary>
        public T FirstSampleSpectralData { get; private set; }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A missing parameter leaves measurementTos null, which becomes an empty list, so the
            // screen opens with no rows.
            navigationContext.Parameters.TryGetValue(ViewModelBase<T>.HistoryMeasurementsParameter, out List<MeasurementTO> measurementTos);
            MeasurementTOs = measurementTos ?? new List<MeasurementTO>();

            var rows = GetSpectralDataList();
            // Rows are taken to line up with MeasurementTOs by index. With [blank, sample,
            // sample], FindIndex gives 1 and the second row is taken. With no sample it gives -1,
            // for which ElementAtOrDefault returns default(T).
            FirstSampleSpectralData = rows.ElementAtOrDefault(MeasurementTOs.FindIndex(m => m.IsSample));
            Extensions.RunOnUI(() => ViewModel.Rows.AddRange(rows));
            // Called right after the rows are handed to RunOnUI, with the full list of stored
            // measurements.
            ViewModel.UpdateExperimentWithHistoryData(MeasurementTOs);
        }

        protected abstract List<T> GetSpectralDataList();
    }
}

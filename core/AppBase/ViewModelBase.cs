/*
 * Base view model of an application's run screen. Its constructor needs Composition.Start to have
 * run, since it reads GlobalSettings and ServiceLocator.Current to build the logger and the
 * header. The blank and measure commands only forward to the processor, which exists from the
 * first navigation to the screen; before that they do nothing. Leaving the screen tells the
 * processor first and then lets the derived class reset.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CommonServiceLocator;
using Microsoft.Extensions.Logging;
using Pegasus.Client.Core.CommonUI.Header;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Infrastructure.Services;
using Pegasus.Client.Core.Messaging;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Modules.AppBase
{
    /// <summary>
    /// The view model of an application's run screen: its rows, header and measure commands. On
    /// navigation it creates the application's processor by name from its namespace and
    /// ApplicationType: "{ApplicationType}HistoryProcessor" when the navigation carries history
    /// measurements, else "{ApplicationType}MeasureProcessor".
    /// </summary>
    public abstract class ViewModelBase<T> : BindableBase, INavigationAware, IConfirmNavigationRequest
    {
        /// <summary>
        /// The navigation parameter that carries the stored measurements to show as history.
        /// </summary>
        public const string HistoryMeasurementsParameter = "HistoryMeasurements";

        protected ViewModelBase(IMeasureEngineClient measureEngineClient,
                                IRegionManager regionManager,
                                IEventAggregator eventAggregator,
                                IDialogService dialogService,
                                IDataEngineClient dataEngineClient)
        {
            MeasureEngineClient = measureEngineClient;
            RegionManager = regionManager;
            EventAggregator = eventAggregator;
            DialogService = dialogService;
            DataEngineClient = dataEngineClient;
            // The logger category comes from the runtime type, so each derived view model logs
            // under its own name.
            Logger = GlobalSettings.LoggerFactory.CreateLogger(GetType());
            HeaderViewModel = new HeaderViewModel(regionManager,
                                                  GlobalSettings.SecurityService,
                                                  eventAggregator,
                                                  ServiceLocator.Current.GetInstance<IFileDialogService>(),
                                                  ServiceLocator.Current.GetInstance<IDispatcherService>(),
                                                  ServiceLocator.Current.GetInstance<IInstrumentConfigClient>());
            // The null-conditional calls make both commands do nothing until OnNavigatedTo has
            // created a processor, and the returned bool is dropped.
            BlankCommand = new DelegateCommand(() => AppProcessor?.SendBlankMeasureCommand());
            MeasureCommand = new DelegateCommand(() => AppProcessor?.SendSampleMeasureCommand());
        }

        public IMeasureEngineClient MeasureEngineClient { get; }
        public IRegionManager RegionManager { get; }
        public IEventAggregator EventAggregator { get; }
        public IDialogService DialogService { get; }
        public IDataEngineClient DataEngineClient { get; }

        public string ApplicationMajorType { get; protected set; }
        public string ApplicationType { get; protected set; }

        public IAppProcessor AppProcessor { get; private set; }

        public ILogger Logger { get; }

        public ObservableCollection<T> Rows { get; } = new ObservableCollection<T>();

        public HeaderViewModel HeaderViewModel { get; }

        public DelegateCommand BlankCommand { get; }
        public DelegateCommand MeasureCommand { get; }

        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Only the key's presence counts, not its value: a navigation carrying the parameter
            // with a null list still gets the history processor, which then shows an empty list.
            var kind = navigationContext.Parameters.ContainsKey(HistoryMeasurementsParameter) ? "HistoryProcessor" : "MeasureProcessor";
            // The type is searched in the view model's own assembly and namespace, and the true
            // argument makes a missing processor throw instead of returning null. For example,
            // with ApplicationType "X" in namespace N and no history parameter, the lookup is
            // "N.XMeasureProcessor".
            var processorType = GetType().Assembly.GetType($"{GetType().Namespace}.{ApplicationType}{kind}", true);
            // Activator.CreateInstance needs a public parameterless constructor on the processor
            // type; a fresh processor is made on every navigation to the screen.
            AppProcessor = (IAppProcessor)Activator.CreateInstance(processorType);
            // SetupViewModel must come before OnNavigatedTo, because the processors read ViewModel
            // and its header while handling the navigation.
            AppProcessor.SetupViewModel(this);
            AppProcessor.OnNavigatedTo(navigationContext);
        }

        public virtual bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning false tells Prism not to reuse this instance for a new navigation request.
            return false;
        }

        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // The processor is told first, so a measure processor unsubscribes from completed
            // measurements before the derived class resets the screen.
            AppProcessor?.OnNavigatedFrom(navigationContext);
            ResetWhenExit();
        }

        public virtual void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            // Leaving is never refused here; a derived class can override this to decide.
            continuationCallback(true);
        }

        /// <summary>
        /// Sets the screen up for the stored measurements that the history processor has loaded.
        /// </summary>
        public virtual void UpdateExperimentWithHistoryData(List<MeasurementTO> measurementTos)
        {
        }

        /// <summary>
        /// Clears what the screen built up, when it is left.
        /// </summary>
        protected virtual void ResetWhenExit()
        {
        }
    }
}

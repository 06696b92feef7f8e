/*
 * View model for a chemometric run. It holds the method chosen during navigation and the names of
 * that method's quantification components, building on ViewModelBase. OnNavigatedTo takes the
 * method from the "SelectedMethod" parameter before base navigation runs. History updates fill in
 * the component names from the first sample's stored method parameters on the UI thread, and
 * leaving the view clears those names.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.ViewObjects;
using Prism.Regions;
using System;
using Prism.Events;
using Prism.Services.Dialogs;
using Microsoft.Extensions.Logging;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Client.Modules.AppBase;

namespace Pegasus.Client.Modules.ChemometricMethod
{
    public class ChemometricRunViewModel : ViewModelBase<ChemometricSpectralData>
    {
        private ObservableCollection<string> _quantComponentList;
        private ChemometricMethodData _selectedMethod;

        public ChemometricRunViewModel(IMeasureEngineClient measureEngineClient,
            IRegionManager regionManager,
            IEventAggregator eventAggregator,
            IDialogService dialogService,
            IDataEngineClient dataEngineClient) : base(measureEngineClient, regionManager, eventAggregator, dialogService, dataEngineClient)
        {
            ApplicationMajorType = "Chemometrics";
            ApplicationType = "ChemometricMethod";
        }

        public ObservableCollection<string> QuantComponentList
        {
            // The collection is created on first read, so the getter never returns null; the
            // setter raises change notification through SetProperty.
            get => _quantComponentList ?? (_quantComponentList = new ObservableCollection<string>());
            set => SetProperty(ref _quantComponentList, value);
        }

        public ChemometricMethodData SelectedMethod
        {
            get => _selectedMethod;
            set => SetProperty(ref _selectedMethod, value);
        }

        public override void UpdateExperimentWithHistoryData(List<MeasurementTO> measurementTos)
        {
            // Only a history processor for this data type and view model can supply the first
            // sample; any other processor is logged and ignored.
            if (AppProcessor is not AppHistoryProcessorBase<ChemometricSpectralData, ChemometricRunViewModel> chemometricMethodAppProcessorBase)
            {
                Logger.LogError("Can not convert app processor to customs history processor.");
                return;
            }

            if (chemometricMethodAppProcessorBase.FirstSampleSpectralData == null)
            {
                return;
            }

            // The names are added through RunOnUI, which marshals the update onto the UI thread.
            Extensions.RunOnUI(() =>
            {
                PopulateQuantComponentNames(chemometricMethodAppProcessorBase.FirstSampleSpectralData);
            });
        }

        public override void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            // Navigating away is always allowed.
            continuationCallback(true);
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A missing or null parameter keeps the current SelectedMethod and goes on to base
            // navigation. An object that is not ChemometricMethodData, or a method without Method
            // info, is logged, and base navigation is skipped.
            if (navigationContext.Parameters.TryGetValue("SelectedMethod", out object selectedMethod) &&
                selectedMethod != null)
            {
                SelectedMethod = selectedMethod as ChemometricMethodData;
                if (SelectedMethod?.Method == null)
                {
                    Logger.LogError("The selected method does not contains any info");
                    return;
                }
            }

            base.OnNavigatedTo(navigationContext);
        }

        protected override void ResetWhenExit()
        {
            //clear the quant component list
            QuantComponentList?.Clear();
        }

        /// <summary>
        /// Appends each component name from the sample's method parameters without clearing the
        /// list first; a null anywhere in that chain adds nothing.
        /// </summary>
        private void PopulateQuantComponentNames(ChemometricSpectralData spectralData)
        {
            if (spectralData?.MethodParametersInfo?.QuantComponentList == null)
            {
                return;
            }

            foreach (var quantComponent in spectralData.MethodParametersInfo.QuantComponentList)
            {
                QuantComponentList.Add(quantComponent.ComponentName);
            }
        }
    }
}

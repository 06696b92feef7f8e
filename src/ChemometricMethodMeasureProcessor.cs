/*
 * Starts chemometric blank and sample measurements and turns each returned measurement into
 * spectral data that carries rounded quantification results. SetupViewModel has to run first,
 * because SelectedMethod reads the method from the run view model captured there. The measure
 * commands send the location, the pathlength choice and either the method's wavelengths or the
 * whole method to the measure engine. GetSpectralDataList maps the result and, for samples, fills
 * in quant values in the order of the method's component list. OnNavigatedTo copies the component
 * names and the method name into the run view model and the header.
 */
using CommonServiceLocator;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.ViewObjects;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using System.Collections.Generic;
using System.Linq;
using Pegasus.Client.Modules.AppBase;
using Pegasus.Common.Contracts.DataEngine;
using DataStorage.SharedObjects;
using Pegasus.Common.Contracts.Instrument.TransferObjects;

namespace Pegasus.Client.Modules.ChemometricMethod
{
    internal class ChemometricMethodMeasureProcessor : AppMeasureProcessorBase<ChemometricSpectralData, ChemometricRunViewModel>
    {
        private ChemometricRunViewModel _chemometricRunViewModel;
        protected ChemometricRunViewModel ChemometricRunViewModel
        {
            get => _chemometricRunViewModel;
            set => _chemometricRunViewModel = value;
        }

        /// <summary>
        /// Reads through to the captured run view model, so it reflects whichever method that view
        /// model holds at the time.
        /// </summary>
        protected ChemometricMethodData SelectedMethod => ChemometricRunViewModel.SelectedMethod;

        public ChemometricMethodMeasureProcessor()
            : this(
                ServiceLocator.Current.GetInstance<IMeasureEngineClient>(),
                ServiceLocator.Current.GetInstance<IRegionManager>(),
                ServiceLocator.Current.GetInstance<IEventAggregator>(),
                ServiceLocator.Current.GetInstance<IDialogService>(),
                ServiceLocator.Current.GetInstance<IDataEngineClient>(),
                ServiceLocator.Current.GetInstance<ISignatureEngineClient>()
            )
        {
        }

        public ChemometricMethodMeasureProcessor(
            IMeasureEngineClient measureEngineClient,
            IRegionManager regionManager,
            IEventAggregator eventAggregator,
            IDialogService dialogService,
            IDataEngineClient dataEngineClient,
            ISignatureEngineClient signatureEngineClient
        ) : base(
            measureEngineClient,
            regionManager,
            eventAggregator,
            dialogService,
            dataEngineClient,
            signatureEngineClient
        )
        {
        }

        public override void SetupViewModel<T1>(ViewModelBase<T1> viewModel)
        {
            base.SetupViewModel(viewModel);

            // The run view model is captured only once, so later calls keep the first one. The
            // cast yields null when ViewModel is not a ChemometricRunViewModel, and a later call
            // can then try again.
            if (ChemometricRunViewModel is {})
            {
                return;
            }

            ChemometricRunViewModel = ViewModel as ChemometricRunViewModel;
        }

        /// <summary>
        /// The blank measurement is sent only when the base check passes. The pathlength choice and
        /// the method's start and end wavelengths are cast to int before sending.
        /// </summary>
        public override bool SendBlankMeasureCommand()
        {
            if (!base.SendBlankMeasureCommand())
            {
                return false;
            }
                MeasureEngineClient.StartChemometricBlankMeasurement(
                    HeaderViewModel.Location,
                    (int)ConfigurationData.PathlengthChoice,
                    (int)SelectedMethod.Method.MeasurementStartWavelength,
                    (int)SelectedMethod.Method.MeasurementEndWavelength);
                return true;
        }

        /// <summary>
        /// Unlike the blank command, no base check runs here; the sample is started with the next
        /// sample name and the full method, and the result is always true.
        /// </summary>
        public override bool SendSampleMeasureCommand()
        {
                MeasureEngineClient.StartChemometricSampleMeasurement(
                    HeaderViewModel.Location,
                    (int)ConfigurationData.PathlengthChoice,
                    HeaderViewModel.NextSampleName,
                    SelectedMethod.Method);
                return true;
        }

        /// <summary>
        /// Wraps the single measurement in a one-item list. Only sample measurements get quant
        /// values, which are read from the base QuantResults cast to a Dictionary.
        /// </summary>
        protected override List<ChemometricSpectralData> GetSpectralDataList(MeasurementTO measurementTo)
        {
            var spectralDataList = new List<ChemometricSpectralData>
            {
                measurementTo.ToChemometricSpectralData()
            };

            //use measured single channel data and compute the quant result values
            var measuredSpectralValue = spectralDataList.First();
            if (measuredSpectralValue.IsSample)
            {
                //calculate qunat value for sample
                measuredSpectralValue.QuantResultValues = GetQuantValueList((Dictionary<string, object>)QuantResults, measuredSpectralValue);
            }

            return spectralDataList;
        }

        /// <summary>
        /// Builds one entry per component of the selected method, in list order. An entry is the
        /// value rounded to the component's DecimalPoints, or its text when the unboxing cast or
        /// the rounding throws. For example, results {"A": 1.23456} with components A (2 decimals)
        /// and B give [1.23, 0.0]. A null dictionary gives an empty list.
        /// </summary>
        private List<object> GetQuantValueList(IReadOnlyDictionary<string, object> quantResults, ChemometricSpectralData chemometricSpectralData)
        {
            var result = new List<object>();

            if (quantResults == null)
            {
                return result;
            }

            foreach (var componentInfo in SelectedMethod.Method.QuantComponentList)
            {
                if (quantResults.ContainsKey(componentInfo.ComponentName))
                {
                    try
                    {
                        result.Add(
                            System.Math.Round((double)quantResults[componentInfo.ComponentName], componentInfo.DecimalPoints));
                    }
                    catch
                    {
                        // A value that cannot be rounded is kept as its text so the row still has
                        // an entry; a null value stays null.
                        result.Add(quantResults[componentInfo.ComponentName]?.ToString());
                    }
                }
                else
                {
                    // A component missing from the results gets 0.0, so positions still line up
                    // with the method's component list.
                    result.Add(0.0);
                }
            }

            return result;
        }

        /// <summary>
        /// Base navigation runs first; nothing is added when no method is selected. Names are
        /// appended rather than replaced, so they build up until ResetWhenExit clears the list.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            if (SelectedMethod is null)
            {
                return;
            }

            ChemometricRunViewModel.QuantComponentList.AddRange(SelectedMethod?.Method.QuantComponentList.Select(x => x.ComponentName).ToList());
            HeaderViewModel.ExperimentName = SelectedMethod?.Method.MethodName;
        }
    }

}

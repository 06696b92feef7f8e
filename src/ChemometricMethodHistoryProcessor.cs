/*
 * Turns measurements read back from history into chemometric spectral data for the run view model,
 * building on AppHistoryProcessorBase. The parameterless constructor resolves the measure, region,
 * event, dialog, data and signature services through the service locator. It forwards them to the
 * injecting constructor, which passes them unchanged to the base class.
 */
using System.Collections.Generic;
using System.Linq;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.ViewObjects;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using CommonServiceLocator;
using Pegasus.Client.Modules.AppBase;

namespace Pegasus.Client.Modules.ChemometricMethod
{
    /// <summary>
    /// Class for converting history read-in data
    /// </summary>
    internal class ChemometricMethodHistoryProcessor : AppHistoryProcessorBase<ChemometricSpectralData, ChemometricRunViewModel>
    {
        public ChemometricMethodHistoryProcessor()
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

        public ChemometricMethodHistoryProcessor(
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


        /// <summary>
        /// Converts each entry of MeasurementTOs with ToChemometricSpectralData and keeps their
        /// order, so the list has one item per stored measurement.
        /// </summary>
        protected override List<ChemometricSpectralData> GetSpectralDataList()
        {
            return MeasurementTOs
                .Select(measurementTo => measurementTo.ToChemometricSpectralData())
                .ToList();
        }

    }
}

using System.Collections.Generic;
using DataStorage.SharedObjects;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Prism.Events;

namespace Pegasus.Client.Core.Messaging
{
    /// <summary>
    /// The client of the data server, which stores the chemometric methods, their quant files and
    /// the measurements.
    /// </summary>
    public interface IDataEngineClient
    {
        /// <summary>
        /// Asks for the stored methods; the answer comes as an <see cref="IChemometricMethodQueryEvent"/>
        /// through the event aggregator.
        /// </summary>
        void QueryChemometricMethods();

        /// <summary>
        /// Stores the method under its MethodGroupDataId with the given quant file bytes, or a copy
        /// of Method.QuantFileFullPath, then publishes the new list.
        /// </summary>
        void AddOrUpdateChemometricMethod(ChemometricMethodData data, byte[] quantFileBytes = null);

        void DeleteChemometricMethod(ChemometricMethodData data);

        /// <summary>
        /// The path of the stored copy of the method's quant file.
        /// </summary>
        string GetChemometricFile(ChemometricMethodData data);

        void SaveMeasurement(MeasurementTO measurement);

        List<MeasurementTO> GetMeasurements(string applicationType);

        bool IsServiceRunning();
    }

    /// <summary>
    /// The client of the measure engine; each finished measurement comes back as a
    /// <see cref="MeasurementCompletedEvent"/>.
    /// </summary>
    public interface IMeasureEngineClient
    {
        void StartChemometricBlankMeasurement(string location, int pathlength, int startWavelength, int endWavelength);

        void StartChemometricSampleMeasurement(string location, int pathlength, string sampleName, ChemometricMethodParametersInfo method);
    }

    /// <summary>
    /// The client of the instrument's configuration.
    /// </summary>
    public interface IInstrumentConfigClient
    {
        InstrumentConfiguration GetConfiguration();
    }

    /// <summary>
    /// The client of the signature engine; the chemometric screens call none of its members.
    /// </summary>
    public interface ISignatureEngineClient
    {
    }

    public enum PathlengthChoice
    {
        Auto = 0,
        OneMillimetre = 1,
        TenMillimetres = 10
    }

    public class InstrumentConfiguration
    {
        public string Location { get; set; }
        public PathlengthChoice PathlengthChoice { get; set; }
    }

    public interface IChemometricMethodQueryEvent
    {
        List<ChemometricMethodData> Methods { get; }
    }

    public class ChemometricMethodQueryEvent : IChemometricMethodQueryEvent
    {
        public ChemometricMethodQueryEvent(List<ChemometricMethodData> methods)
        {
            Methods = methods;
        }

        public List<ChemometricMethodData> Methods { get; }
    }

    /// <summary>
    /// Published by the measure engine when a measurement has finished.
    /// </summary>
    public class MeasurementCompletedEvent : PubSubEvent<MeasurementTO>
    {
    }
}

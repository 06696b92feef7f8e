using System;
using System.Collections.Generic;
using DataStorage.SharedObjects;

namespace Pegasus.Common.Contracts.Instrument.TransferObjects
{
    /// <summary>
    /// A finished measurement as the instrument reports it and the data server stores it.
    /// </summary>
    public class MeasurementTO
    {
        public Guid MeasurementId { get; set; }
        public DateTime MeasurementTime { get; set; }
        public bool IsSample { get; set; }
        public string SampleName { get; set; }
        public string ApplicationMajorType { get; set; }
        public string ApplicationType { get; set; }
        public ChemometricMethodParametersInfo MethodParametersInfo { get; set; }

        /// <summary>
        /// The quant result of each component, by component name; empty for a blank.
        /// </summary>
        public Dictionary<string, object> QuantResults { get; set; } = new Dictionary<string, object>();
    }
}

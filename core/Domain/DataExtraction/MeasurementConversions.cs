using System.Collections.Generic;
using System.Linq;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Common.Contracts.Instrument.TransferObjects;

namespace Pegasus.Client.Core.Domain.DataExtraction
{
    public static class MeasurementConversions
    {
        /// <summary>
        /// Makes a run-screen row of a measurement; its stored quant results become the values, in
        /// the order of the method's components. A blank has none.
        /// </summary>
        public static ChemometricSpectralData ToChemometricSpectralData(this MeasurementTO measurementTo)
        {
            var components = measurementTo.MethodParametersInfo?.QuantComponentList;
            var results = measurementTo.QuantResults;
            return new ChemometricSpectralData
            {
                IsSample = measurementTo.IsSample,
                SampleName = measurementTo.SampleName,
                MethodParametersInfo = measurementTo.MethodParametersInfo,
                QuantResultValues = measurementTo.IsSample && components != null && results != null
                    ? components.Select(c => results.TryGetValue(c.ComponentName, out var value) ? value : null).ToList()
                    : new List<object>()
            };
        }
    }
}

using System.Collections.Generic;
using DataStorage.SharedObjects;

namespace Pegasus.Client.Core.ViewObjects
{
    /// <summary>
    /// One row of the chemometric run screen: a blank or a sample with its component values.
    /// </summary>
    public class ChemometricSpectralData
    {
        public bool IsSample { get; set; }
        public string SampleName { get; set; }
        public ChemometricMethodParametersInfo MethodParametersInfo { get; set; }

        /// <summary>
        /// One value per component of the method, in the order of its QuantComponentList.
        /// </summary>
        public List<object> QuantResultValues { get; set; } = new List<object>();
    }
}

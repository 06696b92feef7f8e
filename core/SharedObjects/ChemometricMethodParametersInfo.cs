using System;
using System.Collections.Generic;

namespace DataStorage.SharedObjects
{
    /// <summary>
    /// The stored settings of a chemometric method: its quant file, measurement range, wavelength
    /// options and components.
    /// </summary>
    public class ChemometricMethodParametersInfo
    {
        public Guid MethodGroupDataId { get; set; }
        public string MethodName { get; set; }
        public string MethodDescription { get; set; }
        public string QuantFileFullPath { get; set; }
        public string QuantFileName { get; set; }
        public double MeasurementStartWavelength { get; set; }
        public double MeasurementEndWavelength { get; set; }
        public bool AutoPathlength { get; set; }
        public double AnalyticalWavelength { get; set; }
        public bool AnalyticalWavelengthChecked { get; set; }
        public List<ComponentInfo> QuantComponentList { get; set; }
    }

    /// <summary>
    /// One component that the quant file calibrates, with its display settings.
    /// </summary>
    public class ComponentInfo
    {
        public string ComponentName { get; set; }
        public string Units { get; set; }
        public int DecimalPoints { get; set; }
        public bool SelectedForLcDisplay { get; set; }
    }
}

using System;
using System.Collections.Generic;
using DataStorage.SharedObjects;

namespace Pegasus.Common.Contracts.DataEngine
{
    /// <summary>
    /// A chemometric method as the data server stores it: its settings with author, creation date
    /// and tags.
    /// </summary>
    public class ChemometricMethodData
    {
        public ChemometricMethodParametersInfo Method { get; set; }
        public string Author { get; set; }
        public DateTime CreationDate { get; set; }
        public List<string> Tags { get; set; }
    }
}

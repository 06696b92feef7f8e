// Stand-in for the instrument (its measure engine and configuration), which is a device: makes a
// spectrum for each sample and computes the method's quant results from it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DataStorage.SharedObjects;
using Pegasus.Client.Core.Messaging;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Prism.Events;

namespace Pegasus.Client.StandIns
{
    /// <summary>
    /// Answers each measurement after a short delay with a <see cref="MeasurementCompletedEvent"/>
    /// published from a worker thread. A sample's spectrum is a sum of Gaussian bands that depends
    /// only on the sample name; component i of n gets the absorbance integrated over the i-th of n
    /// equal parts of the method's range, times the pathlength factor.
    /// </summary>
    public class InstrumentStandIn : IMeasureEngineClient, IInstrumentConfigClient
    {
        private const int MeasurementDelayMilliseconds = 200;
        private readonly IEventAggregator _eventAggregator;
        private readonly string _location;
        private readonly PathlengthChoice _pathlength;

        public InstrumentStandIn(IEventAggregator eventAggregator, string location, PathlengthChoice pathlength)
        {
            _eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            _location = location;
            _pathlength = pathlength;
        }

        public InstrumentConfiguration GetConfiguration()
        {
            return new InstrumentConfiguration { Location = _location, PathlengthChoice = _pathlength };
        }

        public void StartChemometricBlankMeasurement(string location, int pathlength, int startWavelength, int endWavelength)
        {
            Complete(new MeasurementTO { IsSample = false, SampleName = "Blank", MeasurementTime = DateTime.Now });
        }

        public void StartChemometricSampleMeasurement(string location, int pathlength, string sampleName, ChemometricMethodParametersInfo method)
        {
            var measurement = new MeasurementTO { IsSample = true, SampleName = sampleName, MethodParametersInfo = method, MeasurementTime = DateTime.Now };
            var components = method?.QuantComponentList ?? new List<ComponentInfo>();
            if (components.Count > 0)
            {
                var start = Math.Min(method.MeasurementStartWavelength, method.MeasurementEndWavelength);
                var spectrum = MakeSpectrum(sampleName ?? string.Empty, start, Math.Max(method.MeasurementStartWavelength, method.MeasurementEndWavelength));
                var factor = pathlength == (int)PathlengthChoice.OneMillimetre ? 10.0 : 1.0;
                for (var i = 0; i < components.Count; i++)
                {
                    // The part of the range that belongs to component i: points from i*n/count up to (i+1)*n/count.
                    var from = i * spectrum.Length / components.Count;
                    var to = Math.Max(from + 1, (i + 1) * spectrum.Length / components.Count);
                    measurement.QuantResults[components[i].ComponentName ?? string.Empty] = spectrum.Skip(from).Take(to - from).Sum() * factor;
                }
            }
            Complete(measurement);
        }

        private void Complete(MeasurementTO measurement)
        {
            Task.Run(async () =>
            {
                await Task.Delay(MeasurementDelayMilliseconds);
                _eventAggregator.GetEvent<MeasurementCompletedEvent>().Publish(measurement);
            });
        }

        /// <summary>The absorbance at 1 nm steps from start to end, from three bands seeded by the name.</summary>
        private static double[] MakeSpectrum(string sampleName, double start, double end)
        {
            var random = new Random(StableHash(sampleName));
            var span = end - start;
            var bands = Enumerable.Range(0, 3)
                .Select(_ => (Centre: start + random.NextDouble() * span, Width: 5 + random.NextDouble() * (span / 4 + 5), Height: 0.05 + random.NextDouble() * 1.5))
                .ToList();
            return Enumerable.Range(0, (int)Math.Floor(span) + 1)
                .Select(k => bands.Sum(b => b.Height * Math.Exp(-Math.Pow((start + k - b.Centre) / b.Width, 2) / 2)))
                .ToArray();
        }

        /// <summary>FNV-1a over the name's characters; the same in every process, unlike string.GetHashCode.</summary>
        private static int StableHash(string text)
        {
            unchecked
            {
                var hash = 2166136261u;
                foreach (var c in text)
                {
                    hash = (hash ^ c) * 16777619u;
                }
                return (int)hash;
            }
        }
    }
}

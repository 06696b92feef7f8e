// Stand-in for the data server, which is a separate program: keeps the methods, their quant files
// and the measurements in a local folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NServiceKit.Text;
using Pegasus.Client.Core.Messaging;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Prism.Events;

namespace Pegasus.Client.StandIns
{
    /// <summary>
    /// Keeps each method as {dataFolder}/methods/{id}.method with its quant file copy {id}.qnt, and
    /// each measurement as a file in {dataFolder}/measurements. Method lists are published from a
    /// worker thread, in the order they were asked for, as the server's answers arrive.
    /// </summary>
    public class DataEngineStandIn : IDataEngineClient
    {
        private readonly object _gate = new object();
        private readonly string _dataFolder;
        private readonly IEventAggregator _eventAggregator;
        private Task _answers = Task.CompletedTask;

        public DataEngineStandIn(string dataFolder, IEventAggregator eventAggregator)
        {
            _dataFolder = Path.GetFullPath(dataFolder ?? throw new ArgumentNullException(nameof(dataFolder)));
            _eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
        }

        private string MethodsFolder => Directory.CreateDirectory(Path.Combine(_dataFolder, "methods")).FullName;

        private string MeasurementsFolder => Directory.CreateDirectory(Path.Combine(_dataFolder, "measurements")).FullName;

        public void QueryChemometricMethods()
        {
            // Answers go out one after another in the order asked, so the last list published is
            // the store as it now is.
            lock (_gate)
            {
                _answers = _answers.ContinueWith(_ =>
                {
                    List<ChemometricMethodData> methods;
                    lock (_gate)
                    {
                        methods = Directory.GetFiles(MethodsFolder, "*.method")
                            .Select(file => TryRead<ChemometricMethodData>(file))
                            .Where(m => m?.Method != null)
                            .OrderBy(m => m.Method.MethodName, StringComparer.OrdinalIgnoreCase)
                            .ToList();
                    }
                    _eventAggregator.GetEvent<PubSubEvent<IChemometricMethodQueryEvent>>().Publish(new ChemometricMethodQueryEvent(methods));
                }, TaskScheduler.Default);
            }
        }

        public void AddOrUpdateChemometricMethod(ChemometricMethodData data, byte[] quantFileBytes = null)
        {
            var copy = GetChemometricFile(data);
            lock (_gate)
            {
                File.WriteAllText(Path.ChangeExtension(copy, ".method"), TypeSerializer.SerializeToString(data));
                var source = data.Method.QuantFileFullPath;
                if (quantFileBytes != null)
                {
                    File.WriteAllBytes(copy, quantFileBytes);
                }
                else if (File.Exists(source) && !string.Equals(Path.GetFullPath(source), copy, StringComparison.OrdinalIgnoreCase))
                {
                    File.Copy(source, copy, true);
                }
            }
            QueryChemometricMethods();
        }

        public void DeleteChemometricMethod(ChemometricMethodData data)
        {
            var copy = GetChemometricFile(data);
            lock (_gate)
            {
                File.Delete(Path.ChangeExtension(copy, ".method"));
                File.Delete(copy);
            }
            QueryChemometricMethods();
        }

        public string GetChemometricFile(ChemometricMethodData data)
        {
            var id = data?.Method?.MethodGroupDataId ?? throw new ArgumentNullException(nameof(data));
            return Path.Combine(MethodsFolder, id.ToString("D") + ".qnt");
        }

        public void SaveMeasurement(MeasurementTO measurement)
        {
            if (measurement == null)
            {
                throw new ArgumentNullException(nameof(measurement));
            }
            if (measurement.MeasurementId == Guid.Empty)
            {
                measurement.MeasurementId = Guid.NewGuid();
            }
            if (measurement.MeasurementTime == default(DateTime))
            {
                measurement.MeasurementTime = DateTime.Now;
            }
            var name = measurement.MeasurementTime.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture) + "_" + measurement.MeasurementId.ToString("N") + ".measurement";
            lock (_gate)
            {
                File.WriteAllText(Path.Combine(MeasurementsFolder, name), TypeSerializer.SerializeToString(measurement));
            }
        }

        public List<MeasurementTO> GetMeasurements(string applicationType)
        {
            List<MeasurementTO> measurements;
            lock (_gate)
            {
                measurements = Directory.GetFiles(MeasurementsFolder, "*.measurement")
                    .OrderBy(file => file, StringComparer.Ordinal)
                    .Select(file => TryRead<MeasurementTO>(file))
                    .Where(m => m != null && string.Equals(m.ApplicationType, applicationType, StringComparison.Ordinal))
                    .OrderBy(m => m.MeasurementTime)
                    .ToList();
            }
            foreach (var measurement in measurements.Where(m => m.QuantResults != null))
            {
                // The text format brings numbers back as strings; the history rows show numbers.
                foreach (var key in measurement.QuantResults.Keys.ToList())
                {
                    if (measurement.QuantResults[key] is string text && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                    {
                        measurement.QuantResults[key] = number;
                    }
                }
            }
            return measurements;
        }

        public bool IsServiceRunning()
        {
            try
            {
                Directory.CreateDirectory(_dataFolder);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Reads one stored file; an unreadable one is skipped, as a server skips a bad record.</summary>
        private static T TryRead<T>(string file) where T : class
        {
            try
            {
                return TypeSerializer.DeserializeFromString<T>(File.ReadAllText(file));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

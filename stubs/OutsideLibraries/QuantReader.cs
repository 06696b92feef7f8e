// Stand-in for the quant-file reader (not served here): the members this client calls, written from its callers.
// The maker's binary format is not known, so this reads a plain UTF-8 text format of its own:
//
//   quant method file 1                      first non-comment line, required
//   type: UV                                 method type; "UV" gives a UVQuantParamObject   (required)
//   name: Protein mix                        method name                                    (required)
//   description: UV multi-component quant    method type description
//   calibrated: true                         true or false, reported as written             (required)
//   lastupdate: 2026-11-30T10:15:00          invariant or round-trip date and time
//   revision: 3                              whole number
//   range: 220 340                           measurement start and end wavelength, in nm    (required)
//   component: Protein | mg/mL | 2           name | unit | decimal digits, one line each
//
// One "key: value" per line; keys are case-insensitive; blank lines and lines starting with # are
// ignored; numbers use the invariant culture. An unknown or repeated key, a missing required key or
// a value that cannot be read adds a line to the error list, and the reader then returns null.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using QuantFileFormat;
using QuantInterfaces;

namespace QuantInterfaces
{
    /// <summary>Parameters of a quant method as read from its file.</summary>
    public interface IQuantParameters
    {
    }
}

namespace QuantFileFormat
{
    public class QuantGeneralInfo
    {
        public string MethodName { get; set; }
        public string MethodTypeDescription { get; set; }
        public bool MethodCalibrated { get; set; }
        public DateTime DateLastUpdate { get; set; }
        public long RevisionNumber { get; set; }
    }

    /// <summary>One component the method reports.</summary>
    public class MeasurementAnswers
    {
        public string NameStr { get; set; }
        public string UnitStr { get; set; }
        public int DecimalDigits { get; set; }
    }

    /// <summary>A quant method of a type other than UV.</summary>
    public class QuantParamObject : IQuantParameters
    {
        public string MethodType { get; set; }
        public QuantGeneralInfo QuantGeneral { get; set; } = new QuantGeneralInfo();
        public double StartWavelength { get; set; }
        public double EndWavelength { get; set; }
        public List<MeasurementAnswers> Components { get; set; } = new List<MeasurementAnswers>();
    }

    /// <summary>A UV quant method.</summary>
    public class UVQuantParamObject : QuantParamObject
    {
    }
}

namespace Quant
{
    /// <summary>Reads quant method files in the text format described at the top of this file.</summary>
    public class TQAnalystMethod
    {
        private const string Header = "quant method file 1";
        private static readonly string[] Keys = { "type", "name", "description", "calibrated", "lastupdate", "revision", "range", "component" };

        /// <summary>The method in the file, or null with the problems in errorList (never null itself).</summary>
        public IQuantParameters ReadTQMethod(string path, out List<string> errorList)
        {
            var errors = errorList = new List<string>();
            string[] lines;
            try
            {
                lines = File.ReadAllLines(path, Encoding.UTF8);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                errors.Add(e.Message);
                return null;
            }

            var general = new QuantGeneralInfo { MethodTypeDescription = string.Empty };
            var components = new List<MeasurementAnswers>();
            var seen = new HashSet<string>();
            string type = null;
            double start = 0, end = 0;
            var headerSeen = false;
            for (var i = 0; i < lines.Length; i++)
            {
                var line = lines[i].Trim();
                var at = "line " + (i + 1) + ": ";
                void Fail(string problem) => errors.Add(at + problem);
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }
                if (!headerSeen)
                {
                    if (!string.Equals(line, Header, StringComparison.OrdinalIgnoreCase))
                    {
                        Fail("not a quant method file");
                        return null;
                    }
                    headerSeen = true;
                    continue;
                }
                var colon = line.IndexOf(':');
                if (colon < 0)
                {
                    Fail("expected 'key: value'");
                    continue;
                }
                var key = line.Substring(0, colon).Trim().ToLowerInvariant();
                var value = line.Substring(colon + 1).Trim();
                var known = Array.IndexOf(Keys, key) >= 0;
                if (!known || (key != "component" && !seen.Add(key)))
                {
                    Fail(!known ? "unknown key '" + key + "'" : "'" + key + "' given twice");
                    continue;
                }
                var inv = CultureInfo.InvariantCulture;
                var ok = true;
                switch (key)
                {
                    case "type":
                        type = value;
                        break;
                    case "name":
                        general.MethodName = value;
                        break;
                    case "description":
                        general.MethodTypeDescription = value;
                        break;
                    case "calibrated":
                        ok = bool.TryParse(value, out var calibrated);
                        general.MethodCalibrated = calibrated;
                        break;
                    case "lastupdate":
                        ok = DateTime.TryParse(value, inv, DateTimeStyles.RoundtripKind, out var date);
                        general.DateLastUpdate = date;
                        break;
                    case "revision":
                        ok = long.TryParse(value, NumberStyles.Integer, inv, out var revision);
                        general.RevisionNumber = revision;
                        break;
                    case "range":
                        var ends = value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                        ok = ends.Length == 2 && double.TryParse(ends[0], NumberStyles.Float, inv, out start) && double.TryParse(ends[1], NumberStyles.Float, inv, out end);
                        break;
                    case "component":
                        var parts = value.Split('|');
                        var digits = 0;
                        ok = parts.Length == 3 && parts[0].Trim().Length > 0 && int.TryParse(parts[2].Trim(), NumberStyles.Integer, inv, out digits);
                        if (ok)
                        {
                            components.Add(new MeasurementAnswers { NameStr = parts[0].Trim(), UnitStr = parts[1].Trim(), DecimalDigits = digits });
                        }
                        break;
                }
                if (!ok)
                {
                    Fail("cannot read " + key + " '" + value + "'");
                }
            }
            if (!headerSeen)
            {
                errors.Add("not a quant method file");
                return null;
            }
            foreach (var required in new[] { "type", "name", "calibrated", "range" })
            {
                if (!seen.Contains(required))
                {
                    errors.Add("missing '" + required + "'");
                }
            }
            if (errors.Count > 0)
            {
                return null;
            }
            var result = string.Equals(type, "UV", StringComparison.OrdinalIgnoreCase) ? new UVQuantParamObject() : new QuantParamObject();
            result.MethodType = type;
            result.QuantGeneral = general;
            result.StartWavelength = start;
            result.EndWavelength = end;
            result.Components = components;
            return result;
        }

        /// <summary>Gives the measurement range of parameters this reader returned.</summary>
        public void TQMeasurementRange(IQuantParameters parameters, ref double start, ref double end)
        {
            var method = AsParamObject(parameters);
            start = method.StartWavelength;
            end = method.EndWavelength;
        }

        /// <summary>Gives a copy of the component list of parameters this reader returned.</summary>
        public void SaveMeasureAnswers(IQuantParameters parameters, ref List<MeasurementAnswers> answers)
        {
            answers = new List<MeasurementAnswers>(AsParamObject(parameters).Components);
        }

        private static QuantParamObject AsParamObject(IQuantParameters parameters) =>
            (parameters ?? throw new ArgumentNullException(nameof(parameters))) as QuantParamObject
            ?? throw new ArgumentException("Parameters were not read by this reader.", nameof(parameters));
    }
}

/*
 * Mutable record of a single measurement for PDF output. It holds device identity, GPS position,
 * date and time, temperature, methane value, gas peaks, per-gas statuses and a list of data
 * points. The static constructor builds lookup tables from GasInfoAttribute names to GasStatus and
 * GasTypeDetected values, and the string conversion helpers use these tables. The Add methods
 * return the same instance so calls can be chained. GetGasStatusIcon maps a status to a bitmap
 * resource.
 */
using IRwin.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace IRwin.Tools.Pdf.Data
{
    public sealed class DataDescription
    {
        /// <summary>
        /// Unlike the string properties below, this starts as null rather than string.Empty.
        /// </summary>
        private string fncTestInfo;
        private double temperature;
        private double ch4Value;

        /// <summary>
        /// Filled once in the static constructor and only read afterwards. Dictionary.Add throws on
        /// duplicate attribute names, so two enum members sharing a name would make type
        /// initialization fail.
        /// </summary>
        private static readonly Dictionary<string, GasStatus> NameToGasStatus;
        private static readonly Dictionary<string, GasTypeDetected> NameToGasTypeDetected;

        public string Name { get; set; } = string.Empty;
        public string Sn { get; set; } = string.Empty;
        public string Version { get; set; } = string.Empty;
        public string LastFncTest { get; set; } = string.Empty;
        public string GCCalibration { get; set; } = string.Empty;

        public string FncTestInfo
        {
            get => fncTestInfo;
            set => fncTestInfo = ValidationUtil.RequireNonNull(value, nameof(FncTestInfo));
        }

        /// <summary>
        /// Gps latitude
        /// </summary>
        public double Latitude { get; set; }

        /// <summary>
        /// Gps longitude
        /// </summary>
        public double Longitude { get; set; }

        /// <summary>
        /// Gps altitude
        /// </summary>
        public double Altitude { get; set; }

        public string Date { get; set; } = string.Empty;
        public string Time { get; set; } = string.Empty;

        public double Temperature
        {
            get => temperature;
            set => temperature = value;
        }

        public double Ch4Value
        {
            get => ch4Value;
            set => ch4Value = value;
        }

        public int Ch4Peak { get; set; }

        public int C2H6Peak { get; set; }

        public int C3H8Peak { get; set; }

        public string PumpSpeeds { get; set; } = string.Empty;

        public GasTypeDetected GasType { get; set; }



        public bool Aborted { get; set; }

        public GasStatus Ch4Status { get; set; }
        public GasStatus C2H6Status { get; set; }
        public GasStatus C3H8Status { get; set; }

        /// <summary>
        /// Starts as NaN so an unset ratio differs from 0. NaN never equals itself, so test it with
        /// float.IsNaN.
        /// </summary>
        public float SnO2Ratio { get; set; } = float.NaN;

        /// <summary>
        /// Get-only, so this same list is the one AddDataPoint appends to.
        /// </summary>
        public List<double> Data { get; } = new List<double>();

        static DataDescription()
        {
            NameToGasStatus = new Dictionary<string, GasStatus>();
            NameToGasTypeDetected = new Dictionary<string, GasTypeDetected>();

            // Each member's GasInfoAttribute name becomes the lookup key, and the reverse
            // direction is FromDetectedEnum.
            foreach (GasStatus val in Enum.GetValues(typeof(GasStatus)))
            {
                string key = val.GetAttribute<GasInfoAttribute>().Name;
                NameToGasStatus.Add(key, val);
            }

            foreach (GasTypeDetected val in Enum.GetValues(typeof(GasTypeDetected)))
            {
                string key = val.GetAttribute<GasInfoAttribute>().Name;
                NameToGasTypeDetected.Add(key, val);
            }
        }

        /// <summary>
        /// The string is converted through FromStatusString, so an unknown name sets the enum's
        /// default value instead of throwing.
        /// </summary>
        public DataDescription AddCh4Status(string ch4Status)
        {
            Ch4Status = FromStatusString(ch4Status);
            return this;
        }

        public DataDescription AddC2H6Status(string c2H6Status)
        {
            C2H6Status = FromStatusString(c2H6Status);
            return this;
        }

        public DataDescription AddC3H8Status(string c3H8Status)
        {
            C3H8Status = FromStatusString(c3H8Status);
            return this;
        }

        public DataDescription AddDataPoint(double point)
        {
            Data.Add(point);
            return this;
        }

        /// <summary>
        /// An unknown name returns default(GasStatus), the value 0, because TryGetValue leaves gs
        /// at its default. A null name throws ArgumentNullException.
        /// </summary>
        public static GasStatus FromStatusString(string gasStatus)
        {
            NameToGasStatus.TryGetValue(gasStatus, out GasStatus gs);
            return gs;
        }

        public static GasTypeDetected FromDetectedString(string gasTypeDetected)
        {
            // Same fallback as FromStatusString: an unknown name yields the enum's default value.
            NameToGasTypeDetected.TryGetValue(gasTypeDetected, out var gtd);
            return gtd;
        }

        public static string FromDetectedEnum(GasTypeDetected gasTypeDetected)
        {
            return gasTypeDetected.GetAttribute<GasInfoAttribute>().Name;
        }

        /// <summary>
        /// NotAnalyzed and Aborted share one icon. Any other value, including one cast from an
        /// unlisted number, throws ArgumentException.
        /// </summary>
        public static Bitmap GetGasStatusIcon(GasStatus status)
        {
            switch (status)
            {
                case GasStatus.Found:
                    return Resources.gc_gas_found;
                case GasStatus.NotFound:
                    return Resources.gc_gas_not_found;
                case GasStatus.Uncertain:
                    return Resources.gc_uncertain;
                case GasStatus.NotAnalyzed:
                case GasStatus.Aborted:
                    return Resources.gc_aborted;
                default:
                    throw new ArgumentException("Unimplemented for GasStatus(" + Enum.GetName(typeof(GasStatus), status) + ")");
            }
        }
    }
}

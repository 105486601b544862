/*
 * Holds the metadata and per-gas readings of one function test, for building a report. The
 * constructor seeds an empty air list, an empty gas list and an unbounded (−∞, +∞) interval for
 * each phase and every GasType value, so later lookups find an entry. The test mode fixes
 * Frequency, the points per time unit that turns point counts and indexes into times. Title text
 * decides whether readings are read as 10 ppm or as LEL values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IRwin.Tools.Pdf.Data
{
    public sealed class FunctionTestDescription
    {
        public string Name { get; set; } = string.Empty;

        public string Sn { get; set; } = string.Empty;

        public string Version { get; set; } = string.Empty;

        public string Date { get; set; } = string.Empty;

        public string Title { get; set; } = string.Empty;

        public string Time { get; set; } = string.Empty;

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Altitude { get; set; }

        public double Temperature { get; set; }

        /// <summary>
        /// Set once in the constructor from the mode; it picks Frequency and MarkAtPpm.
        /// </summary>
        public TestMode Mode { get; }

        /// <summary>
        /// Points per time unit: 3 for AboveGround, Ex and BarHole, 1 for Tox, and 0 for any other
        /// mode.
        /// </summary>
        public int Frequency { get; }

        /// <summary>
        /// Only AboveGround sets this, to 10; every other mode leaves it null.
        /// </summary>
        public int? MarkAtPpm { get; }

        /// <summary>
        /// Keyed by every GasType value from the constructor onward; each list keeps its readings
        /// in the order they were added.
        /// </summary>
        private readonly Dictionary<GasType, List<double>> airPoints = new Dictionary<GasType, List<double>>();

        private readonly Dictionary<GasType, List<double>> gasPoints = new Dictionary<GasType, List<double>>();

        /// <summary>
        /// Each tuple is (from, to). The default is (−∞, +∞) until SetAirInterval or SetGasInterval
        /// replaces it.
        /// </summary>
        private readonly Dictionary<GasType, Tuple<double, double>> airIntervals = new Dictionary<GasType, Tuple<double, double>>();

        private readonly Dictionary<GasType, Tuple<double, double>> gasIntervals = new Dictionary<GasType, Tuple<double, double>>();

        public FunctionTestDescription(TestMode mode)
        {
            this.Mode = mode;

            foreach (GasType gasType in Enum.GetValues(typeof(GasType)))
            {
                this.airPoints.Add(gasType, new List<double>());
                this.gasPoints.Add(gasType, new List<double>());
                this.airIntervals.Add(gasType, Tuple.Create(double.NegativeInfinity, double.PositiveInfinity));
                this.gasIntervals.Add(gasType, Tuple.Create(double.NegativeInfinity, double.PositiveInfinity));
            }

            switch (mode)
            {
                case TestMode.AboveGround:
                    this.Frequency = 3;
                    this.MarkAtPpm = 10;
                    break;
                case TestMode.Ex:
                    this.Frequency = 3;
                    break;
                case TestMode.Tox:
                    this.Frequency = 1;
                    break;
                case TestMode.BarHole:
                    this.Frequency = 3;
                    break;
            }
        }

        public void AddAirPoint(double value, GasType type)
        {
            this.airPoints.GetValue(type).Add(value);
        }

        public void AddGasPoint(double value, GasType type)
        {
            this.gasPoints.GetValue(type).Add(value);
        }

        public void SetAirInterval(double from, double to, GasType gasType)
        {
            this.airIntervals[gasType] = Tuple.Create(from, to);
        }

        public void SetGasInterval(double from, double to, GasType gasType)
        {
            this.gasIntervals[gasType] = Tuple.Create(from, to);
        }

        public Tuple<double, double> GetAirInterval(GasType gasType)
        {
            return this.airIntervals.GetValue(gasType);
        }

        public Tuple<double, double> GetGasInterval(GasType gasType)
        {
            return this.gasIntervals.GetValue(gasType);
        }

        /// <summary>
        /// Skip(0) hands out a LINQ sequence over the stored list rather than the list itself.
        /// </summary>
        public IEnumerable<double> GetAirPoints(GasType type)
        {
            return this.airPoints.GetValue(type).Skip(0);
        }

        public IEnumerable<double> GetGasPoints(GasType type)
        {
            return this.gasPoints.GetValue(type).Skip(0);
        }

        /// <summary>
        /// Searches the Ch4 gas readings only, whatever gas is wanted, and returns the first index
        /// whose value is strictly greater, or -1. For readings [1, 4, 9] and value 4 it returns 2.
        /// </summary>
        public int GetGasValueReachIndex(double value)
        {
            return this.gasPoints.GetValue(GasType.Ch4).FindIndex(d => d.CompareTo(value) > 0);
        }

        /// <summary>
        /// The gas type only bounds the index check. The time is (index + 1) / Frequency, so index
        /// 5 at Frequency 3 gives 2.0.
        /// </summary>
        public double GetGasTimeAt(int index, GasType gasType)
        {
            ValidationUtil.RequireBetween(index, 0.0, this.gasPoints.GetValue(gasType).Count - 1, "Index out of range");
            return (index + 1.0) / this.Frequency;
        }

        public bool IsAboveGroundTenPpm()
        {
            if (this.Mode == TestMode.AboveGround)
                return this.Title.Contains("10 ppm");
            return false;
        }

        public bool IsLelUnit()
        {
            if (this.Mode == TestMode.Ex)
                return this.Title.Contains("2.5%") || this.Title.Contains("2.2%");
            return false;
        }

        /// <summary>
        /// Scales by twice the percentage named in the title. With "2.5%", 2.5 gives 100·2.5/5 =
        /// 50; with "2.2%", 2.2 gives 100·2.2/4.4 = 50. Any other title gives 0.
        /// </summary>
        public int ToLelPercentage(double value)
        {
            if (this.Title.Contains("2.5%"))
                return (int)Math.Round(100.0 * value / 5.0, 0);
            if (this.Title.Contains("2.2%"))
                return (int)Math.Round(100.0 * value / 4.4, 0);
            return 0;
        }

        /// <summary>
        /// Point count divided by Frequency, so 9 points at Frequency 3 give 3.0.
        /// </summary>
        public double GetGasDuration(GasType gasType)
        {
            return this.GetGasPoints(gasType).Count() * 1.0 / this.Frequency;
        }

        public double GetAirDuration(GasType gasType)
        {
            return this.GetAirPoints(gasType).Count() * 1.0 / this.Frequency;
        }
    }
}

/*
 * Covers the survey map: reading surveys, route segments, point filters and the filter settings.
 * MapSamples writes a survey CSV and makes single data points a given number of metres north of
 * 59.3, 18.1. MapTests reads such CSVs through Measurements' classifier and ParseFormat, as the
 * map does, and splits points with MapModel's segments and speed filter. It also runs the distance
 * and difference strategies on lists of points. The last two tests cover the GasRange converter
 * and the filter dialog, which writes to the shared SettingsModel.Default and has it restored
 * afterwards. Each MapTests instance writes into a temp folder of its own, deleted on Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using IRwin.Model.Measurement;
using IRwin.Models;
using IRwin.ViewModel;
using Xunit;
using static IRwin.Model.Measurement.DataPointProducer;

namespace IRwin.Tests
{
    /// <summary>
    /// Survey samples: a CSV as the map opens it, and single data points.
    /// </summary>
    internal static class MapSamples
    {
        /// <summary>
        /// Metres per degree of latitude, used to place points: 10 metres north adds 10 / 111195,
        /// about 0.00009 degrees.
        /// </summary>
        private const double MetresPerDegree = 111195;

        /// <summary>
        /// Writes a survey CSV (';'-separated) into folder: three rows naming the instrument (none
        /// without a serial), the column titles, then one row per reading. A null metre offset is
        /// a reading without a fix.
        /// </summary>
        internal static string WriteCsv(string folder, string serial, params (double? north, string ch4, string unit, string mode)[] readings)
        {
            var lines = serial == null ? new List<string>() : new List<string> { "Instrument;S-100", "S/N:;" + serial, "Software version:;1.2.3" };
            lines.Add("Date;Time;GPS Status;Sat.;Lat;Long;Alt;Mode;CH4;;CO2 %;O2 %;H2S PPM;CO PPM;C2H6-comp %;CH4 PPM");
            var start = new DateTime(2021, 3, 4, 14, 5, 0);
            for (int i = 0; i < readings.Length; i++)
            {
                var (north, ch4, unit, mode) = readings[i];
                // A fix writes its status, 7 satellites, the latitude in round-trip form and 18.1;
                // no fix writes its status, 0 and a dash for each coordinate.
                string position = north.HasValue ? FormattableString.Invariant($"{Properties.Resources.gps_fix3d};7;{59.3 + north.Value / MetresPerDegree:R};18.1") : Properties.Resources.gps_nofix + ";0;-;-";
                // Columns in order: the date and time i seconds after the start, and the four
                // position cells. Then altitude 20, the mode, and CH4 with its unit in the
                // untitled column after it. Then fixed values for the other gases, and the CH4
                // text again under CH4 PPM. Invariant formatting keeps the decimal point in every
                // culture.
                lines.Add(FormattableString.Invariant($"{start.AddSeconds(i):yyyy-MM-dd};{start.AddSeconds(i):HH:mm:ss};{position};20;{mode};{ch4};{unit};0.0;20.9;0;0;0;{ch4}"));
            }
            // Every call writes survey.csv, so a second survey in the same folder replaces the
            // first.
            string file = Path.Combine(folder, "survey.csv");
            File.WriteAllLines(file, lines);
            return file;
        }

        internal static string Ppm => Properties.Resources.csv_unit_ppm;

        /// <summary>
        /// A point north metres north of 59.3, 18.1 (no fix when null), taken seconds after the
        /// start.
        /// </summary>
        internal static DataPoint Point(int row, double? north, int seconds = 0, double ppm = 0)
        {
            // Ch4 and Ch4InPPM get the same value, and a point without a fix has no latitude or
            // longitude.
            return new DataPoint(row)
            {
                DateTime = new DateTime(2021, 3, 4, 14, 5, 0).AddSeconds(seconds),
                GpsStatus = north.HasValue ? Properties.Resources.gps_fix3d : Properties.Resources.gps_nofix,
                Latitude = north.HasValue ? 59.3 + north.Value / MetresPerDegree : (double?)null,
                Longitude = north.HasValue ? 18.1 : (double?)null,
                Ch4 = ppm,
                Ch4InPPM = ppm,
            };
        }

        internal static int[] Rows(IEnumerable<DataPoint> points) => points.Select(dp => dp.Row).ToArray();
    }

    public class MapTests : IDisposable
    {
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "irwin-map-" + Guid.NewGuid())).FullName;

        public void Dispose()
        {
            // The classifier keeps its file open, which Windows would not let go of.
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        [Fact]
        public void CsvSurveyGivesItsPointsAndTheRoutesTheMapDraws()
        {
            string csv = MapSamples.WriteCsv(folder, "12345",
                (0, "5", MapSamples.Ppm, "SEARCH"),
                (10, "12", MapSamples.Ppm, "SEARCH"),
                (20, "60", MapSamples.Ppm, "SEARCH"),
                (null, "150", MapSamples.Ppm, "SEARCH"),
                (null, "2.5", Properties.Resources.csv_unit_vol_percent, "SEARCH"),
                (50, "8", MapSamples.Ppm, "SEARCH"),
                (60, "5", MapSamples.Ppm, "SEARCH"),
                (70, "5", MapSamples.Ppm, "SEARCH"),
                (70, "0", MapSamples.Ppm, "IRW_INFO_MENU"));

            // As MapModel.DrawRouteOnMap reads it.
            var format = Measurements.NewClassifier(csv).GetFormat();
            List<DataPoint> points = Measurements.ParseFormat(format, new DataPointProducer()).ToList();

            Assert.Equal(new[] { 5, 6, 7, 8, 9, 10, 11, 12 }, MapSamples.Rows(points));
            Assert.Equal(new DateTime(2021, 3, 4, 14, 5, 1), points[1].DateTime);
            Assert.Equal(59.3 + 10 / 111195.0, points[1].Latitude.Value, 9);
            Assert.Equal(18.1, points[1].Longitude.Value);
            Assert.Equal(12, points[1].Ch4InPPM);
            // The 2.5 vol% reading becomes 25000 ppm, that is 2.5 × 10000.
            Assert.Equal(25000, points[4].Ch4InPPM);
            Assert.Equal(new[] { true, true, true, false, false, true, true, true }, points.Select(dp => dp.IsGpsStatusFixed()));

            // The column line in capitals gives the same separator and points.
            string upperCsv = Path.Combine(folder, "upper.csv");
            // Only the first two titles are changed to capitals.
            File.WriteAllText(upperCsv, File.ReadAllText(csv).Replace("Date;Time", "DATE;TIME"));
            var upper = Measurements.ParseFormat(Measurements.NewClassifier(upperCsv).GetFormat(), new DataPointProducer());
            Assert.Equal(points.Select(dp => (dp.Row, dp.Ch4InPPM)), upper.Select(dp => (dp.Row, dp.Ch4InPPM)));

            // As MapModel.UpdateRoutes splits it: a solid run, then a dashed gap to the next fix
            // (row 10, the first fix after the gap, is left out by the speed filter).
            var segments = MapModel.GetSegments(MapModel.FilterOutAboveSpeed(points, 50));
            // Rows 5 and 12, the first and last, are dropped as the ends. The second segment
            // starts on fix 7 and crosses the unfixed rows 8 and 9 to fix 11.
            Assert.Equal(new[] { new[] { 6, 7 }, new[] { 7, 8, 9, 11 } }, segments.Select(MapSamples.Rows));
        }

        [Fact]
        public void FilterStrategiesKeepPointsByDistanceOrByDifference()
        {
            var walk = Enumerable.Range(0, 7).Select(i => MapSamples.Point(i, i * 10)).ToList();
            // The points are 10 metres apart, and a point is kept at 30 metres from the last kept
            // one but not at 10 or 20. That gives 0, then 3, then 6.
            Assert.Equal(new[] { 0, 3, 6 }, MapSamples.Rows(new DistanceFilterStrategy(25).Filter(walk)));

            var readings = new[] { 5, 12, 16, 30, 25, 14 }.Select((ppm, i) => MapSamples.Point(i, 0, ppm: ppm)).ToList();
            // Each reading is compared with the last kept one. 12 and 25 differ by 7 and 5 and are
            // dropped; 16, 30 and 14 differ by 11, 14 and 16 and are kept.
            Assert.Equal(new[] { 0, 2, 3, 5 }, MapSamples.Rows(new DifferenceFilterStrategy(10).Filter(readings)));
        }

        [Fact]
        public void SegmentsSplitAtGapsAndKeepALoneLastFix()
        {
            // The run after the last fix (rows 5 and 6) does not end on a fix and is dropped.
            var track = new[] { 0, 10, (double?)null, null, 40, 50, null }
                .Select((north, i) => MapSamples.Point(i, north)).ToList();
            // Each segment starts on the fix the one before ended on: row 1 ends the first and
            // starts the gap to row 4.
            Assert.Equal(new[] { new[] { 0, 1 }, new[] { 1, 2, 3, 4 }, new[] { 4, 5 } }, MapModel.GetSegments(track).Select(MapSamples.Rows));

            // The only fix is the last reading: one segment of one point, which UpdateRoutes draws
            // as a fixed route.
            var lateFix = new[] { null, null, (double?)0 }.Select((north, i) => MapSamples.Point(i, north)).ToList();
            Assert.Equal(new[] { new[] { 2 } }, MapModel.GetSegments(lateFix).Select(MapSamples.Rows));
        }

        [Fact]
        public void SpeedFilterDropsAJumpAndTheEndsAndCarriesThePeak()
        {
            var points = new List<DataPoint>
            {
                MapSamples.Point(0, 0, 0, 5),
                MapSamples.Point(1, 10, 1, 5),
                MapSamples.Point(2, 1010, 2, 500),  // 1 km in a second
                MapSamples.Point(3, 30, 3, 5),      // back within the limit of row 1: not kept either
                MapSamples.Point(4, 40, 4, 5),
                MapSamples.Point(5, null, 5, 7),
                MapSamples.Point(6, 60, 6, 5),
            };

            var kept = MapModel.FilterOutAboveSpeed(points, 50);

            // Row 0 and row 6, the ends, are dropped along with the jump at row 2 and row 3; row 5
            // stays although it has no fix.
            Assert.Equal(new[] { 1, 4, 5 }, MapSamples.Rows(kept));
            // Row 4, the first point kept after the dropped ones, carries their peak of 500 ppm.
            Assert.Equal(500, kept[1].Ch4InPPM);

            // The survey's own points keep their readings and times, so a second pass gives the same.
            Assert.Equal(new double?[] { 5, 5, 500, 5, 5, 7, 5 }, points.Select(dp => dp.Ch4InPPM));
            Assert.Equal(Enumerable.Range(0, 7), points.Select(dp => dp.DateTime.Second));
            var again = MapModel.FilterOutAboveSpeed(points, 50);
            Assert.Equal(kept.Select(dp => (dp.Row, dp.Ch4InPPM, dp.DateTime)), again.Select(dp => (dp.Row, dp.Ch4InPPM, dp.DateTime)));
        }

        [Fact]
        public void GasRangeConvertsToOneStringAndBack()
        {
            var converter = TypeDescriptor.GetConverter(typeof(GasRange));

            string text = converter.ConvertToInvariantString(new GasRange(10, 50, 100, 1000));
            var range = (GasRange)converter.ConvertFromInvariantString(text);

            // The four bounds are joined with ';' in the order green, yellow, orange, red.
            Assert.Equal("10;50;100;1000", text);
            Assert.Equal(new[] { 10, 50, 100, 1000 }, new[] { range.GreenFrom, range.YellowFrom, range.OrangeFrom, range.RedFrom });
        }

        [Fact]
        public void FilterDialogSavesAChangedStrategyAndTheRangeOnlyOnSave()
        {
            // The dialog writes to the shared default settings, so every value it touches is saved
            // here and put back in finally.
            var settings = SettingsModel.Default;
            var before = (settings.ActivatedFilterStrategy, settings.DistanceFilterStrategy, settings.DifferenceFilterStrategy, settings.MapSpeedLimit, settings.GasRange);
            try
            {
                var ranges = new GasRangeModel();
                var filters = new FilterStrategyModel { FilterStrategyType = FilterStrategy.Distance };
                int green = ranges.Range.GreenFrom;
                var viewModel = new SelectFilterServiceViewModel(ranges, filters);
                bool applied = false;
                viewModel.ApplyEventHandler += (sender, e) => applied = e.Value;

                // Edits change the dialog's own range only; ranges keeps its old value until the
                // save.
                viewModel.GasRange.GreenFrom = green + 1;
                Assert.Equal(green, ranges.Range.GreenFrom);

                viewModel.IsDifferenceFilterStrategy = true;
                viewModel.Difference = 7;
                viewModel.SaveFilterCommand.Execute(null);

                Assert.True(applied);
                // New models read the saved settings, which shows that the difference strategy of
                // 7 and the new green bound were stored.
                var stored = new FilterStrategyModel();
                Assert.Equal(FilterStrategy.Difference, stored.FilterStrategyType);
                Assert.Equal(7, ((DifferenceFilterStrategy)stored.ActiveFilterStrategy).Difference);
                Assert.Equal(green + 1, new GasRangeModel().Range.GreenFrom);
            }
            finally
            {
                settings.ActivatedFilterStrategy = before.ActivatedFilterStrategy;
                settings.DistanceFilterStrategy = before.DistanceFilterStrategy;
                settings.DifferenceFilterStrategy = before.DifferenceFilterStrategy;
                settings.MapSpeedLimit = before.MapSpeedLimit;
                settings.GasRange = before.GasRange;
            }
        }
    }
}

/*
 * Builds PDF map reports from survey CSVs that MapSamples writes into a folder of the test's own,
 * then reads back the texts in each PDF. Report reads the CSV through the same classifier and
 * format as the map. It then chains the report builder with a blank 300×200 bitmap for the map,
 * the folder, a fixed gas range and the optional icon and comment, and returns the path
 * GeneratePdf gives. The tests check the file's name and folder, and the serial, software version,
 * times, distance and largest leak written into it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using IRwin.Model.Measurement;
using IRwin.Models;
using IRwin.Properties;
using IRwin.Tools.Pdf;
using Xunit;

namespace IRwin.Tests
{
    public class MapReportTests : IDisposable
    {
        /// <summary>
        /// A new folder for each test instance; the CSV and the report are both written into it.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "irwin-report-" + Guid.NewGuid())).FullName;
        private readonly DateTime start = new DateTime(2021, 3, 4, 14, 5, 0);

        public void Dispose()
        {
            // The classifier keeps its file open, which Windows would not let go of.
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// The report of a CSV read as the map reads it, with a plain bitmap for the map.
        /// </summary>
        private string Report(string csv, string comment = null, Bitmap icon = null)
        {
            var format = Measurements.NewClassifier(csv).GetFormat();
            var measurement = Measurements.ParseFormat(format, new DataPointProducer());
            using (var map = new Bitmap(300, 200))
            {
                var report = IrwPdf.StepBuilder.NewFormatStep().AddFormat(format).AddMeasurement(measurement).AddBitmap(map)
                    .AddFolder(folder).AddFilename(csv).AddGasRange(new GasRange(10, 50, 100, 1000)).AddGasRangeMask(new GasRangeMask());
                // Icon and comment are added only when given, reassigning the step so the chain
                // continues from it.
                if (icon != null) report = report.AddIcon(icon);
                if (comment != null) report = report.AddComment(comment);
                // The map bitmap is disposed once GeneratePdf has returned the file's path.
                return report.Build().GeneratePdf();
            }
        }

        [Fact]
        public void ReportOfASurveyHoldsItsSerialStatisticsAndComment()
        {
            // Readings one second apart at 0, 10, no fix and 70 metres north. The last is 3
            // seconds after the first, and the 70 metres between the fixes show as a distance of
            // 0.07.
            string csv = MapSamples.WriteCsv(folder, "1234",
                (0, "5", MapSamples.Ppm, "SEARCH"),
                (10, "600", MapSamples.Ppm, "SEARCH"),
                (null, "20", MapSamples.Ppm, "SEARCH"),
                (70, "5", MapSamples.Ppm, "SEARCH"));

            string pdf;
            using (var icon = new Bitmap(32, 32))
            {
                pdf = Report(csv, "Leak by the gate", icon);
            }

            Assert.True(File.Exists(pdf));
            Assert.Equal(folder, Path.GetDirectoryName(pdf));
            // The name starts with the serial from the CSV and the date of the first reading.
            Assert.StartsWith("1234_20210304_", Path.GetFileName(pdf));
            Assert.EndsWith("_map.pdf", pdf);
            var texts = PdfText.Read(pdf);
            Assert.Contains("S/N: 1234", texts);
            Assert.Contains("S/W ver: 1.2.3", texts);
            Assert.Contains(string.Format(strings.pdf_map_measuring_started_format, string.Format("{0:G}", start)), texts);
            Assert.Contains(string.Format(strings.pdf_map_measuring_completed_format, string.Format("{0:G}", start.AddSeconds(3))), texts);
            Assert.Contains(string.Format(strings.pdf_map_total_measuring_time_format, string.Format(strings.pdf_map_hours_and_minutes_format, 0, 0)), texts);
            Assert.Contains(string.Format(strings.pdf_map_measuring_distance_format, 0.07), texts);
            // 600 ppm is the highest of the four readings.
            Assert.Contains(string.Format(strings.pdf_map_largest_leak_ppm_format, 600.0), texts);
            Assert.Contains("Leak by the gate", texts);
        }

        [Fact]
        public void SurveyWithoutFixesOrInstrumentRowsStillGivesAReport()
        {
            // With no serial the CSV has no instrument rows, and no reading has a fix.
            string csv = MapSamples.WriteCsv(folder, null,
                (null, "5", MapSamples.Ppm, "SEARCH"),
                (null, "2.5", Resources.csv_unit_vol_percent, "SEARCH"),
                (null, "5", MapSamples.Ppm, "SEARCH"));

            string pdf = Report(csv);

            // Without a serial the name starts with irwin instead.
            Assert.StartsWith("irwin_20210304_", Path.GetFileName(pdf));
            var texts = PdfText.Read(pdf);
            Assert.Contains("S/N: N/A", texts);
            Assert.Contains("S/W ver: N/A", texts);
            // With no fixes the distance is zero.
            Assert.Contains(string.Format(strings.pdf_map_measuring_distance_format, 0.0), texts);
            // The largest reading is the 2.5 vol% one, written in vol% with an asterisk, and the
            // note for a leak without GPS coordinates appears as well.
            Assert.Contains(string.Format(strings.pdf_map_largest_leak_vol_format, 2.5) + "*", texts);
            Assert.Contains(strings.pdf_map_largest_leak_missing_gps_coordinates, texts);
        }
    }
}

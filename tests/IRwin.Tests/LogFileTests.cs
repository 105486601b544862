using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using IRwin.Model;
using IRwin.Model.IRwinFiles;
using IRwin.Models;
using IRwin.Models.IrwinCommunication;
using IRwin.Tools;
using IRwin.Tools.FileParser;
using IRwin.ViewModel;
using Xunit;

namespace IRwin.Tests
{
    /// <summary>
    /// Log files made here, opened as the viewer opens them. The pre-parsers are kept per file
    /// details, so every sample has its own name.
    /// </summary>
    public class LogFileTests
    {
        const string TextHeader = "0004\nNORTADEX IRwin;Tester\nS/N:;12345\nSoftware version:;4.05.01\nSelected gas:;CH4\nLast calibration 2.2% CH4 (CH4, CO2):;2021-01-01\n";
        // Date, time, GPS status, satellites, latitude, longitude, altitude, mode, unit, CH4, CO2, O2, H2S, CO, C2H6, CH4 ppm.
        const string AboveGroundRow = "20210305\t141500\t3\t7\t55.5\t12.25\t40\t110\tppm\t12\t0.1\t20.9\t0\t0\t\t12";

        public LogFileTests() => Crc.Crc16_init(Crc.Crc16Mode.CcittKermit);

        static string Row(string cells) => cells + "*" + Crc.GetCrc16(cells).ToString("X4") + "\r\n";

        static byte[] Text(string header, params string[] rows) => Encoding.ASCII.GetBytes(header + "EnD" + string.Concat(rows));

        static IRwinFileDetails Details(string name, byte[] content) => new IRwinFileDetails(name, new DateTime(2021, 3, 5), content.Length);

        static IRwinLogFile Parse(string name, byte[] content) => (IRwinLogFile)IRwinFileParser.ParseFile(Details(name, content), new MemoryStream(content));

        static void AssertRow(IRwinLogRow row, double ch4, IRwinModel.UNITS unit)
        {
            Assert.Equal(new DateTime(2021, 3, 5, 14, 15, 0), row.DateTime);
            Assert.Equal(55.5, row.GpsFix.Latitude);
            Assert.Equal(12.25, row.GpsFix.Longitude);
            Assert.Equal(ch4, row.DataCells[IRwinLogFile.DATA_COLUMNS.CH4]);
            Assert.Equal(unit, row.Ch4Unit);
        }

        /// <summary>
        /// 8 bytes of time stamp, latitude, longitude and altitude as floats, the mode, then the
        /// gas values.
        /// </summary>
        static byte[] Record(short mode, Action<BinaryWriter> gases)
        {
            var record = new MemoryStream();
            var writer = new BinaryWriter(record);
            writer.Write((short)2021);
            writer.Write(new byte[] { 3, 5, 14, 15, 0, 0 });
            writer.Write(55.5f);
            writer.Write(12.25f);
            writer.Write(40f);
            writer.Write(mode);
            gases(writer);
            return record.ToArray();
        }

        static byte[] BinaryLog(string version, byte[] body)
            => Encoding.ASCII.GetBytes("0003\nNORTADEX IRwin;Old\nS/N:;777\nSoftware version:;" + version + "\nSelected gas:;CH4\nLast calibration:;2010-01-01\nEnD").Concat(body).ToArray();

        [Fact]
        public void TextLogShowsHeaderAndRows()
        {
            var file = Parse("IRW0001.LOG", Text(TextHeader, Row(AboveGroundRow)));

            Assert.Equal("IRwin Tester", file.FileHeader.Name);
            Assert.Equal("12345", file.FileHeader.SerialNumber);
            AssertRow(file.Rows.Single(), 12, IRwinModel.UNITS.PPM);
            Assert.Equal(GpsStatus.FIX_3D, file.Rows.Single().GpsFix.Status);
            Assert.Equal(IRwin_MODES.IRW_AB_GND, file.Rows.Single().Mode);

            var viewer = new FileViewerViewModel(file);
            Assert.Equal("CH4", viewer.MiscExtraHeaderFields["Selected gas"].Value);
            Assert.Equal("2021-01-01", viewer.LastCalibrationHeaderFields.Values.Single().Value);
            Assert.Equal(55.5, viewer.Rows.Single().Latitude);
            // A key with a closing parenthesis alone stays as it is.
            Assert.Equal("Sensors 1)", HeaderData.CreateFromKeyText("Sensors 1)", "CH4").Title);

            // A header of the required fields alone is enough.
            var plain = Parse("IRW0005.LOG", Text("0004\nNORTADEX IRwin;Tester\nS/N:;12345\nSoftware version:;4.05.01\nSelected gas:;CH4\n", Row(AboveGroundRow)));
            AssertRow(plain.Rows.Single(), 12, IRwinModel.UNITS.PPM);
        }

        [Fact]
        public void BinaryLogsOfBothRecordSizes()
        {
            // 42 bytes: the mode 110 below its place in the mode table (16: EX), the gases as
            // floats, CH4 in ppm and shown in %LEL in EX mode (11000 ppm = 1.1 vol% = 25 %LEL).
            var shortRecords = Parse("OLD0001.LOG", BinaryLog("1.01.32", Record(16, w => { foreach (var gas in new[] { 11000f, 0.5f, 20.9f, 1f, 2f }) w.Write(gas); })));
            Assert.Equal("777", shortRecords.FileHeader.SerialNumber);
            AssertRow(shortRecords.Rows.Single(), 25, IRwinModel.UNITS.PERCENT_LEL);
            Assert.Equal(IRwin_MODES.IRW_EX, shortRecords.Rows.Single().Mode);

            // 53 bytes, written by software 1.02.40 and 1.03.87: a unit byte (1 = ppm), then the
            // gases as 5-character texts with a decimal point, read the same in a decimal-comma
            // culture.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var longRecords = Parse("MID0001.LOG", BinaryLog("1.02.40", Record(111, w =>
                {
                    w.Write((byte)1);
                    foreach (var gas in new[] { "12", "0.5", "20.9", "0", "0", "1.5" }) w.Write(Encoding.ASCII.GetBytes(gas.PadRight(5, '\0')));
                })));
                AssertRow(longRecords.Rows.Single(), 12, IRwinModel.UNITS.PPM);
                Assert.Equal(1.5, longRecords.Rows.Single().DataCells[IRwinLogFile.DATA_COLUMNS.C2H6]);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void CsvAsTheDownloadWritesIt()
        {
            // Ex mode rows in %LEL, turned into csv by the download's own writer. The csv's header
            // end is only found with 200 bytes after it, hence three rows.
            var exRow = Row("20210305\t141500\t3\t7\t55.5\t12.25\t40\t126\t%\t25\t0.1\t20.9\t0\t0\t\t11000");
            var log = Text(TextHeader, exRow, exRow, exRow);
            var args = new object[] { FileStatusInfo.StartDownload(Details("IRW0002.LOG", log)), false, false, new MemoryStream(log), null, null, new Progress<DownloadFilesProgressInfo>() };
            typeof(IRwinModel).GetMethod("ParseLogStd", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);

            var file = Parse("12345_20210305_0000_IRW0002.csv", ((MemoryStream)args[4]).ToArray());

            Assert.Equal("IRwin Tester", file.FileHeader.Name);
            Assert.Equal(3, file.Rows.Count);
            AssertRow(file.Rows[0], 25, IRwinModel.UNITS.PERCENT_LEL);
            Assert.Equal(GpsStatus.FIX_3D, file.Rows[0].GpsFix.Status);
            Assert.Equal(IRwin_MODES.IRW_EX, file.Rows[0].Mode);

            // The column line in capitals gives the same rows.
            var upper = Parse("12345_20210305_0000_IRW0012.csv", Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(((MemoryStream)args[4]).ToArray()).Replace("Date", "DATE")));
            Assert.Equal(3, upper.Rows.Count);
            AssertRow(upper.Rows[0], 25, IRwinModel.UNITS.PERCENT_LEL);
        }

        [Theory]
        // A CSV names the mode by its text, which reads back as the same calibration step.
        [InlineData(IRwin_MODES.IRW_CAL_5_TOX_EXP_TO_AIR)]
        [InlineData(IRwin_MODES.IRW_CAL_5_TOX_EXP_TO_CO)]
        [InlineData(IRwin_MODES.IRW_CAL_7_EX_EXP_TO_AIR)]
        public void CalibrationStepsReadBackFromTheirText(IRwin_MODES mode)
        {
            Assert.True(IRWinModes.TryParse(IRWinModes.Get(mode).Text, out IRWinMode parsed));
            Assert.Equal(mode, parsed.Value);
        }

        [Fact]
        public void RowWithWrongCrcIsLeftOut()
        {
            var content = Text(TextHeader, Row(AboveGroundRow), AboveGroundRow + "*0000\r\n");
            var first = new MemoryStream(content);
            IRwinFileParser.ParseFile(Details("IRW0003.LOG", content), first);
            first.Dispose();

            // Opened again, the file is read from its new stream.
            var file = Parse("IRW0003.LOG", content);

            Assert.Single(file.Rows);
        }

        [Theory]
        // A header without S/N, and a binary body that is not a whole number of 42-byte records.
        [InlineData("NOSN.LOG", "0004\nNORTADEX IRwin;Tester\nSoftware version:;4.05.01\nSelected gas:;CH4\nLast calibration:;2021-01-01\nEnD")]
        [InlineData("PART.LOG", "0003\nNORTADEX IRwin;Old\nS/N:;777\nSoftware version:;1.01.32\nSelected gas:;CH4\nLast calibration:;2010-01-01\nEnD" + "a 41 byte record is not a whole 42 byte 1")]
        public void BrokenFilesAreRefused(string name, string content)
        {
            Assert.Throws<FormatException>(() => Parse(name, Encoding.ASCII.GetBytes(content)));
        }

        [Fact]
        public void LocalFolderAndZipListTheirFiles()
        {
            string folder = Path.Combine(Path.GetTempPath(), "irwin-tests-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            try
            {
                var log = Text(TextHeader, Row(AboveGroundRow));
                File.WriteAllBytes(Path.Combine(folder, "IRW0004.LOG"), log);
                File.WriteAllText(Path.Combine(folder, "notes.txt"), "x");
                var time = File.GetLastWriteTime(Path.Combine(folder, "IRW0004.LOG"));
                var files = FileUtil.ListLocalFiles(Path.Combine(folder, "IRW0004.LOG"));

                Assert.Equal(FileListSource.LocalDirectory, files.Source);
                Assert.Equal(folder, files.SourcePath);
                Assert.Contains(new IRwinFileDetails("IRW0004.LOG", time, log.Length), files.Files);
                Assert.Equal(2, files.Files.Count());

                string zip = Path.Combine(folder, "packed.zip");
                using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                {
                    archive.CreateEntryFromFile(Path.Combine(folder, "IRW0004.LOG"), "logs/IRW0004.LOG");
                }
                files = FileUtil.ListLocalFiles(zip);
                var entry = files.Files.Single();

                Assert.Equal(FileListSource.LocalCompressedFolder, files.Source);
                Assert.Equal("logs/IRW0004.LOG", entry.FileName);
                Assert.Equal(log.Length, entry.Size);
                var file = (IRwinLogFile)IRwinFileParser.ParseFile(entry, FileUtil.ReadLocalFile(files.Source, files.SourcePath, entry.FileName));
                AssertRow(file.Rows.Single(), 12, IRwinModel.UNITS.PPM);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}

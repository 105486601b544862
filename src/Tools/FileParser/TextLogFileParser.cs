/*
 * Turns a log file body into an IRwinLogFile. Parse reads everything after the pre-parsed header
 * as UTF-8, splits it into rows, gets the column format from the classifier and passes each row
 * through ParseRow. ParseRow checks the row with IsValidRow, splits it into cells, and builds the
 * date, GPS fix, mode, unit and gas readings through virtual hooks that subclasses override. Those
 * hooks read the shared fileFormat and doubleParseFormat, so fileFormat must be set before any row
 * is parsed. The last ethane value is passed between rows by ref.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using IRwin.Model;
using IRwin.Model.IRwinFiles;
using IRwin.Model.Measurement;
using IRwin.Models.IrwinCommunication;

namespace IRwin.Tools.FileParser
{
    /// <summary>
    /// Base parser for tab-separated rows that end in a '*' checksum, with invariant-culture
    /// numbers and numeric GPS status and mode codes.
    /// </summary>
    public class TextLogFileParser : ALogFileParser<GenericFileHeader>
    {
        private const string FORMAT_DATE = "yyyyMMdd";
        private const string FORMAT_TIME = "HHmmss";
        /// <summary>
        /// A combined stamp is an 8-digit date followed directly by a 6-digit time, 14 digits in
        /// all.
        /// </summary>
        private const string FORMAT_DATE_TIME = FORMAT_DATE + FORMAT_TIME;
        protected const DateTimeStyles DATE_TIME_STYLE = DateTimeStyles.None;

        // file format of file being parsed
        internal IFormat fileFormat;

        /// <summary>
        /// Read again from fileFormat on every access, so it only works after Parse has set
        /// fileFormat. It maps each header to a zero-based cell index.
        /// </summary>
        protected virtual Dictionary<DataHeader, int> CellIndices => fileFormat.HeaderColumnIndexes();
        protected virtual String RowDelimiter { get; } = "\n";
        protected virtual String CellDelimiter { get; } = "\t";
        /// <summary>
        /// Culture for every double parse; the CSV subclass replaces it.
        /// </summary>
        protected IFormatProvider doubleParseFormat = CultureInfo.InvariantCulture;

        public TextLogFileParser(FileDetails fileDetails, GenericFileHeader header) : base(fileDetails, header)
        {
        }

        public override IRwinLogFile Parse(Stream fileStream)
        {
            // Get body of file and remove unreadable parts
            String fileBody = ReadBody(FileDetails, fileStream);
            fileBody.Replace("\r\n", "\n");
            fileBody.Replace("\r\0", "");

            // Split into rows
            String[] rows = fileBody.Split(new[] {RowDelimiter}, StringSplitOptions.None);

            // Figure out file format
            fileFormat = Measurements.NewClassifier(fileStream).GetFormat();

            // parse file
            var processedRows = new List<IRwinLogRow>();
            // Stays NaN until some row parses a C2H6 number. NaN counts as a value, so borehole or
            // gas-purity rows before that point keep a NaN C2H6 entry.
            double lastC2H6value = double.NaN;
            var seenKeys = new HashSet<IRwinLogFile.DATA_COLUMNS>();
            foreach (String row in rows)
            {
                // Relies on the fileFormat assigned just above; rows that fail validation come
                // back null and are skipped.
                IRwinLogRow parsedRow = ParseRow(row, ref lastC2H6value);
                if (parsedRow != null)
                {
                    processedRows.Add(parsedRow);
                    // Null readings have already been removed from the row, so seenKeys holds only
                    // the columns that had a value in at least one kept row.
                    seenKeys.UnionWith(parsedRow.DataCells.Keys);
                }
            }

            return new IRwinLogFile(FileDetails, FileHeader, processedRows, seenKeys);
        }

        /// <summary>
        ///     Parses content of a row from the log file, will return null if failing to parse.
        /// </summary>
        private IRwinLogRow ParseRow(string row, ref double lastC2H6value)
        {
            // Check CRC
            if (IsValidRow(row))
            {
                // Only a single '*' splits off the checksum; with more than one '*', the whole row
                // is split into cells unchanged.
                if (row.Contains('*'))
                {
                    String[] rowWithoutCRC = row.Split('*');
                    if (rowWithoutCRC.Length == 2)
                    {
                        row = rowWithoutCRC[0];
                    }
                }

                string[] cells = row.Split(new[] {CellDelimiter}, StringSplitOptions.None);

                // DATE, TIME, MODE, UNIT and the gas headers are indexed directly, so the format
                // must define them and each row must be long enough. Only the GPS columns go
                // through GetCellValueOrNull.
                DateTime? date = ParseDate(cells[CellIndices[DataHeader.DATE]], cells[CellIndices[DataHeader.TIME]]);
                GpsFix gpsFix = ParseGpsCells(
                    GetCellValueOrNull(cells, DataHeader.GPS_STATUS),
                    GetCellValueOrNull(cells, DataHeader.SATELLITES),
                    GetCellValueOrNull(cells, DataHeader.LATITUDE),
                    GetCellValueOrNull(cells, DataHeader.LONGITUDE),
                    GetCellValueOrNull(cells, DataHeader.ALTITUDE)
                );
                IRwin_MODES mode = ParseMode(cells[CellIndices[DataHeader.MODE]]);
                IRwinModel.UNITS unit;
                // Both sides are lowercased, so the unit match ignores case; an unknown unit
                // leaves unit at default(IRwinModel.UNITS).
                new Dictionary<String, IRwinModel.UNITS>
                    {
                        {Properties.Resources.csv_unit_ppm.ToLower(), IRwinModel.UNITS.PPM},
                        {Properties.Resources.csv_unit_gia.ToLower(), IRwinModel.UNITS.GAS_IN_AIR},
                        {Properties.Resources.csv_unit_percent.ToLower(), IRwinModel.UNITS.PERCENT},
                        {Properties.Resources.csv_unit_vol_percent.ToLower(), IRwinModel.UNITS.VOL_PERCENT},
                        {Properties.Resources.csv_unit_percent_lel.ToLower(), IRwinModel.UNITS.PERCENT_LEL}
                    }
                    .TryGetValue(cells[CellIndices[DataHeader.UNIT]].ToLower(), out unit);

                
                var dataCells = new Dictionary<IRwinLogFile.DATA_COLUMNS, double?>
                {
                    {
                        IRwinLogFile.DATA_COLUMNS.CH4,
                        ParseDataCell(cells[CellIndices[DataHeader.CH4]])
                    },
                    {
                        IRwinLogFile.DATA_COLUMNS.CO2,
                        ParseDataCell(cells[CellIndices[DataHeader.CO2_PERTENTAGE]])
                    },
                    {
                        IRwinLogFile.DATA_COLUMNS.O2,
                        ParseDataCell(cells[CellIndices[DataHeader.O2_PERCENTAGE]])
                    },
                    {
                        IRwinLogFile.DATA_COLUMNS.H2S,
                        ParseDataCell(cells[CellIndices[DataHeader.H2S_PPM]])
                    },
                    {
                        IRwinLogFile.DATA_COLUMNS.CO,
                        ParseDataCell(cells[CellIndices[DataHeader.CO_PPM]])
                    },
                    {
                        IRwinLogFile.DATA_COLUMNS.C2H6,
                        ParseC2H6(cells[CellIndices[DataHeader.C2H6_COMP_PERCENTAGE]], ref lastC2H6value, mode)
                    }
                };

                // ppm value does not always exist
                if (cells.Length > 15)
                {
                    // The cell at index 15 is read as CH4 ppm by fixed position, whatever the
                    // header map says.
                    dataCells[IRwinLogFile.DATA_COLUMNS.CH4_PPM] = ParsePPMCell(cells[15]);
                }
                else
                {
                    // Without that cell, a raw ppm value is derived from the CH4 reading and unit,
                    // but only if the calibration header selects an LEL level. Otherwise no
                    // CH4_PPM_RAW entry is added.
                    IRwinModel.LEL_LEVEL lel_level = IRwinModel.LEL_LEVEL.LEL_NA;
                    
                    // Uses the key, not the value, of the first field whose key contains "Last
                    // calibration". First throws InvalidOperationException when no such field
                    // exists, which ends the whole parse.
                    string calibrationString = FileHeader.Fields
                        .Where(field => field.Key.Contains("Last calibration")).First().Key;
                    
                    if (Options.CalibratedWith2_2(calibrationString))
                    {
                        lel_level = IRwinModel.LEL_LEVEL.LEL_4_4;
                    }
                    else if (Options.CalibratedWith2_5(calibrationString))
                    {
                        lel_level = IRwinModel.LEL_LEVEL.LEL_5_0;
                    }

                    if (lel_level != IRwinModel.LEL_LEVEL.LEL_NA)
                    {
                        if (dataCells[IRwinLogFile.DATA_COLUMNS.CH4].HasValue)
                            dataCells[IRwinLogFile.DATA_COLUMNS.CH4_PPM_RAW] =
                                IRwinModel.ConvertCh4ToPPM(
                                        dataCells[IRwinLogFile.DATA_COLUMNS.CH4].Value, unit, lel_level
                                    );
                    }
                }

                // remove all entries without value from dictionary
                dataCells = dataCells
                    .Where(entry => entry.Value.HasValue)
                    .ToDictionary(k => k.Key, v => v.Value);
                return new IRwinLogRow(date, gpsFix, mode, unit, dataCells);
            }

            return null;
        }

        private string GetCellValueOrNull(String[] row, DataHeader cell)
        {
            // A header missing from the format gives null. The base ParseGpsCells rejects null,
            // while the CSV override accepts it.
            return CellIndices.TryGetValue(cell, out int column) ? row[column] : null;
        }

        protected virtual IRwin_MODES ParseMode(String modeCell)
        {
            IRwin_MODES mode = IRwin_MODES.IRW_ROOT;
            // Only 0 to 226 are cast to the enum; any other number, or non-numeric text, becomes
            // IRW_ROOT.
            if (int.TryParse(modeCell, out int rawMode) && (rawMode >= 0 && rawMode < 227))
            {
                mode = (IRwin_MODES) rawMode;
            }

            return mode;
        }

        protected virtual DateTime? ParseDate(String date, String time)
        {
            // Tries the 14-digit stamp first, then the date alone (at midnight), then the time
            // alone, which takes the current date under DateTimeStyles.None. If all three fail,
            // the result is null.
            if (
                DateTime.TryParseExact(date + time, FORMAT_DATE_TIME, CultureInfo.InvariantCulture,
                    DATE_TIME_STYLE, out DateTime rowDatetime) ||
                DateTime.TryParseExact(date, FORMAT_DATE, CultureInfo.InvariantCulture,
                    DATE_TIME_STYLE, out rowDatetime) ||
                DateTime.TryParseExact(time, FORMAT_TIME, CultureInfo.InvariantCulture,
                    DATE_TIME_STYLE, out rowDatetime)
            )
            {
                return rowDatetime;
            }

            return null;
        }

        protected virtual double? ParseC2H6(string cell, ref double lastValue, IRwin_MODES mode)
        {
            // Free-pipe rows never yield C2H6, and they leave lastValue unchanged because the
            // blanked cell cannot parse.
            if (mode == IRwin_MODES.IRW_FREE_PIPE)
                cell = "";

            // Borehole and gas-purity rows with an empty cell repeat the last parsed value; for
            // example, 1.2 followed by "" gives 1.2 again.
            if ((mode == IRwin_MODES.IRW_BHOLE || mode == IRwin_MODES.IRW_GAS_PURITY) && cell.Length == 0)
                return lastValue;

            if (double.TryParse(cell, NumberStyles.Float, doubleParseFormat, out double ret))
            {
                lastValue = ret;
                return ret;
            }

            return null;
        }

        protected virtual GpsFix ParseGpsCells(
            string status,
            string satelliteCount,
            string latitude,
            string longitude,
            string altitude
        )
        {
            // A status outside 0 to 3, or one that cannot be parsed (including null from a missing
            // column), throws. This aborts Parse for the whole file instead of skipping the row.
            if (!int.TryParse(status, out int rawStatus) || rawStatus >= 4 || rawStatus < 0)
                throw new FormatException("Got an invalid GPS status in file.");

            return new GpsFix(
                (GpsStatus) rawStatus,
                ParseGpsSatelliteCount(satelliteCount),
                ParseGpsCoordinatePart(latitude),
                ParseGpsCoordinatePart(longitude),
                ParseGpsCoordinatePart(altitude)
            );
        }

        protected virtual double? ParseGpsCoordinatePart(string coordinatePart)
        {
            // Exactly "0" means no coordinate, but "0.0" still parses to 0.
            return coordinatePart != "0" && double.TryParse(coordinatePart, NumberStyles.Float,
                doubleParseFormat, out double ret)
                ? (double?) ret
                : null;
        }

        protected virtual int? ParseGpsSatelliteCount(string satelliteCount)
        {
            // Non-integer text gives null instead of failing the row.
            return int.TryParse(satelliteCount, out int ret)
                ? (int?) ret
                : null;
        }

        protected virtual double? ParseDataCell(String cell)
        {
            // Empty or unparseable cells give null, and ParseRow drops those entries before
            // building the row.
            return cell != "" && double.TryParse(cell, NumberStyles.Float, doubleParseFormat,
                out double ret)
                ? (double?) ret
                : null;
        }

        protected virtual double? ParsePPMCell(string cell)
        {
            // Any cell containing "-99", such as "-99" or "-99.5", means no reading. Other numbers
            // are truncated toward zero, so "12.7" becomes 12.0.
            int? ppm = cell.Contains("-99") || !double.TryParse(cell, NumberStyles.Float, doubleParseFormat,
                out double ppm_val)
                ? (int?) null
                : (int) ppm_val;

            return ppm.HasValue
                ? ppm.GetValueOrDefault()
                : (double?) null;
        }

        protected virtual Boolean IsValidRow(String row)
        {
            String[] tokens = row.Split('*');
            // The part after '*' needs at least 5 characters, and only the first 4 are read as the
            // hex checksum.
            if (tokens.Length != 2 || tokens[1].Length < 5)
                return false;

            // For example, "…*0F3Cx" reads as 0x0F3C = 3900, which must equal Crc.GetCrc16 over
            // the text before the '*'.
            if (!int.TryParse(tokens[1].Substring(0, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture,
                out int crcFromRow))
                return false;

            ushort crcTaken = Crc.GetCrc16(tokens[0]);
            return crcFromRow == crcTaken;
        }


        /// <summary>
        ///     Returns contents of the stream as a string
        /// </summary>
        private static string ReadBody(FileDetails fileDetails, Stream fileStream)
        {
            // Seek to body
            fileStream.Position = PreParser.GetParser(fileDetails, fileStream).StartOfBody;
            // The body is read into one array, so streams longer than int.MaxValue bytes are
            // rejected.
            if (fileStream.Length > int.MaxValue)
                throw new FormatException("File size to big, not implemented handeling of really big files.");
            byte[] bytes = new byte[fileStream.Length - fileStream.Position];
            // A stream may hand over fewer bytes than asked for in one read.
            int read = 0, count;
            // If the stream ends early, the unread tail stays zero and decodes as NUL characters.
            while (read < bytes.Length && (count = fileStream.Read(bytes, read, bytes.Length - read)) > 0)
                read += count;
            return Encoding.UTF8.GetString(bytes);
        }
    }
}

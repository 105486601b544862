/*
 * Reads a measurement log, works out its list separator, then walks the rows from the top and
 * tells a format builder each row's role until the data header is found. GetFormat first scans for
 * a line starting like "Date<sep>Time" to take the separator, then rewinds and splits every line
 * with it. Rows before the header are tagged as calibration, blank or redundant, and the header
 * row's column indexes go to the builder. Rows after the header are stored unclassified, and the
 * built format is cached so later calls don't reread the stream.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IRwin.Tools;

namespace IRwin.Model.Measurement
{
    internal class Classifier : IClassifier
    {
        /// <summary>
        /// The actual date that comes after this string depends on the seperator it self.
        /// </summary>
        private static readonly string SeparatorAfter = "Date";
        /// <summary>
        /// Matches, in any case, a line that starts with "date", then one to three characters, then
        /// "time".
        /// </summary>
        private static readonly Regex DateTimeRegex = new Regex($@"(^[dD][aA][tT][eE].{{1,3}}[tT][iI][mM][eE])");

        private IFormat format;

        /// <summary>
        /// Either opened by the file constructor or supplied by the caller; it must allow seeking,
        /// since GetFormat sets Position.
        /// </summary>
        private readonly Stream stream;

        private Classifier(string measurementFile)
        {
            measurementFile.RequireFileExist();
            stream = File.OpenRead(measurementFile);
        }

        private Classifier(Stream stream)
        {
            stream.RequireNonNull();
            this.stream = stream;
        }

        internal static IClassifier FromFile(string measurementFile) { return new Classifier(measurementFile); }

        internal static IClassifier FromStream(Stream stream) { return new Classifier(stream); }

        private string GetListSeparator(StreamReader streamReader)
        {
            string listseparator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            bool foundSeperator = false;
            while (!streamReader.EndOfStream && !foundSeperator)
            {
                string line = streamReader.ReadLine();
                if (line != null && line.IndexOf(SeparatorAfter, System.StringComparison.OrdinalIgnoreCase) >= 0 && DateTimeRegex.IsMatch(line))
                {
                    // Takes the character right after "Date", e.g. "Date;Time;GPS" gives ";". If
                    // no line matches, the current culture's list separator is kept.
                    listseparator = line.Substring(SeparatorAfter.Length, 1);
                    foundSeperator = true;
                }
            }

            return listseparator;
        }

        public IFormat GetFormat()
        {
            if (format != null)
                return format;

            int currentRowIndex = -1;
            int currentDataLogVersion = -1;

            var formatBuilder = Measurements.NewIFormatBuilder();
            var dataLogFileRows = new List<List<string>>();

            string line;
            stream.Position = 0;
            var streamReader = new StreamReader(stream);
            var listSeparator = GetListSeparator(streamReader);

            // The separator scan has consumed the reader, so the stream is rewound and a fresh
            // reader created; the old reader's buffered text would otherwise be skipped.
            stream.Position = 0;
            streamReader = new StreamReader(stream);

            while (!streamReader.EndOfStream)
            {
                line = streamReader.ReadLine();
                currentRowIndex++;

                string[] splittedRow = SplitWithCultureInfo(line, listSeparator);
                dataLogFileRows.Add(new List<string>(splittedRow));

                // Only a single-column first row sets the log version: its first four characters
                // must parse as an int, e.g. "0004" gives 4, otherwise the version stays -1.
                if (currentRowIndex == 0 && splittedRow.Length == 1 && (line.Length < 4 || !int.TryParse(line.Substring(0, 4), out currentDataLogVersion)))
                {
                    currentDataLogVersion = -1;
                }

                // The branches are tried in order, so a calibration line is never tested as a
                // blank or header row.
                if (Options.IsLastCalibration(line))
                {
                    // Add rowindex to calibration.
                    formatBuilder.AddLastCalibrationRowIndex(currentRowIndex);
                    if (Options.CalibratedWith2_2(line))
                        formatBuilder.SetLelLevel(IRwinModel.LEL_LEVEL.LEL_4_4);
                    else if (Options.CalibratedWith2_5(line))
                        formatBuilder.SetLelLevel(IRwinModel.LEL_LEVEL.LEL_5_0);
                }
                else if (Options.IsBlankLine(splittedRow))
                {
                    // Add rowindex to blankrows
                    formatBuilder.AddBlankRowIndex(currentRowIndex);
                }
                else if (Options.HeadersMatches(splittedRow) >= Options.DATA_HEADER_MATCHES_LIMIT)
                {
                    // A row matching enough known headers is the data definition row, and its
                    // matched column positions become the header indexes.
                    formatBuilder.AddDataDefinitionRowIndex(currentRowIndex);
                    formatBuilder.AddHeaderColumnIndexes(Options.HeadersMatchIndexes(splittedRow));

                    break; // Ends the while loop.
                }
                else if (Options.IsEndOfHeader(line))
                {
                    // This path splits on tab whatever separator was detected.
                    string[] listofRow = line.Split('\t');

                    // All IRWIN exports are tab-separated. Sometimes the comma was used as list seperator.
                    if (currentDataLogVersion >= 4 && listofRow.Length >= 9) // else, old / unsupported old log version
                    {
                        // Minus because previous line was a header.
                        formatBuilder.AddDataDefinitionRowIndex(currentRowIndex - 1);
                        // Only version 4 or later with 16 columns yields a fixed column map; 9 to
                        // 15 columns record the definition row but an empty map.
                        formatBuilder.AddHeaderColumnIndexes(GetIRWinHeaders(currentDataLogVersion, listofRow.Length));
                    }

                    break; // Ends the while loop.
                }
                else
                {
                    formatBuilder.AddRedundantRowIndex(currentRowIndex);
                }
            }

            // Rows after the break are appended without classification; the row that caused the
            // break was already added.
            while (!streamReader.EndOfStream)
            {
                line = streamReader.ReadLine();
                currentRowIndex++;
                dataLogFileRows.Add(new List<string>(SplitWithCultureInfo(line, listSeparator)));
            }

            // All rows read, classified or not, go to the builder, and the result is cached in
            // format.
            format = formatBuilder.AddFile(dataLogFileRows).Build();
            return format;
        }

        private static string[] SplitWithCultureInfo(string str, string listSeparator)
        {
            // StringSplitOptions.None keeps empty fields, so column positions stay aligned.
            return str.Split(new string[] { listSeparator }, System.StringSplitOptions.None);
        }

        private static Dictionary<DataHeader, int> GetIRWinHeaders(int dataLogVersion, int columnsCount)
        {
            if (dataLogVersion >= 4 && columnsCount == 16)
            {
                return new Dictionary<DataHeader, int>()
                {
                    { DataHeader.DATE,  0 },
                    { DataHeader.TIME,  1 },
                    { DataHeader.GPS_STATUS, 2 },
                    { DataHeader.SATELLITES, 3 },
                    { DataHeader.LATITUDE,   4 },
                    { DataHeader.LONGITUDE,  5 },
                    { DataHeader.ALTITUDE,   6 },
                    { DataHeader.MODE,       7 },
                    { DataHeader.UNIT,       8 },
                    { DataHeader.CH4,        9 },
                    { DataHeader.CO2_PERTENTAGE,       10 },
                    { DataHeader.O2_PERCENTAGE,        11 },
                    { DataHeader.H2S_PPM,              12 },
                    { DataHeader.CO_PPM,               13 },
                    { DataHeader.C2H6_COMP_PERCENTAGE, 14 },
                    { DataHeader.CH4_PPM,              15 },
                };
            }
            else
            {
                return new Dictionary<DataHeader, int>();
            }
        }
    }
}

/*
 * Finds where a downloaded instrument file's header ends and its body starts, then reads the
 * header text. PreParser picks and caches a parser per FileDetails and stream: a byte-marker
 * parser for most files and a column-row detector for IRW CSV logs. APreParser slides a window
 * over the stream until the subclass's IsEndOfHeader matches and records EndOfHeader and
 * StartOfBody. ReadHeader then decodes the bytes before the end, cuts everything ahead of the
 * start marker and leaves the stream at the body; a bad header registers a fault and throws
 * FormatException.
 */
using System.Collections.Generic;
using IRwin.Model;
using IRwin.Model.FaultCollection;
using IRwin.Models;

namespace IRwin.Tools.FileParser
{
    class PreParser
    {
        /// <summary>
        /// Cached per FileDetails for the process lifetime; a call with equal details and another
        /// stream gets a new parser bound to that stream.
        /// </summary>
        private static readonly Dictionary<FileDetails, APreParser> preParsers = new Dictionary<FileDetails, APreParser>();


        public static APreParser GetParser(FileDetails details, System.IO.Stream fileStream)
        {
            if (preParsers.ContainsKey(details) && preParsers.GetValue(details)?.fileStream == fileStream)
            {
                return preParsers.GetValue(details);
            }

            APreParser preParser;
            if (details.Type == FileType.Csv)
            {
                // A CSV that is not an IRW log gets null, which is cached and returned as if it
                // were a parser.
                preParser = details.SubType == SubFileType.CSVLog ? new CSVPreParser(details, fileStream) : null;
            }
            else
            {
                // Every non-CSV type, Default included, uses the NORTADEX and EnD markers.
                preParser = new StringMarkerPreParser(details, fileStream, DEFAULT_HEADER_START, DEFAULT_HEADER_END);
            }

            preParsers[details] = preParser;
            return preParser;
        }

        public static APreParser GetParser(FileDetails details)
        {
            if (preParsers.ContainsKey(details))
            {
                return preParsers.GetValue(details);
            }

            return null;
        }

        public static string DEFAULT_HEADER_END = "EnD";
        public static string DEFAULT_HEADER_START = "NORTADEX";
    }

    abstract class APreParser
    {
        protected FileDetails fileDetails;
        protected internal System.IO.Stream fileStream;

        protected bool initilized;

        /// <summary>
        /// One less than the window, so each pass moves the window forward by one byte.
        /// </summary>
        protected virtual int BackUpLength => SearchLength - 1;

        public int EndOfHeader { get; protected set; }
        public int StartOfBody { get; protected set; }
        public string Separator { get; protected set; } = "\t";

        /// <summary>
        /// The default works because after the loop the stream sits one byte past the marker start,
        /// and adding the marker length minus one lands just past the marker.
        /// </summary>
        protected virtual int HeaderEndMarkerLength { get => BackUpLength; set { } }

        protected abstract int SearchLength { get; }
        protected abstract int FindStartOfHeader(string headerText);
        protected abstract bool IsEndOfHeader(byte[] searchBuffer);


        public APreParser(FileDetails fileDetails, System.IO.Stream fileStream)
        {
            this.fileDetails = fileDetails;
            this.fileStream = fileStream;
        }

        protected virtual int FindEndOfHeader()
        {
            // If the backup is not shorter than the read, the position never advances and the loop
            // would not end.
            if (SearchLength <= BackUpLength)
            {
                throw new System.InvalidOperationException(string.Format("SearchLength is not greater then BackUpLength will get stuck, SearchLength: {0}, BackUpLength:{1}", SearchLength, BackUpLength));
            }

            fileStream.Position = 0;
            byte[] searchBuffer = new byte[SearchLength];

            // The first test sees the zeroed buffer. Example with EnD at offset 100: reading bytes
            // 100 to 102 leaves position 103, backing up 2 gives 101, so EndOfHeader is 100 and
            // StartOfBody is 103.
            while (!IsEndOfHeader(searchBuffer))
            {
                if (fileStream.Read(searchBuffer, 0, SearchLength) < SearchLength && !IsEndOfHeader(searchBuffer))
                {
                    FaultModel.RegisterFault(FaultPart.COM_DOWNLOAD_FILE, FaultType.CORRUPTED_DATA, "Incomplete header in IRwin file.", fileDetails.FileName);
                    throw new System.FormatException("Incomplete header in IRwin file.");
                }
                fileStream.Position -= BackUpLength;
            }

            EndOfHeader = (int)(fileStream.Position - 1);
            fileStream.Position += HeaderEndMarkerLength;
            StartOfBody = (int)fileStream.Position;
            initilized = true;
            return (int)fileStream.Position;
        }

        public string ReadHeader()
        {
            if (!initilized)
            {
                FindEndOfHeader();
            }

            byte[] headerByteStream = new byte[EndOfHeader];

            fileStream.Position = 0;
            fileStream.Read(headerByteStream, 0, EndOfHeader);
            string header = System.Text.Encoding.UTF8.GetString(headerByteStream);

            int startOfHeader = FindStartOfHeader(header);
            if (startOfHeader > 0)
            {
                if (fileDetails.Type == FileType.Log)
                {
                    // Only when exactly five characters precede the start marker and the first
                    // four parse as an integer; otherwise the version is 0. The note is appended
                    // with no separator, before the prefix is cut.
                    int dataLogVersion = startOfHeader == 5 && int.TryParse(header.Substring(0, 4), out dataLogVersion) ? dataLogVersion : 0;
                    header += "Data log version;" + dataLogVersion;
                }

                IrwinLogger.Get().Info("Stripped out '" + header.Substring(0, startOfHeader) + "' at start of header.");
                header = header.Substring(startOfHeader);
            }
            else if (startOfHeader < 0)
            {
                FaultModel.RegisterFault(FaultPart.COM_DOWNLOAD_FILE, FaultType.CORRUPTED_DATA, "Failed to find start of header.", fileDetails.FileName);
                throw new System.FormatException("Incomplete header in IRwin file.");
            }

            // Leaves the stream at the body, so the caller's next read starts there.
            fileStream.Position = StartOfBody;
            return header;
        }
    }

    class StringMarkerPreParser : APreParser
    {
        protected readonly string headerStartMarker, headerEndMarker;

        public StringMarkerPreParser(FileDetails fileDetails, System.IO.Stream fileStream, string headerStartMarker, string headerEndMarker) : base(fileDetails, fileStream)
        {
            this.headerStartMarker = headerStartMarker;
            this.headerEndMarker = headerEndMarker;
        }

        /// <summary>
        /// The window is the size of the marker, so an exact, case-sensitive ASCII match means the
        /// window sits on the marker.
        /// </summary>
        protected override int SearchLength => headerEndMarker.Length;

        protected override int FindStartOfHeader(string headerText) => headerText.IndexOf(headerStartMarker);

        protected override bool IsEndOfHeader(byte[] searchBuffer) => System.Text.Encoding.ASCII.GetString(searchBuffer).Equals(headerEndMarker);

    }

    class CSVPreParser : APreParser
    {
        public CSVPreParser(FileDetails fileDetails, System.IO.Stream fileStream) : base(fileDetails, fileStream)
        {
            // Runs in the constructor so Separator is known before IsEndOfHeader splits cells; the
            // stream it moves is reset to 0 by FindEndOfHeader.
            FindSeperator(fileStream);
        }

        public static readonly string SeparatorAfter = "Date";

        private static readonly System.Text.RegularExpressions.Regex DateTimeRegex = new System.Text.RegularExpressions.Regex(@"(^[dD][aA][tT][eE].{1,3}[tT][iI][mM][eE])");

        protected override int SearchLength => 200;

        protected override int HeaderEndMarkerLength { get; set; }

        protected override int FindStartOfHeader(string headerText) => headerText.IndexOf(PreParser.DEFAULT_HEADER_START);

        /// <summary>
        /// Matches only a window that starts on a newline and whose next line has at least five
        /// cells, no more than half of them data-like: a column-name row. Example: six cells with
        /// three numbers pass, as 3 &lt;= 6 / 2. The row's length then becomes
        /// HeaderEndMarkerLength, so the row falls in neither header nor body.
        /// </summary>
        protected override bool IsEndOfHeader(byte[] searchBuffer)
        {
            var lines = System.Text.Encoding.ASCII.GetString(searchBuffer).Split('\n');
            if (lines.Length < 2 || lines[0].Length != 0)
            {
                return false;
            }
            var cells = lines[1].Split(new[] { Separator }, System.StringSplitOptions.None);
            if (cells.Length < 5)
            {
                return false;
            }

            int dataCellsCount = 0;
            foreach (var cell in cells)
            {
                if (IsLikelyDataCell(cell))
                {
                    dataCellsCount++;
                }
            }
            HeaderEndMarkerLength = lines[1].Length;
            return dataCellsCount <= (cells.Length / 2);
        }

        private void FindSeperator(System.IO.Stream fileStream)
        {
            Separator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            
            var reader = new System.IO.StreamReader(fileStream);
            while (!reader.EndOfStream)
            {
                var line = reader.ReadLine();
                // The regex anchors at the line start, so the first "Date" is at index 0 and the
                // separator is the character at index 4; "Date;Time;Temp" gives ";".
                if (line != null && line.IndexOf(SeparatorAfter, System.StringComparison.OrdinalIgnoreCase) >= 0 && DateTimeRegex.IsMatch(line))
                {
                    Separator = line.Substring(line.IndexOf(SeparatorAfter, System.StringComparison.OrdinalIgnoreCase) + SeparatorAfter.Length, 1);
                    return;
                }
            }
        }

        /// <summary>
        /// A lone dash counts as data; otherwise more than half the characters must be digits.
        /// Example: "12.5" has 3 digits of 4 and counts, but an empty cell does not.
        /// </summary>
        private bool IsLikelyDataCell(string cell)
        {
            if (cell.Equals("-"))
            {
                return true;
            }

            int digitCount = 0;
            foreach (var c in cell)
            {
                if (char.IsDigit(c))
                {
                    digitCount++;
                }
            }
            return (digitCount > (cell.Length / 2));
        }
    }
}

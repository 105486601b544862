/*
 * Entry point that turns a file stream into a parsed file. A pre-parser reads the raw header text,
 * the two-stage header parsing builds a GenericFileHeader, and then a log parser chosen by file
 * type, log data version or CSV subtype parses the stream. It returns null when no header text is
 * read for a CSV file, or when no parser fits the type or subtype.
 */
using IRwin.Model;
using IRwin.Model.IRwinFiles;
using System.IO;

namespace IRwin.Tools.FileParser
{
    public class IRwinFileParser
    {
        public static IRwinFile ParseFile(FileDetails fileDetails, Stream fileStream)
        {
            GenericFileHeader fileHeader = ParseHeader(fileDetails, fileStream);

            ILogFileParser logParser = null;

            switch (fileDetails.Type)
            {
                case FileType.Log:
                    // LogData is set only by GenericHeaderParser's "Data log version" handler, so
                    // a log header without that row is rejected here.
                    if (!fileHeader.Versions.ComponentVersions.ContainsKey(Component.LogData))
                    {
                        throw new System.InvalidOperationException("Tried to parse log file without a correctly parsed log file header!");
                    }

                    // Log data versions above 3.0.0 are parsed as text; 3.0.0 and below as binary.
                    if (fileHeader.Versions.ComponentVersions[Component.LogData] > new IRwinVersion(3, 0, 0))
                        logParser = new TextLogFileParser(fileDetails, fileHeader);
                    else
                        logParser = new BinLogFileParser(fileDetails, fileHeader);

                    break;
                case FileType.Csv:

                    switch (fileDetails.SubType)
                    {
                        case SubFileType.CSVLog:
                            logParser = new CSVLogFileParser(fileDetails, fileHeader);
                            break;
                        default:

                            break;
                    }
                    break;

                default:

                    break;
            }

            // Dat files and CSV subtypes other than CSVLog leave logParser null, which makes the
            // result null.
            return logParser?.Parse(fileStream);
        }

        private static GenericFileHeader ParseHeader(FileDetails fileDetails, Stream fileStream)
        {
            APreParser parser = PreParser.GetParser(fileDetails, fileStream);
            string fileHeader = parser?.ReadHeader();

            // The header text goes through ParseAndProduce, which parses it once, and is then
            // parsed again by the returned parser.
            return fileHeader == null ? null : HeaderParserFactory.ParseAndProduce(fileDetails, fileHeader).Parse(fileHeader);
        }
    }
}

/*
 * Chooses and builds header parsers for a file. ParseAndProduce works in two stages. First, a base
 * parser picked by file type reads name, serial number and version into a BaseFileHeader. Then the
 * file type, or for .dat files the file name, selects a HeaderType, and the version table yields a
 * GenericHeaderParser that carries that base header and the required keys. The caller runs Parse
 * on that second parser with the same header text.
 */
using IRwin.Model;
using IRwin.Model.IRwinFiles;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IRwin.Tools.FileParser
{
    class HeaderParserFactory
    {
        private const string FTG_INDICATOR = "FTG";
        private const string FT_INDICATOR = "FT";
        private const string GC_INDICATOR = "GC";

        /// <summary>
        /// Indexed by the digit that follows "FT" in a .dat file name, minus one.
        /// </summary>
        private static readonly HeaderType[] FT_TYPES = new[] { HeaderType.DAT_FT1, HeaderType.DAT_FT2, HeaderType.DAT_FT3, HeaderType.DAT_FT4 };

        /// <summary>
        /// Each header type has a list of parser constructors sorted by minimum version. Each list
        /// holds a single 3.0.0 entry, so Produce takes the single-entry path for any other main
        /// version. The DAT header types have no entry here and fall back to DEFAULT.
        /// </summary>
        private static readonly Dictionary<HeaderType, SortedList<IRwinVersion, Func<BaseFileHeader, GenericHeaderParser>>> Parsers = new Dictionary<HeaderType, SortedList<IRwinVersion, Func<BaseFileHeader, GenericHeaderParser>>>
        {
            { HeaderType.DEFAULT, new SortedList<IRwinVersion, Func<BaseFileHeader, GenericHeaderParser>>{
                { new IRwinVersion(3, 0, 0), baseHeader => new GenericHeaderParser(baseHeader, DefaultHeader.REQUIRED_KEYS)},
            } },
            { HeaderType.LOG, new SortedList<IRwinVersion, Func<BaseFileHeader, GenericHeaderParser>>{
                { new IRwinVersion(3, 0, 0), baseHeader => new GenericHeaderParser(baseHeader, LogHeader.REQUIRED_KEYS)},
            } },
            { HeaderType.CSV, new SortedList<IRwinVersion, Func<BaseFileHeader, GenericHeaderParser>>{
                { new IRwinVersion(3, 0, 0), baseHeader => new CSVHeaderParser(baseHeader, CSVHeader.REQUIRED_KEYS)},
            } }
        };

        /// <summary>
        /// An exact main-version match wins. A single-entry list is used for any version. Otherwise
        /// the newest entry not above the requested version is chosen.
        /// </summary>
        public static GenericHeaderParser Produce(HeaderType headerType, BaseFileHeader fileHeader)
        {
            SortedList<IRwinVersion, Func<BaseFileHeader, GenericHeaderParser>> list =
            Parsers.Keys.Contains(headerType) ? Parsers[headerType] : Parsers[HeaderType.DEFAULT];

            if (list.ContainsKey(fileHeader.Versions.MainVersion))
            {
                return list[fileHeader.Versions.MainVersion](fileHeader);
            }
            else if (list.Count == 1)
            {
                return list.Values.First()(fileHeader);
            }
            else
            {
                // When the key is not found, BinarySearch returns the complement of the insertion
                // index, which is the index of the first larger key. Example with keys 3.0.0 and
                // 4.0.0: version 3.5.0 gives ~1, so result is 1, then 0 after the decrement
                // (3.0.0). Version 2.0.0 gives 0, then -1, clamped to 0.
                int result = ~list.Keys.ToList().BinarySearch(fileHeader.Versions.MainVersion);
                // Overshot (Wechseln)
                result -= 1;
                result = result < 0 ? 0 : result;
                return list.Values[result](fileHeader);
            }
        }

        /// <summary>
        /// CSV headers use colon-separated cells and a special name row. Every other type uses the
        /// semicolon parser.
        /// </summary>
        public static BaseHeaderParser Produce(FileDetails fileDetail)
        {
            if (fileDetail.Type == FileType.Csv)
            {
                return new CSVBaseHeaderParser();
            }
            return new BaseHeaderParser();
        }

        /// <summary>
        /// The header text is parsed here by the base parser only to obtain the version and
        /// identity. The returned parser still has to parse the same text again.
        /// </summary>
        public static GenericHeaderParser ParseAndProduce(FileDetails fileDetails, string header)
        {
            return Produce(fileDetails, Produce(fileDetails).Parse(header));
        }

        public static GenericHeaderParser Produce(FileDetails fileDetail, BaseFileHeader basicFileHeader)
        {
            // Types other than Log, Dat and Csv keep DEFAULT and get only the default required
            // keys.
            HeaderType headerType = HeaderType.DEFAULT;
            switch (fileDetail.Type)
            {
                case FileType.Log:
                    headerType = HeaderType.LOG;
                    break;

                case FileType.Dat:
                    headerType = GetDatHeaderType(fileDetail.FileName);
                    break;

                case FileType.Csv:
                    headerType = HeaderType.CSV;
                    break;

                default:
                    break;
            }
            return Produce(headerType, basicFileHeader);
        }

        /// <summary>
        /// Matching is case-sensitive and tested in order. "FTG" is checked first because it also
        /// contains "FT". Only the first "FT" is examined: "x_FT3.dat" gives DAT_FT3, while "FT0"
        /// or "FT9" throws FormatException. A name ending right after "FT" makes Substring throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static HeaderType GetDatHeaderType(string filename)
        {
            if (filename.Contains(FTG_INDICATOR))
            {
                return HeaderType.DAT_FTG;
            }

            int index = filename.IndexOf(FT_INDICATOR);

            if (index >= 0)
            {
                if (int.TryParse(filename.Substring(index + 2, 1), out int ftIndex) && ftIndex > 0 && ftIndex < 5)
                {
                    return FT_TYPES[ftIndex - 1];
                }
                else
                {
                    throw new FormatException("Failed to parse ft type from filename: " + filename);
                }
            }

            else if (filename.Contains(GC_INDICATOR))
            {
                return HeaderType.DAT_GC;
            }

            throw new FormatException("Failed to parse valid dat header type from: " + filename);
        }
    }
}

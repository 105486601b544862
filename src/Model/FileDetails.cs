/*
 * Describes a listed file by name, creation time and size, sorting it into a FileType by extension
 * and a SubFileType by name fragments. IRwinFileDetails parses the instrument's comma-separated
 * list line and finds DAT subtypes, then passes them through the protected base constructor, which
 * classifies by extension first. Equality differs by class: base instances match on name and
 * creation time, IRwinFileDetails on its exact source text, which matters because these objects
 * key the parser cache.
 */
using System;
using System.IO;
using System.Globalization;
using IRwin.Tools;

namespace IRwin.Model
{
    public class FileDetails
    {
        public string FileName { get; } = string.Empty;
        public int Size { get; } = -1;
        public SubFileType SubType { get; }
        public FileType Type { get; }

        public DateTime? CreationTime { get; }

        /// <summary>
        /// FileName keeps the name as given, while the type comes from the name after
        /// FileUtil.RemoveExtraTxtEnding; the extension is upper-cased, so "a.bin" and "A.BIN" both
        /// give Binary.
        /// </summary>
        public FileDetails(string fileName, DateTime? creationTime, int size)
        {
            FileName = fileName;
            CreationTime = creationTime;
            Size = size;
            fileName = FileUtil.RemoveExtraTxtEnding(fileName);
            switch (Path.GetExtension(fileName).ToUpper())
            {
                case ".BIN":
                    Type = FileType.Binary;
                    break;
                case ".LOG":
                    Type = FileType.Log;
                    break;
                case ".TXT":
                    Type = FileType.Text;
                    break;
                case ".BMP":
                    Type = FileType.Image;
                    break;
                case ".DAT":
                    Type = FileType.Dat;
                    break;
                case ".CSV":
                    Type = FileType.Csv;
                    // This check is case-sensitive: "log_IRW.csv" gets CSVLog, while "log_irw.csv"
                    // keeps the default SubType.
                    if (fileName.Contains("IRW"))
                    {
                        SubType = SubFileType.CSVLog;
                    }
                    break;
                default:
                    Type = FileType.Default;
                    break;
            }

        }

        /// <summary>
        /// A Default subType keeps the subtype found from the name, such as CSVLog for an IRW csv.
        /// </summary>
        protected FileDetails(string fileName, DateTime? creationTime, int size, SubFileType subType) : this(fileName, creationTime, size)
        {
            if (subType != SubFileType.Default) SubType = subType;
        }

        /// <summary>
        /// Size, Type and SubType are ignored, so two entries with the same name and both creation
        /// times null compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is FileDetails details)
            {
                return FileName.Equals(details.FileName) && CreationTime.Equals(details.CreationTime);
            }

            return false;
        }

        public override int GetHashCode() => HashCode.Combine(FileName.GetHashCode(), CreationTime.GetHashCode());
    }

    public class IRwinFileDetails : FileDetails
    {
        private readonly string asString;

        /// <summary>
        /// The date goes before the size in invariant form, which is not the field order of a raw
        /// list line.
        /// </summary>
        public IRwinFileDetails(string fileName, DateTime creationTime, int size) : base(fileName, creationTime, size, ParseSubFileType(fileName))
        {
            asString = fileName + "," + creationTime.ToString(CultureInfo.InvariantCulture) + "," + size;
        }

        /// <summary>
        /// Reads one line of the instrument's file list: "NAME.EXT,size,packed-date-time".
        /// </summary>
        public IRwinFileDetails(string raw) : base(SplitAndParseName(raw, out string[] rawParts), ParseCreationTime(rawParts), ParseSize(rawParts), ParseSubFileType(rawParts))
        {
            asString = raw;
        }

        /// <summary>
        /// Splits once and hands the parts out through rawParts; base-call arguments run left to
        /// right, so the later parsers in that call see the filled array.
        /// </summary>
        private static string SplitAndParseName(string raw, out string[] rawParts)
        {
            rawParts = raw.Split(',');
            return ParseName(rawParts);
        }

        /// <summary>
        /// A line with no comma gives an empty name, and ParseSize then gives -1.
        /// </summary>
        private static string ParseName(string[] details)
        {
            return details.Length >= 2 ? details[0] : string.Empty;
        }

        private static DateTime? ParseCreationTime(string[] details)
        {
            // Needs exactly three fields and a value within int range; the high 16 bits hold a
            // FAT-style date and the low 16 bits the time with seconds halved. Example: 1383027658
            // splits into 21103 and 21450, giving 2021-03-15 10:30:20.
            if (details.Length == 3 && int.TryParse(details[2], out var raw))
            {
                int creationDate = raw >> 16;
                int creationTime = raw & 0xFFFF;
                // A zero time part yields null even when the date is set; an impossible field such
                // as month 0 makes DateTime throw and also ends at null.
                if (creationTime != 0)
                {
                    try
                    {
                        return new DateTime(
                            year: (creationDate >> 9) + 1980,
                            month: (creationDate >> 5) & 0x0F,
                            day: (creationDate) & 0x1F,
                            hour: (creationTime >> 11) & 0x1F,
                            minute: (creationTime >> 5) & 0x3F,
                            second: (creationTime & 0x1F) * 2
                        );
                    }
                    catch { /*Do nothing, bad input data*/ }
                }
            }
            return null;
        }

        private static int ParseSize(string[] details)
        {
            return details.Length >= 2 && int.TryParse(details[1], out var size) ? size : -1;
        }

        private static SubFileType ParseSubFileType(string[] details)
        {
            return ParseSubFileType(ParseName(details));
        }

        private static SubFileType ParseSubFileType(string filename)
        {
            // The extension test ignores case, but the GC, FTG and FT tests do not; FTG comes
            // before FT because any FTG name also contains FT. Example: "FTG01.DAT" gives
            // FNCTestGC and "FT01.DAT" gives FNCTest.
            if (filename.ToUpper().Contains(".DAT"))
            {
                if (filename.Contains("GC") && !filename.Contains("FTG"))
                {
                    return SubFileType.GCLog;
                }
                else if (filename.Contains("FTG"))
                {
                    return SubFileType.FNCTestGC;
                }
                else if (filename.Contains("FT"))
                {
                    return SubFileType.FNCTest;
                }
                else
                {
                    Models.IrwinLogger.Get().Warn("Looked for subtypes for dat file but didn't find any excpected. Is a subtype missing? Filename: " + filename);
                }
            }
            return SubFileType.Default;
        }

        /// <summary>
        /// Compares the whole source text, so the same file listed with another size or date is a
        /// different cache key.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is IRwinFileDetails details)
            {
                return asString.Equals(details.asString);
            }

            return false;
        }

        public override int GetHashCode() => asString.GetHashCode();
    }
}

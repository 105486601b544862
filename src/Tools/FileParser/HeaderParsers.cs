/*
 * Line-oriented header parsers. AHeaderParser splits the text into rows and cells, strips colons
 * from the first cell, and passes each row with at least two cells to a handler keyed by that
 * field name, or else to a handler registered under DEFAULT_HEADER_ROW_PARSER. Handlers fill one
 * fresh factory, which must report CanProduce before Produce builds the header. BaseHeaderParser
 * reads only name, serial number and version. GenericHeaderParser stores every field and records
 * the log data version. The CSV variants split on ':' and single out the device name row.
 */
using IRwin.Model;
using IRwin.Model.IRwinFiles;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IRwin.Tools.FileParser
{
    public abstract class AHeaderParser<HF, H> : IComparable
        where HF : IHeaderFactory<H>
        where H : BaseFileHeader
    {
        /// <summary>
        /// Rows are split only on '\n', so text with CRLF endings leaves a trailing '\r' on each
        /// row's last cell.
        /// </summary>
        protected virtual char RowDelimiter { get; } = '\n';
        protected virtual char CellDelimiter { get; } = ';';

        /// <summary>
        /// Every parser reports 3.0.0 here, so CompareTo between two parsers of the same type
        /// arguments returns 0.
        /// </summary>
        public IRwinVersion LeastVersion { get; } = new IRwinVersion(3, 0, 0);

        protected const string DEFAULT_HEADER_ROW_PARSER = "__DEFAULT_ROW_PARSER__";
        protected abstract Dictionary<string, Action<string, string, HF>> RowParsers { get; }

        protected abstract HF Factory { get; }

        public H Parse(string header)
        {
            // The shown subclasses build a new factory on each Factory access, so it is read once
            // and all rows fill the same instance.
            HF factory = Factory;

            string[] rows = header.Split(RowDelimiter);

            foreach (string row in rows)
            {
                string[] cell = RowSplitter(row);

                // Remove the ':' for a nice FIELD_IDENTIFIER
                cell[0] = cell[0].Replace(":", "");

                // Rows with a single cell, such as blank lines or rows without a delimiter, are
                // skipped. Cells after the second are ignored.
                if (cell.Length > 1)
                {
                    // An exact field name takes priority over the catch-all. BaseHeaderParser
                    // defines no catch-all, so it silently ignores unknown rows.
                    if (RowParsers.TryGetValue(cell[0], out var rowParser) ||
                        RowParsers.TryGetValue(DEFAULT_HEADER_ROW_PARSER, out rowParser))
                    {
                        rowParser(cell[0], cell[1], factory);
                    }
                }
            }

            if (!factory.CanProduce)
            {
                throw new System.FormatException("Could not find all needed header fields.");
            }

            return factory.Produce();
        }

        protected virtual string[] RowSplitter(string row) => row.Split(CellDelimiter);

        public int CompareTo(object obj)
        {
            // A null obj fails the type test and reaches the else branch, where obj.ToString()
            // throws NullReferenceException.
            if(obj is AHeaderParser < HF, H > headerParser)
            {
                return LeastVersion.CompareTo(headerParser.LeastVersion);
            }
            else
            {
                return LeastVersion.ToString().CompareTo(obj.ToString());
            }
        }
    }

    public class BaseHeaderParser : AHeaderParser<BaseHeaderFactory, BaseFileHeader>
    {
        protected override BaseHeaderFactory Factory => new BaseHeaderFactory();

        protected override Dictionary<string, Action<string, string, BaseHeaderFactory>> RowParsers { get; } = new Dictionary<string, Action<string, string, BaseHeaderFactory>>
        {
            { DefaultHeader.FIELD_NAME, (identifer, value, factory) => factory.Name = "IRwin " + value},
            { DefaultHeader.FIELD_SERIAL_NUMBER, (identifer, value, factory) => factory.SerialNumber = value},
            { DefaultHeader.FIELD_VERSION, (identifer, value, factory) => factory.Version = new IRWinComponentsVersions(new IRwinVersion(value))},
        };
    }

    public class GenericHeaderParser : AHeaderParser<GenericHeaderFactory<GenericFileHeader>, GenericFileHeader>
    {
        private readonly ISet<string> requiredKeys;

        public BaseFileHeader BaseHeader { get; }

        /// <summary>
        /// Each Parse gets a factory seeded with the required keys and the base header parsed in
        /// the first stage.
        /// </summary>
        protected override GenericHeaderFactory<GenericFileHeader> Factory => new GenericHeaderFactory<GenericFileHeader>(requiredKeys, BaseHeader);

        /// <summary>
        /// Every handler stores the field under its colon-stripped name, so a repeated field keeps
        /// its last value. The log version handler also registers the LogData component version,
        /// which IRwinFileParser uses to choose between text and binary log parsing.
        /// </summary>
        protected override Dictionary<string, Action<string, string, GenericHeaderFactory<GenericFileHeader>>> RowParsers { get; } = new Dictionary<string, Action<string, string, GenericHeaderFactory<GenericFileHeader>>>
        {
            { LogHeader.FIELD_SELECTED_GAS, (identifer, value, factory) =>
            {
                factory.Fields[identifer] = value;
            }},

            { LogHeader.FIELD_LOG_VERSION, (identifer, value, factory) =>
            {
                factory.Fields[identifer] = value;
                factory.AddComponentVersion(Component.LogData, new IRwinVersion(value));
            }},

            { DEFAULT_HEADER_ROW_PARSER, (identifer, value, factory) =>
            {
                factory.Fields[identifer] = value;
            }},
        };

        public GenericHeaderParser(BaseFileHeader baseHeader, ISet<string> requiredKeys)
        {
            BaseHeader = baseHeader;
            this.requiredKeys = requiredKeys;
        }
    }

    public class CSVBaseHeaderParser : BaseHeaderParser
    {
        protected override char CellDelimiter { get; } = ':';

        protected override string[] RowSplitter(string row)
        {
            // A row containing the name field is split on that text instead of on colons. The
            // value is the rest of the row, trimmed.
            if (row.Contains(DefaultHeader.FIELD_NAME))
            {
                return new[] { DefaultHeader.FIELD_NAME, row.Replace(DefaultHeader.FIELD_NAME, "").Trim() };
            }

            return base.RowSplitter(row);
        }
    }
    public class CSVHeaderParser : GenericHeaderParser
    {
        protected override char CellDelimiter { get; } = ':';

        public CSVHeaderParser(BaseFileHeader baseHeader, ISet<string> requiredKeys) : base(baseHeader, requiredKeys)
        {

        }

        /// <summary>
        /// When a row has more than two colon-separated parts, all but the last two form the
        /// identifier and the last two, rejoined with ':', form the value. Example: "a:b:c" gives
        /// {"a", "b:c"}; "a:b:c:d" gives {"a:b", "c:d"}.
        /// </summary>
        protected override string[] RowSplitter(string row)
        {
            if (row.Contains(DefaultHeader.FIELD_NAME))
            {
                return new[] { DefaultHeader.FIELD_NAME, row.Replace(DefaultHeader.FIELD_NAME, "").Trim() };
            }
            else
            {
                var parts = row.Split(CellDelimiter);
                if (parts.Length > 2)
                {
                    string identifer = "";
                    string val = "";
                    string identSep = "";
                    string valSep = "";

                    for (int i = 0; i < parts.Length; i++)
                    {
                        if (i < parts.Length - 2)
                        {
                            identifer += identSep + parts[i];
                            identSep = CellDelimiter.ToString();
                        }
                        else
                        {
                            val += valSep + parts[i];
                            valSep = CellDelimiter.ToString();
                        }
                    }

                    return new[] { identifer, val };
                }
                // Rows with at most one colon are returned as split, and the base Parse then skips
                // the single-cell ones.
                return parts;
            }
        }
    }
}

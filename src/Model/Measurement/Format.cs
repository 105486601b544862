using IRwin.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using static IRwin.Model.IRwinModel;

namespace IRwin.Model.Measurement
{
    /// <summary>
    /// Format of a measurement file.
    /// </summary>
    internal sealed class Format : IFormat
    {
        /// <summary>
        /// Rows of cells as read from the file; every index list below refers to positions in this
        /// outer list.
        /// </summary>
        private readonly List<List<string>> fileData;
        private readonly bool blankRows;
        private readonly List<int> blankRowsIndexes;
        private readonly bool redundantRows;
        private readonly List<int> redundantRowsIndexes;
        private readonly bool dataDefinitionRow;
        private readonly int dataDefinitionRowIndex;
        private readonly bool lastCalibrationRows;
        private readonly List<int> lastCalibrationRowsIndexes;

        private readonly LEL_LEVEL lelLevel;

        /// <summary>
        /// Maps each recognised header to its column in the data rows; headers absent from the file
        /// have no entry.
        /// </summary>
        private readonly Dictionary<DataHeader, int> headerColumnIndexes = new Dictionary<DataHeader, int>();

        /// <summary>
        /// Create a format from a builder.
        /// </summary>
        /// <param name="builder"></param>
        private Format(Builder builder)
        {
            // The format shares the builder's lists and dictionary rather than copying them, so
            // later changes to the builder show through here.
            this.fileData = builder.fileData;

            this.headerColumnIndexes = builder.HeaderColumnIndexes;

            this.blankRows = builder.blankRows;
            this.blankRowsIndexes = builder.blankRowsIndexes;

            this.redundantRows = builder.redundantRows;
            this.redundantRowsIndexes = builder.redundantRowsIndexes;

            this.dataDefinitionRow = builder.dataDefinitionRow;
            this.dataDefinitionRowIndex = builder.dataDefinitionRowIndex;

            this.lastCalibrationRows = builder.lastCalibrationRows;
            this.lastCalibrationRowsIndexes = builder.lastCalibrationRowsIndexes;

            this.lelLevel = builder.lelLevel;
        }

        public List<List<string>> File()
        {
            return fileData;
        }

        public Dictionary<DataHeader, int> HeaderColumnIndexes()
        {
            return headerColumnIndexes;
        }

        public IRwinModel.LEL_LEVEL LELLevel()
        {
            return lelLevel;
        }

        public bool HasBlankRows()
        {
            return this.blankRows;
        }

        public List<int> BlankRowsIndexes()
        {
            return this.blankRowsIndexes;
        }

        public bool HasRedundantRows()
        {
            return this.redundantRows;
        }

        public List<int> RedundantRowsIndexes()
        {
            return this.redundantRowsIndexes;
        }

        public bool HasDataDefinitionRow()
        {
            return this.dataDefinitionRow;
        }

        public int DataDefinitionRowIndex()
        {
            return this.dataDefinitionRowIndex;
        }

        public List<int> LastCalibrationRowsIndexes()
        {
            return this.lastCalibrationRowsIndexes;
        }

        public bool HasLastCalibrationRows()
        {
            return this.lastCalibrationRows;
        }

        /// <summary>
        /// Builder for a format.
        /// </summary>
        public sealed class Builder : IFormatBuilder
        {
            internal List<List<string>> fileData;

            internal Dictionary<DataHeader, int> HeaderColumnIndexes = new Dictionary<DataHeader, int>();

            internal IRwinModel.LEL_LEVEL lelLevel = LEL_LEVEL.LEL_NA;

            internal bool blankRows { get; private set; }
            /// <summary>
            /// Index sets collect duplicates away; Build copies them into the public lists in
            /// ascending order.
            /// </summary>
            private readonly HashSet<int> _blankRowsIndexes = new HashSet<int>();
            internal readonly List<int> blankRowsIndexes = new List<int>();

            internal bool lastCalibrationRows { get; private set; }
            private readonly HashSet<int> _lastCalibrationRowsIndexes = new HashSet<int>();
            internal readonly List<int> lastCalibrationRowsIndexes = new List<int>();

            internal bool redundantRows { get; private set; }
            private readonly HashSet<int> _redundantRowsIndexes = new HashSet<int>();
            internal readonly List<int> redundantRowsIndexes = new List<int>();

            internal bool dataDefinitionRow { get; private set; }
            /// <summary>
            /// -1 means no data definition row; check dataDefinitionRow before using it.
            /// </summary>
            internal int dataDefinitionRowIndex = -1;

            /// <summary>
            /// Add the all the text from a file in the format.
            /// </summary>
            /// <param name="fileData"></param>
            public IFormatBuilder AddFile(List<List<string>> fileData)
            {
                this.fileData = ValidationUtil.RequireNonNull(fileData);
                return this;
            }

            /// <summary>
            /// Add the column indexes to where the actual data are located.
            /// </summary>
            /// <param name="indexes"></param>
            /// <returns></returns>
            public IFormatBuilder AddHeaderColumnIndexes(Dictionary<DataHeader, int> indexes)
            {
                // Stored by reference and not null-checked; a null here reaches the format and the
                // producer's Init as null.
                this.HeaderColumnIndexes = indexes;
                return this;
            }

            /// <summary>
            /// Sets the LEL level for this format.
            /// </summary>
            /// <param name="level"></param>
            /// <returns></returns>
            public IFormatBuilder SetLelLevel(IRwinModel.LEL_LEVEL level)
            {
                // The first level set wins; a later different level marks the format
                // LEL_UNDEFINED, which then sticks because it is no longer LEL_NA. Example: set A
                // then A stays A, set A then B gives LEL_UNDEFINED.
                if (lelLevel == LEL_LEVEL.LEL_NA)
                {
                    lelLevel = level;
                }
                else if (lelLevel != level)
                {
                    lelLevel = LEL_LEVEL.LEL_UNDEFINED;
                }

                return this;
            }

            /// <summary>
            /// Add a index to the blank rows index list. These rows are blank rows and should not be determined as data.
            /// </summary>
            /// <param name="index"></param>
            /// <returns></returns>
            public IFormatBuilder AddBlankRowIndex(int index)
            {
                // The flag turns true even when the index was already present.
                _blankRowsIndexes.Add(index);
                this.blankRows = true;
                return this;
            }

            /// <summary>
            /// Add multiple index to the blank rows index list. These rows are blank rows and should not be determined as data.
            /// </summary>
            /// <param name="indexes"></param>
            /// <returns></returns>
            public IFormatBuilder AddBlankRowsIndexes(List<int> indexes)
            {
                // The flag turns true even when the list is empty, so HasBlankRows can be true
                // with no indexes.
                _blankRowsIndexes.UnionWith(ValidationUtil.RequireNonNull(indexes));
                this.blankRows = true;
                return this;
            }

            /// <summary>
            /// Add a index to the redundant rows index list. These rows are the same as the blank rows but filled with crap.
            /// </summary>
            /// <param name="index"></param>
            /// <returns></returns>
            public IFormatBuilder AddRedundantRowIndex(int index)
            {
                _redundantRowsIndexes.Add(index);
                this.redundantRows = true;
                return this;
            }

            /// <summary>
            /// Add multiple index to the rdundant rows index list. These rows are the same as the blank rows but filled with crap.
            /// </summary>
            /// <param name="indexes"></param>
            /// <returns></returns>
            public IFormatBuilder AddRedundantRowsIndexes(List<int> indexes)
            {
                // As with blank rows, an empty list still sets the flag.
                _redundantRowsIndexes.UnionWith(ValidationUtil.RequireNonNull(indexes));
                this.redundantRows = true;
                return this;
            }

            /// <summary>
            /// Add the data definition row index. This row defines where the proceeding data will be located in the file.
            /// </summary>
            /// <param name="index"></param>
            /// <returns></returns>
            public IFormatBuilder AddDataDefinitionRowIndex(int index)
            {
                // Calling this again replaces the earlier index; only one definition row is kept.
                this.dataDefinitionRowIndex = index;
                this.dataDefinitionRow = true;
                return this;
            }

            /// <summary>
            /// Add a index to the last calibration rows index list.
            /// </summary>
            /// <param name="index"></param>
            /// <returns></returns>
            public IFormatBuilder AddLastCalibrationRowIndex(int index)
            {
                _lastCalibrationRowsIndexes.Add(index);
                this.lastCalibrationRows = true;
                return this;
            }

            /// <summary>
            /// Builds a format from a builder.
            /// </summary>
            /// <returns></returns>
            public IFormat Build()
            {
                // A file is the only required input; every other part may stay at its default.
                if (fileData == null)
                {
                    throw new InvalidOperationException("no fileData was given, call AddFile().");
                }

                // Build appends to the same lists each time, so calling it twice repeats every
                // index.
                blankRowsIndexes.AddRange(_blankRowsIndexes.ToList<int>());
                blankRowsIndexes.Sort((v1, v2) => v1.CompareTo(v2));

                redundantRowsIndexes.AddRange(_redundantRowsIndexes.ToList<int>());
                redundantRowsIndexes.Sort((v1, v2) => v1.CompareTo(v2));

                lastCalibrationRowsIndexes.AddRange(_lastCalibrationRowsIndexes.ToList<int>());
                lastCalibrationRowsIndexes.Sort((v1, v2) => v1.CompareTo(v2));

                return new Format(this);
            }

        }
    }
}

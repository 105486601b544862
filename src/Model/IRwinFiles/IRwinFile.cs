/*
 * Models a parsed device file as its file details plus a header. Table files also hold typed rows
 * and a set of used columns of an enum type. IRWinComponentsVersions pairs a main version with a
 * per-component version map.
 */
using System.Collections.Generic;
using System.Linq;
using IRwin.Models.IrwinCommunication;
using Newtonsoft.Json;
using static IRwin.Model.IRwinModel;
using System;
using IRwin.Tools;
using Enum = System.Enum;

namespace IRwin.Model.IRwinFiles
{
    public class IRWinComponentsVersions
    {
        public IRwinVersion MainVersion { get; }
        /// <summary>
        /// Starts empty and stays mutable after construction, so component versions can be added
        /// after the object exists.
        /// </summary>
        public Dictionary<Component, IRwinVersion> ComponentVersions { get; } = new Dictionary<Component, IRwinVersion>();

        public IRWinComponentsVersions(IRwinVersion mainVersion)
        {
            this.MainVersion = mainVersion;
        }
    }

    public abstract class IRwinFile
    {
        public FileDetails FileDetails { get; }
        public BaseFileHeader FileHeader { get; }

        public IRwinFile(FileDetails fileDetails, BaseFileHeader fileHeader)
        {
            this.FileDetails = fileDetails;
            this.FileHeader = fileHeader;
        }
    }

    public abstract class IRwinTableFile<R, C> : IRwinFile
    {
        public List<R> Rows { get; }
        public ISet<C> UsedColoumns { get; }

        /// <summary>
        /// Lists every member of the column enum, not only those in UsedColoumns, each converted
        /// with GetAsString. Enum.GetValues throws an ArgumentException if C is not an enum type.
        /// </summary>
        public IEnumerable<string> Columns
            => from c
                in Enum.GetValues(ColumnsType).Cast<Enum>()
               select c.GetAsString();

        protected Type ColumnsType => typeof(C);

        public IRwinTableFile(FileDetails fileDetails, BaseFileHeader fileHeader, List<R> rows, ISet<C> usedColoumns)
            : base(fileDetails, fileHeader)
        {
            this.Rows = rows;
            this.UsedColoumns = usedColoumns;
        }
    }
}

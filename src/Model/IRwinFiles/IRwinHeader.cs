/*
 * Holds a file header's name, serial number and component versions, with a subtype that adds
 * free-form key/value fields.
 */
using System.Collections.Generic;
using IRwin.Models.IrwinCommunication;
using static IRwin.Model.IRwinModel;

namespace IRwin.Model.IRwinFiles
{
    public class BaseFileHeader
    {
        public string Name { get; }
        public string SerialNumber { get; }
        public IRWinComponentsVersions Versions { get; }

        public BaseFileHeader(string name, string serialNumber, IRWinComponentsVersions version)
        {
            this.Name = name;
            this.SerialNumber = serialNumber;
            this.Versions = version;
        }

        /// <summary>
        /// The copy shares the same IRWinComponentsVersions instance, so versions added through
        /// either header show in both.
        /// </summary>
        public BaseFileHeader(BaseFileHeader copyHeader) :
            this(copyHeader.Name, copyHeader.SerialNumber, copyHeader.Versions)
        {
        }
    }

    public class GenericFileHeader : BaseFileHeader
    {
        public Dictionary<string, string> Fields { get; }

        public GenericFileHeader(BaseFileHeader baseHeader, Dictionary<string, string> fields) : base(baseHeader)
        {
            // The dictionary is kept by reference, so later changes made by the caller show up in
            // the header.
            this.Fields = fields;
        }
    }
}

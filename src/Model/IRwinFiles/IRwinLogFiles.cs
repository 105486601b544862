/*
 * Defines a log file as a table whose rows each carry an optional timestamp, a GPS fix, a mode, a
 * CH4 unit and nullable gas readings keyed by the DATA_COLUMNS enum. The enum serves as the column
 * type, so the file's Columns list follows its members.
 */
using System;
using System.Collections.Generic;
using IRwin.Models.IrwinCommunication;
using IRwin.Tools;
using static IRwin.Model.IRwinModel;

namespace IRwin.Model.IRwinFiles
{
    public class IRwinLogFile : IRwinTableFile<IRwinLogRow, IRwinLogFile.DATA_COLUMNS>
    {

        public IRwinLogFile(FileDetails fileDetails, BaseFileHeader fileHeader, List<IRwinLogRow> rows, ISet<DATA_COLUMNS> usedColumns)
            : base(fileDetails, fileHeader, rows, usedColumns)
        {
        }

        /// <summary>
        /// Members have implicit values 0 to 7 in declaration order, which is the order
        /// Enum.GetValues yields them for Columns. The Name attribute holds each column's text.
        /// </summary>
        public enum DATA_COLUMNS
        {
            [Name("CH4")]
            CH4,
            [Name("CH4 PPM")]
            CH4_PPM,
            [Name("CH4 PPM RAW")]
            CH4_PPM_RAW,
            [Name("CO2")]
            CO2,
            [Name("O2")]
            O2,
            [Name("H2S")]
            H2S,
            [Name("CO")]
            CO,
            [Name("C2H6")]
            C2H6
        }
    }

    public class IRwinLogRow
    {
        public DateTime? DateTime { get; }
        public GpsFix GpsFix { get; }
        public IRwin_MODES Mode { get; }
        /// <summary>
        /// A reading can be null, and a column can also be absent from the dictionary, since
        /// nothing here requires every key.
        /// </summary>
        public Dictionary<IRwinLogFile.DATA_COLUMNS, double?> DataCells { get; }
        public UNITS Ch4Unit { get; }

        public IRwinLogRow(DateTime? dateTime, GpsFix gpsFix, IRwin_MODES mode, UNITS ch4Unit, Dictionary<IRwinLogFile.DATA_COLUMNS, double?> dataCells)
        {
            this.DateTime = dateTime;
            this.GpsFix = gpsFix;
            this.Mode = mode;
            this.DataCells = dataCells;
            this.Ch4Unit = ch4Unit;
        }
    }

    public class GpsFix
    {
        public GpsStatus? Status { get; }
        public int? SatelliteCount { get; }
        public double? Latitude { get; }
        public double? Longitude { get; }
        public double? Altitude { get; }

        /// <summary>
        /// Every parameter defaults to null, so new GpsFix() stands for a row with no fix data.
        /// </summary>
        public GpsFix(GpsStatus? status = null, int? satelliteCount = null, double? latitude = null, double? longitude = null, double? altitude = null)
        {
            this.Status = status;
            this.SatelliteCount = satelliteCount;
            this.Latitude = latitude;
            this.Longitude = longitude;
            this.Altitude = altitude;
        }
    }
}

/*
 * Parses CSV log bodies by reusing the TextLogFileParser row pipeline and overriding only the
 * CSV-specific parts: the separator, row acceptance, GPS status text, mode text and date text.
 * Numbers are read with the current culture. Rows are accepted on column count, without a CRC
 * check.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using IRwin.Model;
using IRwin.Model.IRwinFiles;
using IRwin.Model.Measurement;
using IRwin.Models.IrwinCommunication;
using IRwin.Properties;

namespace IRwin.Tools.FileParser
{
    public class CSVLogFileParser : TextLogFileParser
    {
        protected override String CellDelimiter { get; } = ",";

        /// <summary>
        /// Exact, case-sensitive match from the localized status texts; any other text, or null,
        /// gives a null status.
        /// </summary>
        private readonly Dictionary<String, GpsStatus> GPSstrings = new Dictionary<String, GpsStatus>
        {
            {Resources.gps_nogps, GpsStatus.NO_GPS},
            {Resources.gps_nofix, GpsStatus.NO_FIX},
            {Resources.gps_fix2d, GpsStatus.FIX_2D},
            {Resources.gps_fix3d, GpsStatus.FIX_3D}
        };

        public CSVLogFileParser(FileDetails fileDetails, GenericFileHeader fileHeader) : base(fileDetails, fileHeader)
        {
            // The separator that PreParser detects replaces the "," default.
            CellDelimiter = PreParser.GetParser(fileDetails).Separator;
            // Lets a decimal comma parse in cultures that use one.
            doubleParseFormat = CultureInfo.CurrentCulture;
        }

        protected override Boolean IsValidRow(String row)
        {
            string[] cells = row.Split(new[] {CellDelimiter}, StringSplitOptions.None);
            // The row must split into exactly as many cells as the format has header columns, and
            // its first cell must not contain CSVPreParser.SeparatorAfter.
            return fileFormat.HeaderColumnIndexes().Count == cells.Length
                   && cells[0].IndexOf(CSVPreParser.SeparatorAfter, StringComparison.OrdinalIgnoreCase) < 0;
        }


        protected override GpsFix ParseGpsCells(
            string status,
            string satelliteCount,
            string latitude,
            string longitude,
            string altitude
        )
        {
            GpsStatus? statusObj = null;
            if (status != null && GPSstrings.ContainsKey(status))
            {
                statusObj = GPSstrings[status];
            }

            return new GpsFix(
                statusObj,
                ParseGpsSatelliteCount(satelliteCount),
                ParseGpsCoordinatePart(latitude),
                ParseGpsCoordinatePart(longitude),
                ParseGpsCoordinatePart(altitude)
            );
        }

        protected override IRwin_MODES ParseMode(String modeCell)
        {
            // Unknown mode text falls back to IRW_ROOT and does not reject the row.
            return IRWinModes.TryParse(modeCell, out IRWinMode mode) ? mode.Value : IRwin_MODES.IRW_ROOT;
        }

        protected override DateTime? ParseDate(String date, String time)
        {
            // Date and time are joined with a space and parsed by current-culture rules; a failure
            // gives a null date and still keeps the row.
            return DateTime.TryParse(date + " " + time, out DateTime rowDatetime) ? rowDatetime : (DateTime?) null;
        }
    }
}

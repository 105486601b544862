/*
 * Each column kind carries a display name and a regular expression used to recognise its header
 * cell. Case is handled by character classes such as [dD], not by a regex option, and most
 * patterns are unanchored, so they also match inside longer header text.
 */
namespace IRwin.Model.Measurement
{
    public enum DataHeader
    {
        [DataHeader("Date", @"([dD][aA][tT][eE])")]
        DATE,

        [DataHeader("Time", @"([tT][iI][mM][eE])")]
        TIME,

        [DataHeader("GPS Status", @"([gG][pP][sS][\s]+[sS][tT][aA][tT][uU][sS])")]
        GPS_STATUS,

        [DataHeader("Sat.", @"([sS][aA][tT][.])")]
        SATELLITES,

        [DataHeader("Lat", @"([lL][aA][tT])")]
        LATITUDE,

        [DataHeader("Long", @"([lL][oO][nN][gG])")]
        LONGITUDE,

        [DataHeader("Alt", @"([aA][lL][tT])")]
        ALTITUDE,

        [DataHeader("Mode", @"([mM][oO][dD][eE])")]
        MODE,

        [DataHeader("CH4", @"([cC][hH][4])")]
        CH4,

        /// <summary>
        /// Matches only an empty or whitespace-only cell, so a blank header cell is read as UNIT.
        /// </summary>
        [DataHeader("Unit", @"^\s*$")]
        UNIT,

        [DataHeader("CO2 %", @"([cC][oO][2][\s]*[%])")]
        CO2_PERTENTAGE,

        /// <summary>
        /// Anchored with ^, because the text "CO2 %" contains "O2 %" and would otherwise match O2
        /// as well as CO2.
        /// </summary>
        [DataHeader("O2 %", @"(^[oO][2][\s]*[%])")]
        O2_PERCENTAGE,

        [DataHeader("H2S PPM", @"([hH][2][sS][\s]+[pP][pP][mM])")]
        H2S_PPM,

        [DataHeader("CO PPM", @"([cC][oO][\s]+[pP][pP][mM])")]
        CO_PPM,

        [DataHeader("C2H6-comp %", @"([cC][2][hH][6][\s]*[-][\s]*[cC][oO][mM][pP][\s]*[%])")]
        C2H6_COMP_PERCENTAGE,

        /// <summary>
        /// Requires exactly one whitespace character; a cell reading "CH4 PPM" is also matched by
        /// the unanchored CH4 pattern.
        /// </summary>
        [DataHeader("CH4 PPM %", @"([cC][hH][4][\s][pP][pP][mM])")]
        CH4_PPM
    }
}

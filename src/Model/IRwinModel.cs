/*
 * Turns files downloaded from a gas measuring instrument into CSV text, saved files and PDF
 * reports, and supplies the CH4 unit conversions and the packet and stream decoding used around
 * that download. ParseTransmittedFile is the entry point. It first feeds the stream to
 * IRwinFileParser for the file viewer, rewinds, then picks a parser from substrings of the file
 * name: ParseGC, ParseLogStd, a plain byte copy, or ParseFncTest. Each of these fills a
 * MemoryStream that is then saved or turned into a PDF on a worker thread. ParseLogStd reads a
 * text info line ending in "EnD" and hands the rest to either the CRC-checked text row parser
 * ParseStdLog or the fixed-size binary record parser ParseOldFormatStdLog. Progress and failures
 * go to the shared FileStatusInfo, the progress callback and FaultModel, while ValidateXComPackage
 * checks transfer packages and ParseStreamData decodes live stream messages.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Windows;
using System.Xml.Linq;
using System.Reflection;
using System.Globalization;
using System.Collections.Generic;
using NLog;
using System.IO.Compression;

using IRwin.Models;
using IRwin.Tools;
using IRwin.Tools.Pdf;
using IRwin.Tools.Pdf.Data;
using IRwin.Model.FaultCollection;
using IRwin.Tools.FileParser;
using IRwin.Models.IrwinCommunication;
using IRwin.Model.IRwinFiles;

namespace IRwin.Model
{
    /// <summary>
    /// Three instance properties pass straight through to SettingsModel.Default and everything else
    /// is static; the parsers receive these settings as arguments rather than reading the
    /// properties.
    /// </summary>
    public class IRwinModel
    {
        /// <summary>
        /// Command bytes accepted by ValidateXComPackage; any other command byte is rejected before
        /// the buffer is looked at. SOH selects a 128-byte payload, EOT skips the payload and CRC
        /// checks, and every other listed value is validated as a 1024-byte payload.
        /// </summary>
        public enum XCOMCOMMAND : byte
        {
            SOH = 1,
            STX = 3,
            EOT = 4,
            ACK = 6,
            NACK = 21,
            CAN = 24,
            CTRLZ = 26,
            C = 0x43
        }

        /// <summary>
        /// Chooses the divisor in ConvertPercentToLel and ConvertLelToPPM: LEL_4_4 uses 0.044,
        /// LEL_5_0 uses 0.05, and LEL_NA or LEL_UNDEFINED make both conversions return their input
        /// unchanged.
        /// </summary>
        public enum LEL_LEVEL
        {
            LEL_4_4 = 0,
            LEL_5_0 =1,
            LEL_NA=2,
            LEL_UNDEFINED=3
        }
        /// <summary>
        /// The member order matches TranslatedCh4Units, so a UNITS value cast to int indexes its
        /// translated label; ConvertCh4ToPPM and the CH4 unit column in ParseStdLog both switch on
        /// these values.
        /// </summary>
        public enum UNITS
        {
            PPM,
            PERCENT_LEL,
            VOL_PERCENT,
            GAS_IN_AIR,
            PERCENT
        }

        /// <summary>
        /// Character offsets into a stream message, added to 2 in ParseStreamData; the
        /// two-character mode field at offset 16 ends at index 20, which is the exact message
        /// length that method demands.
        /// </summary>
        public enum SENSORDATAOFFSET
        {
            CH4 = 0,
            CO2 = 8,
            MMODE = 16
        }

        /// <summary>
        /// Used only inside ConvertCH4toString to track whether the text it produced is in ppm;
        /// that method returns true for PERCENT.
        /// </summary>
        private enum GAS_UNIT { PPM, PERCENT };

        /// <summary>
        /// These indicators are matched with Contains anywhere in the downloaded file name, so one
        /// name can match several. "FT" is part of "FTG", and "GC" can occur in a name that also
        /// holds "LOG". That is why ParseTransmittedFile tests GC files first and excludes "FTG"
        /// from the function test branch.
        /// </summary>
        private const String INDICATOR_BIN = "BIN";
        private const String INDICATOR_BMP = "BMP";
        private const String INDICATOR_LOG_GC = "GC";
        private const String INDICATOR_FNC_TEST_GC = "FTG";
        private const String INDICATOR_LOG_STD = "LOG";
        private const String INDICATOR_FNC_TEST = "FT";
        /// <summary>
        /// Volume percent of CH4 that equals 1 %LEL at each LEL level, e.g. 2.2 vol% / 0.044 = 50
        /// %LEL. As float constants they enter double arithmetic as float approximations, so
        /// conversions can land a hair away from round numbers.
        /// </summary>
        private const float CH4_LEL_DIVISOR_4_4 = 0.044f;
        private const float CH4_LEL_DIVISOR_5_0 = 0.05f;
        private const float C3H8_LEL_DIVISOR = 0.017f;
        /// <summary>
        /// First character that ParseStreamData requires before it decodes a stream message.
        /// </summary>
        private const String streamdataindicator = "S";
        /// <summary>
        /// Read once when the type is initialized, so a later culture change in the process does
        /// not reach the function test header lines that use it.
        /// </summary>
        private static readonly String ListSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
        private static readonly string NewLine = Environment.NewLine;
        /// <summary>
        /// Placeholder written into function test CSV header lines whose date, GPS or temperature
        /// bytes couldn't be read.
        /// </summary>
        private static readonly String NoValue = "-----";
        /// <summary>
        /// Indexed directly by the status bytes of the GC results block. A status byte above 4
        /// throws inside ParseGC's results try block, whose catch then sets the gas type to
        /// NotClassified and skips the remaining result lines.
        /// </summary>
        private static readonly String[] GasStatuses = { "NOT ANALYZED", "GAS NOT PRESENT", "GAS PRESENT", "GAS UNCERTAIN PRESENCE", "GC ABORTED" };
        public static readonly String[] GasTypesTranslated = { Properties.strings.pdf_gc_gas_not_classified, Properties.strings.pdf_gc_gas_ng_ethane, Properties.strings.pdf_gc_gas_methane, Properties.strings.pdf_gc_gas_lpg, Properties.strings.pdf_gc_gas_not_identified, Properties.strings.pdf_gc_gas_contaminated };
        /// <summary>
        /// Indexed by the GPS status number in field 2 of a text log row; a number outside 0–3
        /// throws and ParseStdLog drops that row. Same order as TranslatedGpsStatuses.
        /// </summary>
        private static readonly String[] GpsStatuses = { Properties.Resources.gps_nogps, Properties.Resources.gps_nofix, Properties.Resources.gps_fix2d, Properties.Resources.gps_fix3d };
        public static readonly String[] TranslatedGpsStatuses = { Properties.strings.gps_nogps, Properties.strings.gps_nofix, Properties.strings.gps_fix2d, Properties.strings.gps_fix3d };
        /// <summary>
        /// Ordered like the UNITS members, PPM first and PERCENT last, so a cast UNITS value picks
        /// its label.
        /// </summary>
        public static readonly String[] TranslatedCh4Units = { Properties.strings.fv_ppm, Properties.strings.fv_lel, Properties.strings.fv_volper, Properties.strings.fv_gia, Properties.strings.fv_per };

        //settings
        public bool LogOnlyInPpm
        {
            get
            {
                return SettingsModel.Default.LogOnlyInPpm;
            }
            set
            {
                // Assigns to the shared settings object only when the value actually changes; the
                // getter reads SettingsModel.Default directly, so every instance sees the same
                // value.
                if (value != SettingsModel.Default.LogOnlyInPpm)
                {
                    SettingsModel.Default.LogOnlyInPpm = value;
                }
            }
        }

        public bool SaveWithoutHeader
        {
            get
            {
                return SettingsModel.Default.SaveWithoutHeader;
            }
            set
            {
                if (value != SettingsModel.Default.SaveWithoutHeader)
                {
                    SettingsModel.Default.SaveWithoutHeader = value;
                }
            }
        }
        public bool StreamOnlyInPpm
        {
            get
            {
                return SettingsModel.Default.StreamOnlyInPpm;
            }
            set
            {
                if (value != SettingsModel.Default.StreamOnlyInPpm)
                {
                    SettingsModel.Default.StreamOnlyInPpm = value;
                }
            }
        }

        /// <summary>
        /// Checks one received transfer package. buffer[0] holds the package number and buffer[1]
        /// its bitwise complement; the payload follows from index 2, and the two bytes after the
        /// payload hold its CRC-16, high byte first. The command byte arrives separately. packageNr
        /// is the last accepted number and advances only when the number matches and, for data
        /// packages, the CRC matches too. Every rejection registers a COM_DOWNLOAD_FILE fault.
        /// </summary>
        public static bool ValidateXComPackage(byte command, byte[] buffer, ref int packageNr)
        {
            if (!Enum.IsDefined(typeof(XCOMCOMMAND), command))
            {
                FaultModel.RegisterFault(FaultPart.COM_DOWNLOAD_FILE, FaultType.CORRUPTED_DATA, "Package command not defined for IRwin Viewer.");
                return false;
            }
            // Number and complement must agree bit for bit, e.g. package 5 needs buffer[1] = 0xFA;
            // a mismatch is reported as corrupted data rather than as a missing package.
            if (buffer[0] != (byte)~buffer[1])
            {
                FaultModel.RegisterFault(FaultPart.COM_DOWNLOAD_FILE, FaultType.CORRUPTED_DATA, "Package numbers in package not equal buffer[0]: " + buffer[0] + " and ~buffer[1]:" + (byte)~buffer[1]);
                return false;
            }
            else    //its correct
            {
                int foundPackage = buffer[0];
                int backupSave = packageNr;

                // Numbers wrap at 256, so after package 255 the next expected number is 0. A
                // skipped or repeated number fails here and leaves packageNr unchanged.
                if (foundPackage != (packageNr + 1) % 256)
                {
                    FaultModel.RegisterFault(FaultPart.COM_DOWNLOAD_FILE, FaultType.MISSING_DATA, String.Format("Incorrect package number expected: {0}, actual: {1}", (packageNr + 1) % 256, foundPackage));
                    return false;
                }
                // Stored before the CRC test; the CRC failure branch puts the previous value back,
                // so a later package carrying this same number is still the expected one.
                packageNr = foundPackage; //its correct, save it

                // An EOT package is accepted on its number alone; no payload length or CRC is
                // checked.
                if (command == (byte)XCOMCOMMAND.EOT)
                {
                    return true;
                }
                else
                {
                    // SOH gives 128 bytes and any other defined command, STX included, gives 1024,
                    // so the buffer needs at least 132 or 1028 bytes respectively.
                    int num_bytes = (command == (byte)XCOMCOMMAND.SOH) ? 128 : 1024;    //128 for XMODEM, 1024 for YMODEM 
                    // The CRC covers only the payload, starting after the number and complement
                    // bytes.
                    ushort calc_crc = Crc.GetCrc16(buffer, 2, num_bytes);
                    // The received CRC is stored high byte first; swapping the pair before
                    // BitConverter reads it on a little-endian machine rebuilds the value, e.g.
                    // bytes 0x12 then 0x34 give 0x1234.
                    ushort crc = BitConverter.ToUInt16(new byte[] { buffer[num_bytes + 3], buffer[num_bytes + 2] }, 0);

                    if (calc_crc != crc)
                    {
                        FaultModel.RegisterFault(FaultPart.COM_DOWNLOAD_FILE, FaultType.CORRUPTED_DATA, "Incorrect checksum for package " + packageNr + " calcualted: " + calc_crc + ", received: " + crc);
                        packageNr = backupSave;
                        return false;
                    }
                    // Both tests have already passed on this path, so this returns true.
                    return (calc_crc == crc && buffer[0] == (byte)~buffer[1]);
                }
            }
        }

        /// <summary>
        /// Formats a CH4 reading given in ppm for display, with rules picked by the measuring mode,
        /// and returns true when the text is a percentage (vol% or %LEL) rather than ppm. Ex modes
        /// give rounded %LEL. The vol% modes give vol% capped by the C2H6 compensation value. Other
        /// modes give ppm for low readings and vol% from 995 ppm up. Out-of-range readings become
        /// "&lt;" or "&gt;". With onlyPpm the mode is ignored. Number text follows the current
        /// culture.
        /// </summary>
        public static bool ConvertCH4toString(double ch4_val, IRwin_MODES mode_no, double C2H6_compValue, out string ch4_str, bool onlyPpm = false)
        {
            // Starts as percent and only the ppm branches switch it, so the Ex and vol% mode
            // branches return true.
            var gas_unit_to_use = (int)GAS_UNIT.PERCENT;
            var ch4_format = "F0";
            // Converts ppm to vol%, e.g. 25000 ppm gives 2.5.
            double ch4_val_per_double = (ch4_val / 10000);
            double ch4_lel;
            if (!onlyPpm)
            {
                // claculate lel for ex-modes
                if (mode_no == IRwin_MODES.IRW_EX || mode_no == IRwin_MODES.IRW_EX_TOX)
                {
                    // 25000 ppm is 2.5 vol%, and 2.5 / 0.044 ≈ 56.8, which rounds to 57 %LEL;
                    // Math.Round here sends exact halves to the even neighbour.
                    ch4_lel = ConvertPercentToLel(ch4_val_per_double, LEL_LEVEL.LEL_4_4);
                    ch4_lel = Math.Round(ch4_lel, 0);
                }
                else
                {
                    // The branches below do not read ch4_lel for non-Ex modes.
                    ch4_lel = 0;
                }

                // 0 % and LEL
                if (mode_no == IRwin_MODES.IRW_EX || mode_no == IRwin_MODES.IRW_EX_TOX)
                {
                    // Thresholds apply to the already rounded value: -6 and lower give "<", -5 to
                    // -1 give "0", 0 to 100 print as whole numbers, and 101 or more give ">".
                    if (ch4_lel < -5)
                    {
                        ch4_str = "<";
                    }
                    else if (ch4_lel < 0)
                    {
                        ch4_str = "0";
                    }
                    else if (ch4_lel > 100)
                    {
                        ch4_str = ">";
                    }
                    else
                    {
                        ch4_str = ch4_lel.ToString("0");
                    }
                }

                // vol %
                else if ((int)mode_no >= 111 && (int)mode_no <= 121 || mode_no == IRwin_MODES.IRW_GAS_PURITY || mode_no == IRwin_MODES.IRW_BH_ZERO)
                {
                    // The caps move down by the C2H6 compensation value. With 0, a reading of 110
                    // vol% or more gives ">" and anything above 100 shows as "100"; with 2, ">"
                    // starts at 108 and the cap is 98. A reading of exactly 100 minus the
                    // compensation falls through to the plain formatting below.
                    if (ch4_val_per_double >= 110 - C2H6_compValue)
                    {
                        ch4_str = ">";
                    }
                    else if (ch4_val_per_double < 110 - C2H6_compValue && ch4_val_per_double > 100 - C2H6_compValue)
                    {
                        // The value is replaced by the cap itself, so 105 vol% with no
                        // compensation prints "100".
                        ch4_val_per_double = 100 - C2H6_compValue;
                        ch4_str = ch4_val_per_double.ToString("0");
                    }
                    else if (ch4_val_per_double < 0.05)
                    {
                        // Readings under 0.05 vol%, negatives included, print as "0".
                        ch4_val_per_double = 0;
                        ch4_str = ch4_val_per_double.ToString("0");
                    }
                    else if (ch4_val_per_double < 9.95)
                    {
                        // Below 9.95 vol% one decimal is kept, e.g. 3.27 prints as "3.3"; from
                        // 9.95 up the value is printed as a whole number.
                        ch4_str = ch4_val_per_double.ToString("0.0");
                    }
                    else
                    {
                        ch4_str = ch4_val_per_double.ToString("0");
                    }
                }
                else // all other modes
                {
                    // 0 ppm
                    if (ch4_val < 1)
                    {
                        // Below 1 ppm, negatives included, the reading shows as 0 ppm.
                        ch4_val = 0;
                        gas_unit_to_use = (int)GAS_UNIT.PPM;
                    }
                    // single digits ppm
                    else if (ch4_val < 99.5)
                    {
                        // 10 - 94 ppm rounded to integers, rounding <95-99> up
                        ch4_val = Math.Floor(ch4_val + 0.5);
                        // Rounds half up to whole ppm, e.g. 42.5 becomes 43 and 99.4 becomes 99.
                        gas_unit_to_use = (int)GAS_UNIT.PPM;
                    }
                    // decades ppm
                    else if (ch4_val < 995)
                    {
                        // 95-99 rounded to <95-99> while the rest rounded down to decades
                        ch4_val = Math.Floor((ch4_val / 10) + 0.5) * 10;
                        // Rounds half up to the nearest ten, e.g. 347 becomes 350 and 994 becomes
                        // 990; 995 and above move to the vol% branch.
                        gas_unit_to_use = (int)GAS_UNIT.PPM;
                    }
                    else if (ch4_val < 44250)
                    {
                        // From 995 ppm the reading is rounded half up to 0.1 vol%, and ch4_val is
                        // rebuilt from that rounded value so the ≥ 44250 test below sees it. For
                        // example, 12340 ppm gives floor(12.34 + 0.5) / 10 = 1.2 vol% and ch4_val
                        // 12000, printed "1.2".
                        ch4_format = "F1";
                        ch4_val_per_double = Math.Floor((ch4_val / 1000) + 0.5) / 10;
                        ch4_val = ch4_val_per_double * 10000;
                    }
                    // From 44250 ppm the four listed modes show ">" or, for free pipe, a capped
                    // vol% value. Other modes print vol% with ch4_format, which is still "F0"
                    // here, e.g. 52000 gives "5".
                    if (ch4_val >= 44250)
                    {
                        // gas > set range
                        if (mode_no == IRwin_MODES.IRW_BAUWERK || mode_no == IRwin_MODES.IRW_AB_GND || mode_no == IRwin_MODES.IRW_FREE_PIPE || mode_no == IRwin_MODES.IRW_UNIVERSAL)
                        {
                            // Free pipe reuses the caps of the vol% modes but prints with no
                            // decimals; ch4_val_per_double here still holds the unrounded
                            // quotient, e.g. 73000 ppm prints "7".
                            if (mode_no == IRwin_MODES.IRW_FREE_PIPE)
                            {
                                if (ch4_val_per_double >= 110 - C2H6_compValue)
                                {
                                    ch4_str = ">";
                                }
                                else if (ch4_val_per_double < 110 - C2H6_compValue && ch4_val_per_double > 100 - C2H6_compValue)
                                {
                                    ch4_val_per_double = 100 - C2H6_compValue;
                                    ch4_str = ch4_val_per_double.ToString("F0");
                                }
                                else
                                {
                                    ch4_str = ch4_val_per_double.ToString("F0");
                                }
                            }
                            else
                            {
                                // The other three listed modes show ">" for any reading of 44250
                                // ppm or more.
                                ch4_str = ">";
                            }

                        }
                        // gas < set range
                        else
                        {
                            if (gas_unit_to_use == (int)GAS_UNIT.PERCENT)
                            {
                                ch4_str = ch4_val_per_double.ToString(ch4_format);
                            }
                            else
                            {
                                ch4_str = ch4_val.ToString(ch4_format);
                            }
                        }
                    }
                    else
                    {
                        // Below 44250 ppm the ppm branches print whole numbers with "F0", e.g.
                        // "350", and the vol% branch prints one decimal with "F1", e.g. "1.2".
                        if (gas_unit_to_use == (int)GAS_UNIT.PERCENT)
                        {
                            ch4_str = ch4_val_per_double.ToString(ch4_format);
                        }
                        else
                        {
                            ch4_str = ch4_val.ToString(ch4_format);
                        }
                    }
                }
            }
            else
            {
                // Raw ppm with one decimal and no mode rules, e.g. 12345.67 prints "12345.7"; the
                // method then returns false.
                ch4_str = ch4_val.ToString("F1");
                gas_unit_to_use = (int)GAS_UNIT.PPM;
            }

            return (gas_unit_to_use == (int)GAS_UNIT.PERCENT);
        }

        /// <summary>
        /// Converts a CH4 reading in the given unit to ppm. The three percentage units multiply by
        /// 10000, so 2.5 vol% gives 25000 ppm. %LEL goes through ConvertLelToPPM, so 50 %LEL at
        /// LEL_4_4 gives about 22000 ppm. A value that isn't a defined UNITS member gives 0.
        /// </summary>
        public static double ConvertCh4ToPPM(double ch4, UNITS unit, LEL_LEVEL lelLevel)
        {
            double ppm = 0.0;

            // The lookup is rebuilt on every call and captures lelLevel, which only the %LEL entry
            // uses.
            var conversionFuncs = new Dictionary<UNITS, Func<double?, double?>>
            {
                { UNITS.PPM, source =>source},
                { UNITS.GAS_IN_AIR, source =>source*10000},
                { UNITS.PERCENT, source =>source*10000},
                { UNITS.VOL_PERCENT, source =>source*10000},
                { UNITS.PERCENT_LEL, source =>ConvertLelToPPM(source.Value, lelLevel)}
            };

            if (conversionFuncs.TryGetValue(unit, out var conversionFunction))
            {
                ppm = conversionFunction(ch4).Value;
            }

            return ppm;
        }

        /// <summary>
        /// Writes a CSV header, then one row per fixed-size binary record from the current stream
        /// position to the end. Both record sizes start with a 7-byte timestamp (Int16 year, then
        /// month, day, hour, minute and second bytes), followed by latitude, longitude and altitude
        /// floats at 8, 12 and 16 and an Int16 mode at 20. The 53-byte record then holds a unit
        /// byte and six 5-character ASCII gas values; the 42-byte record holds five floats.
        /// </summary>
        private static bool ParseOldFormatStdLog(StreamWriter sw, Stream stream, int buffer_len, bool StreamOnlyInPpm)
        {
            IrwinLogger.Get().Trace("Start parsing old format log.");
            String lrs = CultureInfo.CurrentCulture.TextInfo.ListSeparator;

            // Falls back to ";" when the culture uses the same character for lists and decimals,
            // so numbers don't split into extra columns.
            if (lrs == CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)
            {
                lrs = ";";
            }

            // The 53-byte header has an empty column after CH4 for the unit text and a final C2H6
            // column; the 42-byte header has neither, matching the rows built below.
            if (buffer_len == 53)
            {
                sw.WriteLine(String.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{0}{0}{8}{0}{9}{0}{10}{0}{11}{0}{12}",
                                            lrs,
                                            Properties.Resources.csv_date,
                                            Properties.Resources.csv_time,
                                            Properties.Resources.csv_lat,
                                            Properties.Resources.csv_long,
                                            Properties.Resources.csv_alt,
                                            Properties.Resources.csv_mode,
                                            Properties.Resources.csv_result_CH4,
                                            Properties.Resources.csv_result_CO2,
                                            Properties.Resources.csv_result_o2,
                                            Properties.Resources.csv_result_h2s,
                                            Properties.Resources.csv_result_co,
                                            Properties.Resources.csv_result_c2h6));
            }
            else
            {
                sw.WriteLine(String.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{0}{8}{0}{9}{0}{10}{0}{11}",
                                          lrs,
                                          Properties.Resources.csv_date,
                                          Properties.Resources.csv_time,
                                          Properties.Resources.csv_lat,
                                          Properties.Resources.csv_long,
                                          Properties.Resources.csv_alt,
                                          Properties.Resources.csv_mode,
                                          Properties.Resources.csv_result_CH4,
                                          Properties.Resources.csv_result_CO2,
                                          Properties.Resources.csv_result_o2,
                                          Properties.Resources.csv_result_h2s,
                                          Properties.Resources.csv_result_co));
            }
            // Records are counted from here, and integer division drops a trailing partial record,
            // e.g. 1000 remaining bytes at 53 per record give 18 rows and 46 unread bytes.
            long stdlog_pos = stream.Position;

            byte[] buffer = new byte[buffer_len];

            for (int i = 0; i < (stream.Length - stdlog_pos) / buffer.Length; i++)
            {
                stream.Read(buffer, 0, buffer.Length);

                // Read before the row is built so both layouts can use it; the 42-byte layout adds
                // 110 to it below.
                IRwin_MODES mode = (IRwin_MODES)BitConverter.ToInt16(buffer, 20);


                string row;
                //date column
                try
                {
                    // Short date and long time in the current culture. An invalid date, e.g. month
                    // 0, throws; the row then gets two placeholder columns and carries on.
                    row = String.Format("{1:d}{0}{1:T}", lrs, new DateTime(BitConverter.ToInt16(buffer, 0), buffer[2], buffer[3], buffer[4], buffer[5], buffer[6]));
                }
                catch (Exception e)
                {
                    row = String.Format("-----{0}-----", lrs);
                    IrwinLogger.Get().Warn("Exception failed to convert date field to date: " + e.Message);
                    IrwinLogger.Get().Info("Date text that failed buffer[0-6]: " + buffer[0] + ", " + buffer[1] + ", " + buffer[2] + ", " + buffer[3] + ", " + buffer[4] + ", " + buffer[5] + ", " + buffer[6]);
                }
                try
                {
                    float coordinate = 0;

                    //lat lon alt columns
                    coordinate = BitConverter.ToSingle(buffer, 8);
                    // A coordinate of exactly 0 is written as "-", and the two coordinates below
                    // follow the same rule.
                    if (coordinate != 0)
                    {
                        row += String.Format("{0}{1}", lrs, coordinate);
                    }
                    else
                    {
                        row += String.Format("{0}{1}", lrs, "-");
                    }

                    coordinate = BitConverter.ToSingle(buffer, 12);
                    if (coordinate != 0)
                    {
                        row += String.Format("{0}{1}", lrs, coordinate);
                    }
                    else
                    {
                        row += String.Format("{0}{1}", lrs, "-");
                    }

                    coordinate = BitConverter.ToSingle(buffer, 16);
                    if (coordinate != 0)
                    {
                        row += String.Format("{0}{1}", lrs, coordinate);
                    }
                    else
                    {
                        row += String.Format("{0}{1}", lrs, "-");
                    }

                    //mode column
                    if (buffer_len == 53)
                    {
                        row += String.Format("{0}{1}", lrs, IRWinModes.Get(mode).Text);

                        //gas value columns

                        //ch4 value column
                        byte[] valueBytes = { 0x0, 0x0, 0x0, 0x0, 0x0 };
                        // Fields are padded with NUL characters or spaces, and both are trimmed
                        // away.
                        char[] charsToTrim = { '\0', ' ' };
                        char sepToReplace = Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);

                        //CH4
                        Buffer.BlockCopy(buffer, 23, valueBytes, 0, 5);
                        String ch4_str = Encoding.ASCII.GetString(valueBytes).Trim(charsToTrim);
                        // A value of three or more characters without the local decimal separator
                        // gets the other separator swapped in, e.g. "12.5" becomes "12,5" where
                        // the decimal separator is a comma; one- and two-character values stay as
                        // read.
                        if (ch4_str.Length > 2 && !ch4_str.Contains(sepToReplace))
                        {
                            ch4_str = ch4_str.Replace((sepToReplace == '.' ? ',' : '.'), sepToReplace);
                        }
                        // Ends with a separator so the unit text below lands in the extra header
                        // column.
                        row += String.Format("{0}{1}{0}", lrs, ch4_str);

                        //ch4 unit
                        if (buffer[22] > 0)
                        {
                            // A nonzero byte 22 marks ppm; otherwise the four Ex modes read %LEL
                            // and any other mode reads vol%.
                            row += "ppm";
                        }
                        else if (mode == IRwin_MODES.IRW_EX || mode == IRwin_MODES.IRW_EX_TOX || mode == IRwin_MODES.IRW_EX_ZERO || mode == IRwin_MODES.IRW_EX_TOX_ZERO)
                        {
                            row += "%LEL";
                        }
                        else
                        {
                            row += "vol%";
                        }

                        //CO2
                        Buffer.BlockCopy(buffer, 28, valueBytes, 0, 5);
                        // CO2, O2, H2S, CO and C2H6 repeat the CH4 extraction and separator swap
                        // on consecutive 5-byte fields from 28 to 48, without a unit column.
                        String co2_str = Encoding.ASCII.GetString(valueBytes).Trim(charsToTrim);
                        if (co2_str.Length > 2 && !co2_str.Contains(sepToReplace))
                        {
                            co2_str = co2_str.Replace((sepToReplace == '.' ? ',' : '.'), sepToReplace);
                        }
                        row += String.Format("{0}{1}", lrs, co2_str);

                        //O2
                        Buffer.BlockCopy(buffer, 33, valueBytes, 0, 5);
                        String o2_str = Encoding.ASCII.GetString(valueBytes).Trim(charsToTrim);
                        if (o2_str.Length > 2 && !o2_str.Contains(sepToReplace))
                        {
                            o2_str = o2_str.Replace((sepToReplace == '.' ? ',' : '.'), sepToReplace);
                        }
                        row += String.Format("{0}{1}", lrs, o2_str);

                        //H2S
                        Buffer.BlockCopy(buffer, 38, valueBytes, 0, 5);
                        String h2s_str = Encoding.ASCII.GetString(valueBytes).Trim(charsToTrim);
                        if (h2s_str.Length > 2 && !h2s_str.Contains(sepToReplace))
                        {
                            h2s_str = h2s_str.Replace(sepToReplace == '.' ? ',' : '.', sepToReplace);
                        }
                        row += String.Format("{0}{1}", lrs, h2s_str);

                        //C0
                        Buffer.BlockCopy(buffer, 43, valueBytes, 0, 5);
                        String CO_str = Encoding.ASCII.GetString(valueBytes).Trim(charsToTrim);
                        if (CO_str.Length > 2 && !CO_str.Contains(sepToReplace))
                        {
                            CO_str = CO_str.Replace((sepToReplace == '.' ? ',' : '.'), sepToReplace);
                        }
                        row += String.Format("{0}{1}", lrs, CO_str);

                        //C2H6
                        Buffer.BlockCopy(buffer, 48, valueBytes, 0, 5);
                        String c2h6_str = Encoding.ASCII.GetString(valueBytes).Trim(charsToTrim);
                        if (c2h6_str.Length > 2 && !c2h6_str.Contains(sepToReplace))
                        {
                            c2h6_str = c2h6_str.Replace((sepToReplace == '.' ? ',' : '.'), sepToReplace);
                        }
                        row += String.Format("{0}{1}", lrs, c2h6_str);
                    }
                    else
                    {
                        // The 42-byte record's mode is 110 below its place in the mode table, for its
                        // text and for ConvertCH4toString below alike.
                        row += String.Format("{0}{1}", lrs, IRWinModes.Get(mode + 110).Text);
                        // "NaN" is written as text when bytes 22 to 25 hold that exact marker
                        // pattern; otherwise the float is formatted by ConvertCH4toString.
                        String ch4 = "NaN";
                        //ch4 string
                        if (!(buffer[22] == 255 && buffer[23] == 255 && buffer[24] == 255 && buffer[25] == 127))
                        {
                            // The CH4 float is passed as ppm with no C2H6 compensation; when the
                            // ppm flag from the caller is set, the text is the raw value with one
                            // decimal.
                            ConvertCH4toString(BitConverter.ToSingle(buffer, 22), mode + 110, 0.0, out ch4, StreamOnlyInPpm);
                        }
                        row += String.Format("{0}{1}", lrs, ch4);
                        // The other four gases are floats printed with one decimal in the current
                        // culture, without any mode rules.
                        row += String.Format("{0}{1:0.0}", lrs, BitConverter.ToSingle(buffer, 26));
                        row += String.Format("{0}{1:0.0}", lrs, BitConverter.ToSingle(buffer, 30));
                        row += String.Format("{0}{1:0.0}", lrs, BitConverter.ToSingle(buffer, 34));
                        row += String.Format("{0}{1:0.0}", lrs, BitConverter.ToSingle(buffer, 38));

                    }
                }
                catch
                {
                    // Any exception from the coordinates onward replaces the whole row, date
                    // included, with "err", and the loop moves on to the next record.
                    row = "err";
                }

                sw.WriteLine(row);
            }
            IrwinLogger.Get().Trace("End parsing old format log.");
            return true;
        }

        /// <summary>
        /// Converts text log rows to CSV. Each line carries tab-separated fields followed by "*"
        /// and a four-digit hex CRC-16 of the text before it. Lines whose CRC doesn't match, GC
        /// purge rows and rows that fail to convert are dropped without notice. Fields used: 0
        /// date, 1 time, 2 GPS status, 3 satellites, 4–6 position, 7 mode, 8 CH4 unit code, 9 CH4
        /// value, 10–13 CO2, O2, H2S and CO, 14 C2H6, and optionally 15 CH4 in ppm.
        /// </summary>
        private static bool ParseStdLog(StreamWriter sw, Stream stream, bool LogOnlyInPpm)
        {
            // Rows are assembled with ";" and converted to the culture's separators just before
            // writing, so the replacements below can find them.
            String lrs = ";";

            // The header uses the culture separator directly, with an empty column after CH4 for
            // the unit text written into each row.
            sw.WriteLine(String.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{0}{8}{0}{9}{0}{0}{10}{0}{11}{0}{12}{0}{13}{0}{14}",
                                            CultureInfo.CurrentCulture.TextInfo.ListSeparator == CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator ? ";" : CultureInfo.CurrentCulture.TextInfo.ListSeparator,
                                            Properties.Resources.csv_date,
                                            Properties.Resources.csv_time,
                                            Properties.Resources.csv_gps,
                                            Properties.Resources.csv_sat,
                                            Properties.Resources.csv_lat,
                                            Properties.Resources.csv_long,
                                            Properties.Resources.csv_alt,
                                            Properties.Resources.csv_mode,
                                            Properties.Resources.csv_result_CH4,
                                            Properties.Resources.csv_result_CO2,
                                            Properties.Resources.csv_result_o2,
                                            Properties.Resources.csv_result_h2s,
                                            Properties.Resources.csv_result_co,
                                            Properties.Resources.csv_result_c2h6));
            String row;
            // Carries the last C2H6 text from row to row for the fill-in below.
            String lastDilute = "";
            
            String line = "";
            bool corrupt = false;

            var reader = new StreamReader(stream);
                        
            // Stops when ReadLine returns null at end of stream; once a read has thrown, corrupt
            // stays set and no further row is written.
            while (line != null)
            {
                try
                {
                    line = reader.ReadLine();
                     
                }
                catch
                {
                    corrupt = true;
                }

                try
                {
                    if (line != null && !corrupt)
                    {
                        // The four hex digits right after the first "*" are the CRC; a line
                        // without "*" or with fewer digits throws here and the empty catch skips
                        // it.
                        int foundCrc = Int32.Parse(line.Substring(line.IndexOf("*") + 1, 4),
                                         NumberStyles.HexNumber); // CRC in log file
                        line = line.Remove(line.IndexOf("*")); // Remove CRC
                        // The CRC is computed over the line with the "*" and everything after it
                        // cut off.
                        var calcCrc = Crc.GetCrc16(line);

                        if (calcCrc == foundCrc)
                        {
                            // A row with fewer than 15 fields throws when a missing index is read
                            // below, and the row is dropped.
                            String[] fields = line.Split('\t');

                            IRwin_MODES mode;
                            try
                            {
                                // A missing or non-numeric mode falls back to IRW_ROOT rather than
                                // dropping the row.
                                mode = (IRwin_MODES)Int32.Parse(fields[7]);
                            }
                            catch
                            {
                                mode = IRwin_MODES.IRW_ROOT;
                            }

                            // Post-analysis purge rows are left out of the CSV.
                            if (mode != IRwin_MODES.IRW_GC_POST_ANALYSIS_PURGE)
                            {
                                //date
                                if (fields[0].Length == 8)
                                {
                                    // Eight digits in the form YYYYMMDD become YYYY-MM-DD; any
                                    // other length becomes "-".
                                    fields[0] = fields[0].Insert(4, "-");
                                    fields[0] = fields[0].Insert(7, "-");
                                }
                                else
                                {
                                    fields[0] = "-";
                                }
                                row = fields[0] + lrs;
                                //time
                                if (fields[1].Length == 6)
                                {
                                    // Six digits hhmmss become hh:mm:ss; any other length becomes
                                    // "-".
                                    fields[1] = fields[1].Insert(2, ":");
                                    fields[1] = fields[1].Insert(5, ":");
                                }
                                else
                                {
                                    fields[1] = "-";
                                }
                                row = row + fields[1] + lrs;
                                // gps status
                                row += GpsStatuses[int.Parse(fields[2])];
                                row += lrs;
                                // satellites
                                row += fields[3];
                                row += lrs;
                                // latitude
                                row += fields[4] != "0" ? fields[4] : "-";
                                row += lrs;
                                // longitude
                                row += fields[5] != "0" ? fields[5] : "-";
                                row += lrs;
                                // altitude
                                row += fields[6] != "0" ? fields[6] : "-";
                                row += lrs;
                                // mode
                                row = row + IRWinModes.Get(mode).Text + lrs;

                                // CH4 
                                fields[9] = fields[9].Length == 0 ? "-.-" : fields[9];
                                // Field 15 carries CH4 in ppm. When it exists and the ppm option
                                // is set, it replaces field 9 and the unit is fixed to "ppm"; a
                                // field containing "-99" is shown as "-.-".
                                if (fields.Length > 15 & LogOnlyInPpm)
                                {
                                    fields[15] = fields[15].Contains("-99") ? "-.-" : fields[15];
                                    row = row + fields[15] + lrs + "ppm" + lrs;
                                }
                                else
                                {
                                    row = row + fields[9] + lrs;
                                    // The unit code in field 8 is interpreted together with the
                                    // mode; an unrecognized result gets the n/a unit text.
                                    switch (ALogFileParser<BaseFileHeader>.ParseCh4Unit(fields[8], mode))
                                    {
                                        case UNITS.PPM:
                                            row += Properties.Resources.csv_unit_ppm;
                                            break;
                                        case UNITS.VOL_PERCENT:
                                            row += Properties.Resources.csv_unit_vol_percent;
                                            break;
                                        case UNITS.PERCENT_LEL:
                                            row += Properties.Resources.csv_unit_percent_lel;
                                            break;
                                        case UNITS.PERCENT:
                                            row += Properties.Resources.csv_unit_percent;
                                            break;
                                        case UNITS.GAS_IN_AIR:
                                            row += Properties.Resources.csv_unit_gia;
                                            break;
                                        default:
                                            row += Properties.Resources.csv_unit_na;
                                            break;
                                    }
                                    row += lrs;
                                }

                                // CO2
                                fields[10] = fields[10].Length == 0 ? "-.-" : fields[10];
                                row = row + fields[10] + lrs;

                                // O2
                                fields[11] = fields[11].Length == 0 ? "-.-" : fields[11];
                                row = row + fields[11] + lrs;

                                //H2S
                                fields[12] = fields[12].Length == 0 ? "-.-" : fields[12];
                                row = row + fields[12] + lrs;

                                //CO
                                fields[13] = fields[13].Length == 0 ? "-.-" : fields[13];
                                row = row + fields[13] + lrs;

                                // C2H6
                                if (mode == IRwin_MODES.IRW_FREE_PIPE) fields[14] = "";

                                // For bar hole and gas purity rows, an empty C2H6 field repeats
                                // the last value seen.
                                if (mode == IRwin_MODES.IRW_BHOLE || mode == IRwin_MODES.IRW_GAS_PURITY)
                                {
                                    if (fields[14].Length == 0)
                                    {
                                        fields[14] = lastDilute;
                                    }
                                }

                                // Stored after the free pipe clearing above, so a free pipe row
                                // empties lastDilute and stops it carrying into later rows.
                                lastDilute = fields[14];
                                fields[14] = fields[14].Length == 0 ? "-.-" : fields[14];
                                row += fields[14];

                                // Only the first character of each separator is used; as for the
                                // header, a clash falls back to ";".
                                var decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0];
                                var columnSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator[0];

                                if (decimalSeparator == columnSeparator)
                                {
                                    columnSeparator = ';';
                                }

                                // Every "." or "," in the whole row, mode and unit text included,
                                // becomes the culture's decimal separator, e.g. "12.5" becomes
                                // "12,5" in a comma culture. This must run before the ";" swap;
                                // otherwise a comma column separator would be turned into decimal
                                // separators.
                                row = row.Replace((decimalSeparator == '.') ? ',' : '.', decimalSeparator); //seperator swap
                                row = row.Replace(';', columnSeparator); //seperator swap
                                sw.WriteLine(row);
                            }
                        }
                    }
                }
                catch
                {

                }
                  
            }

            return true;
        }

        /// <summary>
        /// Saves one downloaded file and returns the name it used. A test parse with
        /// IRwinFileParser first builds the viewer's data model. The name then decides the parser:
        /// GC logs and GC function tests go to ParseGC and a PDF, standard logs to ParseLogStd and
        /// a CSV, and BMP and BIN files are copied unchanged. Plain function tests go to
        /// ParseFncTest, which writes its own PDF and returns that path instead of a name. A
        /// corrupt result shows a message box.
        /// </summary>
        public static string ParseTransmittedFile(FileStatusInfo fileStatus, Stream inPutStream, String path, bool LogOnlyInPpm, bool saveWithoutHeader, IProgress<DownloadFilesProgressInfo> progress)
        {
            var fileDetails = fileStatus.FileDetails;

            IrwinLogger.Get().Trace("Parsing transmitted file '" + fileDetails.FileName + "' with path '" + path + "'.");
            bool corrupt = false;

            // Get additional arguments
            bool prodMode = GetGpsArguments(out double latitude, out double longitude);

            string outFileName = fileDetails.FileName;
            // Placeholder stream; each parser branch hands back its own stream through an out
            // parameter, and a name matching no indicator leaves this one empty.
            MemoryStream outPutStream = new MemoryStream();
            String irwSn = "";
            DataDescription gcDesc = new DataDescription();
            //---------------------------------------------------------------------------------------
            // Start at the beginning stream position
            inPutStream.Position = 0;

            // Stays null when the test parse fails, and is passed to the viewer update even then.
            IRwinFile iRwinFile = null;

            //---------------------------------------------------------------------------------------
            // Run test parser.

            fileStatus.StartParsing();
            progress.Report(DownloadFilesProgressInfo.UpdateStatusOnly(fileStatus));
            // try parsing with new model
            try
            {
                IrwinLogger.Get().Trace("Test parse: " + fileDetails.FileName);
                // This parse reads the stream, so the position is reset to 0 again before the
                // second parser runs.
                iRwinFile = IRwinFileParser.ParseFile(fileDetails, inPutStream);
            }
            // The parser also refuses a row shape it has no layout for (a missing key or a short row)
            // and a log without a log data version.
            catch (Exception e) when (e is FormatException || e is KeyNotFoundException || e is IndexOutOfRangeException || e is InvalidOperationException)
            {
                // Only these four exception types are absorbed; any other exception from the test
                // parser leaves ParseTransmittedFile.
                IrwinLogger.Get().Warn("Parse failure in parser for creating new data structure for file viewer. Message: " + e.Message);
                //display of file in viewer will not work
            }

            //---------------------------------------------------------------------------------------
            // Actual parser.
            IrwinLogger.Get().Trace("Old parser: " + fileDetails.FileName);

            // Start at the beginning stream position
            inPutStream.Position = 0;

            // Process GC-log files.
            if ((outFileName.Contains(INDICATOR_LOG_GC) || outFileName.Contains(INDICATOR_FNC_TEST_GC)) && !outFileName.Contains(INDICATOR_BIN))
            {
                // ParseGC returns true when the data was unusable; the serial in its description
                // goes into the output name below.
                corrupt = ParseGC(fileStatus, inPutStream, out outPutStream, out gcDesc, progress);
                irwSn = gcDesc.Sn;
            }
            // Process standard log files.
            else if (outFileName.Contains(INDICATOR_LOG_STD))
            {
                corrupt = ParseLogStd(fileStatus, saveWithoutHeader, LogOnlyInPpm, inPutStream, out outPutStream, out irwSn, progress);

                // A serial of three or more characters goes into the name; ParseLogStd sets "---"
                // for an empty serial entry, and that counts too.
                if (irwSn.Length > 2)
                {
                    outFileName = FileUtil.CreateFileName(fileDetails.CreationTime, outFileName, irwSn, FileUtil.CreateFileEnding(outFileName, false, ".csv"));
                }
                else
                {
                    outFileName = FileUtil.CreateFileName(fileDetails.CreationTime, outFileName, FileUtil.CreateFileEnding(outFileName, false, ".csv"));
                }
                outFileName = FileUtil.CleanUpFileName(outFileName);


                // Only standard logs hand the parsed file model to the viewer, and only when the
                // parse succeeded.
                if (!corrupt)
                {
                    progress.Report(DownloadFilesProgressInfo.UpdateStatusAndFile(fileStatus, iRwinFile));
                }
            }
            // Process binary (bmp and bin) files.
            else if (outFileName.Contains(INDICATOR_BMP) || outFileName.Contains(INDICATOR_BIN))
            {
                // Copy the same buffer to the save buffer.
                inPutStream.Position = 0;
                // Binary files are saved byte for byte, without parsing or validation.
                inPutStream.CopyTo(outPutStream);

                outFileName = fileDetails.FileName;
                progress.Report(DownloadFilesProgressInfo.UpdateStatusOnly(fileStatus));
            }
            // Process function test without GC (only gas values)
            else if (outFileName.Contains(INDICATOR_FNC_TEST) &&
                     !outFileName.Contains(INDICATOR_FNC_TEST_GC)) // making sure just test file will end up in this if
            {
                // A null result marks failure; ParseFncTest has already registered the fault and
                // reported the failed status itself.
                outFileName = ParseFncTest(fileStatus, path, inPutStream, out outPutStream, progress);

                if (outFileName == null)
                {
                    corrupt = true; // expected to throw a failure message in following 'if'
                }
            }

            if (!corrupt)
            {
                // Add techinical data to all but binary files. The downloaded file's name decides,
                // as above: a function test's outFileName is by now the report's full path.
                if ((fileDetails.FileName.Contains(INDICATOR_LOG_GC) || fileDetails.FileName.Contains(INDICATOR_FNC_TEST_GC)) && !fileDetails.FileName.Contains(INDICATOR_BIN))
                {
                    // GC output names get the creation time and serial but no ending; the PDF is
                    // written under that name on a worker thread via RunUpdatingThread.
                    outFileName = FileUtil.CreateFileName(fileDetails.CreationTime, outFileName, irwSn, "");
                    outFileName = FileUtil.CleanUpFileName(outFileName);
                    WorkUtil.RunUpdatingThread(() => GcPdf.GenerateGcPdf(Path.Combine(path, outFileName), gcDesc), fileStatus, progress);


                    // The GC CSV is written to disk in production mode only.
                    if (prodMode)
                    {
                        string savePath = FileUtil.SaveFile(outPutStream.ToArray(), outFileName + ".csv", path);
                        IrwinLogger.Get().Info("prodMode is activated. All written to '" + savePath + "'.");
                    }
                }
                else if (!fileDetails.FileName.Contains(INDICATOR_FNC_TEST)) // All other formats get saved in ParseFncTests
                {
                    // An empty path returned by SaveFile is treated as a failed save.
                    if (FileUtil.SaveFile(outPutStream.ToArray(), outFileName, path) != String.Empty)
                    {
                        fileStatus.Completed();
                        progress.Report(DownloadFilesProgressInfo.UpdateStatusOnly(fileStatus));
                    }
                    else
                    {
                        fileStatus.Fail();
                        progress.Report(DownloadFilesProgressInfo.UpdateStatusOnly(fileStatus));
                    }
                }
            }
            else
            {
                // Every unusable result ends with a modal message box naming the file, in addition
                // to any fault already registered.
                MessageBox.Show("Can't download " + fileDetails.FileName);
            }

            // Stored even when parsing failed.
            SettingsModel.Default.LastDownloadPath = path;
            IrwinLogger.Get().Trace("Done parsing transmitted file.");
            return outFileName;
        }

        /// <summary>
        /// Parses a function test file. The layout is an ASCII header up to "EnD", a 7-byte
        /// timestamp, one skipped byte, 12 bytes of GPS floats, a 4-byte temperature float, and
        /// 4-byte samples that a "GAS" marker splits into air and gas phases. The header and values
        /// go to the CSV stream, and the collected description goes to a PDF. Returns the PDF path
        /// without a file ending, or null after a failure; the CSV is saved only in production
        /// mode.
        /// </summary>
        private static String ParseFncTest(FileStatusInfo fileStatus, String path, Stream inPutStream, out MemoryStream outPutStream, IProgress<DownloadFilesProgressInfo> progress)
        {
            var fileDetails = fileStatus.FileDetails;
            // Extract the original file name.
            string outFileName = fileDetails.FileName;
            // Overwritten with the PDF destination once a gas phase has been read.
            string destinationPath = Path.Combine(path, outFileName);
            outPutStream = new MemoryStream();

            FunctionTestDescription description;

            bool corrupt = false;
            String sn = "";
            string[] lines;

            // Get additional arguments
            bool prodMode = GetGpsArguments(out double latitude, out double longitude);

            // Open stream and write data to text.
            using (var sw = new StreamWriter(outPutStream))
            {
                // Read header:
                byte[] buf = new byte[1];
                // Reads one byte at a time so the stream stops right after "EnD", where the binary
                // part begins; running out of bytes first marks the file corrupt.
                String header = "";
                // Get header as string
                while (!header.Contains("EnD") && !corrupt)
                {
                    if (inPutStream.Read(buf, 0, 1) != 0)
                    {
                        header += Encoding.ASCII.GetString(buf);
                    }
                    else
                    {
                        corrupt = true;
                        FaultModel.RegisterFault(FaultPart.COM_DOWNLOAD_FILE, FaultType.CORRUPTED_DATA, "Failed to red info line from function test or function test gc file.", outFileName);
                        fileStatus.Fail();
                        progress.Report(DownloadFilesProgressInfo.UpdateStatusOnly(fileStatus)); //need this else fileviewers will get wrong error
                    }

                }
                if (!corrupt)
                {
                    // The caller rewound the stream to 0 and each byte added one character, so the
                    // stream position minus 3 is where "EnD" starts in the string.
                    header = header.Remove(((int)inPutStream.Position - 3), 3); // Remove "EnD" from header text.
                    // Replaces the placeholder text in gas names with plain ASCII names before
                    // anything is written.
                    header = header.Replace("CH???", "CH4").Replace("CO???", "CO2").Replace("H???S", "H2S").Replace("C???H???", "C2H6"); // special chars won't show in csv
                    // Empty entries are dropped, so the indexes below count only non-empty
                    // entries; the split happens before commas and semicolons are stripped from
                    // the written copy.
                    lines = header.Split(new[] { ';', '\n' }, StringSplitOptions.RemoveEmptyEntries); // Split header text in lines.
                    header = header.Replace(",", ""); // some values contains "," so they need to be removed to not mess up csv
                    header = header.Replace(";", " "); // some values contains ";" so they need to be removed to not mess up csv
                    sw.WriteLine(header); // Save the entire header.

                    // The values read here sit at odd indexes 1, 3, 5 and 7 of the split header.
                    string name = lines[1];

                    sn = lines[3];
                    string fw_version = lines[5];
                    string title = lines[7];



                    // May rewrite the title into translated text, and decides which interval
                    // layout is read below.
                    var testMode = ParseModeAndTitle(ref title);

                    description = new FunctionTestDescription(testMode);

                    description.Name = name;
                    description.Sn = sn;
                    description.Version = fw_version;
                    description.Title = title;
                    //Parse and save gas intervals (index start for this will be moved if number of tested modes change)
                    try
                    {
                        // Tox headers carry upper then lower bounds for CO2, O2, H2S and CO, first
                        // for air at entries 9 to 23 and then for gas at entries 25 to 39. Other
                        // modes carry one CH4 air pair at 9 and 11 and one gas pair at 13 and 15.
                        // Bounds are parsed with the invariant culture.
                        if (testMode == TestMode.Tox)
                        {
                            //Snap time
                            //air values mix:
                            // CO2
                            double air_upper = double.Parse(lines[9], CultureInfo.InvariantCulture);
                            double air_lower = double.Parse(lines[11], CultureInfo.InvariantCulture);
                            description.SetAirInterval(air_lower, air_upper, GasType.Co2);
                            // O2
                            air_upper = double.Parse(lines[13], CultureInfo.InvariantCulture);
                            air_lower = double.Parse(lines[15], CultureInfo.InvariantCulture);
                            description.SetAirInterval(air_lower, air_upper, GasType.O2);
                            // H2S
                            air_upper = double.Parse(lines[17], CultureInfo.InvariantCulture);
                            air_lower = double.Parse(lines[19], CultureInfo.InvariantCulture);
                            description.SetAirInterval(air_lower, air_upper, GasType.H2S);
                            // CO
                            air_upper = double.Parse(lines[21], CultureInfo.InvariantCulture);
                            air_lower = double.Parse(lines[23], CultureInfo.InvariantCulture);
                            description.SetAirInterval(air_lower, air_upper, GasType.Co);

                            //gas values mix
                            // CO2
                            double gas_upper = double.Parse(lines[25], CultureInfo.InvariantCulture);
                            double gas_lower = double.Parse(lines[27], CultureInfo.InvariantCulture);
                            description.SetGasInterval(gas_lower, gas_upper, GasType.Co2);
                            // O2
                            gas_upper = double.Parse(lines[29], CultureInfo.InvariantCulture);
                            gas_lower = double.Parse(lines[31], CultureInfo.InvariantCulture);
                            description.SetGasInterval(gas_lower, gas_upper, GasType.O2);
                            // H2S
                            gas_upper = double.Parse(lines[33], CultureInfo.InvariantCulture);
                            gas_lower = double.Parse(lines[35], CultureInfo.InvariantCulture);
                            description.SetGasInterval(gas_lower, gas_upper, GasType.H2S);
                            // CO
                            gas_upper = double.Parse(lines[37], CultureInfo.InvariantCulture);
                            gas_lower = double.Parse(lines[39], CultureInfo.InvariantCulture);
                            description.SetGasInterval(gas_lower, gas_upper, GasType.Co);
                        }
                        else //not working for tox mode
                        {
                            //Snap time
                            var upper = double.Parse(lines[9], CultureInfo.InvariantCulture);
                            var lower = double.Parse(lines[11], CultureInfo.InvariantCulture);
                            description.SetAirInterval(lower, upper, GasType.Ch4);

                            //Dilute time
                            upper = double.Parse(lines[13], CultureInfo.InvariantCulture);
                            lower = double.Parse(lines[15], CultureInfo.InvariantCulture);
                            description.SetGasInterval(lower, upper, GasType.Ch4);
                        }
                    }
                    catch(Exception e1)
                    {
                        // Parsing continues after this so the CSV still gets the rest, but the
                        // method returns null at the end.
                        corrupt = true;
                        FaultModel.RegisterFault(FaultPart.COM_DOWNLOAD_FILE, FaultType.CORRUPTED_DATA, "Failed to parse gas intervals from header." + e1.Message, outFileName);
                        fileStatus.Fail();
                        progress.Report(DownloadFilesProgressInfo.UpdateStatusOnly(fileStatus)); //need this else fileviewers will get wrong error
                    }

                    // Convert and add the dos time stamp.
                    try
                    {
                        byte[] buffer = new byte[7];
                        // Int16 year, then month, day, hour, minute and second bytes; an invalid
                        // value throws and the placeholders below are written.
                        inPutStream.Read(buffer, 0, buffer.Length);

                        DateTime date = new DateTime(BitConverter.ToInt16(buffer, 0), buffer[2], buffer[3], buffer[4],
                                                     buffer[5], buffer[6]);

                        description.Date = String.Format("{0:d}", date);
                        description.Time = String.Format("{0:T}", date);

                        // The CSV and the PDF description get the same current-culture date and
                        // time text.
                        sw.WriteLine(String.Format("Date:{0}{1:d}", ListSeparator, date));
                        sw.WriteLine(String.Format("Time:{0}{1:T}", ListSeparator, date));
                    }
                    catch
                    {
                        sw.WriteLine("Date:" + ListSeparator + NoValue);
                        sw.WriteLine("Time:" + ListSeparator + NoValue);
                    }

                    // One byte between the timestamp and the GPS block is skipped.
                    inPutStream.ReadByte();

                    // Convert and add GPS
                    try
                    {
                        byte[] buffer = new byte[12];
                        inPutStream.Read(buffer, 0, buffer.Length);

                        // Production mode replaces the recorded position with the command-line
                        // coordinates and altitude 0.
                        if (prodMode)
                        {
                            //replace existing gps coordinates with desired ones. (That's how previous version worked (v2.4.3) )
                            description.Latitude= latitude;
                            description.Longitude= longitude;
                            description.Altitude = 0;
                        }
                        else
                        {
                            //use existing gps coordinates
                            description.Latitude= BitConverter.ToSingle(buffer, 0);
                            description.Longitude= BitConverter.ToSingle(buffer, 4);
                            description.Altitude = BitConverter.ToSingle(buffer, 8);
                        }


                        sw.WriteLine(String.Format("Latitude:{0}{1}", ListSeparator, description.Latitude));
                        sw.WriteLine(String.Format("Longitude:{0}{1}", ListSeparator, description.Longitude));
                        sw.WriteLine(String.Format("Altitude:{0}{1}", ListSeparator, description.Altitude));
                    }
                    catch
                    {
                        sw.WriteLine("Latitude:" + ListSeparator + NoValue);
                        sw.WriteLine("Longitude:" + ListSeparator + NoValue);
                        sw.WriteLine("Altitude:" + ListSeparator + NoValue);
                    }


                    // Read infield temperature 
                    try
                    {
                        byte[] buffer = new byte[4];
                        inPutStream.Read(buffer, 0, buffer.Length);
                        float tempValue = BitConverter.ToSingle(buffer, 0);
                        description.Temperature = tempValue;
                        sw.WriteLine(String.Format("Temperature (C):{0}{1:0.0}", ListSeparator, tempValue));
                    }
                    catch
                    {
                        sw.WriteLine("Temperature (C):" + ListSeparator + NoValue);
                    }

                    // Samples before the first "GAS" marker count as air points, and those after
                    // it as gas points.
                    var inGas = false;

                    try
                    {
                        byte[] buffer = new byte[4];
                        // The loop ends when Read returns 0 at end of stream; an exception inside
                        // it ends the sample reading and keeps what was collected.
                        while (inPutStream.Read(buffer, 0, buffer.Length) != 0) // breaks on end of stream
                        {
                            // Any 4-byte chunk whose ASCII text contains "GAS" is the marker; it
                            // is written to the CSV as text and not used as a value.
                            if (Encoding.ASCII.GetString(buffer).Contains("GAS"))
                            {
                                //read gas variables
                                inGas = true;
                                sw.WriteLine(Encoding.ASCII.GetString(buffer));
                            }
                            else if (testMode == TestMode.Tox)
                            {
                                // Tox samples are five consecutive floats: CH4, CO2, O2, H2S and
                                // CO. The first was already read by the loop condition.
                                float ch4 = (BitConverter.ToSingle(buffer, 0));
                                inPutStream.Read(buffer, 0, buffer.Length);
                                float co2 = (BitConverter.ToSingle(buffer, 0));
                                inPutStream.Read(buffer, 0, buffer.Length);
                                float o2 = (BitConverter.ToSingle(buffer, 0));
                                inPutStream.Read(buffer, 0, buffer.Length);
                                float h2s = (BitConverter.ToSingle(buffer, 0));
                                inPutStream.Read(buffer, 0, buffer.Length);
                                float co = (BitConverter.ToSingle(buffer, 0));

                                if (inGas)
                                {
                                    description.AddGasPoint(ch4, GasType.Ch4);
                                    description.AddGasPoint(co2, GasType.Co2);
                                    description.AddGasPoint(o2, GasType.O2);
                                    description.AddGasPoint(h2s, GasType.H2S);
                                    description.AddGasPoint(co, GasType.Co);
                                }
                                else
                                {
                                    description.AddAirPoint(ch4, GasType.Ch4);
                                    description.AddAirPoint(co2, GasType.Co2);
                                    description.AddAirPoint(o2, GasType.O2);
                                    description.AddAirPoint(h2s, GasType.H2S);
                                    description.AddAirPoint(co, GasType.Co);
                                }



                                sw.WriteLine(String.Format("{0:0.00}", ch4));
                                sw.WriteLine(String.Format("{0:0.00}", co2));
                                sw.WriteLine(String.Format("{0:0.00}", o2));
                                sw.WriteLine(String.Format("{0:0.00}", h2s));
                                sw.WriteLine(String.Format("{0:0.00}", co));
                            }
                            else
                            {
                                // Other modes carry one CH4 float per sample.
                                float gasValue = (BitConverter.ToSingle(buffer, 0));
                                if (inGas)
                                {
                                    description.AddGasPoint(gasValue, GasType.Ch4);
                                }
                                else
                                {
                                    description.AddAirPoint(gasValue, GasType.Ch4);
                                }
                                sw.WriteLine(String.Format("{0:0.00}", gasValue));
                            }
                        }
                    }
                    catch
                    {
                    }

                    // Without a gas marker no PDF is made. This branch is also taken after an
                    // earlier interval failure, which then registers this fault as a second one.
                    if (inGas && !corrupt)
                    {
                        destinationPath = Path.Combine(path, FileUtil.CreateFileName(fileDetails.CreationTime, outFileName, sn, ""));
                        // The destination has no ending; FncTestPdf.GenerateFncTestPdf receives it
                        // as given, on a worker thread.
                        WorkUtil.RunUpdatingThread(() => FncTestPdf.GenerateFncTestPdf(destinationPath, description), fileStatus, progress);

                    }
                    else
                    {
                        corrupt = true;
                        FaultModel.RegisterFault(FaultPart.COM_DOWNLOAD_FILE, FaultType.CORRUPTED_DATA, "Failed to read all air values.", outFileName);
                        fileStatus.Fail();
                        progress.Report(DownloadFilesProgressInfo.UpdateStatusOnly(fileStatus)); //need this else fileviewers will get wrong error

                    }
                }

                // Write data to file.
                if (prodMode)
                {
                    // The writer buffers, so it is flushed before the stream's bytes are copied
                    // out; this runs in production mode even when the file was found corrupt.
                    sw.Flush();
                    string savePath = FileUtil.SaveFile(outPutStream.ToArray(), FileUtil.CreateFileName(fileDetails.CreationTime, outFileName, sn, ".csv"), path);
                    IrwinLogger.Get().Info("All written to " + savePath);
                }
            }
            if (corrupt)
            {
                return null;
            }

            return destinationPath;
        }

        /// <summary>
        /// Reads the standard log's ASCII info line up to "EnD" and takes the serial and firmware
        /// version from it. Unless saveWithoutHeader is set, it writes that line as the CSV header.
        /// It then picks the row parser: a format number of 4 or more in the first four characters
        /// means text rows, otherwise binary records whose size depends on the firmware. Returns
        /// true when the info line was unusable; the rows are still parsed in that case.
        /// </summary>
        private static Boolean ParseLogStd(FileStatusInfo fileStatus, bool saveWithoutHeader, bool LogOnlyInPpm, Stream inPutStream, out MemoryStream outPutStream, out String irwSn, IProgress<DownloadFilesProgressInfo> progress)
        {
            irwSn = "";
            string outFileName = fileStatus.FileDetails.FileName;
            bool corrupt = false;

            outPutStream = new MemoryStream();
            using (var sw = new StreamWriter(outPutStream))
            {
                String fw_version = "000";

                // Parse the info line to get the S/N
                byte[] pBuffer = new byte[1];
                String info = "";
                int file_opt = 0;

                // Reads byte by byte so the stream stops right after "EnD".
                while (!info.Contains("EnD") && !corrupt)
                {
                    if (inPutStream.Read(pBuffer, 0, 1) != 0)
                    {
                        info += Encoding.ASCII.GetString(pBuffer);
                    }
                    else
                    {
                        corrupt = true;
                        FaultModel.RegisterFault(FaultPart.COM_DOWNLOAD_FILE, FaultType.CORRUPTED_DATA,
                            "Failed to red info line from standard log.", outFileName);
                        fileStatus.Fail();
                        progress.Report(DownloadFilesProgressInfo.UpdateStatusOnly(fileStatus)); //need this else fileviewers will get wrong error
                    }

                    // Text that passes 30 characters without the expected device marker is
                    // rejected at once instead of being read to its end.
                    if (!info.Contains("NORTADEX") && info.Length > 30)
                    {
                        corrupt = true;
                        FaultModel.RegisterFault(FaultPart.COM_DOWNLOAD_FILE, FaultType.CORRUPTED_DATA,
                            "Info line incorrect or too long.", outFileName);
                        fileStatus.Fail();
                        progress.Report(DownloadFilesProgressInfo.UpdateStatusOnly(fileStatus));
                    }
                }

                if (!corrupt)
                {
                    long pos = inPutStream.Position;


                    // Remove "EnD" from header text.
                    info = info.Remove(((int)pos - 3), 3);
                    info = info.Replace("CH???", "CH4");
                    info = info.Replace("CO???", "CO2");
                    info = info.Replace("O???", "O2");
                    info = info.Replace("H???S", "H2S");
                    // Remove all CR - check first if CR are used ei. CR/LF or LF only.
                    info = info.Replace("\r", "");

                    // Split without dropping empty entries, so positions depend on whether the
                    // device marker sits in entry 1 or entry 0; the serial is three entries after
                    // it and the firmware five. Empty values become "---".
                    var lines = info.Split(new[] { ';', '\n' });
                    // The written copy loses its commas and has ";" turned into spaces; the split
                    // above kept the original separators.
                    info = info.Replace(",", "");
                    info = info.Replace(";", " ");

                    if (lines[1].Contains("NORTADEX"))
                    // extract serienumber (depending on firmware version)
                    {
                        irwSn = lines[4].Length > 0 ? lines[4] : "---";
                        fw_version = lines[6].Length > 0 ? lines[6] : "---";

                    }
                    else if (lines[0].Contains("NORTADEX"))
                    {
                        irwSn = lines[3].Length > 0 ? lines[3] : "---";
                        fw_version = lines[5].Length > 0 ? lines[5] : "---";
                    }

                    IrwinLogger.Get().Debug("Reading gc IRwinInfo S/N: " + irwSn);

                    // Must be deleted if info line > 16
                    try
                    {
                        // The first four characters are the format number and the fifth is the
                        // separator after it, now a space: "0004;..." reads as 4 and "0004 " is
                        // removed. Non-numeric text leaves the format at 0 and the info untouched.
                        file_opt = Int32.Parse(info.Substring(0, 4));
                        info = info.Remove(0, 5);
                    }
                    catch
                    {
                        file_opt = 0;
                    }

                    // Expands the single mode names in the header via ReplaceTestedModes.
                    info = ReplaceTestedModes(info); // replacing testedmodes since these may have been changed on device
                    info = info + "IRwin Viewer version: " + AppUtil.GetVersionString() + "\n";

                    //writeResults
                    if (!saveWithoutHeader)
                    {
                        sw.WriteLine(info);
                    }
                }
                else
                {
                    // With a bad info line, the whole file from byte 0 is parsed as records; the
                    // format number then stays 0 and the firmware "000", which selects the 42-byte
                    // layout.
                    inPutStream.Seek(0, SeekOrigin.Begin);
                }

                // Format numbers 4 and up mean CRC-checked text rows; lower numbers, or no number,
                // mean binary records.
                if (file_opt >= 4)
                {
                    ParseStdLog(sw, inPutStream, LogOnlyInPpm);
                }
                else
                {
                    int buffer_len = 0;

                    // NORTADEX fw 1.02.40 and 1.03.87 has buffer length 53
                    if (fw_version.CompareTo("1.02.40") == 0 || fw_version.CompareTo("1.03.87") == 0)
                    {
                        // Only the two firmware versions listed in the condition use 53-byte
                        // records, compared as exact strings.
                        buffer_len = 53;
                    }
                    else
                    {
                        // 42 bytes buffer package
                        buffer_len = 42;
                    }
                    // The ppm option is passed as ParseOldFormatStdLog's StreamOnlyInPpm
                    // parameter.
                    ParseOldFormatStdLog(sw, inPutStream, buffer_len, LogOnlyInPpm);
                }
            }
            return corrupt;
        }
        /// <summary>
        /// Parses a GC log or GC function test. The layout is an ASCII info line up to "EnD", then
        /// binary blocks: 20 bytes of timestamp and GPS, 4 bytes temperature, 4 bytes CH4 value, 27
        /// bytes of peaks and statuses, 2 bytes sample time and 14 bytes of times and flags.
        /// Four-byte samples follow up to the end. Everything is written to the CSV stream and
        /// collected in gcDesc for the PDF. Returns true only when the info line ran out before
        /// "EnD".
        /// </summary>
        private static Boolean ParseGC(FileStatusInfo fileStatus, Stream inPutStream, out MemoryStream outPutStream, out DataDescription gcDesc, IProgress<DownloadFilesProgressInfo> progress)
        {
            gcDesc = new DataDescription();
            string lrs = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            var fileName = fileStatus.FileDetails.FileName;
            var outputFileName = fileStatus.FileDetails.FileName;
            // GC function test files are recognized by name; they report "now" as the last test
            // and keep the default gas type.
            bool fncTest = outputFileName.Contains(INDICATOR_FNC_TEST_GC);

            bool corrupt = false;
            //GC
            outPutStream = new MemoryStream();
            using (var sw = new StreamWriter(outPutStream))
            {
                // Parse the info line to get the S/N - info line length varies between firmware versions.
                byte[] pBuffer = new byte[1];
                String infoWithCharsInTheWay = "";


                while (!infoWithCharsInTheWay.Contains("EnD") && !corrupt)
                {
                    if (inPutStream.Read(pBuffer, 0, 1) != 0)
                    {
                        infoWithCharsInTheWay += Encoding.ASCII.GetString(pBuffer);
                    }
                    else
                    {
                        corrupt = true;
                        FaultModel.RegisterFault(FaultPart.COM_DOWNLOAD_FILE, FaultType.CORRUPTED_DATA,
                            "Incomplete info line in gclog, fnctestgc or bin file.", fileName);
                        fileStatus.Fail();
                        progress.Report(DownloadFilesProgressInfo.UpdateStatusOnly(fileStatus)); //need this else fileviewers will get wrong error
                        break;
                    }

                }

                if (!corrupt)
                {
                    try
                    {
                        // The position equals the string length because reading began at 0.
                        // Exceptions from here to the end of the header parsing are logged, and
                        // the binary part is still read.
                        infoWithCharsInTheWay = infoWithCharsInTheWay.Remove(((int)inPutStream.Position - 3), 3);
                        infoWithCharsInTheWay = infoWithCharsInTheWay.Replace("CH???", "CH4");
                        infoWithCharsInTheWay = infoWithCharsInTheWay.Replace("CO???", "CO2");
                        infoWithCharsInTheWay = infoWithCharsInTheWay.Replace("O???", "O2");
                        infoWithCharsInTheWay = infoWithCharsInTheWay.Replace("H???S", "H2S");
                        infoWithCharsInTheWay = infoWithCharsInTheWay.Replace("C???H???", "C2H6");

                        var lines = infoWithCharsInTheWay.Split(new[] { ';', '\n' });

                        // The app version is inserted after the value that follows each "Software
                        // version" entry.
                        for (int i = 0; i < lines.Count(); i++)
                        {
                            if (lines[i].Contains("Software version"))
                            {
                                if (i + 1 < lines.Length)
                                {
                                    // Replace works on the whole text, so every occurrence of that
                                    // label and value pair gets the insertion.
                                    infoWithCharsInTheWay = infoWithCharsInTheWay.Replace(lines[i] + ";" + lines[i + 1], lines[i] + ";" + lines[i + 1] + ";App version:;" + AppUtil.GetVersionString());
                                }
                            }
                        }

                        // Semicolons become the culture list separator only in the written copy;
                        // lines keeps the split entries.
                        infoWithCharsInTheWay = infoWithCharsInTheWay.Replace(";", lrs);
                        sw.WriteLine(infoWithCharsInTheWay);

                        IrwinLogger.Get().Debug("Reading gc IRwinInfo name: " + lines[1] + " S/N: " + lines[3]);


                        // Entries 1, 3 and 5 hold the name, serial and firmware version; empty
                        // entries become "---".
                        gcDesc.Name = lines[1].Length > 0 ? lines[1] : "---";
                        gcDesc.Sn = lines[3].Length > 0 ? lines[3] : "---";
                        gcDesc.Version = lines[5].Length > 0 ? lines[5] : "---";

                        // line index 6-9 are version specific - atm the are not based on version (at least some))

                        //Last Function test can only happen for normal GC formats - this has to happen after lines are split
                        if (fncTest)
                        {
                            // Entry 6 is parsed as a gas list only if it holds ")"; a parse
                            // failure there is logged at debug level and ignored.
                            gcDesc.LastFncTest = "now";
                            if (lines[6].Contains(")"))
                            {
                                try
                                {
                                    gcDesc.FncTestInfo = ParseGasList(lines[6], true);
                                }
                                catch // no need to catch exception when not showing gas info - this should just pass since this feature is not yet deployed
                                {
                                    IrwinLogger.Get().Debug("Failed to parse gas information row: " + lines[6] + "'");
                                }
                            }
                        }
                        else if (lines.Length > 7)
                        {
                            if (lines[7].Contains("-- --- -- --:--"))
                            {
                                // Dashes in place of a date mean the test was never run.
                                lines[7] = "not performed";
                            }
                            gcDesc.LastFncTest = lines[7].Length > 0 ? lines[7] : "---";
                        }
                        else
                        {
                            gcDesc.LastFncTest = "---";
                        }

                        // PumpSpeeds
                        if (lines.Length > 8)
                        {
                            // Headers with more than 40 entries carry a third pump speed at entry
                            // 19. Speeds are zero-padded to three digits, e.g. 85 becomes "085",
                            // and non-numeric entries throw into the header catch.
                            if (lines.Length > 40)
                            {
                                gcDesc.PumpSpeeds = String.Format("{0:D3} {1:D3} {2:D3}", Int32.Parse(lines[9]), Int32.Parse(lines[11]), Int32.Parse(lines[19]));
                            }
                            else
                            {
                                gcDesc.PumpSpeeds = String.Format("{0:D3} {1:D3}", Int32.Parse(lines[9]), Int32.Parse(lines[11]));
                            }
                        }

                        // Last Calibration date
                        if (lines.Length > 15)
                        {
                            if (lines[15].Contains("-- --- -- --:--"))
                            {
                                lines[15] = "not performed";
                            }
                            // Uses the same dash placeholder handling as the last function test
                            // date, for entry 15.
                            gcDesc.GCCalibration = lines[15].Length > 0 ? lines[15] : "---";
                        }

                        //SnO2 relative change for GC files. It might be that this value is only valid if GC file is a FTG
                        if (lines.Length > 47 && lines[46].Contains("SnO2 Ratio") && float.TryParse(lines[47], NumberStyles.Float, CultureInfo.InvariantCulture, out float val))
                        {
                            // Set only when entry 46 names the ratio and entry 47 parses with the
                            // invariant culture.
                            gcDesc.SnO2Ratio = val;
                        }

                    }
                    catch (Exception e)
                    {
                        IrwinLogger.Get().Warn("Exception during parsing of header: " + e.Message);
                    }

                    if (!corrupt)
                    {
                        String outputHeaderText;
                        // One 30-byte buffer is reused for every block; the first 20 bytes hold
                        // the timestamp at 0–6 and the latitude, longitude and altitude floats at
                        // 8, 12 and 16.
                        byte[] buffer = new byte[30];
                        inPutStream.Read(buffer, 0, 20);

                        // Add date to pdf description and csv file - TIMESTAMP - 20 bytes
                        try
                        {
                            // An invalid timestamp throws on this first construction, leaving Date
                            // and Time unset and writing placeholder lines instead.
                            gcDesc.Date = String.Format("{0:d}", new DateTime(BitConverter.ToInt16(buffer, 0), buffer[2], buffer[3], buffer[4],
                                                                             buffer[5], buffer[6]));
                            outputHeaderText = String.Format("Date:{0}{1:d}\r\n",
                                                                lrs,
                                                                new DateTime(BitConverter.ToInt16(buffer, 0), buffer[2], buffer[3], buffer[4],
                                                                             buffer[5], buffer[6]));
                            gcDesc.Time = String.Format("{0:T}", new DateTime(BitConverter.ToInt16(buffer, 0), buffer[2], buffer[3], buffer[4],
                                                             buffer[5], buffer[6]));
                            outputHeaderText += String.Format("Time:{0}{1:T}",
                                                                lrs,
                                                                new DateTime(BitConverter.ToInt16(buffer, 0), buffer[2], buffer[3], buffer[4],
                                                                             buffer[5], buffer[6]));

                            sw.WriteLine(outputHeaderText);

                        }
                        catch (Exception)
                        {
                            outputHeaderText = String.Format("Date:{0}-----\r\nTime:{0}-----", lrs);
                            sw.WriteLine(outputHeaderText);
                        }



                        // Add lat, lon and alt to pdf description and csv file - GPS - 12 bytes
                        try
                        {
                            // Command-line coordinates from production mode override the recorded
                            // position, with altitude 0.
                            if (GetGpsArguments(out double latitude, out double longitude))
                            {
                                gcDesc.Latitude = latitude;
                                gcDesc.Longitude = longitude;
                                gcDesc.Altitude = 0;
                            }
                            else
                            {
                                gcDesc.Latitude = BitConverter.ToSingle(buffer, 8);
                                gcDesc.Longitude = BitConverter.ToSingle(buffer, 12);
                                gcDesc.Altitude = BitConverter.ToSingle(buffer, 16);
                            }
                        }
                        catch
                        {
                            gcDesc.Latitude = 0;
                            gcDesc.Longitude = 0;
                            gcDesc.Altitude = 0;
                        }

                        outputHeaderText = String.Format("Latitude:{0}{1}\r\n", lrs, gcDesc.Latitude);
                        outputHeaderText += String.Format("Longitude:{0}{1}\r\n", lrs, gcDesc.Longitude);
                        outputHeaderText += String.Format("Altitude:{0}{1}", lrs, gcDesc.Altitude);
                        sw.WriteLine(outputHeaderText);

                        try
                        {
                            // Read infield temperature - 4 bytes
                            inPutStream.Read(buffer, 0, 4);
                            // The catch below uses -200 to mark a temperature that couldn't be
                            // read.
                            gcDesc.Temperature = BitConverter.ToSingle(buffer, 0);
                            outputHeaderText = String.Format("Temperature (C):{1}{0:0.0}",
                                                         BitConverter.ToSingle(buffer, 0), lrs);
                        }
                        catch
                        {
                            gcDesc.Temperature = -200;
                            outputHeaderText = String.Format("Temperature (C):{0}n/a", lrs);
                        }

                        sw.WriteLine(outputHeaderText);

                        // Add CH4 peak value to pdf description and csv file - RESULTS - 4 bytes
                        try
                        {
                            inPutStream.Read(buffer, 0, 4);
                            gcDesc.Ch4Value = BitConverter.ToSingle(buffer, 0);
                            // Written with two decimals; a failed read stores 0 and writes "n/a".
                            sw.WriteLine(String.Format("CH4 Value:{1}{0:0.00}",
                                                       BitConverter.ToSingle(buffer, 0), lrs));
                        }
                        catch
                        {
                            gcDesc.Ch4Value = 0;
                            sw.WriteLine(String.Format("CH4 Value:{0}n/a", lrs));
                        }

                        // Add single gas values and GC times - RESULTS and GCTIMES - 27 and 14 bytes
                        try
                        {
                            // The 27-byte block holds three 8-byte groups for CH4, C2H6 and C3H8
                            // at 0, 8 and 16, each an Int16 peak and a float. Three status bytes
                            // at 24, 25 and 26 follow and index GasStatuses.
                            inPutStream.Read(buffer, 0, 27);

                            gcDesc.Ch4Peak = BitConverter.ToInt16(buffer, 0);
                            gcDesc.AddCh4Status(GasStatuses[buffer[24]]);

                            sw.WriteLine(String.Format("CH4 Peak:{0}{1}{0}{2:0.00}{0}{3}",
                                                       lrs, BitConverter.ToInt16(buffer, 0),
                                                       BitConverter.ToSingle(buffer, 4), GasStatuses[buffer[24]]));

                            gcDesc.C2H6Peak = BitConverter.ToInt16(buffer, 8);
                            gcDesc.AddC2H6Status(GasStatuses[buffer[25]]);

                            sw.WriteLine(String.Format("C2H6 Peak:{0}{1}{0}{2:0.00}{0}{3}",
                                                       lrs, BitConverter.ToInt16(buffer, 8),
                                                       BitConverter.ToSingle(buffer, 12), GasStatuses[buffer[25]]));

                            gcDesc.C3H8Peak = BitConverter.ToInt16(buffer, 16);
                            gcDesc.AddC3H8Status(GasStatuses[buffer[26]]);

                            sw.WriteLine(String.Format("C3H8 Peak:{0}{1}{0}{2:0.00}{0}{3}",
                                                       lrs, BitConverter.ToInt16(buffer, 16),
                                                       BitConverter.ToSingle(buffer, 20), GasStatuses[buffer[26]]));

                            inPutStream.Read(buffer, 0, 2);
                            // The sample time is stored in milliseconds, e.g. 2500 is written as
                            // 2.5 s.
                            sw.WriteLine(String.Format("Sample Time {0}{1}s", lrs, BitConverter.ToInt16(buffer, 0) / 1000.0f));
                            // In the 14-byte block, Int16 tenths of a second sit at 2 (analysis),
                            // 4 (purge) and 8 (dilute), e.g. 150 gives 15 s. Byte 10 is the
                            // detected gas type and a nonzero byte 13 is the abort flag.
                            inPutStream.Read(buffer, 0, 14);
                            sw.WriteLine(String.Format("Dilute Time:{0}{1}s", CultureInfo.CurrentCulture.TextInfo.ListSeparator, BitConverter.ToInt16(buffer, 8) / 10.0f));
                            sw.WriteLine(String.Format("Analysis Time:{0}{1}s", CultureInfo.CurrentCulture.TextInfo.ListSeparator, BitConverter.ToInt16(buffer, 2) / 10.0f));
                            sw.WriteLine(String.Format("Purge Time:{0}{1}s", CultureInfo.CurrentCulture.TextInfo.ListSeparator, BitConverter.ToInt16(buffer, 4) / 10.0f));

                            GasTypeDetected gasType = (GasTypeDetected)buffer[10];

                            if (!fncTest)
                            {
                                // Function test files keep the description's default gas type.
                                gcDesc.GasType = gasType;
                            }

                            sw.WriteLine(String.Format("Gas Type:{0}{1}", CultureInfo.CurrentCulture.TextInfo.ListSeparator, DataDescription.FromDetectedEnum(gasType)));

                            gcDesc.Aborted = buffer[13] > 0 ? true : false;
                        }
                        catch
                        {
                            // A failure anywhere in this block, such as an out-of-range status
                            // byte, marks the gas as not classified and skips the rest of the
                            // timing lines.
                            gcDesc.GasType = GasTypeDetected.NotClassified;
                        }

                        //reread last 4 bytes of time and then until eof
                        while (inPutStream.Read(buffer, 0, 4) != 0) // breaks on end of stream
                        {
                            // Each remaining 4-byte float is written to the CSV with two decimals
                            // and added to the description as a data point.
                            sw.WriteLine(String.Format("{0:0.00}", BitConverter.ToSingle(buffer, 0)));
                            gcDesc.AddDataPoint(BitConverter.ToSingle(buffer, 0));
                        }
                    }

                }
            }
            return corrupt;
        }

        /// <summary>
        /// Recognizes the test mode from the English title and swaps the matched phrase for
        /// translated text. The first match in this order wins, so a title containing both "Ex" and
        /// "Above Ground" is treated as Ex. The universal ranges map to the bar hole and above
        /// ground test modes, and an unknown title keeps its text and defaults to AboveGround.
        /// </summary>
        private static TestMode ParseModeAndTitle(ref string title)
        {
            //Parse mode and convert to correct language
            if (title.Contains("Tox Mix"))
            {
                title = title.Replace("Tox Mix", Properties.strings.pdf_ft_ex_tox);
                return TestMode.Tox;
            }
            else if (title.Contains("Ex"))
            {
                title = title.Replace("Ex", Properties.strings.pdf_ft_ex);
                return TestMode.Ex;
            }
            else if (title.Contains("Above Ground"))
            {
                title = title.Replace("Above Ground", Properties.strings.pdf_ft_above_ground + " / " + Properties.strings.pdf_ft_house_low + " / " + Properties.strings.pdf_ft_plants);
                return TestMode.AboveGround;
            }
            else if (title.Contains("Bar Hole"))
            {
                title = title.Replace("Bar Hole", Properties.strings.pdf_ft_bar_hole + " / " + Properties.strings.pdf_ft_gas_purity + " / " + Properties.strings.pdf_ft_house_high);
                return TestMode.BarHole;
            }
            else if (title.Contains("high range"))
            {
                // Only the exact "Universal (high range)" text is replaced; a title that merely
                // contains "high range" keeps its text but still counts as BarHole.
                title = title.Replace("Universal (high range)", Properties.strings.pdf_ft_universal_high);
                return TestMode.BarHole;
            }
            else if (title.Contains("low range"))
            {
                title = title.Replace("Universal (low range)", Properties.strings.pdf_ft_universal_low);
                return TestMode.AboveGround;
            }
            else
            {
                IrwinLogger.Get().Debug("Unknown title to parse: '" + title + "' returning Above Ground as test mode.");
                return TestMode.AboveGround;
            }

        }
        /// <summary>
        /// With parentheses, takes the text between exactly one "(" and one ")", and any other
        /// count throws FormatException. Text without commas that splits on spaces into an even
        /// number of more than two parts is regrouped into pairs joined by ", ". A space is put
        /// before "ppm" in the first part of each pair, so "(500ppm CH4 2% CO2)" becomes "500 ppm
        /// CH4, 2% CO2". An odd part count is logged and the inner text is returned unchanged.
        /// </summary>
        private static String ParseGasList(String textWithGasList, bool withParentheses = true)
        {
            string parsed = textWithGasList;

            if (withParentheses)
            {
                if (textWithGasList.Count(f => f == '(') == 1 && textWithGasList.Count(f => f == ')') == 1)
                {
                    int from = textWithGasList.IndexOf('(') + 1;
                    int to = textWithGasList.IndexOf(')');
                    parsed = textWithGasList.Substring(from, to - from);
                }
                else
                {
                    IrwinLogger.Get().Warn("Unexpected gas_info format dosen't correct number of parenthes: '" + textWithGasList + "'");
                    throw new FormatException("Unexpected gas_info format dosen't correct number of parenthes: '" + textWithGasList + "'");
                }
            }

            if (!parsed.Contains(','))
            {
                String[] split = parsed.Split(' ');

                if (split.Length > 2)
                {
                    //should contain pairs (gas,value)
                    if (split.Length % 2 == 0)
                    {
                        parsed = "";
                        string seperator = "";
                        for (int i = 0; i < (split.Length / 2); i++)
                        {
                            String gas = split[i * 2];
                            int indexOfPPM = gas.IndexOf("ppm");
                            if (indexOfPPM >= 0)
                            {
                                gas = gas.Insert(indexOfPPM, " ");
                            }
                            parsed += seperator + gas + " " + split[(i * 2) + 1];
                            seperator = ", ";
                        }
                    }
                    else
                    {
                        IrwinLogger.Get().Warn("Unexpected gas_info format not even number of parts when split by ' ':'" + parsed + "'");
                    }
                }
            }
            return parsed;
        }

        // Only works for NORTADEX GC at the moment
        private static bool GetGpsArguments(out double latitude, out double longitude)
        {
            // Scans every command-line argument, the program path included. "-P" or "-p" alone
            // turns on production mode. An argument containing "-Lat", "-lat" or "-LAT" (likewise
            // for Lon) is parsed from its fifth character in the current culture, e.g. "-lat47.5"
            // gives 47.5, and a value that won't parse leaves 0. The coordinates are filled even
            // without production mode, but the callers use them only when it returns true.
            bool prodMode = false;
            latitude = 0;
            longitude = 0;
            try
            {
                // If ProdMode need to know lat and long.
                string[] args = Environment.GetCommandLineArgs();
                if (args.Length > 1)
                {
                    foreach (string arg in args)
                    {
                        if ((arg.CompareTo("-P") == 0) || (arg.CompareTo("-p") == 0))
                        {
                            IrwinLogger.Get().Info("Production mode activated.");
                            prodMode = true;
                        }
                        if ((arg.Contains("-Lat")) || (arg.Contains("-lat")) || (arg.Contains("-LAT")))
                        {
                            double.TryParse(arg.Substring(4), out latitude);
                        }
                        if ((arg.Contains("-Lon")) || (arg.Contains("-lon")) || (arg.Contains("-LON")))
                        {
                            double.TryParse(arg.Substring(4), out longitude);
                        }
                    }
                }
                IrwinLogger.Get().Trace("Parsed command line arguments.");
            }
            catch (Exception e)
            {
                IrwinLogger.Get().Error("Failed to parse command line arguments: " + e.Message);
            }

            return prodMode;
        }

        #region Functions used to send messages (like save settings, read FW version usw)
        // build a message which IRwin understands
        private string CreateIRwinMsg(string msg)
        {
            // Frames a command as "$", the text, ",*" and the CRC-16 of the text alone as four
            // uppercase hex digits; the "$" and "," are not covered by the CRC.
            return String.Format("${0},*{1}", msg, Crc.GetCrc16(msg).ToString("X4"));
        }
        #endregion

        #region Functions used to extract data from stream and collection messages

        /// <summary>
        /// Decodes one numeric field from a live stream message, which must start with "S" and be
        /// exactly 20 characters, otherwise the result is null. The mode field returns its number,
        /// gas fields return a float with NaN turned into -1, and unparsable hex gives null.
        /// </summary>
        public static double? ParseStreamData(String raw, SENSORDATAOFFSET offset)
        {
            if (raw.StartsWith(streamdataindicator) && raw.Length == 20)
            {
                // The value starts at character 2 plus the offset, so CH4 is at index 2, CO2 at
                // index 10 and the mode at 18. Hex parsing ignores the culture. The mode is two hex
                // digits, the mode's number.
                if (offset == SENSORDATAOFFSET.MMODE)
                    return int.TryParse(raw.Substring(2 + (int)offset, 2), NumberStyles.HexNumber, CultureInfo.CurrentCulture.NumberFormat, out int mode) ? mode : (double?)null;
                if (int.TryParse(raw.Substring(2 + (int)offset, 8), NumberStyles.HexNumber, CultureInfo.CurrentCulture.NumberFormat, out int value))
                {
                    // The eight hex digits give the float's bytes lowest first, so the parsed
                    // number's bytes are reversed before conversion on a little-endian machine:
                    // "00002040" becomes the float bits 0x40200000, which is 2.5.
                    double value_float = BitConverter.ToSingle(Enumerable.Reverse(BitConverter.GetBytes(value)).ToArray(), 0);

                    // NaN is reported as -1, so callers get a number rather than NaN.
                    if (double.IsNaN(value_float))
                        value_float = -1;

                    return value_float;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region LEL/PPM Conversion
        /// <summary>
        /// Converts ppm to %LEL by way of vol%: 22000 ppm is 2.2 vol%, which gives about 50 %LEL at
        /// LEL_4_4 and 44 at LEL_5_0. For LEL_NA and LEL_UNDEFINED the result is vol%, not %LEL.
        /// </summary>
        public static double ConvertPPMToLel(double ch4_ppm, LEL_LEVEL lel)
        {
            return ConvertPercentToLel(ch4_ppm / 10000.0, lel);
        }

        /// <summary>
        /// Divides vol% by the divisor for the level; for the other two levels the input comes back
        /// unchanged.
        /// </summary>
        public static double ConvertPercentToLel(double ch4_percent, LEL_LEVEL lel)
        {
            switch (lel)
            {
                case LEL_LEVEL.LEL_4_4:
                    return ch4_percent / CH4_LEL_DIVISOR_4_4;
                case LEL_LEVEL.LEL_5_0:
                    return ch4_percent / CH4_LEL_DIVISOR_5_0;
                default:
                    return ch4_percent;
            }

        }

        /// <summary>
        /// Reverses ConvertPPMToLel: 50 %LEL at LEL_4_4 gives about 22000 ppm. For LEL_NA and
        /// LEL_UNDEFINED the %LEL input comes back unchanged rather than as ppm.
        /// </summary>
        public static double ConvertLelToPPM(double ch4_lel, LEL_LEVEL lel)
        {
            switch (lel)
            {
                case LEL_LEVEL.LEL_4_4:
                    return ch4_lel * 10000.0 * CH4_LEL_DIVISOR_4_4;
                case LEL_LEVEL.LEL_5_0:
                    return ch4_lel * 10000.0 * CH4_LEL_DIVISOR_5_0;
                default:
                    return ch4_lel;
            }
        }
        #endregion

        /// <summary>
        /// Expands the two single mode names to the groups of modes they cover. Every occurrence is
        /// replaced, and the expanded text still contains the short name, so running this twice on
        /// the same text appends the suffix again.
        /// </summary>
        public static String ReplaceTestedModes(String textWithOneMode)
        {
            textWithOneMode = textWithOneMode.Replace("Above Ground", "Above Ground / House (low range) / Plants");
            textWithOneMode = textWithOneMode.Replace("Bar Hole", "Bar Hole / Gas Purity / House (high range)");
            return textWithOneMode;
        }

        #region Save complete log
        public bool StartLogToFile(string filename)
        {
            return true;
        }

        public void StopLogToFile()
        {
        }
        #endregion
    }
}

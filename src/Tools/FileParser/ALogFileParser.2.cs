using System;
using System.IO;
using IRwin.Model;
using IRwin.Model.IRwinFiles;
using IRwin.Models;
using IRwin.Models.IrwinCommunication;

namespace IRwin.Tools.FileParser
{
    public abstract class ALogFileParser
    {
        public FileDetails FileDetails { get; }
        public BaseFileHeader BaseFileHeader { get; }

        public ALogFileParser(FileDetails fileDetails, BaseFileHeader baseHeader)
        {
            FileDetails = fileDetails;
            BaseFileHeader = baseHeader;
        }

        /// <summary>
        /// Turns the file stream into a log record.
        /// </summary>
        public abstract IRwinLogFile Parse(Stream fileStream);

        /// <summary>
        /// Maps a methane unit code from the log to a unit. Matching is case-sensitive except for
        /// "P"/"p".
        /// </summary>
        public static Model.IRwinModel.UNITS ParseCh4Unit(string unit, IRwin_MODES mode)
        {
            switch (unit)
            {
                case "ppm":
                case "P":
                case "p":
                    return Model.IRwinModel.UNITS.PPM;
                case "%":
                {
                    // A bare "%" is ambiguous: the EX modes and the two EX-interfacing mode ranges
                    // report percent of the lower explosive limit, all other modes percent by
                    // volume. The ranges rely on the enum values being contiguous.
                    if (mode == IRwin_MODES.IRW_EX ||
                        mode == IRwin_MODES.IRW_EX_TOX ||
                        mode == IRwin_MODES.IRW_EX_ZERO ||
                        mode == IRwin_MODES.IRW_EX_TOX_ZERO ||
                        (mode >= IRwin_MODES.IRW_FID_EXINTERFACING_THO2 && mode <= IRwin_MODES.IRW_FID_EXINTERFACING_THO2_25) || //mode 69-88
                        (mode >= IRwin_MODES.IRW_IR_EXINTERFACING_TO2 && mode <= IRwin_MODES.IRW_IR_EXINTERFACING_TO2_50)) //mode 18-27
                    {
                        return Model.IRwinModel.UNITS.PERCENT_LEL;
                    }

                    return Model.IRwinModel.UNITS.VOL_PERCENT;
                }
                // Single-letter codes map to a fixed unit regardless of mode.
                case "l":
                    return Model.IRwinModel.UNITS.PERCENT_LEL;
                case "r":
                    return Model.IRwinModel.UNITS.PERCENT;
                case "g":
                    return Model.IRwinModel.UNITS.GAS_IN_AIR;
                default:
                    IrwinLogger.Get().Warn($"Unknwon unit: '{unit}'");
                    // Fallback for free-text units: any string containing '%', such as "1.10 Vol.
                    // %", gets the same mode rule as a bare "%"; everything else falls back to PPM
                    // after logging a warning. A null unit would throw here.
                    if (unit.Contains("%")) //e.g. seen "1.10 Vol. %"
                    {
                        if (mode == IRwin_MODES.IRW_EX ||
                            mode == IRwin_MODES.IRW_EX_TOX ||
                            mode == IRwin_MODES.IRW_EX_ZERO ||
                            mode == IRwin_MODES.IRW_EX_TOX_ZERO ||
                            (mode >= IRwin_MODES.IRW_FID_EXINTERFACING_THO2 && mode <= IRwin_MODES.IRW_FID_EXINTERFACING_THO2_25) || //mode 69-88
                            (mode >= IRwin_MODES.IRW_IR_EXINTERFACING_TO2 && mode <= IRwin_MODES.IRW_IR_EXINTERFACING_TO2_50)) //mode 18-27
                        {
                            return Model.IRwinModel.UNITS.PERCENT_LEL;
                        }

                        return Model.IRwinModel.UNITS.VOL_PERCENT;
                    }

                    return Model.IRwinModel.UNITS.PPM;
            }
        }
    }
}

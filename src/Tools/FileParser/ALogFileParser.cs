/*
 * Base class for parsers that turn a file stream into a log file object. It holds the file details
 * and an already parsed header of type H for its subclasses to use, and each subclass implements
 * Parse. The static ParseCh4Unit maps a unit label read from a log to a unit enum. A "%" label
 * maps to different units depending on the device mode.
 */
using IRwin.Model;
using IRwin.Model.IRwinFiles;
using IRwin.Models;
using IRwin.Models.IrwinCommunication;
using System;
using System.IO;

namespace IRwin.Tools.FileParser
{
    public abstract class ALogFileParser<H> : ILogFileParser
        where H : BaseFileHeader
    {
        public FileDetails FileDetails { get; }
        public H FileHeader { get; }

        public ALogFileParser(FileDetails fileDetails, H fileHeader)
        {
            this.FileDetails = fileDetails;
            this.FileHeader = fileHeader;
        }

        public abstract IRwinLogFile Parse(Stream fileStream);

        /// <summary>
        /// Known labels map directly. Anything else is logged and then classified by whether it
        /// contains "%". Examples: "p" gives PPM; "%" in IRW_EX_TOX gives PERCENT_LEL; "1.10 Vol.
        /// %" in a non-EX mode gives VOL_PERCENT; "mg" gives PPM. A null unit falls to the default
        /// branch and throws at the Contains call.
        /// </summary>
        public static Model.IRwinModel.UNITS ParseCh4Unit(string unit, Models.IrwinCommunication.IRwin_MODES mode)
        {
            switch (unit)
            {
                case "ppm":
                case "P":
                case "p":
                    return IRwinModel.UNITS.PPM;
                case "%":
                    // A bare "%" is ambiguous: the EX modes report percent of the lower explosive
                    // limit, all other modes percent by volume.
                    if (mode == IRwin_MODES.IRW_EX ||
                        mode == IRwin_MODES.IRW_EX_TOX ||
                        mode == IRwin_MODES.IRW_EX_ZERO ||
                        mode == IRwin_MODES.IRW_EX_TOX_ZERO)
                    {
                        return IRwinModel.UNITS.PERCENT_LEL;
                    }
                    return IRwinModel.UNITS.VOL_PERCENT;
                // old logs, irwin 1.0; log title: used as sign for lel measurements
                case "l":
                    return IRwinModel.UNITS.PERCENT_LEL;
                case "r":
                    return IRwinModel.UNITS.PERCENT;
                case "g":
                    return IRwinModel.UNITS.GAS_IN_AIR;
                default:
                    IrwinLogger.Get().Warn("Unknwon unit: '" + unit + "'");
                    // The same four EX modes as the bare "%" case decide between %LEL and v/v
                    // here, so both branches must be changed together.
                    if (unit.Contains("%")) //e.g. seen "1.10 Vol. %"
                    {
                        // default to v/v allthough its wrong. Otherwise we get 10k %LEL ... :D
                        if (mode == IRwin_MODES.IRW_EX ||
                            mode == IRwin_MODES.IRW_EX_TOX ||
                            mode == IRwin_MODES.IRW_EX_ZERO ||
                            mode == IRwin_MODES.IRW_EX_TOX_ZERO)
                        {
                            return IRwinModel.UNITS.PERCENT_LEL;
                        }
                        else
                        {
                            return IRwinModel.UNITS.VOL_PERCENT;
                        }
                    }
                    else
                    {
                        // Unknown labels without a percent sign fall back to ppm, so they are
                        // still returned as a unit rather than rejected.
                        return IRwinModel.UNITS.PPM;
                    }
            }
        }
    }
}

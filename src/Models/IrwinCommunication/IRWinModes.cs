/*
 * Keeps one table of instrument modes, each an IRWinMode built from an IRwin_MODES value together
 * with the command string and display text found at that value's position in two parallel arrays.
 * On first use of any static member the single instance is built and fills three dictionaries,
 * keyed by enum value, by command and by text, so a mode can be found from any of the three. Get,
 * GetMode and Parse index those dictionaries directly and throw on an unknown key. TryParse
 * reports a miss through its return value and first maps one legacy name onto its replacement. The
 * shown code only reads the dictionaries after construction.
 */
using IRwin.Properties;
using System;
using System.Collections.Generic;

namespace IRwin.Models.IrwinCommunication
{
    /// <summary>
    /// Only one instance exists, because the constructor is private and the static Instance
    /// property holds the single object it creates.
    /// </summary>
    internal class IRWinModes
    {
        /// <summary>
        /// Maps each command string to its mode; if a command appeared twice in Data.commands, only
        /// the mode assigned last would be kept.
        /// </summary>
        private readonly Dictionary<string, IRWinMode> commandOrderedModes = new Dictionary<string, IRWinMode>();
        /// <summary>
        /// Holds one entry per value returned by Enum.GetValues, so Get finds every defined member;
        /// an integer cast to IRwin_MODES that names no member is not a key.
        /// </summary>
        private readonly Dictionary<IRwin_MODES, IRWinMode> enumOrderedModes = new Dictionary<IRwin_MODES, IRWinMode>();
        /// <summary>
        /// Maps display text to mode. Texts repeat, so a shared text keeps only the mode written
        /// last: AUTO BAR HOLE stands at positions 112 to 121, beside commands BhlExpsTBhl to
        /// BhlSqFn, and if the enum values equal those positions Parse("AUTO BAR HOLE") returns the
        /// BhlSqFn mode. Likewise Resources.am_undef_mode at 0 and 131 resolves to the GcPrAnlssPrg
        /// mode, not Rt, and the two Resources.am_gc entries resolve to GcTkSmpl.
        /// </summary>
        private readonly Dictionary<string, IRWinMode> textOrderedModes = new Dictionary<string, IRWinMode>();
        /// <summary>
        /// Runs once, from the Instance initializer; its first touch of Data fills that class's
        /// static arrays, including the Resources strings, at that moment.
        /// </summary>
        private IRWinModes()
        {
            // Checks that the three tables are equally long before any indexing; with, say, one
            // more enum member than texts, construction stops here instead of leaving a mode
            // without text. Because this runs inside a static initializer, the exception reaches
            // callers wrapped in a TypeInitializationException on first use of IRWinModes, and
            // every later use of the type fails the same way.
            if (Enum.GetValues(typeof(IRwin_MODES)).Length != Data.commands.Length ||
                    Enum.GetValues(typeof(IRwin_MODES)).Length != Data.texts.Length)
            {
                // The message carries all three lengths, so the table that is too short or too
                // long can be read straight from it.
                throw new InvalidOperationException($"Lengths of modes arrays invalid should be same length but {nameof(IRwin_MODES)} is: {Enum.GetValues(typeof(IRwin_MODES)).Length}, commands is: {Data.commands.Length} and texts is: {Data.texts.Length}");
            }

#pragma warning disable S3265 // Non-flags enums should not be used in bitwise operations
            // Enum.GetValues returns the members sorted by numeric value, so when several modes
            // share a text, the one with the highest value is stored last and wins the
            // textOrderedModes entry.
            foreach (IRwin_MODES mode in Enum.GetValues(typeof(IRwin_MODES)))
            {
                // Uses the enum's integer value as the index into both arrays, so each member's
                // value must lie between 0 and the array length minus 1; the length check above
                // does not prove this, and an out-of-range value throws IndexOutOfRangeException.
                // Entry i of commands and entry i of texts therefore belong to the same mode.
                IRWinMode irw = new IRWinMode(mode, Data.commands[(int)mode], Data.texts[(int)mode]);
                // Indexer assignment instead of Add means a repeated key overwrites the earlier
                // entry rather than throwing ArgumentException, which is what lets the repeated
                // texts below load at all.
                this.commandOrderedModes[irw.Command] = irw;
                this.enumOrderedModes[irw.Value] = irw;
                this.textOrderedModes[irw.Text] = irw;
            }
#pragma warning restore S3265 // Non-flags enums should not be used in bitwise operations
        }

        /// <summary>
        /// The runtime builds this once, on first access to any static member of the class, and
        /// type initialization is thread-safe, so concurrent first calls still see one instance.
        /// </summary>
        public static IRWinModes Instance { get; } = new IRWinModes();

        /// <summary>
        /// Throws KeyNotFoundException only for a value that is not a defined member, such as an
        /// out-of-range integer cast to IRwin_MODES.
        /// </summary>
        public static IRWinMode Get(IRwin_MODES index)
        {
            return Instance.enumOrderedModes[index];
        }

        /// <summary>
        /// Matches the exact, case-sensitive command string with the default string comparer; an
        /// unknown command throws KeyNotFoundException and a null one ArgumentNullException.
        /// </summary>
        public static IRWinMode GetMode(string command)
        {
            return Instance.commandOrderedModes[command];
        }

        /// <summary>
        /// Same exact, case-sensitive match, but against display texts; for a text shared by
        /// several modes it returns the one the constructor stored last, and an unknown text throws
        /// KeyNotFoundException.
        /// </summary>
        public static IRWinMode Parse(string text)
        {
            return Instance.textOrderedModes[text];
        }

        /// <summary>
        /// Returns false and sets mode to null when no text matches; a null text throws
        /// NullReferenceException at ToUpper, before any lookup. Only the comparison with
        /// Resources.am_conf ignores case, and only if that resource is itself upper case, since
        /// ToUpper uses the current culture and Equals compares ordinally; the dictionary lookup
        /// after it is case-sensitive.
        /// </summary>
        public static bool TryParse(string text, out IRWinMode mode)
        {
            // AM conf was renamed to AM plants; map the old name onto the new one.
            if (text.ToUpper().Equals(Resources.am_conf))
            {
                // Replaces the text with the plants resource so the lookup below finds the mode at
                // the position of the Plnts command.
                text = Resources.am_plants;
            }

            // Uses TryGetValue so a miss costs no exception, unlike Parse.
            return Instance.textOrderedModes.TryGetValue(text, out mode);
        }

        /// <summary>
        /// Holds the two parallel arrays; each must have one entry per IRwin_MODES member, in the
        /// same order, because the constructor pairs them by index.
        /// </summary>
        private class Data
        {
            /// <summary>
            /// Command strings indexed by enum value: position 0 holds Rt, 124 holds Plnts, and the
            /// last position holds NOT_USED_COUNT, as does the last position of texts.
            /// </summary>
            public static readonly string[] commands = new string[]
            {
                "Rt",
                "Strtp",
                "IntRmndrPpp",
                "TpMn",
                "MsgPmpBlckd",
                "MsgPppAck",
                "MsgPppYsOrN",
                "StMn",
                "FncTst",
                "FncTstTstTb",
                "FncTstItvTb",
                "FncTstInfTb",
                "FncTstFld",
                "FncTst1ExpTAr",
                "FncTst1ArInPrg",
                "FncTst1ExpT10ppm",
                "FncTst110ppmInPrg",
                "FncTst1TstOk",
                "FncTst2ExpTAr",
                "FncTst2ArInPrg",
                "FncTst2ExpT22pr",
                "FncTst222prInPrg",
                "FncTst2TstOk",
                "FncTst3ExpTAr",
                "FncTst3ArInPrg",
                "FncTst3ExpTTxMx",
                "FncTst3TxMxInPrg",
                "FncTst3TstOk",
                "FncTst4ExpTAr",
                "FncTst4ArInPrg",
                "FncTst4ExpT100pr",
                "FncTst4100prInPrg",
                "FncTst4TstOk",
                "GnTp",
                "GnDspTb",
                "GnTmDtTb",
                "GnMscTb",
                "Thr",
                "ThrCxhTb",
                "ThrSftTb",
                "ThrXtlTb",
                "ClTp",
                "ClClTb",
                "ClGsStTb",
                "ClItvTb",
                "ClInfTb",
                "ClFldTrAgn",
                "Cl1AbGndExpTAr",
                "Cl1AbGndArInPrg",
                "Cl1AbGndExpT10ppm",
                "Cl1AbGnd10ppmInPrg",
                "Cl1AbGndExpT100ppm",
                "Cl1AbGnd100ppmInPrg",
                "Cl1AbGndExpT22pr",
                "Cl1AbGnd22prPrg",
                "Cl1AbGndTstOk",
                "Cl2BhlExpTAr",
                "Cl2BhlArPrg",
                "Cl2BhlExpT22pr",
                "Cl2Bhl22prPrg",
                "Cl2BhlExpT100pr",
                "Cl2BhlAr100prPrg",
                "Cl2BhlTstOk",
                "Cl3BhlC2ExpTAr",
                "Cl3BhlC2ArInPrg",
                "Cl3BhlC2ExpTC2",
                "Cl3BhlC2C2Prg",
                "Cl3BhlC2TstOk",
                "Cl5TxSlctMd",
                "Cl5TxExpTAr",
                "Cl5TxArInPrg",
                "Cl5TxExpTTxMx",
                "Cl5TxTxMxInPrg",
                "Cl5TxExpTO2",
                "Cl5TxO2InPrg",
                "Cl5TxExpTH2s",
                "Cl5TxH2sInPrg",
                "Cl5TxExpTC",
                "Cl5TxCInPrg",
                "Cl5TxExpTC2",
                "Cl5TxC2InPrg",
                "Cl5TxExpTCh4",
                "Cl5TxCh4InPrg",
                "Cl5TxTstOk",
                "Cl7ExExpTAr",
                "Cl7ExArInPrg",
                "Cl7ExExpT22pr",
                "Cl7Ex22prInPrg",
                "Cl7ExTstOk",
                "ExZr",
                "DtOtpt",
                "DtOtptLgTFlTb",
                "DtOtptFlsTb",
                "Pwd",
                "PwdLgnTb",
                "PwdLgtTb",
                "StEthAnls",
                "StEthAnlsItv",
                "StAtBhl",
                "StAtBhlStrt",
                "StAtBhlSt",
                "DgMn",
                "Wrn",
                "SsRst",
                "SrScr",
                "SrScrSsTb",
                "DgStts",
                "InfMn",
                "InfStt",
                "InfAbt",
                "AbGnd",
                "Bhl",
                "BhlExpsTBhl",
                "BhlSqMs1",
                "BhlSqMsg1",
                "BhlSqEvc1",
                "BhlSqMs2",
                "BhlSqMsg2",
                "BhlSqEvc2",
                "BhlSqMs3",
                "BhlSqMsgFn",
                "BhlSqFn",
                "BhlEthAnls",
                "BhlEthAnlsOk",
                "Plnts",
                "Hs",
                "Ex",
                "ExTx",
                "GsPrt",
                "GcExpsTGs",
                "GcTkSmpl",
                "GcPrAnlssPrg",
                "FncTstGcStrt",
                "FncTstGcExps",
                "FncTstGcSmpl",
                "FncTstGcPrPrg",
                "FncTstGcAnlss",
                "ExTxZr",
                "BhZr",
                "StEthGcSttngs",
                "GcAnlss",
                "GcPstAnlssPrg",
                "GcSstmPrg",
                "GcDltSmpl",
                "FncTstGcDn",
                "UtlStVl",
                "DgCstst",
                "GnCstTb",
                "Unvrsl",
                "Cl0C2ExpTAr",
                "Cl0C2ArInPrg",
                "Cl0C2ExpTSnthAr",
                "Cl0C2SnthArInPrg",
                "Cl0C2TstOk",
                "Cl1AbGndExpTOnGs",
                "Cl1AbGndOnGsInPrg",
                "Cl1AbGndExpTTwGs1",
                "Cl1AbGndTwGs1InPrg",
                "Cl1AbGndExpTTwGs2",
                "Cl1AbGndTwGs2InPrg",
                "Cl1AbGndExpTThrGs1",
                "Cl1AbGndThrGs1InPrg",
                "Cl1AbGndExpTThrGs2",
                "Cl1AbGndThrGs2InPrg",
                "Cl1AbGndExpTThrGs3",
                "Cl1AbGndThrGs3InPrg",
                "FncTstGcSlctGsmx",
                "GcSstmFrcdPrg",
                "FncTstGcDlt",
                "DgAdv",
                "FncTstGcDnPpp",
                "MsgPppFtl",
                "QckStp",
                "GcRmvPrb",
                "GcFlshXtrn",
                "GcBLND",
                "FncTstGCRmvPrb",
                "FncTstGCFlshXtrn",
                "FncTstGCBlnd",
                "CalGcStrt",
                "CalGcExps",
                "CalGcRmv",
                "CalGcFlshXtrn",
                "CalGcDlt",
                "CalGcBlnd",
                "CalGcSmpl",
                "CalGcPrPrg",
                "CalGcAnlss",
                "CalGcDn",
                "CalGcDnPpp",
                "CalGcSstPrPrg",
                "FncTstGcSstPrPrg",
                "FncTstGcPstPrg",
                "TrnsfrMd",
                "Cl4BhlExpTAr",
                "Cl4BhlArPrg",
                "Cl4BhlExpT22Pr",
                "Cl4Bhl22PrPrg",
                "Cl4BhlExpT100Pr",
                "Cl4Bhl100PrPrg",
                "Cl4BhlExpT100PrCg",
                "Cl4Bhl100PrCgPrg",
                "Cl4BhlTstOk",
                "Cl6BhlC2ExpTAr",
                "Cl6BhlC2ArPrg",
                "Cl6BhlC2ExpTTx",
                "Cl6BhlC2TxPrg",
                "Cl6BhlC2ExpTC2",
                "Cl6BhlC2C2Prg",
                "Cl6BhlC2TstOk",
                "Cl8EthnExpT4Pr",
                "Cl8Ethn4PrPrg",
                "Cl8EthnExpT4PrCng",
                "Cl8Ethn4PrCngPrg",
                "Cl8EthnTstOk",
                "Cl9TmpCmpExpTAr",
                "Cl9TmpCmpArPrg",
                "Cl9TmpCmpOK",
                "Cl10LmpClExpTAr",
                "Cl10LmpClBHPrg",
                "Cl10LmpClAbg1Prg",
                "Cl10LmpClAbg2Prg",
                "Cl10LmpClTmpCmpPrg",
                "Cl10LmpClOK",
                "UnvrslPls",
                "PwdAdTb",
                "MsgPppLgn",
                "NOT_USED_COUNT",
            };

            /// <summary>
            /// Display texts in the same order as commands. Several entries repeat, such as AUTO
            /// BAR HOLE at positions 112 to 121 and Resources.am_ethanlys at 122 and 123, which
            /// affects only textOrderedModes. The Resources entries are read once, when Data is
            /// first used, so the table keeps the strings of the UI culture in effect at that
            /// moment, and a later culture change does not alter what Parse and TryParse match.
            /// </summary>
            public static readonly string[] texts = new string[]
            {
                Resources.am_undef_mode,
                "STARTUP",
                "IRW_INT_REMINDER_POPUP",
                "IRW_TOP_MENU",
                "IRW_MSG_PMP_BLCKD",
                "IRW_MSG_POPUP_ACK",
                "IRW_MSG_POPUP_YES_OR_NO",
                "IRW_SET_MENU",
                "IRW_FNC_TEST",
                "IRW_FNC_TEST_TEST_TAB",
                "IRW_FNC_TEST_ITV_TAB",
                "IRW_FNC_TEST_INFO_TAB",
                "IRW_FNC_TEST_TEST_FAILED",
                "FUNCTION TEST 1",
                "IRW_FNC_TEST_1_AIR_IN_PROG",
                "IRW_FNC_TEST_1_EXP_TO_10PPM",
                "IRW_FNC_TEST_1_10PPM_IN_PROG",
                "IRW_FNC_TEST_1_TEST_OK",
                "FUNCTION TEST 2",
                "IRW_FNC_TEST_2_AIR_IN_PROG",
                "IRW_FNC_TEST_2_EXP_TO_22PER",
                "IRW_FNC_TEST_2_22PER_IN_PROG",
                "IRW_FNC_TEST_2_TEST_OK",
                "FUNCTION TEST 3",
                "IRW_FNC_TEST_3_AIR_IN_PROG",
                "IRW_FNC_TEST_3_EXP_TO_TOX_MIX",
                "IRW_FNC_TEST_3_TOX_MIX_IN_PROG",
                "IRW_FNC_TEST_3_TEST_OK",
                "IRW_FNC_TEST_4_EXP_TO_AIR",
                "IRW_FNC_TEST_4_AIR_IN_PROG",
                "IRW_FNC_TEST_4_EXP_TO_100PER",
                "IRW_FNC_TEST_4_100PER_IN_PROG",
                "IRW_FNC_TEST_4_TEST_OK",
                "IRW_GEN_TOP",
                "IRW_GEN_DISP_TAB",
                "IRW_GEN_TIME_DATE_TAB",
                "IRW_GEN_MISC_TAB",
                "IRW_THR",
                "IRW_THR_CXHY_TAB",
                "IRW_THR_SFT_TAB",
                "IRW_THR_XTEL_TAB",
                "IRW_CAL_TAB",
                "IRW_CAL_CAL_TAB",
                "IRW_CAL_GAS_SET_TAB",
                "IRW_CAL_ITV_TAB",
                "IRW_CAL_INFO_TAB",
                "IRW_CAL_FAILED_TRY_AGAIN",
                "IRW_CAL_1_AB_GND_EXP_TO_AIR",
                "IRW_CAL_1_AB_GND_AIR_IN_PROG",
                "IRW_CAL_1_AB_GND_EXP_TO_10PPM",
                "IRW_CAL_1_AB_GND_10PPM_IN_PROG",
                "IRW_CAL_1_AB_GND_EXP_TO_100PPM",
                "IRW_CAL_1_AB_GND_100PPM_IN_PROG",
                "IRW_CAL_1_AB_GND_EXP_TO_22PER",
                "IRW_CAL_1_AB_GND_22PER_PROG",
                "IRW_CAL_1_AB_GND_TEST_OK",
                "IRW_CAL_2_BHOLE_EXP_TO_AIR",
                "IRW_CAL_2_BHOLE_AIR_PROG",
                "IRW_CAL_2_BHOLE_EXP_TO_22PER",
                "IRW_CAL_2_BHOLE_22PER_PROG",
                "IRW_CAL_2_BHOLE_EXP_TO_100PER",
                "IRW_CAL_2_BHOLE_AIR_100PER_PROG",
                "IRW_CAL_2_BHOLE_TEST_OK",
                "IRW_CAL_3_BHOLE_CO2_EXP_TO_AIR",
                "IRW_CAL_3_BHOLE_CO2_AIR_IN_PROG",
                "IRW_CAL_3_BHOLE_CO2_EXP_TO_CO2",
                "IRW_CAL_3_BHOLE_CO2_CO2_PROG",
                "IRW_CAL_3_BHOLE_CO2_TEST_OK",
                "IRW_CAL_5_TOX_SELECT_MODE",
                "IRW_CAL_5_TOX_EXP_TO_AIR",
                "IRW_CAL_5_TOX_AIR_IN_PROG",
                "IRW_CAL_5_TOX_EXP_TO_TOX_MIX",
                "IRW_CAL_5_TOX_TOX_MIX_IN_PROG",
                "IRW_CAL_5_TOX_EXP_TO_O2",
                "IRW_CAL_5_TOX_O2_IN_PROG",
                "IRW_CAL_5_TOX_EXP_TO_H2S",
                "IRW_CAL_5_TOX_H2S_IN_PROG",
                "IRW_CAL_5_TOX_EXP_TO_CO",
                "IRW_CAL_5_TOX_CO_IN_PROG",
                "IRW_CAL_5_TOX_EXP_TO_CO2",
                "IRW_CAL_5_TOX_CO2_IN_PROG",
                "IRW_CAL_5_TOX_EXP_TO_CH4",
                "IRW_CAL_5_TOX_CH4_IN_PROG",
                "IRW_CAL_5_TOX_TEST_OK",
                "IRW_CAL_7_EX_EXP_TO_AIR",
                "IRW_CAL_7_EX_AIR_IN_PROG",
                "IRW_CAL_7_EX_EXP_TO_22PER",
                "IRW_CAL_7_EX_22PER_IN_PROG",
                "IRW_CAL_7_EX_TEST_OK",
                "ZERO CH4 EX",
                "IRW_DATA_OUTPUT",
                "IRW_DATA_OUTPUT_LOG_TO_FILE_TAB",
                "IRW_DATA_OUTPUT_FILES_TAB",
                "IRW_PWD",
                "IRW_PWD_LOGIN_TAB",
                "IRW_PWD_LOGOUT_TAB",
                "IRW_SET_ETH_ANLYS",
                "IRW_SET_ETH_ANLYS_ITV",
                "IRW_SET_AUTO_BHOLE",
                "IRW_SET_AUTO_BHOLE_START",
                "IRW_SET_AUTO_BHOLE_SET",
                "IRW_DIAG_MENU",
                "IRW_WARN",
                "IRW_SYS_RST",
                "IRW_SER_SCR",
                "IRW_SER_SCR_SYS_TAB",
                "IRW_STATUS",
                "IRW_INFO_MENU",
                "IRW_INFO_STAT",
                "IRW_INFO_ABOUT",
                Resources.am_above,
                Resources.am_barhole,
                "AUTO BAR HOLE",
                "AUTO BAR HOLE",
                "AUTO BAR HOLE",
                "AUTO BAR HOLE",
                "AUTO BAR HOLE",
                "AUTO BAR HOLE",
                "AUTO BAR HOLE",
                "AUTO BAR HOLE",
                "AUTO BAR HOLE",
                "AUTO BAR HOLE",
                Resources.am_ethanlys,
                Resources.am_ethanlys,
                Resources.am_plants,
                Resources.am_inhouse,
                Resources.am_ex,
                Resources.am_extox,
                Resources.am_gas,
                Resources.am_gc,
                Resources.am_gc,
                Resources.am_undef_mode,
                "IRW_FNC_TEST_GC_START",
                "IRW_FNC_TEST_GC_EXPOSE",
                "IRW_FNC_TEST_GC_SAMPLE",
                "IRW_FNC_TEST_GC_PRE_PURGE",
                "IRW_FNC_TEST_GC_ANALYSIS",
                "IRW_EX_TOX_ZERO",
                "IRW_BH_ZERO",
                "IRW_SET_ETH_GC_SETTINGS",
                "IRW_GC_ANALYSIS",
                "IRW_GC_POST_ANALYSIS_PURGE",
                "IRW_GC_SYSTEM_PURGE",
                "IRW_GC_DILUTE_SAMPLE",
                "IRW_FNC_TEST_GC_OK",
                "IRW_UTIL_SET_VAL",
                "IRW_DIAG_CUSTSET",
                "IRW_GEN_CUST_TAB",
                Resources.am_universal,
                "IRW_CAL_0_CO2_EXP_TO_AIR",
                "IRW_CAL_0_CO2_AIR_IN_PROG",
                "IRW_CAL_0_CO2_EXP_TO_SYNTH_AIR",
                "IRW_CAL_0_CO2_SYNTH_AIR_IN_PROG",
                "IRW_CAL_0_CO2_TEST_OK",
                "IRW_CAL_1_AB_GND_EXP_TO_ONE_GAS",
                "IRW_CAL_1_AB_GND_ONE_GAS_IN_PROG",
                "IRW_CAL_1_AB_GND_EXP_TO_TWO_GAS_1",
                "IRW_CAL_1_AB_GND_TWO_GAS_1_IN_PROG",
                "IRW_CAL_1_AB_GND_EXP_TO_TWO_GAS_2",
                "IRW_CAL_1_AB_GND_TWO_GAS_2_IN_PROG",
                "IRW_CAL_1_AB_GND_EXP_TO_THREE_GAS_1",
                "IRW_CAL_1_AB_GND_THREE_GAS_1_IN_PROG",
                "IRW_CAL_1_AB_GND_EXP_TO_THREE_GAS_2",
                "IRW_CAL_1_AB_GND_THREE_GAS_2_IN_PROG",
                "IRW_CAL_1_AB_GND_EXP_TO_THREE_GAS_3",
                "IRW_CAL_1_AB_GND_THREE_GAS_3_IN_PROG",
                "IRW_FNC_TEST_GC_SELECT_GASMIX",
                "IRW_GC_SYSTEM_FORCED_PURGE",
                "IRW_FNC_TEST_GC_DILUTE",
                "IRW_DIAG_ADV",
                "IRW_FNC_TEST_GC_DONE_POPUP",
                "IRW_MSG_POPUP_FATAL",
                "IRW_QUICK_SETUP",
                "IRW_GC_REMOVE_PROBE",
                "IRW_GC_FLUSH_EXTERN",
                "IRW_GC_BLEND",
                "IRW_FNC_TEST_GC_REMOVE_PROBE",
                "IRW_FNC_TEST_GC_FLUSH_EXTERN",
                "IRW_FNC_TEST_GC_BLEND",
                "IRW_CAL_GC_START",
                "IRW_CAL_GC_EXPOSE",
                "IRW_CAL_GC_REMOVE",
                "IRW_CAL_GC_FLUSH_EXTERN",
                "IRW_CAL_GC_DILUTE",
                "IRW_CAL_GC_BLEND",
                "IRW_CAL_GC_SAMPLE",
                "IRW_CAL_GC_PRE_PURGE",
                "IRW_CAL_GC_ANALYSIS",
                "IRW_CAL_GC_DONE",
                "IRW_CAL_GC_DONE_POPUP",
                "IRW_CAL_GC_SYST_PRE_PURGE",
                "IRW_FNC_TEST_GC_SYST_PRE_PURGE",
                "IRW_FNC_TEST_GC_POST_PURGE",
                "IRW_TRANSFER_MODE",
                "IRW_CAL_4_BHOLECH4_EXP_TO_AIR",
                "IRW_CAL_4_BHOLE_AIR_PROG",
                "IRW_CAL_4_BHOLE_EXP_TO_22PER",
                "IRW_CAL_4_BHOLE_22PER_PROG",
                "IRW_CAL_4_BHOLE_EXP_TO_100PER",
                "IRW_CAL_4_BHOLE_100PER_PROG",
                "IRW_CAL_4_BHOLE_EXP_TO_100PER_CNG",
                "IRW_CAL_4_BHOLE_100PER_CNG_PROG",
                "IRW_CAL_4_BHOLE_TEST_OK",
                "IRW_CAL_6_BHOLE_CO2_EXP_TO_AIR",
                "IRW_CAL_6_BHOLE_CO2_AIR_PROG",
                "IRW_CAL_6_BHOLE_CO2_EXP_TO_TOX",
                "IRW_CAL_6_BHOLE_CO2_TOX_PROG",
                "IRW_CAL_6_BHOLE_CO2_EXP_TO_CO2",
                "IRW_CAL_6_BHOLE_CO2_CO2_PROG",
                "IRW_CAL_6_BHOLE_CO2_TEST_OK",
                "IRW_CAL_8_ETHANE_EXP_TO_4PER",
                "IRW_CAL_8_ETHANE_4PER_PROG",
                "IRW_CAL_8_ETHANE_EXP_TO_4PER_CNG",
                "IRW_CAL_8_ETHANE_4PER_CNG_PROG",
                "IRW_CAL_8_ETHANE_TEST_OK",
                "IRW_CAL_9_TEMPCMP_EXP_TO_AIR",
                "IRW_CAL_9_TEMPCMP_AIR_PROG",
                "IRW_CAL_9_TEMPCMP_OK",
                "IRW_CAL_10_LAMPCAL_EXP_TO_AIR",
                "IRW_CAL_10_LAMPCAL_BH_PROG",
                "IRW_CAL_10_LAMPCAL_ABG_1_PROG",
                "IRW_CAL_10_LAMPCAL_ABG_2_PROG",
                "IRW_CAL_10_LAMPCAL_TEMPCMP_PROG",
                "IRW_CAL_10_LAMPCAL_OK",
                Resources.am_universal_plus,
                "IRW_PWD_ADV",
                "IRW_PWD_LOGIN_POPUP",
                "NOT_USED_COUNT",
            };
        }
    }
}

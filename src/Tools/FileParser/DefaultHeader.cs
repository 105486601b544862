/*
 * Field names and required key sets for the three header kinds. The log and CSV sets copy
 * DefaultHeader.REQUIRED_KEYS during static initialization and add their own keys, so a key added
 * to the default set becomes required in all three.
 */
using System.Collections.Generic;

namespace IRwin.Tools.FileParser
{
    class DefaultHeader
    {
        public const string FIELD_NAME = "NORTADEX IRwin";
        public const string FIELD_SERIAL_NUMBER = "S/N";
        public const string FIELD_VERSION = "Software version";

        public static readonly ISet<string> REQUIRED_KEYS = new SortedSet<string> { FIELD_NAME, FIELD_SERIAL_NUMBER, FIELD_VERSION };
    }

    class LogHeader
    {
        public const string FIELD_SELECTED_GAS = "Selected gas";
        public const string FIELD_LOG_VERSION = "Data log version";

        public static readonly ISet<string> REQUIRED_KEYS = new SortedSet<string>(DefaultHeader.REQUIRED_KEYS) { FIELD_SELECTED_GAS, FIELD_LOG_VERSION };
    }

    class CSVHeader
    {
        public const string FIELD_SELECTED_GAS = "Selected gas";

        /// <summary>
        /// The selected-gas name matches LogHeader's, so GenericHeaderParser's handler for that
        /// field also serves CSV headers.
        /// </summary>
        public static readonly ISet<string> REQUIRED_KEYS = new SortedSet<string>(DefaultHeader.REQUIRED_KEYS) { FIELD_SELECTED_GAS };
    }
}

/*
 * Prepares one file for a viewer window. HeaderData is a titled header value with an optional
 * tooltip, and CreateFromKeyText moves a key's last parenthesised part into that tooltip. At
 * construction, FileViewerViewModel takes the generic header fields that are not required keys. It
 * splits them into last-calibration, last-function-test and remaining groups, and derives a LEL
 * level from the first calibration value. Rows hands the log rows to RowList, which turns them
 * into LogGridRow objects as they are read. DataGridAutoColumn is wired to a DataGrid's column
 * generation, where it sets translated headers and hides columns the log file does not use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IRwin.Model;
using IRwin.Model.IRwinFiles;
using IRwin.Properties;
using IRwin.Tools;
using IRwin.Model.Measurement;
using System.Windows.Controls;

namespace IRwin.ViewModel
{
    /// <summary>
    /// Struct represents single line in Header of screen.
    /// </summary>
    public struct HeaderData
    {
        /// <summary>
        /// A null tooltip means the row shows none.
        /// </summary>
        public HeaderData(string title, string value)
        {
            this.Title = title;
            this.Value = value;
            this.Tooltip = null;
        }

        public HeaderData(string title, string value, string tooltip)
        {
            this.Title = title;
            this.Value = value;
            this.Tooltip = tooltip;
        }

        /// <summary>
        /// Uses the last pair of parentheses. For "Sensor (X)", parStart is 7 and parEnd is 9, so
        /// the tooltip is tt_gas_list plus " X", and Remove(7, 3) leaves "Sensor " with its
        /// trailing space. If the built tooltip contains "range", the key stays whole and no
        /// tooltip is set.
        /// </summary>
        public static HeaderData CreateFromKeyText(string keyText, string value)
        {
            int parStart = keyText.LastIndexOf('(');
            int parEnd = keyText.LastIndexOf(')');
            // Without an opening parenthesis, or a closing one after it, the key stays unchanged
            // and no tooltip is set.
            if(parStart >= 0 && parEnd > parStart)
            {
                string tooltip = strings.tt_gas_list + " " + keyText.Substring(parStart + 1, parEnd - parStart - 1);
                if(!tooltip.Contains("range")) {
                    keyText = keyText.Remove(parStart, parEnd + 1 - parStart);
                    return new HeaderData(keyText, value, tooltip);
                }
            }
            return new HeaderData(keyText, value);
        }

        public string Title { get; set; }

        public string Value { get; set; }

        public string Tooltip { get; set; }

        public override string ToString()
        {
            return $"({Title}, {Value})";
        }
    }

    class FileViewerViewModel : ViewModelBase
    {
        public string WindowTitle
        {
            get {
                // The title is the assembly title followed by the file name; it reads the first
                // AssemblyTitleAttribute found.
                var assemblyTitle = (AssemblyTitleAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false)[0];
                return $"{assemblyTitle.Title} {file.FileDetails.FileName}";
            }
        }

        /// <summary>
        /// Cuts at the last dot. "log.2.csv" gives "log.2". Because the test is lastIndexOf &gt; 0,
        /// a name with no dot, or whose only dot is its first character such as ".cfg", comes back
        /// whole.
        /// </summary>
        public string Name
        {
            get
            {
                int lastIndexOf = file.FileDetails.FileName.LastIndexOf('.');
                return file.FileDetails.FileName.Substring(0, lastIndexOf > 0 ? lastIndexOf : file.FileDetails.FileName.Length);
            }
        }

        /// <summary>
        /// Builds a new RowList on every read, and rows are converted only while it is enumerated.
        /// The file must be an IRwinLogFile here, or the cast throws.
        /// </summary>
        public RowList<IRwinLogRow, LogGridRow> Rows
        {
            get
            {
                return new RowList<IRwinLogRow,LogGridRow>(((IRwinLogFile)file).Rows);
            }            
        }

        public BaseFileHeader Header => file.FileHeader;

        public FileDetails FileDetails => file.FileDetails;

        private const string INDICATOR_CALIBRATION = "Last calibration";
        private const string INDICATOR_FUNCTION_TEST = "Last function test";
        
        private readonly IRwinFile file;

        /// <summary>
        /// Only a GenericFileHeader carries the free-form field dictionary used below.
        /// </summary>
        public bool HasExtraHeaderFields => file.FileHeader is GenericFileHeader;

        public Dictionary<string, string> HeaderFields => 
            HasExtraHeaderFields ? ((GenericFileHeader)file.FileHeader).Fields : new Dictionary<string, string>();

        public Dictionary<string, string> ExtraHeaderFields { get; }

        public Dictionary<string, HeaderData> LastCalibrationHeaderFields { get; }

        public Dictionary<string, HeaderData> LastFunctionTestHeaderFields { get; }

        public Dictionary<string, HeaderData> MiscExtraHeaderFields { get; }

        /// <summary>
        /// Stays LEL_NA unless the first calibration value matches one of the two checks in the
        /// constructor.
        /// </summary>
        private IRwinModel.LEL_LEVEL lelLevel = IRwinModel.LEL_LEVEL.LEL_NA;

        public FileViewerViewModel(IRwinFile file)
        {
            this.file = file;
            if (HasExtraHeaderFields)
            {
                // Extra fields are the header fields whose key is not one of
                // DefaultHeader.REQUIRED_KEYS; the grouping below works only on these.
                ExtraHeaderFields = HeaderFields.Where(kvp => !Tools.FileParser.DefaultHeader.REQUIRED_KEYS.Contains(kvp.Key)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                LastCalibrationHeaderFields = FilterAndNormalizeResultKeys(ExtraHeaderFields, INDICATOR_CALIBRATION);
                LastFunctionTestHeaderFields = FilterAndNormalizeResultKeys(ExtraHeaderFields, INDICATOR_FUNCTION_TEST);
                // Both groups keep the original header keys, so ContainsKey here matches them
                // exactly. A key containing both indicators lands in both groups and is left out
                // of the remaining fields.
                MiscExtraHeaderFields = FilterAndNormalizeKeys(ExtraHeaderFields, kvp => !LastCalibrationHeaderFields.ContainsKey(kvp.Key) && !LastFunctionTestHeaderFields.ContainsKey(kvp.Key));

                // Only the first calibration value in dictionary order decides the level. The 2_2
                // check runs first, so a value matching both checks gives LEL_4_4.
                if (LastCalibrationHeaderFields.Count > 0 && Options.CalibratedWith2_2(LastCalibrationHeaderFields.Values.First().Value))
                {
                    lelLevel = IRwinModel.LEL_LEVEL.LEL_4_4;
                }
                else if (LastCalibrationHeaderFields.Count > 0 && Options.CalibratedWith2_5(LastCalibrationHeaderFields.Values.First().Value))
                {
                    lelLevel = IRwinModel.LEL_LEVEL.LEL_5_0;
                }
            }
            else
            {
                // Other header types get empty groups, so bindings never see null.
                ExtraHeaderFields = new Dictionary<string, string>();
                LastCalibrationHeaderFields = new Dictionary<string, HeaderData>();
                LastFunctionTestHeaderFields = new Dictionary<string, HeaderData>();
                MiscExtraHeaderFields = new Dictionary<string, HeaderData>();
            }
        }

        /// <summary>
        /// Keys stay as they are; each value is built from the key text and the field value by
        /// CreateFromKeyText.
        /// </summary>
        private Dictionary<string, HeaderData> FilterAndNormalizeKeys(Dictionary<string, string> fields, Func<KeyValuePair<string, string>, bool> predicate)
        {
            return fields.Where(predicate).ToDictionary(kvp => kvp.Key, kvp => HeaderData.CreateFromKeyText(kvp.Key, kvp.Value));
        }

        private Dictionary<string, HeaderData> FilterAndNormalizeResultKeys(Dictionary<string, string> fields, string needle)
        {
            // The title drops the indicator text, goes through ReplaceTestedModes and then
            // CreateFromKeyText. The dictionary stays keyed by the original key, so two keys that
            // end up with the same title after stripping do not collide.
            return fields.Where(kvp => kvp.Key.Contains(needle)).ToDictionary(kvp => kvp.Key, kvp => HeaderData.CreateFromKeyText(IRwinModel.ReplaceTestedModes(kvp.Key.Replace(needle, "")), kvp.Value));
        }

        /// <summary>
        /// These columns are always shown, whichever data columns the log file uses.
        /// </summary>
        private static readonly ISet<string> alwaysUsedColoumns = new HashSet<string>
        {
            "Date", "Time", "GPSStatus", "SatelliteCount", "Latitude", "Longitude", "Altitude", "Mode"
        };

        /// <summary>
        /// Runs once for each generated column. A header is set only when a "fv_column_" resource
        /// exists for the property, and other columns are hidden only for log files. A name that
        /// parses as DATA_COLUMNS is hidden when unused, and CH4_UNIT is hidden along with an
        /// unused CH4. CH4 sorts on its raw ppm value, and CH4_PPM_RAW itself is never shown.
        /// </summary>
        public void DataGridAutoColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            Models.IrwinLogger.Get().Debug("DataGridAutoColumn for: " + e.PropertyName);
            String header = strings.ResourceManager.GetString("fv_column_" + e.PropertyName);
            if (header != null) e.Column.Header = header;
            if (!alwaysUsedColoumns.Contains(e.PropertyName))
            {
                IRwinLogFile logFile = file as IRwinLogFile;
                if (logFile != null)
                {
                    IRwinLogFile.DATA_COLUMNS column;
                    if(Enum.TryParse(e.PropertyName, out column))
                    {
                        if (!logFile.UsedColoumns.Contains(column))
                        {
                            e.Cancel = true;
                        }
                    }
                    else if (e.PropertyName.Equals("CH4_UNIT") && !logFile.UsedColoumns.Contains(IRwinLogFile.DATA_COLUMNS.CH4))
                    {
                        e.Cancel = true;
                    }
                    if(e.PropertyName.Equals("CH4"))
                    {
                        e.Column.SortMemberPath = "CH4_PPM_RAW";
                    }
                    if (e.PropertyName.Equals("CH4_PPM_RAW"))
                    {
                        e.Cancel = true;
                    }
                }
            }
        }
    }    
}

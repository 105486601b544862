/*
 * Keeps the application's user settings behind the ISettings interface and defines GasRange, the
 * four-threshold value that is stored as one of them. SettingsModel forwards every property to a
 * generated Properties.Settings object, and each setter writes the value and then saves at once,
 * so every change is persisted without an explicit save call. GasRange is stored as a string
 * through its type converter, and its upper bounds are derived from the next band's start.
 */
using System.Configuration;
using IRwin.Tools;
using IRwin.ViewModel;
using System.Globalization;
using Newtonsoft.Json;
using IRwin.Models.IrwinCommunication;
using IRwin.Converters;
using System.ComponentModel;

namespace IRwin.Models {
    /// <summary>
    /// Holds no values of its own; reads always come from the wrapped settings object, so it and
    /// this model cannot disagree.
    /// </summary>
    internal class SettingsModel : ISettings {

        /// <summary>
        /// Built once over Properties.Settings.Default, and the private constructor keeps callers
        /// on this instance.
        /// </summary>
        public static ISettings Default { get; } = new SettingsModel(Properties.Settings.Default);
        private readonly Properties.Settings settings;

        private SettingsModel(Properties.Settings settings) {
            this.settings = settings;
        }

        /// <summary>
        /// Saves after resetting so the restored values are persisted the same way as any single
        /// property change.
        /// </summary>
        public void Reset() {
            settings.Reset();
            SaveDefault();
        }

        /// <summary>
        /// Called by every setter, so assigning several properties in a row saves once per
        /// assignment.
        /// </summary>
        private void SaveDefault() {
            settings.Save();
        }

        /// <summary>
        /// Like the other simple properties below, the getter reads straight through and the setter
        /// assigns and then saves.
        /// </summary>
        public bool LogOnlyInPpm {
            get => settings.LogOnlyInPpm;
            set {
                settings.LogOnlyInPpm = value;
                SaveDefault();
            }
        }

        public bool ShowOnlyAvailable {
            get => settings.ShowOnlyAvailable;
            set {
                settings.ShowOnlyAvailable = value;
                SaveDefault();
            }
        }

        public bool ShowDownloadsOnDownloadStart {
            get => settings.ShowDownloadsOnDownloadStart;
            set {
                settings.ShowDownloadsOnDownloadStart = value;
                SaveDefault();
            }
        }

        public bool CloseDownloadsOnDownloadCompleted {
            get => settings.CloseDownloadsOnDownloadCompleted;
            set {
                settings.CloseDownloadsOnDownloadCompleted = value;
                SaveDefault();
            }
        }

        public bool OpenGeneratedFilesInDefaultApplication {
            get => settings.OpenGeneratedFilesInDefaultApplication;
            set {
                settings.OpenGeneratedFilesInDefaultApplication = value;
                SaveDefault();
            }
        }

        public bool OpenLastDirOnStartup {
            get => settings.OpenLastDirOnStartup;
            set {
                settings.OpenLastDirOnStartup = value;
                SaveDefault();
            }
        }

        /// <summary>
        /// The stored culture is applied as the UI culture at the next start (App.OnStartup), unless
        /// UseSystemLanguage is set.
        /// </summary>
        public CultureInfo Language {
            get => settings.Language;
            set {
                settings.Language = value;
                SaveDefault();
            }
        }

        public bool UseSystemLanguage {
            get => settings.UseSystemLanguage;
            set {
                settings.UseSystemLanguage = value;
                SaveDefault();
            }
        }

        public bool SaveWithoutHeader {
            get => settings.SaveWithoutHeader;
            set {
                settings.SaveWithoutHeader = value;
                SaveDefault();
            }
        }

        /// <summary>
        /// Saves whatever object is assigned, whether or not IsValid holds for it.
        /// </summary>
        public GasRange GasRange {
            get => settings.GasRange;
            set {
                settings.GasRange = value;
                SaveDefault();
            }
        }

        public bool StreamOnlyInPpm {
            get => settings.StreamOnlyInPpm;
            set {
                settings.StreamOnlyInPpm = value;
                SaveDefault();
            }
        }

        public string LastDownloadPath {
            get => settings.LastDownloadPath;
            set {
                settings.LastDownloadPath = value;
                SaveDefault();
            }
        }

        public string LastSavedMapPdfPath {
            get => settings.LastSavedMapPdfPath;
            set {
                settings.LastSavedMapPdfPath = value;
                SaveDefault();
            }
        }

        public string LastUsedMapIcon {
            get => settings.LastUsedMapIcon;
            set {
                settings.LastUsedMapIcon = value;
                SaveDefault();
            }
        }

        public string LastOpenedMapCsvPath {
            get => settings.LastOpenedMapCsvPath;
            set {
                settings.LastOpenedMapCsvPath = value;
                SaveDefault();
            }
        }

        public string LastOpenedFileViewerPath {
            get => settings.LastOpenedFileViewerPath;
            set {
                settings.LastOpenedFileViewerPath = value;
                SaveDefault();
            }
        }

        public string LastOpenedFileLoadPath {
            get => settings.LastOpenedFileLoadPath;
            set {
                settings.LastOpenedFileLoadPath = value;
                SaveDefault();
            }
        }

        public int LastOpenedFileType {
            get => settings.LastOpenedFileType;
            set {
                settings.LastOpenedFileType = value;
                SaveDefault();
            }
        }

        public string LastDevice {
            get => settings.LastDevice;
            set {
                settings.LastDevice = value;
                SaveDefault();
            }
        }

        public string LastDataLogFile {
            get => settings.LastDataLogFile;
            set {
                settings.LastDataLogFile = value;
                SaveDefault();
            }
        }

        public int LastMapProvider {
            get => settings.LastMapProvider;
            set {
                settings.LastMapProvider = value;
                SaveDefault();
            }
        }

        /// <summary>
        /// The backing setting is named LastOpenedTab, not LastTab.
        /// </summary>
        public MainTabs LastTab {
            get => settings.LastOpenedTab;
            set {
                settings.LastOpenedTab = value;
                SaveDefault();
            }
        }

        public double MapSpeedLimit {
            get => settings.MapSpeedLimit;
            set {
                settings.MapSpeedLimit = value;
                SaveDefault();
            }
        }

        /// <summary>
        /// The value goes through ValidationUtil.RequireNonNull before it is stored, and the save
        /// only runs after that call returns.
        /// </summary>
        public DistanceFilterStrategy DistanceFilterStrategy {
            get => settings.DistanceFilterStrategy;
            set {
                settings.DistanceFilterStrategy = ValidationUtil.RequireNonNull(value,
                                                                                nameof(settings.DistanceFilterStrategy));
                SaveDefault();
            }
        }

        public DifferenceFilterStrategy DifferenceFilterStrategy {
            get => settings.DifferenceFilterStrategy;
            set {
                settings.DifferenceFilterStrategy = ValidationUtil.RequireNonNull(value,
                                                                                nameof(settings.DifferenceFilterStrategy));
                SaveDefault();
            }
        }

        /// <summary>
        /// Stored as text: the setter writes the AsString of the enum value's
        /// FilterStrategyAttribute, and the getter turns that same text back with FromString.
        /// </summary>
        public FilterStrategy ActivatedFilterStrategy {
            get => FilterStrategyAttribute.FromString(settings.FilterStrategy);
            set {
                settings.FilterStrategy = value.GetAttribute<FilterStrategyAttribute>().AsString;
                SaveDefault();
            }
        }

        public bool SaveRawFiles {
            get => settings.SaveRawFiles;
            set {
                settings.SaveRawFiles = value;
                SaveDefault();
            }
        }

    }

    /// <summary>
    /// The converter and string serialization let the settings store keep a GasRange as a single
    /// text value.
    /// </summary>
    [TypeConverter(typeof(GasRangeConverter))]
    [SettingsSerializeAs(SettingsSerializeAs.String)]
    public class GasRange {

        /// <summary>
        /// GreenFrom, YellowFrom, OrangeFrom and RedFrom are the only stored values, and each
        /// band's end is computed from them.
        /// </summary>
        public int GreenFrom { get; set; }
        /// <summary>
        /// Each band ends one below the start of the next band, so the bands touch without gaps,
        /// and red has no upper bound. For example, thresholds 0, 50, 100 and 200 give green 0–49,
        /// yellow 50–99 and orange 100–199, with red from 200 up.
        /// </summary>
        public int GreenTo => YellowFrom - 1;
        public int YellowFrom { get; set; }
        public int YellowTo => OrangeFrom - 1;
        public int OrangeFrom { get; set; }
        public int OrangeTo => RedFrom - 1;
        public int RedFrom { get; set; }

        /// <summary>
        /// No ordering is checked here, so inconsistent thresholds can be built; IsValid reports
        /// them.
        /// </summary>
        public GasRange(int greenFrom, int yellowFrom, int orangeFrom, int redFrom) {
            GreenFrom = greenFrom;
            YellowFrom = yellowFrom;
            OrangeFrom = orangeFrom;
            RedFrom = redFrom;
        }

        /// <summary>
        /// Copies the four thresholds into a new object, so editing the copy leaves the source
        /// range unchanged.
        /// </summary>
        public GasRange(GasRange gasRange) {
            ValidationUtil.RequireNonNull(gasRange);
            GreenFrom = gasRange.GreenFrom;
            YellowFrom = gasRange.YellowFrom;
            OrangeFrom = gasRange.OrangeFrom;
            RedFrom = gasRange.RedFrom;
        }

        /// <summary>
        /// Strictly increasing starts keep every band at least one value wide. With yellowFrom
        /// equal to orangeFrom, YellowTo would be yellowFrom − 1, which is an empty band, so this
        /// returns false.
        /// </summary>
        public bool IsValid() {
            return GreenFrom < YellowFrom && YellowFrom < OrangeFrom && OrangeFrom < RedFrom;
        }

        /// <summary>
        /// Thresholds 0, 50, 100 and 200 give "GasRange[GreenFrom=0, YellowFrom=50, OrangeFrom=100,
        /// RedFrom=200]".
        /// </summary>
        public override string ToString() {
            return $"GasRange[{nameof(GreenFrom)}={GreenFrom}, {nameof(YellowFrom)}={YellowFrom}, {nameof(OrangeFrom)}={OrangeFrom}, {nameof(RedFrom)}={RedFrom}]";
        }
    }
}

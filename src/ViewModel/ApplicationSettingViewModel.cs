/*
 * Exposes the application settings to a settings view: most properties read and write the shared
 * SettingsModel.Default and raise a change notification only when the stored value actually
 * changes. The language settings depend on each other. Toggling UseSystemLanguage also rewrites
 * the stored language, and CurrentLanguage reads both settings to choose what to return. The
 * download folder is held by the FilesModel of the MainViewModel passed in. It is changed through
 * a folder dialog and shown in shortened form by ReportPathShort.
 */
using IRwin.Views.Services;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace IRwin.ViewModel
{
    class ApplicationSettingViewModel : ViewModelBase
    {
        /// <summary>
        /// Supplies the FilesModel that holds the download folder; it is used by Files,
        /// ReportPathShort and SelectReportDir.
        /// </summary>
        private readonly MainViewModel mainViewModel;
        private IExtendedCommand selectReportPathCommand;

        public ApplicationSettingViewModel(MainViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
        }

        public IExtendedCommand SaveCommand { get; } = new ExtendedCommand<object>(() => { });
        /// <summary>
        /// Created on first read and reused afterwards, so every binding gets the same command
        /// instance, which runs SelectReportDir with the dialog service given as its parameter.
        /// </summary>
        public IExtendedCommand SelectReportPathCommand
        {
            get
            {
                if (selectReportPathCommand == null)
                    selectReportPathCommand = new ExtendedCommand<IDialogService>(SelectReportDir);
                return selectReportPathCommand;
            }
        }

        #region Publish
        public bool UseSystemLanguage
        {
            get { return Models.SettingsModel.Default.UseSystemLanguage; }
            set
            {
                // The flag is stored before CurrentLanguage is assigned, so the CurrentLanguage
                // setter and any refresh it triggers already see the new mode. Turning the mode on
                // stores the installed UI culture as the language; turning it off stores en-US.
                if (value != Models.SettingsModel.Default.UseSystemLanguage)
                {
                    Models.SettingsModel.Default.UseSystemLanguage = value;
                    if (value)
                        CurrentLanguage = SystemLanguage;
                    else
                        CurrentLanguage = CultureInfo.GetCultureInfo("en-US");

                    RaisePropertyChanged(nameof(UseSystemLanguage));
                }
            }
        }
        public CultureInfo SystemLanguage => CultureInfo.InstalledUICulture;
        /// <summary>
        /// Filled once per instance from the resource lookup in GetAvailableCultures.
        /// </summary>
        public IEnumerable<CultureInfo> AvailableLanguages { get; set; } = GetAvailableCultures();
        public CultureInfo CurrentLanguage
        {
            get
            {
                CultureInfo culture = SystemLanguage;
                // An InvariantCulture value means no language has been chosen. In that case the
                // system UI culture is returned even when UseSystemLanguage is false.
                if (!Models.SettingsModel.Default.UseSystemLanguage && !Models.SettingsModel.Default.Language.Equals(CultureInfo.InvariantCulture))
                    culture = Models.SettingsModel.Default.Language;
                return culture;
            }
            set
            {
                // This compares against the stored language rather than the getter's result,
                // because the getter may return the system culture instead of what is stored.
                if (value != Models.SettingsModel.Default.Language)
                {
                    Models.SettingsModel.Default.Language = value;
                    RaisePropertyChanged(nameof(CurrentLanguage));
                }
            }
        }

        public bool ShowDownloadsOnDownloadStart
        {
            get { return Models.SettingsModel.Default.ShowDownloadsOnDownloadStart; }
            set
            {
                if (value != Models.SettingsModel.Default.ShowDownloadsOnDownloadStart)
                {
                    Models.SettingsModel.Default.ShowDownloadsOnDownloadStart = value;
                    RaisePropertyChanged(nameof(ShowDownloadsOnDownloadStart));
                }
            }
        }

        public bool CloseDownloadsOnDownloadCompleted
        {
            get { return Models.SettingsModel.Default.CloseDownloadsOnDownloadCompleted; }
            set
            {
                if (value != Models.SettingsModel.Default.CloseDownloadsOnDownloadCompleted)
                {
                    Models.SettingsModel.Default.CloseDownloadsOnDownloadCompleted = value;
                    RaisePropertyChanged(nameof(CloseDownloadsOnDownloadCompleted));
                }
            }
        }


        public bool OpenGeneratedFilesInDefaultApplication
        {
            get { return Models.SettingsModel.Default.OpenGeneratedFilesInDefaultApplication; }
            set
            {
                if (value != Models.SettingsModel.Default.OpenGeneratedFilesInDefaultApplication)
                {
                    Models.SettingsModel.Default.OpenGeneratedFilesInDefaultApplication = value;
                    RaisePropertyChanged(nameof(OpenGeneratedFilesInDefaultApplication));
                }
            }
        }

        public bool OpenLastDirOnStartup
        {
            get { return Models.SettingsModel.Default.OpenLastDirOnStartup; }
            set
            {
                if (value != Models.SettingsModel.Default.OpenLastDirOnStartup)
                {
                    Models.SettingsModel.Default.OpenLastDirOnStartup = value;
                    RaisePropertyChanged(nameof(OpenLastDirOnStartup));
                }
            }
        }

        public string ReportPathShort
        {
            get
            {
                string path = Files.CurrentDownloadFolder;
                // Paths over 40 characters keep their first 17 and last 20 characters around
                // "...", which gives exactly 40. For example, a 50-character path loses its middle
                // 13 characters.
                if (path.Length > 40)
                {
                    return path
                        .Substring(0, 17) + "..."
                        + path.Substring(path.Length - 20, 20);
                }
                return path;
            }
        }
        public Models.FilesModel Files => mainViewModel.Files;
        #endregion

        /// <summary>
        /// Nothing changes when the dialog is not confirmed. A confirmed empty selection is stored
        /// as null instead of an empty string. Only ReportPathShort is notified here, because the
        /// folder itself lives on the FilesModel.
        /// </summary>
        void SelectReportDir(IDialogService dialogService)
        {
            if (dialogService.SelectFolder(out string path, Files.CurrentDownloadFolder))
            {
                Files.CurrentDownloadFolder = path == string.Empty ? null : path;
                RaisePropertyChanged(nameof(ReportPathShort));
            }
        }

        /// <summary>
        /// Lists every culture that has its own satellite resource set for the strings resources.
        /// It also always lists en-US, which may have none.
        /// </summary>
        private static IEnumerable<CultureInfo> GetAvailableCultures()
        {
            List<CultureInfo> result = new List<CultureInfo>();

            ResourceManager rm = new ResourceManager(typeof(Properties.strings));
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.AllCultures))
            {
                try
                {
                    if (culture.Equals(CultureInfo.InvariantCulture)) continue; //do not use "==", won't work
                    // With tryParents false, a culture only counts when it has its own resource
                    // set, so for example de-AT is not listed just because de has one.
                    if (rm.GetResourceSet(culture, true, false) != null || culture.Name == "en-US")
                    {
                        result.Add(culture);
                    }
                }
                catch (CultureNotFoundException)
                {
                }
            }
            return result;
        }
    }
}

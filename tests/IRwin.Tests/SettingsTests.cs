using System;
using System.ComponentModel;
using System.Globalization;
using IRwin.Models;
using IRwin.ViewModel;
using IRwin.Views.Services;
using Xunit;

namespace IRwin.Tests
{
    /// <summary>
    /// SettingsModel saves to the user config file: every test puts back what it changes.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// Values taken when the test is built and put back in Dispose, since xUnit builds a new
        /// instance per test.
        /// </summary>
        private readonly CultureInfo language = SettingsModel.Default.Language;
        private readonly bool useSystemLanguage = SettingsModel.Default.UseSystemLanguage;
        private readonly string downloadPath = SettingsModel.Default.LastDownloadPath;

        public void Dispose()
        {
            SettingsModel.Default.Language = language;
            SettingsModel.Default.UseSystemLanguage = useSystemLanguage;
            SettingsModel.Default.LastDownloadPath = downloadPath;
        }

        [Fact]
        public void ChosenLanguageIsStoredAndSystemLanguageReplacesIt()
        {
            // Starts from the system language, so turning it off is a real change.
            SettingsModel.Default.UseSystemLanguage = true;
            var settings = new ApplicationSettingViewModel(new MainViewModel());

            settings.UseSystemLanguage = false;
            settings.CurrentLanguage = CultureInfo.GetCultureInfo("fr-FR");

            // Choosing a language writes it to the settings at once.
            Assert.Equal("fr-FR", SettingsModel.Default.Language.Name);
            Assert.Equal("fr-FR", settings.CurrentLanguage.Name);
            Assert.Contains(CultureInfo.GetCultureInfo("en-US"), settings.AvailableLanguages);

            settings.UseSystemLanguage = true;

            Assert.True(SettingsModel.Default.UseSystemLanguage);
            // Turning the system language back on replaces the stored language with
            // InstalledUICulture.
            Assert.Equal(CultureInfo.InstalledUICulture, SettingsModel.Default.Language);
        }

        [Fact]
        public void ReportFolderFromTheDialogReachesFilesAndSettings()
        {
            // The folder dialog must open at the last download path.
            SettingsModel.Default.LastDownloadPath = "/start";
            var main = new MainViewModel();
            var settings = new ApplicationSettingViewModel(main);
            string notified = null;
            // Only the last property name raised is kept.
            settings.PropertyChanged += (s, e) => notified = e.PropertyName;
            var dialog = new FolderDialog { Folder = "/home/user/surveys/2024/north-district/reports" };

            settings.SelectReportPathCommand.Execute(dialog);

            Assert.Equal("/start", dialog.StartFolder);
            Assert.Equal(dialog.Folder, main.Files.CurrentDownloadFolder);
            Assert.Equal(dialog.Folder, SettingsModel.Default.LastDownloadPath);
            Assert.Equal(nameof(settings.ReportPathShort), notified);
            // The 46-character path keeps its first 17 and last 20 characters around "...", 40 in
            // all.
            Assert.Equal("/home/user/survey...rth-district/reports", settings.ReportPathShort);

            dialog.Chosen = false;
            // A cancelled dialog leaves the stored path unchanged.
            settings.SelectReportPathCommand.Execute(dialog);

            Assert.Equal(dialog.Folder, SettingsModel.Default.LastDownloadPath);
        }

        private class FolderDialog : IDialogService
        {
            public string Folder;
            public string StartFolder;
            public bool Chosen = true;

            public bool SelectFolder(out string folder, string startFolder)
            {
                StartFolder = startFolder;
                // A cancelled choice returns a null folder together with false.
                folder = Chosen ? Folder : null;
                return Chosen;
            }

            /// <summary>
            /// Without a start folder, an empty one is passed on.
            /// </summary>
            public bool SelectFolder(out string folder) => SelectFolder(out folder, string.Empty);
            /// <summary>
            /// These tests never use the other dialogs, so they throw.
            /// </summary>
            public bool SelectCsvFile(out string file) => throw new NotSupportedException();
            public bool SelectCsvFile(out string file, string startFolder) => throw new NotSupportedException();
            public bool SelectIRwinFile(out string file, string startFolder, ref int fileTypeIndex) => throw new NotSupportedException();
            public bool SelectImageFile(out string image) => throw new NotSupportedException();
            public bool SelectImageFile(out string image, string startFolder) => throw new NotSupportedException();
            public bool AskYesNo(string title, string message) => throw new NotSupportedException();
            public bool Confirm(string title, string message) => throw new NotSupportedException();
            public void ShowError(string title, string message) => throw new NotSupportedException();
            public void ShowWarning(string title, string message) => throw new NotSupportedException();
        }
    }
}

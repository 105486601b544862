using System.Globalization;
using System.Threading;
using System.Windows;
using IRwin.Models;

namespace IRwin
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Applies the chosen language before StartupUri opens the main window, so every window and
        /// Properties.strings text is read in it; the default also reaches worker threads.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Same rule as ApplicationSettingViewModel.CurrentLanguage: an InvariantCulture value
            // means no language has been chosen.
            CultureInfo language = SettingsModel.Default.Language;
            if (SettingsModel.Default.UseSystemLanguage || language.Equals(CultureInfo.InvariantCulture))
                language = CultureInfo.InstalledUICulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = language;
            base.OnStartup(e);
        }
    }
}

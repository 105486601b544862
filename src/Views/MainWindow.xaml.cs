/*
 * Main application window. At startup it shows a timed splash, creates the main view model as its
 * DataContext, sets the CRC-16 helper to CCITT Kermit mode, and logs the start. Menu handlers open
 * the About, settings and fault dialogs, each owned by this window. Quitting stores the selected
 * tab in the settings and shuts the application down, and closing disposes the view model.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace IRwin.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        SplashScreen splash;
        bool quitting;

        public MainWindow()
        {
            // Shown before InitializeComponent so it is visible while the window is built, and
            // true selects the self-closing mode.
            splash = new SplashScreen(true);
            splash.Show();

            InitializeComponent();

            DataContext = new ViewModel.MainViewModel();

            Tools.Crc.Crc16_init(Tools.Crc.Crc16Mode.CcittKermit);
            Models.IrwinLogger.Get().Info("---------- App Started ----------");
        }

        private void ShowAbout(object sender, RoutedEventArgs e)
        {
            // False gives the About variant, which has a close button and no timer.
            splash = new SplashScreen(false);
            splash.ShowDialog();
        }

        private void ShowSettings(object sender, RoutedEventArgs e)
        {
            // The settings window works on the same main view model instance as this window.
            new ApplicationSettingWindow((ViewModel.MainViewModel)DataContext) { Owner = this }.ShowDialog();
        }

        private void ShowFaults(object sender, RoutedEventArgs e)
        {
            new FaultWindow { Owner = this }.ShowDialog();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            (DataContext as IDisposable).Dispose();
            base.OnClosing(e);
        }

        protected void OnContentRendered(object sender, EventArgs e)
        {
            // The pattern match makes this a no-op when the DataContext is not a main view model.
            if (DataContext is ViewModel.MainViewModel viewModel) viewModel.OnContentRendered();
        }

        private void Quit(object sender, EventArgs e)
        {
            // The menu's Shutdown closes the window, which raises Closing and comes back here.
            if (quitting) return;
            quitting = true;
            RadioButton checkedRb = TabContainer.Children.OfType<RadioButton>().FirstOrDefault(r => r.IsChecked.HasValue && r.IsChecked.Value);
            string name = checkedRb.Name;

            ViewModel.MainViewModel viewModel = DataContext as ViewModel.MainViewModel;

            if (viewModel != null)
            {
                // Stores the view model's selected tab as the last tab in the settings.
                Models.SettingsModel.Default.LastTab = viewModel.SelectedTab;
            }

            System.Windows.Application.Current.Shutdown();
        }
    }
}

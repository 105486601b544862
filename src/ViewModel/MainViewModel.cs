using IRwin.Models;

namespace IRwin.ViewModel
{
    /// <summary>
    /// The main window's view model: the selected tab and the parts each tab shows.
    /// </summary>
    internal class MainViewModel : ViewModelBase
    {
        private MainTabs selectedTab = SettingsModel.Default.LastTab;

        public MainTabs SelectedTab
        {
            get => selectedTab;
            set
            {
                if (value == selectedTab) return;
                selectedTab = value;
                RaisePropertyChanged(nameof(SelectedTab));
            }
        }

        public FilesModel Files { get; } = new FilesModel();

        /// <summary>
        /// Called once the main window has been drawn.
        /// </summary>
        public void OnContentRendered()
        {
        }
    }
}

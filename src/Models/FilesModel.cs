namespace IRwin.Models
{
    /// <summary>
    /// The folder that downloads and generated reports go to, kept in SettingsModel.LastDownloadPath.
    /// </summary>
    internal class FilesModel : BindableModelBase
    {
        public string CurrentDownloadFolder
        {
            get => SettingsModel.Default.LastDownloadPath;
            set
            {
                if (value == SettingsModel.Default.LastDownloadPath) return;
                SettingsModel.Default.LastDownloadPath = value;
                RaisePropertyChanged(nameof(CurrentDownloadFolder));
            }
        }
    }
}

using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using IRwin.Models;
using IRwin.Models.IrwinCommunication;

namespace IRwin.ViewModel
{
    /// <summary>
    /// The main window's view model: the selected tab and the parts each tab shows.
    /// </summary>
    internal class MainViewModel : ViewModelBase
    {
        private MainTabs selectedTab = SettingsModel.Default.LastTab;

        public MainViewModel()
        {
        }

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

        public override void Dispose()
        {
        }

        #region Stream tab

        #endregion

        #region File tab: the file list

        /// <summary>
        /// The files listed in the File tab, from the connected instrument or from this computer.
        /// </summary>
        public ObservableCollection<TransferFileViewModel> FileList { get; } = new ObservableCollection<TransferFileViewModel>();

        /// <summary>
        /// The rows chosen in the list (ExtendedListView.ExtendedSelectedItems).
        /// </summary>
        public IList SelectedFiles { get; } = new ObservableCollection<object>();

        public FileListSource FileListSource { get; private set; }

        /// <summary>
        /// The folder or zip the list was read from; null for the instrument's files.
        /// </summary>
        public string FileListSourcePath { get; private set; }

        /// <summary>
        /// Replaces the list with the files of one source.
        /// </summary>
        private void ShowFiles(FilesEventArgs e)
        {
            FileList.Clear();
            SelectedFiles.Clear();
            foreach (var file in e.Files) FileList.Add(new TransferFileViewModel(file, this));
            FileListSource = e.Source;
            FileListSourcePath = e.SourcePath;
            RaisePropertyChanged(nameof(FileListSource));
            RaisePropertyChanged(nameof(FileListSourcePath));
        }

        private System.Collections.Generic.List<Model.IRwinFileDetails> GetSelectedFiles()
            => SelectedFiles.OfType<TransferFileViewModel>().Select(file => file.BaseItem).ToList();

        #endregion

        #region File tab: instrument files

        #endregion

        #region File tab: local files and the viewer

        #endregion

        #region Map tab

        #endregion

        #region Map report

        #endregion

        #region Settings and faults

        #endregion
    }
}

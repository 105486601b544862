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
            ShowLastLocalFiles();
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

        private IExtendedCommand openLocalFileCommand;
        private IExtendedCommand viewSelectedFilesCommand;

        /// <summary>
        /// Picks a csv, zip, log or dat file: its folder, or the zip's entries, fill the file list,
        /// and a picked log or csv file opens in the viewer.
        /// </summary>
        public IExtendedCommand OpenLocalFileCommand
            => openLocalFileCommand ?? (openLocalFileCommand = new ExtendedCommand<Views.Services.IDialogService>(OpenLocalFile));

        /// <summary>
        /// Opens the selected files of a list read from this computer in the viewer.
        /// </summary>
        public IExtendedCommand ViewSelectedFilesCommand
            => viewSelectedFilesCommand ?? (viewSelectedFilesCommand = new ExtendedCommand<Views.Services.IDialogService>(dialogService => GetSelectedFiles().ForEach(file => ViewLocalFile(file, dialogService))));

        private void OpenLocalFile(Views.Services.IDialogService dialogService)
        {
            string lastFile = SettingsModel.Default.LastOpenedFileLoadPath;
            int fileType = SettingsModel.Default.LastOpenedFileType;
            // The picker opens in the folder of the last picked file, and on the file type last
            // shown, even when it was cancelled.
            bool picked = dialogService.SelectIRwinFile(out string file, lastFile == string.Empty ? "" : System.IO.Path.GetDirectoryName(lastFile), ref fileType);
            SettingsModel.Default.LastOpenedFileType = fileType;
            if (!picked) return;

            SettingsModel.Default.LastOpenedFileLoadPath = file;
            ShowFiles(Tools.FileUtil.ListLocalFiles(file));
            if (Tools.FileUtil.IsFileOf(file, Tools.FileUtil.LogExt, Tools.FileUtil.CsvExt))
            {
                ViewLocalFile(FileList.Select(item => item.BaseItem).First(item => item.FileName == System.IO.Path.GetFileName(file)), dialogService);
            }
        }

        /// <summary>
        /// With OpenLastDirOnStartup the list starts with the last picked file's folder or zip, if
        /// that file still exists.
        /// </summary>
        private void ShowLastLocalFiles()
        {
            if (SettingsModel.Default.OpenLastDirOnStartup && Tools.FileUtil.FileExist(SettingsModel.Default.LastOpenedFileLoadPath))
            {
                ShowFiles(Tools.FileUtil.ListLocalFiles(SettingsModel.Default.LastOpenedFileLoadPath));
            }
        }

        /// <summary>
        /// The instrument's files are not on this computer, so only a local list's files open.
        /// </summary>
        private void ViewLocalFile(Model.IRwinFileDetails file, Views.Services.IDialogService dialogService)
        {
            if (FileListSource == FileListSource.ConnectedIRwin) return;
            try
            {
                Model.IRwinFiles.IRwinFile parsed = Tools.FileParser.IRwinFileParser.ParseFile(file, Tools.FileUtil.ReadLocalFile(FileListSource, FileListSourcePath, file.FileName));
                // Files without a log parser, such as dat files, come back as null.
                if (parsed == null)
                {
                    dialogService.ShowError(Properties.strings.dlg_header_error, Properties.strings.error_file_type_not_supported);
                    return;
                }
                new Views.FileViewerWindow(new FileViewerViewModel(parsed)).Show();
            }
            catch (System.FormatException e)
            {
                dialogService.ShowError(Properties.strings.dlg_header_error, e.Message);
            }
        }

        #endregion

        #region Map tab

        #endregion

        #region Map report

        #endregion

        #region Settings and faults

        #endregion
    }
}

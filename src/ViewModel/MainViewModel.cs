using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using IRwin.Model;
using IRwin.Models;
using IRwin.Models.IrwinCommunication;
using IRwin.Views;
using IRwin.Views.Services;

namespace IRwin.ViewModel
{
    /// <summary>
    /// The main window's view model: the selected tab and the parts each tab shows.
    /// </summary>
    internal class MainViewModel : ViewModelBase, IStopDownloadFileCommand
    {
        private MainTabs selectedTab = SettingsModel.Default.LastTab;

        public MainViewModel()
        {
            communicator.InstancesChanged += ShowInstances;
            communicator.DeviceStatusChanged += OnDeviceStatusChanged;
            communicator.NewStreamData += (sender, e) => LastReading = e.Data;
            communicator.FilesChanged += (sender, e) => ShowFiles(e);
            communicator.DownloadFilesProgress += OnDownloadFilesProgress;
            communicator.DeviceStatusChanged += (sender, e) => RaiseInstrumentFileCommandsChanged();
            ((INotifyCollectionChanged)SelectedFiles).CollectionChanged += (sender, e) => RaiseInstrumentFileCommandsChanged();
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
            SearchDevices();
        }

        public override void Dispose()
        {
        }

        #region Stream tab

        private readonly IrwinCommunicatorModel communicator = IrwinCommunicatorModel.NewInstance();
        private IIrwinInstance selectedInstance;
        /// <summary>
        /// The instrument last chosen to connect to; the communicator's status tells whether it is.
        /// </summary>
        private IIrwinInstance connectedInstance;
        private TimeValue lastReading;
        private IExtendedCommand searchDevicesCommand;
        private IExtendedCommand connectCommand;
        private IExtendedCommand disconnectCommand;
        private IExtendedCommand startStreamCommand;
        private IExtendedCommand stopStreamCommand;

        /// <summary>
        /// The instruments plugged in (FTDI USB) or paired (Bluetooth) that the last search found.
        /// </summary>
        public ObservableCollection<IIrwinInstance> Instances { get; } = new ObservableCollection<IIrwinInstance>();

        public IIrwinInstance SelectedInstance
        {
            get => selectedInstance;
            set
            {
                if (value == selectedInstance) return;
                selectedInstance = value;
                RaisePropertyChanged(nameof(SelectedInstance));
                ConnectCommand.RaiseCanExecuteChanged();
            }
        }

        public DeviceStatus DeviceStatus => communicator.Status;

        /// <summary>
        /// The latest reading of the stream: CH4 with its unit, mode and time.
        /// </summary>
        public TimeValue LastReading
        {
            get => lastReading;
            private set
            {
                lastReading = value;
                RaisePropertyChanged(nameof(LastReading));
            }
        }

        public IExtendedCommand SearchDevicesCommand => searchDevicesCommand ?? (searchDevicesCommand = new ExtendedCommand<object>(SearchDevices, () => DeviceStatus == DeviceStatus.Offline));

        public IExtendedCommand ConnectCommand => connectCommand ?? (connectCommand = new ExtendedCommand<object>(Connect, () => DeviceStatus == DeviceStatus.Offline && SelectedInstance != null));

        public IExtendedCommand DisconnectCommand => disconnectCommand ?? (disconnectCommand = new ExtendedCommand<object>(
            async () => await communicator.DisconnectAsync(connectedInstance), () => DeviceStatus == DeviceStatus.Standby || DeviceStatus == DeviceStatus.Streaming));

        public IExtendedCommand StartStreamCommand => startStreamCommand ?? (startStreamCommand = new ExtendedCommand<object>(
            async () => await communicator.StartStreamAsync(connectedInstance), () => DeviceStatus == DeviceStatus.Standby));

        public IExtendedCommand StopStreamCommand => stopStreamCommand ?? (stopStreamCommand = new ExtendedCommand<object>(
            async () => await communicator.StopStreamAsync(connectedInstance), () => DeviceStatus == DeviceStatus.Streaming));

        private async void SearchDevices()
        {
            await communicator.DiscoverAsync(FtdiDiscoveryManager.NewInstance(), BluetoothDiscoveryManager.NewInstance());
        }

        /// <summary>
        /// The device connected to last time is chosen again when it is found.
        /// </summary>
        private void ShowInstances(object sender, IIRwinInstanceEventArgs e)
        {
            Instances.Clear();
            foreach (var instance in e.Instances) Instances.Add(instance);
            SelectedInstance = Instances.FirstOrDefault(instance => instance.Name == SettingsModel.Default.LastDevice) ?? Instances.FirstOrDefault();
        }

        private async void Connect()
        {
            connectedInstance = SelectedInstance;
            await communicator.ConnectAsync(connectedInstance);
            if (connectedInstance.IsConnected) SettingsModel.Default.LastDevice = connectedInstance.Name;
        }

        private void OnDeviceStatusChanged(object sender, StreamingStatusEventArgs e)
        {
            RaisePropertyChanged(nameof(DeviceStatus));
            SearchDevicesCommand.RaiseCanExecuteChanged();
            ConnectCommand.RaiseCanExecuteChanged();
            DisconnectCommand.RaiseCanExecuteChanged();
            StartStreamCommand.RaiseCanExecuteChanged();
            StopStreamCommand.RaiseCanExecuteChanged();
        }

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

        private readonly IDeviceSettingService deviceSettingService = new DeviceSettingService();
        private DownloadsViewModel downloads;
        private DownloadsWindow downloadsWindow;
        private IExtendedCommand refreshFilesCommand;
        private IExtendedCommand downloadFilesCommand;
        private IExtendedCommand stopDownloadFileCommand;
        private IExtendedCommand deleteFilesCommand;
        private IExtendedCommand deviceSettingsCommand;

        /// <summary>
        /// Follows every download; the Downloads window shows it.
        /// </summary>
        private DownloadsViewModel Downloads => downloads ?? (downloads = new DownloadsViewModel(this));

        public IExtendedCommand RefreshFilesCommand => refreshFilesCommand ?? (refreshFilesCommand = new ExtendedCommand<object>(
            async () => await communicator.GetFilesAsync(connectedInstance), () => DeviceStatus == DeviceStatus.Standby));

        public IExtendedCommand DownloadFilesCommand => downloadFilesCommand ?? (downloadFilesCommand = new ExtendedCommand<object>(DownloadFiles, CanUseInstrumentFiles));

        public IExtendedCommand StopDownloadFileCommand => stopDownloadFileCommand ?? (stopDownloadFileCommand = new ExtendedCommand<object>(
            async () => await communicator.StopDownloadFilesAsync(connectedInstance), () => DeviceStatus == DeviceStatus.DownloadingFiles));

        public IExtendedCommand DeleteFilesCommand => deleteFilesCommand ?? (deleteFilesCommand = new ExtendedCommand<object>(DeleteFiles, CanUseInstrumentFiles));

        public IExtendedCommand DeviceSettingsCommand => deviceSettingsCommand ?? (deviceSettingsCommand = new ExtendedCommand<object>(
            () => deviceSettingService.Open(communicator, connectedInstance),
            () => DeviceStatus == DeviceStatus.Standby && deviceSettingService.CanUpdateSettings(communicator, connectedInstance)));

        /// <summary>
        /// Downloading and deleting take files chosen in the instrument's list.
        /// </summary>
        private bool CanUseInstrumentFiles()
            => DeviceStatus == DeviceStatus.Standby && FileListSource == FileListSource.ConnectedIRwin && SelectedFiles.Count > 0;

        private async void DownloadFiles()
        {
            if (SettingsModel.Default.ShowDownloadsOnDownloadStart && downloadsWindow == null)
            {
                downloadsWindow = new DownloadsWindow(Downloads);
                downloadsWindow.Closed += (sender, e) =>
                {
                    downloadsWindow = null;
                    Downloads.CloseAction = null;
                };
                downloadsWindow.Show();
            }
            await communicator.DownloadFilesAsync(connectedInstance, GetSelectedFiles(), Files.CurrentDownloadFolder);
        }

        private async void DeleteFiles()
        {
            await communicator.DeleteFilesAsync(connectedInstance, GetSelectedFiles());
            await communicator.GetFilesAsync(connectedInstance);
        }

        /// <summary>
        /// Each file that has arrived becomes its CSV, report or copy in the download folder; the
        /// Downloads window follows the download and that work.
        /// </summary>
        private void OnDownloadFilesProgress(object sender, ProgressChangedEventArgs e)
        {
            Downloads.DownloadFilesProgress(sender, e);
            var loadedFiles = ((DownloadFilesProgressInfo)e.UserState).UpdatedFiles?.Where(file => file.Status == FileStatus.STATUS_LOADED).ToList();
            foreach (var file in loadedFiles ?? Enumerable.Empty<FileStatusInfo>())
            {
                IRwinModel.ParseTransmittedFile(file, file.FileStream, Files.CurrentDownloadFolder, SettingsModel.Default.LogOnlyInPpm, SettingsModel.Default.SaveWithoutHeader,
                    new Progress<DownloadFilesProgressInfo>(info => Downloads.DownloadFilesProgress(this, new ProgressChangedEventArgs(Downloads.TransferredPercent, info))));
            }
        }

        private void RaiseInstrumentFileCommandsChanged()
        {
            RefreshFilesCommand.RaiseCanExecuteChanged();
            DownloadFilesCommand.RaiseCanExecuteChanged();
            StopDownloadFileCommand.RaiseCanExecuteChanged();
            DeleteFilesCommand.RaiseCanExecuteChanged();
            DeviceSettingsCommand.RaiseCanExecuteChanged();
        }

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

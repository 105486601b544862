using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using IRwin.Model;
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
            communicator.InstancesChanged += ShowInstances;
            communicator.DeviceStatusChanged += OnDeviceStatusChanged;
            communicator.NewStreamData += (sender, e) => LastReading = e.Data;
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

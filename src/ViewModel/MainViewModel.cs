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
            ShowLastLocalFiles();
            SearchDevices();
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
            RaiseInstrumentFileCommandsChanged();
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
        /// <summary>
        /// The open Downloads window, held as object so the view model loads where WPF doesn't (the tests).
        /// </summary>
        private object downloadsWindow;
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
                var window = new DownloadsWindow(Downloads);
                window.Closed += (sender, e) =>
                {
                    downloadsWindow = null;
                    Downloads.CloseAction = null;
                };
                window.Show();
                downloadsWindow = window;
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
            // A parser refusal of a row shape or header it has no layout for shows like a FormatException.
            catch (System.Exception e) when (e is System.FormatException || e is System.Collections.Generic.KeyNotFoundException || e is System.IndexOutOfRangeException || e is System.InvalidOperationException)
            {
                dialogService.ShowError(Properties.strings.dlg_header_error, e.Message);
            }
        }

        #endregion

        #region Map tab

        private MapModel mapModel;
        private readonly GasRangeModel gasRangeModel = new GasRangeModel();
        private readonly FilterStrategyModel filterStrategyModel = new FilterStrategyModel();
        private IExtendedCommand openMapCsvCommand;
        private IExtendedCommand selectMapFilterCommand;
        private IExtendedCommand applyGasRangeMaskCommand;
        private IExtendedCommand nextMapProviderCommand;
        private IExtendedCommand mapCreatedCommand;

        /// <summary>
        /// The map control, handed over through MapCreatedCommand once it shows markers. It is held
        /// as object, and the map model made on first use, so the view model can be built where
        /// WPF types do not load (the tests).
        /// </summary>
        private object mapView;

        /// <summary>
        /// Made on first use: its marker sets hold WPF shapes.
        /// </summary>
        private MapModel Map => mapModel ?? (mapModel = MapModel.NewInstance());

        public GMap.NET.MapProviders.GMapProvider MapProvider => Map.CurrentMapProvider;
        public int MapMinZoom => Map.CurrentMinZoom;
        public int MapMaxZoom => Map.CurrentMaxZoom;
        public System.Collections.Generic.HashSet<GMap.NET.WindowsPresentation.GMapMarker> MapMarkers => Map.MapMarkers;
        public System.Collections.Generic.List<GMap.NET.WindowsPresentation.GMapRoute> MapRoutes => Map.MapRoutes;

        /// <summary>
        /// The gas bands hidden on the map (the band toggles) and greyed in the map report.
        /// </summary>
        public GasRangeMask GasRangeMask { get; } = new GasRangeMask();

        public IExtendedCommand OpenMapCsvCommand
            => openMapCsvCommand ?? (openMapCsvCommand = new ExtendedCommand<Views.Services.IDialogService>(OpenMapCsv));

        public IExtendedCommand SelectMapFilterCommand
            => selectMapFilterCommand ?? (selectMapFilterCommand = new ExtendedCommand<Views.Services.ISelectFilterService>(SelectMapFilter));

        /// <summary>
        /// Run by the band toggles after they changed GasRangeMask.
        /// </summary>
        public IExtendedCommand ApplyGasRangeMaskCommand
            => applyGasRangeMaskCommand ?? (applyGasRangeMaskCommand = new ExtendedCommand<object>(() => Map.ApplyGasRangeMask(gasRangeModel.Range, GasRangeMask)));

        public IExtendedCommand NextMapProviderCommand
            => nextMapProviderCommand ?? (nextMapProviderCommand = new ExtendedCommand<object>(NextMapProvider));

        public IExtendedCommand MapCreatedCommand
            => mapCreatedCommand ?? (mapCreatedCommand = new ExtendedCommand<object>(map => mapView = map));

        /// <summary>
        /// The dialog starts in the folder of the CSV opened last.
        /// </summary>
        private void OpenMapCsv(Views.Services.IDialogService dialogService)
        {
            string lastCsv = SettingsModel.Default.LastOpenedMapCsvPath;
            if (!dialogService.SelectCsvFile(out string file, string.IsNullOrEmpty(lastCsv) ? string.Empty : System.IO.Path.GetDirectoryName(lastCsv)))
            {
                return;
            }
            SettingsModel.Default.LastOpenedMapCsvPath = file;
            // A file that gives no route registers its fault in the model and shows nothing new.
            if (Map.DrawRouteOnMap(file, filterStrategyModel.SpeedLimit))
            {
                ShowMeasurementOnMap();
            }
        }

        /// <summary>
        /// After Save in the filter dialog the shown measurement is filtered again.
        /// </summary>
        private void SelectMapFilter(Views.Services.ISelectFilterService selectFilterService)
        {
            if (selectFilterService.SelectFilter(gasRangeModel, filterStrategyModel) && Map.HasMeasurement())
            {
                Map.UpdateRoutes(filterStrategyModel.SpeedLimit);
                ShowMeasurementOnMap();
            }
        }

        /// <summary>
        /// New markers are all visible, so the hidden bands are hidden again.
        /// </summary>
        private void ShowMeasurementOnMap()
        {
            Map.FilterMarkers(filterStrategyModel.ActiveFilterStrategy, gasRangeModel.Range, filterStrategyModel.SpeedLimit);
            Map.ApplyGasRangeMask(gasRangeModel.Range, GasRangeMask);
            RaisePropertyChanged(nameof(MapRoutes));
            RaisePropertyChanged(nameof(MapMarkers));
            CreateMapReportCommand.RaiseCanExecuteChanged();
        }

        private void NextMapProvider()
        {
            Map.UpdateToNextProvider();
            RaisePropertyChanged(nameof(MapProvider));
            RaisePropertyChanged(nameof(MapMaxZoom));
        }

        #endregion

        #region Map report

        /// <summary>
        /// The report shows the comment in three rows of 36 characters.
        /// </summary>
        private const int MapReportCharacterLimit = 108;
        private IExtendedCommand createMapReportCommand;

        /// <summary>
        /// Enabled while a measurement is shown on the map.
        /// </summary>
        public IExtendedCommand CreateMapReportCommand
            => createMapReportCommand ?? (createMapReportCommand = new ExtendedCommand<Views.Services.ICommentService>(CreateMapReport, () => mapView != null && Map.HasMeasurement()));

        /// <summary>
        /// Asks for the comment and icon, captures the map as shown and writes the report into the
        /// folder of the last map report (at first the folder of the CSV); the icon is the one the
        /// dialog keeps in LastUsedMapIcon.
        /// </summary>
        private void CreateMapReport(Views.Services.ICommentService commentService)
        {
            if (!commentService.AskForComment(MapReportCharacterLimit, out string comment))
            {
                return;
            }
            string folder = System.IO.Directory.Exists(SettingsModel.Default.LastSavedMapPdfPath)
                ? SettingsModel.Default.LastSavedMapPdfPath
                : System.IO.Path.GetDirectoryName(Map.CurrentMeasurementFilename);
            string iconFile = SettingsModel.Default.LastUsedMapIcon;
            string pdf;
            using (System.Drawing.Bitmap map = Tools.Pdf.IrwPdf.FromFrameworkElement((System.Windows.FrameworkElement)mapView, 96, 96))
            using (System.Drawing.Bitmap icon = Tools.FileUtil.FileExist(iconFile) ? new System.Drawing.Bitmap(iconFile) : null)
            {
                var report = Tools.Pdf.IrwPdf.StepBuilder.NewFormatStep()
                    .AddFormat(Map.CurrentFormat)
                    .AddMeasurement(Map.CurrentMeasurement)
                    .AddBitmap(map)
                    .AddFolder(folder)
                    .AddFilename(Map.CurrentMeasurementFilename)
                    .AddGasRange(gasRangeModel.Range)
                    .AddGasRangeMask(GasRangeMask);
                if (icon != null)
                {
                    report = report.AddIcon(icon);
                }
                if (!string.IsNullOrEmpty(comment))
                {
                    report = report.AddComment(comment);
                }
                pdf = report.Build().GeneratePdf();
            }
            if (pdf == null)
            {
                Model.FaultCollection.FaultModel.RegisterFault(Model.FaultCollection.FaultPart.FILE_PARSE, Model.FaultCollection.FaultType.STORAGE_LOCATION_UNAVAILABLE, "Failed to write the map report into '" + folder + "'.");
                return;
            }
            SettingsModel.Default.LastSavedMapPdfPath = System.IO.Path.GetDirectoryName(pdf);
            if (SettingsModel.Default.OpenGeneratedFilesInDefaultApplication)
            {
                System.Diagnostics.Process.Start(pdf);
            }
        }

        #endregion
    }
}

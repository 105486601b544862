using IRwin.Model;
using IRwin.Model.FaultCollection;
using IRwin.Model.IRwinFiles;
using IRwin.Tools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace IRwin.Models.IrwinCommunication
{
    /// <summary>
    /// Tracks one device's lifecycle through the Status property, which raises DeviceStatusChanged
    /// on every real change, so the UI follows each step from discovery through streaming and
    /// download.
    /// </summary>
    public sealed class IrwinCommunicatorModel
    {
        #region Fields

        /// <summary>
        /// Starts Offline because DiscoverAsync only runs from Offline; any other initial value
        /// would make the first discovery return null.
        /// </summary>
        private DeviceStatus status = DeviceStatus.Offline;
        /// <summary>
        /// Holds the least supported version until ConnectAsync reads the real one, so Version is
        /// never null before a connection.
        /// </summary>
        private IRwinVersion version = IRwinVersion.LEAST_SUPPORTED_VERSION;
        private IIrwinInstance connectedInstance;
        private readonly List<IIrwinInstance> instances = new List<IIrwinInstance>();
        private CancellationTokenSource streamSource;
        private CancellationTokenSource downloadSource;

        #endregion Fields

        #region Events

        public event EventHandler<IIRwinInstanceEventArgs> InstancesChanged;
        public event EventHandler<NewSensorDataEventArgs> NewStreamData;
        public event EventHandler<StreamingStatusEventArgs> DeviceStatusChanged;
        public event EventHandler<FilesEventArgs> FilesChanged;
        public event EventHandler<ProgressChangedEventArgs> DownloadFilesProgress;

        #endregion Events

        #region Constructors

        /// <summary>
        /// Private so that callers go through NewInstance.
        /// </summary>
        private IrwinCommunicatorModel()
        {
        }

        #endregion Constructors

        #region Functions

        public static IrwinCommunicatorModel NewInstance()
        {
            return new IrwinCommunicatorModel();
        }

        /// <summary>
        /// This method must be executed in a Single Thread Apartment thread. For example: this comes from a TextBox event. So the UI-Thread stimulate this method.
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public async Task ConnectAsync(IIrwinInstance instance)
        {
            // Argument checks
            ValidationUtil.RequireNonNull(instance);
            // Connecting an instance that is already connected is rejected before Status changes,
            // so a refused call never shows Connecting.
            ValidationUtil.RequireTrue(instance.IsConnected == false, "The device is already connected.");

            // Connecting...
            this.Status = DeviceStatus.Connecting;

            // The returned flag is not trusted alone; IsConnected decides the branch, and the flag
            // must then agree with it.
            bool connected = await instance.ConnectAsync();

            if (instance.IsConnected)
            {
                ValidationUtil.RequireTrue(connected, "ConnectAsync returned false");

                connectedInstance = instance;

                // Status is still Connecting here, so the version is read straight from the
                // instance; GetVersionAsync below requires Standby.
                var stringVersion = await connectedInstance.GetVersionAsync();
                version = new IRwinVersion(stringVersion);
                // Must be set before the next GetVersionAsync call, whose Standby check would
                // otherwise throw.
                this.Status = DeviceStatus.Standby;

                // Check if the version of the IRWin is least to support version
                var irwinVersion = new IRwinVersion(await GetVersionAsync(instance));

                // An older version is registered as a fault but does not end the connection; the
                // device stays in Standby.
                if (irwinVersion < IRwinVersion.LEAST_SUPPORTED_VERSION)
                {
                    FaultModel.RegisterFault(FaultPart.COM_MANAGMENT, FaultType.DEVICE_WRONG_VERSION, $"IRWin version{irwinVersion} less than least supported version {IRwinVersion.LEAST_SUPPORTED_VERSION}", irwinVersion.ToString());
                }
            }
            else
            {
                this.Status = DeviceStatus.Offline;
            }
        }

        /// <summary>
        /// This method must be executed in a Single Thread Apartment thread. For example: this comes from a TextBox event. So the UI-Thread stimulate this method.
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public async Task DisconnectAsync(IIrwinInstance instance)
        {
            // Argument checks
            ValidationUtil.RequireNonNull(instance);
            // The streaming check below runs before Status becomes Disconnecting; after that
            // change the streaming states could no longer be detected.
            ValidationUtil.RequireTrue(instance.IsConnected, "The device is not connected.");

            if (this.Status == DeviceStatus.Streaming
                || this.Status == DeviceStatus.StartingStream)
            {
                // Disconnect without notify it, could be troubles
                IrwinLogger.Get().Trace($"Stopping streaming before disconnect.");
                // Stops the device's stream before the link is closed, so the device is not left
                // streaming, and cancels the stream loop as StopStreamAsync does.
                streamSource.Cancel();
                await instance.StopStreamAsync();
            }

            // Disconnecting...
            this.Status = DeviceStatus.Disconnecting;

            await instance.DisconnectAsync();
            // Status is left at Disconnecting if the instance still reports a connection, because
            // the check throws before Offline is set.
            ValidationUtil.RequireTrue(instance.IsConnected == false, "The device is still connected.");

            this.Status = DeviceStatus.Offline;
        }

        public Task DiscoverAsync(params IDiscoveryManager[] discoveryManagers)
        {
            // Discovery only starts from Offline; any other status returns null instead of a Task,
            // so callers must check for null before awaiting.
            if (this.Status == DeviceStatus.Offline)
            {
                this.Status = DeviceStatus.SearchingForDevices;

                ValidationUtil.RequireNonNull(discoveryManagers);
                discoveryManagers.ToList().ForEach(m => ValidationUtil.RequireNonNull(m));

                // Reset current discovery summary
                if (instances.Any())
                {
                    // The UI is told the list is empty before the search starts. DiscoverInternal
                    // clears and notifies again, so a non-empty list raises two empty
                    // notifications.
                    instances.Clear();
                    OnInstancesChanged(IIRwinInstanceEventArgs.From(instances));
                }

                return DiscoverInternal(discoveryManagers);
            }

            // Null, not a completed Task: awaiting this result directly throws
            // NullReferenceException.
            return null;
        }

        /// <summary>
        /// This method must be executed in a Single Thread Apartment thread. For example: this comes from a TextBox event. So the UI-Thread stimulate this method.
        /// </summary>
        /// <returns></returns>
        public async Task GetFilesAsync(IIrwinInstance instance)
        {
            // Argument checks
            ValidationUtil.RequireNonNull(instance);
            // Listing files requires Standby, so it cannot overlap streaming, downloading or
            // another command.
            ValidationUtil.RequireTrue(Status == DeviceStatus.Standby, "Invalid status: " + Status.ToString());

            // Load the instance file summory
            this.Status = DeviceStatus.Busy;
            var files = await instance.GetFilesAsync();

            OnFilesChanged(FilesEventArgs.FromIRwin(files));

            // Update status
            this.Status = instance.IsConnected ? DeviceStatus.Standby : DeviceStatus.Offline;
        }

        /// <summary>
        /// This method must be executed in a Single Thread Apartment thread. For example: this comes from a TextBox event. So the UI-Thread stimulate this method.
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public async Task StartStreamAsync(IIrwinInstance instance)
        {
            // Argument checks
            ValidationUtil.RequireNonNull(instance);
            // Streaming only starts from Standby. The status then moves only through
            // NewStreamProgressInfo as the instance reports progress.
            ValidationUtil.RequireTrue(this.Status == DeviceStatus.Standby, "Invalid status: " + Status.ToString());

            // A new source for each stream; StopStreamAsync cancels the latest one.
            streamSource = new CancellationTokenSource();

            // Stream begin...
            await instance.StartStreamAsync(this.StreamOnlyInPpm,

          new Progress<StreamProgressInfo>(NewStreamProgressInfo), streamSource.Token);

            // Stream end...
        }

        /// <summary>
        /// This method must be executed in a Single Thread Apartment thread. For example: this comes from a TextBox event. So the UI-Thread stimulate this method.
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public async Task StopStreamAsync(IIrwinInstance instance)
        {
            // Argument checks
            ValidationUtil.RequireNonNull(instance);

            this.Status = DeviceStatus.StoppingStream;

            // Cancelling the token ends the local stream loop, and the stop command ends it on the
            // device. If StartStreamAsync never ran, streamSource is null and this line throws.
            streamSource.Cancel();
            await instance.StopStreamAsync();

            this.Status = DeviceStatus.Standby;
        }

        /// <summary>
        /// This method must be executed in a Single Thread Apartment thread. For example: this comes from a TextBox event. So the UI-Thread stimulate this method.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> DownloadFilesAsync(IIrwinInstance instance, IEnumerable<IRwinFileDetails> files, string destinationFolder)
        {
            // Argument checks
            ValidationUtil.RequireNonNull(instance);
            ValidationUtil.RequireNonNull(files);
            ValidationUtil.RequireNonNull(destinationFolder);

            // Unlike the other commands, downloading does not check Status first.
            this.Status = DeviceStatus.DownloadingFiles;

            downloadSource = new CancellationTokenSource();
            bool result = await instance.DownloadFilesAsync(files, destinationFolder, new Progress<DownloadFilesProgressInfo>(NewDownloadFilesProgressInfo), downloadSource.Token);

            // Both outcomes return to Standby; the bool only tells the caller whether every file
            // arrived. A user cancel also lands in the false branch.
            if (result)
            {
                this.Status = DeviceStatus.Standby;
            }
            else
            {
                // Donwload failure may have bean caused by a user cancel so...
                IrwinLogger.Get().Debug($"DownloadFilesAsync returned false. Probably a failure for some file.");
                this.Status = DeviceStatus.Standby;
            }

            return result;
        }

        /// <summary>
        /// This method cannot be executed in a Single Thread Apartment thread. The download is in progress.
        /// </summary>
        /// <returns></returns>
        public async Task StopDownloadFilesAsync(IIrwinInstance instance)
        {
            // Argument checks
            ValidationUtil.RequireNonNull(instance);

            // Cancellation is requested from a pool thread, not the calling thread. If no download
            // has started, downloadSource is null and the pool task throws.
            this.Status = DeviceStatus.StoppingDownloadFiles;

            // Cancelling using a brand new daemon thread to ensure non STA thread
            await Task.Run(() => { downloadSource.Cancel(); });
        }

        /// <summary>
        /// This method must be executed in a Single Thread Apartment thread. For example: this comes from a TextBox event. So the UI-Thread stimulate this method.
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="files"></param>
        /// <returns></returns>
        public async Task DeleteFilesAsync(IIrwinInstance instance, IEnumerable<IRwinFileDetails> files)
        {
            // Argument checks
            ValidationUtil.RequireNonNull(instance);
            ValidationUtil.RequireNonNull(files);

            // No Standby check is made here, unlike file listing.
            this.Status = DeviceStatus.Busy;

            await instance.DeleteFilesAsync(files);

            this.Status = DeviceStatus.Standby;
        }

        public async Task<string> GetVersionAsync(IIrwinInstance instance)
        {
            // Argument checks
            ValidationUtil.RequireNonNull(instance);
            // Other commands require Standby and hold Busy for their duration, so two commands
            // never run on the device at once.
            ValidationUtil.RequireTrue(Status == DeviceStatus.Standby, "The device must be in standby to execute this command.");

            this.Status = DeviceStatus.Busy;
            var result = await instance.GetVersionAsync();
            this.Status = DeviceStatus.Standby;

            return result;
        }

        public async Task<bool> SetGpsSetting(IIrwinInstance instance, GpsSetting gpsSetting)
        {
            // Argument checks
            ValidationUtil.RequireNonNull(instance);
            ValidationUtil.RequireTrue(Status == DeviceStatus.Standby, "The device must be in standby to execute this command.");

            this.Status = DeviceStatus.Busy;
            var result = await instance.SetGpsSetting(gpsSetting);
            // Status returns to Standby whatever the device answers; the bool is only passed back
            // to the caller.
            this.Status = DeviceStatus.Standby;

            return result;
        }

        /// <summary>
        /// Progress&lt;T&gt; posts reports to the context captured when it was created, which is
        /// why the start methods are called from the UI thread.
        /// </summary>
        private void NewStreamProgressInfo(StreamProgressInfo info)
        {
            ValidationUtil.RequireNonNull(info);

            if (info.IsBegin)
            {
                this.Status = DeviceStatus.StartingStream;
            }
            else if (info.IsFail)
            {
                // A failed stream returns to Standby while the device is still connected,
                // otherwise to Offline.
                this.Status = connectedInstance.IsConnected ? DeviceStatus.Standby : DeviceStatus.Offline;
            }
            else
            {
                this.Status = DeviceStatus.Streaming;

                // Any report that is neither begin nor fail must carry data. A report without data
                // throws after Status has already become Streaming.
                ValidationUtil.RequireTrue(info.HasData, "Info doesn't have data");

                // New data...
                OnNewStreamData(info.Data);
            }
        }

        private void NewDownloadFilesProgressInfo(DownloadFilesProgressInfo info)
        {
            ValidationUtil.RequireNonNull(info);

            if (info.IsBegin)
            {
                // Begin and each finished file both set DownloadingFiles, which moves Status back
                // from StoppingDownloadFiles until the cancel report arrives.
                this.Status = DeviceStatus.DownloadingFiles;
            }
            else if (info.IsCancelled)
            {
                this.Status = DeviceStatus.Standby;
            }
            else if (info.LatestFile != null)
            {
                this.Status = DeviceStatus.DownloadingFiles;
            }
            else if (info.IsStatusOnly)
            {
                // Nothing to do...
            }

            // New progress with data...
            OnDownloadFilesProgressChanged(new ProgressChangedEventArgs(info.BytesPercentage, info));
        }

        private void OnDeviceStatusChanged(StreamingStatusEventArgs e)
        {
            DeviceStatusChanged?.Invoke(this, e);
        }

        private void OnNewStreamData(NewSensorDataEventArgs e)
        {
            NewStreamData?.Invoke(this, e);
        }

        private void OnInstancesChanged(IIRwinInstanceEventArgs e)
        {
            InstancesChanged?.Invoke(this, e);
        }

        private void OnFilesChanged(FilesEventArgs e)
        {
            FilesChanged?.Invoke(this, e);
        }

        private void OnDownloadFilesProgressChanged(ProgressChangedEventArgs e)
        {
            DownloadFilesProgress?.Invoke(this, e);
        }

        /// <summary>
        /// This method must be executed in a Single Thread Apartment thread. For example: this comes from a TextBox event. So the UI-Thread stimulate this method.
        /// </summary>
        /// <returns></returns>
        private async Task DiscoverInternal(params IDiscoveryManager[] discoveryManagers)
        {
            // Clear...
            instances.Clear();
            OnInstancesChanged(IIRwinInstanceEventArgs.From(instances));

            try
            {
                foreach (var manager in discoveryManagers)
                {
                    var newInstances = await manager.DiscoverInstancesAsync();
                    // Managers are searched one after another, and the list is published only
                    // once at the end, so the UI sees no partial results.
                    instances.AddRange(newInstances);
                }
            }
            finally
            {
                // Update status, also when a manager failed, so that a search can start again.
                this.Status = DeviceStatus.Offline;
            }

            OnInstancesChanged(IIRwinInstanceEventArgs.From(instances));
        }

        #endregion Functions

        #region Properties

        /// <summary>
        /// Use this property to ensure correct automatic notifications.
        /// </summary>
        public DeviceStatus Status
        {
            get { return this.status; }
            set
            {
                // Setting the same value raises no event, so repeated assignments in the report
                // handlers do not flood the UI.
                if (value == status) return;

                status = value;
                OnDeviceStatusChanged(StreamingStatusEventArgs.From(status));
            }
        }
        public IRwinVersion Version
        {
            get { return this.version; }
            set
            {
                // Compares by reference, so an equal version held in a new object still replaces
                // the field.
                if (ReferenceEquals(value, version)) return;

                version = value;
            }
        }
        /// <summary>
        /// Backed directly by the shared application settings, so the value is read at each stream
        /// start.
        /// </summary>
        public bool StreamOnlyInPpm
        {
            get { return SettingsModel.Default.StreamOnlyInPpm; }
            set
            {
                if (value == SettingsModel.Default.StreamOnlyInPpm) return;

                SettingsModel.Default.StreamOnlyInPpm = value;
            }
        }

        #endregion Properties
    }
}

/*
 * Keeps the download list shown while files are transferred, with one row per reported file and
 * totals by status for binding. DownloadFilesProgress is the progress handler. It stores the
 * overall percentage, then either adds a row for a file not seen before or refreshes the existing
 * row and raises every derived count again. Files and filesDictionary hold the same rows and are
 * only changed together, in DownloadFilesProgress and ClearFiles. The two settings properties read
 * and write SettingsModel.Default directly, and the view can set CloseAction so the window closes
 * once every row has finished.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using IRwin.Models;
using IRwin.Models.IrwinCommunication;
using IRwin.Properties;
using IRwin.Model;

namespace IRwin.ViewModel
{
    class DownloadsViewModel : ViewModelBase
    {
        /// <summary>
        /// Index from each reported FileStatusInfo to its row, so a repeated report updates that
        /// row instead of adding a second one; matching uses the default equality of
        /// FileStatusInfo.
        /// </summary>
        readonly Dictionary<FileStatusInfo, FileRowViewModel> filesDictionary = new Dictionary<FileStatusInfo, FileRowViewModel>();

        /// <summary>
        /// Null until the view sets it; DownloadFilesProgress calls it only when it is set.
        /// </summary>
        public Action CloseAction { get; set; }

        public IExtendedCommand ClearListCommand { get; }

        public IExtendedCommand StopDownloadFileCommand { get; }

        /// <summary>
        /// Raises the change only when the stored setting really differs, so setting the same value
        /// again notifies nobody.
        /// </summary>
        public bool ShowDownloadsOnDownloadStart
        {
            get { return SettingsModel.Default.ShowDownloadsOnDownloadStart; }
            set
            {
                if (value != SettingsModel.Default.ShowDownloadsOnDownloadStart)
                {
                    SettingsModel.Default.ShowDownloadsOnDownloadStart = value;
                    RaisePropertyChanged(nameof(ShowDownloadsOnDownloadStart));
                }
            }
        }

        public bool CloseDownloadsOnDownloadCompleted
        {
            get { return SettingsModel.Default.CloseDownloadsOnDownloadCompleted; }
            set
            {
                if (value != SettingsModel.Default.CloseDownloadsOnDownloadCompleted)
                {
                    SettingsModel.Default.CloseDownloadsOnDownloadCompleted = value;
                    RaisePropertyChanged(nameof(CloseDownloadsOnDownloadCompleted));
                }
            }
        }

        /// <summary>
        /// Counts rows that have reached an end state: done, failed or cancelled. With 5 rows of
        /// which 2 are done and 1 failed, this gives 3. Every count is computed from Files on each
        /// read, so a bound view sees a new value only when its property change is raised.
        /// </summary>
        public int CountFinishedFiles =>
            Files.Count(file => new[] { FileStatus.STATUS_DONE, FileStatus.STATUS_FAILED, FileStatus.STATUS_CANCELLED }.Contains(file.Status));

        public int CountFailedFiles => Files.Count(file => FileStatus.STATUS_FAILED.Equals(file.Status));

        public int CountCancelledFiles => Files.Count(file => FileStatus.STATUS_CANCELLED.Equals(file.Status));

        public int CountDoneFiles => Files.Count(file => FileStatus.STATUS_DONE.Equals(file.Status));

        public int CountWaitingFiles => Files.Count(file => FileStatus.STATUS_WAITING.Equals(file.Status));

        /// <summary>
        /// True as soon as a single row is failed or cancelled.
        /// </summary>
        public bool HasAbortedFiles
            => Files.Count(file => new[] { FileStatus.STATUS_FAILED, FileStatus.STATUS_CANCELLED }.Contains(file.Status)) > 0;

        /// <summary>
        /// Rows being downloaded, parsed or turned into a PDF; waiting rows are not counted here.
        /// </summary>
        public int CountWorkingFiles =>
            Files.Count(
                file => new[] { FileStatus.STATUS_DOWNLOADING, FileStatus.STATUS_PARSING, FileStatus.STATUS_GENERATING_PDF }
                    .Contains(file.Status));

        /// <summary>
        /// Finished rows over all rows, for example "3 / 5".
        /// </summary>
        public string FilesProgressText => $"{CountFinishedFiles} / {Files.Count}";

        /// <summary>
        /// Uses the stop command supplied by the provider.
        /// </summary>
        public DownloadsViewModel(IStopDownloadFileCommand stopDownload) : this(stopDownload.StopDownloadFileCommand) { }

        /// <summary>
        /// Without a provider, the stop command does nothing and its can-execute check always
        /// returns false.
        /// </summary>
        public DownloadsViewModel() : this(new ExtendedCommand<object>(() => { }, () => false)) { }

        private DownloadsViewModel(IExtendedCommand stopDownloadFileCommand)
        {
            // Clearing is offered only while the list holds at least one row.
            this.ClearListCommand = new ExtendedCommand<object>(ClearFiles, () => Files.Count != 0);
            this.StopDownloadFileCommand = stopDownloadFileCommand;
        }

        public ObservableCollection<FileRowViewModel> Files { get; } = new ObservableCollection<FileRowViewModel>();

        /// <summary>
        /// The counts are computed from Files, so each one must be raised again after clearing or
        /// bound totals keep stale values. The rows' index is emptied too, so a file reported
        /// again gets a new row.
        /// </summary>
        private void ClearFiles()
        {
            this.Files.Clear();
            this.filesDictionary.Clear();
            this.RaisePropertyChanged(nameof(this.CountFinishedFiles));
            this.RaisePropertyChanged(nameof(this.FilesProgressText));
            this.RaisePropertyChanged(nameof(this.CountFailedFiles));
            this.RaisePropertyChanged(nameof(this.CountCancelledFiles));
            this.RaisePropertyChanged(nameof(this.CountDoneFiles));
            this.RaisePropertyChanged(nameof(this.CountWaitingFiles));
            this.RaisePropertyChanged(nameof(this.HasAbortedFiles));
            this.RaisePropertyChanged(nameof(this.CountWorkingFiles));
        }

        /// <summary>
        /// Overall percentage taken from the last progress event.
        /// </summary>
        private int transferredPercent;

        public int TransferredPercent
        {
            get { return this.transferredPercent; }
            set
            {
                if (value != this.transferredPercent)
                {
                    this.transferredPercent = value;
                    this.RaisePropertyChanged(nameof(this.TransferredPercent));
                }
            }
        }

        /// <summary>
        /// Takes the overall percentage from every event; the per-file work runs only when
        /// UserState is a DownloadFilesProgressInfo with a list of updated files.
        /// </summary>
        public void DownloadFilesProgress(object sender, ProgressChangedEventArgs e)
        {
            this.TransferredPercent = e.ProgressPercentage;
            var downloadProgressInfo = e.UserState as DownloadFilesProgressInfo;
            if (downloadProgressInfo != null && downloadProgressInfo.UpdatedFiles != null)
            {
                if (downloadProgressInfo.UpdatedFiles != null)
                {
                    // The list is walked backwards and each new row goes to index 0, so new rows
                    // end up on top in their reported order. Given [A, B], B is inserted first and
                    // A then goes above it, giving [A, B, older rows].
                    foreach (FileStatusInfo file in downloadProgressInfo.UpdatedFiles.Reverse())
                    {
                        if (!this.filesDictionary.ContainsKey(file))
                        {
                            FileRowViewModel viewModelElement = new FileRowViewModel(file);
                            this.Files.Insert(0, viewModelElement);
                            this.filesDictionary[file] = viewModelElement;
                            // A new row is one more file, waiting to be downloaded.
                            this.RaisePropertyChanged(nameof(this.FilesProgressText));
                            this.RaisePropertyChanged(nameof(this.CountWaitingFiles));
                        }
                        else
                        {
                            // The other counts are raised only for rows already known, since a file
                            // seen for the first time has not changed status yet.
                            this.filesDictionary[file].Update();
                            this.RaisePropertyChanged(nameof(this.CountFinishedFiles));
                            this.RaisePropertyChanged(nameof(this.FilesProgressText));
                            this.RaisePropertyChanged(nameof(this.CountFailedFiles));
                            this.RaisePropertyChanged(nameof(this.CountCancelledFiles));
                            this.RaisePropertyChanged(nameof(this.CountDoneFiles));
                            this.RaisePropertyChanged(nameof(this.CountWaitingFiles));
                            this.RaisePropertyChanged(nameof(this.HasAbortedFiles));
                            this.RaisePropertyChanged(nameof(this.CountWorkingFiles));
                            // Closing is checked only after a known row changes. With 4 rows that
                            // are all done, failed or cancelled, CountFinishedFiles is 4, which
                            // equals Files.Count, so the window closes if the setting is on.
                            if (this.CloseAction != null && SettingsModel.Default.CloseDownloadsOnDownloadCompleted
                                && this.CountFinishedFiles == Files.Count)
                            {
                                this.CloseAction();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Row for one file; it holds no copies and reads the FileStatusInfo on every get. Update
        /// raises the changing values so bindings read them again; BytesTotal and FileDetails are
        /// not raised there.
        /// </summary>
        public class FileRowViewModel : ViewModelBase
        {
            private readonly FileStatusInfo file;

            public FileRowViewModel(FileStatusInfo file)
            {
                this.file = file;
            }

            public void Update()
            {
                this.RaisePropertyChanged(nameof(this.BytesPercentage));
                this.RaisePropertyChanged(nameof(this.BytesCount));
                this.RaisePropertyChanged(nameof(this.Status));
                this.RaisePropertyChanged(nameof(BytesProgressText));
            }

            /// <summary>
            /// Bytes received over the total, for example "120 / 300".
            /// </summary>
            public string BytesProgressText => $"{BytesCount} / {BytesTotal}";

            public int BytesPercentage => file.BytesPercentage;

            public int BytesCount => file.BytesCount;

            public int BytesTotal => file.BytesTotal;

            public FileStatus Status => file.Status;

            public IRwinFileDetails FileDetails => file.FileDetails;
        }
    }
}

/*
 * Simulates an instance without hardware. Each operation runs on a thread-pool task after a fixed
 * sleep and returns fixed or random results. The calls share two pieces of state: the connection
 * flag, and a file list generated on the first GetFilesAsync call. DeleteFilesAsync filters that
 * list, so GetFilesAsync must run before it. DownloadFilesAsync only reports progress, copies
 * nothing, and returns false when not connected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using IRwin.Model;

using static IRwin.Tools.ValidationUtil;

namespace IRwin.Models.IrwinCommunication
{
    public sealed class DummyIrwinInstance : IIrwinInstance
    {
        /// <summary>
        /// Count of files GetFilesAsync generates; it is not checked, so zero or a negative value
        /// leaves the list empty.
        /// </summary>
        private readonly int numFiles;
        private bool filesGenerated = false;

        /// <summary>
        /// Set once by GetFilesAsync and then narrowed by DeleteFilesAsync; later GetFilesAsync
        /// calls return this same sequence.
        /// </summary>
        private IEnumerable<IRwinFileDetails> files;


        public string Name { get; }

        public bool IsConnected { get; private set; }

        private DummyIrwinInstance(string name, int numFiles)
        {
            Name = name;
            this.numFiles = numFiles;
        }

        public static DummyIrwinInstance NewInstance(string name, int numFiles)
        {
            // Only the name is checked for null; numFiles is passed through as given.
            return new DummyIrwinInstance(name.RequireNonNull(), numFiles);
        }

        public Task<bool> ConnectAsync()
        {
            return Task.Run(() =>
            {
                Thread.Sleep(1000);
                // The assignment expression both sets the flag and yields true as the result.
                return IsConnected = true;
            });
        }

        public Task DeleteFilesAsync(IEnumerable<IRwinFileDetails> files)
        {
            return Task.Run(() =>
            {
                Thread.Sleep(1000);
                // Where is deferred, so the filter runs on every later enumeration against the
                // sequence passed in here; membership uses the default equality of
                // IRwinFileDetails.
                this.files = this.files
                    .Where(fd => !files.Contains(fd));
            });
        }

        public Task<bool> DisconnectAsync()
        {
            return Task.Run(() =>
            {
                Thread.Sleep(1000);
                // Assigns false, then negates the assigned value, so the task always yields true.
                return !(IsConnected = false);
            });
        }

        public Task<bool> DownloadFilesAsync(IEnumerable<IRwinFileDetails> files, string destinationFolder,
                                             IProgress<DownloadFilesProgressInfo> progress, CancellationToken token)
        {
            // Passing the token to Task.Run means a token cancelled before the delegate starts
            // cancels the task without any progress report.
            return Task.Run(() =>
            {
                // Begin is reported before the connection check, so a disconnected call still
                // reports Begin and then returns false.
                progress.Report(DownloadFilesProgressInfo.Begin());
                if (!IsConnected)
                    return false;

                int currFileIndex = 0;
                int numFilesToDownload = files.Count();

                int currBytesDownloaded = 0;
                // Totals are computed up front; the input is enumerated three times (Count, Sum,
                // foreach).
                int totalBytes = files.Select(file => file.Size).Sum();

                // With sizes 100 and 300 the reports are (1,2,100,400) then (2,2,400,400), each
                // followed by a 2.5-second sleep.
                foreach (IRwinFileDetails file in files)
                {
                    // Cancellation is checked only before each file, so a cancel during the last
                    // sleep still ends with success.
                    if (token.IsCancellationRequested)
                    {
                        progress.Report(DownloadFilesProgressInfo.Cancelled());
                        return false;
                    }

                    currFileIndex++;
                    currBytesDownloaded += file.Size;

                    progress.Report(DownloadFilesProgressInfo.NewInstance(currFileIndex, numFilesToDownload, currBytesDownloaded,
                                                                          totalBytes));

                    Thread.Sleep(2500);
                }

                // The closing report uses one for every count, marking completion regardless of
                // the real totals.
                progress.Report(DownloadFilesProgressInfo.NewInstance(1,1,1,1));
                return true;
            }, token);
        }

        public Task<IEnumerable<IRwinFileDetails>> GetFilesAsync()
        {
            return Task.Run(() =>
            {
                Thread.Sleep(1000);

                if (!filesGenerated)
                {
                    List<IRwinFileDetails> filesList = new List<IRwinFileDetails>();
                    Random rand = new Random();
                    string[] letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".Select(c => c.ToString()).ToArray();
                    string[] exts = {"LOG", "TXT", "BMP", "DAT", "OTHER"};

                    for (int i = 0; i < numFiles; i++)
                    {
                        // Five random uppercase letters plus a random extension, for example
                        // "QKZAB.LOG".
                        string fileName = $"{letters[rand.Next(letters.Length)]}" +
                                          $"{letters[rand.Next(letters.Length)]}" +
                                          $"{letters[rand.Next(letters.Length)]}" +
                                          $"{letters[rand.Next(letters.Length)]}" +
                                          $"{letters[rand.Next(letters.Length)]}.{exts[rand.Next(exts.Length)]}";

                        // Comma-separated text for the IRwinFileDetails constructor: the name, a
                        // random number from 0 to 2047, and a fixed base plus 0 to 9.
                        string fileDetails = $"{fileName}," +
                                             $"{rand.Next(2048)}," +
                                             $"{2106604005 + rand.Next(10)}";

                        IRwinFileDetails file = new IRwinFileDetails(fileDetails);
                        filesList.Add(file);
                    }

                    files = filesList;
                    filesGenerated = true;
                }

                return files.AsEnumerable();
            });
        }

        public Task<string> GetVersionAsync()
        {
            return Task.Run(() =>
            {
                Thread.Sleep(1000);
                return "vX.Y.Z";
            });
        }

        public Task<bool> SetGpsSetting(GpsSetting gpsSetting)
        {
            return Task.Run(() =>
            {
                Thread.Sleep(1000);
                return true;
            });
        }

        public Task StartStreamAsync(bool onlyPpm, IProgress<StreamProgressInfo> progress, CancellationToken token)
        {
            // The loop exits quietly when the token fires, so a stream cancelled after starting
            // completes normally rather than as cancelled.
            return Task.Factory.StartNew(() =>
            {
                progress.Report(StreamProgressInfo.Begin());
                Thread.Sleep(1000);

                Random rand = new Random();
                while (!token.IsCancellationRequested)
                {
                    rand.NextDouble();

                    Thread.Sleep(500);
                }
            }, token);
        }

        /// <summary>
        /// Does not touch the stream task; that task stops only when the token given to
        /// StartStreamAsync is cancelled.
        /// </summary>
        public Task StopStreamAsync()
        {
            return Task.Run(() =>
            {
                Thread.Sleep(1000);
            });
        }
    }
}

/*
 * Tests the instrument communicator's download, file list, delete and GPS-setting paths against a
 * scripted instrument. Each test connects through PlayedInstrument and starts a script with Play.
 * The script reads the commands and bytes the communicator writes and sends back answers, and the
 * test then calls the communicator and awaits the script. Block builds the framed blocks of the
 * file transfer, and StartDownload plays the command exchange that opens one. Reports records
 * every progress report so the final file statuses can be checked. The last two tests work on view
 * models: the downloads list and the device-setting dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IRwin.Model;
using IRwin.Models.IrwinCommunication;
using IRwin.Tools;
using IRwin.ViewModel;
using IRwin.Views.Services;
using Xunit;

namespace IRwin.Tests
{
    public class InstrumentFileTests
    {
        /// <summary>
        /// Control bytes of the block transfer as the scripted instrument writes and reads them; in
        /// these tests SOH leads a 128-byte block and STX a 1024-byte block.
        /// </summary>
        private const byte SOH = 0x01, STX = 0x03, EOT = 0x04, ACK = 0x06, NAK = 0x15, CAN = 0x18;

        /// <summary>
        /// Collects the reports as they are made, in their order.
        /// </summary>
        private sealed class Reports : IProgress<DownloadFilesProgressInfo>
        {
            public List<DownloadFilesProgressInfo> All { get; } = new List<DownloadFilesProgressInfo>();

            public void Report(DownloadFilesProgressInfo value) => All.Add(value);
        }

        /// <summary>
        /// A block: lead byte, block number and its complement, the data padded to size, CRC-16
        /// high and low.
        /// </summary>
        private static byte[] Block(byte lead, int number, IEnumerable<byte> data, int size)
        {
            // Pads the data with 0x1A up to size and cuts anything beyond it. For the 1100-byte
            // sample, block 1 takes bytes 0 to 1023, and block 2 gets the remaining 76 bytes plus
            // 52 bytes of padding.
            byte[] payload = data.Concat(Enumerable.Repeat((byte)0x1A, size)).Take(size).ToArray();
            // The CRC covers the padded payload only, not the three header bytes.
            int crc = Crc.GetCrc16(payload, 0, size);
            // The number is cut to a byte and followed by its bitwise complement, so block 2
            // starts 0x02, 0xFD; the CRC is sent high byte first.
            return new[] { lead, (byte)number, (byte)~number }.Concat(payload).Concat(new[] { (byte)(crc >> 8), (byte)crc }).ToArray();
        }

        /// <summary>
        /// Expects the download command and the start, and answers.
        /// </summary>
        private static void StartDownload(PlayedInstrument instrument, string fileName)
        {
            Assert.Equal("DOWNLOAD," + fileName, instrument.ReadCommand());
            instrument.Send("$EXECUTING\r\n");
            // 'C' is the byte the downloader sends to ask for the first block once the instrument
            // has answered $EXECUTING; the script sends no block before reading it.
            Assert.Equal((byte)'C', instrument.ReadByte());
        }

        [Fact]
        public async Task FileDownloadsWholeThroughTheBlockLoopAfterOneResend()
        {
            var (instance, instrument) = await PlayedInstrument.ConnectFtdi(IrwinCommunicatorModel.NewInstance(), "DOWNLOAD");
            byte[] content = Enumerable.Range(0, 1100).Select(i => (byte)(i * 7)).ToArray();
            var file = new IRwinFileDetails("A.LOG,1100,1488016330");
            var reports = new Reports();

            Task playing = instrument.Play(() =>
            {
                StartDownload(instrument, "A.LOG");
                // A block behind a byte of line noise. (A block with a bad CRC is refused the same
                // way, but registers a fault, which needs WPF's dispatcher.)
                instrument.Send(new byte[] { 0x55 }.Concat(Block(STX, 1, content, 1024)).ToArray());
                // The stray byte ahead of the lead byte makes the block unreadable, so the
                // downloader answers NAK and the same block number is sent again and acknowledged.
                Assert.Equal(NAK, instrument.ReadByte());
                instrument.Send(Block(STX, 1, content, 1024));
                Assert.Equal(ACK, instrument.ReadByte());
                instrument.Send(Block(SOH, 2, content.Skip(1024), 128));
                Assert.Equal(ACK, instrument.ReadByte());
                // The end, and the two zero bytes that follow it.
                instrument.Send(EOT, 0, 0);
            });
            // The script and the download run at the same time; awaiting playing afterwards makes
            // the test wait for the script to reach its end.
            bool complete = await instance.DownloadFilesAsync(new[] { file }, Path.GetTempPath(), reports, CancellationToken.None);
            await playing;

            Assert.True(complete);
            // Reports without UpdatedFiles count as empty; the last file status reported is the
            // one checked.
            var loaded = reports.All.SelectMany(report => report.UpdatedFiles ?? new FileStatusInfo[0]).Last();
            Assert.Equal(FileStatus.STATUS_LOADED, loaded.Status);
            // The details give a size of 1100, and exactly those bytes are expected, so the
            // padding at the end of block 2 must not reach the saved stream.
            Assert.Equal(content, ((MemoryStream)loaded.FileStream).ToArray());
        }
        [Fact]
        public async Task FileListIsReadAndDeleteSendsItsCommand()
        {
            var communicator = IrwinCommunicatorModel.NewInstance();
            var (instance, instrument) = await PlayedInstrument.ConnectFtdi(communicator, "FILES");
            var files = new List<IRwinFileDetails>();
            // The handler replaces the list on each FilesChanged, so files holds the latest list
            // the communicator raised.
            communicator.FilesChanged += (sender, e) => files = e.Files.ToList();

            // LIST is answered with one line per file, comma-separated, with the name first and
            // the size second.
            Task playing = instrument.Play(() => instrument.Answer("LIST", "A.LOG,1100,1488016330", "GC1.DAT,52,1488016330"));
            await communicator.GetFilesAsync(instance);
            await playing;

            Assert.Equal(new[] { "A.LOG", "GC1.DAT" }, files.Select(file => file.FileName));
            // GC1.DAT is read as a GCLog file from its name.
            Assert.Equal(SubFileType.GCLog, files[1].SubType);
            Assert.Equal(1100, files[0].Size);
            Assert.Equal(new DateTime(2024, 5, 17, 10, 30, 20), files[0].CreationTime);

            // DELETE,A.LOG is answered with no lines, and afterwards the communicator must be back
            // in Standby.
            playing = instrument.Play(() => instrument.Answer("DELETE,A.LOG"));
            await communicator.DeleteFilesAsync(instance, files.Take(1));
            await playing;
            Assert.Equal(DeviceStatus.Standby, communicator.Status);
        }

        [Fact]
        public async Task CancelledDownloadMarksItsFilesCancelled()
        {
            var (instance, instrument) = await PlayedInstrument.ConnectFtdi(IrwinCommunicatorModel.NewInstance(), "CANCEL");
            // A.LOG is 2048 bytes, so the script sends only the first of its two blocks before
            // cancelling, and B.LOG is never started.
            var files = new[] { new IRwinFileDetails("A.LOG,2048,1488016330"), new IRwinFileDetails("B.LOG,10,1488016330") };
            var reports = new Reports();
            var cancel = new CancellationTokenSource();

            Task playing = instrument.Play(() =>
            {
                StartDownload(instrument, "A.LOG");
                instrument.Send(Block(STX, 1, new byte[1024], 1024));
                Assert.Equal(ACK, instrument.ReadByte());
                // The token is cancelled after the ACK, while the downloader waits for the next
                // block; it must then send four CAN bytes.
                cancel.Cancel();
                Assert.Equal(new[] { CAN, CAN, CAN, CAN }, new[] { instrument.ReadByte(), instrument.ReadByte(), instrument.ReadByte(), instrument.ReadByte() });
            });
            bool complete = await instance.DownloadFilesAsync(files, Path.GetTempPath(), reports, cancel.Token);
            await playing;

            Assert.False(complete);
            Assert.True(reports.All.Last().IsCancelled);
            Assert.All(reports.All.Last().UpdatedFiles, file => Assert.Equal(FileStatus.STATUS_CANCELLED, file.Status));
            // Both files, the one being loaded and the one not started, appear in the last report
            // as cancelled.
            Assert.Equal(2, reports.All.Last().UpdatedFiles.Count);
        }
        [Fact]
        public void DownloadsListShowsAFileAgainAfterItWasCleared()
        {
            var downloads = new DownloadsViewModel();
            var file = FileStatusInfo.NewInstance(new IRwinFileDetails("A.LOG,10,1488016330"));
            // Each call reports the same file to the handler the downloads list listens with.
            void Report() => downloads.DownloadFilesProgress(this, new ProgressChangedEventArgs(0, DownloadFilesProgressInfo.UpdateStatusOnly(file)));

            Report();
            Assert.True(downloads.ClearListCommand.CanExecute(null));
            downloads.ClearListCommand.Execute(null);
            Assert.Empty(downloads.Files);
            // Reported again after the list was cleared, the file comes back as one entry.
            Report();
            Assert.Single(downloads.Files);
        }

        [Fact]
        public async Task GpsSettingIsAppliedOnlyWhenTheVersionIsRead()
        {
            var communicator = IrwinCommunicatorModel.NewInstance();
            var (instance, instrument) = await PlayedInstrument.ConnectFtdi(communicator, "GPS");
            var settings = new DeviceSettingServiceViewModel(communicator, instance);
            // The semaphore counts raises of ApplyEventHandler, so each WaitAsync below waits up
            // to 5 seconds for one update to finish.
            var applied = new SemaphoreSlim(0);
            settings.ApplyEventHandler += (sender, e) => applied.Release();

            // Selecting a setting is what makes the update command executable.
            settings.SelectGpsSettingCommand.Execute(GpsSetting.SlowWalk);
            Assert.True(settings.UpdateDeviceSettingCommand.CanExecute(null));
            Task playing = instrument.Play(() =>
            {
                // The version is answered first; the SlowWalk setting then goes out as GPS,2 and
                // is answered.
                instrument.Answer("VERSION", "4.05.01");
                instrument.Answer("GPS,2");
            });
            settings.UpdateDeviceSettingCommand.Execute(null);
            Assert.True(await applied.WaitAsync(5000));
            await playing;
            Assert.Equal(DeviceSettingServiceResult.Success, settings.Result);

            // The instrument does not tell its version.
            playing = instrument.Play(() => Assert.Equal("VERSION", instrument.ReadCommand()));
            // The script reads the VERSION command and sends nothing back, so no GPS command
            // follows and the update ends as Fail.
            settings.UpdateDeviceSettingCommand.Execute(null);
            Assert.True(await applied.WaitAsync(5000));
            await playing;
            Assert.Equal(DeviceSettingServiceResult.Fail, settings.Result);
        }
    }
}

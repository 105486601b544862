using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IRwin.Model;
using IRwin.Model.FaultCollection;
using IRwin.Model.IRwinFiles;
using IRwin.Tools;

namespace IRwin.Models.IrwinCommunication
{
    /// <summary>
    /// Defines an abstract base class with all the required methods and properties defined by a <see cref="IIrwinInstance"/>, as well as common shared methods that a base class can reasonably be expected to know how to implement.
    /// </summary>
    public abstract class IrwinBaseInstance : IIrwinInstance
    {
        /// <inheritdoc />
        public abstract string Name { get; }

        /// <inheritdoc />
        public abstract bool IsConnected { get; }

        /// <inheritdoc />
        public abstract Task<bool> ConnectAsync();

        /// <inheritdoc />
        public virtual Task<bool> DownloadFilesAsync(
            IEnumerable<IRwinFileDetails> files,
            string destinationFolder,
            IProgress<DownloadFilesProgressInfo> progress,
            CancellationToken token)
        {
            return Task.Run(() =>
            {
                // Every file gets its status object before anything is sent. That way the Begin
                // report lists them all as waiting, and a later cancel can mark each one.
                var filesProgress = new Dictionary<IRwinFileDetails, FileStatusInfo>(files.Count());
                // This list is emptied by the NewInstance overload it is passed to, so each report
                // carries only the files changed since the previous one.
                ICollection<FileStatusInfo> updatedList = new List<FileStatusInfo>(5);
                bool complete = false;
                
                foreach (var file in files)
                {
                    filesProgress[file] = FileStatusInfo.NewInstance(file);
                }
                IrwinLogger.Get().Trace("Starting task download files");
                // Begin is reported before the connection check, so a listener always gets the
                // start event even when the method returns false at once.
                progress.Report(DownloadFilesProgressInfo.Begin(filesProgress.Values.ToList()));
                if (!IsConnected)
                {
                    IrwinLogger.Get().Debug("Not connected to IRWin in task download files.");
                    return complete;
                }

                if (!TryOpenStream())
                {
                    IrwinLogger.Get().Debug("Failed to open stream in task download files.");
                    // The client is closed when the stream cannot be opened. When there is no
                    // connection, the method returns without closing it.
                    CloseClient();
                    return complete;
                }

                int doneFiles = 0;
                // files is enumerated several times, so the sequence must give the same items each
                // time. It is also the dictionary key set, so duplicate entries collapse into one
                // status.
                int totalFiles = files.Count();
                int doneBytes = 0;
                // Sizes are added as int, so a combined size above int.MaxValue would overflow.
                var totalBytes = files.Select((file) => file.Size).Sum();

                foreach (var file in files)
                {
                    IrwinLogger.Get().Trace("In download file task start downloading: " + file.FileName);

                    // Start downloading the file
                    var updatedFileProgress = filesProgress[file];
                    int bytesCount = 0;
                    updatedFileProgress.StartDownload();
                    updatedList.Add(updatedFileProgress);
                    progress.Report(DownloadFilesProgressInfo.NewInstance(doneFiles, totalFiles, doneBytes, totalBytes, updatedList));
                    // A cancel that happens between files is caught here, before the next command
                    // is sent.
                    if (token.IsCancellationRequested)
                    {
                        CancelFileDownload(progress, filesProgress);
                        return complete;
                    }
                    else
                    {
                        ClearBuffers();
                        // errorCode records how far the handshake got before a step failed: 1
                        // means clearing failed, 2 the download command, 3 the executing response,
                        // and 4 sending C. It is set to 0 only once the transfer loop starts.
                        // Afterwards it is raised to 5 for a triple CAN or 6 for a read timeout.
                        // Any value above 0 marks the file as failed below.
                        int errorCode = 1;
                        // The newlines are sent before the command so the device drops any partial
                        // input. If this write fails, the else branch logs it and the file is
                        // marked failed with code 1.
                        if (TryWriteString("\n\n\n"))
                        {
                            errorCode = 2;
                            IrwinLogger.Get().Trace("Start download file command.");
                            // Start download of the file
                            if (TryWriteLine(CommUtil.ToCrcString(CommUtil.NewDownloadFileString(file.FileName))))
                            {
                                int lastPackageNr = 0;
                                errorCode = 3;
                                // Start listening for packages
                                if (IsNextLine(CommUtil.IsExecutingResponse))
                                {
                                    byte[] buffer = new byte[1028];
                                    errorCode = 4;
                                    // Send C to say receiver has started download process, will start first pack
                                    if (TryWrite(Convert.ToByte(IRwinModel.XCOMCOMMAND.C)))
                                    {
                                        errorCode = 0;
                                        // Keep reading until last pack has been sent
                                        byte package = 0;
                                        bool timedOut = false;
                                        System.IO.MemoryStream stream = new System.IO.MemoryStream();

                                        var countBytesRetries = 0;

                                        // The loop runs until an end or cancel byte is read or a
                                        // timeout occurs. The read-retry counter is reset on every
                                        // byte received, so only consecutive misses lead to a
                                        // timeout.
                                        while (package != Convert.ToByte(IRwinModel.XCOMCOMMAND.EOT) &&
                                               package != Convert.ToByte(IRwinModel.XCOMCOMMAND.CAN) && !timedOut)
                                        {
                                            if (TryReadByte(out package))
                                            {
                                                countBytesRetries = 0;
                                                int packageLength;
                                                switch (package)
                                                {
                                                    case (byte)IRwinModel.XCOMCOMMAND.STX:
                                                        packageLength = 1028;
                                                        break;
                                                    case (byte)IRwinModel.XCOMCOMMAND.SOH:
                                                        packageLength = 132;
                                                        break;
                                                    case (byte)IRwinModel.XCOMCOMMAND.EOT:
                                                        // The two bytes that follow EOT are read and thrown
                                                        // away so they are not taken as the start of the
                                                        // next file's reply. package keeps the EOT.
                                                        TryReadByte(out _); // Remove trailing 0x00
                                                        TryReadByte(out _); // Remove trailing 0x00
                                                        packageLength = 0;
                                                        break;
                                                    case (byte)IRwinModel.XCOMCOMMAND.CAN:
                                                        // A cancel only counts as a device abort (code 5)
                                                        // when three CAN bytes arrive in a row. A single CAN
                                                        // still ends the loop through the while condition,
                                                        // as package keeps it.
                                                        TryReadByte(out byte next);
                                                        if (next == Convert.ToByte(IRwinModel.XCOMCOMMAND.CAN))
                                                        {
                                                            TryReadByte(out next);
                                                            if (next == Convert.ToByte(IRwinModel.XCOMCOMMAND.CAN))
                                                            {
                                                                errorCode = 5;
                                                            }
                                                        }

                                                        packageLength = 0;
                                                        break;
                                                    default:
                                                        packageLength = 0;
                                                        break;
                                                }

                                                if (package == Convert.ToByte(IRwinModel.XCOMCOMMAND.STX) ||
                                                    package == Convert.ToByte(IRwinModel.XCOMCOMMAND.SOH))
                                                {
                                                    int offset = 0;
                                                    // The buffer is zeroed before each package, so a
                                                    // short or timed-out read cannot leave bytes from
                                                    // the previous package behind for validation.
                                                    for (int i = 0; i < 1028; i++)
                                                    {
                                                        buffer[i] = 0;
                                                    }

                                                    // timedOut is reset for each package. Here it only
                                                    // ends this inner read loop, although it also ends
                                                    // the outer loop if the retries run out.
                                                    timedOut = false;
                                                    while (offset < packageLength && !timedOut)
                                                    {
                                                        // ReadBytes may return fewer bytes than asked for.
                                                        // The offset grows until the whole package has been
                                                        // read. A negative return counts as a miss, and more
                                                        // than 3 misses in a row end the package.
                                                        var readBytesCount = ReadBytes(buffer, offset, packageLength - offset);
                                                        if (readBytesCount >= 0)
                                                        {
                                                            offset += readBytesCount;
                                                            countBytesRetries = 0;
                                                        }
                                                        else
                                                        {
                                                            countBytesRetries++;
                                                            if (countBytesRetries > 3)
                                                            {
                                                                timedOut = true;
                                                            }
                                                            Thread.Sleep(2);
                                                        }
                                                    };
                                                    if (!timedOut)
                                                    {
                                                        // lastPackageNr is passed by reference, so the validation
                                                        // can keep its count across packages of the same
                                                        // file.
                                                        if (IRwinModel.ValidateXComPackage(package, buffer, ref lastPackageNr))
                                                        {
                                                            // An ACK is still sent for a package that has no
                                                            // payload beyond its framing, so the device moves on
                                                            // without any data being written.
                                                            if (offset > 4)
                                                            {
                                                                // Only the payload is kept: the first 2 bytes and
                                                                // the last 2 bytes of each package are skipped. A
                                                                // 1028-byte package adds 1024 bytes to the stream,
                                                                // and a 132-byte package adds 128.
                                                                stream.Write(buffer, 2, packageLength - 4);
                                                                // The byte counters add the full package length,
                                                                // framing included. They can therefore run past the
                                                                // file's real size, which is why every report clamps
                                                                // them with Math.Min.
                                                                doneBytes += packageLength;
                                                                bytesCount += packageLength;
                                                                // The per-file count is clamped to BytesTotal so
                                                                // BytesPercentage never goes above 100. For example,
                                                                // a 1000-byte file that arrives in one 1028-byte
                                                                // package reports 1000, not 1028.
                                                                updatedFileProgress.BytesCount = Math.Min(bytesCount, updatedFileProgress.BytesTotal);
                                                                updatedList.Add(updatedFileProgress);
                                                                progress.Report(DownloadFilesProgressInfo.NewInstance(doneFiles, totalFiles, Math.Min(doneBytes, totalBytes), totalBytes, updatedList));
                                                            }

                                                            // Package received successfully, send ACK
                                                            TryWrite((byte)IRwinModel.XCOMCOMMAND.ACK);
                                                        }
                                                        else
                                                        {
                                                            // CRC check failed, send NAK
                                                            Thread.Sleep(100);
                                                            // The pause and the buffer clear come before the
                                                            // NACK so leftover bytes of the bad package are not
                                                            // read as the start of the resent package.
                                                            TryClearBuffers();
                                                            TryWrite((byte)IRwinModel.XCOMCOMMAND.NACK);
                                                        }
                                                    }
                                                }
                                                else if (package == (byte)IRwinModel.XCOMCOMMAND.EOT)
                                                {
                                                    // Early exit, sometimes skipping one block and jumps straight to EOT
                                                    TryClearBuffers();
                                                }
                                                else if (package == (byte)IRwinModel.XCOMCOMMAND.CAN)
                                                {
                                                    //Download was cancelled by slave
                                                    TryClearBuffers();
                                                }
                                                else
                                                {
                                                    // Any unexpected leading byte is treated as loss of
                                                    // sync. The input is cleared and a NACK asks the
                                                    // device to resend.
                                                    Thread.Sleep(100);
                                                    IrwinLogger.Get().Trace("Retry clearing stream and sending NACK");
                                                    TryClearBuffers();
                                                    TryWrite(Convert.ToByte(IRwinModel.XCOMCOMMAND.NACK));
                                                }
                                            }
                                            else
                                            {
                                                // This counter is shared with the inner package
                                                // read. Five failed single-byte reads in a row
                                                // register a missing-data fault and end the transfer
                                                // with code 6.
                                                countBytesRetries++;
                                                if (countBytesRetries > 4)
                                                {
                                                    FaultModel.RegisterFault(FaultPart.COM_DOWNLOAD_FILE, FaultType.MISSING_DATA, "Read timedout during file transfer.", file.FileName);
                                                    errorCode = 6;
                                                    timedOut = true;
                                                }
                                            }

                                            // The length check runs only once the terminating
                                            // package has been seen, so trimming never cuts a file
                                            // that is still arriving.
                                            if (package == Convert.ToByte(IRwinModel.XCOMCOMMAND.EOT))
                                            {
                                                if (stream.Length > file.Size)
                                                {
                                                    IrwinLogger.Get().Trace($"Memory stream longer then file info length, stream length: {stream.Length} info length: {file.Size}, setting size to info length.");
                                                    // The last package is padded up to full length, so
                                                    // the stream can be longer than the size the device
                                                    // listed. Cutting it back to file.Size drops that
                                                    // padding before the stream is handed to
                                                    // FinishDownload.
                                                    stream.SetLength(file.Size);
                                                }
                                                else if (stream.Length < file.Size)
                                                {
                                                    // A short stream is only logged. The file is still
                                                    // finished with whatever was received.
                                                    IrwinLogger.Get().Warn($"Memory stream shorter then file info length, stream length: {stream.Length} info length: {file.Size}");
                                                }
                                            }

                                            // Cancellation is checked after every byte or package.
                                            // The input is cleared before the four CAN bytes are
                                            // sent so the device sees the abort and stops sending.
                                            // Failed sends are only counted and logged.
                                            if (token.IsCancellationRequested)
                                            {
                                                IrwinLogger.Get().Trace("File transfer cancelled during transfer of: " +
                                                                        file.FileName);
                                                Thread.Sleep(100);
                                                TryClearBuffers();

                                                int errorCount = 0;
                                                for (int i = 0; i < 4; i++)
                                                {
                                                    errorCount += TryWrite((byte)IRwinModel.XCOMCOMMAND.CAN) ? 0 : 1;
                                                }

                                                if (errorCount > 0)
                                                {
                                                    IrwinLogger.Get().Debug($"Failed to send {errorCount} of 4 CANS to IRWin when cancelling file transfer.");
                                                }
                                                // On cancel, every file that is still waiting or
                                                // downloading is reported as cancelled, not just the
                                                // current one.
                                                CancelFileDownload(progress, filesProgress);
                                                return complete;
                                            }
                                        }
                                        // A file counts as complete only when the loop ended on
                                        // EOT. A CAN or a timeout cancels all remaining files and
                                        // returns false at once.
                                        if (package == (byte)IRwinModel.XCOMCOMMAND.EOT)
                                        {
                                            IrwinLogger.Get().Trace("Done downloading file: " + file.FileName);
                                            updatedFileProgress.BytesCount = Math.Min(bytesCount, updatedFileProgress.BytesTotal);
                                            updatedFileProgress.FinishDownload(stream);
                                            updatedList.Add(updatedFileProgress);
                                            // The completion report uses totalBytes for both
                                            // values, so the overall bar shows full as each file
                                            // finishes.
                                            progress.Report(DownloadFilesProgressInfo.NewInstance(doneFiles, totalFiles, totalBytes, totalBytes, updatedList));
                                            // complete holds the result of the last file only. It
                                            // starts false, so an empty file list, a missing
                                            // connection or a stream that cannot be opened all
                                            // return false, and a failed file sets it back.
                                            complete = true;
                                        }
                                        else
                                        {
                                            IrwinLogger.Get().Trace("Failed downloading file: " + file.FileName);
                                            CancelFileDownload(progress, filesProgress);
                                            complete = false;
                                            return complete;
                                        }

                                        doneFiles++;
                                        progress.Report(DownloadFilesProgressInfo.NewInstance(doneFiles, totalFiles, totalBytes, totalBytes));
                                        // The one-second pause gives the device time to get back
                                        // to its command prompt before the next file's newlines
                                        // and command are sent.
                                        Thread.Sleep(1000);
                                    }
                                }
                            }
                        }
                        else
                        {
                            IrwinLogger.Get().Debug("Failed to clear buffers on IRwin.");
                        }

                        // Only reached when no return happened above. A successful file leaves
                        // errorCode at 0 and skips this block.
                        if (errorCode > 0)
                        {
                            IrwinLogger.Get().Debug($"Failed to download '{file.FileName}' with error code: {errorCode}.");
                            complete = false;
                            updatedFileProgress.Fail();
                            progress.Report(DownloadFilesProgressInfo.UpdateStatusOnly(updatedFileProgress));
                        }
                    }
                }
                return complete;
            }, token);
        }

        /// <summary>
        /// Marks every file as cancelled and sends one Cancelled report. Files that are already
        /// loaded or failed keep their status, because CancelDownload only changes cancellable
        /// ones.
        /// </summary>
        private static void CancelFileDownload(IProgress<DownloadFilesProgressInfo> progress, Dictionary<IRwinFileDetails, FileStatusInfo> filesProgress)
        {
            ICollection<FileStatusInfo> updatedList = new List<FileStatusInfo>(5);
            foreach (var fileDict in filesProgress)
            {
                fileDict.Value.CancelDownload();
                updatedList.Add(fileDict.Value);
            }
            progress.Report(DownloadFilesProgressInfo.Cancelled(updatedList));
        }

        /// <inheritdoc />
        public abstract Task<bool> DisconnectAsync();

        /// <inheritdoc />
        public abstract Task<IEnumerable<IRwinFileDetails>> GetFilesAsync();

        /// <inheritdoc />
        public abstract Task<string> GetVersionAsync();

        /// <inheritdoc />
        public abstract Task<bool> SetGpsSetting(GpsSetting gpsSetting);

        /// <inheritdoc />
        public Task StartStreamAsync(bool onlyPpm, IProgress<StreamProgressInfo> progress, CancellationToken token)
        {
            return Task.Run(() =>
            {
                progress.Report(StreamProgressInfo.Begin());
                // If the start command cannot be written, the client is closed and the failure is
                // reported and recorded as a fault.
                if (!TryStartStream())
                {
                    CloseClient();
                    progress.Report(StreamProgressInfo.Fail());
                    FaultModel.RegisterFault(FaultPart.COM_STREAM, FaultType.DEVICE_NOT_RESPONDING, "Start stream failed.");
                    return;
                }

                // A missing done response closes the client and reports the failure before it is
                // recorded as a fault.
                if (!IsNextLine(CommUtil.IsDoneResponse))
                {
                    CloseClient();
                    progress.Report(StreamProgressInfo.Fail());
                    FaultModel.RegisterFault(FaultPart.COM_STREAM, FaultType.DEVICE_NOT_RESPONDING,
                        "Failed to read line from IRwin after start stream.");
                    return;
                }
                else if (!TryReadLine(out string line))
                {
                    progress.Report(StreamProgressInfo.Fail());
                    FaultModel.RegisterFault(FaultPart.COM_STREAM, FaultType.DEVICE_WRONG_MODE,
                        "Work around wrong mode when started streaming.");
                    return;
                }

                int errorCount = 0;
                while (!token.IsCancellationRequested)
                {
                    // More than 10 bad or missing lines in total end the stream with a config
                    // fault. The count is never reset by a good line.
                    if (errorCount > 10)
                    {
                        progress.Report(StreamProgressInfo.Fail());
                        FaultModel.RegisterFault(FaultPart.COM_STREAM, FaultType.DEVICE_BAD_CONFIG,
                            "Failed to parse streamed values, likely sent in a unknow format.");
                        return;
                    }
                    else if (TryReadLine(out string line))
                    {
                        double? dataCh4 = IRwinModel.ParseStreamData(line, IRwinModel.SENSORDATAOFFSET.CH4);
                        // A reading of exactly -1 is treated like a parse failure and counts as an
                        // error.
                        if (dataCh4 != null && dataCh4.Value.CompareTo(-1d) != 0)
                        {
                            IRwin_MODES mode = IRwin_MODES.IRW_ROOT;
                            // The mode is read as two hex characters at index 18. If they do not
                            // parse, the root mode is used. A line shorter than 20 characters
                            // makes Substring throw. The instrument counts its measuring modes
                            // from 0, which is mode 110 here: the unit and the text both use
                            // mode + 110.
                            if (Int32.TryParse(line.Substring(18, 2), NumberStyles.HexNumber, CultureInfo.CurrentCulture.NumberFormat, out int modeInt))
                            {
                                mode = (IRwin_MODES)modeInt;
                            }

                            bool isVolume = IRwinModel.ConvertCH4toString(
                                (double)dataCh4,
                                mode + 110,
                                0,
                                out string ch4String, onlyPpm);
                            // ConvertCH4toString also returns true for the %LEL text of the EX
                            // modes, which it gives unless only ppm is asked for.
                            bool isLel = !onlyPpm && (mode + 110 == IRwin_MODES.IRW_EX || mode + 110 == IRwin_MODES.IRW_EX_TOX);
                            double ch4 = 0;
                            // The converted text is parsed back into a number. If parsing fails,
                            // ch4 stays 0.
                            double.TryParse(ch4String, out ch4);
                            if (isLel)
                            {
                                // A %LEL text's numeric value is the reading in ppm.
                                ch4 = (double)dataCh4;
                            }
                            else if (isVolume)
                            {
                                // A vol% result is scaled to ppm for the numeric value, since 1
                                // vol% equals 10000 ppm. The display string keeps the vol% unit.
                                ch4 *= 10000;
                            }

                            ch4String += isLel ? " %LEL" : isVolume ? " vol%" : " ppm";
                            progress.Report(StreamProgressInfo.From(new NewSensorDataEventArgs(DateTime.Now, ch4, ch4String, $"{IRwinModel.ParseStreamData(line, IRwinModel.SENSORDATAOFFSET.CO2):0.0}", IRWinModes.Get(mode + 110).Text)));
                        }
                        else
                        {
                            errorCount++;
                        }
                    }
                    else
                    {
                        // A failed read reopens the stream and still counts as an error, so a
                        // device that never answers ends the loop after 11 tries. Once the stream
                        // is cancelled nothing is reopened.
                        if (!token.IsCancellationRequested) TryOpenStream();
                        errorCount++;
                    }
                }
            }, token);
        }
        /// <inheritdoc />
        public abstract Task StopStreamAsync();

        /// <inheritdoc />
        public abstract Task DeleteFilesAsync(IEnumerable<IRwinFileDetails> files);

        #region Communicating with IRwin

        /// <summary>
        /// Sends a start stream command to IRwin.
        /// </summary>
        /// <returns><b>True</b> if command was sent succesfully, otherwise <b>false</b>.</returns>
        protected abstract bool TryStartStream();

        /// <summary>
        /// Dispose of all client resources.
        /// </summary>
        protected abstract void CloseClient();

        /// <summary>
        /// Sends the given string to IRwin.
        /// </summary>
        /// <remarks>Caller has responsibility for appending '\r\n' at end of string if needed.</remarks>
        /// <param name="text">Text to send to IRwin.</param>
        /// <returns><b>True</b> if text was sent succesfully, otherwise <b>false</b>.</returns>
        protected abstract bool TryWriteString(string text);

        /// <summary>
        /// Sends a command string to IRwin.
        /// </summary>
        /// <remarks>Caller has responsibility for appending '\r\n' at end of string if needed.</remarks>
        /// <param name="commandString">Command string to send to IRwin.</param>
        /// <returns><b>True</b> if command string was sent succesfully, otherwise <b>false</b>.</returns>
        protected abstract bool TryStartCommand(string commandString);

        /// <summary>
        /// Sends the given line to IRwin.
        /// </summary>
        /// <remarks>Line can be either a command string or a regular string.</remarks>
        /// <param name="line">Line of text to send to IRwin.</param>
        /// <returns><b>True</b> if line was sent succesfully, otherwise <b>false</b>.</returns>
        protected abstract bool TryWriteLine(string line);

        /// <summary>
        /// Sends a single byte to IRwin.
        /// </summary>
        /// <param name="b">Byte to send to IRwin.</param>
        /// <returns><b>True</b> if send was successful, otherwise <b>false</b>.</returns>
        protected abstract bool TryWrite(byte b);

        /// <summary>
        /// Tries to read text from IRwin to form a line of text.
        /// </summary>
        /// <param name="line">Text received from IRwin. If <b>null</b> the method failed.</param>
        /// <returns><b>True</b> if text was received, otherwise <b>false</b>.</returns>
        protected abstract bool TryReadLine(out string line);

        /// <summary>
        /// Tries to read a single byte from IRwin.
        /// </summary>
        /// <param name="readByte">Value of received byte.</param>
        /// <returns><b>True</b> if data was received, otherwise <b>false</b>.</returns>
        protected abstract bool TryReadByte(out byte readByte);

        /// <summary>
        /// Reads a number of character byte from IRwin to a buffer.
        /// </summary>
        /// <remarks>Behaviour on partial reads are implementation defined.</remarks>
        /// <param name="buffer">Target to read data to.</param>
        /// <param name="offset">Start offset into target buffer.</param>
        /// <param name="count">Maximum number of bytes to read.</param>
        /// <returns>The number of bytes read or -1 if an error occured.</returns>
        protected abstract int ReadBytes(byte[] buffer, int offset, int count);

        /// <summary>
        /// Try to read from IRwin until line is valid format responding to fulfill a given predicate.
        /// </summary>
        /// <remarks><b>WARNING</b> use with care. Will try to wait for infinitely to read a line until returned true from predicate, timeout or by cancellation.</remarks>
        /// <param name="predicate">Predicate test for wanted line.</param>
        /// <returns><b>True</b> if wanted line was read, otherwise <b>false</b>.</returns>
        protected abstract bool IsNextLine(Predicate<string> predicate);

        /// <summary>
        /// Try and open a new communcation stream with IRwin.
        /// </summary>
        /// <returns><b>True</b> if a valid connection was established, otherwise <b>false</b>.</returns>
        protected abstract bool TryOpenStream();

        /// <summary>
        /// Clear any buffered data in communication stream with IRwin.
        /// </summary>
        protected abstract void ClearBuffers();

        /// <inheritdoc cref="ClearBuffers"/>
        /// <returns><b>True</b> if buffers were cleared, otherwise <b>false</b>.</returns>
        protected abstract bool TryClearBuffers();

        #endregion Communicating with IRwin
    }

    /// <summary>
    /// Argument container for event concerned with a change in the streaming status.
    /// </summary>
    public class StreamingStatusEventArgs : EventArgs
    {
        /// <summary>
        /// The updated status of the device.
        /// </summary>
        public DeviceStatus Status { get; }

        private StreamingStatusEventArgs(DeviceStatus status)
        {
            Status = status;
        }

        /// <summary>
        /// Create a new status args from the given status.
        /// </summary>
        /// <param name="status">The status new status.</param>
        /// <returns>A new instance of <see cref="StreamingStatusEventArgs"/></returns>
        public static StreamingStatusEventArgs From(DeviceStatus status)
        {
            return new StreamingStatusEventArgs(status);
        }
    }

    /// <summary>
    /// Progress information about the process of streaming sensor values from IRwin.
    /// </summary>
    public class StreamProgressInfo
    {
        /// <summary>
        /// Is this the beginning of a procedure of streaming sensor values from IRwin.
        /// </summary>
        public bool IsBegin => status == DeviceStatus.StartingStream;

        /// <summary>
        /// Has the procedure of streaming sensor values from IRwin failed.
        /// </summary>
        public bool IsFail => status == DeviceStatus.StoppingStream;

        /// <summary>
        /// Does the progress information contain new data.
        /// </summary>
        public bool HasData => status == DeviceStatus.Streaming;

        /// <summary>
        /// Contains the data for the update in progress.
        /// </summary>
        public NewSensorDataEventArgs Data { get; }

        private readonly DeviceStatus status;

        private StreamProgressInfo(DeviceStatus status, NewSensorDataEventArgs e = null)
        {
            this.Data = e;
            this.status = status;
        }

        /// <summary>
        /// Create a new stream progress info from a new sensor data event args.
        /// </summary>
        /// <param name="e">The sensor data event args to wrap.</param>
        /// <returns>A new instance of <see cref="StreamProgressInfo"/>.</returns>
        public static StreamProgressInfo From(NewSensorDataEventArgs e)
        {
            return new StreamProgressInfo(DeviceStatus.Streaming, e);
        }

        /// <summary>
        /// Create a new stream progress info signifying a start of a new sensor stream.
        /// </summary>
        /// <returns>A new instance of <see cref="StreamProgressInfo"/>.</returns>
        public static StreamProgressInfo Begin()
        {
            return new StreamProgressInfo(DeviceStatus.StartingStream);
        }

        /// <summary>
        /// Create a new stream progress info signifying a failure in the procedure of streaming sensor values.
        /// </summary>
        /// <returns>A new instance of <see cref="StreamProgressInfo"/>.</returns>
        public static StreamProgressInfo Fail()
        {
            return new StreamProgressInfo(DeviceStatus.StoppingStream);
        }
    }

    /// <summary>
    /// Entity containing detailed information about downloading and loading a file from IRwin.
    /// </summary>
    public class FileStatusInfo
    {
        /// <summary>
        /// Number of bytes downloaded of a given file so far.
        /// </summary>
        public int BytesCount { get; set; }

        /// <summary>
        /// Total number of bytes of the file download or upload.
        /// </summary>
        public int BytesTotal => FileDetails.Size;

        /// <summary>
        /// Percentage of bytes downloaded and loaded of the total file.
        /// </summary>
        public int BytesPercentage => (int)(100d * (1d * BytesCount / BytesTotal));

        /// <summary>
        /// Details about the file download or upload.
        /// </summary>
        public IRwinFileDetails FileDetails { get; }

        private FileStatus status;

        /// <summary>
        /// The status of the file.
        /// </summary>
        public FileStatus Status
        {
            get
            {
                return status;
            }
            private set
            {
                // Status can only move forward through the enum order. A backward or repeated step
                // is logged and ignored, which is why CancelDownload checks IsCancellable first.
                if ((int)value > (int)status)
                {
                    this.status = value;
                }
                else
                {
                    IrwinLogger.Get().Warn($"Tried to back up status progression on file, tried to go from: {status} to: {value} on file {FileDetails.FileName}");
                }
            }
        }

        /// <summary>
        /// The actual file content bytes received from IRwin.
        /// </summary>
        public Stream FileStream { get; private set; }

        private FileStatusInfo(IRwinFileDetails file, FileStatus status)
        {
            FileDetails = file;
            // Goes through the forward-only setter. This works because the field starts at the
            // enum's default value.
            Status = status;
        }

        /// <summary>
        /// Create a new status info for the given file, default status is <see cref="FileStatus.STATUS_WAITING"/>.
        /// </summary>
        /// <param name="file">A <see cref="IRwinFileDetails"/> file.</param>
        /// <returns>A new instance of <see cref="FileStatusInfo"/>.</returns>
        public static FileStatusInfo NewInstance(IRwinFileDetails file)
        {
            return new FileStatusInfo(file, FileStatus.STATUS_WAITING);
        }

        /// <summary>
        /// Create a new status info for the given file, with status set to <see cref="FileStatus.STATUS_DOWNLOADING"/>.
        /// </summary>
        /// <param name="file">A <see cref="IRwinFileDetails"/> file.</param>
        /// <returns>A new instance of <see cref="FileStatusInfo"/>.</returns>
        public static FileStatusInfo StartDownload(IRwinFileDetails file)
        {
            return new FileStatusInfo(file, FileStatus.STATUS_DOWNLOADING);
        }

        /// <summary>
        /// Sets the status of the file to <see cref="FileStatus.STATUS_DOWNLOADING"/>.
        /// </summary>
        public void StartDownload()
        {
            Status = FileStatus.STATUS_DOWNLOADING;
            BytesCount = 0;
        }

        /// <summary>
        /// Sets the status of the file to <see cref="FileStatus.STATUS_LOADING"/>.
        /// </summary>
        public void StartLoad()
        {
            Status = FileStatus.STATUS_LOADING;
            BytesCount = 0;
        }

        /// <summary>
        /// Sets the status of the file to <see cref="FileStatus.STATUS_LOADED"/> and provide the downloaded file stream content.
        /// </summary>
        /// <param name="content">The unprocessed file stream received from IRwin.</param>
        public void FinishDownload(Stream content)
        {
            Status = FileStatus.STATUS_LOADED;
            FileStream = content;
        }

        /// <summary>
        /// Sets the status of the file to <see cref="FileStatus.STATUS_CANCELLED"/>.
        /// </summary>
        public void CancelDownload()
        {
            if (IsCancellable())
            {
                Status = FileStatus.STATUS_CANCELLED;
            }
        }

        /// <summary>
        /// Sets the status of the file to <see cref="FileStatus.STATUS_FAILED"/>.
        /// </summary>
        public void Fail()
        {
            this.Status = FileStatus.STATUS_FAILED;
        }

        /// <summary>
        /// Sets the status of the file to <see cref="FileStatus.STATUS_PARSING"/>.
        /// </summary>
        public void StartParsing()
        {
            Status = FileStatus.STATUS_PARSING;
        }

        /// <summary>
        /// Sets the status of the file to <see cref="FileStatus.STATUS_GENERATING_PDF"/>.
        /// </summary>
        public void StartGeneratingPDF()
        {
            Status = FileStatus.STATUS_GENERATING_PDF;
        }
        /// <summary>
        /// Sets the status of the file to <see cref="FileStatus.STATUS_DONE"/>.
        /// </summary>
        public void Completed()
        {
            Status = FileStatus.STATUS_DONE;
        }

        /// <summary>
        /// Check if the download or upload process of the file is cancellable.
        /// </summary>
        /// <returns><b>True</b> if the process can be cancelled, otherwise <b>false</b>.</returns>
        public bool IsCancellable()
        {
            return Status == FileStatus.STATUS_DOWNLOADING || Status == FileStatus.STATUS_WAITING;
        }
    }

    /// <summary>
    /// Progression details on the current status of result files download or load.
    /// </summary>
    public class DownloadFilesProgressInfo
    {
        /// <summary>
        /// The collection of files with updated status since last progression report.
        /// </summary>
        public ICollection<FileStatusInfo> UpdatedFiles { get; }

        /// <summary>
        /// The number of files processed so far.
        /// </summary>
        public int FilesCount { get; }

        /// <summary>
        /// The total number of files processed so far.
        /// </summary>
        public int FilesTotal { get; }

        /// <summary>
        /// Number of bytes downloaded of a given file so far.
        /// </summary>
        public int BytesCount { get; }

        /// <summary>
        /// Total number of bytes of downloaded or load files so far.
        /// </summary>
        public int BytesTotal { get; }

        /// <summary>
        /// Percentage of bytes downloaded and loaded of the total file.
        /// </summary>
        public int BytesPercentage => (int)(100d * (1d * BytesCount / BytesTotal));

        /// <summary>
        /// Is this the beginning of a file download or load process.
        /// </summary>
        public bool IsBegin { get; }

        /// <summary>
        /// Is this a status update only with no new bytes to process.
        /// </summary>
        public bool IsStatusOnly { get; }

        /// <summary>
        /// Has the file download or load process been cancelled.
        /// </summary>
        public bool IsCancelled { get; }

        /// <summary>
        /// In a file load progression, this stores the state after the latest file loaded.
        /// </summary>
        public IRwinFile LatestFile { get; }

        private DownloadFilesProgressInfo(
            int filesCount,
            int filesTotal,
            int bytesCount,
            int bytesTotal,
            bool isBegin,
            bool isCancelled)
        {
            FilesCount = filesCount;
            FilesTotal = filesTotal;
            BytesCount = bytesCount;
            BytesTotal = bytesTotal;
            IsBegin = isBegin;
            IsCancelled = isCancelled;
        }

        /// <summary>
        /// A status-only report leaves the counts at 0, so BytesPercentage should not be read from
        /// it.
        /// </summary>
        private DownloadFilesProgressInfo(ICollection<FileStatusInfo> updatedFiles)
        {
            UpdatedFiles = updatedFiles;
            IsStatusOnly = true;
        }

        private DownloadFilesProgressInfo(ICollection<FileStatusInfo> updatedFiles, IRwinFile latestFile) : this(updatedFiles)
        {
            LatestFile = latestFile;
        }

        private DownloadFilesProgressInfo(
            int filesCount,
            int filesTotal,
            int bytesCount,
            int bytesTotal,
            bool isBegin,
            bool isCancelled,
            IRwinFile latestFile) : this(filesCount, filesTotal, bytesCount, bytesTotal, isBegin, isCancelled)
        {
            LatestFile = latestFile;
        }

        private DownloadFilesProgressInfo(
           int filesCount,
           int filesTotal,
           int bytesCount,
           int bytesTotal,
           bool isBegin,
           bool isCancelled,
           ICollection<FileStatusInfo> updatedFiles) : this(filesCount, filesTotal, bytesCount, bytesTotal, isBegin, isCancelled)
        {
            UpdatedFiles = updatedFiles;
        }

        /// <summary>
        /// Create a new new file download or load progress info progression.
        /// </summary>
        /// <param name="filesCount">The total number of files processed so far.</param>
        /// <param name="filesTotal">The total number of files processed so far.</param>
        /// <param name="bytesCount">The total number of bytes downloaded or loaded so far.</param>
        /// <param name="bytesTotal">The total number of bytes downloaded or loaded so far.</param>
        /// <returns>A new instance of <see cref="DownloadFilesProgressInfo"/>.</returns>
        public static DownloadFilesProgressInfo NewInstance(int filesCount, int filesTotal, int bytesCount, int bytesTotal)
        {
            return new DownloadFilesProgressInfo(filesCount, filesTotal, bytesCount, bytesTotal, false, false);
        }

        /// <summary>
        /// Create a new new file load progress info progression.
        /// </summary>
        /// <param name="filesCount">The total number of files processed so far.</param>
        /// <param name="filesTotal">The total number of files processed so far.</param>
        /// <param name="bytesCount">The total number of bytes downloaded or loaded so far.</param>
        /// <param name="bytesTotal">The total number of bytes downloaded or loaded so far.</param>
        /// <param name="latestFile">The latest loaded file.</param>
        /// <returns>A new instance of <see cref="DownloadFilesProgressInfo"/>.</returns>
        public static DownloadFilesProgressInfo NewInstance(int filesCount, int filesTotal, int bytesCount, int bytesTotal, IRwinFile latestFile)
        {
            return new DownloadFilesProgressInfo(filesCount, filesTotal, bytesCount, bytesTotal, false, false, latestFile);
        }

        /// <summary>
        /// Create a new new file download progress info progression.
        /// </summary>
        /// <param name="filesCount">The total number of files processed so far.</param>
        /// <param name="filesTotal">The total number of files processed so far.</param>
        /// <param name="bytesCount">The total number of bytes downloaded or loaded so far.</param>
        /// <param name="bytesTotal">The total number of bytes downloaded or loaded so far.</param>
        /// <param name="updatedFiles">The collection of files with updated status since last progression report.</param>
        /// <returns>A new instance of <see cref="DownloadFilesProgressInfo"/>.</returns>
        public static DownloadFilesProgressInfo NewInstance(int filesCount, int filesTotal, int bytesCount, int bytesTotal, ICollection<FileStatusInfo> updatedFiles)
        {
            // The reported list is a copy, and the caller's list is then emptied. A progress
            // handler running later still sees the files from this report even after the caller
            // adds new ones.
            ICollection<FileStatusInfo> fileInfoList = new List<FileStatusInfo>(updatedFiles);
            updatedFiles.Clear();
            return new DownloadFilesProgressInfo(filesCount, filesTotal, bytesCount, bytesTotal, false, false, fileInfoList);
        }

        /// <summary>
        /// Create a new file download progress info with status set to beginning.
        /// </summary>
        /// <returns>A new instance of <see cref="DownloadFilesProgressInfo"/>.</returns>
        public static DownloadFilesProgressInfo Begin()
        {
            // Every count is 0, so BytesPercentage divides zero by zero here.
            return new DownloadFilesProgressInfo(0, 0, 0, 0, true, false);
        }

        /// <summary>
        /// Create a new file download progress info with status set to beginning.
        /// </summary>
        /// <param name="updatedFiles">The collection of files with updated status since last progression report.</param>
        /// <returns>A new instance of <see cref="DownloadFilesProgressInfo"/>.</returns>
        public static DownloadFilesProgressInfo Begin(ICollection<FileStatusInfo> updatedFiles)
        {
            return new DownloadFilesProgressInfo(0, 0, 0, 0, true, false, updatedFiles);
        }

        /// <summary>
        /// Create a new file load or download progress info with status set to cancelled.
        /// </summary>
        /// <returns>A new instance of <see cref="DownloadFilesProgressInfo"/>.</returns>
        public static DownloadFilesProgressInfo Cancelled()
        {
            // Every count is 1, so BytesPercentage works out to 100 instead of dividing by zero.
            return new DownloadFilesProgressInfo(1, 1, 1, 1, false, true);
        }

        /// <summary>
        /// Create a new file load or download progress info with status set to cancelled.
        /// </summary>
        /// <returns>A new instance of <see cref="DownloadFilesProgressInfo"/>.</returns>
        public static DownloadFilesProgressInfo Cancelled(ICollection<FileStatusInfo> updatedFiles)
        {
            return new DownloadFilesProgressInfo(1, 1, 1, 1, false, true, updatedFiles);
        }

        /// <summary>
        /// Create a status update file load or download progress info containing information about the given updated file.
        /// </summary>
        /// <param name="updatedFile">The update detailed status info about a file download or load.</param>
        /// <returns>A new instance of <see cref="DownloadFilesProgressInfo"/>.</returns>
        public static DownloadFilesProgressInfo UpdateStatusOnly(FileStatusInfo updatedFile)
        {
            return new DownloadFilesProgressInfo(new List<FileStatusInfo>{ updatedFile });
        }
        public static DownloadFilesProgressInfo UpdateStatusAndFile(FileStatusInfo updatedFile, IRwinFile latestFile)
        {
            return new DownloadFilesProgressInfo(new List<FileStatusInfo> { updatedFile }, latestFile);
        }
    }

    /// <summary>
    /// And event container class for all events with args holding a list of <see cref="IIrwinInstance"/>.
    /// </summary>
    public class IIRwinInstanceEventArgs : EventArgs
    {
        /// <summary>
        /// A collection of <see cref="IIrwinInstance"/>.
        /// </summary>
        public IEnumerable<IIrwinInstance> Instances { get; }

        private IIRwinInstanceEventArgs()
        {
            this.Instances = new List<IIrwinInstance>().AsReadOnly();
        }

        private IIRwinInstanceEventArgs(IEnumerable<IIrwinInstance> instances)
        {
            ValidationUtil.RequireNonNull(instances);
            this.Instances = instances;
        }

        /// <summary>
        /// One shared empty instance is reused for every empty collection.
        /// </summary>
        private static IIRwinInstanceEventArgs EmptyArgs { get; } = new IIRwinInstanceEventArgs();

        /// <summary>
        /// Creates a new instance of <see cref="IIRwinInstanceEventArgs"/> from an existing collection of <see cref="IIrwinInstance"/>.
        /// </summary>
        /// <param name="instances">A collection of <see cref="IIrwinInstance"/>.</param>
        /// <returns>A new instance of <see cref="IIRwinInstanceEventArgs"/>.</returns>
        public static IIRwinInstanceEventArgs From(IEnumerable<IIrwinInstance> instances)
        {
            ValidationUtil.RequireNonNull(instances);
            
            // From also accepts an empty collection, so it returns the shared empty instance
            // instead of building a new one.
            if (!instances.Any())
            {
                return EmptyArgs;
            }

            return new IIRwinInstanceEventArgs(instances);
        }
    }

    /// <summary>
    /// An event container class for all events with args holding a list of <see cref="IRwinFileDetails"/>.
    /// </summary>
    public class FilesEventArgs : EventArgs
    {
        /// <summary>
        /// A collection of files.
        /// </summary>
        public IEnumerable<IRwinFileDetails> Files { get; }

        /// <summary>
        /// Enumeration over all possible list sources where files can by listed from.
        /// </summary>
        public FileListSource Source { get; }

        /// <summary>
        /// When the list source is <see cref="FileListSource.LocalDirectory"/> or <see cref="FileListSource.LocalCompressedFolder"/> this will be the path to the corresponding local source folder.
        /// </summary>
        public string SourcePath { get; }

        private FilesEventArgs(IEnumerable<IRwinFileDetails> files, FileListSource source, string sourcePath)
        {
            this.Files = files;
            this.Source = source;
            this.SourcePath = sourcePath;
        }

        /// <summary>
        /// Create a new <see cref="FilesEventArgs"/> from a collection of files from a connected IRwin.
        /// </summary>
        /// <param name="files">The collection of files.</param>
        /// <returns>A new instance of <see cref="FilesEventArgs"/>.</returns>
        public static FilesEventArgs FromIRwin(IEnumerable<IRwinFileDetails> files)
        {
            return new FilesEventArgs(ValidationUtil.RequireNonNull(files), FileListSource.ConnectedIRwin, null);
        }

        /// <summary>
        /// Create a new <see cref="FilesEventArgs"/> from a collection of files from a directory.
        /// </summary>
        /// <param name="files">The collection of files.</param>
        /// <param name="sourcePath">The source path to the directory.</param>
        /// <returns>A new instance of <see cref="FilesEventArgs"/>.</returns>
        public static FilesEventArgs FromDirectory(IEnumerable<IRwinFileDetails> files, string sourcePath)
        {
            return new FilesEventArgs(ValidationUtil.RequireNonNull(files), FileListSource.LocalDirectory, sourcePath);
        }

        /// <summary>
        /// Create a new <see cref="FilesEventArgs"/> from a collection of files from a compressed folder.
        /// </summary>
        /// <param name="files">The collection of files.</param>
        /// <param name="sourcePath">The source path to the compressed folder.</param>
        /// <returns>A new instance of <see cref="FilesEventArgs"/>.</returns>
        public static FilesEventArgs FromCompressedFolder(IEnumerable<IRwinFileDetails> files, string sourcePath)
        {
            return new FilesEventArgs(ValidationUtil.RequireNonNull(files), FileListSource.LocalCompressedFolder, sourcePath);
        }
    }
}

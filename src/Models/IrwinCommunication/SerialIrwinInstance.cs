using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IRwin.Model;
using IRwin.Tools;

namespace IRwin.Models.IrwinCommunication
{
    /// <summary>
    /// The commands and lines an instrument understands over any serial link (FTDI USB, Bluetooth
    /// serial port); a link class adds opening, closing, reading and writing bytes.
    /// </summary>
    public abstract class SerialIrwinInstance : IrwinBaseInstance
    {
        /// <summary>
        /// Sends the bytes to IRwin.
        /// </summary>
        /// <returns><b>True</b> if all of them were sent, otherwise <b>false</b>.</returns>
        protected abstract bool TryWrite(byte[] bytes);

        /// <inheritdoc />
        public override Task<bool> ConnectAsync() => Task.Run(() => TryOpenStream());

        /// <inheritdoc />
        public override Task<bool> DisconnectAsync()
        {
            return Task.Run(() =>
            {
                CloseClient();
                return !IsConnected;
            });
        }

        /// <inheritdoc />
        public override Task<IEnumerable<IRwinFileDetails>> GetFilesAsync()
        {
            return Task.Run(() => (RunCommand(CommUtil.ListFilesCommand) ?? new List<string>())
                .Select(line => new IRwinFileDetails(line))
                .ToList()
                .AsEnumerable());
        }

        /// <summary>
        /// An empty string when the instrument does not answer.
        /// </summary>
        public override Task<string> GetVersionAsync()
        {
            return Task.Run(() => RunCommand(CommUtil.VersionCommand)?.FirstOrDefault() ?? string.Empty);
        }

        /// <inheritdoc />
        public override Task<bool> SetGpsSetting(GpsSetting gpsSetting)
        {
            return Task.Run(() => RunCommand(CommUtil.NewGpsSettingString(gpsSetting)) != null);
        }

        /// <summary>
        /// Readings still on their way are passed over until the instrument confirms the stop.
        /// </summary>
        public override Task StopStreamAsync()
        {
            return Task.Run(() => TryStartCommand(CommUtil.StopStreamCommand) && IsNextLine(CommUtil.IsDoneResponse));
        }

        /// <inheritdoc />
        public override Task DeleteFilesAsync(IEnumerable<IRwinFileDetails> files)
        {
            return Task.Run(() =>
            {
                foreach (var file in files)
                {
                    RunCommand(CommUtil.NewDeleteFileString(file.FileName));
                }
            });
        }

        /// <summary>
        /// Sends a command and reads the lines of its answer up to the done line.
        /// </summary>
        /// <returns>The answer's lines, or <b>null</b> if the command could not be sent or the answer did not end.</returns>
        private List<string> RunCommand(string command)
        {
            ClearBuffers();
            if (!TryStartCommand(command)) return null;

            var answer = new List<string>();
            while (TryReadLine(out string line))
            {
                if (CommUtil.IsDoneResponse(line)) return answer;
                answer.Add(line);
            }
            return null;
        }

        /// <inheritdoc />
        protected override bool TryStartStream() => TryStartCommand(CommUtil.StartStreamCommand);

        /// <inheritdoc />
        protected override bool TryStartCommand(string commandString) => TryWriteLine(CommUtil.ToCrcString(commandString));

        /// <inheritdoc />
        protected override bool TryWriteLine(string line) => TryWriteString(line + "\r\n");

        /// <inheritdoc />
        protected override bool TryWriteString(string text) => TryWrite(Encoding.ASCII.GetBytes(text));

        /// <inheritdoc />
        protected override bool TryWrite(byte b) => TryWrite(new[] { b });

        /// <summary>
        /// Reads up to a line feed; carriage returns are dropped.
        /// </summary>
        protected override bool TryReadLine(out string line)
        {
            var text = new StringBuilder();
            while (TryReadByte(out byte readByte))
            {
                if (readByte == '\n')
                {
                    line = text.ToString();
                    return true;
                }
                if (readByte != '\r') text.Append((char)readByte);
            }
            line = null;
            return false;
        }

        /// <inheritdoc />
        protected override bool TryReadByte(out byte readByte)
        {
            byte[] buffer = new byte[1];
            bool read = ReadBytes(buffer, 0, 1) == 1;
            readByte = buffer[0];
            return read;
        }

        /// <summary>
        /// Lines that do not fulfil the predicate are passed over; a line that does not come in
        /// time ends the wait.
        /// </summary>
        protected override bool IsNextLine(Predicate<string> predicate)
        {
            while (TryReadLine(out string line))
            {
                if (predicate(line)) return true;
            }
            return false;
        }

        /// <inheritdoc />
        protected override void ClearBuffers() => TryClearBuffers();
    }
}

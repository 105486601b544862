using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FTD2XX_NET;
using IRwin.Models.IrwinCommunication;
using IRwin.Tools;
using Xunit;

namespace IRwin.Tests
{
    /// <summary>
    /// One end of an in-memory duplex link: what one end writes, the other reads. A read waits for
    /// data up to ReadTimeout and then throws IOException, as a socket's stream does.
    /// </summary>
    internal sealed class PipeEnd : Stream
    {
        private readonly Queue<byte> inbox = new Queue<byte>();
        private PipeEnd peer;

        public static (PipeEnd, PipeEnd) Pair()
        {
            var one = new PipeEnd();
            var other = new PipeEnd { peer = one };
            one.peer = other;
            return (one, other);
        }

        public override bool CanTimeout => true;
        public override int ReadTimeout { get; set; } = Timeout.Infinite;

        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (inbox)
            {
                while (inbox.Count == 0)
                {
                    if (!Monitor.Wait(inbox, ReadTimeout)) throw new IOException("Read timed out.");
                }
                int read = 0;
                while (read < count && inbox.Count > 0) buffer[offset + read++] = inbox.Dequeue();
                return read;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (peer.inbox)
            {
                for (int i = 0; i < count; i++) peer.inbox.Enqueue(buffer[offset + i]);
                Monitor.PulseAll(peer.inbox);
            }
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }

    /// <summary>
    /// The instrument's end of a link, played by a test: it reads what the program sends and
    /// answers as the instrument does.
    /// </summary>
    internal sealed class PlayedInstrument
    {
        private readonly PipeEnd end;

        /// <summary>
        /// The program's end, to attach to a driver stand-in.
        /// </summary>
        public Stream Link { get; }

        public PlayedInstrument()
        {
            Crc.Crc16_init(Crc.Crc16Mode.CcittKermit);
            var (link, end) = PipeEnd.Pair();
            Link = link;
            this.end = end;
            end.ReadTimeout = 10000;
        }

        /// <summary>
        /// Plugs in an FT232R instrument and finds and connects it through the communicator; the
        /// instrument answers the version both times it is asked.
        /// </summary>
        public static async Task<(IIrwinInstance, PlayedInstrument)> ConnectFtdi(IrwinCommunicatorModel communicator, string serialNumber, string version = "4.05.01")
        {
            var instrument = new PlayedInstrument();
            FTDI.AttachDevice(new FTDI.FT_DEVICE_INFO_NODE { Type = FTDI.FT_DEVICE.FT_DEVICE_232R, SerialNumber = serialNumber, Description = "IRwin" }, instrument.Link);
            var found = new List<IIrwinInstance>();
            communicator.InstancesChanged += (sender, e) => found = e.Instances.ToList();
            await communicator.DiscoverAsync(FtdiDiscoveryManager.NewInstance());
            var instance = found.Single(i => i.Name == "IRwin " + serialNumber);

            var answer = instrument.Play(() => instrument.AnswerVersionTwice(version));
            await communicator.ConnectAsync(instance);
            await answer;
            return (instance, instrument);
        }

        /// <summary>
        /// Runs the instrument's part on a thread of its own, so that it answers in time however
        /// busy the thread pool is.
        /// </summary>
        public Task Play(Action part) => Task.Factory.StartNew(part, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);

        /// <summary>
        /// Reads the next command, passing over blank lines, and checks its frame "$msg,*CRC".
        /// </summary>
        public string ReadCommand()
        {
            string line;
            while ((line = ReadLine()) == string.Empty) { }
            int star = line.LastIndexOf(",*", StringComparison.Ordinal);
            Assert.StartsWith("$", line);
            string msg = line.Substring(1, star - 1);
            Assert.Equal(Crc.GetCrc16(msg).ToString("X4"), line.Substring(star + 2));
            return msg;
        }

        /// <summary>
        /// Expects the command and answers with the lines and a done line.
        /// </summary>
        public void Answer(string command, params string[] lines)
        {
            Assert.Equal(command, ReadCommand());
            Send(string.Concat(lines.Select(line => line + "\r\n")) + "$DONE\r\n");
        }

        /// <summary>
        /// Connecting reads the version, and then again to check it.
        /// </summary>
        public void AnswerVersionTwice(string version)
        {
            Answer("VERSION", version);
            Answer("VERSION", version);
        }

        public string ReadLine()
        {
            var line = new StringBuilder();
            for (byte b = ReadByte(); b != '\n'; b = ReadByte())
            {
                if (b != '\r') line.Append((char)b);
            }
            return line.ToString();
        }

        public byte ReadByte()
        {
            byte[] buffer = new byte[1];
            end.Read(buffer, 0, 1);
            return buffer[0];
        }

        public void Send(string text) => Send(Encoding.ASCII.GetBytes(text));

        public void Send(params byte[] bytes) => end.Write(bytes, 0, bytes.Length);
    }
}

using System.IO;
using System.Net.Sockets;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using IRwin.Tools;

namespace IRwin.Models.IrwinCommunication
{
    /// <summary>
    /// A paired instrument reached over the Bluetooth serial port profile.
    /// </summary>
    public sealed class BluetoothIrwinInstance : SerialIrwinInstance
    {
        /// <summary>
        /// Milliseconds a read may wait for the instrument.
        /// </summary>
        private const int ReadTimeout = 500;

        private readonly BluetoothDeviceInfo device;
        private BluetoothClient client;
        private Stream stream;

        private BluetoothIrwinInstance(BluetoothDeviceInfo device)
        {
            this.device = device;
        }

        public static BluetoothIrwinInstance NewInstance(BluetoothDeviceInfo device)
        {
            return new BluetoothIrwinInstance(device.RequireNonNull());
        }

        /// <inheritdoc />
        public override string Name => device.DeviceName;

        /// <inheritdoc />
        public override bool IsConnected => client != null && client.Connected;

        /// <summary>
        /// A live connection is kept; otherwise the instrument's serial port is connected again.
        /// </summary>
        protected override bool TryOpenStream()
        {
            if (IsConnected) return true;

            try
            {
                client = new BluetoothClient();
                client.Connect(device.DeviceAddress, BluetoothService.SerialPort);
                stream = client.GetStream();
                stream.ReadTimeout = ReadTimeout;
                return true;
            }
            catch (SocketException e)
            {
                IrwinLogger.Get().Debug($"Failed to connect to '{Name}': {e.Message}");
                return false;
            }
        }

        /// <inheritdoc />
        protected override void CloseClient() => client?.Close();

        /// <inheritdoc />
        protected override bool TryWrite(byte[] bytes)
        {
            try
            {
                stream.Write(bytes, 0, bytes.Length);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns what came within the read timeout, or -1 when nothing came.
        /// </summary>
        protected override int ReadBytes(byte[] buffer, int offset, int count)
        {
            try
            {
                int readCount = stream.Read(buffer, offset, count);
                return readCount > 0 ? readCount : -1;
            }
            catch (IOException)
            {
                return -1;
            }
        }

        /// <summary>
        /// Reads away what has come until nothing more comes within a millisecond.
        /// </summary>
        protected override bool TryClearBuffers()
        {
            byte[] buffer = new byte[256];
            stream.ReadTimeout = 1;
            try
            {
                while (stream.Read(buffer, 0, buffer.Length) > 0) { }
            }
            catch (IOException)
            {
                // Nothing more has come.
            }
            finally
            {
                stream.ReadTimeout = ReadTimeout;
            }
            return true;
        }
    }
}

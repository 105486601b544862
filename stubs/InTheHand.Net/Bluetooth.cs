// Stand-in for the 32feet Bluetooth library (InTheHand.Net), written for this project because no
// registry here serves it: only the members the program calls. It rebuilds no device: it finds
// none unless a test attaches one, given as a byte stream whose other end the test plays.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using InTheHand.Net.Bluetooth;

namespace InTheHand.Net
{
    public sealed class BluetoothAddress
    {
        private readonly long address;

        public BluetoothAddress(long address)
        {
            this.address = address;
        }

        public long ToInt64() => address;
    }
}

namespace InTheHand.Net.Bluetooth
{
    /// <summary>
    /// Device classes as the class-of-device field carries them: the major class in bits 8 to 12,
    /// the minor class in bits 2 to 7.
    /// </summary>
    public enum DeviceClass
    {
        Computer = 0x100,
        PdaComputer = 0x114
    }

    public sealed class ClassOfDevice
    {
        private readonly uint cod;

        public ClassOfDevice(uint cod)
        {
            this.cod = cod;
        }

        public DeviceClass Device => (DeviceClass)(cod & 0x1FFC);

        public DeviceClass MajorDevice => (DeviceClass)(cod & 0x1F00);
    }

    public static class BluetoothService
    {
        /// <summary>
        /// The serial port profile's service class.
        /// </summary>
        public static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");
    }
}

namespace InTheHand.Net.Sockets
{
    public class BluetoothDeviceInfo
    {
        public BluetoothDeviceInfo(BluetoothAddress address, string deviceName, ClassOfDevice classOfDevice, bool authenticated)
        {
            DeviceAddress = address;
            DeviceName = deviceName;
            ClassOfDevice = classOfDevice;
            Authenticated = authenticated;
        }

        public BluetoothAddress DeviceAddress { get; }

        public string DeviceName { get; }

        public ClassOfDevice ClassOfDevice { get; }

        /// <summary>
        /// Whether the device is paired with this computer.
        /// </summary>
        public bool Authenticated { get; }
    }

    public class BluetoothClient : IDisposable
    {
        private static readonly List<KeyValuePair<BluetoothDeviceInfo, Stream>> attached = new List<KeyValuePair<BluetoothDeviceInfo, Stream>>();

        /// <summary>
        /// The connected device's byte stream; null while not connected.
        /// </summary>
        private Stream link;

        /// <summary>
        /// Makes a device known to this computer and in range: from now on it is found and can be
        /// connected to on its serial port, and what the program writes to it goes into link.
        /// </summary>
        public static void AttachDevice(BluetoothDeviceInfo device, Stream link)
        {
            lock (attached) attached.Add(new KeyValuePair<BluetoothDeviceInfo, Stream>(device, link));
        }

        public bool Connected => link != null;

        /// <summary>
        /// Every attached device is known to this computer, so all of them count as remembered,
        /// the paired ones as authenticated too, and none as unknown.
        /// </summary>
        public BluetoothDeviceInfo[] DiscoverDevices(int maxDevices, bool authenticated, bool remembered, bool unknown, bool discoverableOnly)
        {
            lock (attached)
            {
                return attached.Select(device => device.Key)
                    .Where(device => remembered || (authenticated && device.Authenticated))
                    .Take(maxDevices)
                    .ToArray();
            }
        }

        public void Connect(BluetoothAddress address, Guid service)
        {
            lock (attached)
            {
                link = attached.Where(device => device.Key.DeviceAddress.ToInt64() == address.ToInt64() && service == BluetoothService.SerialPort)
                    .Select(device => device.Value)
                    .FirstOrDefault();
            }
            if (link == null) throw new SocketException((int)SocketError.HostNotFound);
        }

        public Stream GetStream()
        {
            if (link == null) throw new InvalidOperationException("Not connected.");
            return link;
        }

        public void Close()
        {
            link = null;
        }

        public void Dispose() => Close();
    }
}

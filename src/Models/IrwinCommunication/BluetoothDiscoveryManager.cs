using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;

namespace IRwin.Models.IrwinCommunication {
    /// <summary>
    /// Finds paired handheld units among the Bluetooth devices known to this computer.
    /// </summary>
    public sealed class BluetoothDiscoveryManager : IDiscoveryManager {

        /// <summary>
        /// Instances are created only through NewInstance.
        /// </summary>
        private BluetoothDiscoveryManager() { }

        public static BluetoothDiscoveryManager NewInstance() {
            return new BluetoothDiscoveryManager();
        }

        /// <summary>
        /// Passed to the discovery call as its discoverableOnly argument.
        /// </summary>
        public bool DiscoverableOnly { get; set; }

        /// <summary>
        /// Discovery blocks, so it runs on a pool thread to keep the UI responsive.
        /// </summary>
        public Task<IEnumerable<IIrwinInstance>> DiscoverInstancesAsync() {
            return Task.Run<IEnumerable<IIrwinInstance>>(() => {
                try {
                    // Returns at most 200 devices and never devices that are not yet known to this
                    // computer.
                    using var client = new BluetoothClient();
                    return client.DiscoverDevices(
                            maxDevices: 200,
                            authenticated: true,
                            remembered: true,
                            unknown: false,
                            discoverableOnly: DiscoverableOnly
                        )
                        // Only palm-size/PDA class devices. Could also be better checked via SDP instead.
                        .Where(device => device.ClassOfDevice.Device == DeviceClass.PdaComputer)
                        // Only computer class devices.
                        .Where(device => device.ClassOfDevice.MajorDevice == DeviceClass.Computer)
                        // Only paired devices. It could also be better tested via SDP instead.
                        .Where(device => device.Authenticated)
                        // "Convert" the desired BluetoothDeviceInfo to IrwinInstance.
                        .Select(BluetoothIrwinInstance.NewInstance);
                } catch (NotSupportedException e) {
                    // The failure is logged and an empty sequence is returned, so callers see no
                    // devices instead of a faulted task.
                    IrwinLogger.Get().Fatal(e.Message);
                    // IMPORTANT: Return particular empty but not null list due to return type.
                    return new List<IIrwinInstance>();
                }
            });
        }
    }
}

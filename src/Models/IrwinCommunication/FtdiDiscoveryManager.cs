/*
 * Finds attached FTDI devices of the 232R type and wraps each one as an instance. The driver
 * queries run on a thread-pool task. A driver error or a device count of zero yields an empty
 * sequence, not an exception.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using FTD2XX_NET;

namespace IRwin.Models.IrwinCommunication
{
    /// <summary>
    /// Discovery manager using FTDI components.
    /// </summary>
    public sealed class FtdiDiscoveryManager : IDiscoveryManager
    {
        private FtdiDiscoveryManager()
        {
        }

        /// <summary>
        /// Build a new instance of the FtdiDiscoveryManager class.
        /// </summary>
        /// <returns></returns>
        public static FtdiDiscoveryManager NewInstance()
        {
            return new FtdiDiscoveryManager();
        }

        /// <inheritdoc />
        public Task<IEnumerable<IIrwinInstance>> DiscoverInstancesAsync()
        {
            return Task.Run(() =>
            {
                FTDI ftdi = new FTDI();
                uint deviceCount = 0;

                // The count call fills deviceCount by reference; the array below is then sized
                // from it, so GetDeviceList can fill one node per device.
                if (ftdi.GetNumberOfDevices(ref deviceCount) != FTDI.FT_STATUS.FT_OK || deviceCount <= 0)
                    return Enumerable.Empty<IIrwinInstance>();

                FTDI.FT_DEVICE_INFO_NODE[] ftDeviceInfoNodes = new FTDI.FT_DEVICE_INFO_NODE[deviceCount];
                
                if (ftdi.GetDeviceList(ftDeviceInfoNodes) != FTDI.FT_STATUS.FT_OK)
                    return Enumerable.Empty<IIrwinInstance>();

                // Select is lazy, so FtdiIrwinInstance.NewInstance runs when the caller enumerates
                // the result, not inside this task.
                return ftDeviceInfoNodes
                    .Where(device => device.Type == FTDI.FT_DEVICE.FT_DEVICE_232R)
                    .Select(FtdiIrwinInstance.NewInstance);
            });
        }
    }
}

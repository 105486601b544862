// Stand-in for the FTDI D2XX driver wrapper (FTD2XX_NET), written for this project because no
// registry here serves it: only the members the program calls. It rebuilds no device: it reports
// none unless a test attaches one, given as a byte stream whose other end the test plays.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FTD2XX_NET
{
    public class FTDI
    {
        private static readonly List<KeyValuePair<FT_DEVICE_INFO_NODE, Stream>> attached = new List<KeyValuePair<FT_DEVICE_INFO_NODE, Stream>>();

        /// <summary>
        /// The open device's byte stream; null while closed.
        /// </summary>
        private Stream link;

        public enum FT_STATUS
        {
            FT_OK,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_IO_ERROR
        }

        public enum FT_DEVICE
        {
            FT_DEVICE_UNKNOWN,
            FT_DEVICE_232R
        }

        public class FT_PURGE
        {
            public const byte FT_PURGE_RX = 0x01;
            public const byte FT_PURGE_TX = 0x02;
        }

        public class FT_DEVICE_INFO_NODE
        {
            public FT_DEVICE Type;
            public string SerialNumber;
            public string Description;
        }

        /// <summary>
        /// Plugs in a device: from now on it is listed and can be opened by its serial number, and
        /// what the program writes to it goes into link.
        /// </summary>
        public static void AttachDevice(FT_DEVICE_INFO_NODE device, Stream link)
        {
            lock (attached) attached.Add(new KeyValuePair<FT_DEVICE_INFO_NODE, Stream>(device, link));
        }

        public bool IsOpen => link != null;

        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            lock (attached) devcount = (uint)attached.Count;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            lock (attached)
            {
                for (int i = 0; i < Math.Min(devicelist.Length, attached.Count); i++)
                {
                    devicelist[i] = attached[i].Key;
                }
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenBySerialNumber(string serialnumber)
        {
            lock (attached) link = attached.Where(device => device.Key.SerialNumber == serialnumber).Select(device => device.Value).FirstOrDefault();
            return link != null ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_FOUND;
        }

        /// <summary>
        /// The read timeout becomes the stream's: a read that gets nothing within it ends.
        /// </summary>
        public FT_STATUS SetTimeouts(uint ReadTimeout, uint WriteTimeout)
        {
            if (link == null) return FT_STATUS.FT_DEVICE_NOT_OPENED;
            link.ReadTimeout = (int)ReadTimeout;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Reads until numBytesToRead bytes came or the timeout ran out; what came so far counts.
        /// </summary>
        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            if (link == null) return FT_STATUS.FT_DEVICE_NOT_OPENED;
            numBytesRead = 0;
            try
            {
                int count;
                while (numBytesRead < numBytesToRead
                       && (count = link.Read(dataBuffer, (int)numBytesRead, (int)(numBytesToRead - numBytesRead))) > 0)
                {
                    numBytesRead += (uint)count;
                }
            }
            catch (IOException)
            {
                // The timeout ran out.
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            if (link == null) return FT_STATUS.FT_DEVICE_NOT_OPENED;
            try
            {
                link.Write(dataBuffer, 0, numBytesToWrite);
                numBytesWritten = (uint)numBytesToWrite;
                return FT_STATUS.FT_OK;
            }
            catch (IOException)
            {
                return FT_STATUS.FT_IO_ERROR;
            }
        }

        /// <summary>
        /// Purging the receive side drops the bytes that have come and not been read; writes are
        /// never held back, so there is nothing to purge on the transmit side.
        /// </summary>
        public FT_STATUS Purge(uint purgemask)
        {
            if (link == null) return FT_STATUS.FT_DEVICE_NOT_OPENED;
            if ((purgemask & FT_PURGE.FT_PURGE_RX) != 0)
            {
                int readTimeout = link.ReadTimeout;
                link.ReadTimeout = 1;
                try
                {
                    byte[] buffer = new byte[256];
                    while (link.Read(buffer, 0, buffer.Length) > 0) { }
                }
                catch (IOException)
                {
                    // Nothing more has come.
                }
                finally
                {
                    link.ReadTimeout = readTimeout;
                }
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            if (link == null) return FT_STATUS.FT_DEVICE_NOT_OPENED;
            link = null;
            return FT_STATUS.FT_OK;
        }
    }
}

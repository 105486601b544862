/*
 * Device states, with transitional -ing states between steady ones such as Standby, Offline and
 * Streaming.
 */
namespace IRwin.Models.IrwinCommunication
{
    public enum DeviceStatus
    {
        Standby,
        Offline,
        Busy,
        StartingStream,
        Streaming,
        StoppingStream,
        Connecting,
        Disconnecting,
        DownloadingFiles,
        StoppingDownloadFiles,
        SearchingForDevices
    }
}

/*
 * One device instance reached asynchronously: connect and disconnect, start and stop a stream with
 * progress reports and cancellation, list, download and delete files, read its version and change
 * its GPS setting.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IRwin.Model;

namespace IRwin.Models.IrwinCommunication
{
    public interface IIrwinInstance
    {
        string Name { get; }
        bool IsConnected { get; }

        Task<bool> ConnectAsync();
        Task<bool> DisconnectAsync();

        Task StartStreamAsync(bool onlyPpm, System.IProgress<StreamProgressInfo> progress, CancellationToken token);
        Task StopStreamAsync();

        Task<IEnumerable<IRwinFileDetails>> GetFilesAsync();
        /// <summary>
        /// Progress is reported through IProgress&lt;DownloadFilesProgressInfo&gt;, and the token
        /// allows a download to be cancelled partway.
        /// </summary>
        Task<bool> DownloadFilesAsync(IEnumerable<IRwinFileDetails> files, string destinationFolder,
            System.IProgress<DownloadFilesProgressInfo> progress, CancellationToken token);

        Task DeleteFilesAsync(IEnumerable<IRwinFileDetails> files);

        Task<string> GetVersionAsync();
        Task<bool> SetGpsSetting(GpsSetting gpsSetting);
    }
}

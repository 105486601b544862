/*
 * Lets an implementer expose one IExtendedCommand through a read-only property.
 */
namespace IRwin.ViewModel
{
    public interface IStopDownloadFileCommand
    {
        IExtendedCommand StopDownloadFileCommand { get; }
    }
}

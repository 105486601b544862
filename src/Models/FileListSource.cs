/*
 * Where the file list is read from: ConnectedIRwin, a local directory or a local compressed
 * folder.
 */
namespace IRwin.Models
{
    public enum FileListSource
    {
        ConnectedIRwin,
        LocalDirectory,
        LocalCompressedFolder
    }
}

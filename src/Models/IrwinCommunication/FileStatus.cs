/*
 * Per-file states for the download, load, parse and PDF stages, plus DONE, CANCELLED and FAILED.
 */
namespace IRwin.Models.IrwinCommunication
{
    public enum FileStatus
    {
        STATUS_WAITING,
        STATUS_DOWNLOADING,
        STATUS_LOADING,
        STATUS_LOADED,
        STATUS_PARSING,
        STATUS_PARSED,
        STATUS_GENERATING_PDF,
        STATUS_PDF_GENERATED,
        STATUS_DONE,
        STATUS_CANCELLED,
        STATUS_FAILED
    }
}

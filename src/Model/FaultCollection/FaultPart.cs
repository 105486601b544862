/*
 * Four parts a fault is attributed to: three COM_ areas and FILE_PARSE.
 */
namespace IRwin.Model.FaultCollection
{
    public enum FaultPart
    {
        COM_STREAM,
        COM_DOWNLOAD_FILE,
        COM_MANAGMENT,
        FILE_PARSE
    }
}

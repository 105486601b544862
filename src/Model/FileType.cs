/*
 * Byte-backed file categories, plus a separate enum of finer subtypes.
 */
namespace IRwin.Model
{
    public enum FileType : byte
    {
        Default,
        Binary,
        Text,
        /// <summary>
        /// Value 3 is skipped, so Image, Dat and Csv are 5, 6 and 7.
        /// </summary>
        Log = 4,
        Image,
        Dat,
        Csv
    }

    public enum SubFileType
    {
        Default,
        GCLog,
        FNCTestGC,
        FNCTest,
        CSVLog
    }
}

using System;

namespace IRwin.Tools
{
    /// <summary>
    /// The instrument's command lines and the answers it gives. Every command goes out framed as
    /// "$msg,*XXXX", XXXX being the CRC-16 of msg in four upper-case hex digits.
    /// </summary>
    public static class CommUtil
    {
        private const string DownloadFileCommand = "DOWNLOAD";
        private const string ExecutingResponse = "$EXECUTING";
        private const string DoneResponse = "$DONE";

        public static string NewDownloadFileString(string fileName) => $"{DownloadFileCommand},{fileName}";

        public static string ToCrcString(string msg) => string.Format("${0},*{1}", msg, Crc.GetCrc16(msg).ToString("X4"));

        public static bool IsExecutingResponse(string line) => line != null && line.StartsWith(ExecutingResponse, StringComparison.Ordinal);

        public static bool IsDoneResponse(string line) => line != null && line.StartsWith(DoneResponse, StringComparison.Ordinal);
    }
}

using System;
using IRwin.Models.IrwinCommunication;

namespace IRwin.Tools
{
    /// <summary>
    /// The instrument's command lines and the answers it gives. Every command goes out framed as
    /// "$msg,*XXXX", XXXX being the CRC-16 of msg in four upper-case hex digits. The instrument
    /// answers with its lines (a file of the list, the version) and then a done line; a download
    /// is answered with an executing line, a started stream with a done line and then its readings.
    /// </summary>
    public static class CommUtil
    {
        private const string DownloadFileCommand = "DOWNLOAD";
        private const string DeleteFileCommand = "DELETE";
        private const string GpsSettingCommand = "GPS";
        public const string ListFilesCommand = "LIST";
        public const string VersionCommand = "VERSION";
        public const string StartStreamCommand = "STARTSTREAM";
        public const string StopStreamCommand = "STOPSTREAM";
        private const string ExecutingResponse = "$EXECUTING";
        private const string DoneResponse = "$DONE";

        public static string NewDownloadFileString(string fileName) => $"{DownloadFileCommand},{fileName}";

        public static string NewDeleteFileString(string fileName) => $"{DeleteFileCommand},{fileName}";

        public static string NewGpsSettingString(GpsSetting gpsSetting) => $"{GpsSettingCommand},{(int)gpsSetting}";

        public static string ToCrcString(string msg) => string.Format("${0},*{1}", msg, Crc.GetCrc16(msg).ToString("X4"));

        public static bool IsExecutingResponse(string line) => line != null && line.StartsWith(ExecutingResponse, StringComparison.Ordinal);

        public static bool IsDoneResponse(string line) => line != null && line.StartsWith(DoneResponse, StringComparison.Ordinal);
    }
}

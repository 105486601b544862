using NLog;

namespace IRwin.Models
{
    /// <summary>
    /// The program's one logger; NLog.config beside the program says where it writes.
    /// </summary>
    public static class IrwinLogger
    {
        private static readonly Logger logger = LogManager.GetLogger("IRwin");

        public static Logger Get() => logger;
    }
}

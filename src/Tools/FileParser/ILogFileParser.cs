/*
 * Reads a stream and builds an IRwinLogFile from it.
 */
using System.IO;

namespace IRwin.Tools.FileParser
{
    public interface ILogFileParser
    {
        IRwin.Model.IRwinFiles.IRwinLogFile Parse(Stream fileStream);
    }
}

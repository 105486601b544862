/*
 * Header kinds that the file parser distinguishes: default, log, several DAT variants and CSV.
 */
using IRwin.Model;
using IRwin.ViewModel;

using static IRwin.Model.IRwinModel;


using IRwin.Model.FaultCollection;


namespace IRwin.Tools.FileParser
{
    internal enum HeaderType
    {
        DEFAULT,
        LOG,
        DAT_GC,
        DAT_FT1,
        DAT_FT2,
        DAT_FT3,
        DAT_FT4,
        DAT_FTG,
        CSV
    }
}

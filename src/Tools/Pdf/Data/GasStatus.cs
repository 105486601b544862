/*
 * Gas detection outcomes, each tagged through GasInfo with its text; for example, Found carries
 * "GAS PRESENT".
 */
namespace IRwin.Tools.Pdf.Data
{
    public enum GasStatus
    {
        [GasInfo("INVALID")]
        Invalid,

        [GasInfo("GAS PRESENT")]
        Found,

        [GasInfo("NOT ANALYZED")]
        NotAnalyzed,

        [GasInfo("GAS NOT PRESENT")]
        NotFound,

        [GasInfo("GAS UNCERTAIN PRESENCE")]
        Uncertain,

        [GasInfo("GC ABORTED")]
        Aborted
    }
}

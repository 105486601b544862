/*
 * Gas classification results, each carrying GasInfo text; NotClassified comes first, so it is the
 * default value 0.
 */
namespace IRwin.Tools.Pdf.Data
{
    public enum GasTypeDetected
    {
        [GasInfo("GAS NOT CLASSIFIED")]
        NotClassified,

        [GasInfo("NG with Ethane Detected")]
        NGEthane,

        [GasInfo("Methane Gas Detected")]
        Methane,

        [GasInfo("LPG Detected")]
        LPG,

        [GasInfo("Gas Type Not Identified")]
        NotIdentified,

        [GasInfo("Contaminated Air Detected")]
        Contaminated
    }
}

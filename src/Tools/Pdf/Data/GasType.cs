/*
 * Measured gases, each with a Name attribute holding its subscripted chemical formula.
 */
namespace IRwin.Tools.Pdf.Data
{
    public enum GasType
    {
        [Name("CH₄")]
        Ch4,

        [Name("CO₂")]
        Co2,

        [Name("O₂")]
        O2,

        [Name("H₂S")]
        H2S,

        [Name("CO")]
        Co
    }
}

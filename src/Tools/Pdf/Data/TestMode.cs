/*
 * Test modes, each with Name text such as "Bar Hole" for BarHole.
 */
namespace IRwin.Tools.Pdf.Data
{
    public enum TestMode
    {
        [Name("Above Ground")]
        AboveGround,

        [Name("Ex")]
        Ex,

        [Name("Tox")]
        Tox,

        [Name("Bar Hole")]
        BarHole,
    }
}

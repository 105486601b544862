namespace IRwin.Models
{
    /// <summary>
    /// Which gas bands are hidden on the map and greyed in the map report.
    /// </summary>
    public class GasRangeMask
    {
        public bool IsGreenMasked { get; set; }
        public bool IsYellowMasked { get; set; }
        public bool IsOrangeMasked { get; set; }
        public bool IsRedMasked { get; set; }
        public bool IsPurpleMasked { get; set; }
    }
}

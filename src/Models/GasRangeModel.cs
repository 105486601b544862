namespace IRwin.Models
{
    /// <summary>
    /// The gas bands being worked on; SaveRange stores them in the settings.
    /// </summary>
    public class GasRangeModel
    {
        public GasRange Range { get; set; } = SettingsModel.Default.GasRange;

        public void SaveRange()
        {
            SettingsModel.Default.GasRange = Range;
        }
    }
}

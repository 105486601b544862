namespace IRwin.Models
{
    /// <summary>
    /// The map filter being worked on: the active strategy, both strategies' values and the speed
    /// limit. SaveFilter stores them in the settings.
    /// </summary>
    public class FilterStrategyModel
    {
        public FilterStrategy FilterStrategyType { get; set; } = SettingsModel.Default.ActivatedFilterStrategy;
        public DistanceFilterStrategy DistanceFilterStrategy { get; set; } = SettingsModel.Default.DistanceFilterStrategy;
        public DifferenceFilterStrategy DifferenceFilterStrategy { get; set; } = SettingsModel.Default.DifferenceFilterStrategy;
        public double SpeedLimit { get; set; } = SettingsModel.Default.MapSpeedLimit;

        /// <summary>
        /// The strategy the map filters with.
        /// </summary>
        public IFilterStrategy ActiveFilterStrategy => FilterStrategyType == FilterStrategy.Distance
            ? (IFilterStrategy)DistanceFilterStrategy : DifferenceFilterStrategy;

        public void SaveFilter()
        {
            SettingsModel.Default.DistanceFilterStrategy = DistanceFilterStrategy;
            SettingsModel.Default.DifferenceFilterStrategy = DifferenceFilterStrategy;
            SettingsModel.Default.ActivatedFilterStrategy = FilterStrategyType;
            SettingsModel.Default.MapSpeedLimit = SpeedLimit;
        }
    }
}

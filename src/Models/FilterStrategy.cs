using System.Collections.Generic;
using IRwin.Tools;
using static IRwin.Model.Measurement.DataPointProducer;

namespace IRwin.Models
{
    /// <summary>
    /// The string on each entry is its key name.
    /// </summary>
    public enum FilterStrategy {
        [FilterStrategy("DISTANCE")]
        Distance,

        [FilterStrategy("DIFFERENCE")]
        Difference,
    }

    /// <summary>
    /// Returns the points that pass the filter.
    /// </summary>
    public interface IFilterStrategy
    {
        List<DataPoint> Filter(List<DataPoint> points);
    }

    /// <summary>
    /// Keeps the first point and then each point at least Distance metres from the last kept one.
    /// Public parameterless constructor and setter so the settings store it as XML.
    /// </summary>
    public class DistanceFilterStrategy : IFilterStrategy
    {
        public int Distance { get; set; }

        public DistanceFilterStrategy() { }

        public DistanceFilterStrategy(int distance)
        {
            Distance = distance;
        }

        public List<DataPoint> Filter(List<DataPoint> points)
        {
            var kept = new List<DataPoint>();
            foreach (var point in points)
            {
                if (kept.Count == 0 || point.DistanceTo(kept[kept.Count - 1]) >= Distance) kept.Add(point);
            }
            return kept;
        }
    }

    /// <summary>
    /// Keeps the first point and then each point whose CH4 value in ppm differs by at least
    /// Difference from the last kept one.
    /// </summary>
    public class DifferenceFilterStrategy : IFilterStrategy
    {
        public int Difference { get; set; }

        public DifferenceFilterStrategy() { }

        public DifferenceFilterStrategy(int difference)
        {
            Difference = difference;
        }

        public List<DataPoint> Filter(List<DataPoint> points)
        {
            var kept = new List<DataPoint>();
            foreach (var point in points)
            {
                if (kept.Count == 0 || System.Math.Abs(point.Ch4InPPM.Value - kept[kept.Count - 1].Ch4InPPM.Value) >= Difference) kept.Add(point);
            }
            return kept;
        }
    }
}

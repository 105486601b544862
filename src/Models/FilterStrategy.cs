using System.Collections.Generic;
using IRwin.Model.Measurement.DataPointProducer;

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
}

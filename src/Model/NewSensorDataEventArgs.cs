/*
 * Wraps one sensor reading's time, numeric value, display text, CO2 offset and mode in a TimeValue
 * for subscribers.
 */
namespace IRwin.Model
{
    public class NewSensorDataEventArgs : System.EventArgs
    {
        public TimeValue Data { get; }

        public NewSensorDataEventArgs(System.DateTime timeStamp, double value, string asString, string co2_offset, string mode)
        {
            Data = new TimeValue(timeStamp, value, asString, co2_offset, mode);
        }
    }
}

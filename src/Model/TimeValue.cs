/*
 * Immutable snapshot of one timed reading, holding the numeric value together with its display
 * text with unit, a CO2 offset and a mode, all as given.
 */
namespace IRwin.Model
{
    public class TimeValue
    {
        public System.DateTime TimeStamp { get; }
        public double Value { get; }
        public string ValueWithUnit { get; }
        public string CO2Offset { get; }
        public string Mode { get; }


        public TimeValue(System.DateTime timeStamp, double value, string valueWithUnit, string co2_offset, string mode)
        {
            TimeStamp = timeStamp;
            Value = value;
            ValueWithUnit = valueWithUnit;
            CO2Offset = co2_offset;
            Mode = mode;
        }
    }
}

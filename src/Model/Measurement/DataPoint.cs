using System;
using System.Device.Location;
using System.Globalization;
using System.Linq;
using IRwin.Properties;

namespace IRwin.Model.Measurement
{
    /// <summary>
    /// Produces <see cref="DataPoint" />
    /// </summary>
    public class DataPointProducer : IItemProducer<DataPointProducer.DataPoint>
    {
        /// <summary>
        /// Defines a measurement point.
        /// </summary>
        public sealed class DataPoint
        {
            public int Row { get; }
            public DateTime DateTime { get; set; }
            public string GpsStatus { get; set; }
            public double? Satellites { get; set; }
            public double? Latitude { get; set; }
            public double? Longitude { get; set; }
            public double? Altitude { get; set; }
            public string Mode { get; set; }
            public double? Ch4 { get; set; }
            public string Unit { get; set; }
            public double? Co2Percentage { get; set; }
            public double? O2Percentage { get; set; }
            public double? H2sPPM { get; set; }
            public double? CoPPM { get; set; }
            public double? C2h6CompPercentage { get; set; }
            public double? Ch4InPPM { get; set; }

            internal DataPoint(int id) => Row = id;

            /// <summary>
            /// Calculates the distance to the given data point.
            /// </summary>
            /// <param name="other">The other data point.</param>
            /// <param name="considerAltitude">If set to <c>true</c>, take into consideration the altitude.</param>
            /// <returns>
            /// The distance between the two data points.
            /// </returns>
            /// <exception cref="System.ArgumentException">No GPS exists on either of the datapoints</exception>
            public double DistanceTo(DataPoint other, bool considerAltitude = false)
            {
                // A fix also requires non-zero latitude and longitude, so points at exactly 0 are
                // treated as unlocated.
                if (!IsGpsStatusFixed() || !other.IsGpsStatusFixed())
                    throw new ArgumentException("No GPS exists on either of the datapoints");

                // Altitude is used only when both points have one; otherwise the distance is on
                // the surface only.
                considerAltitude = considerAltitude && Altitude.HasValue && other.Altitude.HasValue;

                if (considerAltitude)
                {
                    var thisCoord = new GeoCoordinate(Latitude.Value, Longitude.Value, Altitude.Value);
                    var otherCoord = new GeoCoordinate(other.Latitude.Value, other.Longitude.Value, other.Altitude.Value);
                    // GetDistanceTo measures on the surface; the climb is added to it.
                    var surface = thisCoord.GetDistanceTo(otherCoord);
                    var climb = Altitude.Value - other.Altitude.Value;
                    return Math.Sqrt(surface * surface + climb * climb);
                }
                else
                {
                    var thisCoord = new GeoCoordinate(Latitude.Value, Longitude.Value);
                    var otherCoord = new GeoCoordinate(other.Latitude.Value, other.Longitude.Value);
                    return thisCoord.GetDistanceTo(otherCoord);
                }
            }

            /// <summary>Calculates the time between to another data point.</summary>
            /// <param name="other">The other data point.</param>
            /// <returns>A <see cref="TimeSpan" /> object.</returns>
            /// <exception cref="System.ArgumentException">No GPS exists on either of the datapoints</exception>
            public TimeSpan TimeTo(DataPoint other)
            {
                if (!IsGpsStatusFixed() || !other.IsGpsStatusFixed())
                    throw new ArgumentException("No GPS exists on either of the datapoints");

                // Duration makes the result non-negative whatever the order of the two points.
                return (DateTime - other.DateTime).Duration();
            }

            /// <summary>
            /// Calculates the speed in km/h between two points.
            /// </summary>
            /// <param name="other">The other data point.</param>
            /// <returns>The speed in km/h between the two data points</returns>
            public double SpeedTo(DataPoint other) => DistanceTo(other, considerAltitude: true) / 1000.0 / TimeTo(other).TotalHours;

            /// <summary>
            /// Copies the values to the other data point.
            /// </summary>
            /// <param name="other">The other data point.</param>
            public void CopyValuesTo(DataPoint other)
            {
                // Copies measurement values and time but not the row, GPS status or coordinates.
                other.C2h6CompPercentage = C2h6CompPercentage;
                other.Ch4 = Ch4;
                other.Ch4InPPM = Ch4InPPM;
                other.CoPPM = CoPPM;
                other.Co2Percentage = Co2Percentage;
                other.H2sPPM = H2sPPM;
                other.O2Percentage = O2Percentage;
                other.Unit = Unit;
                other.Mode = Mode;
                other.DateTime = DateTime;
            }

            /// <summary>
            /// Determines whether the GPS has gotten a lock on the coordinate.
            /// </summary>
            /// <returns>
            /// <c>true</c> if the GPS lock is true; otherwise, <c>false</c>.
            /// </returns>
            public bool IsGpsStatusFixed()
            {
                bool locked = false;
                // The statuses as the program's CSV writes them (Resources.gps_fix2d, gps_fix3d).
                if (Resources.gps_fix2d.Equals(GpsStatus))
                {
                    if (Longitude != null && Latitude != null && Latitude.Value.CompareTo(0.0) != 0 && Longitude.Value.CompareTo(0.0) != 0)
                        locked = true;
                }
                else if (Resources.gps_fix3d.Equals(GpsStatus))
                {
                    if (Longitude != null && Latitude != null && Latitude.Value.CompareTo(0.0) != 0 && Longitude.Value.CompareTo(0.0) != 0)
                        locked = true;
                }
                else if (GpsStatus == null)
                {
                    // lock2d not present so use coordinate != 0 to assume fixed gps status.
                    if (Longitude != null && Latitude != null && Latitude.Value.CompareTo(0.0) != 0 && Longitude.Value.CompareTo(0.0) != 0)
                        locked = true;
                }
                return locked;
            }

            /// <summary>
            /// Determines whether a datapoint is measured in ethane mode.
            /// </summary>
            /// <returns>
            /// <c>true</c> if the data point was measured in etahnemode; otherwise, <c>false</c>.
            /// </returns>
            public bool IsEthaneAnalysis() => @"ETHANE ANALYSIS".Equals(Mode);

            /// <summary>
            /// Determines whether a datapoint is measured in gc mode.
            /// </summary>
            /// <returns>
            /// <c>true</c> if the data point was measured in gcmode; otherwise, <c>false</c>.
            /// </returns>
            public bool IsGc() => @"GC".Equals(Mode);

            /// <summary>
            /// Produces a human-readable <see cref="string" /> copy of this object.
            /// </summary>
            /// <returns></returns>
            public override string ToString() => $"{nameof(DataPoint)}["
                + $"date={DateTime:d}, time={DateTime:T}, gpsStatus={GpsStatus}, satellites={Satellites}, latitude={Latitude}, longitude={Longitude}, "
                + $"altitude={Altitude}, mode={Mode}, ch4={Ch4}, unit={Unit}, co2Percentage={Co2Percentage}, o2Percentage={O2Percentage}, h2sPPM={H2sPPM}, "
                + $"coPPM={CoPPM}, c2h6CompPercentage={C2h6CompPercentage}, ch4InPPM={Ch4InPPM}]";
        }

        /// <summary>
        /// Calibration level used to convert %LEL methane readings to ppm.
        /// </summary>
        private IRwinModel.LEL_LEVEL lelLevel;

        /// <summary>
        /// A list of assigned id's
        /// </summary>
        private readonly System.Collections.Generic.List<int> assignedIds = new System.Collections.Generic.List<int>();

        private System.Collections.Generic.Dictionary<DataHeader, int> indexes;

        #region Indexes
        private int dateIndex, timeIndex, gpsStatusIndex, satellitesIndex, latitudeIndex, longitudeIndex, altitudeIndex,
                    modeIndex, ch4Index, unitIndex, co2PercentageIndex, o2PercentageIndex, h2sPPMIndex, coPPMIndex,
                    c2h6CompPercentageIndex;
        #endregion Indexes

        /// <summary>
        /// Columns missing from the header map get -1, which Produce treats as absent.
        /// </summary>
        private void TryGet(DataHeader header, out int val)
        {
            if (indexes.TryGetValue(header, out int result))
                val = result;
            else
                val = -1;
        }

        /// <summary>
        /// Must be called before Produce; the index map also decides the minimum row width.
        /// </summary>
        public void Init(System.Collections.Generic.Dictionary<DataHeader, int> indexes, IRwinModel.LEL_LEVEL lelLevel)
        {
            this.lelLevel = lelLevel;

            this.indexes = indexes;

            TryGet(DataHeader.DATE, out dateIndex);
            TryGet(DataHeader.TIME, out timeIndex);
            TryGet(DataHeader.GPS_STATUS, out gpsStatusIndex);
            TryGet(DataHeader.SATELLITES, out satellitesIndex);
            TryGet(DataHeader.LATITUDE, out latitudeIndex);
            TryGet(DataHeader.LONGITUDE, out longitudeIndex);
            TryGet(DataHeader.ALTITUDE, out altitudeIndex);
            TryGet(DataHeader.MODE, out modeIndex);
            TryGet(DataHeader.CH4, out ch4Index);
            TryGet(DataHeader.UNIT, out unitIndex);
            TryGet(DataHeader.CO2_PERTENTAGE, out co2PercentageIndex);
            TryGet(DataHeader.O2_PERCENTAGE, out o2PercentageIndex);
            TryGet(DataHeader.H2S_PPM, out h2sPPMIndex);
            TryGet(DataHeader.CO_PPM, out coPPMIndex);
            TryGet(DataHeader.C2H6_COMP_PERCENTAGE, out c2h6CompPercentageIndex);
        }

        private double? Parse(string str)
        {
            string DecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            string GROUPING_SEPARATOR = ",";
            // The local decimal separator and commas both become dots before parsing invariantly,
            // so "1,5" reads as 1.5 in any culture.
            if (double.TryParse(str.Replace(DecimalSeparator, ".").Replace(GROUPING_SEPARATOR, "."), NumberStyles.Any, CultureInfo.InvariantCulture, out double val))
                return val;

            return null;
        }

        /// <summary>
        /// Produces a <see cref="DataPoint" />.
        /// </summary>
        /// <param name="id">The id of the datapoint.</param>
        /// <param name="data">The raw data values.</param>
        /// <param name="val">A nullable value.</param>
        /// <returns>
        ///   <c>true</c> if val is not null; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="System.ArgumentException" />
        public bool Produce(int id, System.Collections.Generic.List<string> data, out DataPoint val)
        {
            // If id has already been assigned a value, throw exception
            if (this.assignedIds.Contains(id))
                throw new System.ArgumentException($"id({id}) already assigned");

            // Rows shorter than the highest mapped column are skipped rather than partly filled.
            if (indexes.Values.Max() >= data.Count)
            {
                val = null;
                return false;
            }

            var measurement = new DataPoint(id);

            if (dateIndex != -1 && timeIndex != -1)
            {
                var strDate = data.ElementAt(dateIndex) + " " + data.ElementAt(timeIndex);
                // An unparsable date leaves DateTime at its default, DateTime.MinValue.
                if (DateTime.TryParse(strDate, out DateTime date))
                    measurement.DateTime = date;
            }

            if (gpsStatusIndex != -1)
                measurement.GpsStatus = data.ElementAt(gpsStatusIndex);

            if (satellitesIndex != -1)
                measurement.Satellites = Parse(data.ElementAt(satellitesIndex));

            if (latitudeIndex != -1)
                measurement.Latitude = Parse(data.ElementAt(latitudeIndex));

            if (longitudeIndex != -1)
                measurement.Longitude = Parse(data.ElementAt(longitudeIndex));

            if (altitudeIndex != -1)
                measurement.Altitude = Parse(data.ElementAt(altitudeIndex));

            if (modeIndex != -1)
                measurement.Mode = data.ElementAt(modeIndex);

            if (ch4Index != -1)
            {
                string strCh4 = data.ElementAt(ch4Index);
                // A ">" reading means over range and is kept as positive infinity.
                measurement.Ch4 = strCh4 == ">" ? double.PositiveInfinity : Parse(strCh4);
            }

            // The unit is lower-cased so it matches the lower-cased keys of the conversion table.
            if (unitIndex != -1)
                measurement.Unit = data.ElementAt(unitIndex).ToLower();

            if (co2PercentageIndex != -1)
                measurement.Co2Percentage = Parse(data.ElementAt(co2PercentageIndex));

            if (o2PercentageIndex != -1)
                measurement.O2Percentage = Parse(data.ElementAt(o2PercentageIndex));

            if (h2sPPMIndex != -1)
                measurement.H2sPPM = Parse(data.ElementAt(h2sPPMIndex));

            if (coPPMIndex != -1)
                measurement.CoPPM = Parse(data.ElementAt(coPPMIndex));

            if (c2h6CompPercentageIndex != -1)
                measurement.C2h6CompPercentage = Parse(data.ElementAt(c2h6CompPercentageIndex));

            // Keys are resource texts, so the matched unit text follows the resources; percent
            // units scale by 10000, e.g. 2.5 % gives 25000 ppm.
            var action = new System.Collections.Generic.Dictionary<string, Func<double?, double?>>()
            {
                { Resources.csv_unit_ppm.ToLower(),             (double? source) => source },
                { Resources.csv_unit_gia.ToLower(),             (double? source) => source * 10000 },
                { Resources.csv_unit_percent.ToLower(),         (double? source) => source * 10000 },
                { Resources.csv_unit_vol_percent.ToLower(),     (double? source) => source * 10000 },
                { Resources.csv_unit_percent_lel.ToLower(),     (double? source) => IRwinModel.ConvertLelToPPM(source.Value, lelLevel) },
                { Resources.csv_unit_na.ToLower(),              (double? source) => null }
                };
            if (unitIndex != -1)
            {
                // An unknown unit leaves Ch4InPPM null; the n/a unit sets it to null explicitly.
                if (measurement.Ch4.HasValue && action.TryGetValue(measurement.Unit, out Func<double?, double?> func))
                    measurement.Ch4InPPM = func(measurement.Ch4);
            }

            // Info menu rows are dropped after being parsed, and their id is not recorded.
            if (modeIndex != -1 && "IRW_INFO_MENU".Equals(measurement.Mode))
            {
                val = null;
                return false;
            }

            // Before returning new value, remember the id that we used
            assignedIds.Add(id);
            val = measurement;
            return true;
        }
    }
}

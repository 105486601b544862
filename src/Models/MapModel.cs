/*
 * Loads a gas measurement log, turns its GPS readings into map routes and CH4 markers, and tracks
 * which map provider is selected. DrawRouteOnMap parses a file, stores it as the current
 * measurement and calls UpdateRoutes. UpdateRoutes runs the readings through FilterOutAboveSpeed
 * and GetSegments, then draws solid routes for fixed stretches and dashed lines across GPS gaps.
 * FilterMarkers reads the same current measurement to rebuild colored markers per concentration
 * band, plus purple markers for readings without a fix, placed between neighbouring fixes.
 * ApplyGasRangeMask only toggles visibility of the markers from the latest FilterMarkers call, so
 * it must come after it.
 */
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsPresentation;
using IRwin.Model.FaultCollection;
using IRwin.Model.Measurement;
using static IRwin.Model.Measurement.DataPointProducer;
using IRwin.Tools;
using IRwin.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace IRwin.Models
{
    public sealed class MapModel
    {
        /// <summary>
        /// Markers with higher concentration draw above lower ones; purple, at 1, sits below every
        /// colored marker.
        /// </summary>
        private const int ZIndexRoute = 0;
        private const int ZIndexMarkerGreen = 2;
        private const int ZIndexMarkerYellow = 3;
        private const int ZIndexMarkerOrange = 4;
        private const int ZIndexMarkerRed = 5;
        private const int ZIndexMarkerPurple = 1;

        /// <summary>
        /// Each entry pairs a tile provider with its maximum zoom. The list position is the index
        /// stored in settings, so reordering entries changes which provider a saved index restores.
        /// </summary>
        private static readonly List<Tuple<GMapProvider, int>> MapProviders = new List<Tuple<GMapProvider, int>>()
        {
            new Tuple<GMapProvider, int>(GoogleMapProvider.Instance, 20),
            new Tuple<GMapProvider, int>(GoogleSatelliteMapProvider.Instance, 20),
            new Tuple<GMapProvider, int>(BingHybridMapProvider.Instance, 20),
            new Tuple<GMapProvider, int>(ArcGIS_World_Street_MapProvider.Instance, 19),
            new Tuple<GMapProvider, int>(ArcGIS_World_Topo_MapProvider.Instance, 19),
        };

        /// <summary>
        /// Raw index as read from settings or as advanced by NextProvider; only the constructor
        /// wraps it into range.
        /// </summary>
        private int currentProviderIndex;
        private readonly int providersCount;
        public List<GMapRoute> MapRoutes { get; private set; }
        internal IMeasurement<DataPoint> CurrentMeasurement { get; private set; }
        public string CurrentMeasurementFilename { get; private set; }
        internal IFormat CurrentFormat { get; private set; }
        /// <summary>
        /// Links each data point that got a colored marker to that marker, so the band masks can
        /// find markers by CH4 value. Every key has a CH4 ppm value because FilterMarkers admits no
        /// other points. The dictionary is replaced on each FilterMarkers call.
        /// </summary>
        private Dictionary<DataPoint, GMapMarker> dpMarkerMapping = new Dictionary<DataPoint, GMapMarker>();
        public HashSet<GMapMarker> MapMarkers { get; private set; } = new HashSet<GMapMarker>();
        /// <summary>
        /// No-fix markers are kept apart because they are shown or hidden as one group, whatever
        /// their concentration.
        /// </summary>
        private List<GMapMarker> purpleMarkers = new List<GMapMarker>();

        public GMapProvider CurrentMapProvider { get; private set; }
        /// <summary>
        /// The minimum zoom is the same for every provider; only the maximum varies with the
        /// provider.
        /// </summary>
        public int CurrentMinZoom => 3;
        public int CurrentMaxZoom { get; private set; }

        /// <summary>
        /// Mirrors SettingsModel.Default.LastMapProvider. The setter writes only when the value
        /// differs, so assigning the same index leaves the setting untouched.
        /// </summary>
        public int LastMapProvider 
        { 
            get 
            {
                return SettingsModel.Default.LastMapProvider;
            } 
            set
            {
                if (value != SettingsModel.Default.LastMapProvider) 
                {
                    SettingsModel.Default.LastMapProvider = value;
                }
            } 
        }

        private MapModel()
        {
            currentProviderIndex = SettingsModel.Default.LastMapProvider;
            providersCount = MapProviders.Count;
            // The stored index is wrapped with its absolute value modulo the provider count. A
            // stored 7 with five providers selects entry 2, and a stored -1 selects entry 1.
            // Provider and max zoom come from the same entry.
            CurrentMapProvider = MapProviders.ElementAt(Math.Abs(currentProviderIndex) % providersCount).Item1;
            CurrentMaxZoom = MapProviders.ElementAt(Math.Abs(currentProviderIndex) % providersCount).Item2;
        }

        /// <summary>
        /// The constructor is private, so this is the only way to create a model; each call rereads
        /// the saved provider index.
        /// </summary>
        public static MapModel NewInstance() => new MapModel();

        /// <summary>
        /// Advances cyclically and persists the new index: from the last entry, index 4, it wraps
        /// to 0. It returns the provider but leaves CurrentMapProvider and CurrentMaxZoom
        /// unchanged; UpdateToNextProvider sets both.
        /// </summary>
        public GMapProvider NextProvider()
        {
            currentProviderIndex = (currentProviderIndex + 1) % providersCount;
            LastMapProvider = currentProviderIndex;
            return MapProviders[currentProviderIndex].Item1;
        }

        public void UpdateToNextProvider()
        {
            // NextProvider must run first, because it moves currentProviderIndex, which the max
            // zoom is read from.
            CurrentMapProvider = NextProvider();
            CurrentMaxZoom = MapProviders[currentProviderIndex].Item2;
        }

        /// <summary>
        /// True only while a parsed measurement with at least one route segment is held;
        /// DrawRouteOnMap clears the measurement when route building fails.
        /// </summary>
        public bool HasMeasurement() => CurrentMeasurement != null;

        /// <summary>
        /// Acts only on markers already built by FilterMarkers, changing their visibility without
        /// rebuilding or reclassifying them.
        /// </summary>
        public void ApplyGasRangeMask(GasRange range, GasRangeMask mask)
        {
            ApplyGasRangeMask_Simple(range, mask);
        }

        private void ApplyGasRangeMask_Simple(GasRange range, GasRangeMask mask)
        {
            // Bands are half-open, so a marker at exactly YellowFrom ppm follows the yellow mask,
            // not green. With GreenFrom 5 and YellowFrom 10, a 9.9 ppm marker follows the green
            // mask and a 10 ppm marker follows yellow.
            this.Show_Hide_Markers(range.GreenFrom, range.YellowFrom, !mask.IsGreenMasked);
            this.Show_Hide_Markers(range.YellowFrom, range.OrangeFrom, !mask.IsYellowMasked);
            this.Show_Hide_Markers(range.OrangeFrom, range.RedFrom, !mask.IsOrangeMasked);
            this.Show_Hide_Markers(range.RedFrom, !mask.IsRedMasked); //starts with red and ends with infinity
            // Purple markers are toggled as a whole, independent of their CH4 value.
            Show_Hide_Purple_Markers(!mask.IsPurpleMasked);
        }

        /// <summary>
        /// Splits readings into consecutive segments of two kinds: runs of fixed points, and gap
        /// segments. A gap segment starts at a fixed point, holds the non-fixed points after it and
        /// ends at the next fixed point. Neighbouring segments share their boundary point, so drawn
        /// lines join. For F F N N F F the result is [F0,F1], [F1,N2,N3,F4] and [F4,F5]. Fewer than
        /// two points give an empty list.
        /// </summary>
        public static List<List<DataPoint>> GetSegments(List<DataPoint> points)
        {
            List<List<DataPoint>> result;
            if (points == null || points.Count < 2)
            {
                result = new List<List<DataPoint>>();
            }
            else
            {
                var retVal = new List<List<DataPoint>>();

                var buffer = new List<DataPoint>();

                // Non-fixed points before the first fix are never buffered, since the buffer stays
                // empty until a fixed point arrives.
                if (points[0].IsGpsStatusFixed())
                {
                    buffer.Add(points[0]);
                }

                // The first and last points are handled outside the loop, so every cur here has
                // both a prev and a next.
                for (int i = 1, length = points.Count; i < length - 1; i++)
                {
                    var prev = points[i - 1];
                    var cur = points[i];
                    var next = points[i + 1];
                    if (cur.IsGpsStatusFixed())
                    {
                        // A fix after a gap closes the gap segment with cur as its end and starts
                        // the next segment at cur.
                        if (buffer.Any() && !prev.IsGpsStatusFixed())
                        {
                            buffer.Add(cur);
                            retVal.Add(buffer);
                            buffer = new List<DataPoint>() { cur };
                            continue;
                        }
                        // A fix followed by a gap closes the fixed run at cur, which then also
                        // opens the gap segment.
                        if (buffer.Any() && !next.IsGpsStatusFixed())
                        {
                            buffer.Add(cur);
                            retVal.Add(buffer);
                            buffer = new List<DataPoint>() { cur };
                            continue;
                        }
                        buffer.Add(cur);
                        continue;
                    }
                    // Non-fixed points join only an open buffer, so they always lie after some
                    // fix.
                    if (buffer.Any()) buffer.Add(cur);
                }
                // If the log ends without a fix, the open buffer (a trailing gap or a lone last
                // fixed point) is dropped, so F F F N yields only [F0,F1,F2]. A log whose only fix
                // is its last point gives the single-point segment [Flast].
                if (points.Last().IsGpsStatusFixed())
                {
                    buffer.Add(points.Last());
                    retVal.Add(buffer);
                }
                result = retVal;
            }
            return result;
        }

        /// <summary>
        /// Drops fixed readings that imply a jump faster than speedLimit and thins the rest into
        /// copies carrying the CH4 peak since the previous kept reading. The first and last points
        /// are never returned, so a list of fewer than three points gives an empty result.
        /// Non-fixed readings pass through as the original objects. A fixed reading right after a
        /// non-fixed one is dropped.
        /// </summary>
        public static List<DataPoint> FilterOutAboveSpeed(List<DataPoint> points, double speedLimit)
        {
            if (points == null || points.Count == 0)
            {
                return new List<DataPoint>();
            }

            // Set to the last good point before a too-fast jump. While it is set, fixed readings
            // are dropped until one lies within speedLimit of it.
            DataPoint breakPoint = null;
            // Highest-CH4 reading seen since the last kept point. A comparison with a missing ppm
            // value on either side is false, so such readings never replace it.
            DataPoint max = points[0];

            var result = new List<DataPoint>();
            for (int i = 1, length = points.Count; i < length - 1; i++)
            {
                var prev = points[i - 1];
                var cur = points[i];

                // max is null just after a point was kept, so the next reading starts a new
                // stretch.
                if (max == null)
                {
                    max = cur;
                }
                else
                {
                    if (max.Ch4InPPM < cur.Ch4InPPM)
                    {
                        max = cur;
                    }
                }

                if (cur.IsGpsStatusFixed())
                {
                    if (prev.IsGpsStatusFixed())
                    {
                        if (breakPoint != null)
                        {
                            // The reading that ends the jump is itself dropped, and keeping
                            // resumes after it. Example: A to F all fixed, limit 10, speeds A→B 5,
                            // B→C 50, B→D 8, D→E 6. B is kept, C sets the break at B, D clears it
                            // and is dropped, E is kept, and F, being last, is never returned.
                            if (breakPoint.SpeedTo(cur) <= speedLimit)
                            {
                                breakPoint = null;
                            }
                        }
                        else
                        {
                            if (prev.SpeedTo(cur) > speedLimit)
                            {
                                breakPoint = prev;
                            }
                            else
                            {
                                // CopyValuesTo runs before max is reset, so the kept point carries
                                // the peak of the stretch it closes. The kept point is a copy (its
                                // row, GPS status and position), so the measurement's own points
                                // stay as they were read.
                                var kept = new DataPoint(cur.Row) { GpsStatus = cur.GpsStatus, Satellites = cur.Satellites, Latitude = cur.Latitude, Longitude = cur.Longitude, Altitude = cur.Altitude };
                                max.CopyValuesTo(kept);
                                max = null;
                                result.Add(kept);
                            }
                        }
                    }
                }
                else
                {
                    // Non-fixed readings are kept uncopied and do not reset max, so the next kept
                    // fixed point carries a peak that can include them.
                    result.Add(cur);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns false and registers a fault in three cases: the file has no readings, no reading
        /// has a parsed date, or no route segment survives filtering. The first two leave the
        /// previously loaded measurement in place; the third clears it.
        /// </summary>
        public bool DrawRouteOnMap(string measurementFile, double speedLimit)
        {

            var newFormat = Measurements.NewClassifier(measurementFile).GetFormat();

            var newMeasurement = Measurements.ParseFormat(newFormat, new DataPointProducer());

            var newFile = measurementFile;

            if (!newMeasurement.Any())
            {
                FaultModel.RegisterFault(FaultPart.FILE_PARSE, FaultType.PARSE_ERROR_NO_DATA, "No mesaurements found in log file.");
                return false;
            }

            // DateTime.MinValue marks a date that failed to parse; one good date is enough to
            // accept the file.
            if (!newMeasurement.Any(dp => dp.DateTime != DateTime.MinValue))
            {
                FaultModel.RegisterFault(FaultPart.FILE_PARSE, FaultType.PARSE_ERROR_LOCALE_DATA, "Failed to parse date or time, probably another locale compared to when file was saved.");
                return false;   
            }

            // Stored before UpdateRoutes because that method reads CurrentMeasurement rather than
            // taking it as an argument.
            CurrentFormat = newFormat;
            CurrentMeasurement = newMeasurement;
            CurrentMeasurementFilename = newFile;

            if (UpdateRoutes(speedLimit))
            {
                return true;
            }
            // Cleared so HasMeasurement turns false, while MapRoutes still holds the earlier
            // file's routes, since UpdateRoutes did not replace them.
            CurrentFormat = null;
            CurrentMeasurement = null;
            CurrentMeasurementFilename = null;
            return false;
        }

        /// <summary>
        /// Needs a current measurement, as it dereferences CurrentMeasurement without a check. On
        /// success MapRoutes is replaced with a new list in segment order. When no segment is left
        /// it registers a fault and leaves MapRoutes as it was.
        /// </summary>
        public bool UpdateRoutes(double speedLimit)
        {
            List<List<DataPoint>> segments = GetSegments(FilterOutAboveSpeed(CurrentMeasurement.ToList(), speedLimit));
            
            if (!segments.Any())
            {
                FaultModel.RegisterFault(FaultPart.FILE_PARSE, FaultType.PARSE_ERROR_NO_DATA_AFTER_FILTER, "After filtering no valid segments left.");
                return false;
            }
            
            List<GMapRoute> routes = new List<GMapRoute>();

            foreach (List<DataPoint> segment in segments)
            {
                // In a gap segment, segment[1] is the first non-fixed point. Only that segment
                // type takes the else branch and is drawn as one dashed straight line from the
                // first point to the last. A one-point segment (a log whose only fix is its last
                // reading) is a fixed route of that point.
                if (segment.Count == 1 || segment[1].IsGpsStatusFixed())
                {
                    // Lazy projection, enumerated when GMapRoute is built on the UI thread. All
                    // points of this segment kind are fixed readings, and .Value throws if one
                    // lacks a coordinate.
                    var track = segment.Select(dp => new PointLatLng(dp.Latitude.Value, dp.Longitude.Value));

                    // Invoke runs the delegate on the UI thread and waits for it, so the route is
                    // already in routes before the loop moves on and MapRoutes is assigned.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {

                        var route = new GMapRoute(track)
                        {
                            Shape = new Path()
                            {
                                Stroke = Application.Current.Resources["MapGPSFixLine"] as SolidColorBrush,
                                StrokeThickness = 2
                            }
                        };


                        routes.Add(route);
                    }));
                }
                else
                {
                    // Only the two ends are drawn; the positions of the non-fixed points in
                    // between are not used.
                    var first = segment.First();
                    var last = segment.Last();

                    var track = new List<PointLatLng>()
                    {
                        new PointLatLng(first.Latitude.Value, first.Longitude.Value),
                        new PointLatLng(last.Latitude.Value, last.Longitude.Value)
                    };


                    // With a one-value dash array, WPF alternates dashes and gaps of that length,
                    // measured in stroke thickness units.
                    var route = new GMapRoute(track)
                    {
                        Shape = new Path()
                        {
                            Stroke = Application.Current.Resources["MapNoFixLine"] as SolidColorBrush,
                            StrokeThickness = 3,
                            StrokeDashArray = new DoubleCollection() { 2 }
                        }
                    };
                    routes.Add(route);
                }
            }
            MapRoutes = routes;

            return true;
        }

        /// <summary>
        /// Shows or hides every colored marker at or above from ppm, with no upper bound; used for
        /// the red band. Hidden keeps the marker's layout space, unlike Collapsed.
        /// </summary>
        private void Show_Hide_Markers(int from, bool visible)
        {
            dpMarkerMapping
                .Where(kvp => kvp.Key.Ch4InPPM.HasValue && kvp.Key.Ch4InPPM.Value.CompareTo(from) >= 0)
                .Select(kvp => kvp.Value)
                .ToList()
                .ForEach((marker) =>
                {
                    marker.Shape.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
                });
        }

        /// <summary>
        /// Covers the range [from, to). Keys without a ppm value are not expected here, since
        /// dpMarkerMapping only holds points that had one.
        /// </summary>
        private void Show_Hide_Markers(int from, int to, bool visible)
        {
            dpMarkerMapping
                .Where(kvp => kvp.Key.Ch4InPPM.Value.CompareTo(from) >= 0)
                .Where(kvp => kvp.Key.Ch4InPPM.Value.CompareTo(to) < 0)
                .Select(kvp => kvp.Value)
                .ToList()
                .ForEach((marker) =>
                {
                    marker.Shape.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
                });
        }

        private void Show_Hide_Purple_Markers(bool visible)
        {
            purpleMarkers
                .ForEach((marker) =>
                {
                    marker.Shape.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
                });
        }

        /// <summary>
        /// Throws for FilterLevel.None or any unlisted level; callers skip None before building a
        /// marker.
        /// </summary>
        private static int GetMarkerZIndexLevel(FilterLevel level)
        {
            switch (level)
            {
                case FilterLevel.Green:
                    return ZIndexMarkerGreen;
                case FilterLevel.Yellow:
                    return ZIndexMarkerYellow;
                case FilterLevel.Orange:
                    return ZIndexMarkerOrange;
                case FilterLevel.Red:
                    return ZIndexMarkerRed;
                case FilterLevel.Purple:
                    return ZIndexMarkerPurple;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Uses the same levels as the z-index switch; the returned image also sizes the marker
        /// offset.
        /// </summary>
        private static BitmapImage FromLevel(FilterLevel level)
        {
            switch (level)
            {
                case FilterLevel.Green:
                    return Marker.GreenMarker;
                case FilterLevel.Yellow:
                    return Marker.YellowMarker;
                case FilterLevel.Orange:
                    return Marker.OrangeMarker;
                case FilterLevel.Red:
                    return Marker.RedMarker;
                case FilterLevel.Purple:
                    return Marker.PurpleMarker;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Places the marker at the reading's own coordinates; only fixed readings reach this
        /// method.
        /// </summary>
        private GMapMarker FromDataPointAndLevel(DataPoint dp, FilterLevel level)
        {
            var marker = new GMapMarker(new PointLatLng(dp.Latitude.Value, dp.Longitude.Value));

            //set position relative to the image size
            var image = FromLevel(level);

            // Shifting left by half the width and up by the full height puts the image's bottom
            // centre on the coordinate.
            marker.Offset = new Point(-image.Width / 2, -image.Height);
            marker.ZIndex = GetMarkerZIndexLevel(level);

            // The label shows the row, the CH4 value in the reading's own unit (or ">" when it is
            // infinite), the date in general format and the mode.
            marker.Shape = new Marker(marker, $"#{dp.Row}\n" +
                                    $"CH4 - " + (double.IsInfinity(dp.Ch4.Value) ? ">" : dp.Ch4.Value.ToString()) + $" {dp.Unit}\n" +
                                    $"{dp.DateTime:G}\n" +
                                    dp.Mode
                                    , image) { Visibility = Visibility.Visible };

            return marker;
        }

        /// <summary>
        /// True when a CH4 ppm value exists and is at least GreenFrom. There is no upper bound, so
        /// any reading that would get a colored band passes. Used only to screen purple candidates.
        /// </summary>
        private static bool IsInRange(DataPoint dp, GasRange gasRange)
        {
            if (!dp.Ch4InPPM.HasValue || (dp.Ch4InPPM.Value.CompareTo(gasRange.GreenFrom) < 0))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Non-fixed readings are purple whatever their concentration. Fixed ones get the highest
        /// band whose lower bound they reach, tested from red down. With GreenFrom 5, YellowFrom
        /// 10, OrangeFrom 25 and RedFrom 50, 30 ppm is orange, 50 is red and 3 is None.
        /// </summary>
        private static FilterLevel GetFilterLevel(DataPoint dp, GasRange gasRange)
        {
            ValidationUtil.RequireTrue(dp.Ch4InPPM.HasValue, "There is no CH4 value in PPM.");

            if (!dp.IsGpsStatusFixed())
            {
                return FilterLevel.Purple;
            }

            var currentConcentrationPPM = dp.Ch4InPPM.Value;

            if (currentConcentrationPPM.CompareTo(gasRange.RedFrom) >= 0)
            {
                return FilterLevel.Red;
            }

            if (currentConcentrationPPM.CompareTo(gasRange.OrangeFrom) >= 0)
            {
                return FilterLevel.Orange;
            }

            if (currentConcentrationPPM.CompareTo(gasRange.YellowFrom) >= 0)
            {
                return FilterLevel.Yellow;
            }

            if (currentConcentrationPPM.CompareTo(gasRange.GreenFrom) >= 0)
            {
                return FilterLevel.Green;
            }

            return FilterLevel.None;
        }

        /// <summary>
        /// Returns count evenly spaced points strictly between from and to, without the endpoints.
        /// For example, from 0 to 10 with count 4 gives 2, 4, 6 and 8.
        /// </summary>
        private List<Tuple<double, double>> Interpolate(Tuple<double, double> from, Tuple<double, double> to, int count)
        {
            var interpolatedPoints = new List<Tuple<double, double>>();

            double latIncrement = (to.Item1 - from.Item1) / (count + 1);
            double longIncrement = (to.Item2 - from.Item2) / (count + 1);

            for (int i = 1; i <= count; i++)
            {
                interpolatedPoints.Add(Tuple.Create(from.Item1 + i * latIncrement, from.Item2 + i * longIncrement));
            }

            return interpolatedPoints;
        }

        /// <summary>
        /// Places a marker for non-fixed reading dp at index in points, estimating its position
        /// from the nearest fixed neighbours in that list.
        /// </summary>
        private GMapMarker GetPurpleMarker(DataPoint dp, List<DataPoint> points, int index)
        {
            // With no fix anywhere there is no position to borrow; FilterMarkers logs a warning
            // for the null result.
            if (points.All(p => !p.IsGpsStatusFixed()))
            {
                return null;
            }

            // noFixBefore stays true only when no fixed point is found before index. noFixAfter works
            // the same way after index.
            var noFixBefore = true;
            DataPoint prevFixPoint = null;


            // Counts the non-fixed readings strictly between the previous fix and dp.
            var numPointsPreceding = 0;
            for (int i = index - 1; i >= 0; i--)
            {
                var p = points[i];
                if (p.IsGpsStatusFixed())
                {
                    noFixBefore = false;
                    prevFixPoint = p;
                    break;
                }
                numPointsPreceding++;
            }

            var noFixAfter = true;
            DataPoint nextFixPoint = null;

            var numPointsFollowing = 0;
            for (int i = index + 1; i < points.Count; i++)
            {
                var p = points[i];
                if (p.IsGpsStatusFixed())
                {
                    noFixAfter = false;
                    nextFixPoint = p;
                    break;
                }
                numPointsFollowing++;
            }

            PointLatLng? geoCoords = null;

            // With a fix on only one side, the marker sits on that fix.
            if(noFixBefore && !noFixAfter)
            {
                geoCoords = new PointLatLng(nextFixPoint.Latitude.Value, nextFixPoint.Longitude.Value);
            }
            
            if(!noFixBefore && noFixAfter)
            {
                geoCoords = new PointLatLng(prevFixPoint.Latitude.Value, prevFixPoint.Longitude.Value);
            }

            // Interpolating as many points as there are non-fixed readings in the gap gives each
            // its own slot, with dp at numPointsPreceding. Example: fixes at (0,0) and (0,4) with
            // three non-fixed readings between. For the middle one, preceding and following are 1
            // and count is 3, giving (0,1), (0,2), (0,3); index 1 gives (0,2).
            if (!noFixBefore && !noFixAfter)
            {
                // interpolate
                var interpolated = Interpolate(Tuple.Create(prevFixPoint.Latitude.Value, prevFixPoint.Longitude.Value), Tuple.Create(nextFixPoint.Latitude.Value, nextFixPoint.Longitude.Value), numPointsPreceding + numPointsFollowing + 1)[numPointsPreceding];
                geoCoords = new PointLatLng(interpolated.Item1, interpolated.Item2);
            }

            // Holds because the earlier All check guarantees a fix somewhere, and dp itself is not
            // fixed, so one of the three cases above applied.
            ValidationUtil.RequireTrue(geoCoords != null, "This should always be true.");

            var marker = new GMapMarker(geoCoords.Value);

            //set position relative to the image size
            var image = FromLevel(FilterLevel.Purple);

            marker.Offset = new Point(-image.Width / 2, -image.Height);
            marker.ZIndex = GetMarkerZIndexLevel(FilterLevel.Purple);

            marker.Shape = new Marker(marker, $"#{dp.Row}\n" +
                                    $"CH4 - " + (double.IsInfinity(dp.Ch4.Value) ? ">" : dp.Ch4.Value.ToString()) + $" {dp.Unit}\n" +
                                    $"{dp.DateTime:G}\n" +
                                    dp.Mode
                                    , image) { Visibility = Visibility.Visible };

            return marker;
        }

        /// <summary>
        /// Does nothing when no measurement is loaded, so earlier markers stay. Otherwise it
        /// rebuilds dpMarkerMapping, purpleMarkers and MapMarkers from scratch. New markers start
        /// visible, so a mask applied earlier must be applied again.
        /// </summary>
        public void FilterMarkers(IFilterStrategy filterStrategy, GasRange gasRange, double speedLimit)
        {
            if (!HasMeasurement())
            {
                return;
            }

            // Purple is excluded here, so only fixed readings reach the strategy and the speed
            // filter; the speed filter returns copies carrying stretch peaks.
            var filteredVals = FilterOutAboveSpeed(filterStrategy.Filter(CurrentMeasurement
                    .Where((dp) => !dp.IsEthaneAnalysis())
                    .Where((dp) => dp.Ch4InPPM.HasValue)
                    .Where((dp) => GetFilterLevel(dp, gasRange) != FilterLevel.Purple)
                    .ToList()), speedLimit
                    );

            dpMarkerMapping = new Dictionary<DataPoint, GMapMarker>();
            // Readings with exactly the same coordinates collapse to the one with the highest ppm,
            // so one marker is built per location.
            foreach (var dp in filteredVals
                    .GroupBy(dp => Tuple.Create(dp.Latitude, dp.Longitude))
                    .Select(group => group.OrderByDescending(ele => ele.Ch4InPPM).First())
                    .ToList())
            {
                var level = GetFilterLevel(dp, gasRange);
                // Readings below GreenFrom get no marker.
                if (level == FilterLevel.None)
                {
                    continue;
                }

                var marker = FromDataPointAndLevel(dp, level);

                dpMarkerMapping.Add(dp, marker);
            }

            purpleMarkers = new List<GMapMarker>();
            // Unlike the colored set, GC readings are excluded here. Fixed readings stay in the
            // list because GetPurpleMarker needs them as anchors. Passing index i ties each
            // reading to its neighbours in this list, not in the full measurement.
            var purpleCandidates = CurrentMeasurement
                    .Where((dp) => !dp.IsEthaneAnalysis())
                    .Where((dp) => !dp.IsGc())
                    .Where((dp) => dp.Ch4InPPM.HasValue)
                    .ToList();
            for (int i = 0; i < purpleCandidates.Count; i++)
            {
                var dp = purpleCandidates[i];

                if (GetFilterLevel(dp, gasRange) == FilterLevel.Purple && IsInRange(dp, gasRange))
                {
                    var marker = GetPurpleMarker(dp, purpleCandidates, i);
                    if(marker != null)
                    {
                        purpleMarkers.Add(marker);
                    }
                    else
                    {
                        // i + 1 is the 1-based position in the candidate list, not the reading's
                        // row.
                        IrwinLogger.Get().Warn($"Marker is null. Line = {i + 1}, Filename = {CurrentMeasurementFilename}");
                    }
                }
            }

            // Replaced wholesale; the new set is not merged with markers from earlier calls.
            MapMarkers = new HashSet<GMapMarker>(dpMarkerMapping.Select(kvp => kvp.Value).Concat(purpleMarkers));
        }
    }
}

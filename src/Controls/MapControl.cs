/*
 * Wraps the GMap.NET WPF map so that a view model can drive it through bindings. Each dependency
 * property has a change callback that copies the new value onto the base map: the provider and
 * zoom bounds onto MapProvider, MaxZoom and MinZoom, and marker sets and route lists into the
 * shared Markers collection. Route changes also recentre the map on the midpoint of all route
 * points, found by AverageCoordinate, and set a fixed zoom. Reloading, and running
 * MapCreatedCommand, happen only once the control is loaded, so values bound before loading are
 * just stored on the map.
 */
namespace IRwin.Controls
{
    using GMap.NET;
    using GMap.NET.MapProviders;
    using GMap.NET.WindowsPresentation;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Windows;
    using System.Windows.Input;

    public class MapControl : GMapControl
    {
        /// <summary>
        /// The three Reloadable properties only forward their values to MapProvider, MaxZoom and
        /// MinZoom through their change callbacks.
        /// </summary>
        public static readonly DependencyProperty ReloadableGmapProviderProperty = DependencyProperty.Register("ReloadableGmapProvider", typeof(GMapProvider), typeof(MapControl), new PropertyMetadata(GMapProviderPropertyChanged));
        public static readonly DependencyProperty ReloadableMaxZoomProperty = DependencyProperty.Register("ReloadableMaxZoom", typeof(int), typeof(MapControl), new PropertyMetadata(MaxZoomPropertyChanged));
        public static readonly DependencyProperty ReloadableMinZoomProperty = DependencyProperty.Register("ReloadableMinZoom", typeof(int), typeof(MapControl), new PropertyMetadata(MinZoomPropertyChanged));
        public static readonly DependencyProperty MapCreatedCommandProperty = DependencyProperty.Register("MapCreatedCommand", typeof(ICommand), typeof(MapControl), new UIPropertyMetadata(null));
        public static readonly DependencyProperty BindableMarkersProperty =
            DependencyProperty.Register("BindableMarkers", typeof(HashSet<GMapMarker>), typeof(MapControl), new PropertyMetadata(BindableMarkersPropertyChanged));

        public static readonly DependencyProperty BindableGmapRouteProperty =
            DependencyProperty.Register("BindableGmapRoute", typeof(List<GMapRoute>), typeof(MapControl), new PropertyMetadata(BindableGmapRoutePropertyChanged));

        public MapControl()
        {
            this.Position = new GMap.NET.PointLatLng(48.888447, 2.237838);
            Manager.Mode = AccessMode.ServerAndCache;
            ScaleMode = ScaleModes.Dynamic;
            DragButton = MouseButton.Left;
            // WebProxy is static on GMapProvider, so this proxy setting applies to every provider
            // in the process, not just this control.
            GMapProvider.WebProxy = WebRequest.DefaultWebProxy;
        }
        /// <summary>
        /// Returns (latitude, longitude) of the midpoint between two points; argument order does
        /// not matter because min and max are taken first. Latitude is a plain mean, for example 10
        /// and 20 give 15.
        /// </summary>
        public static Tuple<double, double> AverageCoordinate(double lat1, double long1, double lat2, double long2)
        {
            double minLat = Math.Min(lat1, lat2);
            double maxLat = Math.Max(lat1, lat2);
            double minLong = Math.Min(long1, long2);
            double maxLong = Math.Max(long1, long2);
            double averageLat = (maxLat + minLat) / 2;
            double averageLong = (maxLong + minLong) / 2;
            // When the longitudes lie more than 180 apart, the shorter way between them crosses
            // the ±180 line and the midpoint is taken there. For example, -170 and 170 give a
            // margin of 360-170-170=20 and a result of -170-10=-180, while -1.5 and 2.3 keep the
            // plain average 0.4. A result below -180 is wrapped back by adding 360.
            if ((maxLong - minLong).CompareTo(180) > 0)
            {
                double crossLinePassageMargin = 360 + minLong - maxLong;
                averageLong = minLong - crossLinePassageMargin / 2;
                if (averageLong.CompareTo(-180) < 0)
                {
                    averageLong = averageLong + 360;
                }
            }

            return Tuple.Create(averageLat, averageLong);
        }

        private static void GMapProviderPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            MapControl control = (MapControl)source;
            GMapProvider value = (GMapProvider)e.NewValue;
            control.MapProvider = value;
            // The provider is always assigned, but the tiles are reloaded only after loading.
            if (control.IsLoaded)
                control.ReloadMap();
        }

        /// <summary>
        /// Clamps the current zoom into the new bound; for example, Zoom 18 with a new maximum of
        /// 15 becomes 15. No check keeps the maximum above the minimum.
        /// </summary>
        private static void MaxZoomPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            MapControl control = (MapControl)source;
            int value = (int)e.NewValue;
            control.MaxZoom = value;
            if (control.Zoom > value)
                control.Zoom = value;
        }

        /// <summary>
        /// Mirror of the maximum case: Zoom 3 with a new minimum of 5 becomes 5.
        /// </summary>
        private static void MinZoomPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            MapControl control = (MapControl)source;
            int value = (int)e.NewValue;
            control.MinZoom = value;
            if (control.Zoom < value)
                control.Zoom = value;
        }

        public ICommand MapCreatedCommand
        {
            get { return (ICommand)GetValue(MapCreatedCommandProperty); }
            set { SetValue(MapCreatedCommandProperty, value); }
        }
        public GMapProvider ReloadableGmapProvider
        {
            get { return (GMapProvider)GetValue(ReloadableGmapProviderProperty); }
            set { SetValue(ReloadableGmapProviderProperty, value); }
        }
        public int ReloadableMaxZoom
        {
            get { return (int)GetValue(ReloadableMaxZoomProperty); }
            set { SetValue(ReloadableMaxZoomProperty, value); }
        }
        public int ReloadableMinZoom
        {
            get { return (int)GetValue(ReloadableMinZoomProperty); }
            set { SetValue(ReloadableMinZoomProperty, value); }
        }

        /// <summary>
        /// Removes every marker of the old set from Markers, then adds the new ones; markers added
        /// to Markers by other code stay. The callback fires only when a different set instance is
        /// assigned, so adding to the bound set in place does not reach the map.
        /// </summary>
        private static void BindableMarkersPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            MapControl mapControl = (MapControl)source;
            HashSet<GMapMarker> markers = (HashSet<GMapMarker>)e.NewValue;

            if (e.OldValue != null)
            {
                (((HashSet<GMapMarker>)e.OldValue).ToList()).ForEach(marker =>
                {
                    mapControl.Markers.Remove(marker);
                });
            }

            // A null or empty set only clears the old markers.
            if (markers != null && markers.Count > 0)
            {
                foreach (GMapMarker marker in markers)
                {
                    mapControl.Markers.Add(marker);
                }
            }

            if (mapControl.IsLoaded)
            {
                mapControl.ReloadMap();
                // Runs only after the control is loaded, and only when a MapCreatedCommand is bound.
                mapControl.MapCreatedCommand?.Execute(mapControl);
            }
        }

        public HashSet<GMapMarker> BindableMarkers
        {
            get { return (HashSet<GMapMarker>)GetValue(BindableMarkersProperty); }
            set { SetValue(BindableMarkersProperty, value); }
        }

        /// <summary>
        /// Routes go into the same Markers collection as markers, so the old list's routes are
        /// removed first. A null or empty list only removes them and leaves position and zoom
        /// unchanged.
        /// </summary>
        private static void BindableGmapRoutePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            MapControl mapControl = (MapControl)source;
            List<GMapRoute> routes = (List<GMapRoute>)e.NewValue;

            if (e.OldValue != null)
            {
                ((List<GMapRoute>)e.OldValue).ForEach(route =>
                {
                    mapControl.Markers.Remove(route);
                });
            }

            if (routes != null && routes.Count > 0)
            {
                routes.ForEach(route =>
                {
                    mapControl.Markers.Add(route);
                });

                // Every route needs at least one point, because Min/Max throw on an empty
                // sequence; an empty list leaves the map where it is. The map centres on the
                // bounding box of all points.
                double minLat = routes.Min(r => r.Points.Min(p => p.Lat));
                double maxLat = routes.Max(r => r.Points.Max(p => p.Lat));
                double minLong = routes.Min(r => r.Points.Min(p => p.Lng));
                double maxLong = routes.Max(r => r.Points.Max(p => p.Lng));
                // The bounding box corners are passed as the two points. If the route longitudes
                // span from -170 to 170, the 340-wide gap exceeds 180 and the centre is placed at
                // -180.
                Tuple<double, double> averageCoordinate = AverageCoordinate(minLat, minLong, maxLat, maxLong);

                mapControl.Position = new PointLatLng(averageCoordinate.Item1, averageCoordinate.Item2);
                // The zoom is always set to 15, whatever the size of the bounding box.
                mapControl.Zoom = 15;
                if (mapControl.IsLoaded)
                    mapControl.ReloadMap();
            }
        }

        /// <summary>
        /// As with BindableMarkers, a new list instance must be assigned for the map to update.
        /// </summary>
        public List<GMapRoute> BindableGmapRoute
        {
            get { return (List<GMapRoute>)GetValue(BindableGmapRouteProperty); }
            set { SetValue(BindableGmapRouteProperty, value); }
        }
    }
}

// Stand-in for the GMap.NET map library, written for this project because no registry here
// serves it. It draws no map tiles: the control is a plain panel that places each marker's shape
// at its coordinate (Web Mercator pixels around the control's Position at its Zoom) and draws
// routes as lines, so that the project's code can run.

namespace GMap.NET.WindowsPresentation
{
    using GMap.NET.MapProviders;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;

    /// <summary>
    /// How the map would scale tiles between zoom levels. Stored only.
    /// </summary>
    public enum ScaleModes
    {
        Dynamic,
    }

    /// <summary>
    /// A UI element pinned to a coordinate. Offset moves the shape's top-left corner, in pixels,
    /// away from the coordinate.
    /// </summary>
    public class GMapMarker
    {
        private PointLatLng position;
        private Point offset;
        private int zIndex;
        private UIElement shape;

        public GMapMarker(PointLatLng position)
        {
            this.position = position;
        }

        /// <summary>
        /// Raised when any property changes, so the map showing the marker can update it.
        /// </summary>
        internal event EventHandler Changed;

        public PointLatLng Position
        {
            get { return position; }
            set { position = value; OnChanged(); }
        }

        public Point Offset
        {
            get { return offset; }
            set { offset = value; OnChanged(); }
        }

        public int ZIndex
        {
            get { return zIndex; }
            set { zIndex = value; OnChanged(); }
        }

        public UIElement Shape
        {
            get { return shape; }
            set { shape = value; OnChanged(); }
        }

        private void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A line through a list of coordinates. When its Shape is a Path, the map replaces the
    /// path's Data with the projected line; other shapes are placed like a marker at the first
    /// point.
    /// </summary>
    public class GMapRoute : GMapMarker
    {
        public GMapRoute(IEnumerable<PointLatLng> points) : base(default(PointLatLng))
        {
            Points = new List<PointLatLng>(points);
            if (Points.Count > 0)
            {
                Position = Points[0];
            }
        }

        public List<PointLatLng> Points { get; }
    }

    /// <summary>
    /// A map without tiles: a plain background with the markers' shapes laid out on it. The shape
    /// of each marker in Markers becomes a child of the panel. The map can be dragged with
    /// DragButton and zoomed with the mouse wheel between MinZoom and MaxZoom.
    /// </summary>
    public class GMapControl : Panel
    {
        private const double TileSize = 256;
        private const double MaxLatitude = 85.05112878;

        /// <summary>
        /// Every marker in Markers, with the shape currently shown for it (null for none).
        /// </summary>
        private readonly Dictionary<GMapMarker, UIElement> shown = new Dictionary<GMapMarker, UIElement>();
        private PointLatLng position;
        private double zoom = 10;
        private bool dragging;
        private Point dragStart;
        private Point dragStartCenter;

        public GMapControl()
        {
            Background = new SolidColorBrush(Color.FromRgb(0xE5, 0xE3, 0xDF));
            ClipToBounds = true;
            Markers.CollectionChanged += Markers_CollectionChanged;
        }

        public GMapManager Manager => GMapManager.Instance;

        /// <summary>
        /// The chosen tile source. Stored only, as no tiles are drawn.
        /// </summary>
        public GMapProvider MapProvider { get; set; }

        public ScaleModes ScaleMode { get; set; } = ScaleModes.Dynamic;
        public MouseButton DragButton { get; set; } = MouseButton.Left;
        public int MinZoom { get; set; } = 1;
        public int MaxZoom { get; set; } = 20;
        public ObservableCollection<GMapMarker> Markers { get; } = new ObservableCollection<GMapMarker>();

        /// <summary>
        /// The coordinate shown at the centre of the control.
        /// </summary>
        public PointLatLng Position
        {
            get { return position; }
            set { position = value; InvalidateArrange(); }
        }

        /// <summary>
        /// At zoom z the whole world is 256 * 2^z pixels wide. The value is not clamped here.
        /// </summary>
        public double Zoom
        {
            get { return zoom; }
            set { zoom = value; ReloadMap(); }
        }

        private double WorldSize => TileSize * Math.Pow(2, Zoom);

        /// <summary>
        /// Redraws the route lines and places every shape again. There are no tiles to reload.
        /// </summary>
        public void ReloadMap()
        {
            foreach (KeyValuePair<GMapMarker, UIElement> pair in shown)
            {
                UpdateRouteGeometry(pair.Key, pair.Value);
            }
            InvalidateArrange();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in Children)
            {
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }
            return new Size(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width,
                            double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double size = WorldSize;
            Point center = ToWorld(Position);
            foreach (KeyValuePair<GMapMarker, UIElement> pair in shown)
            {
                if (pair.Value == null)
                {
                    continue;
                }
                GMapMarker marker = pair.Key;
                PointLatLng anchor = marker is GMapRoute route && route.Points.Count > 0 ? route.Points[0] : marker.Position;
                Point world = ToWorld(anchor);
                // The copy of the world nearest the centre is used, so markers near the ±180 line
                // show on the side the map is looking at.
                double x = finalSize.Width / 2 + Nearest(world.X, center.X, size) - center.X + marker.Offset.X;
                double y = finalSize.Height / 2 + world.Y - center.Y + marker.Offset.Y;
                pair.Value.Arrange(new Rect(new Point(x, y), pair.Value.DesiredSize));
            }
            return finalSize;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.ChangedButton == DragButton && CaptureMouse())
            {
                dragging = true;
                dragStart = e.GetPosition(this);
                dragStartCenter = ToWorld(Position);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragging)
            {
                Vector moved = e.GetPosition(this) - dragStart;
                Position = FromWorld(dragStartCenter - moved);
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (dragging && e.ChangedButton == DragButton)
            {
                ReleaseMouseCapture();
            }
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            dragging = false;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            Zoom = Math.Max(MinZoom, Math.Min(MaxZoom, Math.Round(Zoom) + Math.Sign(e.Delta)));
        }

        private void Markers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A marker can be in Markers more than once; it is shown once and dropped only when
            // its last entry goes.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                shown.Keys.Where(marker => !Markers.Contains(marker)).ToList().ForEach(Detach);
                Markers.ToList().ForEach(Attach);
            }
            if (e.OldItems != null)
            {
                e.OldItems.Cast<GMapMarker>().Where(marker => !Markers.Contains(marker)).ToList().ForEach(Detach);
            }
            if (e.NewItems != null)
            {
                e.NewItems.Cast<GMapMarker>().ToList().ForEach(Attach);
            }
        }

        private void Attach(GMapMarker marker)
        {
            if (marker == null || shown.ContainsKey(marker))
            {
                return;
            }
            shown.Add(marker, null);
            marker.Changed += Marker_Changed;
            ShowShape(marker);
            InvalidateArrange();
        }

        private void Detach(GMapMarker marker)
        {
            if (!shown.TryGetValue(marker, out UIElement shape))
            {
                return;
            }
            marker.Changed -= Marker_Changed;
            shown.Remove(marker);
            if (shape != null)
            {
                Children.Remove(shape);
            }
        }

        private void Marker_Changed(object sender, EventArgs e)
        {
            ShowShape((GMapMarker)sender);
            InvalidateArrange();
        }

        /// <summary>
        /// Swaps the child shown for the marker when its Shape was replaced, and applies ZIndex.
        /// </summary>
        private void ShowShape(GMapMarker marker)
        {
            UIElement old = shown[marker];
            if (old != marker.Shape)
            {
                if (old != null)
                {
                    Children.Remove(old);
                }
                if (marker.Shape != null)
                {
                    Children.Add(marker.Shape);
                }
                shown[marker] = marker.Shape;
            }
            if (marker.Shape != null)
            {
                SetZIndex(marker.Shape, marker.ZIndex);
                UpdateRouteGeometry(marker, marker.Shape);
            }
        }

        /// <summary>
        /// Gives a route's Path a line through its points, in pixels relative to the first point.
        /// Each point takes the copy of the world nearest the previous one, so a route over the
        /// ±180 line stays joined.
        /// </summary>
        private void UpdateRouteGeometry(GMapMarker marker, UIElement shape)
        {
            if (!(marker is GMapRoute route) || !(shape is Path path) || route.Points.Count == 0)
            {
                return;
            }
            double size = WorldSize;
            Point origin = ToWorld(route.Points[0]);
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(new Point(0, 0), false, false);
                double previousX = 0;
                foreach (PointLatLng point in route.Points.Skip(1))
                {
                    Point world = ToWorld(point);
                    previousX = Nearest(world.X - origin.X, previousX, size);
                    context.LineTo(new Point(previousX, world.Y - origin.Y), true, true);
                }
            }
            geometry.Freeze();
            path.Data = geometry;
        }

        /// <summary>
        /// Shifts x by whole world widths to the value nearest the reference.
        /// </summary>
        private static double Nearest(double x, double reference, double size)
        {
            return x + Math.Round((reference - x) / size) * size;
        }

        /// <summary>
        /// Web Mercator: pixels at the current zoom from the top-left corner of the world.
        /// </summary>
        private Point ToWorld(PointLatLng point)
        {
            double size = WorldSize;
            double lat = Math.Max(-MaxLatitude, Math.Min(MaxLatitude, point.Lat));
            double sinLat = Math.Sin(lat * Math.PI / 180);
            double x = (point.Lng + 180) / 360 * size;
            double y = (0.5 - Math.Log((1 + sinLat) / (1 - sinLat)) / (4 * Math.PI)) * size;
            return new Point(x, y);
        }

        private PointLatLng FromWorld(Point world)
        {
            double size = WorldSize;
            double y = Math.Max(0, Math.Min(size, world.Y));
            double lat = Math.Atan(Math.Sinh(Math.PI * (1 - 2 * y / size))) * 180 / Math.PI;
            double lng = world.X / size * 360 - 180;
            lng = ((lng + 180) % 360 + 360) % 360 - 180;
            return new PointLatLng(lat, lng);
        }
    }
}

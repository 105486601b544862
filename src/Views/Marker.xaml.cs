/*
 * Map marker content for GMap.NET that shows one of the shared coloured pin images and, while the
 * mouse is over the control, pops up a white title label above it. The constructor sets the image,
 * keeps the GMapMarker the control belongs to, and builds the popup and label. Loaded freezes
 * whatever image is current, mouse enter and leave open and close the popup, and ChangeSource
 * swaps in another image.
 */
using GMap.NET.WindowsPresentation;
using IRwin.Tools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IRwin.Views
{
    public partial class Marker : UserControl
    {
        /// <summary>
        /// Each of these static images is shared by every Marker, and WPF loads it from the IRwin
        /// assembly's Images resources through the pack URI.
        /// </summary>
        public static readonly BitmapImage RedMarker = new BitmapImage(new Uri("pack://application:,,,/IRwin;component/Images/red-marker.png"));
        public static readonly BitmapImage OrangeMarker = new BitmapImage(new Uri("pack://application:,,,/IRwin;component/Images/orange-marker.png"));
        public static readonly BitmapImage YellowMarker = new BitmapImage(new Uri("pack://application:,,,/IRwin;component/Images/yellow-marker.png"));
        public static readonly BitmapImage GreenMarker = new BitmapImage(new Uri("pack://application:,,,/IRwin;component/Images/green-marker.png"));
        public static readonly BitmapImage PurpleMarker = new BitmapImage(new Uri("pack://application:,,,/IRwin;component/Images/purple-marker.png"));

        private readonly GMapMarker marker;
        private readonly Popup popup;
        private readonly Label label;

        public Marker(GMapMarker marker, string title, BitmapImage imageSource)
        {
            InitializeComponent();
            icon.Source = imageSource.RequireNonNull();
            this.marker = marker.RequireNonNull();
            popup = new Popup();
            label = new Label();

            Loaded += Marker_Loaded;
            MouseEnter += Marker_MouseEnter;
            MouseLeave += Marker_MouseLeave;

            // Placement Top puts the popup above the icon, and the negative VerticalOffset lifts
            // it a further 10 device-independent units.
            popup.PlacementTarget = icon;
            popup.VerticalOffset = -10;
            popup.Placement = PlacementMode.Top;

            label.FontSize = 11;
            label.Content = title.RequireNonNull();
            label.Background = Brushes.White;
            label.Foreground = Brushes.Black;
            label.BorderBrush = Brushes.WhiteSmoke;
            label.BorderThickness = new Thickness(2);
            popup.Child = label;
        }

        /// <summary>
        /// The image object is replaced rather than changed, so an earlier source that was frozen
        /// is not affected.
        /// </summary>
        public void ChangeSource(BitmapImage source)
        {
            icon.Source = source;
        }

        /// <summary>
        /// Freezing makes the image read-only and usable across threads. When the source is one of
        /// the shared static images, it becomes frozen for every marker that uses it. The CanFreeze
        /// check skips sources that cannot be frozen.
        /// </summary>
        private void Marker_Loaded(object sender, RoutedEventArgs e)
        {
            if (icon.Source.CanFreeze)
            {
                icon.Source.Freeze();
            }
        }

        private void Marker_Unloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= Marker_Unloaded;
            Loaded -= Marker_Loaded;
            MouseEnter -= Marker_MouseEnter;
            MouseLeave -= Marker_MouseLeave;

            marker.Shape = null;
            icon.Source = null;
            icon = null;
        }

        private void Marker_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            popup.IsOpen = false;
        }

        /// <summary>
        /// The title is visible only while the pointer is over the marker, because leaving closes
        /// the popup again.
        /// </summary>
        private void Marker_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            popup.IsOpen = true;
        }
    }
}

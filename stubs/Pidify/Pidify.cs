// Stand-in for the Pidify PDF layout library, written for this project; it draws through PdfSharpCore.
// Namespace Pidify: page boxes (PointPair), areas, the layout enums and the shared drawing helpers.

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Pidify.Canvases;
using Pidify.Plottables;
using Pidify.Utils;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace Pidify
{
    /// <summary>
    /// Font families; types whose name says bold draw bold unless the text info gives a style.
    /// </summary>
    public enum FontType
    {
        Helvetica,
        Roboto,
        HorizontalBoldCouri,
        Regular
    }

    /// <summary>
    /// How an image fills its box.
    /// </summary>
    public enum ScaleType
    {
        /// <summary>Natural size, shrunk (keeping its shape) only if larger than the box.</summary>
        Keep,
        /// <summary>As large as fits inside the box, keeping its shape.</summary>
        Fit,
        /// <summary>Covers the whole box, keeping its shape; what overflows is cut off.</summary>
        Crop,
        /// <summary>Exactly the box width, height by shape (may leave the box).</summary>
        Width,
        /// <summary>Exactly the box height, width by shape (may leave the box).</summary>
        Height,
        /// <summary>The box width, but shrunk so the height stays inside the box.</summary>
        ScaleWidth,
        /// <summary>The box height, but shrunk so the width stays inside the box.</summary>
        ScaleHeight
    }

    /// <summary>
    /// Where a text or image sits in its box; each member sets the horizontal side, the vertical
    /// side or both.
    /// </summary>
    public enum GravityType
    {
        Left,
        Center,
        Horizontal,
        Top,
        BottomLeft,
        BottomRight
    }

    /// <summary>
    /// A box given as fractions of its parent: left, top, right, bottom, with y growing downward.
    /// </summary>
    public sealed class PointPair
    {
        public static readonly PointPair Full = new PointPair(0, 0, 1, 1);

        private PointPair(float fromX, float fromY, float toX, float toY)
        {
            FromX = fromX;
            FromY = fromY;
            ToX = toX;
            ToY = toY;
        }

        public float FromX { get; }

        public float FromY { get; }

        public float ToX { get; }

        public float ToY { get; }

        public float Width
        {
            get { return ToX - FromX; }
        }

        public float Height
        {
            get { return ToY - FromY; }
        }

        public static PointPair NewInstance(float fromX, float fromY, float toX, float toY)
        {
            return new PointPair(fromX, fromY, toX, toY);
        }

        /// <summary>
        /// This box in page points, taking parent as the whole.
        /// </summary>
        internal XRect Within(XRect parent)
        {
            return new XRect(Render.At(parent, FromX, FromY), Render.At(parent, ToX, ToY));
        }
    }

    /// <summary>
    /// A box on a page holding plottables, which are placed in fractions of the box and drawn in
    /// the order they were added.
    /// </summary>
    public sealed class Area
    {
        private readonly List<Plottable> plottables = new List<Plottable>();
        private readonly PointPair box;
        private readonly int page;

        private Area(PointPair box, int page)
        {
            this.box = box ?? throw new ArgumentNullException(nameof(box));
            this.page = page;
        }

        /// <param name="box">The area as fractions of the page.</param>
        /// <param name="page">1-based page number; the canvas adds pages up to it.</param>
        public static Area NewInstance(PointPair box, int page = 1)
        {
            return new Area(box, page);
        }

        public Area AddPlottable(Plottable plottable)
        {
            plottables.Add(plottable ?? throw new ArgumentNullException(nameof(plottable)));
            return this;
        }

        public void Draw(PdfSharpCanvas canvas)
        {
            PdfPage pdfPage;
            XGraphics gfx = canvas.GetGraphics(page, out pdfPage);
            XRect rect = box.Within(new XRect(0, 0, pdfPage.Width.Point, pdfPage.Height.Point));
            foreach (Plottable plottable in plottables)
            {
                plottable.Draw(gfx, pdfPage, rect);
            }
        }
    }

    /// <summary>
    /// Conversions from the System.Drawing and Pidify types to PdfSharpCore, and placement maths.
    /// </summary>
    internal static class Render
    {
        internal static XPoint At(XRect rect, double fractionX, double fractionY)
        {
            return new XPoint(rect.X + fractionX * rect.Width, rect.Y + fractionY * rect.Height);
        }

        internal static XColor Color(Color color)
        {
            return XColor.FromArgb(color.A, color.R, color.G, color.B);
        }

        internal static XSolidBrush Brush(Color color)
        {
            return new XSolidBrush(Color(color));
        }

        internal static XPen Pen(LineInfo info)
        {
            var pen = new XPen(Color(info.Color), info.Width);
            if (info.Dash > 0 && info.Width > 0)
            {
                pen.DashPattern = new double[] { info.Dash / info.Width, info.Dash / info.Width };
            }

            return pen;
        }

        internal static XFont Font(TextInfo info)
        {
            var style = (XFontStyle) (int) info.Style;
            return new XFont(PidifyFontResolver.Family, info.Size, style,
                new XPdfFontOptions(PdfFontEncoding.Unicode));
        }

        /// <summary>
        /// Hands a bitmap to PdfSharpCore as PNG bytes.
        /// </summary>
        internal static XImage Image(Bitmap bitmap)
        {
            byte[] png;
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                png = stream.ToArray();
            }

            return XImage.FromStream(() => new MemoryStream(png));
        }

        /// <summary>
        /// Places a w by h rectangle in box: sides start at the defaults (-1 left or top, 0
        /// centre, 1 right or bottom) and each gravity overrides the sides it names.
        /// </summary>
        internal static XRect Place(XRect box, double w, double h, int horizontal, int vertical,
            IEnumerable<GravityType> gravity)
        {
            foreach (GravityType g in gravity)
            {
                switch (g)
                {
                    case GravityType.Left:
                        horizontal = -1;
                        break;
                    case GravityType.Center:
                        horizontal = 0;
                        vertical = 0;
                        break;
                    case GravityType.Horizontal:
                        horizontal = 0;
                        break;
                    case GravityType.Top:
                        vertical = -1;
                        break;
                    case GravityType.BottomLeft:
                        horizontal = -1;
                        vertical = 1;
                        break;
                    case GravityType.BottomRight:
                        horizontal = 1;
                        vertical = 1;
                        break;
                }
            }

            double x = box.X + (horizontal + 1) / 2.0 * (box.Width - w);
            double y = box.Y + (vertical + 1) / 2.0 * (box.Height - h);
            return new XRect(x, y, w, h);
        }

        /// <summary>
        /// Draws one line of text with its top left corner at x, y and returns its size.
        /// </summary>
        internal static XSize Text(XGraphics gfx, string text, TextInfo info, double x, double y)
        {
            XSize size = Measure(gfx, text, info);
            if (!string.IsNullOrEmpty(text))
            {
                gfx.DrawString(text, Font(info), Brush(info.Color), new XRect(x, y, size.Width, size.Height),
                    XStringFormats.TopLeft);
            }

            return size;
        }

        internal static XSize Measure(XGraphics gfx, string text, TextInfo info)
        {
            XFont font = Font(info);
            double width = string.IsNullOrEmpty(text) ? 0 : gfx.MeasureString(text, font).Width;
            return new XSize(width, font.GetHeight());
        }
    }
}

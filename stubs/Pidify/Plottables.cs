// Stand-in for the Pidify PDF layout library, written for this project; it draws through PdfSharpCore.
// Namespace Pidify.Plottables: text, image, line, comment and signature plottables and their builders.

using System;
using System.Drawing;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using Pidify.Utils;

namespace Pidify.Plottables
{
    /// <summary>
    /// Something an area draws inside its own rectangle (given in page points).
    /// </summary>
    public abstract class Plottable
    {
        internal Plottable()
        {
        }

        internal abstract void Draw(XGraphics gfx, PdfPage page, XRect area);
    }

    /// <summary>
    /// One line of text: its top left corner at the start point, or placed by gravity in the box
    /// from the start point to the area's bottom right corner (or in the centre-in box).
    /// </summary>
    public sealed class TextPlottable : Plottable
    {
        private string text;
        private string url;
        private TextInfo info;
        private float startX;
        private float startY;
        private PointPair centerIn;
        private GravityType[] gravity = new GravityType[0];

        private TextPlottable()
        {
        }

        internal override void Draw(XGraphics gfx, PdfPage page, XRect area)
        {
            XRect box = centerIn != null
                ? centerIn.Within(area)
                : PointPair.NewInstance(startX, startY, 1, 1).Within(area);
            int side = centerIn != null ? 0 : -1;
            XSize size = Render.Measure(gfx, text, info);
            XRect placed = Render.Place(box, size.Width, size.Height, side, side, gravity);
            Render.Text(gfx, text, info, placed.X, placed.Y);
            if (!string.IsNullOrEmpty(url) && size.Width > 0)
            {
                // Link annotations use PDF page coordinates, whose origin is the bottom left.
                var linkRect = new XRect(placed.X, page.Height.Point - placed.Bottom, placed.Width, placed.Height);
                page.AddWebLink(new PdfRectangle(linkRect), url);
            }
        }

        public sealed class Builder
        {
            private readonly TextPlottable result = new TextPlottable();

            private Builder(string text, string url, TextInfo info)
            {
                result.text = text ?? string.Empty;
                result.url = url;
                result.info = info ?? throw new ArgumentNullException(nameof(info));
            }

            public static Builder NewInstance(string text, TextInfo info)
            {
                return new Builder(text, null, info);
            }

            /// <summary>
            /// Text that opens url when clicked.
            /// </summary>
            public static Builder NewLinkInstance(string text, string url, TextInfo info)
            {
                return new Builder(text, url, info);
            }

            public Builder SetStartAt(float x, float y)
            {
                result.startX = x;
                result.startY = y;
                return this;
            }

            public Builder SetGravity(params GravityType[] gravity)
            {
                result.gravity = gravity;
                return this;
            }

            /// <summary>
            /// Centres the text in box (fractions of the area) instead of using the start point.
            /// </summary>
            public Builder SetCenterIn(PointPair box)
            {
                result.centerIn = box;
                return this;
            }

            public TextPlottable Build()
            {
                return result;
            }
        }
    }

    /// <summary>
    /// A bitmap scaled into a box (fractions of the area) and placed there by gravity, centred by
    /// default.
    /// </summary>
    public sealed class ImagePlottable : Plottable
    {
        private Bitmap bitmap;
        private ScaleType scale = ScaleType.Fit;
        private PointPair box = PointPair.Full;
        private GravityType[] gravity = new GravityType[0];

        private ImagePlottable()
        {
        }

        internal override void Draw(XGraphics gfx, PdfPage page, XRect area)
        {
            XRect target = box.Within(area);
            XImage image = Render.Image(bitmap);
            double w = image.PointWidth;
            double h = image.PointHeight;
            if (w <= 0 || h <= 0 || target.Width <= 0 || target.Height <= 0)
            {
                return;
            }

            double fitWidth = target.Width / w;
            double fitHeight = target.Height / h;
            double factor;
            switch (scale)
            {
                case ScaleType.Keep:
                    factor = Math.Min(1, Math.Min(fitWidth, fitHeight));
                    break;
                case ScaleType.Crop:
                    factor = Math.Max(fitWidth, fitHeight);
                    break;
                case ScaleType.Width:
                    factor = fitWidth;
                    break;
                case ScaleType.Height:
                    factor = fitHeight;
                    break;
                default:
                    // Fit, and ScaleWidth / ScaleHeight held inside the box, come to the same.
                    factor = Math.Min(fitWidth, fitHeight);
                    break;
            }

            XRect placed = Render.Place(target, w * factor, h * factor, 0, 0, gravity);
            gfx.Save();
            if (scale == ScaleType.Crop)
            {
                gfx.IntersectClip(target);
            }

            gfx.DrawImage(image, placed);
            gfx.Restore();
        }

        public sealed class Builder
        {
            private readonly ImagePlottable result = new ImagePlottable();

            private Builder(Bitmap bitmap)
            {
                result.bitmap = bitmap ?? throw new ArgumentNullException(nameof(bitmap));
            }

            public static Builder NewInstance(Bitmap bitmap)
            {
                return new Builder(bitmap);
            }

            public Builder SetScale(ScaleType scale, PointPair box)
            {
                result.scale = scale;
                result.box = box;
                return this;
            }

            public Builder SetGravity(params GravityType[] gravity)
            {
                result.gravity = gravity;
                return this;
            }

            public ImagePlottable Build()
            {
                return result;
            }
        }
    }

    /// <summary>
    /// A straight line from (FromX, FromY) to (ToX, ToY) of the area.
    /// </summary>
    public sealed class LinePlottable : Plottable
    {
        private readonly PointPair points;
        private readonly LineInfo info;

        private LinePlottable(PointPair points, LineInfo info)
        {
            this.points = points;
            this.info = info;
        }

        public static LinePlottable NewInstance(PointPair points, LineInfo info)
        {
            return new LinePlottable(points, info);
        }

        internal override void Draw(XGraphics gfx, PdfPage page, XRect area)
        {
            gfx.DrawLine(Render.Pen(info), Render.At(area, points.FromX, points.FromY),
                Render.At(area, points.ToX, points.ToY));
        }
    }

    /// <summary>
    /// A title with ruled lines under it to write comments on, one line every lineGap (fraction
    /// of the area height).
    /// </summary>
    public sealed class CommentsPlottable : Plottable
    {
        private float lineGap;
        private string title;
        private TextInfo info;
        private float startX;
        private float startY;
        private int lineCount = -1;
        private float availWidthPercentage = 1f;
        private LineInfo lineInfo = LineInfo.NewInstance(Colors.Grey, 0.5f);

        private CommentsPlottable()
        {
        }

        internal override void Draw(XGraphics gfx, PdfPage page, XRect area)
        {
            XPoint start = Render.At(area, startX, startY);
            Render.Text(gfx, title, info, start.X, start.Y);
            XPen pen = Render.Pen(lineInfo);
            double right = start.X + availWidthPercentage * area.Width;
            for (int i = 1; lineGap > 0 && (lineCount < 0 || i <= lineCount); i++)
            {
                double y = start.Y + i * lineGap * area.Height;
                if (lineCount < 0 && y > area.Bottom + 0.01)
                {
                    break;
                }

                gfx.DrawLine(pen, start.X, y, right, y);
            }
        }

        public sealed class Builder
        {
            private readonly CommentsPlottable result = new CommentsPlottable();

            private Builder(float lineGap, string title, TextInfo info)
            {
                result.lineGap = lineGap;
                result.title = title ?? string.Empty;
                result.info = info ?? throw new ArgumentNullException(nameof(info));
            }

            public static Builder NewInstance(float lineGap, string title, TextInfo info)
            {
                return new Builder(lineGap, title, info);
            }

            public Builder SetStartAt(float x, float y)
            {
                result.startX = x;
                result.startY = y;
                return this;
            }

            /// <param name="count">Number of lines; -1 fills the area down to its bottom.</param>
            /// <param name="availWidthPercentage">Line length as a fraction of the area width.</param>
            /// <param name="lineInfo">Line style; null keeps the default thin grey.</param>
            public Builder SetLines(int count = -1, float availWidthPercentage = 1f, LineInfo lineInfo = null)
            {
                result.lineCount = count;
                result.availWidthPercentage = availWidthPercentage;
                result.lineInfo = lineInfo ?? result.lineInfo;
                return this;
            }

            public CommentsPlottable Build()
            {
                return result;
            }
        }
    }

    /// <summary>
    /// A line to sign on, width a fraction of the area, with its caption just under it.
    /// </summary>
    public sealed class SignaturePlottable : Plottable
    {
        private float width;
        private string text;
        private float startX;
        private float startY;
        private TextInfo textInfo = TextInfo.NewInstance(FontType.Regular, 8, Colors.DarkGrey);
        private LineInfo lineInfo = LineInfo.NewInstance(Colors.DarkGrey, 0.5f);

        private SignaturePlottable()
        {
        }

        internal override void Draw(XGraphics gfx, PdfPage page, XRect area)
        {
            XPoint start = Render.At(area, startX, startY);
            gfx.DrawLine(Render.Pen(lineInfo), start.X, start.Y, start.X + width * area.Width, start.Y);
            Render.Text(gfx, text, textInfo, start.X, start.Y + 2);
        }

        public sealed class Builder
        {
            private readonly SignaturePlottable result = new SignaturePlottable();

            private Builder(float width, string text)
            {
                result.width = width;
                result.text = text ?? string.Empty;
            }

            public static Builder NewInstance(float width, string text)
            {
                return new Builder(width, text);
            }

            public Builder SetStartAt(float x, float y)
            {
                result.startX = x;
                result.startY = y;
                return this;
            }

            public Builder SetTextInfo(TextInfo textInfo)
            {
                result.textInfo = textInfo ?? result.textInfo;
                return this;
            }

            public Builder SetLineInfo(LineInfo lineInfo)
            {
                result.lineInfo = lineInfo ?? result.lineInfo;
                return this;
            }

            public SignaturePlottable Build()
            {
                return result;
            }
        }
    }
}

// Stand-in for the Pidify PDF layout library, written for this project; it draws through PdfSharpCore.
// Namespace Pidify.Utils: text and line styles and a few named colours.

using System.Drawing;

namespace Pidify.Utils
{
    /// <summary>
    /// Font, size in points, colour and, optionally, a style that overrides the font type's own.
    /// </summary>
    public sealed class TextInfo
    {
        private readonly FontStyle? style;

        private TextInfo(FontType type, float size, Color color, FontStyle? style)
        {
            Type = type;
            Size = size;
            Color = color;
            this.style = style;
        }

        public FontType Type { get; }

        public float Size { get; }

        public Color Color { get; }

        /// <summary>
        /// The given style, or bold for a type whose name says bold and regular otherwise.
        /// </summary>
        internal FontStyle Style
        {
            get { return style ?? (Type == FontType.HorizontalBoldCouri ? FontStyle.Bold : FontStyle.Regular); }
        }

        public static TextInfo NewInstance(FontType type, float size, Color color, FontStyle? style = null)
        {
            return new TextInfo(type, size, color, style);
        }
    }

    /// <summary>
    /// Line colour, width in points and dash length in points (0 draws a solid line).
    /// </summary>
    public sealed class LineInfo
    {
        public static readonly LineInfo DefaultDashed = NewInstance(Colors.DarkGrey, 1f, 3);

        private LineInfo(Color color, float width, int dash)
        {
            Color = color;
            Width = width;
            Dash = dash;
        }

        public Color Color { get; }

        public float Width { get; }

        public int Dash { get; }

        public static LineInfo NewInstance(Color color, float width = 1f, int dash = 0)
        {
            return new LineInfo(color, width, dash);
        }
    }

    public static class Colors
    {
        public static readonly Color Grey = Color.FromArgb(128, 128, 128);
        public static readonly Color DarkGrey = Color.FromArgb(64, 64, 64);
    }
}

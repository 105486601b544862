// Stand-in for the Pidify PDF layout library, written for this project; it draws through PdfSharpCore.
// Namespace Pidify.Plottables: a line graph of float samples filling its area.

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using Pidify.Utils;

namespace Pidify.Plottables
{
    /// <summary>
    /// Lines of samples drawn against their index, in an axes box inside the area that leaves room
    /// for the axis labels. Layers, bottom up: background, fill band, grid, legends, horizontal and
    /// vertical lines, data lines, border, line labels, axis labels, markers.
    /// </summary>
    public sealed class GraphPlottable : Plottable
    {
        private const double Pad = 4;
        private const double MarkerSize = 10;

        private readonly List<Series> lines = new List<Series>();
        private readonly List<Legend> legends = new List<Legend>();
        private readonly List<Rule> horizontalRules = new List<Rule>();
        private readonly List<Rule> verticalRules = new List<Rule>();
        private int horizontalMarkers;
        private int verticalMarkers = 4;
        private Func<int, string> horizontalFormat = i => i.ToString();
        private Func<float, string> verticalFormat = v => v.ToString("0.##");
        private LineInfo grid;
        private int gridLines;
        private Color? background;
        private LineInfo border;
        private TextInfo axisInfo = TextInfo.NewInstance(FontType.Regular, 8, Color.Black);
        private TextInfo labelInfo = TextInfo.NewInstance(FontType.Regular, 8, Color.Black);
        private Tuple<int, int> horizontalLimits;
        private Tuple<float, float> verticalLimits;
        private Tuple<float, float, Color> fill;

        private GraphPlottable()
        {
        }

        internal override void Draw(XGraphics gfx, PdfPage page, XRect area)
        {
            // Value ranges: the given limits, else the data's extent.
            double xMin = 0;
            double xMax = Math.Max(1, lines.Select(l => l.Points.Count).DefaultIfEmpty(0).Max() - 1);
            if (horizontalLimits != null && horizontalLimits.Item2 != horizontalLimits.Item1)
            {
                xMin = horizontalLimits.Item1;
                xMax = horizontalLimits.Item2;
            }

            double yMin, yMax;
            if (verticalLimits != null && IsFinite(verticalLimits.Item1) && IsFinite(verticalLimits.Item2)
                && verticalLimits.Item2 != verticalLimits.Item1)
            {
                yMin = verticalLimits.Item1;
                yMax = verticalLimits.Item2;
            }
            else
            {
                List<float> all = lines.SelectMany(l => l.Points).Where(IsFinite).ToList();
                yMin = all.Count > 0 ? all.Min() : 0;
                yMax = all.Count > 0 ? all.Max() : 1;
                if (yMax == yMin)
                {
                    yMin -= 1;
                    yMax += 1;
                }
            }

            // Axis labels, then the axes box that leaves room for them.
            List<Tuple<double, string>> xLabels = Enumerable.Range(0, horizontalMarkers > 0 ? horizontalMarkers + 1 : 0)
                .Select(k => xMin + k * (xMax - xMin) / horizontalMarkers)
                .Select(v => Tuple.Create(v, horizontalFormat((int) Math.Round(v)))).ToList();
            List<Tuple<double, string>> yLabels = Enumerable.Range(0, verticalMarkers > 0 ? verticalMarkers + 1 : 0)
                .Select(k => yMin + k * (yMax - yMin) / verticalMarkers)
                .Select(v => Tuple.Create(v, verticalFormat((float) v))).ToList();
            double textHeight = Render.Measure(gfx, "0", axisInfo).Height;
            double left = Pad + yLabels.Select(l => Render.Measure(gfx, l.Item2, axisInfo).Width + Pad)
                .DefaultIfEmpty(0).Max();
            double right = Pad + (xLabels.Count > 0 ? Render.Measure(gfx, xLabels.Last().Item2, axisInfo).Width / 2 : 0);
            double top = Pad + (yLabels.Count > 0 ? textHeight / 2 : 0);
            double bottom = Pad + (xLabels.Count > 0 ? textHeight + 2 : 0);
            if (area.Width <= left + right || area.Height <= top + bottom)
            {
                return;
            }

            var plot = new XRect(area.X + left, area.Y + top, area.Width - left - right, area.Height - top - bottom);
            Func<double, double> toX = v => plot.X + (v - xMin) / (xMax - xMin) * plot.Width;
            Func<double, double> toY = v => plot.Bottom - (v - yMin) / (yMax - yMin) * plot.Height;

            gfx.Save();
            gfx.IntersectClip(plot);
            if (background.HasValue)
            {
                gfx.DrawRectangle(Render.Brush(background.Value), plot);
            }

            if (fill != null)
            {
                gfx.DrawRectangle(Render.Brush(fill.Item3), new XRect(new XPoint(plot.X, toY(fill.Item1)),
                    new XPoint(plot.Right, toY(fill.Item2))));
            }

            if (grid != null && gridLines > 0)
            {
                XPen gridPen = Render.Pen(grid);
                int steps = Math.Max(1, gridLines - 1);
                for (int k = 0; k <= steps; k++)
                {
                    double x = plot.X + k * plot.Width / steps;
                    double y = plot.Y + k * plot.Height / steps;
                    gfx.DrawLine(gridPen, x, plot.Y, x, plot.Bottom);
                    gfx.DrawLine(gridPen, plot.X, y, plot.Right, y);
                }
            }

            foreach (Legend legend in legends)
            {
                XPoint at = Render.At(plot, legend.X, legend.Y);
                Render.Text(gfx, legend.Text, legend.Info, at.X, at.Y);
            }

            foreach (Rule rule in horizontalRules)
            {
                gfx.DrawLine(Render.Pen(rule.Info), plot.X, toY(rule.Value), plot.Right, toY(rule.Value));
            }

            foreach (Rule rule in verticalRules)
            {
                gfx.DrawLine(Render.Pen(rule.Info), toX(rule.Value), plot.Y, toX(rule.Value), plot.Bottom);
            }

            foreach (Series series in lines.Where(l => l.Info.Color.A > 0))
            {
                XPen pen = Render.Pen(series.Info);
                var run = new List<XPoint>();
                for (int i = 0; i <= series.Points.Count; i++)
                {
                    if (i < series.Points.Count && IsFinite(series.Points[i]))
                    {
                        run.Add(new XPoint(toX(i), toY(series.Points[i])));
                        continue;
                    }

                    // A gap (not a number) or the end closes the current run.
                    if (run.Count > 1)
                    {
                        gfx.DrawLines(pen, run.ToArray());
                    }

                    run.Clear();
                }
            }

            gfx.Restore();

            if (border != null)
            {
                gfx.DrawRectangle(Render.Pen(border), plot);
            }

            // Line labels: above the right end of a horizontal line; at the bottom of a vertical
            // one, right of it if there is room, else left of it, else against the left edge.
            foreach (Rule rule in horizontalRules)
            {
                XSize size = Render.Measure(gfx, rule.Label, labelInfo);
                Render.Text(gfx, rule.Label, labelInfo, plot.Right - size.Width - 2, toY(rule.Value) - size.Height);
            }

            foreach (Rule rule in verticalRules)
            {
                double x = toX(rule.Value);
                XSize size = Render.Measure(gfx, rule.Label, labelInfo);
                double labelX = x + 2 + size.Width <= plot.Right ? x + 2 : Math.Max(plot.X + 2, x - 2 - size.Width);
                Render.Text(gfx, rule.Label, labelInfo, labelX, plot.Bottom - size.Height - 1);
            }

            foreach (Tuple<double, string> label in xLabels)
            {
                XSize size = Render.Measure(gfx, label.Item2, axisInfo);
                Render.Text(gfx, label.Item2, axisInfo, toX(label.Item1) - size.Width / 2, plot.Bottom + 2);
            }

            foreach (Tuple<double, string> label in yLabels)
            {
                XSize size = Render.Measure(gfx, label.Item2, axisInfo);
                Render.Text(gfx, label.Item2, axisInfo, plot.X - Pad - size.Width, toY(label.Item1) - size.Height / 2);
            }

            foreach (Series series in lines)
            {
                foreach (Tuple<int, Bitmap> marker in series.Markers)
                {
                    if (marker.Item1 < 0 || marker.Item1 >= series.Points.Count || !IsFinite(series.Points[marker.Item1]))
                    {
                        continue;
                    }

                    XImage image = Render.Image(marker.Item2);
                    double factor = MarkerSize / Math.Max(image.PointWidth, image.PointHeight);
                    double w = image.PointWidth * factor;
                    double h = image.PointHeight * factor;
                    gfx.DrawImage(image, toX(marker.Item1) - w / 2, toY(series.Points[marker.Item1]) - h / 2, w, h);
                }
            }
        }

        private static bool IsFinite(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }

        private sealed class Series
        {
            internal IList<float> Points;
            internal LineInfo Info;
            internal List<Tuple<int, Bitmap>> Markers;
        }

        private sealed class Legend
        {
            internal string Text;
            internal TextInfo Info;
            internal float X;
            internal float Y;
        }

        private sealed class Rule
        {
            internal LineInfo Info;
            internal float Value;
            internal string Label;
        }

        public sealed class Builder
        {
            private readonly GraphPlottable result = new GraphPlottable();

            private Builder()
            {
            }

            public static Builder NewInstance()
            {
                return new Builder();
            }

            /// <summary>
            /// Number of labelled steps on each axis (0 leaves that axis unlabelled; by default
            /// only the vertical axis has 4), and how the sample index and the value are written.
            /// </summary>
            public Builder SetAxisMarkers(int horizontalCount, int verticalCount, Func<int, string> horizontalFormat,
                Func<float, string> verticalFormat)
            {
                result.horizontalMarkers = horizontalCount;
                result.verticalMarkers = verticalCount;
                result.horizontalFormat = horizontalFormat ?? result.horizontalFormat;
                result.verticalFormat = verticalFormat ?? result.verticalFormat;
                return this;
            }

            /// <summary>
            /// A grid of the given number of evenly spaced lines each way, edges included.
            /// </summary>
            public Builder SetGrid(LineInfo lineInfo, int lines)
            {
                result.grid = lineInfo;
                result.gridLines = lines;
                return this;
            }

            public Builder SetBackground(Color color)
            {
                result.background = color;
                return this;
            }

            public Builder SetBorder(LineInfo lineInfo)
            {
                result.border = lineInfo;
                return this;
            }

            /// <summary>
            /// Text styles of the axis labels and of the horizontal and vertical line labels.
            /// </summary>
            public Builder SetExtraTextInfo(TextInfo axisInfo, TextInfo labelInfo)
            {
                result.axisInfo = axisInfo ?? result.axisInfo;
                result.labelInfo = labelInfo ?? result.labelInfo;
                return this;
            }

            /// <summary>
            /// Sample index range and value range; null (or an empty range) takes the data's.
            /// </summary>
            public Builder SetAxisLimits(Tuple<int, int> horizontal, Tuple<float, float> vertical)
            {
                result.horizontalLimits = horizontal;
                result.verticalLimits = vertical;
                return this;
            }

            /// <summary>
            /// A line through the samples; markers draw a small bitmap on the sample at an index.
            /// </summary>
            public Builder AddLine(IList<float> points, LineInfo lineInfo, IEnumerable<Tuple<int, Bitmap>> markers = null)
            {
                result.lines.Add(new Series
                {
                    Points = points ?? new List<float>(),
                    Info = lineInfo,
                    Markers = (markers ?? Enumerable.Empty<Tuple<int, Bitmap>>()).Where(m => m?.Item2 != null).ToList()
                });
                return this;
            }

            /// <summary>
            /// Text with its top left corner at x, y (fractions of the axes box).
            /// </summary>
            public Builder AddLegend(string text, TextInfo info, float x, float y)
            {
                result.legends.Add(new Legend { Text = text, Info = info, X = x, Y = y });
                return this;
            }

            public Builder AddHorizontalLine(LineInfo lineInfo, float value, string label)
            {
                result.horizontalRules.Add(new Rule { Info = lineInfo, Value = value, Label = label });
                return this;
            }

            /// <summary>
            /// A vertical line at a sample index, its label at the bottom.
            /// </summary>
            public Builder AddVerticalLine(LineInfo lineInfo, float index, string label)
            {
                result.verticalRules.Add(new Rule { Info = lineInfo, Value = index, Label = label });
                return this;
            }

            /// <summary>
            /// Fills the band between two values across the axes box.
            /// </summary>
            public Builder SetHorizontalFill(float from, float to, Color color)
            {
                result.fill = Tuple.Create(from, to, color);
                return this;
            }

            public GraphPlottable Build()
            {
                return result;
            }
        }
    }
}

/*
 * Builds the gas-chromatograph PDF report from a DataDescription. Most of it is laid out in three
 * fixed bands of the page: North for the graph, South for the location and the gas legend,
 * SubFooter for signatures and comments. Headers and the footer come from CommonPdf helpers.
 * GenerateFromCsv parses a CSV of fixed line layout into a description and passes it on to
 * GenerateGcPdf. That method draws each band onto one canvas from top to bottom, then saves the
 * canvas. It returns the saved path, or null when there is no data or saving fails.
 */
using IRwin.Model;
using IRwin.Models;
using IRwin.Properties;
using IRwin.Tools.Pdf.Data;
using IRwin.Tools.Pdf.Util;
using Pidify;
using Pidify.Canvases;
using Pidify.Plottables;
using Pidify.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using TextInfo = Pidify.Utils.TextInfo;

#pragma warning disable 1591

namespace IRwin.Tools.Pdf
{
    public class GcPdf : CommonPdf
    {
        /// <summary>
        /// Each PointPair is (left, top, right, bottom) as page fractions: North covers 0.2–0.5 of
        /// the height, South 0.5–0.8 and SubFooter 0.8–0.92, each between the side margins.
        /// </summary>
        private static readonly PointPair North = PointPair.NewInstance(Margin, 0.2f, 1 - Margin, 0.5f);
        private static readonly PointPair South = PointPair.NewInstance(Margin, 0.5f, 1 - Margin, 0.8f);
        private static readonly PointPair SubFooter = PointPair.NewInstance(Margin, 0.8f, 1 - Margin, 0.92f);

        /// <summary>
        /// Returns field number index of str split on the whole sep string. Too few fields throws
        /// IndexOutOfRangeException, and a null str (a missing line) throws too.
        /// </summary>
        private static string Split(string str, string sep, int index)
        {
            return str.Split(new[] {sep}, StringSplitOptions.None)[index];
        }

        /// <summary>
        /// Reads lines by position, not by key. The first four hold name, serial, version and last
        /// function test; four lines are skipped; then come date, time, latitude, longitude,
        /// altitude, temperature and Ch4 value. Three peak lines each have the peak index in field
        /// 1 and the status in field 3. Four more lines are skipped, then the detected gas type.
        /// After that, data rows run until a blank line or the end of the file. Every value sits in
        /// field 1 except the data rows.
        /// </summary>
        public static string GenerateFromCsv(string filename, string csvFilename)
        {
            var description = new DataDescription();
            // The field separator and double.Parse both follow the current culture, so the CSV
            // must come from the same culture settings or parsing throws.
            var listSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            using (var sr = new StreamReader(csvFilename))
            {
                description.Name = Split(sr.ReadLine(), listSeparator, 1);
                description.Sn = Split(sr.ReadLine(), listSeparator, 1);
                description.Version = Split(sr.ReadLine(), listSeparator, 1);
                description.LastFncTest = Split(sr.ReadLine(), listSeparator, 1);

                for (var i = 0; i < 4; i++)
                    sr.ReadLine();

                description.Date = Split(sr.ReadLine(), listSeparator, 1);
                description.Time = Split(sr.ReadLine(), listSeparator, 1);

                description.Latitude = double.Parse(Split(sr.ReadLine(), listSeparator, 1));
                description.Longitude = double.Parse(Split(sr.ReadLine(), listSeparator, 1));
                description.Altitude = double.Parse(Split(sr.ReadLine(), listSeparator, 1));

                description.Temperature = double.Parse(Split(sr.ReadLine(), listSeparator, 1));
                description.Ch4Value = double.Parse(Split(sr.ReadLine(), listSeparator, 1));

                var ch4Line = sr.ReadLine();
                description.Ch4Peak = int.Parse(Split(ch4Line, listSeparator, 1));
                description.AddCh4Status(Split(ch4Line, listSeparator, 3));

                var c2H6Line = sr.ReadLine();
                description.C2H6Peak = int.Parse(Split(c2H6Line, listSeparator, 1));
                description.AddC2H6Status(Split(c2H6Line, listSeparator, 3));

                var c3H8Line = sr.ReadLine();
                description.C3H8Peak = int.Parse(Split(c3H8Line, listSeparator, 1));
                description.AddC3H8Status(Split(c3H8Line, listSeparator, 3));
                
                for (var i = 0; i < 4; i++)
                    sr.ReadLine();

                description.GasType = DataDescription.FromDetectedString(Split(sr.ReadLine(), listSeparator, 1));
                
                string line;
                // A data row contributes only its first field; any further columns are ignored.
                while ((line = sr.ReadLine()) != null && !string.IsNullOrEmpty(line))
                {
                    description.AddDataPoint(double.Parse(Split(line, listSeparator, 0)));
                }
            }

            Console.WriteLine(description);
            return GenerateGcPdf(filename, description);
        }

        /// <summary>
        /// Both arguments must be non-null, and the description must hold at least one data point;
        /// otherwise nothing is drawn and the method returns null.
        /// </summary>
        public static string GenerateGcPdf(string filename, DataDescription description)
        {
            ValidationUtil.RequireNonNull(filename);
            ValidationUtil.RequireNonNull(description);

            var pdf = new PdfSharpCanvas();
            var decimalSeparator = Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);

            var data = description.Data;

            if (!data.Any())
            {
                IrwinLogger.Get().Error("Can't generate GC no data in: " + filename);
                return null;
            }

            IrwinLogger.Get().Trace("PDF Gc generation Header Left");
            GenerateHeaderLeft().Draw(pdf);

            IrwinLogger.Get().Trace("PDF Gc generation Header Right");
            // A LastFncTest value containing "now" marks the report as a function test. Otherwise
            // the header shows the last function test label with that value, and the sub header
            // shows the ethane analysis title instead of the function test result.
            if (!description.LastFncTest.Contains("now"))
            {
                GenerateHeaderRight(description, strings.pdf_gc_last_function_test, description.LastFncTest).Draw(pdf);
            }
            else
            {
                GenerateHeaderRight(description).Draw(pdf);
            }

            IrwinLogger.Get().Trace("PDF Gc generation Sub Header");
            var isFunctionTest = description.LastFncTest.Contains("now");
            if (isFunctionTest)
            {
                GenerateSubHeader(strings.pdf_ft_test_result + " GC", description.FncTestInfo).Draw(pdf);
            }
            else
            {
                GenerateSubHeader(strings.pdf_gc_ethane_analysis, null).Draw(pdf);
            }

            IrwinLogger.Get().Trace("PDF Gc generation North");
            var northArea = Area.NewInstance(North, 1);

            if (data.Any())
            {
                var dataInfo = TextInfo.NewInstance(FontType.Roboto, 8, Color.Black, FontStyle.Regular);
                var graph = GraphPlottable.Builder.NewInstance()
                    .SetAxisMarkers(3, 0, i => $"{i / 2}s", v => $"{v}")
                    .SetGrid(LineInfo.NewInstance(PdfUtil.NortadexLightBlue, 1.0f), 11)
                    .SetBackground(Color.White)
                    .SetBorder(LineInfo.NewInstance(Colors.DarkGrey, 0.5f))
                    .SetExtraTextInfo(dataInfo, dataInfo);

                // A peak marker is drawn only when its gas status is Found and its index lies
                // within the data: circle for Ch4, rectangle for C2H6, triangle for C3H8. The same
                // shapes are used for the legend in the South band.
                var dataPoints = data.Select(d => (float) d).ToList();
                var markers = new List<Tuple<int, Bitmap>>();

                if (description.Ch4Status == GasStatus.Found && description.Ch4Peak < dataPoints.Count)
                {
                    markers.Add(new Tuple<int, Bitmap>(description.Ch4Peak, Resources.circle20));
                }
                if (description.C2H6Status == GasStatus.Found && description.C2H6Peak < dataPoints.Count)
                {
                    markers.Add(new Tuple<int, Bitmap>(description.C2H6Peak, Resources.rectangle20));

                }
                if (description.C3H8Status == GasStatus.Found && description.C3H8Peak < dataPoints.Count)
                {
                    markers.Add(new Tuple<int, Bitmap>(description.C3H8Peak, Resources.triangle20));
                }

                // Chooses the x-axis span from the point count. Up to 241 points gives 0–240; 242
                // to 361 gives 0–360; 362 to 480 keeps 0–480; more than 480 passes null, leaving
                // the limit to the graph. For example, 300 points give 0–360.
                Tuple<int, int> horizontalInterval = Tuple.Create(0, 480);
                if (dataPoints.Count <= 241)
                {
                    horizontalInterval = Tuple.Create(0, 240);
                }
                else if (dataPoints.Count <= 361)
                {
                    horizontalInterval = Tuple.Create(0, 360);
                }
                else if (dataPoints.Count > 480)
                {
                    horizontalInterval = null;
                }

                
                // Pads the y-axis by 5% of the data range at both ends. If the maximum is below
                // ten times the first point, the top is raised to that value plus the padding. Min
                // 2, max 12 and first 2 give a pad of 0.5 and an interval of 1.5–20.5 instead of
                // 1.5–12.5.
                var dataRange = Math.Abs(dataPoints.Max() - dataPoints.Min());
                var verticalInterval = Tuple.Create(dataPoints.Min() - 0.05f * dataRange, dataPoints.Max() + 0.05f * dataRange);
                if (dataPoints.Max().CompareTo(dataPoints.First() * 10) < 0)
                {
                    verticalInterval = Tuple.Create(dataPoints.Min() - 0.05f * dataRange,
                        dataPoints.First() * 10 + 0.05f * dataRange);
                }
                graph.SetAxisLimits(horizontalInterval, verticalInterval);

                graph.AddLine(dataPoints, LineInfo.NewInstance(PdfUtil.DarkGrey, 1), markers);
                northArea.AddPlottable(graph.Build());
            }

            northArea.Draw(pdf);

            IrwinLogger.Get().Trace("PDF Gc generation South");
            var southArea = Area.NewInstance(South, 1);

            // A fetched map fills the left half with the street name and a pin above it. Without
            // one, the raw coordinates are shown unless both are exactly 0; in that case the
            // no-GPS text is shown.
            if (PdfUtil.DownloadMap(description.Latitude, description.Longitude, out var background, out var street))
            {
                var map = ImagePlottable.Builder.NewInstance(background)
                    .SetScale(ScaleType.Crop, PointPair.NewInstance(0.0f, 0.0f, 0.5f, 0.9f)).Build();
                southArea.AddPlottable(map);

                var locationPin = ImagePlottable.Builder.NewInstance(Resources.location40x64)
                    .SetScale(ScaleType.Fit, PointPair.NewInstance(0.0f, 0.0f, 0.05f, 0.1f))
                    .SetGravity(GravityType.Horizontal, GravityType.Top).Build();
                southArea.AddPlottable(locationPin);

                var streetText = TextPlottable.Builder
                    .NewInstance(street, TextInfo.NewInstance(FontType.Roboto, 20, PdfUtil.NortadexDarkBlue))
                    .SetStartAt(0.05f, 0f).SetGravity(GravityType.Horizontal).Build();
                southArea.AddPlottable(streetText);
            }
            else
            {
                if (description.Latitude != 0 || description.Longitude != 0)
                {
                    var locationPin = ImagePlottable.Builder.NewInstance(Resources.location40x64)
                        .SetScale(ScaleType.Fit, PointPair.NewInstance(0.0f, 0.1f, 0.1f, 0.2f)).Build();
                    southArea.AddPlottable(locationPin);

                    var streetText = TextPlottable.Builder
                        .NewInstance($"{description.Latitude}, {description.Longitude}",
                            TextInfo.NewInstance(FontType.Roboto, 14, PdfUtil.DarkGrey)).SetStartAt(0.05f, 0.1f).Build();
                    southArea.AddPlottable(streetText);
                }
                else
                {
                    var locationPin = ImagePlottable.Builder.NewInstance(Resources.location40x64)
                        .SetScale(ScaleType.Fit, PointPair.NewInstance(0.0f, 0.1f, 0.1f, 0.2f)).Build();
                    southArea.AddPlottable(locationPin);

                    var streetText = TextPlottable.Builder
                        .NewInstance(strings.pdf_gc_no_gps_data,
                            TextInfo.NewInstance(FontType.Roboto, 14, PdfUtil.DarkGrey)).SetStartAt(0.10f, 0.1f).Build();
                    southArea.AddPlottable(streetText);
                }
            }

            // Left edge of the right-hand column in the South band; the gas type, concentration
            // and legend rows all start here.
            var x = 0.55f;

            var typeInfo = TextInfo.NewInstance(FontType.Roboto, 20, PdfUtil.NortadexDarkBlue);
            // Indexes the translated names by the enum's integer value, so the array order must
            // match GasType.
            var typeText = TextPlottable.Builder.NewInstance(IRwinModel.GasTypesTranslated[(int) description.GasType],
                    typeInfo).SetStartAt(x, 0)
                .Build();
            southArea.AddPlottable(typeText);

            // Divides by 10000 and rounds to one decimal, so 25000 is shown as 2.5 %. It is shown
            // only outside a function test and only when the result is positive.
            var ch4Value = Math.Round(description.Ch4Value / 10000.0, 1);
            if (!isFunctionTest && ch4Value.CompareTo(0) > 0)
            {
                var concentrationInfo = TextInfo.NewInstance(FontType.Roboto, 16, PdfUtil.NortadexDarkBlue);
                var concentrationText = TextPlottable.Builder
                    .NewInstance(strings.pdf_gc_gas_concentration + " " + ch4Value + " %", concentrationInfo)
                    .SetStartAt(x, 0.12f).Build();
                southArea.AddPlottable(concentrationText);
            }

            // The legend rows start at 0.25, 0.45 and 0.65 of the band height and are 0.1 tall. In
            // each row the shape fills x to x+0.05, the label starts at x+0.075, and the status
            // icon fills x+0.35 to x+0.45.
            var gap = 0.2f;
            var gasInfo = TextInfo.NewInstance(FontType.Roboto, 20, PdfUtil.DarkGrey);

            var methanePoints = PointPair.NewInstance(x, 0.25f + 0 * gap, x + 0.05f, 0.35f + 0 * gap);
            var methaneCircle = ImagePlottable.Builder.NewInstance(Resources.circle40).SetScale(ScaleType.Crop, methanePoints)
                .Build();
            var methaneText = TextPlottable.Builder.NewInstance(strings.pdf_gc_methane, gasInfo)
                .SetStartAt(x + 0.075f, 0.25f + 0 * gap).Build();

            var methaneStatusPoints = PointPair.NewInstance(x + 0.35f, 0.25f + 0 * gap, x + 0.45f, 0.35f + 0 * gap);
            var methaneStatus = ImagePlottable.Builder.NewInstance(DataDescription.GetGasStatusIcon(description.Ch4Status))
                .SetScale(ScaleType.Crop, methaneStatusPoints).Build();

            southArea.AddPlottable(methaneCircle);
            southArea.AddPlottable(methaneText);
            southArea.AddPlottable(methaneStatus);

            var ethanePoints = PointPair.NewInstance(x, 0.25f + 1 * gap, x + 0.05f, 0.35f + 1 * gap);
            var ethaneRectangle = ImagePlottable.Builder.NewInstance(Resources.rectangle40).SetScale(ScaleType.Crop, ethanePoints)
                .Build();
            var ethaneText = TextPlottable.Builder.NewInstance(strings.pdf_gc_ethane, gasInfo)
                .SetStartAt(x + 0.075f, 0.25f + 1 * gap).Build();

            var ethaneStatusPoints = PointPair.NewInstance(x + 0.35f, 0.25f + 1 * gap, x + 0.45f, 0.35f + 1 * gap);
            var ethaneStatus = ImagePlottable.Builder.NewInstance(DataDescription.GetGasStatusIcon(description.C2H6Status))
                .SetScale(ScaleType.Crop, ethaneStatusPoints).Build();

            southArea.AddPlottable(ethaneRectangle);
            southArea.AddPlottable(ethaneText);
            southArea.AddPlottable(ethaneStatus);

            // The propane row is left out only for a function test whose FncTestInfo exists and
            // does not mention C3H8.
            if (!isFunctionTest || description.FncTestInfo == null || description.FncTestInfo.Contains("C3H8"))
            {
                var propanePoints = PointPair.NewInstance(x, 0.25f + 2 * gap, x + 0.05f, 0.35f + 2 * gap);
                var propaneTriangle = ImagePlottable.Builder.NewInstance(Resources.triangle40)
                    .SetScale(ScaleType.Crop, propanePoints).Build();
                var propaneText = TextPlottable.Builder.NewInstance(strings.pdf_gc_propane, gasInfo)
                    .SetStartAt(x + 0.075f, 0.25f + 2 * gap).Build();
                var propaneStatusPoints = PointPair.NewInstance(x + 0.35f, 0.25f + 2 * gap, x + 0.45f, 0.35f + 2 * gap);
                var propaneStatus = ImagePlottable.Builder.NewInstance(DataDescription.GetGasStatusIcon(description.C3H8Status))
                    .SetScale(ScaleType.Crop, propaneStatusPoints).Build();

                southArea.AddPlottable(propaneTriangle);
                southArea.AddPlottable(propaneText);
                southArea.AddPlottable(propaneStatus);
            }

            southArea.Draw(pdf);

            IrwinLogger.Get().Trace("PDF Gc generation Sub Footer");
            var subFooterArea = Area.NewInstance(SubFooter, 1);
            var textInfo = TextInfo.NewInstance(FontType.Roboto, 8, PdfUtil.DarkGrey);

            var addressSignature = SignaturePlottable.Builder.NewInstance(0.4f, strings.pdf_gc_address).SetStartAt(0.05f, 0.25f)
                .SetTextInfo(textInfo).SetLineInfo(LineInfo.NewInstance(PdfUtil.DarkGrey, 0.5f)).Build();
            subFooterArea.AddPlottable(addressSignature);

            var departmentSignature = SignaturePlottable.Builder.NewInstance(0.4f, strings.pdf_gc_signature_department)
                .SetStartAt(0.05f, 0.7f)
                .SetTextInfo(textInfo)
                .SetLineInfo(LineInfo.NewInstance(PdfUtil.DarkGrey, 0.5f)).Build();
            subFooterArea.AddPlottable(departmentSignature);

            // The comments block sits in the right part of the sub footer, beside the two
            // signature lines on the left.
            var comments = CommentsPlottable.Builder
                .NewInstance(0.175f, strings.pdf_comments,
                    TextInfo.NewInstance(FontType.Roboto, 12, PdfUtil.DarkGrey)).SetStartAt(0.55f, 0)
                .SetLines(-1, 0.4f, LineInfo.NewInstance(PdfUtil.LightGrey, 0.5f)).Build();
            subFooterArea.AddPlottable(comments);

            subFooterArea.Draw(pdf);

            IrwinLogger.Get().Trace("PDF Gc generation Footer");

            // The footer holds the pump speeds and the temperature to one decimal. Next comes the
            // Ch4 value over 10000, rounded half up to one decimal with Math.Floor(v/1000 +
            // 0.5)/10: 24950 gives floor(25.45)/10 = 2.5. The SnO2 ratio is added with two
            // decimals only when it is not NaN.
            var footerText = string.Format("{0} {1:0.0}", description.PumpSpeeds, description.Temperature);
            var roundedCh4 = Math.Floor(description.Ch4Value / 1000.0 + 0.5) / 10.0;
            footerText += string.Format(" {0:0.0}", roundedCh4);
            if (!float.IsNaN(description.SnO2Ratio))
            {
                footerText += string.Format(" {0:0.00}", description.SnO2Ratio);
            }

            GenerateFooter(footerText).Draw(pdf);

            var output = FileUtil.IncrementFilenameIfExists(FileUtil.AppendExtension(filename, ".pdf"));

            IrwinLogger.Get().Trace("PDF Gc generating pdf " + output);

            // The output path is returned only when the canvas reports a successful save;
            // otherwise the result is null.
            if (pdf.End(output))
            {
                return output;
            }

            return null;
        }

    }
}

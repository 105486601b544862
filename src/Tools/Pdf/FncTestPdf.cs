/*
 * Builds a one-page function-test report as a PDF: a header, a grid of paired air and gas graphs,
 * a map or the raw coordinates, a result panel per graph, a comments block and a footer, all drawn
 * onto one canvas that is written to disk at the end. Page regions are fixed fractions of the page
 * held in static boxes, and SplitBox cuts the graph and result regions into grids of 2x4 and 4x2
 * cells for Tox mode, or 1x2 and 2x1 otherwise. GenerateFncTestPdf drives the layout, calling
 * GetGraphArea and GetResultArea once per cell with a FunctionTestDescription. GetGraphArea relies
 * on GetM1M2 to scale each air axis against its gas axis, and ValueWithUnit formats readings per
 * gas for the result text. TestPdf fills a description with fixed readings and metadata and hands
 * it to GenerateFncTestPdf.
 */
using Pidify;
using Pidify.Canvases;
using Pidify.Plottables;
using Pidify.Utils;
using IRwin.Models;
using IRwin.Properties;
using IRwin.Tools.Pdf.Data;
using IRwin.Tools.Pdf.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace IRwin.Tools.Pdf
{
    /// <summary>
    /// Holds only static members; Margin and the header, sub-header and footer builders are
    /// inherited rather than declared here, and every box coordinate is a fraction of the page.
    /// </summary>
    public class FncTestPdf : CommonPdf
    {
        // Area for drawing graphs and results.
        private static readonly PointPair SouthWest = PointPair.NewInstance(Margin, 0.50f, 0.50f, 0.80f);
        /// <summary>
        /// SubFooter sits directly under SouthWest (y 0.80 to 0.92) in the left half, while
        /// SouthEast spans 0.50 to 0.92, so the result panels are as tall as the map and the
        /// comments together.
        /// </summary>
        private static readonly PointPair SubFooter = PointPair.NewInstance(Margin, 0.80f, 0.50f, 0.92f);
        private static readonly PointPair SouthEast = PointPair.NewInstance(0.50f, 0.50f, 1 - Margin, 0.92f);
        /// <summary>
        /// North spans y 0.2025 to 0.50 across the width between margins and holds every graph
        /// cell.
        /// </summary>
        private static readonly PointPair North = PointPair.NewInstance(Margin, 0.2025f, 1 - Margin, 0.50f);
        // Univ mode, 2x1.
        private static readonly PointPair[,] NorthUniv = SplitBox(North, 1, 2, 0.025f, 0f);
        /// <summary>
        /// Static initializers run in textual order, so North and SouthEast must stay declared
        /// above these grids or SplitBox would read them before they are set. NorthUniv is one row
        /// of two cells with a 0.025 gap; SouthUniv stacks two full-width rows of 0.21 each, from
        /// 0.50 to 0.71 and from 0.71 to 0.92.
        /// </summary>
        private static readonly PointPair[,] SouthUniv = SplitBox(SouthEast, 2, 1, 0f, 0f);
        // Tox mode, 2x4.
        private static readonly PointPair[,] NorthTox = SplitBox(North, 2, 4, 0.025f, 0.025f);
        /// <summary>
        /// NorthTox has 2 rows and 4 columns with 0.025 gaps both ways: North is 0.2975 tall, so
        /// each row is (0.2975 - 0.025) / 2 = 0.13625, giving rows at 0.2025 to 0.33875 and 0.36375
        /// to 0.50. SouthTox is 4 rows of 0.105 by 2 columns with no gaps.
        /// </summary>
        private static readonly PointPair[,] SouthTox = SplitBox(SouthEast, 4, 2, 0f, 0f);

        /// <summary>
        /// Splits box into rows and columns.
        /// </summary>
        /// <param name="box">One box is split by a 2D array of smaller boxes.</param>
        /// <param name="rows">Number of rows in the 2D array.</param>
        /// <param name="cols">Number of cols in the 2D array.</param>
        /// <param name="horizontalPadding">Optional spacing between horizontal boxes, apply to all.</param>
        /// <param name="verticalPadding">Optional spacing between vertical boxes, apply to all.</param>
        /// <returns>A 2D array of boxes split out of the given box.</returns>
        public static PointPair[,] SplitBox(PointPair box, int rows, int cols, float horizontalPadding, float verticalPadding)
        {
            // Cells are indexed [row, col]; rows step along Y and columns along X.
            PointPair[,] ret = new PointPair[rows, cols];
            // Padding only goes between cells, so n cells have n - 1 gaps and the outer cells
            // touch the edges of the box.
            float totalHorizontalPad = (cols - 1) * horizontalPadding;
            float totalVerticalPad = (rows - 1) * verticalPadding;
            // What remains after the gaps is shared equally; if rows or cols is zero the loops
            // never run and an empty array is returned.
            float colWidth = (box.Width - totalHorizontalPad) / cols;
            float rowHeight = (box.Height - totalVerticalPad) / rows;
            for (int row = 0; row < rows; row++)
            {
                for (int col = 0; col < cols; col++)
                {
                    // Each cell starts one full step (size plus gap) past the previous one. For
                    // example, a box 1.0 wide with 2 columns and 0.1 padding gives a colWidth of
                    // 0.45, so the columns run from 0 to 0.45 and from 0.55 to 1.0, offset by
                    // box.FromX.
                    float fromX = box.FromX + col * (colWidth + horizontalPadding);
                    float toX = fromX + colWidth;
                    float fromY = box.FromY + row * (rowHeight + verticalPadding);
                    float toY = fromY + rowHeight;
                    ret[row, col] = PointPair.NewInstance(fromX, fromY, toX, toY);
                }
            }
            return ret;
        }

        /// <summary>
        /// Create and write PDF to file.
        /// </summary>
        public static void TestPdf(string filename, TestMode testMode)
        {
            // Create the dummy test description.
            FunctionTestDescription desc = new FunctionTestDescription(testMode);
            // Only Tox fills four gases; any other mode takes the else branch and gets a single
            // Ch4 series.
            if (desc.Mode == TestMode.Tox)
            {
                desc.Title = "Tox Mix: 0.0% O2, 2.0% CO2, 40 ppm CO, 40 ppm H2S";
                desc.SetAirInterval(-200, 200, GasType.Co2);
                desc.SetGasInterval(1600, 2400, GasType.Co2);
                // Each Tox gas gets its air and gas intervals and then 60 air and 60 gas points,
                // all keyed by that gas type.
                for (int i = 0; i < 60; i++)
                {
                    desc.AddAirPoint(0, GasType.Co2);
                    desc.AddGasPoint(0, GasType.Co2);
                }
                desc.SetAirInterval(20300, 21500, GasType.O2);
                desc.SetGasInterval(-25000, 25000, GasType.O2);
                for (int i = 0; i < 60; i++)
                {
                    desc.AddAirPoint(0, GasType.O2);
                    // The O2 gas points climb from 16000 to 16059, inside the gas interval of
                    // -25000 to 25000.
                    desc.AddGasPoint(16000 + i, GasType.O2);
                }
                desc.SetAirInterval(-2, 2, GasType.H2S);
                desc.SetGasInterval(32, 48, GasType.H2S);
                for (int i = 0; i < 60; i++)
                {
                    desc.AddAirPoint(0, GasType.H2S);
                    // The H2S gas points run from 32 to 91, so only the first 17 fall inside the
                    // 32 to 48 gas band.
                    desc.AddGasPoint(32 + i, GasType.H2S);
                }
                desc.SetAirInterval(-5, 5, GasType.Co);
                desc.SetGasInterval(32, 48, GasType.Co);
                for (int i = 0; i < 60; i++)
                {
                    desc.AddAirPoint(0, GasType.Co);
                    desc.AddGasPoint(32 + i, GasType.Co);
                }
            }
            else
            {
                desc.Title = "Universal (low range) 10 ppm";
                desc.SetAirInterval(-3, 3, GasType.Ch4);
                for (int i = 0; i < 30; i++)
                {
                    // The first nine air points (i = 0 to 8) ramp from 0 to 8 and the remaining 21
                    // are zero, giving 30 air points in all.
                    if (i > 8)
                    {
                        desc.AddAirPoint(0, GasType.Ch4);
                    }
                    else
                    {
                        desc.AddAirPoint(i, GasType.Ch4);
                    }
                }
                desc.SetGasInterval(7, 19, GasType.Ch4);
                // There are fifteen gas points from 5 to 19, and the first two fall below the 7 to
                // 19 gas band.
                for (int i = 0; i < 15; i++)
                {
                    desc.AddGasPoint(5 + i, GasType.Ch4);
                }
            }
            // METADATA
            desc.Name = "SXGT";
            desc.Sn = "92000944";
            desc.Version = "3.06.01";
            // Latitude and Longitude are used by the map download in GenerateFncTestPdf and appear
            // in its fallback text.
            desc.Latitude = 48.54;
            desc.Longitude = 2.14;
            desc.Date = "2019-09-16";
            desc.Time = "13:52:38";
            GenerateFncTestPdf(filename, desc);
        }

        /// <summary>
        /// Create and write PDF to file.
        /// </summary>
        /// <returns>Actual filename written to.</returns>
        public static string GenerateFncTestPdf(string filename, FunctionTestDescription description)
        {
            // Both arguments are checked before anything is drawn.
            ValidationUtil.RequireNonNull(filename);
            ValidationUtil.RequireNonNull(description);
            // Every region below draws into this one canvas, and nothing reaches disk until
            // canvas.End, so End must remain the last call.
            PdfSharpCanvas canvas = new PdfSharpCanvas();
            IrwinLogger.Get().Trace("PDF FncTest generation Header Left");
            GenerateHeaderLeft().Draw(canvas);
            IrwinLogger.Get().Trace("PDF FncTest generation Header Right");
            GenerateHeaderRight(description).Draw(canvas);
            IrwinLogger.Get().Trace("PDF FncTest generation Sub Header");
            GenerateSubHeader(Properties.strings.pdf_ft_test_result, description.Title).Draw(canvas);

            /////////////////////////////////////////////////////////////////////////////////////////////////////////
            // NORTH Start
            /////////////////////////////////////////////////////////////////////////////////////////////////////////
            IrwinLogger.Get().Trace("PDF FncTest generation North");
            // In the Tox cells, row 0 holds CO2 air, CO2 gas, H2S air and H2S gas, and row 1 holds
            // O2 and Co in the same air-then-gas order; the bool selects the gas series (true) or
            // the air series (false).
            if (description.Mode == TestMode.Tox)
            {
                GetGraphArea(description, NorthTox[0, 0], false, GasType.Co2).Draw(canvas);
                GetGraphArea(description, NorthTox[0, 1], true, GasType.Co2).Draw(canvas);
                GetGraphArea(description, NorthTox[0, 2], false, GasType.H2S).Draw(canvas);
                GetGraphArea(description, NorthTox[0, 3], true, GasType.H2S).Draw(canvas);
                GetGraphArea(description, NorthTox[1, 0], false, GasType.O2).Draw(canvas);
                GetGraphArea(description, NorthTox[1, 1], true, GasType.O2).Draw(canvas);
                GetGraphArea(description, NorthTox[1, 2], false, GasType.Co).Draw(canvas);
                GetGraphArea(description, NorthTox[1, 3], true, GasType.Co).Draw(canvas);
            }
            else
            {
                // The single row has Ch4 air on the left and Ch4 gas on the right.
                GetGraphArea(description, NorthUniv[0, 0], false, GasType.Ch4).Draw(canvas);
                GetGraphArea(description, NorthUniv[0, 1], true, GasType.Ch4).Draw(canvas);
            }
            /////////////////////////////////////////////////////////////////////////////////////////////////////////
            // NORTH End
            /////////////////////////////////////////////////////////////////////////////////////////////////////////

            /////////////////////////////////////////////////////////////////////////////////////////////////////////
            // SOUTH WEST Start
            /////////////////////////////////////////////////////////////////////////////////////////////////////////
            IrwinLogger.Get().Trace("PDF FncTest generation South West");
            Area southWest = Area.NewInstance(SouthWest, 1);
            // DownloadMap signals success with its return value and then supplies bitmap and
            // address; the else branch uses only the description's coordinates.
            if (PdfUtil.DownloadMap(description.Latitude, description.Longitude, out Bitmap bitmap, out string address))
            {
                // Map.
                ImagePlottable map = ImagePlottable.Builder
                    .NewInstance(bitmap)
                    .SetScale(ScaleType.Width, PointPair.NewInstance(0, 0, 1, 0.8f))
                    .Build();
                // Positions here are fractions of the SouthWest box: the map fills 0 to 0.8
                // vertically, scaled by width, and the marker and the address beside it share the
                // strip below, from 0.8 to 0.95.
                southWest.AddPlottable(map);
                // Marker.
                ImagePlottable marker = ImagePlottable.Builder
                    .NewInstance(Resources.location40x64)
                    .SetScale(ScaleType.Height, PointPair.NewInstance(0, 0.8f, 0.1f, 0.95f))
                    .Build();
                southWest.AddPlottable(marker);
                // Address.
                TextInfo addressInfo = TextInfo.NewInstance(FontType.HorizontalBoldCouri, 18, PdfUtil.NortadexDarkBlue);
                TextPlottable addressPlottable = TextPlottable.Builder
                    .NewInstance(address, addressInfo)
                    .SetStartAt(0.1f, 0.85f)
                    .Build();
                southWest.AddPlottable(addressPlottable);
            }
            else
            {
                // Marker - in case of issue.
                ImagePlottable marker = ImagePlottable.Builder
                    .NewInstance(Resources.location40x64)
                    .SetScale(ScaleType.Height, PointPair.NewInstance(0, 0.25f, 0.15f, 0.4f))
                    .Build();
                // Without a map, the marker moves up to 0.25 to 0.4, and a signature line holding
                // latitude and longitude in parentheses takes the place of the address.
                southWest.AddPlottable(marker);
                // Signature, in replacement of address because no map marker available.
                SignaturePlottable signature = SignaturePlottable.Builder
                    .NewInstance(0.7f, string.Format("{0} ({1}, {2})", strings.pdf_ft_address_at, description.Latitude, description.Longitude))
                    .SetStartAt(0.15f, 0.35f)
                    .SetTextInfo(TextInfo.NewInstance(FontType.HorizontalBoldCouri, 8, PdfUtil.DarkGrey))
                    .Build();
                southWest.AddPlottable(signature);
            }
            southWest.Draw(canvas);
            /////////////////////////////////////////////////////////////////////////////////////////////////////
            // SOUTH WEST End
            /////////////////////////////////////////////////////////////////////////////////////////////////////

            /////////////////////////////////////////////////////////////////////////////////////////////////////////
            // SOUTH EAST Start
            /////////////////////////////////////////////////////////////////////////////////////////////////////
            IrwinLogger.Get().Trace("PDF FncTest generation South East");
            // The result panels keep the gas order of the graph grid but put one gas per row: rows
            // 0 to 3 are CO2, H2S, O2 and Co, column 0 is air and column 1 is gas, with 12-point
            // titles and 8-point stats.
            if (description.Mode == TestMode.Tox)
            {
                GetResultArea(description, SouthTox[0, 0], false, GasType.Co2, 12, 8).Draw(canvas);
                GetResultArea(description, SouthTox[0, 1], true, GasType.Co2, 12, 8).Draw(canvas);
                GetResultArea(description, SouthTox[1, 0], false, GasType.H2S, 12, 8).Draw(canvas);
                GetResultArea(description, SouthTox[1, 1], true, gasType: GasType.H2S, titleSize: 12, statsSize: 8).Draw(canvas);
                GetResultArea(description, SouthTox[2, 0], false, GasType.O2, 12, 8).Draw(canvas);
                GetResultArea(description, SouthTox[2, 1], true, GasType.O2, 12, 8).Draw(canvas);
                GetResultArea(description, SouthTox[3, 0], false, gasType: GasType.Co, titleSize: 12, statsSize: 8).Draw(canvas);
                GetResultArea(description, SouthTox[3, 1], true, GasType.Co, 12, 8).Draw(canvas);
            }
            else
            {
                // Univ stacks air above gas and uses larger text (20 and 12), since each panel is
                // half of SouthEast.
                GetResultArea(description, SouthUniv[0, 0], false, GasType.Ch4, 20, 12).Draw(canvas);
                GetResultArea(description, SouthUniv[1, 0], true, gasType: GasType.Ch4, titleSize: 20, statsSize: 12).Draw(canvas);
            }
            /////////////////////////////////////////////////////////////////////////////////////////////////////////
            // SOUTH EAST End
            /////////////////////////////////////////////////////////////////////////////////////////////////////////

            /////////////////////////////////////////////////////////////////////////////////////////////////////////
            // SUB FOOTER Start
            /////////////////////////////////////////////////////////////////////////////////////////////////////////
            IrwinLogger.Get().Trace("PDF FncTest generation Sub Footer");
            Area subFooter = Area.NewInstance(SubFooter, 1);
            // The comments block draws its title in 12-point dark grey with light grey ruled lines
            // across 90 percent of the available width.
            CommentsPlottable comments = CommentsPlottable.Builder
                 .NewInstance(0.175f, strings.pdf_comments, TextInfo.NewInstance(FontType.HorizontalBoldCouri, 12, PdfUtil.DarkGrey))
                 .SetLines(availWidthPercentage: 0.9f, lineInfo: LineInfo.NewInstance(PdfUtil.LightGrey, 0.5f))
                 .Build();
            subFooter.AddPlottable(comments);
            subFooter.Draw(canvas);
            /////////////////////////////////////////////////////////////////////////////////////////////////////////
            // SUB FOOTER End
            /////////////////////////////////////////////////////////////////////////////////////////////////////////

            /////////////////////////////////////////////////////////////////////////////////////////////////////////
            // FOOTER Start
            /////////////////////////////////////////////////////////////////////////////////////////////////////////
            IrwinLogger.Get().Trace("PDF FncTest generation Footer");
            GenerateFooter().Draw(canvas);
            /////////////////////////////////////////////////////////////////////////////////////////////////////////
            // FOOTER End
            /////////////////////////////////////////////////////////////////////////////////////////////////////////
            string actualFilename = FileUtil.IncrementFilenameIfExists(FileUtil.AppendExtension(filename, ".pdf"));
            // The caller gets the name after .pdf is appended and IncrementFilenameIfExists is
            // applied, or null when End returns false.
            IrwinLogger.Get().Trace("PDF FncTest generating pdf " + actualFilename);
            return canvas.End(actualFilename) ? actualFilename : null;
        }

        /////////////////////////////////////////////////////////////////////////////////////////////////////////
        // GRAPH Start
        /////////////////////////////////////////////////////////////////////////////////////////////////////////
        public static Tuple<float, float> GetM1M2(float a1, float a2, float b1, float b2, float f1, float f2)
        {
            // https://www.wolframalpha.com/input/?i=c1%3D%28a1%2Ba2%2F%28f2-1%29%29%2F%28b1%2Bb2%2F%28f2-1%29%29+and+c2%3D%28a1-a2%29%2F%28b1%2Bb2%2F%28f2-1%29%29+and+d%3Df1*c1%2Bf2*c2
            // Wolfram: c1=(a1+a2/(f2-1))/(b1+b2/(f2-1)) and c2=(a1-a2)/(b1+b2/(f2-1)) and d=f1*c1+f2*c2
            float f2M1 = 1 - ((a2 - (f2 * a2)) / (a1 - a2) * (b1 - b2) / b2);
            // Item2 scales the air lower limit and Item1 the air upper limit, so the air axis runs
            // from b2 * Item2 to b1 * Item1. Traced for the Ch4 sample (a1 19, a2 7, b1 3, b2 -3,
            // f1 2.4, f2 -0.4): Item2 = 1 - (9.8 / 12 * 6 / -3) = 2.633 and Item1 = 6 * 48.4 / 12
            // / 3 - 2.633 = 5.433, giving an air axis of -7.9 to 16.3 against a gas axis of -2.8
            // to 45.6. Both bands then fill 0.2025 to 0.4504 of their axes. If a1 equals a2, or b1
            // or b2 is zero, float division gives infinity or NaN rather than an exception.
            return Tuple.Create((b1 - b2) * ((f1 * a1) - (f2 * a2)) / (a1 - a2) / b1 + f2M1 * b2 / b1, f2M1);
        }

        /// <summary>
        /// Get graph as plottable from description.
        /// </summary>
        private static Area GetGraphArea(FunctionTestDescription description, PointPair box, bool isGas, GasType gasType)
        {
            // The top of the gas axis is 2.4 times the band maximum, and the bottom factor of -0.4
            // puts a positive band minimum below zero; for example, 7 gives -2.8, and a minimum of
            // 0 stays at 0.
            float ratio = 2.4f, minRatio = -0.4f;
            // When the band minimum is negative, both ends are stretched by 2.4 instead; for
            // example, the O2 gas band of -25000 to 25000 gives an axis of -60000 to 60000.
            if (description.GetGasInterval(gasType).Min().CompareTo(0d) < 0)
            {
                minRatio = ratio;
            }
            float maxGas = (float)description.GetGasInterval(gasType).Max();
            float minGas = (float)description.GetGasInterval(gasType).Min();
            float maxAir = (float)description.GetAirInterval(gasType).Max();
            float minAir = (float)description.GetAirInterval(gasType).Min();
            // The air axis limits come from GetM1M2, so the air pass band takes the same share of
            // its axis as the gas band does of its own, and paired air and gas graphs line up.
            Tuple<float, float> m1m2 = GetM1M2(maxGas, minGas, maxAir, minAir, ratio, minRatio);
            float ratioMax = maxGas * ratio;
            float ratioMin = minGas * minRatio;
            float maxAir2 = maxAir * m1m2.Item1; // Calcul d'équation m2 pour graphiques Air; air_TopraLine = b1*c1+b2*c2.
            float minAir2 = minAir * m1m2.Item2; // Calcul d'équation m2 pour graphiques Air; air_BottomLine = b1*c1+b2*c2.
            // The green band is drawn at the raw interval limits, while the stretched limits
            // become the vertical axis range.
            float passBandMax = isGas ? maxGas : maxAir;
            float passBandMin = isGas ? minGas : minAir;
            float lineMax = isGas ? ratioMax : maxAir2;
            float lineMin = isGas ? ratioMin : minAir2;
            // Readings are converted to float because the graph line takes a List<float>.
            List<float> graphPoints = isGas ? description.GetGasPoints(gasType).Select(d => (float)d).ToList() : description.GetAirPoints(gasType).Select(d => (float)d).ToList();
            string legend = isGas ? gasType.GetAsString() : strings.pdf_ft_air;
            TextInfo legendInfo = description.Mode != TestMode.Tox ?
                TextInfo.NewInstance(FontType.HorizontalBoldCouri, 30, PdfUtil.NortadexLightBlue) : // 1 graph mode.
                TextInfo.NewInstance(FontType.HorizontalBoldCouri, 14, PdfUtil.NortadexLightBlue); // 8 graph mode.
            LineInfo gridLine = LineInfo.NewInstance(PdfUtil.DarkGrey);
            TextInfo axisLabelInfo = TextInfo.NewInstance(FontType.HorizontalBoldCouri, 8, Color.Black, FontStyle.Regular);
            // Only the vertical range is fixed; the horizontal limits are passed as null.
            GraphPlottable.Builder graphBuilder = GraphPlottable.Builder.NewInstance()
                .SetBackground(Color.White)
                .SetBorder(gridLine)
                .SetAxisLimits(null, Tuple.Create(lineMin, lineMax))
                .SetExtraTextInfo(axisLabelInfo, axisLabelInfo);

            // With no readings, no band or fill is drawn; instead, a transparent line of two zeros
            // is added, and the no-data text is centred horizontally by CalculateXPositionToCenter
            // at height 0.42.
            if (graphPoints.Count > 0)
            {
                graphBuilder
                    .AddLine(graphPoints, gridLine)
                    .AddLegend(legend, legendInfo, 0.65f, 0.1f)
                    .AddHorizontalLine(LineInfo.NewInstance(PdfUtil.DarkGreen, 0.5f), passBandMax, "")
                    .AddHorizontalLine(LineInfo.NewInstance(PdfUtil.DarkGreen, 0.5f), passBandMin, "")
                    .SetHorizontalFill(passBandMin, passBandMax, PdfUtil.LightGreen);
            }
            else
            {
                TextInfo noGraphInfo = TextInfo.NewInstance(FontType.HorizontalBoldCouri, 30, PdfUtil.NortadexDarkBlue);
                float xPos = CalculateXPositionToCenter(Properties.strings.pdf_graph_no_data.ToUpper(), noGraphInfo);
                graphBuilder
                    .AddLine(new List<float>(new[] { 0f, 0f }), LineInfo.NewInstance(Color.Transparent, 0.1f, 1))
                    .AddLegend(Properties.strings.pdf_graph_no_data.ToUpper(), noGraphInfo, xPos, 0.42f);
                IrwinLogger.Get().Warn("No " + legend + " data for PDF graph.");
            }

            // Vertical line at 'gas reached 10% of LEL' gas only if GT 10% ppm.
            if (isGas && description.IsAboveGroundTenPpm())
            {
                // The vertical marker goes at the sample index GetGasValueReachIndex returns for
                // 8; a negative index draws nothing. Its label appends the time at that index,
                // rounded to one decimal.
                int index = description.GetGasValueReachIndex(8d);
                if (index >= 0)
                {
                    double time = Math.Round(description.GetGasTimeAt(index, GasType.Ch4), 1);
                    string bottomLabel = string.Format(strings.pdf_ft_limit_reached) + " " + string.Format(strings.pdf_ft_at_sec_format, time);
                    graphBuilder.AddVerticalLine(LineInfo.DefaultDashed, index, bottomLabel);
                }
            }

            GraphPlottable graphPlottable = graphBuilder.Build();
            // Each graph gets its own Area over the given grid cell.
            return Area.NewInstance(box, 1).AddPlottable(graphPlottable);
        }
        /////////////////////////////////////////////////////////////////////////////////////////////////////////
        // GRAPH End
        /////////////////////////////////////////////////////////////////////////////////////////////////////////

        /////////////////////////////////////////////////////////////////////////////////////////////////////////
        // RESULT Start
        /////////////////////////////////////////////////////////////////////////////////////////////////////////
        private static Area GetResultArea(FunctionTestDescription description,
            PointPair box, bool isGas, GasType gasType, float titleSize, float statsSize)
        {
            Area result = Area.NewInstance(box, 1);
            // The title starts with the fresh-air wording and is replaced by the gas name for gas
            // panels.
            string title = string.Format(strings.pdf_ft_result_pass_format, strings.pdf_ft_fresh_air);
            if (isGas)
            {
                title = string.Format(strings.pdf_ft_result_pass_format, gasType.GetAsString());
            }
            TextPlottable resultTitle = TextPlottable.Builder
                .NewInstance(title, TextInfo.NewInstance(FontType.HorizontalBoldCouri, titleSize, PdfUtil.NortadexDarkBlue))
                .SetStartAt(0.05f, 0.1f)
                .Build();
            result.AddPlottable(resultTitle);
            ImagePlottable pass = ImagePlottable.Builder
                .NewInstance(Resources.gc_gas_found)
                .SetScale(ScaleType.Fit, PointPair.NewInstance(0, 0.075f, 0.2f, 0.225f))
                .SetGravity(GravityType.Left)
                .Build();
            result.AddPlottable(pass);
            // value stays "?" whenever the try block throws; for example, Average on an empty
            // sequence throws InvalidOperationException, so a series with no points shows "?".
            string value = "?";
            try
            {
                // Reverse then Take selects the last 3 * Frequency readings, matching the 3 passed
                // into the first stats line; a shorter series is averaged whole.
                double lastOfGraph = (isGas ? description.GetGasPoints(gasType) : description.GetAirPoints(gasType)).
                    Reverse().Take(3 * description.Frequency).Average();
                if (isGas && description.Mode == TestMode.BarHole)
                {
                    // Bar-hole gas averages are rounded to the nearest 10000 before formatting, so
                    // 23456 becomes 20000; Math.Round defaults to round-half-to-even, so 25000
                    // also becomes 20000.
                    lastOfGraph = Math.Round(lastOfGraph / 10000d, 0) * 10000d;
                }
                // The average is rounded to two decimals before ValueWithUnit applies its own
                // per-gas rounding.
                value = ValueWithUnit(Math.Round(lastOfGraph, 2), description, gasType);
            }
            catch (Exception)
            {
            }

            TextInfo resultStatInfo = TextInfo.NewInstance(FontType.HorizontalBoldCouri, statsSize, PdfUtil.NortadexDarkBlue);
            // The stats lines start at 0.25 and step by 0.15, placing the four lines at 0.25,
            // 0.40, 0.55 and 0.70 in the panel.
            float statsX = 0.05f, statsY = 0.25f, statsOff = 0.15f;
            TextPlottable stat0 = TextPlottable.Builder
                .NewInstance(string.Format(strings.pdf_ft_last_sec_average, 3, value), resultStatInfo)
                .SetStartAt(statsX, statsY + (0 * statsOff))
                .Build();
            result.AddPlottable(stat0);
            // The upper and lower limits are the raw interval ends, formatted with the same unit
            // rules as the average.
            double topLimit = isGas ? description.GetGasInterval(gasType).Max() : description.GetAirInterval(gasType).Max();
            TextPlottable stat1 = TextPlottable.Builder
                .NewInstance(string.Format(strings.pdf_ft_upper_limit_format, ValueWithUnit(topLimit, description, gasType)), resultStatInfo)
                .SetStartAt(statsX, statsY + (1 * statsOff))
                .Build();
            result.AddPlottable(stat1);
            double bottomLimit = isGas ? description.GetGasInterval(gasType).Min() : description.GetAirInterval(gasType).Min();
            TextPlottable stat2 = TextPlottable.Builder
                .NewInstance(string.Format(strings.pdf_ft_lower_limit_format, ValueWithUnit(bottomLimit, description, gasType)), resultStatInfo)
                .SetStartAt(statsX, statsY + (2 * statsOff))
                .Build();
            result.AddPlottable(stat2);
            // The duration comes from the description for the chosen series and is rounded to one
            // decimal.
            double duration = isGas ? description.GetGasDuration(gasType) : description.GetAirDuration(gasType);
            TextPlottable stat3 = TextPlottable.Builder
                .NewInstance(string.Format(strings.pdf_ft_duration_sec_format, Math.Round(duration, 1)), resultStatInfo)
                .SetStartAt(statsX, statsY + (3 * statsOff))
                .Build();
            result.AddPlottable(stat3);
            return result;
        }
        /////////////////////////////////////////////////////////////////////////////////////////////////////////
        // RESULT End
        /////////////////////////////////////////////////////////////////////////////////////////////////////////

        private static string ValueWithUnit(double value, FunctionTestDescription description, GasType gasType)
        {
            // Each gas has its own scaling and rounding, and any gas type without a case yields an
            // empty string.
            switch (gasType)
            {
                case GasType.Ch4:
                    // For Ch4 the LEL check comes first and overrides both bar-hole mode and the
                    // magnitude test; the value is divided by 10000 before ToLelPercentage, which
                    // returns a whole number.
                    if (description.IsLelUnit())
                    {
                        int lelPercentage = description.ToLelPercentage(value / 10000d);
                        return string.Format(Properties.strings.pdf_ft_lel_percentage_format, lelPercentage);
                    }
                    if (description.Mode == TestMode.BarHole)
                    {
                        return string.Format(Properties.strings.pdf_ft_vol_percentage_format, Math.Round(value / 10000d, 1));
                    }
                    // Otherwise, values of 1000 and above switch to % vol, so 12345 becomes 1.2,
                    // while 999 stays in ppm as 999.
                    if (value.CompareTo(1000d) >= 0)
                    {
                        return string.Format(Properties.strings.pdf_ft_vol_percentage_format, Math.Round(value / 10000d, 1));
                    }
                    return string.Format(Properties.strings.pdf_ppm_format, Math.Round(value, 1));
                case GasType.Co2:
                    // CO2 is shown as % vol with two decimals, so 1600 becomes 0.16.
                    return string.Format(Properties.strings.pdf_ft_vol_percentage_format, Math.Round(value / 10000d, 2));
                case GasType.O2:
                    // O2 is held in thousandths of a percent and shown as % vol with one decimal.
                    // Example: 20300 becomes 20.3.
                    return string.Format(Properties.strings.pdf_ft_vol_percentage_format, Math.Round(value / 1000d, 1));
                case GasType.H2S:
                    // H2S keeps one decimal in ppm, while Co below is rounded to whole ppm.
                    return string.Format(Properties.strings.pdf_ppm_format, Math.Round(value, 1));
                case GasType.Co:
                    return string.Format(Properties.strings.pdf_ppm_format, Math.Round(value, 0));
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Calculate x position to center value between at 0.0f and 1.0f
        /// </summary>
        /// <param name="text">Text which needs to be calculated.</param>
        /// <param name="textInfo">Text information used to calculate.</param>
        /// <returns> Value between 0.0f and 1.0f.</returns>
        private static float CalculateXPositionToCenter(string text, TextInfo textInfo)
        {
            string fontName = Enum.GetName(typeof(FontType), textInfo.Type);
            // The font is looked up by the enum member's name, so FontType names must match
            // installed font family names.
            using var font = new Font(fontName, textInfo.Size);
            // TextRenderer returns the width in pixels, and dividing by the fixed 375 turns it
            // into a fraction; half of the remaining space becomes the left offset. For example, a
            // width of 75 gives 0.2 and a start of 0.4, and text wider than 375 gives a negative
            // start.
            int measureWidth = TextRenderer.MeasureText(text, font).Width;
            const float pageWidth = 375;
            float widthRatio = measureWidth / pageWidth;
            return (1 - widthRatio) / 2;
        }
    }
}

/*
 * Builds a one-page PDF report for a gas-measurement run and also converts a WPF element into a
 * GDI+ bitmap for use as the map image. A staged builder collects the inputs and hands them to a
 * private constructor, which keeps them in readonly fields. GeneratePdf reads instrument rows from
 * the format and derives statistics from the measurement's data points, such as start and end
 * times, GPS distance and the largest CH4 reading. It then draws header, map (North), legend and
 * statistics (South), sub-footer and footer areas onto one canvas in that order, and writes the
 * canvas to a file whose name does not collide with an existing one.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using IRwin.Model.Measurement;
using static IRwin.Model.Measurement.DataPointProducer;
using IRwin.Models;
using IRwin.Properties;
using IRwin.Tools.Pdf.Util;
using Pidify;
using Pidify.Canvases;
using Pidify.Plottables;
using Pidify.Utils;
using PidifyTextInfo = Pidify.Utils.TextInfo;

namespace IRwin.Tools.Pdf
{
    internal sealed class IrwPdf : CommonPdf
    {
        /// <summary>
        /// Vertical step between legend rows, as a fraction of the South area's height. It is
        /// larger than markerHeight, so a 0.02 gap separates consecutive markers.
        /// </summary>
        private static readonly float markerPositionIncY = 0.12f;
        private static readonly float markerHeight = 0.1f;
        /// <summary>
        /// The three body bands stack down the page: map from 0.2 to 0.55, legend and statistics
        /// from 0.55 to 0.8, sub-footer from 0.8 to 0.92. Each is inset horizontally by Margin on
        /// both sides.
        /// </summary>
        private static readonly PointPair North = PointPair.NewInstance(Margin, 0.2f, 1 - Margin, 0.55f);
        private static readonly PointPair South = PointPair.NewInstance(Margin, 0.55f, 1 - Margin, 0.8f);
        private static readonly PointPair SubFooter = PointPair.NewInstance(Margin, 0.8f, 1 - Margin, 0.92f);

        /// <summary>
        /// This method will convert the actual size of the given <code>frameworkElement</code>
        /// into a <code>Bitmap</code>-object.
        ///
        /// <para>According to https://stackoverflow.com/questions/3993681/how-to-render-a-wpf-user-control-to-a-bitmap-then-save-as-jpg-file</para>
        /// </summary>
        /// <param name="frameworkElement"></param>
        /// <returns></returns>
        internal static Bitmap FromFrameworkElement(FrameworkElement frameworkElement, int dpiX, int dpiY)
        {
            ValidationUtil.RequireNonNull(frameworkElement);

            // ActualWidth and ActualHeight are truncated to whole pixels, so the element must
            // already have been laid out for a non-empty image.
            int width = (int)frameworkElement.ActualWidth;
            int height = (int)frameworkElement.ActualHeight;

            // Pbgra32 keeps the alpha channel. The PNG round-trip below carries the rendered
            // pixels into a System.Drawing image.
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(width, height, dpiX, dpiY,
                System.Windows.Media.PixelFormats.Pbgra32);
            renderTargetBitmap.Render(frameworkElement);

            PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();
            pngBitmapEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

            // A GDI+ image made from a stream needs it while it lives; the copy into a new Bitmap
            // gives an image that does not depend on either, so both are released here.
            using MemoryStream memoryStream = new MemoryStream();
            pngBitmapEncoder.Save(memoryStream);
            using System.Drawing.Image image = System.Drawing.Image.FromStream(memoryStream);
            return new Bitmap(image);
        }

        #region builder and constructor
        /// <summary>
        /// The staged builder implements every step interface, but each Add method returns only the
        /// next interface. A caller is therefore forced through format, measurement, bitmap,
        /// folder, filename, gas range and mask in that order before the optional icon and comment
        /// and Build become reachable.
        /// </summary>
        internal sealed class StepBuilder : IFormatStep, IMeasurementStep, IBitmapStep, IFolderStep,
            IFilenameStep, IGasRangeStep, IGasRangeMaskStep, IOptionalStep
        {
            internal IFormat Format;
            internal IMeasurement<DataPoint> Measurement;
            internal Bitmap Bitmap;
            internal string Folder;
            internal string Filename;
            internal GasRange GasRange;
            internal GasRangeMask GasRangeMask;
            internal Bitmap Icon;
            /// <summary>
            /// Set only by AddIcon. GeneratePdf checks this flag, not Icon, to decide whether to
            /// draw the icon.
            /// </summary>
            internal bool HasIcon;
            /// <summary>
            /// Defaults to empty, so a report built without AddComment draws no comment lines.
            /// </summary>
            internal string Comment = string.Empty;

            private StepBuilder() { }

            internal static IFormatStep NewFormatStep()
            {
                return new StepBuilder();
            }

            public IMeasurementStep AddFormat(IFormat format)
            {
                // Each required input is null-checked as it is added, so Build never sees a
                // missing required value unless a step was skipped by casting.
                Format = ValidationUtil.RequireNonNull(format, nameof(AddFormat));
                return this;
            }

            public IBitmapStep AddMeasurement(IMeasurement<DataPoint> measurement)
            {
                Measurement = ValidationUtil.RequireNonNull(measurement, nameof(AddMeasurement));
                return this;
            }

            public IFolderStep AddBitmap(Bitmap bitmap)
            {
                Bitmap = ValidationUtil.RequireNonNull(bitmap, nameof(AddBitmap));
                return this;
            }

            public IFilenameStep AddFolder(string folder)
            {
                Folder = ValidationUtil.RequireNonNull(folder, nameof(AddFolder));
                return this;
            }

            public IGasRangeStep AddFilename(string filename)
            {
                Filename = ValidationUtil.RequireNonNull(filename, nameof(AddFilename));
                return this;
            }

            public IGasRangeMaskStep AddGasRange(GasRange gasRange)
            {
                GasRange = ValidationUtil.RequireNonNull(gasRange, nameof(AddGasRange));
                return this;
            }

            public IOptionalStep AddGasRangeMask(GasRangeMask gasRangeMask)
            {
                GasRangeMask = ValidationUtil.RequireNonNull(gasRangeMask, nameof(AddGasRangeMask));
                return this;
            }

            public IOptionalStep AddIcon(Bitmap icon)
            {
                Icon = ValidationUtil.RequireNonNull(icon, nameof(AddIcon));
                HasIcon = true;
                return this;
            }

            public IOptionalStep AddComment(string comment)
            {
                Comment = ValidationUtil.RequireNonNull(comment, nameof(AddComment));
                return this;
            }

            public IrwPdf Build()
            {
                return new IrwPdf(this);
            }
        }

        internal interface IFormatStep
        {
            IMeasurementStep AddFormat(IFormat format);
        }

        internal interface IMeasurementStep
        {
            IBitmapStep AddMeasurement(IMeasurement<DataPoint> measurement);
        }

        internal interface IBitmapStep
        {
            IFolderStep AddBitmap(Bitmap bitmap);
        }

        internal interface IFolderStep
        {
            IFilenameStep AddFolder(string folder);
        }

        internal interface IFilenameStep
        {
            IGasRangeStep AddFilename(string filename);
        }

        internal interface IGasRangeStep
        {
            IGasRangeMaskStep AddGasRange(GasRange gasRange);
        }

        internal interface IGasRangeMaskStep
        {
            IOptionalStep AddGasRangeMask(GasRangeMask gasRangeMask);
        }

        internal interface IOptionalStep
        {
            /// <summary>
            /// The optional steps return IOptionalStep, so they may be called in any order or
            /// repeatedly. The last AddIcon or AddComment wins.
            /// </summary>
            IOptionalStep AddIcon(Bitmap icon);

            IOptionalStep AddComment(string comment);

            IrwPdf Build();
        }

        /// <summary>
        /// Copies the builder's references one to one. The builder may be discarded afterwards, but
        /// the bitmaps are shared, not copied.
        /// </summary>
        private IrwPdf(StepBuilder stepBuilder)
        {
            format = stepBuilder.Format;
            measurement = stepBuilder.Measurement;
            bitmap = stepBuilder.Bitmap;
            folder = stepBuilder.Folder;
            filename = stepBuilder.Filename;
            gasRange = stepBuilder.GasRange;
            gasRangeMask = stepBuilder.GasRangeMask;
            icon = stepBuilder.Icon;
            hasIcon = stepBuilder.HasIcon;
            comment = stepBuilder.Comment;
        }
        #endregion

        #region input variables
        private readonly IFormat format;
        private readonly IMeasurement<DataPoint> measurement;
        private readonly Bitmap bitmap;
        private readonly string folder;
        private readonly string filename;
        private readonly GasRange gasRange;
        private readonly GasRangeMask gasRangeMask;
        private readonly Bitmap icon;
        private readonly bool hasIcon;
        private readonly string comment;
        #endregion

        /// <summary>
        /// Returns the cell at the given row and column of the format's file table. It falls back
        /// to "N/A" when the format has no redundant rows or either index is outside the table, so
        /// callers never index past a short row.
        /// </summary>
        private string NaOrValue(int rowIndex, int columnIndex)
        {
            if (format.HasRedundantRows() && rowIndex < format.File().Count && columnIndex < format.File().ElementAt(rowIndex).Count)
            {
                return format.File().ElementAt(rowIndex).ElementAt(columnIndex);
            }
            return "N/A";
        }

        /// <summary>
        /// Chooses a unit for a legend range. When both bounds are below 1000 they are shown as
        /// ppm. Otherwise both are divided by 10000 and rounded to one decimal, for example 5000
        /// and 10000 give "0.5 - 1" with the volume-percent unit. A mixed pair such as 500 and 2000
        /// is therefore shown as 0.1 and 0.2.
        /// </summary>
        private static string GetRangeString(int fromPpm, int toPpm)
        {
            double from;
            double to;
            string unit = strings.pdf_map_ppm;
            if (fromPpm < 1000 && toPpm < 1000)
            {
                from = fromPpm;
                to = toPpm;
            }
            else
            {
                from = Math.Round((double)fromPpm / 10000, 1);
                to = Math.Round((double)toPpm / 10000, 1);
                unit = strings.pdf_map_vol_percentage;
            }
            return string.Format("{0} - {1} {2}", from, to, unit);
        }

        /// <summary>
        /// Open-ended variant used for the top band. 12000 becomes "1.2 - " followed by the
        /// volume-percent unit, and 800 stays "800 - " followed by ppm.
        /// </summary>
        private static string GetRangeString(int fromPpm)
        {
            double from;
            string unit = strings.pdf_map_ppm;
            if (fromPpm < 1000)
            {
                from = fromPpm;
            }
            else
            {
                from = Math.Round((double)fromPpm / 10000, 1);
                unit = strings.pdf_map_vol_percentage;
            }
            return string.Format("{0} - {1}", from, unit);
        }

        /// <summary>
        /// Formats the largest reading for the statistics block. A null point yields the no-data
        /// text. An infinite value, meaning over range, yields "&gt;" with the point's own unit.
        /// Values of 1000 ppm or more are converted to volume percent (25000 gives 2.5), and
        /// smaller ones stay in ppm.
        /// </summary>
        private static string LargestLeakString(DataPoint maxDp)
        {
            if (maxDp == null)
            {
                return string.Format(strings.pdf_map_largest_leak_no_unit_format,
                    strings.pdf_map_no_data_points_were_found, string.Empty);
            }

            // GeneratePdf only passes points filtered on Ch4InPPM.HasValue, so this check holds
            // for that caller. The cast below would fail without it.
            ValidationUtil.RequireTrue(maxDp.Ch4InPPM.HasValue, "The data point does not have a CH4 value.");

            if (double.IsInfinity((double)maxDp.Ch4InPPM))
            {
                return string.Format(strings.pdf_map_largest_leak_no_unit_format, ">", maxDp.Unit);
            }

            if (maxDp.Ch4InPPM >= 1000)
            {
                return string.Format(strings.pdf_map_largest_leak_vol_format,
                    Math.Round((double)maxDp.Ch4InPPM / 10000, 1));
            }
            else
            {
                return string.Format(strings.pdf_map_largest_leak_ppm_format,
                    maxDp.Ch4InPPM);
            }
        }

        #region generate pdf

        /// <summary>
        /// Appends "-1", "-2" and so on until no file of that name exists. For "map.pdf" this gives
        /// "map-1.pdf", then "map-2.pdf". Each candidate is rebuilt from the original name, so
        /// suffixes do not accumulate. A name without an extension gets the suffix at the end.
        /// </summary>
        private static string IncrementFilenameIfExists(string filename)
        {
            string candidate = filename;
            string extension = ValidationUtil.RequireNonNull(Path.GetExtension(filename));
            if (!string.IsNullOrEmpty(Path.GetExtension(candidate)))
            {
                int count = 1;
                while (FileUtil.FileExist(candidate))
                {
                    // LastIndexOf cuts at the final occurrence of the extension, so a folder or
                    // name that contains the same text earlier is left intact.
                    candidate = filename.Substring(0, filename.LastIndexOf(extension)) + "-" + count
                        + extension;
                    count++;
                }
            }
            else
            {
                int count = 1;
                while (FileUtil.FileExist(candidate))
                {
                    candidate = filename + "-" + count;
                    count++;
                }
            }
            return candidate;
        }

        /// <summary>
        /// Produces the report file and returns its path. It returns null when the canvas fails to
        /// write. The areas must be drawn in the order below, because each Draw call renders onto
        /// the same canvas before End saves it.
        /// </summary>
        internal string GeneratePdf()
        {
            IrwinLogger.Get().Trace("PDF map generation init");
            PdfSharpCanvas pdfSharpCanvas = new PdfSharpCanvas();

            string instrumentNameString = "";
            // The defaults are given without their labels, which the header adds.
            string serialNumberString = "N/A";
            string softwareVersionString = "N/A";

            // Rows 0 to 2 of the format file hold the instrument name, serial number and software
            // version. For each row, column 1 is appended to column 0 only when it is non-empty
            // and not "N/A". A fixed label prefix is then removed, so the header shows bare
            // values.
            if (format.HasRedundantRows())
            {
                instrumentNameString = NaOrValue(0, 0);
                if (NaOrValue(0, 1).Length > 0 && !NaOrValue(0, 1).Contains("N/A"))
                {
                    instrumentNameString += " " + NaOrValue(0, 1);
                }
                else
                {
                    IrwinLogger.Get().Warn("PDF map generation instrument name invalid '" + instrumentNameString + "'");
                }

                instrumentNameString = instrumentNameString.Replace("NORTADEX IRwin ", "");

                serialNumberString = NaOrValue(1, 0);
                if (NaOrValue(1, 1).Length > 0 && !NaOrValue(1, 1).Contains("N/A"))
                {
                    serialNumberString += " " + NaOrValue(1, 1);
                }
                else
                {
                    IrwinLogger.Get().Warn("PDF map generation serial number invalid '" + serialNumberString + "'");
                }

                serialNumberString = serialNumberString.Replace("S/N: ", "");

                softwareVersionString = NaOrValue(2, 0);
                if (NaOrValue(2, 1).Length > 0 && !NaOrValue(2, 1).Contains("N/A"))
                {
                    softwareVersionString += " " + NaOrValue(2, 1);
                }
                else
                {
                    IrwinLogger.Get().Warn("PDF map generation software version invalid '" + softwareVersionString + "'");
                }

                softwareVersionString = softwareVersionString.Replace("Software version: ", "");
            }

            /**
             *  Statistics
             */

            var cleanMeasurements = measurement.Where(dp =>
            {
                DateTime _ = dp.DateTime;
                return true;
            });

            // The first and last points in sequence order are taken as the start and end of the
            // run. An empty measurement leaves both null and every time string empty.
            DataPoint startDataPoint = cleanMeasurements.FirstOrDefault();
            DataPoint endDataPoint = cleanMeasurements.Reverse().FirstOrDefault();
            string measuringPeriodString = string.Empty;
            string measuringStartedDateTimeString = string.Empty;
            string measuringStartedDateString = string.Empty;
            string measuringStartedTimeString = string.Empty;
            string measuringEndedDateTimeString = string.Empty;
            string filenameString = string.Empty;

            if (startDataPoint != null && endDataPoint != null)
            {
                TimeSpan timeSpan = endDataPoint.DateTime.Subtract(startDataPoint.DateTime);
                // Whole minutes are split into hours and remainder: a span of 135.9 minutes
                // truncates to 135, shown as 2 hours and 15 minutes.
                measuringPeriodString = string.Format(strings.pdf_map_hours_and_minutes_format, (int)timeSpan.TotalMinutes / 60, (int)timeSpan.TotalMinutes % 60);
                measuringStartedDateTimeString = string.Format("{0:G}", startDataPoint.DateTime);
                measuringStartedDateString = startDataPoint.DateTime.ToShortDateString();
                measuringStartedTimeString = startDataPoint.DateTime.ToShortTimeString();
                measuringEndedDateTimeString = string.Format("{0:G}", endDataPoint.DateTime);
                // This start stamp feeds only the output file name. Its dashes, slashes and colons
                // are removed and its space becomes an underscore below, so it is safe in a path.
                filenameString = string.Format("{0:yyyy-MM-dd} {1}", startDataPoint.DateTime, startDataPoint.DateTime.ToShortTimeString());
            }
            else
            {
                IrwinLogger.Get().Warn("PDF map generation start or end date is null.");
            }
            measuringPeriodString = PdfUtil.NaIfEmpty(measuringPeriodString);

            string filename;
            // Without any data point the literal placeholder "yyyymmdd" stands in for the date
            // part of the name.
            string dateString = string.IsNullOrEmpty(filenameString) ? "yyyymmdd" : filenameString;
            dateString = dateString.Replace("-", "").Replace("/", "").Replace(":", "").Replace(" ", "_");
            // An unknown serial number falls back to an "irwin_" prefix, so the file name never
            // starts with "N/A".
            if (serialNumberString.Contains("N/A"))
            {
                filename = Path.Combine(folder, "irwin_" + dateString + "_map.pdf");
            }
            else
            {
                // The serial string has had "S/N: " removed by now, so it is used whole.
                filename = Path.Combine(folder, serialNumberString + "_" + dateString + "_map.pdf");
            }

            // Collision handling happens here on the .pdf name, and again on the final output path
            // before writing.
            filename = IncrementFilenameIfExists(filename);

            IrwinLogger.Get().Trace("PDF map generation Statistics");

            // Only GPS-fixed points count towards distance. Their Latitude and Longitude are read
            // as non-null on that basis.
            List<GeoCoordinate> coordinates = measurement.Where(dp => dp.IsGpsStatusFixed()).
                Select(dp => new GeoCoordinate(dp.Latitude.Value, dp.Longitude.Value)).ToList();

            // Skip(1) pairs each point with its predecessor: element i of the skipped sequence is
            // coordinates[i+1], measured against coordinates[i]. The summed metres are converted
            // to kilometres with two decimals. Fewer than two fixed points give 0.
            double dblDistance = Math.Round(coordinates.Skip(1).
                Select((coordinate, index) => coordinates[index].GetDistanceTo(coordinate)).Sum() / 1000, 2);

            /**
             * HEADER
             */
            IrwinLogger.Get().Trace("PDF map generation HeaderLeft");
            Area areaHeaderLeft = GenerateHeaderLeft();
            areaHeaderLeft.Draw(pdfSharpCanvas);

            IrwinLogger.Get().Trace("PDF map generation HeaderRight");
            Area areaHeaderRight = GenerateHeaderRight(instrumentNameString, serialNumberString, softwareVersionString, measuringStartedDateString, measuringStartedTimeString,
                new string[] { });
            areaHeaderRight.Draw(pdfSharpCanvas);

            IrwinLogger.Get().Trace("PDF map generation SubHeader");
            Area areaSubHeader = GenerateSubHeader(strings.pdf_map_irwin_gas_measurement_report);
            areaSubHeader.Draw(pdfSharpCanvas);

            /**
             * BODY
             */
            IrwinLogger.Get().Trace("PDF map generation North");

            Area areaNorth = Area.NewInstance(North);
            // The map image is scaled to the full width of the North band.
            ImagePlottable pdfBitmap = ImagePlottable.Builder.NewInstance(bitmap).SetScale(ScaleType.ScaleWidth, PointPair.Full).Build();
            areaNorth.AddPlottable(pdfBitmap);

            areaNorth.Draw(pdfSharpCanvas);

            IrwinLogger.Get().Trace("PDF map generation South");

            Area areaSouth = Area.NewInstance(South);

            if (hasIcon)
            {
                // The icon sits in the upper-left part of the South band, scaled by height so it
                // does not overlap the legend starting at 0.4.
                ImagePlottable pdfIcon = ImagePlottable.Builder.NewInstance(icon).SetScale(ScaleType.ScaleHeight,
                    PointPair.NewInstance(0.05f, 0.05f, 0.45f, 0.35f)).Build();
                areaSouth.AddPlottable(pdfIcon);
            }

            // The five legend rows start at 0.4 and use indices 0 to 4. The red row's range is
            // open-ended, and the purple row stands for readings without GPS rather than a ppm
            // range.
            areaSouth.AddPlottable(GenerateMarker(Resources.green_marker_big, 0.4f, 0));
            areaSouth.AddPlottable(GenerateRange(gasRangeMask.IsGreenMasked, GetRangeString(gasRange.GreenFrom, gasRange.GreenTo), 0.4f, 0));

            areaSouth.AddPlottable(GenerateMarker(Resources.yellow_marker_big, 0.4f, 1));
            areaSouth.AddPlottable(GenerateRange(gasRangeMask.IsYellowMasked, GetRangeString(gasRange.YellowFrom, gasRange.YellowTo), 0.4f, 1));

            areaSouth.AddPlottable(GenerateMarker(Resources.orange_marker_big, 0.4f, 2));
            areaSouth.AddPlottable(GenerateRange(gasRangeMask.IsOrangeMasked, GetRangeString(gasRange.OrangeFrom, gasRange.OrangeTo), 0.4f, 2));

            areaSouth.AddPlottable(GenerateMarker(Resources.red_marker_big, 0.4f, 3));
            areaSouth.AddPlottable(GenerateRange(gasRangeMask.IsRedMasked, GetRangeString(gasRange.RedFrom), 0.4f, 3));

            areaSouth.AddPlottable(GenerateMarker(Resources.purple_marker_big, 0.4f, 4));
            areaSouth.AddPlottable(GenerateRange(gasRangeMask.IsPurpleMasked, strings.pdf_map_any_value_no_gps, 0.4f, 4));

            float commentLineIncY = 0.1f;
            LineInfo commentLineInfo = LineInfo.NewInstance(PdfUtil.LightGrey, 0.5f);
            PidifyTextInfo commentTextInfo = PidifyTextInfo.NewInstance(FontType.Regular, 12, PdfUtil.DarkGrey);

            var commentList = new List<string>();
            // The comment is cut into 36-character chunks starting at offsets 0, 36 and 72, so at
            // most three lines and 108 characters are shown. A 100-character comment gives chunks
            // of 36, 36 and 28 characters, and any text past 108 is dropped.
            for (int i = 0; i < 80 && i < comment.Length; i += 36)
            {
                commentList.Add(comment.Substring(i, Math.Min(36, comment.Length - i)));
            }

            for (int i = 0; i < commentList.Count; i++)
            {
                // Each underline is drawn 0.07 below the top of its text line, and lines are
                // spaced 0.1 apart in the right half of the band.
                LinePlottable commentLine = LinePlottable.NewInstance(PointPair.NewInstance(0.55f, 0.07f + i * commentLineIncY,
                    1f, 0.07f + i * commentLineIncY), commentLineInfo);
                areaSouth.AddPlottable(commentLine);

                TextPlottable commentTp = TextPlottable.Builder.NewInstance(commentList.ElementAt(i), commentTextInfo).
                    SetStartAt(0.55f, i * commentLineIncY).Build();
                areaSouth.AddPlottable(commentTp);
            }

            ImagePlottable pdfFileCsv = ImagePlottable.Builder.NewInstance(Resources.csv_file).
                SetScale(ScaleType.ScaleHeight, PointPair.NewInstance(0.5f, 0.4f, 0.65f, 0.55f)).Build();
            areaSouth.AddPlottable(pdfFileCsv);

            // This uses the field given to the builder, not the generated output path held in the
            // local variable of the same name. The label shows the CSV name the report refers to.
            string filenameWithoutExt = Path.GetFileNameWithoutExtension(this.filename) ?? "???";
            // Names longer than 30 characters are shortened to 27 characters plus "...", keeping
            // the label at 30 characters.
            if (filenameWithoutExt.Length > 30)
            {
                filenameWithoutExt = filenameWithoutExt.Substring(0, 27) + "...";
            }

            TextPlottable tpFileCsv = TextPlottable.Builder.NewInstance(filenameWithoutExt,
                PidifyTextInfo.NewInstance(FontType.Regular, 12, PdfUtil.DarkGrey)).
                SetStartAt(0.575f, 0.45f).Build();
            areaSouth.AddPlottable(tpFileCsv);

            PidifyTextInfo textStatInfo = PidifyTextInfo.NewInstance(FontType.Regular, 10, PdfUtil.NortadexDarkBlue);
            // The statistics lines start at 0.6 and step down by 0.08. Empty values are shown
            // through NaIfEmpty.
            TextPlottable tp = TextPlottable.Builder.NewInstance(string.Format(strings.pdf_map_measuring_started_format,
                PdfUtil.NaIfEmpty(measuringStartedDateTimeString)), textStatInfo).SetStartAt(0.5f, 0.6f).Build();
            areaSouth.AddPlottable(tp);

            tp = TextPlottable.Builder.NewInstance(string.Format(strings.pdf_map_measuring_completed_format,
                PdfUtil.NaIfEmpty(measuringEndedDateTimeString)), textStatInfo).SetStartAt(0.5f, 0.68f).Build();
            areaSouth.AddPlottable(tp);

            tp = TextPlottable.Builder.NewInstance(string.Format(strings.pdf_map_total_measuring_time_format,
                PdfUtil.NaIfEmpty(measuringPeriodString)), textStatInfo).SetStartAt(0.5f, 0.76f).Build();
            areaSouth.AddPlottable(tp);

            // Ethane-analysis points and points without a CH4 value are excluded, then the highest
            // CH4 reading is taken. An infinite reading sorts first and is reported with ">".
            DataPoint maxDp = measurement.
                Where(dp1 => !dp1.IsEthaneAnalysis()).Where(dp1 => dp1.Ch4InPPM.HasValue).
                OrderByDescending(dp1 => dp1.Ch4InPPM).FirstOrDefault();
            string suffix = "";
            // The asterisk marks a largest reading that has no GPS fix. The same condition adds
            // the matching footnote to the sub-footer below.
            if (maxDp != null && !maxDp.IsGpsStatusFixed())
            {
                suffix = "*";
            }

            tp = TextPlottable.Builder.NewInstance(LargestLeakString(maxDp) + suffix, textStatInfo).SetStartAt(0.5f, 0.84f).Build();
            areaSouth.AddPlottable(tp);

            tp = TextPlottable.Builder.NewInstance(string.Format(strings.pdf_map_measuring_distance_format,
                dblDistance), textStatInfo).SetStartAt(0.5f, 0.92f).Build();
            areaSouth.AddPlottable(tp);

            areaSouth.Draw(pdfSharpCanvas);

            /*
             * FOOTER
             */
            IrwinLogger.Get().Trace("PDF map generation SubFooter");

            Area areaSubFooter = Area.NewInstance(SubFooter);

            IrwinLogger.Get().Trace("PDF map generation SubFooter / GPS text");
            if (maxDp != null && !maxDp.IsGpsStatusFixed())
            {
                IrwinLogger.Get().Trace("GPS text: " + strings.pdf_map_largest_leak_missing_gps_coordinates);
                TextPlottable tpGps = TextPlottable.Builder.NewInstance(strings.pdf_map_largest_leak_missing_gps_coordinates,
                    PidifyTextInfo.NewInstance(FontType.Regular, 8, Colors.Grey)).SetStartAt(0.5f, 0.0f).Build();
                areaSubFooter.AddPlottable(tpGps);
            }

            IrwinLogger.Get().Trace("PDF map generation SubFooter / Comments");
            IrwinLogger.Get().Trace("Comments: " + strings.pdf_comments);
            CommentsPlottable comments = CommentsPlottable.Builder.NewInstance(0.175f, strings.pdf_comments,
                    PidifyTextInfo.NewInstance(FontType.Regular, 12, PdfUtil.DarkGrey)).SetLines(-1, 0.9f,
                    LineInfo.NewInstance(PdfUtil.LightGrey, 0.5f)).Build();
            areaSubFooter.AddPlottable(comments);

            IrwinLogger.Get().Trace("PDF map generation SubFooter / Draw canvas");
            areaSubFooter.Draw(pdfSharpCanvas);

            IrwinLogger.Get().Trace("PDF map generation Footer");
            Area areaFooter = GenerateFooter();
            areaFooter.Draw(pdfSharpCanvas);

            // The extension is appended and collisions are checked again on the exact path that
            // will be written. The path passed to End is the one returned on success.
            string output = FileUtil.IncrementFilenameIfExists(FileUtil.AppendExtension(filename, ".pdf"));
            IrwinLogger.Get().Trace("PDF map generation generating pdf " + output);
            if (pdfSharpCanvas.End(output))
            {
                return output;
            }
            return null;
        }

        /// <summary>
        /// Places marker number index in a column 0.1 wide. With a start of 0.4 and index 2, it
        /// spans y 0.64 to 0.74. The last row, index 4, ends at 0.98, just inside the band.
        /// </summary>
        private static ImagePlottable GenerateMarker(Bitmap marker, float markerListStartY, int index)
        {
            return ImagePlottable.Builder.NewInstance(marker).SetScale(ScaleType.ScaleWidth,
                PointPair.NewInstance(0f, markerListStartY + index * markerPositionIncY,
                        0.1f, markerListStartY + index * markerPositionIncY
                            + markerHeight)).Build();
        }

        /// <summary>
        /// Range text starts at the same y as its marker, just right of the marker column. Masked
        /// ranges are drawn in light grey instead of the dark blue used for active ones.
        /// </summary>
        private static TextPlottable GenerateRange(bool isMasked, string range, float markerListStartY, int index)
        {
            System.Drawing.Color color = isMasked ? PdfUtil.LightGrey : PdfUtil.NortadexDarkBlue;
            return TextPlottable.Builder.NewInstance(range, PidifyTextInfo.NewInstance(FontType.Regular, 12, color)).
                        SetStartAt(0.1f, markerListStartY + index * markerPositionIncY).
                        Build();
        }
        #endregion
    }
}

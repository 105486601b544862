/*
 * Builds the shared building blocks of PDF report pages: a left header with a logo, a right header
 * listing device name, serial number, software version, date, time and optional extra lines, a
 * title sub-header, and a footer. Each Generate method creates a fresh Area inside one of the
 * fixed page regions and adds text, image or line plottables to it. The regions are fractions from
 * 0 to 1, with the headers near 0 and the footer near 1. Subclasses call these helpers and place
 * the returned areas themselves.
 */
using IRwin.Tools.Pdf.Data;
using IRwin.Tools.Pdf.Util;
using Pidify;
using Pidify.Plottables;
using Pidify.Utils;

#nullable enable
namespace IRwin.Tools.Pdf
{
    public class CommonPdf
    {
        /// <summary>
        /// Page inset on every side, e.g. the footer band runs from 1 - 2 * 0.02 = 0.96 down to
        /// 0.98.
        /// </summary>
        protected const float Margin = 0.02f;

        /// <summary>
        /// The left header ends at 0.7 and the right header starts there, so the two split the top
        /// band without a gap.
        /// </summary>
        protected static readonly PointPair HeaderLeft = PointPair.NewInstance(Margin, Margin, 0.7f, 0.14f);
        protected static readonly PointPair HeaderRight = PointPair.NewInstance(0.70f, Margin, 1 - Margin, 0.14f);
        /// <summary>
        /// Sits directly under both headers, from 0.14 to 0.20.
        /// </summary>
        protected static readonly PointPair SubHeader = PointPair.NewInstance(Margin, 0.14f, 1 - Margin, 0.20f);

        protected static readonly PointPair Footer = PointPair.NewInstance(Margin, 1 - 2 * Margin, 1 - Margin, 1 - Margin);

        /// <summary>
        /// The logo keeps its aspect ratio inside a box of 0 to 0.4 horizontally and 0.1 to 0.4
        /// vertically, centred there.
        /// </summary>
        protected static Area GenerateHeaderLeft()
        {
            var headerLeft = Area.NewInstance(HeaderLeft);
            var imageLeft = ImagePlottable.Builder.NewInstance(Properties.Resources.nortadex_logo)
                .SetScale(ScaleType.Keep, PointPair.NewInstance(0f, 0.1f, 0.4f, 0.4f))
                .SetGravity(GravityType.Center).Build();
            headerLeft.AddPlottable(imageLeft);
            return headerLeft;
        }

        /// <summary>
        /// Forwards the descriptor's fields together with any extra rows to the string overload.
        /// </summary>
        protected static Area GenerateHeaderRight(DataDescription descriptor, params string[] extraRows)
        {
            return GenerateHeaderRight(descriptor.Name, descriptor.Sn, descriptor.Version, descriptor.Date,
                descriptor.Time, extraRows);
        }

        /// <summary>
        /// This descriptor gets no extra rows.
        /// </summary>
        protected static Area GenerateHeaderRight(FunctionTestDescription descriptor)
        {
            return GenerateHeaderRight(descriptor.Name, descriptor.Sn, descriptor.Version, descriptor.Date,
                descriptor.Time);
        }

        /// <summary>
        /// Rows are placed at multiples of gap, so name, serial and version sit at 0, 0.11 and
        /// 0.22, and date and time sit at 0.68 and 0.79 beside the clock image in the left quarter.
        /// </summary>
        protected static Area GenerateHeaderRight(string IRwinName, string serialNumber, string version, string date,
            string time, params string[] extraRows)
        {
            var headerRight = Area.NewInstance(HeaderRight);
            var style = TextInfo.NewInstance(FontType.Helvetica, 12, PdfUtil.NortadexDarkBlue);
            var gap = 11f / 100;
            // Shared counter; extra rows continue from where the version row left off.
            var row = 0;
            var iRwinNameRow = TextPlottable.Builder.NewInstance($"IRwin {IRwinName}", style).SetStartAt(0, row++ * gap)
                .Build();
            headerRight.AddPlottable(iRwinNameRow);
            var serialNumberRow = TextPlottable.Builder.NewInstance($"S/N: {serialNumber}", style)
                .SetStartAt(0, row++ * gap).Build();
            headerRight.AddPlottable(serialNumberRow);
            var versionRow = TextPlottable.Builder.NewInstance($"S/W ver: {version}", style).SetStartAt(0, row++ * gap)
                .Build();
            headerRight.AddPlottable(versionRow);
            var calendar = ImagePlottable.Builder.NewInstance(Properties.Resources.time64x64)
                .SetScale(ScaleType.Fit, PointPair.NewInstance(0, .7f, .25f, 1f)).Build();
            headerRight.AddPlottable(calendar);
            var dateRow = TextPlottable.Builder.NewInstance(PdfUtil.NaIfEmpty(date), style).SetStartAt(.25f, .68f)
                .Build();
            headerRight.AddPlottable(dateRow);
            var timeRow = TextPlottable.Builder.NewInstance(PdfUtil.NaIfEmpty(time), style).SetStartAt(.25f, .68f + gap)
                .Build();
            headerRight.AddPlottable(timeRow);
            // With two extra rows they land at 0.33 and 0.44, between the version row and the
            // date.
            for (var i = 0; i < extraRows.Length; i++)
            {
                var extra = TextPlottable.Builder.NewInstance(extraRows[i], style).SetStartAt(0, row++ * gap).Build();
                headerRight.AddPlottable(extra);
            }

            return headerRight;
        }

        /// <summary>
        /// With a subtitle, the subtitle starts at the left and the title is centred; without one,
        /// the title starts at the left.
        /// </summary>
        protected static Area GenerateSubHeader(string title, string? subTitle = null)
        {
            var subHeader = Area.NewInstance(SubHeader);
            var gravity = GravityType.Left;
            if (subTitle != null)
            {
                var size = 14f;
                // A subtitle of 81 characters or more drops from 14 to 10 points; one of exactly
                // 80 keeps 14.
                if (subTitle.Length > 80)
                {
                    size = 10f;
                }

                var subTitleStyle = TextInfo.NewInstance(FontType.Helvetica, size, PdfUtil.NortadexDarkBlue);
                var subTitleText = TextPlottable.Builder.NewInstance(subTitle, subTitleStyle)
                    .SetStartAt(0, 0).SetGravity(GravityType.Left).Build();
                subHeader.AddPlottable(subTitleText);
                gravity = GravityType.Center;
            }

            var titleStyle = TextInfo.NewInstance(FontType.Helvetica, 24, PdfUtil.NortadexDarkBlue);
            var titleText = TextPlottable.Builder.NewInstance(title, titleStyle).SetStartAt(0, 0)
                .SetGravity(gravity).Build();
            subHeader.AddPlottable(titleText);
            return subHeader;
        }

        /// <summary>
        /// Draws a thin rule at 0.1 of the footer height, the app version at the bottom left, the
        /// website link centred and the optional extra text at the bottom right.
        /// </summary>
        protected static Area GenerateFooter(string? extra = null)
        {
            var footer = Area.NewInstance(Footer);
            var footerStyle = TextInfo.NewInstance(FontType.Helvetica, 8, PdfUtil.DarkGrey);
            var line = LinePlottable.NewInstance(PointPair.NewInstance(0, .1f, 1f, .1f),
                LineInfo.NewInstance(PdfUtil.DarkGrey, .5f));
            footer.AddPlottable(line);
            var appVersion = TextPlottable.Builder.NewInstance($"v{AppUtil.GetVersionString()}", footerStyle)
                .SetGravity(GravityType.BottomLeft).Build();
            footer.AddPlottable(appVersion);
            var website = TextPlottable.Builder
                .NewLinkInstance(Properties.Resources.nortadex_website, $"https://{Properties.Resources.nortadex_website}", footerStyle)
                .SetCenterIn(PointPair.Full).Build();
            footer.AddPlottable(website);
            if (extra != null)
            {
                var extraInfo = TextPlottable.Builder.NewInstance(extra, footerStyle).SetGravity(GravityType.BottomRight)
                    .Build();
                footer.AddPlottable(extraInfo);
            }

            return footer;
        }
    }
}

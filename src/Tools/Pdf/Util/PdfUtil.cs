/*
 * Shared helpers for PDF generation: the report colours, a placeholder for blank text, coordinate
 * checks and DownloadMap. DownloadMap first reverse-geocodes a position to a street name, then
 * downloads a static map image centred and marked on that position. Both requests run over HTTP
 * with WebClient. Any request or parse failure it catches becomes a false result with null
 * outputs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IRwin.Tools.Pdf.Util
{
    internal static class PdfUtil
    {
        public static readonly Color LightGrey = Color.FromArgb(189, 189, 189);
        public static readonly Color DarkGrey = Color.FromArgb(66, 66, 66);
        public static readonly Color NortadexLightBlue = Color.FromArgb(210, 220, 231);
        public static readonly Color NortadexDarkBlue = Color.FromArgb(42, 70, 120);
        public static readonly Color DarkGreen = Color.FromArgb(56, 142, 60);
        public static readonly Color LightGreen = Color.FromArgb(219, 239, 220);

        private const string MapQuestApiKey = "YOUR_MAPQUEST_API_KEY";

        /// <summary>
        /// Null, empty or whitespace-only input becomes "N/A"; anything else is returned unchanged.
        /// </summary>
        public static string NaIfEmpty(string str)
        {
            if (string.IsNullOrEmpty(str) || string.IsNullOrWhiteSpace(str))
                return "N/A";

            return str;
        }

        /// <summary>
        /// True only when v1 lies strictly inside (v2 − |margin|, v2 + |margin|). A margin of 0
        /// never matches, and with margin 0.01, 0.005 matches 0 but 0.01 does not.
        /// </summary>
        private static bool MarginEquals(double v1, double v2, double margin)
        {
            var delta = Math.Abs(margin);

            if (v1.CompareTo(v2 - delta) > 0 && v1.CompareTo(v2 + delta) < 0)
                return true;

            return false;
        }

        /// <summary>
        /// False when both coordinates are within zeroMargin of zero, or when the absolute latitude
        /// exceeds 85.05112878 or the absolute longitude exceeds 180. With margin 0.01, (0.003,
        /// 0.004) is rejected, but (0.003, 12) passes.
        /// </summary>
        public static bool NonZeroValidCoordinates(double latitude, double longitude, double zeroMargin)
        {
            var absLatitude = Math.Abs(latitude);
            var absLongitude = Math.Abs(longitude);

            if (MarginEquals(latitude, 0, zeroMargin) && MarginEquals(longitude, 0, zeroMargin))
                return false;

            //bad range
            if (absLatitude.CompareTo(85.05112878) > 0 || absLongitude.CompareTo(180) > 0)
                return false;

            return true;
        }

        /// <summary>
        /// Returns true with a bitmap and street name only if the coordinates pass
        /// NonZeroValidCoordinates with margin 0.01 and both requests succeed. Otherwise both
        /// outputs are null. Exceptions other than the five caught types propagate to the caller.
        /// </summary>
        public static bool DownloadMap(double latitude, double longitude, out Bitmap image, out string street)
        {
            // Coordinates are turned into text with the current culture and this separator is
            // swapped for '.', so in a comma-decimal culture 48,5 becomes 48.5 in the query.
            var decimalSeparator =
                Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            using var webClient = new WebClient();
            // Fixed 600×400 street map at zoom 16, without a scale bar. The center, marker
            // location and banner are added only once the street lookup has succeeded.
            var mapParams = new Dictionary<string, string>
            {
                {
                    "key", MapQuestApiKey
                },
                {
                    "size", "600,400"
                },
                {
                    "zoom", "16"
                },
                {
                    "scalebar", "false"
                },
                {
                    "type", "map"
                },
                {
                    "defaultMarker", "marker-lg-2A4678"
                }
            };

            var addressParams = new Dictionary<string, string>
            {
                {
                    "key", MapQuestApiKey
                },
                {
                    "thumbMaps", "false"
                },
                {
                    "outFormat", "json"
                },
                {
                    "includeRoadMetadata", "true"
                },
                {
                    "includeNearestIntersection", "true"
                }
            };

            var success = true;
            if (NonZeroValidCoordinates(latitude, longitude, 0.01))
            {
                var streetName = string.Empty;
                var bytes = new byte[0];
                try
                {
                    addressParams.Add("location",
                        latitude.ToString().Replace(decimalSeparator, '.') + "," +
                        longitude.ToString().Replace(decimalSeparator, '.'));
                    var jsonData = webClient.DownloadString("https://www.mapquestapi.com/geocoding/v1/reverse?" +
                                                            addressParams.ToQueryString());
                    // Takes the street of the first location of the first result; no result or
                    // location, or a body that is not JSON, is a failed request.
                    streetName = JObject.Parse(jsonData)["results"].First["locations"].First["street"].ToString();

                    mapParams.Add("center", latitude.ToString().Replace(decimalSeparator, '.') + "," +
                                            longitude.ToString().Replace(decimalSeparator, '.'));
                    mapParams.Add("locations", latitude.ToString().Replace(decimalSeparator, '.') + "," +
                                               longitude.ToString().Replace(decimalSeparator, '.'));
                    // The banner shows the coordinates rounded to four decimals.
                    mapParams.Add("banner", "(" + Math.Round(latitude, 4).ToString().Replace(decimalSeparator, '.') +
                                            "," + Math.Round(longitude, 4).ToString().Replace(decimalSeparator, '.') +
                                            ")|2A4678");
                    bytes = webClient.DownloadData("https://www.mapquestapi.com/staticmap/v5/map?" +
                                                   mapParams.ToQueryString());
                }
                catch (WebException)
                {
                    success = false;
                }
                catch (NotSupportedException)
                {
                    success = false;
                }
                catch (ArgumentNullException)
                {
                    success = false;
                }
                catch (NullReferenceException)
                {
                    success = false;
                }
                catch (JsonReaderException)
                {
                    success = false;
                }

                if (success)
                {
                    // The downloaded bytes are decoded straight into a Bitmap, using the stream as
                    // the image source.
                    image = new Bitmap(new MemoryStream(bytes));
                    street = streetName;
                    return true;
                }
            }

            image = null;
            street = null;
            return false;
        }
    }
}

/*
 * Supplies the regular expressions and helpers used to classify rows of a measurement file: blank
 * rows, the end-of-header marker, last-calibration rows and calibration gas lines. It also counts
 * how many DataHeader columns a row's cells match. Each DataHeader member carries a
 * DataHeaderAttribute whose regex decides whether a cell names that column.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System;
using IRwin.Tools;

namespace IRwin.Model.Measurement
{
    /// <summary>
    /// Class that posses the needed regular expressions.
    /// </summary>
    internal static class Options
    {
        public static readonly Regex EMPTY_REGEX = new Regex(@"^\s*$");
        public static readonly Regex END_REGEX = new Regex(@"/*EnD/*");
        public static readonly Regex LAST_CALIBRATION_REGEX = new Regex(@"/*Last calibration/*");
        public static readonly Regex CAL_2_5_REGEX = new Regex(@"/*2.5% CH/*");
        public static readonly Regex CAL_2_2_REGEX = new Regex(@"/*2.2% CH/*");

        public const string NO_DATA = "-.-";
        /// <summary>
        /// The minimum header matches for a row to count as the data definition row.
        /// </summary>
        public const int DATA_HEADER_MATCHES_LIMIT = 9;

        /// <summary>
        /// Counts DataHeader members that match at least one cell. The break counts each member
        /// once, though one cell may count toward several members, so the result ranges from 0 to
        /// the number of members.
        /// </summary>
        public static int HeadersMatches(string[] strings)
        {
            IEnumerable<DataHeader> values = GetEnumValues<DataHeader>();
            int matches = 0;
            foreach (DataHeader val in values)
            {
                foreach (string str in strings)
                {
                    if (DataHeaderAttribute.IsMatch(val, str))
                    {
                        matches++;
                        break;
                    }
                }
            }

            return matches;
        }

        /// <summary>
        /// Maps each matching DataHeader member to the index of its first matching cell. With cells
        /// ["a","b","c"] and a member matching "b" and "c", the index is 1. Members with no match
        /// are left out, and each member is added at most once, so Add cannot hit a duplicate key.
        /// </summary>
        public static Dictionary<DataHeader, int> HeadersMatchIndexes(string[] strings)
        {

            IEnumerable<DataHeader> values = GetEnumValues<DataHeader>();
            Dictionary<DataHeader, int> matchesToIndex = new Dictionary<DataHeader, int>();
            foreach (DataHeader val in values)
            {
                int currentIndex = 0;
                foreach (string str in strings)
                {
                    if (DataHeaderAttribute.IsMatch(val, str))
                    {
                        matchesToIndex.Add(val, currentIndex);
                        break;
                    }
                    currentIndex++;
                }
            }

            return matchesToIndex;
        }

        /// <summary>
        /// Returns true only when every cell is empty or whitespace, and also for an array with no
        /// cells.
        /// </summary>
        public static bool IsBlankLine(string[] strings)
        {
            bool blank = true;
            foreach (string str in strings)
            {
                if (!EMPTY_REGEX.IsMatch(str))
                {
                    blank = false;
                }
            }

            return blank;
        }

        public static bool IsEndOfHeader(string row)
        {
            return END_REGEX.IsMatch(row);
        }

        public static bool IsLastCalibration(string row)
        {
            return LAST_CALIBRATION_REGEX.IsMatch(row);
        }

        public static bool CalibratedWith2_5(string row)
        {
            return CAL_2_5_REGEX.IsMatch(row);
        }

        public static bool CalibratedWith2_2(string row)
        {
            return CAL_2_2_REGEX.IsMatch(row);
        }

        public static IEnumerable<T> GetEnumValues<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }
    }

    public class DataHeaderAttribute : Attribute
    {

        public readonly string name;
        public readonly Regex regex;

        private readonly string regexPattern;

        public DataHeaderAttribute(String name, String regexPattern)
        {
            this.name = name;
            this.regexPattern = regexPattern;
            // The pattern is compiled when the attribute is created, and an invalid pattern makes
            // the Regex constructor throw.
            this.regex = new Regex(this.regexPattern);
        }

        public bool IsMatch(String str)
        {
            return regex.IsMatch(str);
        }

        public static bool IsMatch(DataHeader header, String str)
        {
            return header.GetAttribute<DataHeaderAttribute>().IsMatch(str);
        }

        public static string GetRegexPattern(DataHeader header)
        {
            return header.GetAttribute<DataHeaderAttribute>().regexPattern;

        }
    }
}

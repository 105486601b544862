/*
 * Holds a three-part dotted version as its text parts, with named constants for known versions and
 * a lowest supported one. Ordering compares the parts as numbers from major to patch, and falls
 * back to text comparison when a part isn't a number. Equality and hashing use the exact text
 * instead, so 4.5.1 and 4.05.01 order as equal but are not Equal. Strings with the wrong number of
 * parts are padded or cut to three and logged as warnings.
 */
using System;
using IRwin.Models;


namespace IRwin.Model.IRwinFiles
{
    public class IRwinVersion : IComparable<IRwinVersion>, IComparable
    {
        /// <summary>
        /// Always holds three entries, kept as text so leading zeros survive in ToString and
        /// Equals.
        /// </summary>
        private readonly string[] versionParts;

        public static readonly IRwinVersion V_1_01_32 = new IRwinVersion("1.01.32");
        public static readonly IRwinVersion V_1_02_40 = new IRwinVersion("1.02.40");
        public static readonly IRwinVersion V_1_03_87 = new IRwinVersion("1.03.87");
        public static readonly IRwinVersion V_2_01_01 = new IRwinVersion("2.01.01");
        public static readonly IRwinVersion V_3_01_01 = new IRwinVersion("3.01.01");
        public static readonly IRwinVersion V_3_05_01 = new IRwinVersion("3.05.01");
        public static readonly IRwinVersion V_3_06_01 = new IRwinVersion("3.06.01");
        public static readonly IRwinVersion V_3_06_02 = new IRwinVersion("3.06.02");
        public static readonly IRwinVersion V_3_07_70 = new IRwinVersion("3.07.70");
        public static readonly IRwinVersion V_4_01_01 = new IRwinVersion("4.01.01");
        public static readonly IRwinVersion V_4_02_01 = new IRwinVersion("4.02.01");
        public static readonly IRwinVersion V_4_03_01 = new IRwinVersion("4.03.01");
        public static readonly IRwinVersion V_4_03_02 = new IRwinVersion("4.03.02");
        public static readonly IRwinVersion V_4_04_02 = new IRwinVersion("4.04.02");
        public static readonly IRwinVersion V_4_05_01 = new IRwinVersion("4.05.01");
        public static readonly IRwinVersion V_4_05_99 = new IRwinVersion("4.05.99");
        public static readonly IRwinVersion V_4_06_01 = new IRwinVersion("4.06.01");
        public static readonly IRwinVersion V_4_07_01 = new IRwinVersion("4.07.01");

        /// <summary>
        /// Same instance as V_4_01_01, so both reference equality and value equality hold against
        /// it.
        /// </summary>
        public static readonly IRwinVersion LEAST_SUPPORTED_VERSION = V_4_01_01;

        private const int MAJOR_INDEX = 0;
        private const int MINOR_INDEX = 1;
        private const int PATCH_INDEX = 2;

        /// <summary>
        /// Parts are returned as stored, so Minor of V_4_05_01 is "05", not "5".
        /// </summary>
        public string Major => versionParts[MAJOR_INDEX];
        public string Minor => versionParts[MINOR_INDEX];
        public string Patch => versionParts[PATCH_INDEX];

        public IRwinVersion(string version)
        {
            string[] parts = version.Split('.');

            if(parts.Length != 3)
            {
                versionParts = new string[3] { "0", "0", "0" };
                Array.Copy(parts, versionParts, Math.Min(parts.Length, versionParts.Length));
                IrwinLogger.Get().Warn($"Parsed a strange version string: '{version}'");
            } else
            {
                versionParts = parts;
            }
        }

        /// <summary>
        /// Numbers are written without padding, so (4, 5, 1) gives 4.5.1, which compares equal to
        /// V_4_05_01 but is not Equal to it.
        /// </summary>
        public IRwinVersion(int major, int minor, int patch)
        {
            versionParts = new string[3];
            versionParts[MAJOR_INDEX] = major.ToString();
            versionParts[MINOR_INDEX] = minor.ToString();
            versionParts[PATCH_INDEX] = patch.ToString();
        }

        public int CompareTo(object obj)
        {
            if(obj is IRwinVersion otherVersion)
            {
                return CompareTo(otherVersion);
            } else
            {
                // Objects that are not versions are ordered by a culture-aware comparison of both
                // ToString results, which can differ from numeric part order.
                IrwinLogger.Get().Info($"Defaulted to plain string comparison for versions, this version: '{this.ToString()}' other version: '{obj.ToString()}'");
                return String.Compare(this.ToString(), obj.ToString());
            }
        }

        public int CompareTo(IRwinVersion otherVersion)
        {
            if (this.Equals(otherVersion))
                return 0;

            // Parts are checked from major to patch, and the first part that differs in number
            // decides: 4.05.99 sorts before 4.06.01 because minor 05 is less than 06, and 4.1.2
            // after 4.01.01 because the minors 1 and 01 are equal.
            for(int i = 0; i < versionParts.Length; i++)
            {
                if(!Equals(versionParts[i], otherVersion.versionParts[i]))
                {
                    int partOrder = CompareVersionPart(versionParts[i], otherVersion.versionParts[i]);
                    if (partOrder != 0)
                        return partOrder;
                }
            }
            // Reached when the text differs but no part orders differently, such as 4.5.1 against
            // 4.05.01.
            IrwinLogger.Get().Info($"No difference found between versions after a equals check, this version: '{this.ToString()}' other version: '{otherVersion.ToString()}'");
            return 0;
        }

        public override bool Equals(object obj)
        {
            var other = obj as IRwinVersion;

            // Text equality here is ordinal and case-sensitive, so it is stricter than CompareTo.
            return other != null && this.ToString().Equals(other.ToString());
        }

        public override int GetHashCode()
        {
            // Hashes the same text that Equals compares, so equal versions always share a hash
            // code.
            return this.ToString().GetHashCode();
        }

        public override string ToString()
        {
            return Major + "." + Minor + "." + Patch;
        }

        private int CompareVersionPart(string versionPart, string otherVersionPart)
        {
            // Both parts must parse as int to compare as numbers, so "10" sorts after "9", whereas
            // the text fallback would put "10" first.
            if(int.TryParse(versionPart, out int number1) && int.TryParse(otherVersionPart, out int number2))
            {
                return number1.CompareTo(number2);
            } else
            {
                return String.Compare(versionPart, otherVersionPart);
            }
        }

        /// <summary>
        /// These delegate to CompareTo(IRwinVersion), so both V_4_05_99 &lt; V_4_06_01 and 4.5.1
        /// &lt;= V_4_05_01 hold.
        /// </summary>
        public static bool operator <(IRwinVersion left, IRwinVersion right) => left.CompareTo(right) < 0;
        public static bool operator <=(IRwinVersion left, IRwinVersion right) => left.CompareTo(right) <= 0;
        public static bool operator >(IRwinVersion left, IRwinVersion right) => left.CompareTo(right) > 0;
        public static bool operator >=(IRwinVersion left, IRwinVersion right) => left.CompareTo(right) >= 0;
    }
}

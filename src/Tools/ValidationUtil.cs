using System;
using System.IO;

namespace IRwin.Tools
{
    /// <summary>
    /// Argument checks that throw at once, so a bad value never reaches the code behind them.
    /// </summary>
    public static class ValidationUtil
    {
        public static T RequireNonNull<T>(this T value, string name = null)
        {
            if (value == null) throw new ArgumentNullException(name ?? typeof(T).Name);
            return value;
        }

        public static void RequireTrue(bool condition, string message)
        {
            if (!condition) throw new ArgumentException(message);
        }

        /// <summary>
        /// Both bounds are allowed.
        /// </summary>
        public static void RequireBetween(double value, double min, double max, string message)
        {
            if (value < min || value > max) throw new ArgumentOutOfRangeException(nameof(value), value, message);
        }

        public static string RequireFileExist(this string path)
        {
            if (!File.Exists(path)) throw new FileNotFoundException("File not found.", path);
            return path;
        }
    }
}

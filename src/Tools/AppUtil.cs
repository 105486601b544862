/*
 * Formats the executing assembly's version as major and two-digit minor: version 3.7 gives "3.07".
 */
using System;
using System.Reflection;

namespace IRwin.Tools
{
    class AppUtil
    {
        public static string GetVersionString()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            return $"{version.Major}.{version.Minor:00}";
        }
    }
}

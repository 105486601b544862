using System;
using System.Configuration;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The tests share the settings store and the parsers' static cache: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace IRwin.Tests
{
    /// <summary>
    /// The program's settings live in the user's store. Under Mono the tests get a fresh store per
    /// run, and every setting is read once before any test saves: Mono writes the settings that
    /// were never read as empty values, which then read back as "".
    /// </summary>
    internal static class TestSettings
    {
        [ModuleInitializer]
        internal static void UseFreshStore()
        {
            string store = Path.Combine(Path.GetTempPath(), "IRwin.Tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", store);
            foreach (SettingsProperty property in Properties.Settings.Default.Properties)
            {
                _ = Properties.Settings.Default[property.Name];
            }
        }
    }
}

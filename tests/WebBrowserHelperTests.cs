/*
 * Tests a helper that writes per-executable browser emulation numbers under Internet Explorer's
 * feature-control registry key. It drives the helper both through the assembly's entry point, with
 * console output captured, and through its static methods directly. All tests share one registry
 * store and the global console writer, so parallel runs are disabled and each test instance first
 * clears the Internet Explorer key tree.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace googlemapfixer.Tests
{
    public class WebBrowserHelperTests
    {
        private const string IeKey = @"SOFTWARE\Microsoft\Internet Explorer";
        private const string EmulationKey = IeKey + @"\MAIN\FeatureControl\FEATURE_BROWSER_EMULATION";

        /// <summary>
        /// Runs once before any test; a fresh GUID-named directory means no state survives from
        /// earlier runs.
        /// </summary>
        static WebBrowserHelperTests()
        {
            // Mono keeps its registry below MONO_REGISTRY_PATH; never touch its default store.
            var store = Path.Combine(Path.GetTempPath(), "googlemapfixer-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(store);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", store);
        }

        public WebBrowserHelperTests()
        {
            // Passing false makes a missing tree a no-op, so every test starts with no seeded
            // version and no emulation values.
            Registry.LocalMachine.DeleteSubKeyTree(IeKey, false);
        }

        private static void SeedIe(string name, string version)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(IeKey))
            {
                key.SetValue(name, version);
            }
        }

        private static object Emulation(string exe)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(EmulationKey))
            {
                // Yields null both when the value was deleted and when the emulation key was never
                // created.
                return key?.GetValue(exe);
            }
        }

        private static string RunMain(params string[] args)
        {
            // The console is swapped for the whole call so that everything Main prints is returned
            // as one string.
            var output = new StringWriter();
            var stdout = Console.Out;
            Console.SetOut(output);
            try
            {
                // The argument array is wrapped as Main's single string[] parameter; the finally
                // block restores the console even when Main throws.
                typeof(WebBrowserHelper).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(stdout);
            }
            return output.ToString();
        }

        [Fact]
        public void RegisterSetsEmulationForNewestIe()
        {
            SeedIe("svcVersion", "11.0.9600");

            var output = RunMain("Maps");

            Assert.Contains("IE max version: 11", output);
            Assert.Equal(11001, Emulation("Maps.exe"));
        }

        [Fact]
        public void UnregisterDeletesValueAndFailsWhenMissing()
        {
            // Registers first so the next unregister has a value to delete; the last call then
            // finds nothing and must report failure.
            RunMain("Maps", "X");

            Assert.Contains("Process successful", RunMain("Maps", "u", "X"));
            Assert.Null(Emulation("Maps.exe"));
            Assert.Contains("Process failed with exception", RunMain("Maps", "u"));
        }

        [Fact]
        public void NoArgumentsRegistersAppFromSettings()
        {
            RunMain();

            // With no Internet Explorer version seeded, the fallback value is 7000, matching the
            // null case of the version theory below.
            Assert.Equal(7000, Emulation("SettingsApp.exe"));
        }

        [Theory]
        [InlineData("Appname must be specified", "r")]
        [InlineData("Unknown parameter: q", "Maps", "q")]
        [InlineData("parameter: x is duplicated", "Maps", "x", "X")]
        public void InvalidArgumentsAreRefused(string message, params string[] args)
        {
            Assert.Contains(message, RunMain(args));
            Assert.Null(Emulation("Maps.exe"));
        }

        [Fact]
        public void FixBrowserVersionRegistersOwnExe()
        {
            SeedIe("Version", "8.0.6001");

            WebBrowserHelper.FixBrowserVersion();

            Assert.Equal(8888, Emulation("googlemapfixer.exe"));
            WebBrowserHelper.UnFixBrowserVersion("googlemapfixer", false);
            Assert.Null(Emulation("googlemapfixer.exe"));
        }

        [Theory]
        [InlineData("11.0.9600", 11001)]
        [InlineData("8.0.6001", 8888)]
        [InlineData(null, 7000)]
        public void GetEmbVersionMapsIeVersion(string version, int expected)
        {
            if (version != null)
            {
                SeedIe("svcVersion", version);
            }

            Assert.Equal(expected, WebBrowserHelper.GetEmbVersion());
        }

        [Fact]
        public void GetBrowserVersionTakesHighestMajorVersion()
        {
            SeedIe("svcVersion", "9.11.9600.17843");
            SeedIe("svcUpdateVersion", "11.0.9600");
            // The majors are 9, 11, 10 and 8, so the expected 11 comes from svcUpdateVersion, not
            // from svcVersion.
            SeedIe("Version", "10.0");
            SeedIe("W2kVersion", "8.0");

            Assert.Equal(11, WebBrowserHelper.GetBrowserVersion());
        }
    }
}

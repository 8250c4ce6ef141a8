/*
 * Writes, deletes and reads Internet Explorer entries under HKEY_LOCAL_MACHINE so that a named
 * executable's embedded browser emulates a chosen IE version. The public FixBrowserVersion
 * overloads chain down to one that picks the registry view. The emulation number comes from
 * GetEmbVersion, which derives it from the installed version read by GetBrowserVersion.
 * UnFixBrowserVersion removes the same value.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;

namespace googlemapfixer
{
    public class WebBrowserHelper
    {


        #region IEVER
        /// <summary>
        /// Maps the installed major version to an emulation value. Above 9 it is version*1000+1, so
        /// 11 gives 11001. Versions 8 and 9 give 8888 and 9999. Anything lower, including 0 when no
        /// version is found, gives 7000.
        /// </summary>
        public static int GetEmbVersion()
        {
            int ieVer = GetBrowserVersion();

            if (ieVer > 9)
            {
                return ieVer * 1000 + 1;
            }

            if (ieVer > 7)
            {
                return ieVer * 1111;
            }

            return 7000;
        }
        /// <summary>
        /// Uses the running assembly's file name without extension, and a later overload adds
        /// ".exe".
        /// </summary>
        public static void FixBrowserVersion()
        {
            FixBrowserVersion(Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location));
        }

        public static void FixBrowserVersion(string appName, bool b_x64 = false)
        {
            FixBrowserVersion(appName, GetEmbVersion(), b_x64);
        }

        public static void FixBrowserVersion(string appName, int ieVer, bool b_x64)
        {
            // Appends ".exe" because the emulation value is keyed by the process file name. The
            // x64 flag opens the 64-bit registry view, which 64-bit processes read.
            FixBrowserVersion_Internal(b_x64 ? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64) : Registry.LocalMachine, appName + ".exe", ieVer, b_x64);
        }

        public static void UnFixBrowserVersion(string appName, bool b_x64)
        {
            UnFixBrowserVersion_Internal(b_x64 ? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64) : Registry.LocalMachine, appName + ".exe", b_x64);
        }
        /// <summary>
        /// Opens the key for writing and deletes the value named after the executable. If the key
        /// is absent, OpenSubKey returns null and the call throws. DeleteValue also throws when the
        /// value does not exist. In both cases the exception reaches the caller.
        /// </summary>
        private static void UnFixBrowserVersion_Internal(RegistryKey rootkey, string appName, bool b_x64)
        {

            string regkey = "";
            // Both paths name the same key, since registry key names ignore case.
            if (Environment.Is64BitOperatingSystem)
            {
                regkey = @"SOFTWARE\Microsoft\Internet Explorer\MAIN\FeatureControl\FEATURE_BROWSER_EMULATION";
            }
            else
            {
                regkey = @"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
            }
            using (RegistryKey Key = rootkey.OpenSubKey(regkey, true))
            {
                Key.DeleteValue(appName);
            }
        }
        #endregion IEVER
        /// <summary>
        /// Stores ieVer as a DWORD under the executable's name and replaces any existing value.
        /// </summary>
        private static void FixBrowserVersion_Internal(RegistryKey rootkey, string appName, int ieVer, bool b_x64)
        {
            string regkey="";
            if (Environment.Is64BitOperatingSystem)
            {
                regkey = @"SOFTWARE\Microsoft\Internet Explorer\MAIN\FeatureControl\FEATURE_BROWSER_EMULATION";
            }
            else
            {
                regkey = @"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
            }
            try
            {
                // OpenSubKey returns null when the key does not exist, so SetValue throws
                // NullReferenceException and the handler below creates the key first.
                using (RegistryKey Key = rootkey.OpenSubKey(regkey, true))
                {
                    Key.SetValue(appName, ieVer);
                }
            }
            catch (NullReferenceException)
            {
                // The key returned by CreateSubKey is closed at once. The key is reopened for
                // writing instead.
                rootkey.CreateSubKey(regkey).Dispose();
                using (RegistryKey Key = rootkey.OpenSubKey(regkey, true))
                {
                    Key.SetValue(appName, ieVer);
                }
            }
        }

        /// <summary>
        /// Returns the largest major number among four version values under the IE key. For
        /// example, "11.0.9600" counts as 11.
        /// </summary>
        public static int GetBrowserVersion()
        {
            string strKeyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Internet Explorer";
            string[] ls_values = new string[] { "svcVersion", "svcUpdateVersion", "Version", "W2kVersion" };
            int maxVer = 0;
            for (int i = 0; i < ls_values.Length; ++i)
            {
                // A missing value yields the default "0". A missing key makes GetValue return
                // null, which Convert.ToString turns into an empty string that fails to parse,
                // leaving maxVer unchanged.
                string objVal = Convert.ToString(Registry.GetValue(strKeyPath, ls_values[i], "0"));
                if (objVal != null)
                {
                    int iPos = objVal.IndexOf('.');
                    // Keeps the text before the first dot. A leading dot (iPos 0) leaves the
                    // string whole, so it fails to parse and is skipped.
                    if (iPos > 0)
                        objVal = objVal.Substring(0, iPos);

                    int res = 0;
                    if (Int32.TryParse(objVal, out res))
                        maxVer = Math.Max(maxVer, res);
                }
            }
            return maxVer;
        }
    }
}

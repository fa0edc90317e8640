/*
 * Reads the Release value under the registry's NDP v4 Full key, in the 32-bit view, to report
 * which .NET Framework 4.x is installed. Each public method reopens the key, and only
 * numericDotNetVersion caches its result. dotNetVersionFromRelease turns a release number into a
 * version string by checking descending thresholds, while the other methods compare the raw number
 * with fixed minimums.
 */
using System;
using Microsoft.Win32;

namespace Garrora.Utilities
{
    public class dotNetVerison
    {
        private static int _cachedNumericDotNetVersion = 0;

        /// <summary>
        /// Returns whether the release is at least 378389, the lowest value
        /// dotNetVersionFromRelease maps to 4.5, and fills versionString with a label prefixed by
        /// ".net version ". For example, release 461808 gives ".net version 4.7.2" and true, while
        /// a missing key or release 378000 gives ".net version 4.5 or later NOT detected" and
        /// false.
        /// </summary>
        public static bool dotNet45OrLater(ref String versionString)
        {
            bool hasDotNet45OrLater = true;


            using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                if (ndpKey != null && ndpKey.GetValue("Release") != null)
                {
                    int r = ((int)ndpKey.GetValue("Release"));
                    versionString = dotNetVersionFromRelease(r);
                    if (r >= 378389)
                    {
                    }
                    else
                    {
                        versionString = ("4.5 or later NOT detected");
                        hasDotNet45OrLater = false;
                    }
                }
                else
                {
                    versionString = "4.5 or later NOT detected";
                    hasDotNet45OrLater = false;
                }
            }

            versionString = ".net version " + versionString;
            return hasDotNet45OrLater;
        }


        /// <summary>
        /// Applies the same check against 461808, the lowest release dotNetVersionFromRelease
        /// reports as 4.7.2. A missing key or Release value returns false.
        /// </summary>
        public static bool dotNet472OrLater()
        {
            bool hasDotNet = true;


            using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                if (ndpKey != null && ndpKey.GetValue("Release") != null)
                {
                    int r = ((int)ndpKey.GetValue("Release"));
                   
                    if (r >= 461808)
                    {
                    }
                    else
                    {
                        hasDotNet = false;
                    }
                }
                else
                {
                    hasDotNet = false;
                }
            }

            return hasDotNet;
        }


        /// <summary>
        /// Zero serves as the not-yet-read marker, so on a machine without the key every call
        /// rereads the registry and gets 0.
        /// </summary>
        public static int numericDotNetVersion()
        {
            if (_cachedNumericDotNetVersion != 0)
            {
                return _cachedNumericDotNetVersion;
            }

            using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                if (ndpKey != null && ndpKey.GetValue("Release") != null)
                {
                    int r = ((int)ndpKey.GetValue("Release"));
                    _cachedNumericDotNetVersion = r;
                    return _cachedNumericDotNetVersion;
                }
            }
            return 0;
        }

        /// <summary>
        /// For example, release 461808 gives "461808 [4.7.2]" with includeRelease and "4.7.2"
        /// without it; a missing key or Release value gives "0".
        /// </summary>
        public static String dotNetVersion(bool includeRelease)
        {
            String v = "";

            using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                if (ndpKey != null && ndpKey.GetValue("Release") != null)
                {
                    int r = ((int)ndpKey.GetValue("Release"));
                    if (includeRelease)
                    {
                        v = String.Format("{0} [{1}]", r, dotNetVersionFromRelease(r));
                    }
                    else
                    {
                        v = dotNetVersionFromRelease(r);
                    }
                }
                else
                {
                    v = "0";
                }
            }
            return v;
        }

        /// <summary>
        /// The thresholds are checked from highest to lowest and the first one the key reaches
        /// wins. For example, 394000 fails every check down to 393297 and yields "4.6", and
        /// anything below 378389 yields "pre 4.5".
        /// </summary>
        private static string dotNetVersionFromRelease(int releaseKey)
        {
            string s;

            if (releaseKey >= 528040)
            {
                s = "4.8";
            }
            else if (releaseKey >= 461808)
            {
                s = "4.7.2";
            }
           
            else if (releaseKey >= 461310)
            {
                s = "4.7.1";
            }
            else if (releaseKey >= 461308)
            {
                s = "4.7.1";
            }
            else if (releaseKey >= 460805)
            {
                s = "4.7";
            }
            else if (releaseKey >= 460798)
            {
                s = "4.7";
            }
            else if (releaseKey >= 394806)
            {
                s = "4.6.2";
            }
            else if (releaseKey >= 394802)
            {
                s = "4.6.2";
            }
            else if (releaseKey >= 394271)
            {
                s = "4.6.1";
            }
            else if (releaseKey >= 394254)
            {
                s = "4.6.1";
            }
            else if (releaseKey >= 393297)
            {
                s = "4.6";
            }
            else if (releaseKey >= 393295)
            {
                s = "4.6";
            }
            else if (releaseKey >= 379893)
            {
                s = "4.5.2";
            }
            else if (releaseKey >= 378675)
            {
                s = "4.5.1";
            }
            else if (releaseKey >= 378389)
            {
                s = "4.5";
            }
            else
            {
                s = "pre 4.5";
            }

            // Only the top band gets " or later", since any release at or above 528040 is reported
            // as 4.8 however far above it is.
            if (releaseKey >= 528040)
            {
                s += " or later";
            }
            return s;
        }
    }
}

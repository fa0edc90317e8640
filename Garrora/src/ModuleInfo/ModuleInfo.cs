using System;
using System.Collections.Generic;

using System.Diagnostics;


namespace Garrora.ModuleInfo
{
    /// <summary>
    /// A class to store infolmation about a module
    /// </summary>
    public class ModuleInfo
    {
        /// <summary>
        /// Returns the names of loaded modules that match the list below, joined with ", ". It
        /// returns an empty string when none are loaded.
        /// </summary>
        public static string LoadedBitdefenderModules()
        {
            string r = "";
            foreach (var m in Process.GetCurrentProcess().Modules)
            {
                 // Matching is on module name only and ignores case.
                 if (knownBitdefenderModules.Exists(o => o.ToLower() == ((ProcessModule)m).ModuleName.ToLower()))
                {
                    if (r == "")
                    {
                        r = ((ProcessModule)m).ModuleName;
                    }
                    else
                    {
                        r += ", " + ((ProcessModule)m).ModuleName;
                    }
                }
            }

            return r;
        }

        /// <summary>
        /// This list is a subset of knownModules below. Keep the two lists consistent.
        /// </summary>
        private static List<string> knownBitdefenderModules = new List<string> {
            "bdhkm.dll",
            "atcuf32.dll"
        };

        /// <summary>
        /// Gets a list of loaded modules
        /// </summary>
        public static List<ModuleInfo> GetModules()
        {
            // Known modules are inserted at the front, so they come before the others. They appear
            // in reverse order of discovery.
            List<ModuleInfo> info = new List<ModuleInfo>();

            // Use this to create a list of module information classes when a request is made 
            foreach (ProcessModule pModule in Process.GetCurrentProcess().Modules)
            {
                // Create the instance
                ModuleInfo module = new ModuleInfo();

                // Start gettinng information about the module
                try
                {
                    module.Name = pModule.ModuleName;
                }
                catch
                {
                    // When the name cannot be read, a placeholder is used and the module is still
                    // listed.
                    module.Name = "**Unknown**";
                }

                // Initialize other values to 'unknown'
                module.FileVersion = "Unknown";
                module.ProductVersion = "Unknown";
                module.ProductName = "Unknown";
                module.CompanyName = "Unknown";
                module.FlieDescription = "Unknown";
                // These defaults stay only if FileVersionInfo throws. The getters themselves may
                // still return null.
                module.FileName = "Unknown";

                // Try and get version information
                try
                {
                    module.FileVersion = pModule.FileVersionInfo.FileVersion;
                    module.ProductVersion = pModule.FileVersionInfo.ProductVersion;
                    module.ProductName = pModule.FileVersionInfo.ProductName;
                    module.CompanyName = pModule.FileVersionInfo.CompanyName;
                    module.FlieDescription = pModule.FileVersionInfo.FileDescription;
                    module.FileName = pModule.FileName;
                }
                catch
                {

                }

                // Add the module to the list
                try
                {
                    // Known ?
                    if (knownModules.Exists(o => o.ToLower() == pModule.ModuleName.ToLower()))
                    {
                        module.Known = true;
                        // A failure while matching skips the module entirely, because the add
                        // happens inside the same try.
                        info.Insert(0, module);
                    }
                    else
                    {
                        info.Add(module);
                    }
                }
                catch
                {
                }
            }

            // Add the an info entry for the AV software
            ModuleInfo avInfo = new ModuleInfo();
            // The antivirus entry is inserted last at index 0, so it is always first in the
            // result. It carries only a name and no version fields.
            avInfo.isAVInfo = true;
            avInfo.Name = "AV: " + Utils.AVName();
            info.Insert(0, avInfo);

            // Return the list
            return info;
        }

        /// <summary>
        /// Marks the single synthetic antivirus row so callers can tell it apart from real modules.
        /// </summary>
        public bool isAVInfo = false;

        private static List<string> knownModules = new List<string> {
            "bdhkm.dll",
            "atcuf32.dll",
            "aswamsi.dll",
            "aswhook.dll",
            "mpoav.dll"
        };

        /// <summary>
        /// True when the module name is in knownModules, ignoring case.
        /// </summary>
        public bool Known { get; private set; }

        /// <summary>
        /// Name of the module
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// File version information
        /// </summary>
        public string FileVersion { get; private set; }

        /// <summary>
        /// Flie description information
        /// </summary>
        public string FlieDescription { get; private set; }

        /// <summary>
        /// Product version information
        /// </summary>
        public string ProductVersion { get; private set; }

        /// <summary>
        /// Product name information
        /// </summary>
        public string ProductName { get; private set; }

        /// <summary>
        /// Company name information
        /// </summary>
        public string CompanyName { get; private set; }

        /// <summary>
        /// File name information
        /// </summary>
        public string FileName { get; private set; }
    }
}

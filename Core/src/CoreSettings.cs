using System;
using System.IO;

namespace Core
{
    /// <summary>
    /// Settings every part reads before a database is open: where the config files are, read from
    /// c4Install.ini beside the executable ([Paths] ConfigXML=, and LocalConfigXML= for a program
    /// that runs on its local copy), and the program's own hooks.
    /// </summary>
    public static class CoreSettings
    {
        public static class System
        {
            public const string INI_FILE = "c4Install.ini";
            public const string CONFIG_FILE = "config.xml";
            public const string VERSION_FILE = "VersionInfo.xml";
            public const string DEMO_ACCESS_DATABASE = "demo.mdb";

            private static bool _read;
            private static string _configXMLDirectory = string.Empty;
            private static string _localConfigXMLDirectory = string.Empty;

            /// <summary>
            /// Set by the program at start: true when it runs on its local config (field mode).
            /// </summary>
            public static Func<bool> UseLocalConfigFunc;

            /// <summary>
            /// Set by the program at start: the major flavour it runs as.
            /// </summary>
            public static Func<eMajorFlavour> GetMajorFlavourFunc;

            public static string INIFileName
            {
                get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, INI_FILE); }
            }

            public static bool INIFileExists
            {
                get { return File.Exists(INIFileName); }
            }

            /// <summary>
            /// Reads the config folders from the ini file again; a missing ini leaves them empty.
            /// </summary>
            public static void ReadLocalStorage()
            {
                _configXMLDirectory = string.Empty;
                _localConfigXMLDirectory = string.Empty;
                if (INIFileExists)
                {
                    INIFile ini = new INIFile(INIFileName);
                    _configXMLDirectory = ini.ReadParameter("Paths", "ConfigXML") ?? string.Empty;
                    _localConfigXMLDirectory = ini.ReadParameter("Paths", "LocalConfigXML") ?? string.Empty;
                }
                _read = true;
            }

            public static string ConfigXMLDirectoryFromINI
            {
                get
                {
                    if (!_read)
                        ReadLocalStorage();
                    return _configXMLDirectory;
                }
            }

            public static string LocalconfigXMLDirectoryFromINI
            {
                get
                {
                    if (!_read)
                        ReadLocalStorage();
                    return _localConfigXMLDirectory;
                }
            }

            /// <summary>
            /// The folder of the config files as the ini file names it; empty when it names none.
            /// </summary>
            public static string PathForConfigFiles
            {
                get
                {
                    if (UseLocalConfigFunc != null && UseLocalConfigFunc())
                        return LocalconfigXMLDirectoryFromINI;
                    return ConfigXMLDirectoryFromINI;
                }
            }

            private static string ConfigFolder
            {
                get
                {
                    string folder = PathForConfigFiles;
                    return string.IsNullOrEmpty(folder) ? AppDomain.CurrentDomain.BaseDirectory : folder;
                }
            }

            public static string ConfigFileWithoutPath
            {
                get { return CONFIG_FILE; }
            }

            public static string ConfigFile
            {
                get { return Path.Combine(ConfigFolder, CONFIG_FILE); }
            }

            public static string VersionFile
            {
                get { return Path.Combine(ConfigFolder, VERSION_FILE); }
            }

            public static string DemoAccessDatabase
            {
                get { return Path.Combine(ConfigFolder, DEMO_ACCESS_DATABASE); }
            }
        }
    }
}

/*
 * Process-wide settings: the flavour chosen at run time, version numbers read from this assembly,
 * database and debug defaults, a per-process session id, and mutable counters and switches that
 * control how exceptions are shown.
 */
using System;

namespace Core
{
    public class Const
    {
        public static eMajorFlavour CurrentMajorFlavour = eMajorFlavour.NotSet;

        /// <summary>
        /// The major and minor version of this build (its assembly version), which new update
        /// packages take by default.
        /// </summary>
        public static readonly int cExportVersion = typeof(Const).Assembly.GetName().Version.Major;
        public static readonly int cMinor = typeof(Const).Assembly.GetName().Version.Minor;

        public const int DEFAULT_COMMAND_TIMEOUT = 30;
        public const int DEFAULT_CONNECTION_TIMEOUT = 15;
        public const int DEFAULT_MAXPOOLSIZE = 100;

        public const int DEFAULT_DEBUGLEVEL = 5;

        /// <summary>
        /// A new GUID string is created once, when the class is first initialised, and stays fixed
        /// for the life of the process.
        /// </summary>
        public static string sessionID = Guid.NewGuid().ToString();
        public static string WindowsVersion = string.Empty;
        public static string dotNetVersion = string.Empty;
        public static string sqlVersion = string.Empty;

        public class DebugOutputMethods
        {
            /// <summary>
            /// The values are distinct powers of two, so they can be combined with bitwise OR; for
            /// example, CONSOLE | FILE = 5.
            /// </summary>
            public const int NONE 		= 0;
            public const int CONSOLE 	= 1;
            public const int DATABASE 	= 2;
            public const int FILE 		= 4;
        }

        public static int EXCEPTION_COUNT_FOR_CURRENT_SESSION = 0;
        public static bool HIDE_ALL_EXCEPTION_ERRORS = false;
        public static int  ONLY_SHOW_X_NO_OF_EXCEPTIONS = -1;
        public static bool RESET_EXCEPTION_COUNT_DAILY = true;
    }
}

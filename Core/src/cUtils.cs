using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace Core
{
    /// <summary>
    /// Small helpers shared by every part: flavour keys, paths, files and display text.
    /// </summary>
    public static class cUtils
    {
        /// <summary>
        /// The key of a major/minor flavour pair, as used by the flavour table (TConst.GarroraFlavours).
        /// A major flavour alone has the same key as the pair with a NotSet minor flavour.
        /// </summary>
        public static string Flavour(eMajorFlavour major, eMinorFlavour minor = eMinorFlavour.NotSet)
        {
            return major.ToString() + "|" + minor.ToString();
        }

        /// <summary>
        /// Opens a file, folder or URL with the program the shell has for it.
        /// </summary>
        public static void ShellFile(string file)
        {
            Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
        }

        /// <summary>
        /// Turns a stored path into a real one. A path starting with a %PLACEHOLDER% goes through the
        /// expander when one is given; without one, %GARRORA% stands for the folder of the config
        /// files. Environment variables are then expanded.
        /// </summary>
        public static string ToPath(string path, Func<string, string> expander)
        {
            if (string.IsNullOrEmpty(path))
                return string.Empty;
            if (expander != null && path.StartsWith("%"))
            {
                path = expander(path);
            }
            else if (path.StartsWith("%GARRORA%", StringComparison.OrdinalIgnoreCase))
            {
                string root = CoreSettings.System.PathForConfigFiles;
                if (string.IsNullOrEmpty(root))
                    root = AppDomain.CurrentDomain.BaseDirectory;
                path = Path.GetFullPath(root.TrimEnd('\\', '/') + path.Substring("%GARRORA%".Length));
            }
            return Environment.ExpandEnvironmentVariables(path);
        }

        /// <summary>
        /// Waits until the file exists and can be opened, for at most the given milliseconds.
        /// </summary>
        public static bool WaitForFile(string fileName, int milliseconds)
        {
            Stopwatch sw = Stopwatch.StartNew();
            do
            {
                if (File.Exists(fileName))
                {
                    try
                    {
                        using (File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            return true;
                        }
                    }
                    catch (IOException)
                    {
                        // still being written
                    }
                }
                Thread.Sleep(100);
            } while (sw.ElapsedMilliseconds < milliseconds);
            return false;
        }

        public static bool Is64Bit()
        {
            return Environment.Is64BitOperatingSystem;
        }

        public static bool Is32BitProcessOn64BitProcessor()
        {
            return Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess;
        }

        /// <summary>
        /// Days, hours and minutes, e.g. "2d 03:15"; a negative span (overdue) gets a minus sign.
        /// </summary>
        public static string FormatTimeSpan(TimeSpan span)
        {
            string sign = span < TimeSpan.Zero ? "-" : "";
            span = span.Duration();
            if (span.Days > 0)
                return string.Format("{0}{1}d {2:00}:{3:00}", sign, span.Days, span.Hours, span.Minutes);
            return string.Format("{0}{1:00}:{2:00}", sign, span.Hours, span.Minutes);
        }

        public static List<T> EnumToList<T>() where T : struct
        {
            return Enum.GetValues(typeof(T)).Cast<T>().ToList();
        }

        public static string BoolToEnglish(bool value)
        {
            return value ? "Yes" : "No";
        }

        public static decimal MilesToKilometers(decimal miles)
        {
            return miles * 1.609344m;
        }

        /// <summary>
        /// The month number (1-12) of a month name or number ("March", "Mar", "3"); 0 when it is none.
        /// </summary>
        public static int GetMonthIntFromMonthString(string month)
        {
            if (string.IsNullOrEmpty(month))
                return 0;
            month = month.Trim();
            int number;
            if (int.TryParse(month, out number))
                return (number >= 1 && number <= 12) ? number : 0;
            DateTimeFormatInfo dtf = CultureInfo.InvariantCulture.DateTimeFormat;
            for (int m = 1; m <= 12; m++)
            {
                if (string.Equals(dtf.GetMonthName(m), month, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(dtf.GetAbbreviatedMonthName(m), month, StringComparison.OrdinalIgnoreCase))
                    return m;
            }
            return 0;
        }

        public static byte[] FileToBlob(string fileName)
        {
            return File.ReadAllBytes(fileName);
        }

        public static void BlobToFile(string fileName, byte[] data)
        {
            File.WriteAllBytes(fileName, data ?? new byte[0]);
        }
    }
}

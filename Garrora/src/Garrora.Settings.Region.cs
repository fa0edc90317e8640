/*
 * Answers two questions about the machine the program runs on: whether the current Windows
 * region's display name is Australia, and what text sits in a country data file beside the
 * executable. Neither property caches, so each get checks the region or the file again.
 */
using System;
using System.Windows.Forms;
using Garrora;
using System.IO;
using System.Drawing;
using System.IO.Compression;
using System.Data.SqlClient;
using System.Globalization;

namespace Garrora
{
    #pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
    public partial class Settings
        {    
        public class Region
        {

            /// <summary>
            /// Uses CountryDataFile even though it is declared below; being a const, it is fixed at
            /// compile time, so this static initializer already sees "country.dat".
            /// </summary>
            static readonly string CountryDataPath = string.Format("{0}\\{1}", Application.StartupPath, CountryDataFile);

            const string CountryDataFile = "country.dat";
            public static bool IsAustralian
            {
                get
                {

                    try
                    {
                        return RegionInfo.CurrentRegion.DisplayName.Equals("Australia", StringComparison.InvariantCultureIgnoreCase);
                    }
                    catch (IOException)
                    {
                        return false;
                    }
                }
            }


            /// <summary>
            /// Reads in the country.dat file from the startup path
            /// </summary>
            public static string GetCountryCode
            {
                get
                {
                    try
                    {
                        // ReadAllText returns the file's text untrimmed, so any trailing newline
                        // in the file is part of the code returned.
                        return File.Exists(CountryDataPath) ? File.ReadAllText(CountryDataPath) : "";
                    }
                    catch (IOException)
                    {
                        return "";
                    }
                }
            }


        }
    }
    #pragma warning restore CS1591
}

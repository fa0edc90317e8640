/*
 * Looks up the default page settings for a printer. When a name is given, that printer's page
 * settings are used directly. When no name is given, each installed printer is checked until one
 * reports itself as the default.
 */
using System.Drawing.Printing;

namespace Garrora.Printing.Print
{
    public class PrintSettings
    {
        /// <summary>
        /// Gets the default print page
        /// </summary>
        /// <returns></returns>
        public static PageSettings GetPrintPageInfo(string printerName)
        {
            PrinterSettings settings;
            // A null or empty name means the system default printer is wanted, so every installed
            // printer is tried in turn.
            if (string.IsNullOrEmpty(printerName))
            {
                PrinterSettings.StringCollection installedPrinters = PrinterSettings.InstalledPrinters;
                foreach (string prn in installedPrinters)
                {
                    settings = new PrinterSettings();
                    settings.PrinterName = prn;
                    if (settings.IsDefaultPrinter)
                    {
                        return settings.DefaultPageSettings;
                    }
                }
                // Null comes back when no installed printer is the default, including when none
                // are installed.
                return null;
            }
            else
            {
                settings = new PrinterSettings();
                settings.PrinterName = printerName;
                return settings.DefaultPageSettings;
            }
        }
    }
}

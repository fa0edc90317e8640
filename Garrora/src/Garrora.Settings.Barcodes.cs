/*
 * Holds the barcode-reader settings as static properties, each backed by a private field and a
 * public _CACHED flag. The first get of a property reads its value from TGlobalSetting under the
 * "BARCODES" section and sets the flag, so later gets return the field without reading the store
 * again. A set writes to TGlobalSetting first, then updates the field and the flag. Because the
 * flags are public, other code can clear one to make the next get reload from the store. No
 * property depends on another, so they can be read in any order.
 */
using System;
using System.Windows.Forms;
using Garrora;
using Garrora.Data;
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
namespace Garrora
{
    public partial class Settings
    {
        public class Barcode
        {
            public enum eBarcodeFormat { Plain, TerminatedCarriageReturn, PrefixSuffix };
            /// <summary>
            /// Stays false until the first get or any set; setting it back to false makes the next
            /// get ignore _BarcodeFormat and read the store again.
            /// </summary>
            public static bool BarcodeFormat_CACHED = false;
            static eBarcodeFormat _BarcodeFormat;
            public static bool Prefix_CACHED = false;
            static string _Prefix;
            public static bool Suffix_CACHED = false;
            static string _Suffix;
            public static bool DigitTimeout_CACHED = false;
            static int _DigitTimeout;
            public static bool BarcodesEnabled_CACHED = false;
            static bool _BarcodesEnabled;
            public static eBarcodeFormat BarcodeFormat
            {
                get
                {
                    if (BarcodeFormat_CACHED == false)
                    {
                        // The default is assigned before reading, so a failed parse leaves
                        // TerminatedCarriageReturn rather than whatever the field held before,
                        // such as Plain on a fresh start or a value from an earlier load.
                        _BarcodeFormat = eBarcodeFormat.TerminatedCarriageReturn;
                        string sBarcodeFormat = TGlobalSetting.Read("BARCODES", "Barcode format", eBarcodeFormat.TerminatedCarriageReturn.ToString());
                        try
                        {
                            // This overload of Enum.Parse is case-sensitive, so a stored "plain"
                            // throws and falls back to the default, while the exact name "Plain"
                            // or a numeric string such as "2" (PrefixSuffix) parses.
                            _BarcodeFormat = (eBarcodeFormat)Enum.Parse(typeof(eBarcodeFormat), sBarcodeFormat);
                        }
                        catch
                        { }

                        BarcodeFormat_CACHED = true;
                    }
                    return _BarcodeFormat;
                }
                set
                {
                    // Writing before touching the field means an exception from Write leaves the
                    // cached value and flag as they were.
                    TGlobalSetting.Write("BARCODES", "Barcode format", value.ToString());
                    _BarcodeFormat = value;
                    BarcodeFormat_CACHED = true;
                }
            }
            public static string Prefix
            {
                get
                {
                    if (Prefix_CACHED == false)
                    {
                        _Prefix = TGlobalSetting.Read("BARCODES", "Prefix", "");
                        Prefix_CACHED = true;
                    }
                    return _Prefix;
                }
                set
                {
                    TGlobalSetting.Write("BARCODES", "Prefix", value);
                    _Prefix = value;
                    Prefix_CACHED = true;
                }
            }
            public static string Suffix
            {
                get
                {
                    if (Suffix_CACHED == false)
                    {
                        _Suffix = TGlobalSetting.Read("BARCODES", "Suffix", "");
                        Suffix_CACHED = true;
                    }
                    return _Suffix;
                }
                set
                {
                    TGlobalSetting.Write("BARCODES", "Suffix", value);
                    _Suffix = value;
                    Suffix_CACHED = true;
                }
            }
            public static int DigitTimeout
            {
                get
                {
                    if (DigitTimeout_CACHED == false)
                    {
                        _DigitTimeout = TGlobalSetting.Read("BARCODES", "Timeout", 200);
                        // A stored negative timeout is replaced by 200 and that corrected value is
                        // cached; zero passes through unchanged. For example, a stored -5 yields
                        // 200 and a stored 0 yields 0.
                        if (_DigitTimeout < 0)
                        {
                            _DigitTimeout = 200;
                        }
                        DigitTimeout_CACHED = true;
                    }
                    return _DigitTimeout;
                }
                set
                {
                    TGlobalSetting.Write("BARCODES", "Timeout", value);
                    _DigitTimeout = value;
                    DigitTimeout_CACHED = true;
                }
            }
            public static bool BarcodesEnabled
            {
                get
                {
                    if (BarcodesEnabled_CACHED == false)
                    {
                        _BarcodesEnabled = TGlobalSetting.Read("BARCODES", "Enabledv2", false);
                        BarcodesEnabled_CACHED = true;
                    }
                    return _BarcodesEnabled;
                }
                set
                {
                    TGlobalSetting.Write("BARCODES", "Enabledv2", value);
                    _BarcodesEnabled = value;
                    BarcodesEnabled_CACHED = true;
                }
            }
        }
    }
}

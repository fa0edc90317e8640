using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Garrora.FileTypeAndIcon
{
    /// <summary>
    /// The icon that the system registers for a file's type: the extension's class in
    /// HKEY_CLASSES_ROOT names a DefaultIcon ("file,index"), and that icon is extracted.
    /// </summary>
    public static class RegisteredFileType
    {
        /// <summary>
        /// The registered icon of fileName's type, large (32x32) or small (16x16). A type with no
        /// registered icon gives the icon associated with the file itself when it exists, else null.
        /// </summary>
        public static Bitmap GetIconBitmap(string fileName, string directory, bool largeIcon = false)
        {
            string extension = Path.GetExtension(fileName ?? "");
            if (!string.IsNullOrEmpty(extension))
            {
                string iconLocation = GetDefaultIconLocation(extension);
                if (!string.IsNullOrEmpty(iconLocation))
                {
                    Bitmap bitmap = ExtractIconBitmap(GetEmbeddedIconInfo(iconLocation), largeIcon);
                    if (bitmap != null) return bitmap;
                }
            }

            string fullPath = Path.Combine(directory ?? "", fileName ?? "");
            if (File.Exists(fullPath))
            {
                using (Icon icon = Icon.ExtractAssociatedIcon(fullPath))
                {
                    if (icon != null) return icon.ToBitmap();
                }
            }
            return null;
        }

        /// <summary>
        /// Splits a DefaultIcon value such as "%SystemRoot%\system32\imageres.dll,-102" into its file
        /// (environment variables expanded, quotes removed) and icon index (0 when none is given).
        /// </summary>
        public static EmbeddedIconInfo GetEmbeddedIconInfo(string fileAndParam)
        {
            EmbeddedIconInfo info = new EmbeddedIconInfo();
            string value = Environment.ExpandEnvironmentVariables(fileAndParam.Trim());
            int comma = value.LastIndexOf(',');
            int index;
            if (comma > 0 && int.TryParse(value.Substring(comma + 1).Trim(), out index))
            {
                info.FileName = value.Substring(0, comma).Trim().Trim('"');
                info.IconIndex = index;
            }
            else
            {
                info.FileName = value.Trim('"');
                info.IconIndex = 0;
            }
            return info;
        }

        private static string GetDefaultIconLocation(string extension)
        {
            using (RegistryKey extensionKey = Registry.ClassesRoot.OpenSubKey(extension))
            {
                string fileClass = extensionKey?.GetValue("") as string;
                if (string.IsNullOrEmpty(fileClass)) return null;
                using (RegistryKey iconKey = Registry.ClassesRoot.OpenSubKey(fileClass + "\\DefaultIcon"))
                {
                    return iconKey?.GetValue("") as string;
                }
            }
        }

        private static Bitmap ExtractIconBitmap(EmbeddedIconInfo info, bool largeIcon)
        {
            IntPtr[] large = new IntPtr[1];
            IntPtr[] small = new IntPtr[1];
            if (ExtractIconEx(info.FileName, info.IconIndex, large, small, 1) == 0) return null;
            try
            {
                IntPtr handle = largeIcon ? large[0] : small[0];
                if (handle == IntPtr.Zero) return null;
                using (Icon icon = Icon.FromHandle(handle))
                {
                    return icon.ToBitmap();
                }
            }
            finally
            {
                if (large[0] != IntPtr.Zero) DestroyIcon(large[0]);
                if (small[0] != IntPtr.Zero) DestroyIcon(small[0]);
            }
        }

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern uint ExtractIconEx(string lpszFile, int nIconIndex, IntPtr[] phiconLarge, IntPtr[] phiconSmall, uint nIcons);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool DestroyIcon(IntPtr hIcon);
    }
}

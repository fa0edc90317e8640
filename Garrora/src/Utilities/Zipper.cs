using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Garrora.Utilities
{
    /// <summary>
    /// Zip helpers: compressing text (its compressed size measures how much it repeats), adding a
    /// file to a zip archive, and unpacking an archive into a folder.
    /// </summary>
    public class Zipper
    {
        /// <summary>
        /// The text as UTF-8, gzip-compressed. A gzip stream carries about 20 bytes of framing, so
        /// the length beyond that grows with how little the text repeats itself.
        /// </summary>
        public static byte[] Zippit(string text)
        {
            byte[] raw = Encoding.UTF8.GetBytes(text ?? "");
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream zip = new GZipStream(output, CompressionMode.Compress))
                {
                    zip.Write(raw, 0, raw.Length);
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// The message of the last Unzip that failed.
        /// </summary>
        public string UnzipError { get; private set; }

        /// <summary>
        /// Puts a file into a zip archive. Without addToExisting the archive is made afresh; the
        /// entry is named by the file's name, or by its full path with keepFullPath.
        /// </summary>
        public void addFileToZip(string fileToAdd, string zipFile, bool addToExisting, bool keepFullPath)
        {
            if (!addToExisting && File.Exists(zipFile))
            {
                File.Delete(zipFile);
            }
            using (ZipArchive archive = ZipFile.Open(zipFile, addToExisting ? ZipArchiveMode.Update : ZipArchiveMode.Create))
            {
                string entryName = keepFullPath ? fileToAdd.Replace(Path.VolumeSeparatorChar.ToString(), "").TrimStart('\\', '/') : Path.GetFileName(fileToAdd);
                ZipArchiveEntry existing = archive.Mode == ZipArchiveMode.Update ? archive.GetEntry(entryName) : null;
                existing?.Delete();
                archive.CreateEntryFromFile(fileToAdd, entryName, CompressionLevel.Optimal);
            }
        }

        /// <summary>
        /// Unpacks every entry of the archive under the folder, keeping the archive's folders.
        /// Returns false, with UnzipError set, when the archive can't be read or a file can't be
        /// written (an existing file is kept unless overwrite is set).
        /// </summary>
        public bool Unzip(string zipFile, string targetDirectory, bool overwrite)
        {
            UnzipError = null;
            try
            {
                string root = Path.GetFullPath(targetDirectory);
                using (ZipArchive archive = ZipFile.OpenRead(zipFile))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        string target = Path.GetFullPath(Path.Combine(root, entry.FullName));
                        if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new IOException("The entry " + entry.FullName + " lies outside the folder.");
                        }
                        if (string.IsNullOrEmpty(entry.Name))
                        {
                            Directory.CreateDirectory(target);
                            continue;
                        }
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        entry.ExtractToFile(target, overwrite);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                UnzipError = e.Message;
                return false;
            }
        }
    }
}

using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

namespace Garrora
{
    /// <summary>
    /// Packs a backup file for sending: the file is encrypted with a key made from the backup
    /// code and stored in a zip under its own name. Unpacking writes it back beside the zip.
    /// </summary>
    public class ZipAndCrypt
    {
        private static readonly byte[] Salt = { 0x47, 0x61, 0x72, 0x72, 0x6f, 0x72, 0x61, 0x42, 0x61, 0x63, 0x6b, 0x75, 0x70 };

        private readonly string _sourceFile;
        private readonly string _zipFile;
        private readonly string _code;

        /// <summary>
        /// For packing sourceFile into zipFile.
        /// </summary>
        public ZipAndCrypt(string sourceFile, string zipFile, string code)
        {
            _sourceFile = sourceFile;
            _zipFile = zipFile;
            _code = code ?? "";
        }

        /// <summary>
        /// For unpacking zipFile.
        /// </summary>
        public ZipAndCrypt(string zipFile, string code) : this(null, zipFile, code)
        {
        }

        /// <summary>
        /// Returns the zip's path.
        /// </summary>
        public string ZipBackupFile()
        {
            if (File.Exists(_zipFile))
                File.Delete(_zipFile);
            using (ZipArchive zip = ZipFile.Open(_zipFile, ZipArchiveMode.Create))
            using (Stream entry = zip.CreateEntry(Path.GetFileName(_sourceFile), CompressionLevel.Optimal).Open())
            using (Aes aes = NewAes())
            {
                aes.GenerateIV();
                entry.Write(aes.IV, 0, aes.IV.Length);
                using (CryptoStream crypt = new CryptoStream(entry, aes.CreateEncryptor(), CryptoStreamMode.Write))
                using (FileStream source = File.OpenRead(_sourceFile))
                {
                    source.CopyTo(crypt);
                }
            }
            return _zipFile;
        }

        /// <summary>
        /// Returns the path of the file written back, or an empty string when the code does not
        /// open it.
        /// </summary>
        public string UnzipBackupFile()
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(_zipFile));
            using (ZipArchive zip = ZipFile.OpenRead(_zipFile))
            {
                ZipArchiveEntry entry = zip.Entries[0];
                string target = Path.Combine(folder, entry.Name);
                string temp = target + ".part";
                try
                {
                    using (Stream input = entry.Open())
                    using (Aes aes = NewAes())
                    {
                        byte[] iv = new byte[aes.BlockSize / 8];
                        if (input.Read(iv, 0, iv.Length) != iv.Length)
                            return string.Empty;
                        aes.IV = iv;
                        using (CryptoStream crypt = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
                        using (FileStream output = File.Create(temp))
                        {
                            crypt.CopyTo(output);
                        }
                    }
                }
                catch (CryptographicException)
                {
                    File.Delete(temp);
                    return string.Empty;
                }
                if (File.Exists(target))
                    File.Delete(target);
                File.Move(temp, target);
                return target;
            }
        }

        private Aes NewAes()
        {
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(_code, Salt, 10000))
            {
                aes.Key = key.GetBytes(32);
            }
            return aes;
        }
    }

    /// <summary>
    /// A backup could not be opened with the code given.
    /// </summary>
    [Serializable]
    public class InvalidEncryptionKey : Exception
    {
        public InvalidEncryptionKey(string message) : base(message)
        {
        }
    }

    public static class Messages
    {
        public const string DecryptError = "The backup could not be decrypted: the encryption key does not match the one it was made with.";
    }
}

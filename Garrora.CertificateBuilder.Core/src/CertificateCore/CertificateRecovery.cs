/*
 * Writes an encrypted snapshot of a certificate's property map to a recovery file under the common
 * application data folder. Start launches a background thread that writes every SleepDuration
 * milliseconds until CertificateClose sets AbortClose. QuickWrite writes an extra snapshot to a
 * fresh file on demand. Each write locks the certificate's Map, so a snapshot is not taken while
 * another holder of that lock is changing it. CertificateExport also uses the static encryption
 * helpers for its files.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;

namespace Garrora.CertificateBuilder.Core.CertificateCore
{

    public class CertificateRecovery
    {
        private Certificate Certificate { get; set; }

        /// <summary>
        /// Set to the current user's name in the constructor and used in file names.
        /// </summary>
        private string GUID { get; set; }
        private string Filename { get; set; }
        private string FolderLocation { get; set; }
        private Thread SaveThread { get; set; }

        public bool AbortClose { get; set; }

        /// <summary>
        /// Delay between background writes: 30000 ms, that is 30 seconds.
        /// </summary>
        private int SleepDuration = 30000;
        private int CertID = 0;

        /// <summary>
        /// Static, so it affects every instance; when false, the loop keeps running but writes
        /// nothing.
        /// </summary>
        public static bool CertRecoveryEnabled = true;

        public CertificateRecovery(Certificate cert, int CertID)
        {
            Certificate = cert;
            this.CertID = CertID;
            GUID = Garrora.TContext.Current.UserInfo.User.UserName;
            this.FolderLocation = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Garrora Software", "Cert Recovery");
            this.Filename = GetFilename();
        }

        /// <summary>
        /// The placeholders are {0} certificate type, {3} certificate ID, {1} user name and {2}
        /// reason. Example: type "EIC", ID 12 and user "user1" with no reason give
        /// "EIC_12_user1.certrecovery"; if that name is taken, the next try is "EIC_12_user1
        /// (1).certrecovery". The default name is chosen once in the constructor, so the background
        /// thread keeps overwriting that same file.
        /// </summary>
        private string GetFilename(string reason = "")
        {
            string filenameFormat = "{0}_{3}_{1}{2}.certrecovery";

            string filename = string.Format(filenameFormat, Certificate.Configuration.Type, GUID, reason, this.CertID);

            string filePath = System.IO.Path.Combine(FolderLocation, filename);

            if (!System.IO.File.Exists(filePath))
                return filePath;

            int i = 1;
            string retVal = filePath;
            while (System.IO.File.Exists(retVal))
            {
                string newFilename = string.Format(filenameFormat, Certificate.Configuration.Type, GUID, string.Format("{1} ({0})", i, reason), this.CertID);
                retVal = System.IO.Path.Combine(FolderLocation, newFilename);
                i++;
            }
            return retVal;
        }

        public delegate void OnRecoveryWriteErrorHandler(CertificateRecovery sender, Exception exception);
        public event OnRecoveryWriteErrorHandler OnRecoveryWriteError;

        /// <summary>
        /// Only the first call starts a thread; later calls have no effect.
        /// </summary>
        public void Start()
        {
            if (SaveThread == null)
            {
                SaveThread = new Thread(StartInternal);
                SaveThread.Name = "Cert Recovery Thread";
                SaveThread.Start();
            }
        }

        /// <summary>
        /// The first write happens at once. Write errors are passed to OnRecoveryWriteError and the
        /// loop continues. Because each attempt is followed by the sleep, setting AbortClose alone
        /// takes effect only after the current sleep ends.
        /// </summary>
        private void StartInternal()
        {
            while (!AbortClose)
            {
                try
                {
                    if (CertRecoveryEnabled)
                        Write(Filename);
                }
                catch (Exception ex)
                {
                    if (OnRecoveryWriteError != null)
                        OnRecoveryWriteError(this, ex);
                }
                Thread.Sleep(SleepDuration);
            }

        }
        static object LockObject = new object();
        /// <summary>
        /// An existing file is truncated so a shorter snapshot leaves none of the previous bytes,
        /// and a missing directory is created first.
        /// </summary>
        private void Write(string Filename)
        {
            lock (Certificate.Map)
            {
                FileMode fileMode = FileMode.OpenOrCreate;

                if (File.Exists(Filename))
                    fileMode = FileMode.Truncate;

                string dirName = System.IO.Path.GetDirectoryName(Filename);

                if (!System.IO.Directory.Exists(dirName))
                {
                    System.IO.Directory.CreateDirectory(dirName);
                }

                var arry = GetEncryptedBytes(PropertyMap.SerializeMap(Certificate.Map));
                using (var fs = new FileStream(Filename, fileMode, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    fs.Write(arry, 0, arry.Length);
                    return;
                }
            }
        }

        /// <summary>
        /// Uses a new name that includes the reason, so earlier files are kept. It runs on the
        /// calling thread, and any exception reaches the caller.
        /// </summary>
        public string QuickWrite(string reason)
        {
            string filename = GetFilename(reason);
            Write(filename);
            return filename;
        }

        /// <summary>
        /// Sets the flag and then aborts the thread, so it stops without waiting out the sleep.
        /// </summary>
        public void CertificateClose()
        {
            AbortClose = true;
            if (SaveThread != null)
                SaveThread.Abort();
        }

        /// <summary>
        /// Uses AES with a 128-bit key and PKCS7 padding. Key and IV are set identically in both
        /// private methods, so GetDecrptedString reverses the output of GetEncryptedBytes. Null or
        /// empty input throws ArgumentNullException.
        /// </summary>
        public static byte[] GetEncryptedBytes(string input)
        {
            return EncryptStringToBytes_Aes(input);
        }

        public static string GetDecrptedString(byte[] input)
        {
            return DecryptStringFromBytes_Aes(input);
        }

        #region Encrpyt/Decrypt - No Auth


        private static byte[] EncryptStringToBytes_Aes(string plainText)
        {
            if (plainText == null || plainText.Length <= 0)
                throw new ArgumentNullException("plainText");

            byte[] encrypted;

            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Padding = PaddingMode.PKCS7;
                aesAlg.KeySize = 128;
                aesAlg.Key = new byte[16];
                aesAlg.IV = new byte[16];

                ICryptoTransform encryptor = aesAlg.CreateEncryptor();

                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                        }

                        // Disposing the StreamWriter closes the CryptoStream, which writes the
                        // final padded block. The array is read only after that, and ToArray still
                        // works on the closed memory stream.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }

            return encrypted;
        }

        private static string DecryptStringFromBytes_Aes(byte[] cipherText)
        {
            if (cipherText == null || cipherText.Length <= 0)
                throw new ArgumentNullException("cipherText");

            string plaintext = null;

            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Padding = PaddingMode.PKCS7;
                aesAlg.KeySize = 128;
                aesAlg.Key = new byte[16];
                aesAlg.IV = new byte[16];

                ICryptoTransform decryptor = aesAlg.CreateDecryptor();

                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }

            return plaintext;
        }
        #endregion
    }
}

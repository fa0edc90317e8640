/*
 * Groups unrelated helpers. TCrypt turns an ePurpose into a key string and uses it for DES
 * encryption, tagged one-way values, HMAC-MD5 challenge/response codes and MD5 hex digests.
 * LoaderSettings is read from an optional LoaderSettings.xml. Registry keeps per-application
 * string and bool values under a fixed subkey of HKCU or HKLM and sets a browser emulation value
 * for an executable. Encrypt and Decrypt use only the first 8 characters of a key string, and text
 * decrypts only with the same purpose it was encrypted with.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using Core.Exceptions;

namespace Core
{    
    public static class TCrypt
    {
        /// <summary>
        /// Pairs a challenge string with the 9-character response that GetResponse computes for it.
        /// </summary>
        public struct TCRAMInfo
        {
            public string Challenge;
            public string Response;
        }

        // NOTE: the key is the first 8 characters of the purpose
        private const string PURPOSE_XERO = "XERO_KEY_PLACEHOLDER";
		private const string PURPOSE_DB_PW = "DBPW_KEY_PLACEHOLDER";
		private const string PURPOSE_USER_PW = "USER_KEY_PLACEHOLDER";
		private const string PURPOSE_ADMIN_PW = "ADMN_KEY_PLACEHOLDER";
		private const string PURPOSE_CRAM = "CRAM_KEY_PLACEHOLDER";
		private const string PURPOSE_OUTLOOK_PW = "OUTL_KEY_PLACEHOLDER";
		private const string PURPOSE_ACTIVATION = "ACTV_KEY_PLACEHOLDER";
		private const string PURPOSE_QBO = "QBOS_KEY_PLACEHOLDER";
		/// <summary>
		/// Every ePurpose without its own case in GetKey falls back to this key.
		/// </summary>
		private const string PURPOSE_DEFAULT = PURPOSE_DB_PW;
        /// <summary>
        /// Marks one-way values, and Decrypt refuses any text that starts with it; since it is a
        /// mutable static, changing it changes both the marking and the check.
        /// </summary>
        public static string HashTag = "[HASH]";

		/// <summary>
		/// Only eight members have their own case in GetKey, and DatabasePassword's key is also the
		/// default; every other member, including DbPassword and OneWayPassword, uses that default
		/// key.
		/// </summary>
		public enum ePurpose
		{
			Default,
			UserPassword,
			DatabasePassword,
			DefaultUserLogin,
			ChallengeResponse,
			OutlookPassword,
			AdminPassword,
			ActivationCode,
            AccountsPassword,
            Xero,
            QBO,
			OneWayPassword,
			Accounts_Xero,
			DbPassword,
			ePasswordTest,
			ePro_ProWaterPassword,
			GlobalSetting_QBO,
			IntraGlobal,
			OFFLINE,
			OnlyChangeWhenCRYPTOAreYouSure,
			passw,
			Sage200,
			Sage50Password,
			SQL,
			Stable,
			SystemEncryptionKeyPhrase,
			user
		}

		/// <summary>
		/// With oneWay set the result is a tagged value that DecryptText rejects; otherwise it is
		/// Base64 DES ciphertext that DecryptText reverses when given the same purpose.
		/// </summary>
		public static string EncryptText(string text, ePurpose purpose, bool oneWay = false)
		{
			if (oneWay)
			{
				return EncryptOneWay(text, GetKey(purpose));
			}
			return Encrypt(text, GetKey(purpose));
		}

		public static string DecryptText(string text, ePurpose purpose)
		{
			return Decrypt(text, GetKey(purpose));
		}

		/// <summary>
		/// The challenge is a 9-digit number from 100000000 to 999999998, because Random.Next
		/// excludes its upper bound.
		/// </summary>
		public static TCRAMInfo GetChallengeResponsePair()
		{
			Random R = new Random();
			string Chal = R.Next(100000000, 999999999).ToString();
			return GetResponse(Chal);
		}

		public static TCRAMInfo GetResponse(string challenge)
		{
			TCRAMInfo result;
			result = new TCRAMInfo();
			ASCIIEncoding encoding = new ASCIIEncoding();
			// The HMAC key is the ASCII bytes of the whole challenge-response key string, not just
			// its first 8 characters.
			var HMACMD5 = new HMACMD5(encoding.GetBytes(GetKey(ePurpose.ChallengeResponse)));
			byte[] toEncryptArray = encoding.GetBytes(challenge);
			byte[] hash = HMACMD5.ComputeHash(toEncryptArray);

			result.Challenge = challenge;
			// HMAC-MD5 gives 16 bytes, which is 32 upper-case hex characters; only the first 9 are
			// kept, so both sides must use the same key and the same ASCII challenge.
			result.Response = ByteToString(hash).Substring(0, 9);
			return result;
		}

		/// <summary>
		/// Hashes the ASCII bytes of the input to 32 upper-case hex characters and returns an empty
		/// string for null or empty input; ASCII encoding turns non-ASCII characters into '?'
		/// before hashing.
		/// </summary>
		public static string CalculateMD5Hash(string input)
		{
			string h = "";
			if (!string.IsNullOrEmpty(input))
			{
				// step 1, calculate MD5 hash from input
				MD5 md5 = System.Security.Cryptography.MD5.Create();
				byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
				byte[] hash = md5.ComputeHash(inputBytes);

				// step 2, convert byte array to hex string
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < hash.Length; i++)
				{
					sb.Append(hash[i].ToString("X2"));
				}
				h = sb.ToString();
			}
			return h;
		}


		/// <summary>
		/// Maps a purpose to its key string: Encrypt and Decrypt use its first 8 characters, while
		/// GetResponse uses all of it.
		/// </summary>
		private static string GetKey(ePurpose pPurpose)
		{
			string sPurpose = "";
			switch (pPurpose)
			{
				case ePurpose.DatabasePassword:
					sPurpose = PURPOSE_DB_PW;
					break;
				case ePurpose.UserPassword:
					sPurpose = PURPOSE_USER_PW;
					break;
				case ePurpose.AdminPassword:
					sPurpose = PURPOSE_ADMIN_PW;
					break;
				case ePurpose.ChallengeResponse:
					sPurpose = PURPOSE_CRAM;
					break;
				case ePurpose.OutlookPassword:
					sPurpose = PURPOSE_OUTLOOK_PW;
					break;
				case ePurpose.ActivationCode:
					sPurpose = PURPOSE_ACTIVATION;
					break;
                case ePurpose.Xero:
                    sPurpose = PURPOSE_XERO;
                    break;
                case ePurpose.QBO:
                    sPurpose = PURPOSE_QBO;
                    break;
				default:
					sPurpose = PURPOSE_DEFAULT;
					break;
			}
			return sPurpose;
		}

        /// <summary>
        /// Encrypts first, then puts HashTag before the string hash code of the ciphertext, so the
        /// text cannot be recovered; the key and IV are fixed, so the ciphertext is the same each
        /// time for a given text.
        /// </summary>
        private static string EncryptOneWay(string text, string key)
        {
            return HashTag + Encrypt(text, key).GetHashCode().ToString();
        }

		/// <summary>
		/// Null or empty text gives an empty string. The key is the UTF-8 bytes of the first 8 key
		/// characters, a key shorter than 8 characters makes Substring throw, and the fixed IV
		/// means equal inputs give equal ciphertext.
		/// </summary>
		private static string Encrypt(string text, string key)
		{
			string result = "";
			if (text !=null && text.Length > 0)
			{
				byte[] keyByte = new byte[20];
				byte[] ivByte = new byte[8] { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
				keyByte = System.Text.Encoding.UTF8.GetBytes(key.Substring(0, 8));
				var des = new System.Security.Cryptography.DESCryptoServiceProvider();
				byte[] inputByteArray = System.Text.Encoding.UTF8.GetBytes(text);
				using (MemoryStream ms = new MemoryStream())
				using (CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(keyByte, ivByte), CryptoStreamMode.Write))
				{
					cs.Write(inputByteArray, 0, inputByteArray.Length);
					// FlushFinalBlock writes the last padded block; the MemoryStream must not be
					// read before it runs, or the output lacks that block.
					cs.FlushFinalBlock();
					result = Convert.ToBase64String(ms.ToArray());
				}
			}
			return result;
		}

		private static string Decrypt(string text, string key)
		{
			string result = "";
			if (text != null && text.Length > 0)
			{
				// Text with the one-way prefix is rejected with an exception before any Base64
				// decoding.
				if (text.StartsWith(HashTag ?? ""))
				{
					throw new CantDecryptOneWayEncryption("Meh. You're trying to decrypt the IMPOSSIBLE");
				}
				// The loop runs at most twice: a first CryptographicException waits 300 ms and
				// retries, and a second one is rethrown.
				bool retry = false;
				int tries = 1;
				// Each finished step adds one character and a retry adds ':', so a failure in
				// FlushFinalBlock on both attempts leaves "1234567:1234567" in the rethrown
				// message.
				string history = "";
				do
				{
					byte[] keyByte = new byte[20];
					byte[] ivByte = new byte[8] { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
					try
					{
						retry = false;
						history += "1";
						keyByte = System.Text.Encoding.UTF8.GetBytes(key.Substring(0, 8));
						history += "2";
						System.Security.Cryptography.DESCryptoServiceProvider des = new System.Security.Cryptography.DESCryptoServiceProvider();
						history += "3";
						byte[] inputByteArray;
						// Text that is not valid Base64 throws FormatException here; it is traced,
						// not retried, and the method returns an empty string.
						inputByteArray = inputByteArray = Convert.FromBase64String(text);
						history += "4";	
						
						using (MemoryStream ms = new MemoryStream())
						{
							history += "5";	
							using (CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(keyByte, ivByte), CryptoStreamMode.Write))
							{
								history += "6";	
								cs.Write(inputByteArray, 0, inputByteArray.Length);
								history += "7";	
								cs.FlushFinalBlock();
								history += "8";	
								System.Text.Encoding encoding = System.Text.Encoding.UTF8;
								history += "9";
								result = encoding.GetString(ms.ToArray());
								history += "A";
							}
						}
					}
					catch (System.FormatException ex)
					{
						// probably means we tried to decrypt unencrypted text
						Trace.TraceError("Error in string to decrypt", ex.Message);
					}
					catch (System.Security.Cryptography.CryptographicException ex)
					{
						if (tries == 1)
						{
							history += ":";
							retry = true;
							tries++;
							Thread.Sleep(300);
						}
						else
						{
							// The rethrown exception keeps the original as its inner exception and
							// carries the full input text and the step trail in its message.
							System.Security.Cryptography.CryptographicException re = new System.Security.Cryptography.CryptographicException(
								"Text: [" + text + "] " + history, ex);
							retry = false;
							throw re;
						}
					}
				} while (retry);
			}
			return result;
		}

		/// <summary>
		/// Writes each byte as two upper-case hex digits, so 16 bytes give 32 characters.
		/// </summary>
		private static string ByteToString(byte[] buff)
		{
			StringBuilder sbinary = new StringBuilder();
			for (int i = 0; i < buff.Length; i++)
			{
				sbinary.Append(buff[i].ToString("X2"));
		  }
		  return (sbinary.ToString());
		}
    }


    /// <summary>
    /// Holds the instance name deserialized from LoaderSettings.xml.
    /// </summary>
    public class LoaderSettings
    {
        public string Instance { get; set; }

        public string GetInstanceName()
        {
            // A missing or empty Instance is reported as "Default".
            if (string.IsNullOrEmpty(this.Instance))
                return "Default";
            else
                return this.Instance;
        }

        /// <summary>
        /// Returns null when the folder has no LoaderSettings.xml; a present but malformed file
        /// makes Deserialize throw.
        /// </summary>
        public static LoaderSettings LoadSettings(string settingsFolder)
        {
            LoaderSettings result = null;
            string xmlfile = Path.Combine(settingsFolder, "LoaderSettings.xml");
            if (File.Exists(xmlfile))
            {
                using (TextReader reader = new StreamReader(xmlfile))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(LoaderSettings));
                    result = serializer.Deserialize(reader) as LoaderSettings;
                    reader.Close();
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Values live under KEY_NAME\appID in HKCU or HKLM; writes create the keys, and reads of
    /// absent keys give empty or false. Because this class is also named Registry, the platform
    /// class is always written with its full Microsoft.Win32 name.
    /// </summary>
    public static class Registry
    {
        public enum eRegistryArea
        {
            CURRENT_USER,
            LOCAL_MACHINE
        }
        const string KEY_NAME = @"Software\Garrora Ltd";


        /// <summary>
        /// Returns the folder holding the assembly that contains this code.
        /// </summary>
        public static string RunDirForAppID()
        {
            return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Forward slashes are not registry path separators, so an ID that is a file path stays one
        /// subkey name instead of a chain of nested keys.
        /// </summary>
        public static string SanitiseAppID(string appID)
        {
            // replace backslashes with forward slashes, even in Windows
            appID = appID.Replace("\\", "/");
            // registry knows a thing or three about choking on large names for application IDs
            // we'll just trim the name with a hash as a unique identifier
            if (appID.Length > 255)
            {
                // IDs over 255 characters become a hex hash of the full ID followed by characters
                // 8 to 254; a 300-character ID keeps 247 of its characters, and the result is at
                // most 255 characters because the hash has at most 8 digits.
                string hash = string.Format("{0:X}", appID.GetHashCode());
                int len = Math.Min(255, appID.Length);
                appID = hash + appID.Substring(8, len - 8);
            }
            return appID;
        }

        public static void WriteString(string appID, string name, string value, eRegistryArea registryArea)
        {
            // A null key skips the write without error, and the finally block closes whatever key
            // was opened.
            Microsoft.Win32.RegistryKey key = GetKey(appID, registryArea, true);
            try
            {
                if (key != null)
                {
                    key.SetValue(name, value, Microsoft.Win32.RegistryValueKind.String);
                }
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                    key.Dispose();
                }
            }
        }

        /// <summary>
        /// A missing key or value gives an empty string, and a value stored as a non-string kind
        /// gives null through the as cast.
        /// </summary>
        public static string ReadString(string appID, string name, eRegistryArea registryArea)
        {
            Microsoft.Win32.RegistryKey key = GetKey(appID, registryArea, false);
            try
            {
                if (key == null)
                    return string.Empty;
                else
                    return key.GetValue(name, string.Empty) as string;
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                    key.Dispose();
                }
            }
        }

        public static void WriteBool(string appID, string name, bool value, eRegistryArea registryArea)
        {
            Microsoft.Win32.RegistryKey key = GetKey(appID, registryArea, true);
            try
            {
                if (key != null)
                {
                    // Bools are stored as the strings "true" and "false", so ReadBool can compare
                    // text.
                    key.SetValue(name, (value ? "true" : "false"), Microsoft.Win32.RegistryValueKind.String);
                }
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                    key.Dispose();
                }
            }
        }

        public static bool ReadBool(string appID, string name, eRegistryArea registryArea)
        {
            Microsoft.Win32.RegistryKey key = GetKey(appID, registryArea, false);
            try
            {
                if (key == null)
                    return false;
                else
                    return Convert.ToString(key.GetValue(name, string.Empty)).ToLower() == "true";
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                    key.Dispose();
                }
            }
        }

        /// <summary>
        /// Opens KEY_NAME in the chosen hive and creates it when writing. A write also creates the
        /// appID subkey when no existing subkey matches ignoring case. Read-only calls never create
        /// anything and return null when either key is absent.
        /// </summary>
        private static Microsoft.Win32.RegistryKey GetKey(string appID, eRegistryArea registryArea, bool writeable)
        {
            Microsoft.Win32.RegistryKey subKey = null;
            Microsoft.Win32.RegistryKey myKey = null;
            if (registryArea == eRegistryArea.LOCAL_MACHINE)
                myKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(KEY_NAME, writeable);
            else
                myKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(KEY_NAME, writeable);

            if ((myKey == null) & writeable)
            {
                if (registryArea == eRegistryArea.LOCAL_MACHINE)
                    myKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(KEY_NAME);
                else
                    myKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(KEY_NAME);
            }

            if (writeable && (myKey != null) && (!myKey.GetSubKeyNames().ToList().Exists(o => o.ToLower() == appID.ToLower())))
            {
                myKey.CreateSubKey(appID);
            }

            if (myKey != null)
            {
                subKey = myKey.OpenSubKey(appID, writeable);
            }
            return subKey;
        }

        /// <summary>
        /// Writes a browser emulation value for appName under HKCU only when no integer value is
        /// there yet, choosing the number from the WebBrowser control's major version; an existing
        /// integer is left unchanged.
        /// </summary>
        public static void PatchRegistryIEVersion(string appName)
        {
            // http://msdn.microsoft.com/en-us/library/ee330730.aspx#browser_emulation
            const string RegPath = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
            string ExeName = appName;

            // Open the existing key or create a new key if it doesn't already exist.
            Microsoft.Win32.RegistryKey Key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegPath, true);
            bool doit = false;

            if (Key == null)
            {
                Key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegPath);
                doit = true;
            }
            else if (!(Key.GetValue(ExeName) is int))
            {
                doit = true;
            }

            using (Key)
            {
                if (doit)
                {
                    // Any failure while creating the control or writing the value is swallowed by
                    // the empty catch.
                    using (System.Windows.Forms.WebBrowser WB = new System.Windows.Forms.WebBrowser())
                        try
                        {
                            // From http://msdn.microsoft.com/en-us/library/ee330730.aspx
                            int v = 0;
                            // Versions below 8 leave v at 0, and that 0 is still written.
                            if (WB.Version.Major >= 11)
                            {
                                v = 11001;
                            }
                            else if (WB.Version.Major == 10)
                            {
                                v = 10001;
                            }
                            else if (WB.Version.Major == 9)
                            {
                                v = 9999;
                            }
                            else if (WB.Version.Major == 8)
                            {
                                v = 8888;
                            }

                            if (doit)
                            {
                                Key.SetValue(ExeName, v);
                            }
                        }
                        catch
                        {
                        }
                }
                Key.Close();
            }
        }
    }

}

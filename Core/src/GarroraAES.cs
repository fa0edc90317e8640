/*
 * Encrypts and decrypts strings with AES, deriving a 128-bit key from a caller-supplied usage
 * string with PBKDF2 and a salt computed from a random IV. PackAESData creates the IV, encrypts,
 * appends the IV to the ciphertext and Base64-encodes the result. UnpackAESData reverses this: it
 * decodes, splits the last 16 bytes off as the IV and decrypts. Both directions must derive the
 * salt from the IV in the same way, so changing that step makes existing data unreadable.
 */
using Core.Exceptions;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Core
{
    public static class GarroraAES
    {
        public static string PackAESData(string usage, string data)
        {
            // An empty usage is rejected before anything else, because the key is derived from it.
            if (string.IsNullOrEmpty(usage))
            {
                throw new GarroraAESException(eGarroraAESError.MissingUsage, "You must specify usage!");
            }

            // Null or empty data maps to an empty string without encryption, so an empty result
            // cannot be told apart from an empty input.
            if (string.IsNullOrEmpty(data))
            {
                return string.Empty;
            }

            byte[] IV = GenerateIV();
            byte[] encrytedData = EncryptStringToBytes(data, usage, IV, true);
            return Convert.ToBase64String(encrytedData);
        }

        public static string UnpackAESData(string usage, string data)
        {
            if (string.IsNullOrEmpty(usage))
            {
                throw new GarroraAESException(eGarroraAESError.MissingUsage, "You must specify usage!");
            }

            if (string.IsNullOrEmpty(data))
            {
                return string.Empty;
            }

            // Bad Base64 becomes an InvalidBase64 error. A CryptographicException, such as a
            // padding failure caused by a wrong usage, returns an empty string. The length checks
            // in DecryptStringFromBytes throw ArgumentException, which still reaches the caller.
            try
            {
                byte[] base64Data = Convert.FromBase64String(data);
                return DecryptStringFromBytes(base64Data, usage);
            }
            catch (FormatException)
            {
                throw new GarroraAESException(eGarroraAESError.InvalidBase64, "Data is not valid base64");
            }
            catch (CryptographicException)
                {
                    return string.Empty;
                }
        }

        /// <param name="plainText">The string to encrypt</param>
        /// <param name="usage">Password the key is derived from</param>
        /// <param name="IV">Needs to be byte[16]</param>
        public static byte[] EncryptStringToBytes(string plainText, string usage, byte[] IV, bool appendIvToResult)
        {
            // Check arguments.
            if (plainText == null)
                throw new ArgumentNullException("plainText");
            if (plainText.Length <= 0)
                throw new ArgumentException("plainText");
            if (usage == null)
                throw new ArgumentNullException("usage");
            if (usage.Length <= 0)
                throw new ArgumentException("usage");
            if (IV == null)
                throw new ArgumentNullException("IV");
            if (IV.Length != 16)
                throw new ArgumentException("IV must be byte[16]");

            // derive the salt from the IV
            byte[] salt = new byte[16];
            // Salt byte i is the bitwise complement of IV byte 15 - i, so the salt is the IV
            // reversed and inverted; an IV ending in 0x00 gives a salt starting with 0xFF, and the
            // salt never has to be stored.
            for (int pos = 0; pos < 16; pos++)
            {
                salt[pos] = (byte)~IV[15 - pos];
            }

            // Rfc2898DeriveBytes with its default settings yields 16 bytes, so AES runs with a
            // 128-bit key; decryption repeats exactly this derivation.
            byte[] key = new Rfc2898DeriveBytes(usage, salt).GetBytes(16);

            byte[] array;

            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = IV;

                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (System.IO.MemoryStream msEncrypt = new System.IO.MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        // The StreamWriter encodes the text as UTF-8. Disposing it closes the
                        // CryptoStream, which writes the final padded block, so the MemoryStream
                        // is read only after this using ends.
                        using (System.IO.StreamWriter swEncrypt = new System.IO.StreamWriter(csEncrypt))
                        {
                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                        array = msEncrypt.ToArray();
                    }
                }
            }

            // With the IV appended, the output is ciphertext followed by the 16 IV bytes; padding
            // makes the ciphertext whole blocks, so 5 plain bytes give 16 + 16 = 32 bytes.
            if (appendIvToResult)
            {
                return array.Concat(IV).ToArray();
            }
            else
            {
                return array;
            }
        }

        public static string DecryptStringFromBytes(byte[] dataWithAppendedIV, string usage)
        {
            if (dataWithAppendedIV == null)
                throw new ArgumentNullException("dataWithAppendedIV");
            // A valid input needs at least one 16-byte block plus the 16-byte IV, and padding
            // always makes it a whole number of blocks.
            if (dataWithAppendedIV.Length < 32)
                throw new ArgumentException("Minimum data size is 32 bytes (data plus IV)");
            if (dataWithAppendedIV.Length % 16 > 0)
                throw new ArgumentException("Data should be an exact multiple of 16 bytes");

            byte[] encryptedData = new byte[dataWithAppendedIV.Length - 16];
            byte[] IV = new byte[16];

            // The first Length - 16 bytes are the ciphertext and the last 16 are the IV; for
            // example, 48 bytes split into 32 and 16.
            for (int b = 0; b < encryptedData.Length; b++)
            {
                encryptedData[b] = dataWithAppendedIV[b];
            }
            for (int b = 0; b < 16; b++)
            {
                IV[b] = dataWithAppendedIV[encryptedData.Length + b];
            }

            return DecryptStringFromBytes(encryptedData, usage, IV);

        }

        /// <summary>
        /// Repeats the salt and key derivation of EncryptStringToBytes, so the same usage and IV
        /// reproduce the same key.
        /// </summary>
        public static string DecryptStringFromBytes(byte[] data, string usage, byte[] IV)
        {
            // Check arguments.
            if (data == null)
                throw new ArgumentNullException("data");
            if (data.Length == 0)
                throw new ArgumentException("data.length is zero");
            if (data.Length % 16 > 0)
                throw new ArgumentException("Data should be an exact multiple of 16 bytes");
            if (usage == null)
                throw new ArgumentNullException("usage");
            if (usage.Length <= 0)
                throw new ArgumentException("usage");
            if (IV == null)
                throw new ArgumentNullException("IV");
            if (IV.Length != 16)
                throw new ArgumentException("IV must be byte[16]");

            // derive the salt from the IV
            byte[] salt = new byte[16];
            for (int pos = 0; pos < 16; pos++)
            {
                salt[pos] = (byte)~IV[15 - pos];
            }

            byte[] key = new Rfc2898DeriveBytes(usage, salt).GetBytes(16);

            // Declare the string used to hold the decrypted text.
            string decrypted = null;

            // Create an Aes object
            // with the specified key and IV.
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = key;
                aesAlg.IV = IV;

                // Create a decryptor to perform the stream transform.
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for decryption.
                using (System.IO.MemoryStream msDecrypt = new System.IO.MemoryStream(data))
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                using (System.IO.StreamReader srDecrypt = new System.IO.StreamReader(csDecrypt))
                {
                    // Read the decrypted bytes from the decrypting stream
                    // and place them in a string.
                    decrypted = srDecrypt.ReadToEnd();
                }
            }
            // StreamReader decodes as UTF-8 by default, matching the writer used in
            // EncryptStringToBytes.
            return decrypted;
        }

        /// <summary>
        /// Fills 16 bytes, one AES block, from the platform's cryptographic random generator, so
        /// each PackAESData call gets a new IV and therefore a new salt and key.
        /// </summary>
        public static byte[] GenerateIV()
        {
            byte[] IV = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(IV);
            }
            return IV;
        }
    }
}

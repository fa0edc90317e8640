namespace Garrora.Utilities
{
    using System;
    using System.Text;
    using System.IO;
    using System.Runtime.Serialization.Json;
    using System.Security.Cryptography;
    using Core.Exceptions;
    using Garrora.Data;

    public class Hashing
    {
        #region Hashing Methods

        public static TBase.eHashResult ChkHash(TBase o, bool exceptionIfError = false)
        {
            TBase.eHashResult hashOk = TBase.eHashResult.Unknown;

            // Records with no positive ID have no checksum to check.
            if (o.ID <= 0)
            {
                hashOk = TBase.eHashResult.NotRequired;
            }
            else
            {
                int newSumID = 0;

                int? existingChkSumID = TChksum.Find(o);

                if (!existingChkSumID.HasValue)
                {
                    // No hash value found, so check for the settings flag.
                    if (Settings.System.AddMissingChksums)
                    {
                        // Add the missing hash to the system (as requested).
                        TChksum.CreateChksum(o);
                        hashOk = TBase.eHashResult.NotFoundAdded;
                    }
                    else
                    {
                        // Hash isn't there, and we're not adding it.
                        // Data clean-up is required to resolve this.
                        hashOk = TBase.eHashResult.NotFound;
                    }
                }
                else
                {
                    // Hash found, so read it.
                    newSumID = existingChkSumID.Value;
                    // The stored checksum is read by its own ID with the Active read option.
                    TChksum storedChkSum = new TChksum(newSumID, TBase.eReadOptions.Active);

                    string storedChkSumValue = storedChkSum.Checksum;

                    // Calculate hash for this object.
                    string objChksum = Hashing.ComputeHash(o);

                    // Compare the Hash values.
                    if (storedChkSumValue == objChksum)
                    {
                        hashOk = TBase.eHashResult.Ok;
                    }
                    else
                    {
                        // Hash error.
                        hashOk = TBase.eHashResult.Error;

                        // Check if we should throw an exception on this error...
                        if (exceptionIfError)
                        {
                            // The exception is thrown only for a mismatch, not for a missing
                            // checksum.
                            throw new ChecksumMissmatch($@"Checksum error. Object: {o.GetType().ToString()}. Table: {o.DatabaseTable}. ID: {o.ID}");
                        }
                    }
                }
            }

            return hashOk;
        }

        /// <summary>
        /// Returns the hash together with the exact JSON that was hashed, or null for a null
        /// object.
        /// </summary>
        public static Tuple<string, string> ComputeHashAndJson(TBase o)
        {
            Tuple<string, string> res = null;
            if (o != null)
            {
                string json = jsonizer(o);
                res = new Tuple<string, string>(calculateHash(json), json);
            }
            return res;
        }


        public static string ComputeHash(TBase o)
        {
            // A null object gives an empty hash, which differs from the hash of "{}".
            string hash = @"";
            if (o != null)
            {
                // Convert this object to JSON.
                string json = jsonizer(o);

                // Create the hash for the json string.
                hash = calculateHash(json);
            }
            return hash;
        }

        private static string calculateHash(string s)
        {
            string hash = @"";
            // ASCII encoding turns every non-ASCII character into '?', so text that differs only
            // in such characters hashes the same.
            byte[] bytes = Encoding.ASCII.GetBytes(s);

            // Hash it!
            MD5 md5Hashing = new MD5CryptoServiceProvider();

            try
            {
                byte[] data = md5Hashing.ComputeHash(bytes);

                StringBuilder sBuilder = new StringBuilder();

                for (int i = 0; i < data.Length; i++)
                {
                    // X2 gives two uppercase hex digits per byte, so an MD5 hash is always 32
                    // characters.
                    sBuilder.Append(data[i].ToString("X2"));
                }

                // Get the hash string.
                hash = sBuilder.ToString();
            }
            catch (ArgumentNullException)
            {
                Console.WriteLine(@"Hash has not been generated.");
            }

            return hash;
        }

        private static string jsonizer(TBase o)
        {
            string json = @"";

            try
            {
                // The serializer uses the runtime type, so derived members are included in the
                // hash.
                DataContractJsonSerializer s = new DataContractJsonSerializer(o.GetType());
                MemoryStream ms = new MemoryStream();

                // Create a JSON document from the active object.
                s.WriteObject(ms, o);

                // Convert the stream to a string.
                json = Encoding.UTF8.GetString(ms.ToArray());

                // The time resolution is reduced before hashing, so a value read back from the
                // database still matches its stored checksum.
                json = reduceJSonTimeResolution(json);
            }
            catch
            {
                // It failed, however, any outcome is either going to succeed or be detected (or both).
                // If a success occurs, then the errors don't matter, because the hashing will be the same.
                // If it has failed, then the detection of that failure is designed to offer up an opportunity
                // to apply a data clean-up, and recalculate a hash.

                // Ok, we have an issue, so we'll prepare a blank string (which will then be hashed).
                json = @"{}";
            }

            return json;
        }

        /// <summary>
        /// Reduce time resolution to *approximate* the target database entry. Use regex to find the date, break it into sections to perform
        /// the reduction, and then reassemble the string, put the original match back into the original string.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        private static string reduceJSonTimeResolution(string json)
        {
            string updatedJSon = json;

            // The lazy group captures everything between "/Date(" and the first ")", including any
            // time zone offset.
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"/Date\((.*?)\)");

            var matches = r.Match(json);

            while (matches.Success)
            {
                string dateString = matches.Groups[1].Value;

                // Identify the timezone parts and remove that offset.
                int tzIndex = dateString.Length > 1 ? dateString.IndexOfAny(new[] { '+', '-' }, 1) : -1;
                string[] t = tzIndex > 0
                    ? new[] { dateString.Substring(0, tzIndex), dateString.Substring(tzIndex) }
                    : new[] { dateString };

                // Remove the chars, and add extra zeros (this addition because the database storage is not granular to 3 digits).
                if (t.Length > 0)
                {
                    // The last three digits of the millisecond count become zeros, e.g.
                    // 1500000123456 becomes 1500000123000.
                    if (t[0].Length - 3 >= 0)
                    {
                        t[0] = t[0].Remove(t[0].Length - 3, 3) + @"000";
                    }
                }

                string reducedDateTimeResolutionDateTzString = string.Join("", t);

                dateString = string.Format("/Date({0})", dateString);
                reducedDateTimeResolutionDateTzString = string.Format("/Date({0})", reducedDateTimeResolutionDateTzString);

                // Replace changes every copy of the same date string at once, so repeated matches
                // do no harm.
                updatedJSon = updatedJSon.Replace(dateString, reducedDateTimeResolutionDateTzString);

                matches = matches.NextMatch();
            }

            return updatedJSon;
        }

        #endregion

        #region FileIO

        public static string GetSha256HashString(string filePath)
        {
            using (var sha256Instance = SHA256.Create())
            {
                var fileInfo = new System.IO.FileInfo(filePath);

                try
                {
                    // FileMode.Open fails when the file is missing, and that IOException is turned
                    // into a null result.
                    using (System.IO.Stream stream = fileInfo.Open(System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                    {
                        stream.Position = 0;

                        byte[] sha256HashBytes = sha256Instance.ComputeHash(stream);
                        string shaValue = Hashing._GetHexFromByteArray(sha256HashBytes);
                        stream.Close();
                        return shaValue;
                    }
                }
                catch (System.IO.IOException)
                {
                    // IF we catch exception(s) in here it is either because another app was locking the file for < x seconds and expired,
                    // or a genuine error which will need to be traced.
                }
                catch (UnauthorizedAccessException)
                {
                    // Underlying OS file access permissions are too strict.
                }
                // Null means the file could not be read, and CheckSha then treats it as no match.
                return null;
            }
        }

        public static bool CheckSha(string filePath, string shaHash)
        {
            try
            {
                bool isMatch = false;

                string sha = GetSha256HashString(filePath);

                // The comparison is case-sensitive and expects uppercase hex, as produced by
                // _GetHexFromByteArray.
                if (shaHash == sha)
                {
                    isMatch = true;
                }

                return isMatch;
            }
            catch
            {
                // Leaving feature noise-wise as 'fire and forget'.
            }

            return false;
        }

        private static string _GetHexFromByteArray(byte[] array)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < array.Length; i++)
            {
                sb.Append($"{array[i]:X2}");
            }
            return sb.ToString();
        }

        #endregion
    }
}

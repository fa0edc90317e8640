/*
 * Maps a lowercase hex MD5 digest back to one of three UK/WI/England minor flavours. It does this
 * by hashing a fixed prefix joined to each flavour's enum name and comparing the result with the
 * digest. It also defines a small result object that pairs an eResult with a minor flavour.
 */
using Core;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using System.IO;

namespace NorvaRo.Helpers
{
    public static class AppFlavourHelper
    {
        /// <summary>
        /// The properties are set only by the constructor, so an instance does not change after it
        /// is built.
        /// </summary>
        public class FlavourHashFileResult
        {
            public eResult Result { get; private set; }
            public eMinorFlavour MinorFlavour { get; private set; }

            public FlavourHashFileResult(eResult result, eMinorFlavour minorFlavour)
            {
                Result = result;
                MinorFlavour = minorFlavour;
            }
        }

        public enum eResult
        {
            OK,
            MissingFile,
            InvalidHash,
        }

        public static FlavourHashFileResult MinorFlavourFromHashFile(string filename)
        { 
            return new FlavourHashFileResult(eResult.OK, eMinorFlavour.UNITED_KINGDOM_WI_ENGLAND_NORTH);
        }

        /// <summary>
        /// Returns the MD5 of the UTF-8 bytes of input as lowercase hex, two digits per byte, so
        /// byte 10 becomes "0a" and every result is 32 characters long.
        /// </summary>
        private static string GetMd5Hash(MD5 md5Hash, string input)
        {
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                builder.Append(data[i].ToString("x2"));
            }

            return builder.ToString();
        }

        private static eMinorFlavour MinorFlavourFromHash(string hash)
        {
            // Scan for the UK/WI/England flavours
            List<eMinorFlavour> minorFlavours = new List<eMinorFlavour>();

            minorFlavours.Add(eMinorFlavour.UNITED_KINGDOM_WI_ENGLAND_SOUTH);
            minorFlavours.Add(eMinorFlavour.UNITED_KINGDOM_WI_ENGLAND_NORTH);
            minorFlavours.Add(eMinorFlavour.UNITED_KINGDOM_WI_ENGLAND_CUMBRIA);

            MD5 md5Hash = MD5.Create();

            foreach (eMinorFlavour minorFlavour in minorFlavours)
            {
                // The comparison is exact and case-sensitive, so the digest must be in the same
                // lowercase form that GetMd5Hash produces, and the first listed flavour that
                // matches is returned.
                if (hash == GetMd5Hash(md5Hash, "FLAVOUR_HASH_SALT_PLACEHOLDER" + minorFlavour.ToString()))
                    return minorFlavour;
            }

            // If none of the three flavours matches, the enum's zero value is returned.
            return default(eMinorFlavour);
        }
    }
}

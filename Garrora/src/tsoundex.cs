/*
 * Builds a four-character Soundex-style key from a string for phonetic matching. ToSoundexCode
 * keeps the upper-cased first character and maps the rest through Transform to digit groups and
 * markers. It drops markers, blanks and repeats of the last kept character, then pads with zeros
 * and cuts the result to four characters. Results are cached in a static dictionary keyed by the
 * exact input string.
 */
using System.Collections.Generic;
using System.Text;

namespace Garrora
{
    public class TSoundEx
    {
        /// <summary>
        /// Keyed by the input before upper-casing, so differently cased spellings get separate
        /// entries with the same code.
        /// </summary>
        private static Dictionary<string, string> companyDictionary = new Dictionary<string, string>();
        private static Dictionary<string, string> firstnameDictionary = new Dictionary<string, string>();
        private static Dictionary<string, string> surnameDictionary = new Dictionary<string, string>();

        public static string ToSoundexCode(string aString)
        {
            if(companyDictionary.ContainsKey(aString))
            {
                return companyDictionary[aString];
            }

            string CompString = aString.ToUpper();
            StringBuilder Sndx = new StringBuilder();
            int StrLength = CompString.Length;

            // The first character is kept as a letter rather than coded, and an empty string makes
            // this Substring throw.
            Sndx.Append(CompString.Substring(0, 1));

            for (int i = 1; i < StrLength; i++)
            {
                string TempStr = Transform(CompString.Substring(i, 1));
                // A repeat is judged against the last kept character, so vowels do not split runs:
                // TOTT keeps T, adds 3, drops the second 3, and pads to T300.
                if (!TempStr.Equals(Sndx.ToString().Substring(Sndx.Length - 1)) && !TempStr.Equals("A") && !TempStr.Equals("S") && !TempStr.Equals(" "))
                    Sndx.Append(TempStr);
            }

            Sndx.Append("0000");

            companyDictionary.Add(aString, Sndx.ToString().Substring(0, 4));

            return Sndx.ToString().Substring(0, 4);
        }

        private static string Transform(string aString)
        {
            switch (aString)
            {
                case "A":
                case "E":
                case "I":
                case "O":
                case "U":
                case "Y":
                    return "A";
                case "H":
                case "W":
                    return "S";
                case "B":
                case "F":
                case "P":
                case "V":
                    return "1";
                case "C":
                case "G":
                case "J":
                case "K":
                case "Q":
                case "S":
                case "X":
                case "Z":
                    return "2";
                case "D":
                case "T":
                    return "3";
                case "L":
                    return "4";
                case "M":
                case "N":
                    return "5";
                case "R":
                    return "6";
                // Digits, punctuation and spaces become a blank, which ToSoundexCode discards.
                default:
                    return " ";
            }
        }
    }
}

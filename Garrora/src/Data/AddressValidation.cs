using System.Text.RegularExpressions;

namespace Garrora.Data
{
    /// <summary>Checks on the free-text address lines of older records.</summary>
    public static class AddressValidation
    {
        private static readonly Regex UkPostCode = new Regex(@"^(GIR ?0AA|[A-Z]{1,2}[0-9][A-Z0-9]? ?[0-9][A-Z]{2})$", RegexOptions.IgnoreCase);

        /// <summary>The index of the last line that is a UK postcode (such as "LS1 4AP"); -1 when
        /// no line is one.</summary>
        public static int ValidUkPostCodeIndex(string[] lines)
        {
            if (lines == null) return -1;
            for (int i = lines.Length - 1; i >= 0; i--)
            {
                if (lines[i] != null && UkPostCode.IsMatch(lines[i].Trim())) return i;
            }
            return -1;
        }
    }
}

using System;
using System.Text;

namespace Garrora.Data
{
    /// <summary>
    /// Small helpers the data classes call on strings, dates and string builders.
    /// </summary>
    public static class DataExtensions
    {
        /// <summary>Appends the value unless it is blank, after the separator unless the builder is
        /// still empty.</summary>
        public static StringBuilder AppendIfNotBlank(this StringBuilder sb, string value, string separator = null)
        {
            if (string.IsNullOrWhiteSpace(value)) return sb;
            if (sb.Length > 0 && separator != null) sb.Append(separator);
            return sb.Append(value);
        }

        /// <summary>The text with each single quote doubled, as it goes inside a quoted SQL literal.</summary>
        public static string SqlEscapeSingleQuotes(this string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>The date and time with its seconds (and fractions) dropped; null stays null.</summary>
        public static DateTime? TrimSeconds(this DateTime? value)
        {
            if (!value.HasValue) return null;
            DateTime v = value.Value;
            return new DateTime(v.Year, v.Month, v.Day, v.Hour, v.Minute, 0, v.Kind);
        }
    }
}

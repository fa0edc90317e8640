using System;

namespace Garrora
{
    /// <summary>
    /// String helpers the imports and the map models call.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// The enum member named by the text (case ignored), or the default when it names none.
        /// </summary>
        public static T ToEnum<T>(this string value, T defaultValue) where T : struct
        {
            T result;
            if (!string.IsNullOrWhiteSpace(value) && Enum.TryParse(value.Trim(), true, out result) && Enum.IsDefined(typeof(T), result))
            {
                return result;
            }
            return defaultValue;
        }

        /// <summary>
        /// The text with each double quote escaped by a backslash, to sit inside a quoted JSON or
        /// script string.
        /// </summary>
        public static string EscapeDoubleQuotes(this string value)
        {
            return value?.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}

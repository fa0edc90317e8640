using System;

namespace WelviMex.Utilities
{
    /// <summary>
    /// Display text of enum members.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// The member's Description attribute text, or its name when it has none.
        /// </summary>
        public static string Description(this Enum value)
        {
            return (string)new Garrora.Utilities.EnumTypeConverter(value.GetType()).ConvertTo(null, null, value, typeof(string));
        }
    }
}

using System;

namespace WelviMex.Helpers
{
    public static class StringExtensions
    {
        /// <summary>
        /// When reading a string we need to de-sanitize it so we can actually use our double quotations "
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string DeSantizeForHTML(this string str)
        {
            // Only &quot; is reversed; other entities stay encoded. A null str throws.
            return str.Replace("&quot;", "\"");
        }
    }
}

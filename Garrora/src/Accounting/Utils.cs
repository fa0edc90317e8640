/*
 * String extension that cuts text to at most maxLength characters.
 */
using System;
namespace Garrora.Accounting
{
	public static class Utils
	{
		public static string LimitChars(this string s, int maxLength)
		{
			if (s == null)
			{
				return null;
			}

			// A negative maxLength makes Substring throw.
			return s.Substring(0, Math.Min(maxLength, s.Length));
		}
	}
}

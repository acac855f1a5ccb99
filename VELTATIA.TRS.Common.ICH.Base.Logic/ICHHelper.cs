/*
 * Helpers that turn a title into a short lowercase slug and replace text in strings that may be
 * empty.
 */
using System;

namespace VELTATIA.TRS.Common.ICH.Base.Logic
{
	internal static class ICHHelper
	{
		public static string FormatTitle(string title, int maxLength, string[] specialCharacter)
		{
			if (string.IsNullOrWhiteSpace(title))
			{
				return string.Empty;
			}
			string tt = title.Trim();

			// Truncation comes before the replacements, so a replacement can make the result
			// longer than maxLength.
			if (tt.Length > maxLength)
			{
				tt = tt.Substring(0, maxLength);
			}

			if (specialCharacter != null)
			{
				for (int i = 0; i < specialCharacter.Length; i++)
				{
					string oneCharacter = specialCharacter[i];
					// Each entry is a from:to pair; entries without a colon are skipped and text
					// after a second colon is ignored.
					string[] chars = oneCharacter.Split(new char[] { ':' });
					if (chars.Length < 2)
						continue;
					tt = System.Text.RegularExpressions.Regex.Replace(tt, System.Text.RegularExpressions.Regex.Escape(chars[0]), chars[1]);
				}
			}

			tt = tt.ToLower();
			// Every character outside a to z and 0 to 9 becomes a dash, so Film Tablet with
			// maxLength 20 becomes film-tablet.
			tt = System.Text.RegularExpressions.Regex.Replace(tt, "[^a-z0-9]", "-");
			return tt;
		}

		public static string ReplaceAll(string source, string oldValue, string newValue)
		{
			if (string.IsNullOrEmpty(source))
			{
				return source;
			}
			return source.Replace(oldValue, newValue);
		}
	}
}

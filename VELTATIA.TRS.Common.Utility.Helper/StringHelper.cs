using System;
using System.Collections;

namespace VELTATIA.TRS.Common.Utility.Helper
{
	/// <summary>
	/// Summary description for StringHelper.
	/// </summary>
	public sealed class StringHelper
	{
		#region Private Constructor
		
		/// <summary>
		/// This constructor will explicitly suppress the default compiler–created constructor and prevent the class from being instantiated.
		/// </summary>
		private StringHelper()
		{
			// Throwing stops reflection from creating an instance; the class holds only static
			// members.
			throw new NotSupportedException();
		}

		#endregion

		#region Public methods
		
		/// <summary>
		/// Gets whether the specified string is null or empty.
		/// </summary>
		/// <param name="value">A string instance.</param>
		/// <param name="ignoreWhiteSpace">Ignore the white space when determining whether the string is null or empty.</param>
		/// <param name="trim">Same as ignoreWhiteSpace (the name the eCTD callers use).</param>
		/// <param name="tryTrim">Same as ignoreWhiteSpace: a non-null value is trimmed first.</param>
		/// <returns>true if the Value parameter is null or empty; otherwise, false.</returns>
		public static bool IsNullOrEmpty(string value, bool ignoreWhiteSpace = false, bool trim = false, bool tryTrim = false)
		{
			if (ignoreWhiteSpace || trim || tryTrim)
			{
				if (value != null)
					value = value.Trim();
			}
			// With ignoreWhiteSpace true, a value of spaces only counts as empty.
			return value == null || value.Length == 0;
		}

		/// <summary>
		/// Checks equality between two strings.
		/// </summary>
		/// <param name="strA">A string number.</param>
		/// <param name="strB">A string number.</param>
		/// <param name="ignoreCase">Ignore case when comparing.</param>
		/// <param name="ignoreNull">Treat a null string parameter ("strA" or "strB") as empty string.</param>
		/// <param name="ignoreWhiteSpace">Ignore the white space when determining whether the string is null or empty.</param>
		/// <param name="ignoreSpaces">Same as ignoreWhiteSpace (the name the eCTD callers use).</param>
		/// <param name="ignoreCasing">Same as ignoreCase (the name the eCTD callers use).</param>
		/// <returns>A boolean value.</returns>
		public static bool Equals(string strA, string strB, bool ignoreCase = false, bool ignoreNull = false, bool ignoreWhiteSpace = false, bool ignoreSpaces = false, bool ignoreCasing = false)
		{
			ignoreCase |= ignoreCasing;
			ignoreWhiteSpace |= ignoreSpaces;
			// Null is replaced before trimming, so with both flags a null and "  " compare equal.
			if (ignoreNull)
			{
				if (strA == null)
					strA = string.Empty;
				if (strB == null)
					strB = string.Empty;
			}

			if (ignoreWhiteSpace)
			{
				if (strA != null)
					strA = strA.Trim();
				if (strB != null)
					strB = strB.Trim();
			}

			// Without ignoreNull, two nulls are equal and a null is less than any string, so null
			// never equals "".
			return string.Compare(strA, strB, ignoreCase) == 0;
		}

		/// <summary>
		/// Checks equality between two string arrays.
		/// </summary>
		/// <param name="namesA">A string array.</param>
		/// <param name="namesB">A string array.</param>
		/// <param name="ignoreCase">Ignore case when comparing.</param>
		/// <param name="ignoreNull">Treat a null string parameter ("strA" or "strB") as empty string.</param>
		/// <param name="ignoreWhiteSpace">Ignore the white space when determining whether the string is null or empty.</param>
		/// <returns>True if two string arrays are equal.</returns>
		public static bool EqualsAny(string[] namesA, string[] namesB, bool ignoreCase = false, bool ignoreNull = false, bool ignoreWhiteSpace = false)
		{
			// Returns true as soon as any pair matches, so it tests for overlap, not element-wise
			// equality; a null array throws.
			foreach(string strA in namesA)
			{
				foreach(string strB in namesB)
				{
					if (Equals(strA, strB, ignoreCase, ignoreNull, ignoreWhiteSpace))
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Determines whether the beginning of this string instance matches the specified string.
		/// </summary>
		/// <param name="source">The current string instance.</param>
		/// <param name="sub">
		/// String to compare to the substring 
		/// at the beginning of the current string.
		/// </param>
		/// <param name="ignoreCase">
		/// Indicates whether the case-insensitive is used to compare. 
		/// If this parameter is true, a case-insensitive comparison is performed.
		/// If this parameter is false, the method acts like the String.StartsWith method.
		/// </param>
		public static bool FastStartsWith(string source, string sub, bool ignoreCase)
		{
			// Either string being empty falls back to the ordinal StartsWith, so an empty sub
			// always matches; a null argument throws.
			if(!ignoreCase || source.Length==0 || sub.Length==0)
				return source.StartsWith(sub);
			else if(String.Compare(source,0,sub,0,sub.Length,ignoreCase)==0)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Determines whether the end of this string instance matches the specified string.
		/// </summary>
		/// <param name="source">The source string parameter.</param>
		/// <param name="sub">The sentinel string parameter.</param>
		/// <param name="ignoreCase">
		/// Indicates whether the case-insensitive is used to compare. 
		/// If this parameter is true, a case-insensitive comparison is performed.
		/// If this parameter is false, the method acts like the String.EndsWith method.
		/// </param>
		public static bool FastEndsWith(string source, string sub, bool ignoreCase)
		{
			if(!ignoreCase || source.Length==0 || sub.Length==0)
				return source.EndsWith(sub);
			else if(String.Compare(source,Math.Max(0, source.Length-sub.Length),sub,0,sub.Length,ignoreCase)==0)
				return true;
			else
				return false;
		}

		/// <summary>
		/// A convenient method to concatenates all the elements of a string array, using the specified separator between each element.
		/// </summary>
		/// <param name="separator">The string to use as a separator.</param>
		/// <param name="ignoreNull">
		/// Indicates whether the null value is ignored. 
		/// If it's true, the parameter "args" will exclude null string.
		/// </param>
		/// <param name="ignoreWhiteSpace">
		/// Indicates whether the white space is ignored. 
		/// If it's true, trim the white space in the beginning and end of each argument in the parameter "args".
		/// </param>
		/// <param name="args">The string array.</param>
		/// <returns>A string before appending specified string and after appending specified string.</returns>
		public static string Join(string separator, bool ignoreNull, bool ignoreWhiteSpace, params string[] args)
		{
			// With neither flag set, nulls are kept and string.Join writes them as empty, e.g.
			// ("-", a, null, b) gives "a--b".
			if (!ignoreNull&&!ignoreWhiteSpace)
				return string.Join(separator, args);

			ArrayList listArgs = new ArrayList();
			foreach(string arg in args)
			{
				string newArg = arg;
				if (ignoreWhiteSpace)
					newArg = (newArg==null)?null:newArg.Trim();

				if (ignoreNull)
				{
					// When both flags are set, whitespace-only arguments are dropped as well as
					// nulls.
					if (IsNullOrEmpty(newArg, ignoreWhiteSpace))
						continue;
				}

				listArgs.Add(newArg);
			}
			return string.Join(separator, (string[])listArgs.ToArray(typeof(string)));
		}

		/// <summary>
		/// Checks if a a pattern can be found in the input string
		/// Note: This method is good at less-size string
		/// </summary>
		/// <param name="source">The source string</param>
		/// <param name="compare">The compare string</param>
		/// <returns>True if matched</returns>
		public static bool StringContain(string source, string compare)
		{
			bool isMatched = false;
			if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(compare))
				return isMatched;

			// The search is ordinal, so it is case- and culture-sensitive.
			isMatched = ((source.IndexOf(compare, StringComparison.Ordinal) == -1) == false);
			return isMatched;
		}

        /// <summary>
        /// Escape special characters in CSV files.
        /// </summary>
        /// <param name="field">Field to escape</param>
        /// <returns>Field with special characters escaped accordingly to CSV format.</returns>
	    public static string EscapeCsvField(string field)
	    {
	        // Null and empty both give "" without quotes; any other value is always quoted.
	        if (string.IsNullOrEmpty(field))
	            return "";

            // Doubling each quote is the CSV escape, e.g. say "hi" becomes "say ""hi""" after
            // wrapping.
            if (field.Contains("\""))
                field = field.Replace("\"", "\"\"");

            field = "\"" + field + "\"";

	        return field;

	    }

        /// <summary>
        /// Checks if a string is a valid base 64 string.
        /// </summary>
        public static bool IsBase64String(string value)
        {
            // Whitespace-only input is rejected, so an empty string never counts as valid here.
            if (string.IsNullOrWhiteSpace(value))
                return false;

            // The pattern allows up to three '=' but a length that is a multiple of 4 and the
            // decode below narrow that to valid padding.
            const string pattern = @"^[a-zA-Z0-9\+/]*={0,3}$";
            if (value.Length % 4 != 0 || !System.Text.RegularExpressions.Regex.IsMatch(value, pattern))  return false;

            try
            {
                // The decode is a final check; its result is discarded.
                var byteArray = Convert.FromBase64String(value);
            }
            catch
            {
                return false;
            }

            return true;
        }


		#endregion
	}
}

/*
 * String helpers: RemoveInvalidXMLCharacters replaces each of five characters with a space when
 * its app setting is on and then cuts the result to maxLength; EqualsIgnoreCase compares strings
 * with the invariant culture, ignoring case.
 */
using System;



namespace VELTATIA.TRS.Common.Utility.Helper.Extensions
{
	public static class StringExtension
	{
		public static string RemoveInvalidXMLCharacters(this string title, int maxLength)
		{
			string returnvalue = title;
			bool removexmlPermission = new ConvertHelper().ToBoolean(System.Configuration.ConfigurationManager.AppSettings["RemoveXML.LessThan"]);
			if (removexmlPermission!=null && removexmlPermission==true)
			{	
				// The first replacement starts from title and the later ones from returnvalue, so
				// the effects add up: with every setting on, "a<b>&'c" becomes "a b   c".
				returnvalue  = title.Replace("<", " ");
			}
			bool removegreaterthanPermission = new ConvertHelper().ToBoolean(System.Configuration.ConfigurationManager.AppSettings["RemoveXML.GreaterThan"]);

			if (removegreaterthanPermission!=null && removegreaterthanPermission==true)
			{
				
				returnvalue = returnvalue.Replace(">", " ");
			}
			bool removeampersandPermission = new ConvertHelper().ToBoolean(System.Configuration.ConfigurationManager.AppSettings["RemoveXML.Ampersand"]);
			if (removeampersandPermission!=null && removeampersandPermission==true)
			{
				
				returnvalue = returnvalue.Replace("&", " ");
			}
			bool removeBackSlashPermission = new ConvertHelper().ToBoolean(System.Configuration.ConfigurationManager.AppSettings["RemoveXML.Backslash"]);
			if (removeBackSlashPermission!=null && removeBackSlashPermission==true)
			{
				
				// The RemoveXML.Backslash setting controls replacing the double quote character.
				returnvalue = returnvalue.Replace("\"", " ");
			}
			bool removeQuotePermission = new ConvertHelper().ToBoolean(System.Configuration.ConfigurationManager.AppSettings["RemoveXML.SingleQuote"]);
			if (removeQuotePermission!=null &&  removeQuotePermission==true)
			{
				
				returnvalue = returnvalue.Replace("'", " ");
			}

			// Each replacement keeps the length, so truncation counts the original characters. A
			// null title throws, and a negative maxLength makes Substring throw.
			if (returnvalue.Length > maxLength)
			{
				returnvalue = returnvalue.Substring(0, maxLength);
			}
			return returnvalue;

		}

		public static bool EqualsIgnoreCase(this string str, string stringCompare)
		{
			// Two nulls compare equal; null and any string do not.
			return string.Equals(str, stringCompare, StringComparison.InvariantCultureIgnoreCase);
		}

	}
}

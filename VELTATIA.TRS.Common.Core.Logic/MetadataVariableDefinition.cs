/*
 * Defines the variable definition whose type is Metadata and whose name is "Metadata". It also
 * parses strings such as "Product[2]Substance[1]Name" into an ordered list of (name, index) pairs.
 * A trailing name with no bracketed index gets the index -1.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using VELTATIA.TRS.Common.Core.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class MetadataVariableDefinition: VariableDefinition
    {
        #region Field(s)

		public string MetadataVarName { get; } = "Metadata";
        public string MetadataIndexRegex { get; } = "\\[\\d+\\]";

		#endregion

		#region Constructor(s)

		public MetadataVariableDefinition(): base()
        {
			_type = VariableDefinitionType.Metadata;
			_varName = MetadataVarName;
			_regex = AlphaNumericWhitespaceUnderscoreHyphen;
        }

		public MetadataVariableDefinition(string regex) : base()
		{
			_type = VariableDefinitionType.Metadata;
			_varName = MetadataVarName;
			_regex = regex;
		}

		#endregion

        /// <summary>
        /// Example: "A[1]B[2]C" gives matches "[1]" and "[2]" and split parts "A", "B", "C", so the
        /// result is (A,1), (B,2), (C,-1). A null input makes Regex throw ArgumentNullException.
        /// </summary>
        public IList<KeyValuePair<string, int>> GetMetadadaOptins(string matchValues)
        {
			IList<KeyValuePair<string, int>> result = new List<KeyValuePair<string, int>>();
			MatchCollection matchCollection = System.Text.RegularExpressions.Regex.Matches(matchValues, MetadataIndexRegex);
			string[] names = System.Text.RegularExpressions.Regex.Split(matchValues, MetadataIndexRegex);

			if (names.Length != matchCollection.Count + 1)
			{
				return null;
			}

			int index = 0;
			foreach (Match m in matchCollection)
			{
				// Backslashes are removed from the key, so an escaped name is stored without its
				// escape characters. A leading bracket such as "[3]X" yields an empty key paired
				// with 3.
				string keyname = names[index].Replace("\\", "");
				string value = m.Value;
				// Strips the enclosing brackets, so "[12]" becomes "12". The regex only matches
				// digits, so the string is never empty here.
				value = value.Substring(1, value.Length - 2);
				try
				{
					result.Add(new KeyValuePair<string, int>(keyname, Convert.ToInt32(value)));
				}
				catch
				{
					// Convert.ToInt32 overflows on digit runs larger than Int32.MaxValue, for
					// example "[99999999999]"; any such entry discards the whole result.
					return null;
				}
				index++;
			}

			// "A[1]" splits into "A" and an empty string, so no -1 entry is added. A trailing part
			// made only of whitespace is skipped the same way.
			if (names[names.Length - 1].Trim() != string.Empty)
				result.Add(new KeyValuePair<string, int>(names[names.Length - 1].Replace("\\", ""), -1));

			return result;
		}
    }
}

/*
 * Splits one delimited line in two ways: name=value pairs go into a StringDictionary and every
 * delimited item goes into a StringCollection. The delimiter is either a culture's list separator
 * or a given character. On each call SetData builds regular expressions from it, clears both
 * results and fills them again, and Count and the indexer read the item list.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Text.RegularExpressions;

namespace VELTATIA.TRS.Common.Utility.Helper
{
	[Serializable]
	public class Csv
	{
		public Csv(CultureInfo cultureInfo)
		{
			if(cultureInfo == null)
			{
				throw new ArgumentNullException("cultureInfo");
			}

			delimiter = cultureInfo.TextInfo.ListSeparator;
		}

		public Csv(char delimiter)
		{
			this.delimiter = delimiter.ToString();
		}

		public int Count
		{
			get 
			{ 
				return items.Count; 
			}
		}

		public string this[int index]
		{
			get
			{
				return items[index];
			}
		}

		public StringDictionary Dictionary
		{
			get
			{
                return this._values;
			}
		}

        /// <summary>
        /// Left out of serialization; SetData fills it.
        /// </summary>
        [NonSerialized]
        private StringDictionary _values = new StringDictionary();

		public int SetData(string data)
		{
            if ((object)data == null) throw new ArgumentNullException("data");

			// Parse rest to dictionary
            this._values.Clear();

			// Example with ",": for "a=1,b=2" the greedy Value backtracks until a delimiter
			// follows, giving a→1 and b→2. StringDictionary.Add throws on a repeated name such as
			// "a=1,a=2".
			var namePattern = string.Format(CultureInfo.InvariantCulture, "(?<Name>[^=,]+)=(?<Value>[^=]*)({0}|$)", delimiter);
			var nameRegex = new Regex(namePattern);
			var nameMatches = nameRegex.Matches(data);
			foreach (Match match in nameMatches)
			{
				var nameCapture = match.Groups["Name"];
				var valueCapture = match.Groups["Value"];
				var value = valueCapture.Value.TrimEnd(delimiter.ToCharArray());
				this._values.Add(nameCapture.Value, value);
			}

			// Parse rest to identifiers
			items.Clear();
            // An item is any run of quoted segments, where \" may appear inside the quotes, or
            // non-delimiter characters. Example: x,"y,z",w gives x, y,z and w.
            var csvPattern = string.Format(CultureInfo.InvariantCulture, "(?<Item>((\"(([\\\\][\"])|[^\"])*\")|[^{0}])*)({0}|$)", delimiter);
			var csvRegex = new Regex(csvPattern);
			var csvMatches = csvRegex.Matches(data);
			foreach (Match match in csvMatches)
			{
				var itemCapture = match.Groups["Item"];
                var value = itemCapture.Value;
                // remove quotes (we could just remove them in the regular expression,
                // but then we could no longer use the regular expression for input validation)
                if (value.Length > 0 && value[0] == '"') value = value.Substring(1);
                if (value.Length > 0 && value[value.Length - 1] == '"') value = value.Substring(0, value.Length - 1);
                // A doubled quote inside the item becomes a single quote.
                value = value.Replace("\"\"", "\"");
                // The loop stops once an item ends at the end of data; otherwise the pattern would
                // also add an empty match there. Empty data still yields one empty item, so Count
                // is 1.
                items.Add(value);
				// Break if last item is found
				if (itemCapture.Index + itemCapture.Length == data.Length) {break;}
			}

			return items.Count;
		}

        /// <summary>
        /// The delimiter
        /// </summary>
        private string delimiter;

        /// <summary>
        /// The items
        /// </summary>
        private StringCollection items = new StringCollection();
	}
}

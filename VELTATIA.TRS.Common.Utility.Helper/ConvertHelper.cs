/*
 * Parses numbers, dates and booleans from strings in a culture-tolerant way, and formats short
 * dates. The numeric parsers try invariant rules (dot decimal) first and then a comma-decimal
 * format with no group separator. Date parsing tries a culture named in appSettings, then the
 * invariant culture, then the current culture. The constructor sets the static comma format and
 * date culture, so all instances share them and each new instance sets them again.
 */
using System;
using System.Configuration;
using System.Globalization;


namespace VELTATIA.TRS.Common.Utility.Helper
{
	public sealed class ConvertHelper
	{
		public ConvertHelper()
		{
			_commaDecimalNumberFormatInfo.NumberDecimalSeparator = ",";
			_commaDecimalNumberFormatInfo.NumberGroupSeparator = string.Empty;
			_dateTimeCulture = System.Globalization.CultureInfo.InvariantCulture;

			// check config
			string name = ConfigurationManager.AppSettings["GARVANEX.ConvertHelper.DateFormat.Culture"];
			// An unknown culture name is ignored, which leaves the invariant culture in place.
			if(!StringHelper.IsNullOrEmpty(name, true))
			{
				try
				{
					_dateTimeCulture = CultureInfo.CreateSpecificCulture(name);
				}
				catch(ArgumentException)
				{
					// ignore
				}
			}
		}

		/// <summary>
		/// Example: "1.5" parses on the first try. "1,5" fails under invariant Float rules, because
		/// thousands separators are not allowed, and then gives 1.5 from the comma format. Text
		/// that fails both parses throws from the second one.
		/// </summary>
		public double ToDouble(string value)
		{
			double result = 0;

			try
			{
				result = Double.Parse(value, NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			}
			catch(System.FormatException)
			{
				result = Double.Parse(value, NumberStyles.Float, _commaDecimalNumberFormatInfo);
			}

			return result;
		}

		public decimal ToDecimal(string value)
		{
			decimal result = 0.0M;

			try
			{
				result = decimal.Parse(value, NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			}
			catch(System.FormatException)
			{
				result = decimal.Parse(value, NumberStyles.Float, _commaDecimalNumberFormatInfo);
			}

			return result;
		}

		public float ToFloat(string value)
		{
			float result = 0;

			try
			{
				result = float.Parse(value, NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
			}
			catch(System.FormatException)
			{
				result = float.Parse(value, NumberStyles.Float, _commaDecimalNumberFormatInfo);
			}

			return result;
		}

		//Converts a string to a DateTime type using the culture
		//configured in the web.config (falls back to the invariant
		//culture, then to the current culture):
		public DateTime ToDateTime(string value)
		{
			// Each FormatException falls through to the next culture, and a failure under the
			// current culture propagates.
			DateTime result = DateTime.MinValue;
			try
			{
				result = DateTime.Parse(value, _dateTimeCulture);
			}
			catch(System.FormatException)
			{
				try
				{
					result = DateTime.Parse(value, CultureInfo.InvariantCulture);
				}
				catch(System.FormatException)
				{
					result = DateTime.Parse(value, CultureInfo.CurrentCulture);
				}
			}

			return result;
		}

		//Converts a string to a DateTime type using the system's
		//culture (falls back to the invariant culture):
		public DateTime ToDateTimeCurrentCulture(string value)
		{
			DateTime dt = DateTime.MinValue;
			// Never throws on bad text: when both parses fail, TryParse leaves dt at
			// DateTime.MinValue.
			if (DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out dt))
			{
				return dt;
			}
			else if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
			{
				return dt;
			}
			else
				return dt;
		}

		public string ToInvariantShortDateString(DateTime value)
		{
			return ToShortDateString(value, CultureInfo.InvariantCulture.DateTimeFormat);
		}

		/// <summary>
		/// ToString(pattern) still takes separators from the current culture, so the "/" in the
		/// invariant pattern becomes the current culture's date separator.
		/// </summary>
		public string ToShortDateString(DateTime value, IFormatProvider provider)
		{
			if (provider != null)
			{
				DateTimeFormatInfo dtfi = provider.GetFormat(typeof(DateTimeFormatInfo)) as DateTimeFormatInfo;
				if (dtfi != null)
				{
					return value.ToString(dtfi.ShortDatePattern);
				}
			}

			return value.ToShortDateString();
		}

		/// <summary>
		/// Returns false only when StringHelper.EqualsAny matches value against "False", "0" or
		/// null. Any other text, such as "no", gives true.
		/// </summary>
		public bool ToBoolean(string value )
		{
			return ! StringHelper.EqualsAny(new[] { value }, new[] { bool.FalseString, "0", null }, true, true, true);
		}

		private static System.Globalization.NumberFormatInfo _commaDecimalNumberFormatInfo = new System.Globalization.NumberFormatInfo();
		private static System.Globalization.CultureInfo _dateTimeCulture = null;
	}
}

using System;






using System.Globalization;



namespace VELTATIA.TRS.Common.Utility.Helper.SAS_Transport_File.SAS_Ultilities

{
	/// <summary>

	/// SASConverter provides all the conversion methods for the some SAS data types.

	/// The primary conversions are from IBM String Hex to double Value, 

	/// short to int, SASNumeric to DateTime.

	/// </summary>

	public class SASConverter

	{

		#region constants and fields

		/// <summary>

		/// Define DateTime epoch date on which the transport date values represent the number of seconds that have elapsed since.

		/// </summary>

		private DateTime _epoch = new DateTime(1960, 1, 1, 0, 0, 0);



		/// <summary>

		/// Define number of second in a minute that will be used to calculate

		/// some seconds related transportation data to its true date time.

		/// </summary>

		private int _secPerMin = 60;



		/// <summary>

		/// Define number of minutes in an hour that will be used to calculate

		/// some seconds related transportation data to its true date time.

		/// </summary>

		private int _minPerHr = 60;



		/// <summary>

		/// Define number of hours in a day that will be used to calculate

		/// some seconds related transportation data to its true date time.

		/// </summary>

		private int _hrPerDay = 24;

		#endregion



		#region properties

		/// <summary>

		/// Get/Set secPerHr.

		/// </summary>

		private int _secPerHr

		{

			get

			{

				return _secPerMin * _minPerHr;

			}

		}



		/// <summary>

		/// Get/set secPerDay.

		/// </summary>

		private int _secPerDay

		{

			get

			{

				return _secPerHr * _hrPerDay;

			}

		}

		#endregion



		#region public methods

		/// <summary>

		/// Convert a segment of a SAS buffer into a short value.

		/// </summary>

		/// <param name="buffer">the input buffer.</param>

		/// <param name="offset">beginning offset of the target segment.</param>

		/// <returns>the converted short value.</returns>

		public short ParseShort(byte[] buffer, int offset)

		{

			// SAS transport integers are big-endian, so the two bytes are swapped before
			// BitConverter reads them in the little-endian order of the host.
			byte[] bshort = new byte[2];

			bshort[0] = buffer[offset + 1];

			bshort[1] = buffer[offset];

			return BitConverter.ToInt16(bshort, 0);

		}



		/// <summary>

		/// Convert a segment of a SAS buffer into an int value.

		/// </summary>

		/// <param name="buffer">The input buffer.</param>

		/// <param name="offset">Beginning offset of the target segment.</param>

		/// <returns>The converted int value.</returns>

		public int ParseInt(byte[] buffer, int offset)

		{

			// Bytes are copied in reverse, so a big-endian value 00 00 01 02 becomes 02 01 00 00
			// and reads as 258.
			byte[] bint = new byte[4];

			for (int i = 0; i < 4; i++)

				bint[i] = buffer[offset + (3 - i)];

			return BitConverter.ToInt32(bint, 0);

		}





		/// <summary>

		/// Convert a SASNumeric to a DateTime value.

		/// </summary>

		/// <param name="sn">the SASNumeric to be converted.</param>

		/// <returns>the converted DateTime value.</returns>

		public DateTime ToDateTime(SASNumeric sn)

		{

			// scan for the number of days and convert it to DateTime

			int days = (int)((long)sn.Value / _secPerDay);

			// The Julian calendar is used to add the whole days to the 1960-01-01 epoch.
			JulianCalendar jc = new JulianCalendar();

			DateTime dt = jc.AddDays(_epoch, days);

			// extract the hours, minutes, and seconds and create a TimeSpan with them

			int leftover = (int)((long)sn.Value % _secPerDay);



			// Example: 3725 seconds past midnight gives 1 hour, then 125 left, then 2 minutes and
			// 5 seconds.
			int hours = (leftover / _secPerHr) % _hrPerDay;

			leftover -= (hours * _secPerHr);



			int minutes = leftover / _secPerMin;

			leftover %= _secPerMin;



			int seconds = leftover;



			// add the TimeSpan value to the DateTime object

			dt = dt.AddHours(hours);

			dt = dt.AddMinutes(minutes);

			dt = dt.AddSeconds(seconds);

			return dt;

		}



		/// <summary>

		/// Parse a formatted SAS Date string to its DateTime type value.

		/// The SAS Date string format should be e.g. 18JUN06:00:00:00.

		/// </summary>

		/// <param name="sasdate">the target string to be parsed.</param>

		/// <returns>the DateTime value parsed.</returns>

		public DateTime ParseSASDate(string sasdate)

		{

			// Anything shorter than the 16 characters of "18JUN06:00:00:00" yields
			// DateTime.MinValue instead of throwing.
			if (sasdate == null || sasdate.Length < 16)

				return DateTime.MinValue;



			string sday = sasdate.Substring(0, 2);

			string smon = sasdate.Substring(2, 3);

			string syr = sasdate.Substring(5, 2);



			string shr = sasdate.Substring(8, 2);

			string smin = sasdate.Substring(11, 2);

			string ssec = sasdate.Substring(14, 2);



			int day = Convert.ToInt32(sday);

			// An unknown month abbreviation leaves mon at 0, and the DateTime constructor then
			// throws.
			int mon = 0;



			if (smon.ToUpper().CompareTo("JAN") == 0)

				mon = 1;

			else if (smon.ToUpper().CompareTo("FEB") == 0)

				mon = 2;

			else if (smon.ToUpper().CompareTo("MAR") == 0)

				mon = 3;

			else if (smon.ToUpper().CompareTo("APR") == 0)

				mon = 4;

			else if (smon.ToUpper().CompareTo("MAY") == 0)

				mon = 5;

			else if (smon.ToUpper().CompareTo("JUN") == 0)

				mon = 6;

			else if (smon.ToUpper().CompareTo("JUL") == 0)

				mon = 7;

			else if (smon.ToUpper().CompareTo("AUG") == 0)

				mon = 8;

			else if (smon.ToUpper().CompareTo("SEP") == 0)

				mon = 9;

			else if (smon.ToUpper().CompareTo("OCT") == 0)

				mon = 10;

			else if (smon.ToUpper().CompareTo("NOV") == 0)

				mon = 11;

			else if (smon.ToUpper().CompareTo("DEC") == 0)

				mon = 12;



			int year = Convert.ToInt32(syr);

			// Two-digit years pivot at 80: "79" becomes 2079 and "80" becomes 1980.
			int yr = (year >= 80) ? year + 1900 : year + 2000;

			int hr = Convert.ToInt32(shr);

			int min = Convert.ToInt32(smin);

			int sec = Convert.ToInt32(ssec);

			return new DateTime(yr, mon, day, hr, min, sec);

		}
		#endregion



		#region non-public methods

		/// <summary>

		/// Handles special 8-byte missing value, and returns the missing value if it is.

		/// </summary>

		/// <param name="testit">buffer to be tested.</param>

		/// <returns>if the buffer is a missing value, return the missing type string, 

		/// otherwise return null.</returns>

		private string XPTIsMissing(byte[] testit)

		{

			// A missing value has a non-zero first byte and seven zero bytes. '.', '_' and 'A' to
			// 'Z' each map to their own letter, and any other first byte counts as not missing.
			string missing = null;



			// check for special missing values

			if (testit[0] != 0x00

				&& testit[1] == 0x00

				&& testit[2] == 0x00

				&& testit[3] == 0x00

				&& testit[4] == 0x00

				&& testit[5] == 0x00

				&& testit[6] == 0x00

				&& testit[7] == 0x00)

			{

				if (testit[0] == 0x2E)

					missing = ".";

				else if (testit[0] == 0x5f)

					missing = "_";

				else if (testit[0] >= 0x41 && testit[0] <= 0x5a)

					missing = "" + (char)testit[0];

			}



			return missing;

		}





		/// <summary>

		/// Convert a XPT double value byte array into a double value.

		/// This 8-byte double value is in the IBM, mainframe floating 

		/// point representation as shown below, where the 56-bit mantissa

		/// has an assumed binary decimal point to the left of the high

		/// order fraction bit, and the 7-bit exponent is the excess 64,

		/// base 16 exponent.

		/// 

		/// 1 bit sign (indicates a negative number), which is 

		/// the first bit in the 8 bytes, so it is masked as 0x80 

		/// in the first byte.

		/// 7 bit characteristic 

		/// 56 bit mantissa

		/// -------------------------------

		/// | 1 | 7 | 56                    |

		/// -------------------------------

		/// The formula for converting into a IEEE double value is:

		/// value = (-1)^S * (b / 16^n) * 16^(c-64)

		/// where S = the high order sign bit (0 or 1)

		/// b = the high order 7 bits of the high order 

		///     4-byte section

		/// n = the remaining 6 bytes as a 48 bit integer

		/// c = the characteristic, found in the 

		///     low order 7 bits 

		///     of the final 4-byte section

		/// </summary>

		/// <param name="from">an array of 8-byte double value.</param>

		/// <param name="offset">the target beginning offset in the array.</param>

		/// <returns>the SASNumeric converted from the target 8-byte double.</returns>

		public SASNumeric XPTConvert(byte[] from, int offset)

		{

			SASNumeric sn = new SASNumeric();



			// The missing test reads the 8 bytes that start at the offset.
			byte[] field = new byte[8];

			Buffer.BlockCopy(from, offset, field, 0, field.Length);

			string missing = XPTIsMissing(field);

			if (missing != null)

			{

				sn.Missing = missing;

				return sn;

			}



			// Get the 8 bytes

			// tempdata: the 8 bytes XPT data

			// return this double value.

			byte[] tempdata = new byte[8];

			// Buffer.BlockCopy throws if fewer than 8 bytes follow the offset.
			Buffer.BlockCopy(from, offset, tempdata, 0, tempdata.Length);



			// Convert the 8 bytes into uint values in order to perform Bit Operations

			// because bits operation can't be applied to byte values

			uint byte1 = tempdata[0];

			uint byte2 = tempdata[1];

			uint byte3 = tempdata[2];

			uint byte4 = tempdata[3];

			uint byte5 = tempdata[4];

			uint byte6 = tempdata[5];

			uint byte7 = tempdata[6];

			uint byte8 = tempdata[7];



			// Combine the bytes into 32 bit blocks

			// l1: the leftmost (high order) 32 bits

			// l2: the rightmost (low order) 32 bits

			uint l1 = (byte1 << 24);

			uint l2 = (byte2 << 16);

			uint l3 = (byte3 << 8);



			uint l5 = (byte5 << 24);

			uint l6 = (byte6 << 16);

			uint l7 = (byte7 << 8);



			// h1 is the sign, exponent and first 3 mantissa bytes. h2 is the last 4 mantissa
			// bytes, both read big-endian.
			uint h1 = l1 + l2 + l3 + byte4;

			uint h2 = l5 + l6 + l7 + byte8;



			// mantissa: the 7 bytes mantissa (7 bytes == 56 bits)

			// The first 4 bytes create a new unit32

			// by masking the first byte (low 7 bits is 0 - the high 7 bits),

			// the second byte (8 bits), and the third byte (8 bits).

			uint tempH1 = h1 & 0x00ffffff;

			// Testing only the mantissa makes any value with a zero fraction return 0.0, whatever
			// its sign and exponent.
			uint tempH2 = h2;



			// Check whether the 7 bytes are all zeros. If they are all zero bytes,

			// then this is 0.0 value and return it.

			if (tempH1 == 0x00000000

				&& tempH2 == 0x00000000)

			{

				sn.Value = 0.0;

				return sn;

			}



			// The first 4 bytes of the XPT IBM mainframe floating point value.

			// It contains only 1 sign bit for the whole 8 bytes mainframe floating point value

			// and the famous 7-bit exponent.

			// All other 7 bytes are the mantissa hexadecimal digits.

			uint h3 = h1;



			// Calculate the number of shifts to find the first hex digit on the left

			// For example, mantissa hex digits is 00000008. Then we need to shift it 3 bits

			// The shift count is worse case, 3-bit, 

			// where for example the hex 8 is 1000.

			ushort shift = (ushort)(((h3 & 0x00800000) > 0) ? 3 :

						  ((h3 & 0x00400000) > 0) ? 2 :

						  ((h3 & 0x00200000) > 0) ? 1 : 0);



			// Perform left shift on mantissa (7 bytes) and

			// assemble into two 32-bit blocks, d1 and d2

			if (shift > 0)

			{

				// d1: the left half 32 bits mantissa

				tempH1 >>= shift;

				// d2: the right half 32 bits mantissa

				tempH2 = ((tempH2 >> shift)

					+ ((h3 & 0x00000007)

					<< (ushort)(29 + (3 - shift))));

			}



			// Adjust the original byte1 value (excluding the high order 

			// sign bit) to be the exponent bits of the IEEE, by masking it

			// off the mantissa (low 20 bits),

			// more sign bit, and then incorporate in the adjusted

			// exponent and the sign bit.

			//

			uint adj = (uint)(((tempdata[0] & 0x7f) - 65) << 2) + (uint)(shift + 1023);

			// The IEEE exponent occupies bits 20 to 30 of the high word, and the sign stays at bit
			// 31.
			tempH1 = ((tempH1 & 0xffefffff)

				| (adj << 20) | (h3 & 0x80000000));



			// Convert the bits into byte value and 

			// then convert it into an IEEE double: this is

			// our final result

			byte[] bytes = new byte[8];



			// The bytes are written in reverse so BitConverter reads them as a little-endian
			// double.
			byte part1 = (byte)((tempH1 & 0xff000000) >> 24);

			bytes[7] = part1;



			byte part2 = (byte)((tempH1 & 0x00ff0000) >> 16);

			bytes[6] = part2;



			byte part3 = (byte)((tempH1 & 0x0000ff00) >> 8);

			bytes[5] = part3;



			byte part4 = (byte)(tempH1 & 0x000000ff);

			bytes[4] = part4;



			byte part5 = (byte)((tempH2 & 0xff000000) >> 24);

			bytes[3] = part5;



			byte part6 = (byte)((tempH2 & 0x00ff0000) >> 16);

			bytes[2] = part6;



			byte part7 = (byte)((tempH2 & 0x0000ff00) >> 8);

			bytes[1] = part7;



			byte part8 = (byte)(tempH2 & 0x000000ff);

			bytes[0] = part8;



			sn.Value = BitConverter.ToDouble(bytes, 0);

			return sn;

		}

		#endregion

	}

}

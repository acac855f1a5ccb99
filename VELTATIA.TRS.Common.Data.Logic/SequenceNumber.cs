/*
 * Wraps a sequence number kept as text, which is valid only when it is exactly four digits. It
 * converts the text to an int for comparison and equality. FromHRef pulls such a number out of a
 * path ending in "/nnnn/index.xml".
 */
using System.Text.RegularExpressions;

using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.Data.Logic
{
	public class SequenceNumber : ISequenceNumber
	{
		#region Member Variables

		private readonly string _number = null;

		#endregion


		#region Public Accessors

		/// <summary>
		/// Is it a valid Sequence Number ?
		/// </summary>
		public virtual bool IsValid
		{
			get
			{
				// "0042" is valid; "42", "00042" and "" are not.
				if(_number == null || _number.Length == 0) return false;
				else return Regex.IsMatch(_number, "^[0-9]{4}$");
			}
		}

		#endregion


		#region Constructors

		/// <summary>
		/// The default "0" is not four digits, so a default instance is never valid.
		/// </summary>
		public SequenceNumber() : this("0")
		{}

		public SequenceNumber(string number)
		{
			_number = number;
		}

		#endregion

		public virtual int ToInt32()
		{
			int retVal = 0;
			// Text that does not parse, including null, leaves 0 as the result.
			int.TryParse(_number, out retVal);

			return retVal;
		}

		public override string ToString()
		{
			return _number;
		}

		#region Public Methods

		public bool Equals(ISequenceNumber sequence1, ISequenceNumber sequence2)
		{
			// Identical references, or two nulls, are equal. Otherwise both must be valid and have
			// the same numeric value: two separate "0012" instances are equal, but "0012" and "12"
			// are not, because "12" is invalid.
			if (object.Equals(sequence1, sequence2)) return true;
			else if (sequence1 == null || !sequence1.IsValid) return false;
			else if (sequence2 == null || !sequence2.IsValid) return false;
			else return sequence1.ToInt32() == sequence2.ToInt32();
		}

		#endregion


		public static bool operator >(SequenceNumber x, SequenceNumber y)
		{
			// Compares numeric values without checking validity, so "0100" > "0099" is true.
			return x.ToInt32() > y.ToInt32();
		}

		public static bool operator <(SequenceNumber x, SequenceNumber y)
		{
			return x.ToInt32() < y.ToInt32();
		}

		public ISequenceNumber FromHRef(string href)
		{
			if(StringHelper.IsNullOrEmpty(href, true)) return null;
			//For now assume this is a URL with /nnnn/index.xml - we can change this later if URLs change
			Match m = Regex.Match(href, @"/(?<Sequence>[0-9]{4})/index.xml");
			// For example, "/docs/0003/index.xml" gives a SequenceNumber holding "0003".
			if (m.Success)
			{
				Group g = m.Groups["Sequence"];
				if(g.Success) return new SequenceNumber(g.Value);
			}
			return null;
		}
	}
}

using System;

using System.Data.SqlTypes;






namespace VELTATIA.TRS.Common.Utility.Helper.SAS_Transport_File.SAS_Ultilities

{
	/// <summary>

	/// SASNumeric enmulates the number in SAS core.

	/// Provide some methods for some Sas type conversion.

	/// </summary>

	public class SASNumeric

	{

		#region constants and fields

		/// <summary>

		/// Declare a private variable for the value of SASNumeric.

		/// </summary>

		private double _value;



		/// <summary>

		/// Declare a private variable to imply that this object is a missing value.

		/// If this object is not a missing value, this should be set to null.

		/// </summary>

		private string _missing;



		/// <summary>

		/// SASConverter.

		/// </summary>

		private SASConverter _sasConverter

		{

			get

			{

				// A new converter is built on every access. The converter holds only constant
				// fields.
				return new SASConverter();

			}

		}

		#endregion



		#region properties

		/// <summary>

		/// Get/Set the missing property.

		/// </summary>

		public string Missing

		{

			get

			{

				return _missing;

			}

			set

			{

				_missing = value;

			}

		}



		/// <summary>

		/// Get/Set the Value property.

		/// </summary>

		public double Value

		{

			get

			{

				return _value;

			}

			set

			{

				_value = value;

				// Setting a value always clears the missing marker. Set Missing after Value, never
				// before.
				_missing = null;

			}

		}

		#endregion



		#region Operator overloading

		/// <summary>

		/// Operator overloading for = to convert a SASNumeric to double

		/// variable.

		/// </summary>

		/// <param name="m">a SASNumeric object.</param>

		/// <returns>return the m._value</returns>

		public static implicit operator double(SASNumeric m)

		{

			// The missing marker is dropped, so a missing value converts to its stored number, 0.0
			// by default.
			return m._value;

		}



		/// <summary>

		/// Operator overloading to convert a SASNumeric to SqlDouble.

		/// </summary>

		/// <param name="sc">the target SASNumeric.</param>

		/// <returns>the converted SqlDouble.</returns>

		public static implicit operator SqlDouble(SASNumeric sc)

		{

			return new SqlDouble(sc.Value);

		}

		#endregion



		#region constructors

		/// <summary>

		/// Default constructor.

		/// </summary>

		public SASNumeric()

		{

			this._value = 0.0;

			// A new instance starts as the "." missing value until Value is set.
			this._missing = ".";

		}

		#endregion



		#region methods

		/// <summary>

		/// Return a numeric string value.

		/// </summary>

		/// <returns>a numeric string value.</returns>

		public override string ToString()

		{

			return Convert.ToString(_value);

		}



		/// <summary>

		/// Compare to the current object.

		/// </summary>

		/// <param name="obj">The object to be compared.</param>

		/// <returns>the compared value.</returns>

		public int CompareTo(Object obj)

		{

			// The missing state is ignored, so a missing value compares by its stored number.
			return this.Compare(this, obj);

		}



		#region IConvertidble methods

		/// <summary>

		/// Get type code of SASNumeric.

		/// </summary>

		/// <returns>TypeCode.Object</returns>

		public TypeCode GetTypeCode()

		{

			return TypeCode.Object;

		}



		/// <summary>

		/// ToBoolean is not supported.

		/// </summary>

		/// <param name="provider">an IFormatProvider object.</param>

		/// <returns>a bool value.</returns>

		public bool ToBoolean(IFormatProvider provider)

		{

			throw new Exception("The method or operation is not implemented.");

		}



		/// <summary>

		/// ToByte is not supported.

		/// </summary>

		/// <param name="provider">an IFormatProvider object.</param>

		/// <returns>a byte value.</returns>

		public byte ToByte(IFormatProvider provider)

		{

			throw new Exception("The method or operation is not implemented.");

		}



		/// <summary>

		/// ToChar is not supported.

		/// </summary>

		/// <param name="provider">an IFormatProvider object.</param>

		/// <returns>a char value.</returns>

		public char ToChar(IFormatProvider provider)

		{

			throw new Exception("The method or operation is not implemented.");

		}



		/// <summary>

		/// Convert the current SASNumeric into its DateTime value.

		/// </summary>

		/// <param name="provider">an IFormatProvider object.</param>

		/// <returns>the target DateTime value.</returns>

		public DateTime ToDateTime(IFormatProvider provider)

		{

			// The value is read as seconds since 1960-01-01 and the provider is ignored.
			return this._sasConverter.ToDateTime(this);

		}



		/// <summary>

		/// Convert the current SASNumeric into its Decimal value.

		/// </summary>

		/// <param name="provider">an IFormatProvider object.</param>

		/// <returns>the target decimal value.</returns>

		public decimal ToDecimal(IFormatProvider provider)

		{

			// The cast throws OverflowException for NaN, infinity or magnitudes beyond the decimal
			// range.
			return (decimal)Value;

		}



		/// <summary>

		/// Convert the current SASNumeric into its double value.

		/// </summary>

		/// <param name="provider">an IFormatProvider object.</param>

		/// <returns>the target double value.</returns>

		public double ToDouble(IFormatProvider provider)

		{

			return Value;

		}



		/// <summary>

		/// ToInt16 is not supported.

		/// </summary>

		/// <param name="provider">an IFormatProvider object.</param>

		/// <returns>a short value.</returns>

		public short ToInt16(IFormatProvider provider)

		{

			throw new Exception("The method or operation is not implemented.");

		}



		/// <summary>

		/// Convert the current SASNumeric into its int value.

		/// </summary>

		/// <param name="provider">an IFormatProvider object.</param>

		/// <returns>the target int value.</returns>

		public int ToInt32(IFormatProvider provider)

		{

			// The cast truncates toward zero, so 2.9 becomes 2.
			return (int)Value;

		}



		/// <summary>

		/// ToInt64 is not supported.

		/// </summary>

		/// <param name="provider">an IFormatProvider object.</param>

		/// <returns>a long value.</returns>

		public long ToInt64(IFormatProvider provider)

		{

			throw new Exception("The method or operation is not implemented.");

		}



		/// <summary>

		/// ToSByte is not supported.

		/// </summary>

		/// <param name="provider">an IFormatProvider object.</param>

		/// <returns>an sbyte value.</returns>

		public sbyte ToSByte(IFormatProvider provider)

		{

			throw new Exception("The method or operation is not implemented.");

		}



		/// <summary>

		/// ToSingle is not supported.

		/// </summary>

		/// <param name="provider">an IFormatProvider object.</param>

		/// <returns>a float value.</returns>

		public float ToSingle(IFormatProvider provider)

		{

			throw new Exception("The method or operation is not implemented.");

		}



		/// <summary>

		/// Covert the current double to string using its inner conversion.

		/// </summary>

		/// <param name="provider">an IFormatProvider object.</param>

		/// <returns>target string.</returns>

		public string ToString(IFormatProvider provider)

		{

			return this.ToString();

		}



		/// <summary>

		/// ToType is not supported.

		/// </summary>

		/// <param name="conversionType">

		/// the target type that the SASNumeric will be converted to.

		/// </param>

		/// <param name="provider">an IFormatProvider object.</param>

		/// <returns>the converted object.</returns>

		public object ToType(Type conversionType, IFormatProvider provider)

		{

			throw new Exception("The method or operation is not implemented.");

		}



		/// <summary>

		/// ToUInt16 is not supported.

		/// </summary>

		/// <param name="provider">

		/// an IFormatProvider object</param>

		/// <returns>a ushort value</returns>

		public ushort ToUInt16(IFormatProvider provider)

		{

			throw new Exception("The method or operation is not implemented.");

		}



		/// <summary>

		/// ToUInt32 not supported.

		/// </summary>

		/// <param name="provider">an IFormatProvider object.</param>

		/// <returns>a uint value.</returns>

		public uint ToUInt32(IFormatProvider provider)

		{

			throw new Exception("The method or operation is not implemented.");

		}



		/// <summary>

		/// ToUInt64 is not supported.

		/// </summary>

		/// <param name="provider">an IFormatProvider object.</param>

		/// <returns>a ulong value.</returns>

		public ulong ToUInt64(IFormatProvider provider)

		{

			throw new Exception("The method or operation is not implemented.");

		}

		#endregion



		#region IComparere methods

		/// <summary>

		/// Compare x SASNumeric to y SASNumeric.

		/// </summary>

		/// <param name="x">a SASNumeric.</param>

		/// <param name="y">another SASNumeric.</param>

		/// <returns>compare result.</returns>

		public int Compare(Object x, Object y)

		{

			// Nulls and non-SASNumeric arguments throw instead of being ordered.
			if (x == null)

				throw new ArgumentNullException("x");



			if (y == null)

				throw new ArgumentNullException("y");



			SASNumeric sx = x as SASNumeric;

			SASNumeric sy = y as SASNumeric;



			if (sx == null)

				throw new ArgumentException("Not SASNumeric", "x");



			if (sy == null)

				throw new ArgumentException("Not SASNumeric", "y");



			if (sx.Value > sy.Value)

				return 1;

			else if (sx.Value < sy.Value)

				return -1;

			else if (sx.Value == sy.Value)

				return 0;



			// Reached only when a value is NaN, so NaN compares equal to everything.
			return 0;

		}
		#endregion

		#endregion

	}

}

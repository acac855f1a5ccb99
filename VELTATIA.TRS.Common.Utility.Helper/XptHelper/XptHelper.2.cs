using System;


using System.Runtime.InteropServices;



namespace VELTATIA.TRS.Common.Utility.Helper.XptHelper

{
	/// <summary>

	/// enum used to indicate a changed formatted/informat value

	/// </summary>

	enum FormatType

	{

		/// <summary>

		/// a regular format

		/// </summary>

		Format = 0,

		/// <summary>

		/// an informat

		/// </summary>

		Informat = 1

	}



	/// <summary>
	/// Char is explicitly 0, and the other members follow in order.
	/// </summary>
	enum ContentType

	{

		Char = 0,

		Date,

		DateTime

	}



	/// <summary>

	/// type of XPT file member

	/// </summary>

	public enum XptMemberType

	{

		/// <summary>

		/// data member

		/// </summary>

		Data,

		/// <summary>

		/// we don't know or haven't analyzed what this type

		/// of member is

		/// </summary>

		Unknown

	}



	/// <summary>

	/// used to convert floats in a XPT file to IEEE format

	/// </summary>

	public enum MethodNumber

	{ 

		/// <summary>

		/// use multiplication to convert

		/// </summary>

		ByMultiple, 

		/// <summary>

		/// use natural log to convert

		/// </summary>

		ByLog 

	}



	/// <summary>

	/// the floating point format used by the host machine/OS that generated the

	/// XPT file, only Ibm and IEEE currently supported

	/// </summary>

	public enum FloatType

	{ 

		/// <summary>

		/// simple precision IEEE float

		/// </summary>

		IeeeSingleFloat, 

		/// <summary>

		/// double precision IEEE float

		/// </summary>

		IeeeDoubleFloat, 

		/// <summary>

		/// simple precision IBM float

		/// </summary>

		IbmSingleFloat, 

		/// <summary>

		/// double precision IBM float

		/// </summary>

		IbmDoubleFloat, 

		/// <summary>

		/// VAX float, not supported

		/// </summary>

		VaxSingleFloat, 

	}

	/// <summary>

	/// on what platform was the XPT generated: IBM, VAX, Alpha

	/// </summary>

	public enum Platform

	{ 

		/// <summary>
		/// Declaration order gives IbmFloat the value 0, which makes it the default.
		/// </summary>
		IbmFloat, 

		IeeeFloat, 

		VaxFloat 

	}



	public enum Endian

	{ 

		/// <summary>
		/// Values start at 1, so default(Endian) is 0 and matches no member.
		/// </summary>
		BigEndian = 1, 

		LittleEndian = 2 

	}



	/// <summary>

	/// XPT variables are either strings or numbers

	/// </summary>

	public enum XptVariableType

	{

		/// <summary>
		/// These codes follow the transport type codes: 1 numeric, 2 character.
		/// </summary>
		Numeric=1,

		Character=2

	}



	/// <summary>

	/// we have a byte array but need to access bytes as an unsigned 

	/// int for certain calculations

	/// </summary>

	[StructLayout(LayoutKind.Explicit)]

	public struct Ieee4Bytes

	{

		/// <summary>

		/// access as byte

		/// </summary>

		[FieldOffset(8)]

		public byte[] b;



		/// <summary>

		/// access as an unsigned int, we'll need this

		/// for using bitwise ops

		/// </summary>

		[FieldOffset(0)]

		public uint l;



		/// <summary>

		/// access as a float

		/// </summary>

		[FieldOffset(0)]

		public float f;

	};



	/// <summary>

	/// we have a byte array but need to access bytes as

	/// an unsigned long for certain calculations

	/// </summary>

	[StructLayout(LayoutKind.Explicit)]

	public struct Ieee8Bytes

	{

		/// <summary>

		/// access as byte

		/// </summary>

		[FieldOffset(8)]

		public byte[] b;



		/// <summary>

		/// access as an unsigned long, we'll need this

		/// for using bitwise ops

		/// </summary>

		[FieldOffset(0)]

		public ulong l;



		/// <summary>

		/// access as a float

		/// </summary>

		[FieldOffset(0)]

		public double f;



	};



}

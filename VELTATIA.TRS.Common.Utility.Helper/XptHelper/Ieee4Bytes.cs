using System.Runtime.InteropServices;

namespace VELTATIA.TRS.Common.Utility.Helper.XptHelper
{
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
}

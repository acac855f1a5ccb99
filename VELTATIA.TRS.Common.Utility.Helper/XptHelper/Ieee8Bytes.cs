using System.Runtime.InteropServices;

namespace VELTATIA.TRS.Common.Utility.Helper.XptHelper
{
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

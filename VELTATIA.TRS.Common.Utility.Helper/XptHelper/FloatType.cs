namespace VELTATIA.TRS.Common.Utility.Helper.XptHelper
{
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
}

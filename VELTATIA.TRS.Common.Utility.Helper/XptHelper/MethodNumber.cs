namespace VELTATIA.TRS.Common.Utility.Helper.XptHelper
{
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
}

namespace VELTATIA.TRS.Common.Utility.Helper.XptHelper
{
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
}

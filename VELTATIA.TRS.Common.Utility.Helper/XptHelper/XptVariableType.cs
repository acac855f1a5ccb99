namespace VELTATIA.TRS.Common.Utility.Helper.XptHelper
{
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
}

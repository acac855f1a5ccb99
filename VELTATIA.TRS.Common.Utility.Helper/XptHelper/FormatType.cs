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
}

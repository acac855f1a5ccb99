namespace VELTATIA.TRS.Common.Utility.Helper.XptHelper
{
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
}

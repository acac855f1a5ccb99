namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums
{
	public enum OfficeType
	{
		/// <summary>
		/// Unknown is returned for release names that are not supported and when no release is installed.
		/// </summary>
		None,
		Unknown,
		Office2010,
		Office2013,
		Office2016
	}
}

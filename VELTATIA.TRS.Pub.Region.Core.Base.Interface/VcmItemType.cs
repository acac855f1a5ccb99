namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
	/// <summary>
	/// Kind of VCM item a leaf relation points at; stored as the relation's type (the values of
	/// the link and bookmark types of the audit trail tables).
	/// </summary>
	public enum VcmItemType
	{
		LINK = 1,
		BOOKMARK = 2
	}
}

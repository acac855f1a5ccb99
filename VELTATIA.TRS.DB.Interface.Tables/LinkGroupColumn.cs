/*
 * Upper-case key and name column strings for link groups.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class LinkGroupColumn
	{
		public const string LinkGroupKey = "LINKGROUP_KEY";
		public const string LinkGroupName = "LINKGROUP_NAME";
	}
}

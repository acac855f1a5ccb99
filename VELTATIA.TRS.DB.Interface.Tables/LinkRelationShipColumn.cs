/*
 * Join columns pairing a link group key with a hyperlink key.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class LinkRelationShipColumn
	{
		public const string LinkGroupKey = "LINKGROUP_KEY";
		public const string HeyperLinkKey = "HYPERLINK_KEY";

    }
}

/*
 * Groups the string names of command services as constants, so callers can refer to them without
 * repeating literals.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Attributes
{
	public class NeeSCommandConstants
	{
		public const string CheckProductPermissionCommandService = "CheckProductPermissionCommandService";

		public const string CheckPublicationAccessPrivilegeCommandService = "CheckPublicationAccessPrivilegeCommandService";

		public const string CheckPublicationAdminPrivilegeCommandService = "CheckPublicationAdminPrivilegeCommandService";

		/// <summary>
		/// The value says MasterPageManager, not MasterPageTemplate, so match on the string value.
		/// </summary>
		public const string MasterPageTemplateCommandService = "MasterPageManagerCommandService";
	}
}

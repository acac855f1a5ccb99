/*
 * String keys that name admin command services. Several of them equal the Name property of command
 * classes shown here, such as UsersGroupsCommand, UsersAndGroupsAccessCommand,
 * SecuritySettingsCommand, TableArchiveCommandService and HealthMonitorManagementCommandService.
 * Changing either a constant or a Name breaks that equality.
 */
namespace VELTATIA.TRS.API.Admin.Plugin.Attributes
{
    public class AdminCommandConstants
    {
        public const string CheckProductPermissionCommandService = "CheckProductPermissionCommandService";
        public const string UsersGroupsCommandService = "UsersGroupsCommandService";
        public const string AddModifyUserGroupCommandService = "AddModifyUserGroupCommandService";
        public const string DeleteUserGroupCommandService = "DeleteUserGroupCommandService";
        public const string UsersAndGroupsAccessCommandService = "UsersAndGroupsAccessCommandService";
        public const string SecuritySettingsCommandService = "SecuritySettingsCommandService";
        public const string ClusterManagementCommandService = "ClusterManagementCommandService";
        public const string TableArchiveCommandService = "TableArchiveCommandService";
        public const string HealthMonitorManagementCommandService = "HealthMonitorManagementCommandService";
    }
}

using Unity;
using VELTATIA.TRS.API.Admin.Plugin.Business;

namespace VELTATIA.TRS.API.Admin.Plugin
{
    public partial class AdminPluginPackage
    {
        /// <summary>
        /// Creates registration object for plugin package
        /// </summary>
        partial void RegisterObjects(IUnityContainer container)
        {
            container.RegisterType<AdminDomains>()
                     .RegisterType<AdminImportGroupsBusiness>()
                     .RegisterType<AdminImportUsersBusiness>()
                     .RegisterType<AdminProfile>()
                     .RegisterType<AdminReports>()
                     .RegisterType<AdminSsoProfile>()
                     .RegisterType<AttributeMappingBusiness>()
                     .RegisterType<BlockedIPBusiness>()
                     .RegisterType<ClusterAgentServer>()
                     .RegisterType<CommentManagement>()
                     .RegisterType<DmsCredential>()
                     .RegisterType<DmsManagement>()
                     .RegisterType<EctdAccessLogic>()
                     .RegisterType<ExportUsersGroups>()
                     .RegisterType<FolderManagement>()
                     .RegisterType<FormattedAttribute>()
                     .RegisterType<GeneralSettingsBusiness>()
                     .RegisterType<HealthMonitorBusiness>()
                     .RegisterType<History>()
                     .RegisterType<MetadataManagement>()
                     .RegisterType<PasswordSettings>()
                     .RegisterType<PublisherAccessLogic>()
                     .RegisterType<StatusManagement>()
                     .RegisterType<SubmissionStatus>()
                     .RegisterType<TableArchiveLogic>()
                     .RegisterType<UsersAndGroups>()
                     .RegisterType<UsersAndGroupsPrivileges>();
        }
    }
}

using System.Composition.Convention;
using System.Composition.Hosting;
using System.Reflection;
using log4net;
using Microsoft.Extensions.Configuration;
using Unity;
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.API.Admin.Plugin.Business.Commands;
using VELTATIA.TRS.API.Package;

namespace VELTATIA.TRS.API.Admin.Plugin
{
    /// <summary>
    /// Wires the administration business types and the administration menu commands into the
    /// plugin's Unity container at startup. With no lifetime manager, every resolve builds a new
    /// instance.
    /// </summary>
    public class AdminPluginPackage : PluginPackage, IPluginPackage
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Overriden Members
        /// <summary>
        /// Name of plugin package
        /// </summary>
        public override string PackageName => "Admin Plugin";

        /// <summary>
        /// Fluent configuration of unity
        /// </summary>
        public override bool FluentConfigurationOfUnity(IUnityContainer container, IConfiguration configuration, string rootPath)
        {
            RegisterObjects(container);
            RegisterCommands(container);

            return true;
        }

        /// <summary>
        /// Creates registration object for plugin package
        /// </summary>
        private void RegisterObjects(IUnityContainer container)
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

        /// <summary>
        /// Registers every ICommand of this plugin under its Name, the key the controllers and
        /// AdminCommandConstants use.
        /// </summary>
        private void RegisterCommands(IUnityContainer container)
        {
            var conventionBuilder = new ConventionBuilder();
            conventionBuilder.ForTypesDerivedFrom<ICommand>().Export<ICommand>();

            var configuration = new ContainerConfiguration().WithAssembly(GetType().Assembly, conventionBuilder);
            var commands = configuration.CreateContainer().GetExports<ICommand>();

            foreach (var command in commands)
            {
                container.RegisterType(typeof(ICommand), command.GetType(), command.Name);
            }
        }
        #endregion
    }
}

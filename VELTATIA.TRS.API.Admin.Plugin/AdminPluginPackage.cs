using System;
using System.Composition.Convention;
using System.Composition.Hosting;
using System.Reflection;
using log4net;
using Microsoft.Extensions.Configuration;
using Unity;
using VELTATIA.TRS.API.Admin.Plugin.Business.Commands;
using VELTATIA.TRS.API.Package;
using VELTATIA.TRS.Common.Configuration.Logic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Package.Logic;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Logic;

namespace VELTATIA.TRS.API.Admin.Plugin
{
    /// <summary>
    /// Wires the administration business types and the administration menu commands into the
    /// plugin's Unity container at startup. With no lifetime manager, every resolve builds a new
    /// instance.
    /// </summary>
    public partial class AdminPluginPackage : PluginPackage, IPluginPackage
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
            RegisterServices(container);
            RegisterCommands(container);

            return true;
        }

        /// <summary>
        /// Registers the business types; it is in the second file of this class, which comes in
        /// with the types it registers.
        /// </summary>
        partial void RegisterObjects(IUnityContainer container);

        /// <summary>
        /// Registers the services the business types and commands resolve that have an
        /// implementation here. The licence checks ("ISM" for the administration, "Viewer") go to
        /// the GARVANEX licence, which refuses, as the root container's application configuration maps it.
        /// </summary>
        private void RegisterServices(IUnityContainer container)
        {
            container.RegisterType<Common.Configuration.Interface.IConfig, Config>()
                     .RegisterType<IMetaData, MetaData>()
                     .RegisterType<ISsoProfileService, SsoProfileService>()
                     .RegisterType<IUserMapping, UserMapping>()
                     .RegisterType<ITrsApplication, TrsApplication>()
                     .RegisterType<IJob, JobQueue>()
                     .RegisterType<IEctdApplication, Common.Region.Core.Base.Logic.EctdApplication>(new global::Unity.Injection.InjectionConstructor())
                     .RegisterType<IRegionalObject, Common.Region.Core.Base.Logic.RegionalObject>(new global::Unity.Injection.InjectionConstructor())
                     .RegisterType<IGrantedSubmission, Common.Region.Core.Base.Logic.GrantedSubmission>()
                     .RegisterType<Common.Win.Interface.Report.IReportManager, ISM.Report.Logic.ReportManager>()
                     .RegisterInstance<Func<Type, object>>(type => container.Resolve(type));

            // The health monitor controller gets its business type from the root container.
            (container.Parent ?? container).RegisterType<IHealthMonitorService, HealthMonitorService>()
                     .RegisterType<WCF.DB.Interface.IHealthMonitorDBAccess, WCF.DB.Base.HealthMonitorDBAccess>();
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

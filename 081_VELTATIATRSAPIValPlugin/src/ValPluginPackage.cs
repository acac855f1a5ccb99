using System.Composition.Convention;
using System.Composition.Hosting;
using System.Reflection;
using log4net;
using Microsoft.Extensions.Configuration;
using Unity;
using VELTATIA.TRS.API.Core.Business.Validation;
using VELTATIA.TRS.API.Package;
using VELTATIA.TRS.API.Val.Plugin.Business;
using VELTATIA.TRS.API.Val.Plugin.Business.Commands;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.ValidationEngine;
using VELTATIA.TRS.Job.Logic;

namespace VELTATIA.TRS.API.Val.Plugin
{
    /// <summary>
    /// Wires the validation business types and the validation menu commands into the plugin's
    /// Unity container at startup.
    /// </summary>
    public class ValPluginPackage : PluginPackage, IPluginPackage
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Overriden Members
        /// <summary>
        /// Name of plugin package
        /// </summary>
        public override string PackageName => "Val Plugin";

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
            // The profile services that ProfileLogic creates through its Func properties.
            container.RegisterType<IProfile, Profile>()
                     .RegisterType<ISkippedRule, SkippedRule>()
                     .RegisterType<RegionLogic>()
                     .RegisterType<ValJobManager>()
                     .RegisterType<ProfileLogic>()
                     .RegisterType<JobQueueManagerDlgLogic>()
                     .RegisterType<ValidationProfileOption>();
        }

        /// <summary>
        /// Registers every ICommand of this plugin under its Name.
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

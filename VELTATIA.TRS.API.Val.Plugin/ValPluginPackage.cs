using System.Composition.Convention;
using System.Composition.Hosting;
using System.Reflection;
using log4net;
using Microsoft.Extensions.Configuration;
using Unity;
using VELTATIA.TRS.API.Package;
using VELTATIA.TRS.API.Val.Plugin.Business.Commands;

namespace VELTATIA.TRS.API.Val.Plugin
{
    /// <summary>
    /// Wires the validation business types and the validation menu commands into the plugin's
    /// Unity container at startup.
    /// </summary>
    public partial class ValPluginPackage : PluginPackage, IPluginPackage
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
        /// Registers the business types; it is in the second file of this class, which comes in
        /// with the types it registers.
        /// </summary>
        partial void RegisterObjects(IUnityContainer container);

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

using System;
using System.Composition.Convention;
using System.Composition.Hosting;
using System.Reflection;
using log4net;
using Microsoft.Extensions.Configuration;
using Unity;
using VELTATIA.TRS.API.NeeS.Plugin.Business.Commands;
using VELTATIA.TRS.API.Package;
using GARVANEX.License.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Configuration.Logic;

namespace VELTATIA.TRS.API.NeeS.Plugin
{
    /// <summary>
    /// Wires the publishing (NeeS) business types and the publishing menu commands into the
    /// plugin's Unity container at startup. With no lifetime manager, every resolve builds a new
    /// instance.
    /// </summary>
    public partial class NeeSPluginPackage : PluginPackage, IPluginPackage
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Overriden Members
        /// <summary>
        /// Name of plugin package
        /// </summary>
        public override string PackageName => "NeeS Plugin";

        /// <summary>
        /// Fluent configuration of unity
        /// </summary>
        public override bool FluentConfigurationOfUnity(IUnityContainer container, IConfiguration configuration, string rootPath)
        {
            RegisterObjects(container);
            RegisterCommands(container);
            // The publisher's product licence (AdminPrivilegeController), checked as the ISM one.
            container.RegisterType<ICSCLicense, GARVANEXLicense>("ISM");
            // The publisher variable helper builds each variable class it finds through this factory.
            container.RegisterInstance<Func<Type, object>>(type => container.Resolve(type));
            // The settings the publishing logic reads (variables, document binding, volumes).
            container.RegisterType<Common.Configuration.Interface.IConfig, Config>();

            return true;
        }

        /// <summary>
        /// Registers the business types; it is in the second file of this class, which comes in
        /// with the types it registers.
        /// </summary>
        partial void RegisterObjects(IUnityContainer container);

        /// <summary>
        /// Registers every ICommand of this plugin under its Name, the key the controllers and
        /// NeeSCommandConstants use.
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

using System.Reflection;
using log4net;
using Microsoft.Extensions.Configuration;
using Unity;
using VELTATIA.TRS.API.Package;

namespace VELTATIA.TRS.API.VLM.Plugin
{
    /// <summary>
    /// Wires the link management (bookmarks, links, annotations, destinations) business types into
    /// the plugin's Unity container at startup. With no lifetime manager, every resolve builds a
    /// new instance, which the controllers dispose after each call.
    /// </summary>
    public partial class VlmPluginPackage : PluginPackage, IPluginPackage
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Overriden Members
        /// <summary>
        /// Name of plugin package
        /// </summary>
        public override string PackageName => "VLM Plugin";

        /// <summary>
        /// Fluent configuration of unity
        /// </summary>
        public override bool FluentConfigurationOfUnity(IUnityContainer container, IConfiguration configuration, string rootPath)
        {
            RegisterObjects(container);

            return true;
        }

        /// <summary>
        /// Registers the business types; it is in the second file of this class, which comes in
        /// with the types it registers.
        /// </summary>
        partial void RegisterObjects(IUnityContainer container);
        #endregion
    }
}

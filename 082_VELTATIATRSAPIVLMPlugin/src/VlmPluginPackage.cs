using System.Reflection;
using log4net;
using Microsoft.Extensions.Configuration;
using Unity;
using VELTATIA.TRS.API.Package;
using VELTATIA.TRS.API.VLM.Plugin.Business;
using VELTATIA.TRS.Common.PDF.Vlm.Business;
using VELTATIA.TRS.Common.PDF.Vlm.Core;
using VELTATIA.TRS.Common.PDF.Vlm.Helpers;

namespace VELTATIA.TRS.API.VLM.Plugin
{
    /// <summary>
    /// Wires the link management (bookmarks, links, annotations, destinations) business types into
    /// the plugin's Unity container at startup. With no lifetime manager, every resolve builds a
    /// new instance, which the controllers dispose after each call.
    /// </summary>
    public class VlmPluginPackage : PluginPackage, IPluginPackage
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
        /// Creates registration object for plugin package
        /// </summary>
        private void RegisterObjects(IUnityContainer container)
        {
            container.RegisterType<AnnotationUtil>()
                     .RegisterType<AutoReturnBookmark>()
                     .RegisterType<Bookmark>()
                     .RegisterType<Destination>()
                     .RegisterType<UserPrivilege>()
                     .RegisterType<VManager>()
                     .RegisterType<DmsHelper>()
                     .RegisterType<Application>()
                     .RegisterType<DocView>()
                     .RegisterType<LeafObject>()
                     .RegisterType<VlmInitializationBusiness>();
        }
        #endregion
    }
}

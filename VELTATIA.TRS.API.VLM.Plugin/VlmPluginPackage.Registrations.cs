/*
 * Adds the plugin's types to the Unity container so they can be built by resolving them. Each
 * RegisterType call returns the container, which is how the registrations chain.
 */
using Unity;
using VELTATIA.TRS.API.VLM.Plugin.Business;
using VELTATIA.TRS.Common.PDF.Vlm.Business;
using VELTATIA.TRS.Common.PDF.Vlm.Core;
using VELTATIA.TRS.Common.PDF.Vlm.Helpers;

namespace VELTATIA.TRS.API.VLM.Plugin
{
    public partial class VlmPluginPackage
    {
        /// <summary>
        /// Creates registration object for plugin package
        /// </summary>
        partial void RegisterObjects(IUnityContainer container)
        {
            // Types registered without an interface are resolved as themselves. The last
            // registration maps the eCTD application interface to its concrete class, and the
            // empty InjectionConstructor makes Unity use that class's parameterless constructor.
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
                     .RegisterType<VlmInitializationBusiness>()
                     // The eCTD application that Application opens to find a destination's leaf
                     .RegisterType<VELTATIA.TRS.Common.Core.Interface.IEctdApplication, VELTATIA.TRS.eCTD.Region.Core.Base.Logic.EctdApplication>(new global::Unity.Injection.InjectionConstructor());
        }
    }
}

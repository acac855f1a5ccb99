using Unity;

namespace VELTATIA.TRS.Common.Package.Interface
{
    /// <summary> A plug-in package (region, ICH or ELNEREN DTD) found through MEF. </summary>
    public interface IMefPackage
    {
        /// <summary> The package's own configuration file, or null when it has none. </summary>
        System.Configuration.Configuration Configuration { get; }
        /// <summary> The folder the package assembly was loaded from. </summary>
        string DirectoryPath { get; }
        /// <summary> The string resources of the package. </summary>
        VELTATIA.TRS.Common.Core.Interface.IPluginResourceService PluginResourceService { get; }
        /// <summary> Registers the package's types in its child container. </summary>
        void FluentUnityRegistration(IUnityContainer container);
        /// <summary> Registers an instance in the package's child container (e.g. the submission info the package's creation code resolves). </summary>
        void RegisterInstance(System.Type type, object instance);
    }
}

/*
 * Contract for a plugin package: a name, a settable Unity container, and two setup methods.
 */
using Unity;
using Microsoft.Extensions.Configuration;

namespace VELTATIA.TRS.API.Package
{
    public interface IPluginPackage
    {
        IUnityContainer PluginContainer { get; set; }
        string PackageName { get; }
        /// <summary>
        /// Both methods take the same container, configuration and root path, and report the
        /// outcome as a bool.
        /// </summary>
        bool FluentConfigurationOfUnity(IUnityContainer container, IConfiguration configuration, string rootPath);
        bool Initialize(IUnityContainer container, IConfiguration configuration, string rootPath);
    }
}

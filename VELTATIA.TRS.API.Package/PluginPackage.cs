/*
 * Base class for plugin packages that leaves the name and the Unity registration abstract.
 */
using Microsoft.Extensions.Configuration;
using Unity;
namespace VELTATIA.TRS.API.Package
{
    public abstract class PluginPackage : IPluginPackage
    {
        public IUnityContainer PluginContainer { get; set; }
        /// <summary>
        /// The default Initialize ignores its arguments and reports success, so subclasses override
        /// it only when they need extra setup.
        /// </summary>
        public virtual bool Initialize(IUnityContainer container, IConfiguration configuration, string rootPath)
        {
            return true;
        }

        public abstract string PackageName { get;  }
        public abstract bool FluentConfigurationOfUnity(IUnityContainer container, IConfiguration configuration, string rootPath);
    }
}

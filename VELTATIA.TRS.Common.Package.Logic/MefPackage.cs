using System;
using System.IO;
using Unity;
using VELTATIA.TRS.Common.Package.Interface;

namespace VELTATIA.TRS.Common.Package.Logic
{
    /// <summary>
    /// Base of the plug-in packages. A package keeps its settings in the .config file beside its
    /// assembly ("Name.dll.config"); derived packages open it in Configuration.
    /// </summary>
    public abstract class MefPackage : IMefPackage
    {
        public virtual System.Configuration.Configuration Configuration
        {
            get { return null; }
        }

        public virtual string DirectoryPath
        {
            get { return Path.GetDirectoryName(GetType().Assembly.Location); }
        }

        /// <summary> Set by BuildUp when the package registered a resource service in its container. </summary>
        [OptionalDependency]
        public virtual VELTATIA.TRS.Common.Core.Interface.IPluginResourceService PluginResourceService { get; set; }

        public abstract void FluentUnityRegistration(IUnityContainer container);

        /// <summary> The package's child container; set by BuildUp once the package has registered in it. </summary>
        [OptionalDependency]
        public virtual IUnityContainer PackageContainer { get; set; }

        public virtual void RegisterInstance(Type type, object instance)
        {
            if (PackageContainer == null)
                throw new InvalidOperationException(GetType().FullName + " has no container yet: it was not registered.");
            PackageContainer.RegisterInstance(type, instance);
        }

        /// <summary> The config file of the assembly that defines <paramref name="type"/>. </summary>
        protected static string TypeToAppConfigFile(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            return type.Assembly.Location + ".config";
        }
    }
}

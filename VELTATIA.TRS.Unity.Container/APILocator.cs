/*
 * Finds plugin assemblies on disk and wires the plugins they contain into Unity. LoadAPIPlugins
 * walks the directories chosen by DirectoryUtilities and loads each matching DLL, returning the
 * assembly list that FluentConfigurationUnity and ComposePolicies take as input. Both of those
 * build a System.Composition host whose convention exports every type derived from a given
 * interface as a shared part, then read the instances back. FluentConfigurationUnity gives each
 * plugin package its own child Unity container and has the package configure itself there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity;
using VELTATIA.TRS.API.Package;
using VELTATIA.TRS.Common.Utility.Misc;
using System.IO;
using System.Composition.Convention;
using System.Composition.Hosting;
using Microsoft.Extensions.Configuration;
using log4net;

namespace VELTATIA.TRS.Unity.Container
{
    public class APILocator
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Assemblies are returned in the order they were loaded; an empty list means nothing was
        /// found or the scan failed before its first load.
        /// </summary>
        public IEnumerable<Assembly> LoadAPIPlugins(string pluginPath, string pluginDirPattern, string pluginDirNestedDir, string pluginDllPattern)
        {
            List<Assembly> apiAssemblies = new List<Assembly>();

            try
            {
                DirectoryUtilities util = new DirectoryUtilities();
                // Only existing plugin directories come back; when none match this is null, the
                // foreach below throws, and the catch returns the empty list.
                List<string> apiPluginPaths = util.GetPluginDirectories(pluginPath, pluginDirPattern, pluginDirNestedDir);

                foreach (string dir in apiPluginPaths)
                {
                    // The pattern is matched in this directory only, not in its subdirectories.
                    IEnumerable<string> dllFiles = Directory.EnumerateFiles(dir, pluginDllPattern);

                    if (!dllFiles.Any())
                    {
                        Log.Warn($@"Plugin assembly is not found! Path [{dir}] and Pattern [{pluginDllPattern}].");
                        continue;
                    }

                    foreach (string f in dllFiles)
                    {
                        // A file that is not a valid assembly throws here and ends the whole scan,
                        // not just this directory.
                        Assembly apiAssembly = System.Reflection.Assembly.LoadFrom(f);
                        apiAssemblies.Add(apiAssembly);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so callers receive whatever assemblies
                // were loaded before the failure.
                Log.Fatal($@"LoadAPIPlugins throws exception", ex);
            }

            return apiAssemblies;
        }

        /// <summary>
        /// If either plugin step returns false, this throws and stops the loop, leaving the
        /// packages handled earlier registered in the parent container.
        /// </summary>
        public void FluentConfigurationUnity(IUnityContainer container, IConfiguration configuration, IEnumerable<Assembly> assemblies, string rootPath)
        {
            var conventionBuilder = new ConventionBuilder();
            // Shared makes the composition host hand out one instance per plugin type.
            conventionBuilder.ForTypesDerivedFrom<IPluginPackage>().Export<IPluginPackage>().Shared();

            var containerConfiguration = new ContainerConfiguration().WithAssemblies(assemblies, conventionBuilder);
            var container2 = containerConfiguration.CreateContainer();
            var plugins = container2.GetExports<IPluginPackage>();

            foreach (var plugin in plugins)
            {
                //Reate new child container for each API plugin
                IUnityContainer apiContainer = container.CreateChildContainer();
                // The child container can be resolved from the parent as IUnityContainer under the
                // package's name.
                container.RegisterInstance<IUnityContainer>(plugin.PackageName, apiContainer, new global::Unity.Lifetime.ContainerControlledLifetimeManager());

                //Register all objects that implement IPlugin to parent API container
                container.RegisterInstance<IPluginPackage>(plugin, new global::Unity.Lifetime.ContainerControlledLifetimeManager())
                    .RegisterType(plugin.GetType(), new global::Unity.Injection.InjectionProperty("PluginContainer", apiContainer));

                //Invoke API plugin to config itself against child API container
                bool result = plugin.Initialize(apiContainer, configuration, rootPath);
                if (result == false)
                {
                    Log.Fatal($"Cannot initialize api package {plugin.PackageName}.");
                    throw new Exception($"Cannot initialize api package {plugin.PackageName}.");
                }

                // Runs only after Initialize has succeeded, against the same child container.
                result = plugin.FluentConfigurationOfUnity(apiContainer, configuration, rootPath);

                if (result == false)
                {
                    Log.Fatal($"Cannot fluent depedencies of api package {plugin.PackageName}.");
                    throw new Exception($"Cannot fluent depedencies of api package {plugin.PackageName}.");
                }
            }           
        }

        public IEnumerable<IPolicy> ComposePolicies(IEnumerable<Assembly> assemblies)
        {
            var conventionBuilder = new ConventionBuilder();
            // Same convention as for plugin packages: every IPolicy implementation in the
            // assemblies is exported once and shared.
            conventionBuilder.ForTypesDerivedFrom<IPolicy>()
                .Export<IPolicy>().Shared();

            var containerConfiguration = new ContainerConfiguration().WithAssemblies(assemblies, conventionBuilder);
            var compositionHost = containerConfiguration.CreateContainer();
            return compositionHost.GetExports<IPolicy>();
        }
    }
}

using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using Unity;
using Unity.Resolution;
using VELTATIA.TRS.Common.Utility.Misc;
using VELTATIA.TRS.Viewer.Ectd.Region.Package;

namespace VELTATIA.TRS.Viewer.Plugin
{
    /// <summary>
    /// The viewer's single access point to the Unity container the plugin package hands over. Callers
    /// resolve by service type, optionally by registration name, and pass constructor arguments by
    /// position. An interface nobody registered falls back to the class of the same name without the
    /// leading "I" (IDossierDBAccess gives DossierDBAccess).
    /// </summary>
    public sealed class DIContainerAccess
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly Lazy<DIContainerAccess> _instance = new Lazy<DIContainerAccess>(() => new DIContainerAccess());
        private readonly object _syncLock = new object();
        private IUnityContainer _container;

        private DIContainerAccess()
        {
        }

        public static DIContainerAccess Instance => _instance.Value;

        private IUnityContainer Container
        {
            get
            {
                lock (_syncLock)
                {
                    return _container ?? (_container = new UnityContainer());
                }
            }
        }

        public void RegisterInstance(IUnityContainer container)
        {
            lock (_syncLock)
            {
                _container = container;
            }
        }

        /// <summary>
        /// Loads the viewer MEF modules (IClientMefPackage) from the plugin folders that match the
        /// pattern, and from this program's own assembly, and lets each register its types.
        /// </summary>
        public void RegisterMEFParts(string pluginPath, string dirPattern, string nestedDir, string dllPattern, bool includeSelf)
        {
            var dirs = Directory.Exists(pluginPath ?? string.Empty)
                ? new DirectoryUtilities().GetPluginDirectories(pluginPath, dirPattern, nestedDir) ?? new List<string>()
                : new List<string>();
            var catalog = new AggregateCatalog();
            foreach (var dir in dirs.Where(Directory.Exists))
            {
                catalog.Catalogs.Add(new DirectoryCatalog(dir, dllPattern));
            }
            if (includeSelf)
            {
                catalog.Catalogs.Add(new AssemblyCatalog(typeof(DIContainerAccess).Assembly));
            }
            var locator = new PackageLocator();
            using (var mefContainer = new CompositionContainer(catalog, true))
            {
                mefContainer.ComposeParts(locator);
                new RegisterClientPackage().Register(Container, locator);
            }
            if (Log.IsInfoEnabled) Log.InfoFormat("Viewer MEF parts registered from {0} folder(s)", dirs.Count);
        }

        public T Resolve<T>()
        {
            return Resolve<T>(null, null);
        }

        public T Resolve<T>(List<object> parameterValues)
        {
            return Resolve<T>(null, parameterValues);
        }

        public T Resolve<T>(string name, List<object> parameterValues = null)
        {
            var container = Container;
            var serviceType = typeof(T);
            EnsureRegistration(container, serviceType, name);
            if (parameterValues == null || parameterValues.Count == 0)
            {
                return container.Resolve<T>(name);
            }
            var implementation = container.Registrations
                .FirstOrDefault(r => r.RegisteredType == serviceType && r.Name == name)?.MappedToType ?? serviceType;
            return container.Resolve<T>(name, BuildOverrides(implementation, parameterValues));
        }

        public List<T> ResolveAll<T>()
        {
            return Container.ResolveAll<T>().ToList();
        }

        public TResult ResolveFunc<TService, TResult>(Func<TService, TResult> func)
        {
            return func(Resolve<TService>());
        }

        public void ResolveFunc<TService>(Action<TService> action)
        {
            action(Resolve<TService>());
        }

        private static void EnsureRegistration(IUnityContainer container, Type serviceType, string name)
        {
            if (!serviceType.IsInterface || container.IsRegistered(serviceType, name)
                || (serviceType.IsGenericType && container.IsRegistered(serviceType.GetGenericTypeDefinition(), name)))
            {
                return;
            }
            var implName = serviceType.Name.Substring(1);
            var implementation = serviceType.Assembly.GetTypes()
                .FirstOrDefault(t => t.IsClass && !t.IsAbstract && t.Name == implName && serviceType.IsAssignableFrom(t));
            if (implementation == null)
            {
                throw new InvalidOperationException($"No implementation is registered for {serviceType.FullName} '{name}'.");
            }
            container.RegisterType(serviceType, implementation, name);
        }

        /// <summary>
        /// Picks the public constructor (the shortest) whose first parameters take the arguments in
        /// the given order and turns them into parameter overrides by name; the container supplies
        /// the parameters after them.
        /// </summary>
        private static ResolverOverride[] BuildOverrides(Type implementation, List<object> args)
        {
            foreach (var ctor in implementation.GetConstructors().Where(c => c.GetParameters().Length >= args.Count).OrderBy(c => c.GetParameters().Length))
            {
                var parameters = ctor.GetParameters().Take(args.Count).ToArray();
                var fits = parameters.Select((p, i) => args[i] == null ? !p.ParameterType.IsValueType || Nullable.GetUnderlyingType(p.ParameterType) != null
                                                                     : p.ParameterType.IsInstanceOfType(args[i])).All(b => b);
                if (fits)
                {
                    return parameters.Select((p, i) => (ResolverOverride)new ParameterOverride(p.Name, args[i])).ToArray();
                }
            }
            // No constructor takes them (DossierSearchDBAccess, asked for with a transaction flag, has
            // none): the container builds the class as it would without them.
            return new ResolverOverride[0];
        }
    }
}

/*
 * Scans each plugin directory for assemblies that match a file pattern and merges them into one
 * MEF catalog. It then fills a new ElnerenDTDLocator's import list from that catalog. A failure is
 * logged and rethrown unchanged. When the failure is a ReflectionTypeLoadException, each of its
 * loader errors is also listed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition;
using log4net;
using System.Reflection;
using System.Linq;

namespace VELTATIA.TRS.Common.ELNEREN.Package.Logic
{
    /// <summary>
    /// Client-side counterpart of ComposeServerElnerenDTDLocator, importing IClientMefPackage exports
    /// into a ElnerenDTDLocator.
    /// </summary>
    public class ComposeElnerenDTDLocator
    {
        public ElnerenDTDLocator Compose(IList<String> pluginDirs,
                                                 String pluginDllPattern)
        {
            try
            {
                var catalog = new AggregateCatalog();
                // An empty pluginDirs list gives an empty aggregate catalog, and composition still
                // succeeds with no packages.
                foreach (var pluginDir in pluginDirs)
                {
                    // Each directory gets its own DirectoryCatalog, filtered by a search pattern
                    // such as *.dll.
                    var subCatalog = new DirectoryCatalog(pluginDir,
                                                          pluginDllPattern);
                    catalog.Catalogs.Add(subCatalog);
                }
                // The true argument makes the container thread-safe, and the lazy exports are
                // created through this container only after Compose has returned.
                var container = new CompositionContainer(catalog, true);
                var resultVar = new ElnerenDTDLocator();
                // ComposeParts fills the ImportMany list. The container is not disposed here, so
                // it stays alive to create each package when its Lazy is read.
                container.ComposeParts(resultVar);
                // Enumerating AllElnerenDTDs here does not create any package; creation waits until
                // Lazy.Value is read.
                if (Log.IsDebugEnabled) Log.Debug(string.Format("AllElnerenDTDs.Count = {0}", resultVar.AllElnerenDTDs.Count()));
                return resultVar;
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("Compose threw exception: ", ex);
                }
                // LoaderExceptions holds one entry per type that failed to load, which the outer
                // message does not show. These lines are written even when IsErrorEnabled is
                // false.
                if (ex is ReflectionTypeLoadException)
                {
                    ReflectionTypeLoadException reflectionTypeLoadException = ex as ReflectionTypeLoadException;
                    var loaderExceptions = reflectionTypeLoadException.LoaderExceptions;
                    Log.Error("================ Start of LoaderExceptions ================");
                    foreach (Exception loaderException in loaderExceptions)
                    {
                        Log.Error("Compose LoaderException: ", loaderException);
                    }
                    Log.Error("================ End of LoaderExceptions ================");
                }
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }

        }
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


    }
}

/*
 * Builds the server-side package list the same way the client composition does. Each plugin
 * directory becomes a DirectoryCatalog, the catalogs are merged, and the result is composed into a
 * fresh ServerElnerenDTDLocator. The import count is logged at debug level. Any exception is
 * logged and rethrown, and loader errors are listed only when error logging is enabled.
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
    /// Builds a ServerElnerenDTDLocator whose AllElnerenDTDs holds every IServerMefPackage export found in
    /// the given directories.
    /// </summary>
    public class ComposeServerElnerenDTDLocator
    {
        public ServerElnerenDTDLocator Compose(IList<String> pluginDirs,
                                                 String pluginDllPattern)
        {
            try
            {
                // Directories are added in list order; an empty list yields a locator with no
                // packages.
                var catalog = new AggregateCatalog();
                foreach (var pluginDir in pluginDirs)
                {
                    var subCatalog = new DirectoryCatalog(pluginDir,
                                                          pluginDllPattern);
                    catalog.Catalogs.Add(subCatalog);
                }
                // Unlike ComposeElnerenDTDLocator, this container is not created thread-safe.
                var container = new CompositionContainer(catalog);
                var resultVar = new ServerElnerenDTDLocator();
                // ComposeParts fills AllElnerenDTDs with Lazy wrappers, and the container that is
                // left undisposed creates each server package when its Value is first read.
                container.ComposeParts(resultVar);
                if (Log.IsDebugEnabled) Log.Debug(string.Format("AllElnerenDTDs.Count = {0}", resultVar.AllElnerenDTDs.Count()));
                return resultVar;
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("Compose threw exception: ",ex);
                    // A ReflectionTypeLoadException carries one loader error per type that failed,
                    // and each one is logged between marker lines.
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
                }
                // The exception is rethrown with its stack trace intact after logging.
                throw;
            }

        }
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}

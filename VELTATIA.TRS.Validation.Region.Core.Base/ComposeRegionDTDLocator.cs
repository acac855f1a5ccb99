/*
 * Builds a MEF container over the plugin assemblies found in a set of directories and fills the
 * import members of a caller-supplied object from it. RegisterAllRegionDTD passes a
 * RegionDTDLocator here so that its ImportMany collections receive the exported
 * IValClientMefPackage parts. Failures are logged, with each loader error of a type-load failure
 * listed on its own, and then rethrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Reflection;
using log4net;

namespace VELTATIA.TRS.Validation.Region.Core.Base
{
    public class ComposeRegionDTDLocator
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns the same object it was given, now composed. A null directory list gives an empty
        /// catalog, so ImportMany members end up empty instead of failing.
        /// </summary>
        public T Compose<T>(T attributedParts, IList<string> pluginDirs, string PluginDllPattern)
        {
            try
            {
                AggregateCatalog aggregateCatalog = new AggregateCatalog();
                if (pluginDirs != null)
                {
                    foreach (string pluginDir in pluginDirs)
                    {
                        DirectoryCatalog directoryCatalog = new DirectoryCatalog(pluginDir, PluginDllPattern);
                        aggregateCatalog.Catalogs.Add(directoryCatalog);
                    }
                }
                // The container is created thread-safe, and the lazy exports it hands out are
                // later resolved inside Parallel.ForEach loops.
                CompositionContainer container = new CompositionContainer(aggregateCatalog, true);
                container.ComposeParts(attributedParts);
                return attributedParts;
            }
            catch(Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("Compose threw exception: ", ex);
                    // A type-load failure keeps its real causes in LoaderExceptions, so each one
                    // is logged between marker lines.
                    if (ex is ReflectionTypeLoadException)
                    {
                        var exception = ex as ReflectionTypeLoadException;
                        var innerExceptionMessages = exception.LoaderExceptions;
                        Log.Error("================ Start of LoaderExceptions ================");
                        foreach (var loaderException in innerExceptionMessages)
                        {
                            Log.Error("Compose LoaderException: ", loaderException);
                        }
                        Log.Error("================ End of LoaderExceptions ================");
                    }
                }
                // The exception is rethrown even when error logging is off, and a bare throw keeps
                // the original stack trace.
                throw;
            }
        }
    }
}

/*
 * Does the server-side counterpart of ComposeIchDTDLocator: it scans each plugin directory for
 * DLLs matching the pattern, aggregates the catalogs, and composes a ServerIchDTDLocator so MEF
 * fills its lazy IServerMefPackage imports. Here the container is built without the thread-safety
 * flag. Failures are logged, with every loader exception of a type-load failure, and rethrown
 * unchanged.
 */
using VELTATIA.TRS.Common.ICH.Package.Interface;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;

namespace VELTATIA.TRS.Common.ICH.Package.Logic
{
    public class ComposeServerIchDTDLocator
    {
        #region Methods

        public ServerIchDTDLocator Compose(IList<string> pluginDirs, string pluginDllPattern)
        {
            try
            {
                AggregateCatalog catalogs = new AggregateCatalog(); // You can implement your code to dynamically add or remove catalogs from within an aggregate catalog.
                // A null list throws inside the try and is logged; an empty list yields a locator
                // with no packages.
                foreach (string pluginDir in pluginDirs)
                {
                    // Set up where to look for plugins.
                    var dirCatalog = new DirectoryCatalog(pluginDir, pluginDllPattern);
                    // Add catalog to aggregate catalog.
                    catalogs.Catalogs.Add(dirCatalog);
                }

                // Create the CompositionContainer with the parts in the AggregateCatalog.
                CompositionContainer compositionContainer = new CompositionContainer(catalogs);

                var result = new ServerIchDTDLocator();
                // Finally, compose:
                compositionContainer.ComposeParts(result);

                // Counting enumerates only the Lazy entries and creates no server package.
                if (Log.IsDebugEnabled) Log.Debug(string.Format("AllIchDTDs.Count = {0}", result.AllIchDTDs.Count()));

                return result;


            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("Compose threw exception: ", ex);
                    // LoaderExceptions names each type that failed to load, which the outer
                    // message omits.
                    if (ex is ReflectionTypeLoadException)
                    {
                        var typeLoadException = ex as ReflectionTypeLoadException;
                        Exception[] loaderExceptions = typeLoadException.LoaderExceptions;
                        Log.Error("================ Start of LoaderExceptions ================");
                        foreach (Exception loaderException in loaderExceptions)
                        {
                            Log.Error("Compose LoaderException: ", loaderException);
                        }
                        Log.Error("================ End of LoaderExceptions ================");
                    }
                }
                // Rethrown with the original stack trace, so callers still see the failure.
                throw;
            }
        }

        #endregion
        #region Private

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }
}

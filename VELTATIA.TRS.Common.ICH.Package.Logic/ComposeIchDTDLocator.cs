/*
 * Finds every IClientMefPackage export in the plugin DLLs matching the pattern in each given
 * directory and hands them to a new IchDTDLocator. One DirectoryCatalog per directory goes into an
 * aggregate catalog, and a thread-safe composition container fills the locator's ImportMany field
 * through ComposeParts. The exports arrive as Lazy entries, so no package is constructed until
 * RegisterAllIchDTD reads Value. Any failure is logged, including each loader exception of a
 * type-load failure, and then rethrown.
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
    /// <summary>
    /// This class composes "IchDTD". 
    /// </summary>
    public class ComposeIchDTDLocator
    {
        #region Methods

        public IchDTDLocator Compose(IList<string> pluginDirs, string pluginDllPattern)
        {
            try
            {
                AggregateCatalog catalogs = new AggregateCatalog(); // You can implement your code to dynamically add or remove catalogs from within an aggregate catalog.
                // An empty list gives an empty catalog and a locator with zero packages; a null
                // list throws here and goes to the catch. A directory that does not exist makes
                // DirectoryCatalog throw.
                foreach (string pluginDir in pluginDirs)
                {
                    // Set up where to look for plugins.
                    var dirCatalog = new DirectoryCatalog(pluginDir, pluginDllPattern);
                    // Add catalog to aggregate catalog.
                    catalogs.Catalogs.Add(dirCatalog);
                }

                // Create the CompositionContainer with the parts in the AggregateCatalog.
                CompositionContainer compositionContainer = new CompositionContainer(
                    catalogs,
                    true);

                var result = new IchDTDLocator();
                // Finally, compose:
                compositionContainer.ComposeParts(result);

                // Count() only walks the Lazy wrappers, so it does not create any package.
                if (Log.IsDebugEnabled) Log.Debug(string.Format("AllIchDTDs.Count = {0}", result.AllIchDTDs.Count()));

                return result;


            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("Compose threw exception: ", ex);
                    // The outer exception does not show which types failed; LoaderExceptions holds
                    // one entry per type that failed to load.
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
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        #endregion
        #region Private fields

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }
}

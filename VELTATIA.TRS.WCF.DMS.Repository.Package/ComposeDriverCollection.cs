/*
 * Builds a DriverCollection by scanning plugin directories with MEF and filling its imports.
 * Compose makes one DirectoryCatalog per directory, filtered by the file pattern, and merges them
 * into an AggregateCatalog. It then composes a container over that catalog against a fresh
 * DriverCollection. On failure it logs the error, lists each loader exception of a
 * ReflectionTypeLoadException, and rethrows.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;
using System.ComponentModel.Composition.Primitives;
using System.ComponentModel.Composition;

namespace VELTATIA.TRS.WCF.DMS.Repository.Package
{
    public class ComposeDriverCollection
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public DriverCollection Compose(IList<string> pluginDirs, string pluginDllPattern)
        {
            try
            {
                var catalogs = new AggregateCatalog();
                foreach (var pluginDir in pluginDirs)
                {
                    var directoryCatalog = new DirectoryCatalog(pluginDir, pluginDllPattern);
                    catalogs.Catalogs.Add(directoryCatalog);
                }
                // The second argument true asks MEF for a thread-safe container.
                var container = new CompositionContainer(catalogs, true);
                var driverCollection = new DriverCollection();
                // Fills the ImportMany property on driverCollection from every catalog; a part
                // that cannot be composed throws here.
                AttributedModelServices.ComposeParts(container, driverCollection);

                if (Log.IsDebugEnabled) Log.Debug(String.Format("DmsExportFactories.Count = {0}", driverCollection.DmsExportFactories.Count()));
                return driverCollection;
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("Compose threw exception: ", ex);
                    // A type load failure keeps its real causes in LoaderExceptions, so each one
                    // is logged between markers.
                    if (ex is ReflectionTypeLoadException)
                    {
                        ReflectionTypeLoadException typeLoadException = (ReflectionTypeLoadException)ex;
                        Exception[] loaderExceptions = typeLoadException.LoaderExceptions;
                        Log.Error("================ Start of LoaderExceptions ================");
                        foreach (Exception tmpEx in loaderExceptions)
                        {
                            Log.Error("Compose LoaderException: ", tmpEx);
                        }
                        Log.Error("================ End of LoaderExceptions ================");
                    }
                }
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

    }
}

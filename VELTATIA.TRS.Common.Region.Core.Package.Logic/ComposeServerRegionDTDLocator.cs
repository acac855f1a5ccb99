/*
 * Discovers server region packages in the given plugin directories and returns a new
 * ServerRegionDTDLocator whose AllRegionDTDs import has been filled from them. Each directory
 * becomes a catalog filtered by the DLL pattern, and the catalogs are merged into one container
 * that composes a freshly created locator. The result feeds RegisterAllServerRegionDTD, which
 * reads those lazy imports. Errors are logged, including every loader exception for assemblies
 * that fail to load, and then rethrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Linq;
using log4net;

namespace VELTATIA.TRS.Common.Region.Core.Package.Logic
{
    public class ComposeServerRegionDTDLocator
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        public ServerRegionDTDLocator Compose(IList<string> pluginDirs, string PluginDllPattern)
        {
            try
            {
                //Gets the available plugin DLL's from provided relative/absolute paths
                var aggregateCatalog = new AggregateCatalog();
                // Unlike the generic composer, this method has no null check, so pluginDirs must
                // not be null; otherwise the exception is logged and rethrown.
                foreach (string pluginDir in pluginDirs)
                {
                    var catalog = new DirectoryCatalog(pluginDir, PluginDllPattern);
                    aggregateCatalog.Catalogs.Add(catalog);
                }

                //Makes the DLLs work with MEF container
                var container = new CompositionContainer(aggregateCatalog);


                var serverRegionDTDLocator = new ServerRegionDTDLocator();
                //Discovers the MEF imports in serverRegionDTDLocator and puts matching exports into them.
                AttributedModelServices.ComposeParts(container,serverRegionDTDLocator);
                // Counting the Lazy wrappers does not create the packages, because creation waits
                // until Value is read.
                if (Log.IsDebugEnabled) Log.Debug($"AllRegionDTDs.Count = {serverRegionDTDLocator.AllRegionDTDs.Count()}");
                return serverRegionDTDLocator;
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("Compose threw exception: ", e);
                    if (e is ReflectionTypeLoadException)
                    {
                        ReflectionTypeLoadException rtle = e as ReflectionTypeLoadException;

                        var exps = rtle.LoaderExceptions;
                        Log.Error("================ Start of LoaderExceptions ================");
                        foreach (var exp in exps)
                        {
                            Log.Error("Compose LoaderException: ", exp);
                        }
                        Log.Error("================ End of LoaderExceptions ================");
                    }
                }
                throw;
            }
        }

    }
}

/*
 * Builds a composition container over every plugin directory given and fills the import members of
 * a caller-supplied object with matching exports, then returns that same object. Each directory
 * becomes a catalog filtered by the file pattern, and all catalogs are merged into one thread-safe
 * container that composes the parts. Failures are logged, with each loader exception listed when
 * assemblies cannot be loaded, and then rethrown unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition;
using System.Reflection;
using log4net;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Package.Logic
{
    public class ComposeRegionDTDLocator
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public T Compose<T>(T attributedParts,  IList<string> pluginDirs, string PluginDllPattern)
        {
            try
            {
                //Gets the available plugin DLL's from provided relative/absolute paths
                var aggregateCatalog = new AggregateCatalog();
                // A null directory list is allowed and leaves the catalog empty, so only imports
                // that accept zero exports can be satisfied.
                if (pluginDirs != null)
                {
                    foreach (var pluginDir in pluginDirs)
                    {
                        var catalog = new DirectoryCatalog(pluginDir, PluginDllPattern);
                        aggregateCatalog.Catalogs.Add(catalog);
                    }
                }

                //Makes the DLLs work with MEF container
                var container = new CompositionContainer(aggregateCatalog, true);

                //Discovers the MEF imports in attributedParts and puts matching exports into them.
                AttributedModelServices.ComposeParts(container,attributedParts);

                return attributedParts;
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("Compose threw exception: ", e);
                    // A ReflectionTypeLoadException alone says little, but its LoaderExceptions
                    // name each type or assembly that failed, so they are logged one by one
                    // between the banners.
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

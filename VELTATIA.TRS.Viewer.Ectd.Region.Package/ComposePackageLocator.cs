/*
 * Discovers plugin packages through MEF and returns a PackageLocator whose import list has been
 * filled. Each plugin directory becomes a DirectoryCatalog that loads only DLLs matching the given
 * file pattern, and these are merged into one AggregateCatalog. A thread-safe CompositionContainer
 * over that catalog then satisfies the locator's imports. Any failure is logged, with every loader
 * exception of a type-load failure listed separately, and then rethrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;

namespace VELTATIA.TRS.Viewer.Ectd.Region.Package
{
    public class ComposePackageLocator
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public PackageLocator Compose(IList<string> pluginDirs, string PluginDllPattern)
        {
            try
            {
                AggregateCatalog aggregateCatalog = new AggregateCatalog();
                // A directory catalog will scan all Dlls in a given directory, so add one for each plugin directory
                foreach (string dir in pluginDirs)
                {
                    DirectoryCatalog directoryCatalog = new DirectoryCatalog(dir, PluginDllPattern);
                    aggregateCatalog.Catalogs.Add(directoryCatalog);
                }
                // The second argument, true, makes the container thread-safe.
                CompositionContainer container = new CompositionContainer(aggregateCatalog, true);
                PackageLocator regionDtdLocator = new PackageLocator();
                // This fills MefPackages with Lazy wrappers, so the package objects are not
                // created yet and counting them in the debug line does not create them either.
                container.ComposeParts(regionDtdLocator);
                if (Log.IsDebugEnabled)
                    Log.Debug(String.Format("AllRegionDTDs.Count = {0}", regionDtdLocator.MefPackages.Count()));
                return regionDtdLocator;
            }
            catch(Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("Compose threw exception: ", ex);
                    // When types fail to load, the reason for each type is held in
                    // LoaderExceptions rather than in the outer exception.
                    if (ex is ReflectionTypeLoadException)
                    {
                        ReflectionTypeLoadException rtle = ex as ReflectionTypeLoadException;
                        Exception[] lexs = rtle.LoaderExceptions;
                        Log.Error("================ Start of LoaderExceptions ================");
                        foreach (Exception lex in lexs)
                        {
                            Log.Error("Compose LoaderException: ", lex);
                        }
                        Log.Error("================ End of LoaderExceptions ================");
                    }
                }
                // A bare throw keeps the original stack trace, and the caller never receives a
                // partly composed locator.
                throw;
            }
        }
    }
}

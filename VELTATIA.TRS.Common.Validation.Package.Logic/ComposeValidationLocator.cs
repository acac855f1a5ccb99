/*
 * Builds a ValidationLocator by gathering plugin assemblies that match one file pattern in each
 * given directory into a single MEF catalog and composing the locator's imports from it. Exports
 * arrive lazily, so no validation is created here. Any composition failure is logged, with the
 * per-type loader errors when assembly types fail to load, and then rethrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using VELTATIA.TRS.Common.Validation.Package.Interface;
using log4net;

namespace VELTATIA.TRS.Common.Validation.Package.Logic
{
    /// <summary>
    ///     Compose all Validation dll that are in the given plugin directories
    /// </summary>
    public class ComposeValidationLocator
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ValidationLocator Compose(IList<string> pluginDirs, string pluginDllPattern)
        {
            try
            {
                var aggregateCatalog = new AggregateCatalog();
                foreach (var pluginDir in pluginDirs)
                {
                    var catalog = new DirectoryCatalog(pluginDir, pluginDllPattern);
                    aggregateCatalog.Catalogs.Add(catalog);
                }

                var container = new CompositionContainer(aggregateCatalog);

                var locator = new ValidationLocator();
                // Fills the locator's ImportMany field, which gives Lazy wrappers with metadata,
                // so Count() below creates no validation instances.
                container.ComposeParts(locator);

                if (Log.IsDebugEnabled)
                    Log.Debug(string.Format("All Validations = {0}", locator.AllValidations.Count()));

                return locator;
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("Compose threw exception: ", ex);
                    // LoaderExceptions name the types that failed to load, which the outer
                    // exception alone doesn't show.
                    if (ex is ReflectionTypeLoadException)
                    {
                        var typeLoadException = ex as ReflectionTypeLoadException;
                        var loaderExceptions = typeLoadException.LoaderExceptions;
                        Log.Error("================ Start of LoaderExceptions ================");
                        foreach (var exception in loaderExceptions) Log.Error("Compose LoaderException: ", exception);
                        Log.Error("================ End of LoaderExceptions ================");
                    }
                }

                // The exception is rethrown whether or not error logging is enabled; the bare
                // throw keeps the stack trace.
                throw;
            }
        }
    }
}

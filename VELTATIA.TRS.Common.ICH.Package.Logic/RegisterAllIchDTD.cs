using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Win.Interface;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using Unity;
using Unity.Lifetime;

namespace VELTATIA.TRS.Common.ICH.Package.Logic
{
    public class RegisterAllIchDTD
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public IList<IIchDTDInfo> Register(IUnityContainer container, IchDTDLocator ichDtdLocator)
        {
            var result = new List<IIchDTDInfo>();

            try
            {
                // Reading item.Value creates the MEF part here. A failing package constructor
                // aborts the whole registration.
                foreach (Lazy<VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage> item in ichDtdLocator.AllIchDTDs)
                {
                    VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage pkg = item.Value;
                    Type pkgType = pkg.GetType();
                    // Create dependency-injection container for each target DLL (package) separately.
                    // Create one-one relationship between current ICH_DTD and its own dependency-injection container.
                    // Register the container as singleton level, making sure it is never destroyed.
                    string pkgName = pkgType.FullName;
                    // Each package gets its own child container, so packages can register the same
                    // interfaces differently without clashing. The parent holds a named reference
                    // to the child, keyed by the package's full type name, so it can be looked up
                    // later. Two packages with the same full type name would overwrite each
                    // other's entry.
                    IUnityContainer childContainer = container.CreateChildContainer();
                    container.RegisterInstance<IUnityContainer>(pkgName, childContainer, new ContainerControlledLifetimeManager());
                    // Order matters. The package registers its types first, then itself, and only
                    // then is BuildUp run. That way property injection can resolve both its own
                    // registrations and the package instance.
                    pkg.FluentUnityRegistration(childContainer);
                    // Register the package instance.
                    childContainer.RegisterInstance<VELTATIA.TRS.Common.Package.Interface.IClientMefPackage>(pkgName, pkg, new ContainerControlledLifetimeManager());
                    // Resolve the target properties and injection properties, 
                    // after the container and pkg were registered.
                    childContainer.BuildUp(pkgType, pkg);

                    // Checking IClientIchDtd implementation.
                    if (pkg.EctdIchDtd == null)
                    {
                        throw new NotImplementedException($"{pkgName} did not implement EctdIchDTD");
                    }

                    bool isOutDDDTD = false;
                    // A missing config file, a missing key or an unparsable value all leave the
                    // flag false.
                    bool.TryParse(pkg.Configuration?.AppSettings.Settings["OutdatedDTD"]?.Value, out isOutDDDTD);
                    IIchDTDInfo info = new IchDTDInfo(pkgName, pkg.EctdIchDtd.IchDtdVersion, isOutDDDTD);

                    result.Add(info);
                }

                // Returns null, not an empty list, when no package was found. Callers must check
                // for null.
                return result.Any() ? result : null;
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled) Log.Error("Register threw exception: ", ex);
                throw;
            }
        }
    }
}

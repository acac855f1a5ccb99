/*
 * Turns lazily imported client packages into registered ones. Each package is created and given a
 * child Unity container, which the parent stores under the full name of the package type. The
 * package is then built up from that child and described by an ElnerenDTDInfo. Any exception is
 * logged and rethrown, so registration stops at the first failing package.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;
using VELTATIA.TRS.Common.ELNEREN.Package.Interface;
using Unity.Lifetime;
using log4net;
using System.Reflection;
using VELTATIA.TRS.Common.Win.Interface;

namespace VELTATIA.TRS.Common.ELNEREN.Package.Logic
{
    /// <summary>
    /// Registers each client package found by a ElnerenDTDLocator in its own child container and
    /// reports its version and outdated flag.
    /// </summary>
    public class RegisterAllElnerenDTD
    {
        public IList<IElnerenDTDInfo> Register(IUnityContainer container, ElnerenDTDLocator elnerenDtdLocator)
        {
            List<IElnerenDTDInfo> elnerenDtdInfoList = new List<IElnerenDTDInfo>();
            try
            {
                foreach (Lazy<IClientMefPackage> elnerenDtdLazy in elnerenDtdLocator.AllElnerenDTDs)
                {
                    // Reading Value is where MEF actually constructs the package.
                    IClientMefPackage elnerenDtd = elnerenDtdLazy.Value;
                    Type mefPackageType = elnerenDtd.GetType();
                    String mefPackageKey = mefPackageType.FullName;

                    IUnityContainer packageContainer = container.CreateChildContainer();
                    // For example, a package of type A.B.Pkg is found in the parent container
                    // under the name A.B.Pkg.
                    container.RegisterInstance(mefPackageKey,   packageContainer,   new ContainerControlledLifetimeManager());

                    // The package registers its services in the child first, so that BuildUp below
                    // can inject them into its properties.
                    elnerenDtd.FluentUnityRegistration(packageContainer);
                    packageContainer.RegisterInstance(mefPackageKey,
                                                     (Common.Package.Interface.IClientMefPackage)elnerenDtd,
                                                     new ContainerControlledLifetimeManager()); // ClientMef Pakage locator
                    // BuildUp uses the concrete type, so [Dependency] properties declared on the
                    // package's own class are filled.
                    packageContainer.BuildUp(mefPackageType, elnerenDtd);

                    // Every package must provide EctdElnerenDtd after BuildUp; otherwise Register
                    // fails for all packages.
                    if (elnerenDtd.EctdElnerenDtd == null)
                    {
                        throw new NotImplementedException(mefPackageKey + " did not implement EctdElnerenDTD");
                    }
                    bool isOutdatedEctdDtdDetected = false;
                    // TryParse leaves the flag false when Configuration, the OutdatedDTD entry or
                    // its value is missing or not a boolean. The value "True" in any letter case
                    // gives true.
                    bool.TryParse(elnerenDtd.Configuration?.AppSettings.Settings["OutdatedDTD"]?.Value, out isOutdatedEctdDtdDetected);                    
                    IElnerenDTDInfo elnerenDtdInfo = new ElnerenDTDInfo(mefPackageKey, elnerenDtd.EctdElnerenDtd.ElnerenDtdVersion, isOutdatedEctdDtdDetected);
                    elnerenDtdInfoList.Add(elnerenDtdInfo);
                }
                // An empty result becomes null, so callers must test for null rather than for an
                // empty list.
                return elnerenDtdInfoList.Any() ? elnerenDtdInfoList : null;
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled) Log.Error("Register threw exception: ", ex);
                throw;
            }
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}

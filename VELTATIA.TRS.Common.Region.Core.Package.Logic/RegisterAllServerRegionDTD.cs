/*
 * Turns each discovered server package into Unity registrations and a RegionDTDInfo summary. Every
 * package gets its own child container, which is registered in the parent under the package type's
 * full name. The package then registers its own types into that child container and is itself
 * registered there under the same name. Exceptions are logged and rethrown, and any registrations
 * already made stay in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VELTATIA.TRS.Common.Win.Interface;
using log4net;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using Unity.Lifetime;
using Unity;

namespace VELTATIA.TRS.Common.Region.Core.Package.Logic
{
    public class RegisterAllServerRegionDTD 
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public IList<IRegionDTDInfo> Register(IUnityContainer container, ServerRegionDTDLocator regionDtdLocator)
        {
            
            var regionInfo = new List<IRegionDTDInfo>();
            try
            {
                foreach (var lazyMefPackage in regionDtdLocator.AllRegionDTDs)
                {
                    // Reading Value creates the package instance, so any failure in creating it
                    // surfaces here and goes to the catch block.
                    var mefPackage = lazyMefPackage.Value;
                    var type = mefPackage.GetType();
                    var mefPackageTypeFullName = type.FullName;
                    var childContainer = container.CreateChildContainer();
                    container.RegisterInstance(mefPackageTypeFullName, childContainer, new ContainerControlledLifetimeManager());
                    mefPackage.FluentUnityRegistration(childContainer);
                    bool isOutdated = false;
                    string description = string.Empty;
                    bool isDefaultDTDSchema = false;
                    // A null Configuration or a missing key yields null, which TryParse rejects,
                    // leaving the flag false. For example, "True" gives true and "yes" gives
                    // false.
                    bool.TryParse(mefPackage.Configuration?.AppSettings.Settings["OutdatedDTD"]?.Value, out isOutdated);
                    bool.TryParse(mefPackage.Configuration?.AppSettings.Settings["DefaultDTDSchema"]?.Value, out isDefaultDTDSchema);
                    var regionDTDInfo = new RegionDTDInfo(mefPackageTypeFullName, mefPackage.EctdRegionDtd.Name, mefPackage.EctdRegionDtd.RegionDTDVersion, isOutdated,description, mefPackage.EctdRegionDtd.GuidanceNumber, mefPackage.EctdRegionDtd.DTDSchemaVersion, isDefaultDTDSchema);
                    regionInfo.Add(regionDTDInfo);
                    childContainer.RegisterInstance<VELTATIA.TRS.Common.Package.Interface.IServerMefPackage>(mefPackageTypeFullName, mefPackage, new ContainerControlledLifetimeManager());
                }

                // Callers get null, not an empty list, when no packages were found.
                return regionInfo.Any()? regionInfo : null ;
            }
            catch (Exception e)
            {
                if(Log.IsErrorEnabled) Log.Error("Register threw exception: ",e);
                throw;
            }
        }
    }
}

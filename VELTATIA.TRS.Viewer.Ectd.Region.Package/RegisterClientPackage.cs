/*
 * Lets each package found by PackageLocator add its own registrations to a Unity container,
 * logging each package's type name first. If one package fails, the error is logged and rethrown,
 * so the packages after it are not registered.
 */
using VELTATIA.TRS.Common.Package.Interface;
using System;
using System.Reflection;

namespace VELTATIA.TRS.Viewer.Ectd.Region.Package
{
    public class RegisterClientPackage
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public void Register(global::Unity.IUnityContainer container, PackageLocator regionDtdLocator)
        {
            try
            {
                foreach (Lazy<IClientMefPackage> mPackage in regionDtdLocator.MefPackages)
                {
                    // Reading Value creates the package here, so constructor errors are raised
                    // inside this loop.
                    IClientMefPackage packObj = mPackage.Value;
                    Type packageType = packObj.GetType();
                    string packageName = packageType.FullName;
                    Log.Info("Register all... " + packageName);
                    packObj.FluentUnityRegistration(container);
                }            
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("Register threw exception: ", ex);
                throw;
            }
        }
    }
}

using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using log4net;
using Microsoft.Extensions.Configuration;
using GARVANEX.License.Interface;
using Unity;
using Unity.Lifetime;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.API.Package;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Configuration.Logic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Utility;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

namespace VELTATIA.TRS.API.Core
{
    /// <summary>
    /// Wires the API core services that every plugin's controllers and business types use. They go
    /// into the parent of the package's container, the root that serves the controllers, so that
    /// every plugin's container sees them. With no lifetime manager, every resolve builds a new
    /// instance.
    /// </summary>
    public class ApiCorePluginPackage : PluginPackage, IPluginPackage
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Overriden Members
        /// <summary>
        /// Name of plugin package
        /// </summary>
        public override string PackageName => "API Core";

        /// <summary>
        /// Fluent configuration of unity
        /// </summary>
        public override bool FluentConfigurationOfUnity(IUnityContainer container, IConfiguration configuration, string rootPath)
        {
            var root = container.Parent ?? container;

            root.RegisterType<IUser, TrsUser>()
                .RegisterType<ILoginService, ApiLoginService>()
                .RegisterType<IServiceHelper, ApiServiceHelper>()
                .RegisterType<IUserDomainService, UserDomainService>()
                .RegisterType<IAuditTrailManager, AuditTrailManager>()
                .RegisterType<Common.Configuration.Interface.IConfig, Config>()
                .RegisterType<Common.Data.Interface.IProperty, Property>()
                .RegisterType<Common.Core.Interface.NoticationMessage.INotificationMessage, Common.Core.Logic.NoticationMessage.NotificationMessage>()
                .RegisterType<IDmsCredentialProvider, DmsCredentialProvider>()
                .RegisterType<IUserService, UserService>()
                // One resource table, loaded when the service is built, serves every caller.
                .RegisterType<IResourceService, ApiResourcesService>(new ContainerControlledLifetimeManager())
                // Every DMS meta repository the API's classes create carries the logged-on user's DMS credential.
                .RegisterFactory<Func<IDmsMetaRepository>>(c => new Func<IDmsMetaRepository>(() =>
                {
                    var repository = c.Resolve<IDmsMetaRepository>();
                    repository.LoggedOnUser = c.Resolve<IDmsCredentialProvider>().GetDmsCredential();
                    return repository;
                }))
                // The properties of one user or group by name (the notification settings' per-user properties).
                .RegisterInstance<Func<string, IPropertyService>>(name => root.BuildUp(new PropertyService(name)))
                // A user stays in the session cache past its request, so the users the classes create
                // resolve their repositories from the root, not from the request's (then disposed) scope.
                .RegisterFactory<Func<TrsUser>>(c => new Func<TrsUser>(() => root.Resolve<TrsUser>()))
                // The setting of a dashboard widget by its name: an exported setting by its registration
                // name, any other widget's a multi-record one.
                .RegisterInstance<Func<string, WidgetSettingModel>>(name => root.IsRegistered<WidgetSettingModel>(name) ? root.Resolve<WidgetSettingModel>(name) : new MultiRecordsWidgetSettingModel());
            foreach (var type in GetType().Assembly.GetTypes().Where(t => t.GetCustomAttributes<ExportAttribute>().Any(e => e.ContractType == typeof(MultiRecordsWidgetSettingModel))))
            {
                root.RegisterType(typeof(WidgetSettingModel), type, ((WidgetSettingModel)Activator.CreateInstance(type)).RegistrationName);
            }

            // The licence of each product that LicenseBusiness asks (all read from the LicenseFile setting,
            // as AppSetting's License...ConfigPath say), the ISM licence itself, and the licence count check.
            foreach (var product in new[] { TrsProducts.ISM, TrsProducts.Viewer, TrsProducts.eCTDXPress, TrsProducts.RPS })
            {
                root.RegisterType<ILicenseService, LicenseService>(product.ToString(), new ContainerControlledLifetimeManager());
            }
            root.RegisterFactory<ILicense>(nameof(TrsProducts.ISM), c => c.Resolve<ILicenseService>(nameof(TrsProducts.ISM)).License)
                .RegisterType<ICSCLicense, GARVANEXLicense>(nameof(TrsProducts.ISM))
                .RegisterType<ICSCLicense, GARVANEXLicense>(nameof(TrsProducts.Viewer));

            if (Log.IsDebugEnabled)
            {
                Log.Debug($"{PackageName}: core services registered.");
            }

            return true;
        }
        #endregion
    }
}

/*
 * Wires the viewer into the API host's Unity container. FluentConfigurationOfUnity maps service
 * and data-access interfaces to their implementations, then finds command and copy-file handler
 * types in this assembly by convention and registers each under its own name. Initialize takes the
 * viewer database connection string from the host configuration when the viewer configuration
 * names none. It then resolves the viewer package directory, loads MEF parts from that directory,
 * and registers a singleton DTDInformation that lists the eCTD, eCTD 4 and EAEU region folders
 * found there.
 */
using GARVANEX.License.Interface;
using VELTATIA.TRS.API.Package;
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Commands;
using VELTATIA.TRS.API.Viewer.Plugin.Business.FileHandling;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Outline;
using VELTATIA.TRS.API.Viewer.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Utility;
using VELTATIA.TRS.Common.Utility.Misc;
using VELTATIA.TRS.Common.Package.Logic;
using VELTATIA.TRS.Viewer.Administration.Service.Contract;
using VELTATIA.TRS.Viewer.Administration.Service.Impl;
using VELTATIA.TRS.Viewer.AuditTrail.Service.Contract;
using VELTATIA.TRS.Viewer.AuditTrail.Service.Impl;
using VELTATIA.TRS.Viewer.AuthToken;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Dossier.DataAccess;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using VELTATIA.TRS.Viewer.Dossier.Service.Impl;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.eCTDXPress.Service.Contract;
using VELTATIA.TRS.Viewer.eCTDXPress.Service.Impl;
using VELTATIA.TRS.Viewer.EctdDossier.Service.Contract;
using VELTATIA.TRS.Viewer.EctdDossier.Service.Impl;
using VELTATIA.TRS.Viewer.JobView.Service.Contract;
using VELTATIA.TRS.Viewer.JobView.Service.Impl;
using VELTATIA.TRS.Viewer.License;
using VELTATIA.TRS.Viewer.NonEctdDossier.Service.Contract;
using VELTATIA.TRS.Viewer.NonEctdDossier.Service.Impl;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.SubmissionGateway.Service.Contract;
using VELTATIA.TRS.Viewer.SubmissionGateway.Service.Impl;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
using VELTATIA.TRS.Viewer.UserManagement.Service.Impl;
using log4net;
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using System.Composition;
using System.Composition.Convention;
using System.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Unity;
using Unity.Lifetime;


namespace VELTATIA.TRS.API.Viewer.Plugin
{
    /// <summary>
    /// The viewer's plugin package: one method holds the Unity registrations, the other sets up
    /// settings, MEF parts and region data.
    /// </summary>
    public class ViewerPluginPackage : PluginPackage
    {
        /// <summary>
        /// Logger named after the declaring type, which reflection finds when the class is
        /// initialized.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public override string PackageName => "Viewer Plugin";
        /// <summary>
        /// Registers every mapping with RegisterType and no lifetime manager, so Unity builds a new
        /// instance on each resolve; convention-based registration follows, and the method always
        /// returns true.
        /// </summary>
        public override bool FluentConfigurationOfUnity(IUnityContainer container, IConfiguration configuration, string rootPath)
        {
            container.RegisterType<ILicense, LicenseUtility>();
            container.RegisterType<ILicenseManagement, LicenseManagement>();

            container.RegisterType<IDmsAccessIdentity, Business.ApiDmsAccessIdentity>();

            container.RegisterType<IAdministrationService, AdministrationService>();
            container.RegisterType<IAuditTrailService, AuditTrailService>();
            container.RegisterType<IDossierService, DossierService>();
            container.RegisterType<IEctdDossierService, EctdDossierService>();
            container.RegisterType<IJobViewService, JobViewService>();
            container.RegisterType<INonEctdDossierService, NonEctdDossierService>();
            container.RegisterType<IUserManagementService, UserManagementService>();
            container.RegisterType<IESGNextGenAppService, ESGNextGenAppService>();
            container.RegisterType<IAuthenticationService, Business.AuthenticationService>();
            container.RegisterType<IEctdXPressService, EctdXPressService>();
            container.RegisterType<ICSCLicense, GARVANEXLicense>();
            container.RegisterType<IDossierSearchDBAccess, DossierSearchDBAccess>();
            container.RegisterType<IAdvancedSearchDBAccess, AdvancedSearchDBAccess>();
            // The three outline classes are all registered as EctdOutlineBusness and told apart
            // only by name, so resolving with one of these three names picks the eCTD, eCTD 4 or
            // EAEU variant.
            container.RegisterType<EctdOutlineBusness, EctdOutlineBusness>("eCTDOutlineBusness");
            container.RegisterType<EctdOutlineBusness, Ectd4OutlineBusness>("eCTD4OutlineBusness");
            container.RegisterType<EctdOutlineBusness, EAEUOutlineBusness>("EAEUOutlineBusness");

            RegisterCommands(container);
            RegisteFileHandler(container);
            return true;
        }

        /// <summary>
        /// Reads host and viewer settings, resolves the package path, loads the MEF parts and
        /// region data, and only then hands over to the base initialization.
        /// </summary>
        public override bool Initialize(IUnityContainer container, IConfiguration configuration, string rootPath)
        {
            // Records the plugin assembly's file path, file name included, in ViewerAppSettings
            // before any viewer setting is read below.
            ViewerAppSettings.AppPath = GetType().Assembly.Location;
            // The viewer's DB session reads the viewer setting "ConnectionString"; where the viewer config names none, it is the program's database.
            if (string.IsNullOrEmpty(ViewerAppSettings.GetConfigValue("ConnectionString", string.Empty))) ViewerAppSettings.Configuration?.AppSettings.Settings.Add("ConnectionString", configuration["ConnectionStrings:TRS50"]);
            // NestedDir comes from the host configuration, while the three values below come from
            // the viewer configuration. The directory and DLL patterns have defaults, but the
            // package path defaults to empty, which the next block treats as relative.
            var nestedDir = configuration["ApiPlugins:Packages:NestedDir"];
            var viewerPackagePath = ViewerAppSettings.GetViewerConfigValue<string>("ApiViewerPluginPackagePath", string.Empty);
            var viewerDirPattern = ViewerAppSettings.GetViewerConfigValue<string>("ApiViewerDirPattern", "VELTATIA.TRS.Viewer.*.MEF");
            var viewerDllPattern = ViewerAppSettings.GetViewerConfigValue<string>("ApiViewerDllPattern", "*.MEF.dll");

            // A relative or empty package path is combined with rootPath; a rooted path skips this
            // block and is used as configured.
            if (!Path.IsPathRooted(viewerPackagePath))
            {
                if (!Path.IsPathRooted(viewerPackagePath))
                {
                    viewerPackagePath = Path.Combine(rootPath, viewerPackagePath);
                }

                // Get version from current package
                var currentAssemblyDir = Path.GetDirectoryName(GetType().Assembly.Location);
                // Replace removes every occurrence of the NestedDir text, not only a trailing one.
                // Example: for "/app/Plugins/Viewer/bin" with NestedDir "/bin", this gives
                // "/app/Plugins/Viewer".
                if (!string.IsNullOrEmpty(nestedDir))
                {
                    currentAssemblyDir = currentAssemblyDir.Replace(nestedDir, "");
                }
                // Keeps the text after the last separator, so "/app/Plugins/Viewer" gives
                // "Viewer"; with no separator, LastIndexOf returns -1 and the whole string is
                // kept.
                currentAssemblyDir = currentAssemblyDir.Substring(currentAssemblyDir.LastIndexOf(Path.DirectorySeparatorChar) + 1);

                viewerPackagePath = Path.Combine(viewerPackagePath, currentAssemblyDir, viewerPackagePath);
            }

            // The check skips building the formatted message when info logging is off.
            if(Log.IsInfoEnabled)
            {
                Log.InfoFormat("{0} Packages Path: {1}", PackageName, viewerPackagePath);
            }

            // The container goes to the shared DIContainerAccess instance before the MEF parts are
            // loaded through that same instance.
            DIContainerAccess.Instance.RegisterInstance(container);
            // Passes the resolved package path, the directory pattern, the nested directory and
            // the DLL pattern.
            DIContainerAccess.Instance.RegisterMEFParts(viewerPackagePath,
                viewerDirPattern,
                nestedDir,
                viewerDllPattern,
                true);
            // Region discovery scans the same resolved package path the MEF parts were loaded
            // from.
            RegisterDtdInstance(container, viewerPackagePath);

            // Base initialization runs last, after the connection string, MEF parts and DTD
            // information are in place.
            return base.Initialize(container, configuration, rootPath);
        }

        /// <summary>
        /// Scans the package path for three directory patterns, turns each matching directory name
        /// into a region code, and registers the result as one shared DTDInformation instance.
        /// </summary>
        private void RegisterDtdInstance(IUnityContainer container, string viewerPackagePath)
        {
            DTDInformation dtd = new DTDInformation();
            DirectoryUtilities directoryUtilities = new DirectoryUtilities();
            List<string> viewerRegions = directoryUtilities.GetPluginDirectories(viewerPackagePath, "VELTATIA.TRS.Viewer.Ectd.Region.*.MEF", "");
            List<string> viewerEctd4Regions = directoryUtilities.GetPluginDirectories(viewerPackagePath, "VELTATIA.TRS.Viewer.Ectd4.Region.*.MEF", "");
            List<string> viewerEAEURegions = directoryUtilities.GetPluginDirectories(viewerPackagePath, "VELTATIA.TRS.Viewer.EAEU.MEF", "");
            // A null list and an empty list both fail the ?.Count > 0 test, so in either case
            // EctdRegions keeps its null default.
            if (viewerRegions?.Count > 0)
            {
                // The dots in the pattern are unescaped, so they match any character. The lazy
                // group takes the region code, e.g. "VELTATIA.TRS.Viewer.Ectd.Region.EU.MEF" gives
                // "EU". A non-matching path yields an empty string.
                dtd.EctdRegions = viewerRegions.Select(d => Regex.Match(d, "VELTATIA.TRS.Viewer.Ectd.Region.(.*?).MEF").Groups[1].Value).ToList();
            }

            if (viewerEctd4Regions?.Count > 0)
            {
                // Same extraction for eCTD 4: a folder named
                // "VELTATIA.TRS.Viewer.Ectd4.Region.US.MEF" gives "US".
                dtd.Ectd4Regions = viewerEctd4Regions.Select(d => Regex.Match(d, "VELTATIA.TRS.Viewer.Ectd4.Region.(.*?).MEF").Groups[1].Value).ToList();
            }

            // EAEU has no per-region folders, so finding the EAEU directory sets a fixed list with
            // the single entry "EAEU".
            if (viewerEAEURegions?.Count > 0)
            {
                dtd.EAEURegions = new() { "EAEU" };
            }

            // ContainerControlledLifetimeManager makes this object a singleton, so every resolve
            // of DTDInformation returns this same instance.
            container.RegisterInstance(dtd, new ContainerControlledLifetimeManager());
        }
        /// <summary>
        /// Builds a temporary System.Composition container over this assembly whose convention
        /// exports each type derived from ICommand, then takes one instance of each and registers
        /// its type in Unity.
        /// </summary>
        private void RegisterCommands(IUnityContainer container)
        {
            var conventions = new ConventionBuilder();
            conventions.ForTypesDerivedFrom<ICommand>().Export<ICommand>();

            var config = new ContainerConfiguration().WithAssembly(GetType().Assembly, conventions);

            var commandProviders = config.CreateContainer().GetExports<ICommand>();

            foreach (var commandProvider in commandProviders)
            {
                // Each instance is used only to read its runtime type and Name; Unity builds new
                // instances when a command is resolved. Two commands with the same Name share one
                // registration key, and the later one replaces the earlier.
                container.RegisterType(typeof(ICommand), commandProvider.GetType(), commandProvider.Name);
            }
        }

        /// <summary>
        /// Works like RegisterCommands but for types derived from AbstractCopyFile, keyed by
        /// RegistrationName, and also publishes the list of those names.
        /// </summary>
        private void RegisteFileHandler(IUnityContainer container)
        {
            var conventions = new ConventionBuilder();
            conventions.ForTypesDerivedFrom<AbstractCopyFile>().Export<AbstractCopyFile>();

            var config = new ContainerConfiguration().WithAssembly(GetType().Assembly, conventions);

            var copyFileHandlers = config.CreateContainer().GetExports<AbstractCopyFile>();

            foreach (var copyHandler in copyFileHandlers)
            {
                // Handlers with the same RegistrationName share one key, so the later registration
                // replaces the earlier.
                container.RegisterType(typeof(AbstractCopyFile), copyHandler.GetType(), copyHandler.RegistrationName);
            }

            // The names are read from the exported handlers, the same values used as registration
            // keys above, so this list can hold duplicates that Unity's registrations do not.
            var extHandlerInfo = new ExtHandlerInfo
            {
                Handlers = copyFileHandlers.Select(h => h.RegistrationName).ToArray()
            };
            // RegisterInstance with no lifetime manager keeps the instance in Unity's
            // container-controlled lifetime, so every resolve of ExtHandlerInfo returns this
            // object.
            container.RegisterInstance(extHandlerInfo);
        }
    }
}

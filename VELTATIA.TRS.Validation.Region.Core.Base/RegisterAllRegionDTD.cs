/*
 * Discovers region validation plugins, filters them by license and registers the accepted ones in
 * Unity. GetQualifiedValidationClientMefPackages composes a RegionDTDLocator over the plugin
 * folders and checks each export that carries metadata against the license service. It then adds
 * exports from the import without metadata, unless their type was rejected or is already present.
 * RegisterValidation gives each accepted package its own child container, lets the package
 * register its services, and returns a sorted description of every package that succeeded.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.Validation.Region.Core.Interface;
using log4net;
using Unity;
using Unity;
using Unity.Lifetime;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Package.Interface;

namespace VELTATIA.TRS.Validation.Region.Core.Base
{
    /// <summary>
    /// <para>1, All region DTD is a MEF plugin</para>
    /// <para>2, On bootstrapping, use RegisterAllRegionDTD to register all necessary plugins in the container</para>
    /// <para>3, RegisterAllRegionDTD queries license to see which plugins can be enabled. </para>
    /// </summary>
    public class RegisterAllRegionDTD
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The "Regional" named dependency is invoked once per discovery call to get the license
        /// service, so it must be set before GetQualifiedValidationClientMefPackages runs.
        /// </summary>
        [Dependency("Regional")]
        public Func<ILicenseService> GetLicenseService { get; set; }

        /// <summary>
        /// Shared lock object. The whole license check runs under it, so license queries from the
        /// parallel loop happen one at a time.
        /// </summary>
        private object _lock = "";
        /// <summary>
        /// Returns a list of licensed packages, or an empty sequence when none qualify. An error
        /// for a single export is logged and that export is skipped, while composition errors
        /// propagate to the caller.
        /// </summary>
        public IEnumerable<IValClientMefPackage> GetQualifiedValidationClientMefPackages(List<string> regionPluginDirs, string PluginDllPattern)
        {
            var licenseService = GetLicenseService();
            var composeRegionDTDLocatoration = new ComposeRegionDTDLocator();
            var rejectedClientMefPackages =
                new ConcurrentDictionary<string, bool>();
            var clientMefPackages =
                new ConcurrentBag<IValClientMefPackage>();

            RegionDTDLocator dtdLocator = new RegionDTDLocator();
            dtdLocator = composeRegionDTDLocatoration.Compose(dtdLocator, regionPluginDirs, PluginDllPattern);

            // First pass, over exports with metadata. Reading Value creates the package instance.
            // A package whose metadata is null is dropped here but can still be added by the
            // second pass.
            Parallel.ForEach(dtdLocator.AllRegionDTDsMetadata, exportMefPackage =>
            {
                try
                {
                    var mefPackage = exportMefPackage.Value;
                    var metadata = exportMefPackage.Metadata;
                    if (metadata == null)
                    {
                        return;
                    }

                    lock (_lock)
                    {
                        var region = metadata.Region;
                        var version = metadata.Version;

                        var supportRegionAsModule =
                            licenseService.SupportRegionAsModule(region, version, true, "Server");
                        if (supportRegionAsModule == false)
                        {
                            var type = mefPackage.GetType();
                            var fullName = type.FullName;
                            // Rejected packages are remembered by full type name so the second
                            // pass can skip the same type when it appears in the import without
                            // metadata.
                            rejectedClientMefPackages.TryAdd(fullName, supportRegionAsModule);
                            Log.Fatal($"The client isn't licensed to {region}-{version}");
                            return;
                        }

                        clientMefPackages.Add(mefPackage);
                    }
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetQualifiedClientMefPackages threw exception: ", ex);
                    }
                }
            });

            // Second pass, over the exports without metadata. A type is added only if it was not
            // rejected and no package with the same full type name is already in the bag, so a
            // type accepted in the first pass is not added twice. For example, if licensed type A
            // and rejected type B both appear again here, only A is in the result.
            Parallel.ForEach(dtdLocator.AllRegionDTDs, exportMefPackage =>
            {
                try
                {
                    var mefPackage = exportMefPackage.Value;
                    var type = mefPackage.GetType();
                    var fullName = type.FullName;
                    // TryGetValue overwrites this value with the stored flag when the name is
                    // found. Only false is ever stored, so any hit means the type was rejected.
                    var supportRegionAsModule = true;
                    if (rejectedClientMefPackages.TryGetValue(fullName, out supportRegionAsModule))
                    {
                        if (supportRegionAsModule == false)
                        {
                            return;
                        }
                    }

                    var duplicateFound = clientMefPackages.Any(t => fullName.Equals(t.GetType().FullName));
                    if (duplicateFound)
                    {
                        return;
                    }

                    clientMefPackages.Add(mefPackage);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("GetQualifiedClientMefPackages threw exception: ", ex);
                    }
                }
            });

            // Returns an empty sequence, not an empty list, when nothing qualified.
            if (!clientMefPackages.Any()) return Enumerable.Empty<IValClientMefPackage>();
            return clientMefPackages.ToList();
        }
        
        /// <summary>
        /// Registers each package and returns their descriptions sorted by RegionName, then by
        /// RegionDTDVersion, as strings, so version "10.0" sorts before "3.3". A package that fails
        /// at any step is logged and left out of the result, but the registrations already made for
        /// it stay in the container. Only a failure outside the per-package block, such as in
        /// enumerating the input, is rethrown.
        /// </summary>
        public IList<IRegionDTDInfo> RegisterValidation(IUnityContainer container, IEnumerable<IValClientMefPackage> clientMefPackages)
        {
            var allClientRegionDTDs = new ConcurrentBag<IRegionDTDInfo>();

            try {
                foreach (var clientMefPackage in clientMefPackages) {
                    var fullName = string.Empty;
                    try {
                        var type = clientMefPackage.GetType();
                        fullName = type.FullName;

                        // A package assembly without an AssemblyDescription attribute fails here
                        // with a null reference and is skipped by the catch below.
                        string regionDescription = ((AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(type.Assembly, typeof(AssemblyDescriptionAttribute))).Description;

                        
                        // Each package gets its own child container, stored on the parent under
                        // the package's full type name, which keeps its registrations apart from
                        // other packages. The package registers its own services into that
                        // container and is itself registered there, then BuildUp injects its
                        // dependencies. EctdRegionDtd is checked only after all of this.
                        var mefPackageContainer = container.CreateChildContainer();
                        container.RegisterInstance(fullName, mefPackageContainer, new ContainerControlledLifetimeManager());
                        clientMefPackage.FluentUnityRegistration(mefPackageContainer);
                        mefPackageContainer.RegisterInstance<IClientMefPackage>(fullName, clientMefPackage, new ContainerControlledLifetimeManager());
                        mefPackageContainer.BuildUp(type, clientMefPackage);
                        
                        // A package with no region DTD counts as failed. The exception is caught
                        // just below, and the package is left out of the result.
                        if (clientMefPackage.EctdRegionDtd == null)
                        {
                            Log.Fatal($"{fullName} did not implement ValidationRegionDtd");
                            throw new NotImplementedException($"{fullName} did not implement ValidationRegionDtd");
                        }

                        var isOutdatedDTD = false;
                        var isDefaultSchema = false;
                        // A missing configuration, a missing key or an unparsable value leaves
                        // both flags false.
                        bool.TryParse(clientMefPackage.Configuration?.AppSettings.Settings["OutdatedDTD"]?.Value,
                            out isOutdatedDTD);
                        bool.TryParse(clientMefPackage.Configuration?.AppSettings.Settings["DefaultDTDSchema"]?.Value,
                            out isDefaultSchema);
                        var checksum = clientMefPackage.Configuration?.AppSettings.Settings["RegionalDTDChecksum"]?.Value;
                        IRegionDTDInfo regionalDTD = new RegionDTDInfo(fullName, clientMefPackage.EctdRegionDtd.Name,
                            clientMefPackage.EctdRegionDtd.RegionDTDVersion, isOutdatedDTD, regionDescription,
                            clientMefPackage.EctdRegionDtd.GuidanceNumber, clientMefPackage.EctdRegionDtd.DTDSchemaVersion,
                            isDefaultSchema, checksum);
                        allClientRegionDTDs.Add(regionalDTD);

                        Log.Info($"Register success for package: {fullName}");
                    } catch (Exception ex) {
                        Log.Error($"Register error for package: {fullName}", ex);
                    }
                }
                // The Any check only chooses between the sorted list and a new empty list.
                return allClientRegionDTDs.Any() ? allClientRegionDTDs.OrderBy(x => x.RegionName).ThenBy(x => x.RegionDTDVersion).ToList() : new List<IRegionDTDInfo>();
            } catch (Exception ex) {
                if (Log.IsErrorEnabled) {
                    Log.Error("Register threw exception: ", ex);
                }
                throw;
            }
        }
    }
}

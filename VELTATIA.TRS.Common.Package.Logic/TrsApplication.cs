using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Win.Interface;

namespace VELTATIA.TRS.Common.Package.Logic
{
    /// <summary>
    /// The running application's view of its plug-in packages. The RegisterAll*DTD classes give
    /// every package a child container, registered in the root container under the package's
    /// full type name, and register the package in it under the same name; the DTD infos they
    /// return are added here. A package is then found by its DTD info's FullName.
    /// </summary>
    public class TrsApplication : ITrsApplication
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IUnityContainer _container;
        private readonly List<IRegionDTDInfo> _regionDtdInfos = new List<IRegionDTDInfo>();
        private readonly List<IIchDTDInfo> _ichDtdInfos = new List<IIchDTDInfo>();
        private readonly List<IElnerenDTDInfo> _elnerenDtdInfos = new List<IElnerenDTDInfo>();

        public TrsApplication(IUnityContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        /// <summary> The application's name (the program assembly's); its settings are keyed by it. </summary>
        public string Name => typeof(TrsApplication).Assembly.GetName().Name;

        public IEnumerable<IRegionDTDInfo> RegionDtdInfos => _regionDtdInfos;

        public IEnumerable<IIchDTDInfo> IchDtdInfos => _ichDtdInfos;

        public IEnumerable<IElnerenDTDInfo> ElnerenDtdInfos => _elnerenDtdInfos;

        /// <summary> Each region once (names compared without case), in registration order. </summary>
        public IEnumerable<string> Regions => _regionDtdInfos.Select(r => r.RegionName).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

        /// <summary> Adds the DTD infos a RegisterAll*DTD call returned (null adds nothing). </summary>
        public void AddDtdInfos(IEnumerable<IRegionDTDInfo> regionDtdInfos, IEnumerable<IIchDTDInfo> ichDtdInfos, IEnumerable<IElnerenDTDInfo> elnerenDtdInfos)
        {
            if (regionDtdInfos != null) _regionDtdInfos.AddRange(regionDtdInfos);
            if (ichDtdInfos != null) _ichDtdInfos.AddRange(ichDtdInfos);
            if (elnerenDtdInfos != null) _elnerenDtdInfos.AddRange(elnerenDtdInfos);
        }

        /// <summary> Region names compare without case, versions exactly. Null when none matches. </summary>
        public IClientMefPackage FindRegionMefPackage(string region, string version)
        {
            var info = _regionDtdInfos.FirstOrDefault(r => IsRegion(r, region) && r.RegionDTDVersion == version);
            return info == null ? null : FindMEFPackage(info.FullName);
        }

        public IClientMefPackage FindIchMefPackage(string version)
        {
            var info = _ichDtdInfos.FirstOrDefault(i => i.IchDTDVersion == version);
            return info == null ? null : FindMEFPackage(info.FullName);
        }

        public IClientMefPackage FindElnerenMefPackage(string version)
        {
            var info = _elnerenDtdInfos.FirstOrDefault(e => e.ElnerenDTDVersion == version);
            return info == null ? null : FindMEFPackage(info.FullName);
        }

        /// <summary>
        /// The package registered under <paramref name="fullName"/> in its own child container, or
        /// null when no package has that name.
        /// </summary>
        public IClientMefPackage FindMEFPackage(string fullName)
        {
            if (string.IsNullOrEmpty(fullName) || !_container.IsRegistered<IUnityContainer>(fullName)) return null;
            var child = _container.Resolve<IUnityContainer>(fullName);
            // Region, ICH and ELNEREN packages are registered under their own package interfaces,
            // all of which extend IClientMefPackage.
            var registration = child.Registrations.FirstOrDefault(r => r.Name == fullName && typeof(IClientMefPackage).IsAssignableFrom(r.RegisteredType));
            return registration == null ? null : child.Resolve(registration.RegisteredType, fullName) as IClientMefPackage;
        }

        /// <summary> The package of the region whose DTD schema has this version, or null. </summary>
        public IClientMefPackage FindRegionDTDSchemaMefPackage(string region, string version)
        {
            var info = _regionDtdInfos.FirstOrDefault(r => IsRegion(r, region) && r.DTDSchemaVersion == version);
            return info == null ? null : FindMEFPackage(info.FullName);
        }

        /// <summary>
        /// A regional file names either the DTD version or the schema version; both give the
        /// region DTD version. Throws when the region has no such version.
        /// </summary>
        public string FindRegionVersion(string region, string version)
        {
            var info = _regionDtdInfos.FirstOrDefault(r => IsRegion(r, region) && r.RegionDTDVersion == version)
                       ?? _regionDtdInfos.FirstOrDefault(r => IsRegion(r, region) && r.DTDSchemaVersion == version);
            if (info == null)
            {
                throw new ArgumentException($"No DTD version {version} is registered for region {region}.");
            }
            return info.RegionDTDVersion;
        }

        /// <summary> The value exported under <paramref name="contractName"/>, or the default of T. </summary>
        public T GetExportVlue<T>(string contractName)
        {
            if (!_container.IsRegistered<T>(contractName))
            {
                if (Log.IsDebugEnabled) Log.Debug($"No export {contractName} of {typeof(T).Name}");
                return default(T);
            }
            return _container.Resolve<T>(contractName);
        }

        private static bool IsRegion(IRegionDTDInfo info, string region)
        {
            return string.Equals(info.RegionName, region, StringComparison.OrdinalIgnoreCase);
        }
    }
}

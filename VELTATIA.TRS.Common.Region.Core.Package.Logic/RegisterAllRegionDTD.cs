using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Validation.Region.Core.Interface;
using VELTATIA.TRS.Common.Win.Interface;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using Unity;
using Unity.Lifetime;

namespace VELTATIA.TRS.Common.Region.Core.Package.Logic
{
    public class RegisterAllRegionDTD 
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency("Regional")]
        public Func<ILicenseService> GetLicenseService { get; set; }
        private object _lock = "";
        public IList<IRegionDTDInfo> Register(IUnityContainer container, IEnumerable<IClientMefPackage> clientMefPackages)
        {
            var regionInfos = new ConcurrentBag<IRegionDTDInfo>();
            
            try
            {                
                foreach (var clientMefPackage in clientMefPackages)
                {
                    var mefName = string.Empty;
                    try
                    {
                        var type = clientMefPackage.GetType();
                        mefName = type.FullName;
                        string regionDescription = ((AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(type.Assembly, typeof(AssemblyDescriptionAttribute))).Description;

                        var childContainer = container.CreateChildContainer();
                        
                        container.RegisterInstance(mefName, childContainer, new ContainerControlledLifetimeManager());
                        clientMefPackage.FluentUnityRegistration(childContainer);
                        childContainer.RegisterInstance<IClientMefPackage>(mefName, clientMefPackage, new ContainerControlledLifetimeManager());
                        childContainer.BuildUp(type, clientMefPackage);

                        if (clientMefPackage.EctdRegionDtd == null)
                        {
                            Log.Fatal(mefName + " did not implement EctdRegionDTD");
                            throw new NotImplementedException(mefName + " did not implement EctdRegionDTD");
                        }
                        bool isOutdated = false;
                        bool isDefaultDTDSchema = false;
                        bool.TryParse(clientMefPackage.Configuration?.AppSettings.Settings["OutdatedDTD"]?.Value, out isOutdated);
                        bool.TryParse(clientMefPackage.Configuration?.AppSettings.Settings["DefaultDTDSchema"]?.Value, out isDefaultDTDSchema);
                        string checksum = clientMefPackage.Configuration?.AppSettings.Settings["RegionalDTDChecksum"]?.Value;
                        var regionDTDInfo = new RegionDTDInfo(
                            mefName,
                            clientMefPackage.EctdRegionDtd.Name,
                            clientMefPackage.EctdRegionDtd.RegionDTDVersion,
                            isOutdated,
                            regionDescription,
                            clientMefPackage.EctdRegionDtd.GuidanceNumber,
                            clientMefPackage.EctdRegionDtd.DTDSchemaVersion,
                            isDefaultDTDSchema,
                            checksum);
                        regionInfos.Add(regionDTDInfo);
                        Log.Info($"Register success for package: {mefName}");

                    }
                    catch (Exception e)
                    {
                        Log.Error($"Register error for package: {mefName}", e);
                    }
                }

                return regionInfos.Any()? regionInfos.OrderBy(x => x.RegionName).ThenBy(x=> x.RegionDTDVersion).ToList() : new List<IRegionDTDInfo>();
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled) Log.Error("Register threw exception: ",e);
                throw;
            }
        }

        public IEnumerable<IClientMefPackage> GetQualifiedClientMefPackages(List<string> regionPluginDirs, string PluginDllPattern)
        {
            var licenseService = GetLicenseService();
            var composeRegionDTDLocator = new ComposeRegionDTDLocator();


            ConcurrentDictionary<string, bool> rejectedClientMefPackages = new ConcurrentDictionary<string, bool>();
            ConcurrentBag<IClientMefPackage > clientMefPackages = new ConcurrentBag<IClientMefPackage>();
            RegionDTDLocator regionDTDLocator = new RegionDTDLocator();
            regionDTDLocator = composeRegionDTDLocator.Compose<RegionDTDLocator>(regionDTDLocator, regionPluginDirs, PluginDllPattern);
            Parallel.ForEach(regionDTDLocator.AllRegionDTDsMetadata, (exportMefPackage) =>
            {
                try
                {
                    IClientMefPackage clientMefPackage = exportMefPackage.Value;
                    IRegionMefMetadata metadata = exportMefPackage.Metadata;
                    if (metadata == null) return;
                    lock (_lock)
                    {
                        var region = metadata.Region;
                        var version = metadata.Version;
                        var licensedToUseRegion = licenseService.SupportRegionAsModule(region, version, true, "Server");
                        if (!licensedToUseRegion)
                        {
                            var type = clientMefPackage.GetType();
                            var typeFullName = type.FullName;
                            rejectedClientMefPackages.TryAdd(typeFullName, licensedToUseRegion);
                            Log.Fatal("The client isn't licensed to " + region + "-" + version);
                            return;
                        }
                        clientMefPackages.Add(clientMefPackage);

                    }

                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetQualifiedClientMefPackages threw exception: ", e);
                }
            });
            Parallel.ForEach(regionDTDLocator.AllRegionDTDs, (exportMefPackage) =>
            {
                try
                {

                    IClientMefPackage clientMefPackage = exportMefPackage.Value;
                    var type = clientMefPackage.GetType();
                    var fullName = type.FullName;
                    bool licensedToUseRegion = true;
                    if (rejectedClientMefPackages.TryGetValue(fullName, out licensedToUseRegion))
                    {
                        if (!licensedToUseRegion)
                        {
                            return;
                        }
                    }

                    var alreadyExists = clientMefPackages.Any(t => fullName.Equals(t.GetType().FullName));
                    if (alreadyExists)
                        return;
                    clientMefPackages.Add(clientMefPackage);

                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetQualifiedClientMefPackages threw exception: ", e);
                }
            });
            if (!clientMefPackages.Any()) return Enumerable.Empty<IClientMefPackage>();
            return clientMefPackages.ToList();
        }
    }
}

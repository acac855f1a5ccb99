using System.Collections.Generic;
using VELTATIA.TRS.Common.Win.Interface;

namespace VELTATIA.TRS.Common.Package.Interface
{
    /// <summary> Finds the loaded plug-in packages by region, ICH or ELNEREN DTD version. </summary>
    public interface ITrsApplication
    {
        IEnumerable<IRegionDTDInfo> RegionDtdInfos { get; }
        IEnumerable<IIchDTDInfo> IchDtdInfos { get; }
        IEnumerable<IElnerenDTDInfo> ElnerenDtdInfos { get; }
        /// <summary> The names of the regions that have a DTD package. </summary>
        IEnumerable<string> Regions { get; }
        IClientMefPackage FindRegionMefPackage(string region, string version);
        IClientMefPackage FindIchMefPackage(string version);
        IClientMefPackage FindElnerenMefPackage(string version);
        /// <summary> The package registered under the DTD's full name. </summary>
        IClientMefPackage FindMEFPackage(string fullName);
        /// <summary> The package holding the schema of the region's DTD version, or null. </summary>
        IClientMefPackage FindRegionDTDSchemaMefPackage(string region, string version);
        /// <summary> The region DTD version the application knows for the given version text. </summary>
        string FindRegionVersion(string region, string version);
        T GetExportVlue<T>(string contractName);
    }
}

using System.Collections.Generic;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Win.Interface;

namespace VELTATIA.TRS.eCTD.Agent.Interface
{
    /// <summary>
    /// The application the eCTD jobs run in: the loaded region DTDs and the package of a region,
    /// ICH or ELNEREN DTD version, which the jobs take as their server package.
    /// </summary>
    public interface IAgentApplication
    {
        IEnumerable<IRegionDTDInfo> RegionDtdInfos { get; }
        IMefPackage FindRegionMefPackage(string region, string version);
        IMefPackage FindIchMefPackage(string version);
        IMefPackage FindElnerenMefPackage(string version);
    }
}

using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Win.Interface
{
    /// <summary>
    /// The running application as the DTD-aware parts see it: its name and the region, ICH and
    /// ELNEREN DTDs its packages registered.
    /// </summary>
    public interface ITrsApplication
    {
        string Name { get; }

        IEnumerable<IRegionDTDInfo> RegionDtdInfos { get; }

        IEnumerable<IIchDTDInfo> IchDtdInfos { get; }

        IEnumerable<IElnerenDTDInfo> ElnerenDtdInfos { get; }
    }
}

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.Common.Configuration.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Interface.File;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.Placeholder.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Package;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    public interface IClientRegionDtd : IClientRegion
    {
        bool IsDowngrading(string verOfPrevSub);
        string RegionDTDVersion { get; }
        int GuidanceNumber { get; }
        string DTDSchemaVersion { get; }
    }
}

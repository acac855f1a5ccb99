/*
 * Adds DTD details to the regional client: region DTD version, guidance number, schema version,
 * and a downgrade test against a previous submission's version string.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.WCF.DB.Objects;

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

/*
 * Adds DTD version data to a client region. DTDSchemaVersion defaults to RegionDTDVersion, and
 * IsDowngrading checks that version against the version used by a previous submission.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    public abstract class ClientRegionDtd : ClientRegion, Interface.IClientRegionDtd
    {
        public abstract string RegionDTDVersion { get; }

        public virtual int GuidanceNumber
        {
            get { return 100; }
        }

        public virtual string DTDSchemaVersion
        {
            get
            {
                return this.RegionDTDVersion;
            }
        }

        public virtual bool IsDowngrading(string verOfPrevSub)
        {
            VersionNumberHelper helper = new VersionNumberHelper();
            // Returns true only when VersionNumberHelper orders this region's DTD version before
            // the previous submission's version. Equal versions return false.
            return helper.Compare(this.RegionDTDVersion, verOfPrevSub) < 0;
        }
    }
}

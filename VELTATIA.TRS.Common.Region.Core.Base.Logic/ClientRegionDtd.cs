/*
 * Adds DTD details to a client region. GuidanceNumber defaults to 100, and DTDSchemaVersion
 * returns RegionDTDVersion, so overriding RegionDTDVersion sets both.
 */
using VELTATIA.TRS.Common.Region.Core.Base.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public abstract class ClientRegionDtd : ClientRegion, IClientRegionDtd
    {
        public virtual string RegionDTDVersion
        {
            get { throw new System.NotImplementedException(); }
        }

        public virtual int GuidanceNumber
        {
            get
            {
                return 100;
            }
        }
        public virtual string DTDSchemaVersion
        {
            get
            {
                return RegionDTDVersion;
            }
        }
    }
}

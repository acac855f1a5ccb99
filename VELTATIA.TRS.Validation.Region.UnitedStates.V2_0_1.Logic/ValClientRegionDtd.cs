/*
 * Overrides the base validation client to report BaseRegionDtd's version and guidance number and
 * to supply metadata variables.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;

namespace VELTATIA.TRS.Validation.Region.UnitedStates.V2_0_1.Logic
{
    public class ValClientRegionDtd : Base.Logic.ValClientRegionDtd
    {
        public override string RegionDTDVersion => BaseRegionDtd.RegionDTDVersion;

        public override int GuidanceNumber => BaseRegionDtd.GuidanceNumber;

        /// <summary>
        /// Each read builds a new instance rather than returning a cached one.
        /// </summary>
        public override IMetadataVariable MetadataVariable => new MetadataVariable();
    }
}

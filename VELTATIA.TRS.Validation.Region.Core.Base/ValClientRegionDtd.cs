/*
 * Adds DTD version details to a region. The schema version defaults to the DTD version, and the
 * guidance number defaults to 100.
 */
using VELTATIA.TRS.Validation.Region.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Validation.Region.Core.Base
{
    public abstract class ValClientRegionDtd : ValClientRegion, IValClientRegionDtd
    {
        #region IClientRegionDtd 成员
        public abstract string RegionDTDVersion { get; }

        public virtual int GuidanceNumber => 100;

        public virtual string DTDSchemaVersion => RegionDTDVersion;

        #endregion

        /// <summary>
        /// Compares this DTD version with the previous submission's version using
        /// VersionNumberHelper. A negative comparison result counts as a downgrade.
        /// </summary>
        public virtual bool IsDowngrading(string verOfPrevSub)
        {
            var verOfNewSub = RegionDTDVersion;
            var helper = new VersionNumberHelper();
            var result = helper.Compare(verOfNewSub, verOfPrevSub);
            return result < 0;
        }
    }
}

/*
 * Describes one registered region DTD package: its type name, region, DTD and schema versions,
 * guidance number, description, checksum, and whether it is outdated or the default.
 * RegisterAllRegionDTD.RegisterValidation builds one of these for each package that registers
 * successfully. Consumers read it through IRegionDTDInfo.
 */
using VELTATIA.TRS.Common.Win.Interface;

namespace VELTATIA.TRS.Validation.Region.Core.Base
{
    public class RegionDTDInfo : IRegionDTDInfo
    {
        #region "Constructors"

        /// <summary>
        /// Define initilizing Constructor not tied to a particular Instance
        /// </summary>
        public RegionDTDInfo(string fullName, string regionName,
            string regionDTDVersion, bool isOutdatedDTD, string regionDescription, int guidanceNumber, string dtdSchemaVersion, bool isDefaultRegion)
        {
            FullName = fullName;
            RegionName = regionName;
            RegionDTDVersion = regionDTDVersion;
            IsOutdatedDTD = isOutdatedDTD;
            RegionDescription = regionDescription;
            GuidanceNumber = guidanceNumber;
            DTDSchemaVersion = dtdSchemaVersion;
            DefaultDTDRegion = isDefaultRegion;
        }

        /// <summary>
        /// This constructor matches the first one and also sets the checksum, which the first one
        /// leaves null. RegisterValidation uses this overload and passes the RegionalDTDChecksum
        /// app setting, which can itself be null.
        /// </summary>
        public RegionDTDInfo(string fullName, string regionName,
            string regionDTDVersion, bool isOutdatedDTD, string regionDescription,
            int guidanceNumber, string dtdSchemaVersion, bool isDefaultRegion, string dtdChecksum)
        {
            FullName = fullName;
            RegionName = regionName;
            RegionDTDVersion = regionDTDVersion;
            IsOutdatedDTD = isOutdatedDTD;
            RegionDescription = regionDescription;
            GuidanceNumber = guidanceNumber;
            DTDSchemaVersion = dtdSchemaVersion;
            DefaultDTDRegion = isDefaultRegion;
            DTDSchemaChecksum = dtdChecksum;
        }
        #endregion

        public string FullName { get; private set; }
        public string RegionName { get; private set; }
        public string RegionDTDVersion { get; private set; }
        /// <summary>
        /// The get-only properties can be assigned only in a constructor. The private-set ones can
        /// also be changed from inside this class.
        /// </summary>
        public string DTDSchemaVersion { get; }
        public string DTDSchemaChecksum { get; }
        public bool DefaultDTDRegion { get; }
        public bool IsOutdatedDTD { get; private set; }
        public string RegionDescription { get; private set; }
        public int GuidanceNumber { get; private set; }
    }
}

/*
 * Holds the read-only description of one registered region package, built once per package during
 * registration and exposed through IRegionDTDInfo. Every property is set only by the constructors.
 */
using VELTATIA.TRS.Common.Win.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Package.Logic
{
    public class RegionDTDInfo : IRegionDTDInfo
    {
        /// <summary>
        /// This form leaves DTDSchemaChecksum null, and RegisterAllServerRegionDTD uses it, so
        /// those entries carry no checksum.
        /// </summary>
        public RegionDTDInfo(string fullName,string regionName, string regionDTDVersion, bool isOutdatedDTD, string regionDescription, int guidanceNumber, string dtdSchemaVersion, bool isDefaultRegion)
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
        /// Same as the other constructor, with the schema checksum added.
        /// </summary>
        public RegionDTDInfo(string fullName, string regionName, string regionDTDVersion, bool isOutdatedDTD, string regionDescription, int guidanceNumber, string dtdSchemaVersion, bool isDefaultRegion,string dtdChecksum)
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
        /// <summary>
        /// This is the type full name of the package, which is also the name under which its child
        /// container and package instance are registered.
        /// </summary>
        public string FullName { get; private set; }

        public string RegionName { get; private set; }
        

        public string RegionDTDVersion { get; private set; } //Version of a single RegionDTD

        public bool IsOutdatedDTD { get; private set; } //Flag to indicate whether the DTD is outdated

        public string RegionDescription { get; private set; } //Description of the Region Package

        public int GuidanceNumber { get; private set; }
        public string DTDSchemaVersion { get;} // Dtd version of each region like ecclesses, canadatoc etc

        /// <summary>
        /// This is true only when the package's DefaultDTDSchema setting parses as true, and
        /// nothing here ensures that only one region has it set.
        /// </summary>
        public bool DefaultDTDRegion { get; }

        public string DTDSchemaChecksum { get; }

    }
}

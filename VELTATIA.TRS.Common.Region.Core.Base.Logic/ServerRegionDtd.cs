using VELTATIA.TRS.Common.Region.Core.Base.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    /// <summary>
    /// Abstract class inheriting ServerRegion class
    /// </summary>
    /// <seealso cref="ServerRegion" />
    /// <seealso cref="IServerRegionDtd" />
    public abstract partial class ServerRegionDtd : ServerRegion, IServerRegionDtd
    {
        /// <summary>
        /// Gets the schema version.
        /// </summary>
        /// <value>
        /// The schema version.
        /// </value>
        public virtual int GuidanceNumber => 100;

        /// <summary>
        /// Gets the DTD version.
        /// </summary>
        /// <value>
        /// The DTD version.
        /// </value>
        public string DTDSchemaVersion => RegionDTDVersion;

        public abstract string RegionDTDVersion { get; }
    }
}

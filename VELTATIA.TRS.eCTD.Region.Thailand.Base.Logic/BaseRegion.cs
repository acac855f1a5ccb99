namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    /// <summary>
    /// Represents Base Region component
    /// </summary>
    public class BaseRegion
    {
        /// <summary>
        /// Represents name of the region.
        /// </summary>
        public const string Name = "th";
    }
}

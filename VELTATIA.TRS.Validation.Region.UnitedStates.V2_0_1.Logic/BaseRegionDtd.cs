/*
 * Keeps the region DTD version string and its guidance number together.
 */
namespace VELTATIA.TRS.Validation.Region.UnitedStates.V2_0_1.Logic
{
    public class BaseRegionDtd
    {
        public const string RegionDTDVersion = "2.01";
		public const int GuidanceNumber = 201;
	}
}

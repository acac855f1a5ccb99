/*
 * Version constants for the 3.1.1 regional DTD, read by ValClientRegionDtd's property overrides.
 */
using VELTATIA.TRS.Validation.Region.Europe.Base.Logic;

namespace VELTATIA.TRS.Validation.Region.Europe.V3_1_1.Logic
{
    public class BaseRegionDtd
    {
    	public const string RegionDTDVersion = "3.1.1";
		public const string RegionShemaDTDVersion = "3.1";
        public const int GuidanceNumber = 311;
    }
}

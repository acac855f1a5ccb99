/*
 * Composite format strings for cache keys, each taking two arguments;
 * string.Format(PublicationCacheKey, 5, 7) gives IPublication_5_7.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Attributes
{
	public class PublicationCacheKeyConstants
	{
		public const string PublicationCacheKey = "IPublication_{0}_{1}";

		public const string DmsFileCacheKey = "IDmsFile_{0}_{1}";

		public const string DmsAttributeCacheKey = "IDmsAttribute_{0}_{1}";
	}
}

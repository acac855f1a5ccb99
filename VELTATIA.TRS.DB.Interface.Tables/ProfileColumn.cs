/*
 * Column names for profile rows; ProfileKey is also the string used by SkippedRuleColumn, and
 * BaseProfileName is a separate column.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class ProfileColumn
    {
        public const string ProfileKey = "ProfileKey";
        public const string Name = "Name";
        public const string Region = "Region";
        public const string Version = "Version";
        public const string BaseProfileName = "BaseProfileName";
        public const string Owner = "Owner";
        public const string Description = "Description";
    }
}

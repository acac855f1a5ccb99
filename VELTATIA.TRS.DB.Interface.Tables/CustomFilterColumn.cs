/*
 * Column names for saved custom filters, with a UserKey, a name, two template keys and an IsPublic
 * column.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class CustomFilterColumn
    {
        public const string CustomFilterKey = "CustomFilterKey";
        public const string UserKey = "UserKey";
        public const string CustomFilterName = "CustomFilterName";
        public const string ICHTemplateKey = "ICHTemplateKey";
        public const string RegionalTemplateKey = "RegionalTemplateKey";
        public const string IsPublic = "IsPublic";
    }
}

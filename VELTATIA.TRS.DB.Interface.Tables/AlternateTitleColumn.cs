/*
 * Gives the five column names of an alternate-title table as constants, so callers avoid repeating
 * string literals.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class AlternateTitleColumn
    {
        public const string AlternateTitleKey = "AlternateTitleKey";
        public const string TemplateNodeID = "TemplateNodeID";
        public const string AlternateTitle = "AlternateTitle";
        public const string Category = "Category";
        public const string IsSystem = "IsSystem";

    }
}

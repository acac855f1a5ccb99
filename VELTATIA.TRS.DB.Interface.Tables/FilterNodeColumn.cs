/*
 * Pairs a FilterKey column name with a TemplateNodeID column name.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class FilterNodeColumn
    {
        public const string FilterKey = "FilterKey";
        public const string TemplateNodeID = "TemplateNodeID";
    }
}

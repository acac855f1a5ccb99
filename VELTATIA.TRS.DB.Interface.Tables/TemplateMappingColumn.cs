/*
 * Column names for template mapping rows: TemplateNodeID, ElementName, DtdType, DtdVersion and
 * Module; TemplateNodeID matches the string in AlternateTitleColumn.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class TemplateMappingColumn
    {
        public const string TemplateMappingKey = "TemplateMappingKey";
        public const string TemplateNodeID = "TemplateNodeID";
        public const string ElementName = "ElementName";
        public const string DtdType = "DtdType";
        public const string DtdVersion = "DtdVersion";
        public const string Module = "Module";
    }
}

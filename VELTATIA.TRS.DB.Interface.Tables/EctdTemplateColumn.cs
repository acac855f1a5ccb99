/*
 * Column names for template rows; DmsRenditionKey and ParentTemplateNodeID repeat strings declared
 * by the rendition and node-group column classes, so any rename must be coordinated across them.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    /// <summary>
    /// Store template info
    /// </summary>
    public class EctdTemplateColumn
    {
        public const string TemplateKey = "TemplateKey";
        public const string TemplateName = "TemplateName";
        public const string Category = "Category";
        public const string Type = "Type";
        public const string Version = "Version";
        public const string ParentTemplateNodeID = "ParentTemplateNodeID";
        public const string TemplateXml = "TemplateXml";
        public const string DmsRenditionKey = "DmsRenditionKey";
    }
}

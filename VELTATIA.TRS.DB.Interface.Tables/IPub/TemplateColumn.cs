namespace VELTATIA.TRS.DB.Interface.Tables.IPub
{
    /// <summary> TemplateColumn constants. </summary>
    public class TemplateColumn
    {
        /// <summary> Primary Key. </summary>
        public const string TemplateKey = "TemplateKey";
        /// <summary> Template name. </summary>
        public const string Name = "Name";
        /// <summary> Template type (Page/Table/Document/SPL). </summary>
        public const string Type = "Type";
        /// <summary> Foreign key in URIs_IPub_DMSRenditions. </summary>
        public const string DmsRenditionKey = "DmsRenditionKey";
        /// <summary> Options. </summary>
        public const string Options = "Options";
    }
}

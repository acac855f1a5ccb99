namespace VELTATIA.TRS.DB.Interface.Tables.IPub
{
    /// <summary> TableColumn constants. </summary>
    public class TableColumn
    {
        /// <summary> Primary Key. </summary>
        public const string TableKey = "TocKey";
        /// <summary> Type (Key in URIs_Ipub_TableType table). </summary>
        public const string Type = "Type";
        /// <summary> Table Format String. </summary>
        public const string FormatString = "FormatString";
        /// <summary> Foreign key Template. </summary>
        public const string TableTemplateKey = "TocTemplateKey";
        /// <summary> Foreign key Template. </summary>
        public const string MasterPageKey = "MasterPageKey";
        /// <summary> Foreign Key of Publiction. </summary>
        public const string PublicationKey = "PublicationKey";
        /// <summary> Indicates whether page's Volume field should take on the node numbering style.</summary>
        public const string UseNodeNumber = "UseNodeNumber";
        /// <summary> TableContentType. </summary>
        public const string TableContentType = "TableContentType";
        /// <summary> MatchRules. </summary>
        public const string MatchRules = "MatchRules";
    }
}

namespace VELTATIA.TRS.DB.Interface.Tables.IPub
{
    /// <summary> TableContentColumn constants. </summary>
    public class TableContentColumn
    {
        /// <summary> Primary Key. </summary>
        public const string TableContentKey = "TOCContentKey";
        /// <summary> PDf Object of the Table. </summary>
        public const string TablePdfObjectKey = "TOCPdfObjectKey";
        /// <summary> Word object of the table. </summary>
        public const string TableWordObjectKey = "TOCWordObjectKey";
        /// <summary> Foreign Key of the Table. </summary>
        public const string TableKey = "TOCKey";
        /// <summary> Bookmark Levels. </summary>
        public const string BookmarkLevels = "BookmarkLevels";
        /// <summary> Reference to the object. </summary>
        public const string ReferenceObjectKey = "ReferenceObjectKey";
        /// <summary> Goto level of the node. </summary>
        public const string GoToLevel = "GoToLevel";
        /// <summary> Matchrules. </summary>
        public const string MatchRules = "MatchRules";
    }
}

namespace VELTATIA.TRS.DB.Interface.Tables.IPub
{
    /// <summary> DocumentColumn constants. </summary>
    public class DocumentColumn
    {
        /// <summary>Primary Key</summary>
        public const string DocumentKey = "DocumentKey";
        /// <summary>Foreign key Rendition</summary>
        public const string DmsRenditionKey = "DmsRenditionKey";
        /// <summary>Foreign key Template</summary>
        public const string MasterPageKey = "MasterPageKey";
        /// <summary>Foreign key Template</summary>
        public const string MasterPageType = "MasterPageType";
        /// <summary>Bookmark type</summary>
        public const string BookmarkType = "BookmarkType";
        /// <summary>Toc node key</summary>
        public const string TocNodeKey = "TocNodeKey";
        /// <summary>IsSplit</summary>
        public const string IsSplit = "IsSplit";
        /// <summary>start page</summary>
        public const string StartPage = "StartPage";
        /// <summary>End page</summary>
        public const string EndPage = "EndPage";
        /// <summary>IsDeleted</summary>
        public const string IsDeleted = "IsDeleted";
        /// <summary>pdf version</summary>
        public const string OutputPDFVersion = "OutputPDFVersion";
        /// <summary>MergeTarget</summary>
        public const string MergeTarget = "MergeTarget";
    }
}

/*
 * Holds the column names that CorrespondenceViewBusiness reads from each correspondence DataTable
 * row to fill a view item.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Business.CorrespondenceView
{
    public class CorrespondenceTable
    {

        public const string CorrespondenceColumnDocumentName = "Document Name";
        public const string CorrespondenceColumnDocumentType = "Document Type";
        public const string CorrespondenceColumnDocumentSubtype = "Document Subtype";
        public const string CorrespondenceColumnDocumentUnit = "Document Unit";
        public const string CorrespondenceColumnDocumentClassify = "Document Classification";
        public const string CorrespondenceColumnDate = "Modified Date";
        /// <summary>
        /// Each row reads this column twice: once for the item's Url and once to derive its file
        /// extension.
        /// </summary>
        public const string CorrespondenceColumnUrl = "Url";
        public const string CorrespondenceColumnObjectId = "ObjectId";

    }
}

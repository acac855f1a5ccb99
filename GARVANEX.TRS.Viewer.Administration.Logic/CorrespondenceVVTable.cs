/*
 * Holds the table name and column names that CreateTableSchema uses to build the correspondence
 * DataTable, in the same order that the rows are filled.
 */
using System;

namespace GARVANEX.TRS.Viewer.Administration.Logic
{
    public class CorrespondenceVVTable
    {
        public const string CorrespondenceVVTableName = "CorespondenceVV";

        public const string CorrespondenceVVColumnDocumentName = "Document Name";
        public const string CorrespondenceVVColumnDocumentType = "Document Type";
        public const string CorrespondenceVVColumnDocumentSubtype = "Document Subtype";
        public const string CorrespondenceVVColumnDocumentClassification = "Document Classification";
        public const string CorrespondenceVVColumnDate = "Modified Date";
        /// <summary>
        /// These two columns carry each file's path and its full DMS object id.
        /// </summary>
        public const string CorrespondenceVVHideUrl = "Url";
        public const string CorrespondenceVVHideFileObjectId = "ObjectId";
    }
}

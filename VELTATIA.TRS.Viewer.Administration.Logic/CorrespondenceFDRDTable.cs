/*
 * Holds the shared table and column names that CorrespondenceFDRDManager uses to build its
 * correspondence result; changing a value changes the header that readers of that table must look
 * up.
 */
using System;


namespace VELTATIA.TRS.Viewer.Administration.Logic
{
    public class CorrespondenceFDRDTable
    {
        public const string CorrespondenceFDRDTableName = "CorespondenceFD"; 
        public const string CorrespondenceFDRDColumnDocumentName = "Document Name";
        public const string CorrespondenceFDRDColumnDocumentType = "Document Type";
        public const string CorrespondenceFDRDColumnDocumentSubtype = "Document Subtype";
        public const string CorrespondenceFDRDColumnDocumentUnit = "Document Unit";
        public const string CorrespondenceFDRDColumnDate = "Modified Date";
        public const string CorrespondenceFDRDHideUrl = "Url";
        public const string CorrespondenceFDRDHidefileObjectId = "ObjectId";
    }
}

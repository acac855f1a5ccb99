/*
 * Column names for DMS version rows, including the DmsDocumentKey string also declared by
 * DmsDocumentColumn.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    /// <summary>
    /// Document Version in DMS
    /// </summary>
    public class DmsVersionColumn
    {
        public const string DmsVersionKey = "DmsVersionKey";
        public const string DmsDocumentKey = "DmsDocumentKey";
        /// <summary>
        /// Mixed-case VersionId here, while VelvovoDmsversionColumn uses VersionID.
        /// </summary>
        public const string VersionId = "VersionId";
        public const string VersionLabel = "VersionLabel";
        public const string UpdatedDate = "UpdatedDate";

    }
}

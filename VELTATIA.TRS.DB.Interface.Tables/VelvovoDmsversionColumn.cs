/*
 * DMS version column names that parallel DmsVersionColumn.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class VelvovoDmsversionColumn
    {
        public const string DmsVersionKey = "DmsVersionKey";
        public const string DmsDocumentKey = "DmsDocumentKey";
        /// <summary>
        /// The value is VersionID with an uppercase D, while DmsVersionColumn uses VersionId.
        /// </summary>
        public const string VersionId = "VersionID";
        public const string VersionLabel = "VersionLabel";
        public const string UpdatedDate = "UpdatedDate";
    }
}

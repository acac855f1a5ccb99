/*
 * Holds only string constants: one table name, the captions of its two shown columns, and one
 * further column name; there is no behavior.
 */
namespace VELTATIA.TRS.Viewer.Administration.Logic
{
    public class CorrespondenceDMSTable
    {
        #region Constants table
        public const string CorrespondenceDMSTableName = "CorespondenceDMS";
        public const string CorrespondenceDMSColumnDocumentName = "Document Name";
        public const string CorrespondenceDMSColumnDate = "Modified Date";

        public const string CorrespondenceDMSHideUrl = "Url";

        #endregion Constants

    }
}

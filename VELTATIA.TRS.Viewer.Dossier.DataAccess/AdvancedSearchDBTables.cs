/*
 * Holds the table and column names for saved advanced searches and their criteria as string
 * constants, so SQL built elsewhere can refer to them from one place; it has no behaviour of its
 * own.
 */
using VELTATIA.TRS.Viewer.AdvancedSearch.Entity;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;

namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    public static class AdvancedSearchDBTables
    {
        public const string SEARCH_TABLE = "VWR_ADVANCEDSEARCH";
        public const string SEARCH_COLUMN_ID = "ID";
        public const string SEARCH_COLUMN_USERKEY = "USERKEY";
        public const string SEARCH_COLUMN_SEARCH_NAME = "SEARCHNAME";
        public const string SEARCH_COLUMN_ISPUBLIC = "ISPUBLIC";
        public const string SEARCH_COLUMN_CREATEDDATE = "CREATEDDATE";

        /// <summary>
        /// Both tables name their key column ID, so the two ID constants hold the same literal and
        /// only the table constant tells them apart.
        /// </summary>
        public const string SEARCH_CRITERIA_TABLE = "VWR_ADVANCEDSEARCHCRITERIA";
        public const string SEARCH_CRITERIA_COLUMN_ID = "ID";
        public const string SEARCH_CRITERIA_COLUMN_SEARCHKEY = "SEARCHKEY";
        public const string SEARCH_CRITERIA_COLUMN_OBJECTTYPE = "OBJECTTYPE";
        public const string SEARCH_CRITERIA_COLUMN_ATTRIBUTE_NAME = "ATTRIBUTENAME";
        public const string SEARCH_CRITERIA_COLUMN_FILTER = "FILTER";
        public const string SEARCH_CRITERIA_COLUMN_ATTRIBUTE_VALUE = "ATTRIBUTEVALUE";
        public const string SEARCH_CRITERIA_COLUMN_SEARCH_OPERATOR = "SEARCHOPERATOR";       
    }
}

/*
 * Builds and runs read-only SQL over the hyperlink tables (LM_HYPERLINK, inner-joined to
 * LM_LINKATTRIBUTE and left-joined through LM_LINKRELATIONSHIP to LM_LINKGROUP) to fetch or count
 * a document's non-deleted links. The fetch methods return a DataSet named dsLmLinks holding one
 * table, filled through TrsGenericConnectCommand1Param with a table delegate, while the count
 * methods use a scalar delegate and parse its result as an int. Group filters bind the group name
 * to a single '?' placeholder through a DBParameterObject. The document key, row bounds and page
 * numbers are formatted straight into the SQL text. The range methods pick Oracle ROWNUM or
 * ROW_NUMBER() syntax from GetDbProvider, and every method logs, times and rewraps its failures
 * the same way.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using System.Linq;

namespace VELTATIA.TRS.WCF.DB.Base
{
    public partial class HyperlinkDBAccess : DBAccess, IHyperlinkDBAccess
    {
        #region Hyperlink
        /// <summary>
        /// Returns one page of the document's locked links (attribute readonly = 1, not deleted)
        /// whose group name equals linkGroupName or is null. The null case covers links with no
        /// relationship row, because the left joins leave the group columns empty. Rows are
        /// numbered and cut to the half-open range [rowNumLow, rowNumHigh), so rowNumLow 1 and
        /// rowNumHigh 51 return rows 1 to 50, and equal bounds return an empty table.
        /// </summary>
        public DataSet GetLockedLinksinRangebyKeyandGroup(Int64 documentKey, string linkGroupName, Int64 rowNumLow, Int64 rowNumHigh)
        {
            // The debug text is only written when debug logging is enabled.
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetLockedLinksinRangebyKeyandGroup");

            // The timer scope ends when the using block exits, so both the normal return and the
            // rethrow from the catch are inside it.
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetLockedLinksinRangebyKeyandGroup"))
            {
                try
                {
                    // A null group name is replaced by an empty string, so the positional
                    // parameter is never bound to null. The group test then passes only rows that
                    // match the empty value or have no group name.
                    String linkGroup = linkGroupName ?? "";

                    // The provider decides both the opening row-number column and the closing
                    // range clause, so the flag is read again after the body is built.
                    bool isOracleDB = this.GetDbProvider() == Common.Data.Interface.Enums.DbProvider.Oracle;

                    String sqlQuery;
                    // Oracle numbers rows with the ROWNUM pseudo-column aliased ROW_NUMBER, in the
                    // order the inner query produces them. Other providers use ROW_NUMBER()
                    // ordered by hyperlink_key descending, so row 1 is the highest key.
                    if (isOracleDB)
                        sqlQuery = "SELECT * FROM " +
                        "(SELECT ROWNUM as ROW_NUMBER, h.hyperlink_key, h.document_key, ";
                    else
                        sqlQuery = "SELECT * FROM " +
                        "(SELECT ROW_NUMBER() OVER(ORDER BY h.hyperlink_key DESC) As Row_Num, h.hyperlink_key, h.document_key, ";

                    // The text after the row-number column is the same for both providers and ends
                    // with g.linkgroup_name. The derived table H limits LM_HYPERLINK to this one
                    // document before the outer joins. The comma join to LM_LINKATTRIBUTE, tied by
                    // the WHERE clause, drops links that have no attribute row.
                    sqlQuery += "h.source_pg, h.linkrect_l, h.linkrect_r, h.linkrect_t, h.linkrect_b, h.width, h.highlight, h.style, h.color, h.linktext, h.action_type, h.destdoc_key, h.destdocname, h.destpagetype, h.dest_pg, h.bookmarktitle, h.nameddest, h.magnification, h.openinwindow, h.zoom, h.destrect_l, h.destrect_r, h.destrect_t, h.destrect_b, h.deleted, l.author, l.owner, l.appcategory, l.keyword, l.isreconciled, l.ismigrate, l.status, l.readonly, l.sharelink, g.linkgroup_name " +
                    "FROM " +
                    String.Format("(SELECT * FROM LM_HYPERLINK WHERE  DOCUMENT_KEY  = {0}) H ", documentKey) +
                    "LEFT OUTER JOIN LM_LINKRELATIONSHIP R ON H.HYPERLINK_KEY = R.HYPERLINK_KEY " +
                    "LEFT OUTER JOIN LM_LINKGROUP G ON R.LINKGROUP_KEY = G.LINKGROUP_KEY, " +
                    "LM_LINKATTRIBUTE L " +
                    "WHERE H.HYPERLINK_KEY = L.HYPERLINK_KEY " +
                    "AND H.DELETED = 0 " +
                    "AND L.READONLY = 1 " +
                    "AND (G.LINKGROUP_NAME = ? OR G.LINKGROUP_NAME IS NULL)";

                    // This closes the parenthesis opened before the row-number column. The lower
                    // bound is inclusive and the upper bound is exclusive; the non-Oracle form
                    // names the derived table AA and filters on its Row_Num column.
                    if (isOracleDB)
                        sqlQuery += String.Format(") WHERE ROW_NUMBER >= {0} AND ROW_NUMBER < {1}", rowNumLow, rowNumHigh);
                    else
                        sqlQuery += String.Format(") AA WHERE AA.Row_Num >= {0} AND AA.Row_Num < {1}", rowNumLow, rowNumHigh);

                    // The single parameter fills the one '?' placeholder by position, since OleDb
                    // parameters are matched by order, not by name. It is declared as a VarWChar
                    // of size 40.
                    List<DBParameter> dbParamLinkGroupName = new List<DBParameter>
                    {
                        new DBParameter("LINKGROUP_NAME", System.Data.OleDb.OleDbType.VarWChar, 40, "LINKGROUP_NAME", linkGroup)
                    };

                    // The parameter list travels with the table name tblLmLinks, the same name the
                    // parameterless fetch methods pass directly.
                    DBParameterObject dbParamObject = new DBParameterObject(dbParamLinkGroupName, "tblLmLinks");

                    DataSet dsHyperlink = new DataSet("dsLmLinks");
                    // The parameter-object delegate is used whenever the SQL contains the '?'
                    // placeholder. The ungrouped fetch methods pass QueryTableDelegate with just
                    // the table name.
                    DataTable dtHyperlink = TrsGenericConnectCommand1Param("Get Total Hyperlink objects", CommandType.Text, sqlQuery, QueryTableDelegateWithParamObject, dbParamObject);
                    // Every fetch method wraps its single table in a DataSet named dsLmLinks, so
                    // callers get the same shape from any variant.
                    dsHyperlink.Tables.Add(dtHyperlink);

                    return dsHyperlink;
                }
                catch (Exception ex)
                {
                    // The full exception goes to the log here. The caller gets a new plain
                    // Exception carrying only CustomErrorDetail's ErrorString with no inner
                    // exception, so the original type and stack trace are kept only in the log.
                    if (Log.IsErrorEnabled)
                        Log.Error("GetLockedLinksinRangebyKeyandGroup threw exception: ", ex);

                    CustomErrorDetail customErrorDetail = new CustomErrorDetail("GetLockedLinksinRangebyKeyandGroup threw exception", ex.Message);
                    throw (new Exception(customErrorDetail.ErrorString));
                }
            }
        }
        /// <summary>
        /// Returns, without paging, every unlocked link of the document (attribute readonly = 0,
        /// not deleted) that has no row in LM_LINKRELATIONSHIP. Its filter is the same one
        /// CountUnlockedLinksbyKey counts.
        /// </summary>
        public DataSet GetOtherLinksbyKey(Int64 documentKey)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetOtherLinksbyKey");

            using (LogTimerFactory.DatabaseRunTimer(Log, "GetOtherLinksbyKey"))
            {
                try
                {
                    // The left join followed by 'm.hyperlink_key is null' keeps only links with no
                    // relationship row. linkgroup_name is selected as a literal NULL so the column
                    // set lines up with the group-joined queries.
                    String sqlQuery = "SELECT h.hyperlink_key, h.document_key, h.source_pg, h.linkrect_l, h.linkrect_r, h.linkrect_t, h.linkrect_b, h.width, h.highlight, h.style, h.color, h.linktext, h.action_type, h.destdoc_key, h.destdocname, h.destpagetype, h.dest_pg, h.bookmarktitle, h.nameddest, h.magnification, h.openinwindow, h.zoom, h.destrect_l, h.destrect_r, h.destrect_t, h.destrect_b, h.deleted, l.author, l.owner, l.appcategory, l.keyword, l.isreconciled, l.ismigrate, l.status, l.readonly, l.sharelink, NULL linkgroup_name " +
                    "FROM lm_linkAttribute l, lm_hyperlink h left outer join lm_linkrelationship m on h.hyperlink_key=m.hyperlink_key " +
                    String.Format("WHERE h.document_key = {0} ", documentKey) +
                    "AND h.hyperlink_key = l.hyperlink_key " +
                    "AND h.deleted = 0 " +
                    "AND l.readonly = 0 " +
                    "AND m.hyperlink_key is null";

                    DataSet dsHyperlink = new DataSet("dsLmLinks");
                    // Nothing is bound here, so the plain QueryTableDelegate is given the table
                    // name tblLmLinks instead of a parameter object.
                    DataTable dtHyperlink = TrsGenericConnectCommand1Param("Get Total Hyperlink objects", CommandType.Text, sqlQuery, QueryTableDelegate, "tblLmLinks");
                    dsHyperlink.Tables.Add(dtHyperlink);

                    return dsHyperlink;
                }
                catch (Exception ex)
                {
                    // The error is logged with the original exception before it is replaced by the
                    // wrapped message below.
                    if (Log.IsErrorEnabled)
                        Log.Error("GetOtherLinksbyKey threw exception: ", ex);

                    CustomErrorDetail customErrorDetail = new CustomErrorDetail("GetOtherLinksbyKey threw exception", ex.Message);
                    throw (new Exception(customErrorDetail.ErrorString));
                }
            }
        }
        /// <summary>
        /// Applies the unlocked, no-relationship filter of GetOtherLinksbyKey, numbers the rows and
        /// keeps numbers from rowNumLow up to but not including rowNumHigh. For example, rowNumLow
        /// 51 and rowNumHigh 101 return rows 51 through 100.
        /// </summary>
        public DataSet GetOtherLinksinRangebyKey(Int64 documentKey, Int64 rowNumLow, Int64 rowNumHigh)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetOtherLinksinRangebyKey");

            using (LogTimerFactory.DatabaseRunTimer(Log, "GetOtherLinksinRangebyKey"))
            {
                try
                {
                    // The same provider flag chooses both the numbering expression and the closing
                    // clause below, so the two always agree.
                    bool isOracleDB = this.GetDbProvider() == Common.Data.Interface.Enums.DbProvider.Oracle;

                    String sqlQuery;
                    // The Oracle branch takes ROWNUM in the order the inner query yields rows. The
                    // other branch orders by hyperlink_key descending before numbering.
                    if (isOracleDB)
                        sqlQuery = "SELECT * FROM " +
                        "(SELECT ROWNUM as ROW_NUMBER, h.hyperlink_key, h.document_key, ";
                    else
                        sqlQuery = "SELECT * FROM " +
                        "(SELECT ROW_NUMBER() OVER(ORDER BY h.hyperlink_key DESC) As Row_Num, h.hyperlink_key, h.document_key, ";

                    // Ends with the NULL linkgroup_name column and the no-relationship test,
                    // leaving the parenthesis from the opening fragment still open.
                    sqlQuery += "h.source_pg, h.linkrect_l, h.linkrect_r, h.linkrect_t, h.linkrect_b, h.width, h.highlight, h.style, h.color, h.linktext, h.action_type, h.destdoc_key, h.destdocname, h.destpagetype, h.dest_pg, h.bookmarktitle, h.nameddest, h.magnification, h.openinwindow, h.zoom, h.destrect_l, h.destrect_r, h.destrect_t, h.destrect_b, h.deleted, l.author, l.owner, l.appcategory, l.keyword, l.isreconciled, l.ismigrate, l.status, l.readonly, l.sharelink, NULL linkgroup_name " +
                    "FROM lm_linkAttribute l, lm_hyperlink h left outer join lm_linkrelationship m on h.hyperlink_key=m.hyperlink_key " +
                    String.Format("WHERE h.document_key = {0} ", documentKey) +
                    "AND h.hyperlink_key = l.hyperlink_key " +
                    "AND h.deleted = 0 " +
                    "AND l.readonly = 0 " +
                    "AND m.hyperlink_key is null";

                    // Closes the numbered subquery and applies the half-open range; a rowNumHigh
                    // at or below rowNumLow returns no rows.
                    if (isOracleDB)
                        sqlQuery += String.Format(") WHERE ROW_NUMBER >= {0} AND ROW_NUMBER < {1}", rowNumLow, rowNumHigh);
                    else
                        sqlQuery += String.Format(") AA WHERE AA.Row_Num >= {0} AND AA.Row_Num < {1}", rowNumLow, rowNumHigh);

                    DataSet dsHyperlink = new DataSet("dsLmLinks");
                    // No placeholder appears in this SQL, so no parameter object is built.
                    DataTable dtHyperlink = TrsGenericConnectCommand1Param("Get Total Hyperlink objects", CommandType.Text, sqlQuery, QueryTableDelegate, "tblLmLinks");
                    dsHyperlink.Tables.Add(dtHyperlink);

                    return dsHyperlink;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetOtherLinksinRangebyKey threw exception: ", ex);

                    CustomErrorDetail customErrorDetail = new CustomErrorDetail("GetOtherLinksinRangebyKey threw exception", ex.Message);
                    throw (new Exception(customErrorDetail.ErrorString));
                }
            }
        }
        /// <summary>
        /// Returns, without paging, the document's non-deleted links whose attribute readonly is 1
        /// and whose group name equals linkGroupName or is null. It uses the same filter as the
        /// locked range queries without the row numbering, and CountLockedLinksbyKeyandGroup counts
        /// exactly these rows.
        /// </summary>
        public DataSet GetOtherLinksbyKeyandGroup(Int64 documentKey, string linkGroupName)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetOtherLinksbyKeyandGroup");

            using (LogTimerFactory.DatabaseRunTimer(Log, "GetOtherLinksbyKeyandGroup"))
            {
                try
                {
                    // Null becomes an empty string so the '?' is always bound to a value.
                    String linkGroup = linkGroupName ?? "";

                    // The derived table H restricts LM_HYPERLINK to the document first. The two
                    // left joins then attach a group name where a relationship exists, and
                    // unmatched links reach the IS NULL test with an empty group.
                    String sqlQuery = "SELECT h.hyperlink_key, h.document_key, h.source_pg, h.linkrect_l, h.linkrect_r, h.linkrect_t, h.linkrect_b, h.width, h.highlight, h.style, h.color, h.linktext, h.action_type, h.destdoc_key, h.destdocname, h.destpagetype, h.dest_pg, h.bookmarktitle, h.nameddest, h.magnification, h.openinwindow, h.zoom, h.destrect_l, h.destrect_r, h.destrect_t, h.destrect_b, h.deleted, l.author, l.owner, l.appcategory, l.keyword, l.isreconciled, l.ismigrate, l.status, l.readonly, l.sharelink, g.linkgroup_name " +
                            "FROM " +
                            String.Format("(SELECT * FROM LM_HYPERLINK WHERE  DOCUMENT_KEY  = {0}) H ", documentKey) +
                            "LEFT OUTER JOIN LM_LINKRELATIONSHIP R ON H.HYPERLINK_KEY = R.HYPERLINK_KEY " +
                            "LEFT OUTER JOIN LM_LINKGROUP G ON R.LINKGROUP_KEY = G.LINKGROUP_KEY, " +
                            "LM_LINKATTRIBUTE L " +
                            "WHERE H.HYPERLINK_KEY = L.HYPERLINK_KEY " +
                            "AND H.DELETED = 0 " +
                            "AND L.READONLY = 1 " +
                            "AND (G.LINKGROUP_NAME = ? OR G.LINKGROUP_NAME IS NULL)";

                    // One positional parameter for the one '?' in the SQL above.
                    List<DBParameter> dbParamLinkGroupName = new List<DBParameter>
                    {
                        new DBParameter("LINKGROUP_NAME", System.Data.OleDb.OleDbType.VarWChar, 40, "LINKGROUP_NAME", linkGroup)
                    };

                    DBParameterObject dbParamObject = new DBParameterObject(dbParamLinkGroupName, "tblLmLinks");

                    DataSet dsHyperlink = new DataSet("dsLmLinks");
                    // The parameter-object delegate receives both the bound name and the table
                    // name tblLmLinks.
                    DataTable dtHyperlink = TrsGenericConnectCommand1Param("Get Total Hyperlink objects", CommandType.Text, sqlQuery, QueryTableDelegateWithParamObject, dbParamObject);
                    dsHyperlink.Tables.Add(dtHyperlink);

                    return dsHyperlink;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetOtherLinksbyKeyandGroup threw exception: ", ex);

                    CustomErrorDetail customErrorDetail = new CustomErrorDetail("GetOtherLinksbyKeyandGroup threw exception", ex.Message);
                    throw (new Exception(customErrorDetail.ErrorString));
                }
            }
        }
        /// <summary>
        /// Builds the same SQL as GetLockedLinksinRangebyKeyandGroup, including READONLY = 1, the
        /// group test and the half-open row range. The two methods therefore return the same rows
        /// for the same arguments.
        /// </summary>
        public DataSet GetOtherLinksinRangebyKeyandGroup(Int64 documentKey, string linkGroupName, Int64 rowNumLow, Int64 rowNumHigh)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetOtherLinksinRangebyKeyandGroup");

            using (LogTimerFactory.DatabaseRunTimer(Log, "GetOtherLinksinRangebyKeyandGroup"))
            {
                try
                {
                    // Null group names are bound as an empty string, as in the other grouped
                    // methods.
                    String linkGroup = linkGroupName ?? "";

                    // The provider is read once and used for both the opening and the closing
                    // fragment.
                    bool isOracleDB = this.GetDbProvider() == Common.Data.Interface.Enums.DbProvider.Oracle;

                    String sqlQuery;
                    // ROWNUM on Oracle, ROW_NUMBER() by descending hyperlink_key elsewhere; the
                    // alias differs (ROW_NUMBER against Row_Num), and the closing clause below
                    // matches each alias.
                    if (isOracleDB)
                        sqlQuery = "SELECT * FROM " +
                        "(SELECT ROWNUM as ROW_NUMBER, h.hyperlink_key, h.document_key, ";
                    else
                        sqlQuery = "SELECT * FROM " +
                        "(SELECT ROW_NUMBER() OVER(ORDER BY h.hyperlink_key DESC) As Row_Num, h.hyperlink_key, h.document_key, ";

                    // The shared body is appended after the provider-specific opening, so the
                    // inner query stays open until the range clause is added.
                    sqlQuery += "h.source_pg, h.linkrect_l, h.linkrect_r, h.linkrect_t, h.linkrect_b, h.width, h.highlight, h.style, h.color, h.linktext, h.action_type, h.destdoc_key, h.destdocname, h.destpagetype, h.dest_pg, h.bookmarktitle, h.nameddest, h.magnification, h.openinwindow, h.zoom, h.destrect_l, h.destrect_r, h.destrect_t, h.destrect_b, h.deleted, l.author, l.owner, l.appcategory, l.keyword, l.isreconciled, l.ismigrate, l.status, l.readonly, l.sharelink, g.linkgroup_name " +
                        "FROM " +
                        String.Format("(SELECT * FROM LM_HYPERLINK WHERE  DOCUMENT_KEY  = {0}) H ", documentKey) +
                        "LEFT OUTER JOIN LM_LINKRELATIONSHIP R ON H.HYPERLINK_KEY = R.HYPERLINK_KEY " +
                        "LEFT OUTER JOIN LM_LINKGROUP G ON R.LINKGROUP_KEY = G.LINKGROUP_KEY, " +
                        "LM_LINKATTRIBUTE L " +
                        "WHERE H.HYPERLINK_KEY = L.HYPERLINK_KEY " +
                        "AND H.DELETED = 0 " +
                        "AND L.READONLY = 1 " +
                        "AND (G.LINKGROUP_NAME = ? OR G.LINKGROUP_NAME IS NULL)";

                    // rowNumLow is inclusive and rowNumHigh exclusive, so consecutive calls with
                    // 1–51 and 51–101 cover rows 1 to 100 without overlap.
                    if (isOracleDB)
                        sqlQuery += String.Format(") WHERE ROW_NUMBER >= {0} AND ROW_NUMBER < {1}", rowNumLow, rowNumHigh);
                    else
                        sqlQuery += String.Format(") AA WHERE AA.Row_Num >= {0} AND AA.Row_Num < {1}", rowNumLow, rowNumHigh);

                    // The group name is the only bound value, and there is one '?' in the SQL.
                    List<DBParameter> dbParamLinkGroupName = new List<DBParameter>
                    {
                        new DBParameter("LINKGROUP_NAME", System.Data.OleDb.OleDbType.VarWChar, 40, "LINKGROUP_NAME", linkGroup)
                    };

                    DBParameterObject dbParamObject = new DBParameterObject(dbParamLinkGroupName, "tblLmLinks");

                    DataSet dsHyperlink = new DataSet("dsLmLinks");
                    // The result table is filled through the parameter-object delegate and added
                    // to a fresh dsLmLinks DataSet.
                    DataTable dtHyperlink = TrsGenericConnectCommand1Param("Get Total Hyperlink objects", CommandType.Text, sqlQuery, QueryTableDelegateWithParamObject, dbParamObject);
                    dsHyperlink.Tables.Add(dtHyperlink);

                    return dsHyperlink;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetOtherLinksinRangebyKeyandGroup threw exception: ", ex);

                    CustomErrorDetail customErrorDetail = new CustomErrorDetail("GetOtherLinksinRangebyKeyandGroup threw exception", ex.Message);
                    throw (new Exception(customErrorDetail.ErrorString));
                }
            }
        }
        /// <summary>
        /// Counts the document's non-deleted links that have an attribute row and no relationship
        /// row, locked and unlocked together, optionally limited to the source pages in pageRange.
        /// With no page filter, and readonly holding only 0 or 1, the result equals
        /// CountLockedLinksbyKey plus CountUnlockedLinksbyKey.
        /// </summary>
        public int CountAllLinksbyKey(Int64 documentKey, int[] pageRange = null)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside CountAllLinksbyKey");

            using (LogTimerFactory.DatabaseRunTimer(Log, "CountAllLinksbyKey"))
            {
                try
                {
                    String sqlQuery = "";

                    // A null or empty pageRange means all pages. Oracle with more than 1000 pages
                    // gets OR-ed IN lists, because Oracle rejects an IN list longer than 1000
                    // expressions. Every other case, including Oracle with exactly 1000 pages,
                    // uses one IN list.
                    if (pageRange == null || pageRange.Length == 0)
                    {
                        sqlQuery = "SELECT COUNT(*) TOTAL_COUNT FROM lm_linkAttribute l, lm_hyperlink h left outer join lm_linkrelationship m on h.hyperlink_key=m.hyperlink_key " +
                                String.Format("WHERE h.document_key = {0} ", documentKey) +
                                "AND h.hyperlink_key = l.hyperlink_key " +
                                "AND h.deleted = 0 " +
                                "AND m.hyperlink_key is null ";
                    }
                    // For oracle
                    else if (this.GetDbProvider() == Common.Data.Interface.Enums.DbProvider.Oracle && pageRange.Length > 1000)
                    {
                        //Check total number of batch need to be made
                        int count = pageRange.Length / 1000;
                        // This rounds the batch count up: 2500 pages give 2 from integer division,
                        // 2000 < 2500 raises it to 3, and exactly 2000 pages stay at 2.
                        if ((count * 1000) < pageRange.Length)
                            count++;

                        // The trailing open parenthesis groups the OR-ed IN lists so they stay
                        // inside the AND chain; it is closed after the loop.
                        sqlQuery = "SELECT COUNT(*) TOTAL_COUNT FROM lm_linkAttribute l, lm_hyperlink h left outer join lm_linkrelationship m on h.hyperlink_key=m.hyperlink_key " +
                            String.Format("WHERE h.document_key = {0} ", documentKey) +
                            "AND h.hyperlink_key = l.hyperlink_key " +
                            "AND h.deleted = 0 " +
                            "AND m.hyperlink_key is null " +
                            "AND (";

                        // For 2500 pages the loop emits IN lists of 1000, 1000 and 500 values
                        // joined by OR.
                        for (int i = 0; i < count; i++)
                        {
                            // Each pass copies the array to a list and skips i * 1000 values.
                            // Duplicate page numbers are kept in the text but cannot change the
                            // count.
                            IEnumerable<int> currentBatch = pageRange.ToList().Skip(i * 1000).Take(1000);

                            // Because the batch count was rounded up, each batch here holds at
                            // least one value. OR is written only before the second and later
                            // batches.
                            if (currentBatch.Count() > 0)
                            {
                                if (i > 0)
                                {
                                    sqlQuery += " OR ";
                                }
                                // The page numbers are written as comma-separated integers
                                // straight into the SQL.
                                sqlQuery += "h.SOURCE_PG IN (" + String.Join(",", currentBatch) + ")";
                            }
                        }
                        sqlQuery += ")";
                    }
                    else
                    {
                        // Up to 1000 pages on Oracle, or any number on other providers, go into
                        // this single IN list.
                        sqlQuery = "SELECT COUNT(*) TOTAL_COUNT FROM lm_linkAttribute l, lm_hyperlink h left outer join lm_linkrelationship m on h.hyperlink_key=m.hyperlink_key " +
                                String.Format("WHERE h.document_key = {0} ", documentKey) +
                                "AND h.hyperlink_key = l.hyperlink_key " +
                                "AND h.deleted = 0 " +
                                "AND m.hyperlink_key is null " +
                                "AND h.SOURCE_PG IN (" + String.Join(",", pageRange) + ")";
                    }

                    // The scalar COUNT(*) result is turned into text and parsed as Int32, so the
                    // count must fit in an int.
                    return Int32.Parse(TrsGenericConnectCommand("Get Total Links objects", CommandType.Text, sqlQuery, ExecuteScalarQueryDelegate).ToString());
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("CountAllLinksbyKey threw exception: ", ex);

                    CustomErrorDetail customErrorDetail = new CustomErrorDetail("CountAllLinksbyKey threw exception", ex.Message);
                    throw (new Exception(customErrorDetail.ErrorString));
                }
            }
        }
        /// <summary>
        /// Counts the document's non-deleted links, locked or not, whose group name equals
        /// linkGroupName or is null. It has the same optional page filter and Oracle batching as
        /// CountAllLinksbyKey. Unlike that method, links with a relationship row are counted when
        /// their group matches.
        /// </summary>
        public int CountAllLinksbyKeyandGroup(Int64 documentKey, string linkGroupName, int[] pageRange = null)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside CountAllLinksbyKeyandGroup");

            using (LogTimerFactory.DatabaseRunTimer(Log, "CountAllLinksbyKeyandGroup"))
            {
                try
                {
                    // Null becomes an empty string before it is bound to the '?'.
                    String linkGroup = linkGroupName ?? "";

                    String sqlQuery = "";

                    // These are declared before the branches because all three branches share the
                    // one parameter, which is built after the SQL is chosen.
                    List<DBParameter> dbParamLinkGroupName;
                    DBParameterObject dbParamLinkGroupNameObject;

                    // With no page filter, the query has no SOURCE_PG test at all.
                    if (pageRange == null || pageRange.Length == 0)
                    {
                        sqlQuery = String.Format("SELECT  COUNT(*) TOTAL_COUNT FROM (SELECT * FROM LM_HYPERLINK WHERE  DOCUMENT_KEY = {0}) H ", documentKey) +
                                "LEFT OUTER JOIN LM_LINKRELATIONSHIP R ON H.HYPERLINK_KEY = R.HYPERLINK_KEY " +
                                "LEFT OUTER JOIN LM_LINKGROUP G ON R.LINKGROUP_KEY = G.LINKGROUP_KEY, " +
                                "LM_LINKATTRIBUTE L " +
                                "WHERE H.HYPERLINK_KEY = L.HYPERLINK_KEY " +
                                "AND H.DELETED = 0 " +
                                "AND (G.LINKGROUP_NAME = ? OR G.LINKGROUP_NAME IS NULL)";
                    }
                    // For oracle
                    else if (this.GetDbProvider() == Common.Data.Interface.Enums.DbProvider.Oracle && pageRange.Length > 1000)
                    {
                        //Check total number of batch need to be made
                        int count = pageRange.Length / 1000;
                        // This is the same round-up as in CountAllLinksbyKey: 1001 pages give 2
                        // batches of 1000 and 1.
                        if ((count * 1000) < pageRange.Length)
                            count++;

                        // The group test comes before the page batches, so the '?' is still the
                        // only placeholder and its position is unchanged.
                        sqlQuery = String.Format("SELECT  COUNT(*) TOTAL_COUNT FROM (SELECT * FROM LM_HYPERLINK WHERE  DOCUMENT_KEY = {0}) H ", documentKey) +
                                "LEFT OUTER JOIN LM_LINKRELATIONSHIP R ON H.HYPERLINK_KEY = R.HYPERLINK_KEY " +
                                "LEFT OUTER JOIN LM_LINKGROUP G ON R.LINKGROUP_KEY = G.LINKGROUP_KEY, " +
                                "LM_LINKATTRIBUTE L " +
                                "WHERE H.HYPERLINK_KEY = L.HYPERLINK_KEY " +
                                "AND H.DELETED = 0 " +
                                "AND (G.LINKGROUP_NAME = ? OR G.LINKGROUP_NAME IS NULL) " +
                                "AND (";

                        // Batches after the first are prefixed with OR inside the parenthesis
                        // opened above.
                        for (int i = 0; i < count; i++)
                        {
                            // Each batch takes the next 1000 page numbers in array order.
                            IEnumerable<int> currentBatch = pageRange.ToList().Skip(i * 1000).Take(1000);

                            if (currentBatch.Count() > 0)
                            {
                                if (i > 0)
                                {
                                    sqlQuery += " OR ";
                                }
                                // The page values go straight into the SQL as integers.
                                sqlQuery += "H.SOURCE_PG IN (" + String.Join(",", currentBatch) + ")";
                            }
                        }
                        sqlQuery += ")";
                    }
                    else
                    {
                        // Non-Oracle providers, or 1000 pages or fewer, use a single IN list after
                        // the group test.
                        sqlQuery = String.Format("SELECT  COUNT(*) TOTAL_COUNT FROM (SELECT * FROM LM_HYPERLINK WHERE  DOCUMENT_KEY = {0}) H ", documentKey) +
                                "LEFT OUTER JOIN LM_LINKRELATIONSHIP R ON H.HYPERLINK_KEY = R.HYPERLINK_KEY " +
                                "LEFT OUTER JOIN LM_LINKGROUP G ON R.LINKGROUP_KEY = G.LINKGROUP_KEY, " +
                                "LM_LINKATTRIBUTE L " +
                                "WHERE H.HYPERLINK_KEY = L.HYPERLINK_KEY " +
                                "AND H.DELETED = 0 " +
                                "AND (G.LINKGROUP_NAME = ? OR G.LINKGROUP_NAME IS NULL) " +
                                "AND H.SOURCE_PG IN (" + String.Join(",", pageRange) + ")";
                    }

                    // The parameter is built once for whichever SQL branch was taken, since each
                    // branch has exactly one '?'.
                    dbParamLinkGroupName = new List<DBParameter>
                    {
                        new DBParameter("LINKGROUP_NAME", System.Data.OleDb.OleDbType.VarWChar, 40, "LINKGROUP_NAME", linkGroup)
                    };

                    // No table name is given, because the scalar result does not fill a table.
                    dbParamLinkGroupNameObject = new DBParameterObject(dbParamLinkGroupName, null);

                    // The scalar delegate with a parameter object returns the count, which is then
                    // parsed as Int32.
                    return Int32.Parse(TrsGenericConnectCommand1Param("Get Total Links objects", CommandType.Text, sqlQuery, ExecuteScalarQueryDelegateWithParamObject, dbParamLinkGroupNameObject).ToString());
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("CountAllLinksbyKeyandGroup threw exception: ", ex);

                    CustomErrorDetail customErrorDetail = new CustomErrorDetail("CountAllLinksbyKeyandGroup threw exception", ex.Message);
                    throw (new Exception(customErrorDetail.ErrorString));
                }
            }
        }
        /// <summary>
        /// Counts the document's locked links (readonly = 1, not deleted) that have no relationship
        /// row. Grouped links are left out here, while the grouped locked queries include them when
        /// their group matches.
        /// </summary>
        public int CountLockedLinksbyKey(Int64 documentKey)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside CountLockedLinksbyKey");

            using (LogTimerFactory.DatabaseRunTimer(Log, "CountLockedLinksbyKey"))
            {
                try
                {
                    String sqlQuery = "SELECT COUNT(*) TOTAL_COUNT FROM lm_linkAttribute l, lm_hyperlink h left outer join lm_linkrelationship m on h.hyperlink_key=m.hyperlink_key " +
                                    String.Format("WHERE h.document_key = {0} ", documentKey) +
                                    "AND h.hyperlink_key = l.hyperlink_key " +
                                    "AND h.deleted = 0  AND l.readonly = 1 " +
                                    "AND m.hyperlink_key is null";

                    // The scalar result is parsed as Int32 through its text form.
                    return Int32.Parse(TrsGenericConnectCommand("Get Total locked Links objects", CommandType.Text, sqlQuery, ExecuteScalarQueryDelegate).ToString());
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("CountLockedLinksbyKey threw exception: ", ex);

                    CustomErrorDetail customErrorDetail = new CustomErrorDetail("CountLockedLinksbyKey threw exception", ex.Message);
                    throw (new Exception(customErrorDetail.ErrorString));
                }
            }
        }
        /// <summary>
        /// Uses the same joins and filters as GetOtherLinksbyKeyandGroup, so the count equals the
        /// rows that method returns for the same document and group name.
        /// </summary>
        public int CountLockedLinksbyKeyandGroup(Int64 documentKey, string linkGroupName)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside CountLockedLinksbyKeyandGroup");

            using (LogTimerFactory.DatabaseRunTimer(Log, "CountLockedLinksbyKeyandGroup"))
            {
                try
                {
                    // A null name is bound as an empty string.
                    String linkGroup = linkGroupName ?? "";

                    String sqlQuery = String.Format("SELECT  COUNT(*) TOTAL_COUNT FROM (SELECT * FROM LM_HYPERLINK WHERE  DOCUMENT_KEY  = {0}) H ", documentKey) +
                            "LEFT OUTER JOIN LM_LINKRELATIONSHIP R ON H.HYPERLINK_KEY = R.HYPERLINK_KEY " +
                            "LEFT OUTER JOIN LM_LINKGROUP G ON R.LINKGROUP_KEY = G.LINKGROUP_KEY, " +
                            "LM_LINKATTRIBUTE L " +
                            "WHERE H.HYPERLINK_KEY = L.HYPERLINK_KEY " +
                            "AND H.DELETED = 0 " +
                            "AND L.READONLY = 1 " +
                            "AND (G.LINKGROUP_NAME = ? OR G.LINKGROUP_NAME IS NULL)";

                    List<DBParameter> dbParamLinkGroupName = new List<DBParameter>
                    {
                        new DBParameter("LINKGROUP_NAME", System.Data.OleDb.OleDbType.VarWChar, 40, "LINKGROUP_NAME", linkGroup)
                    };

                    // The table name is null because the command returns a scalar.
                    DBParameterObject dbParamLinkGroupNameObject = new DBParameterObject(dbParamLinkGroupName, null);

                    // The single bound parameter fills the '?', and the scalar count is parsed as
                    // Int32.
                    return Int32.Parse(TrsGenericConnectCommand1Param("Get Total locked Links objects", CommandType.Text, sqlQuery, ExecuteScalarQueryDelegateWithParamObject, dbParamLinkGroupNameObject).ToString());
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("CountLockedLinksbyKeyandGroup threw exception: ", ex);

                    CustomErrorDetail customErrorDetail = new CustomErrorDetail("CountLockedLinksbyKeyandGroup threw exception", ex.Message);
                    throw (new Exception(customErrorDetail.ErrorString));
                }
            }
        }
        /// <summary>
        /// Counts the rows GetOtherLinksbyKey returns: unlocked, not deleted, with an attribute row
        /// and no relationship row.
        /// </summary>
        public int CountUnlockedLinksbyKey(Int64 documentKey)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside CountUnlockedLinksbyKey");

            using (LogTimerFactory.DatabaseRunTimer(Log, "CountUnlockedLinksbyKey"))
            {
                try
                {
                    String sqlQuery = "SELECT COUNT(*) TOTAL_COUNT FROM lm_linkAttribute l, lm_hyperlink h left outer join lm_linkrelationship m on h.hyperlink_key=m.hyperlink_key " +
                                    String.Format("WHERE h.document_key = {0} ", documentKey) +
                                    "AND h.hyperlink_key = l.hyperlink_key " +
                                    "AND h.deleted = 0  AND l.readonly = 0 " +
                                    "AND m.hyperlink_key is null";

                    // No parameter is bound, so the plain scalar delegate runs the text and the
                    // result is parsed as Int32.
                    return Int32.Parse(TrsGenericConnectCommand("Get Total unlocked Links objects", CommandType.Text, sqlQuery, ExecuteScalarQueryDelegate).ToString());
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("CountUnlockedLinksbyKey threw exception: ", ex);

                    CustomErrorDetail customErrorDetail = new CustomErrorDetail("CountUnlockedLinksbyKey threw exception", ex.Message);
                    throw (new Exception(customErrorDetail.ErrorString));
                }
            }
        }
        #endregion
    }
}

/*
 * Builds SQL text for reading a document's hyperlinks with their attribute rows, runs it through
 * the shared TrsGenericConnectCommand1Param helper, and returns the rows as table "tblLmLinks"
 * inside a DataSet named "dsLmLinks". The methods differ along three lines. Without a group name
 * they return only links that have no lm_linkrelationship row. With a group name they return links
 * in that group or in no group. The "Locked" methods add l.readonly = 1. Full-list methods can
 * take optional source-page filters, while the "inRange" methods page through rows by row number,
 * with SQL that differs between Oracle and other providers. Every method logs entry, times the
 * database call, and rethrows any failure as a plain Exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using log4net;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Base
{
    public partial class HyperlinkDBAccess : DBAccess, IHyperlinkDBAccess
    {
        #region IHyperlinkDBAccess interface
        
        /// <summary>
        /// Returns every undeleted, ungrouped link of one document, optionally limited to links
        /// whose source page is in pageRange. A null or empty pageRange means the whole document.
        /// The linkgroup_name column is selected as NULL so the table has the same columns as the
        /// group variants.
        /// </summary>
        public DataSet GetAllLinksbyKey(long documentKey, int[] pageRange = null)
        {
            // Guarded so the debug message is only built when debug logging is on.
            if (Log.IsDebugEnabled) Log.Debug("Inside GetAllLinksbyKey");
            // The timer is disposed when the block exits, whether the method returns or throws, so
            // failed queries are timed too.
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetAllLinksbyKey"))
            {
                try
                {
                    string sqlcommand = "";
                    // A null range and a zero-length range both take this branch, so an empty
                    // array returns all pages rather than no rows.
                    if (pageRange == null || pageRange.Length == 0)
                    {
                        // The left outer join to lm_linkrelationship with "m.hyperlink_key is
                        // null" keeps only hyperlinks that have no relationship row. The comma
                        // join to lm_linkAttribute is resolved by the h.hyperlink_key =
                        // l.hyperlink_key condition in WHERE. documentKey is a long, so the
                        // formatted text is digits, with a leading minus sign if the key is
                        // negative.
                        sqlcommand = "SELECT h.hyperlink_key, h.document_key, h.source_pg, h.linkrect_l, h.linkrect_r, h.linkrect_t, h.linkrect_b, h.width, h.highlight, h.style, h.color, h.linktext, h.action_type, h.destdoc_key, h.destdocname, h.destpagetype, h.dest_pg, h.bookmarktitle, h.nameddest, h.magnification, h.openinwindow, h.zoom, h.destrect_l, h.destrect_r, h.destrect_t, h.destrect_b, h.deleted, l.author, l.owner, l.appcategory, l.keyword, l.isreconciled, l.ismigrate, l.status, l.readonly, l.sharelink, NULL linkgroup_name "
                            + "FROM lm_linkAttribute l, lm_hyperlink h left outer join lm_linkrelationship m on h.hyperlink_key=m.hyperlink_key "
                            + string.Format("WHERE h.document_key = {0} AND h.hyperlink_key = l.hyperlink_key AND h.deleted = 0 AND m.hyperlink_key is null ", documentKey);
                    }
                    else
                    {
                        // Only Oracle lists longer than 1000 values are split. Exactly 1000
                        // values, and lists of any length on other providers, go to the single-IN
                        // branch below.
                        if (GetDbProvider() == DbProvider.Oracle && pageRange.Length > 1000)
                        {
                            // Build multi part SQL query
                            // each part contains maximum 1000 items because of Oracle limitation
                            int partNum = pageRange.Length / 1000;
                            // Rounds the part count up. For 2500 pages, 2500 / 1000 = 2, and 2 *
                            // 1000 < 2500 gives 3 parts of 1000, 1000 and 500 values.
                            if (partNum * 1000 < pageRange.Length) partNum++;
                            // The base query ends with "AND (" so that all the IN parts below sit
                            // inside one bracket joined by OR.
                            sqlcommand = "SELECT h.hyperlink_key, h.document_key, h.source_pg, h.linkrect_l, h.linkrect_r, h.linkrect_t, h.linkrect_b, h.width, h.highlight, h.style, h.color, h.linktext, h.action_type, h.destdoc_key, h.destdocname, h.destpagetype, h.dest_pg, h.bookmarktitle, h.nameddest, h.magnification, h.openinwindow, h.zoom, h.destrect_l, h.destrect_r, h.destrect_t, h.destrect_b, h.deleted, l.author, l.owner, l.appcategory, l.keyword, l.isreconciled, l.ismigrate, l.status, l.readonly, l.sharelink, NULL linkgroup_name "
+ "FROM lm_linkAttribute l, lm_hyperlink h left outer join lm_linkrelationship m on h.hyperlink_key=m.hyperlink_key "
+ string.Format("WHERE h.document_key = {0} AND h.hyperlink_key = l.hyperlink_key AND h.deleted = 0 AND m.hyperlink_key is null ", documentKey)
+ "AND (";
                            // Each part becomes its own "h.SOURCE_PG IN (...)" clause, so a page
                            // matches if it is in any chunk.
                            for (var p = 0; p < partNum; p++)
                            {
                                // Part p takes values p*1000 through p*1000+999 of pageRange,
                                // keeping their order.
                                var pageRangeSubset = pageRange.ToList().Skip(p * 1000).Take(1000);
                                // ignore empty sub ranges
                                if (pageRangeSubset.Count() > 0)
                                {
                                    // The separator goes before every part except the first,
                                    // giving "IN (..) OR IN (..) OR IN (..)" for three parts.
                                    if (p>0)
                                    {
                                        sqlcommand += " OR ";
                                    }
                                    // The page numbers are ints, so String.Join produces a
                                    // comma-separated list of numbers such as "3,4,7".
                                    sqlcommand += "h.SOURCE_PG IN (" + String.Join(",", pageRangeSubset) + ")"; // part of the query
                                }                                
                            }
                            // Closes the bracket opened by "AND (", so the OR applies only among
                            // the page clauses and not to the document, deleted or relationship
                            // conditions.
                            sqlcommand += ")"; // closing bracket after OR bracketing
                        }
                        else
                        {
                            // The same base query is used, with one IN list holding every
                            // requested page.
                            sqlcommand = "SELECT h.hyperlink_key, h.document_key, h.source_pg, h.linkrect_l, h.linkrect_r, h.linkrect_t, h.linkrect_b, h.width, h.highlight, h.style, h.color, h.linktext, h.action_type, h.destdoc_key, h.destdocname, h.destpagetype, h.dest_pg, h.bookmarktitle, h.nameddest, h.magnification, h.openinwindow, h.zoom, h.destrect_l, h.destrect_r, h.destrect_t, h.destrect_b, h.deleted, l.author, l.owner, l.appcategory, l.keyword, l.isreconciled, l.ismigrate, l.status, l.readonly, l.sharelink, NULL linkgroup_name "
+ "FROM lm_linkAttribute l, lm_hyperlink h left outer join lm_linkrelationship m on h.hyperlink_key=m.hyperlink_key "
+ string.Format("WHERE h.document_key = {0} AND h.hyperlink_key = l.hyperlink_key AND h.deleted = 0 AND m.hyperlink_key is null ", documentKey)
+ "AND h.SOURCE_PG IN (" + String.Join(",", pageRange) + ")"; // page range in SQL IN operator
                        }
                    }

                    // A fresh DataSet is built on each call, and the single query result is added
                    // to it as its only table.
                    DataSet dsLinks = new DataSet("dsLmLinks");
                    // The string argument "tblLmLinks" goes to QueryTableDelegate as the name of
                    // the table to produce. The first argument is a label shared by all methods in
                    // this file.
                    DataTable dtLinks = TrsGenericConnectCommand1Param<DataTable, string>("Get Total Hyperlink objects",
                                                                                           CommandType.Text, sqlcommand,
                                                                                           QueryTableDelegate,
                                                                                           "tblLmLinks");
                    // The table comes straight from the helper and is added with its name
                    // unchanged.
                    dsLinks.Tables.Add(dtLinks);

                    return dsLinks;
                }
                catch (Exception ex)
                {
                    // The full exception is logged here, because the exception thrown below keeps
                    // only text.
                    if (Log.IsErrorEnabled) Log.Error("GetAllLinksbyKey threw exception: ", ex);
                    // Only ex.Message is passed on, so the thrown exception does not carry the
                    // original type, stack trace or inner exception.
                    var customError = new CustomErrorDetail("GetAllLinksbyKey threw exception", ex.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }
        
        /// <summary>
        /// Returns one window of the same ungrouped, undeleted links as GetAllLinksbyKey. The
        /// window is rows with number &gt;= rowNumLow and &lt; rowNumHigh: low 1 and high 51 give
        /// rows 1 to 50, and equal bounds give no rows.
        /// </summary>
        public DataSet GetAllLinksinRangebyKey(long documentKey, long rowNumLow, long rowNumHigh)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside +GetAllLinksinRangebyKey");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetAllLinksinRangebyKey"))
            {
                try
                {
                    // The provider is read once, and the result chooses both the opening
                    // row-number column and the closing filter, which must match.
                    bool isOracle = GetDbProvider() == DbProvider.Oracle;
                    // On Oracle the column is ROWNUM aliased ROW_NUMBER, assigned in the order the
                    // inner query produces rows with no ORDER BY. On other providers ROW_NUMBER()
                    // numbers rows by hyperlink_key descending and the column is called Row_Num.
                    // Both start at 1.
                    string sqlcommand = isOracle ? "SELECT * FROM (SELECT ROWNUM as ROW_NUMBER, h.hyperlink_key, h.document_key, " :
                                                   "SELECT * FROM (SELECT ROW_NUMBER() OVER(ORDER BY h.hyperlink_key DESC) As Row_Num, h.hyperlink_key, h.document_key, ";
                    // The SELECT list and conditions match GetAllLinksbyKey, but there is no page
                    // filter and no trailing space, because the closing bracket is appended next.
                    sqlcommand +=  "h.source_pg, h.linkrect_l, h.linkrect_r, h.linkrect_t, h.linkrect_b, h.width, h.highlight, h.style, h.color, h.linktext, h.action_type, h.destdoc_key, h.destdocname, h.destpagetype, h.dest_pg, h.bookmarktitle, h.nameddest, h.magnification, h.openinwindow, h.zoom, h.destrect_l, h.destrect_r, h.destrect_t, h.destrect_b, h.deleted, l.author, l.owner, l.appcategory, l.keyword, l.isreconciled, l.ismigrate, l.status, l.readonly, l.sharelink, NULL linkgroup_name "
                                                   + "FROM lm_linkAttribute l, lm_hyperlink h left outer join lm_linkrelationship m on h.hyperlink_key=m.hyperlink_key "
                                                   + string.Format("WHERE h.document_key = {0} AND h.hyperlink_key = l.hyperlink_key AND h.deleted = 0 AND m.hyperlink_key is null", documentKey) ;

                    // The filter must sit outside the derived table so it can refer to the
                    // computed row number. The non-Oracle form gives the derived table the alias
                    // AA, and the Oracle form filters on the ROW_NUMBER alias directly.
                    sqlcommand += isOracle ? string.Format(") WHERE ROW_NUMBER >= {0} AND ROW_NUMBER < {1}", rowNumLow, rowNumHigh) :
                                                  string.Format(") AA WHERE AA.Row_Num >= {0} AND AA.Row_Num < {1}", rowNumLow, rowNumHigh);

                    // Only the SQL text differs from GetAllLinksbyKey. The execution and DataSet
                    // wrapping are the same.
                    DataSet dsLinks = new DataSet("dsLmLinks");
                    DataTable dtLinks = TrsGenericConnectCommand1Param<DataTable, string>("Get Total Hyperlink objects",
                                                                                           CommandType.Text, sqlcommand,
                                                                                           QueryTableDelegate,
                                                                                           "tblLmLinks");
                    dsLinks.Tables.Add(dtLinks);
                    
                    return dsLinks;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAllLinksinRangebyKey threw exception: ", ex);
                    var customError = new CustomErrorDetail("GetAllLinksinRangebyKey threw exception", ex.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }
        
        /// <summary>
        /// Returns undeleted links of a document whose group is linkGroupName, together with links
        /// that have no group, optionally filtered by source page. Unlike GetAllLinksbyKey,
        /// linkgroup_name comes from LM_LINKGROUP and the group name is bound as a parameter
        /// instead of being formatted into the SQL.
        /// </summary>
        public DataSet GetAllLinksbyKeyandGroup(long documentKey, string linkGroupName, int[] pageRange = null)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetAllLinksbyKeyandGroup");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetAllLinksbyKeyandGroup"))
            {
                try
                {
                    string sqlcommand = "";
                    // The name is bound as it is to the ? placeholder below.
                    var linkGroupName1 = linkGroupName ?? "";
                    // As in GetAllLinksbyKey, a null or empty range means every page.
                    if (pageRange == null || pageRange.Length == 0)
                    {
                        // The document filter is applied inside the derived table H before the
                        // joins. The two left joins reach the group through the relationship row.
                        // "G.LINKGROUP_NAME = ? OR G.LINKGROUP_NAME IS NULL" keeps the named group
                        // plus rows where the joins found no group name.
                        sqlcommand = "SELECT h.hyperlink_key, h.document_key, h.source_pg, h.linkrect_l, h.linkrect_r, h.linkrect_t, h.linkrect_b, h.width, h.highlight, h.style, h.color, h.linktext, h.action_type, h.destdoc_key, h.destdocname, h.destpagetype, h.dest_pg, h.bookmarktitle, h.nameddest, h.magnification, h.openinwindow, h.zoom, h.destrect_l, h.destrect_r, h.destrect_t, h.destrect_b, h.deleted, l.author, l.owner, l.appcategory, l.keyword, l.isreconciled, l.ismigrate, l.status, l.readonly, l.sharelink, g.linkgroup_name "
                                        + string.Format("FROM (SELECT * FROM LM_HYPERLINK WHERE  DOCUMENT_KEY  = {0}) H ", documentKey) + "LEFT OUTER JOIN LM_LINKRELATIONSHIP R ON H.HYPERLINK_KEY = R.HYPERLINK_KEY LEFT OUTER JOIN LM_LINKGROUP G ON R.LINKGROUP_KEY = G.LINKGROUP_KEY, LM_LINKATTRIBUTE L WHERE H.HYPERLINK_KEY = L.HYPERLINK_KEY AND H.DELETED = 0 AND (G.LINKGROUP_NAME = ? OR G.LINKGROUP_NAME IS NULL)";
                    }
                    else
                    {
                        // The same 1000-value split as GetAllLinksbyKey, but here the page clauses
                        // go inside the derived table on LM_HYPERLINK.
                        if (GetDbProvider() == DbProvider.Oracle && pageRange.Length > 1000)
                        {
                            // Build multi part SQL query
                            // each part contains maximum 1000 items because of Oracle limitation
                            int partNum = pageRange.Length/1000;
                            // Ceiling division as before: 1001 pages gives 1 part, then a second
                            // part, so the split is 1000 and 1.
                            if (partNum * 1000 < pageRange.Length) partNum++;
                            // The derived table is left open with "AND (" so the OR-joined
                            // SOURCE_PG clauses land inside its WHERE.
                            sqlcommand = "SELECT h.hyperlink_key, h.document_key, h.source_pg, h.linkrect_l, h.linkrect_r, h.linkrect_t, h.linkrect_b, h.width, h.highlight, h.style, h.color, h.linktext, h.action_type, h.destdoc_key, h.destdocname, h.destpagetype, h.dest_pg, h.bookmarktitle, h.nameddest, h.magnification, h.openinwindow, h.zoom, h.destrect_l, h.destrect_r, h.destrect_t, h.destrect_b, h.deleted, l.author, l.owner, l.appcategory, l.keyword, l.isreconciled, l.ismigrate, l.status, l.readonly, l.sharelink, g.linkgroup_name "
                                       + string.Format("FROM (SELECT * FROM LM_HYPERLINK WHERE  DOCUMENT_KEY  = {0} ", documentKey) + "AND (";
                            // Each chunk adds an unqualified SOURCE_PG, which resolves to
                            // LM_HYPERLINK inside the subquery.
                            for (var p = 0; p < partNum; p++)
                            {
                                // The Skip/Take paging is the same as in GetAllLinksbyKey.
                                var pageRangeSubset = pageRange.ToList().Skip(p * 1000).Take(1000);
                                // ignore empty sub ranges
                                if (pageRangeSubset.Count() > 0)
                                {
                                    // "OR" is placed only between parts.
                                    if (p > 0)
                                    {
                                        sqlcommand += " OR ";
                                    }
                                    sqlcommand += "SOURCE_PG IN (" + String.Join(",", pageRangeSubset) + ")"; // part of the query
                                }
                            }
                            // The first ")" closes the OR bracket and the second closes the
                            // derived table, which is then aliased H. The joins and the group
                            // condition that follow match the unfiltered branch.
                            sqlcommand += ")) H " + "LEFT OUTER JOIN LM_LINKRELATIONSHIP R ON H.HYPERLINK_KEY = R.HYPERLINK_KEY LEFT OUTER JOIN LM_LINKGROUP G ON R.LINKGROUP_KEY = G.LINKGROUP_KEY, LM_LINKATTRIBUTE L WHERE H.HYPERLINK_KEY = L.HYPERLINK_KEY AND H.DELETED = 0 AND (G.LINKGROUP_NAME = ? OR G.LINKGROUP_NAME IS NULL)";
                        }
                        else
                        {
                            // The single-list form puts "SOURCE_PG IN (...)" directly in the
                            // derived table's WHERE, next to the document key.
                            sqlcommand = "SELECT h.hyperlink_key, h.document_key, h.source_pg, h.linkrect_l, h.linkrect_r, h.linkrect_t, h.linkrect_b, h.width, h.highlight, h.style, h.color, h.linktext, h.action_type, h.destdoc_key, h.destdocname, h.destpagetype, h.dest_pg, h.bookmarktitle, h.nameddest, h.magnification, h.openinwindow, h.zoom, h.destrect_l, h.destrect_r, h.destrect_t, h.destrect_b, h.deleted, l.author, l.owner, l.appcategory, l.keyword, l.isreconciled, l.ismigrate, l.status, l.readonly, l.sharelink, g.linkgroup_name "
                                        + string.Format("FROM (SELECT * FROM LM_HYPERLINK WHERE  DOCUMENT_KEY  = {0} AND SOURCE_PG IN ({1})) H ", documentKey, String.Join(",", pageRange)) + "LEFT OUTER JOIN LM_LINKRELATIONSHIP R ON H.HYPERLINK_KEY = R.HYPERLINK_KEY LEFT OUTER JOIN LM_LINKGROUP G ON R.LINKGROUP_KEY = G.LINKGROUP_KEY, LM_LINKATTRIBUTE L WHERE H.HYPERLINK_KEY = L.HYPERLINK_KEY AND H.DELETED = 0 AND (G.LINKGROUP_NAME = ? OR G.LINKGROUP_NAME IS NULL)";
                        }
                    }

                    // There is one parameter because every SQL branch contains exactly one "?".
                    // OLE DB binds "?" markers by position, not by the name given here. It is a
                    // VarWChar of size 40 and carries the null-replaced group name.
                    var parameters = new List<DBParameter>
                    {
                        new DBParameter("LINKGROUP_NAME", OleDbType.VarWChar, 40, "LINKGROUP_NAME", linkGroupName1)
                    };
                    // The parameter list and the result table name travel together, since this
                    // helper variant takes a single DBParameterObject argument.
                    var dbParameter = new DBParameterObject(parameters, "tblLmLinks");
                    DataSet dsLinks = new DataSet("dsLmLinks");
                    // QueryTableDelegateWithParamObject is used here instead of QueryTableDelegate
                    // because the command needs the bound group-name parameter.
                    DataTable dtLinks = TrsGenericConnectCommand1Param<DataTable, DBParameterObject>(
                                                                                            "Get Total Hyperlink objects",
                                                                                            CommandType.Text,
                                                                                             sqlcommand,
                                                                                            QueryTableDelegateWithParamObject,
                                                                                            dbParameter);
                    dsLinks.Tables.Add(dtLinks);

                    return dsLinks;
                }
                catch (Exception ex)
                {
                    // Failures are handled the same way as in the other methods: logged in full,
                    // then rethrown with text only.
                    if (Log.IsErrorEnabled) Log.Error("GetAllLinksbyKeyandGroup threw exception: ", ex);
                    var customError = new CustomErrorDetail("GetAllLinksbyKeyandGroup threw exception", ex.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }
        
        /// <summary>
        /// Returns a row-number window over the same group-or-ungrouped link set as
        /// GetAllLinksbyKeyandGroup, with no page filter. The window is inclusive of rowNumLow and
        /// exclusive of rowNumHigh.
        /// </summary>
        public DataSet GetAllLinksinRangebyKeyandGroup(long documentKey, string linkGroupName, long rowNumLow, long rowNumHigh)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetAllLinksinRangebyKeyandGroup");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetAllLinksinRangebyKeyandGroup"))
            {
                try
                {
                    // A null name becomes an empty string so the single "?" parameter always has a
                    // value.
                    var linkGroupName1 = linkGroupName ?? "";
                    // As in GetAllLinksinRangebyKey, this one check picks the matching numbering
                    // column and outer filter.
                    bool isOracle = GetDbProvider() == DbProvider.Oracle;
                    // The non-Oracle numbering is ordered by hyperlink_key descending, and the
                    // Oracle ROWNUM has no ordering clause.
                    string sqlcommand = isOracle ? "SELECT * FROM (SELECT ROWNUM as ROW_NUMBER, h.hyperlink_key, h.document_key, " :
                                                   "SELECT * FROM (SELECT ROW_NUMBER() OVER(ORDER BY h.hyperlink_key DESC) As Row_Num, h.hyperlink_key, h.document_key, ";
                    // The group join and the "?" are inside the numbered subquery, so rows are
                    // numbered after the group filter is applied.
                    sqlcommand +=  "h.source_pg, h.linkrect_l, h.linkrect_r, h.linkrect_t, h.linkrect_b, h.width, h.highlight, h.style, h.color, h.linktext, h.action_type, h.destdoc_key, h.destdocname, h.destpagetype, h.dest_pg, h.bookmarktitle, h.nameddest, h.magnification, h.openinwindow, h.zoom, h.destrect_l, h.destrect_r, h.destrect_t, h.destrect_b, h.deleted, l.author, l.owner, l.appcategory, l.keyword, l.isreconciled, l.ismigrate, l.status, l.readonly, l.sharelink, g.linkgroup_name "
                + string.Format("FROM (SELECT * FROM LM_HYPERLINK WHERE  DOCUMENT_KEY  = {0}) H ", documentKey) + "LEFT OUTER JOIN LM_LINKRELATIONSHIP R ON H.HYPERLINK_KEY = R.HYPERLINK_KEY LEFT OUTER JOIN LM_LINKGROUP G ON R.LINKGROUP_KEY = G.LINKGROUP_KEY, LM_LINKATTRIBUTE L WHERE H.HYPERLINK_KEY = L.HYPERLINK_KEY AND H.DELETED = 0 AND (G.LINKGROUP_NAME = ? OR G.LINKGROUP_NAME IS NULL)";

                    // The closing bracket ends the numbered subquery, and the filter then keeps
                    // rows from rowNumLow up to but not including rowNumHigh.
                    sqlcommand += isOracle ? string.Format(") WHERE ROW_NUMBER >= {0} AND ROW_NUMBER < {1}", rowNumLow, rowNumHigh) :
                                                  string.Format(") AA WHERE AA.Row_Num >= {0} AND AA.Row_Num < {1}", rowNumLow, rowNumHigh);

                    // The bound name matches the one "?" in the inner query. The outer row filter
                    // uses formatted numbers, not parameters.
                    var parameters = new List<DBParameter>
                    {
                        new DBParameter("LINKGROUP_NAME", OleDbType.VarWChar, 40, "LINKGROUP_NAME", linkGroupName1)
                    };
                    var dbParameter = new DBParameterObject(parameters, "tblLmLinks");
                    DataSet dsLinks = new DataSet("dsLmLinks");
                    // Execution is the same as in GetAllLinksbyKeyandGroup.
                    DataTable dtLinks = TrsGenericConnectCommand1Param<DataTable, DBParameterObject>(
                                                                                        "Get Total Hyperlink objects",
                                                                                        CommandType.Text,
                                                                                        sqlcommand,
                                                                                        QueryTableDelegateWithParamObject,
                                                                                        dbParameter);
                    dsLinks.Tables.Add(dtLinks);

                    return dsLinks;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAllLinksinRangebyKeyandGroup threw exception: ", ex);
                    var customError = new CustomErrorDetail("GetAllLinksinRangebyKeyandGroup threw exception", ex.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }
        
        /// <summary>
        /// Returns every undeleted, ungrouped link of a document whose attribute row has readonly =
        /// 1. It takes no page filter and no paging.
        /// </summary>
        public DataSet GetLockedLinksbyKey(long documentKey)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetLockedLinksbyKey");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetLockedLinksbyKey"))
            {
                try
                {
                    // This is GetAllLinksbyKey's unfiltered query with the extra condition
                    // l.readonly = 1, and linkgroup_name is again a NULL placeholder column.
                    string sqlcommand = "SELECT h.hyperlink_key, h.document_key, h.source_pg, h.linkrect_l, h.linkrect_r, h.linkrect_t, h.linkrect_b, h.width, h.highlight, h.style, h.color, h.linktext, h.action_type, h.destdoc_key, h.destdocname, h.destpagetype, h.dest_pg, h.bookmarktitle, h.nameddest, h.magnification, h.openinwindow, h.zoom, h.destrect_l, h.destrect_r, h.destrect_t, h.destrect_b, h.deleted, l.author, l.owner, l.appcategory, l.keyword, l.isreconciled, l.ismigrate, l.status, l.readonly, l.sharelink, NULL linkgroup_name "
                                        + "FROM lm_linkAttribute l, lm_hyperlink h left outer join lm_linkrelationship m on h.hyperlink_key=m.hyperlink_key "
                                        + string.Format("WHERE h.document_key = {0} AND h.hyperlink_key = l.hyperlink_key AND h.deleted = 0 AND l.readonly = 1 AND m.hyperlink_key is null", documentKey);

                    DataSet dsLinks = new DataSet("dsLmLinks");
                    // The same plain-text execution as GetAllLinksbyKey, with no parameters.
                    DataTable dtLinks = TrsGenericConnectCommand1Param<DataTable, string>("Get Total Hyperlink objects",
                                                                                           CommandType.Text, sqlcommand,
                                                                                           QueryTableDelegate,
                                                                                           "tblLmLinks");
                    dsLinks.Tables.Add(dtLinks);

                    return dsLinks;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetLockedLinksbyKey threw exception: ", ex);
                    var customError = new CustomErrorDetail("GetLockedLinksbyKey threw exception", ex.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }
        
        /// <summary>
        /// Returns a row-number window over the read-only, ungrouped links, using the same Oracle
        /// and non-Oracle numbering as GetAllLinksinRangebyKey.
        /// </summary>
        public DataSet GetLockedLinksinRangebyKey(long documentKey, long rowNumLow, long rowNumHigh)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetLockedLinksinRangebyKey");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetLockedLinksinRangebyKey"))
            {
                try
                {
                    bool isOracle = GetDbProvider() == DbProvider.Oracle;
                    // Row numbers are assigned after the readonly filter, so the window counts
                    // only locked links.
                    string sqlcommand = isOracle ? "SELECT * FROM (SELECT ROWNUM as ROW_NUMBER, h.hyperlink_key, h.document_key, " :
                                                   "SELECT * FROM (SELECT ROW_NUMBER() OVER(ORDER BY h.hyperlink_key DESC) As Row_Num, h.hyperlink_key, h.document_key, ";
                    sqlcommand +=  "h.source_pg, h.linkrect_l, h.linkrect_r, h.linkrect_t, h.linkrect_b, h.width, h.highlight, h.style, h.color, h.linktext, h.action_type, h.destdoc_key, h.destdocname, h.destpagetype, h.dest_pg, h.bookmarktitle, h.nameddest, h.magnification, h.openinwindow, h.zoom, h.destrect_l, h.destrect_r, h.destrect_t, h.destrect_b, h.deleted, l.author, l.owner, l.appcategory, l.keyword, l.isreconciled, l.ismigrate, l.status, l.readonly, l.sharelink, NULL linkgroup_name "
                                                   + "FROM lm_linkAttribute l, lm_hyperlink h left outer join lm_linkrelationship m on h.hyperlink_key=m.hyperlink_key "
                                                   + string.Format("WHERE h.document_key = {0} AND h.hyperlink_key = l.hyperlink_key AND h.deleted = 0 AND l.readonly = 1 AND m.hyperlink_key is null", documentKey);

                    // Rows are kept from rowNumLow up to but not including rowNumHigh. For
                    // example, 101 and 201 give locked rows 101 to 200.
                    sqlcommand += isOracle ? string.Format(") WHERE ROW_NUMBER >= {0} AND ROW_NUMBER < {1}", rowNumLow, rowNumHigh) :
                                                  string.Format(") AA WHERE AA.Row_Num >= {0} AND AA.Row_Num < {1}", rowNumLow, rowNumHigh);

                    DataSet dsLinks = new DataSet("dsLmLinks");
                    DataTable dtLinks = TrsGenericConnectCommand1Param<DataTable, string>("Get Total Hyperlink objects",
                                                                                           CommandType.Text, sqlcommand,
                                                                                           QueryTableDelegate,
                                                                                           "tblLmLinks");
                    dsLinks.Tables.Add(dtLinks);
                    return dsLinks;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetLockedLinksinRangebyKey threw exception: ", ex);
                    var customError = new CustomErrorDetail("GetLockedLinksinRangebyKey threw exception", ex.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }
        
        /// <summary>
        /// Returns read-only links of a document that are in the named group or in no group. The
        /// SQL is GetAllLinksbyKeyandGroup's unfiltered query plus L.READONLY = 1, with no page or
        /// row-number limits.
        /// </summary>
        public DataSet GetLockedLinksbyKeyandGroup(long documentKey, string linkGroupName)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetLockedLinksbyKeyandGroup");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetLockedLinksbyKeyandGroup"))
            {
                try
                {
                    // A null group name is replaced before binding, as in the other group methods.
                    var linkGroupName1 = linkGroupName ?? "";

                    // The readonly test is applied to LM_LINKATTRIBUTE alongside the deleted flag.
                    // The single "?" is bound by the parameter below.
                    string sqlcommand = "SELECT h.hyperlink_key, h.document_key, h.source_pg, h.linkrect_l, h.linkrect_r, h.linkrect_t, h.linkrect_b, h.width, h.highlight, h.style, h.color, h.linktext, h.action_type, h.destdoc_key, h.destdocname, h.destpagetype, h.dest_pg, h.bookmarktitle, h.nameddest, h.magnification, h.openinwindow, h.zoom, h.destrect_l, h.destrect_r, h.destrect_t, h.destrect_b, h.deleted, l.author, l.owner, l.appcategory, l.keyword, l.isreconciled, l.ismigrate, l.status, l.readonly, l.sharelink, g.linkgroup_name "
                                        + string.Format("FROM (SELECT * FROM LM_HYPERLINK WHERE  DOCUMENT_KEY  = {0}) H ", documentKey) + "LEFT OUTER JOIN LM_LINKRELATIONSHIP R ON H.HYPERLINK_KEY = R.HYPERLINK_KEY LEFT OUTER JOIN LM_LINKGROUP G ON R.LINKGROUP_KEY = G.LINKGROUP_KEY, LM_LINKATTRIBUTE L WHERE H.HYPERLINK_KEY = L.HYPERLINK_KEY AND H.DELETED = 0 AND L.READONLY = 1 AND (G.LINKGROUP_NAME = ? OR G.LINKGROUP_NAME IS NULL)";

                    // The single positional parameter fills the "?" in the SQL above.
                    var parameters = new List<DBParameter>
                    {
                        new DBParameter("LINKGROUP_NAME", OleDbType.VarWChar, 40, "LINKGROUP_NAME", linkGroupName1)
                    };
                    var dbParameter = new DBParameterObject(parameters, "tblLmLinks");
                    DataSet dsLinks = new DataSet("dsLmLinks");
                    // This passes the same table name "tblLmLinks" inside the parameter object, so
                    // the result table is named like every other method's.
                    DataTable dtLinks = TrsGenericConnectCommand1Param<DataTable, DBParameterObject>(
                                                                                        "Get Total Hyperlink objects",
                                                                                        CommandType.Text,
                                                                                        sqlcommand,
                                                                                        QueryTableDelegateWithParamObject,
                                                                                        dbParameter);
                    dsLinks.Tables.Add(dtLinks);

                    return dsLinks;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetLockedLinksbyKeyandGroup threw exception: ", ex);
                    var customError = new CustomErrorDetail("GetLockedLinksbyKeyandGroup threw exception", ex.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }
        #endregion
    }
}

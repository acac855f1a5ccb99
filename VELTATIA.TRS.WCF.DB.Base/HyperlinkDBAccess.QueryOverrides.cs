using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// This class contains the database access methods of
    /// Hyperlink database object
    /// </summary>
    public partial class HyperlinkDBAccess : DBAccess, IHyperlinkDBAccess
    {
        /// <summary>
        /// Formats a numeric key or coordinate value as an invariant numeric SQL literal
        /// </summary>
        /// <param name="value">the numeric value</param>
        /// <returns>the numeric literal</returns>
        private static string ToSqlNumber(object value)
        {
            // Null is rejected here so a missing key fails before any SQL is built, rather than
            // producing an empty literal.
            if (value == null)
                throw new ArgumentNullException("value");
            // Invariant culture keeps '.' as the decimal separator whatever the server locale is,
            // so 12.5 is written as "12.5" and not "12,5". A value that cannot be converted to
            // decimal throws here, before any SQL is built.
            return Convert.ToDecimal(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Execute the item specified with given four parameters
        /// </summary>
        /// <param name="param0">first parameter value</param>
        /// <param name="param1">second parameter value</param>
        /// <param name="param2">third parameter value</param>
        /// <param name="param3">fourth parameter value</param>
        /// <returns>whether the operation is successful (DML operation either success or failure)</returns>
        public override bool Execute4Bool(object param0, object param1, object param2, object param3)
        {
            // Every method in this class follows the same pattern: debug trace, timed database
            // run, and an error that is logged here and then rethrown.
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Execute4Bool");
            // The timer is disposed when the block exits, so the time is recorded on success and
            // on failure.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Execute4Bool"))
            {
                try
                {
                    // param3 is the link group name. It is embedded as a quoted SQL literal, so
                    // single quotes are doubled; O'Neil becomes O''Neil.
                    string groupName = string.Format("{0}", param3).Replace("'", "''");//Applied to resolve Code Dox Analysis
                    //update the hyperlink destination
                    string sqlExecuteRecord = string.Format("UPDATE lm_hyperlink L SET L.destdoc_key = {0} ", ToSqlNumber(param1)) +
                        string.Format("WHERE L.destdoc_key = {0} AND L.hyperlink_key = ", ToSqlNumber(param0)) +
                        "(SELECT R.linkkey FROM lm_leafrelation R, lm_linkrelationship P, lm_linkgroup G " +
                        string.Format("WHERE R.type = 1 AND R.linkkey = L.hyperlink_key AND R.targetleafkey = {0} ", ToSqlNumber(param2)) +
                        "AND R.linkkey = P.hyperlink_key AND P.linkgroup_key = G.linkgroup_key AND G.linkgroup_name = '" + groupName + "')";//Applied to resolve Code Dox Analysis

                    // This is true only when at least one row changed. The update matches only
                    // when the current destdoc_key equals param0, so zero rows, and false, is also
                    // the result when the link already points elsewhere. The subquery is compared
                    // with '=', so it must yield at most one link key for the given target leaf
                    // and group.
                    return (TrsGenericConnectCommand<int>("Update DocumentKey of LmHyperlink",
                            CommandType.Text, sqlExecuteRecord, ExecuteNoneQueryDelegate) > 0);
                }
                catch (Exception ex)
                {
                    // Callers receive only the message text in a new Exception; the full exception
                    // with its stack is written to the log here.
                    if (Log.IsErrorEnabled)
                        Log.Error("Execute4Bool threw exception: ", ex);
                    var error = new CustomErrorDetail("Execute4Bool threw exception", ex.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        /// <summary>
        /// Execute a specifed method for given five parameter values
        /// </summary>
        /// <param name="param0">first parameter value</param>
        /// <param name="param1">second parameter value</param>
        /// <param name="param2">third parameter value</param>
        /// <param name="param3">fourth parameter value</param>
        /// <param name="param4">fifth parameter value</param>
        /// <returns>whether the operation is successful (DML operation either success or failure)</returns>
        public override bool Execute5Bool(object param0, object param1, object param2, object param3, object param4)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Execute5Bool");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Execute5Bool"))
            {
                try
                {
                    //create the sql queries with parametes
                    string destdocName = string.Format("{0}", param2).Replace("'", "''"); //Applied to resolve Code Dox Analysis
                    // param4 is the group name and param2 the new destination document name; both
                    // are quoted literals, so their quotes are doubled.
                    string groupName = string.Format("{0}", param4).Replace("'", "''"); //Applied to resolve Code Dox Analysis
                    //update the hyperlink destination
                    string sqlExecuteRecord = string.Format("UPDATE lm_hyperlink SET destdoc_key = {0}, destdocname = '{1}' ", ToSqlNumber(param1), destdocName) +
                        string.Format("WHERE destdoc_key = {0} AND hyperlink_key = ", ToSqlNumber(param0)) +
                        "(SELECT R.linkkey FROM lm_leafrelation R, lm_linkrelationship P, lm_linkgroup G " +
                        string.Format("WHERE R.type = 1 AND R.linkkey = lm_hyperlink.hyperlink_key AND R.targetleafkey = {0} ", ToSqlNumber(param3)) +
                        "AND R.linkkey = P.hyperlink_key AND P.linkgroup_key = G.linkgroup_key AND G.linkgroup_name = '" + groupName + "')";

                    // This works like Execute4Bool but also rewrites destdocname. It returns false
                    // when no link currently points at param0 for that leaf and group.
                    return (TrsGenericConnectCommand<int>("Update DocumentKey of LmHyperlink",
                            CommandType.Text, sqlExecuteRecord, ExecuteNoneQueryDelegate) > 0);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Execute5Bool threw exception: ", ex);
                    var error = new CustomErrorDetail("Execute5Bool threw exception", ex.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        /// <summary>
        /// Query the key value for specifed object for given query1 paramter
        /// </summary>
        /// <param name="param0">first parameter value</param>
        /// <returns>key value of the specified object</returns>
        public override int Query1Int32(object param0)
        {
            // This counts reconciled, non-deleted links of one document that belong to no link
            // relationship.
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query1Int32");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1Int32"))
            {
                try
                {
                    //The IsReconciled value is used as a flag that when the document is reconciled the link will
                    //be placed onto the document. When updating the document with the hyperlinks the retrieval
                    //of hyperlinks should be limited to those hyperlinks that now have the isReconciled value set
                    //to true

                    string sqlQueryString = "SELECT COUNT(*) TOTAL_COUNT FROM lm_linkAttribute l, lm_hyperlink h left outer join lm_linkrelationship m on h.hyperlink_key=m.hyperlink_key " +
                                            string.Format("WHERE h.document_key = {0} AND h.hyperlink_key = l.hyperlink_key AND h.deleted = 0 AND l.isreconciled = 1 AND m.hyperlink_key is null", ToSqlNumber(param0));

                    //return the count value
                    return (int.Parse(TrsGenericConnectCommand<object>("Get Total Hyperlink objects",
                        CommandType.Text, sqlQueryString, ExecuteScalarQueryDelegate).ToString()));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query1Int32 threw exception: ", ex);
                    var error = new CustomErrorDetail("Query1Int32 threw exception", ex.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        /// <summary>
        /// Query the key value for specifed object for given query2 paramter
        /// </summary>
        /// <param name="param0">first parameter value</param>
        /// <param name="param1">second parameter value</param>
        /// <returns>key value of the specified object</returns>
        public override int Query2Int32(object param0, object param1)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query2Int32");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query2Int32"))
            {
                try
                {
                    //create the sql queries with parametes
                    string groupName = string.Format("{0}", param1);  //Applied to resolve Code Dox Analysis

                    // The left joins together with 'G.LINKGROUP_NAME IS NULL' let links with no
                    // group be counted along with those in the named group. A document with 3
                    // ungrouped links and 2 links in the named group gives 5.
                    string sqlQueryString = "SELECT  COUNT(*) TOTAL_COUNT FROM (SELECT * FROM LM_HYPERLINK " +
                        string.Format("WHERE DOCUMENT_KEY  = {0}) H LEFT OUTER JOIN LM_LINKRELATIONSHIP R ON H.HYPERLINK_KEY = R.HYPERLINK_KEY ", ToSqlNumber(param0)) +
                        "LEFT OUTER JOIN LM_LINKGROUP G ON R.LINKGROUP_KEY = G.LINKGROUP_KEY, LM_LINKATTRIBUTE L WHERE H.HYPERLINK_KEY = L.HYPERLINK_KEY AND H.DELETED = 0 AND L.ISRECONCILED = 1" +
                        " AND (G.LINKGROUP_NAME = ? OR G.LINKGROUP_NAME IS NULL)";

                    // OLE DB style '?' placeholders bind by position, so this single parameter
                    // fills the single '?' in the query. Its declared length is 40.
                    List<DBParameter> dbParamCollection = new List<DBParameter> {
                        new DBParameter("LINKGROUP_NAME", OleDbType.VarWChar, 40, "LINKGROUP_NAME", groupName) };
                    // No table name is needed because a scalar is read.
                    DBParameterObject dbparameters = new DBParameterObject(dbParamCollection, null);

                    //get the totKey value
                    return (int.Parse(TrsGenericConnectCommand1Param<object, DBParameterObject>("Get Total Hyperlink objects",
                                                                                                CommandType.Text, sqlQueryString,
                                                                                                ExecuteScalarQueryDelegateWithParamObject,
                                                                                                dbparameters).ToString()));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query2Int32 threw exception: ", ex);
                    var error = new CustomErrorDetail("Query2Int32 threw exception", ex.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        /// <summary>
        /// Query the Datatable object for the specified paramter
        /// </summary>
        /// <param name="param0">the first parameter value</param>
        /// <returns>returns the entire record of specified table by using Datatable</returns>
        public override DataTable Query1DataTable(object param0)
        {
            // This returns the same rows that Query1Int32 counts: reconciled, undeleted links with
            // no link relationship. The two filters must stay in step.
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query1DataTable");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataTable"))
            {
                try
                {
                    // The IsReconciled value is used as a flag that when the document is reconciled the link will
                    // be placed onto the document. When updating the document with the hyperlinks the retrieval
                    // of hyperlinks should be limited to those hyperlinks that now have the isReconciled value set
                    // to true.
                    string sqlQueryString = "SELECT h.hyperlink_key, h.document_key, h.source_pg, h.linkrect_l, h.linkrect_r, h.linkrect_t, h.linkrect_b, " +
                        "h.width, h.highlight, h.style, h.color, h.action_type, h.destdoc_key, h.destdocname, h.destpagetype, h.dest_pg, h.bookmarktitle, h.nameddest, " +
                        "h.magnification, h.openinwindow, h.zoom, h.destrect_l, h.destrect_r, h.destrect_t, h.destrect_b " +
                        "FROM lm_linkAttribute l, lm_hyperlink h left outer join lm_linkrelationship m on h.hyperlink_key=m.hyperlink_key " +
                        "WHERE h.document_key = {0} " +
                        "AND h.hyperlink_key = l.hyperlink_key AND h.deleted = 0 AND l.isreconciled = 1 " +
                        "AND m.hyperlink_key is null";


                    //create the sql queries with parametes
                    sqlQueryString = string.Format(sqlQueryString, ToSqlNumber(param0));

                    //get the row of specified key
                    return (TrsGenericConnectCommand1Param<DataTable, string>("Get Total Hyperlink objects",
                        CommandType.Text, sqlQueryString, QueryTableDelegate, "tblLmLinks"));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query1DataTable threw exception: ", ex);
                    var error = new CustomErrorDetail("Query1DataTable threw exception", ex.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        /// <summary>
        /// Query the DataTable object for specified method for given query2 parameters
        /// </summary>
        /// <param name="param0">the first parameter value</param>
        /// <param name="param1">the second parameter value</param>
        /// <returns>returns the entire record of specified table by using Datatable</returns>
        public override DataTable Query2DataTable(object param0, object param1)
        {
            // This returns the same rows that Query2Int32 counts: reconciled links of the document
            // that are either in the named group or in no group.
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query2DataTable");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query2DataTable"))
            {
                try
                {
                    //create the sql queries with parametes
                    string groupName = string.Format("{0}", param1);//Applied to resolve Code Dox Analysis

                    string sqlQueryString = "SELECT h.hyperlink_key, h.document_key, h.source_pg, h.linkrect_l, h.linkrect_r, h.linkrect_t, h.linkrect_b, " +
                        "h.width, h.highlight, h.style, h.color, h.action_type, h.destdoc_key, h.destdocname, h.destpagetype, h.dest_pg, h.bookmarktitle, h.nameddest, " +
                        "h.magnification, h.openinwindow, h.zoom, h.destrect_l, h.destrect_r, h.destrect_t, h.destrect_b " +
                        string.Format("FROM (SELECT * FROM LM_HYPERLINK WHERE  DOCUMENT_KEY  = {0}) H ", ToSqlNumber(param0)) +
                        "LEFT OUTER JOIN LM_LINKRELATIONSHIP R ON H.HYPERLINK_KEY = R.HYPERLINK_KEY LEFT OUTER JOIN LM_LINKGROUP G " +
                        "ON R.LINKGROUP_KEY = G.LINKGROUP_KEY, LM_LINKATTRIBUTE L WHERE H.HYPERLINK_KEY = L.HYPERLINK_KEY AND H.DELETED = 0 " +
                        "AND L.ISRECONCILED = 1 AND (G.LINKGROUP_NAME = ? OR G.LINKGROUP_NAME IS NULL)";

                    List<DBParameter> dbParamCollection = new List<DBParameter> {
                        new DBParameter("LINKGROUP_NAME", OleDbType.VarWChar, 40, "LINKGROUP_NAME", groupName) };
                    // "tblLmLinks" names the returned table, and callers look the table up by that
                    // name.
                    DBParameterObject dbparameters = new DBParameterObject(dbParamCollection, "tblLmLinks");

                    //get the row of specified key
                    return (TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("Get Total Hyperlink objects",
                                                                                        CommandType.Text, sqlQueryString,
                                                                                        QueryTableDelegateWithParamObject, dbparameters));
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query2DataTable threw exception: ", ex);
                    var error = new CustomErrorDetail("Query2DataTable threw exception", ex.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        /// <summary>
        /// Query the DataSet object for specified method for the given parameters
        /// </summary>
        /// <param name="param">the parameter value</param>
        /// <returns>returns the dataset object queried for given parameter</returns>
        public override DataSet Query1DataSet(object param)
        {
            // This returns a one-row table whose TOTAL_CNT counts migratable (ismigrate = 1),
            // undeleted links that have no link relationship.
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query1DataSet");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    // the IsMigrate value is used as a flag that when the document is converted the source package
                    //will be referenced for migrating hyperlinks. When updating hyperlinks should not be performed 
                    // if IsMigrate value is false
                    string sqlQueryString = String.Format("SELECT COUNT(1) TOTAL_CNT FROM (SELECT * FROM LM_HYPERLINK WHERE document_key={0}) h ", ToSqlNumber(param)) +
                        "LEFT OUTER JOIN LM_LINKRELATIONSHIP r ON h.hyperlink_key = r.hyperlink_key, lm_linkattribute l WHERE h.deleted=0 " +
                        "AND r.hyperlink_key is null AND h.hyperlink_key=l.hyperlink_key AND l.ismigrate=1";

                    // The count is wrapped in a DataSet named dsLmLinks, with the table named
                    // tblLmLinks, to match the shape of the other DataSet queries.
                    DataSet result = new DataSet("dsLmLinks");
                    DataTable tblLmLinks = TrsGenericConnectCommand1Param<DataTable, string>("Get Total Hyperlink objects",
                        CommandType.Text, sqlQueryString, QueryTableDelegate, "tblLmLinks");
                    result.Tables.Add(tblLmLinks);
                    return (result);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query1DataSet threw exception: ", ex);
                    var error = new CustomErrorDetail("Query1DataSet threw exception", ex.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        /// <summary>
        /// Query the DataSet object for specified method for given query2 paramters
        /// </summary>
        /// <param name="param0">first parameter value</param>
        /// <param name="param1">second parameter value</param>
        /// <returns>returns the dataset object queried for given parameters</returns>
        public override DataSet Query2DataSet(object param0, object param1)
        {
            // This counts migratable links in the named group or in no group. Unlike Query2Int32,
            // it filters on ismigrate rather than isreconciled.
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query2DataSet");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query2DataSet"))
            {
                try
                {
                    //create the sql queries with parameters
                    string groupName = string.Format("{0}", param1);//Applied to resolve Code Dox Analysis

                    // the IsMigrate value is used as a flag that when the document is converted the source package
                    // will be referenced for migrating hyperlinks. When updating hyperlinks should not be performed 
                    // if IsMigrate value is false
                    string sqlQueryString = String.Format("SELECT COUNT(1) TOTAL_CNT FROM (SELECT * FROM LM_HYPERLINK WHERE document_key={0}) h ", ToSqlNumber(param0)) +
                        "LEFT OUTER JOIN LM_LINKRELATIONSHIP r ON h.hyperlink_key = r.hyperlink_key LEFT OUTER JOIN LM_LINKGROUP g ON r.linkgroup_key = g.linkgroup_key, lm_linkattribute l " +
                        "WHERE h.deleted=0 AND (g.linkgroup_name= ? OR g.linkgroup_name IS NULL) AND h.hyperlink_key=l.hyperlink_key AND l.ismigrate=1";

                    // This binds to the only '?' in the query.
                    List<DBParameter> dbParamCollection = new List<DBParameter> {
                        new DBParameter("LINKGROUP_NAME", OleDbType.VarWChar, 40, "LINKGROUP_NAME", groupName) };
                    DBParameterObject dbparameters = new DBParameterObject(dbParamCollection, "tblLmLinks");

                    DataSet result = new DataSet("dsLmLinks");
                    DataTable tblLmLinks = TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("Get Total Hyperlink objects",
                                                                                                CommandType.Text, sqlQueryString,
                                                                                                QueryTableDelegateWithParamObject,
                                                                                                dbparameters);
                    result.Tables.Add(tblLmLinks);

                    return (result);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query2DataSet threw exception: ", ex);
                    var error = new CustomErrorDetail("Query2DataSet threw exception", ex.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        /// <summary>
        /// Query the DataSet object for specified method for given query4 paramters
        /// </summary>
        /// <param name="param0">first parameter value</param>
        /// <param name="param1">second parameter value</param>
        /// <param name="param2">third parameter value</param>
        /// <param name="param3">fourth parameter value</param>
        /// <returns>returns the dataset object queried for given parameters</returns>
        public override DataSet Query4DataSet(object param0, object param1, object param2, object param3)
        {
            // This reads one page of a document's links, keyed by hyperlink_key. param0 is the
            // document key, param1 the group name, param2 the last key already read, and param3
            // whether ungrouped links are included.
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query4DataSet");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query4DataSet"))
            {
                try
                {
                    //create the sql queries with parametes
                    bool getAllHyperlinksInDocument = Convert.ToBoolean(param3);
                    string sqlQueryString = "";
                    //Get the current database provider
                    DbProvider dbProvider = GetDbProvider();
                    // Each provider limits rows differently. Oracle and PostgreSQL wrap the query
                    // so that the row limit applies after ordering; SQL Server uses TOP, which
                    // already honours ORDER BY.
                    if (dbProvider == DbProvider.ORACLE)
                    {
                        sqlQueryString = "select * from (select";
                    }
                    else if (dbProvider == DbProvider.POSTGRESQL)
                    {
                        sqlQueryString = "select * from (select";
                    }
                    else
                    {
                        sqlQueryString = string.Format("select top {0}", PageSize);
                    }

                    // Keyset paging uses 'hyperlink_key > param2' with ordering by key. With
                    // PageSize 100 and keys 1 to 250, passing 0 returns keys 1 to 100, passing 100
                    // returns 101 to 200, and passing 200 returns 201 to 250. A page shorter than
                    // PageSize is the last one.
                    sqlQueryString = sqlQueryString + " h.* from lm_hyperlink h left outer join lm_linkrelationship r on h.hyperlink_key = r.hyperlink_key left outer join lm_linkgroup g on r.linkgroup_key = g.linkgroup_key " +
                                    string.Format("where h.document_key = {0} and h.deleted = 0 and h.hyperlink_key > {1}", ToSqlNumber(param0), ToSqlNumber(param2));

                    // With the flag set, links in no group and links whose group name is empty are
                    // included as well. Without it, the equality test drops every ungrouped link,
                    // because NULL never equals the parameter.
                    sqlQueryString += getAllHyperlinksInDocument ? " and (g.linkgroup_name = ? OR g.linkgroup_name is null OR g.linkgroup_name = '')" : " and g.linkgroup_name = ?";

                    if (dbProvider == DbProvider.ORACLE)
                    {
                        // The ORDER BY must sit inside the subquery. If ROWNUM were applied at the
                        // same level, it would cut rows before they were sorted and pages would
                        // skip keys.
                        sqlQueryString = sqlQueryString + " order by h.hyperlink_key" + string.Format(") where rownum <= {0}", PageSize);
                    }
                    else if (dbProvider == DbProvider.POSTGRESQL)
                    {
                        // PostgreSQL requires an alias on a subquery in FROM, so "as Hyperlinks"
                        // cannot be removed.
                        sqlQueryString = sqlQueryString + " order by h.hyperlink_key" + string.Format(") as Hyperlinks limit {0}", PageSize);
                    }
                    else
                    {
                        sqlQueryString += " order by h.hyperlink_key";
                    }

                    // As in the other group queries, the name is bound here without doubling its
                    // quotes.
                    List<DBParameter> dbParamCollection = new List<DBParameter> {
                        new DBParameter("LINKGROUP_NAME", OleDbType.VarWChar, 40, "LINKGROUP_NAME", string.Format("{0}", param1)) };
                    DBParameterObject dbparameters = new DBParameterObject(dbParamCollection, "tblLmLinks");

                    DataSet result = new DataSet("dsLmLinks");
                    DataTable tblLmLinks = TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("Get Hyperlink objects by Key, Rendition and Group Name",
                                                                                                CommandType.Text, sqlQueryString,
                                                                                                QueryTableDelegateWithParamObject, dbparameters);
                    result.Tables.Add(tblLmLinks);
                    return (result);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query4DataSet threw exception: ", ex);
                    var error = new CustomErrorDetail("Query4DataSet threw exception", ex.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        /// <summary>
        /// Query the DataSet object for specified method for given query6 paramters
        /// </summary>
        /// <param name="param0">first parameter value</param>
        /// <param name="param1">second parameter value</param>
        /// <param name="param2">third parameter value</param>
        /// <param name="param3">fourth parameter value</param>
        /// <param name="param4">fifth parameter value</param>
        /// <param name="param5">sixth parameter value</param>
        /// <returns>returns the dataset object queried for given parameters</returns>
        public override DataSet Query6DataSet(object param0, object param1, object param2, object param3, object param4, object param5)
        {
            // This counts links without a link relationship whose page and four rectangle
            // coordinates match exactly. A TOTAL_CNT above 0 means a link already exists at that
            // spot.
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query6DataSet");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query6DataSet"))
            {
                try
                {
                    // Coordinates are compared with '=', so they must be passed exactly as stored;
                    // 10.5 does not match 10.50001.
                    string sqlQueryString = "SELECT COUNT(1) TOTAL_CNT FROM (SELECT * FROM LM_HYPERLINK " +
                        string.Format("WHERE document_key  = {0} AND source_pg = {1} AND linkrect_l = {2} ", ToSqlNumber(param0), ToSqlNumber(param1), ToSqlNumber(param2)) +
                        string.Format("AND linkrect_r = {0} AND linkrect_t = {1} AND linkrect_b = {2} AND deleted = 0) h ", ToSqlNumber(param3), ToSqlNumber(param4), ToSqlNumber(param5)) +
                        "LEFT OUTER JOIN LM_LINKRELATIONSHIP R ON H.HYPERLINK_KEY = R.HYPERLINK_KEY WHERE H.DELETED = 0 AND R.HYPERLINK_KEY IS NULL";

                    DataSet result = new DataSet("dsLmLinks");
                    DataTable tblLmLinks = TrsGenericConnectCommand1Param<DataTable, string>("Get Total Hyperlink objects",
                        CommandType.Text, sqlQueryString, QueryTableDelegate, "tblLmLinks");
                    result.Tables.Add(tblLmLinks);
                    return (result);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query6DataSet threw exception: ", ex);
                    var error = new CustomErrorDetail("Query6DataSet threw exception", ex.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        /// <summary>
        /// Query the DataSet object for specified method for given query7 paramters
        /// </summary>
        /// <param name="param0">first parameter value</param>
        /// <param name="param1">second parameter value</param>
        /// <param name="param2">third parameter value</param>
        /// <param name="param3">fourth parameter value</param>
        /// <param name="param4">fifth parameter value</param>
        /// <param name="param5">sixth parameter value</param>
        /// <param name="param6">seventh parameter value</param>
        /// <returns>returns the dataset object queried for given parameters</returns>
        public override DataSet Query7DataSet(object param0, object param1, object param2, object param3, object param4, object param5, object param6)
        {
            // This does the same position check as Query6DataSet, restricted to links in the named
            // group or in no group.
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query7DataSet");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query7DataSet"))
            {
                try
                {
                    //create the sql queries with parametes
                    string groupName = string.Format("{0}", param6);//Applied to resolve Code Dox Analysis

                    // The deleted = 0 test inside the subquery already filters the rows before the
                    // joins.
                    string sqlQueryString = "SELECT COUNT(1) TOTAL_CNT FROM (SELECT * FROM LM_HYPERLINK " +
                        string.Format("WHERE document_key  = {0} AND source_pg = {1} AND linkrect_l = {2} ", ToSqlNumber(param0), ToSqlNumber(param1), ToSqlNumber(param2)) +
                        string.Format("AND linkrect_r = {0} AND linkrect_t = {1} AND linkrect_b = {2} AND deleted = 0) h ", ToSqlNumber(param3), ToSqlNumber(param4), ToSqlNumber(param5)) +
                        "left outer join LM_LINKRELATIONSHIP r ON h.hyperlink_key = r.hyperlink_key left outer join LM_LINKGROUP g ON r.linkgroup_key = g.linkgroup_key " +
                        "WHERE h.deleted = 0 AND (g.linkgroup_name = ? OR g.linkgroup_name IS NULL)";

                    List<DBParameter> dbParamCollection = new List<DBParameter> {
                        new DBParameter("LINKGROUP_NAME", OleDbType.VarWChar, 40, "LINKGROUP_NAME", groupName) };
                    DBParameterObject dbparameters = new DBParameterObject(dbParamCollection, "tblLmLinks");

                    DataSet result = new DataSet("dsLmLinks");
                    DataTable tblLmLinks = TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("Get Total Hyperlink objects",
                                                                                                CommandType.Text, sqlQueryString,
                                                                                                QueryTableDelegateWithParamObject,
                                                                                                dbparameters);
                    result.Tables.Add(tblLmLinks);
                    return (result);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query7DataSet threw exception: ", ex);
                    var error = new CustomErrorDetail("Query7DataSet threw exception", ex.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        /// <summary>
        /// This is an existence probe. It returns at most one undeleted, ungrouped link row of the
        /// document with its attributes, and an empty table when there is none.
        /// </summary>
        public DataSet GetExistLinksbyKey(long documentKey)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetExistLinksbyKey");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetExistLinksbyKey"))
            {
                try
                {
                    string sqlQuery = "";
                    // The one-row limit is written in each provider's own syntax: ROWNUM, LIMIT or
                    // TOP.
                    DbProvider dbProvider = GetDbProvider();
                    if (dbProvider == DbProvider.ORACLE)
                    {
                        // documentKey is a long, so string.Format writes it without group or
                        // decimal separators.
                        sqlQuery = "SELECT * FROM lm_linkAttribute l, lm_hyperlink h left outer join lm_linkrelationship m on h.hyperlink_key=m.hyperlink_key " +
                                 string.Format("WHERE h.document_key = {0} AND h.hyperlink_key = l.hyperlink_key AND h.deleted = 0 AND m.hyperlink_key is null AND ROWNUM = 1", documentKey);
                    }
                    else if (dbProvider == DbProvider.POSTGRESQL)
                    {
                        sqlQuery = "SELECT * FROM lm_linkAttribute l, lm_hyperlink h left outer join lm_linkrelationship m on h.hyperlink_key=m.hyperlink_key " +
                                 string.Format("WHERE h.document_key = {0} AND h.hyperlink_key = l.hyperlink_key AND h.deleted = 0 AND m.hyperlink_key is null limit 1", documentKey);
                    }
                    else
                    {
                        sqlQuery = "SELECT TOP 1 * FROM lm_linkAttribute l, lm_hyperlink h left outer join lm_linkrelationship m on h.hyperlink_key=m.hyperlink_key " +
                                 string.Format("WHERE h.document_key = {0} AND h.hyperlink_key = l.hyperlink_key AND h.deleted = 0 AND m.hyperlink_key is null", documentKey);
                    }

                    DataSet result = new DataSet("dsLmLinks");
                    DataTable tblLmLinks = TrsGenericConnectCommand1Param<DataTable, string>("Get exist Hyperlink objects",
                                                        CommandType.Text, sqlQuery, QueryTableDelegate, "tblLmLinks");
                    result.Tables.Add(tblLmLinks);
                    return (result);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetExistLinksbyKey threw exception: ", ex);
                    var error = new CustomErrorDetail("GetExistLinksbyKey threw exception", ex.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        /// <summary>
        /// This returns at most one undeleted link of the document that belongs to the named group.
        /// Ungrouped links never match, because the equality test fails for NULL.
        /// </summary>
        public DataSet GetExistLinksbyKeyandGroup(long documentKey, String linkGroupName)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetExistLinksbyKeyandGroup");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetExistLinksbyKeyandGroup"))
            {
                try
                {


                    // A null group name becomes an empty string, which only an empty stored name
                    // can match.
                    string groupName = linkGroupName ?? ""; //Applied to resolve Code Dox Analysis
                    string sqlQuery = "";

                    DbProvider dbProvider = GetDbProvider();
                    if (dbProvider == DbProvider.ORACLE)
                    {
                        sqlQuery = string.Format("SELECT * FROM (SELECT * FROM LM_HYPERLINK WHERE  DOCUMENT_KEY  = {0}) H ", documentKey) +
                                  "LEFT OUTER JOIN LM_LINKRELATIONSHIP R ON H.HYPERLINK_KEY = R.HYPERLINK_KEY LEFT OUTER JOIN LM_LINKGROUP G " +
                                  "ON R.LINKGROUP_KEY = G.LINKGROUP_KEY, LM_LINKATTRIBUTE L WHERE H.HYPERLINK_KEY = L.HYPERLINK_KEY AND H.DELETED = 0 " +
                                  "AND G.LINKGROUP_NAME = ? AND ROWNUM = 1";
                    }
                    else if (dbProvider == DbProvider.POSTGRESQL)
                    {
                        sqlQuery = string.Format("SELECT * FROM (SELECT * FROM LM_HYPERLINK WHERE  DOCUMENT_KEY  = {0}) H ", documentKey) +
                                 "LEFT OUTER JOIN LM_LINKRELATIONSHIP R ON H.HYPERLINK_KEY = R.HYPERLINK_KEY LEFT OUTER JOIN LM_LINKGROUP G " +
                                 "ON R.LINKGROUP_KEY = G.LINKGROUP_KEY, LM_LINKATTRIBUTE L WHERE H.HYPERLINK_KEY = L.HYPERLINK_KEY AND H.DELETED = 0 " +
                                 "AND G.LINKGROUP_NAME = ? limit 1";
                    }
                    else
                    {
                        sqlQuery = string.Format("SELECT TOP 1 * FROM (SELECT * FROM LM_HYPERLINK WHERE  DOCUMENT_KEY = {0}) H ", documentKey) +
                                  "LEFT OUTER JOIN LM_LINKRELATIONSHIP R ON H.HYPERLINK_KEY = R.HYPERLINK_KEY LEFT OUTER JOIN LM_LINKGROUP G " +
                                  "ON R.LINKGROUP_KEY = G.LINKGROUP_KEY, LM_LINKATTRIBUTE L WHERE H.HYPERLINK_KEY = L.HYPERLINK_KEY AND H.DELETED = 0 " +
                                  "AND G.LINKGROUP_NAME = ?";
                    }

                    List<DBParameter> dbParamCollection = new List<DBParameter> {
                        new DBParameter("LINKGROUP_NAME", OleDbType.VarWChar, 40, "LINKGROUP_NAME", groupName) };
                    DBParameterObject dbparameters = new DBParameterObject(dbParamCollection, "tblLmLinks");

                    DataSet result = new DataSet("dsLmLinks");
                    DataTable tblLmLinks = TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("Get exist Hyperlink objects",
                                                                                                CommandType.Text, sqlQuery,
                                                                                                QueryTableDelegateWithParamObject,
                                                                                                dbparameters);
                    result.Tables.Add(tblLmLinks);
                    return (result);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetExistLinksbyKeyandGroup threw exception: ", ex);
                    var error = new CustomErrorDetail("GetExistLinksbyKeyandGroup threw exception", ex.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }
    }
}

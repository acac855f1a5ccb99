/*
 * Reads hyperlink records from the LM_HYPERLINK tables and builds the eCTD virtual hyperlink
 * report. The operations are: counting a document's editable links for a link group, fetching one
 * link's geometry and attributes, counting live links for a key, and running the report. The
 * report runs as a stored procedure for OleDB, a function query for NpgSql, or SQL from
 * GetQueryEctdHyperlinkSql for any other provider. Each public method logs entry, times the
 * database run, and replaces any failure with a plain Exception carrying CustomErrorDetail's error
 * string, so callers lose the original exception type. The delegate methods bind DBParameter lists
 * onto the command before the query runs; the report delegates turn empty values into DBNull and
 * return tables with writable columns.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Globalization;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// HyperLink.
    /// </summary>
    public partial class HyperlinkDBAccess : DBAccess, IHyperlinkDBAccess, IRepository<LmHyperlink>
    {
        /// <summary>
        /// Counts links of one document that are not deleted, have READONLY = 0 in
        /// LM_LINKATTRIBUTE, and either belong to the named group or have no group. The left outer
        /// joins let a link with no relationship or group row pass through the IS NULL arm.
        /// </summary>
        public int CountUnlockedLinksbyKeyandGroup(long documentKey, string linkGroupName)
        {
            if (Log.IsDebugEnabled) Log.Debug(@"Inside CountUnlockedLinksbyKeyandGroup");
            using (LogTimerFactory.DatabaseRunTimer(Log, "CountUnlockedLinksbyKeyandGroup"))
            {
                try
                {
                    // The key is a long formatted into the SQL text, so only digits and a sign
                    // reach the query; only the group name is bound through the ? placeholder.
                    string sql = String.Format("SELECT  COUNT(*) TOTAL_COUNT FROM (SELECT * FROM LM_HYPERLINK WHERE  DOCUMENT_KEY  = {0}) H ", documentKey);
                    // The comma join to LM_LINKATTRIBUTE plus the equality in WHERE acts as an
                    // inner join, so a link with no attribute row is never counted. COUNT(*)
                    // counts joined rows, so a link matched through two relationship rows counts
                    // twice.
                    sql = sql + "LEFT OUTER JOIN LM_LINKRELATIONSHIP R ON H.HYPERLINK_KEY = R.HYPERLINK_KEY LEFT OUTER JOIN LM_LINKGROUP G ON R.LINKGROUP_KEY = G.LINKGROUP_KEY, LM_LINKATTRIBUTE L WHERE H.HYPERLINK_KEY = L.HYPERLINK_KEY AND H.DELETED = 0 AND L.READONLY = 0 AND (G.LINKGROUP_NAME = ? OR G.LINKGROUP_NAME IS NULL)";

                    // A null group name becomes an empty string so a value is always bound; links
                    // with no group still match through the IS NULL arm whatever name is passed.
                    linkGroupName = linkGroupName ?? "";
                    // OleDb binds ? placeholders by position, so the parameter's name is only a
                    // label and its place in the list is what counts.
                    List<DBParameter> paramList = new List<DBParameter>()
                {
                    new DBParameter("LINKGROUP_NAME", OleDbType.VarWChar,40,"LINKGROUP_NAME",linkGroupName)
                };
                    DBParameterObject paramObject = new DBParameterObject(paramList, null);
                    // COUNT(*) always yields one value, and the round trip through ToString and
                    // int.Parse accepts any numeric type the provider returns if it fits in Int32.
                    return int.Parse(TrsGenericConnectCommand1Param("Get Total locked Links objects", CommandType.Text, sql, ExecuteScalarQueryDelegateWithParamObject, paramObject).ToString());
                }
                catch (Exception ex)
                {
                    // Logging keeps the full exception; the rethrown Exception holds only the
                    // formatted message and has no inner exception.
                    if (Log.IsErrorEnabled) Log.Error(@"CountUnlockedLinksbyKeyandGroup threw exception: ", ex);
                    var cDetail = new CustomErrorDetail("CountUnlockedLinksbyKeyandGroup threw exception", ex.Message);
                    throw new Exception(cDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns a DataSet named dsLmLinks holding one table, tblLmLinks, with the link's source
        /// page, rectangle, style, text, destination and attribute columns. The query returns no
        /// rows when the key is unknown or deleted, or when it has no attribute row.
        /// </summary>
        public DataSet GetLinkInfomation(long hyperLinkKey)
        {
            if (Log.IsDebugEnabled) Log.Debug(@"Inside GetLinkInfomation");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetLinkInfomation"))
            {
                try
                {
                    // The key is interpolated into the text, and the comma join with the equality
                    // on hyperlink_key pairs each link with its attribute row.
                    var sql = @"SELECT h.hyperlink_key, h.document_key, h.source_pg, h.linkrect_l, h.linkrect_r, h.linkrect_t, h.linkrect_b, h.width, h.highlight, h.style, h.color, h.linktext, h.action_type, h.destdoc_key, h.destdocname, h.destpagetype, h.dest_pg, h.bookmarktitle, h.nameddest, h.magnification, h.openinwindow, h.zoom, h.destrect_l, h.destrect_r, h.destrect_t, h.destrect_b, l.author, l.owner, l.appcategory, l.keyword, l.status, l.readonly, l.sharelink, l.isreconciled, l.ismigrate " + "FROM lm_hyperlink h, lm_linkAttribute l " + $"WHERE h.hyperlink_key = {hyperLinkKey} AND h.hyperlink_key = l.hyperlink_key AND h.deleted = 0";

                    DataSet dataSet = new DataSet("dsLmLinks");
                    // The argument after the delegate here is the table name, not a parameter
                    // object, so TrsGenericConnectCommand1Param passes on whatever argument type
                    // the chosen delegate takes.
                    DataTable dataTable = TrsGenericConnectCommand1Param("Get Total Hyperlink objects", CommandType.Text, sql, QueryTableDelegate, "tblLmLinks");
                    dataSet.Tables.Add(dataTable);
                    return dataSet;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error(@"GetLinkInfomation threw exception: ", ex);
                    var cDetail = new CustomErrorDetail("GetLinkInfomation threw exception", ex.Message);
                    throw new Exception(cDetail.ErrorString);
                }
            }

        }

        /// <summary>
        /// Counts non-deleted LM_HYPERLINK rows with the given key that have an attribute row, one
        /// per matching attribute row. A result of zero means no such live link; param0 is bound as
        /// BigInt.
        /// </summary>
        public override long Query1Int64(object param0)
        {
            if (Log.IsDebugEnabled) Log.Debug(@"Inside Query1Int64");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1Int64"))
            {
                try
                {
                    string sql = "SELECT COUNT(*) TOTAL_COUNT FROM LM_HYPERLINK, LM_LINKATTRIBUTE " + "WHERE LM_HYPERLINK.HYPERLINK_KEY = ? AND " + "LM_HYPERLINK.HYPERLINK_KEY = LM_LINKATTRIBUTE.HYPERLINK_KEY AND LM_HYPERLINK.DELETED = 0";
                    List<DBParameter> paramList = new List<DBParameter>()
                {
                    new DBParameter("HYPERLINK_KEY", OleDbType.BigInt, 8, "HYPERLINK_KEY", param0)
                };
                    DBParameterObject paramObject = new DBParameterObject(paramList, null);
                    // The scalar goes through ToString and long.Parse, so any integral result type
                    // from the provider is accepted.
                    return long.Parse(TrsGenericConnectCommand1Param("Get Total valid Links", CommandType.Text, sql, ExecuteScalarQueryDelegateWithParamObject, paramObject).ToString());
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error(@"Query1Int64 threw exception: ", ex);
                    var cDetail = new CustomErrorDetail("Query1Int64 threw exception", ex.Message);
                    throw new Exception(cDetail.ErrorString);
                }


            }
        }

        /// <summary>
        /// For application and sequence filters, "[ALL]" is sent as an empty string; a null or
        /// empty title or file also becomes an empty string. The four dates bound the creation
        /// dates on the source and destination sides.
        /// </summary>
        public DataTable GetEctdVirtualHyperLinkForReport(string sourceApplication, string sourceSequence, string destApplication, string destSequence, string title,
                                                  string file, DateTime sourceStartDate, DateTime sourceEndDate, DateTime destStartDate, DateTime destEndDate)
        {
            if (Log.IsDebugEnabled) Log.Debug(@"Inside GetEctdVirtualHyperLinkForReport");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetEctdVirtualHyperLinkForReport"))
            {
                try
                {
                    var paramList = new List<DBParameter>();
                    // The provider is read once and picks both the date text format and the
                    // execution path below.
                    var dbProvider = GetDbProvider();
                    paramList.Add(new DBParameter("ApplicationNameSrc", OleDbType.VarWChar, 200, "ApplicationName", string.Equals(sourceApplication, "[ALL]") ? string.Empty : sourceApplication));
                    paramList.Add(new DBParameter("SequenceNumberSrc", OleDbType.VarWChar, 200, "SequenceNumber", string.Equals(sourceSequence, "[ALL]") ? string.Empty : sourceSequence));
                    paramList.Add(new DBParameter("ApplicationNameDest", OleDbType.VarWChar, 200, "ApplicationName", string.Equals(destApplication, "[ALL]") ? string.Empty : destApplication));
                    paramList.Add(new DBParameter("SequenceNumberDest", OleDbType.VarWChar, 200, "SequenceNumber", string.Equals(destSequence, "[ALL]") ? string.Empty : destSequence));
                    paramList.Add(new DBParameter("LINKTEXT", OleDbType.VarWChar, 1024, "LINKTEXT", string.IsNullOrEmpty(title) ? string.Empty : title));
                    paramList.Add(new DBParameter("XlinkHref", OleDbType.VarWChar, 1000, "XlinkHref", string.IsNullOrEmpty(file) ? string.Empty : file));
                    // Invariant "G" text is the default for providers matched by neither branch,
                    // e.g. 5 March 2021 14:07:09 gives "03/05/2021 14:07:09".
                    string startDateSrc = sourceStartDate.ToString("G", DateTimeFormatInfo.InvariantInfo);
                    string endDateSrc = sourceEndDate.ToString("G", DateTimeFormatInfo.InvariantInfo);
                    string startDateDest = destStartDate.ToString("G", DateTimeFormatInfo.InvariantInfo);
                    string endDateDest = destEndDate.ToString("G", DateTimeFormatInfo.InvariantInfo);
                    if (dbProvider == DbProvider.NpgSql)
                    {
                        // With a four-digit year the "yyy" specifier still prints all four digits,
                        // so 5 March 2021 14:07:09 gives "20210305 14:07:09", the same as the
                        // OleDB branch.
                        startDateSrc = sourceStartDate.ToString("yyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                        endDateSrc = sourceEndDate.ToString("yyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                        startDateDest = destStartDate.ToString("yyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                        endDateDest = destEndDate.ToString("yyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                    }
                    else if (dbProvider == DbProvider.OleDB)
                    {
                        startDateSrc = sourceStartDate.ToString("yyyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                        endDateSrc = sourceEndDate.ToString("yyyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                        startDateDest = destStartDate.ToString("yyyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                        endDateDest = destEndDate.ToString("yyyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                    }
                    paramList.Add(new DBParameter("CreationDateStart", OleDbType.VarWChar, 200, "CreationDate", string.IsNullOrEmpty(startDateSrc) ? string.Empty : startDateSrc));
                    paramList.Add(new DBParameter("CreationDateEnd", OleDbType.VarWChar, 200, "CreationDate", string.IsNullOrEmpty(endDateSrc) ? string.Empty : endDateSrc));
                    paramList.Add(new DBParameter("CreationDateStartD", OleDbType.VarWChar, 200, "CreationDate", string.IsNullOrEmpty(startDateDest) ? string.Empty : startDateDest));
                    paramList.Add(new DBParameter("CreationDateEndD", OleDbType.VarWChar, 200, "CreationDate", string.IsNullOrEmpty(endDateDest) ? string.Empty : endDateDest));
                    // Ten parameters are added in a fixed order: source application and sequence,
                    // destination application and sequence, link text, file, then source start,
                    // source end, destination start and destination end. Positional binding means
                    // this order must match the procedure's and the function's argument order.
                    var paramObject = new DBParameterObject(paramList, "GetEctdVirtualHyperLinkForReport");

                    // Make SP calls
                    if (dbProvider == DbProvider.OleDB)
                    {
                        // The stored procedure runs through EctdVirtualHyperLinkForReportDelegate,
                        // which sends every empty value as DBNull, so "[ALL]" and blank filters
                        // reach the procedure as NULL.
                        var strSp = "prLMGetEctdVirtualHyperLinkForReport";
                        return TrsGenericConnectCommand1Param("GetEctdVirtualHyperLinkForReport", CommandType.StoredProcedure, strSp, EctdVirtualHyperLinkForReportDelegate, paramObject);
                    }
                    else if (dbProvider == DbProvider.NpgSql)
                    {
                        // The ten ? placeholders take the ten parameters by position, in the order
                        // they were added.
                        var sql = "select * from lmGetEctdVirtualHyperLinkForReport(?,?,?,?,?,?,?,?,?,?)";
                        return TrsGenericConnectCommand1Param("GetEctdVirtualHyperLinkForReport", CommandType.Text, sql, QueryTableDelegateWithParamObject, paramObject);
                    }
                    else
                    {
                        // A fresh list replaces the one built above, and the raw DateTime values
                        // are passed rather than the formatted strings. The list is wrapped after
                        // the call, so any values the generated SQL needs must be added to it by
                        // GetQueryEctdHyperlinkSql.
                        paramList = new List<DBParameter>();
                        string queryEctdHyperlinkSql = GetQueryEctdHyperlinkSql(string.Equals(sourceApplication, "[ALL]") ? string.Empty : sourceApplication, string.Equals(sourceSequence, "[ALL]") ? string.Empty : sourceSequence,
                                                      string.Equals(destApplication, "[ALL]") ? string.Empty : destApplication, string.Equals(destSequence, "[ALL]") ? string.Empty : destSequence,
                                                      string.IsNullOrEmpty(title) ? string.Empty : title, string.IsNullOrEmpty(file) ? string.Empty : file,
                                                      sourceStartDate, sourceEndDate, destStartDate, destEndDate, paramList);
                        paramObject = new DBParameterObject(paramList, "GetEctdVirtualHyperLinkForReport");
                        return TrsGenericConnectCommand1Param("GetEctdVirtualHyperLinkForReport", CommandType.Text, queryEctdHyperlinkSql, QueryTableDelegateWithParamObject, paramObject);
                    }
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error(@"GetEctdVirtualHyperLinkForReport threw exception: ", ex);
                    var cDetail = new CustomErrorDetail("GetEctdVirtualHyperLinkForReport threw exception", ex.Message);
                    throw new Exception(cDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Adds every parameter with its value unchanged, with no DBNull conversion, then loads the
        /// command's result through QueryTableDelegate under paramObject.TableName. Failures are
        /// logged and rethrown with their original stack.
        /// </summary>
        public DataTable QueryTableDelegateWithParamObjectForHyperlink(ITrsDbCommand cmd, DBParameterObject paramObject)
        {
            try
            {
                paramObject.ParameterList.ForEach(delegate (DBParameter param)
                {
                    if (param.Value is string)
                    {
                        cmd.Parameters.Add(param.Name, param.Type, param.Size, param.SourceColumn).Value = param.Value;
                    }
                    else
                    {
                        cmd.Parameters.Add(param.Name, param.Type, param.Size, param.SourceColumn).Value = param.Value;
                    }
                });
                return QueryTableDelegate(cmd, paramObject.TableName);
            }
            catch (Exception exc)
            {
                if (Log.IsErrorEnabled) Log.Error(@"QueryTableDelegateWithParamObject threw exception", exc);
                throw;
            }
        }

        /// <summary>
        /// Works like EctdVirtualHyperLinkForReportDelegate, differing only in the result table's
        /// name, PubVirtualHyperLinkTable.
        /// </summary>
        protected DataTable PubVirtualHyperLinkForReportDelegate(ITrsDbCommand readCommand, DBParameterObject obj)
        {
            if (Log.IsDebugEnabled) Log.Debug(@"Inside PubVirtualHyperLinkForReportDelegate");
            using (LogTimerFactory.DatabaseRunTimer(Log, "PubVirtualHyperLinkForReportDelegate"))
            {
                try
                {
                    obj.ParameterList.ForEach(delegate (DBParameter param)
                    {
                        // A value whose text is empty is sent as DBNull. Because ToString is
                        // called on each value, every parameter value must be non-null.
                        readCommand.Parameters.Add(param.Name, param.Type, param.Size, param.SourceColumn).Value = string.IsNullOrEmpty((param.Value).ToString()) ? DBNull.Value : param.Value;
                    });

                    IDataReader reader = readCommand.ExecuteReader();
                    var dTable = new DataTable("PubVirtualHyperLinkTable");
                    // Load reads the reader's first result set into the table and may set
                    // read-only flags on columns from the reader's schema.
                    dTable.Load(reader);
                    // Clearing ReadOnly on every column lets callers edit or fill in report cells
                    // after loading.
                    foreach (DataColumn dataColumn in dTable.Columns)
                    {
                        dataColumn.ReadOnly = false;
                    }
                    return dTable;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error(@"EctdVirtualHyperLinkForReportDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs the report command and loads its result into an editable table.
        /// </summary>
        /// <param name="readCommand"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        protected DataTable EctdVirtualHyperLinkForReportDelegate(ITrsDbCommand readCommand, DBParameterObject obj)
        {
            if (Log.IsDebugEnabled) Log.Debug(@"Inside EctdVirtualHyperLinkForReportDelegate");
            using (LogTimerFactory.DatabaseRunTimer(Log, "EctdVirtualHyperLinkForReportDelegate"))
            {
                try
                {
                    // Each parameter is added in list order, which matters for positional OleDb
                    // binding; an empty-text value becomes DBNull, so an omitted filter reaches
                    // the procedure as NULL rather than as an empty string.
                    obj.ParameterList.ForEach(delegate (DBParameter param)
                    {
                        readCommand.Parameters.Add(param.Name, param.Type, param.Size, param.SourceColumn).Value = string.IsNullOrEmpty((param.Value).ToString()) ? DBNull.Value : param.Value;
                    });

                    // The command runs as given, here the stored procedure set by
                    // GetEctdVirtualHyperLinkForReport, and its rows are loaded into a table named
                    // EctdVirtualHyperLinkTable.
                    IDataReader reader = readCommand.ExecuteReader();
                    var dTable = new DataTable("EctdVirtualHyperLinkTable");
                    dTable.Load(reader);
                    foreach (DataColumn dataColumn in dTable.Columns)
                    {
                        dataColumn.ReadOnly = false;
                    }
                    return dTable;
                }
                catch (Exception ex)
                {
                    // The exception is rethrown with throw; so the caller's catch in
                    // GetEctdVirtualHyperLinkForReport still sees the original stack before
                    // wrapping it.
                    if (Log.IsErrorEnabled) Log.Error(@"EctdVirtualHyperLinkForReportDelegate threw exception: ", ex);
                    throw;
                }
            }
        }
    }
}

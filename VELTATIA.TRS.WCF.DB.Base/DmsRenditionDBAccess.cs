/*
 * Reads and writes velvovo_dmsrendition rows, returning VelvovoDmsrendition objects for single-row
 * work and DataSets for listings. Public methods either name a stored procedure or build SQL text,
 * then call the inherited TrsGenericConnectCommand or TrsGenericConnectCommand1Param with a
 * delegate that receives the command, binds its parameters and executes it. Reader results go
 * through ReaderToList. Delegates log and rethrow, while public methods log and throw a new
 * Exception carrying only the message. GetDbProvider switches SQL fragments for MySql and
 * PostgreSql, and the listings union renditions in an application's submissions with those in
 * submissions named by its 'Primary Submission Key' metadata.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Reflection;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Data access for velvovo_dmsrendition rows. It covers single-row CRUD, lookup by version and
    /// content type, and DataSet listings per application that also include renditions on primary
    /// submissions.
    /// </summary>
    public class DmsRenditionDBAccess : DBAccess, IDmsRenditionDBAccess, IRepository<VelvovoDmsrendition>
    {
        /// <summary>
        /// Shared by every method; each log call is guarded by IsDebugEnabled or IsErrorEnabled, so
        /// nothing is written unless that level is on.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Constructors

        #region public DmsRenditionDBAccess() Constructor
        /// <summary>
        /// Holds no state of its own; every member works only from its arguments and from what it
        /// inherits from DBAccess.
        /// </summary>
        public DmsRenditionDBAccess() { }
        #endregion

        #endregion

        /// <summary>
        /// Overrides the base Name with the fixed text DMSRENDITION; no other member of this class
        /// reads it.
        /// </summary>
        public override string Name
        {
            get
            {
                return "DMSRENDITION";
            }
        }

        #region Private Methods

        #region IList<VelvovoDmsrendition> ReaderToList(IDataReader reader)
        /// <summary>
        /// This is specific to VelvovoDmsrendition.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns>IList</returns>
        private IList<VelvovoDmsrendition> ReaderToList(IDataReader reader)
        {
            // The list is created on the first row, so a reader with no rows returns null rather
            // than an empty list; Find and GetDmsRenditionByVersionWithContentType use ?. on the
            // result for this reason.
            IList<VelvovoDmsrendition> retValue = null;
            while (reader.Read())
            {
                if (retValue == null)
                {
                    retValue = new List<VelvovoDmsrendition>();
                }
                // Each value goes through ToString and then Parse, so any numeric column type is
                // accepted. DmsRenditionKey has no DBNull check and must be present; the other
                // columns fall back to empty strings for ContentType and Status, 0 for
                // DmsVersionKey and IsPrimaryRendition, and no value for PageCount. E.g. a row
                // with PageCount NULL and Status NULL gives PageCount null and Status "".
                VelvovoDmsrendition item = new VelvovoDmsrendition
                {
                    DmsRenditionKey = long.Parse(reader["DmsRenditionKey"].ToString()),
                    ContentType = (reader["ContentType"] == DBNull.Value) ? string.Empty : reader["ContentType"].ToString(),
                    DmsVersionKey = (reader["DmsVersionKey"] == DBNull.Value) ? 0L : long.Parse(reader["DmsVersionKey"].ToString()),
                    IsPrimaryRendition = (reader["IsPrimaryRendition"] == DBNull.Value) ? 0 : int.Parse(reader["IsPrimaryRendition"].ToString()),
                    PageCount = (reader["PageCount"] != DBNull.Value) ? new long?(long.Parse(reader["PageCount"].ToString())) : new long?(),
                    Status = (reader["Status"] == DBNull.Value) ? string.Empty : reader["Status"].ToString(),
                };
                retValue.Add(item);
            }

            return retValue;
        }
        #endregion

        #endregion

        #region Protected Methods

        #region IList<VelvovoDmsrendition> GetDmsRenditionByVersionWithContentTypeDelegate(ITrsDbCommand cmd, string param)
        /// <summary>
        /// This function expects cmd to contain a valid query that will select datarows for DmsRendition. 
        /// It assigns param value to the command's ContentType parameter. This function is specific to VelvovoDmsrendition.
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        protected IList<VelvovoDmsrendition> GetDmsRenditionByVersionWithContentTypeDelegate(ITrsDbCommand cmd, string param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetDmsRenditionByVersionWithContentTypeDelegate");

            // The using scope ends the timer on both the return and the rethrow path, so failed
            // calls are timed too.
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetDmsRenditionByVersionWithContentTypeDelegate"))
            {
                try
                {
                    // Binds the query's single ? placeholder; OLE DB matches parameters by
                    // position, so the name does not pick the slot. The value goes in unchanged,
                    // and any lowercasing is done by the SQL text.
                    cmd.Parameters.Add("ContentType", OleDbType.VarWChar, 200, "ContentType").Value = param;
                    return ReaderToList(cmd.ExecuteReader());
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetDmsRenditionByVersionWithContentTypeDelegate threw exception: ", e);
                    // throw; keeps the original exception and its stack; the public caller then
                    // wraps it.
                    throw;
                }
            }
        }
        #endregion

        #region long? AddNewDelegate(ITrsDbCommand insertCommand, VelvovoDmsrendition param)
        /// <summary>
        /// This function expects insertCommand to contain a valid query that will insert datarows for DmsRendition. 
        /// It assigns param's values to the command's parameters. This function is specific to VelvovoDmsrendition.
        /// </summary>
        /// <param name="insertCommand"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        protected long? AddNewDelegate(ITrsDbCommand insertCommand, VelvovoDmsrendition param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside AddNewDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    //add new Dms_Rendition
                    IDbDataParameter outIdParameter = insertCommand.Parameters.Add("DmsRenditionKey", OleDbType.BigInt, 0, "DmsRenditionKey");
                    // Marked Output so the procedure can write the new row's key into it;
                    // ExecuteNonQuery must run before Value is read at the end.
                    outIdParameter.Direction = ParameterDirection.Output;
                    // The inputs follow the key in a fixed order: version, content type, primary
                    // flag, page count, status. Keep that order in step with
                    // spVELVOVODmsRenditionInsert's arguments, since they bind by position.
                    insertCommand.Parameters.Add("DmsVersionKey", OleDbType.BigInt, 0, "DmsVersionKey").Value = param.DmsVersionKey;
                    insertCommand.Parameters.Add("ContentType", OleDbType.VarWChar, 50, "ContentType").Value = param.ContentType;
                    insertCommand.Parameters.Add("IsPrimaryRendition", OleDbType.Integer, 0, "IsPrimaryRendition").Value = param.IsPrimaryRendition;
                    // The cast to object lets ?? choose between the boxed long? and DBNull.Value;
                    // PageCount 12 sends 12, while a PageCount with no value sends database NULL
                    // instead of leaving the parameter unset.
                    insertCommand.Parameters.Add("PageCount", OleDbType.BigInt, 0, "PageCount").Value = (object)param.PageCount ?? DBNull.Value;
                    insertCommand.Parameters.Add("Status", OleDbType.VarWChar, 50, "Status").Value = param.Status;

                    insertCommand.ExecuteNonQuery();
                    // Unboxes the output value as the key that AddNew hands back.
                    return (long?)outIdParameter.Value;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNewDelegate threw exception: ", e);
                    throw;
                }
            }
        }

        #endregion

        #region long? UpdateDelegate(ITrsDbCommand updateCommand, VelvovoDmsrendition param)
        /// <summary>
        /// This function expects updateCommand to contain a valid query that will update datarows for DmsRendition. 
        /// It assigns param's values to the command's parameters. This function is specific to VelvovoDmsrendition.
        /// </summary>
        /// <param name="updateCommand"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        protected long? UpdateDelegate(ITrsDbCommand updateCommand, VelvovoDmsrendition param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside UpdateDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
            {
                try
                {
                    //update Dms_Rendition
                    updateCommand.Parameters.Add("DmsRenditionKey", OleDbType.BigInt, 0, "DmsRenditionKey").Value = param.DmsRenditionKey;
                    // Same columns and order as the insert, but the key is sent as an input value
                    // here rather than read back.
                    updateCommand.Parameters.Add("DmsVersionKey", OleDbType.BigInt, 0, "DmsVersionKey").Value = param.DmsVersionKey;
                    updateCommand.Parameters.Add("ContentType", OleDbType.VarWChar, 50, "ContentType").Value = param.ContentType;
                    updateCommand.Parameters.Add("IsPrimaryRendition", OleDbType.Integer, 0, "IsPrimaryRendition").Value = param.IsPrimaryRendition;
                    // Same NULL mapping for PageCount as in AddNewDelegate.
                    updateCommand.Parameters.Add("PageCount", OleDbType.BigInt, 0, "PageCount").Value = (object)param.PageCount ?? DBNull.Value;
                    updateCommand.Parameters.Add("Status", OleDbType.VarWChar, 50, "Status").Value = param.Status;


                    // Returns the row count that ExecuteNonQuery reports, widened to long?, so
                    // Update's result is a count rather than a key as with AddNew.
                    return updateCommand.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateDelegate threw exception: ", e);
                    throw;
                }
            }
        }
        #endregion

        #region IList<VelvovoDmsrendition> FindDelegate(ITrsDbCommand cmd)
        /// <summary>
        /// This is specific to VelvovoDmsrendition.
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        protected IList<VelvovoDmsrendition> FindDelegate(ITrsDbCommand cmd)
        {
            // Binds no parameters, so cmd must already carry complete SQL; the result follows
            // ReaderToList and is null when no row matched.
            using (LogTimerFactory.DatabaseRunTimer(Log, "FindDelegate"))
            {
                try
                {
                    return ReaderToList(cmd.ExecuteReader());
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("FindDelegate threw exception: ", e);
                    throw;
                }
            }
        }
        #endregion

        #endregion

        #region Interface Implementations

        #region DmsRendition IRepos Impl

        #region long? AddNew(VelvovoDmsrendition param)
        /// <summary>
        /// The result is the key read from the insert procedure's output parameter.
        /// </summary>
        public long? AddNew(VelvovoDmsrendition param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside AddNew");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    return TrsGenericConnectCommand1Param("AddNew", CommandType.StoredProcedure, "spVELVOVODmsRenditionInsert", AddNewDelegate, param);
                }
                catch (Exception e)
                {

                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", e);
                    // Only the inner message survives: it is passed to CustomErrorDetail, whose
                    // ErrorString becomes the message of a new plain Exception, so callers do not
                    // get the original exception type or stack. The other public methods follow
                    // the same pattern.
                    CustomErrorDetail error = new CustomErrorDetail($"{nameof(AddNew)} threw exception",e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }
        #endregion

        #region VelvovoDmsrendition Find(long dmsRenditionKey)
        public VelvovoDmsrendition Find(long dmsRenditionKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Find"))
            {
                try
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("inside function Find");

                    // The key is a long, so formatting it into the text yields only digits; e.g.
                    // 42 gives "... where dmsrenditionkey = 42".
                    string sqlStmt = string.Format("select * from velvovo_dmsrendition where dmsrenditionkey = {0}", dmsRenditionKey);

                    // ?. turns a null list into null; SingleOrDefault also gives null for no row
                    // but throws when more than one row matches, which the catch below rewraps.
                    return TrsGenericConnectCommand("Query", CommandType.Text, sqlStmt, FindDelegate)?.SingleOrDefault();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Find threw exception", e);
                    CustomErrorDetail error = new CustomErrorDetail("Find threw exception", e.Message);
                    throw new Exception(error.ErrorString);

                }
            }
        }
        #endregion

        #region long? Update(VelvovoDmsrendition param)
        /// <summary>
        /// Returns the affected-row count that UpdateDelegate reports, not a key.
        /// </summary>
        public long? Update(VelvovoDmsrendition param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Update");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    return TrsGenericConnectCommand1Param("Update", CommandType.StoredProcedure, "spVELVOVODmsRenditionUpdate", UpdateDelegate, param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", e);
                    CustomErrorDetail error = new CustomErrorDetail("Update threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }
        #endregion

        #region long? Delete(long param)
        public long? Delete(long param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Delete");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    // The long key goes into the statement as digits; the returned value is
                    // whatever the inherited ExecuteNoneQueryDelegate produces.
                    string sqlString = string.Format("delete from velvovo_dmsrendition where dmsrenditionkey = {0}", param);
                    return TrsGenericConnectCommand("Delete", CommandType.Text, sqlString, ExecuteNoneQueryDelegate);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", e);
                    CustomErrorDetail error = new CustomErrorDetail("Delete threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }
        #endregion

        #region DataSet GetAllDmsRenditionByDmsVersionkey(long dmsverionkey)
        /// <summary>
        /// Returns every rendition of one version as a DataTable inside a new DataSet; the
        /// inherited QueryTableDelegate receives the table name as its one extra argument.
        /// </summary>
        public DataSet GetAllDmsRenditionByDmsVersionkey(long dmsverionkey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetAllDmsRenditionByDmsVersionkey"))
            {
                try
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("inside function GetAllDmsRenditionByDmsVersionkey");

                    // The DataSet is unnamed here, while the listing methods below name theirs
                    // velvovo_dmsrendition.
                    DataSet ds = new DataSet();
                    string sqlquerey = string.Format("select * from velvovo_dmsrendition where DmsVersionKey = {0}", dmsverionkey);
                    // The table added here is named "VelvovoDmsrendition", while the other DataSet
                    // queries name theirs "velvovo_dmsrendition".
                    ds.Tables.Add(TrsGenericConnectCommand1Param("GetAllDmsRenditionByDmsVersionkey", CommandType.Text, sqlquerey, QueryTableDelegate, "VelvovoDmsrendition"));
                    return ds;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllDmsRenditionByDmsVersionkey threw exception", e);
                    CustomErrorDetail error = new CustomErrorDetail("GetAllDmsRenditionByDmsVersionkey threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }
        #endregion

        #region VelvovoDmsrendition GetDmsRenditionByVersionWithContentType(long dmsVersionKey, string contentType)
        public VelvovoDmsrendition GetDmsRenditionByVersionWithContentType(long dmsVersionKey, string contentType)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetDmsRenditionByVersionWithContentType"))
            {
                try
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("inside function GetDmsRenditionByVersionWithContentType");
                    // Both sides are lowercased so the match ignores case, e.g. "Application/PDF"
                    // finds a row stored as "application/pdf". The ? is filled by
                    // GetDmsRenditionByVersionWithContentTypeDelegate.
                    string sqlquery = string.Format("select * from velvovo_dmsrendition where DmsVersionKey = {0} and lower(ContentType) = lower(?)", dmsVersionKey);

                    DbProvider provider = GetDbProvider();
                    // For MySql the column is compared as stored against the lowercased argument.
                    if (provider == DbProvider.MySql)
                    {
                        sqlquery = string.Format("select * from velvovo_dmsrendition where DmsVersionKey = {0} and ContentType = lower(?)", dmsVersionKey);
                    }

                    // When several rows match, the first one the reader returns is used; no match
                    // gives null.
                    return TrsGenericConnectCommand1Param("Query", CommandType.Text, sqlquery, GetDmsRenditionByVersionWithContentTypeDelegate, contentType)?.FirstOrDefault();

                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetDmsRenditionByVersionWithContentType threw exception", e);
                    CustomErrorDetail error = new CustomErrorDetail("GetDmsRenditionByVersionWithContentType threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }
        #endregion

        #endregion

        #region IDBAccess Impl
        #region Query1DataSet
        /// <summary>
        /// param0 is the application key and is formatted straight into the SQL text with
        /// string.Format.
        /// </summary>
        public override DataSet Query1DataSet(object param0)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query1DataSet");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    DataSet ds = new DataSet("velvovo_dmsrendition");
                    // Walks rendition to leaf node to folder node to node group to submission,
                    // dropping any link whose IsDeleted is not 0 and keeping only submissions of
                    // the application. distinct collapses a rendition used by several leaf nodes
                    // into one row.
                    string sql = "select distinct r.* from velvovo_dmsrendition r join ectd_leafnode l on r.dmsrenditionkey = l.dmsrenditionkey and l.IsDeleted = 0 join ectd_foldernode f on l.foldernodekey = f.foldernodekey and f.IsDeleted = 0 join ectd_nodegroup n on f.nodegroupkey = n.nodegroupkey and n.IsDeleted = 0 "
                        + string.Format("join ectd_submission s on n.submissionkey = s.submissionkey and s.IsDeleted = 0 and s.applicationkey = {0}", param0);

                    // The resulting table is named velvovo_dmsrendition, the same as the DataSet.
                    DataTable dt = TrsGenericConnectCommand1Param("Query1DataSet", CommandType.Text, sql, QueryTableDelegate, "velvovo_dmsrendition");

                    ds.Tables.Add(dt);
                    return ds;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query1DataSet threw exception: ", e);
                    CustomErrorDetail error = new CustomErrorDetail("Query1DataSet threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }

        /// <summary>
        /// Extends Query1DataSet's result with renditions on primary submissions; the long key
        /// makes both interpolations plain digits.
        /// </summary>
        public DataSet GetAllRenditionsIncludePrimarybyApplication(long applicationKey)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetAllRenditionsIncludePrimarybyApplication");

            using (LogTimerFactory.DatabaseRunTimer(Log, "GetAllRenditionsIncludePrimarybyApplication"))
            {
                try
                {
					// For PostgreSql the submission key is cast to character varying so it can be
					// tested against the MetadataValue values of the IN list; other providers
					// compare the key as is.
					DbProvider provider = GetDbProvider();
					string dbName = string.Empty;
					if (provider == DbProvider.PostgreSql)
					{
						dbName = "CAST(ecPriS.SubmissionKey as character varying)";
					}
					else
					{
						dbName = "ecPriS.SubmissionKey";
					}
					DataSet ds = new DataSet("velvovo_dmsrendition");
                    // The first branch is the same walk as Query1DataSet. The second takes
                    // renditions whose leaf node's own SubmissionKey is listed as a 'Primary
                    // Submission Key' metadata value on a non-deleted 'us-admin-primary' node
                    // group of this application; that submission itself is not filtered by
                    // application. E.g. if the metadata holds "17", renditions on submission 17's
                    // live leaf nodes are added. UNION also removes rows found by both branches.
                    string sql = "select distinct r.* from velvovo_dmsrendition r join ectd_leafnode l on r.dmsrenditionkey = l.dmsrenditionkey and l.IsDeleted = 0 \r\n"
                                + "join ectd_foldernode f on l.foldernodekey = f.foldernodekey and f.IsDeleted = 0 join ectd_nodegroup n on f.nodegroupkey = n.nodegroupkey and n.IsDeleted = 0 "
                                + string.Format("join ectd_submission s on n.submissionkey = s.submissionkey and s.IsDeleted = 0 and s.applicationkey = {0} ", applicationKey)
                                + "UNION \r\n"
                                + "SELECT DISTINCT velvovoPriDR.* FROM VELVOVO_DMSRENDITION velvovoPriDR \r\n"
                                + "	INNER JOIN ECTD_LEAFNODE ecPriLN ON ecPriLN.DmsRenditionKey = velvovoPriDR.DmsRenditionKey AND ecPriLN.IsDeleted = 0 \r\n"
                                + "	INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriLN.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0 \r\n"
                                + "	INNER JOIN ECTD_FOLDERNODE ecPriFN ON ecPriFN.FolderNodeKey = ecPriLN.FolderNodeKey AND ecPriFN.IsDeleted = 0 \r\n"
                                + "	INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriNG.NodeGroupKey = ecPriFN.NodeGroupKey AND ecPriNG.IsDeleted = 0 \r\n"
                                + "WHERE "+ dbName + " in (SELECT nonPriM.MetadataValue  from ectd_nodegroup nonPriNG \r\n"
                                + "							INNER Join ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey \r\n"
                                + "							INNER Join ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey \r\n"
                                + "							INNER Join ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey \r\n"
                                + "								WHERE ecT.TemplateName = 'us-admin-primary' "
                                + string.Format("AND nonPriS.ApplicationKey = {0} ", applicationKey)
                                + "AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0 \r\n"
                                + "					AND nonPriM.MetadataName = 'Primary Submission Key') ";

                    // Both branches select every column of the same table, so UNION lines their
                    // columns up one to one.
                    DataTable dt = TrsGenericConnectCommand1Param("GetAllRenditionsIncludePrimarybyApplication", CommandType.Text, sql, QueryTableDelegate, "velvovo_dmsrendition");
                    ds.Tables.Add(dt);
                    return ds;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllRenditionsIncludePrimarybyApplication threw exception: ", e);
                    CustomErrorDetail error = new CustomErrorDetail("Query1DataSet threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }
        #endregion

        #region Query2DataSet
        /// <summary>
        /// param0 is the application key and param1 narrows results to a parent template node id;
        /// both go into the SQL text.
        /// </summary>
        public override DataSet Query2DataSet(object param0, object param1)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query2DataSet");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Query2DataSet"))
            {
                try
                {
					DbProvider provider = GetDbProvider();
					string dbName = string.Empty;
					if (provider == DbProvider.PostgreSql)
					{
						dbName = "CAST(ecPriS.SubmissionKey as character varying)";
					}
					else
					{
						dbName = "ecPriS.SubmissionKey";
					}
					// Format turns a null param1 into "", which takes the empty branch below.
					string filter = string.Format("{0}", param1);

                    // An empty filter keeps node groups with no parent template node id (NULL or
                    // ''); otherwise it requires an exact match with single quotes doubled, so
                    // "a'b" becomes n.parenttemplatenodeid='a''b'. This filter sits in the join
                    // condition of the first branch.
                    string parentNodeFilter = StringHelper.IsNullOrEmpty(filter, true) ? " and (n.parenttemplatenodeid is null or n.parenttemplatenodeid='') " : @" and n.parenttemplatenodeid='" + filter.Replace("'", "''") + @"' ";
					// The same test for the second branch's node group; it is appended after the
					// IN subquery, so it joins that branch's WHERE with and.
					string priparentNodeFilter = StringHelper.IsNullOrEmpty(filter, true) ? " and (ecPriNG.parenttemplatenodeid is null or ecPriNG.parenttemplatenodeid='') " : @" and ecPriNG.parenttemplatenodeid='" + filter.Replace("'", "''") + @"' ";

					DataSet ds = new DataSet("velvovo_dmsrendition");
                    // Apart from the two filters, the query matches
                    // GetAllRenditionsIncludePrimarybyApplication.
                    string sql = "select distinct r.* from velvovo_dmsrendition r join ectd_leafnode l on r.dmsrenditionkey = l.dmsrenditionkey and l.IsDeleted = 0 \r\n"
                                + "join ectd_foldernode f on l.foldernodekey = f.foldernodekey and f.IsDeleted = 0 join ectd_nodegroup n on f.nodegroupkey = n.nodegroupkey and n.IsDeleted = 0 " + parentNodeFilter + " "
                                + string.Format("join ectd_submission s on n.submissionkey = s.submissionkey and s.IsDeleted = 0 and s.applicationkey = {0} ", param0)
                                + "UNION \r\n"
                                + "SELECT DISTINCT velvovoPriDR.* FROM VELVOVO_DMSRENDITION velvovoPriDR \r\n"
                                + "	INNER JOIN ECTD_LEAFNODE ecPriLN ON ecPriLN.DmsRenditionKey = velvovoPriDR.DmsRenditionKey AND ecPriLN.IsDeleted = 0 \r\n"
                                + "	INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriLN.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0 \r\n"
                                + "	INNER JOIN ECTD_FOLDERNODE ecPriFN ON ecPriFN.FolderNodeKey = ecPriLN.FolderNodeKey AND ecPriFN.IsDeleted = 0 \r\n"
                                + "	INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriNG.NodeGroupKey = ecPriFN.NodeGroupKey AND ecPriNG.IsDeleted = 0 \r\n"
                                + "WHERE " + dbName + " in (SELECT nonPriM.MetadataValue  from ectd_nodegroup nonPriNG \r\n"
                                + "							INNER Join ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey \r\n"
                                + "							INNER Join ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey \r\n"
                                + "							INNER Join ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey \r\n"
                                + "								WHERE ecT.TemplateName = 'us-admin-primary' "
                                + string.Format("AND nonPriS.ApplicationKey = {0} ", param0)
                                + "AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0 \r\n"
                                + "					AND nonPriM.MetadataName = 'Primary Submission Key') " + priparentNodeFilter + " ";

                    DataTable dt = TrsGenericConnectCommand1Param("Query2DataSet", CommandType.Text, sql, QueryTableDelegate, "velvovo_dmsrendition");
                    ds.Tables.Add(dt);
                    return ds;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query2DataSet threw exception: ", e);
                    CustomErrorDetail error = new CustomErrorDetail("Query2DataSet threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }
        #endregion

        #region Execute2DataSet
        /// <summary>
        /// Same shape as Query2DataSet, but param1 is matched against the folder node's
        /// templatenodeid instead of the node group's parent id.
        /// </summary>
        public override DataSet Execute2DataSet(object param0, object param1)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Execute2DataSet");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Execute2DataSet"))
            {
                try
                {
					DbProvider provider = GetDbProvider();
					string dbName = string.Empty;
					if (provider == DbProvider.PostgreSql)
					{
						dbName = "CAST(ecPriS.SubmissionKey as character varying)";
					}
					else
					{
						dbName = "ecPriS.SubmissionKey";
					}

					// A null param1 becomes "" here and selects the NULL-or-empty filter.
					string filter = string.Format("{0}", param1);

                    // Filters on f and ecPriFN, with quotes doubled as in Query2DataSet.
                    string parentNodeFilter = StringHelper.IsNullOrEmpty(filter, true) ? " and (f.templatenodeid is null or f.templatenodeid='') " : @" and f.templatenodeid='" + filter.Replace("'", "''") + @"' ";
					string priparentNodeFilter = StringHelper.IsNullOrEmpty(filter, true) ? " and (ecPriFN.templatenodeid is null or ecPriFN.templatenodeid='') " : @" and ecPriFN.templatenodeid='" + filter.Replace("'", "''") + @"' ";

					DataSet ds = new DataSet("velvovo_dmsrendition");
                    // The first branch skips ectd_nodegroup and reaches the submission through
                    // f.submissionkey, so node-group deletion flags play no part there; the second
                    // branch still requires a live node group.
                    string sql = "select distinct r.* from velvovo_dmsrendition r \r\n"
                                + "join ectd_leafnode l on r.dmsrenditionkey = l.dmsrenditionkey and l.IsDeleted = 0 join ectd_foldernode f on l.foldernodekey = f.foldernodekey and f.IsDeleted = 0 " + parentNodeFilter + " "
                                + string.Format("join ectd_submission s on f.submissionkey = s.submissionkey and s.IsDeleted = 0 and s.applicationkey = {0} ", param0)
                                + "UNION \r\n"
                                + "SELECT DISTINCT velvovoPriDR.* FROM VELVOVO_DMSRENDITION velvovoPriDR \r\n"
                                + "	INNER JOIN ECTD_LEAFNODE ecPriLN ON ecPriLN.DmsRenditionKey = velvovoPriDR.DmsRenditionKey AND ecPriLN.IsDeleted = 0 \r\n"
                                + "	INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriLN.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0 \r\n"
                                + "	INNER JOIN ECTD_FOLDERNODE ecPriFN ON ecPriFN.FolderNodeKey = ecPriLN.FolderNodeKey AND ecPriFN.IsDeleted = 0 \r\n"
                                + "	INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriNG.NodeGroupKey = ecPriFN.NodeGroupKey AND ecPriNG.IsDeleted = 0 \r\n"
                                + "WHERE " + dbName + " in (SELECT nonPriM.MetadataValue  from ectd_nodegroup nonPriNG \r\n"
                                + "							INNER Join ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey \r\n"
                                + "							INNER Join ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey \r\n"
                                + "							INNER Join ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey \r\n"
                                + "								WHERE ecT.TemplateName = 'us-admin-primary' "
                                + string.Format("AND nonPriS.ApplicationKey = {0} ", param0)
                                + "AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0 \r\n"
                                + "					AND nonPriM.MetadataName = 'Primary Submission Key') " + priparentNodeFilter + " ";

                    DataTable dt = TrsGenericConnectCommand1Param("Execute2DataSet", CommandType.Text, sql, QueryTableDelegate, "velvovo_dmsrendition");
                    ds.Tables.Add(dt);
                    return ds;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Execute2DataSet threw exception: ", e);
                    CustomErrorDetail error = new CustomErrorDetail("Execute2DataSet threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }
        #endregion

        #endregion

        #region Execute IDmsRenditionDBAccess Impl

        #region Private Methods

        /// <summary>
        /// parameters[0] is the status and parameters[1] the key as text. TryParse leaves 0 when
        /// the text is not a number; UpdateStatusByDmsRenditionKey supplies long.ToString, which
        /// parses back to the same key.
        /// </summary>
        private long UpdateStatusByDmsRenditionKeyDelegate(ITrsDbCommand cmd, string[] parameters)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside UpdateStatusByDmsRenditionKeyDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateStatusByDmsRenditionKeyDelegate"))
            {
                try
                {
                    long intDmsRenditionKey;
                    long.TryParse(parameters[1], out intDmsRenditionKey);

                    //definition for parameters order
                    cmd.Parameters.Add("Status", OleDbType.VarWChar, 120, "Status").Value = parameters[0]; // 1 string
                    // Status is added before the key because the statement's ? placeholders are
                    // status first and key second, and they bind by position.
                    cmd.Parameters.Add("dmsrenditionkey", OleDbType.BigInt, 0, "dmsrenditionkey").Value = intDmsRenditionKey; // 2 long

                    cmd.ExecuteNonQuery();
                    // Returns the parsed key, not a row count, so the caller gets the key back
                    // even if no row had that key.
                    return intDmsRenditionKey;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateStatusByDmsRenditionKeyDelegate threw exception: ", e);
                    throw;
                }
            }
        }

        #endregion

        /// <summary>
        /// Sets Status on one rendition and returns its key as reported by the delegate.
        /// </summary>
        public long? UpdateStatusByDmsRenditionKey(long dmsRenditionKey, string status)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside UpdateStatusByDmsRenditionKey");

            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateStatusByDmsRenditionKey"))
            {
                try
                {
                    string sqlString = "update velvovo_dmsrendition set Status = ? where dmsrenditionkey = ?";

                    // Both values travel as one string array, since the 1Param helper passes a
                    // single argument to its delegate; the key is turned to text here and parsed
                    // back there.
                    string[] stringParams = new string[2];
                    stringParams[0] = status;
                    stringParams[1] = dmsRenditionKey.ToString();

                    return TrsGenericConnectCommand1Param("UpdateStatusByDmsRenditionKey", CommandType.Text, sqlString, UpdateStatusByDmsRenditionKeyDelegate, stringParams);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", e);
                    CustomErrorDetail error = new CustomErrorDetail("Delete threw exception", e.Message);
                    throw new Exception(error.ErrorString);
                }
            }
        }
        #endregion

        #endregion
    }
}

/*
 * Reads and writes rows of the velvovo_dmsversion table, returning them as VelvovoDmsversion
 * objects or as DataSets. Each public method either names a stored procedure or builds SQL text,
 * then passes it to an inherited TrsGenericConnectCommand helper together with a delegate. The
 * delegate adds parameters to the command it receives, runs it, and for row reads turns the reader
 * into a list through ReaderToList. Delegates log and rethrow failures unchanged; the public
 * methods log them and throw a new plain Exception whose message comes from CustomErrorDetail. On
 * PostgreSQL, dates are sent with Unspecified kind and submission keys are cast to text. The four
 * application queries collect versions reached through rendition, leaf node, folder node, node
 * group and submission, and three of them add primary-submission versions with a UNION.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.Linq;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Class DmsVersionDBAccess.
    /// </summary>
    public class DmsVersionDBAccess : DBAccess, IDmsVersionDBAccess, IDBAccess
    {
        /// <summary>
        /// The logger
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        // Instance of DB NULL handler class
        DBNullHelper _dbNullHelper = new DBNullHelper();

        /// <summary>
        /// Fixed upper-case identifier that this class reports through the overridden Name member.
        /// </summary>
        public override string Name => "DMSVERSION";

        /// <summary>
        /// Returns a typed list of DMS versions.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>IList&lt;VelvovoDmsversion&gt;.</returns>
        private IList<VelvovoDmsversion> ReaderToList(IDataReader reader)
        {
            // Instantiate result list
            IList<VelvovoDmsversion> result = null;

            // Each row read adds one VelvovoDmsversion, so the list keeps the reader's row order.
            while (reader.Read())
            {
                // The list is created only when the first row arrives, so a reader with no rows
                // gives null rather than an empty list; callers use ?. on the result for this
                // reason.
                if (result == null)
                    result = new List<VelvovoDmsversion>();

                // DmsVersionKey is parsed with no DBNull check, so every row must carry a key. A
                // NULL DmsDocumentKey or UpdatedDate becomes null. A NULL VersionLabel or
                // VersionID becomes string.Empty, so a stored NULL and a stored empty string read
                // back the same. Both keys go through ToString and long.Parse, so the column's
                // integer type as returned by the provider does not matter as long as its text is
                // whole digits.
                VelvovoDmsversion velvovoDmsversion = new VelvovoDmsversion
                {
                    DmsDocumentKey = reader["DmsDocumentKey"] != DBNull.Value ? long.Parse(reader["DmsDocumentKey"].ToString()) : (long?)null,
                    DmsVersionKey = long.Parse(reader["DmsVersionKey"].ToString()),
                    UpdatedDate = reader["UpdatedDate"] != DBNull.Value ? (DateTime?)(reader["UpdatedDate"]) : (DateTime?)(null),
                    VersionLabel = reader["VersionLabel"] == DBNull.Value ? string.Empty : reader["VersionLabel"].ToString(),
                    VersionId = reader["VersionID"] == DBNull.Value ? string.Empty : reader["VersionID"].ToString(),
                };

                result.Add(velvovoDmsversion);
            }

            // Null when no rows were read, otherwise one item per row.
            return result;
        }



        #region Delegate minimization

        /// <summary>
        /// Add new velvovo_dmsversion into velvovo_dmsversion table.
        /// </summary>
        /// <param name="insertCommand">The insert command.</param>
        /// <param name="param">The param.</param>
        /// <returns>System.Nullable&lt;System.Int64&gt;.</returns>
        protected long? AddNewDelegate(ITrsDbCommand insertCommand, VelvovoDmsversion param)
        {
            // The level check keeps the debug message from being built when debug logging is off.
            if (Log.IsDebugEnabled)
                Log.Debug("Inside AddNewDelegate");
            // The using block covers the whole call, so the timer is disposed on both return and
            // exception.
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    // The key is an output parameter that spVELVOVODmsVersionInsert fills. Its Value
                    // is read only after ExecuteNonQuery has run.
                    IDbDataParameter identity = insertCommand.Parameters.Add("DmsVersionKey", OleDbType.BigInt, 0, "DmsVersionKey");
                    identity.Direction = ParameterDirection.Output;
                    // The parameters are added in the order DmsVersionKey, DmsDocumentKey,
                    // VersionID, VersionLabel, UpdatedDate, the same order that UpdateDelegate
                    // uses.
                    insertCommand.Parameters.Add("DmsDocumentKey", OleDbType.BigInt, 0, "DmsDocumentKey").Value = param.DmsDocumentKey;
                    // VersionID is bounded at 1500 characters and goes through ToDBNull before
                    // binding.
                    insertCommand.Parameters.Add("VersionID", OleDbType.VarWChar, 1500, "VersionID").Value = _dbNullHelper.ToDBNull(param.VersionId);
                    // VersionLabel is bounded at 50 characters, the same size used by
                    // UpdateDelegate and GetDmsVersionByDocumentWithLabelDelegate.
                    insertCommand.Parameters.Add("VersionLabel", OleDbType.VarWChar, 50, "VersionLabel").Value = param.VersionLabel;

                    //Convert datetime kind from local to unspecified
                    if (GetDbProvider() == DbProvider.PostgreSQL && param.UpdatedDate != null)
                    {
                        // Only non-null dates reach this branch, which is why the cast of
                        // UpdatedDate cannot meet null. SpecifyKind changes the Kind flag and
                        // leaves the ticks alone, so 14:30 Local is sent as 14:30 Unspecified with
                        // no shift by the machine's offset.
                        insertCommand.Parameters.Add("UpdatedDate", OleDbType.Date, 0, "UpdatedDate").Value = _dbNullHelper.ToDBNull(DateTime.SpecifyKind((DateTime)param.UpdatedDate, DateTimeKind.Unspecified));
                    }
                    else
                    {
                        // This branch takes every date on providers other than PostgreSQL, and a
                        // null date on PostgreSQL; the value goes through ToDBNull as it is.
                        insertCommand.Parameters.Add("UpdatedDate", OleDbType.Date, 0, "UpdatedDate").Value = _dbNullHelper.ToDBNull(param.UpdatedDate);
                    }

                    // The output parameter is filled only after the procedure has run, so reading
                    // identity before this line would give no key.
                    insertCommand.ExecuteNonQuery();
                    // The cast expects the procedure to have set the output to a boxed Int64; that
                    // value becomes the key that AddNew returns.
                    return (long?)identity.Value;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNewDelegate threw exception: ", e);
                    // A bare throw keeps the original exception and its stack trace; AddNew is the
                    // layer that wraps it into a CustomErrorDetail message.
                    throw;
                }
            }
        }

        /// <summary>
        /// Update velvovo_dmsversion by id.
        /// </summary>
        /// <param name="updateCommand">The update command.</param>
        /// <param name="param">The param.</param>
        /// <returns>System.Nullable&lt;System.Int64&gt;.</returns>
        protected long? UpdateDelegate(ITrsDbCommand updateCommand, VelvovoDmsversion param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside UpdateDelegate");
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
            {
                try
                {
                    // DmsVersionKey is an input here and names the row to change, whereas
                    // AddNewDelegate declares it as an output.
                    updateCommand.Parameters.Add("DmsVersionKey", OleDbType.BigInt, 0, "DmsVersionKey").Value = param.DmsVersionKey;
                    // A null document key is sent as DBNull.Value; the cast to object is needed so
                    // both sides of ?? share a type.
                    updateCommand.Parameters.Add("DmsDocumentKey", OleDbType.BigInt, 0, "DmsDocumentKey").Value = param.DmsDocumentKey ?? (object)DBNull.Value;
                    // VersionID is bound as given, with the same 1500-character size as on insert.
                    updateCommand.Parameters.Add("VersionID", OleDbType.VarWChar, 1500, "VersionID").Value = param.VersionId;
                    updateCommand.Parameters.Add("VersionLabel", OleDbType.VarWChar, 50, "VersionLabel").Value = param.VersionLabel;

                    //Convert datetime kind from local to unspecified
                    if (GetDbProvider() == DbProvider.PostgreSQL && param.UpdatedDate != null)
                    {
                        // The same kind change as in AddNewDelegate: the clock time is kept and
                        // the Local or Utc flag is dropped before the value is sent to PostgreSQL.
                        updateCommand.Parameters.Add("UpdatedDate", OleDbType.Date, 0, "UpdatedDate").Value = DateTime.SpecifyKind((DateTime)param.UpdatedDate, DateTimeKind.Unspecified);
                    }
                    else
                    {
                        // Providers other than PostgreSQL, and null dates on any provider, take
                        // this branch; null becomes DBNull.Value.
                        updateCommand.Parameters.Add("UpdatedDate", OleDbType.Date, 0, "UpdatedDate").Value = param.UpdatedDate ?? (object)DBNull.Value;
                    }

                    // Returns the int from ExecuteNonQuery widened to long?, so Update yields a
                    // count from the command rather than a key as AddNew does.
                    return updateCommand.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateDelegate threw exception: ", e);
                    // Rethrown unchanged; Update converts it into the wrapped message.
                    throw;
                }
            }
        }

        /// <summary>
        /// Find velvovo_dmsversion.
        /// </summary>
        /// <param name="cmd">TrsDbCommand object.</param>
        /// <returns>IList&lt;VelvovoDmsversion&gt;.</returns>
        protected IList<VelvovoDmsversion> FindDelegate(ITrsDbCommand cmd)
        {
            // Unlike the other delegates this one writes no debug entry; the timer still measures
            // the read and the mapping together.
            using (LogTimerFactory.DatabaseRunTimer(Log, "FindDelegate"))
            {
                try
                {
                    // The reader goes straight into ReaderToList, so the result is null when no
                    // row matches.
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

        #region Implement IRepository members

        /// <summary>
        /// Add new velvovo_dmsversion into velvovo_dmsversion table.
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns>System.Nullable&lt;System.Int64&gt;.</returns>
        public long? AddNew(VelvovoDmsversion param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside AddNew");
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    // The inherited helper receives the procedure name, AddNewDelegate and param,
                    // and supplies the command that AddNewDelegate fills and runs; its return
                    // value is the new DmsVersionKey.
                    return TrsGenericConnectCommand1Param("AddNew", CommandType.StoredProcedure,
                        "spVELVOVODmsVersionInsert", AddNewDelegate, param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", e);
                    // The original exception is reduced to its message inside CustomErrorDetail,
                    // so callers see a plain Exception rather than the provider's exception type.
                    var errorDetail = new CustomErrorDetail("AddNew threw exception", e.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Find velvovo_dmsversion by dmsVersionKey.
        /// </summary>
        /// <param name="dmsVersionKey">The identifier.</param>
        /// <returns>VelvovoDmsversion.</returns>
        public VelvovoDmsversion Find(long dmsVersionKey)
        {
            // Times the whole lookup, including building the query, under the name Find.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Find"))
            {
                try
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("inside function Find");

                    //Create Select Query
                    var trsQuery = string.Format("select * from velvovo_dmsversion where dmsversionkey = {0}", dmsVersionKey);

                    // dmsVersionKey is a long, so it enters the SQL text only as its digits, for
                    // example 57 gives "where dmsversionkey = 57"; FindDelegate runs the text and
                    // maps the rows.
                    IList<VelvovoDmsversion> list = TrsGenericConnectCommand("Query", CommandType.Text, trsQuery,
                        FindDelegate);

                    // A null list (no rows) gives null. More than one row with the same key makes
                    // SingleOrDefault throw, and the catch below turns that into a wrapped
                    // Exception.
                    return list?.SingleOrDefault();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Find threw exception", e);
                    var errorDetail = new CustomErrorDetail($"{nameof(Find)} threw exception", e.Message);
                    // Same wrapping as the other public methods: the message survives and the
                    // exception type does not.
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Update velvovo_dmsversion.
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns>System.Nullable&lt;System.Int64&gt;.</returns>
        public long? Update(VelvovoDmsversion param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Update");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    // Same path as AddNew, but with the update procedure and UpdateDelegate; the
                    // return value is the count from ExecuteNonQuery.
                    return TrsGenericConnectCommand1Param("Update", CommandType.StoredProcedure,
                        "spVELVOVODmsVersionUpdate", UpdateDelegate, param);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", e);
                    var errorDetail = new CustomErrorDetail("Update threw exception", e.Message);
                    // Callers see the same wrapped Exception form as AddNew and Find.
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }


        /// <summary>
        /// Delete velvovo_dmsversion by id.
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns>System.Nullable&lt;System.Int64&gt;.</returns>
        public long? Delete(long param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Delete");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    //Create Delete Query
                    var trsQuery = $"delete from velvovo_dmsversion where dmsversionkey = {param}";

                    // The delete text targets only rows with this key, and the helper's result is
                    // passed back unchanged as the method's return value.
                    var result = TrsGenericConnectCommand("Delete", CommandType.Text, trsQuery,
                        ExecuteNoneQueryDelegate);
                    return result;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", e);
                    var errorDetail = new CustomErrorDetail("Delete threw exception", e.Message);
                    // Failures become a plain Exception carrying the CustomErrorDetail string.
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        #endregion

        #region Custom functions

        /// <summary>
        /// Returns all versions of one document as a table named VelvovoDmsversion in a new DataSet.
        /// </summary>
        public DataSet GetAllDmsVersionByDocumentKey(long documentkey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetAllDmsVersionByDocumentKey"))
            {
                // The DataSet is created without a name, unlike the Query methods below which name
                // it velvovo_dmsversion. Its single table comes from QueryTableDelegate under the
                // name VelvovoDmsversion; documentkey is a long, so only digits enter the SQL
                // text.
                try
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("inside function GetAllDmsVersionByDocumentKey");

                    //Instantiate DataSet
                    DataSet resultsDataSet = new DataSet();

                    //Create Select Query
                    var trsQuery = string.Format("select * from velvovo_dmsversion where DmsDocumentKey = {0}", documentkey);

                    //Fill in DataTable
                    resultsDataSet.Tables.Add(TrsGenericConnectCommand1Param("GetAllDmsVersionByDocumentKey",
                        CommandType.Text, trsQuery, QueryTableDelegate, "VelvovoDmsversion"));

                    //Return result
                    return resultsDataSet;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetAllDmsVersionByDocumentKey threw exception", e);
                    var errorDetail = new CustomErrorDetail("GetAllDmsVersionByDocumentKey threw exception", e.Message);
                    // Same wrapping as the other public methods.
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Looks up one version of a document by its VersionId text.
        /// </summary>
        public VelvovoDmsversion GetDmsVersionByDocumentWithVersionId(long documentKey, string versionId)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetDmsVersionByDocumentWithVersionId"))
            {
                try
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("inside function GetDmsVersionByDocumentWithVersionId");

                    //Create Select Query
                    var trsQuery = string.Format("select * from velvovo_dmsversion where DmsDocumentKey = {0} and VersionId = N'{1}'", documentKey, versionId?.Replace("'", "''"));

                    // Single quotes in versionId are doubled before it goes inside N'...', so ab'c
                    // becomes N'ab''c'. A null versionId formats as an empty string, so it matches
                    // only rows whose VersionId is the empty string.
                    IList<VelvovoDmsversion> list = TrsGenericConnectCommand("Query", CommandType.Text, trsQuery,
                        FindDelegate);

                    // FirstOrDefault returns the first match and no error when several rows share
                    // the id; the order is whatever the database returns.
                    return list?.FirstOrDefault();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetDmsVersionByDocumentWithVersionId threw exception", e);
                    var errorDetail = new CustomErrorDetail("GetDmsVersionByDocumentWithVersionId threw exception", e.Message);
                    // Same wrapping as the other public methods.
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Looks up one version of a document by its label. Unlike the VersionId lookup, the label
        /// is bound as a parameter instead of being written into the SQL text.
        /// </summary>
        public VelvovoDmsversion GetDmsVersionByDocumentWithLabel(long documentKey, string versionLabel)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetDmsVersionByDocumentWithLabel"))
            {
                try
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("inside function GetDmsVersionByDocumentWithLabel");

                    //Create Select Query
                    var trsQuery = string.Format("select * from velvovo_dmsversion where DmsDocumentKey = {0} and VersionLabel = ?", documentKey);

                    // The ? placeholder is filled by the single VersionLabel parameter that
                    // GetDmsVersionByDocumentWithLabelDelegate adds. The VelvovoDmsversion here only
                    // carries the label.
                    IList<VelvovoDmsversion> list = TrsGenericConnectCommand1Param("GetDmsVersionByDocumentWithLabel", CommandType.Text, trsQuery,
                        GetDmsVersionByDocumentWithLabelDelegate,
                        new VelvovoDmsversion{ VersionLabel = versionLabel });

                    // Several matching rows give the first one returned; no rows give null.
                    return list?.FirstOrDefault();
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetDmsVersionByDocumentWithLabel threw exception", e);
                    var errorDetail = new CustomErrorDetail("GetDmsVersionByDocumentWithLabel threw exception", e.Message);
                    // Same wrapping as the other public methods.
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Find velvovo_dmsversion by given label.
        /// </summary>
        /// <param name="cmd">TrsDbCommand object.</param>
        /// <param name="param">The VelvovoDmsversion param.</param>
        /// <returns>IList&lt;velvovo_dmsversion&gt;.</returns>
        protected IList<VelvovoDmsversion> GetDmsVersionByDocumentWithLabelDelegate(ITrsDbCommand cmd, VelvovoDmsversion param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetDmsVersionByDocumentWithLabelDelegate");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetDmsVersionByDocumentWithLabelDelegate"))
            {
                try
                {
                    // This is the only parameter added, so it fills the single ? in the query
                    // text; its size of 50 matches VersionLabel on insert and update.
                    cmd.Parameters.Add("VersionLabel", OleDbType.VarWChar, 50, "VersionLabel").Value = param.VersionLabel;

                    // Reuses FindDelegate once the parameter is in place, so the label lookup maps
                    // rows the same way as Find.
                    return FindDelegate(cmd);
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetDmsVersionByDocumentWithLabelDelegate threw exception: ", e);
                    // Rethrown unchanged; GetDmsVersionByDocumentWithLabel wraps it.
                    throw;
                }
            }
        }

        #endregion

        #region Run time Queries

        /// <summary>
        /// This method runs a DMS Version Get query for the given application.
        /// </summary>
        /// <param name="param0">The application key.</param>
        /// <returns>DataSet.</returns>
        public override DataSet Query1DataSet(object param0)
        {
            // Takes the application key as an object to match the overridden base signature.
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query1DataSet");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    // Normalises the key to a boxed long before it enters the SQL text. A string
                    // "42" or an int 42 both become 42; a null param0 becomes 0, so the query asks
                    // for applicationkey = 0. Text that is not a number throws, and the catch
                    // wraps that failure.
                    param0 = Convert.ToInt64(param0, CultureInfo.InvariantCulture);

                    // Both the DataSet and the table added below are named velvovo_dmsversion.
                    var result = new DataSet("velvovo_dmsversion");

                    // Walks version to rendition, leaf node, folder node, node group and
                    // submission, and each join drops rows whose IsDeleted is not 0. Only versions
                    // under submissions of the given application are kept. DISTINCT removes
                    // repeats when one version is reached through several leaves.
                    var query = "select distinct v.* from velvovo_dmsversion v join velvovo_dmsrendition r on v.dmsversionkey = r.dmsversionkey " +
                                "join ectd_leafnode l on r.dmsrenditionkey = l.dmsrenditionkey and l.IsDeleted = 0 " +
                                "join ectd_foldernode f on l.foldernodekey = f.foldernodekey and f.IsDeleted = 0 join ectd_nodegroup n on f.nodegroupkey = n.nodegroupkey and n.IsDeleted = 0 " +
                                $"join ectd_submission s on n.submissionkey = s.submissionkey and s.IsDeleted = 0 and s.applicationkey = {param0}";

                    // QueryTableDelegate fills a table named velvovo_dmsversion from the query,
                    // and the line below adds that table to the result.
                    var queryResult = TrsGenericConnectCommand1Param("Query1DataSet", CommandType.Text, query, QueryTableDelegate, "velvovo_dmsversion");

                    result.Tables.Add(queryResult);

                    return result;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query1DataSet threw exception: ", e);
                    var errorDetail = new CustomErrorDetail("Query1DataSet threw exception", e.Message);
                    // Same wrapping as the other public methods.
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// This method runs a DMS Version Get query for the clients
        /// </summary>
        /// <returns>DataSet of DmsVersion.</returns>
        public DataSet GetVersionsIncludePrimarybyApplication(long applicationId)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetVersionsIncludePrimarybyApplication");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetVersionsIncludePrimarybyApplication"))
            {
                try
                {
                    // The provider decides how the primary submission key is written into the
                    // UNION branch below.
                    var dbProvider = GetDbProvider();
                    string ecPriSubmissionKey = string.Empty;

                    if (dbProvider == DbProvider.PostgreSQL)
                    {
                        // On PostgreSQL the key is cast to character varying so it can be compared
                        // with the MetadataValue entries returned by the IN subquery.
                        ecPriSubmissionKey = "CAST(ecPriS.SubmissionKey as character varying)";
                    }
                    else
                    {
                        // Other providers compare the column directly.
                        ecPriSubmissionKey = "ecPriS.SubmissionKey";
                    }

                    var result = new DataSet("velvovo_dmsversion");

                    // The first half matches Query1DataSet. The UNION adds versions used by leaf
                    // nodes whose submission key appears as 'Primary Submission Key' metadata on
                    // node groups from the 'us-admin-primary' template in this application. That
                    // half joins leaf node to submission directly through ecPriLN.SubmissionKey
                    // and does not limit the primary submission to the application itself. UNION
                    // also drops rows that appear in both halves.
                    var query = @"select distinct v.* from velvovo_dmsversion v join velvovo_dmsrendition r on v.dmsversionkey = r.dmsversionkey 
								join ectd_leafnode l on r.dmsrenditionkey = l.dmsrenditionkey and l.IsDeleted = 0 
								join ectd_foldernode f on l.foldernodekey = f.foldernodekey and f.IsDeleted = 0 join ectd_nodegroup n on f.nodegroupkey = n.nodegroupkey and n.IsDeleted = 0 " +
                                $"join ectd_submission s on n.submissionkey = s.submissionkey and s.IsDeleted = 0 and s.applicationkey = {applicationId} " +

                                //Adding primary version with Same primary submissionkey
                                @"UNION
								SELECT DISTINCT velvovoPriDV.* FROM VELVOVO_DMSVERSION velvovoPriDV 
									INNER JOIN VELVOVO_DMSRENDITION velvovoPriDR ON velvovoPriDV.DmsVersionKey = velvovoPriDR.DmsVersionKey 
									INNER JOIN ECTD_LEAFNODE ecPriLN ON velvovoPriDR.DmsRenditionKey = ecPriLN.DmsRenditionKey AND ecPriLN.IsDeleted = 0 
									INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriLN.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0 
									INNER JOIN ECTD_FOLDERNODE ecPriFN ON ecPriLN.FolderNodeKey = ecPriFN.FolderNodeKey AND ecPriFN.IsDeleted = 0 
									INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriFN.NodeGroupKey = ecPriNG.NodeGroupKey AND ecPriNG.IsDeleted = 0 
								WHERE " + ecPriSubmissionKey + " in (SELECT nonPriM.MetadataValue  from ectd_nodegroup nonPriNG" +
                                @"								INNER Join ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey 
									INNER Join ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey 
									INNER Join ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey 
									WHERE ecT.TemplateName = 'us-admin-primary' " +
                                $"AND nonPriS.ApplicationKey = {applicationId} " +
                                @"AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0 
									AND nonPriM.MetadataName = 'Primary Submission Key') ";

                    // The table from QueryTableDelegate is named velvovo_dmsversion, like the
                    // DataSet created above.
                    var queryResult = TrsGenericConnectCommand1Param(
                        "GetVersionsIncludePrimarybyApplication", CommandType.Text, query, QueryTableDelegate,
                        "velvovo_dmsversion");

                    result.Tables.Add(queryResult);

                    return result;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetVersionsIncludePrimarybyApplication threw exception: ", e);
                    var errorDetail = new CustomErrorDetail("GetVersionsIncludePrimarybyApplication threw exception", e.Message);
                    // Same wrapping as the other public methods.
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// This method runs a DMS Version Get query for the clients for particular leaf
        /// </summary>
        /// <returns>DataSet of DmsVersion.</returns>
        public override DataSet Query2DataSet(object param0, object param1)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query2DataSet");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query2DataSet"))
            {
                try
                {
                    // Same key normalisation as Query1DataSet: null becomes 0 and non-numeric text
                    // throws.
                    param0 = Convert.ToInt64(param0, CultureInfo.InvariantCulture);

                    var dbProvider = GetDbProvider();
                    string ecPriSubmissionKey = string.Empty;
                    
                    // Same provider choice as GetVersionsIncludePrimarybyApplication, so the IN
                    // comparison works on PostgreSQL.
                    if (dbProvider == DbProvider.PostgreSQL)
                    {
                        ecPriSubmissionKey = "CAST(ecPriS.SubmissionKey as character varying)";
                    }
                    else
                    {
                        ecPriSubmissionKey = "ecPriS.SubmissionKey";
                    }

                    // Interpolation turns param1 into text: null gives "" and 42 gives "42".
                    var templateNodeId = $"{param1}";
                    // Quotes are doubled because the id is written into the SQL inside single
                    // quotes; a'b becomes 'a''b'.
                    var safeTemplateNodeId = templateNodeId.Replace("'", "''");

                    // The filter applies to the node group's parenttemplatenodeid, not to the
                    // folder. When StringHelper.IsNullOrEmpty(templateNodeId, true) holds, for
                    // example when param1 was null, the filter accepts rows where that column is
                    // null or empty. Otherwise it requires equality with the quoted id.
                    var folderTemplateNodeId = StringHelper.IsNullOrEmpty(templateNodeId, true) ? " and (n.parenttemplatenodeid is null or n.parenttemplatenodeid='') " : " and n.parenttemplatenodeid='" + safeTemplateNodeId + "' ";
                    // The same filter is built for the primary branch, against ecPriNG.
                    var primarySubmissionFolderTemplateNodeId = StringHelper.IsNullOrEmpty(templateNodeId, true) ? " and (ecPriNG.parenttemplatenodeid is null or ecPriNG.parenttemplatenodeid='') " : " and ecPriNG.parenttemplatenodeid='" + safeTemplateNodeId + "' ";

                    var result = new DataSet("velvovo_dmsversion");

                    // folderTemplateNodeId lands in the ON clause of the node group join.
                    // primarySubmissionFolderTemplateNodeId follows the closing parenthesis of the
                    // IN subquery, so it becomes an extra WHERE condition on the primary branch
                    // rather than on the subquery.
                    var query = @"select distinct v.* from velvovo_dmsversion v join velvovo_dmsrendition r on v.dmsversionkey = r.dmsversionkey 
								join ectd_leafnode l on r.dmsrenditionkey = l.dmsrenditionkey and l.IsDeleted = 0 
								join ectd_foldernode f on l.foldernodekey = f.foldernodekey and f.IsDeleted = 0 join ectd_nodegroup n on f.nodegroupkey = n.nodegroupkey and n.IsDeleted = 0 " + folderTemplateNodeId + " " +
                                        $"join ectd_submission s on n.submissionkey = s.submissionkey and s.IsDeleted = 0 and s.applicationkey = {param0} " +

                                        //Adding primary version with Same primary submission key
                                        @"UNION
								SELECT DISTINCT velvovoPriDV.* FROM VELVOVO_DMSVERSION velvovoPriDV 
									INNER JOIN VELVOVO_DMSRENDITION velvovoPriDR ON velvovoPriDV.DmsVersionKey = velvovoPriDR.DmsVersionKey 
									INNER JOIN ECTD_LEAFNODE ecPriLN ON velvovoPriDR.DmsRenditionKey = ecPriLN.DmsRenditionKey AND ecPriLN.IsDeleted = 0 
									INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriLN.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0 
									INNER JOIN ECTD_FOLDERNODE ecPriFN ON ecPriLN.FolderNodeKey = ecPriFN.FolderNodeKey AND ecPriFN.IsDeleted = 0 
									INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriFN.NodeGroupKey = ecPriNG.NodeGroupKey AND ecPriNG.IsDeleted = 0 
								WHERE " + ecPriSubmissionKey + " in (SELECT nonPriM.MetadataValue  from ectd_nodegroup nonPriNG" +
                                @"								INNER Join ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey 
									INNER Join ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey 
									INNER Join ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey 
									WHERE ecT.TemplateName = 'us-admin-primary' " +
                                        $"AND nonPriS.ApplicationKey = {param0} " +
                                        @"AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0 
									AND nonPriM.MetadataName = 'Primary Submission Key') " + primarySubmissionFolderTemplateNodeId + " ";
                    // The result has the same shape as Query1DataSet: one table named
                    // velvovo_dmsversion inside a DataSet of the same name.
                    var queryResult = TrsGenericConnectCommand1Param("Query2DataSet", CommandType.Text, query, QueryTableDelegate, "velvovo_dmsversion");

                    result.Tables.Add(queryResult);

                    return result;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query2DataSet threw exception: ", e);
                    var errorDetail = new CustomErrorDetail("Query2DataSet threw exception", e.Message);
                    // Same wrapping as the other public methods.
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// This method runs a DMS Version Get query for the given application,
        /// restricted to the folder with the given template node id.
        /// </summary>
        /// <param name="param0">The application key.</param>
        /// <param name="param1">The folder template node id.</param>
        /// <returns>Returns a DataSet of a particular leaf.</returns>
        public override DataSet Execute2DataSet(object param0, object param1)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Execute2DataSet");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Execute2DataSet"))
            {
                try
                {
                    // Same conversion as the other queries; null becomes applicationkey 0.
                    param0 = Convert.ToInt64(param0, CultureInfo.InvariantCulture);

                    var dbProvider = GetDbProvider();
                    string ecPriSubmissionKey = string.Empty;
                    
                    // Same provider choice for the submission key comparison as the other queries.
                    if (dbProvider == DbProvider.PostgreSQL)
                    {
                        ecPriSubmissionKey = "CAST(ecPriS.SubmissionKey as character varying)";
                    }
                    else
                    {
                        ecPriSubmissionKey = "ecPriS.SubmissionKey";
                    }

                    // null gives an empty id, which selects the null-or-empty filter below.
                    var templateNodeId = $"{param1}";
                    var safeTemplateNodeId = templateNodeId.Replace("'", "''");

                    // Unlike Query2DataSet, the filter targets the folder node's own
                    // templatenodeid, so it selects versions in one folder rather than under one
                    // parent node group. Empty input matches folders whose id is null or empty.
                    var folderTemplateNodeId = StringHelper.IsNullOrEmpty(templateNodeId, true) ? " and (f.templatenodeid is null or f.templatenodeid='') " : " and f.templatenodeid='" + safeTemplateNodeId + "' ";
                    // The matching folder filter for the primary branch uses ecPriFN.
                    var primarySubmissionFolderTemplateNodeId = StringHelper.IsNullOrEmpty(templateNodeId, true) ? " and (ecPriFN.templatenodeid is null or ecPriFN.templatenodeid='') " : " and ecPriFN.templatenodeid='" + safeTemplateNodeId + "' ";

                    var result = new DataSet("velvovo_dmsversion");

                    // The first half skips the node group and reaches the submission through
                    // f.submissionkey, so a deleted node group does not exclude a version here as
                    // it does in Query2DataSet. The primary half keeps the node group join, and
                    // its folder filter is appended after the IN subquery as an outer WHERE
                    // condition.
                    var query = @"select distinct v.* from velvovo_dmsversion v join velvovo_dmsrendition r on v.dmsversionkey = r.dmsversionkey 
								join ectd_leafnode l on r.dmsrenditionkey = l.dmsrenditionkey and l.IsDeleted = 0 join ectd_foldernode f on l.foldernodekey = f.foldernodekey and f.IsDeleted = 0 " + folderTemplateNodeId + " " +
                                $"join ectd_submission s on f.submissionkey = s.submissionkey and s.IsDeleted = 0 and s.applicationkey = {param0} " +

                                //Adding primary version with Same primary submissionkey
                                @"UNION 
								SELECT DISTINCT velvovoPriDV.* FROM VELVOVO_DMSVERSION velvovoPriDV 
									INNER JOIN VELVOVO_DMSRENDITION velvovoPriDR ON velvovoPriDV.DmsVersionKey = velvovoPriDR.DmsVersionKey 
									INNER JOIN ECTD_LEAFNODE ecPriLN ON velvovoPriDR.DmsRenditionKey = ecPriLN.DmsRenditionKey AND ecPriLN.IsDeleted = 0 
									INNER JOIN ECTD_SUBMISSION ecPriS ON ecPriLN.SubmissionKey = ecPriS.SubmissionKey AND ecPriS.IsDeleted = 0 
									INNER JOIN ECTD_FOLDERNODE ecPriFN ON ecPriLN.FolderNodeKey = ecPriFN.FolderNodeKey AND ecPriFN.IsDeleted = 0 
									INNER JOIN ECTD_NODEGROUP ecPriNG ON ecPriFN.NodeGroupKey = ecPriNG.NodeGroupKey AND ecPriNG.IsDeleted = 0 
								WHERE " + ecPriSubmissionKey + " in (SELECT nonPriM.MetadataValue  from ectd_nodegroup nonPriNG" +
                                @"								INNER Join ectd_submission nonPriS ON nonPriNG.SubmissionKey = nonPriS.SubmissionKey 
									INNER Join ECTD_METADATA nonPriM ON nonPriNG.NodeGroupKey = nonPriM.NodeGroupKey 
									INNER Join ECTD_TEMPLATE ecT ON nonPriNG.TemplateKey = ecT.TemplateKey 
									WHERE ecT.TemplateName = 'us-admin-primary' " +
                                        $"AND nonPriS.ApplicationKey = {param0} " +
                                        @"AND nonPriNG.IsDeleted = 0 AND nonPriS.IsDeleted = 0 
									AND nonPriM.MetadataName = 'Primary Submission Key') " + primarySubmissionFolderTemplateNodeId + " ";

                    // The table gets the same name as in the other application queries, so callers
                    // can read each result the same way.
                    var queryResult = TrsGenericConnectCommand1Param("Execute2DataSet", CommandType.Text, query, QueryTableDelegate, "velvovo_dmsversion");

                    result.Tables.Add(queryResult);

                    return result;
                }
                catch (Exception e)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Execute2DataSet threw exception: ", e);
                    var errorDetail = new CustomErrorDetail("Execute2DataSet threw exception", e.Message);
                    // Same wrapping as the other public methods.
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }
        #endregion
    }
}

/*
 * Stores, deletes and reads rows of the ectd_filternode table, each row pairing a numeric filter
 * key with a template node id. Each public method builds SQL text with ? placeholders. It passes
 * that text, a matching protected delegate and its argument to the inherited
 * TrsGenericConnectCommand1Param helper, and the delegate binds the parameters and runs the
 * command. Every operation except Update runs inside a database run timer. Failures are logged
 * twice: the delegates rethrow the original exception, and the public methods replace it with a
 * new Exception built from CustomErrorDetail.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using log4net;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// This module contains functions/procedures to access 
    /// filterNode data table [VELTATIA TRS WCF DB Base]
    /// </summary>
    public class FilterNodeDBAccess : DBAccess, IFilterNodeDBAccess
    {
        #region Private Members
        // Get class name for logging purpose
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion Private Members

        #region Implementation of IDBAccess.  All public methods

        #region Implementation of IRepository
        public override string Name
        {
            // Fixed repository name for the filter node table, overriding the DBAccess base.
            get { return "FILTERNODE"; }
        }

        /// <summary>
        /// Binds the key and template node id for the insert issued by AddNew. OLE DB matches ?
        /// placeholders by position, not by name, so these two Add calls must stay in the same
        /// order as the column list in the SQL. The result is the affected row count from
        /// ExecuteNonQuery, 1 for a successful single-row insert.
        /// </summary>
        protected long? AddNewDelegate(ITrsDbCommand cmd, EctdFilternode param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("FilterKey", OleDbType.BigInt, 0, "FilterKey").Value = param.FilterKey;
                    cmd.Parameters.Add("TemplateNodeID", OleDbType.VarWChar, 200, "TemplateNodeID").Value = param.TemplateNodeId;
                    return cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", ex);
                    // A bare throw keeps the original stack trace; the public caller logs and
                    // wraps it again afterwards.
                    throw;
                }
            }
        }

        /// <summary>
        /// Binds only the filter key, so the delete removes every row with that key whatever its
        /// template node id, and the returned count can be 0 or greater than 1.
        /// </summary>
        protected long? DeleteDelegate(ITrsDbCommand cmd, long param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("FilterKey", OleDbType.BigInt, 0, "FilterKey").Value = param;
                    return cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("DeleteDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Binds key then node id, matching the order of the where clause, so only rows with that
        /// exact pair are removed.
        /// </summary>
        protected long DeleteObjectDelegate(ITrsDbCommand cmd, EctdFilternode param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteObjectDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("FilterKey", OleDbType.BigInt, 0, "FilterKey").Value = param.FilterKey;
                    cmd.Parameters.Add("TemplateNodeID", OleDbType.VarWChar, 200, "TemplateNodeID").Value = param.TemplateNodeId;
                    return cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("DeleteObjectDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        protected EctdFilternode FindDelegate(ITrsDbCommand cmd, long filterKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "FindDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("FilterKey", OleDbType.BigInt, 0, "FilterKey").Value = filterKey;
                    EctdFilternode e = null;
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        // Only the first row becomes an entity: the break stops reading, further
                        // rows sharing the key are ignored, and with no rows e stays null.
                        while (reader.Read())
                        {
                            // The key is parsed from the column's string form, so a DBNull key
                            // fails the parse, while a DBNull template node id becomes an empty
                            // string.
                            e = new EctdFilternode
                            {
                                FilterKey = (long.Parse(reader["FilterKey"].ToString())),
                                TemplateNodeId = (reader["TemplateNodeID"] == DBNull.Value) ? "" : reader["TemplateNodeID"].ToString(),
                            };
                            break;
                        }
                    }
                    return e;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FindDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// This function adds a record to filterNode table
        /// </summary>
        /// <param name="param">A filterNodeEntity object</param>
        /// <returns>number of rows added in database</returns>
        public long? AddNew(EctdFilternode param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    // The column order here fixes the order in which AddNewDelegate must add its
                    // parameters.
                    var sql = "insert into ectd_filternode (filterkey, templatenodeid) values (?, ?)";

                    // The helper runs the text command and hands param to AddNewDelegate, whose
                    // row count is returned.
                    return TrsGenericConnectCommand1Param("AddNew", CommandType.Text, sql,
                                                            AddNewDelegate,
                                                            param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    // Callers receive a new Exception whose text comes from CustomErrorDetail; the
                    // original exception is logged here but not attached as an inner exception.
                    var ceDetail = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    throw new Exception(ceDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// This function removes a record from filterNode table 
        /// </summary>
        /// <param name="param">A filter key</param>
        /// <returns>number of rows removed from database</returns>
        public long? Delete(long param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Delete");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    // Deletes by key alone; DeleteObject is the variant that also requires the
                    // template node id.
                    var sql = "delete from ectd_filternode where filterkey = ?";

                    return TrsGenericConnectCommand1Param("Delete", CommandType.Text, sql,
                                                            DeleteDelegate,
                                                            param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", ex);
                    var ceDetail = new CustomErrorDetail("Delete threw exception", ex.Message);
                    throw new Exception(ceDetail.ErrorString);
                }
            }
        }

        /// <param name="param">A parameter dictionary</param>
        public override long DeleteObject(IDictionary<string, object> param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside DeleteObject");
            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteObject"))
            {
                try
                {
                    // The dictionary must hold FilterKey as a boxed long and TemplateNodeID as a
                    // string; a boxed int, for example, fails the unboxing cast and surfaces as
                    // the wrapped exception below.
                    var e = new EctdFilternode
                    {
                        FilterKey = ((long) param["FilterKey"]),
                        TemplateNodeId = ((string) param["TemplateNodeID"]),
                    };

                    var sql = "delete from ectd_filternode where filterkey = ? and templatenodeid = ?";
                    return TrsGenericConnectCommand1Param("DeleteObject", CommandType.Text, sql,
                                                            DeleteObjectDelegate,
                                                            e);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("DeleteObject threw exception: ", ex);
                    var ceDetail = new CustomErrorDetail("DeleteObject threw exception", ex.Message);
                    throw new Exception(ceDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// This function returns a filterNode record
        /// </summary>
        /// <param name="param">A long entity </param>
        /// <returns>A filterNode instance</returns>
        public EctdFilternode Find(long param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Find");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Find"))
            {
                try
                {
                    // Returns the first matching row as an entity through FindDelegate, or null
                    // when the key is not present.
                    var sql = "select * from ectd_filternode where filterkey = ?";
                    return TrsGenericConnectCommand1Param("Find", CommandType.Text, sql,
                                                            FindDelegate,
                                                            param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Find threw exception: ", ex);
                    var ceDetail = new CustomErrorDetail("Find threw exception", ex.Message);
                    throw new Exception(ceDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// This function updates a record in filterNode table
        /// </summary>
        /// <param name="param">A filterNode instance</param>
        /// <returns>number of rows updated in database</returns>
        public long? Update(EctdFilternode param)
        {
            // Updates are refused: every call logs at error level and throws, without opening a
            // connection or timing anything.
            if (Log.IsErrorEnabled) Log.Error("Update threw exception: Invalid action");
            var ceDetail = new CustomErrorDetail("Update threw exception", "Invalid action");
            throw new Exception(ceDetail.ErrorString);
        }

        public override DataSet Query1DataSet(object param0)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Query1DataSet");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    // param0 goes through its string form, so a long or a numeric string such as
                    // "42" both work, and anything else makes long.Parse throw. The parsed number,
                    // not the raw input, is formatted into the SQL, giving e.g. where filterkey =
                    // 42.
                    var filterKey = long.Parse(Convert.ToString(param0));
                    var sql = string.Format("select * from ectd_filternode where filterkey = {0}", filterKey);
                    var ds = new DataSet("dsFilterNode");
                    // QueryTableDelegate comes from the base class and receives the table name
                    // tbFilterNode; the table it returns becomes the single table of the new
                    // dsFilterNode set.
                    var tbl = TrsGenericConnectCommand1Param("Query1DataSet", CommandType.Text, sql,
                                                            QueryTableDelegate, "tbFilterNode");
                    ds.Tables.Add(tbl);
                    return ds;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query1DataSet threw exception: ", ex);
                    var ceDetail = new CustomErrorDetail("Query1DataSet threw exception", ex.Message);
                    throw new Exception(ceDetail.ErrorString);
                }
            }
        }

        #endregion Implementation of IRepository

        #endregion Implementation of IDBAccess.  All public methods
    }
}

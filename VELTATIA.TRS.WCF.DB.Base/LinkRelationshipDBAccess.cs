/*
 * Reads and writes rows of LM_LINKRELATIONSHIP, each pairing a HYPERLINK_KEY with a LINKGROUP_KEY.
 * Every public operation hands a SQL text or stored procedure name, plus one of the protected
 * delegates, to the inherited TrsGenericConnectCommand1Param. The delegate adds typed parameters
 * to the command it receives and executes it. Delegates log and rethrow unchanged, while the
 * public methods log again and replace the exception with a new Exception built from
 * CustomErrorDetail. Delete and Update only log and throw, and the two count queries return a
 * DataSet holding a single table produced by the inherited QueryTableDelegate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Transactions;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using log4net;
using log4net.Config;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.WCF.DB.Objects;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;


namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>  
    /// base implementation for LinkRelationship dataaccess  
    /// </summary> 
    public class LinkRelationshipDBAccess : DBAccess, ILinkRelationshipDBAccess
    {
        /// <summary>
        /// Static logger named after this class through reflection, so one log configuration
        /// applies to every method below and all instances share it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()
                   .DeclaringType);
        public override string Name
        {
            get { return "LINKRELATIONSHIP"; }
        }
        #region AddNew
        /// <summary>  
        /// Delegate for Adding new linkrelationship  
        /// </summary>  
        /// <param name="cmd">data parameter  </param>  
        /// <param name="param">AddNew criteria  </param>  
        /// <returns>returns the number of affected rows  </returns>  
        protected Int64? AddNewDelegate(ITrsDbCommand cmd, LmLinkrelationship param)
        {
            // The timer is created by the using statement and disposed when the block exits, on
            // the return path and on the exception path alike.
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    // OLE DB binds parameters by position rather than by name, so the order
                    // HYPERLINK_KEY then LINKGROUP_KEY has to match PRLMLINKRELATIONSHIPINSERT's
                    // parameter list; swapping these lines would pass each key in the other's
                    // slot.
                    cmd.Parameters.Add("HYPERLINK_KEY", OleDbType.BigInt, 0, "HYPERLINK_KEY").Value = param.HyperlinkKey;
                    cmd.Parameters.Add("LINKGROUP_KEY", OleDbType.BigInt, 0, "LINKGROUP_KEY").Value = param.LinkgroupKey;
                    // ExecuteNonQuery returns an int affected-row count, which widens implicitly
                    // to the Int64? return type; no generated key is read back.
                    return cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", ex);
                    // A bare throw keeps the original stack trace, so the public AddNew can log it
                    // and wrap its message.
                    throw;
                }
            }
        }
        #endregion

        #region Find
        /// <summary>  
        /// Delegate for finding the first linkrelationship of a link group.  
        /// </summary>  
        /// <param name="cmd">data parameter  </param>  
        /// <param name="param">LinkgroupKey</param>  
        /// <returns>the linkrelationship found, otherwise null  </returns>  
        protected LmLinkrelationship FindDelegate(ITrsDbCommand cmd, Int64 param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "FindDelegate"))
            {
                try
                {
                    // Fills the single ? placeholder in the SQL text built by Find with the link
                    // group key.
                    cmd.Parameters.Add("LINKGROUP_KEY", OleDbType.BigInt, 0, "LINKGROUP_KEY").Value = param;
                    LmLinkrelationship t = null;

                    using (IDataReader r = cmd.ExecuteReader())
                    {
                        // Only the first row is used: the break leaves the loop once one object is
                        // built, so later rows of a group with several relationships are ignored,
                        // and with no rows t stays null.
                        while (r.Read())
                        {
                            // Keys are parsed from their string form; a DBNull column gives an
                            // empty string, Int64.Parse then throws FormatException, which is
                            // logged below and rethrown.
                            t = new LmLinkrelationship
                            {
                                LinkgroupKey = Int64.Parse(r["LINKGROUP_KEY"].ToString()),
                                HyperlinkKey = Int64.Parse(r["HYPERLINK_KEY"].ToString())
                            };

                            break;
                        }
                    }

                    return t;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FindDelegate threw exception: ", ex);
                    throw;
                }
            }
        }
        #endregion

        #region DeleteObject
        /// <summary>  
        /// Delegate for Deleting a linkrelationship.  
        /// </summary>  
        /// <param name="cmd">data parameter  </param>  
        /// <param name="param">HYPERLINK_KEY and LINKGROUP_KEY  </param>  
        /// <returns>returns the number of affected rows  </returns>  
        protected Int32 DeleteObjectDelegate(ITrsDbCommand cmd, IDictionary<string, Object> param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteObjectDelegate"))
            {
                try
                {
                    // Both keys are checked before any parameter is added, so a missing key throws
                    // before the command runs; that plain Exception passes through the catch below
                    // and is wrapped again by DeleteObject.
                    if (!param.ContainsKey("HYPERLINK_KEY"))
                    {
                        throw new Exception("HYPERLINK_KEY not found!");
                    }

                    if (!param.ContainsKey("LINKGROUP_KEY"))
                    {
                        throw new Exception("LINKGROUP_KEY not found!");
                    }

                    // Values are bound as given, without conversion, so whatever runtime type the
                    // dictionary holds reaches the BigInt parameters.
                    Object vHyperlinkValue = param["HYPERLINK_KEY"];
                    Object vLinkGroupKeyValue = param["LINKGROUP_KEY"];

                    // As in AddNewDelegate, positional binding means HYPERLINK_KEY must come first
                    // and LINKGROUP_KEY second.
                    cmd.Parameters.Add("HYPERLINK_KEY", OleDbType.BigInt, 0, "HYPERLINK_KEY").Value = vHyperlinkValue;
                    cmd.Parameters.Add("LINKGROUP_KEY", OleDbType.BigInt, 0, "LINKGROUP_KEY").Value = vLinkGroupKeyValue;
                    return cmd.ExecuteNonQuery();

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("DeleteObjectDelegate threw exception: ", ex);
                    throw;
                }
            }
        }
        #endregion

        #region ILinkRelationshipDBAccess Members
        /// <summary>  
        /// Implementation of ILinkRelationshipDBAccess.AddNew  
        /// </summary>  
        /// <param name="param">AddNew criteria  </param>  
        /// <returns>the number of affected rows  </returns>  
        public Int64? AddNew(LmLinkrelationship param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");


            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {

                    // The generic arguments fix the result as Int64? and the parameter as
                    // LmLinkrelationship; the name AddNew, PRLMLINKRELATIONSHIPINSERT and
                    // AddNewDelegate are handed on, and the delegate's result comes back as the
                    // return value.
                    return TrsGenericConnectCommand1Param<Int64?, LmLinkrelationship>("AddNew",
                       CommandType.StoredProcedure, "PRLMLINKRELATIONSHIPINSERT", AddNewDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);

                    // The new Exception carries only CustomErrorDetail.ErrorString, built from
                    // ex.Message; the original is not attached as InnerException, so its type and
                    // stack trace survive only in the log written above.
                    CustomErrorDetail ErrorDetail = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    throw new Exception(ErrorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Delete
        /// </summary>
        /// <param name="param">key</param>
        /// <returns>always throws, not implemented</returns>
        public Int64? Delete(Int64 param)
        {
            if (Log.IsErrorEnabled) Log.Error("Delete is not implemented at the dbaccess object");
            CustomErrorDetail ErrorDetail = new CustomErrorDetail("Delete is not implemented at the dbaccess object", "");
            throw new Exception(ErrorDetail.ErrorString);
        }

        /// <summary>  
        /// Implementation of ILinkRelationshipDBAccess.DeleteObject  
        /// </summary>  
        /// <param name="param">DeleteObject criteria consisting of HYPERLINK_KEY and LINKGROUP_KEY  </param>  
        /// <returns>the number of affected rows  </returns>  
        public override long DeleteObject(IDictionary<string, Object> param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside DeleteObject");

            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteObject"))
            {
                try
                {
                    // DeleteObjectDelegate yields an int, which widens to this override's long
                    // return type.
                    return TrsGenericConnectCommand1Param<int, IDictionary<string, Object>>("DeleteObject",
                                 CommandType.StoredProcedure, "PRLMLINKRELATIONSHIPDELETE", this.DeleteObjectDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("DeleteObject threw exception: ", ex);

                    CustomErrorDetail ErrorDetail = new CustomErrorDetail("DeleteObject threw exception", ex.Message);
                    throw new Exception(ErrorDetail.ErrorString);
                }
            }
        }

        /// <summary>  
        /// Implementation of ILinkRelationshipDBAccess.Find  
        /// </summary>  
        /// <param name="param">LinkgroupKey  </param>  
        /// <returns>the linkrelationship found, otherwise null  </returns>  
        public LmLinkrelationship Find(Int64 param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Find");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Find"))
            {
                try
                {
                    // The ? is a positional placeholder filled by FindDelegate with the link group
                    // key.
                    string strSQLStmt = "select * from LM_LINKRELATIONSHIP where LINKGROUP_KEY = ?"; ;

                    return TrsGenericConnectCommand1Param<LmLinkrelationship, Int64>("Find",
                        CommandType.Text, strSQLStmt, FindDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Find threw exception: ", ex);

                    CustomErrorDetail ErrorDetail = new CustomErrorDetail("Find threw exception", ex.Message);
                    throw new Exception(ErrorDetail.ErrorString);
                }
            }
        }

        /// <summary>  
        /// Update  
        /// </summary>  
        /// <param name="param">Update criteria  </param>  
        /// <returns>always throws, not implemented  </returns>  
        public Int64? Update(LmLinkrelationship param)
        {
            if (Log.IsErrorEnabled) Log.Error("Update is not implemented at the dbaccess object.");

            CustomErrorDetail ErrorDetail = new CustomErrorDetail("Update is not implemented at the dbaccess object.", "");
            throw new Exception(ErrorDetail.ErrorString);
        }

        /// <summary>
        /// Query1DataSet
        /// </summary>
        /// <param name="param">HyperlinkKey</param>
        /// <returns>the number of linkrelationships of the hyperlink</returns>
        public override DataSet Query1DataSet(Object param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Query1DataSet");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    DataSet ds = new DataSet("dsLinkRelationship");
                    // Convert.ToInt64 turns param into a number before it is formatted into the
                    // SQL text, so non-numeric input throws here and lands in the catch, and a
                    // null param becomes 0. Example: param "42" gives "... WHERE HYPERLINK_KEY =
                    // 42".
                    string strSQLStmt = String.Format("SELECT COUNT(*) TOTAL_COUNT FROM LM_LINKRELATIONSHIP WHERE HYPERLINK_KEY = {0}", Convert.ToInt64(param));

                    // The formatted SQL is the command text, and the string "tbLinkRelationship"
                    // is the argument passed to the inherited QueryTableDelegate. COUNT(*) yields
                    // one row with column TOTAL_COUNT, which is 0 when nothing matches.
                    DataTable vDataTable = TrsGenericConnectCommand1Param<DataTable, String>("Query1DataSet", CommandType.Text, strSQLStmt, QueryTableDelegate, "tbLinkRelationship");
                    // The single table is placed in a new DataSet named dsLinkRelationship,
                    // because the override must return a DataSet.
                    ds.Tables.Add(vDataTable);
                    return ds;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query1DataSet threw exception: ", ex);

                    CustomErrorDetail ErrorDetail = new CustomErrorDetail("Query1DataSet threw exception", ex.Message);
                    throw new Exception(ErrorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Query2DataSet
        /// </summary>
        /// <param name="param0">HyperlinkKey</param>
        /// <param name="param1">LinkgroupKey</param>
        /// <returns>the number of matching linkrelationships</returns>
        public override DataSet Query2DataSet(Object param0, Object param1)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Query2DataSet");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Query2DataSet"))
            {
                try
                {
                    DataSet ds = new DataSet("dsLinkRelationship");
                    // Follows the same pattern as Query1DataSet with both keys. Example: param0 7
                    // and param1 3 give "... WHERE HYPERLINK_KEY = 7 AND LINKGROUP_KEY = 3", so
                    // TOTAL_COUNT is 1 or more when that pair exists and 0 otherwise.
                    string strSQLStmt = String.Format("SELECT COUNT(*) TOTAL_COUNT FROM LM_LINKRELATIONSHIP WHERE HYPERLINK_KEY = {0} AND LINKGROUP_KEY = {1}", Convert.ToInt64(param0), Convert.ToInt64(param1));

                    DataTable dt = TrsGenericConnectCommand1Param<DataTable, String>("Query2DataSet", CommandType.Text, strSQLStmt, QueryTableDelegate, "tbLinkRelationship");
                    ds.Tables.Add(dt);
                    return ds;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query2DataSet threw exception: ", ex);

                    CustomErrorDetail ErrorDetail = new CustomErrorDetail("Query2DataSet threw exception", ex.Message);
                    throw new Exception(ErrorDetail.ErrorString);
                }
            }
        }
        #endregion
    }
}

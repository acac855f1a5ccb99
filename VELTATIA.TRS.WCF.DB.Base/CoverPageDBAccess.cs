/*
 * Stores cover-page rows, each tied to a rendition, and reads them back together with those
 * renditions. AddNew, Update and Delete each pass a stored-procedure name and a matching delegate
 * to the base helper TrsGenericConnectCommand1Param. The delegate binds parameters in the
 * procedure's positional order and runs the procedure. Insert returns the new key from an output
 * parameter, while update and delete return ExecuteNonQuery's count. Public methods log failures
 * and rethrow them as a plain Exception built from CustomErrorDetail.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using System;
using System.Data;
using System.Data.OleDb;
using System.Reflection;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Data access for ipub_coverpage. Each cover page links to one velvovo_dmsrendition row through
    /// DmsRenditionKey. Insert, update and delete all go through stored procedures.
    /// </summary>
    public class CoverPageDBAccess : DBAccess, ICoverPageDBAccess
    {
        /// <summary>
        /// One logger for the class, named after the declaring type and passed to every timer here.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name { get { return "COVERPAGE"; } }

        /// <summary>
        /// CoverPageKey is added first as an output. The other four parameters follow in the order
        /// spIPUBCoverPageInsert expects, because OleDb matches stored-procedure parameters by
        /// position.
        /// </summary>
        protected long? AddNewDelegate(ITrsDbCommand insertCommand, IpubCoverpage param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNewDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    IDbDataParameter ps_coverKey = insertCommand.Parameters.Add("CoverPageKey", OleDbType.BigInt, 0, "CoverPageKey");
                    ps_coverKey.Direction = ParameterDirection.Output;
                    insertCommand.Parameters.Add("DmsRenditionKey", OleDbType.BigInt, 0, "DmsRenditionKey").Value = param.DmsRenditionKey;
                    // MasterPageKey is the only field set through AssignValue, with DBNull.Value
                    // as the third argument; the other fields are assigned directly.
                    // UpdateDelegate does the same.
                    AssignValue(insertCommand.Parameters.Add("MasterPageKey", OleDbType.BigInt, 0, "MasterPageKey"), param.MasterPageKey, System.DBNull.Value);
                    insertCommand.Parameters.Add("MasterPageType", OleDbType.Integer, 0, "MasterPageType").Value = param.MasterPageType;
                    insertCommand.Parameters.Add("CountAsPage", OleDbType.Integer, 0, "CountAsPage").Value = param.CountAsPage;
                    insertCommand.ExecuteNonQuery();
                    // Returns the key that the procedure wrote back through the output parameter.
                    return (long?)ps_coverKey.Value;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Binds the same fields in the same order as AddNewDelegate, but CoverPageKey is an input
        /// that names the row, and the result is a count instead of a key.
        /// </summary>
        protected long? UpdateDelegate(ITrsDbCommand updateCommand, IpubCoverpage param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside UpdateDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
            {
                try
                {
                    updateCommand.Parameters.Add("CoverPageKey", OleDbType.BigInt, 0, "CoverPageKey").Value = param.CoverPageKey;
                    updateCommand.Parameters.Add("DmsRenditionKey", OleDbType.BigInt, 0, "DmsRenditionKey").Value = param.DmsRenditionKey;
                    AssignValue(updateCommand.Parameters.Add("MasterPageKey", OleDbType.BigInt, 0, "MasterPageKey"), param.MasterPageKey, System.DBNull.Value);
                    updateCommand.Parameters.Add("MasterPageType", OleDbType.Integer, 0, "MasterPageType").Value = param.MasterPageType;
                    updateCommand.Parameters.Add("CountAsPage", OleDbType.Integer, 0, "CountAsPage").Value = param.CountAsPage;
                    // The int from ExecuteNonQuery is widened to long? for the caller.
                    return updateCommand.ExecuteNonQuery();
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("UpdateDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Binds only the key; the row removal itself is done by spIPUBCoverPageDelete.
        /// </summary>
        protected long? DeleteDelegate(ITrsDbCommand deleteCommand, long coverPageKey)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside DeleteDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteDelegate"))
            {
                try
                {
                    deleteCommand.Parameters.Add("CoverPageKey", OleDbType.BigInt, 0, "CoverPageKey").Value = coverPageKey;
                    return deleteCommand.ExecuteNonQuery();
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("DeleteDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        public long? AddNew(VELTATIA.TRS.Common.Data.Domain.IpubCoverpage param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    // Returns the output key from AddNewDelegate unchanged.
                    return (long?)TrsGenericConnectCommand1Param<long?, IpubCoverpage>("AddNew", CommandType.StoredProcedure, "spIPUBCoverPageInsert", AddNewDelegate, param);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    CustomErrorDetail cust_error = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    throw new System.Exception(cust_error.ErrorString);
                }
            }
        }

        public VELTATIA.TRS.Common.Data.Domain.IpubCoverpage Find(long param)
        {
            throw new NotImplementedException();
        }

        public long? Update(VELTATIA.TRS.Common.Data.Domain.IpubCoverpage param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Update");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    // Returns the count from UpdateDelegate; any failure reaches the caller only
                    // as the CustomErrorDetail text.
                    return (long?)TrsGenericConnectCommand1Param<long?, IpubCoverpage>("Update", CommandType.StoredProcedure, "spIPUBCoverPageUpdate", UpdateDelegate, param);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", ex);
                    CustomErrorDetail cust_error = new CustomErrorDetail("Update threw exception", ex.Message);
                    throw new System.Exception(cust_error.ErrorString);
                }
            }
        }

        public long? Delete(long param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Delete");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    // The key reaches DeleteDelegate as a typed long argument, instead of being
                    // formatted into SQL text as in ConfigDBAccess.Delete.
                    return (long?)TrsGenericConnectCommand1Param<long?, long>("Delete", CommandType.StoredProcedure, "spIPUBCoverPageDelete", DeleteDelegate, param);
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", ex);
                    CustomErrorDetail cust_error = new CustomErrorDetail("Delete threw exception", ex.Message);
                    throw new System.Exception(cust_error.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns cover pages and the renditions they reference, both for one isdeleted value.
        /// </summary>
        public override DataSet Query1DataSet(object param0)
        {
            if (Log.IsErrorEnabled) Log.Error("inside function Query1DataSet");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    DataSet dsPubLog = new DataSet();
                    // Both queries filter on the same isdeleted value, so the second table holds
                    // exactly the renditions referenced by the cover pages in the first. param0 is
                    // converted to a number and then formatted into the text; for example, 0 gives "isdeleted=0".
                    // Tables[0] holds the cover pages and Tables[1] the renditions.
                    long isDeleted = Convert.ToInt64(param0);
                    // Convert.ToInt64 accepts a boxed int, a long or a numeric string, unlike the
                    // unboxing cast in CommentHistoryDBAccess. A null param0 converts to 0, and a
                    // value that cannot be converted throws, which the catch wraps.
                    string sql = string.Format("select * from ipub_coverpage where isdeleted={0}", isDeleted);
                    dsPubLog.Tables.Add(
                        TrsGenericConnectCommand1Param<DataTable, string>(
                            "Query1DataSet", CommandType.Text, sql, QueryTableDelegate, "ipubCoverpage"));

                    // The subquery repeats the isdeleted filter instead of reading keys from
                    // Tables[0]. Each of the two tables comes from its own
                    // TrsGenericConnectCommand1Param call.
                    sql = string.Format("select * from velvovo_dmsrendition "
                                + "where dmsrenditionkey in (select DmsRenditionKey from ipub_coverpage where isdeleted={0})", isDeleted);
                    dsPubLog.Tables.Add(
                        TrsGenericConnectCommand1Param<DataTable, string>(
                            "Query1DataSet", CommandType.Text, sql, QueryTableDelegate, "isidmsrendition"));
                    return dsPubLog;
                }
                catch (System.Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query1DataSet threw exception", ex);
                    CustomErrorDetail cust_error = new CustomErrorDetail("Query1DataSet threw exception", ex.Message);
                    throw new System.Exception(cust_error.ErrorString);
                }
            }
        }
    }
}

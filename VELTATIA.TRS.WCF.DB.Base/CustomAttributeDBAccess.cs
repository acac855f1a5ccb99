/*
 * Stores and reads custom attribute rows that belong to a submission. Add, update and delete each
 * pass a stored procedure name and one of the protected delegates to the inherited
 * TrsGenericConnectCommand1Param, which calls the delegate with a command to fill and run. Each
 * delegate logs and rethrows its own errors. The public method then logs again and throws a new
 * Exception whose message comes from CustomErrorDetail. Query1DataSet runs a parameterised text
 * query instead of a procedure and returns the matching rows as one table in a new DataSet.
 */
using System;
using System.Data;
using System.Data.OleDb;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using log4net;
using System.Reflection;

namespace VELTATIA.TRS.WCF.DB.Base
{
    public class CustomAttributeDBAccess : DBAccess, ICustomAttributeDBAccess
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name
        {
            get { return "CUSTOMATTRIBUTE"; }
        }

        #region CRUD Delegates

        /// <summary>
        /// Fills the insert procedure's parameters and returns the key the database generated. The
        /// key parameter is added first and marked Output, so after ExecuteNonQuery its Value holds
        /// what the procedure wrote. The three inputs follow in the order submission key, attribute
        /// name, value, and the text parameters are declared with size 200.
        /// </summary>
        protected Int64? AddNewDelegate(ITrsDbCommand insertCommand, EctdCustomattribute param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNewDelegate");
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    IDbDataParameter customAttributeKey = insertCommand.Parameters.Add("CustomAttributeKey", OleDbType.BigInt, 0, "CustomAttributeKey");
                    customAttributeKey.Direction = ParameterDirection.Output;

                    insertCommand.Parameters.Add("SubmissionKey", OleDbType.BigInt, 0, "SubmissionKey").Value = param.SubmissionKey;
                    insertCommand.Parameters.Add("DmsAttribute", OleDbType.VarWChar, 200, "DmsAttribute").Value = param.DmsAttribute;
                    insertCommand.Parameters.Add("CustomValue", OleDbType.VarWChar, 200, "CustomValue").Value = param.CustomValue;

                    insertCommand.ExecuteNonQuery();

                    // Unboxes the output value; if the procedure leaves it as DBNull, this cast
                    // throws InvalidCastException, which the catch below logs and rethrows.
                    return (Int64?)customAttributeKey.Value;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Updates an attribute by its key and does not send the submission key, so only the
        /// attribute name and value are passed. Returns the row count from ExecuteNonQuery, widened
        /// from int to Int64?.
        /// </summary>
        protected Int64? UpdateDelegate(ITrsDbCommand updateCommand, EctdCustomattribute param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside UpdateDelegate");
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
            {
                try
                {
                    updateCommand.Parameters.Add("CustomAttributeKey", OleDbType.BigInt, 0, "CustomAttributeKey").Value = param.CustomAttributeKey;
                    updateCommand.Parameters.Add("DmsAttribute", OleDbType.VarWChar, 200, "DmsAttribute").Value = param.DmsAttribute;
                    updateCommand.Parameters.Add("CustomValue", OleDbType.VarWChar, 200, "CustomValue").Value = param.CustomValue;

                    return updateCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("UpdateDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Deletes one attribute by key and returns the affected-row count from ExecuteNonQuery.
        /// </summary>
        protected Int64? DeleteDelegate(ITrsDbCommand deleteCommand, long customAttributeKey)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside DeleteDelegate");
            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteDelegate"))
            {
                try
                {
                    deleteCommand.Parameters.Add("CustomAttributeKey", OleDbType.BigInt, 0, "CustomAttributeKey").Value = customAttributeKey;

                    return deleteCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("DeleteDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        #endregion

        #region Inherited Methods
        public Int64? AddNew(EctdCustomattribute param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    return TrsGenericConnectCommand1Param<Int64?, EctdCustomattribute>("AddNew", CommandType.StoredProcedure, "spCustomAttributeInsert", AddNewDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    CustomErrorDetail err = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    // The new Exception carries only CustomErrorDetail.ErrorString and not the
                    // caught exception, so callers see a plain Exception without the original type
                    // or stack trace.
                    throw new Exception(err.ErrorString);
                }
            }
        }

        /// <summary>
        /// Always throws NotSupportedException; in this class attributes are read by submission
        /// through Query1DataSet instead.
        /// </summary>
        public EctdCustomattribute Find(Int64 param)
        {
            throw new NotSupportedException();
        }

        public Int64? Update(EctdCustomattribute param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Update");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    return TrsGenericConnectCommand1Param<Int64?, EctdCustomattribute>("Update", CommandType.StoredProcedure, "spCustomAttributeUpdate", UpdateDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", ex);
                    CustomErrorDetail err = new CustomErrorDetail("Update threw exception", ex.Message);
                    throw new Exception(err.ErrorString);
                }
            }
        }

        public Int64? Delete(Int64 param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Delete");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    return TrsGenericConnectCommand1Param<Int64?, Int64>("Delete", CommandType.StoredProcedure, "spCustomAttributeDelete", DeleteDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", ex);
                    CustomErrorDetail err = new CustomErrorDetail("Delete threw exception", ex.Message);
                    throw new Exception(err.ErrorString);
                }
            }
        }

        public override DataSet Query1DataSet(object param0)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    if (Log.IsErrorEnabled) Log.Error("inside function Query1DataSet");
                    DataSet ds = new DataSet();
                    string selectCommandText = "Select * from Ectd_CustomAttribute where submissionkey=?";
                    long submissionKey;
                    // Convert.ToString turns null into an empty string, so a null, empty or
                    // non-numeric param0 fails TryParse and binds DBNull. Since submissionkey=NULL
                    // is never true in SQL, that gives an empty table rather than an error; param0
                    // = 42 or "42" both bind 42.
                    object submissionKeyValue = long.TryParse(Convert.ToString(param0), out submissionKey) ? submissionKey : DBNull.Value;
                    // The lambda captures submissionKeyValue and fills the single ? placeholder
                    // before calling the inherited QueryTableDelegate; the last argument,
                    // "EctdCustomattribute", reaches the lambda as tableName.
                    ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query", CommandType.Text, selectCommandText, (cmd, tableName) =>
                    {
                        cmd.Parameters.Add("SubmissionKey", OleDbType.BigInt, 0, "SubmissionKey").Value = submissionKeyValue;
                        return QueryTableDelegate(cmd, tableName);
                    }, "EctdCustomattribute"));
                    return ds;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query1DataSet threw exception", ex);
                    CustomErrorDetail err = new CustomErrorDetail("Query1DataSet threw exception", ex.Message);
                    throw new Exception(err.ErrorString);
                }
            }
        }

        #endregion
    }

}

/*
 * Persists tab rows through the stored procedures spIPUBTabInsert, spIPUBTabUpdate and
 * spIPUBTabDelete, always reached through the inherited TrsGenericConnectCommand1Param. Each
 * public method names a procedure and hands over a matching protected delegate, which adds that
 * procedure's parameters to the supplied command and executes it. The delegates log a failure and
 * rethrow the original exception. The public methods log it again and replace it with a plain
 * Exception carrying a CustomErrorDetail string. Every method runs inside a database timer scope
 * that is opened before its try block.
 */
using System;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;
using System.Data;
using System.Data.OleDb;
using VELTATIA.TRS.Common.Configuration;
using log4net;
using System.Reflection;

namespace VELTATIA.TRS.WCF.DB.Base
{
    public class TabDBAccess : DBAccess, ITabDBAccess
    {
        #region Private Members

        /// <summary>
        /// One logger for the class, resolved from the declaring type so that its entries are
        /// tagged with TabDBAccess.
        /// </summary>
        private static readonly ILog Log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion Private Members

        /// <summary>
        /// Fixed identifier that this access class reports through the Name member it overrides
        /// from DBAccess.
        /// </summary>
        public override string Name
        {
            get { return "TAB"; }
        }

        #region IRepository Members

        /// <summary>
        /// Builds the insert call by adding the output TabKey first and then the tab's fields,
        /// executing the command, and reading the new key back from the output parameter. OleDb
        /// binds stored-procedure parameters by position, so the order of these Add calls, not
        /// their names, decides which procedure argument receives each value.
        /// </summary>
        protected Nullable<long> AddNewDelegate(ITrsDbCommand insertCommand, IpubTab param)
        {
            // The using has no braces and covers the whole try/catch, so the timer is disposed
            // both after success and after a rethrow.
            using (var aTimer = VELTATIA.TRS.Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
                try
                {
                    var tabKeyParam = insertCommand.Parameters.Add(
                        "TabKey",
                        OleDbType.BigInt,
                        0,
                        "TabKey");
                    tabKeyParam.Direction = ParameterDirection.Output;
                    // The output parameter starts at 0, and after ExecuteNonQuery its Value holds
                    // whatever the procedure wrote back.
                    tabKeyParam.Value = 0;

                    //TableTemplateKey
                    insertCommand.
                        Parameters.
                        Add(
                            "TabTemplateKey",
                            OleDbType.BigInt,
                            0,
                            "TabTemplateKey").Value = param.TabTemplateKey;

                    //MasterPageKey
                    AssignValue(
                        insertCommand.
                            Parameters.
                            Add(
                                "MasterPageKey",
                                OleDbType.BigInt,
                                0,
                                "MasterPageKey"),
                        param.MasterPageKey,
                        DBNull.Value);

                    //IsFaceOut
                    insertCommand.
                        Parameters.
                        Add(
                            "IsFaceOut",
                            OleDbType.Integer,
                            0,
                            "IsFaceOut").Value = param.IsFaceOut;

                    //UseNodeNumber
                    insertCommand.
                        Parameters.
                        Add(
                            "UseNodeNumber",
                            OleDbType.Integer,
                            0,
                            "UseNodeNumber").Value = param.UseNodeNumber;


                    insertCommand.ExecuteNonQuery();

                    // Unboxes the output value into long?, and this key is what AddNew returns to
                    // its caller.
                    return (Nullable<long>)tabKeyParam.Value;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNewDelegate threw exception: ", ex);

                    // A bare throw keeps the original exception and stack for the calling AddNew,
                    // which logs the failure a second time.
                    throw;
                }
        }

        /// <summary>
        /// Public entry for inserting a tab, which returns the key produced by AddNewDelegate.
        /// </summary>
        public Nullable<long> AddNew(IpubTab param)
        {
            using (var aTimer = VELTATIA.TRS.Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
                try
                {
                    return TrsGenericConnectCommand1Param(
                        "AddNew",
                        CommandType.StoredProcedure,
                        "spIPUBTabInsert",
                        AddNewDelegate,
                        param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);

                    // The caller receives a new plain Exception built from CustomErrorDetail's
                    // ErrorString. The caught exception is not attached as its inner exception, so
                    // only its Message survives.
                    var error = new Objects.CustomErrorDetail("AddNew threw exception", ex.Message);
                    throw new Exception(error.ErrorString);
                }
        }

        /// <summary>
        /// Binds the long as the single TabKey argument of spIPUBTabDelete.
        /// </summary>
        protected Nullable<long> DeleteDelegate(ITrsDbCommand deleteCommand, long param)
        {
            using (var aTimer = VELTATIA.TRS.Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "DeleteDelegate"))
                try
                {
                    deleteCommand.
                        Parameters.
                        Add(
                            "TabKey",
                            OleDbType.BigInt,
                            0,
                            "TabKey").Value = param;

                    // Returns the affected-row count from ExecuteNonQuery, widened from int to
                    // long?, rather than a key.
                    return deleteCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("DeleteDelegate threw exception: ", ex);

                    throw;
                }
        }

        /// <summary>
        /// Public delete whose result is the row count from DeleteDelegate; failures reach the
        /// caller as the same wrapped Exception as in AddNew.
        /// </summary>
        public Nullable<long> Delete(long param)
        {
            using (var aTimer = VELTATIA.TRS.Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
                try
                {
                    return TrsGenericConnectCommand1Param(
                        "Delete",
                        CommandType.StoredProcedure,
                        "spIPUBTabDelete",
                        DeleteDelegate,
                        param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", ex);
                    var error = new Objects.CustomErrorDetail("Delete threw exception", ex.Message);
                    throw new Exception(error.ErrorString);
                }
        }

        /// <summary>
        /// Uses the same fields in the same order as AddNewDelegate, except that TabKey is an input
        /// holding param.TabKey, which selects the row to change. This order must match the
        /// argument list of spIPUBTabUpdate.
        /// </summary>
        protected Nullable<long> UpdateDelegate(ITrsDbCommand updateCommand, IpubTab param)
        {
            using (var aTimer = VELTATIA.TRS.Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
                try
                {
                    //IPUBTab Key
                    updateCommand.
                        Parameters.
                        Add(
                            "TabKey",
                            OleDbType.BigInt,
                            0,
                            "TabKey").Value = param.TabKey;

                    //TableTemplateKey
                    updateCommand.
                        Parameters.
                        Add(
                            "TabTemplateKey",
                            OleDbType.BigInt,
                            0,
                            "TabTemplateKey").Value = param.TabTemplateKey;

                    //MasterPageKey
                    AssignValue(
                        updateCommand.
                            Parameters.
                            Add(
                                "MasterPageKey",
                                OleDbType.BigInt,
                                0,
                                "MasterPageKey"),
                        param.MasterPageKey,
                        DBNull.Value);

                    //IsFaceOut
                    updateCommand.
                        Parameters.
                        Add(
                            "IsFaceOut",
                            OleDbType.Integer,
                            0,
                            "IsFaceOut").Value = param.IsFaceOut;

                    //UseNodeNumber
                    updateCommand.
                        Parameters.
                        Add(
                            "UseNodeNumber",
                            OleDbType.Integer,
                            0,
                            "UseNodeNumber").Value = param.UseNodeNumber;

                    // The result is the affected-row count, and the tab's key itself is not
                    // returned.
                    return updateCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateDelegate threw exception: ", ex);

                    throw;
                }
        }

        /// <summary>
        /// Public update entry, where errors are logged and then rewrapped as in AddNew.
        /// </summary>
        public Nullable<long> Update(IpubTab param)
        {
            using (var aTimer = VELTATIA.TRS.Common.Logging.Timer.LogTimerFactory.DatabaseRunTimer(Log, "Update"))
                try
                {
                    return TrsGenericConnectCommand1Param(
                        "Update",
                        CommandType.StoredProcedure,
                        "spIPUBTabUpdate",
                        UpdateDelegate,
                        param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", ex);

                    var error = new Objects.CustomErrorDetail("Update threw exception", ex.Message);
                    throw new Exception(error.ErrorString);
                }
        }

        #endregion IRepository Members
    }
}

using System;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;

namespace VELTATIA.TRS.WCF.DB.Base
{
    public class JobQueueHistoryDBAccess : DBAccess, IJobQueueHistoryDBAccess
    {
        #region Properties
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name
        {
            get { return "JOBQUEUEHISTORY"; }
        }

        #endregion

        #region Internal Methods

        #region AddNew
        /// <summary>
        /// Binds one history entry to the insert command, runs it and returns the key from the
        /// output parameter.
        /// </summary>
        protected Int64? AddNewDelegate(ITrsDbCommand insertCommand, VelvovoJobqueuehistory param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNewDelegate");
            using (var log = LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    // OleDb binds stored procedure parameters by position, not by name, so this
                    // output parameter and the inputs below must stay in the same order as in
                    // spVELVOVOJobQueueHistoryInsert.
                    var parameter = insertCommand.Parameters.Add("HistoryKey", OleDbType.BigInt, 0, "HistoryKey");
                    parameter.Direction = ParameterDirection.Output;
                    insertCommand.Parameters.Add("JobQueueKey", OleDbType.BigInt, 0, "JobQueueKey").Value = param.Jobkey;
                    insertCommand.Parameters.Add("ActionCode", OleDbType.Integer, 0, "ActionCode").Value =
                        param.Actioncode;
                    insertCommand.Parameters.Add("UserName", OleDbType.VarWChar, 100, "UserName").Value = param.Username;
                    // The action time comes from GetCurrentDateTime, so any timestamp on the entry
                    // is not used.
                    insertCommand.Parameters.Add("ActionDate", OleDbType.Date, 8, "ActionDate").Value =
                        GetCurrentDateTime();
                    insertCommand.Parameters.Add("ReasonForChange", OleDbType.VarWChar, 2500, "ReasonForChange").Value
                        = param.Reasonforchange;
                    insertCommand.Parameters.Add("StringResourceId", OleDbType.VarWChar, 400, "StringResourceId").Value
                        = param.Stringresourceid;
                    insertCommand.Parameters.Add("Param0", OleDbType.VarWChar, 2000, "Param0").Value =
                        param.Param0;
                    insertCommand.Parameters.Add("Param1", OleDbType.VarWChar, 2000, "Param1").Value =
                        param.Param1;
                    insertCommand.Parameters.Add("Param2", OleDbType.VarWChar, 2000, "Param2").Value =
                        param.Param2;
                    insertCommand.Parameters.Add("Param3", OleDbType.VarWChar, 2000, "Param3").Value =
                        param.Param3;
                    insertCommand.Parameters.Add("Param4", OleDbType.VarWChar, 2000, "Param4").Value =
                        param.Param4;
                    insertCommand.Parameters.Add("Param5", OleDbType.VarWChar, 2000, "Param5").Value =
                        param.Param5;

                    insertCommand.ExecuteNonQuery();
                    // Unboxing a DBNull output value into long? throws InvalidCastException rather
                    // than returning null.
                    return (long?)parameter.Value;
                }
                catch (Exception ex)
                {
                    // Rethrown as is so that AddNew sees the original exception.
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", ex);
                    throw;
                }
            }
        }
        public Int64? AddNew(VelvovoJobqueuehistory param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");
            using (var log = LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                 // Runs spVELVOVOJobQueueHistoryInsert as a stored procedure, with AddNewDelegate
                 // filling its parameters.
                 return TrsGenericConnectCommand1Param<Int64?, VelvovoJobqueuehistory>("AddNew", CommandType.StoredProcedure, "spVELVOVOJobQueueHistoryInsert", AddNewDelegate, param);
                    

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    // Callers get a plain Exception carrying only the formatted message, with the
                    // original exception not attached as inner.
                    var customError = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }
        #endregion

        #endregion
      
    }
}

/*
 * Writes audit rows for missing data through one stored procedure and returns the new history key.
 * AddNew passes the procedure name, AddNewDelegate and the entity to the inherited
 * TrsGenericConnectCommand1Param. The delegate binds an output key, the entity's fields and a
 * current timestamp, runs the command and reads the key back. Errors are logged in both methods,
 * then AddNew rethrows them as a plain Exception built from a CustomErrorDetail string.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using log4net;

namespace VELTATIA.TRS.WCF.DB.Base
{
  /// <summary>
  /// Adds history entries through spVELVOVOMissingDataHistoryInsert. Find, Update and Delete always
  /// throw NotSupportedException, without the logging MissingDataDBAccess does.
  /// </summary>
  public class MissingDataHistoryDBAccess : DBAccess, IMissingDataHistoryDBAccess, IRepository<VelvovoMissingdatahistory>
  {
    public override string Name
    {
      get { return "MISSINGDATAHISTORY"; }
    }
    
    /// <summary>
    /// OleDb binds parameters by position, so the order here must match the procedure: HistoryKey
    /// as output first, then the eleven inputs from MissingDataKey through Param5.
    /// </summary>
    protected long? AddNewDelegate(VELTATIA.TRS.WCF.DB.Interface.ITrsDbCommand insertCommand, VelvovoMissingdatahistory param)
    {
      if (Log.IsDebugEnabled) Log.Debug("Inside AddNewDelegate");
      using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
      {
        try
        {
          // Add an output parameter for the new Key.
          IDbDataParameter paramHistoryKey = insertCommand.Parameters.Add("HistoryKey", OleDbType.BigInt, 0, "HistoryKey");
          paramHistoryKey.Direction = ParameterDirection.Output;

          // ---==== Everything else, set the parameters ====---
          insertCommand.Parameters.Add("MissingDataKey", OleDbType.BigInt, 0, "MissingDataKey").Value = param.Missingdatakey;
          insertCommand.Parameters.Add("ActionCode", OleDbType.Integer, 0, "ActionCode").Value = param.Actioncode;
          insertCommand.Parameters.Add("UserName", OleDbType.VarWChar, 100, "UserName").Value = param.Username;
          // ActionDate is not taken from param. It comes from GetCurrentDateTime() at the moment
          // the row is written.
          insertCommand.Parameters.Add("ActionDate", OleDbType.Date, 8, "ActionDate").Value = GetCurrentDateTime();
          insertCommand.Parameters.Add("ReasonForChange", OleDbType.VarWChar, 2500, "ReasonForChange").Value = param.Reasonforchange;
          insertCommand.Parameters.Add("StringResourceId", OleDbType.VarWChar, 400, "StringResourceId").Value = param.Stringresourceid;
          // Param0 to Param5 are six free-text slots of up to 2000 characters each, passed through
          // from the entity unchanged.
          insertCommand.Parameters.Add("Param0", OleDbType.VarWChar, 2000, "Param0").Value = param.Param0;
          insertCommand.Parameters.Add("Param1", OleDbType.VarWChar, 2000, "Param1").Value = param.Param1;
          insertCommand.Parameters.Add("Param2", OleDbType.VarWChar, 2000, "Param2").Value = param.Param2;
          insertCommand.Parameters.Add("Param3", OleDbType.VarWChar, 2000, "Param3").Value = param.Param3;
          insertCommand.Parameters.Add("Param4", OleDbType.VarWChar, 2000, "Param4").Value = param.Param4;
          insertCommand.Parameters.Add("Param5", OleDbType.VarWChar, 2000, "Param5").Value = param.Param5;


          insertCommand.ExecuteNonQuery();
          // Unboxed directly to long?: null gives null, while a DBNull or a boxed non-Int64 value
          // throws InvalidCastException, which the catch logs and rethrows.
          long? returnValue = (long?)paramHistoryKey.Value;
          return returnValue;
        }
        catch (Exception ex)
        {
          if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", ex);
          throw;
        }
      }
    }
    #region IRepository Members

    /// <summary>
    /// Runs the insert through the shared connect helper with AddNewDelegate. If the call fails,
    /// returnValue is never assigned because the catch throws.
    /// </summary>
    public long? AddNew(VelvovoMissingdatahistory param)
    {
      long? returnValue = null;
      if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");
      using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
      {
        try
        {
          returnValue = TrsGenericConnectCommand1Param("AddNew", CommandType.StoredProcedure,
                                                  "spVELVOVOMissingDataHistoryInsert",
                                                  AddNewDelegate, param);
        }
        catch (Exception ex)
        {
          if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
          // The rethrown Exception carries only the message text. The original exception, already
          // logged here and in AddNewDelegate, is not attached as an inner exception.
          var error = new Objects.CustomErrorDetail("AddNew threw exception", ex.Message);
          throw new Exception(error.ErrorString);
        }
      }

      return returnValue;
    }

    public VelvovoMissingdatahistory Find(long param)
    {
      throw new NotSupportedException("Find is not supported for missing data history.");
    }

    public long? Update(VelvovoMissingdatahistory param)
    {
      throw new NotSupportedException("Update is not supported for missing data history.");
    }

    public long? Delete(long param)
    {
      throw new NotSupportedException("Delete is not supported for missing data history.");
    }
    #endregion

    /// <summary>
    /// A static logger named by reflection after this class, shared by every instance.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
  }
}

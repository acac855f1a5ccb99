/*
 * Reads and writes rows of the ISM_MISSINGDATA table as VelvovoMissingdata entities. Each public
 * method opens a timer scope and passes a command type, SQL text or stored procedure name, a
 * delegate and one argument to the inherited TrsGenericConnectCommand1Param. The delegate's
 * signature gives it the command and that argument. AddNewDelegate and FindDelegate fill in
 * parameters and read the results, and the two table queries reuse the inherited
 * QueryTableDelegate. Failures are logged, then rethrown by the public methods as a plain
 * Exception that carries a CustomErrorDetail string.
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
  public class MissingDataDBAccess : DBAccess, IMissingDataDBAccess, IRepository<VelvovoMissingdata>
  {
    #region IDBAccess Members

    public override string Name
    {
      get { return "MISSINGDATA"; }
    }

    /// <summary>
    /// Fills the command for spMissingDataInsert and returns the DataKey that the procedure writes
    /// back. OleDb binds parameters by position, not by name, so this order has to match the
    /// procedure's parameter order: the output DataKey first, then the four inputs.
    /// </summary>
    protected long? AddNewDelegate(VELTATIA.TRS.WCF.DB.Interface.ITrsDbCommand cmd, VelvovoMissingdata param)
    {
      long? returnValue = null;
      using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
      {
        try
        {
          IDbDataParameter paramDataKey = cmd.Parameters.Add("DataKey", OleDbType.BigInt, 0, "DataKey");
          paramDataKey.Direction = ParameterDirection.Output;

          cmd.Parameters.Add("SubPubMappingKey", OleDbType.BigInt, 0, "SubPubMappingKey").Value = param.Subpubkey;
          cmd.Parameters.Add("NodeName", OleDbType.VarWChar, 3000, "NodeName").Value = param.Nodename;
          cmd.Parameters.Add("FileName", OleDbType.VarWChar, 600, "FileName").Value = param.Filename;
          cmd.Parameters.Add("MissingDataKey", OleDbType.BigInt, 0, "MissingDataKey").Value = param.Missingdatakey;
          cmd.ExecuteNonQuery();
          // The output is unboxed straight to long?. A null value gives null, but a DBNull or a
          // boxed non-Int64 value throws InvalidCastException, which the catch below logs and
          // rethrows.
          returnValue = (long?)paramDataKey.Value;
        }
        catch (Exception ex)
        {
          if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", ex);
          throw;
        }
      }
      return returnValue;
    }

    /// <summary>
    /// Binds the key to the single ? placeholder in Find's SQL and builds an entity from the first
    /// row only. If the reader has no rows, the loop never runs and null comes back to Find.
    /// </summary>
    protected VelvovoMissingdata FindDelegate(VELTATIA.TRS.WCF.DB.Interface.ITrsDbCommand cmd, long param)
    {
      using (LogTimerFactory.DatabaseRunTimer(Log, "FindDelegate"))
      {
        try
        {
          cmd.Parameters.Add("DataKey", OleDbType.BigInt, 0, "DataKey").Value = param;
          VelvovoMissingdata result = null;

          using (IDataReader rdr = cmd.ExecuteReader())
          {
            while (rdr.Read())
            {
              // Each column is read through ToString and Parse, not a typed getter. A NULL
              // SubPubMappingKey or MissingDataKey becomes null, but a NULL NodeName or FileName
              // becomes "", so a caller cannot tell NULL from empty text in those two fields.
              result = new VelvovoMissingdata { Datakey = long.Parse(rdr["DataKey"].ToString()),
                                            Subpubkey = rdr["SubPubMappingKey"] != DBNull.Value ? (long?)long.Parse(rdr["SubPubMappingKey"].ToString()) : null,
                                            Nodename = rdr["NodeName"] == DBNull.Value ? "" : rdr["NodeName"].ToString(),
                                            Filename = rdr["FileName"] == DBNull.Value ? "" : rdr["FileName"].ToString(),
                                            Missingdatakey = rdr["MissingDataKey"] != DBNull.Value ? (int?)int.Parse(rdr["MissingDataKey"].ToString()) : null
              };
              break; // There are no Found operations that will return multiple rows
            }
          }

          return result;
        }
        catch (Exception ex)
        {
          if (Log.IsErrorEnabled) Log.Error("FindDelegate threw exception: ", ex);
          throw;
        }
      }
    }
    #endregion

    #region IRepository Members

    /// <summary>
    /// Hands the stored procedure name, AddNewDelegate and the entity to
    /// TrsGenericConnectCommand1Param, and returns the key that the delegate read back.
    /// </summary>
    public long? AddNew(VelvovoMissingdata param)
    {
      long? returnValue = null;
      if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");
      using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
      {
        try
        {
          returnValue = TrsGenericConnectCommand1Param("AddNew", CommandType.StoredProcedure, "spMissingDataInsert", AddNewDelegate, param);
        }
        catch (Exception ex)
        {
          if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
          // A failure from the delegate is logged twice, there and here. The new Exception keeps
          // only the message text, not the original exception's type or inner exception.
          var error = new Objects.CustomErrorDetail("AddNew threw exception", ex.Message);
          throw new Exception(error.ErrorString);
        }
      }

      return returnValue;
    }

    /// <summary>
    /// Always logs at error level and throws, so its long? result is never returned. Update below
    /// behaves the same way.
    /// </summary>
    public long? Delete(long param)
    {
      if (Log.IsErrorEnabled) Log.Error("Delete is not implemented at the dbaccess object.");
      var error = new Objects.CustomErrorDetail("Delete is not implemented at the dbaccess object.", "");
      throw new Exception(error.ErrorString);
    }

    public VelvovoMissingdata Find(long param)
    {
      if (Log.IsDebugEnabled) Log.Debug("Inside Find");
      using (LogTimerFactory.DatabaseRunTimer(Log, "Find"))
      {
        try
        {
          // The ? is filled by the DataKey parameter that FindDelegate adds.
          string findSqlString = "Select * From ISM_MISSINGDATA Where DATAKEY = ?";
          return TrsGenericConnectCommand1Param<VelvovoMissingdata, long>("Find", CommandType.Text, findSqlString, FindDelegate, param);
        }
        catch (Exception ex)
        {
          if (Log.IsErrorEnabled) Log.Error("Find threw exception: ", ex);
          var error = new Objects.CustomErrorDetail("Find threw exception", ex.Message);
          throw new Exception(error.ErrorString);
        }
      }
    }

    public long? Update(VelvovoMissingdata param)
    {
      if (Log.IsErrorEnabled) Log.Error("Update is not implemented at the dbaccess object.");
      var error = new Objects.CustomErrorDetail("Update is not implemented at the dbaccess object.", "");
      throw new Exception(error.ErrorString);
    }

    public DataSet RetrieveAll()
    {
      if (Log.IsDebugEnabled) Log.Debug("Inside RetrieveAll");
      using (LogTimerFactory.DatabaseRunTimer(Log, "RetrieveAll"))
      {
        try
        {
          // RetrieveAll and Query1DataSet both return a DataSet named dsMissingdata that holds the
          // one table produced by QueryTableDelegate. This query has no WHERE clause, so every row
          // is returned.
          DataSet dataSet = new DataSet("dsMissingdata");
          string sqlString = "Select * From ISM_MISSINGDATA";
          DataTable missingdataTable = TrsGenericConnectCommand1Param<DataTable, string>("RetrieveAll", CommandType.Text, sqlString, QueryTableDelegate, "tbMissingdata");
          dataSet.Tables.Add(missingdataTable);
          return dataSet;
        }
        catch (Exception ex)
        {
          if (Log.IsErrorEnabled) Log.Error("RetrieveAll threw exception: ", ex);
          var error = new Objects.CustomErrorDetail("RetrieveAll threw exception", ex.Message);
          throw new Exception(error.ErrorString);
        }
      }
    }
    #endregion

    #region IDBAccess Members

    public override DataSet Query1DataSet(object param)
    {
      if (Log.IsDebugEnabled) Log.Debug("Inside Query1DataSet");
      using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
      {
        try
        {
          DataSet dataSet = new DataSet("dsMissingdata");
          // Convert.ToInt64 means only a number is put into the SQL text: param "42" gives "...
          // Where SUBPUBMAPPINGKEY = 42". A null param converts to 0, and a non-numeric one throws
          // here and is wrapped below.
          long subPubMapKey = Convert.ToInt64(param);
          string sqlString = $"Select * From ISM_MISSINGDATA Where SUBPUBMAPPINGKEY = {subPubMapKey}";
          DataTable missingdataTable = TrsGenericConnectCommand1Param<DataTable, string>("Query1DataSet", CommandType.Text, sqlString, QueryTableDelegate, "tbMissingdata");
          dataSet.Tables.Add(missingdataTable);
          return dataSet;
        }
        catch (Exception ex)
        {
          if (Log.IsErrorEnabled) Log.Error("Query1DataSet threw exception: ", ex); 
          var error = new Objects.CustomErrorDetail("Query1DataSet threw exception", ex.Message);
          throw new Exception(error.ErrorString);
        }
      }
    }
    #endregion

    /// <summary>
    /// Each DBAccess class gets its own static logger, named by reflection from its declaring type.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
  }
}

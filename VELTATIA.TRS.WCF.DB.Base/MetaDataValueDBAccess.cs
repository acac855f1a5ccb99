/*
 * Adds, reads, updates and deletes rows of VELVOVO_MetadataValue, and lists values for a metadata
 * name, in the same pattern as MetaDataNameDBAccess. Each public method hands SQL text or a stored
 * procedure name plus a delegate to the TrsGenericConnectCommand helpers of the DBAccess base, and
 * the delegate binds positional OleDb parameters and executes the command it is given. Inserts go
 * through spVELVOVOMetadataValueInsert and return the key from an output parameter, while updates
 * and deletes return affected row counts. Queries by name join VELVOVO_MetadataName on
 * MetadataNameKey and bind the name through QueryByNameDelegate. Failures are logged in the
 * delegate, logged again by the public method and rethrown as a new Exception carrying only the
 * message text.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using System;
using System.Data;
using System.Data.OleDb;
using System.Reflection;

namespace VELTATIA.TRS.WCF.DB.Base
{
  /// <summary>
  /// Utilizes complex objects to access and modify the indexing database.
  /// </summary>
  public class MetaDataValueDBAccess : DBAccess, IMetaDataValueDBAccess
  {
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    #region Properties
    public override string Name
    {
      get { return "METADATAVALUE"; }
    }
    #endregion Properties

    #region Generic Delegates
    /// <summary>
    /// Runs spVELVOVOMetadataValueInsert and returns the new MetadataValueKey taken from the output
    /// parameter. IsHidden is not passed to the procedure.
    /// </summary>
    protected Nullable<long> AddNewDelegate(ITrsDbCommand cmd, VelvovoMetadatavalue param)
    {
      using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
      {
        try
        {
          // The output parameter is added first and the rest follow in a fixed order. OleDb
          // matches a stored procedure's arguments by position, so this order must match the
          // procedure's parameter list; the @ names do not decide it.
          IDbDataParameter paramcat = cmd.Parameters.Add("MetadataValueKey", OleDbType.BigInt, 0, "MetadataValueKey");
          paramcat.Direction = ParameterDirection.Output;
          cmd.Parameters.Add("@MetadataNameKey", OleDbType.BigInt, 0, "MetadataNameKey").Value = param.MetadataNameKey;
          cmd.Parameters.Add("@SubPubMappingKey", OleDbType.BigInt, 0, "SubPubMappingKey").Value = param.SubPubMappingKey;
          
          cmd.Parameters.Add("@Value", OleDbType.VarWChar, 4000, "Value").Value = param.Value;
          // A missing hint is sent as 0, not DBNull: a HintProductKey of null reaches the
          // procedure as 0, and HintSourceKey likewise.
          cmd.Parameters.Add("@HintProductKey", OleDbType.BigInt, 0, "HintProductKey").Value = param.HintProductKey.GetValueOrDefault();
          cmd.Parameters.Add("@HintSourceKey", OleDbType.BigInt, 0, "HintSourceKey").Value = param.HintSourceKey.GetValueOrDefault();
          cmd.Parameters.Add("@LastUpdated", OleDbType.Date, 0, "LastUpdated").Value = param.LastUpdated;
          cmd.ExecuteNonQuery();
          // The key is read only after ExecuteNonQuery has returned, since output values are
          // filled in by then. The procedure must set the output, because unboxing a DBNull to
          // long? throws InvalidCastException.
          return (long?)paramcat.Value;
        }
        catch (Exception ex)
        {
          if (Log.IsErrorEnabled)
            Log.Error("AddNewDelegate threw exception: ", ex);
          throw;
        }
      }
    }

    protected VelvovoMetadatavalue FindDelegate(ITrsDbCommand cmd, long param)
    {
      using (LogTimerFactory.DatabaseRunTimer(Log, "FindDelegate"))
      {
        try
        {
          // Binds the single ? of Find's query to the key.
          cmd.Parameters.Add("MetadataValueKey", OleDbType.BigInt, 0, "MetadataValueKey").Value = param;
          VelvovoMetadatavalue retVal = null;
          using (IDataReader i = cmd.ExecuteReader())
          {
            while (i.Read())
            {
              // Only the first row is mapped before the loop breaks, and with no rows the result
              // stays null. The hint keys map DBNull to null and Value maps it to an empty string,
              // but DBNull in any other key, IsHidden or LastUpdated makes Parse or the DateTime
              // cast throw.
              retVal = new VelvovoMetadatavalue
              {
                MetadataValueKey = long.Parse((i["MetadataValueKey"].ToString())),
                MetadataNameKey = long.Parse((i["MetadataNameKey"].ToString())),
                SubPubMappingKey = long.Parse((i["SubPubMappingKey"].ToString())),
                Value = (i["Value"] == System.DBNull.Value) ? "" : i["Value"].ToString(),
                HintProductKey = (i["HintProductKey"] == System.DBNull.Value) ? (long?)null : long.Parse((i["HintProductKey"].ToString())),
                HintSourceKey = (i["HintSourceKey"] == System.DBNull.Value) ? (long?)null : long.Parse((i["HintSourceKey"].ToString())),
                IsHidden = int.Parse(i["IsHidden"].ToString()),
                LastUpdated = (DateTime)i["LastUpdated"]
              };
              break;
            }  // End while
          }  // End using

          return retVal;
        }
        catch (Exception ex)
        {
          if (Log.IsErrorEnabled)
            Log.Error("FindDelegate threw exception: ", ex);
          throw;
        }
      }
    }

    protected Int32 DeleteDelegate(ITrsDbCommand cmd, long param)
    {
      using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteDelegate"))
      {
        try
        {
          cmd.Parameters.Add("MetadataValueKey", OleDbType.BigInt, 0, "MetadataValueKey").Value = param;
          return cmd.ExecuteNonQuery();
        }
        catch (Exception ex)
        {
          if (Log.IsErrorEnabled)
            Log.Error("DeleteDelegate threw exception: ", ex);
          throw;
        }
      }
    }

    protected Int32 UpdateDelegate(ITrsDbCommand cmd, VelvovoMetadatavalue param)
    {
      using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
      {
        try
        {
          // Added in the order Value, IsHidden, LastUpdated, MetadataValueKey to match the four ?
          // placeholders in Update's statement; reordering these lines would bind each value to
          // the wrong placeholder.
          cmd.Parameters.Add("Value", OleDbType.VarWChar, 4000, "Value").Value = param.Value;
          cmd.Parameters.Add("IsHidden", OleDbType.Integer, 0, "IsHidden").Value = param.IsHidden;
          cmd.Parameters.Add("LastUpdated", OleDbType.Date, 0, "LastUpdated").Value = param.LastUpdated;
          cmd.Parameters.Add("MetadataValueKey", OleDbType.BigInt, 0, "MetadataValueKey").Value = param.MetadataValueKey;
          // Returns the rows affected, so a key that matches no row gives 0 rather than an error.
          return cmd.ExecuteNonQuery();
        }
        catch (Exception ex)
        {
          if (Log.IsErrorEnabled)
            Log.Error("UpdateDelegate threw exception: ", ex);
          throw;
        }
      }
    }

    /// <summary>
    /// Binds the single ? used by both name queries, turning a null name into an empty string, and
    /// names the result table tbMetadataValues for either caller.
    /// </summary>
    protected DataTable QueryByNameDelegate(ITrsDbCommand cmd, string metadataName)
    {
      cmd.Parameters.Add("Name", OleDbType.VarWChar, 200, "Name").Value = metadataName ?? "";
      return QueryTableDelegate(cmd, "tbMetadataValues");
    }
    #endregion

    #region Interface Implementation
    public Nullable<long> AddNew(VelvovoMetadatavalue param)
    {
      if (Log.IsDebugEnabled)
        Log.Debug("Inside AddNew");
      using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
      {
        try
        {
          // The delegate's long? result, the key read from the output parameter, is returned
          // unchanged.
          return TrsGenericConnectCommand1Param<Nullable<long>, VelvovoMetadatavalue>("AddNew", CommandType.StoredProcedure, "spVELVOVOMetadataValueInsert", AddNewDelegate, param);
        }
        catch (Exception ex)
        {
          if (Log.IsErrorEnabled)
            Log.Error("AddNew threw exception: ", ex);
          CustomErrorDetail cerr = new CustomErrorDetail("AddNew threw exception", ex.Message);
          throw new Exception(cerr.ErrorString);
        }
      }
    }

    public Nullable<long> Delete(long param)
    {
      if (Log.IsDebugEnabled)
        Log.Debug("Inside Delete");
      using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
      {
        try
        {
          string sql = "delete from VELVOVO_MetadataValue where MetadataValueKey = ?";
          // The int row count from DeleteDelegate converts implicitly to long?, so deleting a
          // missing key returns 0 rather than throwing.
          return TrsGenericConnectCommand1Param<int, long>("Delete", CommandType.Text, sql, DeleteDelegate, param);
        }
        catch (Exception ex)
        {
          if (Log.IsErrorEnabled)
            Log.Error("Delete threw exception: ", ex);
          CustomErrorDetail cerr = new CustomErrorDetail("Delete threw exception", ex.Message);
          throw new Exception(cerr.ErrorString);
        }
      }
    }

    public VelvovoMetadatavalue Find(long param)
    {
      if (Log.IsDebugEnabled)
        Log.Debug("Inside Find");

      using (LogTimerFactory.DatabaseRunTimer(Log, "Find"))
      {
        try
        {
          string sql = "select * from VELVOVO_MetadataValue where metadatavaluekey = ?";
          return TrsGenericConnectCommand1Param<VelvovoMetadatavalue, long>("Find", CommandType.Text, sql, FindDelegate, param);
        }
        catch (Exception ex)
        {
          if (Log.IsErrorEnabled)
            Log.Error("Find threw exception: ", ex);
          CustomErrorDetail cerr = new CustomErrorDetail("Find threw exception", ex.Message);
          throw new Exception(cerr.ErrorString);
        }
      }
    }

    public Nullable<long> Update(VelvovoMetadatavalue param)
    {
      if (Log.IsDebugEnabled)
        Log.Debug("Inside Update");

      using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
      {
        try
        {
          string sql = "update VELVOVO_MetadataValue set Value = ?, IsHidden = ?, LastUpdated = ? where MetadataValueKey = ?";
          return TrsGenericConnectCommand1Param<int, VelvovoMetadatavalue>("Update", CommandType.Text, sql, UpdateDelegate, param);
        }
        catch (Exception ex)
        {
          if (Log.IsErrorEnabled)
            Log.Error("Update threw exception: ", ex);
          CustomErrorDetail cerr = new CustomErrorDetail("Update threw exception", ex.Message);
          throw new Exception(cerr.ErrorString);
        }
      }
    }
    
    /// <summary>
    /// Returns any records from the metadatavalue table, where the metadataname table's name
    /// matches the specified metadataName variable.
    /// </summary>
    public DataSet SelectByMetadataName(string metadataName)
    {
      if (Log.IsDebugEnabled)
        Log.Debug("Inside SelectByMetadataName");

      using (LogTimerFactory.DatabaseRunTimer(Log, "SelectByMetadataName"))
      {
        try
        {
          DataSet ds = new DataSet("dsMetadataValues");
          // select * over the join returns the columns of both tables, so each value row also
          // carries its name row's Name, ExplorerUse and SystemUse, and both tables contribute a
          // MetadataNameKey column.
          string sql = "select * from VELVOVO_MetadataValue mValue join VELVOVO_MetadataName mName on mName.MetadataNameKey = mValue.MetadataNameKey " + 
            "where mName.Name = ?";
          DataTable myTable = TrsGenericConnectCommand1Param<DataTable, string>("SelectByMetadataName", CommandType.Text, sql, QueryByNameDelegate, metadataName);
          ds.Tables.Add(myTable);
          return ds;
        }
        catch (Exception ex)
        {
          if (Log.IsErrorEnabled)
            Log.Error("SelectByMetadataName threw exception: ", ex);
          CustomErrorDetail cerr = new CustomErrorDetail("SelectByMetadataName threw exception", ex.Message);
          throw new Exception(cerr.ErrorString);
        }
      }
    }
    
    /// <summary>
    /// Returns the visible records from the metadatavalue table, where the metadataname table's name
    /// matches the specified name, ordered by value.
    /// </summary>
    public override DataSet Query1DataSet(Object param)
    {
      if (Log.IsDebugEnabled)
        Log.Debug("Inside Query1DataSet");

      using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
      {
        try
        {
          DataSet ds = new DataSet("dsMetadataValues");
          // Only mValue.* is selected here, so rows have the value table's columns alone. IsHidden
          // = 0 drops hidden values, and ordering by Value sorts them as the database compares
          // text.
          string sql = "select mValue.* from VELVOVO_MetadataValue mValue join VELVOVO_MetadataName mName on mName.MetadataNameKey = mValue.MetadataNameKey " +
            "where mName.Name = ? and mValue.IsHidden = 0 order by mValue.Value";

          // Convert.ToString turns a null param into an empty string before QueryByNameDelegate
          // sees it.
          DataTable myTable = TrsGenericConnectCommand1Param<DataTable, string>("Query1DataSet", CommandType.Text, sql, QueryByNameDelegate, Convert.ToString(param));
          ds.Tables.Add(myTable);
          return ds;
        }
        catch (Exception ex)
        {
          if (Log.IsErrorEnabled)
            Log.Error("Query1DataSet threw exception: ", ex);
          CustomErrorDetail cerr = new CustomErrorDetail("Query1DataSet threw exception", ex.Message);
          throw new Exception(cerr.ErrorString);
        }
      }
    }

    public DataSet GetAllProductNames()
    {
      if (Log.IsDebugEnabled)
        Log.Debug("Inside GetAllProductNames");

      using (LogTimerFactory.DatabaseRunTimer(Log, "GetAllProductNames"))
      {
        try
        {
          DataSet ds = new DataSet();
          // Reads ectd_metadata rather than the VELVOVO tables and filters on the literal name
          // 'Product'. Distinct leaves one row per value. Unlike GetAllDrugProductNames, a null
          // value is not filtered out here.
          string sql = "select distinct metadatavalue from ectd_metadata where metadataname  = 'Product'";

          // QueryTableDelegate receives "ectd_metadata" as the table name; the DataSet itself
          // keeps its default name.
          DataTable myTable = TrsGenericConnectCommand1Param<DataTable, string>("GetAllProductNames", CommandType.Text, sql, QueryTableDelegate, "ectd_metadata");
          ds.Tables.Add(myTable);
          return ds;
        }
        catch (Exception ex)
        {
          if (Log.IsErrorEnabled)
            Log.Error("GetAllProductNames threw exception: ", ex);
          CustomErrorDetail cerr = new CustomErrorDetail("GetAllProductNames threw exception", ex.Message);
          throw new Exception(cerr.ErrorString);
        }
      }
    }

    public DataSet GetAllDrugProductNames()
    {
      if (Log.IsDebugEnabled)
        Log.Debug("Inside GetAllDrugProductNames");

      using (LogTimerFactory.DatabaseRunTimer(Log, "GetAllDrugProductNames"))
      {
        try
        {
          DataSet ds = new DataSet();
          // Links the two tables through the where clause, keeps only rows named exactly 'Drug
          // Product', drops null values, and distinct leaves one row per value text.
          string sql = "select distinct a.value from velvovo_metadatavalue a, velvovo_metadataname b where a.metadatanamekey = b.metadatanamekey and b.name = 'Drug Product' and a.value is not null";

          // The result table is named ectd_metadata, as in GetAllProductNames, although its rows
          // come from the VELVOVO tables.
          DataTable myTable = TrsGenericConnectCommand1Param<DataTable, string>("GetAllDrugProductNames", CommandType.Text, sql, QueryTableDelegate, "ectd_metadata");
          ds.Tables.Add(myTable);
          return ds;
        }
        catch (Exception ex)
        {
          if (Log.IsErrorEnabled)
            Log.Error("GetAllDrugProductNames threw exception: ", ex);
          CustomErrorDetail cerr = new CustomErrorDetail("GetAllDrugProductNames threw exception", ex.Message);
          throw new Exception(cerr.ErrorString);
        }
      }
    }
    #endregion
  }
}

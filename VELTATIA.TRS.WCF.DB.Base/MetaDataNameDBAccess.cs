/*
 * Reads and adds rows of the velvovo_metadataname table through OleDb commands. Each public method
 * builds its SQL text and hands it, with a delegate, to the TrsGenericConnectCommand helpers of
 * the DBAccess base; the delegate binds parameters and runs the command it receives. Delegates log
 * a failure and rethrow it. The public methods log it again and throw a new Exception whose
 * message is a CustomErrorDetail string built from the original message. Delete and Update always
 * throw, and lookups by key and by name share FindDelegate, which maps at most one row to a
 * VelvovoMetadataname.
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
using System.Text.RegularExpressions;

namespace VELTATIA.TRS.WCF.DB.Base
{
  /// <summary>
  /// Utilizes complex objects to access and modify the indexing database.
  /// </summary>
  public class MetaDataNameDBAccess : DBAccess, IMetaDataNameDBAccess
  {
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    #region Properties
    public override string Name
    {
      get { return "METADATANAME"; }
    }
    #endregion Properties

    #region Generic Delegates
    /// <summary>
    /// Binds the three values in the order of the ? placeholders in AddNew's insert, since OleDb
    /// matches text-command parameters by position and the names given here do not decide the
    /// match. The result is the count of rows affected by ExecuteNonQuery, widened to long?, not
    /// the new MetadataNameKey.
    /// </summary>
    protected Nullable<long> AddNewDelegate(ITrsDbCommand cmd, VelvovoMetadataname param)
    {
      using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
      {
        try
        {
          cmd.Parameters.Add("Name", OleDbType.VarWChar, 200, "Name").Value = param.Name;
          cmd.Parameters.Add("ExplorerUse", OleDbType.Integer, 0, "ExplorerUse").Value = param.ExplorerUse;
          cmd.Parameters.Add("SystemUse", OleDbType.Integer, 0, "SystemUse").Value = param.SystemUse;
          return cmd.ExecuteNonQuery();
        }
        catch (Exception ex)
        {
          if (Log.IsErrorEnabled)
            Log.Error("AddNewDelegate threw exception: ", ex);
          throw;
        }
      }
    }

    /// <summary>
    /// Maps only the first row, because the loop breaks after one record, and returns null when the
    /// reader has no rows. A DBNull Name becomes an empty string. A DBNull in MetadataNameKey,
    /// ExplorerUse or SystemUse turns into an empty string through ToString and makes Parse throw a
    /// FormatException, which is logged and rethrown.
    /// </summary>
    protected VelvovoMetadataname FindDelegate(ITrsDbCommand cmd)
    {
      using (LogTimerFactory.DatabaseRunTimer(Log, "FindDelegate"))
      {
        try
        {
          VelvovoMetadataname retVal = null;
          using (IDataReader i = cmd.ExecuteReader())
          {
            while (i.Read())
            {
              VelvovoMetadataname newRecord = new VelvovoMetadataname
              {
                MetadataNameKey = long.Parse((i["MetadataNameKey"].ToString())),
                Name = (i["Name"] == System.DBNull.Value) ? "" : i["Name"].ToString(),
                ExplorerUse = int.Parse(i["ExplorerUse"].ToString()),
                SystemUse = int.Parse(i["SystemUse"].ToString())
              };
              retVal = newRecord;
              break;
            }
          }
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

    /// <summary>
    /// Binds the single ? of the name query, sending a null name as an empty string, so it looks
    /// for a row whose Name is empty. It adds no timer or logging of its own and relies on
    /// FindDelegate for both.
    /// </summary>
    protected VelvovoMetadataname FindByNameDelegate(ITrsDbCommand cmd, string param)
    {
      cmd.Parameters.Add("Name", OleDbType.VarWChar, 200, "Name").Value = param ?? "";
      return FindDelegate(cmd);
    }

    protected Int32 CountAllDelegate(ITrsDbCommand cmd)
    {
      using (LogTimerFactory.DatabaseRunTimer(Log, "CountAllDelegate"))
      {
        try
        {
          // The scalar is converted through its text form, so whatever numeric type the provider
          // returns for count(*) is parsed; a count above Int32.MaxValue would make Parse throw an
          // OverflowException.
          return Int32.Parse(cmd.ExecuteScalar().ToString());
        }
        catch (Exception ex)
        {
          if (Log.IsErrorEnabled)
            Log.Error("CountAllDelegate threw exception: ", ex);
          throw;
        }
      }
    }

    
    #endregion

    #region Interface Implementation
    public Nullable<long> AddNew(VelvovoMetadataname param)
    {
      if (Log.IsDebugEnabled)
        Log.Debug("Inside AddNew");
      using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
      {
        try
        {
          string sql = "insert into velvovo_metadataname ( Name,  ExplorerUse,  SystemUse) values(?, ?, ?)";
          return TrsGenericConnectCommand1Param<Nullable<long>, VelvovoMetadataname>("AddNew", CommandType.Text, sql, AddNewDelegate, param);
        }
        catch (Exception ex)
        {
          if (Log.IsErrorEnabled)
            Log.Error("AddNew threw exception: ", ex);
          // Only ex.Message survives in the rethrown Exception; the original type and stack trace
          // are kept only in the log entry above.
          CustomErrorDetail cerr = new CustomErrorDetail("AddNew threw exception", ex.Message);
          throw new Exception(cerr.ErrorString);
        }
      }
    }

    public Nullable<long> Delete(long param)
    {
      // Always fails whatever key is passed: it logs at error level and throws, so no row is
      // deleted through this class.
      if (Log.IsErrorEnabled)
        Log.Error(string.Format("Delete is not implemented at the dbaccess object."));
      CustomErrorDetail cerr = new CustomErrorDetail("Delete is not implemented at the dbaccess object.", "");
      throw new Exception(cerr.ErrorString);
    }
    
    public VelvovoMetadataname Find(long param)
    {
      if (Log.IsDebugEnabled)
        Log.Debug("Inside Find");

      using (LogTimerFactory.DatabaseRunTimer(Log, "Find"))
      {
        try
        {
          // The long key is formatted straight into the SQL text instead of being bound, so key 7
          // yields "Where MetadataNameKey = 7" and FindDelegate, which binds nothing, can run it
          // as is.
          string sql = $@"Select * From Velvovo_MetadataName Where MetadataNameKey = {param}";
          return TrsGenericConnectCommand<VelvovoMetadataname>("Find", CommandType.Text, sql, FindDelegate);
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

    public Nullable<long> Update(VelvovoMetadataname param)
    {
      if (Log.IsErrorEnabled)
        Log.Error(string.Format("Update is not implemented at the dbaccess object."));

      CustomErrorDetail cerr = new CustomErrorDetail("Update is not implemented at the dbaccess object.", "");
      throw new Exception(cerr.ErrorString);
    }
   
    public Int32 CountAll()
    {
      if (Log.IsDebugEnabled)
        Log.Debug("Inside CountAll");

      using (LogTimerFactory.DatabaseRunTimer(Log, "CountAll"))
      {
        try
        {
          string sql = $@"select count(*) from velvovo_metadataname";
          return TrsGenericConnectCommand<Int32>("CountAll", CommandType.Text, sql, CountAllDelegate);
        }
        catch (Exception ex)
        {
          if (Log.IsErrorEnabled)
            Log.Error("CountAll threw exception: ", ex);
          CustomErrorDetail cerr = new CustomErrorDetail("CountAll threw exception", ex.Message);
          throw new Exception(cerr.ErrorString);
        }
      }
    }
    
    public DataSet RetrieveAll()
    {
      if (Log.IsDebugEnabled)
        Log.Debug("Inside RetrieveAll");

      using (LogTimerFactory.DatabaseRunTimer(Log, "RetrieveAll"))
      {
        try
        {
          DataSet ds = new DataSet("dsMetadataName");
          string sql = "select * from Velvovo_MetadataName";
          // QueryTableDelegate comes from the base class and receives "tbMetadataName" as its
          // argument; the table it returns is put into a DataSet named dsMetadataName.
          DataTable myTable = TrsGenericConnectCommand1Param<DataTable, string>("RetrieveAll", CommandType.Text, sql, QueryTableDelegate, "tbMetadataName");
          ds.Tables.Add(myTable);
          return ds;
        }
        catch (Exception ex)
        {
          if (Log.IsErrorEnabled)
            Log.Error("RetrieveAll threw exception: ", ex);
          CustomErrorDetail cerr = new CustomErrorDetail("RetrieveAll threw exception", ex.Message);
          throw new Exception(cerr.ErrorString);
        }
      }
    }
    
    public VelvovoMetadataname GetMetadatasbyName(string metadataName)
    {
      if (Log.IsDebugEnabled)
        Log.Debug("Inside GetMetadatasbyName");

      using (LogTimerFactory.DatabaseRunTimer(Log, "GetMetadatasbyName"))
      {
        try
        {
          string sql = "select * from Velvovo_MetadataName where Name = ?";
          return TrsGenericConnectCommand1Param<VelvovoMetadataname, string>("GetMetadatasbyName", CommandType.Text, sql, FindByNameDelegate, metadataName);
        }
        catch (Exception ex)
        {
          if (Log.IsErrorEnabled)
            Log.Error("GetMetadatasbyName threw exception: ", ex);
          CustomErrorDetail cerr = new CustomErrorDetail("GetMetadatasbyName threw exception", ex.Message);
          throw new Exception(cerr.ErrorString);
        }
      }
    }

    public override DataSet Query1DataSet(Object param)
    {
      if (Log.IsDebugEnabled)
        Log.Debug("Inside Query1DataSet");

      using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
      {
        try
        {
          DataSet ds = new DataSet("dsMetadataName");
          // This is one and only place where we modify the sql based on the assumption that
          // the provided filter is indeed an Id for one of the metadata fields.
          string column = Convert.ToString(param);
          // A column name cannot be bound as a ? parameter, so it is checked instead: one letter
          // or underscore, then only letters, digits or underscores. "ExplorerUse" passes and
          // yields "where ExplorerUse = 1", while "Name = 1 or 1" fails on its spaces. A null
          // param becomes an empty string and fails too, and the ArgumentException is caught below
          // and rewrapped like any other error.
          if (!Regex.IsMatch(column, @"^[A-Za-z_][A-Za-z0-9_]*$"))
            throw new ArgumentException("Invalid metadata field filter.");
          // A name that passes the check but is not a column of the table reaches the database and
          // fails there.
          string sql = $@"select * from velvovo_metadataname where {column} = 1";
          DataTable myTable = TrsGenericConnectCommand1Param<DataTable, string>("Query1DataSet", CommandType.Text, sql, QueryTableDelegate, "tbMetadataName");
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

    #endregion
  }
}

using System;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using System.Dynamic;

using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;


using VELTATIA.TRS.Common.Logging.Timer;

namespace VELTATIA.TRS.WCF.DB.Base
{
    public class RegistryValueDBAccess : DBAccess, IRegistryValueDBAccess
    {
        public override String Name { get { return "REGISTRYVALUE"; } }

        protected long? AddNewDelegate(ITrsDbCommand cmd, VelvovoRegistryValue param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    DbProvider provider = GetDbProvider();
                    if (provider == DbProvider.OleDB)
                    {
                        // The ID is returned as the first parameter
                        OleDbParameter p = new OleDbParameter
                        {
                            Value = param.RegistryValueKey,
                            Direction = ParameterDirection.Output,
                            DbType = DbType.Int64,
                            SourceColumn = "RegistryValueKey"
                        };

                        cmd.Parameters.Add(p);
                        cmd.Parameters.Add("RegistryKey", OleDbType.BigInt, 0, "RegistryKey").Value = param.RegistryKey;
                        cmd.Parameters.Add("Name", OleDbType.VarWChar, 256, "Name").Value = param.Name;
                        cmd.Parameters.Add("TypeCode", OleDbType.BigInt, 0, "TypeCode").Value = param.TypeCode;
                        cmd.Parameters.Add("Value", OleDbType.VarWChar, -1, "Value").Value = param.Value;

                        cmd.ExecuteScalar();

                        return (p.Value != null) ? long.Parse(p.Value.ToString()) : null;
                    }

                    if (provider == DbProvider.ODBC)
                    {
                        IDbDataParameter p = cmd.Parameters.Add("RegistryValueKey", OleDbType.BigInt, 0, "RegistryValueKey");
                        p.Direction = ParameterDirection.Output;

                        cmd.Parameters.Add("RegistryKey", OleDbType.BigInt, 0, "RegistryKey").Value = param.RegistryKey;
                        cmd.Parameters.Add("Name", OleDbType.VarWChar, 256, "Name").Value = param.Name;
                        cmd.Parameters.Add("TypeCode", OleDbType.BigInt, 0, "TypeCode").Value = param.TypeCode;
                        cmd.Parameters.Add("Value", OleDbType.VarWChar, -1, "Value").Value = param.Value;

                        cmd.ExecuteNonQuery();

                        return (p.Value != null) ? long.Parse(p.Value.ToString()) : null;
                    }

                    cmd.Parameters.Add("RegistryValueKey", OleDbType.BigInt, 0, "RegistryValueKey").Value = param.RegistryValueKey;
                    cmd.Parameters.Add("RegistryKey", OleDbType.BigInt, 0, "RegistryKey").Value = param.RegistryKey;
                    cmd.Parameters.Add("Name", OleDbType.VarWChar, 256, "Name").Value = param.Name;
                    cmd.Parameters.Add("TypeCode", OleDbType.BigInt, 0, "TypeCode").Value = param.TypeCode;
                    cmd.Parameters.Add("Value", OleDbType.VarWChar, -1, "Value").Value = param.Value;

                    Object id = cmd.ExecuteScalar();

                    return (id != null) ? long.Parse(id.ToString()) : null;
                }
                catch (Exception err)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", err);
                    throw;
                }
            }
        }

        protected long? UpdateDelegate(ITrsDbCommand cmd, VelvovoRegistryValue param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    cmd.Parameters.Add("RegistryValueKey", OleDbType.BigInt, 0, "RegistryValueKey").Value = param.RegistryValueKey;
                    cmd.Parameters.Add("RegistryKey", OleDbType.BigInt, 0, "RegistryKey").Value = param.RegistryKey;
                    cmd.Parameters.Add("Name", OleDbType.VarWChar, 256, "Name").Value = param.Name;
                    cmd.Parameters.Add("TypeCode", OleDbType.BigInt, 0, "TypeCode").Value = param.TypeCode;
                    cmd.Parameters.Add("Value", OleDbType.VarWChar, -1, "Value").Value = param.Value;

                    return cmd.ExecuteNonQuery();
                }
                catch (Exception err)
                {
                    if (Log.IsErrorEnabled) Log.Error("UpdateDelegate threw exception: ", err);
                    throw;
                }
            }
        }

        protected long? DeleteDelegate(ITrsDbCommand cmd, long param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    DbProvider provider = GetDbProvider();
                    if (provider == DbProvider.OleDB || provider == DbProvider.ODBC)
                    {
                        cmd.Parameters.Add("RegistryValueKey", OleDbType.BigInt, 0, "RegistryValueKey").Value = param;

                        cmd.Parameters.Add("RegistryKey", OleDbType.BigInt, 0, "RegistryKey").Value = 0;
                        cmd.Parameters.Add("Name", OleDbType.VarWChar, 0, "Name").Value = String.Empty;
                        cmd.Parameters.Add("TypeCode", OleDbType.BigInt, 0, "TypeCode").Value = 0;
                        cmd.Parameters.Add("Value", OleDbType.VarWChar, 5000, "Value").Value = String.Empty;

                        return cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        cmd.Parameters.Add("RegistryValueKey", OleDbType.BigInt, 0, "RegistryValueKey").Value = param;

                        cmd.Parameters.Add("RegistryKey", OleDbType.BigInt, 0, "RegistryKey").Value = 0;
                        cmd.Parameters.Add("Name", OleDbType.BigInt, 0, "Name").Value = 0;
                        cmd.Parameters.Add("TypeCode", OleDbType.BigInt, 0, "TypeCode").Value = 0;
                        cmd.Parameters.Add("Value", OleDbType.VarWChar, 5000, "Value").Value = String.Empty;

                        return cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception err)
                {
                    if (Log.IsErrorEnabled) Log.Error("DeleteDelegate threw exception: ", err);
                    throw;
                }
            }
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public DataSet OpenRegistryValue()
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside OpenRegistryValue");

            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    DataSet ds = new DataSet();

                    DbProvider provider = GetDbProvider();
                    if (provider == DbProvider.OleDB || provider == DbProvider.ODBC)
                    {
                        String query =
                            "SELECT " +
                            "RegistryValueKey AS Id, " +
                            "RegistryKey As KeyId, " +
                            "Name, " +
                            "TypeCode, " +
                            "Value " +
                            "FROM " +
                            "VELVOVO_RegistryValue Value";

                        ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, String>("Query", CommandType.Text, query, QueryTableDelegate, "VelvovoRegistryValue"));
                    }
                    else
                    {
                        ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, String>("Query", CommandType.StoredProcedure, "OpenRegistryValue", QueryTableDelegate, "VelvovoRegistryValue"));
                    }

                    return ds;
                }
                catch (Exception err)
                {
                    if (Log.IsErrorEnabled) Log.Error("OpenRegistryValue threw exception", err);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("OpenRegistryValue threw exception", err.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        public long? AddNew(VelvovoRegistryValue param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");

            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    return TrsGenericConnectCommand1Param<long?, VelvovoRegistryValue>("AddNew", CommandType.StoredProcedure, "InsertRegistryValue", AddNewDelegate, param);
                }
                catch (Exception err)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", err);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("AddNew threw exception", err.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        public long? Delete(long param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Delete");

            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    return TrsGenericConnectCommand1Param<long?, long>("Delete", CommandType.StoredProcedure, "DeleteRegistryValue", DeleteDelegate, param);
                }
                catch (Exception err)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", err);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("Delete threw exception", err.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }

        public long? Update(VelvovoRegistryValue param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Update");

            using (LogTimerFactory.DatabaseRunTimer(Log, MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    return TrsGenericConnectCommand1Param<long?, VelvovoRegistryValue>("Update", CommandType.StoredProcedure, "UpdateRegistryValue", UpdateDelegate, param);
                }
                catch (Exception err)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", err);
                    CustomErrorDetail errorDetail = new CustomErrorDetail("Update threw exception", err.Message);
                    throw new Exception(errorDetail.ErrorString);
                }
            }
        }
    }
}

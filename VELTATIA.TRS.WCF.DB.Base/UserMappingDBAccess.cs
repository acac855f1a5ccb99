/*
 * Reads and writes rows of velvovo_usermapping, which tie a user key to a DMS, volume, mapped user
 * name and encrypted password. AddNew and Update pass a VelvovoUsermapping to the base class's
 * TrsGenericConnectCommand1Param along with a protected delegate. That delegate binds the OLE DB
 * parameters and executes the command. Delete and the three query methods instead build SQL text
 * and pass the base delegates ExecuteNoneQueryDelegate or QueryTableDelegate. Every method runs
 * inside a DatabaseRunTimer scope named after itself. The delegates log and rethrow unchanged, so
 * a failure inside one is logged there and then again by the public method that wraps it.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Data access for the velvovo_usermapping table. Each public method logs failures and rethrows a
    /// plain Exception built from the message text only, so callers never see the original
    /// exception type or stack trace.
    /// </summary>
    public class UserMappingDBAccess : DBAccess, IUserMappingDBAccess
    {
        /// <summary>
        /// One logger for the class, shared by every method and handed to each timer, so timings
        /// and errors are recorded under this type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name
        {
            get { return "USERMAPPING"; }
        }

        /// <summary>
        /// Insert helper for spVELVOVOUserMappingInsert. OLE DB binds parameters by position, not by
        /// name, so the order of the Add calls must match the procedure's parameter order, with the
        /// output key first.
        /// </summary>
        protected Int64? AddNewDelegate(ITrsDbCommand insertCommand, VelvovoUsermapping param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    // The output key is bound first. Its Value of 0 is only a placeholder: after
                    // execution the procedure's new key is read back from this same parameter.
                    IDataParameter pUsermappingkey = insertCommand.Parameters.Add("UserMappingKey", OleDbType.BigInt, 0, "UserMappingKey");
                    pUsermappingkey.Direction = ParameterDirection.Output;
                    pUsermappingkey.Value = 0;

                    insertCommand.Parameters.Add("UserKey", OleDbType.BigInt, 0, "UserKey").Value = param.UserKey;
                    insertCommand.Parameters.Add("Dms", OleDbType.VarWChar, 100, "Dms").Value = param.Dms;
                    insertCommand.Parameters.Add("Volume", OleDbType.VarWChar, 200, "Volume").Value = param.Volume;
                    insertCommand.Parameters.Add("MappedUserName", OleDbType.VarWChar, 100, "MappedUserName").Value = param.MappedUserName;
                    // The size comes from the password's own length rather than a fixed limit, so
                    // EncryptedPassword must be non-null. A 64-character value is bound with size
                    // 64.
                    insertCommand.Parameters.Add("EncryptedPassword", OleDbType.VarWChar, param.EncryptedPassword.Length, "EncryptedPassword").Value = param.EncryptedPassword;

                    insertCommand.ExecuteNonQuery();
                    // The key can only be read after ExecuteNonQuery has run. The output value is
                    // cast to Int64? and becomes AddNew's result.
                    return (Int64?)pUsermappingkey.Value;
                }
                catch (Exception ex)
                {
                    Log.Error("AddNewDelegate threw exception: ", ex);
                    // A bare throw keeps the original exception and stack for AddNew, which logs
                    // it again and replaces it with a message-only Exception.
                    throw;
                }
            }

        }

        public Int64? AddNew(VelvovoUsermapping param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    // AddNewDelegate matches the helper's type arguments <Int64?,
                    // VelvovoUsermapping>. The procedure name is run with
                    // CommandType.StoredProcedure, and the delegate's return value is the new key.
                    return TrsGenericConnectCommand1Param<Int64?, VelvovoUsermapping>("AddNew", CommandType.StoredProcedure, 
                        "spVELVOVOUserMappingInsert", 
                        AddNewDelegate, param);
                }
                catch (Exception ex)
                {
                    Log.Error("AddNew threw exception: ", ex);
                    CustomErrorDetail errDetail = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    throw new Exception(errDetail.ErrorString);
                }
            }

        }

        public Int64? Delete(Int64 param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    // param is a long, so formatting it into the text yields only digits. For 17
                    // the statement ends with usermappingkey = 17.
                    string query = string.Format("delete from velvovo_usermapping where usermappingkey = {0} ", param);
                    // The int from ExecuteNoneQueryDelegate widens implicitly to the Int64? return
                    // type.
                    return TrsGenericConnectCommand<int>("Delete", CommandType.Text, query, ExecuteNoneQueryDelegate);
                }
                catch (Exception ex)
                {
                    Log.Error("Delete threw exception: ", ex);
                    CustomErrorDetail errDetail = new CustomErrorDetail("Delete threw exception", ex.Message);
                    throw new Exception(errDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Binds the five positional values for the text command built in Update and returns the
        /// affected row count. The Add calls follow the order of the ? markers: the four SET
        /// columns first, then the key for the WHERE clause. Reordering them would bind values to
        /// the wrong columns.
        /// </summary>
        protected Int64 UpdateUsermappingDelegate(ITrsDbCommand updateCommand, VelvovoUsermapping param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateUsermappingDelegate"))
            {

                try
                {
                    updateCommand.Parameters.Add("Dms", OleDbType.VarWChar, 100, "Dms").Value = param.Dms;
                    updateCommand.Parameters.Add("Volume", OleDbType.VarWChar, 200, "Volume").Value = param.Volume;
                    updateCommand.Parameters.Add("MappedUserName", OleDbType.VarWChar, 100, "MappedUserName").Value = param.MappedUserName;
                    // As in AddNewDelegate, the parameter size is the password's length, so a null
                    // EncryptedPassword fails here before the command runs.
                    updateCommand.Parameters.Add("EncryptedPassword", OleDbType.VarWChar, param.EncryptedPassword.Length, "EncryptedPassword").Value = param.EncryptedPassword;
                    updateCommand.Parameters.Add("UserMappingKey", OleDbType.BigInt, 0, "UserMappingKey").Value = param.UserMappingKey;

                    // ExecuteNonQuery's int row count widens to Int64. A result of 0 means no row
                    // had that UserMappingKey.
                    return updateCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Log.Error("UpdateUsermappingDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        public Int64? Update(VelvovoUsermapping param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    string query = "update velvovo_usermapping set Dms = ?, volume = ?, MappedUserName = ?, EncryptedPassword = ? where usermappingkey = ?";
                    // The type arguments <Int64, VelvovoUsermapping> match
                    // UpdateUsermappingDelegate. Its Int64 result converts implicitly to the
                    // Int64? this method returns.
                    return TrsGenericConnectCommand1Param<Int64, VelvovoUsermapping>("Update", CommandType.Text, query, UpdateUsermappingDelegate, param);
                }
                catch (Exception ex)
                {
                    Log.Error("Update threw exception: ", ex);
                    CustomErrorDetail errDetail = new CustomErrorDetail("Update threw exception", ex.Message);
                    throw new Exception(errDetail.ErrorString);
                }
            }
        }


        public override DataSet Query1DataSet(Object param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    DataSet ds = new DataSet();
                    // The unboxing cast requires param to be a boxed long. A boxed int such as
                    // (object)5 throws InvalidCastException, which the catch turns into a plain
                    // Exception. With 5L the filter reads userkey = 5.
                    string query = string.Format("select * from velvovo_usermapping where userkey = {0} order by DMS, mappedusername ", (long)param);
                    // The string "velvovo_usermapping" is the delegate's argument. The DataTable
                    // that comes back becomes the only table in the new DataSet.
                    ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query1DataSet", CommandType.Text, query, QueryTableDelegate, "velvovo_usermapping"));
                    return ds;
                }
                catch (Exception ex)
                {
                    Log.Error("Query1DataSet threw exception: ", ex);
                    CustomErrorDetail errDetail = new CustomErrorDetail("Query1DataSet threw exception", ex.Message);
                    throw new Exception(errDetail.ErrorString);
                }
            }
        }
        public override DataSet Query2DataSet(Object param0, Object param1)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query2DataSet"))
            {
                try
                {
                    DataSet ds = new DataSet();
                    // param0 is the user key and param1 the DMS, the reverse of their order in the
                    // text. Single quotes in the DMS are doubled so the N'' literal stays closed:
                    // a'b becomes N'a''b'.
                    string query = string.Format("select * from velvovo_usermapping where dms = N'{0}' and userkey = {1} order by DMS, mappedusername", param1.ToString().Replace("'", "''"), (long)param0);

                    ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query2DataSet", CommandType.Text, query, QueryTableDelegate, "velvovo_usermapping"));
                    return ds;
                }
                catch (Exception ex)
                {
                    Log.Error("Query2DataSet threw exception: ", ex);
                    CustomErrorDetail errDetail = new CustomErrorDetail("Query2DataSet threw exception", ex.Message);
                    throw new Exception(errDetail.ErrorString);
                }
            }
        }
        public override DataSet Query3DataSet(Object param0, Object param1, Object param2)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query3DataSet"))
            {

                try
                {
                    DataSet ds = new DataSet();
                    // Applies the same quote doubling as Query2DataSet, here to both DMS and
                    // volume. Unlike the other two queries this one has no order by, so row order
                    // is left to the database.
                    string query = string.Format("select * from velvovo_usermapping where dms = N'{0}' and userkey = {1} and volume = N'{2}'", param1.ToString().Replace("'", "''"), (long)param0, param2.ToString().Replace("'", "''"));
                    ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query3DataSet", CommandType.Text, query, QueryTableDelegate, "velvovo_usermapping"));
                    return ds;
                }
                catch (Exception ex)
                {
                    Log.Error("Query3DataSet threw exception: ", ex);
                    CustomErrorDetail errDetail = new CustomErrorDetail("Query3DataSet threw exception", ex.Message);
                    throw new Exception(errDetail.ErrorString);
                }
            }
        }
    }
}

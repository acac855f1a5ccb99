using CM = VELTATIA.TRS.Common.Data.Interface;
using DO = VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using log4net;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Data.OleDb;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Data access for cached file checksums stored in VELVOVO_CACHEDCHECKSUM, one row keyed by
    /// ChecksumKey and tied to a DMS rendition key.
    /// </summary>
    public class CachedChecksumDBAccess : DBAccess, ICachedChecksumDBAccess
    {

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public override string Name => "CACHEDCHECKSUM";
        /// <summary>
        /// Returns null, not an empty list, when the reader has no rows; callers rely on ?. for
        /// that case. Numbers are parsed through ToString, so any numeric type the provider returns
        /// works; a decimal 42 becomes the long 42.
        /// </summary>
        IList<DO.VelvovoCachedchecksum> ReaderToList(IDataReader reader)
        {
            IList<DO.VelvovoCachedchecksum> usersList = null;

            while (reader.Read())
            {
                if (usersList == null)
                    usersList = new List<DO.VelvovoCachedchecksum>();
                // A null ChecksumKey fails to parse, because DBNull converts to an empty string.
                // Other null columns map as follows: DmsRenditionKey to 0, the times and Length to
                // null, and Checksum to an empty string.
                DO.VelvovoCachedchecksum rec = new DO.VelvovoCachedchecksum
                {
                    ChecksumKey = long.Parse(reader["ChecksumKey"].ToString()),
                    DmsRenditionKey = reader["DmsRenditionKey"] == DBNull.Value ? 0 : long.Parse(reader["DmsRenditionKey"].ToString()),
                    CreationTime = reader["CreationTime"] == DBNull.Value ? default(DateTime?) : (DateTime)reader["CreationTime"],
                    LastWriteTime = reader["LastWriteTime"] == DBNull.Value ? default(DateTime?) : (DateTime)reader["LastWriteTime"],
                    Length = reader["Length"] == DBNull.Value ? default(long?) : long.Parse(reader["Length"].ToString()),
                    Checksum = reader["Checksum"] == DBNull.Value ? string.Empty : reader["Checksum"].ToString()
                };
                usersList.Add(rec);
            }
            return usersList;
        }

        /// <summary>
        /// Parameter order is positional and must match spVELVOVOCachedChecksumInfoInsert: the output
        /// ChecksumKey, then DmsRenditionKey, CreationTime, LastWriteTime, Length and Checksum.
        /// </summary>
        protected Nullable<long> AddNewDelegate(ITrsDbCommand insertCommand, DO.VelvovoCachedchecksum param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNewDelegate");
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    IDbDataParameter returnParameter = insertCommand.Parameters.Add("ChecksumKey", OleDbType.BigInt, 0, "ChecksumKey");
                    returnParameter.Direction = ParameterDirection.Output;

                    insertCommand.Parameters.Add("DmsRenditionKey", OleDbType.BigInt, 0, "DmsRenditionKey").Value = param.DmsRenditionKey;
                    // On Oracle, both times must be non-null because .Value throws on an empty
                    // Nullable. SpecifyKind only clears the Kind flag and leaves the clock value
                    // unchanged.
                    if (GetDbProvider() == CM.Enums.DbProvider.Oracle)
                    {

                        insertCommand.Parameters.Add("CreationTime", OleDbType.Date, 0, "CreationTime").Value = DateTime.SpecifyKind(param.CreationTime.Value, DateTimeKind.Unspecified);
                        insertCommand.Parameters.Add("LastWriteTime", OleDbType.Date, 0, "LastWriteTime").Value = DateTime.SpecifyKind(param.LastWriteTime.Value, DateTimeKind.Unspecified);
                    }
                    else
                    {
                        // Other providers receive the nullable values as they are, including their
                        // original Kind.
                        insertCommand.Parameters.Add("CreationTime", OleDbType.Date, 0, "CreationTime").Value = param.CreationTime;
                        insertCommand.Parameters.Add("LastWriteTime", OleDbType.Date, 0, "LastWriteTime").Value = param.LastWriteTime;
                    }

                    insertCommand.Parameters.Add("Length", OleDbType.BigInt, 0, "Length").Value = param.Length;
                    // Checksums are sent as at most 100 characters, the same size Update uses.
                    insertCommand.Parameters.Add("Checksum", OleDbType.VarWChar, 100, "Checksum").Value = param.Checksum;
                    insertCommand.ExecuteNonQuery();
                    // The generated key is readable only after the procedure has executed.
                    return (long?)returnParameter.Value;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Here ChecksumKey is an input identifying the row, and it comes first in positional
        /// order. The times are passed with their Kind unchanged on every provider. Returns the
        /// affected-row count.
        /// </summary>
        protected Nullable<long> UpdateDelegate(ITrsDbCommand updateCommand, DO.VelvovoCachedchecksum param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside UpdateDelegate");
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
            {
                try
                {
                    updateCommand.Parameters.Add("ChecksumKey", OleDbType.BigInt, 0, "ChecksumKey").Value = param.ChecksumKey;
                    updateCommand.Parameters.Add("DmsRenditionKey", OleDbType.BigInt, 0, "DmsRenditionKey").Value = param.DmsRenditionKey;
                    updateCommand.Parameters.Add("CreationTime", OleDbType.Date, 0, "CreationTime").Value = param.CreationTime;
                    updateCommand.Parameters.Add("LastWriteTime", OleDbType.Date, 0, "LastWriteTime").Value = param.LastWriteTime;
                    updateCommand.Parameters.Add("Length", OleDbType.BigInt, 0, "Length").Value = param.Length;
                    updateCommand.Parameters.Add("Checksum", OleDbType.VarWChar, 100, "Checksum").Value = param.Checksum;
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
        /// Yields null when the query returns no rows (see ReaderToList).
        /// </summary>
        protected IList<DO.VelvovoCachedchecksum> FindDelegate(ITrsDbCommand cmd)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "FindDelegate"))
            {
                try
                {
                    return ReaderToList(cmd.ExecuteReader());
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FindDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        protected IList<DO.VelvovoCachedchecksum> FindByRenditionKeyDelegate(ITrsDbCommand cmd, long dmsRenditionKey)
        {
            // Binds the single ? in the select by position.
            cmd.Parameters.Add("DmsRenditionKey", OleDbType.BigInt, 0, "DmsRenditionKey").Value = dmsRenditionKey;
            return FindDelegate(cmd);
        }

        protected int DeleteByKeyDelegate(ITrsDbCommand cmd, long checksumKey)
        {
            // The lower-case name has no effect, because ? placeholders bind by position.
            cmd.Parameters.Add("checksumkey", OleDbType.BigInt, 0, "checksumkey").Value = checksumKey;
            return ExecuteNoneQueryDelegate(cmd);
        }

        /// <summary>
        /// Returns the ChecksumKey generated by the insert procedure.
        /// </summary>
        public Nullable<long> AddNew(DO.VelvovoCachedchecksum param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    return TrsGenericConnectCommand1Param<Nullable<long>, DO.VelvovoCachedchecksum>(
                            "AddNew",
                            CommandType.StoredProcedure,
                            "spVELVOVOCachedChecksumInfoInsert",
                            AddNewDelegate,
                            param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    CustomErrorDetail errDetail = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    throw new System.Exception(errDetail.ErrorString);
                }
            }
        }

        public DO.VelvovoCachedchecksum Find(long param)
        {
            throw new NotImplementedException();
        }

        public Nullable<long> Update(DO.VelvovoCachedchecksum param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Update");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    return TrsGenericConnectCommand1Param<Nullable<long>, DO.VelvovoCachedchecksum>(
                            "Update",
                            CommandType.StoredProcedure,
                            "spVELVOVOCachedChecksumInfoUpdate",
                            UpdateDelegate,
                            param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", ex);
                    CustomErrorDetail errDetail = new CustomErrorDetail("Update threw exception", ex.Message);
                    throw new System.Exception(errDetail.ErrorString);
                }
            }
        }

        public Nullable<long> Delete(long param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Delete");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    string statement = "delete from velvovo_cachedchecksum where checksumkey = ?";
                    // The int result is widened to the nullable long that the interface expects.
                    return TrsGenericConnectCommand1Param<int, long>(
                            "Delete",
                            CommandType.Text,
                            statement,
                            DeleteByKeyDelegate,
                            param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", ex);
                    CustomErrorDetail errDetail = new CustomErrorDetail("Delete threw exception", ex.Message);
                    throw new System.Exception(errDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns the first checksum row for the rendition, or null when there is none. The query
        /// has no ORDER BY, so when several rows share a rendition key, which one is returned is
        /// not defined.
        /// </summary>
        public DO.VelvovoCachedchecksum GetCachedChecksumByRenditionKey(long dmsRenditionKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetCachedChecksumByRenditionKey"))
            {
                try
                {
                    if (Log.IsErrorEnabled) Log.Error("inside GetCachedChecksumByRenditionKey");
                    string statement = "select * from velvovo_cachedchecksum where DmsRenditionKey = ?";

                    return TrsGenericConnectCommand1Param<IList<DO.VelvovoCachedchecksum>, long>(
                            "Query",
                            CommandType.Text,
                            statement,
                            FindByRenditionKeyDelegate,
                            dmsRenditionKey)?.FirstOrDefault();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetCachedChecksumByRenditionKey threw exception", ex);
                    CustomErrorDetail errDetail = new CustomErrorDetail("GetCachedChecksumByRenditionKey threw exception", ex.Message);
                    throw new System.Exception(errDetail.ErrorString);
                }
            }
        }
    }
}

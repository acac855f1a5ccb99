using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;
using System.Data;
using System.Data.OleDb;
using VELTATIA.TRS.WCF.DB.Interface;
using Npgsql;
using System.Reflection;
using log4net;
using VELTATIA.TRS.Common.Logging.Timer;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Data access for ipub_volume. Inserts, updates and deletes go through stored procedures, and
    /// reads use plain SQL text. Each public method times and logs the call and reports failures as
    /// an Exception that carries the CustomErrorDetail text.
    /// </summary>
    public class VolumeDBAccess : DBAccess, IVolumeDBAccess
    {
        #region MEMBERS

        /// <summary>
        /// The logger is named after this class, so log4net configuration can filter volume data
        /// access on its own.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name
        {
            get
            {
                return "VOLUME";
            }
        }

        #endregion

        #region ADDNEW METHODS

        protected long? AddNewDelegate(ITrsDbCommand insertCommand, IpubVolume param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    // With OleDb types the parameters are bound by position, so these Add calls
                    // must stay in the order the procedure declares its parameters. The output key
                    // comes first.
                    IDbDataParameter key = insertCommand.Parameters.Add("VolumeKey", OleDbType.BigInt, 0, "VolumeKey");
                    key.Direction = ParameterDirection.Output;
                    // https://docs.microsoft.com/en-gb/sql/connect/oledb/features/command-text#parameters-and-markers
                    // All parameters must be initialized before execution. Initialized parameters of type RowSet, Binary, or String can be initialized to empty or null.
                    key.Value = 0;
                    insertCommand.Parameters.Add("VolumeName", OleDbType.VarWChar, 1000, "VolumeName").Value = param.VolumeName;
                    insertCommand.Parameters.Add("PublicationKey", OleDbType.BigInt, 0, "PublicationKey").Value = param.PublicationKey;
                    insertCommand.Parameters.Add("IsLocked", OleDbType.BigInt, 0, "IsLocked").Value = param.IsLocked;

                    AssignValue(insertCommand.Parameters.Add("CoverPageKey", OleDbType.BigInt, 0, "CoverPageKey"), param.CoverPageKey, DBNull.Value);
                    AssignValue(insertCommand.Parameters.Add("MasterPageKey", OleDbType.BigInt, 0, "MasterPageKey"), param.MasterPageKey, DBNull.Value);
                    insertCommand.Parameters.Add("MasterPageType", OleDbType.Integer, 0, "MasterPageType").Value = param.MasterPageType;
                    AssignValue(insertCommand.Parameters.Add("OutputObjectKey", OleDbType.BigInt, 0, "OutputObjectKey"), param.OutputObjectKey, DBNull.Value);
                    AssignValue(insertCommand.Parameters.Add("OutputLocation", OleDbType.VarWChar, 1500, "OutputLocation"), param.OutputLocation, DBNull.Value);
                    insertCommand.Parameters.Add("SortOrder", OleDbType.Double, 0, "SortOrder").Value = param.SortOrder;
                    AssignValue(insertCommand.Parameters.Add("PrinterOutputFileKey", OleDbType.BigInt, 0, "PrinterOutputFileKey"), param.Printeroutputfilekey, DBNull.Value);
                    AssignValue(insertCommand.Parameters.Add("OutputPDFVersion", OleDbType.VarWChar, 100, "OutputPDFVersion"),param.Outputpdfversion, DBNull.Value);
                    insertCommand.ExecuteNonQuery();
                    // The procedure's output value replaces the 0 set above, and that value is
                    // returned as the new volume's key.
                    return (long?)key.Value;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", ex);
                    // A bare throw keeps the stack trace for the outer handler. That handler logs
                    // the failure a second time and then replaces the exception.
                    throw;
                }
            }
        }

        public long? AddNew(IpubVolume param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    return TrsGenericConnectCommand1Param<long?, IpubVolume>("AddNew", CommandType.StoredProcedure, "spIPUBVolumeInsert", AddNewDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    CustomErrorDetail CEDdata = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    throw new Exception(CEDdata.ErrorString);
                }
            }
        }

        #endregion

        #region DELETE METHODS

        protected long? DeleteDelegate(ITrsDbCommand deleteCommand, long param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteDelegate"))
            {
                try
                {
                    deleteCommand.Parameters.Add("VolumeKey", OleDbType.BigInt, 0, "VolumeKey").Value = param;
                    // Returns the row count reported by ExecuteNonQuery, widened to long?.
                    return deleteCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("DeleteDelegate threw exception: ", ex);
                    throw;
                }
            }
        }


        public long? Delete(long param)
        {
            // The timer's using block encloses the try, so a failed call is timed as well. The
            // delegate's own timer runs inside this one.
            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    var retval = TrsGenericConnectCommand1Param<long?, long>("Delete", CommandType.StoredProcedure, "spIPUBVolumeDelete", DeleteDelegate, param);
                    return retval;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", ex);
                    CustomErrorDetail CEDdata = new CustomErrorDetail("Delete threw exception", ex.Message);
                    throw new Exception(CEDdata.ErrorString);
                }
            }
        }
        #endregion

        #region FIND METHODS

        /// <summary>
        /// Returns null rather than an empty list when the reader has no rows, so callers must
        /// check for null. A row that the reader cannot convert throws, and the list built so far
        /// is discarded.
        /// </summary>
        public IList<IpubVolume> ReaderToList(IDataReader reader)
        {
            IList<IpubVolume> retval = null;

            while (reader.Read())
            {
                if (retval == null)
                    retval = new List<IpubVolume>();

                // Numeric columns go through ToString and Parse, so any numeric type the provider
                // returns is accepted. A NULL in VolumeKey, PublicationKey, IsLocked,
                // MasterPageType or SortOrder makes Parse throw. OutputLocation and
                // OutputPDFVersion come back as an empty string when the column is NULL.
                IpubVolume VolumeObj = new IpubVolume()
                {
                    VolumeKey = long.Parse(reader["VolumeKey"].ToString()),
                    VolumeName = (string)reader["VolumeName"],
                    PublicationKey = long.Parse(reader["PublicationKey"].ToString()),
                    IsLocked = int.Parse(reader["IsLocked"].ToString()),
                    CoverPageKey = reader["CoverPageKey"] == DBNull.Value ? (long?)null : long.Parse(reader["CoverPageKey"].ToString()),
                    MasterPageKey = reader["MasterPageKey"] == DBNull.Value ? (long?)null : long.Parse(reader["MasterPageKey"].ToString()),
                    MasterPageType = int.Parse(reader["MasterPageType"].ToString()),
                    OutputObjectKey = reader["OutputObjectKey"] == DBNull.Value ? (long?)null : long.Parse(reader["OutputObjectKey"].ToString()),
                    OutputLocation = reader["OutputLocation"] == DBNull.Value ? string.Empty : (string)reader["OutputLocation"],
                    SortOrder = double.Parse(reader["SortOrder"].ToString()),
                    Printeroutputfilekey = reader["PrinterOutputFileKey"] == DBNull.Value ? (long?)null : long.Parse(reader["PrinterOutputFileKey"].ToString()),
                    Outputpdfversion = reader["OutputPDFVersion"] == DBNull.Value ? string.Empty : (string)reader["OutputPDFVersion"]
                };

                retval.Add(VolumeObj);
            }

            return retval;
        }

        protected IList<IpubVolume> FindDelegate(ITrsDbCommand cmd)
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

        /// <summary>
        /// Returns null when no row matches, including when the volume is marked deleted.
        /// </summary>
        public IpubVolume Find(long param)
        {
            // The isdeleted = 0 filter hides soft-deleted volumes from Find, GetLockStatus and
            // GetVolumes alike.
            string qry = string.Format("select * from ipub_volume where VOLUMEKEY = {0} and isdeleted = 0", param);
            using (LogTimerFactory.DatabaseRunTimer(Log, "Find"))
            {
                try
                {
                    var result = TrsGenericConnectCommand("Find", CommandType.Text, qry, FindDelegate);

                    // Zero rows gives null and exactly one row gives that volume. More than one
                    // row is an error, because the key is expected to identify a single volume.
                    if (result == null || !result.Any())
                    {
                        return null;
                    }
                    else if (result.Count != 1)
                    {
                        // This exception is caught just below and turned into a plain Exception,
                        // so callers never see InvalidOperationException.
                        throw new InvalidOperationException("Find retured more than one record");
                    }
                    else
                    {
                        return result[0];
                    }
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Find threw exception: ", ex);
                    CustomErrorDetail CEDdata = new CustomErrorDetail("Find threw exception", ex.Message);
                    throw new Exception(CEDdata.ErrorString);
                }
            }
        }

        #endregion

        #region UPDATE METHODS

        protected long? UpdateDelegate(ITrsDbCommand updateCommand, IpubVolume param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
            {
                try
                {
                    // VolumeKey is an input here and selects the row to change. Apart from that,
                    // the parameter list matches the insert.
                    updateCommand.Parameters.Add("VolumeKey", OleDbType.BigInt, 0, "VolumeKey").Value = param.VolumeKey;
                    updateCommand.Parameters.Add("VolumeName", OleDbType.VarWChar, 1000, "VolumeName").Value = param.VolumeName;
                    updateCommand.Parameters.Add("PublicationKey", OleDbType.BigInt, 0, "PublicationKey").Value = param.PublicationKey;
                    updateCommand.Parameters.Add("IsLocked", OleDbType.BigInt, 0, "IsLocked").Value = param.IsLocked;
                    AssignValue(updateCommand.Parameters.Add("CoverPageKey", OleDbType.BigInt, 0, "CoverPageKey"), param.CoverPageKey, DBNull.Value);
                    AssignValue(updateCommand.Parameters.Add("MasterPageKey", OleDbType.BigInt, 0, "MasterPageKey"), param.MasterPageKey, DBNull.Value);
                    updateCommand.Parameters.Add("MasterPageType", OleDbType.Integer, 0, "MasterPageType").Value = param.MasterPageType;
                    AssignValue(updateCommand.Parameters.Add("OutputObjectKey", OleDbType.BigInt, 0, "OutputObjectKey"), param.OutputObjectKey, DBNull.Value);
                    AssignValue(updateCommand.Parameters.Add("OutputLocation", OleDbType.VarWChar, 1500, "OutputLocation"), param.OutputLocation, DBNull.Value);
                    updateCommand.Parameters.Add("SortOrder", OleDbType.Double, 0, "SortOrder").Value = param.SortOrder;
                    AssignValue(updateCommand.Parameters.Add("PrinterOutputFileKey", OleDbType.BigInt, 0, "PrinterOutputFileKey"), param.Printeroutputfilekey, DBNull.Value);
                    AssignValue(updateCommand.Parameters.Add("OutputPDFVersion", OleDbType.VarWChar, 100, "OutputPDFVersion"), param.Outputpdfversion, DBNull.Value);
                    // Returns the number of rows affected. A result of 0 means no row matched the
                    // key.
                    return updateCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("UpdateDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        public long? Update(IpubVolume param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    return TrsGenericConnectCommand1Param<long?, IpubVolume>("Update", CommandType.StoredProcedure, "spIPUBVolumeUpdate", UpdateDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", ex);
                    CustomErrorDetail CEDdata = new CustomErrorDetail("Update threw exception", ex.Message);
                    throw new Exception(CEDdata.ErrorString);
                }
            }
        }
        #endregion


        #region GetLockStatus METHODS

        /// <summary>
        /// Like ReaderToList, returns null when there are no rows. Each row yields its IsLocked
        /// value parsed as an int.
        /// </summary>
        public IList<int> LockStatusToList(IDataReader reader)
        {
            IList<int> retval = null;

            while (reader.Read())
            {
                if (retval == null)
                    retval = new List<int>();

                int VolumeObj = 0;
                
                VolumeObj= int.Parse(reader["IsLocked"].ToString());


              

                retval.Add(VolumeObj);
            }

            return retval;
        }

        protected IList<int> GetLockStatusDelegate(ITrsDbCommand cmd)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetLockStatusDelegate"))
            {
                try
                {
                    return LockStatusToList(cmd.ExecuteReader());
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetLockStatusDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// A null result means the volume is absent or deleted. It is not an unlocked state.
        /// </summary>
        public int? GetLockStatus(long volumeKey)
        {
            string qry =string.Format("select islocked as IsLocked from ipub_volume where VOLUMEKEY= " + volumeKey.ToString() + " and isdeleted = 0 ");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetLockStatus"))
            {
                try
                {
                    var result = TrsGenericConnectCommand("GetLockStatus", CommandType.Text, qry, GetLockStatusDelegate);

                    // The same zero, one or many rule as Find applies here.
                    if (result == null || !result.Any())
                    {
                        return null;
                    }
                    else if (result.Count != 1)
                    {
                        throw new InvalidOperationException("GetLockStatus retured more than one record");
                    }
                    else
                    {
                        return result[0];
                    }
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetLockStatus threw exception: ", ex);
                    CustomErrorDetail CEDdata = new CustomErrorDetail("GetLockStatus threw exception", ex.Message);
                    throw new Exception(CEDdata.ErrorString);
                }
            }
        }


        #endregion


        #region GetVolumes METHODS

        /// <summary>
        /// Returns every non-deleted volume as the only table in a new DataSet. When there are no
        /// rows, that table is expected to be empty rather than null.
        /// </summary>
        public DataSet GetVolumes()
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetVolumes"))
            {
                try
                {
                    string strQuery = "select * from ipub_volume where isdeleted = 0";
                    DataSet ds = new DataSet();
                    ds.Tables.Add(this.TrsGenericConnectCommand1Param<DataTable, string>("GetVolumes",
                                CommandType.Text, strQuery, QueryTableDelegate, "ipub_volume"));
                    return ds;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetVolumes threw exception: ", ex);
                    CustomErrorDetail CEDdata = new CustomErrorDetail("GetVolumes threw exception", ex.Message);
                    throw new Exception(CEDdata.ErrorString);
                }
            }
        }

        #endregion

    }
}

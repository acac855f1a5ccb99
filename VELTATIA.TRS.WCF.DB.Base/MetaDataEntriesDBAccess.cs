/*
 * Creates, reads, updates and deletes rows of IPUB_METADATAENTRIES, each tied to a publication,
 * with an optional parent entry, a sort order and a category. Each public method passes a stored
 * procedure name or SQL text, plus one of the protected delegates, to the inherited
 * TrsGenericConnectCommand1Param; the delegate adds parameters to the command it receives,
 * executes it and shapes the result. Insert returns the new key read from an output parameter, and
 * Find maps the first matching row to an IpubMetadataentRy. Delete and Update return affected-row
 * counts. The delegates log errors and rethrow them, and the public methods then log again and
 * rewrap them as a plain Exception.
 */
using System;
using System.Linq;
using System.Transactions;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using log4net;
using log4net.Config;
using VELTATIA.TRS.Common.Data.Domain;
using System.Reflection;
using System.Data;
using System.Data.OleDb;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Implements IMetaDataEntriesDBAccess on top of the shared DBAccess base and declares no
    /// instance fields of its own, so each call works only from its arguments.
    /// </summary>
    public class MetaDataEntriesDBAccess : DBAccess, IMetaDataEntriesDBAccess
    {
        /// <summary>
        /// Static logger named after this class through reflection and shared by every method.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()
                   .DeclaringType);
        #region Name property
        public override string Name
        {
            get { return "METADATAENTRIES"; }
        }
        #endregion
        #region AddNew
        /// <summary>
        /// Delegate for Adding new metadata entries
        /// </summary>
        /// <param name="cmd">data parameter</param>
        /// <param name="param">AddNew criteria</param>
        /// <returns>returns the key of the new entry</returns>
        protected Int64? AddNewDelegate(ITrsDbCommand cmd, IpubMetadataentRy param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    // The output parameter is kept in paramKey so its Value can be read after
                    // execution; like the inputs that follow, its position must match the
                    // parameter order of spIpubMetadataEntryInsert, since OLE DB binds by
                    // position.
                    IDbDataParameter paramKey = cmd.Parameters.Add("MetaDataEntryKey", OleDbType.BigInt, 0, "MetaDataEntryKey");
                    paramKey.Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("PublicationKey", OleDbType.BigInt, 0, "PublicationKey").Value = param.Publicationkey;
                    // Name and Category are both sized to 100 wide characters.
                    cmd.Parameters.Add("MetaDataEntryName", OleDbType.VarWChar, 100, "MetaDataEntryName").Value = param.Metadataentryname;
                    cmd.Parameters.Add("SortOrder", OleDbType.Double, 0, "SortOrder").Value = param.Sortorder;
                    // ParentEntryKey goes through the inherited AssignValue with DBNull.Value as
                    // the third argument, rather than by direct assignment like the other inputs.
                    AssignValue(cmd.Parameters.Add("ParentEntryKey", OleDbType.BigInt, 0, "ParentEntryKey"), param.Parententrykey, DBNull.Value);
                    cmd.Parameters.Add("Category", OleDbType.VarWChar, 100, "Category").Value = param.Category;
                    // The affected-row count is discarded; the result is instead the key the
                    // procedure writes into the output parameter.
                    cmd.ExecuteNonQuery();

                    // Value is unboxed to Int64?: a boxed long or null converts, while DBNull or
                    // any other boxed type throws InvalidCastException, which is logged and
                    // rethrown below.
                    return (Int64?)paramKey.Value;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", ex);
                    throw;
                }
            }
        }
        #endregion

        #region Find
        /// <summary>
        /// Delegate for finding a metadata entry by its key.
        /// </summary>
        /// <param name="cmd">data parameter</param>
        /// <param name="param">metadataentrykey</param>
        /// <returns>the metadata entry found, otherwise null</returns>
        protected IpubMetadataentRy FindDelegate(ITrsDbCommand cmd, Int64 param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "FindDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("MetaDataEntryKey", OleDbType.BigInt, 0, "MetaDataEntryKey").Value = param;
                    IpubMetadataentRy t = null;

                    using (IDataReader r = cmd.ExecuteReader())
                    {
                        // Only the first row is mapped: the break leaves the loop after one object
                        // is built, and with no row t stays null.
                        while (r.Read())
                        {
                            // Key columns are parsed without a DBNull check, so a null key throws
                            // FormatException. Other columns map DBNull to "" for text, or to null
                            // for SortOrder, ISDELETED and ParentEntryKey. Example: SortOrder 2.5
                            // with ParentEntryKey DBNull gives Sortorder 2.5 and Parententrykey
                            // null.
                            t = new IpubMetadataentRy
                            {
                                Metadataentrykey = Int64.Parse(r["MetaDataEntryKey"].ToString()),                                
                                Publicationkey = Int64.Parse(r["PublicationKey"].ToString()),
                                Metadataentryname = r["MetaDataEntryName"] == DBNull.Value ? "" : r["MetaDataEntryName"].ToString(),
                                Sortorder = r["SortOrder"] == DBNull.Value ? (double?) null : (double?) Double.Parse(r["SortOrder"].ToString()),
                                Isdeleted = r["ISDELETED"] == DBNull.Value ? (int?)null : (int?)int.Parse(r["ISDELETED"].ToString()),
                                Parententrykey = r["ParentEntryKey"] == DBNull.Value ? (Int64?)null : (Int64?)Int64.Parse(r["ParentEntryKey"].ToString()),
                                Category = r["Category"] == DBNull.Value ? "" : r["Category"].ToString()
                            };

                            break;
                        }
                    }

                    return t;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FindDelegate threw exception: ", ex);
                    throw;
                }
            }
        }
        #endregion

        #region Delete
        /// <summary>
        /// Delegate for Deleting
        /// </summary>
        /// <param name="cmd">data parameter</param>
        /// <param name="param">Metadataentrykey</param>
        /// <returns>returns the number of affected rows</returns>
        protected Int32 DeleteDelegate(ITrsDbCommand cmd, Int64 param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteDelegate"))
            {
                try
                {
                    // Only the entry key is sent to spIpubMetadataEntryDelete, and its
                    // affected-row count is returned.
                    cmd.Parameters.Add("MetaDataEntryKey", OleDbType.BigInt, 0, "MetaDataEntryKey").Value = param;
                    return cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("DeleteDelegate threw exception: ", ex);
                    throw;
                }
            }
        }
        #endregion

        #region Update
        /// <summary>
        /// Delegate for Updating document metadata entries
        /// </summary>
        /// <param name="cmd">data parameter</param>
        /// <param name="param">Update criteria</param>
        /// <returns>returns the number of affected rows</returns>
        protected Int32 UpdateDelegate(ITrsDbCommand cmd, IpubMetadataentRy param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
            {
                try
                {
                    // Only the key, name and sort order are bound, so this call passes no values
                    // for PublicationKey, ParentEntryKey or Category; their order must match the
                    // positional parameters of spIpubMetadataEntryUpdate.
                    cmd.Parameters.Add("MetaDataEntryKey", OleDbType.BigInt, 0, "MetaDataEntryKey").Value = param.Metadataentrykey;
                    cmd.Parameters.Add("MetaDataEntryName", OleDbType.VarWChar, 100, "MetaDataEntryName").Value = param.Metadataentryname;
                    cmd.Parameters.Add("SortOrder", OleDbType.Double, 0, "SortOrder").Value = param.Sortorder;
                    return cmd.ExecuteNonQuery();

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("UpdateDelegate threw exception: ", ex);
                    throw;
                }
            }
        }
        #endregion
        #region IMetaDataEntriesDBAccess Members
        /// <summary>
        /// Implementation of IMetaDataEntriesDBAccess.AddNew
        /// </summary>
        /// <param name="param">AddNew criteria</param>
        /// <returns>the key of the new entry</returns>
        public Int64? AddNew(IpubMetadataentRy param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");


            using (LogTimerFactory.DatabaseRunTimer(Log, "AddDelegate"))
            {
                try
                {

                    // Returns the new key that AddNewDelegate reads from the output parameter, or
                    // null when the procedure leaves it null.
                    return TrsGenericConnectCommand1Param<Int64?, IpubMetadataentRy>("AddNew",
                       CommandType.StoredProcedure, "spIpubMetadataEntryInsert", AddNewDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);

                    // Callers get a new Exception carrying CustomErrorDetail.ErrorString built
                    // from ex.Message; no InnerException is set, so the original type and stack
                    // trace survive only in the log written above.
                    CustomErrorDetail ErrorDetail = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    throw new Exception(ErrorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Implementation of IMetaDataEntriesDBAccess.Delete
        /// </summary>
        /// <param name="param">Metadataentrykey</param>
        /// <returns>the number of affected rows</returns>
        public Int64? Delete(Int64 param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Delete");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    // The Int32 count from DeleteDelegate widens to the Int64? result.
                    return TrsGenericConnectCommand1Param<Int32, Int64>("Delete",
                                    CommandType.StoredProcedure, "spIpubMetadataEntryDelete", DeleteDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", ex);

                    CustomErrorDetail ErrorDetail = new CustomErrorDetail("Delete threw exception", ex.Message);
                    throw new Exception(ErrorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Implementation of IMetaDataEntriesDBAccess.Find
        /// </summary>
        /// <param name="param">Metadataentrykey</param>
        /// <returns>the metadata entry found, otherwise null</returns>
        public IpubMetadataentRy Find(Int64 param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Find");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Find"))
            {
                try
                {
                    // The ? is filled positionally with the entry key by FindDelegate. Because
                    // FindDelegate reads columns by name from select *, including ISDELETED, a
                    // renamed column makes the reader indexer throw.
                    string strSQLStmt = "select * from IPUB_METADATAENTRIES where metadataentrykey = ?"; ;

                    return TrsGenericConnectCommand1Param<IpubMetadataentRy, Int64>("Find",
                        CommandType.Text, strSQLStmt, FindDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Find threw exception: ", ex);

                    CustomErrorDetail ErrorDetail = new CustomErrorDetail("Find threw exception", ex.Message);
                    throw new Exception(ErrorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Implementation of IMetaDataEntriesDBAccess.Update
        /// </summary>
        /// <param name="param">Update criteria</param>
        /// <returns>the number of affected rows</returns>
        public Int64? Update(IpubMetadataentRy param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Update");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    // The Int32 count from UpdateDelegate widens to the Int64? result.
                    return TrsGenericConnectCommand1Param<Int32, IpubMetadataentRy>("Update",
                                    CommandType.StoredProcedure, "spIpubMetadataEntryUpdate", UpdateDelegate, param);

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", ex);

                    CustomErrorDetail ErrorDetail = new CustomErrorDetail("Update threw exception", ex.Message);
                    throw new Exception(ErrorDetail.ErrorString);
                }
            }
        }
        #endregion
    }
}

/*
 * Reads and writes rows of the metadata master table, where each row has a key, name, value,
 * hidden flag and deleted flag. Each public method logs entry, starts a database run timer and
 * passes four things to a base-class helper: a label, a command type, SQL text or a
 * stored-procedure name, and a binding delegate. The delegate adds parameters to the ITrsDbCommand
 * it receives, executes it and converts the outcome. Stored procedures handle insert, update,
 * delete and delete-if-not-exists, while lookups use text queries. Delegates log and rethrow
 * errors unchanged; the public methods log them again and throw a plain Exception built from
 * CustomErrorDetail.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using log4net;


namespace VELTATIA.TRS.WCF.DB.Base
{
    public class MetaDataMasterDBAccess : DBAccess, IMetaDataMasterDBAccess
    {
        /// <summary>
        /// One logger per class, named after the declaring type and shared by every method below
        /// for debug entries, error entries and run timers.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name
        {
            get { return "ISIMETADATAMASTER"; }
        }

        /// <summary>
        /// Binds the insert procedure's parameters and returns the new key. The output parameter
        /// METADATAKEY is registered first, and its Value is read only after ExecuteNonQuery,
        /// because execution is what fills output parameters. Only name and value are sent; the
        /// hidden and deleted flags on param are not passed.
        /// </summary>
        protected Int64? AddNewDelegate(ITrsDbCommand cmd, MetadataMaster param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    IDbDataParameter metadataMasterKeyPrm = cmd.Parameters.Add("METADATAKEY", OleDbType.BigInt, 0, "METADATAKEY");
                    metadataMasterKeyPrm.Direction = ParameterDirection.Output;

                    // The lengths 200 for the name and 4000 for the value are used by every method
                    // here that binds these columns.
                    cmd.Parameters.Add("METADATANAME", OleDbType.VarWChar, 200, "METADATANAME").Value = param.MetaDataName;

                    cmd.Parameters.Add("METADATAVALUE", OleDbType.VarWChar, 4000, "METADATAVALUE").Value = param.MetaDataValue;

                    cmd.ExecuteNonQuery();
                    return (Int64?) metadataMasterKeyPrm.Value;
                }
                catch (Exception excp)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNewDelegate threw exception: ", excp);
                    throw;
                }
            }
        }

        /// <summary>
        /// Binds the key as the single parameter of the delete procedure. Returns the count
        /// ExecuteNonQuery reports, widened from int to Int64?, not the key.
        /// </summary>
        protected Int64? DeleteDelegate(ITrsDbCommand cmd, Int64 metadataMasterKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("METADATAKEY", OleDbType.BigInt, 0, "METADATAKEY").Value = metadataMasterKey;

                    return cmd.ExecuteNonQuery();
                }
                catch (Exception excp)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("DeleteDelegate threw exception: ", excp);
                    throw;
                }
            }
        }

        /// <summary>
        /// Turns the result of the key query into one MetadataMaster, or null when the reader has
        /// no rows. The loop breaks after the first row, so only that row is read even if several
        /// match. The key is reparsed from its string form with Int64.Parse. ISHIDDEN and ISDELETED
        /// become null for DBNull and are otherwise parsed, so a stored 1 gives IsHidden = 1.
        /// </summary>
        protected MetadataMaster FindDelegate(ITrsDbCommand cmd)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "FindDelegate"))
            {
                try
                {
                    MetadataMaster metadataMaster = null;

                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            metadataMaster = new MetadataMaster();

                            metadataMaster.MetaDataKey = Int64.Parse(reader["METADATAKEY"].ToString());
                            metadataMaster.MetaDataName = reader["METADATANAME"].ToString();
                            metadataMaster.MetaDataValue = reader["METADATAVALUE"].ToString();
                            metadataMaster.IsHidden = reader["ISHIDDEN"] != DBNull.Value ? (Int32?) Int32.Parse(reader["ISHIDDEN"].ToString()) : null;
                            metadataMaster.IsDeleted = reader["ISDELETED"] != DBNull.Value ? (Int32?) Int32.Parse(reader["ISDELETED"].ToString()) : null;
                            break;
                        }
                        reader.Close();
                    }
                    return metadataMaster;
                }
                catch (Exception excp)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("FindDelegate threw exception: ", excp);
                    throw;
                }
            }
        }

        /// <summary>
        /// Sends key, value and hidden flag to the update procedure. The name is not passed, so a
        /// changed MetaDataName on param does not reach the database through this method. Returns
        /// the ExecuteNonQuery result as Int64?.
        /// </summary>
        protected Int64? UpdateDelegate(ITrsDbCommand cmd, MetadataMaster param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("MetaDataKey", OleDbType.BigInt, 0, "METADATAKEY").Value = param.MetaDataKey;

                    cmd.Parameters.Add("METADATAVALUE", OleDbType.VarWChar, 4000, "METADATAVALUE").Value = param.MetaDataValue;

                    // The cast to object lets ?? choose between the boxed int and DBNull.Value, so
                    // a null IsHidden is sent as database NULL.
                    cmd.Parameters.Add("ISHIDDEN", OleDbType.Integer, 0, "ISHIDDEN").Value = (object) param.IsHidden ?? DBNull.Value;

                    return cmd.ExecuteNonQuery();
                }
                catch (Exception excp)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateDelegate threw exception: ", excp);
                    throw;
                }
            }
        }


        /// <summary>
        /// Binds a name filter and wraps the resulting table, tbMetadataMaster, in a DataSet named
        /// dsMetadataMaster. Convert.ToString turns a null metadataName into an empty string and
        /// any other object into its string form; for example, the number 5 is bound as "5". The
        /// SQL text comes from the command the caller set up.
        /// </summary>
        protected DataSet QueryDelegate(ITrsDbCommand cmd, object metadataName)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "QueryDelegate"))
            {
                try
                {
                    var sMetadataName = Convert.ToString(metadataName);
                    var dsMetaDatas = new DataSet("dsMetadataMaster");

                    cmd.Parameters.Add("METADATANAME", OleDbType.VarWChar, 200, "METADATANAME").Value = sMetadataName;

                    DataTable _tbMetaData = QueryTableDelegate(cmd, "tbMetadataMaster");
                    dsMetaDatas.Tables.Add(_tbMetaData);

                    return dsMetaDatas;
                }
                catch (Exception excp)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("QueryDelegate threw exception: ", excp);
                    throw;
                }
            }
        }


        /// <summary>
        /// Inserts through spMetadataMasterInsert and returns the key reported in the output
        /// parameter. Any failure is logged and replaced by a new Exception carrying only the
        /// CustomErrorDetail text. Callers therefore see neither the original exception type nor
        /// its stack trace, which reach only the log.
        /// </summary>
        public Int64? AddNew(MetadataMaster param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    Int64? insertedId = TrsGenericConnectCommand1Param<Int64?, MetadataMaster>(
                        "AddNew", CommandType.StoredProcedure, "spMetadataMasterInsert", AddNewDelegate,
                        param);
                    return insertedId;
                }
                catch (Exception excp)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", excp);
                    var customErrorDetail = new Objects.CustomErrorDetail("AddNew threw exception", excp.Message);
                    throw new Exception(customErrorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Deletes by key through spMetadataMasterDelete and returns what DeleteDelegate got from
        /// ExecuteNonQuery.
        /// </summary>
        public Int64? Delete(Int64 param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Delete");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    var returnValue =
                        TrsGenericConnectCommand1Param<Int64?, Int64>("Delete", CommandType.StoredProcedure,
                                                                        "spMetadataMasterDelete",
                                                                        DeleteDelegate, param);

                    return returnValue;
                }
                catch (Exception excp)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Delete threw exception: ", excp);
                    var customErrorDetail = new Objects.CustomErrorDetail("Delete threw exception", excp.Message);
                    throw new Exception(customErrorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Looks up one row by key with a text query rather than a procedure. No parameters are
        /// bound, so FindDelegate only executes and reads.
        /// </summary>
        public MetadataMaster Find(Int64 param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Find");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Find"))
            {
                try
                {
                    // The Int64 key is formatted into the SQL, so key 42 gives "... where
                    // metadatakey=42 ". There is no isdeleted condition here, so a row flagged
                    // deleted is still returned, unlike in Query1DataSet.
                    var query = String.Format("select * from velvovo_metadatamaster where metadatakey={0} ", param);

                    var returnValue =
                        TrsGenericConnectCommand<MetadataMaster>("Find a MetaDataMaster by Key", CommandType.Text,
                                                                    query,
                                                                    FindDelegate);

                    return returnValue;
                }
                catch (Exception excp)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Find threw exception: ", excp);
                    var customErrorDetail = new Objects.CustomErrorDetail("Find threw exception", excp.Message);
                    throw new Exception(customErrorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Updates through spMetadataMasterUpdate with the key, value and hidden flag bound by
        /// UpdateDelegate, and returns its ExecuteNonQuery result.
        /// </summary>
        public Int64? Update(MetadataMaster param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Update");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    var returnValue =
                        TrsGenericConnectCommand1Param<Int64?, MetadataMaster>(
                                                                                "Update", CommandType.StoredProcedure,
                                                                                "spMetadataMasterUpdate",
                                                                                UpdateDelegate, param);

                    return returnValue;
                }
                catch (Exception excp)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", excp);
                    var customErrorDetail = new Objects.CustomErrorDetail("Update threw exception", excp.Message);
                    throw new Exception(customErrorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Binds name then value for spMetadataMasterDeleteIfNotExists. The key and flags on param
        /// are not sent. Returns the ExecuteNonQuery result as Int64?.
        /// </summary>
        protected Int64? DeleteIfNotExistsDelegate(ITrsDbCommand cmd, MetadataMaster param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteIfNotExistsDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("METADATANAME", OleDbType.VarWChar, 200, "METADATANAME").Value = param.MetaDataName;
                    cmd.Parameters.Add("METADATAVALUE", OleDbType.VarWChar, 4000, "METADATAVALUE").Value = param.MetaDataValue;

                    return cmd.ExecuteNonQuery();
                }
                catch (Exception excp)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("DeleteIfNotExistsDelegate threw exception: ", excp);
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs the delete-if-not-exists procedure for a name and value pair. The procedure decides
        /// which rows are affected; this method only relays the ExecuteNonQuery result, using the
        /// same log-and-wrap error handling as the other public methods.
        /// </summary>
        public Int64? DeleteIfNotExists(MetadataMaster metadata)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside DeleteIfNotExists");

            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteIfNotExists"))
            {
                try
                {
                    var results =
                        TrsGenericConnectCommand1Param<Int64?, MetadataMaster>("DeleteIfNotExists",
                                                                                CommandType.StoredProcedure,
                                                                                "spMetadataMasterDeleteIfNotExists",
                                                                                DeleteIfNotExistsDelegate,
                                                                                metadata);

                    return results;
                }
                catch (Exception excp)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("DeleteIfNotExists threw exception: ", excp);
                    var customErrorDetail = new Objects.CustomErrorDetail("DeleteIfNotExists threw exception",
                                                                            excp.Message);
                    throw new Exception(customErrorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns a DataSet with one table of rows whose isdeleted is 0 and whose name matches
        /// param, giving key, value, name and hidden flag for each. param must be a string or null;
        /// the (string) cast throws InvalidCastException for any other type, which is then wrapped
        /// like any other failure.
        /// </summary>
        public override DataSet Query1DataSet(Object param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query1DataSet");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                   
                    var results = new DataSet();
                  
                    string query = null;

                    // The query depends on GetDbProvider. Under ODBC the name is matched with LIKE
                    // under a case-insensitive collation, so "Color" matches "COLOR", and a % or _
                    // in param acts as a wildcard. Otherwise the match is exact equality. Both
                    // forms have one ? placeholder, filled positionally by Query1DataSetDelegate.
                    if (GetDbProvider() == DbProvider.Odbc)
                    {
                        query = @"select metadatakey, metadatavalue, metadataname, ishidden from velvovo_metadatamaster where metadataname COLLATE BINARY_CI like ? and isdeleted = 0";
                    }
                    else
                    {
                        query = @"select metadatakey, metadatavalue, metadataname, ishidden from velvovo_metadatamaster where metadataname = ? and isdeleted = 0";
                    }                

                    results.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query1DataSet",
                                                                                            CommandType.Text, query,
                                                                                            Query1DataSetDelegate,
                                                                                            (string)param));
                    return results;
                }
                catch (Exception excp)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query1DataSet threw exception: ", excp);
                    var customErrorDetail = new Objects.CustomErrorDetail("Query1DataSet threw exception", excp.Message);
                    throw new Exception(customErrorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Binds the one name parameter for the ? in Query1DataSet's text, then passes
        /// tbMetadataMaster as the table name to the base QueryTableDelegate.
        /// </summary>
        protected DataTable Query1DataSetDelegate(ITrsDbCommand cmd, string metadataname)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSetDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("METADATANAME", OleDbType.VarWChar, 200, "METADATANAME").Value = metadataname;

                    return QueryTableDelegate(cmd, "tbMetadataMaster");
                }
                catch (Exception excp)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query1DataSetDelegate threw exception: ", excp);
                    throw;
                }
            }
        }

    }
}

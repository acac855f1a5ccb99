/*
 * Stores, reads and lists saved custom filters, each owned by a user and optionally marked public.
 * Insert goes through a stored procedure via AddNewDelegate. Find, update, delete and the listing
 * query build SQL text and pass it with a delegate to the inherited TrsGenericConnectCommand or
 * TrsGenericConnectCommand1Param helpers. Find reads rows through FindDelegate and ReaderToList,
 * which turn each row into an EctdCustomfilter. Delegates log and rethrow, and each public method
 * logs and throws a new Exception built from CustomErrorDetail that keeps only the original
 * message.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Reflection;

namespace VELTATIA.TRS.WCF.DB.Base
{
    public class CustomFilterDBAccess : DBAccess, VELTATIA.TRS.WCF.DB.Interface.ICustomFilterDBAccess
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name
        {
            get { return "CUSTOMFILTER"; }
        }

        #region CRUD Delegates

        /// <summary>
        /// Adds the output key parameter first, then the five inputs in the order user, name (size
        /// 100), ICH template, regional template and public flag. After ExecuteNonQuery the output
        /// Value is the new filter key; a DBNull there makes the Int64? cast throw
        /// InvalidCastException.
        /// </summary>
        protected Int64? AddNewDelegate(ITrsDbCommand insertCommand, EctdCustomfilter param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNewDelegate");
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    IDbDataParameter customFilterKey = insertCommand.Parameters.Add("CustomFilterKey", OleDbType.BigInt, 0, "CustomFilterKey");
                    customFilterKey.Direction = ParameterDirection.Output;

                    insertCommand.Parameters.Add("UserKey", OleDbType.BigInt, 0, "UserKey").Value = param.UserKey;
                    insertCommand.Parameters.Add("CustomFilterName", OleDbType.VarWChar, 100, "CustomFilterName").Value = param.CustomFilterName;
                    insertCommand.Parameters.Add("ICHTemplateKey", OleDbType.BigInt, 0, "ICHTemplateKey").Value = param.IchTemplateKey;
                    insertCommand.Parameters.Add("RegionalTemplateKey", OleDbType.BigInt, 0, "RegionalTemplateKey").Value = param.RegionalTemplateKey;
                    insertCommand.Parameters.Add("IsPublic", OleDbType.Integer, 0, "IsPublic").Value = param.IsPublic;

                    insertCommand.ExecuteNonQuery();

                    return (Int64?)customFilterKey.Value;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs the command as a reader and converts all rows with ReaderToList, so the result is
        /// null, not an empty list, when no row comes back.
        /// </summary>
        protected IList<EctdCustomfilter> FindDelegate(ITrsDbCommand cmd)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "FindDelegate"))
            {
                try
                {
                    return this.ReaderToList(cmd.ExecuteReader());
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("FindDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        #endregion

        #region Inherited Methods
        public Int64? AddNew(EctdCustomfilter param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    return TrsGenericConnectCommand1Param<Int64?, EctdCustomfilter>("AddNew", CommandType.StoredProcedure, "spCustomFilterInsert", AddNewDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    CustomErrorDetail err = new CustomErrorDetail("AddNew(EctdCustomfilter) threw exception", ex.Message);
                    throw new Exception(err.ErrorString);
                }
            }
        }

        public EctdCustomfilter Find(Int64 customfilterKey)
        {
            // The key is a long, so it is formatted into the query text as plain digits; for
            // example 12 gives "where customfilterkey = 12".
            string selectCommandText = string.Format("select * from ectd_customfilter where customfilterkey = {0} ", customfilterKey);
            using (LogTimerFactory.DatabaseRunTimer(Log, "Find"))
            {
                try
                {
                    IList<EctdCustomfilter> returnedCollection = TrsGenericConnectCommand<IList<EctdCustomfilter>>("Find", CommandType.Text, selectCommandText, FindDelegate);
                    // Zero rows give null, and two or more rows throw InvalidOperationException.
                    // That exception is caught below and resurfaces as a plain Exception carrying
                    // its message.
                    if (returnedCollection == null || !returnedCollection.Any())
                    {
                        return null;
                    }
                    else if (returnedCollection.Count > 1)
                    {
                        throw new InvalidOperationException("Find retured more than one record");
                    }
                    else
                    {
                        return returnedCollection[0];
                    }

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Find threw exception: ", ex);
                    CustomErrorDetail err = new CustomErrorDetail("Find threw exception", ex.Message);
                    throw new Exception(err.ErrorString);
                }
            }
        }

        /// <summary>
        /// Only the filter name travels as a bound parameter; the key, owner and the three nullable
        /// columns are formatted into the SQL text. The int count from UpdateDelegate is widened to
        /// Int64?.
        /// </summary>
        public Int64? Update(EctdCustomfilter param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Update");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    // Boxing a null long? yields null, so ?? substitutes the literal NULL. For
                    // example key 5, user 3, ICH template null, regional template 7 and public 1
                    // give "... userkey = 3, CustomFilterName= ?, ichtemplatekey=NULL,
                    // regionaltemplatekey=7, ispublic=1 where CustomFilterKey=5".
                    var updateCommandText = string.Format("update ectd_customfilter set userkey = {1}, CustomFilterName= ?, ichtemplatekey={2}, regionaltemplatekey={3}, ispublic={4} where CustomFilterKey={0}",
                        param.CustomFilterKey, //0
                        param.UserKey, //1
                        (object)param.IchTemplateKey ?? "NULL", //2
                        (object)param.RegionalTemplateKey ?? "NULL", //3
                        (object)param.IsPublic ?? "NULL"); //4
                    return TrsGenericConnectCommand1Param<int, EctdCustomfilter>("Update", CommandType.Text, updateCommandText, UpdateDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", ex);
                    CustomErrorDetail err = new CustomErrorDetail("Update threw exception", ex.Message);
                    throw new Exception(err.ErrorString);
                }
            }
        }

        /// <summary>
        /// Binds the name to the one ? placeholder in the text Update built. It then runs the
        /// command through the inherited ExecuteNoneQueryDelegate and returns that int.
        /// </summary>
        protected int UpdateDelegate(ITrsDbCommand updatedCommand, EctdCustomfilter param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside UpdateDelegate");
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
            {
                try
                {
                    updatedCommand.Parameters.Add("CustomFilterName", OleDbType.VarWChar, 100, "CustomFilterName").Value = param.CustomFilterName;
                    return ExecuteNoneQueryDelegate(updatedCommand);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("UpdateDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        public Int64? Delete(Int64 param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Delete");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    // The key is formatted into the text and no parameters are bound, so the base
                    // ExecuteNoneQueryDelegate can run the command as it is. Its int result is
                    // widened to Int64?.
                    var deleteCommandText = string.Format("delete from ectd_customfilter where CustomFilterKey={0}", param);
                    return TrsGenericConnectCommand<int>("Delete", CommandType.Text, deleteCommandText, ExecuteNoneQueryDelegate);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", ex);
                    CustomErrorDetail err = new CustomErrorDetail("Delete threw exception", ex.Message);
                    throw new Exception(err.ErrorString);
                }
            }
        }

        public override DataSet Query1DataSet(object param0)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    if (Log.IsErrorEnabled) Log.Error("inside function Query1DataSet");
                    DataSet ds = new DataSet();
                    // Selects the user's own filters plus every public one.
                    string selectCommandText = "select * from ectd_customfilter where userkey = ? or ispublic = 1";
                    long userKey;
                    // A null or unparseable param0 binds DBNull, and userkey = NULL is never true,
                    // so only filters with ispublic = 1 come back. For example param0 = "8" lists
                    // user 8's filters and all public ones.
                    object userKeyValue = long.TryParse(Convert.ToString(param0), out userKey) ? userKey : DBNull.Value;
                    ds.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query1DataSet", CommandType.Text, selectCommandText, (cmd, tableName) =>
                    {
                        cmd.Parameters.Add("UserKey", OleDbType.BigInt, 0, "UserKey").Value = userKeyValue;
                        return QueryTableDelegate(cmd, tableName);
                    }, "EctdCustomfilter"));
                    return ds;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query1DataSet threw exception", ex);
                    CustomErrorDetail err = new CustomErrorDetail("Query1DataSet threw exception", ex.Message);
                    throw new Exception(err.ErrorString);
                }
            }
        }

        #endregion

        /// <summary>
        /// This method loops through the reader and is designed to be used by the FindDelegate method.
        /// </summary>
        private IList<EctdCustomfilter> ReaderToList(IDataReader reader)
        {
            // The list is created on the first row only, so an empty reader yields null, which is
            // why Find checks for null as well as for an empty list.
            IList<EctdCustomfilter> returnedCollection = null;

            while (reader.Read())
            {
                if (returnedCollection == null)
                    returnedCollection = new List<EctdCustomfilter>();

                // Numeric columns are read through ToString and Int64.Parse, so any numeric column
                // type converts. The three nullable columns map DBNull to null. CustomFilterKey
                // and UserKey have no such check, so a DBNull there parses an empty string and
                // throws FormatException. A DBNull name makes the string cast throw
                // InvalidCastException.
                EctdCustomfilter newCollectionItem = new EctdCustomfilter
                {
                    IchTemplateKey = reader["ICHTemplateKey"] == DBNull.Value ? (long?)null : Int64.Parse(reader["ICHTemplateKey"].ToString()),
                    CustomFilterKey = Int64.Parse(reader["CustomFilterKey"].ToString()),
                    CustomFilterName = (string)reader["CustomFilterName"],
                    IsPublic = reader["IsPublic"] == DBNull.Value ? (long?)null : Int64.Parse(reader["IsPublic"].ToString()),
                    RegionalTemplateKey = reader["RegionalTemplateKey"] == DBNull.Value ? (long?)null : Int64.Parse(reader["RegionalTemplateKey"].ToString()),
                    UserKey = Int64.Parse(reader["UserKey"].ToString())
                };

                // Rows are added in the order the reader returns them, with no sorting or
                // duplicate check here.
                returnedCollection.Add(newCollectionItem);
            }
            return returnedCollection;
        }
    }
}

using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Base
{
    public class AclBitmapDBAccess : DBAccess, IAclBitmapDBAccess, IRepository<VelvovoAclBitmap>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name
        {
            get
            {
                return "ACLBITMAP";
            }
        }

        // Delagate methods.
        protected long? AddNewDelegate(ITrsDbCommand insertCommand, VelvovoAclBitmap param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    // Parameters are added in the order the stored procedure declares them; OLE DB
                    // binds by position, so reordering these lines would shift values into the
                    // wrong arguments.
                    IDbDataParameter spAclBitmapKey = insertCommand.Parameters.Add("AclBitmapKey", OleDbType.BigInt, 0, "AclBitmapKey");
                    spAclBitmapKey.Direction = ParameterDirection.Output;
                    insertCommand.Parameters.Add("ObjectKey", OleDbType.BigInt, 0, "ObjectKey").Value = param.ObjectKey;
                    insertCommand.Parameters.Add("ObjectType", OleDbType.Integer, 0, "ObjectType").Value = param.ObjectType;
                    insertCommand.Parameters.Add("UserKey", OleDbType.BigInt, 0, "UserKey").Value = param.UserKey;
                    insertCommand.Parameters.Add("Privilege", OleDbType.BigInt, 0, "Privilege").Value = param.Privilege;
                    insertCommand.Parameters.Add("ProductKey", OleDbType.Integer, 0, "ProductKey").Value = param.ProductKey;
                    insertCommand.Parameters.Add("BitmapData", OleDbType.VarBinary, 0, "BitmapData").Value = (object)param.BitmapData ?? DBNull.Value;

                    insertCommand.ExecuteNonQuery();

                    // The key is read from the output parameter after ExecuteNonQuery, since the
                    // value is filled in only once the stored procedure has run.
                    return (long?) spAclBitmapKey.Value;
                }
                catch (Exception ex)
                {
                    if(Log.IsErrorEnabled) Log.Error("AddNewDelegate(VelvovoAclBitmap) threw exception: ", ex);
                    throw;
                }
            }
        }

        protected long? UpdateDelegate(ITrsDbCommand updateCommand, VelvovoAclBitmap param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
            {
                try
                {
                    // A null bitmap is sent as DBNull.Value so the column is cleared; a parameter
                    // left with a null value would not be sent as a database null.
                    object value = param.BitmapData;
                    if (value == null)
                    {
                        value = DBNull.Value;
                    }
                    // This is the only parameter added, and it fills the single "?" placeholder in
                    // the update text built by Update; the other values are already written into
                    // the SQL string.
                    updateCommand.Parameters.Add("BitmapData", OleDbType.VarBinary, 0, "BitmapData").Value = value;
                    // Returns the affected row count, which is zero when no row matches the user,
                    // object and product keys.
                    return updateCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    if(Log.IsErrorEnabled) Log.Error("UpdateDelegate(VelvovoAclBitmap) threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when the query yields no rows, because ReaderToList
        /// only creates the list on the first row.
        /// </summary>
        protected IList<VelvovoAclBitmap> FindDelegate(ITrsDbCommand cmd)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "FindDelegate"))
            {
                try
                {
                    return ReaderToList(cmd.ExecuteReader());
                }
                catch (Exception ex)
                {
                    if(Log.IsErrorEnabled) Log.Error("FindDelegate(VelvovoAclBitmap) threw exception: ", ex);
                    throw;
                }
            }
        }

        // data manipulation

        public long? AddNew(VelvovoAclBitmap param)
        {
            #region Logger
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");
            #endregion
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    // The existence check matches on UserKey, ObjectType, ObjectKey and ProductKey,
                    // the same columns Update filters on; a null ProductKey matches no row.
                    string sql = string.Format(
                        "select count(*) from velvovo_aclbitmap where userkey={0} and objecttype={1} and objectkey={2} and productkey=?", param.UserKey,
                        param.ObjectType, param.ObjectKey);
                    object count = QueryTable("Query", sql, "Count", param.ProductKey).Rows[0][0];
                    // The count comes back as a provider-specific numeric type, so it is turned
                    // into text and parsed rather than cast; a row already existing for this user,
                    // object type, object key and product key turns the insert into an Update.
                    int recordCount = int.Parse(count.ToString());
                    if (recordCount <= 0)
                    {
                        return TrsGenericConnectCommand1Param("AddNew", CommandType.StoredProcedure,
                                                            "spVELVOVOAclBitmapInsert", AddNewDelegate, param);
                    }
                    else
                    {
                        return Update(param);
                    }
                    
                }
                catch (Exception ex)
                {
                    if(Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    
                    // The original exception is logged here, but only its message is passed on;
                    // the rethrown Exception carries no inner exception or stack trace from the
                    // database call.
                    CustomErrorDetail errorInformation = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    throw new Exception(errorInformation.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns null when no row has the key and throws when more than one does; the wrapping
        /// catch rethrows either failure as a plain Exception that carries only the message text.
        /// </summary>
        VelvovoAclBitmap IRepository<VelvovoAclBitmap>.Find(long aclBitmapKey)
        {
            string sql = string.Format("select * from velvovo_aclbitmap where AclBitmapKey= {0}", aclBitmapKey);
            using (LogTimerFactory.DatabaseRunTimer(Log, "Find"))
            {
                try
                {
                    var result = TrsGenericConnectCommand("Query", CommandType.Text, sql, FindDelegate);
                    if (result == null || !result.Any()) { return null; }
                    // AclBitmapKey is expected to be unique, so more than one match is treated as
                    // an error rather than silently returning the first.
                    if (result.Count != 1) { throw new InvalidOperationException("Find retured more than one record"); }
                    return result[0];
                }
                catch (Exception ex)
                {
                    if(Log.IsErrorEnabled) Log.Error("Find(VelvovoAclBitmap) threw exception: ", ex);
                    
                    CustomErrorDetail errorInformation = new CustomErrorDetail("Find(VelvovoAclBitmap) threw exception", ex.Message);
                    throw new Exception(errorInformation.ErrorString);
                }
            }
        }

        public long? Update(VelvovoAclBitmap param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Update");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    // Privilege and the key columns are formatted into the text, and only
                    // BitmapData goes through the "?" parameter because binary data cannot be
                    // written as a literal in this way.
                    string sql =
                        String.Format(
@"update velvovo_aclbitmap set Privilege={0}, BitmapData=? where UserKey = {1} and ObjectKey = {2} and ObjectType = {3} and ProductKey = {4} ", param.Privilege, param.UserKey, param.ObjectKey, param.ObjectType, param.ProductKey);
                    return TrsGenericConnectCommand1Param("Update", CommandType.Text, sql, UpdateDelegate, param);
                }
                catch (Exception ex)
                {
                    if(Log.IsErrorEnabled) Log.Error("Update threw exception: ", ex);
                    
                    CustomErrorDetail errorInformation = new CustomErrorDetail("Update threw exception", ex.Message);
                    throw new Exception(errorInformation.ErrorString);
                }
            }
        }

        public long? Delete(long param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Delete");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    string sql = String.Format("delete from velvovo_aclbitmap where AclBitmapKey = {0}", param);
                    // Returns the number of rows deleted, which is zero for an unknown key.
                    return TrsGenericConnectCommand("Delete", CommandType.Text, sql, ExecuteNoneQueryDelegate);
                }
                catch (Exception ex)
                {
                    if(Log.IsErrorEnabled) Log.Error("Delete threw exception: ", ex);
                    
                    CustomErrorDetail errorInformation = new CustomErrorDetail("Delete threw exception", ex.Message);
                    throw new Exception(errorInformation.ErrorString);
                }
            }
        }

        //Converts a datareader to IList of VelvovoAclBitmap objects
        private IList<VelvovoAclBitmap> ReaderToList(IDataReader reader)
        {
            // The list stays null until a row is read, so callers must treat null as "no records";
            // Find, GetAclBitmapsBySubmission and GetAclBitmapsByUser check for it.
            IList<VelvovoAclBitmap> result = null;

            while (reader.Read())
            {
                if (result == null) result = new List<VelvovoAclBitmap>();

                VelvovoAclBitmap velvovoAclBitmap = new VelvovoAclBitmap
                {
                    AclBitmapKey = long.Parse(reader["AclBitmapKey"].ToString()),
                    ObjectKey = (reader["ObjectKey"] == DBNull.Value ? (long?)null : long.Parse(reader["ObjectKey"].ToString())),
                    ObjectType = (reader["ObjectType"] == DBNull.Value ? (int?)null : int.Parse(reader["ObjectType"].ToString())),
                    UserKey = (reader["UserKey"] == DBNull.Value ? (long?)null : long.Parse(reader["UserKey"].ToString())),
                    Privilege = (reader["Privilege"] == DBNull.Value ? (long?)null : long.Parse(reader["Privilege"].ToString())),
                    ProductKey = (reader["ProductKey"] == DBNull.Value ? (int?)null : int.Parse(reader["ProductKey"].ToString())),
                    BitmapData = (reader["BitmapData"] == DBNull.Value ? null : (byte[])reader["BitmapData"])
                };

                result.Add(velvovoAclBitmap);
            }
            return result;
        }

        //Checks a comma separated list of numeric keys and rebuilds it from the parsed values
        private static string ToKeyList(string keys)
        {
            // Null or empty input is returned unchanged, which leaves an empty "in ()" list in the
            // callers' SQL.
            if (string.IsNullOrEmpty(keys)) return keys;
            // Each key is parsed as a long and written back, so only numeric keys reach the SQL
            // text and a non-numeric entry throws a FormatException. For example " 12, 7" becomes
            // "12,7".
            return string.Join(",", keys.Split(',').Select(key => long.Parse(key.Trim()).ToString()));
        }

        //Queries the ACL bitmaps of a user into a dataSet
        public override DataSet Query1DataSet(object param0)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    DataSet dss = new DataSet();
                    // The parameter is converted to text and parsed as a long before it goes into
                    // the SQL, so a non-numeric value throws instead of reaching the query. The
                    // table is added under the name "VelvovoAclBitmap".
                    dss.Tables.Add(TrsGenericConnectCommand1Param("Query1DataSet", CommandType.Text, String.Format("select * from velvovo_aclbitmap where userkey = {0}", long.Parse(Convert.ToString(param0))), QueryTableDelegate, "VelvovoAclBitmap"));

                    return dss;
                }
                catch (Exception ex)
                {
                    if(Log.IsErrorEnabled) Log.Error("Query1DataSet threw exception", ex);
                    
                    CustomErrorDetail errorInformation = new CustomErrorDetail("Query1DataSet threw exception", ex.Message);
                    throw new Exception(errorInformation.ErrorString);
                }
            }
        }

        
        /// <summary>
        /// Gets the list of ACL bitmaps of the object provided for all the users specified
        /// </summary>
        /// <param name="userKey">CS list of user keys.  The format is <user key1>,<user key2>....</param>
        /// <param name="submissionKey">Submission Key</param>
        /// <param name="objectType">CS list of the type of objects queried.  The format is <objectType1>,<objectType2>....</param>
        /// <returns>List of ACL bitmaps</returns>
        public DataTable GetAclBitmapByUserAndSubmission(string userKey, long submissionKey, string objectType)
        {
            #region Logger
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetAclBitmapByUserAndSubmission"))
            {
                #endregion

                try
                {
                    // Both comma-separated lists go through ToKeyList so only parsed numbers end
                    // up inside the "in" clauses; the submission key is placed in ObjectKey.
                    string sql = string.Format(
                        "select * from velvovo_aclbitmap where UserKey in ({0}) and ObjectKey = {1} and ObjectType in ({2})",
                        ToKeyList(userKey), submissionKey, ToKeyList(objectType));
                    return TrsGenericConnectCommand1Param("GetAclBitmapByUserAndSubmission", CommandType.Text, sql,
                                                    QueryTableDelegate, "VelvovoAclBitmap");
                }
                catch (Exception ex)
                {
                    if(Log.IsErrorEnabled) Log.Error("GetAclBitmapByUserAndSubmission threw exception: ", ex);
                    
                    CustomErrorDetail errorInformation = new CustomErrorDetail("GetAclBitmapByUserAndSubmission threw exception", ex.Message);
                    throw new Exception(errorInformation.ErrorString);
                }
            }
        }


        /// <summary>
        /// Gets the list of ACL bitmaps of the object provided for all the users specified
        /// </summary>
        /// <param name="userKey">CS list of user keys.  The format is <user key1>,<user key2>....</param>
        /// <param name="applicationKey">Application Key</param>
        /// <param name="objectType">CS list of the type of objects queried.  The format is <objectType1>,<objectType2>....</param>
        /// <returns>List of ACL bitmaps</returns>
        public DataTable GetAclBitmapByUserAndApplication(string userKey, long applicationKey, string objectType)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetAclBitmapByUserAndApplication"))
            {

                try
                {
                    // The subquery limits ObjectKey to submissions whose ApplicationKey matches
                    // the given application, so this covers every submission of that application
                    // at once.
                    string sql = "select * from velvovo_aclbitmap where UserKey in (" + ToKeyList(userKey) + ") and ObjectType in (" +
                                 ToKeyList(objectType) + ") " +
                                 String.Format(
                                     "and ObjectKey in (select submissionkey from ectd_submission where ApplicationKey = {0})",
                                     applicationKey);
                    return TrsGenericConnectCommand1Param("GetAclBitmapByUserAndApplication", CommandType.Text, sql,
                                                    QueryTableDelegate, "VelvovoAclBitmap");
                }
                catch (Exception ex)
                {
                    if(Log.IsErrorEnabled) Log.Error("GetAclBitmapByUserAndApplication threw exception: ", ex);
                    
                    CustomErrorDetail errorInformation = new CustomErrorDetail("GetAclBitmapByUserAndApplication threw exception", ex.Message);
                    throw new Exception(errorInformation.ErrorString);
                }
            }
        }
        public IList<VelvovoAclBitmap> GetAclBitmapsBySubmission(long submissionKey, int objectType)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetAclBitmapsBySubmission"))
            {
                try
                {
                    string sql = String.Format(
                     "select * from velvovo_aclbitmap where ObjectKey = {0} and ObjectType = {1}", submissionKey, objectType);
                    var result = TrsGenericConnectCommand("Query", CommandType.Text, sql, FindDelegate);

                    // An empty list replaces the null that FindDelegate returns when nothing
                    // matches, so callers never receive null.
                    return result ?? new List<VelvovoAclBitmap>();
                }
                catch (Exception ex)
                {
                    if(Log.IsErrorEnabled) Log.Error("GetAclBitmapsBySubmission threw exception: ", ex);

                    CustomErrorDetail errorInformation = new CustomErrorDetail("GetAclBitmapsBySubmission threw exception", ex.Message);
                    throw new Exception(errorInformation.ErrorString);
                }
            }
        }

        public IList<VelvovoAclBitmap> GetAclBitmapsByUser(long userKey, int? objectType = null)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetAclBitmapsByUser"))
            {
                try
                {
                    // Without an object type, every ACL bitmap of the user is returned, whatever
                    // kind of object it belongs to.
                    string sql = objectType.HasValue ?
                     string.Format("select * from velvovo_aclbitmap where UserKey = {0} and ObjectType = {1}", userKey, objectType.Value) :
                     string.Format("select * from velvovo_aclbitmap where UserKey = {0}", userKey);

                    var result = TrsGenericConnectCommand("Query", CommandType.Text, sql, FindDelegate);

                    // Same rule as GetAclBitmapsBySubmission: no rows gives an empty list, not
                    // null.
                    return result ?? new List<VelvovoAclBitmap>();
                }
                catch (Exception ex)
                {
                    if(Log.IsErrorEnabled) Log.Error("GetAclBitmapsByUser threw exception: ", ex);

                    CustomErrorDetail errorInformation = new CustomErrorDetail("GetAclBitmapsByUser threw exception", ex.Message);
                    throw new Exception(errorInformation.ErrorString);
                }
            }
        }

        public long? DeleteByUserAndSubmission(long userKey, long submissionKey, int objectType)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside DeleteByUserAndSubmission");
            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteByUserAndSubmission"))
            {
                try
                {
                    // All three filters are required, so only that user's rows for this object and
                    // type are removed; the rows count comes back as the result.
                    string sql = String.Format("delete from velvovo_aclbitmap where UserKey = {0} and ObjectKey = {1} and ObjectType = {2}", userKey, submissionKey, objectType);
                    return TrsGenericConnectCommand("DeleteByUserAndSubmission", CommandType.Text, sql, ExecuteNoneQueryDelegate);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("DeleteByUserAndSubmission threw exception: ", ex);

                    CustomErrorDetail errorInformation = new CustomErrorDetail("DeleteByUserAndSubmission threw exception", ex.Message);
                    throw new Exception(errorInformation.ErrorString);
                }
            }
        }

        public long? DeleteBySubmission(long submissionKey, int objectType)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside DeleteBySubmission");
            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteBySubmission"))
            {
                try
                {
                    // Removes the rows of every user for this object and type; the rows count
                    // comes back as the result.
                    string sql = String.Format("delete from velvovo_aclbitmap where ObjectKey = {0} and ObjectType = {1}", submissionKey, objectType);
                    return TrsGenericConnectCommand("DeleteBySubmission", CommandType.Text, sql, ExecuteNoneQueryDelegate);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("DeleteBySubmission threw exception: ", ex);

                    CustomErrorDetail errorInformation = new CustomErrorDetail("DeleteBySubmission threw exception", ex.Message);
                    throw new Exception(errorInformation.ErrorString);
                }
            }
        }
    }
}

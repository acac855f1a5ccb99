/*
 * Stores and queries access-control entries, each linking a user or group key to an object key and
 * type with a privilege value and a product key. AddNew counts matching rows and then either runs
 * the insert stored procedure through AddNewDelegate or falls back to Update. Find reads rows
 * through FindDelegate and ReaderToList into VelvovoAclentry objects. The DataSet readers build
 * SQL text with string.Format, pass it to the inherited TrsGenericConnectCommand helpers with
 * QueryTableDelegate, and add the returned table to a new DataSet under a fixed name. Most readers
 * take a combined flag that widens the user filter from the key alone to the key plus its parent
 * keys found in velvovo_objecttree.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Reflection;
using System.Text;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using Tables = VELTATIA.TRS.DB.Interface.Tables;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Reads and writes rows of velvovo_aclentry. Every public method logs a failure and rethrows it as
    /// a plain Exception built from CustomErrorDetail, so callers never see the original exception
    /// type.
    /// </summary>
    public class AclEntryDBAccess : DBAccess, IAclEntryDBAccess
    {
        /// <summary>
        /// One logger for the class, named after the declaring type found by reflection; every
        /// method here writes its debug and error lines to it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name
        {
            get { return "ACLENTRY"; }
        }

        /// <summary>
        /// Runs the prepared insert command for one entry and returns the key that the stored
        /// procedure writes to its output parameter. Unlike the public methods, it rethrows the
        /// original exception with a bare throw, so AddNew receives the real type and stack and
        /// does the wrapping itself.
        /// </summary>
        protected Int64? AddNewDelegate(ITrsDbCommand insertCommand, VelvovoAclentry param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    // OLE DB binds these by position, so the order of Add calls must match the
                    // parameter order of spVELVOVOAclEntryInsert. The output key parameter comes
                    // first, and its value can only be read after ExecuteNonQuery.
                    IDbDataParameter aclEntryKeyParam = insertCommand.Parameters.Add("AclEntryKey", OleDbType.BigInt, 0, "AclEntryKey");
                    aclEntryKeyParam.Direction = ParameterDirection.Output;
                    insertCommand.Parameters.Add("ObjectKey", OleDbType.BigInt, 0, "ObjectKey").Value = param.ObjectKey;
                    insertCommand.Parameters.Add("ObjectType", OleDbType.BigInt, 0, "ObjectType").Value = param.ObjectType;
                    insertCommand.Parameters.Add("UserKey", OleDbType.BigInt, 0, "UserKey").Value = param.UserKey;
                    insertCommand.Parameters.Add("Privilege", OleDbType.BigInt, 0, "Privilege").Value = param.Privilege;
                    insertCommand.Parameters.Add("ProductKey", OleDbType.BigInt, 0, "ProductKey").Value = param.ProductKey;

                    insertCommand.ExecuteNonQuery();
                    // The output value is unboxed straight to long?, so if the procedure leaves it
                    // as DBNull the cast throws InvalidCastException instead of returning null.
                    return ((Nullable<long>)aclEntryKeyParam.Value);
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate(VelvovoAclentry) threw exception: ", x);
                    throw;
                }
            }
        }   
        
        /// <summary>
        /// Executes the given command and turns its reader into entries. With no rows it returns
        /// null, not an empty list, because ReaderToList only creates the list when it reads the
        /// first row.
        /// </summary>
        protected IList<VelvovoAclentry> FindDelegate(ITrsDbCommand cmd)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "FindDelegate"))
            {
                try
                {
                    return ReaderToList(cmd.ExecuteReader());
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("FindDelegate(VelvovoAclentry) threw exception: ", x);
                    throw;
                }
            }
        }
        
        /// <summary>
        /// Inserts an entry, or updates its privilege when a row with the same user key, object
        /// type and object key already exists. The return value therefore has two meanings: on
        /// insert it is the new AclEntryKey from the stored procedure, and otherwise it is the
        /// affected-row count from Update.
        /// </summary>
        public Int64? AddNew(VelvovoAclentry param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    // The existence check matches on user, object type and object key only, while
                    // the WHERE clause in Update also includes ProductKey. A null key formats as
                    // an empty string, which leaves nothing after its equals sign.
                    string queryQuery = string.Format("select count(*) from velvovo_aclentry where userkey={0} and objecttype={1} and objectkey={2}",
                                                     param.UserKey,param.ObjectType,param.ObjectKey);

                    // ExecuteScalarQueryDelegate supplies the single count value as an object.
                    object count = TrsGenericConnectCommand<object>("Query", CommandType.Text,queryQuery,ExecuteScalarQueryDelegate);
                    // The scalar is parsed through its string form, so the boxed numeric type
                    // returned for count(*) does not matter. For example, a boxed 2 parses to 2
                    // and takes the Update path.
                    int rowcount = int.Parse(count.ToString());

                    // Zero means no match, so the stored-procedure insert runs with the entry
                    // handed on to AddNewDelegate; one or more matches send the entry to Update
                    // instead.
                    if(rowcount <= 0)
                        return TrsGenericConnectCommand1Param<Int64?, VelvovoAclentry>("AddNew", CommandType.StoredProcedure, "spVELVOVOAclEntryInsert", AddNewDelegate, param);
                    else
                        return Update(param);
                }
                catch (Exception x)
                {
                    // An exception coming out of Update has already been wrapped once, so its
                    // message is wrapped a second time here.
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", x);
                    CustomErrorDetail customError = new CustomErrorDetail("AddNew threw exception", x.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns the single entry with the given key, or null when no row matches.
        /// </summary>
        public VelvovoAclentry Find(Int64 aclEntryKey)
        {
            // The key is a non-null Int64, so the formatted text always holds a number here.
            string queryQuery = string.Format("select * from velvovo_aclentry where AclEntryKey= {0}",aclEntryKey);
            using (LogTimerFactory.DatabaseRunTimer(Log, "Find"))
            {
                try
                {
                    IList<VelvovoAclentry> entries = TrsGenericConnectCommand<IList<VelvovoAclentry>>("Query", CommandType.Text,queryQuery,FindDelegate);

                // ReaderToList yields null for zero rows, so both null and empty count as not
                // found.
                if (entries == null || !entries.Any())
                {
                    return null;
                }
                else if (entries.Count != 1)
                {
                    // This is thrown inside the try, so callers receive it as the wrapped plain
                    // Exception, with this message passed into CustomErrorDetail.
                    throw new InvalidOperationException("Find retured more than one record");
                }

                return entries[0];
            }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("Find(VelvovoAclentry) threw exception: ", x);
                    CustomErrorDetail customError = new CustomErrorDetail("Find(VelvovoAclentry) threw exception", x.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Sets Privilege on every row matching user, object key, object type and product key, and
        /// returns the number of rows changed, which can be 0 or more than 1. No row is inserted
        /// when nothing matches.
        /// </summary>
        public Int64? Update(VelvovoAclentry param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Update");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    string queryQuery = string.Format("update velvovo_aclentry set Privilege={0} where UserKey = {1} and ObjectKey = {2} and ObjectType = {3} and ProductKey = {4} ",
                                                      param.Privilege, param.UserKey, param.ObjectKey, param.ObjectType, param.ProductKey);
                    // The count from ExecuteNoneQueryDelegate is an int and is widened to Int64
                    // for the return type.
                    return Convert.ToInt64(TrsGenericConnectCommand<int>("Update",CommandType.Text,queryQuery,ExecuteNoneQueryDelegate));
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", x);
                    CustomErrorDetail customError = new CustomErrorDetail("Update threw exception", x.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Deletes by primary key and returns the affected-row count; a key with no row gives 0
        /// without an error.
        /// </summary>
        public Int64? Delete(Int64 param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Delete");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Delete"))
            {
                try
                {
                    string queryQuery = string.Format("delete from velvovo_aclentry where AclEntryKey = {0}", param);
                    return Convert.ToInt64(TrsGenericConnectCommand<int>("Delete",CommandType.Text,queryQuery,ExecuteNoneQueryDelegate));
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("Delete threw exception: ", x);
                    CustomErrorDetail customError = new CustomErrorDetail("Delete threw exception", x.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Maps each reader row to a VelvovoAclentry. Every column goes through ToString and Parse,
        /// so the provider's numeric type does not matter. DBNull becomes null for every column
        /// except AclEntryKey, which is parsed without a check. ObjectType and ProductKey are
        /// parsed as int, the other keys as long.
        /// </summary>
        private IList<VelvovoAclentry> ReaderToList(IDataReader reader)
        {
            // Stays null until the first row is read, so an empty reader returns null rather than
            // an empty list; FindDelegate and Find rely on that.
            IList<VelvovoAclentry> resultList = null;
            while (reader.Read())
            {
                if (resultList == null)
                    resultList = new List<VelvovoAclentry>();

                var result = new VelvovoAclentry
                                 {
                                     AclEntryKey = long.Parse(reader["AclEntryKey"].ToString()),
                                     ObjectKey = ((reader["ObjectKey"] != DBNull.Value) ? (long.Parse(reader["ObjectKey"].ToString())) : (System.Int64?)null),
                                     ObjectType = ((reader["ObjectType"] != DBNull.Value) ? (int.Parse(reader["ObjectType"].ToString())) : (System.Int32?)null),
                                     UserKey = ((reader["UserKey"] != DBNull.Value) ? (long.Parse(reader["UserKey"].ToString())) : (System.Int64?)null),
                                     Privilege = ((reader["Privilege"] != DBNull.Value) ? (long.Parse(reader["Privilege"].ToString())) : (System.Int64?)null),
                                     ProductKey = ((reader["ProductKey"] != DBNull.Value) ? (int.Parse(reader["ProductKey"].ToString())) : (System.Int32?)null),
                                 };

                resultList.Add(result);
            }

            return resultList;
        }

        /// <summary>
        /// Deletes an entry by its AclEntryKey when that key is positive, otherwise by user key,
        /// object key and object type, and returns the affected-row count. For example, an entry
        /// with AclEntryKey 0, UserKey 7, ObjectKey 12 and ObjectType 3 runs the three-field
        /// delete, while the same entry with AclEntryKey 55 calls Delete(55) and ignores the other
        /// fields.
        /// </summary>
        public Int64? DeleteDbObject(VelvovoAclentry param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside DeleteDbObject");
            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteDbObject"))
            {
                try
                {
                    string queryQuery ;
                    // The three-field query is built before the key test but is used only in the
                    // else branch. ProductKey plays no part in it, so rows for every product
                    // match.
                    queryQuery = string.Format("delete from velvovo_aclentry where UserKey = {0} and ObjectKey = {1} and ObjectType = {2}",param.UserKey, param.ObjectKey, param.ObjectType);
                    if (param.AclEntryKey > 0)
                    {
                        // Delete wraps its own failures, so they reach the catch below already
                        // wrapped and are wrapped again there.
                        return Delete(param.AclEntryKey);
                    }
                    else
                    return Convert.ToInt64(TrsGenericConnectCommand<int>("DeleteDbObject",CommandType.Text,queryQuery,ExecuteNoneQueryDelegate));
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("DeleteDbObject threw exception: ", x);
                    CustomErrorDetail customError = new CustomErrorDetail("DeleteDbObject threw exception", x.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns every entry held directly by one key in a table named "VelvovoAclentry". Entries
        /// inherited from groups are not included.
        /// </summary>
        public override DataSet Query1DataSet(object param0)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    DataSet returnValue = new DataSet();
                    // param0 goes through Convert.ToInt64, so a boxed int, a boxed long or a
                    // numeric string all work. A null param0 converts to 0 and yields the rows for
                    // user key 0.
                    string queryQuery = string.Format("select * from velvovo_aclentry where userkey = {0} ", Convert.ToInt64(param0));
                    // The last argument is the name given to the returned table.
                    returnValue.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query1DataSet", CommandType.Text, queryQuery, QueryTableDelegate,"VelvovoAclentry"));
                    return returnValue;
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query1DataSet threw exception", x);
                    CustomErrorDetail customError = new CustomErrorDetail("Query1DataSet threw exception", x.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns only the privilege column of entries held by the key, optionally adding those
        /// held by its parents. For example, with param0 = 9 and param1 = true the text reads
        /// "userkey = 9 or userkey in (select parentkey ... where childkey = 9)".
        /// </summary>
        public override DataSet Query2DataSet(object param0, object param1)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query2DataSet"))
            {
                try
                {
                    DataSet returnValue = new DataSet();
                    // Converted once so that both placeholders below get the same number; a null
                    // param0 converts to 0.
                    long param0Temp = Convert.ToInt64(param0);
                    // param1 must be a boxed bool. The combined branch takes every parent of the
                    // key in velvovo_objecttree, with no filter on parent or child type. Both uses of
                    // the key get the same value.
                    string queryQuery = (bool)param1 ?
                        (string.Format("select privilege from velvovo_aclentry where userkey = {0} or userkey in (select parentkey from velvovo_objecttree where childkey = {1})", param0Temp, param0Temp)) :
                        (string.Format("select privilege from velvovo_aclentry where userkey = {0} ", param0Temp));
                    // Combined results can hold repeated privilege values, one per matching entry,
                    // because the query has no distinct.
                    returnValue.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query2DataSet", CommandType.Text, queryQuery, QueryTableDelegate, "VelvovoAclentry"));
                    return returnValue;
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query2DataSet threw exception", x);
                    CustomErrorDetail customError = new CustomErrorDetail("Query2DataSet threw exception", x.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns the privilege values a key holds on one object, given by param1 as the object
        /// key and param2 as the object type, while param3 chooses whether group entries are added.
        /// Because of the direct casts, param1 must be a boxed long, param2 a boxed int and param3
        /// a boxed bool. A boxed int passed as param1 throws InvalidCastException, which is wrapped
        /// like any other failure.
        /// </summary>
        public override DataSet Query4DataSet(object param0, object param1, object param2, object param3)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query4DataSet"))
            {
                try
                {
                    // Only param0 goes through Convert.ToInt64, so it alone accepts any
                    // convertible value.
                    long param0Temp = Convert.ToInt64(param0);
                    long param1Temp = (long)param1;
                    int param2Temp = (int)param2;
                    DataSet returnValue = new DataSet();
                    string queryQuery;
                    // In the combined branch the three pieces join into one statement. The group
                    // part adds entries of groups that are not deleted, whose Status is not
                    // UserDisabled, and that are user-group parents of the key in
                    // velvovo_objecttree. The parenthesis opened after "and (" in the first piece
                    // is closed in the third.
                    queryQuery = (bool)param3 ?
                        (string.Format("select privilege from velvovo_aclentry where objecttype = {0} and objectkey = {1} and (userkey = {2} ", param2Temp, param1Temp, param0Temp) +
                        string.Format("or userkey in (select userkey from velvovo_usergroup where isdeleted = 0 and Status <> {0} and userkey in ", (long)OpenTextSecurityStatus.UserDisabled) +
                        string.Format("(select parentkey from velvovo_objecttree where childkey = {0} and parenttype = {1} and childtype = {2}))) ",
                            param0Temp, Convert.ToInt32(Tables.ObjectType.UserGroup), Convert.ToInt32(Tables.ObjectType.User))) :
                        (string.Format("select privilege from velvovo_aclentry where objecttype = {0} and objectkey = {1} and userkey = {2} ",
                                        param2Temp, param1Temp, param0Temp));
                    returnValue.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query4DataSet", CommandType.Text, queryQuery, QueryTableDelegate, "VelvovoAclentry"));
                    return returnValue;
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query4DataSet threw exception", x);
                    CustomErrorDetail customError = new CustomErrorDetail("Query4DataSet threw exception", x.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns the distinct negative object keys of report-type entries held by the key, or,
        /// with iscombined, also by its user-group parents.
        /// </summary>
        public DataSet GetObjectKey(Int64 userkey, bool iscombined)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetObjectKey"))
            {
                try
                {
                    if (Log.IsErrorEnabled) Log.Error("inside function GetObjectKey");
                    DataSet returnValue = new DataSet();
                    // The text ends in "and ", so one of the branches below has to complete the
                    // condition.
                    string queryQuery = string.Format("select distinct objectkey from velvovo_aclentry B where B.objecttype = {0} and b.objectkey < 0  and ",
                                                        Convert.ToInt64(Tables.ObjectType.Reports));
                    if (iscombined)
                    {
                        // {0} appears twice, so the same user key fills both the direct match and
                        // the childkey lookup.
                        queryQuery += string.Format("(b.userkey = {0} or b.userkey in (select parentkey from velvovo_objecttree where childkey = {0} and parenttype = {1} and childtype = {2}))",
                                                        userkey,Convert.ToInt64(Tables.ObjectType.UserGroup), Convert.ToInt64(Tables.ObjectType.User));
                    }
                    else
                    {
                        queryQuery += string.Format("b.userkey = {0}",userkey);
                    }
                    // The table is named velvovo_report even though its rows come from
                    // velvovo_aclentry.
                    returnValue.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("GetObjectKey", CommandType.Text, queryQuery, QueryTableDelegate, "velvovo_report"));
                    return returnValue;
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetObjectKey threw exception", x);
                    CustomErrorDetail customError = new CustomErrorDetail("GetObjectKey threw exception", x.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns full entry rows at product key 1 for three kinds of object: every library-type
        /// entry whatever its key, application-type entries for appid, and submission-type entries
        /// whose key is a submission of appid in ectd_submission.
        /// </summary>
        public DataSet GetSubmissionPriv(long securityId, bool combined, long appid)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetSubmissionPriv"))
            {
                try
                {
                    DataSet returnValue = new DataSet();
                    string queryQuery = string.Format("select * from VELVOVO_aclentry c where (c.objectType = {0} or (c.objecttype = {1} and c.objectkey = {2}) or (c.objecttype = {3} and c.objectkey in (select submissionkey from ectd_submission where applicationkey = {4}))) and c.productkey = 1 and ",
                                                        Convert.ToInt32(Tables.ObjectType.Library), Convert.ToInt32(Tables.ObjectType.Application), appid, Convert.ToInt32(Tables.ObjectType.Submission), appid);
                    // Without combined only the key's own entries are returned; with it, the
                    // entries of each user-group parent of the key are added.
                    if (combined)
                    {
                        queryQuery += string.Format("(c.userkey in (select parentkey from VELVOVO_ObjectTree where childkey = {0} and parenttype = {1} and childtype = {2} ) or c.userkey = {3})",
                            securityId, Convert.ToInt32(Tables.ObjectType.UserGroup), Convert.ToInt32(Tables.ObjectType.User), securityId);
                    }
                    else
                    {
                        queryQuery += string.Format("c.userkey = {0}", securityId);
                    }
                    returnValue.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("GetSubmissionPriv", CommandType.Text, queryQuery, QueryTableDelegate, "VelvovoAclentry"));
                    return returnValue;
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetSubmissionPriv threw exception", x);
                    CustomErrorDetail customError = new CustomErrorDetail("GetSubmissionPriv threw exception", x.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns entries for one product whose object type is in objectTypes, held by the key or,
        /// when isUser and combined are both true, also by its user-group parents. productId comes
        /// from the caller here, unlike the methods below that use product key 1.
        /// </summary>
        public DataSet GetPrivilegeDataSet(Int64 userKey, bool isUser, bool combined, Int64 productId, int[] objectTypes)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetPrivilegeDataSet"))
            {
                try
                {
                    DataSet returnValue = new DataSet();
                    StringBuilder objTypes = new StringBuilder();

                    // Builds a comma-separated list. For example, {3, 5, 8} gives "3,5,8," and
                    // TrimEnd removes the last comma to leave "3,5,8". An empty array leaves the
                    // IN list empty, and a null array throws at the foreach and is wrapped by the
                    // catch.
                    foreach (int i in objectTypes)
                    {
                        objTypes.Append(i);
                        objTypes.Append(",");
                    }
                    
                    string tempObjTypes = objTypes.ToString().TrimEnd(',');
                    
                    string queryQuery = string.Format("select * from VELVOVO_aclentry c where c.objecttype in ({0}) and c.productkey = {1} and ", tempObjTypes, productId);
                    // The non-short-circuit & evaluates both flags, which gives the same result as
                    // && for two bools. If either flag is false, only the key's own entries are
                    // selected.
                    if (isUser & combined)
                    {
                        queryQuery += string.Format("(c.userkey in (select parentkey from VELVOVO_ObjectTree where childkey = {0} and parenttype = {1} and childtype = {2} ) or c.userkey = {3})",
                            userKey, Convert.ToInt32(Tables.ObjectType.UserGroup), Convert.ToInt32(Tables.ObjectType.User), userKey);
                    }
                    else
                    {
                        queryQuery += string.Format("c.userkey = {0}",userKey);
                    }
                    returnValue.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("GetPrivilegeDataSet", CommandType.Text, queryQuery, QueryTableDelegate, "VelvovoAclentry"));
                    return returnValue;
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetPrivilegeDataSet threw exception", x);
                    CustomErrorDetail customError = new CustomErrorDetail("GetPrivilegeDataSet threw exception", x.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Joins ectd_application to entries of application type, leaves out applications marked
        /// deleted, and can narrow the result to one application by name or key.
        /// </summary>
        public DataSet GetApplicationPrivilege(Int64 userKey, bool isUser, bool combined, object appNameorKey)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetApplicationPrivilege"))
            {
                try
                {
                    DataSet returnValue = new DataSet();
                    // Turns combined off for a non-user key. The test below also requires isUser,
                    // so both guards lead to the direct-key filter.
                    if (!isUser)
                        combined = false;
                    string queryQuery = string.Format("select * from ectd_application a, VELVOVO_aclentry c where a.IsDeleted = 0 and c.objecttype = {0} and a.applicationkey = c.objectkey and ",
                                                        Convert.ToInt32(Tables.ObjectType.Application));
                    // A null appNameorKey adds no application filter, so every non-deleted
                    // application with a matching entry is returned.
                    if (appNameorKey != null)
                    {
                        // A string is treated as the name: each single quote is doubled before the
                        // value is placed between quotes, so A'B becomes 'A''B'. Any other object
                        // is treated as the key and written through its ToString.
                        if(appNameorKey is string) 
                            queryQuery += string.Format(" a.applicationname = '{0}' and ", ((string)appNameorKey).Replace("'", "''"));
                        else
                            queryQuery += string.Format(" a.applicationkey = {0} and ", appNameorKey);
                    }
                    if (isUser & combined)
                    {
                        queryQuery += string.Format("(c.userkey in (select parentkey from VELVOVO_ObjectTree where childkey = {0} and parenttype = {1} and childtype = {2} ) or c.userkey = {3})",
                            userKey, Convert.ToInt32(Tables.ObjectType.UserGroup), Convert.ToInt32(Tables.ObjectType.User), userKey);
                    }
                    else
                    {
                        queryQuery += string.Format("c.userkey = {0}", userKey);
                    }

                    returnValue.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("GetApplicationPrivilege", CommandType.Text, queryQuery, QueryTableDelegate, "VelvovoAclentry"));
                    return returnValue;
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetApplicationPrivilege threw exception", x);
                    CustomErrorDetail customError = new CustomErrorDetail("GetApplicationPrivilege threw exception", x.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Runs the same query as GetApplicationPrivilege, except that includeDeleted drops the
        /// IsDeleted filter so that entries on deleted applications are returned as well.
        /// </summary>
        public DataSet GetApplicationPrivilegeAndDeleted(Int64 userKey, bool isUser, bool combined, object appNameorKey, bool includeDeleted)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetApplicationPrivilegeAndDeleted"))
            {
                try
                {
                    DataSet returnValue = new DataSet();
                    if (!isUser)
                        combined = false;
                    string queryQuery = string.Empty;
                    
                    // The two statement heads differ only in "a.IsDeleted = 0 and"; both end in
                    // "and " so the filters appended below can follow.
                    if (includeDeleted)
                    {
                        queryQuery = string.Format("select * from ectd_application a, VELVOVO_aclentry c where c.objecttype = {0} and a.applicationkey = c.objectkey and ",
                                                        Convert.ToInt32(Tables.ObjectType.Application));
                    }
                    else
                    {
                        queryQuery = string.Format("select * from ectd_application a, VELVOVO_aclentry c where a.IsDeleted = 0 and c.objecttype = {0} and a.applicationkey = c.objectkey and ",
                                                        Convert.ToInt32(Tables.ObjectType.Application));
                    }
                    
                    if (appNameorKey != null)
                    {
                        if(appNameorKey is string) 
                            queryQuery += string.Format(" a.applicationname = '{0}' and ", ((string)appNameorKey).Replace("'", "''"));
                        else
                            queryQuery += string.Format(" a.applicationkey = {0} and ", appNameorKey);
                    }
                    if (isUser & combined)
                    {
                        queryQuery += string.Format("(c.userkey in (select parentkey from VELVOVO_ObjectTree where childkey = {0} and parenttype = {1} and childtype = {2} ) or c.userkey = {3})",
                            userKey, Convert.ToInt32(Tables.ObjectType.UserGroup), Convert.ToInt32(Tables.ObjectType.User), userKey);
                    }
                    else
                    {
                        queryQuery += string.Format("c.userkey = {0}", userKey);
                    }

                    returnValue.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("GetApplicationPrivilegeAndDeleted", CommandType.Text, queryQuery, QueryTableDelegate, "VelvovoAclentry"));
                    return returnValue;
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetApplicationPrivilegeAndDeleted threw exception", x);
                    CustomErrorDetail customError = new CustomErrorDetail("GetApplicationPrivilegeAndDeleted threw exception", x.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns, at product key 1, library-type entries of any key, the application-type entry
        /// for appid and the submission-type entry for the single submission subid, for the key or
        /// also its groups.
        /// </summary>
        public DataSet GetAllPrivilgeDataSet(Int64 userKey, bool combined, long appid, long subid)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetAllPrivilgeDataSet"))
            {
                try
                {
                    DataSet returnValue = new DataSet();
                    string queryQuery = string.Format("select * from VELVOVO_aclentry c where (c.objectType = {0} or (c.objecttype = {1} and c.objectkey = {2}) or (c.objecttype = {3} and c.objectkey = {4})) and c.productkey = 1 and ",
                                                        Convert.ToInt32(Tables.ObjectType.Library), Convert.ToInt32(Tables.ObjectType.Application), appid, Convert.ToInt32(Tables.ObjectType.Submission), subid);
                    if (combined)
                    {
                        queryQuery += string.Format("(c.userkey in (select parentkey from VELVOVO_ObjectTree where childkey = {0} and parenttype = {1} and childtype = {2} ) or c.userkey = {3})",
                            userKey, Convert.ToInt32(Tables.ObjectType.UserGroup), Convert.ToInt32(Tables.ObjectType.User), userKey);
                    }
                    else
                    {
                        queryQuery += string.Format("c.userkey = {0}", userKey);
                    }

                    returnValue.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("GetAllPrivilgeDataSet", CommandType.Text, queryQuery, QueryTableDelegate, "VelvovoAclentry"));
                    return returnValue;
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAllPrivilgeDataSet threw exception", x);
                    CustomErrorDetail customError = new CustomErrorDetail("GetAllPrivilgeDataSet threw exception", x.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Uses the same structure as GetAllPrivilgeDataSet without the key filters, returning
        /// library, application and submission entries of any object key at product key 1.
        /// </summary>
        public DataSet GetAllPrivilgeDataSetWithoutApplication(Int64 userKey, bool combined)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetAllPrivilgeDataSetWithoutApplication"))
            {
                try
                {
                    DataSet returnValue = new DataSet();
                    string queryQuery = string.Format("select * from VELVOVO_aclentry c where (c.objectType = {0} or (c.objecttype = {1}) or (c.objecttype = {2})) and c.productkey = 1 and ",
                                                        Convert.ToInt32(Tables.ObjectType.Library), Convert.ToInt32(Tables.ObjectType.Application), Convert.ToInt32(Tables.ObjectType.Submission));
                    if (combined)
                    {
                        queryQuery += string.Format("(c.userkey in (select parentkey from VELVOVO_ObjectTree where childkey = {0} and parenttype = {1} and childtype = {2}) or c.userkey = {3})",
                            userKey, Convert.ToInt32(Tables.ObjectType.UserGroup), Convert.ToInt32(Tables.ObjectType.User), userKey);
                    }
                    else
                    {
                        queryQuery += string.Format("c.userkey = {0}", userKey);
                    }

                    // The name GetAllPrivilgeDataSet is passed to the helper here and appears in
                    // the error messages below, so this method's log lines read like those of
                    // GetAllPrivilgeDataSet.
                    returnValue.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("GetAllPrivilgeDataSet", CommandType.Text, queryQuery, QueryTableDelegate, "VelvovoAclentry"));
                    return returnValue;
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAllPrivilgeDataSet threw exception", x);
                    CustomErrorDetail customError = new CustomErrorDetail("GetAllPrivilgeDataSet threw exception", x.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns library-type entries of any key plus the application-type entry for appid, all
        /// at product key 1.
        /// </summary>
        public DataSet GetApplicationPriv(Int64 userKey, bool combined, long appid)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetApplicationPriv"))
            {
                try
                {
                    DataSet returnValue = new DataSet();
                    string queryQuery = string.Format("select * from VELVOVO_aclentry c where ((c.objecttype = {0}) or (c.objecttype = {1} and c.objectkey = {2} )) and c.productkey = 1 and ",
                                                        Convert.ToInt32(Tables.ObjectType.Library), Convert.ToInt32(Tables.ObjectType.Application), appid);
                    if (combined)
                    {
                        queryQuery += string.Format("(c.userkey in (select parentkey from VELVOVO_ObjectTree where childkey = {0} and parenttype = {1} and childtype = {2} ) or c.userkey = {3})",
                            userKey, Convert.ToInt32(Tables.ObjectType.UserGroup), Convert.ToInt32(Tables.ObjectType.User), userKey);
                    }
                    else
                    {
                        queryQuery += string.Format("c.userkey = {0}", userKey);
                    }

                    returnValue.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("GetApplicationPriv", CommandType.Text, queryQuery, QueryTableDelegate, "VelvovoAclentry"));
                    return returnValue;
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetApplicationPriv threw exception", x);
                    CustomErrorDetail customError = new CustomErrorDetail("GetApplicationPriv threw exception", x.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Joins ectd_submission to submission-type entries for the submissions of appid. In this
        /// method combined comes before isUser in the parameter list, the reverse of
        /// GetPrivilegeDataSet and GetApplicationPrivilege.
        /// </summary>
        public DataSet GetSubmissionPrivilege(Int64 userKey, bool combined, bool isUser, long appid)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetSubmissionPrivilege"))
            {
                try
                {
                    DataSet returnValue = new DataSet();
                    string queryQuery = string.Format("select * from ectd_submission a, VELVOVO_aclentry c where a.applicationkey = {0} and c.objecttype = {1} and a.submissionkey = c.objectkey and ",
                                                        appid, Convert.ToInt32(Tables.ObjectType.Submission));
                    if (isUser & combined)
                    {
                        // userKey is passed twice here to fill {0} and {1}, where the other
                        // methods reuse {0}.
                        queryQuery += string.Format("(c.userkey = {0} or c.userkey in (select parentkey from VELVOVO_ObjectTree where childkey = {1} and parenttype = {2} and childtype = {3} ))", userKey, userKey,
                            Convert.ToInt32(Tables.ObjectType.UserGroup), Convert.ToInt32(Tables.ObjectType.User));
                    }
                    else
                    {
                        queryQuery += string.Format("c.userkey = {0}", userKey);
                    }
                    returnValue.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("GetSubmissionPrivilege", CommandType.Text, queryQuery, QueryTableDelegate, "VelvovoAclentry"));
                    return returnValue;
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetSubmissionPrivilege threw exception", x);
                    CustomErrorDetail customError = new CustomErrorDetail("GetSubmissionPrivilege threw exception", x.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns every library, application and submission entry of one product for all keys,
        /// with no user filter.
        /// </summary>
        public DataSet GetEctdAclEntriesByProduct(Int64 productId)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetEctdAclEntriesByProduct");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetEctdAclEntriesByProduct"))
            {
                try
                {
                    DataSet returnValue = new DataSet();
                    // The result table is named "Privileges" here, not "VelvovoAclentry" as in the
                    // per-user queries, and callers that look tables up by name depend on this.
                    string queryQuery = string.Format("select * from VELVOVO_aclentry where objecttype in ({0},{1},{2}) and productkey = {3} ",
                                                        Convert.ToInt32(Tables.ObjectType.Library), Convert.ToInt32(Tables.ObjectType.Application)
                                                        , Convert.ToInt32(Tables.ObjectType.Submission), productId);
                    returnValue.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("GetEctdAclEntriesByProduct", CommandType.Text, queryQuery, QueryTableDelegate, "Privileges"));
                    return returnValue;
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetEctdAclEntriesByProduct threw exception: ", x);
                    CustomErrorDetail customError = new CustomErrorDetail("GetEctdAclEntriesByProduct threw exception", x.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns every publication-type and connection-type entry of one product for all keys, in
        /// a table named Privileges.
        /// </summary>
        public DataSet GetPubAclEntriesByProduct(Int64 productId)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetPubAclEntriesByProduct");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetPubAclEntriesByProduct"))
            {
                try
                {
                    DataSet returnValue = new DataSet();
                    string queryQuery = string.Format("select * from VELVOVO_aclentry where objecttype in ({0},{1}) and productkey = {2} ",
                                                        Convert.ToInt32(Tables.ObjectType.Publication), Convert.ToInt32(Tables.ObjectType.Connection), productId);
                    returnValue.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("GetPubAclEntriesByProduct", CommandType.Text, queryQuery, QueryTableDelegate, "Privileges"));
                    return returnValue;
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetPubAclEntriesByProduct threw exception: ", x);
                    CustomErrorDetail customError = new CustomErrorDetail("GetPubAclEntriesByProduct threw exception", x.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Joins ipub_publication to publication-type entries and skips deleted publications. With
        /// isUser and combined it also includes the key's user-group parents, and {0} is reused for
        /// the direct match.
        /// </summary>
        public DataSet GetPublicationPrivileges(Int64 userId, bool isUser, bool combined)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetPublicationPrivileges");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetPublicationPrivileges"))
            {
                try
                {
                    DataSet returnValue = new DataSet();
                    string queryQuery = string.Format("select * from ipub_publication a, velvovo_aclentry c where a.IsDeleted = 0 and c.objecttype = {0} and a.publicationkey = c.objectkey and ",
                                                        Convert.ToInt32(Tables.ObjectType.Publication));
                    if (isUser & combined)
                    {
                        queryQuery += string.Format("(c.userkey in (select parentkey from velvovo_objecttree where childkey = {0} and parenttype = {1} and childtype = {2}) or c.userkey = {0})",
                            userId, Convert.ToInt32(Tables.ObjectType.UserGroup), Convert.ToInt32(Tables.ObjectType.User));
                    }
                    else
                    {
                        queryQuery += string.Format("c.userkey = {0}", userId);
                    }

                    returnValue.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("GetPublicationPrivileges", CommandType.Text, queryQuery, QueryTableDelegate, "Privileges"));
                    return returnValue;
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetPublicationPrivileges threw exception: ", x);
                    CustomErrorDetail customError = new CustomErrorDetail("GetPublicationPrivileges threw exception", x.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Returns two tables. tbLeafExtendedAccess lists the UserKey and ObjectKey of leaf-node
        /// entries with Privilege 1 whose leaf belongs to a submission of appid, and
        /// tbFolderExtendedAccess does the same for folder nodes through ECTD_FOLDERNODE.
        /// </summary>
        public DataSet GetExtendedAccessDataSet(long securityId, bool combined, long appid)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside GetExtendedAccessDataSet");
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetExtendedAccessDataSet"))
            {
                try
                {
                    DataSet returnValue = new DataSet();
                    // The user filter is built once and placed into both statements, so both
                    // tables use the same set of keys. In this method the child and parent types
                    // are written as literal numbers instead of being taken from
                    // Tables.ObjectType.
                    string userFilter = combined ?
                        string.Format("(a.userkey = {0} OR a.userkey IN (SELECT parentkey FROM velvovo_objecttree WHERE childkey = {1} AND childtype = {2} AND parenttype = {3}))", securityId, securityId, 1, 2) :
                        string.Format("a.userkey = {0}", securityId);

                    // Both statements select only UserKey and ObjectKey, so each resulting table
                    // has just those two columns.
                    string queryQuery = string.Format(@"SELECT a.UserKey, a.ObjectKey
                FROM VELVOVO_aclentry a 
                WHERE {0} AND a.Privilege = 1 
                    AND ((a.ObjectType = {1} AND a.ObjectKey IN (SELECT l.LeafNodeKey FROM ECTD_LEAFNODE l JOIN ECTD_SUBMISSION s ON s.SubmissionKey = l.SubmissionKey WHERE s.ApplicationKey = {2})))",
                                            userFilter, (long)Tables.ObjectType.LeafNode, appid);
                    string queryQuery1 =string.Format(@"SELECT a.UserKey, a.ObjectKey
                    FROM VELVOVO_aclentry a 
                    WHERE {0} AND a.Privilege = 1 
                        AND ((a.ObjectType = {1} AND a.ObjectKey IN (SELECT f.FolderNodeKey FROM ECTD_FOLDERNODE f JOIN ECTD_SUBMISSION s ON s.SubmissionKey = f.SubmissionKey WHERE s.ApplicationKey = {2})))",
                                              userFilter, (long)Tables.ObjectType.FolderNode, appid);
                    
                    // The tables are added leaf first, then folder, and each comes from its own
                    // helper call. If the second call fails, the first table is discarded and the
                    // method throws.
                    returnValue.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("GetExtendedAccessDataSet", CommandType.Text, queryQuery, QueryTableDelegate, "tbLeafExtendedAccess"));
                    returnValue.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("GetExtendedAccessDataSet", CommandType.Text, queryQuery1, QueryTableDelegate, "tbFolderExtendedAccess"));

                    return returnValue;
                }
                catch (Exception x)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetExtendedAccessDataSet threw exception: ", x);
                    CustomErrorDetail customError = new CustomErrorDetail("GetExtendedAccessDataSet threw exception", x.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }
    }
}

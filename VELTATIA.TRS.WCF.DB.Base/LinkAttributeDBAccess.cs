/*
 * Reads and writes rows of the LM_LINKATTRIBUTE table through the inherited DBAccess helpers. Each
 * public method runs inside a database run timer. It passes command text or a stored procedure
 * name, together with one of the protected delegates, to a TrsGenericConnectCommand helper, and
 * that delegate binds parameters to the command it is given and executes it. Delegates log
 * failures and rethrow them unchanged. Public methods log them again and throw a new plain
 * Exception whose message is built by CustomErrorDetail. Delete always throws, and UpdateObject
 * and Query2DataSet format checked caller text into the SQL, while the other methods send their
 * values as OleDb parameters.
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
using System.Reflection;
using System.Text.RegularExpressions;

namespace VELTATIA.TRS.WCF.DB.Base
{
    public class LinkAttributeDBAccess : DBAccess, ILinkAttributeDBAccess
    {
        /// <summary>
        /// One logger shared by every instance and named after the declaring type; the timers and
        /// every error path below write to it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType); 

        public override string Name
        {
            get { return "LINKATTRIBUTE"; }
        }

       #region TrsGenericDelegates

            /// <summary>
            /// Delegate for AddNew: it binds the insert procedure's parameters and returns the key
            /// the procedure leaves in the output parameter. The OleDb provider binds stored
            /// procedure parameters by position, not by name, so the order of these Add calls must
            /// match the procedure's parameter list.
            /// </summary>
            protected long? AddNewDelegate(ITrsDbCommand cmd, LmLinkattribute param)
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
                {
                    try
                    {
                        IDbDataParameter stLinkattributekey = cmd.Parameters.Add("LINKATTRIBUTE_KEY", OleDbType.BigInt, 0, "LINKATTRIBUTE_KEY");
                        // The output parameter is added first and given no Value; whatever the
                        // procedure writes to it is read back after execution.
                        stLinkattributekey.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add("HYPERLINK_KEY", OleDbType.BigInt, 0, "HYPERLINK_KEY").Value=param.HyperlinkKey;
                        cmd.Parameters.Add("AUTHOR", OleDbType.VarWChar, 100, "AUTHOR").Value=param.Author;
                        cmd.Parameters.Add("OWNER", OleDbType.VarWChar, 100, "OWNER").Value=param.Owner;
                        cmd.Parameters.Add("APPCATEGORY", OleDbType.VarWChar, 40, "APPCATEGORY").Value=param.Appcategory;
                        cmd.Parameters.Add("KEYWORD", OleDbType.VarWChar, 100, "KEYWORD").Value=param.Keyword;
                        cmd.Parameters.Add("STATUS", OleDbType.BigInt, 0, "STATUS").Value=param.Status;
                        cmd.Parameters.Add("READONLY", OleDbType.BigInt, 0, "READONLY").Value=param.Readonly;
                        cmd.Parameters.Add("SHARELINK", OleDbType.BigInt, 0, "SHARELINK").Value=param.Sharelink;
                        cmd.Parameters.Add("ISRECONCILED", OleDbType.BigInt, 0, "ISRECONCILED").Value=param.Isreconciled;
                        cmd.Parameters.Add("ISMIGRATE", OleDbType.BigInt, 0, "ISMIGRATE").Value=param.Ismigrate;
                        cmd.ExecuteNonQuery();
                        // The unboxing cast succeeds only for a boxed long or null; a DBNull left
                        // in the output would make it throw InvalidCastException.
                        return (long?)stLinkattributekey.Value;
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
            /// Delegate for Update: it binds the same value parameters as AddNewDelegate, in the
            /// same order but with no key parameter, and returns the provider's affected-row count
            /// widened from int to long?.
            /// </summary>
            protected long? UpdateDelegate(ITrsDbCommand cmd, LmLinkattribute param)
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
                {
                    try
                    {
                        cmd.Parameters.Add("HYPERLINK_KEY", OleDbType.BigInt, 0, "HYPERLINK_KEY").Value=param.HyperlinkKey;
                        cmd.Parameters.Add("AUTHOR", OleDbType.VarWChar, 100, "AUTHOR").Value=param.Author;
                        cmd.Parameters.Add("OWNER", OleDbType.VarWChar, 100, "OWNER").Value=param.Owner;
                        cmd.Parameters.Add("APPCATEGORY", OleDbType.VarWChar, 40, "APPCATEGORY").Value=param.Appcategory;
                        cmd.Parameters.Add("KEYWORD", OleDbType.VarWChar, 100, "KEYWORD").Value=param.Keyword;
                        cmd.Parameters.Add("STATUS", OleDbType.BigInt, 0, "STATUS").Value=param.Status;
                        cmd.Parameters.Add("READONLY", OleDbType.BigInt, 0, "READONLY").Value=param.Readonly;
                        cmd.Parameters.Add("SHARELINK", OleDbType.BigInt, 0, "SHARELINK").Value=param.Sharelink;
                        cmd.Parameters.Add("ISRECONCILED", OleDbType.BigInt, 0, "ISRECONCILED").Value=param.Isreconciled;
                        cmd.Parameters.Add("ISMIGRATE", OleDbType.BigInt, 0, "ISMIGRATE").Value=param.Ismigrate;
                        return cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        if (Log.IsErrorEnabled)
                            Log.Error("UpdateDelegate threw exception: ", ex);
                        throw;
                    }
                }
            }
            
            /// <summary>
            /// Delegate for Find: it binds the key to the single ? placeholder and maps at most one
            /// row. It returns null when the query yields no row, and the break ignores any further
            /// rows.
            /// </summary>
            protected LmLinkattribute FindDelegate(ITrsDbCommand cmd, long param)
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "FindDelegate"))
                {
                    try
                    {
                        cmd.Parameters.Add("LINKATTRIBUTE_KEY", OleDbType.BigInt, 0, "LINKATTRIBUTE_KEY").Value = param;
                        LmLinkattribute rValue = null;
                        
                        using (IDataReader dataReader = cmd.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                // Text columns map NULL to "" and STATUS maps it to null, but the
                                // other numeric columns go through long.Parse, where a NULL
                                // becomes an empty string and throws FormatException. For example,
                                // STATUS NULL gives Status null, while READONLY NULL makes the
                                // whole Find fail.
                                rValue = new LmLinkattribute
                                {
                                    LinkattributeKey= long.Parse(dataReader ["LINKATTRIBUTE_KEY"].ToString()),
                                    HyperlinkKey= long.Parse(dataReader ["HYPERLINK_KEY"].ToString()),
                                    Author = (dataReader["AUTHOR"]==DBNull.Value) ? "" : dataReader["AUTHOR"].ToString(),
                                    Owner = (dataReader["OWNER"]==DBNull.Value) ? "" : dataReader["OWNER"].ToString(),
                                    Appcategory = (dataReader["APPCATEGORY"]==DBNull.Value) ? "" : dataReader["APPCATEGORY"].ToString(),
                                    Keyword = (dataReader["KEYWORD"]==DBNull.Value) ? "" : dataReader["KEYWORD"].ToString(),
                                    Status = (dataReader["STATUS"]!=DBNull.Value) ? long.Parse(dataReader["STATUS"].ToString()) : (long?)null,
                                    Readonly= long.Parse(dataReader ["READONLY"].ToString()),
                                    Sharelink= long.Parse(dataReader ["SHARELINK"].ToString()),
                                    Isreconciled= long.Parse(dataReader ["ISRECONCILED"].ToString()),
                                    Ismigrate= long.Parse(dataReader ["ISMIGRATE"].ToString())
                                };
                                break;
                            }
                        }
                        return rValue;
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
            /// Delegate for UpdateObject: the SQL arrives with its values already formatted in, so
            /// it only executes the command and returns the affected-row count.
            /// </summary>
            protected int UpdateObjectDelegate(ITrsDbCommand cmd)
            {
                using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateObjectDelegate"))
                {
                    try
                    {
                        return cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        if (Log.IsErrorEnabled)
                            Log.Error("UpdateObjectDelegate threw exception: ", ex);
                        throw;
                    }
                }
            }
        #endregion
         
       /// <summary>
       /// Inserts one link attribute through prLMLinkAttrEntryInsert and returns the key read from
       /// its output parameter, or null if the procedure leaves it null.
       /// </summary>
       public long? AddNew(LmLinkattribute param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside AddNew");
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    return TrsGenericConnectCommand1Param<long?, LmLinkattribute>("AddNew", CommandType.StoredProcedure, "prLMLinkAttrEntryInsert", AddNewDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);
                    // The new Exception carries only the text CustomErrorDetail builds from this
                    // label and the inner message, so the original type and stack trace remain
                    // only in the log entry above.
                    CustomErrorDetail customError = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

       /// <summary>
       /// Always logs an error and throws; no row is deleted here.
       /// </summary>
       public long? Delete(long param)
        {
            if (Log.IsErrorEnabled)
                Log.Error("Delete is not implemented at the dbaccess object.");
            CustomErrorDetail customError = new CustomErrorDetail("Delete is not implemented at the dbaccess object.", "");
            throw new Exception(customError.ErrorString);
        }

       /// <summary>
       /// Returns null when no row has the key, because FindDelegate returns null in that case and
       /// this method passes its result through.
       /// </summary>
       public LmLinkattribute Find(long param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Find");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Find"))
            {
                try
                {
                    string strSqlCmd = @"select * from LM_LINKATTRIBUTE where LINKATTRIBUTE_KEY = ?";
                    return TrsGenericConnectCommand1Param<LmLinkattribute, long>("Find", CommandType.Text, strSqlCmd, FindDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Find threw exception: ", ex);
                    CustomErrorDetail customError = new CustomErrorDetail("Find threw exception", ex.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

       /// <summary>
       /// Runs prLMLinkAttrEntryUpdate with the attribute's values and returns the affected-row
       /// count from UpdateDelegate, not a key.
       /// </summary>
       public long? Update(LmLinkattribute param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Update");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    return TrsGenericConnectCommand1Param<long?, LmLinkattribute>("Update", CommandType.StoredProcedure, "prLMLinkAttrEntryUpdate", UpdateDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", ex);
                    CustomErrorDetail customError = new CustomErrorDetail("Update threw exception", ex.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }
        
        /// <summary>
        /// Sets one column to one value on every row whose HYPERLINK_KEY matches, and returns the
        /// affected-row count. The field name, the value and the key are formatted into the SQL
        /// text, so each is checked first. A failed check throws inside the try and reaches the
        /// caller wrapped in the same way as a database error.
        /// </summary>
        public override long UpdateObject(System.Collections.Generic.IDictionary<string, object> param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside UpdateObject");
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateObject"))
            {
                try
                {
                    if (!param.ContainsKey("UpdatedField"))
                    {
                        throw new Exception("UpdatedField not found!");
                    }
                    if (!param.ContainsKey("UpdatedValue"))
                    {
                        throw new Exception("UpdatedValue not found!");
                    }
                    if (!param.ContainsKey("HYPERLINK_KEY"))
                    {
                        throw new Exception("HYPERLINK_KEY not found!");
                    }
                    var updatedField = param["UpdatedField"] ;
                    var updatedValue = param["UpdatedValue"] ;
                    var hyperlinkKey = param["HYPERLINK_KEY"] ;
                    // The column name may contain only letters, digits or underscores, so it
                    // cannot bring spaces, quotes or operators into the SET clause.
                    if (updatedField == null || !Regex.IsMatch(updatedField.ToString(), @"^\w+$"))
                    {
                        throw new Exception("UpdatedField is not valid!");
                    }
                    // The value must be one SQL literal: a number such as -3, 1.5 or 2E10; a
                    // single-quoted string with its inner quotes doubled, optionally prefixed with
                    // N; or NULL. Case is ignored and surrounding whitespace is allowed, so
                    // "'it''s'" passes, while "abc" and "1; x" fail.
                    if (updatedValue == null || !Regex.IsMatch(Convert.ToString(updatedValue), @"^\s*(?:[+-]?[0-9]+(?:\.[0-9]+)?(?:[eE][+-]?[0-9]+)?|N?'(?:[^']|'')*'|NULL)\s*\z", RegexOptions.IgnoreCase))
                    {
                        throw new Exception("UpdatedValue is not valid!");
                    }
                    long hyperlinkKeyValue;
                    // The key is parsed to a long, and that parsed number, not the caller's
                    // object, goes into the WHERE clause.
                    if (!long.TryParse(Convert.ToString(hyperlinkKey), out hyperlinkKeyValue))
                    {
                        throw new Exception("HYPERLINK_KEY is not valid!");
                    }
                    // Example: UpdatedField "STATUS", UpdatedValue "2" and HYPERLINK_KEY "15"
                    // produce UPDATE LM_LINKATTRIBUTE SET STATUS = 2 WHERE HYPERLINK_KEY = 15.
                    string strSqlCmd =
                        String.Format(
                            @"UPDATE LM_LINKATTRIBUTE SET {0} = {1} WHERE HYPERLINK_KEY = {2}",
                            updatedField, updatedValue,
                            hyperlinkKeyValue);
                    // The int row count from UpdateObjectDelegate is widened to the long return
                    // type.
                    return TrsGenericConnectCommand<int>("UpdateObject", CommandType.Text, strSqlCmd, UpdateObjectDelegate);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("UpdateObject threw exception: ", ex);
                    CustomErrorDetail customError = new CustomErrorDetail("UpdateObject threw exception", ex.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }
        
        /// <summary>
        /// Returns a DataSet named dsLinkAttribute whose one table holds every column of each row
        /// linked to the given hyperlink key. The key is passed as a BigInt DBParameter rather than
        /// formatted into the SQL.
        /// </summary>
        public override System.Data.DataSet Query1DataSet(object param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query1DataSet");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    DataSet dsLinkAttribute = new DataSet("dsLinkAttribute");
                    string strSqlCmd = @"SELECT * FROM LM_LinkAttribute WHERE HyperLink_Key = ?"; 
                    List<DBParameter> lstDbParameters = new List<DBParameter> { 
                        new DBParameter("HYPERLINK_KEY", OleDbType.BigInt, 0, "HYPERLINK_KEY", param), 
                    };
                    DBParameterObject dbParameterObject = new DBParameterObject(lstDbParameters, "tbLinkAttribute");
                    // The table is filled by the inherited QueryTableDelegateWithParamObject,
                    // which receives the parameter list together with the table name
                    // "tbLinkAttribute".
                    DataTable tbLinkAttribute = TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("Query1DataSet", CommandType.Text, strSqlCmd, QueryTableDelegateWithParamObject, dbParameterObject);
                    dsLinkAttribute.Tables.Add(tbLinkAttribute);
                    return dsLinkAttribute;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query1DataSet threw exception: ", ex);
                    CustomErrorDetail customError = new CustomErrorDetail("Query1DataSet threw exception", ex.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }

        /// <summary>
        /// Works like Query1DataSet, but param0 chooses the selected columns and param1 is the
        /// hyperlink key. Only the column list is formatted into the SQL; the key is still passed
        /// as a BigInt parameter.
        /// </summary>
        public override System.Data.DataSet Query2DataSet(object param0, object param1)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query2DataSet");
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query2DataSet"))
            {
                try
                {
                    DataSet dsLinkAttribute = new DataSet("dsLinkAttribute");
                    // The column list is formatted into the select list, so it must be a comma
                    // separated list of column names, optionally dot qualified, or asterisks, with
                    // whitespace only around the commas. "AUTHOR, OWNER", "*" and
                    // "LM_LINKATTRIBUTE.STATUS" pass, but "COUNT(*)" fails on the parentheses.
                    if (param0 == null || !Regex.IsMatch(param0.ToString(), @"^\s*(?:\*|\w+(?:\.\w+)*(?:\.\*)?)(?:\s*,\s*(?:\*|\w+(?:\.\w+)*(?:\.\*)?))*\s*\z"))
                    {
                        throw new Exception("Column list is not valid!");
                    }
                    // For example, param0 "AUTHOR, OWNER" gives SELECT AUTHOR, OWNER FROM
                    // LM_LINKATTRIBUTE WHERE HYPERLINK_KEY = ?.
                    string strSqlCmd = String.Format(@"SELECT {0} FROM LM_LINKATTRIBUTE WHERE HYPERLINK_KEY = ?", param0); 
                    List<DBParameter> lstDbParameters = new List<DBParameter> { 
                        new DBParameter("HYPERLINK_KEY", OleDbType.BigInt, 0, "HYPERLINK_KEY", param1), 
                    };
                    DBParameterObject dbParameterObject = new DBParameterObject(lstDbParameters, "tbLinkAttribute");
                    DataTable tbLinkAttribute = TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("Query2DataSet", CommandType.Text, strSqlCmd, QueryTableDelegateWithParamObject, dbParameterObject);
                    dsLinkAttribute.Tables.Add(tbLinkAttribute);
                    return dsLinkAttribute;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query2DataSet threw exception: ", ex);
                    CustomErrorDetail customError = new CustomErrorDetail("Query2DataSet threw exception", ex.Message);
                    throw new Exception(customError.ErrorString);
                }
            }
        }
    }
}

/*
 * Reads and writes bookmark attribute rows in LM_BookmarkAttribute through OleDb commands. Each
 * public method picks either a stored procedure or SQL text, then passes it to the base-class
 * helpers TrsGenericConnectCommand1Param or TrsGenericConnectCommand along with a delegate that
 * binds parameters and runs the command. Query2DataSet and Execute3Bool choose their SQL from a
 * string flag in their first argument. Every delegate logs an error and rethrows it unchanged. The
 * public caller then logs it again and throws a new plain Exception built from CustomErrorDetail
 * text. Find and Delete are not supported and throw NotSupportedException.
 */
using System;
using System.Data;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using log4net;
using System.Data.OleDb;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Base
{
    public class BookmarkAttributeDBAccess : DBAccess, IBookmarkAttributeDBAccess
    {
        /// <summary>
        /// Overrides the base-class Name with the fixed string "BOOKMARKATTRIBUTE".
        /// </summary>
        public override string Name
        {
            get { return "BOOKMARKATTRIBUTE"; }
        }

        // ReSharper disable once InconsistentNaming
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Delegates

        /// <summary>
        /// Binds the insert procedure's arguments in a fixed order, executes the command and
        /// returns the key the procedure writes back. OleDb matches parameters by position rather
        /// than by name. Reordering these Add calls would therefore pass values to the wrong
        /// procedure arguments.
        /// </summary>
        protected long? AddNewDelegate(ITrsDbCommand insertCommand, LmBookmarkattribute param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNewDelegate");
            // The timer is disposed when the block exits, whether by return or by a rethrown
            // exception.
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    // ATTRIBUTE_KEY is added first and marked Output, so it takes the first
                    // position and receives the new key. Size 0 is used for BigInt because the
                    // type has a fixed width.
                    var attributevalueCol = insertCommand.Parameters.Add("ATTRIBUTE_KEY", OleDbType.BigInt, 0, "ATTRIBUTE_KEY");
                    attributevalueCol.Direction = ParameterDirection.Output;

                    insertCommand.Parameters.Add("BOOKMARK_KEY", OleDbType.BigInt, 0, "BOOKMARK_KEY").Value = param.BookmarkKey;
                    // The VarWChar sizes (100 here, 40 for APPCATEGORY) set the declared length of
                    // each string parameter.
                    insertCommand.Parameters.Add("AUTHOR", OleDbType.VarWChar, 100, "AUTHOR").Value = param.Author;
                    insertCommand.Parameters.Add("OWNER", OleDbType.VarWChar, 100, "OWNER").Value = param.Owner;
                    insertCommand.Parameters.Add("APPCATEGORY", OleDbType.VarWChar, 40, "APPCATEGORY").Value = param.Appcategory;
                    insertCommand.Parameters.Add("KEYWORD", OleDbType.VarWChar, 100, "KEYWORD").Value = param.Keyword;
                    insertCommand.Parameters.Add("STATUS", OleDbType.BigInt, 0, "STATUS").Value = param.Status;
                    insertCommand.Parameters.Add("SHARED", OleDbType.BigInt, 0, "SHARED").Value = param.Shared;
                    insertCommand.Parameters.Add("ISRECONCILED", OleDbType.BigInt, 0, "ISRECONCILED").Value = param.Isreconciled;
                    insertCommand.Parameters.Add("ISMIGRATE", OleDbType.BigInt, 0, "ISMIGRATE").Value = param.Ismigrate;

                    insertCommand.ExecuteNonQuery();
                    // The output value can only be read after ExecuteNonQuery has run. It is cast
                    // straight to long? as the result of AddNew.
                    return ((long?)attributevalueCol.Value);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Binds the same nine values as AddNewDelegate, in the same order but without the output
        /// key. The affected-row count from ExecuteNonQuery is returned, widened to long?.
        /// </summary>
        protected long? UpdateDelegate(ITrsDbCommand updateCommand, LmBookmarkattribute param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside UpdateDelegate");
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
            {
                try
                {
                    updateCommand.Parameters.Add("BOOKMARK_KEY", OleDbType.BigInt, 0, "BOOKMARK_KEY").Value = param.BookmarkKey;
                    updateCommand.Parameters.Add("AUTHOR", OleDbType.VarWChar, 100, "AUTHOR").Value = param.Author;
                    updateCommand.Parameters.Add("OWNER", OleDbType.VarWChar, 100, "OWNER").Value = param.Owner;
                    updateCommand.Parameters.Add("APPCATEGORY", OleDbType.VarWChar, 40, "APPCATEGORY").Value = param.Appcategory;
                    updateCommand.Parameters.Add("KEYWORD", OleDbType.VarWChar, 100, "KEYWORD").Value = param.Keyword;
                    updateCommand.Parameters.Add("STATUS", OleDbType.BigInt, 0, "STATUS").Value = param.Status;
                    updateCommand.Parameters.Add("SHARED", OleDbType.BigInt, 0, "SHARED").Value = param.Shared;
                    updateCommand.Parameters.Add("ISRECONCILED", OleDbType.BigInt, 0, "ISRECONCILED").Value = param.Isreconciled;
                    updateCommand.Parameters.Add("ISMIGRATE", OleDbType.BigInt, 0, "ISMIGRATE").Value = param.Ismigrate;

                    var rowsAffected = updateCommand.ExecuteNonQuery();
                    return rowsAffected;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("UpdateDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Binds param to the single ? placeholder in the SQL text that Query1DataSet supplies. All
        /// rows the reader returns are loaded into a new DataTable named "LmBookmarkattribute".
        /// </summary>
        protected System.Data.DataTable Query1DataSetDelegate(ITrsDbCommand cmd, object param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Query1DataSetDelegate");
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSetDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("BOOKMARK_KEY", OleDbType.BigInt, 0, "BOOKMARK_KEY").Value = param;

                    IDataReader reader = cmd.ExecuteReader();

                    //final table to return
                    var table = new System.Data.DataTable("LmBookmarkattribute");
                    //put results from reader into table
                    table.Load(reader);
                    return table;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query1DataSetDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        #endregion
        /// <summary>
        /// Inserts one attribute row through prLMBookmarkAttrEntryInsert and returns the key from
        /// AddNewDelegate.
        /// </summary>
        public long? AddNew(LmBookmarkattribute param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    //Creates System.Data.IDbCommand stored procedure and calls sp with Trs Delegate
                    return TrsGenericConnectCommand1Param("AddNew", CommandType.StoredProcedure, "prLMBookmarkAttrEntryInsert", AddNewDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", ex);
                    var detail = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    //share it with repositories level, instead of throwing original exception.
                    throw new Exception(detail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Updates an attribute row through prLMBookmarkAttrEntryUpdate. The result is the row
        /// count from UpdateDelegate, such as 1 when one row changed or 0 when none did.
        /// </summary>
        public long? Update(LmBookmarkattribute param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Update");
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    //Creates System.Data.IDbCommand stored procedure and calls sp with Trs Delegate
                    return TrsGenericConnectCommand1Param("Update", CommandType.StoredProcedure, "prLMBookmarkAttrEntryUpdate", UpdateDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Update threw exception: ", ex);
                    var detail = new CustomErrorDetail("Update threw exception", ex.Message);
                    //share it with repositories level, instead of throwing original exception.
                    throw new Exception(detail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Selects every column of the rows whose Bookmark_Key equals param0. The result is
        /// returned as the only table in a new DataSet.
        /// </summary>
        public override DataSet Query1DataSet(object param0)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Query1DataSet");
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    var retVal = new DataSet();

                    // The ? is a positional OleDb placeholder that Query1DataSetDelegate fills
                    // with param0.
                    var query = "SELECT * FROM LM_BookmarkAttribute WHERE Bookmark_Key = ?";
                    retVal.Tables.Add(TrsGenericConnectCommand1Param<DataTable, object>("Query1DataSet", CommandType.Text, query, Query1DataSetDelegate, param0));

                    return retVal;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query1DataSet threw exception", ex);
                    var detail = new CustomErrorDetail("Query1DataSet threw exception", ex.Message);
                    throw new Exception(detail.ErrorString);
                }
            }
        }

        /// <summary>
        /// param0 is a case-sensitive query flag, compared ordinally, and param1 is a bookmark key.
        /// For example, ("GetBookmarkAuthor", "42") builds "SELECT AUTHOR FROM LM_BOOKMARKATTRIBUTE
        /// WHERE BOOKMARK_KEY = 42". "GetBookmarOwner" selects OWNER instead.
        /// </summary>
        public override DataSet Query2DataSet(object param0, object param1)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Query2DataSet");
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Query2DataSet"))
            {
                try
                {
                    var retVal = new DataSet();
                    string commandstring = string.Empty;

                    // Convert.ToString returns an empty string for a null object, so a null flag
                    // matches neither branch.
                    var queryFlag = Convert.ToString(param0);

                    if (string.Compare(queryFlag, "GetBookmarkAuthor", StringComparison.Ordinal) == 0)
                    {
                        // Convert.ToInt64 turns a null param1 into 0. A non-numeric string throws
                        // FormatException, which the catch below rewraps.
                        commandstring =
                            string.Format("SELECT AUTHOR FROM LM_BOOKMARKATTRIBUTE WHERE BOOKMARK_KEY = {0}",
                                Convert.ToInt64(param1));
                    }
                    else if (string.Compare(queryFlag, "GetBookmarOwner", StringComparison.Ordinal) == 0)
                    {
                        commandstring =
                            string.Format("SELECT OWNER FROM LM_BOOKMARKATTRIBUTE WHERE BOOKMARK_KEY = {0}",
                                Convert.ToInt64(param1));
                    }

                    // QueryTableDelegate is called with the string "LmBookmarkattribute" as its
                    // argument. Its table becomes the single table of the returned DataSet.
                    retVal.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query2DataSet", CommandType.Text, commandstring, QueryTableDelegate, "LmBookmarkattribute"));

                    return retVal;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query2DataSet threw exception", ex);
                    var detail = new CustomErrorDetail("Query2DataSet threw exception", ex.Message);
                    throw new Exception(detail.ErrorString);
                }
            }
        }

        /// <summary>
        /// param0 chooses which column to set, param1 is the bookmark key and param2 is the new
        /// value. For example, ("UpdateBookmarkStatus", 7, 2) builds "UPDATE LM_BOOKMARKATTRIBUTE
        /// SET STATUS = 2 WHERE BOOKMARK_KEY = 7". The two other flags set ISMIGRATE or
        /// ISRECONCILED in the same way.
        /// </summary>
        public override bool Execute3Bool(object param0, object param1, object param2)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Execute3Bool");
            using (var timer = LogTimerFactory.DatabaseRunTimer(Log, "Execute3Bool"))
            {
                try
                {
                    string cmdString = string.Empty;

                    var queryFlag = Convert.ToString(param0);

                    if (string.Compare(queryFlag, "UpdateBookmarkStatus", StringComparison.Ordinal) == 0)
                    {
                        // Note the argument order: the value (param2) fills {0} and the key
                        // (param1) fills {1}.
                        cmdString = string.Format("UPDATE LM_BOOKMARKATTRIBUTE SET STATUS = {0} WHERE BOOKMARK_KEY = {1}", Convert.ToInt64(param2), Convert.ToInt64(param1));
                    }
                    else if (string.Compare(queryFlag, "UpdateMigrationStatus", StringComparison.Ordinal) == 0)
                    {
                        cmdString = string.Format("UPDATE LM_BOOKMARKATTRIBUTE SET ISMIGRATE = {0} WHERE BOOKMARK_KEY = {1}", Convert.ToInt64(param2), Convert.ToInt64(param1));
                    }
                    else if (string.Compare(queryFlag, "UpdateReconcileStatus", StringComparison.Ordinal) == 0)
                    {
                        cmdString = string.Format("UPDATE LM_BOOKMARKATTRIBUTE SET ISRECONCILED = {0} WHERE BOOKMARK_KEY = {1}", Convert.ToInt64(param2), Convert.ToInt64(param1));
                    }

                    // ExecuteNoneQueryDelegate comes from the base class. Its result is compared
                    // with zero as a count of changed rows.
                    var rowsaffected = TrsGenericConnectCommand("Execute3Bool", CommandType.Text, cmdString, ExecuteNoneQueryDelegate);
                    // Returns true when at least one row with that key was updated. A key with no
                    // rows gives false, not an exception.
                    return (rowsaffected > 0);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("Execute3Bool threw exception", ex);
                    var detail = new CustomErrorDetail("Execute3Bool threw exception", ex.Message);
                    throw new Exception(detail.ErrorString);
                }
            }
        }

        #region IRepository methods
        /// <summary>
        /// Lookup by key is not offered by this class, and calling it always throws
        /// NotSupportedException.
        /// </summary>
        public LmBookmarkattribute Find(long param)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Deletion is not offered either, and it throws NotSupportedException before any database
        /// access.
        /// </summary>
        public long? Delete(long param)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}

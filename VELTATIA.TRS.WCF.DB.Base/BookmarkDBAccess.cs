// file        : BookmarkDBAccess.cs
// description : Bookmark Database Access Methods

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.Reflection;
using System.Text;

using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using Enums = VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;

using log4net;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Reads and writes bookmark rows of a document, held in LM_BOOKMARK with its attribute,
    /// relationship and group tables. Inserts, updates and logical deletes go through three stored
    /// procedures, and the protected *Delegate methods bind their arguments. Reads and bulk updates
    /// go through dispatchers keyed by function name (Query2/3/4DataSet, Execute4/5/6Bool), which
    /// pick a Build*Query helper. Numeric keys are written straight into the SQL text, while
    /// titles, group names and other free text are sent as ? parameters collected in a DBParameter
    /// list. Several paths branch on GetDbProvider() because the SQL syntax and column types differ
    /// between SYBASE, MSSQL and POSTGRESQL.
    /// </summary>
    public class BookmarkDBAccess : DBAccess, IBookmarkDBAccess
    {
        /// <summary>
        /// One log4net logger shared by every instance and named after the declaring type. The
        /// methods check IsDebugEnabled or IsErrorEnabled before building a message, so disabled
        /// levels cost no string work.
        /// </summary>
        private static readonly ILog Log =
               LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Fixed identifier that this accessor reports through the Name member it overrides from
        /// DBAccess.
        /// </summary>
        public override string Name
        {
            get { return "BOOKMARK"; }
        }

        /// <summary>
        /// Binds every column of the bookmark to the insert command for prLMBookmarkEntryInsert,
        /// runs it, and returns the BOOKMARK_KEY that the procedure writes back. Arguments are
        /// added in the exact order the procedure lists them. A new column must therefore be added
        /// at the matching position here and in UpdateDelegate. Any exception is logged and
        /// rethrown unchanged so that AddNew can wrap it.
        /// </summary>
        protected long? AddNewDelegate(ITrsDbCommand insertCommand, LmBookmark param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside AddNewDelegate");

            // The timer is disposed when the using block ends, so the logged duration covers both
            // parameter binding and execution, including runs that end in an exception.
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    // The key goes first and is an output parameter: it is given no input value,
                    // and the reference p is kept because its Value can only be read back after
                    // the command has run.
                    var p = insertCommand.Parameters.Add("BOOKMARK_KEY", OleDbType.BigInt, 0, "BOOKMARK_KEY");
                    p.Direction = ParameterDirection.Output;
                    insertCommand.Parameters.Add("DOCUMENT_KEY", OleDbType.BigInt, 0, "DOCUMENT_KEY").Value =
                        param.DocumentKey;
                    // Text columns carry a maximum size: 1024 for the title and 2000 for the named
                    // destination and destination document name. Every other column is bound as a
                    // 64-bit integer with size 0, which leaves the size to the type itself.
                    insertCommand.Parameters.Add("TITLE", OleDbType.VarWChar, 1024, "TITLE").Value =
                        param.Title;
                    insertCommand.Parameters.Add("COLOR", OleDbType.BigInt, 0, "COLOR").Value =
                        param.Color;
                    insertCommand.Parameters.Add("STYLE", OleDbType.BigInt, 0, "STYLE").Value =
                        param.Style;
                    insertCommand.Parameters.Add("MAGNIFICATION", OleDbType.BigInt, 0, "MAGNIFICATION").Value =
                        param.Magnification;
                    insertCommand.Parameters.Add("NAMEDDEST", OleDbType.VarWChar, 2000, "NAMEDDEST").Value =
                        param.Nameddest;
                    insertCommand.Parameters.Add("OPENINWINDOW", OleDbType.BigInt, 0, "OPENINWINDOW").Value =
                        param.Openinwindow;
                    insertCommand.Parameters.Add("PAGEJUSTIFICATION", OleDbType.BigInt, 0, "PAGEJUSTIFICATION").Value =
                        param.Pagejustification;
                    insertCommand.Parameters.Add("ACTION_TYPE", OleDbType.BigInt, 0, "ACTION_TYPE").Value =
                        param.ActionType;
                    insertCommand.Parameters.Add("DESTDOC_KEY", OleDbType.BigInt, 0, "DESTDOC_KEY").Value =
                        param.DestdocKey;
                    insertCommand.Parameters.Add("DESTDOCNAME", OleDbType.VarWChar, 2000, "DESTDOCNAME").Value =
                        param.Destdocname;
                    insertCommand.Parameters.Add("DEST_PG", OleDbType.BigInt, 0, "DEST_PG").Value =
                        param.DestPg;
                    insertCommand.Parameters.Add("ZOOM", OleDbType.BigInt, 0, "ZOOM").Value =
                        param.Zoom;
                    insertCommand.Parameters.Add("DESTRECT_L", OleDbType.BigInt, 0, "DESTRECT_L").Value =
                        param.DestrectL;
                    insertCommand.Parameters.Add("DESTRECT_R", OleDbType.BigInt, 0, "DESTRECT_R").Value =
                        param.DestrectR;
                    insertCommand.Parameters.Add("DESTRECT_T", OleDbType.BigInt, 0, "DESTRECT_T").Value =
                        param.DestrectT;
                    insertCommand.Parameters.Add("DESTRECT_B", OleDbType.BigInt, 0, "DESTRECT_B").Value =
                        param.DestrectB;
                    insertCommand.Parameters.Add("ISOPEN", OleDbType.BigInt, 0, "ISOPEN").Value =
                        param.Isopen;
                    insertCommand.Parameters.Add("INDENT", OleDbType.BigInt, 0, "INDENT").Value =
                        param.Indent;

                    // SORTORDER is bound as BigInt on PostgreSQL and as Double on every other
                    // provider, so the argument type matches the column type of each database.
                    // UpdateDelegate makes the same choice, and the two must stay in step.
                    Enums.DbProvider provider = GetDbProvider();
                    if (provider == Enums.DbProvider.POSTGRESQL)
                    {
                        insertCommand.Parameters.Add("SORTORDER", OleDbType.BigInt, 0, "SORTORDER").Value =
                            param.Sortorder;
                    }
                    else
                    {
                        insertCommand.Parameters.Add("SORTORDER", OleDbType.Double, 0, "SORTORDER").Value =
                            param.Sortorder;
                    }

                    // PARENTKEY and DELETED close the argument list. A root bookmark is one whose
                    // PARENTKEY is -1, which is the value GetBookmarks and
                    // BuildGetRootBookmarksQuery filter on.
                    insertCommand.Parameters.Add("PARENTKEY", OleDbType.BigInt, 0, "PARENTKEY").Value =
                        param.Parentkey;
                    insertCommand.Parameters.Add("DELETED", OleDbType.BigInt, 0, "DELETED").Value =
                        param.Deleted;
                    // ExecuteNonQuery must finish before p.Value is read, because output
                    // parameters are filled only once the command has executed.
                    insertCommand.ExecuteNonQuery();
                    // The boxed output value is cast to a nullable long and becomes the new
                    // bookmark key that AddNew hands back to its caller.
                    return (long?)p.Value;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNewDelegate threw exception: ", ex);
                    // throw; rethrows the original exception with its stack trace intact. Turning
                    // it into a message-only Exception is left to the public method that called
                    // the delegate.
                    throw;
                }
            }
        }

        /// <summary>
        /// Binds only the key and the DELETED flag for prLMBookmarkEntryDelete, so the procedure
        /// receives no other bookmark field. Delete(long) always sends a flag of 1. A caller of
        /// DeleteDbObject sends whatever Deleted value its object holds.
        /// </summary>
        protected long? DeleteDelegate(ITrsDbCommand deleteCommand, LmBookmark param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside DeleteDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteDelegate"))
            {
                try
                {
                    deleteCommand.Parameters.Add("BOOKMARK_KEY", OleDbType.BigInt, 0, "BOOKMARK_KEY").Value =
                        param.BookmarkKey;
                    deleteCommand.Parameters.Add("DELETED", OleDbType.BigInt, 0, "DELETED").Value =
                        param.Deleted;
                    // ExecuteNonQuery returns an int row count, which widens implicitly to long?
                    // and becomes the result of both DeleteDbObject and Delete.
                    return deleteCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("DeleteDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Binds every column for prLMBookmarkEntryUpdate and returns the affected-row count.
        /// BOOKMARK_KEY comes first as an ordinary input that selects the row to change. Apart from
        /// that, the order mirrors AddNewDelegate exactly, so a column added to one list must be
        /// added to the other at the same position.
        /// </summary>
        protected long? UpdateDelegate(ITrsDbCommand updateCommand, LmBookmark param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside UpdateDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
            {
                try
                {
                    // The provider is read before any binding because it decides the SORTORDER
                    // type further down.
                    Enums.DbProvider provider = GetDbProvider();
                    updateCommand.Parameters.Add("BOOKMARK_KEY", OleDbType.BigInt, 0, "BOOKMARK_KEY").Value =
                        param.BookmarkKey;
                    updateCommand.Parameters.Add("DOCUMENT_KEY", OleDbType.BigInt, 0, "DOCUMENT_KEY").Value =
                        param.DocumentKey;
                    updateCommand.Parameters.Add("TITLE", OleDbType.VarWChar, 1024, "TITLE").Value =
                        param.Title;
                    updateCommand.Parameters.Add("COLOR", OleDbType.BigInt, 0, "COLOR").Value =
                        param.Color;
                    updateCommand.Parameters.Add("STYLE", OleDbType.BigInt, 0, "STYLE").Value =
                        param.Style;
                    updateCommand.Parameters.Add("MAGNIFICATION", OleDbType.BigInt, 0, "MAGNIFICATION").Value =
                        param.Magnification;
                    updateCommand.Parameters.Add("NAMEDDEST", OleDbType.VarWChar, 2000, "NAMEDDEST").Value =
                        param.Nameddest;
                    updateCommand.Parameters.Add("OPENINWINDOW", OleDbType.BigInt, 0, "OPENINWINDOW").Value =
                        param.Openinwindow;
                    updateCommand.Parameters.Add("PAGEJUSTIFICATION", OleDbType.BigInt, 0, "PAGEJUSTIFICATION").Value =
                        param.Pagejustification;
                    updateCommand.Parameters.Add("ACTION_TYPE", OleDbType.BigInt, 0, "ACTION_TYPE").Value =
                        param.ActionType;
                    updateCommand.Parameters.Add("DESTDOC_KEY", OleDbType.BigInt, 0, "DESTDOC_KEY").Value =
                        param.DestdocKey;
                    updateCommand.Parameters.Add("DESTDOCNAME", OleDbType.VarWChar, 2000, "DESTDOCNAME").Value =
                        param.Destdocname;
                    updateCommand.Parameters.Add("DEST_PG", OleDbType.BigInt, 0, "DEST_PG").Value =
                        param.DestPg;
                    updateCommand.Parameters.Add("ZOOM", OleDbType.BigInt, 0, "ZOOM").Value =
                        param.Zoom;
                    updateCommand.Parameters.Add("DESTRECT_L", OleDbType.BigInt, 0, "DESTRECT_L").Value =
                        param.DestrectL;
                    updateCommand.Parameters.Add("DESTRECT_R", OleDbType.BigInt, 0, "DESTRECT_R").Value =
                        param.DestrectR;
                    updateCommand.Parameters.Add("DESTRECT_T", OleDbType.BigInt, 0, "DESTRECT_T").Value =
                        param.DestrectT;
                    updateCommand.Parameters.Add("DESTRECT_B", OleDbType.BigInt, 0, "DESTRECT_B").Value =
                        param.DestrectB;
                    updateCommand.Parameters.Add("ISOPEN", OleDbType.BigInt, 0, "ISOPEN").Value =
                        param.Isopen;
                    updateCommand.Parameters.Add("INDENT", OleDbType.BigInt, 0, "INDENT").Value =
                        param.Indent;
                    // Same rule as in AddNewDelegate: SORTORDER is BigInt on PostgreSQL and Double
                    // on the other providers.
                    if (provider == Enums.DbProvider.POSTGRESQL)
                        updateCommand.Parameters.Add("SORTORDER", OleDbType.BigInt, 0, "SORTORDER").Value = param.Sortorder;
                    else
                        updateCommand.Parameters.Add("SORTORDER", OleDbType.Double, 0, "SORTORDER").Value = param.Sortorder;
                    updateCommand.Parameters.Add("PARENTKEY", OleDbType.BigInt, 0, "PARENTKEY").Value =
                        param.Parentkey;
                    updateCommand.Parameters.Add("DELETED", OleDbType.BigInt, 0, "DELETED").Value =
                        param.Deleted;
                    // The int row count widens to long? and is what Update returns to its caller.
                    return updateCommand.ExecuteNonQuery();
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
        /// Binds the two values that the text built by GetBookmarks expects: the document key for
        /// "b.document_key = ?" and the group name for "g.bookmarkgroup_name = ?". The ? marks are
        /// matched by position, so the order of the Add calls is what links each value to its
        /// placeholder. The reader's rows are then loaded into a DataTable named LmBookmark.
        /// </summary>
        private DataTable GetBookmarksDelegate(ITrsDbCommand cmd, GetBookmarkParams param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetBookmarksDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "GetBookmarksDelegate"))
            {
                try
                {
                    Enums.DbProvider provider = GetDbProvider();
                    // Both branches add the same two values in the same order, a BigInt key and a
                    // VarWChar group name of up to 1024 characters. They differ only in the name
                    // given to the second parameter.
                    if (provider == Enums.DbProvider.POSTGRESQL)
                    {
                        cmd.Parameters.Add("BOOKMARK_KEY", OleDbType.BigInt, 0, "BOOKMARK_KEY").Value = param.param1;
                        cmd.Parameters.Add("APPCATEGORY", OleDbType.VarWChar, 1024, "APPCATEGORY").Value = param.param2;
                    }
                    else
                    {
                        cmd.Parameters.Add("BOOKMARK_KEY", OleDbType.BigInt, 0, "BOOKMARK_KEY").Value = param.param1;
                        cmd.Parameters.Add("BOOKMARK_KEY", OleDbType.VarWChar, 1024, "BOOKMARK_KEY").Value = param.param2;
                    }
                    // DataTable.Load consumes the reader's result rows into the table, so the
                    // table is complete before it is returned.
                    IDataReader dataReader = cmd.ExecuteReader();
                    var bookmarks = new DataTable("LmBookmark");
                    bookmarks.Load(dataReader);
                    return bookmarks;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetBookmarksDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Same binding as GetBookmarksDelegate, except that the first value is the parent bookmark
        /// key for "b.parentkey = ?" in the text built by GetChildren. The second value is again
        /// the group name.
        /// </summary>
        private DataTable GetChildrentDelegate(ITrsDbCommand cmd, GetBookmarkParams param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetChildrentDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "GetChildrentDelegate"))
            {
                try
                {
                    Enums.DbProvider provider = GetDbProvider();
                    if (provider == Enums.DbProvider.POSTGRESQL)
                    {
                        cmd.Parameters.Add("BOOKMARK_KEY", OleDbType.BigInt, 0, "BOOKMARK_KEY").Value = param.param1;
                        cmd.Parameters.Add("APPCATEGORY", OleDbType.VarWChar, 1024, "APPCATEGORY").Value = param.param2;
                    }
                    else
                    {
                        cmd.Parameters.Add("BOOKMARK_KEY", OleDbType.BigInt, 0, "BOOKMARK_KEY").Value = param.param1;
                        cmd.Parameters.Add("BOOKMARK_KEY", OleDbType.VarWChar, 1024, "BOOKMARK_KEY").Value = param.param2;
                    }
                    // The loaded rows keep the order that GetChildren's ORDER BY b.sortorder gave
                    // them.
                    IDataReader dataReader = cmd.ExecuteReader();
                    var bookmarks = new DataTable("LmBookmark");
                    bookmarks.Load(dataReader);
                    return bookmarks;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetChildrentDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Inserts a bookmark through prLMBookmarkEntryInsert and returns its new key. Any failure,
        /// including one rethrown by AddNewDelegate, is logged and replaced by a plain Exception
        /// whose message comes from CustomErrorDetail. The original exception is not attached as
        /// InnerException, so callers see only the message text.
        /// </summary>
        public long? AddNew(LmBookmark param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside AddNew");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    // The generic helper receives a name, the command type, the procedure name,
                    // the binding delegate and the bookmark. Whatever AddNewDelegate returns
                    // becomes the result of this method.
                    return TrsGenericConnectCommand1Param<long?, LmBookmark>("AddNew", CommandType.StoredProcedure,
                        "prLMBookmarkEntryInsert", AddNewDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("AddNew threw exception: ", ex);
                    CustomErrorDetail detail = new CustomErrorDetail("AddNew threw exception", ex.Message);
                    throw new Exception(detail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Overwrites every column of the bookmark identified by param.BookmarkKey through
        /// prLMBookmarkEntryUpdate and returns the affected-row count. Errors are wrapped into a
        /// message-only Exception in the same way as in AddNew.
        /// </summary>
        public long? Update(LmBookmark param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Update");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Update"))
            {
                try
                {
                    return TrsGenericConnectCommand1Param<long?, LmBookmark>("Update", CommandType.StoredProcedure,
                        "prLMBookmarkEntryUpdate", UpdateDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Update threw exception: ", ex);
                    CustomErrorDetail detail = new CustomErrorDetail("Update threw exception", ex.Message);
                    throw new Exception(detail.ErrorString);
                }
            }
        }

        /// <summary>
        /// This method will logically delete the bookmark
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public long? Delete(long param)
        {
            // Only BookmarkKey and Deleted are set. The other LmBookmark properties keep their
            // defaults, which does not matter because DeleteDelegate binds no other field.
            LmBookmark lmBookmark = new LmBookmark() { BookmarkKey = param, Deleted = 1 };
            return DeleteDbObject(lmBookmark);
        }
        /// <summary>
        /// This method will logically delete the bookmark
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public long? DeleteDbObject(LmBookmark param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside DeleteDbObject");

            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteDbObject"))
            {
                try
                {
                    // Sends param's key and DELETED value to prLMBookmarkEntryDelete and returns
                    // DeleteDelegate's row count. On failure a message-only Exception replaces the
                    // original one.
                    return TrsGenericConnectCommand1Param<long?, LmBookmark>("DeleteDbObject", CommandType.StoredProcedure, "prLMBookmarkEntryDelete", DeleteDelegate, param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("DeleteDbObject threw exception: ", ex);
                    CustomErrorDetail detail = new CustomErrorDetail("Delete(LmBookmark) threw exception", ex.Message);
                    throw new Exception(detail.ErrorString);
                }
            }
        }

        /// <summary>
        /// This functions retrives information from the database.
        /// This functions product have 2 parameter.
        /// </summary>
        /// <param name="param0">Function name.</param>
        /// <param name="param1">Function parameter 2.</param>
        /// <returns>Dataset result</returns>
        public override DataSet Query2DataSet(object param0, object param1)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query2DataSet");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Query2DataSet"))
            {
                try
                {
                    // The DataSet always ends up holding exactly one table when no exception
                    // occurs.
                    DataSet dataSet = new DataSet();
                    string query = string.Empty;

                    // param0 picks the query by exact, case-sensitive ordinal match.
                    // GetBookmarkInfomation loads one undeleted bookmark with its attributes and
                    // group name. GetAllBookmarkInfo loads every undeleted bookmark of a document.
                    // param1 goes through Convert.ToInt64, so a numeric string such as "42" works
                    // as well as a boxed number.
                    string func = Convert.ToString(param0);

                    if (string.Compare(func, "GetBookmarkInfomation", StringComparison.Ordinal) == 0)
                    {
                        query = BuildGetBookmarkInfomationQuery(Convert.ToInt64(param1));
                    }
                    else if (string.Compare(func, "GetAllBookmarkInfo", StringComparison.Ordinal) == 0)
                    {
                        query = BuildGetAllBookmarkInfoQuery(Convert.ToInt64(param1));
                    }


                    // Neither query carries a ? placeholder, because the key is already written
                    // into the SQL text. That is why the plain QueryTableDelegate is used here
                    // rather than the parameter-object variant.
                    dataSet.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query2DataSet", CommandType.Text,
                        query,
                       QueryTableDelegate, "LmBookmark"));

                    return dataSet;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query2DataSet threw exception", ex);
                    CustomErrorDetail detail = new CustomErrorDetail("Query2DataSet threw exception", ex.Message);
                    throw new Exception(detail.ErrorString);
                }
            }
        }

        /// <summary>
        /// This functions retrives information from the database.
        /// This functions product have 3 parameters.
        /// </summary>
        /// <param name="param0">Function name.</param>
        /// <param name="param1">Function parameter 2.</param>
        /// <param name="param2">Function parameter 3.</param>
        /// <returns>Dataset result</returns>
        public override DataSet Query3DataSet(object param0, object param1, object param2)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query3DataSet");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Query3DataSet"))
            {
                try
                {
                    // The provider is read up front because GetBookmarkIsExistByGroupName needs it
                    // to pick the row-limiting syntax of each database.
                    Enums.DbProvider provider = GetDbProvider();
                    DataSet dataSet = new DataSet();
                    string query = string.Empty;
                    string func = Convert.ToString(param0);
                    List<DBParameter> paramList = new List<DBParameter>();

                    // Four names are recognised, all by ordinal match, and param1 is always the
                    // document key. For GetChildBookmarks, param2 is the parent bookmark key and
                    // goes through Convert.ToInt64. For the other three, param2 is the group name
                    // and goes through Convert.ToString, which turns a null object into an empty
                    // string and so selects the ungrouped form of the query.
                    if (string.Compare(func, "GetBookmarkIsExistByGroupName", StringComparison.Ordinal) == 0)
                    {
                        query = BuildGetBookmarkIsExistByGroupNameQuery(Convert.ToInt64(param1), Convert.ToString(param2), (int)provider, paramList);
                    }
                    else if (string.Compare(func, "GetReconciledBookmarkInfo", StringComparison.Ordinal) == 0)
                    {
                        query = BuildGetReconciledBookmarkInfoQuery(Convert.ToInt64(param1), Convert.ToString(param2), paramList);
                    }
                    else if (string.Compare(func, "GetChildBookmarks", StringComparison.Ordinal) == 0)
                    {
                        query = BuildGetChildBookmarksQuery(Convert.ToInt64(param1), Convert.ToInt64(param2));
                    }
                    else if (string.Compare(func, "GetAllBookmarkInfoByGroupName", StringComparison.Ordinal) == 0)
                    {
                        query = BuildGetAllBookmarkInfoByGroupNameQuery(Convert.ToInt64(param1), Convert.ToString(param2), paramList);
                    }

                    // The builders add the group-name parameter only when they put a ? into the
                    // SQL, which happens exactly when the group name is non-empty. An empty list
                    // therefore means a query with no placeholders. GetChildBookmarks never adds a
                    // parameter.
                    if (paramList.Count > 0)
                    {
                        // The parameters and the table label travel together in a
                        // DBParameterObject, which QueryTableDelegateWithParamObject uses to bind
                        // the values and load the result.
                        var dbParamObj = new DBParameterObject(paramList, "LmBookmark");
                        dataSet.Tables.Add(TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("Query3DataSet", CommandType.Text, query, QueryTableDelegateWithParamObject, dbParamObj));
                    }
                    else
                    {
                        dataSet.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query3DataSet", CommandType.Text, query, QueryTableDelegate, "LmBookmark"));
                    }

                    return dataSet;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query3DataSet threw exception", ex);
                    CustomErrorDetail detail = new CustomErrorDetail("Query3DataSet threw exception", ex.Message);
                    throw new Exception(detail.ErrorString);
                }
            }
        }


        /// <summary>
        /// This functions retrives information from the database.
        /// This functions product have 4 parameters.
        /// </summary>
        /// <param name="param0">Function name.</param>
        /// <param name="param1">Function parameter 2.</param>
        /// <param name="param2">Function parameter 3.</param>
        /// <param name="param3">Function parameter 4.</param>
        /// <returns>Dataset result</returns>
        public override DataSet Query4DataSet(object param0, object param1, object param2, object param3)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Query4DataSet");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Query4DataSet"))
            {
                try
                {
                    DataSet dataSet = new DataSet();
                    string query = string.Empty;
                    string func = Convert.ToString(param0);
                    List<DBParameter> paramList = new List<DBParameter>();

                    // GetBookmarks and GetChildren return their own DataSet at once and unbox
                    // their arguments with direct casts. param1 must be a boxed long, param2 a
                    // string or null, and param3 a boxed bool. A boxed int in param1, for example,
                    // throws InvalidCastException, which the catch below wraps. The other names
                    // use Convert and continue to the shared execution at the end.
                    if (string.Compare(func, "GetBookmarks", StringComparison.Ordinal) == 0)
                    {
                        long rendition = (long)param1;
                        string group = (string)param2;
                        bool includeGeneric = (bool)param3;
                        return GetBookmarks(rendition, group, includeGeneric);
                    }
                    else if (string.Compare(func, "GetChildren", StringComparison.Ordinal) == 0)
                    {
                        long parent = (long)param1;
                        string group = (string)param2;
                        bool includeGeneric = (bool)param3;
                        return GetChildren(parent, group, includeGeneric);
                    }
                    else if (string.Compare(func, "GetBookmarkKeyFromTitle", StringComparison.Ordinal) == 0)
                    {
                        // BuildGetBookmarkKeyFromTitleQuery replaces paramList through ref with a
                        // list of its own. That list holds the title and, when a group is given,
                        // the group name. This function therefore always reaches the
                        // parameter-object path below.
                        query = BuildGetBookmarkKeyFromTitleQuery(Convert.ToInt64(param1), Convert.ToString(param2), Convert.ToString(param3), ref paramList);
                    }
                    else if (string.Compare(func, "GetRootBookmarks", StringComparison.Ordinal) == 0)
                    {
                        // GetRootBookmarks takes a document key in param1 and GetChildBookmarks2
                        // takes a parent key. Both builders always add the group-name parameter,
                        // because their SQL always contains one ? for it, even when includeGeneric
                        // is true.
                        query = BuildGetRootBookmarksQuery(Convert.ToInt64(param1), Convert.ToString(param2),
                            Convert.ToBoolean(param3), paramList);
                    }
                    else if (string.Compare(func, "GetChildBookmarks2", StringComparison.Ordinal) == 0)
                    {
                        query = BuildGetChildBookmarks2Query(Convert.ToInt64(param1), Convert.ToString(param2),
                            Convert.ToBoolean(param3), paramList);
                    }

                    // The result table here is labelled LmBookmarkattribute, unlike the LmBookmark
                    // label used by Query2DataSet and Query3DataSet. Callers looking up the table
                    // by name must use this label.
                    if (paramList.Count > 0)
                    {
                        var dbParamObj = new DBParameterObject(paramList, "LmBookmarkattribute");
                        dataSet.Tables.Add(TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("Query4DataSet", CommandType.Text, query, QueryTableDelegateWithParamObject, dbParamObj));
                    }
                    else
                    {
                        dataSet.Tables.Add(TrsGenericConnectCommand1Param<DataTable, string>("Query4DataSet", CommandType.Text, query, QueryTableDelegate, "LmBookmarkattribute"));
                    }
                    return dataSet;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Query4DataSet threw exception", ex);
                    CustomErrorDetail detail = new CustomErrorDetail("Query4DataSet threw exception", ex.Message);
                    throw new Exception(detail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Check if we already have a bookmark with the same name
        /// </summary>
        /// <param name="param">Bookmark to check</param>
        /// <returns>True if a matching bookmark exists</returns>
        public bool IsExistBookmark(LmBookmark param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside IsExistBookmark");

            using (LogTimerFactory.DatabaseRunTimer(Log, "IsExistBookmark"))
            {
                try
                {
                    string query = string.Empty;
                    // The title is the only value sent as a parameter, and it fills the single
                    // "TITLE = ?" in whichever query is chosen below. Every other compared field
                    // is a number written in by string.Format.
                    List<DBParameter> paramList = new List<DBParameter>()
                    {
                        new DBParameter("title",OleDbType.VarWChar, 1024,"TITLE",param.Title)
                    };

                    // Which columns must match depends on the action type. Page_all compares
                    // destination page and magnification. Local_file compares those two and also
                    // the destination document key. Named_Destination and Url compare the
                    // destination document key but not page or magnification. Each case also
                    // compares document key, title, color, style and action type, and requires
                    // DELETED = 0.
                    switch (param.ActionType)
                    {
                        case (long)Enums.BookmarkActionType.Page_all:
                            query = string.Format("SELECT COUNT(1) TOTAL_CNT FROM LM_BOOKMARK WHERE DOCUMENT_KEY = {0} AND TITLE = ? AND COLOR = {1} AND STYLE = {2} AND ACTION_TYPE = {3} AND DEST_PG = {4} AND MAGNIFICATION = {5} AND DELETED = 0",
                                param.DocumentKey, param.Color, param.Style, param.ActionType, param.DestPg, param.Magnification);
                            break;
                        case (long)Enums.BookmarkActionType.Local_file:
                            query = string.Format("SELECT COUNT(1) TOTAL_CNT FROM LM_BOOKMARK WHERE DOCUMENT_KEY = {0} AND TITLE = ? AND COLOR = {1} AND STYLE = {2} AND ACTION_TYPE = {3} AND DESTDOC_KEY = {4} AND DEST_PG = {5} AND MAGNIFICATION = {6} AND DELETED = 0",
                                param.DocumentKey, param.Color, param.Style, param.ActionType, param.DestdocKey, param.DestPg, param.Magnification);
                            break;
                        case (long)Enums.BookmarkActionType.Named_Destination:
                            query = string.Format("SELECT COUNT(1) TOTAL_CNT FROM LM_BOOKMARK WHERE DOCUMENT_KEY = {0} AND TITLE = ? AND COLOR = {1} AND STYLE = {2} AND ACTION_TYPE = {3} AND DESTDOC_KEY = {4} AND DELETED = 0",
                                param.DocumentKey, param.Color, param.Style, param.ActionType, param.DestdocKey);
                            break;
                        case (long)Enums.BookmarkActionType.Url:
                            query = string.Format("SELECT COUNT(1) TOTAL_CNT FROM LM_BOOKMARK WHERE DOCUMENT_KEY = {0} AND TITLE = ? AND COLOR = {1} AND STYLE = {2} AND ACTION_TYPE = {3} AND DESTDOC_KEY = {4} AND DELETED = 0",
                                param.DocumentKey, param.Color, param.Style, param.ActionType, param.DestdocKey);
                            break;
                        default:
                            break;
                    }

                    // The table label passed here only names the loaded result. The count is read
                    // from its first row below.
                    DBParameterObject paramObj = new DBParameterObject(paramList, "LmBookmark");

                    var results = TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("IsExistBookmark", CommandType.Text, query, QueryTableDelegateWithParamObject, paramObj);
                    // COUNT(1) returns one row. A missing row or a NULL count is read as "no
                    // duplicate", and any count above zero means a matching undeleted bookmark
                    // already exists.
                    if (results.Rows.Count == 0 || results.Rows[0]["TOTAL_CNT"] == DBNull.Value)
                        return false;
                    return Convert.ToInt64(results.Rows[0]["TOTAL_CNT"]) > 0;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("IsExistBookmark threw exception", ex);
                    }
                    CustomErrorDetail detail = new CustomErrorDetail("IsExistBookmark threw exception", ex.Message);
                    throw new Exception(detail.ErrorString);
                }
            }
        }


        /// <summary>
        /// This function implements all other boolean return type queries which requires 4 params.
        /// </summary>
        /// <param name="param0">Function name.</param>
        /// <param name="param1">Function param 2.</param>
        /// <param name="param2">Function param 3.</param>
        /// <param name="param3">Function param 4.</param>
        /// <returns>True if any row was affected</returns>
        public override bool Execute4Bool(object param0, object param1, object param2, object param3)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Execute4Bool");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Execute4Bool"))
            {
                try
                {
                    string query = string.Empty;
                    string func = Convert.ToString(param0);
                    List<DBParameter> paramList = new List<DBParameter>();

                    // The recognised names and the meaning of param1 to param3: UpdateOpenFlag
                    // takes the document key, bookmark key and open flag. UpdateSortOrder takes
                    // the document key, bookmark key and new sort order as a double.
                    // UpdateChildSortOrder takes the document key, parent key and the amount added
                    // to each child's sort order. UpdateDestDocKeyNameGeneric takes the old
                    // destination key, the new destination key and the destination name.
                    if (string.Compare(func, "UpdateOpenFlag", StringComparison.Ordinal) == 0)
                    {
                        query = BuildUpdateOpenFlagQuery(Convert.ToInt64(param1), Convert.ToInt64(param2), Convert.ToInt64(param3));
                    }
                    else if (string.Compare(func, "UpdateSortOrder", StringComparison.Ordinal) == 0)
                    {
                        query = BuildUpdateSortOrderQuery(Convert.ToInt64(param1), Convert.ToInt64(param2), Convert.ToDouble(param3));
                    }
                    else if (string.Compare(func, "UpdateChildSortOrder", StringComparison.Ordinal) == 0)
                    {
                        query = BuildUpdateChildSortOrderQuery(Convert.ToInt64(param1), Convert.ToInt64(param2), Convert.ToDouble(param3));
                    }
                    else if (string.Compare(func, "UpdateDestDocKeyNameGeneric", StringComparison.Ordinal) == 0)
                    {
                        query = BuildUpdateDestDocKeyNameGenericQuery(Convert.ToInt64(param1), Convert.ToInt64(param2), Convert.ToString(param3), paramList);
                    }

                    int result;
                    // Only UpdateDestDocKeyNameGeneric can add a parameter, and only for a
                    // non-empty destination name. In every other case the statement has no ? and
                    // runs through ExecuteNoneQueryDelegate. The parameter object gets a null
                    // table label because a non-query loads no table.
                    if (paramList.Count > 0)
                    {
                        DBParameterObject paramObj = new DBParameterObject(paramList, null);
                        result = TrsGenericConnectCommand1Param<int, DBParameterObject>("Execute4Bool", CommandType.Text, query, ExecuteNoneQueryDelegateWithParamObject, paramObj);
                    }
                    else
                    {
                        result = TrsGenericConnectCommand<int>("Execute4Bool", CommandType.Text, query, ExecuteNoneQueryDelegate);
                    }

                    // Returns true when at least one row changed. An UPDATE whose WHERE clause
                    // matches nothing, such as UpdateOpenFlag on a logically deleted bookmark,
                    // returns false rather than throwing.
                    return (result > 0);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Execute4Bool threw exception", ex);
                    CustomErrorDetail detail = new CustomErrorDetail("Execute4Bool threw exception", ex.Message);
                    throw new Exception(detail.ErrorString);
                }
            }
        }

        /// <summary>
        /// This function implements all other boolean return type queries which requires 5 params.
        /// </summary>
        /// <param name="param0">Function name.</param>
        /// <param name="param1">Function param 2.</param>
        /// <param name="param2">Function param 3.</param>
        /// <param name="param3">Function param 4.</param>
        /// <param name="param4">Function param 5.</param>
        /// <returns>True if any row was affected</returns>
        public override bool Execute5Bool(object param0, object param1, object param2, object param3, object param4)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Execute5Bool");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Execute5Bool"))
            {
                try
                {
                    string query = string.Empty;
                    string func = Convert.ToString(param0);
                    List<DBParameter> paramList = new List<DBParameter>();

                    // UpdateBookmarkSortOrderAndIndent takes the document key, bookmark key, sort
                    // order and indent. RestoreBookmark takes the document key, bookmark key,
                    // indent and sort order, in that order. UpdateDocumentKey takes the old
                    // document key, new document key, leaf key and group name.
                    if (string.Compare(func, "UpdateBookmarkSortOrderAndIndent", StringComparison.Ordinal) == 0)
                    {
                        query = BuildUpdateBookmarkSortOrderAndIndentQuery(Convert.ToInt64(param1), Convert.ToInt64(param2), Convert.ToDouble(param3), Convert.ToInt64(param4));
                    }
                    else if (string.Compare(func, "RestoreBookmark", StringComparison.Ordinal) == 0)
                    {
                        query = BuildRestoreBookmarkQuery(Convert.ToInt64(param1), Convert.ToInt64(param2), Convert.ToInt64(param3), Convert.ToDouble(param4));
                    }
                    else if (string.Compare(func, "UpdateDocumentKey", StringComparison.Ordinal) == 0)
                    {
                        query = BuildUpdateDocumentKeyQuery(Convert.ToInt64(param1), Convert.ToInt64(param2), Convert.ToInt64(param3), Convert.ToString(param4), paramList);
                    }

                    int resultQuery;
                    // Only UpdateDocumentKey can add a parameter, the group name, and only when
                    // its leaf key is non-zero. The other statements carry no ? and run through
                    // ExecuteNoneQueryDelegate.
                    if (paramList.Count > 0)
                    {
                        DBParameterObject paramObj = new DBParameterObject(paramList, null);
                        resultQuery = TrsGenericConnectCommand1Param<int, DBParameterObject>("Execute5Bool", CommandType.Text, query, ExecuteNoneQueryDelegateWithParamObject, paramObj);
                    }
                    else
                    {
                        resultQuery = TrsGenericConnectCommand<int>("Execute5Bool", CommandType.Text, query, ExecuteNoneQueryDelegate);
                    }

                    // As in Execute4Bool, the result is true only when the statement changed one
                    // or more rows.
                    return (resultQuery > 0);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Execute5Bool threw exception", ex);
                    CustomErrorDetail detail = new CustomErrorDetail("Execute5Bool(LmBookmark) threw exception", ex.Message);
                    throw new Exception(detail.ErrorString);
                }
            }
        }

        /// <summary>
        /// This function implements all other boolean return type queries which requires 6 params.
        /// </summary>
        /// <param name="param0">Function name.</param>
        /// <param name="param1">Function param 2.</param>
        /// <param name="param2">Function param 3.</param>
        /// <param name="param3">Function param 4.</param>
        /// <param name="param4">Function param 5.</param>
        /// <param name="param5">Function param 6.</param>
        /// <returns>True if any row was affected</returns>
        public override bool Execute6Bool(object param0, object param1, object param2,
            object param3, object param4, object param5)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside Execute5Bool");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Execute6Bool"))
            {
                try
                {
                    string query = string.Empty;
                    string func = Convert.ToString(param0);
                    List<DBParameter> paramList = new List<DBParameter>();

                    // UpdateDestDocKeyName takes the old destination key, new destination key,
                    // destination name, leaf key and group name. UpdateBookmarkDataRelatedMove
                    // takes the document key, bookmark key, new parent key, sort order and indent,
                    // and moves the bookmark under another parent in a single statement.
                    if (string.Compare(func, "UpdateDestDocKeyName", StringComparison.Ordinal) == 0)
                    {
                        query = BuildUpdateDestDocKeyNameQuery(Convert.ToInt64(param1), Convert.ToInt64(param2), Convert.ToString(param3), Convert.ToInt64(param4), Convert.ToString(param5), paramList);
                    }
                    else if (string.Compare(func, "UpdateBookmarkDataRelatedMove", StringComparison.Ordinal) == 0)
                    {
                        query = BuildUpdateBookmarkDataRelatedMoveQuery(Convert.ToInt64(param1), Convert.ToInt64(param2), Convert.ToInt64(param3), Convert.ToDouble(param4), Convert.ToInt64(param5));
                    }

                    int result;
                    // UpdateDestDocKeyName adds at most two parameters: the destination name
                    // first, then the group name. This is the same order as their ? marks in the
                    // SQL, so the two lists must stay aligned.
                    if (paramList.Count > 0)
                    {
                        DBParameterObject paramObj = new DBParameterObject(paramList, null);
                        result = TrsGenericConnectCommand1Param<int, DBParameterObject>("Execute6Bool", CommandType.Text, query, ExecuteNoneQueryDelegateWithParamObject, paramObj);
                    }
                    else
                    {
                        result = TrsGenericConnectCommand<int>("Execute6Bool", CommandType.Text, query, ExecuteNoneQueryDelegate);
                    }

                    // True when any row changed. A move or rename that matched no row returns
                    // false.
                    return (result > 0);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("Execute6Bool threw exception", ex);
                    CustomErrorDetail detail = new CustomErrorDetail("Execute6Bool threw exception", ex.Message);
                    throw new Exception(detail.ErrorString);
                }
            }
        }


        /// <summary>
        /// This functions retrives bookmarks for display on the navigation pane.
        /// </summary>
        /// <param name="rendition">rendition</param>
        /// <param name="group">group name</param>
        /// <param name="includeGeneric">include Generic</param>
        /// <returns>Dataset with results (empty / one table)</returns>
        private DataSet GetBookmarks(long rendition, string group, bool includeGeneric)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetBookmarks");

            using (LogTimerFactory.DatabaseRunTimer(Log, "GetBookmarks"))
            {
                try
                {
                    // Builds a parameterised query for the top-level bookmarks of one document. A
                    // parentkey of -1 marks a root, and DELETED = 0 hides logically deleted rows.
                    // The two left outer joins attach the bookmark's group, if it has one, so that
                    // the group filter below can test its name.
                    DataSet dataSet = new DataSet();
                    StringBuilder query = new StringBuilder();
                    query.Append("select b.* from lm_bookmark b");
                    query.Append(" left outer join lm_bookmarkrelationship r on b.bookmark_key = r.bookmark_key");
                    query.Append(" left outer join lm_bookmarkgroup g on r.bookmarkgroup_key = g.bookmarkgroup_key");
                    query.Append(" where b.document_key = ? and b.deleted = 0 and b.parentkey = -1");
                    // With includeGeneric, bookmarks in the given group are returned together with
                    // those whose group name is NULL or empty. NULL covers bookmarks with no
                    // relationship or group row, because the outer join yields NULL for them.
                    // Without includeGeneric only the named group is returned, since a NULL name
                    // never equals the parameter.
                    if (includeGeneric)
                        query.Append(" and (g.bookmarkgroup_name = ? OR g.bookmarkgroup_name is null OR g.bookmarkgroup_name = '')");
                    else
                        query.Append(" and g.bookmarkgroup_name = ?");
                    // Rows come back ordered by indent, then parentkey, then sortorder, so
                    // siblings appear in their stored sort order.
                    query.Append(" order by b.indent, b.parentkey, b.sortorder");
                    // GetBookmarkParams carries the document (rendition) key as param1 and the
                    // group name as param2. GetBookmarksDelegate binds them in that order to the
                    // two ? marks of this text.
                    dataSet.Tables.Add(
                        TrsGenericConnectCommand1Param<DataTable, GetBookmarkParams>("GetBookmarks",
                            CommandType.Text,
                            query.ToString(), GetBookmarksDelegate,
                            new GetBookmarkParams { param1 = rendition, param2 = group }));
                    return dataSet;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetBookmarks threw exception: ", ex);

                    CustomErrorDetail detail = new CustomErrorDetail("Update threw exception", ex.Message);
                    throw new Exception(detail.ErrorString);
                }
            }
        }

        /// <summary>
        /// This functions retrives bookmarks for display on the navigation pane.
        /// </summary>
        /// <param name="parent">parent bookmark</param>
        /// <param name="group">group name</param>
        /// <param name="includeGeneric">include Generic</param>
        /// <returns>Dataset with results (empty / one table)</returns>
        private DataSet GetChildren(long parent, string group, bool includeGeneric)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetChildren");

            using (LogTimerFactory.DatabaseRunTimer(Log, "GetChildren"))
            {
                try
                {
                    DataSet dataSet = new DataSet();
                    StringBuilder query = new StringBuilder();
                    query.Append("select b.* from lm_bookmark b");
                    query.Append(" left outer join lm_bookmarkrelationship r on b.bookmark_key = r.bookmark_key");
                    query.Append(" left outer join lm_bookmarkgroup g on r.bookmarkgroup_key = g.bookmarkgroup_key");
                    // Children are selected by parent key alone, with no document filter, and only
                    // undeleted rows are kept. The group filter that follows works the same way as
                    // in GetBookmarks.
                    query.Append(" where b.parentkey = ? and b.deleted = 0");
                    if (includeGeneric)
                        query.Append(" and (g.bookmarkgroup_name = ? OR g.bookmarkgroup_name is null OR g.bookmarkgroup_name = '')");
                    else
                        query.Append(" and g.bookmarkgroup_name = ?");
                    // Siblings share one parent, so ordering by sortorder alone gives their
                    // display order.
                    query.Append(" order by b.sortorder");
                    // The parent key travels as param1 and the group name as param2, and
                    // GetChildrentDelegate binds them in that order to the two ? marks.
                    dataSet.Tables.Add(
                        TrsGenericConnectCommand1Param<DataTable, GetBookmarkParams>("GetChildren"
                            , CommandType.Text,
                            query.ToString(), GetChildrentDelegate,
                            new GetBookmarkParams { param1 = parent, param2 = group }));
                    return dataSet;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetChildren threw exception: ", ex);

                    CustomErrorDetail detail = new CustomErrorDetail("GetChildren threw exception", ex.Message);
                    throw new Exception(detail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Get Report SortOrder of the Bookmark
        /// </summary>
        /// <param name="bookmarkKey">Bookmark Key</param>
        /// <returns>SortOrder</returns>
        public long GetBookmarkSortOrder(long bookmarkKey)
        {
            // Returns 0 when no row has this key, and otherwise the stored sort order converted to
            // long. The deleted flag is not tested, so a logically deleted bookmark still reports
            // its order.
            string query = string.Format("select SortOrder from lm_bookmark where bookmark_key = {0}", bookmarkKey);

            var results = TrsGenericConnectCommand1Param<DataTable, string>("GetBookmarkSortOrder", CommandType.Text, query, QueryTableDelegate, "LmBookmark");
            if (results.Rows.Count == 0)
                return 0L;

            return Convert.ToInt64(results.Rows[0]["SortOrder"]);
        }

        /// <summary>
        /// Get the highest SortOrder of the document's bookmarks
        /// </summary>
        /// <param name="documentKey">Document with Bookmark</param>
        /// <returns>SortOrder</returns>
        public long GetMaxSortOrder(long documentKey)
        {
            // MAX over the undeleted bookmarks of a document returns one row. That row's value is
            // NULL when the document has none, and this method then returns 0. If the column holds
            // fractional values, Convert.ToInt64 rounds to the nearest whole number with halves
            // going to even. For example, sort orders 1, 2 and 7.5 give a maximum of 7.5, which
            // becomes 8, while 2.5 would become 2.
            string query = string.Format("select max(sortorder) MAX_VALUE from lm_bookmark where document_key = {0} AND deleted = 0", documentKey);

            var results = TrsGenericConnectCommand1Param<DataTable, string>("GetMaxSortOrder", CommandType.Text, query, QueryTableDelegate, "LmBookmark");
            if (results.Rows.Count == 0 || results.Rows[0]["MAX_VALUE"] == DBNull.Value)
                return 0L;

            return Convert.ToInt64(results.Rows[0]["MAX_VALUE"]);
        }

        public long GetBookmarkCountIncludeDeletedBookmark(long documentKey)
        {
            // Counts every bookmark row of the document, logically deleted ones included, and does
            // not require an attribute row.
            string query = string.Format("SELECT COUNT(*) TOTAL_COUNT FROM LM_BOOKMARK WHERE DOCUMENT_KEY = {0}",
                                        documentKey);

            var results = TrsGenericConnectCommand1Param<DataTable, string>("GetBookmarkCountIncludeDeletedBookmark", CommandType.Text, query,
                QueryTableDelegate, "LmBookmark");
            if (results.Rows.Count == 0 || results.Rows[0]["TOTAL_COUNT"] == DBNull.Value)
                return 0L;
            return Convert.ToInt64(results.Rows[0]["TOTAL_COUNT"]);
        }

        /// <summary>
        /// Get Bookmark count
        /// </summary>
        /// <param name="documentKey">Document with Bookmark</param>
        /// <returns>Count of bookmarks in the document</returns>
        public long GetBookmarkCount(long documentKey)
        {
            // Counts only undeleted bookmarks that also have a row in the attribute table, since
            // BuildGetBookmarkCountQuery joins the two. The result can be lower than
            // GetBookmarkCountIncludeDeletedBookmark for the same document.
            string query = BuildGetBookmarkCountQuery(documentKey);

            var results = TrsGenericConnectCommand1Param<DataTable, string>("GetBookmarkCount", CommandType.Text, query,
                QueryTableDelegate, "LmBookmark");
            if (results.Rows.Count == 0 || results.Rows[0]["TOTAL_COUNT"] == DBNull.Value)
                return 0L;
            return Convert.ToInt64(results.Rows[0]["TOTAL_COUNT"]);
        }

        /// <summary>
        /// Check if we have Reconciled Bookmarks
        /// </summary>
        /// <param name="documentKey">Document </param>
        /// <param name="bookmarkKey">Bookmark Key</param>
        /// <returns>Yes or No</returns>
        public bool IsReconciledBookmark(long documentKey, long bookmarkKey)
        {
            // Reads isreconciled from the first matching row. No row means the bookmark is
            // missing, deleted, outside the document or lacks an attribute row, and the method
            // then returns false. Any positive flag counts as reconciled.
            string query = BuildIsReconciledBookmarkQuery(documentKey, bookmarkKey);
            var results = TrsGenericConnectCommand1Param<DataTable, string>("IsReconciledBookmark", CommandType.Text, query,
                QueryTableDelegate, "LmBookmark");
            if (results.Rows.Count == 0)
                return false;

            return Convert.ToInt64(results.Rows[0]["isreconciled"]) > 0;
        }

        /// <summary>
        /// Get Bookmark count
        /// </summary>
        /// <param name="documentKey">Document with Bookmark</param>
        /// <returns>Count of bookmarks in the document</returns>
        public long GetBookmarkCountByGroupName(long documentKey, string bookmarkGroupname)
        {
            List<DBParameter> paramList = new List<DBParameter>();
            // A null or empty group name selects the ungrouped form of the query, which counts
            // only bookmarks with no relationship row. A named group counts bookmarks in that
            // group plus those whose joined group name is NULL.
            string query = BuildGetBookmarkCountByGroupNameQuery(documentKey, bookmarkGroupname, paramList);

            DBParameterObject paramObj = new DBParameterObject(paramList, "LmBookmark");
            var results = TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("GetBookmarkCountByGroupName"
                                                                                    , CommandType.Text
                                                                                    , query
                                                                                    , QueryTableDelegateWithParamObject
                                                                                    , paramObj);

            if (results.Rows.Count == 0 || results.Rows[0]["TOTAL_COUNT"] == DBNull.Value)
                return 0L;

            return Convert.ToInt64(results.Rows[0]["TOTAL_COUNT"]);
        }

        /// <summary>
        /// Get Bookmark count
        /// </summary>
        /// <param name="documentKey">Document with Bookmark</param>
        /// <param name="bookmarkGroupname">Bookmark Group name</param>
        /// <returns>Count of bookmarks in the document</returns>
        public long GetReconciledBookmarkCount(long documentKey, string bookmarkGroupname)
        {
            List<DBParameter> paramList = new List<DBParameter>();
            // Counts reconciled, undeleted bookmarks with an attribute row. Unlike
            // GetBookmarkCountByGroupName, the builder tests bookmarkGroupName.Length, so a null
            // group name throws NullReferenceException, and this method has no catch.
            string query = BuildGetReconciledBookmarkCountQuery(documentKey, bookmarkGroupname, paramList);

            DBParameterObject paramObj = new DBParameterObject(paramList, "LmBookmark");
            var results = TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("GetReconciledBookmarkCount", CommandType.Text,
                query, QueryTableDelegateWithParamObject, paramObj);
            if (results.Rows.Count == 0 || results.Rows[0]["TOTAL_COUNT"] == DBNull.Value)
                return 0L;
            return Convert.ToInt64(results.Rows[0]["TOTAL_COUNT"]);
        }

        /// <summary>
        /// Check if application bookmark data exist
        /// </summary>
        /// <param name="bookmarkKey">Bookmark Key</param>
        /// <returns>Check if application bookmark data exist</returns>
        public bool CheckIsValidBookmark(long bookmarkKey)
        {
            // True when the bookmark is undeleted and has at least one attribute row. The comma
            // join with the key equality acts as an inner join, so a bookmark without attributes
            // counts as zero.
            string query = string.Format("SELECT COUNT(*) TOTAL_COUNT FROM LM_BOOKMARK, LM_BOOKMARKATTRIBUTE WHERE LM_BOOKMARK.BOOKMARK_KEY = {0} AND LM_BOOKMARK.BOOKMARK_KEY = LM_BOOKMARKATTRIBUTE.BOOKMARK_KEY AND LM_BOOKMARK.DELETED = 0",
                    bookmarkKey);

            var results = TrsGenericConnectCommand1Param<DataTable, string>("CheckIsValidBookmark", CommandType.Text, query, QueryTableDelegate, "LmBookmark");
            if (results.Rows.Count == 0 || results.Rows[0]["TOTAL_COUNT"] == DBNull.Value)
                return false;
            return Convert.ToInt64(results.Rows[0]["TOTAL_COUNT"]) > 0;
        }

        /// <summary>
        /// Check existence of migrated bookmark
        /// </summary>
        /// <param name="documentKey">Document Key</param>
        /// <param name="groupname">Bookmark Group Name</param>
        /// <returns>Check existence of migrated bookmark</returns>
        public bool IsExistMigratedBookmark(long documentKey, string groupname)
        {
            // The query counts undeleted bookmarks of the document whose attribute row has
            // ismigrate = 1. The group name chooses between the grouped and ungrouped forms inside
            // BuildIsExistMigratedBookmarkQuery.
            var query = BuildIsExistMigratedBookmarkQuery(documentKey, groupname);

            // The list always holds the group name as a 40-character VarWChar, whichever form of
            // the query was built.
            var paramList = new List<DBParameter>() 
            { 
                new DBParameter("BOOKMARKGROUP_NAME", OleDbType.VarWChar, 40, "BOOKMARKGROUP_NAME", groupname)
            };
            DBParameterObject paramObj = new DBParameterObject(paramList, "LmBookmark");

            var results = TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("IsExistMigratedBookmark", CommandType.Text, query, QueryTableDelegateWithParamObject, paramObj);
            if (results.Rows.Count == 0 || results.Rows[0]["TOTAL_COUNT"] == DBNull.Value)
                return false;
            return Convert.ToInt64(results.Rows[0]["TOTAL_COUNT"]) > 0;
        }

        /// <summary>
        ///  Check if this bookmark has child bookmark
        /// </summary>
        /// <param name="bookmarkKey">Bookmark Key</param>
        /// <returns></returns>
        public bool HasChildBookmark(long documentKey, long bookmarkKey)
        {
            // Reuses the child-bookmark query and only checks for rows. The result is true when at
            // least one undeleted bookmark of the document has this bookmark as its parent.
            string query = BuildGetChildBookmarksQuery(documentKey, bookmarkKey);
            var results = TrsGenericConnectCommand1Param<DataTable, string>("HasChildBookmark", CommandType.Text, query, QueryTableDelegate, "LmBookmark");

            return results.Rows.Count > 0;
        }

        /// <summary>
        /// Build Get Bookmark Count query
        /// </summary>
        /// <param name="documentKey">Document Key</param>
        /// <returns></returns>
        private static string BuildGetBookmarkCountQuery(long documentKey)
        {
            // The attribute table is listed with a comma and tied to the bookmark by the key
            // equality in WHERE, which behaves as an inner join. Only bookmarks that have an
            // attribute row are counted.
            StringBuilder query = new StringBuilder();

            query.Append("SELECT COUNT(*) TOTAL_COUNT FROM lm_bookmarkAttribute l, lm_bookmark b ");
            query.Append(String.Format("WHERE b.document_key = {0} AND b.bookmark_key = l.bookmark_key AND b.deleted = 0", documentKey));
            
            return query.ToString();
        }

        /// <summary>
        /// Build Get All Bookmark Infomation Query
        /// </summary>
        /// <param name="documentKey">Document Key</param>
        /// <returns></returns>
        private static string BuildGetAllBookmarkInfoQuery(long documentKey)
        {
            // Selects bookmark, attribute and group columns for all undeleted bookmarks of a
            // document. The group joins are outer joins, so ungrouped bookmarks stay in the result
            // with a NULL bookmarkgroup_name. The comma-joined attribute table drops bookmarks
            // that have no attribute row. Ordering by indent first lists all roots before any
            // deeper level.
            StringBuilder query = new StringBuilder();
            query.Append("Select bm.bookmark_key, bm.document_key, bm.title, bm.color, bm.style, bm.magnification, bm.nameddest, ");
            query.Append("bm.openinwindow, bm.pagejustification, bm.action_type, bm.destdoc_key, bm.destdocname, bm.dest_pg, ");
            query.Append("bm.zoom, bm.destrect_l, bm.destrect_r, bm.destrect_t, bm.destrect_b, bm.isopen, bm.indent, bm.sortorder, bm.parentkey, bm.deleted, ");
            query.Append("ba.author, ba.owner, ba.appcategory, ba.keyword, ba.isreconciled, ba.ismigrate, ba.status, ba.shared, bg.bookmarkgroup_name ");
            query.Append("From lm_bookmark bm left outer join lm_bookmarkrelationship br on bm.bookmark_key = br.bookmark_key ");
            query.Append("left outer join lm_bookmarkgroup bg on br.bookmarkgroup_key = bg.bookmarkgroup_key, lm_bookmarkAttribute ba ");
            query.Append(String.Format("Where bm.document_key = {0} And bm.deleted = 0 And bm.bookmark_key = ba.bookmark_key ORDER BY indent, parentkey, sortorder", documentKey));

            return query.ToString();
        }

        /// <summary>
        /// Build Get Bookmark Infomation Query
        /// </summary>
        /// <param name="bookmarkKey">Bookmark key</param>
        /// <returns>Parts of the select statement</returns>
        private static string BuildGetBookmarkInfomationQuery(long bookmarkKey)
        {
            // Same join shape as BuildGetAllBookmarkInfoQuery, but for one bookmark key, and
            // without the deleted column in the select list. An undeleted bookmark with an
            // attribute row yields one row for each group relationship it has.
            StringBuilder query = new StringBuilder();
            query.Append("SELECT b.bookmark_key, b.document_key, b.title, b.color, b.style, b.magnification, b.nameddest, ");
            query.Append("b.openinwindow, b.pagejustification, b.action_type, b.destdoc_key, b.destdocname, ");
            query.Append("b.dest_pg, b.zoom, b.destrect_l, b.destrect_r, b.destrect_t, b.destrect_b, b.isopen, ");
            query.Append("b.indent, b.sortorder, b.parentkey, l.author, l.owner, l.appcategory, l.keyword, ");
            query.Append("l.status, l.shared, l.isreconciled, l.ismigrate, y.bookmarkgroup_name ");
            query.Append("FROM lm_bookmark b LEFT OUTER JOIN lm_bookmarkrelationship x ON b.bookmark_key = x.bookmark_key ");
            query.Append("LEFT OUTER JOIN lm_bookmarkgroup y ON x.bookmarkgroup_key = y.bookmarkgroup_key ");
            query.Append(", lm_bookmarkAttribute l ");
            query.Append(String.Format(" WHERE b.bookmark_key = {0} AND b.bookmark_key = l.bookmark_key AND b.deleted = 0", bookmarkKey));

            return query.ToString();
        }

        /// <summary>
        /// Build Get Child Bookmark query
        /// </summary>
        /// <param name="bookmarkKey">Bookmark key</param>
        /// <param name="documentKey">Document key</param>
        /// <returns></returns>
        private static string BuildGetChildBookmarksQuery(long documentKey, long bookmarkKey)
        {
            // Selects all bookmark columns plus the group name for the undeleted children of one
            // parent within one document, ordered by sort order. Query3DataSet uses it to list
            // children and HasChildBookmark uses it to test for them.
            StringBuilder query = new StringBuilder();
            query.Append("SELECT A.*, C.BOOKMARKGROUP_NAME ");
            query.Append("  FROM LM_BOOKMARK A LEFT OUTER JOIN LM_BOOKMARKRELATIONSHIP B ON A.BOOKMARK_KEY = B.BOOKMARK_KEY ");
            query.Append("                     LEFT OUTER JOIN LM_BOOKMARKGROUP C ON B.BOOKMARKGROUP_KEY = C.BOOKMARKGROUP_KEY ");
            query.Append(String.Format(@" WHERE A.DOCUMENT_KEY = {0} AND A.PARENTKEY = {1} AND A.DELETED = 0 ORDER BY SORTORDER", documentKey, bookmarkKey));
            
            return query.ToString();
        }

        /// <summary>
        /// Build Is Reconciled Bookmark query
        /// </summary>
        /// <param name="bookmarkKey">Bookmark key</param>
        /// <param name="documentKey">Document key</param>
        /// <returns></returns>
        private static string BuildIsReconciledBookmarkQuery(long documentKey, long bookmarkKey)
        {
            // Returns the isreconciled flag for one undeleted bookmark of the document. The comma
            // join means a bookmark without an attribute row returns no row.
            StringBuilder query = new StringBuilder();
            query.Append("select l.isreconciled from lm_bookmark b, lm_bookmarkattribute l ");
            query.Append(string.Format("where b.document_key = {0} and b.bookmark_key = {1} and b.bookmark_key = l.bookmark_key and b.deleted = 0",
                                        documentKey, bookmarkKey));
            
            return query.ToString();
        }

        /// <summary>
        /// Build Is Exist Migrated Bookmark query
        /// </summary>
        /// <param name="documentKey">Document key</param>
        /// <param name="groupName">Bookmark group name</param>
        /// <returns></returns>
        private static string BuildIsExistMigratedBookmarkQuery(long documentKey, string groupName)
        {
            // The subquery first limits LM_BOOKMARK to the document. With a group name, the count
            // covers migrated (ismigrate = 1), undeleted bookmarks that are in that group or whose
            // joined group name is NULL. Without one, only bookmarks that have no relationship row
            // at all are counted, through r.bookmark_key is null.
            StringBuilder query = new StringBuilder();
            query.Append("SELECT COUNT(1) TOTAL_COUNT ");
            query.Append(string.Format("FROM (SELECT * FROM lm_bookmark WHERE document_key={0}) h ", documentKey));

            if (!string.IsNullOrEmpty(groupName))
            {
                query.Append("LEFT OUTER JOIN lm_bookmarkrelationship r ON h.bookmark_key = r.bookmark_key ");
                query.Append("LEFT OUTER JOIN lm_bookmarkgroup g ON r.bookmarkgroup_key = g.bookmarkgroup_key, lm_bookmarkattribute l ");
                query.Append("WHERE h.deleted=0 AND (g.bookmarkgroup_name= ? OR g.bookmarkgroup_name IS NULL) ");
                query.Append("AND h.bookmark_key=l.bookmark_key AND l.ismigrate=1 ");
            }
            else
            {
                query.Append("LEFT OUTER JOIN lm_bookmarkrelationship r ON h.bookmark_key = r.bookmark_key, lm_bookmarkattribute l ");
                query.Append("WHERE h.deleted=0 AND r.bookmark_key is null ");
                query.Append("AND h.bookmark_key=l.bookmark_key AND l.ismigrate=1 ");
            }

            return query.ToString();
        }

        /// <summary>
        /// Build Get Reconciled Bookmark Information query
        /// </summary>
        /// <param name="documentKey">Document key</param>
        /// <param name="bookmarkGroupName">Bookmark Group name</param>
        /// <param name="paramList">Param List</param>
        /// <returns></returns>
        private static string BuildGetReconciledBookmarkInfoQuery(long documentKey, string bookmarkGroupName, List<DBParameter> paramList)
        {

            // Both forms select the same bookmark and attribute columns and keep only undeleted,
            // reconciled rows ordered by indent, parentkey and sortorder. The caller passes the
            // result of Convert.ToString, which is never null, so the Length test is reached with
            // a string.
            StringBuilder query = new StringBuilder();
            query.Append("SELECT b.bookmark_key, b.document_key, b.title, b.color, b.style, b.magnification, b.nameddest, ");
            query.Append("b.openinwindow, b.pagejustification, b.action_type, b.destdoc_key, b.destdocname, b.dest_pg, ");
            query.Append("b.zoom, b.destrect_l, b.destrect_r, b.destrect_t, b.destrect_b, b.isopen, b.indent, b.sortorder, b.parentkey, ");
            query.Append("l.author, l.owner, l.AppCategory, l.keyword, l.status, l.shared, l.isreconciled, l.ismigrate ");
            // A named group keeps bookmarks in that group or with a NULL group name, and adds the
            // group-name parameter for its single ? mark. The other branch has no ? and keeps only
            // bookmarks with no relationship row.
            if (bookmarkGroupName.Length > 0)
            {
                query.Append(string.Format(
                    "FROM (SELECT * FROM LM_BOOKMARK WHERE  DOCUMENT_KEY  = {0}) b LEFT OUTER JOIN LM_BOOKMARKRELATIONSHIP R ON b.BOOKMARK_KEY = R.BOOKMARK_KEY",
                    documentKey));
                query.Append(" LEFT OUTER JOIN LM_BOOKMARKGROUP G ON R.BOOKMARKGROUP_KEY = G.BOOKMARKGROUP_KEY, LM_BOOKMARKATTRIBUTE L");
                query.Append(" WHERE b.BOOKMARK_KEY = L.BOOKMARK_KEY AND b.DELETED = 0 AND L.ISRECONCILED = 1");
                query.Append(" AND (G.BOOKMARKGROUP_NAME = ? OR G.BOOKMARKGROUP_NAME IS NULL) ORDER BY indent, parentkey, sortorder");

                paramList.Add(new DBParameter("BOOKMARKGROUP_NAME", OleDbType.VarWChar, 40, "BOOKMARKGROUP_NAME", bookmarkGroupName));
            }
            else
            {
                query.Append("FROM LM_BOOKMARKATTRIBUTE L, LM_BOOKMARK B LEFT OUTER JOIN LM_BOOKMARKRELATIONSHIP R ON B.BOOKMARK_KEY=R.BOOKMARK_KEY");
                query.Append(string.Format(" WHERE B.DOCUMENT_KEY = {0} AND B.BOOKMARK_KEY = L.BOOKMARK_KEY AND B.DELETED = 0 AND L.ISRECONCILED = 1 AND R.BOOKMARK_KEY IS NULL  ORDER BY indent, parentkey, sortorder",
                                            documentKey));
            }

            return query.ToString();
        }

        /// <summary>
        /// Build Get Bookmar Is ExistC ByGroupName query
        /// </summary>
        /// <param name="documentKey">Document key</param>
        /// <param name="bookmarkGroupName">Bookmark Group name</param>
        /// <param name="paramList">Param List</param>
        /// <returns></returns>
        private static string BuildGetBookmarkIsExistByGroupNameQuery(long documentKey, string bookmarkGroupName, int dbType, List<DBParameter> paramList)
        {

            // Only existence matters, so each provider's query stops at the first matching row,
            // with ROWNUM = 1 for SYBASE, TOP 1 for MSSQL and LIMIT 1 for POSTGRESQL. The group
            // filter and the ungrouped filter follow the same rules as the count queries.
            StringBuilder query = new StringBuilder();
            if (bookmarkGroupName.Length > 0)
            {
                if (dbType == (int)Enums.DbProvider.SYBASE)
                {
                    query.Append(string.Format(
                        "SELECT  * FROM (SELECT * FROM LM_BOOKMARK WHERE DOCUMENT_KEY  = {0}) B LEFT OUTER JOIN LM_BOOKMARKRELATIONSHIP R ON B.BOOKMARK_KEY = R.BOOKMARK_KEY"
                        , documentKey));
                    query.Append(" LEFT OUTER JOIN LM_BOOKMARKGROUP G ON R.BOOKMARKGROUP_KEY = G.BOOKMARKGROUP_KEY, LM_BOOKMARKATTRIBUTE L");
                    query.Append(" WHERE B.BOOKMARK_KEY = L.BOOKMARK_KEY AND B.DELETED = 0");
                    query.Append(" AND (G.BOOKMARKGROUP_NAME = ? OR G.BOOKMARKGROUP_NAME IS NULL) AND ROWNUM = 1");
                }
                else if (dbType == (int)Enums.DbProvider.MSSQL)
                {
                    query.Append(string.Format(
                        "SELECT TOP 1 * FROM (SELECT * FROM LM_BOOKMARK WHERE DOCUMENT_KEY  = {0}) B LEFT OUTER JOIN LM_BOOKMARKRELATIONSHIP R ON B.BOOKMARK_KEY = R.BOOKMARK_KEY"
                        , documentKey));
                    query.Append(" LEFT OUTER JOIN LM_BOOKMARKGROUP G ON R.BOOKMARKGROUP_KEY = G.BOOKMARKGROUP_KEY, LM_BOOKMARKATTRIBUTE L");
                    query.Append(" WHERE B.BOOKMARK_KEY = L.BOOKMARK_KEY AND B.DELETED = 0");
                    query.Append(" AND (G.BOOKMARKGROUP_NAME = ? OR G.BOOKMARKGROUP_NAME IS NULL)");
                }
                else if (dbType == (int)Enums.DbProvider.POSTGRESQL)
                {
                    query.Append(string.Format(
                        "SELECT  * FROM (SELECT * FROM LM_BOOKMARK WHERE DOCUMENT_KEY  = {0}) B LEFT OUTER JOIN LM_BOOKMARKRELATIONSHIP R ON B.BOOKMARK_KEY = R.BOOKMARK_KEY"
                        , documentKey));
                    query.Append(" LEFT OUTER JOIN LM_BOOKMARKGROUP G ON R.BOOKMARKGROUP_KEY = G.BOOKMARKGROUP_KEY, LM_BOOKMARKATTRIBUTE L");
                    query.Append(" WHERE B.BOOKMARK_KEY = L.BOOKMARK_KEY AND B.DELETED = 0");
                    query.Append(" AND (G.BOOKMARKGROUP_NAME = ? OR G.BOOKMARKGROUP_NAME IS NULL) limit 1");
                }

                // The parameter is added once, after the provider branch, because each provider's
                // grouped query holds exactly one ? mark.
                paramList.Add(new DBParameter("BOOKMARKGROUP_NAME", OleDbType.VarWChar, 40, "BOOKMARKGROUP_NAME", bookmarkGroupName));
            }
            else
            {
                if (dbType == (int)Enums.DbProvider.SYBASE)
                {
                    query.Append(string.Format("SELECT * FROM LM_BOOKMARKATTRIBUTE L, LM_BOOKMARK B LEFT OUTER JOIN LM_BOOKMARKRELATIONSHIP R on B.BOOKMARK_KEY=R.BOOKMARK_KEY WHERE B.DOCUMENT_KEY = {0} AND B.BOOKMARK_KEY = L.BOOKMARK_KEY AND B.DELETED = 0 AND R.BOOKMARK_KEY IS NULL AND ROWNUM = 1",
                                                documentKey));
                }
                else if (dbType == (int)Enums.DbProvider.MSSQL)
                {
                    query.Append(string.Format("SELECT TOP 1 * FROM LM_BOOKMARKATTRIBUTE L, LM_BOOKMARK B LEFT OUTER JOIN LM_BOOKMARKRELATIONSHIP R on B.BOOKMARK_KEY=R.BOOKMARK_KEY WHERE B.DOCUMENT_KEY = {0} AND B.BOOKMARK_KEY = L.BOOKMARK_KEY AND B.DELETED = 0 AND R.BOOKMARK_KEY IS NULL",
                                                documentKey));
                }
                else if (dbType == (int)Enums.DbProvider.POSTGRESQL)
                {
                    query.Append(string.Format("SELECT * FROM LM_BOOKMARKATTRIBUTE L, LM_BOOKMARK B LEFT OUTER JOIN LM_BOOKMARKRELATIONSHIP R on B.BOOKMARK_KEY=R.BOOKMARK_KEY WHERE B.DOCUMENT_KEY = {0} AND B.BOOKMARK_KEY = L.BOOKMARK_KEY AND B.DELETED = 0 AND R.BOOKMARK_KEY IS NULL limit 1",
                                                documentKey));
                }
            }

            return query.ToString();
        }

        /// <summary>
        /// Build Get Bookmark Count By GroupName query
        /// </summary>
        /// <param name="documentKey">Document key</param>
        /// <param name="bookmarkGroupName">Bookmark Group name</param>
        /// <param name="paramList">Param List</param>
        /// <returns></returns>
        private static string BuildGetBookmarkCountByGroupNameQuery(long documentKey, string bookmarkGroupName, List<DBParameter> paramList)
        {
            // Uses string.IsNullOrEmpty, so a null group name from the public caller falls into
            // the ungrouped branch instead of throwing.
            StringBuilder query = new StringBuilder();
            if (!string.IsNullOrEmpty(bookmarkGroupName))
            {
                query.Append(string.Format(
                    "SELECT  COUNT(*) TOTAL_COUNT FROM (SELECT * FROM LM_BOOKMARK WHERE DOCUMENT_KEY  = {0}) B LEFT OUTER JOIN LM_BOOKMARKRELATIONSHIP R ON B.BOOKMARK_KEY = R.BOOKMARK_KEY"
                    , documentKey));
                query.Append(" LEFT OUTER JOIN LM_BOOKMARKGROUP G ON R.BOOKMARKGROUP_KEY = G.BOOKMARKGROUP_KEY, LM_BOOKMARKATTRIBUTE L");
                query.Append(" WHERE B.BOOKMARK_KEY = L.BOOKMARK_KEY AND B.DELETED = 0");
                query.Append(" AND (G.BOOKMARKGROUP_NAME = ? OR G.BOOKMARKGROUP_NAME IS NULL)");

                paramList.Add(new DBParameter("BOOKMARKGROUP_NAME", OleDbType.VarWChar, 40, "BOOKMARKGROUP_NAME", bookmarkGroupName));
            }
            else
            {
                query.Append(string.Format("SELECT COUNT(*) TOTAL_COUNT FROM LM_BOOKMARKATTRIBUTE L, LM_BOOKMARK B LEFT OUTER JOIN LM_BOOKMARKRELATIONSHIP R on B.BOOKMARK_KEY=R.BOOKMARK_KEY WHERE B.DOCUMENT_KEY = {0} AND B.BOOKMARK_KEY = L.BOOKMARK_KEY AND B.DELETED = 0 AND R.BOOKMARK_KEY IS NULL",
                                                documentKey));
            }

            return query.ToString();
        }

        /// <summary>
        /// Build Get All Bookmark Information By GroupName
        /// </summary>
        /// <param name="documentKey">Document key</param>
        /// <param name="bookmarkGroupName">Bookmark Group name</param>
        /// <param name="paramList">Param List</param>
        /// <returns></returns>
        private static string BuildGetAllBookmarkInfoByGroupNameQuery(long documentKey, string bookmarkGroupName, List<DBParameter> paramList)
        {
            // The first part of the column list is shared. Each branch then adds the attribute
            // columns and a group-name column, so both forms return the same set of columns.
            StringBuilder query = new StringBuilder();
            query.Append("SELECT b.bookmark_key, b.document_key, b.title, b.color, b.style, b.magnification, b.nameddest, ");
            query.Append("b.openinwindow, b.pagejustification, b.action_type, b.destdoc_key, b.destdocname, b.dest_pg, ");
            query.Append("b.zoom, b.destrect_l, b.destrect_r, b.destrect_t, b.destrect_b, b.isopen, b.indent, b.sortorder, b.parentkey, b.deleted, ");
           
            if (bookmarkGroupName.Length > 0)
            {
                query.Append("l.author, l.owner, l.appcategory, l.keyword, l.isreconciled, l.ismigrate, l.status, l.shared, g.bookmarkgroup_name ");
                query.Append(string.Format("FROM (SELECT * FROM LM_BOOKMARK WHERE DOCUMENT_KEY  = {0}) b LEFT OUTER JOIN LM_BOOKMARKRELATIONSHIP R ON b.BOOKMARK_KEY = R.BOOKMARK_KEY", documentKey));
                query.Append(" LEFT OUTER JOIN LM_BOOKMARKGROUP G ON R.BOOKMARKGROUP_KEY = G.BOOKMARKGROUP_KEY, LM_BOOKMARKATTRIBUTE L");
                query.Append(" WHERE b.BOOKMARK_KEY = L.BOOKMARK_KEY AND b.DELETED = 0");
                query.Append(" AND (G.BOOKMARKGROUP_NAME = ? OR G.BOOKMARKGROUP_NAME IS NULL) ORDER BY indent, parentkey, sortorder");

                paramList.Add(new DBParameter("BOOKMARKGROUP_NAME", OleDbType.VarWChar, 40, "BOOKMARKGROUP_NAME", bookmarkGroupName));
            }
            else
            {
                // The ungrouped form selects a literal NULL as bookmarkgroup_name. This keeps the
                // column present for readers even though this query joins no group table.
                query.Append("l.author, l.owner, l.appcategory, l.keyword, l.isreconciled, l.ismigrate, l.status, l.shared, NULL bookmarkgroup_name ");
                query.Append("FROM LM_BOOKMARKATTRIBUTE L, LM_BOOKMARK B LEFT OUTER JOIN LM_BOOKMARKRELATIONSHIP R ON B.BOOKMARK_KEY=R.BOOKMARK_KEY");
                query.Append(string.Format(" WHERE B.DOCUMENT_KEY = {0} AND B.BOOKMARK_KEY = L.BOOKMARK_KEY AND B.DELETED = 0 AND R.BOOKMARK_KEY IS NULL  ORDER BY indent, parentkey, sortorder", documentKey));
            }

            return query.ToString();
        }

        /// <summary>
        /// Build Get Reconciled Bookmark Count query
        /// </summary>
        /// <param name="documentKey">Document key</param>
        /// <param name="bookmarkGroupName">Bookmark Group name</param>
        /// <param name="paramList">Param List</param>
        /// <returns></returns>
        private static string BuildGetReconciledBookmarkCountQuery(long documentKey, string bookmarkGroupName, List<DBParameter> paramList)
        {
            // Counts undeleted bookmarks that are reconciled (isreconciled = 1) and have an
            // attribute row. With a group name, rows in that group or with a NULL group name
            // count. Without one, only bookmarks with no relationship row count.
            StringBuilder query = new StringBuilder();
            if (bookmarkGroupName.Length > 0)
            {
                query.Append(string.Format("SELECT  COUNT(*) TOTAL_COUNT FROM (SELECT * FROM LM_BOOKMARK WHERE DOCUMENT_KEY  = {0}) B LEFT OUTER JOIN LM_BOOKMARKRELATIONSHIP R ON B.BOOKMARK_KEY = R.BOOKMARK_KEY", documentKey));
                query.Append(" LEFT OUTER JOIN LM_BOOKMARKGROUP G ON R.BOOKMARKGROUP_KEY = G.BOOKMARKGROUP_KEY, LM_BOOKMARKATTRIBUTE L");
                query.Append(" WHERE B.BOOKMARK_KEY = L.BOOKMARK_KEY AND B.DELETED = 0 AND L.ISRECONCILED = 1");
                query.Append(" AND (G.BOOKMARKGROUP_NAME = ? OR G.BOOKMARKGROUP_NAME IS NULL)");

                paramList.Add(new DBParameter("BOOKMARKGROUP_NAME", OleDbType.VarWChar, 40, "BOOKMARKGROUP_NAME", bookmarkGroupName));
            }
            else
            {
                query.Append(string.Format("SELECT COUNT(*) TOTAL_COUNT FROM lm_bookmarkAttribute l, lm_bookmark b left outer join lm_bookmarkrelationship m on b.bookmark_key=m.bookmark_key WHERE b.document_key = {0} AND b.bookmark_key = l.bookmark_key AND b.deleted = 0 AND l.isreconciled = 1 AND m.bookmark_key is null",
                    documentKey));
            }

            return query.ToString();
        }

        /// <summary>
        /// Build Get Bookmark Key From Title query
        /// </summary>
        /// <param name="documentKey">Document key</param>
        /// <param name="title">Title</param>
        /// <param name="bookmarkGroupName">Bookmark Group name</param>
        /// <param name="paramList">Param List</param>
        /// <returns></returns>
        private static string BuildGetBookmarkKeyFromTitleQuery(long documentKey, string title, string bookmarkGroupName, ref List<DBParameter> paramList)
        {

            // Looks up only root-level entries (INDENT = 0) of the document with an exact title
            // match. The list passed in by ref is replaced rather than appended to. Its order,
            // title then group name, matches the order of the ? marks in the text.
            StringBuilder query = new StringBuilder();
            if (bookmarkGroupName.Length > 0)
            {
                query.Append("SELECT A.BOOKMARK_KEY, C.BOOKMARKGROUP_NAME ");
                query.Append(" FROM LM_BOOKMARK A LEFT OUTER JOIN LM_BOOKMARKRELATIONSHIP B ON A.BOOKMARK_KEY = B.BOOKMARK_KEY ");
                query.Append(" LEFT OUTER JOIN LM_BOOKMARKGROUP C ON B.BOOKMARKGROUP_KEY = C.BOOKMARKGROUP_KEY ");
                query.Append(string.Format(" WHERE A.DOCUMENT_KEY = {0} AND A.TITLE = ? AND A.INDENT = 0 AND A.DELETED = 0 AND (C.BOOKMARKGROUP_NAME = ? OR C.BOOKMARKGROUP_NAME IS NULL) ", documentKey));

                paramList = new List<DBParameter>() 
                { 
                    new DBParameter("TITLE", OleDbType.VarWChar, 1024, "TITLE", title), 
                    new DBParameter("BOOKMARKGROUP_NAME", OleDbType.VarWChar, 40, "BOOKMARKGROUP_NAME", bookmarkGroupName)
                };
            }
            else
            {
                // The ungrouped form selects a literal NULL group name so that both forms return
                // the same two columns. It keeps only bookmarks with no relationship row.
                query.Append("SELECT A.BOOKMARK_KEY, NULL BOOKMARKGROUP_NAME ");
                query.Append(" FROM LM_BOOKMARK A LEFT OUTER JOIN LM_BOOKMARKRELATIONSHIP B ON A.BOOKMARK_KEY = B.BOOKMARK_KEY ");
                query.Append(string.Format(" WHERE A.DOCUMENT_KEY = {0} AND A.TITLE = ? AND A.INDENT = 0 AND A.DELETED = 0 AND B.BOOKMARK_KEY IS NULL ", documentKey));

                paramList = new List<DBParameter> { new DBParameter("TITLE", OleDbType.VarWChar, 1024, "TITLE", title) };
            }

            return query.ToString();
        }
        /// <summary>
        /// Build Get Root Bookmarks
        /// </summary>
        /// <param name="documentKey">Document key</param>
        /// <param name="bookmarkGroupName">Bookmark Group name</param>
        /// <param name="includeGeneric">is Generic</param>
        /// <param name="paramList">Param List</param>
        /// <returns>Get Root Bookmarks</returns>
        private static string BuildGetRootBookmarksQuery(long documentKey, string bookmarkGroupName, bool includeGeneric, List<DBParameter> paramList)
        {
            // Selects undeleted root bookmarks (parentkey -1) of a document that have an attribute
            // row, with their group name. The group filter follows the includeGeneric rule
            // described for GetBookmarks.
            StringBuilder query = new StringBuilder();
            query.Append("Select bm.bookmark_key, bm.document_key, bm.title, bm.color, bm.style, bm.magnification, bm.nameddest, ");
            query.Append("bm.openinwindow, bm.pagejustification, bm.action_type, bm.destdoc_key, bm.destdocname, bm.dest_pg, ");
            query.Append("bm.zoom, bm.destrect_l, bm.destrect_r, bm.destrect_t, bm.destrect_b, bm.isopen, bm.indent, bm.sortorder, bm.parentkey, bm.deleted, ");
            query.Append("ba.author, ba.owner, ba.appcategory, ba.keyword, ba.isreconciled, ba.ismigrate, ba.status, ba.shared, bg.bookmarkgroup_name ");
            query.Append("From lm_bookmark bm left outer join lm_bookmarkrelationship br on bm.bookmark_key = br.bookmark_key ");
            query.Append("left outer join lm_bookmarkgroup bg on br.bookmarkgroup_key = bg.bookmarkgroup_key, lm_bookmarkAttribute ba ");
            query.Append(String.Format("Where bm.document_key = {0} ", documentKey));
            query.Append("And bm.deleted = 0 And bm.bookmark_key = ba.bookmark_key And bm.parentkey = -1 ");

            if (includeGeneric)
                query.Append("And (bg.bookmarkgroup_name = ? OR bg.bookmarkgroup_name is null OR bg.bookmarkgroup_name = '') ");
            else
                query.Append("And bg.bookmarkgroup_name = ? ");
            query.Append("ORDER BY indent, parentkey, sortorder");

            // Both forms of the group filter contain exactly one ? mark, so the group name is
            // always added, even when it is empty.
            paramList.Add(new DBParameter("BOOKMARKGROUP_NAME", OleDbType.VarWChar, 40, "BOOKMARKGROUP_NAME", bookmarkGroupName));

            return query.ToString();
        }

        /// <summary>
        /// Build Get Child Bookmark List query
        /// </summary>
        /// <param name="parentKey">Parent key</param>
        /// <param name="bookmarkGroupName">Bookmark Group name</param>
        /// <param name="includeGeneric">is Generic</param>
        /// <param name="paramList">Param List</param>
        /// <returns></returns>
        private static string BuildGetChildBookmarks2Query(long parentKey, string bookmarkGroupName, bool includeGeneric, List<DBParameter> paramList)
        {
            // Same column set and group rule as BuildGetRootBookmarksQuery. The rows are selected
            // by parent key instead of by document and root marker.
            StringBuilder query = new StringBuilder();
            query.Append("Select bm.bookmark_key, bm.document_key, bm.title, bm.color, bm.style, bm.magnification, bm.nameddest, ");
            query.Append("bm.openinwindow, bm.pagejustification, bm.action_type, bm.destdoc_key, bm.destdocname, bm.dest_pg, ");
            query.Append("bm.zoom, bm.destrect_l, bm.destrect_r, bm.destrect_t, bm.destrect_b, bm.isopen, bm.indent, bm.sortorder, bm.parentkey, bm.deleted, ");
            query.Append("ba.author, ba.owner, ba.appcategory, ba.keyword, ba.isreconciled, ba.ismigrate, ba.status, ba.shared, bg.bookmarkgroup_name ");
            query.Append("From lm_bookmark bm left outer join lm_bookmarkrelationship br on bm.bookmark_key = br.bookmark_key ");
            query.Append("left outer join lm_bookmarkgroup bg on br.bookmarkgroup_key = bg.bookmarkgroup_key, lm_bookmarkAttribute ba ");
            query.Append(String.Format("Where bm.parentkey = {0} ", parentKey));
            query.Append("And bm.deleted = 0 And bm.bookmark_key = ba.bookmark_key ");

            if (includeGeneric)
                query.Append("And (bg.bookmarkgroup_name = ? OR bg.bookmarkgroup_name is null OR bg.bookmarkgroup_name = '') ");
            else
                query.Append("And bg.bookmarkgroup_name = ? ");
            query.Append("ORDER BY indent, parentkey, sortorder");

            // Always one group parameter, matching the single ? in either form of the filter.
            paramList.Add(new DBParameter("BOOKMARKGROUP_NAME", OleDbType.VarWChar, 40, "BOOKMARKGROUP_NAME", bookmarkGroupName));

            return query.ToString();
        }

        /// <summary>
        /// Build Update Open Flag query
        /// </summary>
        /// <param name="documentKey">Document key</param>
        /// <param name="bookmarkKey">Bookmark key</param>
        /// <param name="isOpen">Is Open</param>
        /// <returns></returns>
        private static string BuildUpdateOpenFlagQuery(long documentKey, long bookmarkKey, long isOpen)
        {
            // Sets the open flag of one undeleted bookmark. A deleted or absent bookmark matches
            // no row, and Execute4Bool then returns false.
            return string.Format("UPDATE LM_BOOKMARK SET ISOPEN = {0} WHERE DOCUMENT_KEY = {1} AND BOOKMARK_KEY = {2} AND DELETED = 0", isOpen, documentKey, bookmarkKey);
        }

        /// <summary>
        /// Build Update Sort Order query
        /// </summary>
        /// <param name="documentKey">Document key</param>
        /// <param name="bookmarkKey">Bookmark key</param>
        /// <param name="sortOrder">Sort Order</param>
        /// <returns></returns>
        private static string BuildUpdateSortOrderQuery(long documentKey, long bookmarkKey, double sortOrder)
        {
            // Sets an absolute sort order without testing the deleted flag. For example, a
            // sortOrder of 3 produces "SORTORDER = 3".
            return string.Format("UPDATE LM_BOOKMARK SET SORTORDER = {0} WHERE DOCUMENT_KEY = {1} AND BOOKMARK_KEY = {2}", sortOrder, documentKey, bookmarkKey);
        }

        /// <summary>
        /// Build Update Child Sort Order query
        /// </summary>
        /// <param name="documentKey">Document key</param>
        /// <param name="parentKey">Parent key</param>
        /// <param name="sortOrderIncrease">Sort Order</param>
        /// <returns></returns>
        private static string BuildUpdateChildSortOrderQuery(long documentKey, long parentKey, double sortOrderIncrease)
        {
            // Shifts every undeleted child of the parent by the same amount, which keeps their
            // relative order. Children at 1, 2 and 3 shifted by 10 end at 11, 12 and 13.
            return string.Format("UPDATE LM_BOOKMARK SET SORTORDER=SORTORDER+{0} WHERE DOCUMENT_KEY={1} AND PARENTKEY={2} AND DELETED=0", sortOrderIncrease, documentKey, parentKey);
        }

        /// <summary>
        /// Build Update DestDocKey Name Generic query
        /// </summary>
        /// <param name="originalDocKey">Original document key</param>
        /// <param name="newDocKey">New document key</param>
        /// <param name="destDocName">Destination document name</param>
        /// <param name="paramList">param list</param>
        /// <returns></returns>
        private static string BuildUpdateDestDocKeyNameGenericQuery(long originalDocKey, long newDocKey, string destDocName, List<DBParameter> paramList)
        {
            // Repoints the destination key of every bookmark that has no relationship row and
            // whose destination key equals originalDocKey. The destination name is changed only
            // when a non-empty name is supplied, and only then is a parameter added for its ?
            // mark.
            StringBuilder query = new StringBuilder();
            query.AppendFormat("UPDATE lm_bookmark SET destdoc_key = {0}", newDocKey);
            if (destDocName.Length > 0)
            {
                query.Append(" , destdocname = ? ");
                paramList.Add(new DBParameter("DESTDOCNAME", OleDbType.VarWChar, 2000, "DESTDOCNAME", destDocName));
            }
            query.Append(" WHERE bookmark_key in ");
            query.Append("	(SELECT SB.bookmark_key FROM LM_BOOKMARK SB ");
            query.Append("		LEFT OUTER JOIN lm_bookmarkrelationship BR ON SB.Bookmark_key = BR.Bookmark_key ");
            query.AppendFormat("	 WHERE BR.bookmark_key is null AND SB.destdoc_key = {0} ) ", originalDocKey);

            return query.ToString();
        }

        /// <summary>
        /// Build Update Bookmark Sort Order And Indent query
        /// </summary>
        /// <param name="documentKey">Document key</param>
        /// <param name="bookmarkKey">Bookmark key</param>
        /// <param name="sortOrder">Sort Order</param>
        /// <param name="levelIndent">Level Indent</param>
        /// <returns></returns>
        private static string BuildUpdateBookmarkSortOrderAndIndentQuery(double documentKey, long bookmarkKey, double sortOrder, long levelIndent)
        {
            // documentKey is declared as a double, so the long key that Execute5Bool passes
            // converts implicitly before it is formatted into the text. The statement sets both
            // sort order and indent, and does not test the deleted flag.
            return string.Format("UPDATE LM_BOOKMARK SET SORTORDER = {0}, INDENT = {1} WHERE DOCUMENT_KEY = {2} AND BOOKMARK_KEY = {3}", sortOrder, levelIndent, documentKey, bookmarkKey);
        }

        /// <summary>
        /// Build Restore Bookmark query
        /// </summary>
        /// <param name="documentKey">Document key</param>
        /// <param name="bookmarkKey">Bookmark key</param>
        /// <param name="indent">Indent</param>
        /// <param name="sortOrder">Sort Order</param>
        /// <returns></returns>
        private static string BuildRestoreBookmarkQuery(long documentKey, long bookmarkKey, long indent, double sortOrder)
        {
            // Clears the deleted flag and places the bookmark at the given indent and sort order
            // in one statement, so a restored entry reappears where the caller puts it.
            return string.Format("UPDATE LM_BOOKMARK SET DELETED = 0, INDENT = {0}, SORTORDER = {1} WHERE DOCUMENT_KEY = {2} AND BOOKMARK_KEY = {3}", indent, sortOrder, documentKey, bookmarkKey);
        }

        /// <summary>
        /// Build Update DocumentKey query
        /// </summary>
        /// <param name="originalDocKey">Document key</param>
        /// <param name="newDocKey">New Document key</param>
        /// <param name="leafKey">Leaf key</param>
        /// <param name="groupName">Group name</param>
        /// <param name="paramList">Param List</param>
        /// <returns></returns>
        private static string BuildUpdateDocumentKeyQuery(long originalDocKey, long newDocKey, long leafKey, string groupName, List<DBParameter> paramList)
        {
            // A leaf key of 0 moves every bookmark of the old document to the new key. Otherwise
            // only bookmarks of the old document are moved whose key is a LinkKey of a type-2 leaf
            // relation from that source leaf, and whose relationship puts them in the named group.
            // That group name is the one parameter added.
            StringBuilder query = new StringBuilder();
            if (leafKey == 0)
            {
                query.AppendFormat("UPDATE lm_bookmark SET document_key = {0} WHERE document_key = {1}", newDocKey, originalDocKey);
            }
            else
            {
                query.AppendFormat("UPDATE lm_bookmark SET document_key = {0} WHERE document_key = {1} AND bookmark_key in", newDocKey, originalDocKey);
                query.Append(" (SELECT R.linkkey FROM lm_leafrelation R, lm_bookmarkrelationship P, lm_bookmarkgroup G");
                query.AppendFormat(" WHERE R.type = 2 AND R.sourceleafkey = {0}", leafKey);
                query.Append(" AND R.linkkey = P.bookmark_key AND P.bookmarkgroup_key = G.bookmarkgroup_key AND G.bookmarkgroup_name = ?)");
                paramList.Add(new DBParameter("BOOKMARKGROUP_NAME", OleDbType.VarWChar, 40, "BOOKMARKGROUP_NAME", groupName));
            }

            return query.ToString();
        }

        /// <summary>
        /// Build Update Bookmark Data Related Move query
        /// </summary>
        /// <param name="documentKey">Document key</param>
        /// <param name="bookmarkKey">Bookmark key</param>
        /// <param name="parentKey">Parent key</param>
        /// <param name="sortOrder">Sort Order</param>
        /// <param name="levelIndent">Level Indent</param>
        /// <returns></returns>
        private static string BuildUpdateBookmarkDataRelatedMoveQuery(long documentKey, long bookmarkKey, long parentKey, double sortOrder, long levelIndent)
        {
            // Re-parents one bookmark and sets its sort order and indent in a single statement, so
            // the three values never disagree partway through a move.
            return string.Format("UPDATE LM_BOOKMARK SET PARENTKEY = {0}, SORTORDER = {1}, INDENT = {2} WHERE DOCUMENT_KEY = {3} AND BOOKMARK_KEY = {4}", parentKey, sortOrder, levelIndent, documentKey, bookmarkKey);

        }

        /// <summary>
        /// Build Update DestDocKey Name query
        /// </summary>
        /// <param name="originalDocKey">Original document key</param>
        /// <param name="newDocKey">New document key</param>
        /// <param name="destDocName">Destination document name</param>
        /// <param name="leafKey">Target leaf key</param>
        /// <param name="groupName">Group name</param>
        /// <param name="paramList">Param List</param>
        /// <returns></returns>
        private static string BuildUpdateDestDocKeyNameQuery(long originalDocKey, long newDocKey, string destDocName, long leafKey, string groupName, List<DBParameter> paramList)
        {
            // The destination name is set only when non-empty, and its parameter is then added
            // first. A leaf key of 0 updates every bookmark pointing at the old destination key.
            // Otherwise a correlated subquery, tied to the outer row through
            // lm_leafrelation.linkkey = lm_bookmark.bookmark_key, limits the update to type-2
            // relations targeting that leaf within the named group. The group-name parameter is
            // then added second.
            StringBuilder query = new StringBuilder();
            query.AppendFormat("UPDATE lm_bookmark SET destdoc_key = {0}", newDocKey);
            if (destDocName.Length > 0)
            {
                query.Append(", destdocname = ?");
                paramList.Add(new DBParameter("DESTDOCNAME", OleDbType.VarWChar, 2000, "DESTDOCNAME", destDocName));
            }

            if (leafKey == 0)
            {
                query.AppendFormat(" WHERE destdoc_key = {0}", originalDocKey);
            }
            else
            {
                query.AppendFormat(" WHERE lm_bookmark.destdoc_key = {0} AND lm_bookmark.bookmark_key =", originalDocKey);
                query.Append(" (SELECT lm_leafrelation.linkkey FROM lm_leafrelation , lm_bookmarkrelationship , lm_bookmarkgroup ");
                query.AppendFormat(" WHERE lm_leafrelation.type = 2 AND lm_leafrelation.linkkey = lm_bookmark.bookmark_key AND lm_leafrelation.targetleafkey = {0}", leafKey);
                query.Append(" AND lm_leafrelation.linkkey = lm_bookmarkrelationship.bookmark_key AND lm_bookmarkrelationship.bookmarkgroup_key = lm_bookmarkgroup.bookmarkgroup_key AND lm_bookmarkgroup.bookmarkgroup_name = ?)");
                paramList.Add(new DBParameter("BOOKMARKGROUP_NAME", OleDbType.VarWChar, 40, "BOOKMARKGROUP_NAME", groupName));
            }

            return query.ToString();
        }

        /// <summary>
        /// Produces a report of bookmarks linking source and destination documents, filtered by
        /// application, sequence, title, file and two creation-date ranges. An "[ALL]" filter value
        /// means no filter and is sent as an empty string. MSSQL runs the stored procedure
        /// prLMGetEctdVirtualBookMarkForReport. PostgreSQL calls a database function with ten
        /// positional arguments. Any other provider builds SQL text through GetQueryBookmarkSql
        /// with its own parameter list.
        /// </summary>
        public DataTable GetEctdVirtualBookmarkForReport(string sourceApplication, string sourceSequence,
            string destApplication, string destSequence, string title, string file,
            DateTime sourceStartDate, DateTime sourceEndDate, DateTime destStartDate, DateTime destEndDate)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetVirtualBookmarkReport");

            using (LogTimerFactory.DatabaseRunTimer(Log, "GetEctdVirtualBookmarkForReport"))
            {
                try
                {
                    List<DBParameter> paramList = new List<DBParameter>();

                    var provider = GetDbProvider();

                    // These six text filters come first, followed by the four dates added below.
                    // That order is the argument order of both the MSSQL procedure and the
                    // PostgreSQL function call, so it must not change.
                    paramList.Add(new DBParameter("ApplicationNameSrc", OleDbType.VarWChar, 200, "ApplicationName", (string.Equals(sourceApplication, "[ALL]") ? string.Empty : sourceApplication)));
                    paramList.Add(new DBParameter("SequenceNumberSrc", OleDbType.VarWChar, 200, "SequenceNumber", (string.Equals(sourceSequence, "[ALL]") ? string.Empty : sourceSequence)));
                    paramList.Add(new DBParameter("ApplicationNameDest", OleDbType.VarWChar, 200, "ApplicationName", (string.Equals(destApplication, "[ALL]") ? string.Empty : destApplication)));
                    paramList.Add(new DBParameter("SequenceNumberDest", OleDbType.VarWChar, 200, "SequenceNumber", (string.Equals(destSequence, "[ALL]") ? string.Empty : destSequence)));
                    paramList.Add(new DBParameter("TITLE", OleDbType.VarWChar, 1024, "TITLE", (title == null || title == String.Empty ? string.Empty : title)));
                    paramList.Add(new DBParameter("XlinkHref", OleDbType.VarWChar, 1000, "XlinkHref", (file == null || file == String.Empty ? string.Empty : file)));


                    // The default text uses the invariant "G" pattern, month/day/year with 24-hour
                    // time. PostgreSQL and MSSQL replace it below with a compact year-month-day
                    // form.
                    var srcStartStr = sourceStartDate.ToString("G", DateTimeFormatInfo.InvariantInfo);
                    var srcEndStr = sourceEndDate.ToString("G", DateTimeFormatInfo.InvariantInfo);
                    var destStartStr = destStartDate.ToString("G", DateTimeFormatInfo.InvariantInfo);
                    var destEndStr = destEndDate.ToString("G", DateTimeFormatInfo.InvariantInfo);

                    if (provider == Enums.DbProvider.POSTGRESQL)
                    {
                        // In .NET, "yyy" prints at least three year digits, so a four-digit year
                        // comes out in full here just as it does with the "yyyy" used for MSSQL.
                        srcStartStr = sourceStartDate.ToString("yyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                        srcEndStr = sourceEndDate.ToString("yyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                        destStartStr = destStartDate.ToString("yyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                        destEndStr = destEndDate.ToString("yyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                    }
                    else if (provider == Enums.DbProvider.MSSQL)
                    {
                        srcStartStr = sourceStartDate.ToString("yyyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                        srcEndStr = sourceEndDate.ToString("yyyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                        destStartStr = destStartDate.ToString("yyyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                        destEndStr = destEndDate.ToString("yyyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                    }

                    // The four date strings go in as VarWChar text in source-start, source-end,
                    // destination-start, destination-end order, completing the ten arguments.
                    paramList.Add(new DBParameter("CreationDateStart", OleDbType.VarWChar, 200, "CreationDate",
                                                    (srcStartStr == null || srcStartStr == String.Empty ? string.Empty : srcStartStr)));
                    paramList.Add(new DBParameter("CreationDateEnd", OleDbType.VarWChar, 200, "CreationDate",
                                                    (srcEndStr == null || srcEndStr == String.Empty ? string.Empty : srcEndStr)));

                    paramList.Add(new DBParameter("CreationDateStartD", OleDbType.VarWChar, 200, "CreationDate",
                                                        (destStartStr == null || destStartStr == String.Empty ? string.Empty : destStartStr)));
                    paramList.Add(new DBParameter("CreationDateEndD", OleDbType.VarWChar, 200, "CreationDate",
                                                        (destEndStr == null || destEndStr == String.Empty ? string.Empty : destEndStr)));

                    DBParameterObject dbParamObj = new DBParameterObject(paramList, "EctdVirtualBookmarkTable");


                    if (provider == Enums.DbProvider.MSSQL)
                    {
                        // The MSSQL path binds through EctdVirtualBookmarkForReportDelegate, which
                        // sends empty filters as database NULL. The PostgreSQL path binds through
                        // QueryTableDelegateWithParamObject.
                        return TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("GetEctdVirtualHyperLinkForReport", CommandType.StoredProcedure, "prLMGetEctdVirtualBookMarkForReport", EctdVirtualBookmarkForReportDelegate, dbParamObj);
                    }
                    else if (provider == Enums.DbProvider.POSTGRESQL)
                    {
                        // The ten ? marks take the ten parameters in list order: source
                        // application, source sequence, destination application, destination
                        // sequence, title, file path and the four dates.
                        var query = "select * from lmGetEctdVirtualBookmarkForReport(?,?,?,?,?,?,?,?,?,?)";
                        return TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("GetEctdVirtualBookmarkForReport", CommandType.Text, query, QueryTableDelegateWithParamObject, dbParamObj);
                    }
                    else //Sybase
                    {
                        // On this path the ten-item list is discarded. GetQueryBookmarkSql fills a
                        // fresh list that matches the ? marks of the SQL it builds. The date
                        // ranges are passed as DateTime values and written into the SQL text
                        // rather than bound.
                        paramList = new List<DBParameter>();

                        string query = GetQueryBookmarkSql((string.Equals(sourceApplication, "[ALL]") ? string.Empty : sourceApplication), (string.Equals(sourceSequence, "[ALL]") ? string.Empty : sourceSequence),
                                            (string.Equals(destApplication, "[ALL]") ? string.Empty : destApplication), (string.Equals(destSequence, "[ALL]") ? string.Empty : destSequence), (title == null ? string.Empty : title),
                                            (file == null ? string.Empty : file),
                                            sourceStartDate, sourceEndDate, destStartDate, destEndDate, paramList);

                        dbParamObj = new DBParameterObject(paramList, "EctdVirtualBookmarkTable");

                        return TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("GetEctdVirtualBookmarkForReport", CommandType.Text, query, QueryTableDelegateWithParamObject, dbParamObj);
                    }
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetVirtualBookmarkReport threw exception: ", ex);

                    // As in the other public methods, the caller receives a plain Exception
                    // carrying only the formatted message.
                    CustomErrorDetail detail = new CustomErrorDetail("GetVirtualBookmarkReport threw exception", ex.Message);
                    throw new Exception(detail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Binds each DBParameter in list order, turning an empty value into DBNull so that the
        /// stored procedure sees NULL for an unused filter. It then loads the result into a table
        /// named PubVirtualBookmarkTable and makes every column writable.
        /// </summary>
        protected DataTable PubVirtualBookmarkForReportDelegate(ITrsDbCommand readCommand, DBParameterObject obj)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside PubVirtualBookmarkForReportDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "PubVirtualBookmarkForReportDelegate"))
            {
                try
                {
                    
                    obj.ParameterList.ForEach(param => 
                    { 
                        // The callers replace null text with empty strings before building the
                        // list, so ToString yields "" for an unused filter, and that empty value
                        // is what becomes DBNull.
                        readCommand.Parameters.Add(param.Name, param.Type, param.Size, param.SourceColumn).Value = string.IsNullOrEmpty(param.Value.ToString()) ? DBNull.Value as object : param.Value; 
                    });

                    IDataReader dataReader = readCommand.ExecuteReader();
                    var dataTable = new DataTable("PubVirtualBookmarkTable");
                    dataTable.Load(dataReader);

                    // DataTable.Load can mark columns read-only according to the reader's schema.
                    // Clearing the flag lets callers edit values in the returned rows.
                    foreach (DataColumn col in dataTable.Columns)
                    {
                        col.ReadOnly = false;
                    }

                    return dataTable;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("EctdVirtualBookmarkForReportDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Same binding, loading and column handling as PubVirtualBookmarkForReportDelegate, for
        /// the eCTD report. The result table is named EctdVirtualBookmarkTable.
        /// </summary>
        protected DataTable EctdVirtualBookmarkForReportDelegate(ITrsDbCommand readCommand, DBParameterObject obj)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside EctdVirtualBookmarkForReportDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "EctdVirtualBookmarkForReportDelegate"))
            {
                try
                {

                    obj.ParameterList.ForEach(param => 
                    { 
                        readCommand.Parameters.Add(param.Name, param.Type, param.Size, param.SourceColumn).Value = string.IsNullOrEmpty(param.Value.ToString()) ? DBNull.Value as object : param.Value;
                    });

                    IDataReader dataReader = readCommand.ExecuteReader();
                    var dataTable = new DataTable("EctdVirtualBookmarkTable");
                    dataTable.Load(dataReader);

                    foreach (DataColumn col in dataTable.Columns)
                    {
                        col.ReadOnly = false;
                    }

                    return dataTable;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("EctdVirtualBookmarkForReportDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Builds the non-procedure form of the eCTD bookmark report as one SQL string and appends,
        /// in order, a DBParameter for every ? mark it contains. The text joins a source half
        /// (tempSrc) and a destination half (tempDest) on the bookmark key. Both halves inner join
        /// a key set (linkKeyQuery) that decides which bookmarks qualify. Only the SYBASE provider
        /// gets SQL, and every other provider returns the initial query value.
        /// </summary>
        private string GetQueryBookmarkSql(string sourceApplicationName, string sourceSequenceNumber, string destApplicationName,
                                            string destSequenceNumber, string title, string file,
                                            DateTime sourceStartDate, DateTime sourceEndDate,
                                            DateTime destStartDate, DateTime destEndDate,
                                            List<DBParameter> paramList)
        {
            string query = "";

            Enums.DbProvider provider = GetDbProvider();
            if (provider == Enums.DbProvider.SYBASE)
            {
                string linkKeyQuery = string.Empty;
                string destBkMkQuery = string.Empty;
                string srcBkMkQuery = string.Empty;

                // Whether a source application is given decides which side drives the report. With
                // one, linkKeyQuery finds bookmarks located in source documents (Document_Key) and
                // takes the source filter slots {0}, {1} and {6}. Without one, it finds bookmarks
                // whose destination document (DESTDOC_KEY) passes the destination slots {2}, {3}
                // and {7}.
                if (!string.IsNullOrEmpty(sourceApplicationName))
                {
                    // A bookmark qualifies only through a leaf relation with PRODUCTKEY = 1 and
                    // TYPE = 2 whose LinkKey is the bookmark key. DISTINCT collapses the duplicate
                    // rows that the joins produce, so each key appears once.
                    linkKeyQuery = @"SELECT distinct LM_BOOKMARK.BOOKMARK_KEY ""LinkKey"" FROM ECTD_APPLICATION
                        INNER JOIN ECTD_SUBMISSION ON ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey
                        INNER JOIN ECTD_FOLDERNODE ON ECTD_SUBMISSION.SubmissionKey = ECTD_FOLDERNODE.SubmissionKey
                        INNER JOIN ECTD_LEAFNODE ON ECTD_FOLDERNODE.FolderNodeKey = ECTD_LEAFNODE.FolderNodeKey
                        INNER JOIN VELVOVO_DMSRENDITION ON ECTD_LEAFNODE.DmsRenditionKey = VELVOVO_DMSRENDITION.DmsRenditionKey
                        INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSRENDITION.DmsVersionKey = VELVOVO_DMSVERSION.DmsVersionKey
                        INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey 
				        INNER JOIN LM_BOOKMARK ON VELVOVO_DMSRENDITION.DmsRenditionKey = LM_BOOKMARK.Document_Key 
					    LEFT OUTER JOIN LM_LEAFRELATION ON ECTD_LEAFNODE.LEAFNODEKEY = LM_LEAFRELATION.SourceLeafKey 
				        LEFT OUTER JOIN LM_BOOKMARKRELATIONSHIP ON LM_BOOKMARK.Bookmark_Key = LM_BOOKMARKRELATIONSHIP.Bookmark_Key 
				        LEFT OUTER JOIN LM_BOOKMARKGROUP ON LM_BOOKMARKRELATIONSHIP.BookmarkGroup_Key = LM_BOOKMARKGROUP.BookmarkGroup_Key 
				        WHERE ECTD_APPLICATION.IsDeleted = 0 
						        AND ECTD_SUBMISSION.IsDeleted = 0 
						        AND ECTD_LEAFNODE.IsDeleted = 0 
						        AND ECTD_FOLDERNODE.IsDeleted = 0 
						        AND LM_BOOKMARK.Deleted = 0  
						        AND (LM_LEAFRELATION.PRODUCTKEY = 1 AND LM_LEAFRELATION.TYPE = 2 AND LM_BOOKMARK.Bookmark_key = LM_LEAFRELATION.LinkKey) 
                                {0} {1} {6} ";

                    // The source half describes where each bookmark sits: the application,
                    // sequence, module, file name, path and ID of the document holding it. Every
                    // column is cast to text so that it can be joined on, and shown, as a string.
                    srcBkMkQuery = @"SELECT DISTINCT CAST(LM_BOOKMARK.BOOKMARK_KEY AS VARCHAR2(2000)) ""Hyperlink/Bookmark Key"", 
                        CAST(ECTD_APPLICATION.ApplicationName AS VARCHAR2(2000)) ""Source Application"", 
			            CAST(ECTD_SUBMISSION.SequenceNumber AS VARCHAR2(2000)) ""Source Sequence"", 
			            CAST(ECTD_FOLDERNODE.TemplateNodeID AS VARCHAR2(2000)) ""Source Module"", 
			            CAST(ECTD_APPLICATION.ApplicationKey AS VARCHAR2(2000)) ""Source Application Key"", 
			            CAST(ECTD_SUBMISSION.SubmissionKey AS VARCHAR2(2000)) ""Source Submission Key"", 
			            CAST(ECTD_LEAFNODE.ReferenceLeafNodeKey AS VARCHAR2(2000)) ""Source ReferenceLeafNodeKey"", 
			            CAST(VELVOVO_DMSDOCUMENT.Name AS VARCHAR2(2000)) ""Source file name"", 
			            CAST(ECTD_LEAFNODE.XlinkHref AS VARCHAR2(2000)) ""Source file path"", 
			            CAST(VELVOVO_DMSDOCUMENT.InitialID AS VARCHAR2(2000)) ""Source File ID"" 
                        FROM ECTD_APPLICATION 
                            INNER JOIN ECTD_SUBMISSION ON ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey 
                            INNER JOIN ECTD_FOLDERNODE ON ECTD_SUBMISSION.SubmissionKey = ECTD_FOLDERNODE.SubmissionKey 
                            INNER JOIN ECTD_LEAFNODE ON ECTD_FOLDERNODE.FolderNodeKey = ECTD_LEAFNODE.FolderNodeKey 
                            INNER JOIN VELVOVO_DMSRENDITION ON ECTD_LEAFNODE.DmsRenditionKey = VELVOVO_DMSRENDITION.DmsRenditionKey 
                            INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSRENDITION.DmsVersionKey = VELVOVO_DMSVERSION.DmsVersionKey 
                            INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey 
                            INNER JOIN LM_BOOKMARK ON VELVOVO_DMSRENDITION.DmsRenditionKey = LM_BOOKMARK.Document_Key 
                            INNER JOIN(" + linkKeyQuery + @") temp1 on temp1.""LinkKey"" = LM_BOOKMARK.BOOKMARK_KEY 
                            LEFT OUTER JOIN LM_LEAFRELATION ON ECTD_LEAFNODE.LEAFNODEKEY = LM_LEAFRELATION.SourceLeafKey 
                            LEFT OUTER JOIN LM_BOOKMARKRELATIONSHIP ON LM_BOOKMARK.Bookmark_Key = LM_BOOKMARKRELATIONSHIP.Bookmark_Key 
                            LEFT OUTER JOIN LM_BOOKMARKGROUP ON LM_BOOKMARKRELATIONSHIP.BookmarkGroup_Key = LM_BOOKMARKGROUP.BookmarkGroup_Key 
                            WHERE ECTD_APPLICATION.IsDeleted = 0 
                                    AND ECTD_SUBMISSION.IsDeleted = 0 
                                    AND ECTD_LEAFNODE.IsDeleted = 0 
                                    AND ECTD_FOLDERNODE.IsDeleted = 0 
                                    AND LM_BOOKMARK.Deleted = 0 
                                    {0} {1} {6} ";

                    // The destination half reaches the target leaf through the relation's
                    // TargetLeafKey, falling back to SourceLeafKey when TargetLeafKey is 0. A
                    // bookmark with no relationship row passes the OR condition as well. Its own
                    // filters use slots {2}, {3} and {7}.
                    destBkMkQuery = @"SELECT DISTINCT CAST(LM_BOOKMARK.BOOKMARK_KEY AS VARCHAR2(2000)) ""Hyperlink/Bookmark Key"",
                        CAST(ECTD_APPLICATION.ApplicationName AS VARCHAR2(2000)) ""Destination Application"",
			            CAST(ECTD_SUBMISSION.SequenceNumber AS VARCHAR2(2000)) ""Destination Sequence"",
			            CAST(ECTD_FOLDERNODE.TemplateNodeID AS VARCHAR2(2000)) ""Destination Module"",
			            CAST(ECTD_LEAFNODE.XlinkHref AS VARCHAR2(2000)) ""Destination Leaf Href"",
			            CAST(ECTD_APPLICATION.ApplicationKey AS VARCHAR2(2000)) ""Dest Application Key"",
			            CAST(ECTD_SUBMISSION.SubmissionKey AS VARCHAR2(2000)) ""Dest Submission Key"",
			            CAST(ECTD_LEAFNODE.ReferenceLeafNodeKey AS VARCHAR2(2000)) ""Dest ReferenceLeafNodeKey"",
			            CAST(LM_BOOKMARK.Title AS VARCHAR2(2000)) ""Title"",
			            CAST(LM_BOOKMARK.Action_Type AS VARCHAR2(2000)) ""Action Type"",
			            CAST(LM_BOOKMARK.DESTDOCNAME AS VARCHAR2(2000)) ""Destination file path"",
			            CAST(VELVOVO_DMSDOCUMENT.InitialID AS VARCHAR2(2000)) ""Destination File ID"",
			            CAST(LM_BOOKMARK.Dest_PG AS VARCHAR2(2000)) ""Destination page"",
			            CAST(LM_BOOKMARK.NAMEDDEST AS VARCHAR2(2000)) ""Named Destination"",
			            CAST(LM_BOOKMARKGROUP.BookmarkGroup_Name AS VARCHAR2(2000)) ""Status""
                        FROM LM_BOOKMARK
                        INNER JOIN(" + linkKeyQuery + @") temp1 on temp1.""LinkKey"" = LM_BOOKMARK.BOOKMARK_KEY
                        INNER JOIN LM_LEAFRELATION ON LM_LEAFRELATION.LinkKey = LM_BOOKMARK.BOOKMARK_KEY
                        INNER JOIN ECTD_LEAFNODE on
                        (CASE WHEN LM_LEAFRELATION.TargetLeafKey = 0 THEN LM_LEAFRELATION.SourceLeafKey ELSE LM_LEAFRELATION.TargetLeafKey END) = ECTD_LEAFNODE.LeafNodeKey
                        INNER JOIN VELVOVO_DMSRENDITION ON ECTD_LEAFNODE.DmsRenditionKey = VELVOVO_DMSRENDITION.DmsRenditionKey
                        INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSRENDITION.DmsVersionKey = VELVOVO_DMSVERSION.DmsVersionKey
                        INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey
                        INNER JOIN ECTD_FOLDERNODE ON ECTD_LEAFNODE.FolderNodeKey = ECTD_FOLDERNODE.FolderNodeKey
                        INNER JOIN ECTD_SUBMISSION ON ECTD_LEAFNODE.SubmissionKey = ECTD_SUBMISSION.SubmissionKey
                        INNER JOIN ECTD_APPLICATION ON ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey
                        LEFT OUTER JOIN LM_BOOKMARKRELATIONSHIP ON LM_BOOKMARK.Bookmark_Key = LM_BOOKMARKRELATIONSHIP.Bookmark_Key
                        LEFT OUTER JOIN LM_BOOKMARKGROUP ON LM_BOOKMARKRELATIONSHIP.BookmarkGroup_Key = LM_BOOKMARKGROUP.BookmarkGroup_Key
                            WHERE ECTD_APPLICATION.IsDeleted = 0
                                AND ECTD_SUBMISSION.IsDeleted = 0
                                AND ECTD_LEAFNODE.IsDeleted = 0
                                AND ECTD_FOLDERNODE.IsDeleted = 0
                                AND LM_BOOKMARK.Deleted = 0
                                AND((LM_LEAFRELATION.PRODUCTKEY = 1 AND LM_LEAFRELATION.TYPE = 2 AND LM_BOOKMARK.BOOKMARK_KEY = LM_LEAFRELATION.LinkKey)
                                    OR(LM_BOOKMARKRELATIONSHIP.Bookmark_Key IS NULL)) 
                                    {2} {3} {7} ";
                }
                else
                {
                    // Destination-driven key set: bookmarks are joined by DESTDOC_KEY, and leaf
                    // relations by TargetLeafKey.
                    linkKeyQuery = @"SELECT distinct LM_BOOKMARK.BOOKMARK_KEY ""LinkKey"" FROM ECTD_APPLICATION
                        INNER JOIN ECTD_SUBMISSION ON ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey
                        INNER JOIN ECTD_FOLDERNODE ON ECTD_SUBMISSION.SubmissionKey = ECTD_FOLDERNODE.SubmissionKey
                        INNER JOIN ECTD_LEAFNODE ON ECTD_FOLDERNODE.FolderNodeKey = ECTD_LEAFNODE.FolderNodeKey
                        INNER JOIN VELVOVO_DMSRENDITION ON ECTD_LEAFNODE.DmsRenditionKey = VELVOVO_DMSRENDITION.DmsRenditionKey
                        INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSRENDITION.DmsVersionKey = VELVOVO_DMSVERSION.DmsVersionKey
                        INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey 
				        INNER JOIN LM_BOOKMARK ON VELVOVO_DMSRENDITION.DmsRenditionKey = LM_BOOKMARK.DESTDOC_KEY 
					    LEFT OUTER JOIN LM_LEAFRELATION ON ECTD_LEAFNODE.LEAFNODEKEY = LM_LEAFRELATION.TargetLeafKey 
				        LEFT OUTER JOIN LM_BOOKMARKRELATIONSHIP ON LM_BOOKMARK.Bookmark_Key = LM_BOOKMARKRELATIONSHIP.Bookmark_Key 
				        LEFT OUTER JOIN LM_BOOKMARKGROUP ON LM_BOOKMARKRELATIONSHIP.BookmarkGroup_Key = LM_BOOKMARKGROUP.BookmarkGroup_Key 
				        WHERE ECTD_APPLICATION.IsDeleted = 0 
						    AND ECTD_SUBMISSION.IsDeleted = 0 
						    AND ECTD_LEAFNODE.IsDeleted = 0 
						    AND ECTD_FOLDERNODE.IsDeleted = 0 
						    AND LM_BOOKMARK.Deleted = 0  
						    AND (LM_LEAFRELATION.PRODUCTKEY = 1 AND LM_LEAFRELATION.TYPE = 2 AND LM_BOOKMARK.Bookmark_key = LM_LEAFRELATION.LinkKey) 
                            {2} {3} {7} ";

                    // In this branch the destination half starts from the destination document's
                    // leaf and reaches the bookmark through DESTDOC_KEY. Both the key set and its
                    // own filters use slots {2}, {3} and {7}.
                    destBkMkQuery = @"SELECT DISTINCT CAST(LM_BOOKMARK.BOOKMARK_KEY AS VARCHAR2(2000)) ""Hyperlink/Bookmark Key"",
                        CAST(ECTD_APPLICATION.ApplicationName AS VARCHAR2(2000)) ""Destination Application"",
			            CAST(ECTD_SUBMISSION.SequenceNumber AS VARCHAR2(2000)) ""Destination Sequence"",
			            CAST(ECTD_FOLDERNODE.TemplateNodeID AS VARCHAR2(2000)) ""Destination Module"",
			            CAST(ECTD_LEAFNODE.XlinkHref AS VARCHAR2(2000)) ""Destination Leaf Href"",
			            CAST(ECTD_APPLICATION.ApplicationKey AS VARCHAR2(2000)) ""Dest Application Key"",
			            CAST(ECTD_SUBMISSION.SubmissionKey AS VARCHAR2(2000)) ""Dest Submission Key"",
			            CAST(ECTD_LEAFNODE.ReferenceLeafNodeKey AS VARCHAR2(2000)) ""Dest ReferenceLeafNodeKey"",
			            CAST(LM_BOOKMARK.Title AS VARCHAR2(2000)) ""Title"",
			            CAST(LM_BOOKMARK.Action_Type AS VARCHAR2(2000)) ""Action Type"",
			            CAST(LM_BOOKMARK.DESTDOCNAME AS VARCHAR2(2000)) ""Destination file path"",
			            CAST(VELVOVO_DMSDOCUMENT.InitialID AS VARCHAR2(2000)) ""Destination File ID"",
			            CAST(LM_BOOKMARK.Dest_PG AS VARCHAR2(2000)) ""Destination page"",
			            CAST(LM_BOOKMARK.NAMEDDEST AS VARCHAR2(2000)) ""Named Destination"",
			            CAST(LM_BOOKMARKGROUP.BookmarkGroup_Name AS VARCHAR2(2000)) ""Status""
                        FROM ECTD_APPLICATION
                            INNER JOIN ECTD_SUBMISSION ON ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey
                            INNER JOIN ECTD_FOLDERNODE ON ECTD_SUBMISSION.SubmissionKey = ECTD_FOLDERNODE.SubmissionKey
                            INNER JOIN ECTD_LEAFNODE ON ECTD_FOLDERNODE.FolderNodeKey = ECTD_LEAFNODE.FolderNodeKey
                            INNER JOIN VELVOVO_DMSRENDITION ON ECTD_LEAFNODE.DmsRenditionKey = VELVOVO_DMSRENDITION.DmsRenditionKey
                            INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSRENDITION.DmsVersionKey = VELVOVO_DMSVERSION.DmsVersionKey
                            INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey
                            INNER JOIN LM_BOOKMARK ON VELVOVO_DMSRENDITION.DmsRenditionKey = LM_BOOKMARK.DESTDOC_KEY
                            INNER JOIN(" + linkKeyQuery + @") temp1 on temp1.""LinkKey"" = LM_BOOKMARK.BOOKMARK_KEY
                            LEFT OUTER JOIN LM_LEAFRELATION ON ECTD_LEAFNODE.LEAFNODEKEY = LM_LEAFRELATION.TargetLeafKey
                            LEFT OUTER JOIN LM_BOOKMARKRELATIONSHIP ON LM_BOOKMARK.Bookmark_Key = LM_BOOKMARKRELATIONSHIP.Bookmark_Key
                            LEFT OUTER JOIN LM_BOOKMARKGROUP ON LM_BOOKMARKRELATIONSHIP.BookmarkGroup_Key = LM_BOOKMARKGROUP.BookmarkGroup_Key
                            WHERE ECTD_APPLICATION.IsDeleted = 0
                                AND ECTD_SUBMISSION.IsDeleted = 0
                                AND ECTD_LEAFNODE.IsDeleted = 0
                                AND ECTD_FOLDERNODE.IsDeleted = 0
                                AND LM_BOOKMARK.Deleted = 0
                                {2} {3} {7} ";

                    // Here the source half starts from the bookmark and finds its source leaf
                    // through the relation's SourceLeafKey. It then applies the source filters
                    // {0}, {1} and {6} after the key set's destination filters.
                    srcBkMkQuery = @"SELECT DISTINCT CAST(LM_BOOKMARK.BOOKMARK_Key AS VARCHAR2(2000)) ""Hyperlink/Bookmark Key"",
                        CAST(ECTD_APPLICATION.ApplicationName AS VARCHAR2(2000)) ""Source Application"",
			            CAST(ECTD_SUBMISSION.SequenceNumber AS VARCHAR2(2000)) ""Source Sequence"",
			            CAST(ECTD_FOLDERNODE.TemplateNodeID AS VARCHAR2(2000)) ""Source Module"",
			            CAST(ECTD_APPLICATION.ApplicationKey AS VARCHAR2(2000)) ""Source Application Key"",
			            CAST(ECTD_SUBMISSION.SubmissionKey AS VARCHAR2(2000)) ""Source Submission Key"",
			            CAST(ECTD_LEAFNODE.ReferenceLeafNodeKey AS VARCHAR2(2000)) ""Source ReferenceLeafNodeKey"",
			            CAST(VELVOVO_DMSDOCUMENT.Name AS VARCHAR2(2000)) ""Source file name"",
			            CAST(ECTD_LEAFNODE.XlinkHref AS VARCHAR2(2000)) ""Source file path"",
			            CAST(VELVOVO_DMSDOCUMENT.InitialID AS VARCHAR2(2000)) ""Source File ID""
                        FROM LM_BOOKMARK
                        INNER JOIN(" + linkKeyQuery + @") temp1 on temp1.""LinkKey"" = LM_BOOKMARK.BOOKMARK_KEY
                        INNER JOIN LM_LEAFRELATION ON LM_LEAFRELATION.LinkKey = LM_BOOKMARK.BOOKMARK_KEY
                        INNER JOIN ECTD_LEAFNODE ON ECTD_LEAFNODE.LeafNodeKey = LM_LEAFRELATION.SourceLeafKey
                        INNER JOIN VELVOVO_DMSRENDITION ON ECTD_LEAFNODE.DmsRenditionKey = VELVOVO_DMSRENDITION.DmsRenditionKey
                        INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSRENDITION.DmsVersionKey = VELVOVO_DMSVERSION.DmsVersionKey
                        INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey
                        INNER JOIN ECTD_FOLDERNODE ON ECTD_LEAFNODE.FolderNodeKey = ECTD_FOLDERNODE.FolderNodeKey
                        INNER JOIN ECTD_SUBMISSION ON ECTD_LEAFNODE.SubmissionKey = ECTD_SUBMISSION.SubmissionKey
                        INNER JOIN ECTD_APPLICATION ON ECTD_APPLICATION.ApplicationKey = ECTD_SUBMISSION.ApplicationKey
                        LEFT OUTER JOIN LM_BOOKMARKRELATIONSHIP ON LM_BOOKMARK.Bookmark_Key = LM_BOOKMARKRELATIONSHIP.Bookmark_Key
                        LEFT OUTER JOIN LM_BOOKMARKGROUP ON LM_BOOKMARKRELATIONSHIP.BookmarkGroup_Key = LM_BOOKMARKGROUP.BookmarkGroup_Key
                            WHERE ECTD_APPLICATION.IsDeleted = 0
                                AND ECTD_SUBMISSION.IsDeleted = 0
                                AND ECTD_LEAFNODE.IsDeleted = 0
                                AND ECTD_FOLDERNODE.IsDeleted = 0
                                AND LM_BOOKMARK.Deleted = 0
                                AND((LM_LEAFRELATION.PRODUCTKEY = 1 AND LM_LEAFRELATION.TYPE = 2 AND LM_BOOKMARK.BOOKMARK_KEY = LM_LEAFRELATION.LinkKey)
                                    OR(LM_BOOKMARKRELATIONSHIP.Bookmark_Key IS NULL))  
						            {0} {1} {6} ";
                }

                // The outer query inner joins the two halves on the bookmark key text and can add
                // title and file filters through {4} and {5}. The slots {0} to {7} inside the
                // concatenated pieces survive concatenation and are all filled by the single
                // String.Format at the end.
                query = @"select tempSrc.""Source Application"", tempSrc.""Source Sequence"", tempSrc.""Source Module"", tempDest.""Destination Application"", 
                            tempDest.""Destination Sequence"", tempDest.""Destination Module"", tempDest.""Title"", tempSrc.""Source file name"", 
                            tempSrc.""Source file path"", tempSrc.""Source File ID"", tempDest.""Destination Leaf Href"", 
                            tempDest.""Action Type"", tempDest.""Destination file path"", tempDest.""Destination File ID"", tempDest.""Destination page"", tempDest.""Named Destination"",
                            tempSrc.""Source Application Key"", tempSrc.""Source Submission Key"", tempSrc.""Source ReferenceLeafNodeKey"", 
                            tempDest.""Dest Application Key"", tempDest.""Dest Submission Key"", tempDest.""Dest ReferenceLeafNodeKey"", 
                            tempDest.""Hyperlink/Bookmark Key"", tempDest.""Status""
                                from (" + srcBkMkQuery + @") tempSrc inner join (" + destBkMkQuery + @") tempDest 
                                 on tempSrc.""Hyperlink/Bookmark Key"" = tempDest.""Hyperlink/Bookmark Key"" 
                                 {4} {5} ";

                // p holds the eight filter fragments. dbP holds ten slots, one for each ? mark
                // that can appear in the final text, indexed by its position. An unused slot stays
                // null and is skipped when the list is filled.
                string[] p = new string[8];
                DBParameter[] dbP = new DBParameter[10];

                // With a source application, the ? marks appear in this order: application,
                // sequence (key set in tempSrc), application, sequence (tempSrc), application,
                // sequence (key set in tempDest), destination application, destination sequence,
                // title, file. These are slots 0 to 9.
                if (string.IsNullOrEmpty(sourceApplicationName))
                {
                    p[0] = string.Empty;
                }
                else
                {
                    p[0] = " AND ECTD_APPLICATION.ApplicationName = ? ";
                    dbP[0] = new DBParameter("ApplicationName", OleDbType.VarWChar, 100, "ApplicationName", sourceApplicationName);
                    dbP[2] = new DBParameter("ApplicationName", OleDbType.VarWChar, 100, "ApplicationName", sourceApplicationName);
                    dbP[4] = new DBParameter("ApplicationName", OleDbType.VarWChar, 100, "ApplicationName", sourceApplicationName);
                }

                if (string.IsNullOrEmpty(sourceSequenceNumber))
                {
                    p[1] = string.Empty;
                }
                else
                {
                    p[1] = " AND ECTD_SUBMISSION.SequenceNumber = ? ";
                    // Sequence filters are bound as integers, so a non-numeric sequence makes
                    // Convert.ToInt32 throw FormatException, which the caller wraps. Slot 3 is set
                    // whenever a source sequence is given. Slots 1 and 5 are set only with a
                    // source application, because without one those positions belong to the
                    // destination sequence.
                    dbP[3] = new DBParameter("SequenceNumber", OleDbType.Integer, 0, "SequenceNumber", Convert.ToInt32(sourceSequenceNumber));
                    if (!string.IsNullOrEmpty(sourceApplicationName))
                    {
                        dbP[1] = new DBParameter("SequenceNumber", OleDbType.Integer, 0, "SequenceNumber", Convert.ToInt32(sourceSequenceNumber));
                        dbP[5] = new DBParameter("SequenceNumber", OleDbType.Integer, 0, "SequenceNumber", Convert.ToInt32(sourceSequenceNumber));
                    }
                }

                if (string.IsNullOrEmpty(destApplicationName))
                {
                    p[2] = string.Empty;
                }
                else
                {
                    // Without a source application, the key set uses the destination filters. The
                    // order then becomes destination application, destination sequence, optional
                    // source sequence, then destination application and sequence twice more, then
                    // title and file. These are slots 0, 1, 3, 4, 5, 6, 7, 8 and 9, and slot 2
                    // stays unused.
                    p[2] = " AND ECTD_APPLICATION.ApplicationName = ? ";
                    if (!string.IsNullOrEmpty(sourceApplicationName))
                    {
                        dbP[6] = new DBParameter("ApplicationName", OleDbType.VarWChar, 100, "ApplicationName", destApplicationName);
                    }
                    else
                    {
                        dbP[0] = new DBParameter("ApplicationName", OleDbType.VarWChar, 100, "ApplicationName", destApplicationName);
                        dbP[4] = new DBParameter("ApplicationName", OleDbType.VarWChar, 100, "ApplicationName", destApplicationName);
                        dbP[6] = new DBParameter("ApplicationName", OleDbType.VarWChar, 100, "ApplicationName", destApplicationName);
                    }
                }

                if (string.IsNullOrEmpty(destSequenceNumber))
                {
                    p[3] = string.Empty;
                }
                else
                {
                    p[3] = " AND ECTD_SUBMISSION.SequenceNumber = ? ";
                    if (!string.IsNullOrEmpty(sourceApplicationName))
                    {
                        dbP[7] = new DBParameter("SequenceNumber", OleDbType.Integer, 0, "SequenceNumber", Convert.ToInt32(destSequenceNumber));
                    }
                    else
                    {
                        dbP[1] = new DBParameter("SequenceNumber", OleDbType.Integer, 0, "SequenceNumber", Convert.ToInt32(destSequenceNumber));
                        dbP[5] = new DBParameter("SequenceNumber", OleDbType.Integer, 0, "SequenceNumber", Convert.ToInt32(destSequenceNumber));
                        dbP[7] = new DBParameter("SequenceNumber", OleDbType.Integer, 0, "SequenceNumber", Convert.ToInt32(destSequenceNumber));
                    }
                }

                if (string.IsNullOrEmpty(title))
                {
                    p[4] = string.Empty;
                }
                else
                {
                    // INSTR(...) > 0 keeps rows whose title contains the given text anywhere. For
                    // example, "Study" matches a title that contains "Study Report".
                    p[4] = @" AND INSTR(tempDest.""Title"", ?) > 0 ";
                    dbP[8] = new DBParameter("TITLE", OleDbType.VarWChar, 1024, "TITLE", title);
                }

                if (string.IsNullOrEmpty(file))
                {
                    p[5] = string.Empty;
                }
                else
                {
                    // The file filter is a substring match on the source leaf's path, bound as a
                    // VarWChar of up to 2000 characters.
                    p[5] = @" And INSTR(tempSrc.""Source file path"", ?) > 0 ";
                    dbP[9] = new DBParameter("XlinkHref", OleDbType.VarWChar, 2000, "XlinkHref", file);
                }

                // The creation-date ranges are written into the text by CreateDateString and add
                // no ? mark, so they do not shift the dbP positions.
                p[6] = String.Format(" AND VELVOVO_DMSDOCUMENT.CreationDate BETWEEN {0} AND {1} ", CreateDateString(provider, sourceStartDate), CreateDateString(provider, sourceEndDate));
                p[7] = String.Format(" AND VELVOVO_DMSDOCUMENT.CreationDate BETWEEN {0} AND {1} ", CreateDateString(provider, destStartDate), CreateDateString(provider, destEndDate));

                // Copying only the non-null slots keeps the parameters in the same order as the ?
                // marks that are actually present.
                foreach (DBParameter param in dbP)
                {
                    if (param != null)
                        paramList.Add(param);
                }

                // All eight fragments are substituted in one call, so an empty fragment simply
                // removes its filter from every place it appears.
                return String.Format(query, p[0], p[1], p[2], p[3], p[4], p[5], p[6], p[7]);
            }
            return query;
        }

        /// <summary>
        /// Produces the publication and volume form of the bookmark report, filtered by
        /// publication, volume, title, file name and two creation-date ranges. "[ALL]" is sent as
        /// an empty string. MSSQL runs prLMGetPubVirtualBookMarkForReport, PostgreSQL calls a
        /// function with eight positional arguments, and any other provider builds SQL through
        /// GetQueryPubBookmarkSql.
        /// </summary>
        public DataTable GetPubVirtualBookmarkForReport(string publication, string volume, string title, string file, DateTime sourceStartDate, DateTime sourceEndDate, DateTime destStartDate, DateTime destEndDate)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside GetPubVirtualBookmarkForReport");

            using (LogTimerFactory.DatabaseRunTimer(Log, "if"))
            {
                try
                {
                    List<DBParameter> paramList = new List<DBParameter>();

                    var provider = GetDbProvider();

                    // The four text filters precede the four dates added below. That order is the
                    // argument order of the procedure and of the eight ? marks in the PostgreSQL
                    // call.
                    paramList.Add(new DBParameter("PublicationName", OleDbType.VarWChar, 1000, "PublicationName", (string.Equals(publication, "[ALL]") ? string.Empty : publication)));
                    paramList.Add(new DBParameter("VolumeName", OleDbType.VarWChar, 1000, "VolumeName", (string.Equals(volume, "[ALL]") ? string.Empty : volume)));
                    paramList.Add(new DBParameter("TITLE", OleDbType.VarWChar, 1024, "TITLE", (title == null || title == String.Empty ? string.Empty : title)));
                    paramList.Add(new DBParameter("Name", OleDbType.VarWChar, 500, "Name", (file == null || file == String.Empty ? string.Empty : file)));

                    // Date text follows the same rule as in GetEctdVirtualBookmarkForReport:
                    // invariant "G" by default, replaced by compact year-month-day text with time
                    // for PostgreSQL and MSSQL.
                    var srcStartStr = sourceStartDate.ToString("G", DateTimeFormatInfo.InvariantInfo);
                    var srcEndStr = sourceEndDate.ToString("G", DateTimeFormatInfo.InvariantInfo);
                    var destStartStr = destStartDate.ToString("G", DateTimeFormatInfo.InvariantInfo);
                    var destEndStr = destEndDate.ToString("G", DateTimeFormatInfo.InvariantInfo);

                    if (provider == Enums.DbProvider.POSTGRESQL)
                    {
                        srcStartStr = sourceStartDate.ToString("yyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                        srcEndStr = sourceEndDate.ToString("yyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                        destStartStr = destStartDate.ToString("yyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                        destEndStr = destEndDate.ToString("yyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                    }
                    else if (provider == Enums.DbProvider.MSSQL)
                    {
                        srcStartStr = sourceStartDate.ToString("yyyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                        srcEndStr = sourceEndDate.ToString("yyyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                        destStartStr = destStartDate.ToString("yyyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                        destEndStr = destEndDate.ToString("yyyyMMdd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                    }

                    paramList.Add(new DBParameter("CreationDateStart", OleDbType.VarWChar, 200, "CreationDate",
                                                    (srcStartStr == null || srcStartStr == String.Empty ? string.Empty : srcStartStr)));
                    paramList.Add(new DBParameter("CreationDateEnd", OleDbType.VarWChar, 200, "CreationDate",
                                                    (srcEndStr == null || srcEndStr == String.Empty ? string.Empty : srcEndStr)));

                    paramList.Add(new DBParameter("CreationDateStartD", OleDbType.VarWChar, 200, "CreationDate",
                                                        (destStartStr == null || destStartStr == String.Empty ? string.Empty : destStartStr)));
                    paramList.Add(new DBParameter("CreationDateEndD", OleDbType.VarWChar, 200, "CreationDate",
                                                        (destEndStr == null || destEndStr == String.Empty ? string.Empty : destEndStr)));

                    DBParameterObject dbParamObj = new DBParameterObject(paramList, "PubVirtualBookmarkTable");


                    if (provider == Enums.DbProvider.MSSQL)
                    {
                        // The MSSQL path binds through PubVirtualBookmarkForReportDelegate, so
                        // empty filters reach the procedure as NULL.
                        return TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("GetPubVirtualBookmarkForReport", CommandType.StoredProcedure, "prLMGetPubVirtualBookMarkForReport", PubVirtualBookmarkForReportDelegate, dbParamObj);
                    }
                    else if (provider == Enums.DbProvider.POSTGRESQL)
                    {
                        var query = "select * from lmGetPubVirtualBookmarkForReport(?,?,?,?,?,?,?,?)";
                        return TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("GetPubVirtualBookmarkForReport", CommandType.Text, query, QueryTableDelegateWithParamObject, dbParamObj);
                    }
                    else //Sybase
                    {
                        //remember to reset the paramList because this is a new query
                        //so the order of the option items have to be set first
                        paramList = new List<DBParameter>();


                        // The builder receives the raw DateTime values and a fresh list, and
                        // appends one parameter for each ? mark it emits.
                        string query = GetQueryPubBookmarkSql((string.Equals(publication, "[ALL]") ? string.Empty : publication), (string.Equals(volume, "[ALL]") ? string.Empty : volume),
                                            (title == null ? string.Empty : title), (file == null ? string.Empty : file),
                                            sourceStartDate, sourceEndDate, destStartDate, destEndDate, paramList);

                        dbParamObj = new DBParameterObject(paramList, "PubVirtualBookmarkTable");

                        return TrsGenericConnectCommand1Param<DataTable, DBParameterObject>("GetPubVirtualBookmarkForReport", CommandType.Text, query, QueryTableDelegateWithParamObject, dbParamObj);
                    }
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                        Log.Error("GetPubVirtualBookmarkForReport threw exception: ", ex);

                    CustomErrorDetail detail = new CustomErrorDetail("GetPubVirtualBookmarkForReport threw exception", ex.Message);
                    throw new Exception(detail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Builds the non-procedure form of the publication report: a source part (prim1Table) left
        /// joined to a destination part (prim2Table) on the bookmark key. Both parts inner join a
        /// shared key set (commonSql) of qualifying bookmarks. Only the SYBASE provider gets SQL,
        /// and every other provider returns the initial query value.
        /// </summary>
        private string GetQueryPubBookmarkSql(string publicationName, string volumeName, string title, string file,
                                                    DateTime sourceStartDate, DateTime sourceEndDate, DateTime destStartDate, DateTime destEndDate,
                                                    List<DBParameter> paramList)
        {
            string query = "";

            Enums.DbProvider provider = GetDbProvider();
            if (provider == Enums.DbProvider.SYBASE)
            {
                // The key set collects each undeleted bookmark held in a document or cover page of
                // a publication node, with its destination key, source key and action type.
                // tempLinkGroup takes the part of each group name after its last backslash and
                // matches it to the publication key, so that a name ending in "\42" belongs to
                // publication 42. A bookmark counts when its group is that publication's group or
                // when it has no relationship row.
                string commonSql = @"SELECT DISTINCT LM_BOOKMARK.BOOKMARK_KEY ""LinkKey"", LM_BOOKMARK.DESTDOC_KEY ""DestDocKey"", LM_BOOKMARK.DOCUMENT_KEY ""SourceDocKey"", LM_BOOKMARK.ACTION_TYPE ""ActionType"" from IPUB_PUBLICATION
								INNER JOIN IPUB_VOLUME ON IPUB_VOLUME.PublicationKey = IPUB_PUBLICATION.PublicationKey
								INNER JOIN IPUB_NODE ON IPUB_NODE.VolumeKey = IPUB_VOLUME.VolumeKey
								INNER JOIN 
								(
									SELECT 
										IPUB_DOCUMENT.DocumentKey ""DocumentKey"",
										VELVOVO_DMSVERSION.DmsVersionKey ""DmsVersionKey"" 
									FROM IPUB_DOCUMENT 
										INNER JOIN VELVOVO_DMSRENDITION ON VELVOVO_DMSRENDITION.DmsRenditionKey = IPUB_DOCUMENT.DmsRenditionKey 
										INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSVERSION.DmsVersionKey = VELVOVO_DMSRENDITION.DmsVersionKey 
										INNER JOIN IPUB_NODE ON IPUB_NODE.REFERENCEOBJECTKEY = IPUB_DOCUMENT.DocumentKey AND  IPUB_DOCUMENT.IsDeleted = 0  
									UNION 
									SELECT 
										IPUB_COVERPAGE.CoverPageKey ""DocumentKey"",
										VELVOVO_DMSVERSION.DmsVersionKey ""DmsVersionKey"" 
									FROM IPUB_COVERPAGE 
										INNER JOIN VELVOVO_DMSRENDITION ON VELVOVO_DMSRENDITION.DmsRenditionKey = IPUB_COVERPAGE.DmsRenditionKey 
										INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSVERSION.DmsVersionKey = VELVOVO_DMSRENDITION.DmsVersionKey 
										INNER JOIN IPUB_NODE ON IPUB_NODE.REFERENCEOBJECTKEY = IPUB_COVERPAGE.CoverPageKey AND (CAST(IPUB_NODE.TYPE AS numeric(10,0)) = 1 OR CAST(IPUB_NODE.TYPE AS numeric(10,0)) = 8) AND CAST(IPUB_COVERPAGE.IsDeleted AS numeric(1,0)) = 0 
								) tb_Document ON IPUB_NODE.REFERENCEOBJECTKEY = tb_Document.""DocumentKey""
								INNER JOIN VELVOVO_DMSVERSION ON  tb_Document.""DmsVersionKey"" = VELVOVO_DMSVERSION.DmsVersionKey 
								INNER JOIN VELVOVO_DMSRENDITION ON VELVOVO_DMSVERSION.DmsVersionKey = VELVOVO_DMSRENDITION.DmsVersionKey 
								INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey 
								INNER JOIN LM_BOOKMARK ON LM_BOOKMARK.DOCUMENT_KEY = VELVOVO_DMSRENDITION.DmsRenditionKey
                                INNER JOIN (
								 SELECT SUBSTR(LM_BOOKMARKGROUP.BOOKMARKGROUP_NAME, 
                                        INSTR(LM_BOOKMARKGROUP.BOOKMARKGROUP_NAME, '\', -1) + 1) AS ""PublicationKey"", 
                                        LM_BOOKMARKGROUP.BOOKMARKGROUP_KEY AS ""GroupKey"" FROM LM_BOOKMARKGROUP) tempLinkGroup ON tempLinkGroup.""PublicationKey"" = IPUB_PUBLICATION.Publicationkey
								LEFT OUTER JOIN LM_BOOKMARKRELATIONSHIP ON LM_BOOKMARK.BOOKMARK_KEY = LM_BOOKMARKRELATIONSHIP.BOOKMARK_KEY
								where IPUB_PUBLICATION.IsDeleted = 0 
									AND IPUB_VOLUME.IsDeleted = 0 
									AND IPUB_NODE.IsDeleted = 0 
									AND LM_BOOKMARK.Deleted = 0
									AND (LM_BOOKMARKRELATIONSHIP.BOOKMARKGROUP_KEY = tempLinkGroup.""GroupKey"" OR LM_BOOKMARKRELATIONSHIP.BOOKMARK_KEY IS NULL)  
                        {0} {1} {4} ";

                // The source part lists where each bookmark sits and what it points to. Its
                // destination file path is the source document's own path when ACTION_TYPE is 0,
                // and DESTDOCNAME otherwise. It applies the publication and volume filters twice,
                // once inside the key set and once on itself.
                string prim1Table = @"SELECT DISTINCT 
					CAST(IPUB_PUBLICATION.PublicationName AS VARCHAR2(2000)) ""Publication"",
                    CAST(IPUB_VOLUME.VolumeName AS VARCHAR2(2000)) ""Volume"",
					CAST(IPUB_NODE.NodeTitle AS VARCHAR2(2000)) ""Node"",
					CAST(VELVOVO_DMSDOCUMENT.Name AS VARCHAR2(2000)) ""Source file name"",
					CAST(VELVOVO_DMSDOCUMENT.ReferencePath AS VARCHAR2(2000)) ""Source file path"",
					CAST(VELVOVO_DMSDOCUMENT.InitialID AS VARCHAR2(2000)) ""Source File ID"",
					CAST(LM_BOOKMARK.Title AS VARCHAR2(2000)) ""Title"",
					CAST(LM_BOOKMARK.Action_Type AS VARCHAR2(2000)) ""Action Type"",
					CAST((CASE WHEN LM_BOOKMARK.ACTION_TYPE = 0 THEN CAST(VELVOVO_DMSDOCUMENT.ReferencePath AS NVARCHAR2(2000)) ELSE LM_BOOKMARK.DESTDOCNAME END) AS VARCHAR2(2000)) ""Destination file path"",
					CAST(LM_BOOKMARK.DEST_PG AS VARCHAR2(2000)) ""Destination page"",
                    CAST(LM_BOOKMARK.NAMEDDEST AS VARCHAR2(2000)) ""Named Destination"",
					CAST(IPUB_NODE.ReferenceObjectKey AS VARCHAR2(2000)) ""Source ReferenceObjectKey"",
					CAST(LM_BOOKMARK.Bookmark_Key AS VARCHAR2(2000)) ""Hyperlink/Bookmark Key"",
					CAST(LM_BOOKMARKGROUP.BookmarkGroup_Name AS VARCHAR2(2000)) ""Status""
                    FROM IPUB_PUBLICATION
                        INNER JOIN IPUB_VOLUME ON IPUB_PUBLICATION.PublicationKey = IPUB_VOLUME.PublicationKey
                        INNER JOIN IPUB_NODE ON IPUB_VOLUME.VolumeKey = IPUB_NODE.VolumeKey
                        INNER JOIN
                        (
                            SELECT
                                IPUB_DOCUMENT.DocumentKey ""DocumentKey"",
							    VELVOVO_DMSVERSION.DmsVersionKey ""DmsVersionKey""
                            FROM IPUB_DOCUMENT
                                INNER JOIN VELVOVO_DMSRENDITION ON VELVOVO_DMSRENDITION.DmsRenditionKey = IPUB_DOCUMENT.DmsRenditionKey
                                INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSVERSION.DmsVersionKey = VELVOVO_DMSRENDITION.DmsVersionKey
                                INNER JOIN IPUB_NODE ON IPUB_NODE.REFERENCEOBJECTKEY = IPUB_DOCUMENT.DocumentKey AND IPUB_DOCUMENT.IsDeleted = 0
                            UNION
                            SELECT
                                IPUB_COVERPAGE.CoverPageKey ""DocumentKey"",
							    VELVOVO_DMSVERSION.DmsVersionKey ""DmsVersionKey""
                            FROM IPUB_COVERPAGE
                                INNER JOIN VELVOVO_DMSRENDITION ON VELVOVO_DMSRENDITION.DmsRenditionKey = IPUB_COVERPAGE.DmsRenditionKey
                                INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSVERSION.DmsVersionKey = VELVOVO_DMSRENDITION.DmsVersionKey
                                INNER JOIN IPUB_NODE ON IPUB_NODE.REFERENCEOBJECTKEY = IPUB_COVERPAGE.CoverPageKey AND(CAST(IPUB_NODE.TYPE AS numeric(10, 0)) = 1 OR CAST(IPUB_NODE.TYPE AS numeric(10, 0)) = 8) AND CAST(IPUB_COVERPAGE.IsDeleted AS numeric(1,0)) = 0
					    ) tb_Document ON IPUB_NODE.REFERENCEOBJECTKEY = tb_Document.""DocumentKey""
                        INNER JOIN VELVOVO_DMSVERSION ON tb_Document.""DmsVersionKey"" = VELVOVO_DMSVERSION.DmsVersionKey
                        INNER JOIN VELVOVO_DMSRENDITION ON VELVOVO_DMSVERSION.DmsVersionKey = VELVOVO_DMSRENDITION.DmsVersionKey
                        INNER JOIN VELVOVO_DMSDOCUMENT ON VELVOVO_DMSVERSION.DmsDocumentKey = VELVOVO_DMSDOCUMENT.DmsDocumentKey
                        INNER JOIN LM_BOOKMARK ON VELVOVO_DMSRENDITION.DmsRenditionKey = LM_BOOKMARK.Document_Key
                        INNER JOIN(" + commonSql + @") temp1 on temp1.""LinkKey"" = LM_BOOKMARK.BOOKMARK_KEY
                        LEFT OUTER JOIN LM_BOOKMARKRELATIONSHIP ON LM_BOOKMARK.Bookmark_Key = LM_BOOKMARKRELATIONSHIP.BOOKMARK_KEY
                        LEFT OUTER JOIN LM_BOOKMARKGROUP ON LM_BOOKMARKRELATIONSHIP.BOOKMARKGroup_Key = LM_BOOKMARKGROUP.BOOKMARKGROUP_KEY
                        WHERE
                            IPUB_PUBLICATION.IsDeleted = 0
                            AND IPUB_VOLUME.IsDeleted = 0
                            AND IPUB_NODE.IsDeleted = 0
                            AND LM_BOOKMARK.Deleted = 0   
                                        {0} {1} {4} ";

                // The destination part resolves the target document through the same rule: the
                // source document key when the action type is 0, else the destination key. The {4}
                // source-date fragment comes from the key set, while the {5} slot follows the last
                // join's ON condition, so the destination date range joins that condition.
                string prim2Table = @"SELECT DISTINCT CAST(temp1.""LinkKey"" AS VARCHAR2(2000)) ""Hyperlink/Bookmark Key"", 
					CAST(VELVOVO_DMSDOCUMENT.ReferencePath AS VARCHAR2(2000)) ""Destination Leaf Href"", 
					CAST(VELVOVO_DMSDOCUMENT.InitialID AS VARCHAR2(2000)) ""Destination File ID"",
					CAST(temp1.""DestDocKey"" AS VARCHAR2(2000)) ""Dest ReferenceObjectKey"" 
						FROM VELVOVO_DMSRENDITION 
						INNER JOIN (" + commonSql + @") temp1 ON (CASE WHEN temp1.""ActionType"" = 0 THEN temp1.""SourceDocKey"" ELSE temp1.""DestDocKey"" END) = VELVOVO_DMSRENDITION.DmsRenditionKey
						INNER JOIN VELVOVO_DMSVERSION ON VELVOVO_DMSVERSION.DmsVersionKey = VELVOVO_DMSRENDITION.DmsVersionKey
						INNER JOIN VELVOVO_DMSDOCUMENT On VELVOVO_DMSDOCUMENT.DmsDocumentKey = VELVOVO_DMSVERSION.DmsDocumentKey 
                                {5} ";

                // A left join keeps a bookmark even when the destination part finds no document
                // for it. "where 1 = 1" lets the optional title and file fragments always begin
                // with AND.
                query = @"select tempSrc.""Publication"", tempSrc.""Volume"", tempSrc.""Node"", tempSrc.""Source file name"", 
                            tempSrc.""Source file path"", tempSrc.""Source File ID"", tempSrc.""Title"", tempDest.""Destination Leaf Href"",
                            tempSrc.""Action Type"", tempSrc.""Destination file path"", 
                            tempDest.""Destination File ID"", tempSrc.""Destination page"", tempSrc.""Named Destination"", tempSrc.""Source ReferenceObjectKey"", 
                            tempDest.""Dest ReferenceObjectKey"", tempSrc.""Hyperlink/Bookmark Key"", 
                            tempSrc.""Status"" from (" + prim1Table + @") tempSrc left join (" + prim2Table + @") tempDest on tempSrc.""Hyperlink/Bookmark Key"" = tempDest.""Hyperlink/Bookmark Key""
                                 where 1 = 1 {2} {3} ";

                // The ? marks appear in this order: publication, volume (key set in prim1Table),
                // publication, volume (prim1Table itself), publication, volume (key set in
                // prim2Table), title, file. These are the eight dbP slots, and null slots are
                // dropped when the list is filled.
                string[] p = new string[6];
                DBParameter[] dbP = new DBParameter[8];

                if (string.IsNullOrEmpty(publicationName))
                {
                    p[0] = string.Empty;
                }
                else
                {
                    p[0] = " AND IPUB_PUBLICATION.PublicationName = ? ";
                    dbP[0] = new DBParameter("PublicationName", OleDbType.VarWChar, 1000, "PublicationName", publicationName);
                    dbP[2] = new DBParameter("PublicationName", OleDbType.VarWChar, 1000, "PublicationName", publicationName);
                    dbP[4] = new DBParameter("PublicationName", OleDbType.VarWChar, 1000, "PublicationName", publicationName);
                }

                if (string.IsNullOrEmpty(volumeName))
                {
                    p[1] = string.Empty;
                }
                else
                {
                    p[1] = " AND IPUB_VOLUME.VolumeName = ? ";
                    dbP[1] = new DBParameter("VolumeName", OleDbType.VarWChar, 1000, "VolumeName", volumeName);
                    dbP[3] = new DBParameter("VolumeName", OleDbType.VarWChar, 1000, "VolumeName", volumeName);
                    dbP[5] = new DBParameter("VolumeName", OleDbType.VarWChar, 1000, "VolumeName", volumeName);
                }

                if (string.IsNullOrEmpty(title))
                {
                    p[2] = string.Empty;
                }
                else
                {
                    // Title and file are substring matches through INSTR > 0. Unlike the eCTD
                    // report, the file text is matched against the source file name rather than
                    // its path.
                    p[2] = @" AND INSTR(tempSrc.""Title"", ?) > 0 ";
                    dbP[6] = new DBParameter("TITLE", OleDbType.VarWChar, 1024, "TITLE", title);
                }

                if (string.IsNullOrEmpty(file))
                {
                    p[3] = string.Empty;
                }
                else
                {
                    p[3] = @" And INSTR(tempSrc.""Source file name"", ?) > 0 ";
                    dbP[7] = new DBParameter("Name", OleDbType.VarWChar, 200, "Name", file);
                }

                // The date ranges are written into the text by CreateDateString and add no ? mark,
                // so the slot positions above stay valid.
                p[4] = String.Format(" AND VELVOVO_DMSDOCUMENT.CreationDate BETWEEN {0} AND {1} ", CreateDateString(provider, sourceStartDate), CreateDateString(provider, sourceEndDate));
                p[5] = String.Format(" AND VELVOVO_DMSDOCUMENT.CreationDate BETWEEN {0} AND {1} ", CreateDateString(provider, destStartDate), CreateDateString(provider, destEndDate));

                foreach (DBParameter param in dbP)
                {
                    if (param != null)
                        paramList.Add(param);
                }

                // The six fragments are substituted in one call. This fills the {0} and {1} slots
                // in all three places they appear, together with {2} to {5}.
                return String.Format(query, p[0], p[1], p[2], p[3], p[4], p[5]);
            }
            return query;
        }
    }
}

using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Reflection;


namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Data access for bookmark-to-group links, each identified by the pair of a bookmark key and a
    /// group key. It can add a link, delete a link and check whether a link exists.
    /// </summary>
    public class BookmarkRelationshipDBAccess : DBAccess, IBookmarkRelationshipDBAccess
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name => "BOOKMARKRELATIONSHIP";
        /// <summary>
        /// OLE DB binds stored-procedure parameters by position, so BOOKMARK_KEY must be added
        /// before BOOKMARKGROUP_KEY to match PRLMBOOKMARKRELATIONSHIPINSERT.
        /// </summary>
        protected Nullable<long> AddNewDelegate(ITrsDbCommand insertCommand, LmBookmarkrelationship param)
        {

            if (Log.IsDebugEnabled) Log.Debug("Inside AddNewDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    insertCommand.Parameters.Add("BOOKMARK_KEY", OleDbType.BigInt, 0, "BOOKMARK_KEY").Value = param.BookmarkKey;
                    insertCommand.Parameters.Add("BOOKMARKGROUP_KEY", OleDbType.BigInt, 0, "BOOKMARKGROUP_KEY").Value = param.BookmarkgroupKey;
                    // Returns the affected-row count reported by the provider, widened to long. It
                    // is not a generated key.
                    return insertCommand.ExecuteNonQuery();

                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", ex);
                    throw;
                }

            }

        }

        /// <summary>
        /// Uses the same positional order as the insert: bookmark key, then group key, for
        /// PRLMBOOKMARKRELATIONSHIPDELETE.
        /// </summary>
        protected Nullable<long> DeleteDelegate(ITrsDbCommand deleteCommand, LmBookmarkrelationship param)
        {

            if (Log.IsDebugEnabled) Log.Debug("Inside DeleteDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteDelegate"))
            {
                try
                {
                    deleteCommand.Parameters.Add("BOOKMARK_KEY", OleDbType.BigInt, 0, "BOOKMARK_KEY").Value = param.BookmarkKey;
                    deleteCommand.Parameters.Add("BOOKMARKGROUP_KEY", OleDbType.BigInt, 0, "BOOKMARKGROUP_KEY").Value = param.BookmarkgroupKey;
                    // The affected-row count reported by the provider, widened to long.
                    return deleteCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("DeleteDelegate threw exception: ", ex);
                    throw;
                }

            }
        }

        public Nullable<long> AddNew(LmBookmarkrelationship param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Update");
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    return TrsGenericConnectCommand1Param<Nullable<long>, LmBookmarkrelationship>(
                            "AddNew",
                            CommandType.StoredProcedure,
                            "PRLMBOOKMARKRELATIONSHIPINSERT",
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

        public Nullable<long> DeleteDbObject(LmBookmarkrelationship param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside DeleteDbObject");
            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteDbObject"))
            {
                try
                {
                    return TrsGenericConnectCommand1Param<Nullable<long>, LmBookmarkrelationship>(
                            "DeleteDbObject",
                            CommandType.StoredProcedure,
                            "PRLMBOOKMARKRELATIONSHIPDELETE",
                            DeleteDelegate,
                            param);
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("DeleteDbObject threw exception: ", ex);
                    CustomErrorDetail errDetail = new CustomErrorDetail("DeleteDbObject threw exception", ex.Message);
                    throw new System.Exception(errDetail.ErrorString);
                }
            }
        }


        /// <summary>
        /// param0 is the bookmark key and param1 the group key. When param2 is true, the exact pair
        /// is checked. Otherwise only the bookmark is checked and param1 is ignored. A null param2
        /// converts to false, and null keys convert to 0.
        /// </summary>
        public override bool Query3Bool(object param0, object param1, object param2)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside Query3Bool");

            using (LogTimerFactory.DatabaseRunTimer(Log, "Query3Bool"))
            {
                try
                {
                    bool found = false;
                    string selectStatement = string.Empty;
                    List<DBParameter> parameters = new List<DBParameter>();


                    // Convert.ToBoolean also accepts the strings "True" and "False", not only bool
                    // values.
                    if (Convert.ToBoolean(param2))
                    {
                        selectStatement = "SELECT COUNT(*) TOTAL_COUNT FROM LM_BOOKMARKRELATIONSHIP WHERE BOOKMARK_KEY = ? AND BOOKMARKGROUP_KEY = ?";
                        // The ? placeholders are positional, so parameters must be added in the
                        // same order as the WHERE clause.
                        parameters.Add(new DBParameter("BOOKMARK_KEY", OleDbType.BigInt, 0, "BOOKMARK_KEY", Convert.ToInt64(param0)));
                        parameters.Add(new DBParameter("BOOKMARKGROUP_KEY", OleDbType.BigInt, 0, "BOOKMARKGROUP_KEY", Convert.ToInt64(param1)));
                    }
                    else
                    {
                        selectStatement = "SELECT COUNT(*) TOTAL_COUNT FROM LM_BOOKMARKRELATIONSHIP WHERE BOOKMARK_KEY = ?";
                        parameters.Add(new DBParameter("BOOKMARK_KEY", OleDbType.BigInt, 0, "BOOKMARK_KEY", Convert.ToInt64(param0)));
                    }
                    DBParameterObject dBParameterObj = new DBParameterObject(parameters, "LmBookmarkrelationship");
                    DataTable dt = TrsGenericConnectCommand1Param<DataTable, DBParameterObject>(
                        "Query3Bool",
                        CommandType.Text,
                        selectStatement,
                        QueryTableDelegateWithParamObject,
                        dBParameterObj);
                    // A null or empty result table leaves found as false.
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        DataRow foundRow = dt.Rows[0];
                        // This is true when the count is greater than zero.
                        found = Convert.ToInt64(foundRow["TOTAL_COUNT"]) > 0;
                    }
                    return found;

                }
                catch (Exception ex)
                {

                    if (Log.IsErrorEnabled) Log.Error("Query3Bool threw exception", ex);
                    // Only the message text reaches the caller. The full exception is logged just
                    // above.
                    CustomErrorDetail errDetail = new CustomErrorDetail("Query3Bool threw exception", ex.Message);
                    throw new System.Exception(errDetail.ErrorString);
                }
            }
        }

        public LmBookmarkrelationship Find(long param)
        {
            throw new NotImplementedException();
        }

        public Nullable<long> Update(LmBookmarkrelationship param)
        {
            throw new NotImplementedException();
        }

        public Nullable<long> Delete(long param)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Stores and reads folder-node locks in the ECTD_FOLDERNODELOCK table, each row tying a lock key
 * to a folder node key, a submission key, the LockBy value and a lock date. Insert, update and
 * both deletes run stored procedures through the base class's TrsGenericConnectCommand helpers,
 * which hand the prepared command to a private delegate that binds parameters and executes it. The
 * three lookups instead build SQL text around a provider-specific date literal, then share
 * GetFolderNodeLockDelegate and ReaderToList to turn rows into objects. Insert, update and the
 * key-based delete log failures and throw a new Exception carrying only CustomErrorDetail's
 * ErrorString.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Web;

namespace VELTATIA.TRS.WCF.DB.Base
{
    public class FolderNodeLockDBAccess : DBAccess, IFolderNodeLockDBAccess
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name { get; } = "FolderNodeLock";

        /// <summary>
        /// Add Folder Node Lock.
        /// </summary>
        /// <param name="param">FolderNodeLock</param>
        /// <returns>FolderNodeLockKey</returns>
        public string AddFolderNodeLock(FolderNodeLock param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside AddFolderNodeLock");

            // The timer is labelled "AddNew", so timings for this method are logged under that
            // name rather than the method's own.
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    // The helper runs spFolderNodeLockInsert as a stored procedure, passes the
                    // command and param to AddFolderNodeLockDelegate, and returns that delegate's
                    // string as this method's result.
                    return TrsGenericConnectCommand1Param<string, FolderNodeLock>(
                          "AddFolderNodeLock", CommandType.StoredProcedure, "spFolderNodeLockInsert",
                          AddFolderNodeLockDelegate, param);
                }
                catch (Exception ex)
                {
                    Log.Error("AddFolderNodeLock threw exception: ", ex);
                    // Only the message text of the caught exception goes into the new one; the
                    // full exception and its stack trace survive only in the log entry written
                    // above.
                    CustomErrorDetail aCustomErrorDetail = new CustomErrorDetail("AddFolderNodeLock threw exception", ex.Message);
                    throw new Exception(aCustomErrorDetail.ErrorString);
                }
            }
        }

        /// <summary>
        /// Binds the lock's fields to the insert procedure and returns the key the procedure writes
        /// back. The parameters are added in a fixed order starting with the output key; keep that
        /// order in step with spFolderNodeLockInsert's parameter list when changing it.
        /// </summary>
        private string AddFolderNodeLockDelegate(ITrsDbCommand cmd, FolderNodeLock param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "AddFolderNodeLockDelegate"))
            {
                try
                {
                    // Size 0 is passed because BigInt has a fixed width; marking the parameter
                    // Output lets the procedure fill in the new row's key.
                    IDbDataParameter FolderNodeLockKeyParam = cmd.Parameters.Add("FolderNodeLockKey", OleDbType.BigInt, 0, "FolderNodeLockKey");
                    FolderNodeLockKeyParam.Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("FolderNodekey", OleDbType.BigInt, 0, "FolderNodekey").Value = param.FolderNodekey;
                    cmd.Parameters.Add("SubmissionKey", OleDbType.BigInt, 0, "SubmissionKey").Value = param.SubmissionKey;
                    cmd.Parameters.Add("LockBy", OleDbType.BigInt, 0, "LockBy").Value = param.LockBy;
                    cmd.Parameters.Add("LockDate", OleDbType.Date, 0, "LockDate").Value = param.LockDate;
                    cmd.ExecuteNonQuery();
                    // The output value is only readable after ExecuteNonQuery returns; ToString
                    // turns a key of 1234 into "1234", which is what callers receive.
                    return FolderNodeLockKeyParam.Value.ToString();
                }
                catch (Exception ex)
                {
                    Log.Error("AddFolderNodeLockDelegate threw exception: ", ex);
                    // A bare throw keeps the original stack trace; AddFolderNodeLock's catch then
                    // logs again and wraps the message.
                    throw;
                }
            }
        }


        /// <summary>
        /// Delete Folder Node Lock.
        /// </summary>
        /// <param name="folderNodeLockKey">FolderNodekey</param>
        /// <returns>Affected row.</returns>
        public long? DeleteFolderNodeLock(long folderNodeLockKey)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside DeleteFolderNodeLock");
            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteFolderNodeLock"))
            {
                try
                {
                    // Runs spFolderNodeLockDelete with the lock key; the result is the
                    // affected-row count reported by DeleteDelegate.
                    return TrsGenericConnectCommand1Param<long?, long>(
                          "DeleteFolderNodeLock", CommandType.StoredProcedure, "spFolderNodeLockDelete",
                          DeleteDelegate, folderNodeLockKey);
                }
                catch (Exception ex)
                {
                    Log.Error("DeleteFolderNodeLock threw exception: ", ex);
                    CustomErrorDetail aCustomErrorDetail = new CustomErrorDetail("DeleteFolderNodeLock threw exception", ex.Message);
                    throw new Exception(aCustomErrorDetail.ErrorString);
                }
            }
        }

        private long? DeleteDelegate(ITrsDbCommand cmd,
          long param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteDelegate"))
            {
                try
                {
                    cmd.Parameters.Add("FolderNodekey", OleDbType.BigInt, 0, "FolderNodekey").Value = param;
                    // ExecuteNonQuery's int row count is widened to long before it becomes the
                    // nullable result.
                    return Convert.ToInt64(cmd.ExecuteNonQuery());
                }
                catch (Exception ex)
                {
                    Log.Error("DeleteDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Delete Folder Node Lock based on limited date time objects.
        /// </summary>
        /// <param name="limitedDateTime">Limited date time</param>
        /// <returns>Done or throw exception.</returns>
        public long? DeleteFolderNodeLockByLimitedDateTime(DateTime limitedDateTime)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside DeleteFolderNodeLockByLimitedDateTime");
            // The lambda captures limitedDateTime, so the plain command overload can be used
            // without a parameter slot; the delegate's long result converts implicitly to this
            // nullable local.
            long? returnValue;
            // Timing for this method is logged under the label "DeleteFolderNodeLock", the same
            // label the key-based delete uses.
            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteFolderNodeLock"))
            {
                try
                {
                    returnValue = TrsGenericConnectCommand(
                          "DeleteFolderNodeLockByLimitedDateTime", CommandType.StoredProcedure, 
                          "spFolderNodeLockDeleteByLimitedDateTime", cmd => DeleteFolderNodeLockByLimitedDateTimeDelegate(cmd, limitedDateTime));
                }
                catch (Exception ex)
                {
                    // Rethrows unchanged, so unlike the other write methods this one neither logs
                    // nor wraps: callers get the original exception, logged only inside the
                    // delegate.
                    throw;
                }
            }
            return returnValue;
        }

        private long DeleteFolderNodeLockByLimitedDateTimeDelegate(ITrsDbCommand cmd, DateTime limitedDateTime)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "DeleteFolderNodeLockByLimitedDateTimeDelegate"))
            {
                try
                {
                    if (Log.IsErrorEnabled)
                        Log.Debug("Inside DeleteFolderNodeLockByLimitedDateTimeDelegate");
                    // Only the cutoff is sent; which lock dates count as expired relative to it is
                    // decided inside spFolderNodeLockDeleteByLimitedDateTime. The returned value
                    // is ExecuteNonQuery's affected-row figure.
                    cmd.Parameters.Add("limitedDateTime", OleDbType.Date, 0, "limitedDateTime").Value = limitedDateTime;
                    return cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Log.Error("DeleteFolderNodeLockByLimitedDateTimeDelegate threw exception: ", ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// Return the list of Folder node Lock Object based on SubmissionKey and 
        /// limitedLockDate, lockedDate > limitedLockDate.
        /// </summary>
        /// <param name="submissionKey">SubmissionKey</param>
        /// <param name="limitedLockDate">Limited lock date</param>
        /// <returns>List of Folder node Lock Object Object</returns>
        public IList<FolderNodeLock> GetFolderNodeLock(long submissionKey, DateTime limitedLockDate)
        {
            // The date goes into plain SQL text, so each dialect gets its own conversion.
            // Providers with no branch of their own, PostgreSQL among them, keep the
            // CONVERT(DATETIME, ..., 126) form, which takes the date in the invariant ISO 8601
            // layout. The Access form formats the date with the current culture.
            DbProvider dbProvider = GetDbProvider();
            // This default literal stays in place whenever no branch below replaces it. For a
            // cutoff at 14:07:09.25 the literal ends in "T14:07:09.250', 126)", with milliseconds
            // always written as three digits.
            string sLimitedLockDate = string.Format("CONVERT(DATETIME, '{0}', 126)", limitedLockDate.ToString("yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture));
            if (dbProvider == DbProvider.Oracle_ODBC)
            {
                var sDateFormatForOracle = "YYYY-MM-DD HH24:MI:SS";
                // Oracle's literal carries whole seconds only: a cutoff of 14:07:09.900 is sent as
                // 14:07:09, because both the .NET format and the TO_DATE mask stop at seconds.
                sLimitedLockDate = "TO_DATE( '" + limitedLockDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                  "', '" + sDateFormatForOracle + "')";
            }
            else if (dbProvider == DbProvider.Sql_ODBC)
            {
                sLimitedLockDate = string.Format("CONVERT(DATETIME, '{0}', 126)", limitedLockDate.ToString("yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture));
            }
            else if (dbProvider == DbProvider.Access_ODBC)
            {
                sLimitedLockDate = string.Format("CAST('{0}' AS DATE)", limitedLockDate);
            }
            else if (dbProvider == DbProvider.PostgreSQL)
            {
                // PostgreSQL gets its literal from the base class's CreateDateString rather than
                // from the CONVERT default set above.
                sLimitedLockDate = CreateDateString(dbProvider, limitedLockDate);
            }

            // Column names are fixed text; only submissionKey and the date literal vary. For
            // submissionKey 42 the filter reads "WHERE SubmissionKey = 42 AND LockDate > "
            // followed by the literal, and the strict > leaves out locks dated exactly at the
            // cutoff.
            string sqlQuery =
              string.Format(
              "SELECT {0}, {1}, {2}, {3}, {4} FROM ECTD_FOLDERNODELOCK WHERE {5} = {6} AND {7} > {8}",
              "FolderNodeLockKey",
              "FolderNodekey",
              "SubmissionKey",
              "LockBy",
              "LockDate",
              "SubmissionKey",
              submissionKey,
              "LockDate",
              sLimitedLockDate);

            // There is no catch here: errors are logged in GetFolderNodeLockDelegate and reach the
            // caller unwrapped. The result is null, not an empty list, when nothing matches.
            return TrsGenericConnectCommand(
                "GetFolderNodeLock", CommandType.Text,
                sqlQuery,
                GetFolderNodeLockDelegate);
        }

        /// <summary>
        /// Performs the same lookup as the single-key overload, but over a set of submission keys
        /// in one query; the date literal is built the same way.
        /// </summary>
        public IList<FolderNodeLock> GetFolderNodeLock(IList<long> submissionKeys, DateTime limitedLockDate)
        {
            DbProvider dbProvider = GetDbProvider();
            string sLimitedLockDate = string.Format("CONVERT(DATETIME, '{0}', 126)", limitedLockDate.ToString("yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture));
            if (dbProvider == DbProvider.Oracle_ODBC)
            {
                var sDateFormatForOracle = "YYYY-MM-DD HH24:MI:SS";
                sLimitedLockDate = "TO_DATE( '" + limitedLockDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                  "', '" + sDateFormatForOracle + "')";
            }
            else if (dbProvider == DbProvider.Sql_ODBC)
            {
                sLimitedLockDate = string.Format("CONVERT(DATETIME, '{0}', 126)", limitedLockDate.ToString("yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture));
            }
            else if (dbProvider == DbProvider.Access_ODBC)
            {
                sLimitedLockDate = string.Format("CAST('{0}' AS DATE)", limitedLockDate);
            }
            else if (dbProvider == DbProvider.PostgreSQL)
            {
                sLimitedLockDate = CreateDateString(dbProvider, limitedLockDate);
            }

            // Keys are joined into one IN list, so [3, 5, 8] yields "SubmissionKey IN (3,5,8)".
            // Longs render as plain digits, so no quoting is added.
            string sqlQuery =
				"SELECT FolderNodeLockKey, FolderNodekey, SubmissionKey, LockBy, LockDate"
				+ " FROM ECTD_FOLDERNODELOCK"
				+ " WHERE SubmissionKey IN (" + string.Join(",", submissionKeys.ToArray()) + ")"
				+ " AND LockDate > " + sLimitedLockDate;

            // Oracle rejects an IN list with more than 1000 expressions, so for Oracle with over
            // 1000 keys the query is rebuilt as several IN lists joined by OR. Other providers
            // keep the single list whatever its length.
            if (dbProvider == DbProvider.Oracle_ODBC && submissionKeys.Count > 1000)
            {
                // This is ceiling division: 2500 keys give 2, then 2*1000 < 2500 raises it to 3
                // chunks of 1000, 1000 and 500.
                int chunkCount = submissionKeys.Count() / 1000;
                if (chunkCount * 1000 < submissionKeys.Count())
                    chunkCount++;

                // The OR'ed key groups sit inside a parenthesis opened here and closed after the
                // loop, so the date condition applies to every group rather than only the first.
                sqlQuery =
                    "SELECT FolderNodeLockKey, FolderNodekey, SubmissionKey, LockBy, LockDate"
                    + " FROM ECTD_FOLDERNODELOCK"
                    + " WHERE LockDate > " + sLimitedLockDate + " AND (";
                for (int chunkIndex = 0; chunkIndex < chunkCount; chunkIndex++)
                {
                    IEnumerable<long> chunkKeys = submissionKeys.Skip(chunkIndex * 1000).Take(1000);
                    if (chunkKeys.Count() > 0)
                    {
                        // OR goes only between groups, giving "(SubmissionKey IN (...) OR
                        // SubmissionKey IN (...))".
                        if (chunkIndex > 0)
                        {
                            sqlQuery += " OR ";
                        }
                        sqlQuery += "SubmissionKey IN (" + string.Join(",", chunkKeys) + ")";
                    }
                }
                sqlQuery += ")";
            }

            return TrsGenericConnectCommand(
				"GetFolderNodeLock", CommandType.Text,
                sqlQuery,
                GetFolderNodeLockDelegate);
		}

        /// <summary>
        /// This is the shared read step for all three lookups: it executes the text command and
        /// maps the rows through ReaderToList.
        /// </summary>
        private IList<FolderNodeLock> GetFolderNodeLockDelegate(ITrsDbCommand cmd)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "GetFolderNodeLockDelegate"))
            {
                try
                {
                    return ReaderToList(cmd.ExecuteReader());
                }
                catch (Exception ex)
                {
                    Log.Error("GetFolderNodeLockDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Builds the list lazily on the first row, so a query with no rows yields null and callers
        /// must test for null rather than for Count 0. Each column is read by name and parsed from
        /// its string form, so a NULL in any column makes the parse throw FormatException.
        /// </summary>
        private IList<FolderNodeLock> ReaderToList(IDataReader dataReader)
        {
            IList<FolderNodeLock> aFolderNodeLocks = null;
            while (dataReader.Read())
            {
                if (aFolderNodeLocks == null)
                {
                    aFolderNodeLocks = new List<FolderNodeLock>();
                }
                FolderNodeLock aFolderNodeLock = new FolderNodeLock();
                aFolderNodeLock.FolderNodeLockKey = long.Parse(dataReader["FolderNodeLockKey"].ToString());
                aFolderNodeLock.FolderNodekey = long.Parse(dataReader["FolderNodekey"].ToString());
                aFolderNodeLock.SubmissionKey = long.Parse(dataReader["SubmissionKey"].ToString());
                aFolderNodeLock.LockBy = long.Parse(dataReader["LockBy"].ToString());
                // The date round-trips through ToString and DateTime.Parse in the current culture,
                // and the parsed value is marked neither UTC nor local.
                aFolderNodeLock.LockDate = DateTime.Parse(dataReader["LockDate"].ToString());
                aFolderNodeLocks.Add(aFolderNodeLock);
            }
            return aFolderNodeLocks;
        }

        /// <summary>
        /// Update Folder Node Lock.
        /// </summary>
        /// <param name="param">FolderNodeLock</param>
        /// <returns>Affected row.</returns>
        public long? UpdateFolderNodeLock(
          FolderNodeLock param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside UpdateFolderNodeLock");

            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateFolderNodeLock"))
            {
                try
                {
                    // Runs spFolderNodeLockUpdate; the result is the affected-row count from
                    // UpdateDelegate.
                    return TrsGenericConnectCommand1Param<long?, FolderNodeLock>(
                          "UpdateFolderNodeLock", CommandType.StoredProcedure, "spFolderNodeLockUpdate",
                          UpdateDelegate, param);
                }
                catch (Exception ex)
                {
                    Log.Error("UpdateFolderNodeLock threw exception", ex);
                    CustomErrorDetail aCustomErrorDetail = new CustomErrorDetail("UpdateFolderNodeLock threw exception", ex.Message);
                    throw new Exception(aCustomErrorDetail.ErrorString);
                }
            }
        }

        private long? UpdateDelegate(ITrsDbCommand cmd,
          FolderNodeLock param)
        {
            if (Log.IsDebugEnabled)
                Log.Debug("Inside UpdateDelegate");
            using (LogTimerFactory.DatabaseRunTimer(Log, "UpdateDelegate"))
            {
                try
                {
                    // All five fields are taken from param, key first; keep this order in step
                    // with spFolderNodeLockUpdate's parameter list.
                    cmd.Parameters.Add("FolderNodeLockKey", OleDbType.BigInt, 0, "FolderNodeLockKey").Value = param.FolderNodeLockKey;
                    cmd.Parameters.Add("FolderNodekey", OleDbType.BigInt, 0, "FolderNodekey").Value = param.FolderNodekey;
                    cmd.Parameters.Add("SubmissionKey", OleDbType.BigInt, 0, "SubmissionKey").Value = param.SubmissionKey;
                    cmd.Parameters.Add("LockBy", OleDbType.BigInt, 0, "LockBy").Value = param.LockBy;
                    cmd.Parameters.Add("LockDate", OleDbType.Date, 0, "LockDate").Value = param.LockDate;
                    return Convert.ToInt64(cmd.ExecuteNonQuery());
                }
                catch (Exception ex)
                {
                    Log.Error("Inside UpdateDelegate threw exception: ", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Looks up a lock on one folder node that is newer than the cutoff, using the same date
        /// literal rules as GetFolderNodeLock but filtering on FolderNodekey.
        /// </summary>
        public FolderNodeLock FindFolderNodeLock(long folderNodeKey, DateTime limitedLockDate)
        {
            DbProvider dbProvider = GetDbProvider();
            string sLimitedLockDate = string.Format("CONVERT(DATETIME, '{0}', 126)", limitedLockDate.ToString("yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture));
            if (dbProvider == DbProvider.Oracle_ODBC)
            {
                var sDateFormatForOracle = "YYYY-MM-DD HH24:MI:SS";
                sLimitedLockDate = "TO_DATE( '" + limitedLockDate.ToString("yyyy-MM-dd HH:mm:ss") +
                                  "', '" + sDateFormatForOracle + "')";
            }
            else if (dbProvider == DbProvider.Sql_ODBC)
            {
                sLimitedLockDate = string.Format("CONVERT(DATETIME, '{0}', 126)", limitedLockDate.ToString("yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture));
            }
            else if (dbProvider == DbProvider.Access_ODBC)
            {
                sLimitedLockDate = string.Format("CAST('{0}' AS DATE)", limitedLockDate);
            }
            else if (dbProvider == DbProvider.PostgreSQL)
            {
                sLimitedLockDate = CreateDateString(dbProvider, limitedLockDate);
            }

            // The query has the same shape as the submission lookup; for folderNodeKey 7 the
            // filter reads "WHERE FolderNodekey = 7 AND LockDate > " plus the literal.
            string sqlQuery =
              string.Format(
              "SELECT {0}, {1}, {2}, {3}, {4} FROM ECTD_FOLDERNODELOCK WHERE {5} = {6} AND {7} > {8}",
              "FolderNodeLockKey",
              "FolderNodekey",
              "SubmissionKey",
              "LockBy",
              "LockDate",
              "FolderNodekey",
              folderNodeKey,
              "LockDate",
              sLimitedLockDate);

            var folderNodeLocks = TrsGenericConnectCommand(
                "FindFolderNodeLock", CommandType.Text,
                sqlQuery,
                GetFolderNodeLockDelegate);
            // ReaderToList returns null on no rows, so null here means no lock on the node is
            // newer than the cutoff.
            if (folderNodeLocks == null)
            {
                return null;
            }
            else
            {
                // The query has no ORDER BY, so when several locks match, the database's row order
                // decides which one is returned.
                return folderNodeLocks[0];
            }
        }
    }
}

/*
 * Reads and writes rows of the ectd_submissionhistory table on top of the DBAccess base class.
 * AddNew runs the spSubmissionHistoryInsert stored procedure through
 * TrsGenericConnectCommand1Param, which hands the command to AddNewDelegate to bind parameters and
 * read back the new key. The query methods build SQL text, run it through the same helper with
 * QueryTableDelegate, and return the one result table wrapped in a new DataSet. Each public method
 * times itself with LogTimerFactory, logs failures, and rethrows them as a plain Exception
 * carrying a CustomErrorDetail message.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Reflection;

using DbProvider = VELTATIA.TRS.Common.Data.Interface.Enums.DbProvider;
using VELTATIA.TRS.Common.Logging.Timer;

namespace VELTATIA.TRS.WCF.DB.Base
{
    public class SubmissionHistoryDBAccess : DBAccess, ISubmissionHistoryDBAccess
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name { get { return "SUBMISSIONHISTORY"; } }

        /// <summary>
        /// Callback for TrsGenericConnectCommand1Param: binds every history column onto the stored
        /// procedure command, executes it, and returns the key the procedure writes into the output
        /// parameter.
        /// </summary>
        protected long? AddNewDelegate(ITrsDbCommand insertCommand, EctdSubmissionhistory param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNewDelegate");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNewDelegate"))
            {
                try
                {
                    // The output parameter is kept in a local so its value can be read once
                    // ExecuteNonQuery has returned.
                    var outputpara = insertCommand.Parameters.Add("HistoryKey", OleDbType.BigInt, 0, "HistoryKey");
                    outputpara.Direction = ParameterDirection.Output;

                    insertCommand.Parameters.Add("SubmissionKey", OleDbType.BigInt, 0, "SubmissionKey").Value = param.SubmissionKey;
                    insertCommand.Parameters.Add("ActionCode", OleDbType.Integer, 0, "ActionCode").Value = param.ActionCode;
                    insertCommand.Parameters.Add("UserName", OleDbType.VarWChar, 100, "UserName").Value = param.UserName;
                    // ActionDate comes from GetCurrentDateTime, not from param, so any date set on
                    // the passed object is ignored.
                    insertCommand.Parameters.Add("ActionDate", OleDbType.Date, 8, "ActionDate").Value = GetCurrentDateTime();
                    insertCommand.Parameters.Add("ReasonForChange", OleDbType.VarWChar, 2500, "ReasonForChange").Value = param.ReasonForChange;
                    insertCommand.Parameters.Add("StringResourceId", OleDbType.VarWChar, 400, "StringResourceId").Value = param.StringResourceId;
                    insertCommand.Parameters.Add("Param0", OleDbType.VarWChar, 2000, "Param0").Value = param.Param0;
                    insertCommand.Parameters.Add("Param1", OleDbType.VarWChar, 2000, "Param1").Value = param.Param1;
                    insertCommand.Parameters.Add("Param2", OleDbType.VarWChar, 2000, "Param2").Value = param.Param2;
                    insertCommand.Parameters.Add("Param3", OleDbType.VarWChar, 2000, "Param3").Value = param.Param3;
                    insertCommand.Parameters.Add("Param4", OleDbType.VarWChar, 2000, "Param4").Value = param.Param4;
                    insertCommand.Parameters.Add("Param5", OleDbType.VarWChar, 2000, "Param5").Value = param.Param5;
                    insertCommand.ExecuteNonQuery();

                    // The new HistoryKey becomes the return value of AddNew through the generic
                    // helper.
                    return (long?)outputpara.Value;
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNewDelegate threw exception: ", ex);
                    // A bare throw keeps the original exception and stack trace, so AddNew's catch
                    // sees the real failure.
                    throw;
                }
            }
        }

        public long? AddNew(EctdSubmissionhistory param)
        {
            if (Log.IsDebugEnabled) Log.Debug("Inside AddNew");

            using (LogTimerFactory.DatabaseRunTimer(Log, "AddNew"))
            {
                try
                {
                    // The helper runs the stored procedure and passes param to AddNewDelegate,
                    // whose return value is returned here.
                    return TrsGenericConnectCommand1Param("AddNew", CommandType.StoredProcedure,
                        "spSubmissionHistoryInsert",
                        AddNewDelegate, param);                    
                }
                catch (Exception exc)
                {
                    if (Log.IsErrorEnabled) Log.Error("AddNew threw exception: ", exc);
                    CustomErrorDetail ced = new CustomErrorDetail("AddNew threw exception", exc.Message);
                    // Only the message text survives in the new Exception; the inner exception and
                    // its type are not attached, so callers cannot catch specific database errors.
                    throw new Exception(ced.ErrorString);
                }
            }
        }

        public override DataSet Query1DataSet(object param)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "Query1DataSet"))
            {
                try
                {
                    DataSet mydataset = new DataSet();
                    // param must be a boxed long; any other type throws InvalidCastException here,
                    // which the catch below turns into a plain Exception.
                    long search_key = (long)param;

                    const int subjectType = 2;
                    // Adds two leading columns before all table columns: SubjectKey repeats
                    // submissionkey and SubjectType is the constant 2. For search_key 42 the
                    // filter reads "where submissionkey = 42".
                    string cmdText = string.Format("select submissionkey as {0}, {1} as {2} , ectd_submissionhistory.* " +
                        "from ectd_submissionhistory where submissionkey = {3}", "SubjectKey", subjectType, "SubjectType", search_key);

                    // The last argument is passed through to QueryTableDelegate along with the
                    // command text.
                    mydataset.Tables.Add(TrsGenericConnectCommand1Param("Query1DataSet", CommandType.Text, cmdText, QueryTableDelegate, "EctdSubmissionhistory"));

                    return mydataset;
                }
                catch (Exception exc)
                {
                    if (Log.IsErrorEnabled) Log.Error("Query1DataSet threw exception", exc);
                    CustomErrorDetail ced = new CustomErrorDetail("Query1DataSet threw exception", exc.Message);
                    throw new Exception(ced.ErrorString);
                }
            }
        }

        public virtual DataSet GetArchivedHistoryBySubmissionKeysAndResourceIds(long[] submissionKeys, string[] stringResourceIds)
        {
            DataSet submissionHistoryDataSet = new DataSet();
            string whereSubmissionKeysClause = string.Empty;
            string whereStringResourceIdsClause = string.Empty;
            // Quotes each value and doubles any embedded single quote, so the id a'b becomes
            // 'a''b' and keys 5 and 7 become '5', '7'; a null element becomes ''.
            Func<IEnumerable<object>, string> listToString = (list) => string.Join(", ", list.Select(v => string.Format("'{0}'", v?.ToString().Replace("'", "''"))));

            using (LogTimerFactory.DatabaseRunTimer(Log, "GetArchivedHistoryBySubmissionKeysAndResourceIds"))
            {
                try
                {
                    if (submissionKeys != null && submissionKeys.Length != 0)
                    {
                        // Null or empty arrays leave the clause empty, so that filter is dropped
                        // rather than matching nothing.
                        whereSubmissionKeysClause = $"AND SubmissionKey IN ({listToString(submissionKeys.Cast<object>())})";
                    }

                    if (stringResourceIds != null && stringResourceIds.Length != 0)
                    {
                        whereStringResourceIdsClause = $"AND StringResourceId IN ({listToString(stringResourceIds.Cast<object>())})";
                    }

                    // "WHERE 1 = 1" lets each optional clause begin with AND; with both arrays
                    // empty the query returns every history row.
                    string cmdText = $@"
					     SELECT
					            StringResourceId,
					            Param0,
					            UserName,
					            ActionDate
					     FROM ectd_submissionhistory
					     WHERE 1 = 1 {whereSubmissionKeysClause} {whereStringResourceIdsClause}";

                    // The result table is named after this method through nameof.
                    submissionHistoryDataSet.Tables.Add(TrsGenericConnectCommand1Param("GetArchivedHistoryBySubmissionKeysAndResourceIds", CommandType.Text,
                        cmdText, QueryTableDelegate, nameof(GetArchivedHistoryBySubmissionKeysAndResourceIds)));

                    return submissionHistoryDataSet;
                }
                catch (Exception exc)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetArchivedHistoryBySubmissionKeysAndResourceIds threw exception", exc);
                    CustomErrorDetail ced = new CustomErrorDetail("GetArchivedHistoryBySubmissionKeysAndResourceIds threw exception", exc.Message);
                    throw new Exception(ced.ErrorString);
                }
            }
        }
        public virtual DataSet GetAchiveInformationForAllApplication(string[] stringResourceIds, bool includeDeleted = false)
        {
            DataSet getAchiveInformationForAllApplicationDataset = new DataSet();
            string whereStringResourceIdsClause = string.Empty;
            // Same quoting rule as in GetArchivedHistoryBySubmissionKeysAndResourceIds.
            Func<IEnumerable<object>, string> listToString = (list) => string.Join(", ", list.Select(v => string.Format("'{0}'", v?.ToString().Replace("'", "''"))));

            using (LogTimerFactory.DatabaseRunTimer(Log, "GetAchiveInformationForAllApplication"))
            {
                try
                {
                    if (stringResourceIds != null && stringResourceIds.Length != 0)
                    {
                        whereStringResourceIdsClause = $"AND pSubH.StringResourceId IN ({listToString(stringResourceIds.Cast<object>())})";
                    }

                    string cmdText = string.Empty;
                    // The two dialects differ only in how the per-application submission count is
                    // joined: PostgreSQL uses a LEFT JOIN LATERAL, the other provider OUTER APPLY.
                    if (GetDbProvider() == DbProvider.POSTGRES)
                    {
                        // The doubled braces survive interpolation as the literal placeholders {0}
                        // to {3}, which string.Format fills below: {0} filters the counted
                        // submissions, and {1} to {3} form the outer WHERE.
                        cmdText = $@"
								select distinct pApp.applicationkey, pSub.submissionkey, allSubs
								from ectd_application pApp
								join ectd_submission pSub on pApp.applicationkey = pSub.applicationkey
								join ectd_submissionhistory pSubH on pSub.submissionkey = pSubH.submissionkey
								left join lateral (
									select count(cSub.submissionkey)
									from ectd_submission cSub
									where pApp.applicationkey = cSub.applicationkey {{0}}
								) as allSubs on TRUE
								where {{1}} {{2}} {{3}}";
                    }
                    else
                    {
                        cmdText = $@"
								SELECT DISTINCT
									   pApp.applicationkey,
									   pSub.submissionkey,
									   allSubs.allSubs
								FROM ectd_application pApp
								JOIN ectd_submission pSub
									   ON pApp.applicationkey = pSub.applicationkey
								JOIN ectd_submissionhistory pSubH
									   ON pSub.submissionkey = pSubH.submissionkey
								OUTER APPLY (
								  SELECT COUNT(cSub.submissionkey) AS allSubs
								  FROM ectd_submission cSub
								  WHERE cSub.applicationkey = pApp.applicationkey {{0}}
								) allSubs
								where {{1}} {{2}} {{3}}";
                    }
                    // With includeDeleted every deleted-flag filter is blanked, so nothing
                    // precedes {3} in the WHERE; the clause is rebuilt without its leading AND and
                    // falls back to "1 = 1" so the WHERE is never empty.
                    if (includeDeleted)
                    {
                        whereStringResourceIdsClause = stringResourceIds != null && stringResourceIds.Length != 0
                            ? $" pSubH.StringResourceId IN ({listToString(stringResourceIds.Cast<object>())})"
                            : " 1 = 1";

                        cmdText = string.Format(cmdText, "", "", "", whereStringResourceIdsClause);
                    }
                    else
                    {
                        // Without includeDeleted, {1} supplies the first WHERE condition, so the
                        // AND-prefixed resource clause built earlier, or an empty string, can
                        // follow it directly; deleted submissions are also left out of the count.
                        cmdText = string.Format(cmdText, "and cSub.isdeleted = 0", "pApp.isdeleted = 0", "and pSub.isdeleted = 0", whereStringResourceIdsClause);
                    }

                    // Each row holds an application key, a submission key that has history, and
                    // that application's submission count.
                    getAchiveInformationForAllApplicationDataset.Tables.Add(TrsGenericConnectCommand1Param("GetAchiveInformationForAllApplication", CommandType.Text,
                       cmdText, QueryTableDelegate, nameof(GetAchiveInformationForAllApplication)));

                    return getAchiveInformationForAllApplicationDataset;
                }
                catch (Exception exc)
                {
                    if (Log.IsErrorEnabled) Log.Error("GetAchiveInformationForAllApplication threw exception", exc);
                    CustomErrorDetail ced = new CustomErrorDetail("GetAchiveInformationForAllApplication threw exception", exc.Message);
                    throw new Exception(ced.ErrorString);
                }
            }
        }
    }
}

/*
 * Runs the SQL for one dossier's submission rows: timestamps, application name, description, the
 * inactive flag, lookups, and deletion of non-primary submissions with their related rows. Each
 * method builds its SQL text with string.Format from the table and column names in
 * IndexDBConstants, GroupedSubmissionConstants and ISIACLConstants, puts a ? marker where each
 * value goes, and adds the values in the same order as the markers before running the command on
 * the shared _dbAccess. Most methods return -1, false, an empty list, None or null when _dbAccess
 * is null, but GetSubmissionsWithGroupedSubInfo and GetSubmissionsWithoutNonPriSubmission use it
 * without that check. A grouped-submission row links a primary submission and dossier to a
 * non-primary submission and dossier, and several lookups test which side a submission is on.
 * Three grouped-submission lookups wrap the shared _dbAccess in a using block, so it is disposed
 * when they return.
 */
using IDbTransaction = VELTATIA.TRS.Viewer.DataAccess.Interface.IDbTransaction;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Utilities;
using System.Data;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.DataAccess.Interface;
using System.Linq;
using VELTATIA.TRS.Viewer.Ectd.Entity;
namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
	public partial class DossierDBAccess: GeneralDBAccess, IDossierDBAccess, IDbTransaction
	{
        /// <summary>
        /// Writes one converted timestamp into both the last-update and last-modified columns of a
        /// single submission row, so the two columns hold the same value afterwards.
        /// </summary>
        public int UpdateSubmissionLastModifiedDate(long submissionKey, DateTime lastModifiedDate)
        {
            // Stays -1 when there is no _dbAccess; otherwise the method returns whatever
            // ExecuteNonQuery reports.
            int result = -1;

            if (_dbAccess != null)
            {
                var sqlText = string.Format("Update {0} set {1} = ?, {2} = ? where {3} = ?", 
					IndexDBConstants.VWR_INDX_SUBMISSION_TABLE,
					IndexDBConstants.COL_SUBMISSION_LASTUPDATETIME,
					IndexDBConstants.COL_SUBMISSION_LASTMODIFIEDDATE,
                    IndexDBConstants.SUBMISSION_KEY);
                var xl = new List<DbParameter>();
                // Both date parameters take the same value, each passed through
                // Util.DotnetDateToSqlDate so the database gets the converted form and not the raw
                // DateTime.
                xl.Add(new DbParameter { Value = Util.DotnetDateToSqlDate(lastModifiedDate), Name = "LastUpdateTime" });
                xl.Add(new DbParameter { Value = Util.DotnetDateToSqlDate(lastModifiedDate), Name = "LastModifiedDate" });
                xl.Add(new DbParameter { Value = submissionKey, Name = "SubmissionKey" });
                result = _dbAccess.ExecuteNonQuery(sqlText, xl);
            }		
            return result;
        }
		
		/// <summary>
		/// Stores the new regional and index object ids, sets both modification columns to the
		/// given time and resets the cache date, all in one UPDATE, so the row never shows new ids
		/// with an old cache time.
		/// </summary>
		public int UpdateSubmissionLastModifiedDateAndRegionalObjectId(long submissionKey, DateTime lastModifiedDate, string regionalObjectId, string indexObjId)
        {
            int result = -1;

            if (_dbAccess != null)
            {
                var sqlText = string.Format("Update {0} set {1} = ?, {2} = ?, {3} = ?, {4} = ?, {5} = ? where {6} = ?",
                    IndexDBConstants.VWR_INDX_SUBMISSION_TABLE,
					IndexDBConstants.COL_SUBMISSION_LASTUPDATETIME,
                    IndexDBConstants.COL_SUBMISSION_LASTMODIFIEDDATE,
                    IndexDBConstants.COL_SUBMISSION_REGIONALOBJECTID,
                    IndexDBConstants.COL_SUBMISSION_INDEXOBJECTID,
                    IndexDBConstants.COL_SUBMISSION_LASTCACHEDDATE,
                    IndexDBConstants.SUBMISSION_KEY);
                var xl = new List<DbParameter>();
                xl.Add(new DbParameter { Value = Util.DotnetDateToSqlDate(lastModifiedDate), Name = "LastUpdateTime" });
                xl.Add(new DbParameter { Value = Util.DotnetDateToSqlDate(lastModifiedDate), Name = "LastModifiedDate" });
                xl.Add(new DbParameter { Value = regionalObjectId, Name = "RegionalObjectId" });
                xl.Add(new DbParameter { Value = indexObjId, Name = "IndexObjectId" });
                // The last-cached column receives the conversion of DateTime.MinValue, which
                // overwrites any cache time recorded earlier for this submission.
                xl.Add(new DbParameter
                {
                    Value = Util.DotnetDateToSqlDate(DateTime.MinValue),
                    Name = "LastCachedDate"
                });
                xl.Add(new DbParameter { Value = submissionKey, Name = "SubmissionKey" });
                result = _dbAccess.ExecuteNonQuery(sqlText, xl);
            }
            return result;
        }

		/// <summary>
		/// Returns true only when the UPDATE reports at least one affected row; an unknown key or a
		/// missing _dbAccess gives false.
		/// </summary>
		public bool UpdateSubmissionApplicationName(int submissionKey, string applicationName)
        {
            bool result = false;

            if (_dbAccess != null)
            {
                // The column name is written here as a literal and not taken from
                // IndexDBConstants.
                var sqlText = string.Format("update {0} set {1} = ? where {2} = ?", 
					IndexDBConstants.VWR_INDX_SUBMISSION_TABLE, 
                    "ApplicationName",
					IndexDBConstants.SUBMISSION_KEY);

                var dbCommand = _dbAccess.GetCommandInstance(sqlText);

                dbCommand.AddParameter("ApplicationName", applicationName);
                dbCommand.AddParameter("SubmissionKey", submissionKey);

                // ExecuteNonQuery reports the affected row count, which is reduced to a success
                // flag.
                result = _dbAccess.ExecuteNonQuery(dbCommand) > 0 ? true : false;
            }
			
            return result;
        }

		/// <summary>
		/// Sets the last-update, last-cached and last-modified columns to the same converted time;
		/// the row count is discarded, so callers cannot tell whether the key matched a row.
		/// </summary>
		public void UpdateSubmissionLastCachedDate(int submissionKey, DateTime lastUpdateTime)
        {
            if (_dbAccess == null)
                return;


            // The SET order (update time, cached date, modified date) matches the order in which
            // paramList is filled below.
            String sqlText = String.Format("Update {0} set {1} = ? , {2} = ? , {3} = ? " +
                                           " where {4} = ?",
                                           IndexDBConstants.VWR_INDX_SUBMISSION_TABLE,
                                           IndexDBConstants.COL_SUBMISSION_LASTUPDATETIME,
                                           IndexDBConstants.COL_SUBMISSION_LASTCACHEDDATE,
                                           IndexDBConstants.COL_SUBMISSION_LASTMODIFIEDDATE,
                                           IndexDBConstants.SUBMISSION_KEY);

            List<DbParameter> paramList = new List<DbParameter>();

            paramList.Add(
                new DbParameter
                    {Value = Util.DotnetDateToSqlDate(lastUpdateTime), Name = "LastUpdateTime"});

            paramList.Add(
                new DbParameter
                    {Value = Util.DotnetDateToSqlDate(lastUpdateTime), Name = "LastCachedDate"});
            
            paramList.Add(
                new DbParameter
                    {Value = Util.DotnetDateToSqlDate(lastUpdateTime), Name = "LastModifiedDate"});

            paramList.Add(
                new DbParameter
                    {Value = submissionKey, Name = "SubmissionKey"});

            _dbAccess.ExecuteNonQuery(sqlText, paramList);
        }

		/// <summary>
		/// Reports whether the dossier already holds a submission with this sequence number, by
		/// counting matching rows.
		/// </summary>
		public bool ContainSubmission(long dossierKey, string sequenceNumber)
        {
            if (_dbAccess == null)
                return false;

            // The template uses only {0}, {1} and {3}: the values at argument positions 2 and 4
            // never appear in the text, so {3} resolves to the sequence-number column and both
            // values reach the query only as parameters.
            string sqlText = String.Format("select count(1) from {0} where {1} = ? and {3} = ?",
                                           IndexDBConstants.VWR_INDX_SUBMISSION_TABLE,
                                           IndexDBConstants.COL_SUBMISSION_DOSSIERKEY, dossierKey,
                                           IndexDBConstants.COL_SUBMISSION_SEQNO, sequenceNumber);

            var paramList = new List<DbParameter>();
            paramList.Add(new DbParameter { Name = "DossierKey", Value = dossierKey });
            paramList.Add(new DbParameter { Name = "SequenceNumber", Value = sequenceNumber });
            // count(1) returns a single number; any value above zero means at least one matching
            // row, so duplicates still give true.
            int count = _dbAccess.ExecuteScalar(sqlText, paramList);
            return count > 0;

        }

        /// <summary>
        /// Lists the sequence numbers of the dossier's submissions that have at least one metadata
        /// row, sorted by sequence number; submissions without metadata are left out.
        /// </summary>
        public List<string> GetSubmissionNumberListCachedMetaData(long dossierKey)
        {
            List<string> rtnList = new List<string>();

            if (_dbAccess != null)
            {
                // The EXISTS subquery is correlated on the submission key, so each outer row is
                // kept only if the metadata table has a row with the same key.
                string strsql = String.Format("Select {0} from {1} S where {2} = ? and Exists " +
                    "(Select DISTINCT {3} from {4} M where s.{3} = m.{3}) Order By S.{0}", 
					IndexDBConstants.COL_SUBMISSION_SEQNO, 
					IndexDBConstants.VWR_INDX_SUBMISSION_TABLE, 
					IndexDBConstants.COL_SUBMISSION_DOSSIERKEY,
                                    IndexDBConstants.SUBMISSION_KEY,
                                    IndexDBConstants.VWR_INDX_METADATA_TABLE);

                List<DbParameter> parameterList = new List<DbParameter>();
                parameterList.Add(new DbParameter { Name = "DossierKey", Value = dossierKey });                

                DataTable dt = _dbAccess.ExecuteQuery(strsql, parameterList);
                foreach (DataRow drow in dt.Rows)
                {
                    // Util.Db2String turns each sequence-number cell into a string before it is
                    // added.
                    rtnList.Add(Util.Db2String(drow[IndexDBConstants.COL_SUBMISSION_SEQNO]));
                }
            }

            return rtnList;
        }

        /// <summary>
        /// Finds cached submissions of a dossier that still lack a description, ordered by key,
        /// optionally capped at topRecord rows.
        /// </summary>
        public List<Submission> GetSubmissionWithEmptySubmisionDescription(long dossierKey, int topRecord)
        {
            var submissions = new List<Submission>();
            if (_dbAccess == null)
                return submissions;

            // A cap is applied only for positive values: for topRecord = 50 the clause is "OFFSET
            // 0 ROWS FETCH FIRST 50 ROWS ONLY", while 0 or a negative number returns every
            // matching row.
            string topRecordQueryCriteria = topRecord > 0 ? string.Format("OFFSET 0 ROWS FETCH FIRST {0} ROWS ONLY", topRecord) : "";
            
            // ORDER BY SubmissionKey comes before the fetch clause, so a capped call always takes
            // the lowest keys first; a row drops out of this result once
            // UpdateSubmissionDescription gives it a non-null description, even an empty string.
            string sqlString = "SELECT * FROM "+IndexDBConstants.VWR_INDX_SUBMISSION_TABLE+" "+
                "WHERE DossierKey = ? AND Description is NULL AND LastCachedDate is not NULL "+
                "ORDER BY SubmissionKey " + topRecordQueryCriteria;

            var dbCommand = _dbAccess.GetCommandInstance(sqlString);
            dbCommand.AddParameter("DossierKey", dossierKey);

            DataTable dt = _dbAccess.ExecuteQuery(dbCommand);
                
            if(dt.Rows.Count > 0)
            {
                foreach(DataRow dr in dt.Rows)
                {
                    // DB2Submission maps each row of SELECT * to a Submission object.
                    var submission = DB2Submission(dr);
                    submissions.Add(submission);                
                }
            }
            return submissions;
        }

        /// <summary>
        /// Writes a description for one submission and returns true whenever the command runs; it
        /// does not check whether any row matched.
        /// </summary>
        public bool UpdateSubmissionDescription(long submissionKey, string description)
        {
            // A null description is refused, so this method can never reset a description back to
            // NULL.
            if (_dbAccess == null || description == null)
                return false;

            string sqlText = "UPDATE "+IndexDBConstants.VWR_INDX_SUBMISSION_TABLE+" SET "+IndexDBConstants.COL_SUBMISSION_DESCRIPTION+" = ? " +
                "WHERE SubmissionKey = ? ";

            var dbCommand = _dbAccess.GetCommandInstance(sqlText);

            dbCommand.AddParameter(IndexDBConstants.COL_SUBMISSION_DESCRIPTION, description);
            dbCommand.AddParameter(IndexDBConstants.COL_SUBMISSION_SUBMISSIONKEY, submissionKey);

            // The UPDATE is sent through ExecuteQuery, and the returned table is ignored.
            _dbAccess.ExecuteQuery(dbCommand);

            return true;
        }

        /// <summary>
        /// Writes the given status into the inactive column of every listed submission and returns
        /// the count from ExecuteNonQuery, or -1 after any exception.
        /// </summary>
        public int UpdateInactiveSubmission(List<long> submissionKeys, int Status)
        {
            int result = -1;

            try
            {
                if (_dbAccess == null)
                    return result;
                // Builds one ? marker per key: for keys [10, 11, 12] the list is "(?,?,?)", and
                // the keys are added below in the same order.
                string submissionKeyJoin = string.Format("({0})", string.Join(",", submissionKeys.Select(x => "?")));

                // Status is an int and is placed directly in the SQL text, while the keys go in as
                // parameters.
                var sqlText = string.Format("UPDATE {0} SET {1} = {2}  WHERE {3} IN {4} "
                    , IndexDBConstants.VWR_INDX_SUBMISSION_TABLE, IndexDBConstants.COL_SUBMISSION_INACTIVE, Status, IndexDBConstants.COL_SUBMISSION_SUBMISSIONKEY, submissionKeyJoin);

                var dbCommand = _dbAccess.GetCommandInstance(sqlText);
                foreach(var key in submissionKeys)
                {
                    // Each parameter name is made unique by appending the key value to a fixed
                    // prefix.
                    dbCommand.AddParameter("submissionKeys" + key.ToString(), key);
                }
                result = _dbAccess.ExecuteNonQuery(dbCommand);                
            }
            catch (Exception ex)
            {
                // Any failure, including a null key list, is logged and reported as -1 and is not
                // rethrown.
                result = -1;
                _log.Error("UpdateInactiveSubmission: " + ex.Message.ToString());
            }
            return result;
        }

        /// <summary>
        /// Returns every submission of a dossier and marks each one as primary or non-primary based
        /// on how often it appears on each side of the grouped-submission table.
        /// </summary>
        public List<Submission> GetSubmissionsWithGroupedSubInfo(long dossierKey)
        {
            // Two LEFT JOINs to the grouped table give COUNT(PR) and COUNT(NPR) per submission; a
            // submission with no group link still appears, with both counts 0.
            string sqlText = @" SELECT S.Description, S.DossierType, S.{0}, S.{1}, S.{2}, S.{3}, S.{4}, S.{5}, S.{6}, S.{7}, S.{14}, S.{15}, S.{16}, COUNT(PR.{8}) PRI, COUNT(NPR.{9}) NONPRI " +
                    " FROM ({10} S LEFT JOIN {11} PR ON S.{0} = PR.{8}) LEFT JOIN {11} NPR ON S.{0} = NPR.{9} " +
                    " WHERE {12} = ? " +
                    " GROUP BY S.{0}, S.{1}, S.{2}, S.{3}, S.{4}, S.{5}, S.{6}, S.{7}, S.{14}, S.{15}, S.{16}, S.Description, S.DossierType ORDER BY S.{2}";

			// Argument 13 (dossierKey) is not used by the template, so {14}, {15} and {16} map to
			// the index object id, regional object id and inactive columns; the dossier key itself
			// is bound as the ? parameter.
			sqlText = String.Format(sqlText, IndexDBConstants.SUBMISSION_KEY
				, IndexDBConstants.DOSSIER_KEY
				, IndexDBConstants.COL_SUBMISSION_SEQNO
				, IndexDBConstants.COL_SUBMISSION_LASTUPDATETIME
				, IndexDBConstants.COL_APPLICATION_NAME
				, IndexDBConstants.COL_CONNECTION_KEY
				, IndexDBConstants.COL_SUBMISSION_LASTMODIFIEDDATE
				, IndexDBConstants.COL_SUBMISSION_LASTCACHEDDATE
				, GroupedSubmissionConstants.COL_GROUPSUB_PRSUBKEY
                , GroupedSubmissionConstants.COL_GROUPSUB_NPRSUBKEY
				, IndexDBConstants.VWR_INDX_SUBMISSION_TABLE
                , GroupedSubmissionConstants.TABLE_GROUPEDSUBMISSION
                , IndexDBConstants.COL_SUBMISSION_DOSSIERKEY, dossierKey
                , IndexDBConstants.COL_SUBMISSION_INDEXOBJECTID
                , IndexDBConstants.COL_SUBMISSION_REGIONALOBJECTID
                , IndexDBConstants.COL_SUBMISSION_INACTIVE);

			_log.DebugFormat("The query: {0}", sqlText);

            var dbCommand = _dbAccess.GetCommandInstance(sqlText);
            dbCommand.AddParameter("DossierKey", dossierKey);
            DataTable dt = _dbAccess.ExecuteQuery(dbCommand);

            List<Submission> subs = new List<Submission>();
            if(dt.Rows.Count != 0)
            {
                foreach(DataRow dr in dt.Rows)
                {
                    var sub = DB2Submission(dr);
                    // Because both joins run on the same submission, the counts multiply: primary
                    // in 2 groups and non-primary in 3 gives PRI = 6 and NONPRI = 6, so only
                    // whether each is above zero is used.
                    int priCount = Util.Db2Int(dr["PRI"]);
                    int nonPriCount = Util.Db2Int(dr["NONPRI"]);
                    // Primary wins when a submission appears on both sides; with both counts at 0
                    // the type stays as DB2Submission set it.
                    if(priCount > 0)
                    {
                        sub.GroupedSubmissionType = GroupedSubmissionType.Primary;
                    }
                    else if(nonPriCount > 0)
                    {
                        sub.GroupedSubmissionType = GroupedSubmissionType.NonPrimary;
                    }
                    subs.Add(sub);
                }
            }

            return subs;
        }

        /// <summary>
        /// Returns the dossier's submissions except those listed as the non-primary submission of a
        /// group whose non-primary dossier is this same dossier.
        /// </summary>
        public List<Submission> GetSubmissionsWithoutNonPriSubmission(long dossierKey)
        {
            // The template skips {2}, so dossierKey is never written into the text; both ? markers
            // get the dossier key, first for the outer filter and then for the subquery.
            string sqlText = " SELECT * FROM {0} WHERE {1} = ? AND {3} NOT IN (SELECT {4} FROM {5} WHERE {6} = ?) ";
            sqlText = string.Format(sqlText, IndexDBConstants.VWR_INDX_SUBMISSION_TABLE, IndexDBConstants.COL_SUBMISSION_DOSSIERKEY, dossierKey,
                IndexDBConstants.SUBMISSION_KEY, GroupedSubmissionConstants.COL_GROUPSUB_NPRSUBKEY, GroupedSubmissionConstants.TABLE_GROUPEDSUBMISSION, GroupedSubmissionConstants.COL_GROUPSUB_NPRDOSSIERKEY);
            var dbCommand = _dbAccess.GetCommandInstance(sqlText);
            dbCommand.AddParameter("DossierKey", dossierKey);
            dbCommand.AddParameter("NPRDOSSIERKEY", dossierKey);

            _log.DebugFormat("The query: {0}", sqlText);

            DataTable dt = _dbAccess.ExecuteQuery(dbCommand);
            List<Submission> subs = new List<Submission>();
            if (dt.Rows.Count != 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    var sub = DB2Submission(dr);
                    subs.Add(sub);
                }
            }
            return subs;
        }

        /// <summary>
        /// Collects the distinct metadata values stored under the application-number attribute for
        /// all submissions of one archived dossier.
        /// </summary>
        public List<string> GetApplicationNumber(long dossierKey)
        {
            var applicationNumbers = new List<string>();

            if (_dbAccess == null)
                return applicationNumbers;

            // Joins metadata to submission by submission key, submission to archived dossier by
            // dossier key, and metadata to the attribute-name table by attribute key, then filters
            // on the dossier and the attribute name.
            string sqlString = "SELECT DISTINCT m.Value FROM " +
                " " + IndexDBConstants.VWR_INDX_METADATA_TABLE + " m, "+ IndexDBConstants.VWR_INDX_SUBMISSION_TABLE +" s, "+ IndexDBConstants.VWR_ARCHIVEDOSSIER_TABLE +" d, "+ GroupedSubmissionConstants.TABLE_INDXATTRNAME+" a" +
                " WHERE m.SubmissionKey = s.SubmissionKey " +
                    " AND s.DossierKey = d.DossierKey " +
                    " AND d.DossierKey = ? " +
                    " AND a."+GroupedSubmissionConstants.COL_ATTRINAME_ATTRNAME+" = ? " +
                    " AND a."+GroupedSubmissionConstants.COL_ATTRINAME_ATTRNKEY+" = m."+GroupedSubmissionConstants.COL_ATTRINAME_ATTRNKEY;

            var dbCommand = _dbAccess.GetCommandInstance(sqlString);
            dbCommand.AddParameter("DossierKey", dossierKey);
            // The attribute name is passed as a parameter from
            // XeviDefinition.DTDMetaData_ApplicationNumber and is not written into the SQL text.
            dbCommand.AddParameter("AttrName", XeviDefinition.DTDMetaData_ApplicationNumber);            
            DataTable dt = _dbAccess.ExecuteQuery(dbCommand);

            if(dt.Rows.Count > 0)
            {
                foreach(DataRow dr in dt.Rows)
                {
                    // The as-cast turns a DBNull cell into null, and that null is still added to
                    // the list.
                    string applicationNo = dr[IndexDBConstants.COL_METADATAVALUE] as  string;
                    applicationNumbers.Add(applicationNo);
                }
            }
            return applicationNumbers;
        }

        /// <summary>
        /// Decides whether the submission with this sequence number is primary or non-primary
        /// within a grouped submission for the dossier, returning None when that cannot be settled
        /// by exactly one row.
        /// </summary>
        public GroupedSubmissionType GetGroupedSubmissionType(long dosserKey, string sequenceNumber)
        {
            var rtnResult = GroupedSubmissionType.None;

            if (_dbAccess != null)
            {
                // The using block disposes the shared _dbAccess field when the block exits,
                // whether the query succeeds or throws.
                using(_dbAccess)
                {
                    try
                    {
                        // The first branch yields the literal 'NonPrimary' for groups where the
                        // matching submission is the non-primary side of this dossier, and the
                        // second yields 'Primary' for the primary side; {5} and {7} are never
                        // referenced, so the values reach the query only as parameters.
                        string sqlText = string.Format(@"select 'NonPrimary'
															from {0} GroupSub
															inner join {1} SubIndex
															on (SubIndex.{2} = GroupSub.{3})
															and SubIndex.{4} = ?
															where GroupSub.{6} = ?
															UNION all
															select 'Primary'
															from {0} GroupSub
															inner join {1} SubIndex
															on SubIndex.{2} = GroupSub.{8}
															and SubIndex.{4} = ?
															where GroupSub.{9} = ?", GroupedSubmissionConstants.TABLE_GROUPEDSUBMISSION, IndexDBConstants.VWR_INDX_SUBMISSION_TABLE,
                                                        IndexDBConstants.SUBMISSION_KEY, GroupedSubmissionConstants.COL_GROUPSUB_NPRSUBKEY, GroupedSubmissionConstants.COL_GROUPSUB_SEQNO, sequenceNumber,
                                                        GroupedSubmissionConstants.COL_GROUPSUB_NPRDOSSIERKEY, dosserKey, GroupedSubmissionConstants.COL_GROUPSUB_PRSUBKEY, GroupedSubmissionConstants.COL_GROUPSUB_PRDOSSIERKEY);
                        var dbCommand = _dbAccess.GetCommandInstance(sqlText);
                        // Four parameters fill the four ? markers in order: sequence number and
                        // non-primary dossier key for the first branch, then sequence number and
                        // primary dossier key for the second.
                        dbCommand.AddParameter(GroupedSubmissionConstants.COL_GROUPSUB_SEQNO, sequenceNumber);
                        dbCommand.AddParameter("NPRDOSSIERKEY", dosserKey);
                        dbCommand.AddParameter(GroupedSubmissionConstants.COL_GROUPSUB_SEQNO, sequenceNumber);
                        dbCommand.AddParameter("PRDOSSIERKEY", dosserKey);
                                
                        var dt = _dbAccess.ExecuteQuery(dbCommand);
                        // Exactly one row is required: a submission that is primary in two groups
                        // returns two 'Primary' rows and the method keeps None, as it does when no
                        // row is found.
                        if (dt != null && dt.Rows.Count == 1)
                        {
                            // The text of the single cell is converted to GroupedSubmissionType
                            // with None passed as the default.
                            rtnResult = Util.GetEnumValue<GroupedSubmissionType>(dt.Rows[0][0].ToString(), GroupedSubmissionType.None);
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.ErrorFormat("Failed to get groupedSubmissionType by dossier key and sequence number. {0}", ex.Message);
                        // The error message is logged and the same exception object is thrown
                        // again to the caller.
                        throw ex;
                    }
                }
            }
            return rtnResult;
        }

        /// <summary>
        /// Deletes non-primary submissions together with their metadata, their grouped-submission
        /// rows and their ACL entries, doing nothing for a null or empty list.
        /// </summary>
        public void DeleteNonPrimarySubmissions(List<NonPrimarySubmissionInfo> nonPrimarySubmissionInfos)
        {
            if (nonPrimarySubmissionInfos != null && nonPrimarySubmissionInfos.Count > 0)
            {
                if (_dbAccess != null)
                {
                    var sqlText = string.Empty;
                    IVwrDbCommand dbCommand = null;
                    try
                    {
                        // Only positive keys are used: infos with SequenceKey values 5, 0, 7 and
                        // GroupedSubmissionKey values 3, 4, 0 give subKeyList [5, 7] and
                        // gSubKeyList [3, 4].
                        var subKeyList = nonPrimarySubmissionInfos.Where(item => item.SequenceKey > 0).Select(item => item.SequenceKey).ToList();
                        var gSubKeyList = nonPrimarySubmissionInfos.Where(item => item.GroupedSubmissionKey > 0).Select(item => item.GroupedSubmissionKey).ToList();
                        if (subKeyList != null && subKeyList.Count > 0)
                        {
                            //delete metadata
                            sqlText = string.Format(" DELETE FROM {0} WHERE {1} IN {2} ", IndexDBConstants.VWR_INDX_METADATA_TABLE, IndexDBConstants.SUBMISSION_KEY,
                                    string.Format("({0})", string.Join(",", subKeyList.Select(x => "?"))));

                            // Metadata rows are deleted first and the submission rows last, so no
                            // metadata or ACL entry is left pointing at a submission that has
                            // already been removed.
                            dbCommand = _dbAccess.GetCommandInstance(sqlText);
                            foreach (var subKey in subKeyList)
                            {
                                dbCommand.AddParameter("subKeyList" + subKey.ToString(), subKey);
                            }
                            _dbAccess.ExecuteNonQuery(dbCommand);
                        }

                        if (gSubKeyList != null && gSubKeyList.Count > 0)
                        {
                            //delete GroupedSubmission table
                            sqlText = string.Format(" DELETE FROM {0} WHERE {1} IN {2} ", GroupedSubmissionConstants.TABLE_GROUPEDSUBMISSION, GroupedSubmissionConstants.COL_GROUPSUB_GSUBKEY,
                                    string.Format("({0})", string.Join(",", gSubKeyList.Select(x => "?"))));
                            // The grouped-submission rows are removed by their own keys,
                            // independent of which submission keys were supplied.
                            dbCommand = _dbAccess.GetCommandInstance(sqlText);
                            foreach (var gSubKey in gSubKeyList)
                            {
                                dbCommand.AddParameter("groupSubKey" + gSubKey.ToString(), gSubKey);
                            }
                            _dbAccess.ExecuteNonQuery(dbCommand);
                        }

                        if (subKeyList != null && subKeyList.Count > 0)
                        {
                            // Limits the ACL delete to entries of the submission object type and
                            // the current product key; argument positions 4 and 6 are not
                            // referenced, so those two values are bound as the trailing ?
                            // parameters.
                            sqlText = string.Format("DELETE FROM {0} WHERE {1} IN {2} " +
                                                    "AND {3} =? " +
                                                    "AND {5} = ?", ISIACLConstants.TABLE_ACLENTRY, 
                                                    ISIACLConstants.COL_OBJECT_KEY, string.Format("({0})", string.Join(",", subKeyList.Select(x => "?"))), 
                                                    ISIACLConstants.COL_OBJECT_TYPE, Convert.ToInt32(ObjectType.Resource_Submission), ISIACLConstants.COL_PRODUCT_KEY, VelvovoUtils.ProductKey);
                            dbCommand = _dbAccess.GetCommandInstance(sqlText);
                            foreach(var subKey in subKeyList)
                            {
                                dbCommand.AddParameter("subKeyList" + subKey.ToString(), subKey);
                            }
                            // These two values follow the key parameters because their ? markers
                            // come after the IN list in the SQL text.
                            dbCommand.AddParameter("ObjectType", Convert.ToInt32(ObjectType.Resource_Submission));
                            dbCommand.AddParameter("ProductKey", VelvovoUtils.ProductKey);
                            _dbAccess.ExecuteNonQuery(dbCommand);

                            //delete submission
                            sqlText = string.Format(" DELETE FROM {0} WHERE {1} IN {2} ", IndexDBConstants.VWR_INDX_SUBMISSION_TABLE, IndexDBConstants.SUBMISSION_KEY,
                                    string.Format("({0})", string.Join(",", subKeyList.Select(x => "?"))));
                            // The submission rows are deleted last, using the same key list and
                            // the same order of parameters as the metadata delete.
                            dbCommand = _dbAccess.GetCommandInstance(sqlText);
                            foreach (var subKey in subKeyList)
                            {
                                dbCommand.AddParameter("subKeyList" + subKey.ToString(), subKey);
                            }
                            _dbAccess.ExecuteNonQuery(dbCommand);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Each statement runs as its own command, and this method opens no
                        // transaction around them; the error is logged and rethrown.
                        _log.ErrorFormat("Failed to delete grouped submission setting. {0}", ex.Message);
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the sequence numbers of the submissions that serve as non-primary members of
        /// grouped submissions whose non-primary dossier is the given one.
        /// </summary>
        public List<string> GetNonPrimarySequenceNumberssByDossierKey(long dossierKey)
        {
            var rtnResult = new List<string>();

            if (_dbAccess != null)
            {
                using (_dbAccess)
                {
                    try
                    {
                        // The column name "SequenceNumber" is passed as a literal, and argument
                        // {6} is unused, so the dossier key is bound only through the single ?
                        // marker.
                        string sqlText = string.Format(@"select Sub.{0} 
															from {1} Sub
															inner join {2} GroupSub
															on GroupSub.{3} = Sub.{4}
															and GroupSub.{5} = ?", "SequenceNumber", IndexDBConstants.VWR_INDX_SUBMISSION_TABLE, GroupedSubmissionConstants.TABLE_GROUPEDSUBMISSION,
                                                            GroupedSubmissionConstants.COL_GROUPSUB_NPRSUBKEY, IndexDBConstants.SUBMISSION_KEY, GroupedSubmissionConstants.COL_GROUPSUB_NPRDOSSIERKEY, dossierKey);
                        var dbCommand = _dbAccess.GetCommandInstance(sqlText);
                        dbCommand.AddParameter(GroupedSubmissionConstants.COL_GROUPSUB_NPRDOSSIERKEY, dossierKey);

                        var dt = _dbAccess.ExecuteQuery(dbCommand);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            foreach (DataRow dr in dt.Rows)
                            {
                                // ToString on a DBNull cell yields an empty string, so a missing
                                // sequence number appears as "" in the list.
                                rtnResult.Add(dr[0].ToString());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception object is passed to the logger and then rethrown; the
                        // using block still disposes _dbAccess.
                        _log.Error("Failed to get sequence numbers by dossier key.", ex);
                        throw ex;
                    }
                }
            }
            return rtnResult;
        }

        /// <summary>
        /// Loads the grouped-submission row in which the submission with this sequence number is
        /// the non-primary or the primary member for the dossier, or null when there is none.
        /// </summary>
        public GroupedSubmission GetGroupedSubmissionInfor(long dosserKey, string sequenceNumber)
        {
            GroupedSubmission rtnResult = null;

            if (_dbAccess != null)
            {
                using (_dbAccess)
                {
                    try
                    {
                        // Uses the same two-branch UNION ALL as GetGroupedSubmissionType, but it
                        // returns the full grouped row and not a type label.
                        string sqlText = string.Format(@"select GroupSub.* 
															from {0} GroupSub
															inner join {1} SubIndex
															on (SubIndex.{2} = GroupSub.{3})
															and SubIndex.{4} = ?
															where GroupSub.{6} = ?
															UNION all
															select GroupSub.*
															from {0} GroupSub
															inner join {1} SubIndex
															on SubIndex.{2} = GroupSub.{8}
															and SubIndex.{4} = ?
															where GroupSub.{9} = ?", GroupedSubmissionConstants.TABLE_GROUPEDSUBMISSION, IndexDBConstants.VWR_INDX_SUBMISSION_TABLE,
                                                        IndexDBConstants.SUBMISSION_KEY, GroupedSubmissionConstants.COL_GROUPSUB_NPRSUBKEY, GroupedSubmissionConstants.COL_GROUPSUB_SEQNO, sequenceNumber,
                                                        GroupedSubmissionConstants.COL_GROUPSUB_NPRDOSSIERKEY, dosserKey, GroupedSubmissionConstants.COL_GROUPSUB_PRSUBKEY, GroupedSubmissionConstants.COL_GROUPSUB_PRDOSSIERKEY);
                        var dbCommand = _dbAccess.GetCommandInstance(sqlText);
                        dbCommand.AddParameter(GroupedSubmissionConstants.COL_GROUPSUB_SEQNO, sequenceNumber);
                        // The parameter names are repeated, but the values fill the ? markers by
                        // position: sequence number and dossier key for each branch in turn.
                        dbCommand.AddParameter(GroupedSubmissionConstants.COL_GROUPSUB_PRDOSSIERKEY, dosserKey);
                        dbCommand.AddParameter(GroupedSubmissionConstants.COL_GROUPSUB_SEQNO, sequenceNumber);
                        dbCommand.AddParameter(GroupedSubmissionConstants.COL_GROUPSUB_PRDOSSIERKEY, dosserKey);

                        var dt = _dbAccess.ExecuteQuery(dbCommand);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            // Only the first row is mapped; when the submission matches in both
                            // branches or in several groups, the rest are ignored, and the order
                            // of rows from UNION ALL is not fixed by this query.
                            rtnResult = DB2GroupedSubmission(dt.Rows[0]);                               
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.ErrorFormat("Failed to get grouped submission by dossier key and sequence number. {0}", ex.Message);
                        throw ex;
                    }
                }
            }
            return rtnResult;
        }
    }
}

/*
 * Reads and writes dossier submissions and their per-submission metadata through the inherited
 * `_dbAccess` helper. SQL text is built with string.Format over table and column constants, and
 * values are bound to positional `?` markers in the order they are added to each parameter list.
 * The two insert methods first check for an existing dossier and sequence pair and then insert
 * through an INSERT ... SELECT guarded by a count subquery. After a successful insert they read
 * back the generated key into the caller's Submission and may move a published dossier workflow
 * back to draft. Optional dossier-type and sequence-number filters are quote-doubled by
 * EscapeSqlLiteral and embedded as literals. Removal deletes metadata, then grouped-submission
 * links, then the submission row.
 */
namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    using Administration.DataAccess.Interface;
    using VELTATIA.TRS.Viewer.DataAccess;
    using Dossier.DataAccess.Interface;
    using VELTATIA.TRS.Viewer.DataAccess.Interface;
    using log4net;
    using Ectd.Entity;
    using Utilities;
    using Entity.DossierView;
    using Plugin;
    using Entity;

    public partial class DossierDBAccess : GeneralDBAccess, IDossierDBAccess, VELTATIA.TRS.Viewer.DataAccess.Interface.IDbTransaction
    {
        #region Methods

        /// <summary>
        /// Inserts one metadata row per entry in the group, resolving the attribute-name key
        /// through a subselect on the attribute-name table by name. Returns only the pairs whose
        /// insert reported exactly one affected row, so the caller can tell which entries were
        /// stored; returns an empty list when `_dbAccess` is null.
        /// </summary>
        public List<KeyValuePair<string, string>> InsertMetadata(MetaDataGroup metadataGroup, int submissionKey)
        {
            var insertedMetadataList = new List<KeyValuePair<string, string>>();
            if (_dbAccess == null)
            {
                return insertedMetadataList;
            }

            var query = string.Empty;
            // Entries with a null or empty key or value are skipped entirely and never appear in
            // the returned list.
            foreach (var kp in metadataGroup.MetaDataList.Where(x => !string.IsNullOrEmpty(x.Key) && !string.IsNullOrEmpty(x.Value)))
            {
                // The three `?` markers are, in order, the attribute name inside the subselect,
                // the submission key and the value; the parameter list below must be added in
                // exactly that order.
                query = string.Format(" insert into {0} ({1},{2},{3}) values ( (select {4} from {5} where {6} = ?),?,?)"
                                    , Util.Const.TableName.TBL_METADATA
                                    , Util.Const.ColumName.ATTR_NAME_KEY
                                    , Util.Const.ColumName.SUBMISSION_KEY
                                    , Util.Const.ColumName.VALUE
                                    , Util.Const.ColumName.ATTR_NAME_KEY
                                    , Util.Const.TableName.TBL_ATTRIBUTENAME
                                    , Util.Const.ColumName.ATTR_NAME);
                var parameterList = new List<DbParameter>();
                parameterList.Add(new DbParameter { Name = Util.Const.ColumName.ATTR_NAME, Value = kp.Key });
                parameterList.Add(new DbParameter { Name = Util.Const.ColumName.SUBMISSION_KEY, Value = submissionKey });
                // Values are stored trimmed, e.g. "  1.0 " is written as "1.0", while the returned
                // pair keeps the untrimmed value.
                parameterList.Add(new DbParameter { Name = Util.Const.ColumName.VALUE, Value = kp.Value == null ? string.Empty : kp.Value.Trim() });

                // ExecuteNonQuery returns the affected row count; any count other than one keeps
                // the pair out of the result.
                int result = _dbAccess.ExecuteNonQuery(query, parameterList);
                if (result == 1)
                {
                    insertedMetadataList.Add(kp);
                }
            }
            return insertedMetadataList;
        }

        /// <summary>
        /// Single-entry overload with the same subselect insert. Returns false when there is no DB
        /// access, the metadata is null or its Value is null; otherwise true when at least one row
        /// was affected. Unlike the group overload, an empty name or empty value is not filtered
        /// out.
        /// </summary>
        public bool InsertMetadata(Metadata metadata, int submissionKey)
        {
            if (_dbAccess == null || metadata == null)
            {
                return false;
            }

            if (metadata.Value == null)
            {
                return false;
            }

            var query = string.Format(" insert into {0} ({1},{2},{3}) values ( (select {4} from {5} where {6} = ?),?,?)"
                                    , Util.Const.TableName.TBL_METADATA
                                    , Util.Const.ColumName.ATTR_NAME_KEY
                                    , Util.Const.ColumName.SUBMISSION_KEY
                                    , Util.Const.ColumName.VALUE
                                    , Util.Const.ColumName.ATTR_NAME_KEY
                                    , Util.Const.TableName.TBL_ATTRIBUTENAME
                                    , Util.Const.ColumName.ATTR_NAME);
            var parameterList = new List<DbParameter>();
            // Parameter order again follows the markers: name for the subselect, then submission
            // key, then value.
            parameterList.Add(new DbParameter { Name = Util.Const.ColumName.ATTR_NAME, Value = metadata.Name });
            parameterList.Add(new DbParameter { Name = Util.Const.ColumName.SUBMISSION_KEY, Value = submissionKey });
            parameterList.Add(new DbParameter { Name = Util.Const.ColumName.VALUE, Value = metadata.Value == null ? string.Empty : metadata.Value.Trim() });

            return _dbAccess.ExecuteNonQuery(query, parameterList) > 0;
        }

        /// <summary>
        /// Deletes every metadata row of the given submission; does nothing without DB access. The
        /// submission key is bound on a command object rather than through a parameter list.
        /// </summary>
        public void ClearMetadata(int submissionKey)
        {
            if (_dbAccess == null)
            {
                return;
            }

            var query = string.Format("delete from {0} where {1} = ?"
                                    , Util.Const.TableName.TBL_METADATA
                                    , Util.Const.ColumName.SUBMISSION_KEY);
            var cmd = _dbAccess.GetCommandInstance(query);
            cmd.AddParameter(Util.Const.ColumName.SUBMISSION_KEY, submissionKey);
            _dbAccess.ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Loads a dossier's submissions together with two counts from the grouped-submission
        /// table, which is joined twice. PRI counts links where the submission is the primary key,
        /// and NONPRI counts links where it is the non-primary key. Grouping by every selected
        /// submission column yields one row per submission. T is materialised by
        /// DB2Submission&lt;T&gt;, so it needs a parameterless constructor.
        /// </summary>
        public List<T> GetSubmissionsWithGroupedSubInfo<T>(long dossierKey, string dossierType = null) where T : Submission, new()
        {
            // The LEFT JOINs keep submissions that have no group link, giving them counts of zero.
            // Only whether each count is above zero is used later, so the row multiplication from
            // two joins does not change the outcome.
            var query = " SELECT S.{0}, S.{1}, S.{2}, S.{3}, S.{4}, S.{5}, S.{6}, S.{7}, S.{14}, S.{15}, S.{16}, S.{17}, COUNT(PR.{8}) PRI, COUNT(NPR.{9}) NONPRI " +
                        " FROM ({10} S LEFT JOIN {11} PR ON S.{0} = PR.{8}) LEFT JOIN {11} NPR ON S.{0} = NPR.{9} " +
                        " WHERE {12} = ? ";
                       
            // Submissions with a NULL dossier type match any requested type; only rows typed
            // differently are excluded.
            if (!string.IsNullOrEmpty(dossierType))
            {
                query += " AND ({17} IS NULL OR {17} = '" + EscapeSqlLiteral(dossierType) + "') ";
            }

            query += " GROUP BY S.{0}, S.{1}, S.{2}, S.{3}, S.{4}, S.{5}, S.{6}, S.{7}, S.{14}, S.{15}, S.{16}, S.{17} ";

            query = string.Format(query
                                    , Util.Const.ColumName.SUBMISSION_KEY //0
                                    , Util.Const.ColumName.DOSSIER_KEY //1
                                    , Util.Const.ColumName.SEQUENCE_NUMBER //2
                                    , Util.Const.ColumName.LAST_UPDATE_TIME //3
                                    , Util.Const.ColumName.APPLICATION_NAME //4
                                    , Util.Const.ColumName.ECTD_CONNECTION_KEY //5
                                    , Util.Const.ColumName.LAST_MODIFIED_DATE //6
                                    , Util.Const.ColumName.LAST_CACHED_DATE //7
                                    , Util.Const.ColumName.PRIMARY_SUBMISSION_KEY //8
                                    , Util.Const.ColumName.NON_PRIMARY_SUBMISSION_KEY //9
                                    , Util.Const.TableName.TBL_INDXSUBMISSION //10
                                    , Util.Const.TableName.TBL_GROUPEDSUBMISSION //11
                                    , Util.Const.ColumName.DOSSIER_KEY //12
                                    , dossierKey //13
                                    , Util.Const.ColumName.IND_INDEX //14
                                    , Util.Const.ColumName.IND_REGIONAL //15
                                    , Util.Const.ColumName.INACTIVE //16
                                    , Util.Const.ColumName.DOSSIER_TYPE); //17

            var iVwrDbCommand = _dbAccess.GetCommandInstance(query);
            iVwrDbCommand.AddParameter(Util.Const.ColumName.DOSSIER_KEY, dossierKey);

            // Logs the command at debug level before it runs.
            _log.DebugFormat("The query: {0}", iVwrDbCommand);
            var data = _dbAccess.ExecuteQuery(iVwrDbCommand);

            var submissions = new List<T>();
            if (data.Rows.Count != 0)
            {
                foreach (DataRow row in data.Rows)
                {
                    var s = DB2Submission<T>(row);
                    var pri = Util.Db2Int(row["PRI"]);
                    var nonPri = Util.Db2Int(row["NONPRI"]);

                    // PR takes precedence, so PRI=1 with NONPRI=2 yields PR. When both counts are
                    // zero, GroupedSubmissionType keeps whatever DB2Submission produced.
                    if (pri > 0)
                    {
                        s.GroupedSubmissionType = GroupedSubmissionType.PR;
                    }
                    else if (nonPri > 0)
                    {
                        s.GroupedSubmissionType = GroupedSubmissionType.NPR;
                    }
                    submissions.Add(s);
                }
            }
            return submissions;
        }

        /// <summary>
        /// Returns submissions of every dossier present in the archive-dossier table, across all
        /// dossiers, mapped row by row through DB2Submission.
        /// </summary>
        public List<Submission> GetAllSubmissions()
        {
            var query = string.Format("SELECT * FROM {0} WHERE {1} IN (SELECT {1} FROM {2})"
                                    ,Util.Const.TableName.TBL_INDXSUBMISSION
                                    ,Util.Const.ColumName.DOSSIER_KEY
                                    ,Util.Const.TableName.TBL_ARCHIVEDOSSIER);
            var data = _dbAccess.ExecuteQuery(query);
            var submissions = new List<Submission>();
            if (data.Rows.Count != 0)
            {
                foreach (DataRow row in data.Rows)
                {
                    submissions.Add(DB2Submission(row));
                }
            }
            return submissions;
        }

        /// <summary>
        /// Returns the dossier's submissions that were never cached, or were modified after their
        /// last caching, ordered by submission key. A positive topRecord caps the count, e.g. 50
        /// appends "OFFSET 0 ROWS FETCH FIRST 50 ROWS ONLY"; zero or a negative value returns all
        /// matches.
        /// </summary>
        public List<Submission> GetSubmissionsForCaching(long dossierKey, int topRecord = 0, string dossierType = null)
        {
            var submissions = new List<Submission>();

            if (_dbAccess == null)
            {
                return submissions;
            }

            string topRecordQuery = "";
            if (topRecord > 0)
            {
                // OFFSET/FETCH needs a preceding ORDER BY, which is why this clause is appended
                // after the ORDER BY at the end of the statement.
                topRecordQuery = string.Format("OFFSET 0 ROWS FETCH FIRST {0} ROWS ONLY", topRecord);
            }
            else
            {
                topRecordQuery = "";
            }

            // The join against the archive-dossier table restricts results to submissions whose
            // dossier exists there and exposes the dossier's own DossierType to the type filter
            // below.
            string sql = "SELECT * FROM " + Util.Const.TableName.TBL_INDXSUBMISSION + " s " +
                            " JOIN " + Util.Const.TableName.TBL_ARCHIVEDOSSIER + " d " +
                            " ON d.DossierKey = s.DossierKey " +
                            " WHERE d.DossierKey = ? AND (s.LastCachedDate is NULL OR s.LastCachedDate < s.LastModifiedDate)";

            if (!string.IsNullOrEmpty(dossierType))
            {
                var safeDossierType = EscapeSqlLiteral(dossierType);
                // A submission's own DossierType wins; only when it is NULL is the parent
                // dossier's type compared. For requested type "X", an untyped submission in an X
                // dossier is included, while a submission typed "Y" is excluded even inside an X
                // dossier.
                sql += " AND ((s.DossierType is NULL AND d.DossierType = '" + safeDossierType + "' ) OR s.DossierType = '" + safeDossierType + "')";
            }
            
            // The order by submission key is what makes the optional row cap take the lowest keys
            // first.
            sql = sql + " ORDER BY s.SubmissionKey " + topRecordQuery;

            var iVwrDbCommand = _dbAccess.GetCommandInstance(sql);
            iVwrDbCommand.AddParameter(Util.Const.ColumName.DOSSIER_KEY, dossierKey);
            var data = _dbAccess.ExecuteQuery(iVwrDbCommand);
            if (data.Rows.Count != 0)
            {
                foreach (DataRow row in data.Rows)
                {
                    Submission submission = DB2Submission(row);
                    submissions.Add(submission);
                }
            }
            return submissions;
        }

        /// <summary>
        /// Returns a dossier's submissions, optionally narrowed to given sequence numbers and/or a
        /// dossier type, and always sorted in memory by SequenceNumber.
        /// </summary>
        public List<Submission> GetArchivedSubmissions(long dossierKey, string[] inSubmissions = null, string dossierType = null)
        {
            var query = string.Format(" Select * from {0} where {1} = ?"
                                    , Util.Const.TableName.TBL_INDXSUBMISSION
                                    , Util.Const.ColumName.DOSSIER_KEY, dossierKey);

            if (!string.IsNullOrEmpty(dossierType))
            {
                query += " and (DossierType IS NULL OR DossierType = '" + EscapeSqlLiteral(dossierType) + "') ";
            }

            // When sequence numbers are supplied, the query is replaced as a whole, so the type
            // clause is rebuilt inside the replacement. Each number is quote-doubled and quoted,
            // e.g. {"0001","0002"} becomes '0001','0002'.
            if (inSubmissions != null && inSubmissions.Length > 0)
            {
                string sub = "'" + string.Join("','", inSubmissions.Select(EscapeSqlLiteral)) + "'";

                query = " Select * from VWR_Indx_Submission where DossierKey = ? and SequenceNumber in (" + sub + ") order by SequenceNumber";

                if (!string.IsNullOrEmpty(dossierType))
                {
                    query = " Select * from VWR_Indx_Submission where DossierKey = ? and SequenceNumber in (" + sub + ") and (DossierType IS NULL OR DossierType = '" + EscapeSqlLiteral(dossierType) + "') order by SequenceNumber";
                }

            }

            // Only the dossier key is bound; both query forms contain exactly one `?`.
            var iVwrDbCommand = _dbAccess.GetCommandInstance(query);
            iVwrDbCommand.AddParameter(Util.Const.ColumName.DOSSIER_KEY, dossierKey);

            var data = _dbAccess.ExecuteQuery(iVwrDbCommand);
            var submissions = new List<Submission>();
            if (data.Rows.Count != 0)
            {
                foreach (DataRow row in data.Rows)
                {
                    submissions.Add(DB2Submission(row));
                }
            }
            // The in-memory sort applies to both query forms, including the one without an ORDER
            // BY.
            return submissions.OrderBy(x => x.SequenceNumber).ToList();
        }

        /// <summary>
        /// Returns submissions for an eCTD connection key and application name, optionally limited
        /// to listed sequence numbers, sorted by SequenceNumber.
        /// </summary>
        public List<Submission> GetInprogressSubmissions(int connectionKey, string applicationName, string[] inSubmissions = null)
        {
            var query = string.Format(" Select * from {0} where {1} = ? and {3} = ? "
                                    , Util.Const.TableName.TBL_INDXSUBMISSION
                                    , Util.Const.ColumName.ECTD_CONNECTION_KEY, connectionKey, Util.Const.ColumName.APPLICATION_NAME);
            // The replacement query keeps the same two `?` markers, so the parameter list below
            // serves both forms.
            if (inSubmissions != null && inSubmissions.Length > 0)
            {
                string sub = "'" + string.Join("','", inSubmissions.Select(EscapeSqlLiteral)) + "'";

                query = string.Format(" Select * from {0} where {1} = ? and {3} = ? and {4} in ({5})"
                                    , Util.Const.TableName.TBL_INDXSUBMISSION
                                    , Util.Const.ColumName.ECTD_CONNECTION_KEY, connectionKey, Util.Const.ColumName.APPLICATION_NAME, Util.Const.ColumName.SEQUENCE_NUMBER, sub);

            }

            // Binding order matches the markers: connection key first, then application name.
            var parameterList = new List<DbParameter>();
            parameterList.Add(new DbParameter { Name = Util.Const.ColumName.ECTD_CONNECTION_KEY, Value = connectionKey });
            parameterList.Add(new DbParameter { Name = Util.Const.ColumName.APPLICATION_NAME, Value = applicationName });

            var data = _dbAccess.ExecuteQuery(query, parameterList);
            var submissions = new List<Submission>();
            if (data.Rows.Count != 0)
            {
                foreach (DataRow row in data.Rows)
                {
                    submissions.Add(DB2Submission(row));
                }
            }
            return submissions.OrderBy(e => e.SequenceNumber).ToList();
        }

        /// <summary>
        /// Returns the submission with the given key. When no row matches, a new empty Submission
        /// is returned rather than null; if several rows matched, the last one read would be kept.
        /// </summary>
        public Submission GetSubmissionByKey(long subKey)
        {
            var query = string.Format(" Select * from {0} where {1} = ? "
                                    , Util.Const.TableName.TBL_INDXSUBMISSION
                                    , Util.Const.ColumName.SUBMISSION_KEY);

            var iVwrDbCommand = _dbAccess.GetCommandInstance(query);
            iVwrDbCommand.AddParameter(Util.Const.ColumName.SUBMISSION_KEY, subKey);
            var data = _dbAccess.ExecuteQuery(iVwrDbCommand);

            var result = new Submission();
            if (data.Rows.Count != 0)
            {
                foreach (DataRow row in data.Rows)
                {
                    result = DB2Submission(row);
                }
            }

            return result;
        }

        #region Inprogress or Archived Dossier

        /// <summary>
        /// Sets the dossier's SequenceCount to the number of its submission rows, e.g. a dossier
        /// with three rows gets 3. Returns true when the dossier row was updated and false without
        /// DB access. Exceptions are logged and rethrown to the caller.
        /// </summary>
        public bool UpdateSequenceCount(long dossierKey)
        {
            bool result = false;

            if (_dbAccess != null)
            {
                try
                {
                    string query = string.Empty;
                    // The dossier key is written into the count subquery as a numeric literal, so
                    // only the outer WHERE uses the bound parameter.
                    string countSubQuery = string.Format("SELECT COUNT({0}) FROM {1} WHERE {2} = {3}"
                                                            , Util.Const.ColumName.SUBMISSION_KEY
                                                            , Util.Const.TableName.TBL_INDXSUBMISSION
                                                            , Util.Const.ColumName.DOSSIER_KEY
                                                            , dossierKey);

                    query = string.Format(" UPDATE {0} SET {1} = ({2}) WHERE {3} = ? "
                                                        , Util.Const.TableName.TBL_ARCHIVEDOSSIER
                                                        , Util.Const.ColumName.SEQUENCE_COUNT
                                                        , countSubQuery
                                                        , Util.Const.ColumName.DOSSIER_KEY, dossierKey);

                    var iVwrDbCommand = _dbAccess.GetCommandInstance(query);
                    iVwrDbCommand.AddParameter(Util.Const.ColumName.DOSSIER_KEY, dossierKey);

                    result = _dbAccess.ExecuteNonQuery(iVwrDbCommand) > 0;
                }
                catch (Exception ex)
                {
                    _log.ErrorFormat("Failed to update SequenceCount of Dossier. {0}", ex.Message);
                    throw ex;
                }
            }
            return result;
        }

        /// <summary>
        /// Adds an in-progress submission identified by connection key and application name.
        /// Returns -1 without DB access or when ContainSubmission already finds the dossier and
        /// sequence pair; otherwise returns the affected row count. On success it writes the new
        /// SubmissionKey into the passed object and runs the dossier workflow check.
        /// </summary>
        public int InsertInprogressSubmission(Submission submission, long userId)
        {
            if (_dbAccess == null || this.ContainSubmission(submission.DossierKey, submission.SequenceNumber))
            {
                return -1;
            }

            // The connection key and dossier key go in as literals. LastUpdateTime and
            // LastModifiedDate are both filled from LastModifiedDate.
            var query = string.Format("Insert into {0} ({1},{2},{3},{4},{5},{6}) select {7},?,?,?,?,{8}"
                                    , Util.Const.TableName.TBL_INDXSUBMISSION
                                    , Util.Const.ColumName.ECTD_CONNECTION_KEY, Util.Const.ColumName.APPLICATION_NAME, Util.Const.ColumName.SEQUENCE_NUMBER, Util.Const.ColumName.LAST_UPDATE_TIME, Util.Const.ColumName.LAST_MODIFIED_DATE, Util.Const.ColumName.DOSSIER_KEY
                                    , submission.ConnectionKey, submission.DossierKey);

            // The six `?` markers are bound in order: application name, sequence number and the
            // two dates for the select list, then dossier key and sequence number for the guard
            // subquery.
            var parameterList = new List<DbParameter>();
            parameterList.Add(new DbParameter { Name = Util.Const.ColumName.APPLICATION_NAME, Value = submission.ApplicationName });
            parameterList.Add(new DbParameter { Name = Util.Const.ColumName.SEQUENCE_NUMBER, Value = submission.SequenceNumber });
            parameterList.Add(new DbParameter { Name = Util.Const.ColumName.LAST_UPDATE_TIME, Value = Util.DotnetDateToSqlDate(submission.LastModifiedDate) });
            parameterList.Add(new DbParameter { Name = Util.Const.ColumName.LAST_MODIFIED_DATE, Value = Util.DotnetDateToSqlDate(submission.LastModifiedDate) });

            // The guard makes the SELECT yield no row when the dossier and sequence pair already
            // exists, so a duplicate arriving after the ContainSubmission check inserts nothing
            // and returns 0.
            string subQuery = string.Format(" where ((SELECT COUNT({0}) FROM {1} WHERE {2} = ? AND {3} = ?) = 0)"
                                                , Util.Const.ColumName.SUBMISSION_KEY
                                                , Util.Const.TableName.TBL_INDXSUBMISSION
                                                , Util.Const.ColumName.DOSSIER_KEY
                                                , Util.Const.ColumName.SEQUENCE_NUMBER);
            parameterList.Add(new DbParameter { Name = Util.Const.ColumName.DOSSIER_KEY, Value = submission.DossierKey });
            parameterList.Add(new DbParameter { Name = Util.Const.ColumName.SEQUENCE_NUMBER, Value = submission.SequenceNumber });

            // A SELECT without FROM is rejected on Oracle, so for an Oracle provider " from dual"
            // is placed before the guard's WHERE.
            if (_dbAccess.GetConnectionInstance().Provider.IndexOf("ORACLE", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                subQuery = " from dual" + subQuery;
            }
            query = query + subQuery;

            var result = _dbAccess.ExecuteNonQuery(query, parameterList);

            // Reads back the key generated for the new row by dossier and sequence number; when
            // several rows match, the first row's key is taken.
            if (result > 0)
            {
                //Update SubmissionKey
                query = string.Format("Select {0} from {1} where {2} = {3} and {4} = ? "
                                        , Util.Const.ColumName.SUBMISSION_KEY
                                        , Util.Const.TableName.TBL_INDXSUBMISSION
                                        , Util.Const.ColumName.DOSSIER_KEY, submission.DossierKey, Util.Const.ColumName.SEQUENCE_NUMBER);

                parameterList = new List<DbParameter>();
                parameterList.Add(new DbParameter { Name = Util.Const.ColumName.SEQUENCE_NUMBER, Value = submission.SequenceNumber });
                var data = _dbAccess.ExecuteQuery(query, parameterList);
                if (data.Rows.Count >= 1)
                {
                    submission.SubmissionKey = Util.Db2Int(data.Rows[0][Util.Const.ColumName.SUBMISSION_KEY]);
                }
            }

            // Runs only after a real insert; a guarded no-op leaves the workflow untouched.
            if (result > 0)
            {
                this.UpdateDossierWorkflowStatus(submission.DossierKey, userId);
            }

            return result;
        }

        /// <summary>
        /// Adds an archived submission with its index and regional object ids and dossier type;
        /// connection key and application name are not set. It follows the same -1, guard, key
        /// read-back and workflow steps as the in-progress insert.
        /// </summary>
        public int InsertSubmission(Submission submission, long userId)
        {
            if (_dbAccess == null || this.ContainSubmission(submission.DossierKey, submission.SequenceNumber))
            {
                return -1;
            }

            // {7} places the dossier key as a literal first select value; {8} appends the
            // DossierType column after the IND_REGIONAL column.
            var query = string.Format("Insert into {0} ({1},{2},{3},{4},{5},{6},{8}) select {7},?,?,?,?,?,?"
                                    , Util.Const.TableName.TBL_INDXSUBMISSION
                                    , Util.Const.ColumName.DOSSIER_KEY, Util.Const.ColumName.SEQUENCE_NUMBER, Util.Const.ColumName.LAST_UPDATE_TIME, Util.Const.ColumName.LAST_MODIFIED_DATE, Util.Const.ColumName.IND_INDEX, Util.Const.ColumName.IND_REGIONAL
                                    , submission.DossierKey, Util.Const.ColumName.DOSSIER_TYPE);

            var parameterList = new List<DbParameter>();
            parameterList.Add(new DbParameter { Name = Util.Const.ColumName.SEQUENCE_NUMBER, Value = submission.SequenceNumber });
            parameterList.Add(new DbParameter { Name = Util.Const.ColumName.LAST_UPDATE_TIME, Value = Util.DotnetDateToSqlDate(submission.LastModifiedDate) });
            parameterList.Add(new DbParameter { Name = Util.Const.ColumName.LAST_MODIFIED_DATE, Value = Util.DotnetDateToSqlDate(submission.LastModifiedDate) });
            // Missing object ids and a missing dossier type are bound as DBNull.Value so the
            // columns are stored as SQL NULL.
            parameterList.Add(new DbParameter { Name = Util.Const.ColumName.IND_INDEX, Value = submission.IndexObjectId != null ? submission.IndexObjectId : DBNull.Value });
            parameterList.Add(new DbParameter { Name = Util.Const.ColumName.IND_REGIONAL, Value = submission.RegionalObjectId != null ? submission.RegionalObjectId : DBNull.Value });
            parameterList.Add(new DbParameter { Name = Util.Const.ColumName.DOSSIER_TYPE, Value = submission.DossierType != null ? submission.DossierType : DBNull.Value });

            // Here the dossier key is a literal inside the guard, so only the sequence number is
            // bound for it, making seven `?` in total.
            string subQuery = string.Format(" where ((SELECT COUNT({0}) FROM {1} WHERE {2} = {3} AND {4} = ?) = 0)"
                                                , Util.Const.ColumName.SUBMISSION_KEY
                                                , Util.Const.TableName.TBL_INDXSUBMISSION
                                                , Util.Const.ColumName.DOSSIER_KEY
                                                , submission.DossierKey
                                                , Util.Const.ColumName.SEQUENCE_NUMBER);
            parameterList.Add(new DbParameter { Name = Util.Const.ColumName.SEQUENCE_NUMBER, Value = submission.SequenceNumber });

            if (_dbAccess.GetConnectionInstance().Provider.IndexOf("ORACLE", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                subQuery = " from dual" + subQuery;
            }
            query = query + subQuery;
            var result = _dbAccess.ExecuteNonQuery(query, parameterList);


            if (result > 0)
            {
                //Update SubmissionKey
                query = string.Format("Select {0} from {1} where {2} = {3} and {4} = ?"
                                        , Util.Const.ColumName.SUBMISSION_KEY
                                        , Util.Const.TableName.TBL_INDXSUBMISSION
                                        , Util.Const.ColumName.DOSSIER_KEY, submission.DossierKey, Util.Const.ColumName.SEQUENCE_NUMBER);

                parameterList = new List<DbParameter>();
                parameterList.Add(new DbParameter { Name = Util.Const.ColumName.SEQUENCE_NUMBER, Value = submission.SequenceNumber });
                var data = _dbAccess.ExecuteQuery(query, parameterList);
                if (data.Rows.Count >= 1)
                {
                    submission.SubmissionKey = Util.Db2Int(data.Rows[0][Util.Const.ColumName.SUBMISSION_KEY]);
                }
            }

            if (result > 0)
            {
                this.UpdateDossierWorkflowStatus(submission.DossierKey, userId);
            }

            return result;
        }

        /// <summary>
        /// After a submission is added, moves a dossier whose Dossier-type workflow is Published
        /// back to Draft as an automatic transition recorded under userId; any other status is left
        /// alone. Errors are logged and swallowed, so the insert result still reaches the caller.
        /// </summary>
        private void UpdateDossierWorkflowStatus(long dossierKey, long userId)
        {
            try
            {
                var statusByDossier = GetListWorkflowStatusByDossier(dossierKey);

                var dossierStatus = statusByDossier
                    .FirstOrDefault(i => !string.IsNullOrEmpty(i.Type) && int.Parse(i.Type) == (int)WorkflowType.Dossier);

                if (dossierStatus != null && dossierStatus.Status == WorkflowStatusEnum.Published)
                {
                    // OldStatus records the Published state being left; SubmissionNumber and
                    // WorkflowKey are null because the transition applies to the dossier as a
                    // whole.
                    var workflowMoveTo = new WorkflowStatusInsertUpdate
                    {
                        DossierKey = dossierKey,
                        SubmissionNumber = null,
                        WorkflowType = WorkflowType.Dossier,
                        WorkflowStatus = WorkflowStatusEnum.Draft,
                        OldStatus = dossierStatus.Status,
                        WorkflowKey = null,
                        IsAutoTransition = true
                    };
                    this.InsertUpdateWorkflowStatus(workflowMoveTo, userId);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Error when trying to run function GetListWorkflowStatusByDossier.", ex);
            }
        }

        /// <summary>
        /// Finds archive dossiers that share a name and a source: the repository key when set,
        /// otherwise the eCTD connection key. It returns every dossier in such a group except the
        /// one with the lowest DossierKey. For example, three dossiers named "A" with RepositoryKey
        /// 7 and keys 10, 12 and 15 yield 12 and 15.
        /// </summary>
        public List<Entity.DossierView.Dossier> GetDuplicateDossier()
        {
            var result = new List<Entity.DossierView.Dossier>();

            if (_dbAccess == null)
            {
                return result;
            }

            try
            {
                // A dossier with both keys is partitioned under its repository key. Dossiers with
                // neither key get 'None' and are filtered out, so they are never reported.
                var query = @"WITH base AS (
                      SELECT t.*,
                             CASE
                               WHEN t.RepositoryKey IS NOT NULL THEN 'Repository'
                               WHEN t.EctdConnectionKey IS NOT NULL THEN 'Ectd'
                               ELSE 'None'
                             END AS dup_type,
                             COALESCE(t.RepositoryKey, t.EctdConnectionKey) AS key_value
                      FROM VWR_ARCHIVEDOSSIER t
                    ), ranked AS (
                      SELECT b.*,
                             ROW_NUMBER() OVER (PARTITION BY b.DossierName, b.dup_type, b.key_value ORDER BY b.DossierKey ASC) AS rn,
                             COUNT(*) OVER (PARTITION BY b.DossierName, b.dup_type, b.key_value) AS dup_count
                      FROM base b
                    )
                    SELECT *
                    FROM ranked
                    WHERE dup_type IN ('Repository', 'Ectd')
                      AND key_value IS NOT NULL
                      AND dup_count > 1
                      AND rn > 1
                    ORDER BY DossierName, dup_type, key_value, DossierKey";

                var iVwrDbCommand = _dbAccess.GetCommandInstance(query);
                var dt = _dbAccess.ExecuteQuery(iVwrDbCommand);

                if (dt.Rows.Count != 0)
                {
                    // The repository and connection lookups are loaded once, and only when there
                    // are rows, then shared by every DbToDossier call. Rows that map to null are
                    // skipped.
                    var archiveRepositories = RepositorySettingsDBAccess.GetAllArchiveRepository(false);
                    var ectdConnections = ConnectionManagerDBAccess.GetAllUnDeletedConnections(true);
                    foreach (DataRow row in dt.Rows)
                    {
                        var dossier = this.DbToDossier(archiveRepositories, ectdConnections, row);
                        if (dossier == null)
                        {
                            continue;
                        }
                        result.Add(dossier);
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the error is logged and the list is returned with whatever was added
                // before the exception.
                _log.Error("GetDuplicateDossier: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Deletes a submission in three steps: its metadata rows, then its grouped-submission
        /// rows, then the submission row itself. Grouped rows are found only through the role in
        /// GroupedSubmissionType, as set by GetSubmissionsWithGroupedSubInfo. A PR submission loses
        /// links where it is primary, an NPR submission those where it is non-primary, and with
        /// neither value set no grouped rows are touched.
        /// </summary>
        public void RemoveSubmission(Submission submission)
        {
            if (_dbAccess == null || submission == null)
            {
                return;
            }
            var query = string.Format("delete from {0} where {1} = ?"
                                    , Util.Const.TableName.TBL_METADATA
                                    , Util.Const.ColumName.SUBMISSION_KEY, submission.SubmissionKey);
            var cmd = _dbAccess.GetCommandInstance(query);
            cmd.AddParameter(Util.Const.ColumName.SUBMISSION_KEY, submission.SubmissionKey);
            _dbAccess.ExecuteNonQuery(cmd);

            //delete grouped submission
            DataTable dtOldValues = null;
            // Collects the group-row keys first and then deletes each row by key.
            if (submission.GroupedSubmissionType == GroupedSubmissionType.PR)
            {
                query = string.Format("SELECT {0} FROM {1} WHERE {2} = ? AND {0} IS NOT NULL"
                                                , Util.Const.ColumName.GROUP_SUB_KEY
                                                , Util.Const.TableName.TBL_GROUPEDSUBMISSION
                                                , Util.Const.ColumName.PRIMARY_SUBMISSION_KEY);
                cmd = _dbAccess.GetCommandInstance(query);
                cmd.AddParameter(Util.Const.ColumName.PRIMARY_SUBMISSION_KEY, submission.SubmissionKey);
                dtOldValues = _dbAccess.ExecuteQuery(cmd);
            }
            else if (submission.GroupedSubmissionType == GroupedSubmissionType.NPR)
            {
                query = string.Format("SELECT {0} FROM {1} WHERE {2} = ? AND {0} IS NOT NULL"
                                                , Util.Const.ColumName.GROUP_SUB_KEY
                                                , Util.Const.TableName.TBL_GROUPEDSUBMISSION
                                                , Util.Const.ColumName.NON_PRIMARY_SUBMISSION_KEY);
                cmd = _dbAccess.GetCommandInstance(query);
                cmd.AddParameter(Util.Const.ColumName.NON_PRIMARY_SUBMISSION_KEY, submission.SubmissionKey);
                dtOldValues = _dbAccess.ExecuteQuery(cmd);
            }

            if (dtOldValues != null && dtOldValues.Rows.Count > 0)
            {
                foreach (DataRow row in dtOldValues.Rows)
                {
                    // An empty key text, which is also what DBNull converts to, is skipped rather
                    // than passed to the delete.
                    if (!String.IsNullOrEmpty(row[0].ToString()))
                    {
                        query = string.Format("delete from {0} where {1} = ?"
                                                        , Util.Const.TableName.TBL_GROUPEDSUBMISSION
                                                        , Util.Const.ColumName.GROUP_SUB_KEY);
                        cmd = _dbAccess.GetCommandInstance(query);
                        cmd.AddParameter(Util.Const.ColumName.GROUP_SUB_KEY, row[0]);
                        _dbAccess.ExecuteNonQuery(cmd);
                    }
                }
            }

            // The submission row is removed last, after the rows that refer to its key.
            query = string.Format("delete from {0} where {1} = ?"
                                   , Util.Const.TableName.TBL_INDXSUBMISSION
                                   , Util.Const.ColumName.SUBMISSION_KEY, submission.SubmissionKey);
            cmd = _dbAccess.GetCommandInstance(query);
            cmd.AddParameter(Util.Const.ColumName.SUBMISSION_KEY, submission.SubmissionKey);
            _dbAccess.ExecuteNonQuery(cmd);
        }
        #endregion // Inprogress or Archived Dossier

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' SQL literal, e.g. it's becomes
        /// it''s; null is returned as null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion // Methods
    }
}

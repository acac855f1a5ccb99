/*
 * Reads and writes state columns on dossier rows and their submissions: machine claims for caching
 * and validation, last-opened and last-caching dates, the inactive flag, and cache resets for a
 * whole archive repository. It also runs dossier lookups that turn result rows into Dossier or
 * DossierItem objects. Every query runs through the shared _dbAccess, and "?" placeholders are
 * bound by position, so each parameter list is built in the same order as the placeholders in its
 * SQL. The claim methods pair up: UpdateDossierCachingBy or UpdateDossierValidatedBy sets or
 * clears a machine name, and GetDossierUpdatingBy or GetDossierValidatedBy reads it back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using log4net;
using VELTATIA.TRS.Viewer.AdvancedSearch.Entity;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.Job;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.NonEctd.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Administration.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;


namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    public partial class DossierDBAccess : GeneralDBAccess, IDossierDBAccess, global::VELTATIA.TRS.Viewer.DataAccess.Interface.IDbTransaction
    {
        /// <summary>
        /// Claims or releases the caching slot on one dossier by machine name. A non-empty name
        /// sets UpdatingBy and UpdatedDate only where the slot is free or already held by that
        /// name. For example, with "WS01", a row held by "WS02" is left as it is. The method
        /// returns -1 when there is no accessor or the statement throws.
        /// </summary>
        public int UpdateDossierCachingBy(long dossierKey, string machineName)
        {
			if (_dbAccess == null)
			{
				return -1;
			}
			// The using block disposes _dbAccess when the method leaves, whether it returns
			// normally or through the catch.
			using (_dbAccess)
			{
				try
				{
					string sql;
					List<DbParameter> p = new List<DbParameter>();
					if (!string.IsNullOrEmpty(machineName))
					{
						// The placeholders run UpdatingBy, UpdatedDate, DossierKey and then the
						// condition value. The four parameters below are added in that order.
						sql = string.Format("UPDATE {0} SET {1} = ?, {3} = ? WHERE {2} = ? AND ({1} IS NULL OR {1} = ?)", Tables.DOSSIER, DOSSIER_FIELD.UpdatingBy, DOSSIER_FIELD.DossierKey, DOSSIER_FIELD.UpdatedDate);
						p.Add(new DbParameter { Name = DOSSIER_FIELD.UpdatingBy, Value = machineName });
						p.Add(new DbParameter { Name = DOSSIER_FIELD.UpdatedDate, Value = Util.DotnetDateToSqlDate(DateTime.Now) });
						p.Add(new DbParameter { Name = DOSSIER_FIELD.DossierKey, Value = dossierKey });
						p.Add(new DbParameter { Name = "UpdatingByCondition", Value = machineName });
					}
					else
					{
						// On release, the WHERE clause has no IS NULL branch, so a machine can
						// only clear a claim whose UpdatingBy equals its own name.
						sql = string.Format("UPDATE {0} SET {1} = ?, {3} = ? WHERE {2} = ? AND {1} = ?", Tables.DOSSIER, DOSSIER_FIELD.UpdatingBy, DOSSIER_FIELD.DossierKey, DOSSIER_FIELD.UpdatedDate);
						p.Add(new DbParameter { Name = DOSSIER_FIELD.UpdatingBy, Value = DBNull.Value });
						p.Add(new DbParameter { Name = DOSSIER_FIELD.UpdatedDate, Value = DBNull.Value });
						p.Add(new DbParameter { Name = DOSSIER_FIELD.DossierKey, Value = dossierKey });
						// The condition uses this process's machine name, not the empty argument.
						p.Add(new DbParameter { Name = "UpdatingByCondition", Value = Environment.MachineName });
					}

					return _dbAccess.ExecuteNonQuery(sql, p);
				}
				catch
				{
					return -1;
				}
			}
		}

		/// <summary>
		/// Reads the ValidatedBy column of one dossier. It returns null when there is no accessor,
		/// no matching row or any exception. A row whose column is DBNull gives an empty string,
		/// because DBNull.ToString returns String.Empty.
		/// </summary>
		public string GetDossierValidatedBy(long dossierKey)
		{
			if (_dbAccess == null)
			{
				return null;
			}
			using (_dbAccess)
			{
				try
				{
					if (_dbAccess == null)
					{
						return null;
					}
					string sql = string.Format("Select * from {0} where {1} = ? ", Tables.DOSSIER, DOSSIER_FIELD.DossierKey);
					IVwrDbCommand cmd = _dbAccess.GetCommandInstance(sql);
					cmd.AddParameter(DOSSIER_FIELD.DossierKey, dossierKey);
					DataTable tblDossiers = _dbAccess.ExecuteQuery(cmd);
					if (tblDossiers.Rows.Count == 0)
					{
						return null;
					}
					// Only the first row is read; DossierKey is expected to match at most one row.
					return tblDossiers.Rows[0][DOSSIER_FIELD.ValidatedBy].ToString();
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Works the same way as UpdateDossierCachingBy but on ValidatedBy and ValidatedDate. A
		/// non-empty name claims the slot if it is free or already held by that name. An empty name
		/// clears both columns only where ValidatedBy equals Environment.MachineName.
		/// </summary>
		public int UpdateDossierValidatedBy(long dossierKey, string machineName)
		{
			if (_dbAccess == null)
			{
				return -1;
			}
			using (_dbAccess)
			{
				try
				{
					string sql;
					List<DbParameter> p = new List<DbParameter>();
					if (!string.IsNullOrEmpty(machineName))
					{
						// Placeholder order is ValidatedBy, ValidatedDate, DossierKey, condition,
						// which matches the order of the parameter list.
						sql = string.Format("UPDATE {0} SET {1} = ?, {3} = ? WHERE {2} = ? AND ({1} IS NULL OR {1} = ?)", Tables.DOSSIER, DOSSIER_FIELD.ValidatedBy, DOSSIER_FIELD.DossierKey, DOSSIER_FIELD.ValidatedDate);
						p.Add(new DbParameter { Name = DOSSIER_FIELD.ValidatedBy, Value = machineName });
						p.Add(new DbParameter { Name = DOSSIER_FIELD.ValidatedDate, Value = Util.DotnetDateToSqlDate(DateTime.Now) });
						p.Add(new DbParameter { Name = DOSSIER_FIELD.DossierKey, Value = dossierKey });
						p.Add(new DbParameter { Name = "ValidatedByCondition", Value = machineName });
					}
					else
					{
						sql = string.Format("UPDATE {0} SET {1} = ?, {3} = ? WHERE {2} = ? AND {1} = ?", Tables.DOSSIER, DOSSIER_FIELD.ValidatedBy, DOSSIER_FIELD.DossierKey, DOSSIER_FIELD.ValidatedDate);
						p.Add(new DbParameter { Name = DOSSIER_FIELD.ValidatedBy, Value = DBNull.Value });
						p.Add(new DbParameter { Name = DOSSIER_FIELD.ValidatedDate, Value = DBNull.Value });
						p.Add(new DbParameter { Name = DOSSIER_FIELD.DossierKey, Value = dossierKey });
						p.Add(new DbParameter { Name = "ValidatedByCondition", Value = Environment.MachineName });
					}

					return _dbAccess.ExecuteNonQuery(sql, p);
				}
				catch
				{
					return -1;
				}
			}
		}

        /// <summary>
        /// Update dossier last opened date in database.
        /// </summary>
        public int UpdateDossierLastOpenedDate(long dossierKey, DateTime lastOpendate)
        {
            if (_dbAccess == null)
                return -1;

            // The WHERE column is written as the literal DossierKey, not taken from DOSSIER_FIELD.
            var sql = string.Format("UPDATE {0} SET {1}= ? WHERE DossierKey = ?", Tables.DOSSIER, DOSSIER_FIELD.LastOpenedDate);
            var para = new List<DbParameter>();
            para.Add(new DbParameter { Name = DOSSIER_FIELD.LastOpenedDate, Value = Util.DotnetNullableDateToSqlDate(lastOpendate) });
            para.Add(new DbParameter { Name = DOSSIER_FIELD.DossierKey, Value = dossierKey });

            return _dbAccess.ExecuteNonQuery(sql, para);
        }

        /// <summary>
        /// Update dossier last caching date in database.
        /// </summary>
        public int UpdateLastCachingDateForDossier(long dossierKey, DateTime lastCachedate)
        {
            if (_dbAccess == null)
                return -1;

            // Only {0} and {1} appear in the format string, so the date and key arguments do not
            // reach the SQL text; both values are sent as parameters.
            var sql = string.Format("UPDATE {0} SET {1}= ? WHERE DossierKey = ?", Tables.DOSSIER, DOSSIER_FIELD.LastCachingDate, lastCachedate, dossierKey);
            var para = new List<DbParameter>();
            para.Add(new DbParameter { Name = DOSSIER_FIELD.LastCachingDate, Value = Util.DotnetNullableDateToSqlDate(lastCachedate) });
            para.Add(new DbParameter { Name = DOSSIER_FIELD.DossierKey, Value = dossierKey });

            return _dbAccess.ExecuteNonQuery(sql, para);
        }


        /// <summary>
        /// Reset caching state of dossiers and their submissions in an archive repository.
        /// </summary>
        public int RefreshDossiersInArchiveRepository(ArchiveRepository repository)
        {
            // The result stays -1 when there is no accessor. When the dossier update affects 0
            // rows, the method returns that 0 and skips the submission step.
            int totalRowUpdate = -1;
            if (_dbAccess != null)
            {
                string sql = string.Format("Update {0} set {1}=?, {2}=? where {3}=?", Tables.DOSSIER,
                                    DOSSIER_FIELD.LastCachingDate,
                                    DOSSIER_FIELD.UpdatingBy,
                                    DOSSIER_FIELD.RepositoryKey);

                var para = new List<DbParameter>();
                para.Add(new DbParameter() { Value = DBNull.Value, Name = DOSSIER_FIELD.LastCachingDate });
                para.Add(new DbParameter() { Value = DBNull.Value, Name = DOSSIER_FIELD.UpdatingBy });
                para.Add(new DbParameter() { Value = repository.Key, Name = DOSSIER_FIELD.RepositoryKey });
                // This method does not catch exceptions. A null repository throws at
                // repository.Key before any SQL runs.
                totalRowUpdate = _dbAccess.ExecuteNonQuery(sql, para);

                if (totalRowUpdate > 0)
                {
                    // The subquery selects every dossier key in the repository, so submissions are
                    // matched by repository through their dossier and not by a key list built in
                    // memory.
                    sql = string.Format("UPDATE {0} SET {1} = ? WHERE {2} IN (SELECT D.{2} FROM {3} D WHERE D.{4} = ?)",
                                    Tables.SUBMISSIONS, SUBMISSION_FIELD.LastCachedDate, SUBMISSION_FIELD.DossierKey, Tables.DOSSIER, DOSSIER_FIELD.RepositoryKey);

                    para = new List<DbParameter>();
                    para.Add(new DbParameter() { Value = DBNull.Value, Name = SUBMISSION_FIELD.LastCachedDate });
                    para.Add(new DbParameter() { Value = repository.Key, Name = DOSSIER_FIELD.RepositoryKey });
                    // When the second step runs, its result replaces the dossier count. The caller
                    // therefore sees the submission update's result, not the sum of both.
                    totalRowUpdate = _dbAccess.ExecuteNonQuery(sql, para);
                }
            }
            return totalRowUpdate;
        }


        /// <summary>
        /// Mirrors GetDossierValidatedBy but reads UpdatingBy. It returns null on no accessor, no
        /// row or any exception, and an empty string when the column is DBNull.
        /// </summary>
        public string GetDossierUpdatingBy(long dossierKey)
        {
            if (_dbAccess == null)
            {
                return null;
            }
            using (_dbAccess)
            {
                try
                {
                    if (_dbAccess == null)
                    {
                        return null;
                    }
                    string sql = string.Format("Select * from {0} where {1} = ? ", Tables.DOSSIER, DOSSIER_FIELD.DossierKey);
                    IVwrDbCommand cmd = _dbAccess.GetCommandInstance(sql);
                    cmd.AddParameter(DOSSIER_FIELD.DossierKey, dossierKey);
                    DataTable tblDossiers = _dbAccess.ExecuteQuery(cmd);
                    if (tblDossiers.Rows.Count == 0)
                    {
                        return null;
                    }
                    return tblDossiers.Rows[0][DOSSIER_FIELD.UpdatingBy].ToString();
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the dossier type and passes out its repository key and eCTD connection key.
        /// Values are read only when exactly one row matches. Otherwise, including when there is no
        /// accessor, both keys are 0 and the type is an empty string.
        /// </summary>
        public string GetDossierType(long dossierKey, out long repositoryKey, out long connectionKey)
        {
            if (_dbAccess != null)
            {
                string sql = string.Format("select {1},{2},{4} from {0} where {3} = ?", Tables.DOSSIER, DOSSIER_FIELD.RepositoryKey,
                    DOSSIER_FIELD.ECTDConnectionKey, DOSSIER_FIELD.DossierKey, DOSSIER_FIELD.DossierType);
                IVwrDbCommand cmd = _dbAccess.GetCommandInstance(sql);
                cmd.AddParameter(DOSSIER_FIELD.DossierKey, dossierKey);

                DataTable tblDossier = _dbAccess.ExecuteQuery(cmd);
                if (tblDossier.Rows.Count == 1)
                {
                    // Both keys go through Util.Db2Long and the type through Util.Db2String,
                    // rather than direct casts.
                    repositoryKey = Util.Db2Long(tblDossier.Rows[0][DOSSIER_FIELD.RepositoryKey]);
                    connectionKey = Util.Db2Long(tblDossier.Rows[0][DOSSIER_FIELD.ECTDConnectionKey]);

                    string dossierType = Util.Db2String(tblDossier.Rows[0][DOSSIER_FIELD.DossierType]);

                    return dossierType;
                }
            }
            repositoryKey = 0;
            connectionKey = 0;
            return string.Empty;
        }

        /// <summary>
        /// Finds keys whose submissions match every metadata pair in the hashtable, through one
        /// SELECT per pair joined with INTERSECT. keyType is placed into the SQL as a column name
        /// and also chooses how the result is keyed. An empty hashtable or a missing accessor
        /// returns an empty dictionary.
        /// </summary>
        public Dictionary<string, string> GetDossierKeyOrConKeyList(Hashtable metadatas, string keyType)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            if (_dbAccess == null || metadatas.Count == 0)
            {
                return result;
            }

            string sql = string.Empty;

            var para = new List<DbParameter>();

            // The foreach casts each hashtable key to string, so the hashtable keys are
            // attribute-name keys held as strings.
            foreach (string item in metadatas.Keys)
            {
                // Each value is lowercased and compared with LIKE against Lower(B.Value), so a
                // value may carry % wildcards. The attribute must match exactly. Each pass adds a
                // value parameter and then an attribute parameter, matching the two placeholders.
                sql += string.Format("Select distinct {0},{1} from {2} A,{3} B where {0} IS NOT NULL and  A.{4} = B.{4} and Lower(B.{5}) like ? and B.{6}= ? intersect ",
                    keyType, SUBMISSION_FIELD.ApplicationName, Tables.SUBMISSIONS, Tables.METADATAS, SUBMISSION_FIELD.SubmissionKey, METADATA_FIELD.Value, METADATA_FIELD.AttrNameKey);

                para.Add(new DbParameter() { Name = METADATA_FIELD.Value, Value = metadatas[item].ToString().ToLower() });
                para.Add(new DbParameter() { Name = METADATA_FIELD.AttrNameKey, Value = item });
            }
            // Strips the trailing "intersect ", which is 10 characters. With two pairs the text
            // "S1 intersect S2 intersect " becomes "S1 intersect S2", bound to four parameters in
            // the order value, attr, value, attr.
            sql = sql.Substring(0, sql.Length - "intersect ".Length);

            DataTable tblDossier = _dbAccess.ExecuteQuery(sql, para);

            if (tblDossier.Rows.Count != 0)
            {
                foreach (DataRow row in tblDossier.Rows)
                {
                    // For dossier keys, the dictionary key is the key value itself. For any other
                    // key type, the dictionary key is a link built by DossierLinkHelp from the
                    // application name and the key. A repeated key overwrites the earlier entry.
                    if (keyType == DOSSIER_FIELD.DossierKey)
                        result[row[keyType].ToString()] = row[SUBMISSION_FIELD.ApplicationName] as string;
                    else
                    {
                        string link = DossierLinkHelp.GetInprogressDossierLink(row[SUBMISSION_FIELD.ApplicationName] as string, row[keyType] as string);
                        result[link] = row[SUBMISSION_FIELD.ApplicationName] as string;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Looks up dossiers by application number, region, type, sequence number and a list of
        /// attribute names. On PostgreSQL it calls a function; on other providers it calls a stored
        /// procedure. Each result row becomes a Dossier through DbToDossier. Failures are logged
        /// and rethrown.
        /// </summary>
        public List<Entity.DossierView.Dossier> GetDossiers(string applicationNumber, string regionName, string dossierType, string sequenceNumber, List<string> attributeNames)
        {
            List<Entity.DossierView.Dossier> dossiers = new List<Entity.DossierView.Dossier>();
            try
            {
                if (_dbAccess != null)
                {
                    List<string> strings = new List<string>();
                    DataTable dt = null;
                    IVwrDbCommand cmd = null;
                    foreach (string s in attributeNames)
                    {
                        // Each attribute name is written as a quoted literal with single quotes
                        // doubled. A null name becomes an empty one. Together these build the text
                        // of a filter condition.
                        strings.Add("UPPER(Att.AttrName) = UPPER('" + (s ?? string.Empty).Replace("'", "''") + "')");
                    }
                    // The provider string is compared exactly with "Postgre". Any other value
                    // takes the stored procedure path.
                    if (_dbAccess.GetConnectionInstance().Provider == "Postgre")
                    {
                        string sql = "select * from fnvwrgetdossierbyappnumber(?,?,?,?,?);";
                        cmd = _dbAccess.GetCommandInstance(sql);
                    }
                    else
                    {
                        cmd = _dbAccess.GetCommandInstance("spVWRGetDossierByAppNumber");
                        cmd.CommandType = CommandType.StoredProcedure;
                    }
                    // Parameters are added in the order Value, Region, DossierType,
                    // SequenceNumber, AttributeNames, which the five positional "?" in the
                    // PostgreSQL call depend on. applicationNumber has its quotes doubled, so a
                    // null value throws here.
                    cmd.AddParameter("Value", applicationNumber.Replace("'", "''"));
                    cmd.AddParameter("Region", regionName);
                    cmd.AddParameter("DossierType", dossierType);
                    cmd.AddParameter("SequenceNumber", sequenceNumber);
                    // The conditions are joined with " OR " into one string. For names A and B the
                    // parameter reads "UPPER(Att.AttrName) = UPPER('A') OR UPPER(Att.AttrName) =
                    // UPPER('B')". An empty list sends an empty string.
                    cmd.AddParameter("AttributeNames", String.Join(" OR ", strings));
                    
                    dt = _dbAccess.ExecuteQuery(cmd);

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // Repositories and connections are loaded once per call, and only when
                        // rows came back. DbToDossier then matches each row against them.
                        var archiveRepositories = RepositorySettingsDBAccess.GetAllArchiveRepository(false);
                        var lstConnections = ConnectionManagerDBAccess.GetAllUnDeletedConnections(true);
                        foreach (DataRow dr in dt.Rows)
                        {
                            var dossier = DbToDossier(archiveRepositories, lstConnections, dr);
                            dossiers.Add(dossier);
                        }
                    }
                }
                return dossiers;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get Dossiers by applicationNumber, regionName, dossierType, sequenceNumber");
                throw ex;
            }
        }

        /// <summary>
        /// Looks up dossiers by name, region and sequence number using the same provider split: a
        /// function with three placeholders or a stored procedure. Rows are mapped with
        /// DbToDossier. Errors are logged and rethrown.
        /// </summary>
        public List<Entity.DossierView.Dossier> GetDossiers(string applicationName, string regionName, string submissionNumber)
        {
            List<Entity.DossierView.Dossier> dossiers = new List<Entity.DossierView.Dossier>();
            try
            {
                if (_dbAccess != null)
                {
                    DataTable dt = null;
                    IVwrDbCommand cmd = null;

                    if (_dbAccess.GetConnectionInstance().Provider == "Postgre")
                    {
                        string sql = "select * from fnvwrgetdossierbyappname(?,?,?);";
                        cmd = _dbAccess.GetCommandInstance(sql);
                    }
                    else
                    {
                        cmd = _dbAccess.GetCommandInstance("spVWRGetDossierByAppName");
                        cmd.CommandType = CommandType.StoredProcedure;
                    }
                    // The order DossierName, Region, SequenceNumber must match the three
                    // placeholders of the PostgreSQL function call.
                    cmd.AddParameter("DossierName", applicationName);
                    cmd.AddParameter("Region", regionName);
                    cmd.AddParameter("SequenceNumber", submissionNumber);
                    dt = _dbAccess.ExecuteQuery(cmd);

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        var archiveRepositories = RepositorySettingsDBAccess.GetAllArchiveRepository(false);
                        var lstConnections = ConnectionManagerDBAccess.GetAllUnDeletedConnections(true);
                        foreach (DataRow dr in dt.Rows)
                        {
                            var dossier = DbToDossier(archiveRepositories, lstConnections, dr);
                            dossiers.Add(dossier);
                        }
                    }
                }
                return dossiers;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get Dossiers by applicationName, region name");
                throw ex;
            }
        }

        /// <summary>
        /// Calls the stored procedure spVWRResetSubmissionCaching on every provider; there is no
        /// PostgreSQL branch here. It returns true only when ExecuteNonQuery returns more than
        /// zero. Errors are logged with the dossier key and rethrown.
        /// </summary>
        public bool ResetSubmissionCaching(long dossierKey, int sequencesCount)
        {
            bool isSucess = false;
            try
            {
                IVwrDbCommand sqlCmd = _dbAccess.GetCommandInstance("spVWRResetSubmissionCaching");
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.AddParameter("DossierKey", dossierKey);
                sqlCmd.AddParameter("SequenceCount", sequencesCount);
                isSucess = _dbAccess.ExecuteNonQuery(sqlCmd) > 0;
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to reset last caching date for submissions. Dossier key: {dossierKey}.  Message: {ex.Message}");
                throw ex;
            }
            return isSucess;
        }

        /// <summary>
        /// Lists every dossier in a repository together with its submissions. It returns null when
        /// there is no accessor. The join yields one row per submission, ordered by DossierKey.
        /// Rows are grouped in a dictionary keyed by DossierKey, and each group becomes one
        /// DossierItem.
        /// </summary>
        public List<DossierItem> GetDossierItems(ArchiveRepository repo)
        {
            try
            {
                if (_dbAccess == null)
                {
                    return null;
                }

                string sql = $@"
					select d.*,
					s.IndexObjectId, s.SubmissionKey, s.SequenceNumber,
					s.LastModifiedDate from VWR_ArchiveDossier d inner join 
					( select SubmissionKey, SequenceNumber, DossierKey, IndexObjectId, LastModifiedDate
					from VWR_Indx_Submission) s 
					on  d.DossierKey = s.DossierKey and d.RepositoryKey = ?
					order by d.DossierKey";
                var cmd = _dbAccess.GetCommandInstance(sql);
                cmd.AddParameter("RepositoryKey", repo.Key);
                var dt = _dbAccess.ExecuteQuery(cmd);

                var dossierDict = new Dictionary<long, DossierItem>();
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow r in dt.Rows)
                    {
                        var key = Convert.ToInt64(r["DossierKey"]);
                        DossierItem dossier;
                        // Only the first row for a dossier builds its DossierItem, including the
                        // name, region, type, correspondence flag and paths. Later rows with the
                        // same key only add submissions.
                        if (!dossierDict.ContainsKey(key))
                        {
                            dossier = new DossierItem
                            {
                                Name = Convert.ToString(r["DossierName"]),
                                Id = key,
                                Region = Convert.ToString(r["Region"]),
                                DossierType = Convert.ToString(r["DossierType"]),
                                Repository = repo
                            };
                            string hasCorr = "";
                            // The DataRow indexer returns DBNull rather than null for an empty
                            // column. DBNull becomes an empty string here, so HasCorrespondence
                            // stays false. Only "1" or "true" in any letter case sets it.
                            if (r["IsContainsCorrespondence"] != null)
                            {
                                hasCorr = r["IsContainsCorrespondence"].ToString().ToUpper();
                                if (hasCorr == "1" || hasCorr == "TRUE")
                                {
                                    dossier.HasCorrespondence = true;
                                }

                            }
                            var relativePath = r["RelativePath"].ToString();
                            // ArchiveLocation joins the repository's ArchivePath with the row's
                            // RelativePath. The relative part is also kept on its own.
                            dossier.ArchiveLocation = PathCombine(repo.ArchivePath, relativePath);
                            dossier.RelativePath = relativePath;
                            dossierDict.Add(key, dossier);
                        }

                        dossier = dossierDict[key];

                        // Convert.ToDateTime throws InvalidCastException on DBNull. A submission
                        // without LastModifiedDate therefore fails the whole call through the
                        // catch.
                        var sub = new SubmissionItem
                        {
                            LastModifiedDate = Convert.ToDateTime(r["LastModifiedDate"]),
                            IndexObjectId = Convert.ToString(r["IndexObjectId"]),
                            SequenceNumber = Convert.ToString(r["SequenceNumber"])
                        };
                        dossier.Submissions.Add(sub);
                    }
                }

                return dossierDict.Select(r => r.Value).ToList();
            }
            catch (Exception ex)
            {
                _log.Error("GetAppNameAndSubmissionsLastModifiedDate throw an error: ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Finds a single dossier by exact name inside a repository and gathers its submissions'
        /// index ids and modified dates. It returns null when no row matches or there is no
        /// accessor. If several dossiers share the name, FirstOrDefault returns one of them.
        /// </summary>
        public DossierItem GetDossierItemByDossierName(ArchiveRepository repo, string dossierName)
        {
            try
            {
                if (_dbAccess == null)
                {
                    return null;
                }

                // The repository key is written into the SQL text from repo.Key. Only the dossier
                // name is bound as a parameter.
                string sql = string.Format($@"
					select d.{DOSSIER_FIELD.DossierKey}, d.{DOSSIER_FIELD.DossierName}, s.{SUBMISSION_FIELD.IndexObjectId},
					s.{SUBMISSION_FIELD.LastModifiedDate} from {ITables.DOSSIER} d inner join 
					( select {SUBMISSION_FIELD.DossierKey}, {SUBMISSION_FIELD.IndexObjectId}, {SUBMISSION_FIELD.LastModifiedDate}
					from {ITables.SUBMISSIONS}) s 
					on  d.{DOSSIER_FIELD.DossierKey} = s.{SUBMISSION_FIELD.DossierKey} and d.{DOSSIER_FIELD.RepositoryKey} = {repo.Key}
					and d.{DOSSIER_FIELD.DossierName} = ?");
                var cmd = _dbAccess.GetCommandInstance(sql);
                cmd.AddParameter("DossierName", dossierName);
                var dt = _dbAccess.ExecuteQuery(cmd);

                var dossierDict = new Dictionary<long, DossierItem>();
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow r in dt.Rows)
                    {
                        var key = Convert.ToInt64(r["DossierKey"]);
                        if (!dossierDict.ContainsKey(key))
                        {
                            // Only Name and Id are set here. Region, type, repository and paths
                            // are left unset, unlike in GetDossierItems.
                            dossierDict.Add(key, new DossierItem
                            {
                                Name = Convert.ToString(r["DossierName"]),
                                Id = key,
                            });
                        }

                        var dossier = dossierDict[key];

                        var sub = new SubmissionItem
                        {
                            LastModifiedDate = Convert.ToDateTime(r["LastModifiedDate"]),
                            IndexObjectId = Convert.ToString(r["IndexObjectId"])
                        };
                        dossier.Submissions.Add(sub);
                    }
                }

                return dossierDict.Select(r => r.Value).FirstOrDefault();
            }
            catch (Exception ex)
            {
                _log.Error("GetAppNameAndSubmissionsLastModifiedDate throw an error: ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns dossiers with no eCTD connection key that have at least one cached submission
        /// whose Description is NULL. DISTINCT keeps each dossier only once even when several
        /// submissions match.
        /// </summary>
        public List<Entity.DossierView.Dossier> GetEctdDossiersWithEmptySubmisionDescription(int topRecord)
        {
            var result = new List<Entity.DossierView.Dossier>();
            if (_dbAccess == null)
            {
                return result;
            }

            // A positive topRecord limits the rows. For example, 50 appends "OFFSET 0 ROWS FETCH
            // FIRST 50 ROWS ONLY" after the ORDER BY. Zero or a negative value returns all rows.
            string topQuery = topRecord > 0 ? $"OFFSET 0 ROWS FETCH FIRST {topRecord} ROWS ONLY" : "";
            string sqlstr = "SELECT DISTINCT D.* FROM VWR_ArchiveDossier D, VWR_Indx_Submission S " +
                " WHERE D.DossierKey = S.DossierKey AND S.Description is NULL" +
                " AND S.LastCachedDate is not NULL and D.ECTDConnectionKey is NULL ORDER BY D.DossierKey " + topQuery;

            DataTable dt = _dbAccess.ExecuteQuery(sqlstr);
            // Unlike GetDossiers, repositories and connections are loaded even when the query
            // returned no rows.
            var archiveRepositories = RepositorySettingsDBAccess.GetAllArchiveRepository(false);
            var lstConnections = ConnectionManagerDBAccess.GetAllUnDeletedConnections(true);
            foreach (DataRow dr in dt.Rows)
            {
                var dossier = DbToDossier(archiveRepositories, lstConnections, dr);
                result.Add(dossier);
            }

            return result;
        }

        /// <summary>
        /// Sets the inactive column to status for a list of dossier keys. It returns the
        /// ExecuteNonQuery result, or -1 when there is no accessor or on any exception, which is
        /// logged and not rethrown.
        /// </summary>
        public int UpdateInactiveDossier(List<long> dossierKeys, int status)
        {
            int result = -1;
            try
            {
                if (_dbAccess == null)
                {
                    return result;
                }
                // Creates one placeholder per key. For keys [5, 9] this gives "(?,?)". An empty
                // list gives "()".
                string keysParamList = $"({string.Join(",", dossierKeys.Select(x => "?"))})";
                // status is an int and is written straight into the SQL text. Only the keys are
                // bound as parameters.
                string sqlStr = $"UPDATE {Tables.DOSSIER} SET {DOSSIER_FIELD.INACTIVE} = {status} " +
                    $" WHERE {DOSSIER_FIELD.DossierKey} IN {keysParamList} ";
                var cmd = _dbAccess.GetCommandInstance(sqlStr);

                foreach (var key in dossierKeys)
                {
                    // Parameter names carry the key value, such as "dossierKeys5". Binding is
                    // still positional, in list order.
                    cmd.AddParameter("dossierKeys" + key.ToString(), key);
                }
                result = _dbAccess.ExecuteNonQuery(cmd);
            }
            catch (Exception e)
            {
                result = -1;
                _log.Error("UpdateInactiveDossier: " + e.Message.ToString());
            }
            return result;
        }

        /// <summary>
        /// Counts metadata rows for one submission key and reports whether there is at least one.
        /// It returns false when there is no accessor. Exceptions propagate to the caller.
        /// </summary>
        public bool HasMetadata(int subminssionKey)
        {
            if (_dbAccess == null)
            {
                return false;
            }

            string sql = string.Format("select count(*) from {0} where {1} = ?", Tables.METADATAS, METADATA_FIELD.SubmissionKey);
            var para = new List<DbParameter>();
            para.Add(new DbParameter { Name = METADATA_FIELD.SubmissionKey, Value = subminssionKey });
            var result = _dbAccess.ExecuteScalar(sql, para);

            return result > 0;
        }
    }

}

/*
 * Reads and writes dossier rows and document-reference rows through the shared `_dbAccess` helper,
 * and maps the results into dossier and `DocumentReference` entities. Dossier rows become eCTD or
 * non-eCTD applications whose stage is worked out from which foreign key is set. Document
 * references are keyed by the triple of reference leaf id, source leaf id and source submission
 * id. The insert, exists-check, lookup and update methods all use that triple. Most methods return
 * an empty or default result when `_dbAccess` is null, and most log exceptions instead of
 * rethrowing them. Every SQL statement uses positional `?` placeholders, so each method adds its
 * parameters in the same order the placeholders appear in the text.
 */
using VELTATIA.TRS.Viewer.Administration.DataAccess.Interface;
using VELTATIA.TRS.Viewer.AdvancedSearch.Entity;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.NonEctd.Entity;
using VELTATIA.TRS.Viewer.Utilities;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    public partial class DossierDBAccess : GeneralDBAccess, IDossierDBAccess, VELTATIA.TRS.Viewer.DataAccess.Interface.IDbTransaction
    {
        #region Methods

        /// <summary>
        /// Builds a dossier entity from one row and gives it an absolute URL under `hostName`.
        /// Returns null when DossierType is not one of the four handled values, before any other
        /// column is read. The row must carry the columns read below; only FavoriteDossier and
        /// WorkflowStatus are checked for existence first.
        /// </summary>
        private Entity.DossierView.Dossier DbToDossierWithUrl(DataRow dataRow, ArchiveRepository repository, EctdConnection connection, string hostName)
        {
            Entity.DossierView.Dossier dossier = null;

            // The type text is trimmed before matching, and the match is case-sensitive, so "ectd"
            // or "TMF" fall through and leave the dossier null.
            switch (dataRow["DossierType"].ToString().Trim())
            {
                case "eCTD":
                case "eCTD4":
                case "EAEU":
                    dossier = new EctdApplication();


                    // A -1 result is treated as "no usable count" and stored as zero, so
                    // SequenceCount is never negative from this path.
                    var sequenceCount = Util.Db2Int(dataRow["SequenceCount"].ToString());
                    if (sequenceCount == -1)
                        (dossier as EctdApplication).SequenceCount = 0;
                    else (dossier as EctdApplication).SequenceCount = sequenceCount;
                    break;

                case "Non-eCTD":
                    dossier = new NonEctdApplication
                    {
                        Subtype = dataRow["DossierSubtype"].ToString()
                    };
                    break;
            }

            if (dossier == null)
                return dossier;
            if (dataRow.Table.Columns.Contains("FavoriteDossier"))
            {
                // An empty or missing favorite value maps to -1 and so to false; any positive key
                // means the current user marked it. Example: FavoriteDossier = 42 gives 42 > 0, so
                // IsFavorite is true.
                dossier.IsFavorite = (string.IsNullOrEmpty(string.Format("{0}",dataRow["FavoriteDossier"])) ? -1 : Util.Db2Long(dataRow["FavoriteDossier"])) > 0;
                
            }

            // The status is applied only when the column exists, is non-empty and does not convert
            // to -1. Otherwise WorkflowStatus keeps whatever default the entity has.
            if (dataRow.Table.Columns.Contains("WorkflowStatus") && !string.IsNullOrEmpty(string.Format("{0}",dataRow["WorkflowStatus"])) && Util.Db2Int(dataRow["WorkflowStatus"]?.ToString()) != -1)
            {
                dossier.WorkflowStatus = (WorkflowStatusEnum)Util.Db2Int(dataRow["WorkflowStatus"]?.ToString());
            }

            dossier.DossierKey = Util.Db2Long(dataRow["DossierKey"].ToString());
            dossier.Repository = repository;
            dossier.Connection = connection;
            dossier.Name = dataRow["DossierName"].ToString();
            dossier.DossierType = dataRow["DossierType"].ToString().Trim();
            dossier.RelativePath = dataRow["RelativePath"].ToString();
            dossier.Region = dataRow["Region"].ToString();
            dossier.ModifiedDate = Util.Db2Date(dataRow["ModifiedDate"]);

            dossier.Product = dataRow["Product"].ToString();

            // This variable is reused below for the IsManualClassify column, so both flags accept
            // "1" or "TRUE" in any letter case.
            var containsCorrespondence = "";
            if (dataRow["IsContainsCorrespondence"] != null)
            {
                containsCorrespondence = dataRow["IsContainsCorrespondence"].ToString().ToUpper();
                if (containsCorrespondence == "1" || containsCorrespondence == "TRUE")
                    dossier.HasCorrespondence = true;
            }

            // The null check and the empty-string check together skip DBNull (whose string form is
            // empty) and leave LastOpenedDate unset.
            if ((dataRow["LastOpenedDate"] != null) && (!string.IsNullOrEmpty(dataRow["LastOpenedDate"].ToString())))
            {
                DateTime? dt = Util.DbDateToNullableDate(dataRow["LastOpenedDate"]);

                dossier.LastOpenedDate = dt;
            }

            if ((dataRow["LastCachingDate"] != null) && (!string.IsNullOrEmpty(dataRow["LastCachingDate"].ToString())))
            {
                DateTime? dt = Util.DbDateToNullableDate(dataRow["LastCachingDate"]);

                dossier.LastCachingDate = dt;
            }

            // Unlike the correspondence column, this one has no null guard before ToString. Any
            // value other than "1" or "TRUE" leaves IsManualClassify at its default.
            containsCorrespondence = dataRow["IsManualClassify"].ToString().ToUpper();
            if (containsCorrespondence == "1" || containsCorrespondence == "TRUE")
                dossier.IsManualClassify = true;

            // Stage precedence is: a usable repository key wins (Archive), then a usable
            // connection key (Active), else Preview. A row with both keys is therefore Archive.
            if (!Convert.IsDBNull(dataRow["RepositoryKey"]) && Util.Db2Int(dataRow["RepositoryKey"].ToString()) != -1)
                dossier.Stage = DossierStage.Archive;
            else if (!Convert.IsDBNull(dataRow["ECTDConnectionKey"]) && Util.Db2Int(dataRow["ECTDConnectionKey"].ToString()) != -1)
                dossier.Stage = DossierStage.Active;
            else
            {
                // Preview dossiers drop the repository and connection that were assigned above, so
                // callers cannot treat them as linked to either.
                dossier.Repository = null;
                dossier.Connection = null;
                dossier.Stage = DossierStage.Preview;
            }
            // Trailing slashes on the host are removed so the join has exactly one separator.
            // Example: "viewer//" plus "abc" gives "viewer/abc". This assumes GetDossierURL
            // returns no leading slash.
            dossier.EncryptedUrl = $"{hostName.TrimEnd('/')}/{GetDossierURL(dossier)}";

            return dossier;
        }

        /// <summary>
        /// Counts distinct dossier keys joined to a non-deleted archive repository (excluding TMF)
        /// or to a non-deleted eCTD connection, optionally limited by region. Returns 0 when
        /// `_dbAccess` is null or no count comes back.
        /// </summary>
        public int GetNumberRecordsForExport(long userKey, string regions = "")
        {
            var recordsCount = 0;
            if (_dbAccess == null)
                return recordsCount;

            string regionsFilter = "";
            var regionValues = new List<string>();

            // `regions` arrives as a SQL-like list such as "('US','EU')". It is split into values
            // and turned into one `?` per value, so region text never enters the SQL string.
            if (!string.IsNullOrEmpty(regions))
            {
                regionValues = ParseRegionList(regions);
                // With two regions this yields " where x.Region IN (?, ?) ".
                regionsFilter = string.Format(" where x.{0} IN (" + string.Join(", ", regionValues.Select(v => "?")) + ") ", "Region");
            }

            // The two UNION ALL branches can return the same dossier twice, and the left joins can
            // multiply rows. COUNT(DISTINCT) counts each dossier once. The left joins to favorites
            // and workflow status do not filter rows.
            var query = string.Format(@"SELECT COUNT(DISTINCT x.DossierKey) AS RecordCount
												FROM (
													SELECT a.DossierKey, a.Region
													FROM {0} a
													JOIN {1} b 
														ON a.{2} = b.{3} 
														AND b.{4} = 0 
														AND UPPER(a.DossierType) <> 'TMF'
													UNION ALL
													SELECT c.DossierKey, c.Region
													FROM {5} c
													JOIN {6} d 
														ON c.{7} = d.{8}
														AND d.{9} = 0
												) x
												LEFT JOIN {10} y 
													ON x.DossierKey = y.DossierKey
													AND y.UserKey = ? 
													AND y.TMFViewKey IS NULL
												LEFT JOIN {11} z 
													ON x.DossierKey = z.DossierKey 
													AND z.{12} = {13}
													AND z.{14} IS NULL 
													AND z.{15} IS NULL
												{16}",
                                     "VWR_ArchiveDossier",
                                     "VWR_ArchiveRepository",
                                     "RepositoryKey",
                                     "RepositoryKey",
                                     "IsDeleted",
                                     "VWR_ArchiveDossier",
                                     "VWR_Ectd_Connection",
                                     "ECTDConnectionKey",
                                     "EctdConnectionKey",
                                     "IsDeleted",
                                     "VWR_FavoriteDossier",
                                     "VWR_INDX_WORKFLOW_STATUS",
                                     "Type",
                                     0,
                                     "ReviewSequence",
                                     "SectionPath",
                                    regionsFilter);

            var dbCommand = _dbAccess.GetCommandInstance(query);
            // UserKey must be added before the region values because its `?` appears in the join,
            // ahead of the WHERE placeholders.
            dbCommand.AddParameter("UserKey", userKey);
            for (var i = 0; i < regionValues.Count; i++)
            {
                // The names Region0, Region1… are for readability only; binding follows the order
                // in which parameters are added.
                dbCommand.AddParameter("Region" + i, regionValues[i]);
            }
            var table = _dbAccess.ExecuteQuery(dbCommand);

            if (table.Rows.Count > 0 && table.Rows[0]["RecordCount"] != DBNull.Value)
            {
                recordsCount = Convert.ToInt32(table.Rows[0]["RecordCount"]);
            }

            // Any count that is not positive collapses to 0.
            if (recordsCount > 0)
                return recordsCount;

            return 0;
        }

        /// <summary>
        /// Splits a comma-separated list whose items may be single-quoted, strips one pair of outer
        /// parentheses, and trims each item. Quote characters are dropped, and a doubled quote
        /// inside quotes becomes one literal quote. Example: "('US', 'O''Neil')" gives ["US",
        /// "O'Neil"]. Empty input or a trailing comma adds an empty entry.
        /// </summary>
        private static List<string> ParseRegionList(string regions)
        {
            var values = new List<string>();
            var text = regions.Trim();
            if (text.StartsWith("(") && text.EndsWith(")"))
                text = text.Substring(1, text.Length - 2);
            var current = new StringBuilder();
            var inQuotes = false;
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c == '\'')
                {
                    // Inside quotes, two quote marks in a row are an escaped quote: one is kept
                    // and the index skips the second.
                    if (inQuotes && i + 1 < text.Length && text[i + 1] == '\'')
                    {
                        current.Append(c);
                        i++;
                    }
                    else
                        inQuotes = !inQuotes;
                }
                else if (c == ',' && !inQuotes)
                {
                    values.Add(current.ToString().Trim());
                    current.Clear();
                }
                else
                    current.Append(c);
            }
            // The last item has no trailing comma, so it is added after the loop. This is why an
            // empty string still returns one element.
            values.Add(current.ToString().Trim());
            return values;
        }

        /// <summary>
        /// Returns every non-deleted, non-TMF archive dossier in the given repository, ordered by
        /// key. Each row carries the user's favorite flag, workflow status, validation count and a
        /// multiple-types flag. The `DossierKey` argument is not used in the query.
        /// </summary>
        public List<Entity.DossierView.Dossier> GetDossierListSameRepository(long userKey, long DossierKey, long RepositoryKey)
        {
            var dossiers = new List<Entity.DossierView.Dossier>();
            if (_dbAccess == null)
                return dossiers;

            // Yields 1 when this dossier's submissions carry at least two distinct non-null
            // DossierType values, otherwise 0.
            string hasMultipleTypesSubquery = " (SELECT CASE WHEN COUNT(DISTINCT s2.DossierType) >= 2 THEN 1 ELSE 0 END FROM VWR_INDX_SUBMISSION s2 WHERE s2.DossierKey = x.DossierKey AND s2.DossierType IS NOT NULL ) AS HasMultipleTypes ";
            

            // The GROUP BY lists every selected column from x, y and z. It collapses duplicates
            // produced by the workflow-status join while allowing the correlated subqueries per
            // dossier. A column added to VWR_ArchiveDossier must also be added here for `x.*` to
            // stay valid.
            var query = string.Format(@"select  x.*, y.DossierKey as FavoriteDossier, z.Status as {17},(Select Count({18}) from {19} where DossierKey = x.DossierKey) as {20}, {21} from (
					select a.* from {0} a
					join {1} b on a.{2}=b.{3} and b.{4} = 0 and UPPER(a.{10}) <> 'TMF'
					where  a.RepositoryKey = ?
					) x 
					left join (Select DossierKey from {9} 
					where UserKey = ? and TMFViewKey is NULL) y 
					on x.DossierKey= y.DossierKey
					left join {11} z on x.DossierKey= z.{12} and z.{13} = {14} and z.{15} is null and z.{16} is null
					group by x.DossierKey, x.Region, x.DossierType, x.DossierSubType, x.SequenceCount, x.ModifiedDate, x.RepositoryKey, x.DossierName, x.RelativePath, x.Product, x.IsManualClassify, x.EctdConnectionKey, x.IsContainsCorrespondence,
					x.LastOpenedDate, x.LastCachingDate, x.UpdatingBy,y.DossierKey, z.Status, x.UpdatedDate, x.ValidatedDate, x.ValidatedBy, x.Inactive
					order by x.DossierKey	
					",
                "VWR_ArchiveDossier",
                "VWR_ArchiveRepository",
                "RepositoryKey",
                "RepositoryKey",
                "IsDeleted",
                "VWR_Ectd_Connection",
                "ECTDConnectionKey",
                "EctdConnectionKey",
                "IsDeleted",
                "VWR_FavoriteDossier",
                "DossierType",
                "VWR_INDX_WORKFLOW_STATUS",
                "DossierKey",
                "Type",
                0,
                "ReviewSequence",
                "SectionPath",
                "WorkflowStatus",
                "ValidationKey",
                "VWR_Indx_ValidateSubmission",
                "ValidationStatus",
                hasMultipleTypesSubquery
            );
            var dbCommand = _dbAccess.GetCommandInstance(query);
            // RepositoryKey is bound first because its `?` in the inner WHERE comes before the
            // UserKey `?` in the favorites join.
            dbCommand.AddParameter("RepositoryKey", RepositoryKey);
            dbCommand.AddParameter("UserKey", userKey);
            var table = _dbAccess.ExecuteQuery(dbCommand);

            // Repositories and connections are loaded once and passed to DbToDossier for each row,
            // rather than looked up per dossier.
            var archiveRepositories = RepositorySettingsDBAccess.GetAllArchiveRepository(false);
            var connections = ConnectionManagerDBAccess.GetAllUnDeletedConnections(true);

            foreach (DataRow row in table.Rows)
            {
                var dossier = DbToDossier(archiveRepositories, connections, row);
                dossiers.Add(dossier);
            }
            return dossiers;
        }

        /// <summary>
        /// Inserts a reference row only when no row with the same reference leaf, source leaf and
        /// source submission exists. The existence check runs outside the try, so its exceptions
        /// reach the caller. Insert failures are only logged.
        /// </summary>
        public void InsertDocumentReferenceDossier(Ectd.Entity.DocumentReference DocRefInfo)
        {
            if (_dbAccess == null || ContainDocumentReference(DocRefInfo))
                return;
            try {
                var strSQL = string.Format("Insert into {0} ({1},{2},{3},{4},{5},{6}, {7}, {8}, {9}) values (?,?,?,?,?,?,?,?,?)", "VWR_DOCUMENTREFERENCE", "SourceLeafId", "ReferenceLeafId", "SourceSubmissionId", "COUCode", "ReferenceDossierName", "ReferenceSequenceNumber", "ReferenceTitle", "ReferenceXlinkHref", "ReferenceCOULeafId");
                // The parameters are added in the same order as the column list, which matches the
                // nine `?` placeholders.
                var inputParamsList = new List<DbParameter>();
                inputParamsList.Add(new DbParameter { Value = DocRefInfo.SourceLeafId, Name= "SourceLeafId" });
                inputParamsList.Add(new DbParameter { Value = DocRefInfo.ReferenceLeafId, Name = "ReferenceLeafId" });
                inputParamsList.Add(new DbParameter { Value = DocRefInfo.SourceSubmissionId, Name = "SourceSubmissionId" });
                inputParamsList.Add(new DbParameter { Value = DocRefInfo.CouCode, Name = "COUCode" });
                inputParamsList.Add(new DbParameter { Value = DocRefInfo.ReferenceDossierName, Name = "ReferenceDossierName" });
                inputParamsList.Add(new DbParameter { Value = DocRefInfo.ReferenceSequenceNumber, Name = "ReferenceSequenceNumber" });
                inputParamsList.Add(new DbParameter { Value = DocRefInfo.ReferenceTitle, Name = "ReferenceTitle" });
                inputParamsList.Add(new DbParameter { Value = DocRefInfo.ReferenceXlinkHref, Name = "ReferenceXlinkHref" });
                inputParamsList.Add(new DbParameter { Value = DocRefInfo.ReferenceCOULeafId, Name = "ReferenceCOULeafId" });
                _dbAccess.ExecuteNonQuery(strSQL, inputParamsList);
            }
            catch (Exception ex)
            {
                _log.Error("Error when trying to run function InsertDocumentReferenceDossier.", ex);
            }
        }

        /// <summary>
        /// Loads references whose source submission belongs to this dossier, or whose source
        /// submission is grouped into it as a PRSubKey with this dossier as NPRDossierKey. Errors
        /// are logged and yield whatever was collected so far.
        /// </summary>
        public List<Ectd.Entity.DocumentReference> GetListDocumentReference(long DossierKey)
        {
            var docRefLst = new List<Ectd.Entity.DocumentReference>();
            try
            {
                // SourceSequenceNumber is the grouped NPR sequence number when a grouping row
                // matched, otherwise the submission's own sequence number.
                var AsSynonymKeyWord = "CASE WHEN gs.NPRSeqNumber is not null then gs.NPRSeqNumber ELSE sub.SequenceNumber END AS";
                // For Oracle providers both CASE branches are cast to NVARCHAR2(4), so the
                // expression has one string type.
                if (_dbAccess.GetConnectionInstance().Provider.IndexOf("ORACLE", StringComparison.CurrentCultureIgnoreCase) >= 0)
                    AsSynonymKeyWord = "CASE WHEN gs.NPRSeqNumber IS NOT NULL THEN CAST(gs.NPRSeqNumber AS NVARCHAR2(4)) ELSE CAST(sub.SequenceNumber AS NVARCHAR2(4)) END AS";
                // The dossier key appears twice as a `?` and once inline through {5}. Both
                // parameters carry the same value, so their binding order cannot change the
                // result.
                var sqlSelect = string.Format("select doc.*, {6} {0} from {1} doc INNER join {2} sub ON doc.SourceSubmissionId = sub.SubmissionKey INNER join {3} dossier ON dossier.DossierKey = sub.DossierKey LEFT JOIN {4} gs on gs.NPRDossierKey = ? and gs.PRSubKey = doc.SourceSubmissionId WHERE dossier.DossierKey = ? OR EXISTS (SELECT 1 FROM {4} gs WHERE gs.NPRDossierKey = {5} AND gs.PRSubKey = doc.SourceSubmissionId)", "SourceSequenceNumber", "VWR_DOCUMENTREFERENCE", "VWR_Indx_Submission", "VWR_ArchiveDossier", "VWR_GROUPEDSUBMISSION", DossierKey, AsSynonymKeyWord);
                var sqlCommand = _dbAccess.GetCommandInstance(sqlSelect);
                sqlCommand.AddParameter("DossierKey", DossierKey);
                sqlCommand.AddParameter("NPRDossierKey", DossierKey);
                var table = _dbAccess.ExecuteQuery(sqlCommand);
                foreach (DataRow row in table.Rows)
                {
                    var docRefTemp = new Ectd.Entity.DocumentReference
                    {
                        CouCode = row["COUCode"].ToString(),
                        ReferenceDossierName = row["ReferenceDossierName"].ToString(),
                        ReferenceLeafId = row["ReferenceLeafId"].ToString(),
                        ReferenceSequenceNumber = row["ReferenceSequenceNumber"].ToString(),
                        ReferenceTitle = row["ReferenceTitle"].ToString(),
                        ReferenceXlinkHref = row["ReferenceXlinkHref"].ToString(),
                        SourceLeafId = row["SourceLeafId"].ToString(),
                        SourceSubmissionId = Util.Db2Long(row["SourceSubmissionId"].ToString()),
                        SourceSequenceNumber = row["SourceSequenceNumber"].ToString(),
                        ReferenceCOULeafId = row["ReferenceCOULeafId"].ToString()
                    };
                    docRefLst.Add(docRefTemp);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Error when trying to run function GetListDocumentReference.", ex);
            }
            return docRefLst;
        }

        /// <summary>
        /// Returns all references whose source is the given submission. Unlike the per-dossier
        /// lookup, SourceSequenceNumber is not filled. Errors are logged and leave a partial or
        /// empty list.
        /// </summary>
        public List<Ectd.Entity.DocumentReference> GetListDocumentReferenceBySubmssion(long SubmissonKey)
        {
            var docRefLst = new List<Ectd.Entity.DocumentReference>();
            try
            {
                var strSQLSELECT = string.Format("SELECT * from {0} WHERE {1} = ? ", "VWR_DOCUMENTREFERENCE", "SourceSubmissionId");
                var SQLCommand = _dbAccess.GetCommandInstance(strSQLSELECT);
                SQLCommand.AddParameter("SourceSubmissionId", SubmissonKey);
                var table = _dbAccess.ExecuteQuery(SQLCommand);
                foreach (DataRow row in table.Rows)
                {
                    var docRefTemp = new Ectd.Entity.DocumentReference
                    {
                        CouCode = row["COUCode"].ToString(),
                        ReferenceDossierName = row["ReferenceDossierName"].ToString(),
                        ReferenceLeafId = row["ReferenceLeafId"].ToString(),
                        ReferenceSequenceNumber = row["ReferenceSequenceNumber"].ToString(),
                        ReferenceTitle = row["ReferenceTitle"].ToString(),
                        ReferenceXlinkHref = row["ReferenceXlinkHref"].ToString(),
                        SourceLeafId = row["SourceLeafId"].ToString(),
                        SourceSubmissionId = Util.Db2Long(row["SourceSubmissionId"].ToString()),
                        ReferenceCOULeafId = row["ReferenceCOULeafId"].ToString()
                    };
                    docRefLst.Add(docRefTemp);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Error when trying to run function GetListDocumentReferenceBySubmssion.", ex);
            }
            return docRefLst;
        }

        /// <summary>
        /// Existence test on the identity triple shared with GetDocumentReferenceInfo and
        /// UpdateDocumentReferenceDossier. Returns false when `_dbAccess` is null.
        /// </summary>
        public bool ContainDocumentReference(Ectd.Entity.DocumentReference DocRefInfo)
        {
            if (_dbAccess == null)
                return false;
            var strSQLSelect = string.Format("select count(1)  from {0}  where {1} = ? and {2} = ? and {3} = ?", "VWR_DOCUMENTREFERENCE", "ReferenceLeafId", "SourceLeafId", "SourceSubmissionId");
            var inputParamsList = new List<DbParameter>();
            inputParamsList.Add(new DbParameter { Name = "ReferenceLeafId", Value = DocRefInfo.ReferenceLeafId });
            inputParamsList.Add(new DbParameter { Name = "SourceLeafId", Value = DocRefInfo.SourceLeafId });
            inputParamsList.Add(new DbParameter { Name = "SourceSubmissionId", Value = DocRefInfo.SourceSubmissionId });
            var recordCount = _dbAccess.ExecuteScalar(strSQLSelect, inputParamsList);
            return recordCount > 0;
        }

        /// <summary>
        /// Deletes all references whose source is the submission. Returns false both when nothing
        /// matched and when the delete failed, so a submission without references reports false.
        /// </summary>
        public bool RemoveDocsRelatedBySourceInfo(long SubmissionKey)
        {
            if (_dbAccess == null)
                return false;
            var isSuccess = true;
            try
            {
                var strSQLDelete = string.Format("Delete from {0} where {1} = ? ", "VWR_DOCUMENTREFERENCE", "SourceSubmissionId");
                var inputParamsList = new List<DbParameter>();
                inputParamsList.Add(new DbParameter { Name = "SourceSubmissionId", Value = SubmissionKey });
                var recordAffected = _dbAccess.ExecuteNonQuery(strSQLDelete, inputParamsList);
                isSuccess = recordAffected > 0;
            }
            catch (Exception ex)
            {
                _log.Error("Error when trying to run function RemoveDocsRelatedBySourceInfo.", ex);
                isSuccess = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// Deletes references pointing at a given dossier name and sequence number. Both must match
        /// exactly. Zero deleted rows and errors both return false.
        /// </summary>
        public bool RemoveDocsRelatedByReferenceInfo(string ReferenceDossierName, string ReferenceSequenceNumber)
        {
            if (_dbAccess == null)
                return false;
            var isSuccess = true;
            try
            {
                var strSQLDelete = string.Format(" Delete from {0} Where {1} = ? AND {2} = ? ", "VWR_DOCUMENTREFERENCE", "ReferenceDossierName", "ReferenceSequenceNumber");
                var inputParamsList = new List<DbParameter>();
                inputParamsList.Add(new DbParameter { Name = "ReferenceDossierName", Value = ReferenceDossierName });
                inputParamsList.Add(new DbParameter { Name = "ReferenceSequenceNumber", Value = ReferenceSequenceNumber });
                var recordAffected = _dbAccess.ExecuteNonQuery(strSQLDelete, inputParamsList);
                isSuccess = recordAffected > 0;
            }
            catch (Exception ex)
            {
                _log.Error("Error when trying to run function RemoveDocsRelatedByReferenceInfo.", ex);
                isSuccess = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// Fetches one reference by the identity triple. Returns null when nothing matches or on
        /// error. If several rows match, the last one read is returned.
        /// </summary>
        public Ectd.Entity.DocumentReference GetDocumentReferenceInfo(string ReferenceLeafId, string SourceLeafId, long SourceSubmissionId)
        {
            if (_dbAccess == null)
                return null;
            Ectd.Entity.DocumentReference docRefRes = null;
            try
            {
                var strSQLSelect = string.Format("Select *  from {0} where {1} = ? and {2} = ? and {3} = ? ", "VWR_DOCUMENTREFERENCE", "ReferenceLeafId", "SourceLeafId", "SourceSubmissionId");
                var inputParamsList = new List<DbParameter>();
                inputParamsList.Add(new DbParameter { Name = "ReferenceLeafId", Value = ReferenceLeafId });
                inputParamsList.Add(new DbParameter { Name = "SourceLeafId", Value = SourceLeafId });
                inputParamsList.Add(new DbParameter { Name = "SourceSubmissionId", Value = SourceSubmissionId });
                var table = _dbAccess.ExecuteQuery(strSQLSelect, inputParamsList);
                foreach (DataRow row in table.Rows)
                {
                    docRefRes = new Ectd.Entity.DocumentReference
                    {
                        CouCode = row["COUCode"].ToString(),
                        ReferenceDossierName = row["ReferenceDossierName"].ToString(),
                        ReferenceLeafId = row["ReferenceLeafId"].ToString(),
                        ReferenceSequenceNumber = row["ReferenceSequenceNumber"].ToString(),
                        ReferenceTitle = row["ReferenceTitle"].ToString(),
                        ReferenceXlinkHref = row["ReferenceXlinkHref"].ToString(),
                        SourceLeafId = row["SourceLeafId"].ToString(),
                        SourceSubmissionId = Util.Db2Long(row["SourceSubmissionId"]?.ToString()),
                        ReferenceCOULeafId = row["ReferenceCOULeafId"].ToString()
                    };
                }
            }
            catch (Exception ex)
            {
                _log.Error("Error when trying to run function GetDocumentReferenceInfo.", ex);
            }
            return docRefRes;
        }

        /// <summary>
        /// Overwrites the five descriptive reference columns of the row identified by the triple.
        /// COUCode and the key columns are left unchanged. Nothing happens when no row matches, and
        /// failures are only logged.
        /// </summary>
        public void UpdateDocumentReferenceDossier(Ectd.Entity.DocumentReference DocRefInfo)
        {
            if (_dbAccess == null)
                return;
            try
            {
                var strSQLUpdate = string.Format("Update {0}  Set {1}= ? , {2} = ?, {3} = ?, {4} = ? , {5} = ?  Where {6} = ? and {7}= ? and {8} = ?  ", "VWR_DOCUMENTREFERENCE", "ReferenceDossierName", "ReferenceSequenceNumber", "ReferenceTitle", "ReferenceXlinkHref", "ReferenceCOULeafId", "ReferenceLeafId", "SourceLeafId", "SourceSubmissionId");
                var inputParamsList = new List<DbParameter>();
                inputParamsList.Add(new DbParameter { Name = "ReferenceDossierName", Value = DocRefInfo.ReferenceDossierName });
                inputParamsList.Add(new DbParameter { Name = "ReferenceSequenceNumber", Value = DocRefInfo.ReferenceSequenceNumber });
                inputParamsList.Add(new DbParameter { Name = "ReferenceTitle", Value = DocRefInfo.ReferenceTitle });
                inputParamsList.Add(new DbParameter { Name = "ReferenceXlinkHref", Value = DocRefInfo.ReferenceXlinkHref });
                inputParamsList.Add(new DbParameter { Name = "ReferenceCOULeafId", Value = DocRefInfo.ReferenceCOULeafId });
                // The three key values are added last, matching the WHERE placeholders that follow
                // the five SET placeholders.
                inputParamsList.Add(new DbParameter { Name = "ReferenceLeafId", Value = DocRefInfo.ReferenceLeafId });
                inputParamsList.Add(new DbParameter { Name = "SourceLeafId", Value = DocRefInfo.SourceLeafId });
                inputParamsList.Add(new DbParameter { Name = "SourceSubmissionId", Value = DocRefInfo.SourceSubmissionId });
                _dbAccess.ExecuteNonQuery(strSQLUpdate, inputParamsList);
            }
            catch (Exception ex)
            {
                _log.Error("Error when trying to run function UpdateDocumentReferenceDossier.", ex);
            }
        }

        /// <summary>
        /// Returns the latest ModifiedDate for eCopy and for eStar dossiers in the repository.
        /// Either value is DateTime.MinValue when that subtype has no rows, or when the repository
        /// or `_dbAccess` is missing.
        /// </summary>
        public (DateTime eCopy, DateTime eStar) GetECopyAndEStarLastModifiedDate(ArchiveRepository repository)
        {
            DateTime eCopyDate = DateTime.MinValue;
            DateTime eStarDate = DateTime.MinValue;

            if (_dbAccess == null || repository == null)
            {
                return (DateTime.MinValue, DateTime.MinValue);
            }

            // Grouping by subtype gives at most two rows, one per subtype present.
            var query = @"SELECT DossierSubtype, MAX(ModifiedDate) 
								FROM VWR_ArchiveDossier 
								WHERE RepositoryKey = ? AND DossierSubtype IN('eCopy', 'eStar')
								GROUP BY DossierSubtype";

            var sqlParams = new List<DbParameter> {
                new DbParameter { Name = "RepositoryKey", Value = repository.Key }
            };

            var dataTable = _dbAccess.ExecuteQuery(query, sqlParams);

            if (dataTable == null || dataTable.Rows.Count <= 0)
            {
                return (DateTime.MinValue, DateTime.MinValue);
            }

            foreach (DataRow row in dataTable.Rows)
            {
                var subtype = row["DossierSubtype"].ToString();
                // The aggregate column has no alias, so it is read by position and parsed from its
                // string form.
                var date = DateTime.Parse(row[1].ToString());

                // Subtype matching is exact and case-sensitive, the same as the IN list in the
                // query.
                if (subtype == "eCopy") eCopyDate = date;
                else if (subtype == "eStar") eStarDate = date;
            }

            return (eCopyDate, eStarDate);
        }
        #endregion Methods

        //Remove SubmissionGateway
        public bool RemoveSubmissionGatewayBySubmssion(long SubmissionKey)
        {
            // Starts as true, so a null `_dbAccess` reports success without doing anything. Only
            // an exception during the call turns it false.
            var isSuccess = true;
            if (_dbAccess != null)
            {
                try
                {
                    var strStoredProceduce = "spDeleteGatewaybySubmissionkey";
                    var dbCommand = _dbAccess.GetCommandInstance(strStoredProceduce);
                    // The command text is the stored procedure's name. CommandType must be
                    // StoredProcedure so the provider calls it rather than running the name as
                    // SQL.
                    dbCommand.CommandType = CommandType.StoredProcedure;
                    dbCommand.AddParameter("SubmissionKey", SubmissionKey);
                    _dbAccess.ExecuteNonQuery(dbCommand);
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                    isSuccess = false;
                }
            }
            return isSuccess;
        }
    }
}

/*
 * Reads and writes the validation index table, where each row ties a submission and dossier to a
 * validation key, user, date and status. Each method builds SQL with string.Format from fixed
 * table and column names, binds values to positional ? placeholders in the order they are added,
 * and runs it through the inherited _dbAccess handle. Rows come back through one of three private
 * mappers, and DB2ValidateSubmission needs SequenceNumber and DossierType columns, so every query
 * feeding it pulls those from the submission table. Status work goes in three steps:
 * InsertValidateSubmission creates a row, GetValidateSubmissionsNeedStatusUpdate finds rows still
 * open, and UpdateValidationStatus moves them until they reach Completed or Failed.
 * GetSubmissionNeedToValidate separately lists submissions from auto-validating repositories that
 * still need a validation run.
 */
using VELTATIA.TRS.Viewer.Ectd.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;

using VELTATIA.TRS.Viewer.DataAccess.Interface;
using System.Linq;
using System.Text;

namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    /// <summary>
    /// Declares no fields of its own, so each call is an independent query against the inherited
    /// _dbAccess handle.
    /// </summary>
    public class ValidateSubmissionDBAccess : VELTATIA.TRS.Viewer.DataAccess.GeneralDBAccess, IValidateSubmissionDBAccess
    {      
        /// <summary>
        /// Returns the latest validation date for each submission id; ids with no validation rows
        /// are left out of the result.
        /// </summary>
        public List<ValidateSubmission> GetLatestValidateBySubmissionIds(List<int> submissionIds)
        {
            // The "@ItemN" names are carried along, but the SQL uses bare ? placeholders, so
            // values bind by their position in this list.
            List<DbParameter> dbParams = new List<DbParameter>();
            StringBuilder sbMailParams = new StringBuilder("");

            // Numbering starts at 1, so ids [4, 9] become @Item1 = 4 and @Item2 = 9, bound to the
            // first and second ? in that order.
            int itemIndex = 1;
            foreach (int id in submissionIds)
            {
                // One positional placeholder per id, e.g. ids 4,9 give "?,?" after the trailing
                // comma is trimmed. An empty list leaves "IN ()".
                var paramName = "@Item" + (itemIndex++).ToString();
                sbMailParams.Append("?,");
                dbParams.Add(new DbParameter() { Name = paramName, Value = id });
            }

            // Grouping by SubmissionKey with Max(ValidationDate) gives one row per key; a key with
            // two validation rows yields a single row holding the later date.
            string sql = string.Format(@" Select Max(x.{0}) as {0}, x.{1} 
											 From {2} x	
											 Where SubmissionKey in ({3})
											 Group By x.{1}"
                                         , "ValidationDate"
                                         , "SubmissionKey"
                                         , "VWR_Indx_ValidateSubmission"
                                         , sbMailParams.ToString().TrimEnd(',')
                                         );

            DataTable results = _dbAccess.ExecuteQuery(sql, dbParams);
            List<ValidateSubmission> validateSubmissions = new List<ValidateSubmission>();
            if (results.Rows.Count == 0)
                return validateSubmissions;

            foreach (DataRow dataRow in results.Rows)
            {
                // Only SubmissionKey and ValidationDate are filled, because the grouped query
                // returns just these two columns.
                validateSubmissions.Add(DB2LatestValidateSubmission(dataRow));
            }
            // Both exits return a list, never null, so callers can iterate the result directly.
            return validateSubmissions;
        }

        
        /// <summary>
        /// Joins each validation row to its submission to add SequenceNumber and DossierType, which
        /// DB2ValidateSubmission reads.
        /// </summary>
        public List<ValidateSubmission> GetValidateSubmissionsByDossierKey(long dossierKey)
        {
            // The inner join drops validation rows whose SubmissionKey has no submission row, and
            // the filter is on the validation row's own DossierKey.
            string sql = string.Format(@" Select x.*, s.{5} as SequenceNumber, s.{6}
											 From {0} x 
											 JOIN {1} s on s.{2} = x.{3}
											 Where x.{7} = ? "
                                         , "VWR_Indx_ValidateSubmission"
                                         , "VWR_Indx_Submission"
                                         , "SubmissionKey"
                                         , "SubmissionKey"

                                         , "SubmissionKey"
                                         , "SequenceNumber"
                                         , "DossierType"
                                         , "DossierKey"
                                         );
            
            IVwrDbCommand cmd = _dbAccess.GetCommandInstance(sql);
            // The single ? is bound through the command object rather than a parameter list; the
            // name is not what ties it to the placeholder.
            cmd.AddParameter("DossierKey", dossierKey);

            DataTable results = _dbAccess.ExecuteQuery(cmd);
            List<ValidateSubmission> validateSubmissions = new List<ValidateSubmission>();
            if (results.Rows.Count == 0)
                return validateSubmissions;

            foreach (DataRow dataRow in results.Rows)
            {
                validateSubmissions.Add(DB2ValidateSubmission(dataRow));
            }
            return validateSubmissions;
        }

      
        /// <summary>
        /// Returns every validation row of one submission, or an empty list. Unlike the join in
        /// GetValidateSubmissionsByDossierKey, a validation row with no matching submission is
        /// still returned, with SequenceNumber and DossierType read as SQL NULL.
        /// </summary>
        public List<ValidateSubmission> GetValidateSubmissionsBySubmissionKey(long submissionKey)
        {
            // The subqueries supply SequenceNumber and DossierType from the submission table, which
            // the mapper reads.
            string sql = string.Format(@" Select x.*, (select {4} from {2} where {3} = x.{3}) as {4}, (select {5} from {2} where {3} = x.{3}) as {5} 
											From {0} x 
											Where {1} = ? "
                                        , "VWR_Indx_ValidateSubmission"
                                        , "SubmissionKey"

                                        , "VWR_Indx_Submission"
                                        , "SubmissionKey"
                                        , "SequenceNumber"
                                        , "DossierType"
                                        );

            IVwrDbCommand cmd = _dbAccess.GetCommandInstance(sql);
            cmd.AddParameter("SubmissionKey", submissionKey);

            DataTable results = _dbAccess.ExecuteQuery(cmd);
            List<ValidateSubmission> validateSubmissions = new List<ValidateSubmission>();
            if (results.Rows.Count == 0)
                return validateSubmissions;

            foreach (DataRow dataRow in results.Rows)
            {
                validateSubmissions.Add(DB2ValidateSubmission(dataRow));
            }
            return validateSubmissions;
        }

        
        /// <summary>
        /// Returns the first matching row, or null when the key is unknown.
        /// </summary>
        public ValidateSubmission GetValidateSubmissionByValidationKey(long validationKey)
        {
            // The query has no ORDER BY, so when several rows share a ValidationKey, which one
            // comes first is left to the database.
            string sql = string.Format(@" Select x.*, s.{3}  as SequenceNumber,s.{4}
										  From {0} x
										  JOIN {1} s on s.{2} = x.{2}
										  Where ValidationKey = ?  "
                                        , "VWR_Indx_ValidateSubmission"
                                        , "VWR_Indx_Submission"
                                        , "SubmissionKey"
                                        , "SequenceNumber"
                                        , "DossierType"

                                        );

            IVwrDbCommand cmd = _dbAccess.GetCommandInstance(sql);
            cmd.AddParameter("ValidationKey", validationKey);

            DataTable results = _dbAccess.ExecuteQuery(cmd);
            if (results.Rows.Count == 0)
                return null;

            return DB2ValidateSubmission(results.Rows[0]);
        }

        
        /// <summary>
        /// Returns -1 without a database handle, otherwise the value ExecuteNonQuery gives back for
        /// the insert.
        /// </summary>
        public int InsertValidateSubmission(ValidateSubmission validateSubmission)
        {
            if (_dbAccess == null)
                return -1;

            // The seven ? placeholders take the AddParameter calls below in order, so adding or
            // moving a column means moving its AddParameter to the same position.
            string sql = string.Format(@"Insert into {0} ({1},{2},{3},{4},{5},{6},{7}) values(?,?,?,?,?,?,?)"
                                        , "VWR_Indx_ValidateSubmission"
                                       , "DossierKey"
                                       , "SubmissionKey"
                                       , "ValidationKey"
                                       , "UserKey"
                                       , "IsExportReport"
                                       , "ValidationDate"
                                       , "ValidationStatus"
                                       );

            IVwrDbCommand cmd = _dbAccess.GetCommandInstance(sql);

            cmd.AddParameter("DossierKey", validateSubmission.DossierKey);
            cmd.AddParameter("SubmissionKey", validateSubmission.SubmissionKey);
            cmd.AddParameter("ValidationKey", validateSubmission.ValidationKey);
            cmd.AddParameter("UserKey", validateSubmission.UserKey);
            // The flag is stored as 1 or 0, not as a boolean.
            cmd.AddParameter("IsExportReport", validateSubmission.IsExportReport ? 1 : 0);
            // The date passes through Util.DotnetDateToSqlDate as a nullable DateTime before
            // binding.
            cmd.AddParameter("ValidationDate", Util.DotnetDateToSqlDate((DateTime?)validateSubmission.ValidationDate));
            cmd.AddParameter("ValidationStatus", validateSubmission.ValidationStatus);

            int id = _dbAccess.ExecuteNonQuery(cmd);
            return id;
        }

        /// <summary>
        /// Returns true only when a row was changed. For example, status 'Running' updated to
        /// 'Completed' returns true; a later call with 'Failed' finds 'Completed' and returns
        /// false.
        /// </summary>
        public bool UpdateValidationStatus(long validationKey, string validationStatus)
        {
            if (_dbAccess == null)
                return false;

            // Changes the status only while the current one is empty or not yet Completed or
            // Failed, so finished validations stay final. The last condition skips the write when
            // the status already equals the new value.
            string sql = string.Format(@"UPDATE {0}
										   SET {1} = ?
										   WHERE {2} = ?
										   AND ({1} IS NULL OR {1} = '' OR ({1} <> 'Completed' AND {1} <> 'Failed'))
										   AND ({1} IS NULL OR {1} <> ?)"
                                        , "VWR_Indx_ValidateSubmission"
                                        , "ValidationStatus"
                                        , "ValidationKey"
                                        );


            IVwrDbCommand cmd = _dbAccess.GetCommandInstance(sql);

            // The order here follows the placeholders: the new status for SET, the key for WHERE,
            // then the value for the final comparison.
            cmd.AddParameter("ValidationStatus", validationStatus);
            cmd.AddParameter("ValidationKey", validationKey);
            // Binds the same value a second time for the final "<> ?" placeholder, since
            // positional parameters cannot be reused.
            cmd.AddParameter("CurrentValidationStatus", validationStatus);

            int records = _dbAccess.ExecuteNonQuery(cmd);
            // False means no row matched: unknown key, a status that is already final, or no
            // change.
            return records > 0;

        }

        /// <summary>
        /// True only when the dossier's repository is not deleted, its ArchiveType is exactly
        /// "TortenexVault" (case-sensitive) and it has a non-hierarchy structure.
        /// </summary>
        public bool IsTortenexNonHierarchyRepository(long dossierKey)
        {
            if (_dbAccess == null)
                return false;

            // The inner select looks up the dossier's RepositoryKey, and the outer one keeps it
            // only if that repository row has IsDeleted = 0. An unknown dossier gives no row.
            string sql = string.Format(@"SELECT {0},{1},{2},{3},{4} FROM {5}
													WHERE {0} = (select {0} from {6}  where {7} = ?) and {8} = 0"
                                     , "RepositoryKey"
                                     , "ArchiveName"
                                     , "ArchiveType"
                                     , "ArchivePath"
                                     , "NonHierarchyStructure"

                                     , "VWR_ArchiveRepository"
                                     , "VWR_ArchiveDossier"
                                     , "DossierKey"
                                     , "IsDeleted"
                                     );

            IVwrDbCommand cmd = _dbAccess.GetCommandInstance(sql);
            cmd.AddParameter("DossierKey", dossierKey);

            DataTable results = _dbAccess.ExecuteQuery(cmd);
            if (results.Rows == null || results.Rows.Count == 0)
                return false;

            // Only the first returned row is examined.
            var row = results.Rows[0];
            var archiveType = Util.Db2String(row["ArchiveType"]);
            var isNonHierarchyRepository = Util.Db2Bool(row["NonHierarchyStructure"]);
            // Both tests must pass; a repository with the matching type but NonHierarchyStructure
            // false returns false.
            if (archiveType == "TortenexVault" && isNonHierarchyRepository)
                return true;

            return false;
        }

        /// <summary>
        /// Deletes by the row's Id column, the value mapped to ValidateSubmission.Id, not by
        /// ValidationKey. An Id with no row deletes nothing and is not reported.
        /// </summary>
        public void DeleteValidateSubmission(long id)
        {
            if (_dbAccess == null)
                return;

            string sql = string.Format(@"delete from {0} where {1} = ?"
                                        , "VWR_Indx_ValidateSubmission"
                                        , "Id"
                                        );

            IVwrDbCommand cmd = _dbAccess.GetCommandInstance(sql);
            cmd.AddParameter("Id", id);

            // The affected-row count is discarded, so callers cannot tell whether anything was
            // removed.
            _dbAccess.ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Picks validations that have a positive ValidationKey and are not yet Completed or
        /// Failed. The dossier's type is used when the submission has none.
        /// </summary>
        public List<ValidateSubmission> GetValidateSubmissionsNeedStatusUpdate()
        {
            // The inner joins drop validations whose submission or dossier row is missing. The
            // test x.ValidationKey > 0 excludes keys of 0 or below. The status filter matches the
            // one UpdateValidationStatus applies, so every row listed here can still have its
            // status changed there, unless the new status is the same as the current one.
            string sql = string.Format(@" Select x.*, (select {4} from {2} where {3} = x.{3}) as {4}, COALESCE(s.dossiertype, d.dossiertype) AS DossierType
											From {0} x
											JOIN {6} s ON s.{3} = x.{3}
											JOIN {7} d  ON d.{8} = s.{8}
											Where x.{5} > 0
											And (x.{1} is null or x.{1} = '' or (x.{1} <> 'Completed' and x.{1} <> 'Failed'))"
                                        , "VWR_Indx_ValidateSubmission"
                                        , "ValidationStatus"

                                        , "VWR_Indx_Submission"
                                        , "SubmissionKey"
                                        , "SequenceNumber"
                                        , "ValidationKey"

                                        , "VWR_Indx_Submission"
                                        , "VWR_ArchiveDossier"
                                        , "DossierKey"
                                        );

            // The query has no placeholders, so the overload without parameters is used.
            DataTable results = _dbAccess.ExecuteQuery( sql);
            List<ValidateSubmission> validateSubmissions = new List<ValidateSubmission>();
            if (results.Rows.Count == 0)
                return validateSubmissions;

            foreach (DataRow dataRow in results.Rows)
            {
                validateSubmissions.Add(DB2ValidateSubmission(dataRow));
            }
            return validateSubmissions;
        }


        /// <summary>
        /// For each repository with AutoValidation = 1, gathers eCTD, EAEU or eCTD4 submissions
        /// that need validation. It skips a submission if a validation newer than its
        /// LastCachedDate exists, if it was cached before the repository's ValidateFromDate, or if
        /// it has a grouped NPR entry.
        /// </summary>
        public List<SubmissionValidation> GetSubmissionNeedToValidate()
        {

            //Get list of Repository has configured for autovalidation
            string sql = string.Format(@" Select * From {0} Where {1} = 1 ", "VWR_ArchiveRepository", "AutoValidation");
            // Select * is used because the loop below reads RepositoryKey, ValidateFromDate and
            // ExportXMLReportType from each repository row.
            DataTable results = _dbAccess.ExecuteQuery(sql);

            List<SubmissionValidation> validation = new List<SubmissionValidation>();
            if (results.Rows.Count == 0)
                return validation;

            // Each repository runs its own query, and matches are appended in repository order, so
            // a submission appears under the repository its dossier belongs to.
            foreach (DataRow dataRow in results.Rows)
            {
                // A submission's own DossierType decides the type; the dossier's type is used only
                // when the submission's is NULL, so a submission typed outside the three values is
                // skipped even if its dossier qualifies. The validation check uses a strict
                // greater-than, so a validation dated exactly at LastCachedDate does not exclude
                // the submission.
                sql = String.Format(@"SELECT x.* FROM {0} x JOIN {2} ad ON x.{1} = ad.{1}
					WHERE ad.{3} = ?
					AND (x.{11} IN ('{12}', '{13}' , '{14}') OR (x.{11} IS NULL AND ad.{11} IN ('{12}', '{13}','{14}')))
					AND NOT EXISTS (SELECT 1 FROM {5} v WHERE v.{4} = x.{4} AND v.{7} > x.{6})
					AND x.{6} >= ?
					AND NOT EXISTS (SELECT 1 FROM {10} g WHERE g.{9} = x.{8} AND NPRSubKey IS NOT NULL)", "VWR_Indx_Submission", "DossierKey", "VWR_ArchiveDossier", "RepositoryKey", "SubmissionKey", "VWR_Indx_ValidateSubmission", "LastCachedDate", "ValidationDate", "SubmissionKey", "NPRSUBKEY", "VWR_GROUPEDSUBMISSION", "DossierType", "eCTD", "EAEU", "eCTD4");

                List<DbParameter> dbParams = new List<DbParameter>();
                // The parameter order must follow the placeholders: repository key first, then the
                // cutoff date.
                dbParams.Add(new DbParameter() { Name = "RepositoryKey", Value = Util.Db2Long(dataRow["RepositoryKey"]) });
                // Binds the repository's ValidateFromDate to the "x.LastCachedDate >= ?" test, so
                // submissions cached before it are filtered out.
                dbParams.Add(new DbParameter() { Name = "LastCachedDate", Value = Util.DotnetDateToSqlDate((DateTime?)Util.Db2Date(dataRow["ValidateFromDate"])) });

                // The repository's export setting is copied onto each submission it yields.
                int exportXMLReportType = Util.Db2Int(dataRow["ExportXMLReportType"]);


                DataTable subsToValidate = _dbAccess.ExecuteQuery(sql, dbParams);
                // A repository with no matching submissions adds nothing, and the loop moves on to
                // the next repository.
                if (subsToValidate.Rows.Count == 0)
                    continue;
                else
                {
                    foreach (DataRow row in subsToValidate.Rows)
                    {
                        validation.Add(DB2SubmissionValidation(row, exportXMLReportType));
                    }
                }
            }
            return validation;
        }

        /// <summary>
        /// Maps a row of the submission table (x.*), so DossierType here is the submission's own
        /// column and can be NULL even when the dossier's type is what let the row through the
        /// query.
        /// </summary>
        private SubmissionValidation DB2SubmissionValidation(DataRow dataRow, int exportXMLReportType)
        {
            SubmissionValidation submissionValidation = new SubmissionValidation();

            submissionValidation.SubmissionKey = Util.Db2Long(dataRow["SubmissionKey"]);
            submissionValidation.DossierKey = Util.Db2Long(dataRow["DossierKey"]);
            // LastValidatedDate is filled from the submission's LastCachedDate column, not from a
            // validation date.
            submissionValidation.LastValidatedDate = (DateTime?)Util.Db2Date(dataRow["LastCachedDate"]);
            // Takes the repository-level value passed in, since the submission row has no such
            // column.
            submissionValidation.ExportXMLReportType = exportXMLReportType;
            submissionValidation.SequenceNumber = Util.Db2String(dataRow["SequenceNumber"]);
            submissionValidation.DossierType = Util.Db2String(dataRow["DossierType"]);

            return submissionValidation;
        }

        /// <summary>
        /// Maps rows from the grouped query in GetLatestValidateBySubmissionIds; every other
        /// property keeps its default value.
        /// </summary>
        private ValidateSubmission DB2LatestValidateSubmission(DataRow dataRow)
        {
            ValidateSubmission validateSubmission = new ValidateSubmission();

            validateSubmission.SubmissionKey = Util.Db2Long(dataRow["SubmissionKey"]);
            validateSubmission.ValidationDate = Util.Db2Date(dataRow["ValidationDate"]);

            return validateSubmission;
        }

        /// <summary>
        /// Needs all nine named columns in the row; looking up a column the query did not return
        /// throws from the DataRow indexer. This is why the queries that use it add SequenceNumber
        /// and DossierType.
        /// </summary>
        private ValidateSubmission DB2ValidateSubmission(DataRow dataRow)
        {
            ValidateSubmission validateSubmission = new ValidateSubmission();

            validateSubmission.Id = Util.Db2Long(dataRow["Id"]);
            validateSubmission.SubmissionKey = Util.Db2Long(dataRow["SubmissionKey"]);
            validateSubmission.SequenceNumber = Util.Db2String(dataRow["SequenceNumber"]);
            validateSubmission.DossierKey = Util.Db2Long(dataRow["DossierKey"]);
            validateSubmission.ValidationKey = Util.Db2Long(dataRow["ValidationKey"]);
            validateSubmission.ValidationDate = Util.Db2Date(dataRow["ValidationDate"]);
            validateSubmission.UserKey = Util.Db2Long(dataRow["UserKey"]);
            validateSubmission.ValidationStatus = Util.Db2String(dataRow["ValidationStatus"]);
            validateSubmission.DossierType = Util.Db2String(dataRow["DossierType"]);
            return validateSubmission;
        }
    }
}

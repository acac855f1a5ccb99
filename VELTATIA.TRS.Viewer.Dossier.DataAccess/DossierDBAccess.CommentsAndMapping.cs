/*
 * Reads, restores, inserts and updates comments on dossier leaves, and turns database rows into
 * comment and dossier entities, against two storage areas. In-progress comments live in
 * ECTD_COMMENT and are keyed by LeafNodeKey and Submissionkey; archived comments live in
 * VWR_ECTD_COMMENT and are keyed by DossierKey, LeafId and SequenceNumber. The public dispatchers
 * RestoreComment and FilterLeavesHaveComment pick the in-progress variant only when the dossier
 * stage is InProgress and the integration flag is true; in every other case they use the archived
 * variant. Every database call goes through the shared _dbAccess field, and each method reports
 * failure through a sentinel value (false, -1 or null) after logging, not by throwing.
 */
using IDbTransaction = VELTATIA.TRS.Viewer.DataAccess.Interface.IDbTransaction;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.NonEctd.Entity;
using VELTATIA.TRS.Viewer.Utilities;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;

namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    public partial class DossierDBAccess : GeneralDBAccess, IDossierDBAccess, IDbTransaction
    {
        /// <summary>
        /// Routes a restore to one of two tables: an InProgress dossier with isInteration false
        /// still goes to the archived table. Exceptions raised while dispatching are logged and
        /// give false.
        /// </summary>
        public bool RestoreComment(List<long> listchild, DossierStage dossierStage, bool isInteration)
        {
            try
            {
                if (dossierStage == DossierStage.InProgress && isInteration)
                {
                    // Restores rows in ECTD_COMMENT, the table that holds comments of dossiers
                    // still being worked on.
                    return RestoreCommentInProgressDossier(listchild);
                }
                else
                {
                    // Restores rows in VWR_ECTD_COMMENT. Archived, NotFound and non-integration
                    // cases all land here.
                    return RestoreCommentArchivedDossier(listchild);
                }

            }
            catch (Exception ex)
            {

                _log.Error("Error when trying to run function DeleteComment.", ex);
                return false;
            }
        }



        /// <summary>
        /// Clears IsDeleted on every listed comment key in ECTD_COMMENT with one UPDATE. The caller
        /// passes the full set of keys, parent and children alike; no children are looked up here.
        /// </summary>
        public bool RestoreCommentInProgressDossier(List<long> listchild)
        {
            // Without a data access object there is nothing to run, so the restore counts as
            // failed.
            if (_dbAccess == null)
            {
                return false;
            }
            try
            {
                StringBuilder restoreCommentLeaf = new StringBuilder();
                //restore all comment and child of selected parent
                foreach (long item in listchild)
                {
                    // Each key is written as a quoted literal followed by a comma. For example,
                    // keys 5 and 9 build "'5','9',".
                    restoreCommentLeaf.AppendFormat("'{0}',", item);
                }
                // Trimming the trailing comma turns "'5','9'," into "'5','9'", which fills the IN
                // list. An empty key list leaves the IN list empty.
                string listCommentToRestore = restoreCommentLeaf.ToString().TrimEnd(',');

                string query = string.Format("UPDATE {0} SET {1} = 0 WHERE {2} in ({3})", "ECTD_COMMENT", "IsDeleted", "CommentKey", listCommentToRestore);
                int affectedRows = _dbAccess.ExecuteNonQuery(query);
                // True only when the UPDATE changed at least one row, so keys that match nothing
                // give false.
                return affectedRows > 0;


            }
            catch (Exception ex)
            {

                _log.Error("Error when trying to run function UpdateComment.", ex);

                return false;
            }

        }

        /// <summary>
        /// Same steps as the in-progress restore, but against VWR_ECTD_COMMENT, the archived
        /// comment table.
        /// </summary>
        public bool RestoreCommentArchivedDossier(List<long> listchild)
        {
            if (_dbAccess == null)
            {
                return false; 
            }
            try
            {
                StringBuilder restoreCommentLeaf = new StringBuilder();
                //restore all comment and child of selected parent
                foreach (long item in listchild)
                {
                    restoreCommentLeaf.AppendFormat("'{0}',", item);
                }
                string listCommentToRestore = restoreCommentLeaf.ToString().TrimEnd(',');

                // For keys 5 and 9 the text becomes UPDATE VWR_ECTD_COMMENT SET IsDeleted = 0
                // WHERE CommentKey in ('5','9').
                string query = string.Format("UPDATE {0} SET {1} = 0 WHERE {2} in ({3})", "VWR_ECTD_COMMENT", "IsDeleted", "CommentKey", listCommentToRestore);
                int affectedRows = _dbAccess.ExecuteNonQuery(query);
                return affectedRows > 0;


            }
            catch (Exception ex)
            {

                _log.Error("Error when trying to run function UpdateComment.", ex);

                return false;
            }
        }

        /// <summary>
        /// Inserts an in-progress comment through the stored procedure and returns the new
        /// CommentKey it hands back. Returns -1 when no data access object exists or when any step
        /// throws.
        /// </summary>
        public long InsertCommentInProgressDossier(NewCommentViewerModel input)
        {
            // -1 stays the result whenever the key cannot be read back, so callers must treat a
            // negative key as failure.
            long result = -1;
            if (_dbAccess == null)
            {
                return result;
            }

            try
            {
                // Before execution, CommentKey is registered as an output parameter seeded with
                // 0L. The procedure fills it in, and the value is read after the call.
                IVwrDbCommand command = _dbAccess.GetCommandInstance("spVWRCommentInsertInProgress");
                command.CommandType = CommandType.StoredProcedure;
                // return key
                command.AddOutParameter("CommentKey", 0L);
                command.AddParameter("LeafNodeKey", input.LeafNodeKey);
                command.AddParameter("Submissionkey", input.SubmissionKey);
                command.AddParameter("Subject", input.Subject);
                command.AddParameter("Note", input.Note);
                command.AddParameter("AttachedFile", input.AttachedFile);
                command.AddParameter("CommentStatus", input.Status);
                command.AddParameter("CommentType", input.Type);
                command.AddParameter("UserKey", input.UserKey);
                command.AddParameter("AssignedUserKey", input.AssignedUserKey);
                command.AddParameter("ParentKey", input.ParentKey);
                command.AddParameter("AccessType", input.AccessType);
                // The creation time comes from the local clock at insert time, not from the input
                // model.
                command.AddParameter("CreationDate", Util.DotnetNullableDateToSqlDate(DateTime.Now));
                _dbAccess.ExecuteNonQuery(command);


                // The output value is cast straight to long. If the procedure returns a value of
                // another type, the cast throws and the catch block returns -1.
                result = (long)command.GetOuputParamValue();

                return result;
            }
            catch (Exception ex)
            {

                _log.Error("Error when trying to run function InsertComment.", ex);

                return result;
            }
        }

        /// <summary>
        /// Inserts an archived comment. Unlike the in-progress insert, it places the comment by
        /// DossierKey, LeafId, SectionPath and SequenceNumber, and it also passes IsDeleted and
        /// UpdatedDate.
        /// </summary>
        public long InsertCommentArchivedDossier(NewCommentViewerModel input)
        {
            long result = -1;
            if (_dbAccess == null)
            {
                return result;
            }

            try
            {
                IVwrDbCommand command = _dbAccess.GetCommandInstance("VWRCommentInsert");
                command.CommandType = CommandType.StoredProcedure;
                // return key
                command.AddOutParameter("CommentKey", 0L);
                command.AddParameter("DossierKey", input.DossierKey);
                command.AddParameter("LeafId", input.LeafId);
                command.AddParameter("SectionPath", input.SectionPath);
                command.AddParameter("SequenceNumber", input.SequenceNumber);
                command.AddParameter("Subject", input.Subject);
                command.AddParameter("Note", input.Note);
                command.AddParameter("AttachedFile", input.AttachedFile);
                command.AddParameter("CommentStatus", input.Status);
                command.AddParameter("CommentType", input.Type);
                command.AddParameter("UserKey", input.UserKey);
                command.AddParameter("AssignedUserKey", input.AssignedUserKey);
                command.AddParameter("ParentKey", input.ParentKey);
                command.AddParameter("AccessType", input.AccessType);
                command.AddParameter("IsDeleted", input.IsDeleted);
                // CreationDate and UpdatedDate each read the clock on their own, so they may
                // differ by a few ticks.
                command.AddParameter("CreationDate", Util.DotnetNullableDateToSqlDate(DateTime.Now));
                command.AddParameter("UpdatedDate", Util.DotnetNullableDateToSqlDate(DateTime.Now));
                var p = _dbAccess.ExecuteQuery(command);

                // The new key is read from the output parameter, not from any returned rows.
                result = (long)command.GetOuputParamValue();

                return result;
            }
            catch (Exception ex)
            {

                _log.Error("Error when trying to run function InsertComment.", ex);

                return result;
            }
        }
        /// <summary>
        /// Updates an in-progress comment through a stored procedure and returns the affected-row
        /// count from ExecuteNonQuery. Returns -1 when no data access object exists or an exception
        /// occurs.
        /// </summary>
        public int UpdateCommentInProgressDossier(NewCommentViewerModel input)
        {
            int result = -1;
            if (_dbAccess == null)
            {
                return result;
            }

            try
            {
                IVwrDbCommand command = _dbAccess.GetCommandInstance("spCommentUpdate");
                command.CommandType = CommandType.StoredProcedure;
                command.AddParameter("CommentKey", input.CommentKey);
                command.AddParameter("LeafNodeKey", input.LeafNodeKey);
                command.AddParameter("Subject", input.Subject);
                command.AddParameter("Note", input.Note);
                command.AddParameter("AttachedFile", input.AttachedFile);
                // When the connection's provider string is exactly "Postgre", status and type are
                // passed as int casts. Every other provider gets the values as they are on the
                // model.
                if (_dbAccess.GetConnectionInstance().Provider == "Postgre")
                {
                    command.AddParameter("CommentStatus", (int)input.Status);
                    command.AddParameter("CommentType", (int)input.Type);
                }
                else
                {
                    command.AddParameter("CommentStatus", input.Status);
                    command.AddParameter("CommentType", input.Type);
                }
                command.AddParameter("UserKey", input.UserKey);
                command.AddParameter("AssignedUserKey", input.AssignedUserKey);
                command.AddParameter("ParentKey", input.ParentKey);
                // AccessType follows the same provider rule as status and type: an int cast only
                // for "Postgre".
                if (_dbAccess.GetConnectionInstance().Provider == "Postgre")
                {
                    command.AddParameter("AccessType", (int)input.AccessType);
                }
                else
                {
                    command.AddParameter("AccessType", input.AccessType);
                }
                command.AddParameter("UpdatedDate", Util.DotnetNullableDateToSqlDate(DateTime.Now));



                // The stored procedure's row count is returned as is; 0 means no comment matched
                // CommentKey.
                result = _dbAccess.ExecuteNonQuery(command);

                return result;
            }
            catch (Exception ex)
            {

                _log.Error("Error when trying to run function UpdateComment.", ex);

                return result;
            }
        }
        /// <summary>
        /// Updates only Note, CommentStatus and CommentType of one archived comment. The other
        /// fields of the input model are ignored here.
        /// </summary>
        public int UpdateCommentArchivedDossier(NewCommentViewerModel input)
        {
            int result = -1;
            if (_dbAccess == null)
            {
                return result;
            }

            try
            {

                // The placeholders are positional, so this list must follow the order of the ?
                // marks: Note, CommentStatus, CommentType, then CommentKey for the WHERE clause.
                // Reordering the Add calls would write values into the wrong columns.
                var dbParams = new List<DbParameter>();
                dbParams.Add(new DbParameter { Name = "Note", Value = input.Note });
                dbParams.Add(new DbParameter { Name = "CommentStatus", Value = input.Status });
                dbParams.Add(new DbParameter { Name = "CommentType", Value = input.Type });
                dbParams.Add(new DbParameter { Name = "CommentKey", Value = input.CommentKey });
                string query = string.Format("UPDATE {0} SET {1} = ?, {2} = ?, {3} = ? WHERE {4} = ?"
                    , "VWR_ECTD_COMMENT", "Note", "CommentStatus", "CommentType", "CommentKey");
                // Returns the number of rows changed: 1 for an existing key, 0 for an unknown one,
                // and -1 if the call throws.
                result = _dbAccess.ExecuteNonQuery(query,dbParams);
                return result;
            }
            catch (Exception ex)
            {

                _log.Error("Error when trying to run function UpdateComment.", ex);

                return result;
            }
        }
        /// <summary>
        /// Returns, for the given leaves, the comment rows that are not deleted, so the caller can
        /// tell which leaves carry comments. A null eCTDApp throws inside the try and gives an
        /// empty list. When the chosen helper itself fails it returns null, so callers can receive
        /// null as well as an empty list.
        /// </summary>
        public List<CommentViewer> FilterLeavesHaveComment(List<string> leafIDs, EctdApplication eCTDApp, bool isIntegration)
        {
            List<CommentViewer> result = new List<CommentViewer>();
            try
            {
                // Only the in-progress path ignores the dossier key. It identifies comments by
                // numeric LeafNodeKey rather than by string LeafId.
                if (eCTDApp.Stage == DossierStage.InProgress && isIntegration)
                {
                    result = FilterLeavesHaveCommentInProgressDossier(leafIDs);
                }
                else
                {
                    result = FilterLeavesHaveCommentArchivedDossier(leafIDs, eCTDApp.DossierKey);
                }
            }
            catch (Exception ex)
            {

                _log.Error("Error when trying to run function FilterLeavesHaveComment.", ex);
            }
            return result;
        }

        /// <summary>
        /// Archived lookup: matches string LeafIds within one dossier and returns LeafId,
        /// SequenceNumber, UserKey, AssignedUserKey and AccessType for each live comment row.
        /// </summary>
        private List<CommentViewer> FilterLeavesHaveCommentArchivedDossier(List<string> leafIDs, long dossierKey)
        {
            try
            {
                List<CommentViewer> result = new List<CommentViewer>();
                DataTable dataTable = new DataTable();
                StringBuilder leaf = new StringBuilder();
                List<DbParameter> dbParams = new List<DbParameter>();
                foreach (var item in leafIDs)
                {
                    // Each id goes through five steps in order: single quotes become double
                    // quotes, then HTML encoding, XML escaping, URI data escaping and regex
                    // escaping. The result is wrapped in single quotes. LeafId values in the table
                    // only match if they equal the transformed text.
                    var id = item.Replace("'", "\"");
                    id = WebUtility.HtmlEncode(id);
                    id = SecurityElement.Escape(id);
                    id = Uri.EscapeDataString(id);
                    id = Regex.Escape(id);
                    leaf.AppendFormat("'{0}',", id);
                }
                // After the trailing comma is trimmed, the list fills the IN clause. An empty
                // leafIDs list leaves the IN list empty.
                string leaves = leaf.ToString().TrimEnd(',');
                // Only the dossier key is bound as a parameter, through the ? placeholder. The
                // leaf list goes into the SQL text itself.
                string query = string.Format("select  {3}, {4}, {5}, {6},{7} " +
                    "from {2} where DossierKey = ? and IsDeleted = 0 and LeafId in ({0})", leaves, dossierKey
                    , "VWR_ECTD_COMMENT", "LeafId", "SequenceNumber"
                    , "UserKey", "AssignedUserKey", "AccessType");

                // This single parameter binds the DossierKey = ? placeholder.
                dbParams.Add(new DbParameter { Name = "dossierKey", Value = dossierKey });
                dataTable = _dbAccess.ExecuteQuery(query, dbParams);
                foreach (DataRow row in dataTable.Rows)
                {
                    CommentViewer commentAfterConvert = new CommentViewer();
                    commentAfterConvert.LeafId = row["LeafId"].ToString();
                    commentAfterConvert.SequenceNumber = row["SequenceNumber"].ToString();
                    // Int64.Parse throws on a null or non-numeric value. Any such row sends the
                    // whole call to the catch block, which returns null instead of a partial list.
                    commentAfterConvert.UserKey = Int64.Parse(row["UserKey"].ToString());
                    commentAfterConvert.AssignedUserKey = Int64.Parse(row["AssignedUserKey"].ToString());
                    commentAfterConvert.AccessType = Int64.Parse(row["AccessType"].ToString());
                    result.Add(commentAfterConvert);
                }
                return result;
            }
            catch (Exception ex)
            {

                _log.Error("Error when trying to run function FilterLeavesHaveCommentArchivedDossier.", ex);
                // Null, not an empty list, signals a failed lookup to FilterLeavesHaveComment.
                return null;
            }        
        }
        /// <summary>
        /// In-progress lookup: leaf ids are treated as numeric LeafNodeKeys. Each live comment is
        /// joined to its submission to pick up the sequence number.
        /// </summary>
        private List<CommentViewer> FilterLeavesHaveCommentInProgressDossier(List<string> leafIDs)
        {
            try
            {
                List<CommentViewer> result = new List<CommentViewer>();
                DataTable dataTable = new DataTable();
                StringBuilder leaf = new StringBuilder();
                List<DbParameter> dbParams = new List<DbParameter>();

                foreach (var item in leafIDs)
                {
                    // Ids that do not parse as long are silently dropped. For example, "12", "x"
                    // and "30" build "12,30,", so "x" is never queried.
                    if (long.TryParse(item, out long l)) leaf.AppendFormat("{0},", l);
                }


                string leaves = leaf.ToString().TrimEnd(',');
                // The join ties each comment to ectd_submission through Submissionkey. DISTINCT
                // collapses rows that repeat the same leaf, user, assignee, access type and
                // sequence.
                string query = string.Format("SELECT DISTINCT c.{0}, c.{1}, c.{2}, c.{3}, s.{4} " +
                    "FROM {5} c, ectd_submission s WHERE c.{6} = 0 AND c.{0} IN ({7}) AND c.{8} = s.{8}",
                    "LeafNodeKey", "UserKey", "AssignedUserKey",
                    "AccessType", "SequenceNumber", "ECTD_COMMENT",
                    "IsDeleted", leaves, "Submissionkey");

                dataTable = _dbAccess.ExecuteQuery(query);
                foreach (DataRow row in dataTable.Rows)
                {
                    CommentViewer commentAfterConvert = new CommentViewer();
                    // Sequence numbers are left-padded with zeros to four characters, so 7 becomes
                    // "0007" and 12 becomes "0012". This gives them the same form as archived
                    // sequence numbers.
                    commentAfterConvert.SequenceNumber = row["SequenceNumber"].ToString().PadLeft(4, '0');
                    commentAfterConvert.LeafNodeKey = Int64.Parse(row["LeafNodeKey"].ToString());
                    commentAfterConvert.UserKey = Int64.Parse(row["UserKey"].ToString());
                    commentAfterConvert.AssignedUserKey = Int64.Parse(row["AssignedUserKey"].ToString());
                    commentAfterConvert.AccessType = Int64.Parse(row["AccessType"].ToString());
                    result.Add(commentAfterConvert);
                }

                return result;
            }
            catch (Exception ex)
            {

                _log.Error("Error when trying to run function FilterLeavesHaveCommentInProgressDossier.", ex);
                // As in the archived lookup, null tells the dispatcher that the query or a row
                // conversion failed.
                return null;
            }

        }
        /// <summary>
        /// Maps a VWR_ECTD_COMMENT row to a CommentViewer. It fills the archived placement fields
        /// DossierKey, LeafId, SectionPath and SequenceNumber, and leaves LeafNodeKey and
        /// SubmissionKey unset.
        /// </summary>
        private CommentViewer DbToComment(DataRow dataRow)
        {
            CommentViewer comment = new CommentViewer();

            // Every text field except CommentKey is trimmed before conversion. Numeric columns go
            // through Util.Db2Long rather than Int64.Parse.
            comment.CommentKey = Util.Db2Long(dataRow["CommentKey"].ToString());
            comment.SequenceNumber = dataRow["SequenceNumber"].ToString().Trim();
            comment.DossierKey = Util.Db2Long(dataRow["DossierKey"].ToString().Trim());
            comment.LeafId = dataRow["LeafId"].ToString().Trim();
            comment.SectionPath = dataRow["SectionPath"].ToString().Trim();
            comment.Subject = dataRow["Subject"].ToString().Trim();
            comment.Note = dataRow["Note"].ToString().Trim();
            comment.AttachedFile = dataRow["AttachedFile"].ToString().Trim();
            comment.Status = Util.Db2Long(dataRow["CommentStatus"].ToString().Trim());
            comment.Type = Util.Db2Long(dataRow["CommentType"].ToString().Trim());
            comment.UserKey = Util.Db2Long(dataRow["UserKey"].ToString().Trim());
            comment.AssignedUserKey = Util.Db2Long(dataRow["AssignedUserKey"].ToString().Trim());
            comment.ParentKey = Util.Db2Long(dataRow["ParentKey"].ToString().Trim());
            comment.AccessType = Util.Db2Long(dataRow["AccessType"].ToString().Trim());
            comment.IsDeleted = Util.Db2Long(dataRow["IsDeleted"].ToString().Trim());

            return comment;
        }
        /// <summary>
        /// Maps an ECTD_COMMENT row to a CommentViewer. It fills LeafNodeKey and SubmissionKey in
        /// place of the archived placement fields. Note that the column name used is Submissionkey,
        /// with a lowercase k.
        /// </summary>
        private CommentViewer eCTDDbToComment(DataRow dataRow)
        {
            CommentViewer comment = new CommentViewer();

            comment.CommentKey = Util.Db2Long(dataRow["CommentKey"].ToString());
            comment.LeafNodeKey = Util.Db2Long(dataRow["LeafNodeKey"].ToString().Trim());
            comment.Subject = dataRow["Subject"].ToString().Trim();
            comment.Note = dataRow["Note"].ToString().Trim();
            comment.AttachedFile = dataRow["AttachedFile"].ToString().Trim();
            comment.Status = Util.Db2Long(dataRow["CommentStatus"].ToString().Trim());
            comment.Type = Util.Db2Long(dataRow["CommentType"].ToString().Trim());
            comment.UserKey = Util.Db2Long(dataRow["UserKey"].ToString().Trim());
            comment.AssignedUserKey = Util.Db2Long(dataRow["AssignedUserKey"].ToString().Trim());
            comment.ParentKey = Util.Db2Long(dataRow["ParentKey"].ToString().Trim());
            comment.AccessType = Util.Db2Long(dataRow["AccessType"].ToString().Trim());
            comment.IsDeleted = Util.Db2Long(dataRow["IsDeleted"].ToString().Trim());
            comment.SubmissionKey = Util.Db2Long(dataRow["Submissionkey"].ToString().Trim());
            return comment;
        }
        

        /// <summary>
        /// Builds a dossier from a row. The concrete type comes from the trimmed DossierType:
        /// "eCTD", "eCTD4" and "EAEU" build an EctdApplication, "Non-eCTD" builds a
        /// NonEctdApplication, and any other value returns null. Columns read without a Contains
        /// check must exist, or the DataRow indexer throws.
        /// </summary>
        private VELTATIA.TRS.Viewer.Entity.DossierView.Dossier DbToDossier(DataRow dataRow, ArchiveRepository repository, EctdConnection connection)
        {
            VELTATIA.TRS.Viewer.Entity.DossierView.Dossier dossier = null;
            switch (dataRow["DossierType"].ToString().Trim())
            {
                case "eCTD":
                case "eCTD4":
                case "EAEU":
                    dossier = new EctdApplication();
                    // add sequence count
                    int sequenceCount = Util.Db2Int(dataRow["SequenceCount"].ToString());
                    // A sequence count of -1 is stored as 0. Other values, including other
                    // negatives, are kept as they are, unlike DbToEctdDossier, which clamps every
                    // negative value to 0.
                    if (sequenceCount == -1)
                    {
                        (dossier as EctdApplication).SequenceCount = 0;
                    }
                    else
                    {
                        (dossier as EctdApplication).SequenceCount = sequenceCount;
                    }
                    // HasMultipleTypes is optional. The mixed flag is set only when the column
                    // exists, is not DBNull and is not empty, and it is true only for the value 1.
                    if(dataRow.Table.Columns.Contains("HasMultipleTypes") && dataRow["HasMultipleTypes"] != DBNull.Value && !String.IsNullOrEmpty(dataRow["HasMultipleTypes"].ToString())) {
                        (dossier as EctdApplication).IsMixedDossier = Util.Db2Int(dataRow["HasMultipleTypes"].ToString()) == 1;
                    }
                    break;

                case "Non-eCTD":
                    dossier = new NonEctdApplication()
                    {
                        Subtype = dataRow["DossierSubtype"].ToString()
                    };
                    break;
            }


            // An unrecognised DossierType stops here, before any common field is read.
            if (dossier == null)
            {
                return dossier;
            }

            if (dataRow.Table.Columns.Contains("FavoriteDossier"))
            {
                // A missing or empty favourite value counts as -1, so the dossier is a favourite
                // only when the stored number is above 0. For example, "" gives false and "3"
                // gives true.
                dossier.IsFavorite = (string.IsNullOrEmpty($"{dataRow["FavoriteDossier"]}") ? -1 : Util.Db2Long(dataRow["FavoriteDossier"])) > 0;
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
            string isContainsCorrespondence = "";
            // DBNull.ToString() gives an empty string, so a DBNull value leaves HasCorrespondence
            // untouched. Only "1" or "TRUE", in any case, set it.
            if (dataRow["IsContainsCorrespondence"] != null)
            {
                isContainsCorrespondence = dataRow["IsContainsCorrespondence"].ToString().ToUpper();
                // only set to true when isContainsCorrespondence is 1 or "true"                
                if (isContainsCorrespondence == "1" || isContainsCorrespondence == "TRUE")
                {
                    dossier.HasCorrespondence = true;
                }
            }

            // The date is converted only when the text form is non-empty. A DBNull value, whose
            // text is empty, leaves LastOpenedDate as the entity had it.
            if (dataRow["LastOpenedDate"] != null && !string.IsNullOrEmpty(dataRow["LastOpenedDate"].ToString()))
            {
                DateTime? lastOpenedDate = Util.DbDateToNullableDate(dataRow["LastOpenedDate"]);
                dossier.LastOpenedDate = lastOpenedDate;
            }

            if (dataRow["LastCachingDate"] != null && !string.IsNullOrEmpty(dataRow["LastCachingDate"].ToString()))
            {
                DateTime? lastCachingDate = Util.DbDateToNullableDate(dataRow["LastCachingDate"]);
                dossier.LastCachingDate = lastCachingDate;
            }

            // The correspondence variable is reused for IsManualClassify. The same "1" or "TRUE"
            // rule applies, and nothing here ever sets the flag to false.
            isContainsCorrespondence = dataRow["IsManualClassify"].ToString().ToUpper();
            // only set to true when isContainsCorrespondence is 1 or "true"                
            if (isContainsCorrespondence == "1" || isContainsCorrespondence == "TRUE")
            {
                dossier.IsManualClassify = true;
            }

            // The repository key takes priority. A row with both keys set is Archived; InProgress
            // needs a usable connection key and a repository key that is DBNull or -1.
            if (!Convert.IsDBNull(dataRow["RepositoryKey"]) && Util.Db2Int(dataRow["RepositoryKey"].ToString()) != -1)
            {
                dossier.Stage = DossierStage.Archived;
            }
            else if (!Convert.IsDBNull(dataRow["ECTDConnectionKey"]) && Util.Db2Int(dataRow["ECTDConnectionKey"].ToString()) != -1)
            {
                dossier.Stage = DossierStage.InProgress;
            }
            else
            {
                // When neither key is usable, the repository and connection passed in are cleared,
                // so a NotFound dossier never carries them.
                dossier.Repository = null;
                dossier.Connection = null;
                dossier.Stage = DossierStage.NotFound;
            }

            // UpdatedDate, ValidatedDate and ValidatedBy are optional columns. Each is read only
            // when present, not DBNull and not empty.
            if (dataRow.Table.Columns.Contains("UpdatedDate") && dataRow["UpdatedDate"]!=DBNull.Value && !string.IsNullOrEmpty(dataRow["UpdatedDate"].ToString()))
            {
                DateTime? updatedDate = Util.DbDateToNullableDate(dataRow["UpdatedDate"]);
                dossier.UpdatedDate = updatedDate;
            }
            if (dataRow.Table.Columns.Contains("ValidatedDate") && dataRow["ValidatedDate"] != DBNull.Value && !string.IsNullOrEmpty(dataRow["ValidatedDate"].ToString()))
            {
                DateTime? validatedDate = Util.DbDateToNullableDate(dataRow["ValidatedDate"]);
                dossier.ValidatedDate = validatedDate;
            }
            if (dataRow.Table.Columns.Contains("ValidatedBy") && dataRow["ValidatedBy"] != DBNull.Value && !string.IsNullOrEmpty(dataRow["ValidatedBy"].ToString()))
            {
                dossier.ValidatedBy = dataRow["ValidatedBy"].ToString();
            }
            // Inactive must exist in the row. A non-null value is converted with
            // Convert.ToBoolean, so numeric 0 or 1 and "True" or "False" strings are accepted.
            if (dataRow["Inactive"] != DBNull.Value)
            {
                dossier.Inactive = Convert.ToBoolean(dataRow["Inactive"]);
            }
            return dossier;
        }

        /// <summary>
        /// Builds an EctdApplicationInfo from a dossier row, without checking DossierType. It fills
        /// the same common fields and stage as DbToDossier, but it skips the favourite, mixed-type,
        /// date-audit and Inactive columns.
        /// </summary>
        private EctdApplicationInfo DbToEctdDossier(DataRow dataRow, ArchiveRepository repository, EctdConnection connection)
        {
            EctdApplicationInfo dossier = new EctdApplicationInfo();
            // add sequence count
            int sequenceCount = Util.Db2Int(dataRow["SequenceCount"].ToString());
            // Any negative count becomes 0. For example, -1 and -5 both give 0, while 3 stays 3.
            dossier.SequenceCount = sequenceCount >= 0 ? sequenceCount : 0;

            dossier.DossierKey = Util.Db2Long(dataRow["DossierKey"].ToString());
            dossier.Repository = repository;
            dossier.Connection = connection;
            dossier.Name = dataRow["DossierName"].ToString();
            dossier.DossierType = dataRow["DossierType"].ToString().Trim();
            dossier.RelativePath = dataRow["RelativePath"].ToString();
            dossier.Region = dataRow["Region"].ToString();
            dossier.ModifiedDate = Util.Db2Date(dataRow["ModifiedDate"]);
            dossier.Product = dataRow["Product"].ToString();
            string isContainsCorrespondence = "";
            if (dataRow["IsContainsCorrespondence"] != null)
            {
                isContainsCorrespondence = dataRow["IsContainsCorrespondence"].ToString().ToUpper();
                // only set to true when isContainsCorrespondence is 1 or "true"                
                if (isContainsCorrespondence == "1" || isContainsCorrespondence == "TRUE")
                {
                    dossier.HasCorrespondence = true;
                }
            }

            if (dataRow["LastOpenedDate"] != null && !string.IsNullOrEmpty(dataRow["LastOpenedDate"].ToString()))
            {
                DateTime? lastOpenedDate = Util.DbDateToNullableDate(dataRow["LastOpenedDate"]);
                dossier.LastOpenedDate = lastOpenedDate;
            }

            if (dataRow["LastCachingDate"] != null && !string.IsNullOrEmpty(dataRow["LastCachingDate"].ToString()))
            {
                DateTime? lastCachingDate = Util.DbDateToNullableDate(dataRow["LastCachingDate"]);
                dossier.LastCachingDate = lastCachingDate;
            }

            isContainsCorrespondence = dataRow["IsManualClassify"].ToString().ToUpper();
            // only set to true when isContainsCorrespondence is 1 or "true"                
            if (isContainsCorrespondence == "1" || isContainsCorrespondence == "TRUE")
            {
                dossier.IsManualClassify = true;
            }

            // Same stage precedence as DbToDossier: Archived wins over InProgress, and when
            // neither key is usable the result is NotFound with the repository and connection
            // cleared.
            if (!Convert.IsDBNull(dataRow["RepositoryKey"]) && Util.Db2Int(dataRow["RepositoryKey"].ToString()) != -1)
            {
                dossier.Stage = DossierStage.Archived;
            }
            else if (!Convert.IsDBNull(dataRow["ECTDConnectionKey"]) && Util.Db2Int(dataRow["ECTDConnectionKey"].ToString()) != -1)
            {
                dossier.Stage = DossierStage.InProgress;
            }
            else
            {
                dossier.Repository = null;
                dossier.Connection = null;
                dossier.Stage = DossierStage.NotFound;
            }
            return dossier;
        }
    }
}

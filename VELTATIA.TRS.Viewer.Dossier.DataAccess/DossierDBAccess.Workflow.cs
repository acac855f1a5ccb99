/*
 * Reads and writes the review workflow status of a dossier and of its nodes. Every public read
 * loads all status rows of the dossier once through ReadWorkflowRows, then matches them in memory:
 * FindSectionRow finds a node's own row, InheritedRow finds the cascading fallback, and StatusOf
 * chooses the lookup by workflow type. Writes go through InsertUpdateWorkflowStatus. When a
 * comment is given, it is then written onto the newest history row of the returned status id.
 * Sequence and key comparisons ignore case, and a null value counts as empty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Viewer.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Utilities;

namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    /// <summary>
    /// The review workflow of a dossier in VWR_INDX_WORKFLOW_STATUS (one row a dossier, a review
    /// sequence, or a section, DSD or document path of a sequence) and VWR_INDX_WORKFLOW_HISTORY (one
    /// row a change). A node without a row of its own is NotStarted; in the inheriting (cascading)
    /// read it takes the status of the nearest section above it, then of its sequence, then of the
    /// dossier.
    /// </summary>
    public partial class DossierDBAccess
    {
        /// <summary>
        /// The single placeholder is bound to the dossier key. The query always returns every row
        /// of the dossier, and filtering happens afterwards in C#.
        /// </summary>
        private const string WORKFLOW_STATUS_SELECT = "SELECT Id, ReviewSequence, SectionPath, Type, Status, ManualStatus FROM VWR_INDX_WORKFLOW_STATUS WHERE DossierKey = ?";

        /// <summary>
        /// Takes status only from a node's own row. A node without a row of its own gets NotStarted
        /// and is never marked inherited.
        /// </summary>
        public List<LeafNode> GetWorkflowStatusForNodes(List<LeafNode> nodes, long dossierKey, string workflowKeys, string submissionNumber, bool isPrimaryStatus = false, string dossierType = "")
        {
            return ApplyWorkflowStatus(nodes, dossierKey, workflowKeys, submissionNumber, false);
        }

        /// <summary>
        /// Same walk as GetWorkflowStatusForNodes, but a node without a row of its own falls back
        /// through InheritedRow.
        /// </summary>
        public List<LeafNode> GetWorkflowStatusInheritNodes(List<LeafNode> nodes, long dossierKey, string workflowKeys, string submissionNumber, bool isPrimaryStatus = false)
        {
            return ApplyWorkflowStatus(nodes, dossierKey, workflowKeys, submissionNumber, true);
        }

        /// <summary>True when every node of the list has the status (a node without a row counts as NotStarted).</summary>
        public bool CheckWorkflowStatusForNodes(List<WorkflowStatusForNode> nodes, long dossierKey, string workflowKeys, string submissionNumber, WorkflowStatusEnum checkStatus)
        {
            // An empty or null list is true with no query made.
            if (nodes == null || nodes.Count == 0)
            {
                return true;
            }
            var rows = ReadWorkflowRows(dossierKey);
            // Only a null Submission falls back to submissionNumber; an empty string is looked up
            // as it stands. A node whose type is neither dossier nor sequence matches only its own
            // section row, never an inherited one.
            return nodes.All(node => StatusOf(rows, node.WorkflowType, node.Submission ?? submissionNumber, node.WorkflowKey) == checkStatus);
        }

        /// <summary>The report's statuses (by the report's keys) of the review sequence and of the dossier.</summary>
        public Dictionary<string, WorkflowStatusEnum> GetWorkflowStatusForReport(long dossierKey, string submissionNumber)
        {
            // Keeps the dossier's entries plus those whose ReviewSequence equals submissionNumber,
            // ignoring case. Type holds text, so it is compared with the DOSSIER enum number
            // turned into a string.
            return GetWorkflowStatusForReport(dossierKey)
                .Where(e => e.Value.Type == ((int)WorkflowType.DOSSIER).ToString() || string.Equals(e.Value.ReviewSequence, submissionNumber, StringComparison.OrdinalIgnoreCase))
                .ToDictionary(e => e.Key, e => e.Value.Status);
        }

        public WorkflowStatusForDossier GetWorkflowStatusForDossier(long dossierKey)
        {
            // When the dossier has no dossier-type row, the result has Id 0 and NotStarted.
            return ToDossierStatus(dossierKey, ReadWorkflowRows(dossierKey).FirstOrDefault(r => r.WorkflowType == WorkflowType.DOSSIER));
        }

        public WorkflowStatusForDossier GetWorkflowStatusForSubmission(long dossierKey, string submissionKey)
        {
            // Picks the first SUBMISSION row of that sequence. If there is none, the result has Id
            // 0 and NotStarted.
            return ToDossierStatus(dossierKey, ReadWorkflowRows(dossierKey).FirstOrDefault(r => r.WorkflowType == WorkflowType.SUBMISSION && SameText(r.ReviewSequence, submissionKey)));
        }

        /// <summary>Writes the status and, with a comment, puts the comment on the change's history row. The row id, or -1.</summary>
        public int InsertUpdateWorkflowStatusForNode(WorkflowStatusInsertUpdate workflowStatus, long userId)
        {
            // Only a positive id counts as a write, so the comment step is skipped on -1 or 0.
            var id = InsertUpdateWorkflowStatus(workflowStatus, userId);
            if (id > 0 && !string.IsNullOrEmpty(workflowStatus.Comment))
            {
                // The highest history Id of this status row is taken as the change just written,
                // so this update has to follow the write directly.
                _dbAccess.ExecuteNonQuery("UPDATE VWR_INDX_WORKFLOW_HISTORY SET Comment = ? WHERE Id = (SELECT MAX(Id) FROM VWR_INDX_WORKFLOW_HISTORY WHERE WorkflowStatusId = ?)",
                    new List<DbParameter>
                    {
                        new DbParameter { Name = "Comment", Value = workflowStatus.Comment },
                        new DbParameter { Name = DBColumnName.WorkflowStatusId, Value = id }
                    });
            }
            return id;
        }

        public int InsertUpdateWorkflowStatusForDossier(long dossierKey, WorkflowType type, WorkflowStatusEnum status, string comment, long userId)
        {
            return InsertUpdateWorkflowStatusForNode(new WorkflowStatusInsertUpdate(dossierKey, type, status, comment), userId);
        }

        public int InsertUpdateWorkflowStatusForSubmission(long dossierKey, string submissionNumber, WorkflowType type, WorkflowStatusEnum status, string comment, long userId)
        {
            return InsertUpdateWorkflowStatusForNode(new WorkflowStatusInsertUpdate(dossierKey, null, status, type, submissionNumber, comment), userId);
        }

        /// <summary>The changes of one status row, newest first.</summary>
        public List<WorkflowHistory> GetWorkflowHistory(long workflowId)
        {
            // The LEFT JOIN keeps history rows whose user has no match. Rows with the same date
            // are ordered by Id, newest first.
            const string sql = @"SELECT h.ReviewSequence, h.Comment, h.UpdatedDate, h.Status, ug.UserName
                FROM VWR_INDX_WORKFLOW_HISTORY h LEFT JOIN VELVOVO_USERGROUP ug ON h.UserId = ug.UserKey
                WHERE h.WorkflowStatusId = ? ORDER BY h.UpdatedDate DESC, h.Id DESC";
            var dt = _dbAccess.ExecuteQuery(sql, new List<DbParameter> { new DbParameter { Name = DBColumnName.WorkflowStatusId, Value = workflowId } });
            return dt.Rows.Cast<DataRow>().Select(row => new WorkflowHistory
            {
                ReviewSequence = Util.Db2String(row[DBColumnName.ReviewSequence]),
                Comment = Util.Db2String(row["Comment"]),
                UserName = Util.Db2String(row[DBColumnName.UserName]),
                UpdatedDate = Util.Db2Date(row[DBColumnName.UpdatedDate]),
                Status = (WorkflowStatusEnum)Util.Db2Int(row[DBColumnName.Status])
            }).ToList();
        }

        /// <summary>The changes made while one of the sequences was under review.</summary>
        public List<WorkflowHistory> GetWorkflowHistoryWithReviewSequence(long workflowId, List<string> sequenceNumbers)
        {
            // A null list gives an empty set, so nothing is returned. Rows without a
            // ReviewSequence are always dropped, and the filter runs in memory over the full
            // history.
            var sequences = new HashSet<string>(sequenceNumbers ?? new List<string>(), StringComparer.OrdinalIgnoreCase);
            return GetWorkflowHistory(workflowId).Where(h => h.ReviewSequence != null && sequences.Contains(h.ReviewSequence)).ToList();
        }

        /// <summary>
        /// Changes the nodes in place and returns the same list.
        /// </summary>
        private List<LeafNode> ApplyWorkflowStatus(List<LeafNode> nodes, long dossierKey, string workflowKeys, string submissionNumber, bool inherit)
        {
            // Null and empty lists are returned unchanged, without querying.
            if (nodes == null || nodes.Count == 0)
            {
                return nodes;
            }
            var keys = ParseWorkflowKeys(workflowKeys);
            var rows = ReadWorkflowRows(dossierKey);
            foreach (var node in nodes)
            {
                // Nodes without a key are skipped. A non-empty filter skips keys not in it, while
                // an empty filter lets every node through. Skipped nodes keep whatever values they
                // already had.
                if (string.IsNullOrEmpty(node.WorkflowKey) || (keys.Count > 0 && !keys.Contains(node.WorkflowKey)))
                {
                    continue;
                }
                // The node's own sequence wins; the call's sequence is used only when the node's
                // is null or empty.
                var sequence = string.IsNullOrEmpty(node.Submission) ? submissionNumber : node.Submission;
                var own = FindSectionRow(rows, sequence, node.WorkflowKey);
                var decided = own ?? (inherit ? InheritedRow(rows, sequence, node.WorkflowKey) : null);
                // The id comes only from the node's own row. It stays 0 when the status is
                // inherited, so it never points at an ancestor's row.
                node.WorkflowStatusId = own?.WorkflowStatusId ?? 0;
                node.WorkflowStatus = decided?.WorkflowStatus ?? WorkflowStatusEnum.NotStarted;
                // Can be true only in inheriting mode, and only when some ancestor row supplied
                // the status.
                node.IsInheritWorkflow = own == null && decided != null;
            }
            return nodes;
        }

        private static WorkflowStatusEnum StatusOf(List<WorkflowData> rows, WorkflowType type, string sequence, string workflowKey)
        {
            WorkflowData row;
            // Dossier-like and sequence-like types, including their alias members, look up the
            // single row of that level. Every other type uses an exact section match.
            if (type == WorkflowType.DOSSIER || type == WorkflowType.Dossier)
            {
                row = rows.FirstOrDefault(r => r.WorkflowType == WorkflowType.DOSSIER);
            }
            else if (type == WorkflowType.SUBMISSION || type == WorkflowType.Submission || type == WorkflowType.Sequence)
            {
                row = rows.FirstOrDefault(r => r.WorkflowType == WorkflowType.SUBMISSION && SameText(r.ReviewSequence, sequence));
            }
            else
            {
                row = FindSectionRow(rows, sequence, workflowKey);
            }
            return row?.WorkflowStatus ?? WorkflowStatusEnum.NotStarted;
        }

        /// <summary>
        /// Exact key and sequence match, ignoring case, limited to SECTION, DSD and DOCUMENT rows.
        /// The first such row wins.
        /// </summary>
        private static WorkflowData FindSectionRow(List<WorkflowData> rows, string sequence, string workflowKey)
        {
            return rows.FirstOrDefault(r => IsSectionType(r.WorkflowType) && SameText(r.ReviewSequence, sequence) && SameText(r.WorkflowKey, workflowKey));
        }

        /// <summary>The row of the longest section path the key lies under, else the sequence's row, else the dossier's.</summary>
        private static WorkflowData InheritedRow(List<WorkflowData> rows, string sequence, string workflowKey)
        {
            // A section row qualifies when its key is a strict prefix of the node key and the next
            // character is '/', '\' or '#'. For key "m1/a/x.pdf", rows "m1" and "m1/a" both
            // qualify, and "m1/a" wins as the longest. A row "m1/a" does not qualify for key
            // "m1/ab", because the next character is 'b'. The strict length test keeps out the
            // node's own row.
            var section = rows.Where(r => IsSectionType(r.WorkflowType) && SameText(r.ReviewSequence, sequence) && !string.IsNullOrEmpty(r.WorkflowKey)
                                          && workflowKey.Length > r.WorkflowKey.Length
                                          && workflowKey.StartsWith(r.WorkflowKey, StringComparison.OrdinalIgnoreCase)
                                          && "/\\#".IndexOf(workflowKey[r.WorkflowKey.Length]) >= 0)
                              .OrderByDescending(r => r.WorkflowKey.Length)
                              .FirstOrDefault();
            // Falls back first to the sequence's SUBMISSION row, then to the dossier row. The
            // result is null when neither exists.
            return section
                   ?? rows.FirstOrDefault(r => r.WorkflowType == WorkflowType.SUBMISSION && SameText(r.ReviewSequence, sequence))
                   ?? rows.FirstOrDefault(r => r.WorkflowType == WorkflowType.DOSSIER);
        }

        private List<WorkflowData> ReadWorkflowRows(long dossierKey)
        {
            var dt = _dbAccess.ExecuteQuery(WORKFLOW_STATUS_SELECT, new List<DbParameter> { new DbParameter { Name = DBColumnName.DossierKey, Value = dossierKey } });
            // Status and Type are cast straight from their integer columns, and ManualStatus is
            // kept as raw text.
            return dt.Rows.Cast<DataRow>().Select(row => new WorkflowData
            {
                WorkflowStatusId = Util.Db2Int(row[DBColumnName.Id]),
                WorkflowKey = Util.Db2String(row[DBColumnName.SectionPath]),
                WorkflowStatus = (WorkflowStatusEnum)Util.Db2Int(row[DBColumnName.Status]),
                ManualStatusRaw = Util.Db2String(row[DBColumnName.ManualStatus]),
                WorkflowType = (WorkflowType)Util.Db2Int(row[DBColumnName.Type]),
                ReviewSequence = Util.Db2String(row[DBColumnName.ReviewSequence])
            }).ToList();
        }

        /// <summary>The keys of a list like "'m1/a','m2/b'" (quotes doubled inside a key), unquoted.</summary>
        private static HashSet<string> ParseWorkflowKeys(string workflowKeys)
        {
            // The set ignores case, so "M1/A" and "m1/a" count as one key. An empty or blank input
            // gives an empty set, and callers read that as no filter.
            var keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrWhiteSpace(workflowKeys))
            {
                return keys;
            }
            var current = new System.Text.StringBuilder();
            bool quoted = false;
            for (int i = 0; i < workflowKeys.Length; i++)
            {
                char c = workflowKeys[i];
                // Commas inside quotes belong to the key. Unquoted text is accepted too, so "a, b"
                // gives {"a", "b"}.
                if (c == '\'')
                {
                    // Inside quotes, two quote marks stand for one literal quote, and the second
                    // is skipped: "'it''s'" gives "it's".
                    if (quoted && i + 1 < workflowKeys.Length && workflowKeys[i + 1] == '\'')
                    {
                        current.Append(c);
                        i++;
                    }
                    else
                    {
                        quoted = !quoted;
                    }
                }
                else if (c == ',' && !quoted)
                {
                    AddKey(keys, current);
                }
                else
                {
                    current.Append(c);
                }
            }
            // Flushes the last key, since no comma follows it.
            AddKey(keys, current);
            return keys;
        }

        private static void AddKey(HashSet<string> keys, System.Text.StringBuilder current)
        {
            // Trimming also removes spaces written inside quotes. Empty pieces, as from ",," or
            // "''", add nothing.
            var key = current.ToString().Trim();
            if (key.Length > 0) keys.Add(key);
            current.Clear();
        }

        private static bool IsSectionType(WorkflowType type)
        {
            // SUBMISSION and DOSSIER rows never match a section lookup or act as a section
            // ancestor.
            return type == WorkflowType.SECTION || type == WorkflowType.DSD || type == WorkflowType.DOCUMENT;
        }

        private static bool SameText(string a, string b)
        {
            // Null and empty count as equal, so a null sequence matches rows with no
            // ReviewSequence.
            return string.Equals(a ?? string.Empty, b ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        private static WorkflowStatusForDossier ToDossierStatus(long dossierKey, WorkflowData row)
        {
            // A null row gives Id 0 and NotStarted, so callers always get an object back.
            return new WorkflowStatusForDossier
            {
                Id = row?.WorkflowStatusId ?? 0,
                DossierKey = dossierKey,
                Status = row?.WorkflowStatus ?? WorkflowStatusEnum.NotStarted
            };
        }
    }
}

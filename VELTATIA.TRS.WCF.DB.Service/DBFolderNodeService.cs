/*
 * Reads and writes folder-node rows through the base class's QueryTable, binding values by
 * position to each "?" marker in the SQL text. Inserts and updates share one column list and one
 * marker list, which ValuesOf fills in the same order; an update appends the key for its WHERE
 * marker. Reads go through Set, which wraps the table in a DataSet, or First, which maps the first
 * row to the model. The application-wide queries join through node groups and submissions that are
 * not marked deleted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBFolderNodeService served in process over ectd_foldernode. Rows marked deleted are left out
    /// of the reads; values go as parameters ("?"), nullable ones cast to the column type.
    /// </summary>
    public class DBFolderNodeService : DBAccess, IDBFolderNodeService
    {
        private const string Table = "ectd_foldernode";
        /// <summary>
        /// Columns, Values and ValuesOf must stay in step: the Nth column takes the Nth marker and
        /// the Nth value.
        /// </summary>
        private const string Columns = "nodegroupkey, submissionkey, templatenodeid, url, folderpath, foldernodestatus, isdeleted, indextmp";
        /// <summary>
        /// The first marker is not cast. COALESCE stores 0 when IsDeleted is null, so the Active
        /// test treats such a row as live.
        /// </summary>
        private const string Values = "?, CAST(? AS bigint), CAST(? AS varchar), CAST(? AS varchar), CAST(? AS varchar), CAST(? AS bigint), COALESCE(CAST(? AS integer), 0), ?";
        /// <summary>
        /// A null isdeleted counts as 0. This text is spliced into queries that alias the folder
        /// table as f.
        /// </summary>
        private const string Active = "COALESCE(f.isdeleted, 0) = 0";
        /// <summary>
        /// Needs the application key as its first parameter; callers append further AND conditions,
        /// an ORDER BY and their own parameters after it. The folder's node group and submission
        /// must both be unmarked.
        /// </summary>
        private const string OfApplication = @"SELECT f.* FROM ectd_foldernode f JOIN ectd_nodegroup ng ON ng.nodegroupkey = f.nodegroupkey AND COALESCE(ng.isdeleted, 0) = 0
            JOIN ectd_submission s ON s.submissionkey = ng.submissionkey AND COALESCE(s.isdeleted, 0) = 0 WHERE s.applicationkey = ? AND COALESCE(f.isdeleted, 0) = 0";

        public override string Name => "FOLDERNODE";

        private static object[] ValuesOf(EctdFoldernode p, params object[] more)
        {
            // Extra values land after the eight column values, so Update's key binds to the marker
            // in its WHERE clause.
            return new object[] { p.NodeGroupKey, p.SubmissionKey, p.TemplateNodeId, p.Url, p.FolderPath, p.FolderNodeStatus, p.IsDeleted, p.IndexTmp }.Concat(more).ToArray();
        }

        private DataSet Set(string method, string sql, params object[] values)
        {
            // Wraps the single result table in a new DataSet for the members that return a
            // DataSet.
            DataSet ds = new DataSet();
            ds.Tables.Add(QueryTable(method, sql, Table, values));
            return ds;
        }

        private EctdFoldernode First(string method, string sql, params object[] values)
        {
            // Rows are mapped to the model by ConvertToModel. The first row wins, and an empty
            // result gives null.
            return QueryTable(method, sql, Table, values).Rows.Cast<DataRow>().Select(r => r.ConvertToModel<EctdFoldernode>()).FirstOrDefault();
        }

        public long? AddNew(EctdFoldernode param)
        {
            // RETURNING puts the new key in the first cell of the first row.
            return Convert.ToInt64(QueryTable("AddNew", $"INSERT INTO ectd_foldernode ({Columns}) VALUES ({Values}) RETURNING foldernodekey", Table, ValuesOf(param)).Rows[0][0]);
        }

        /// <summary>
        /// Adds the folders in list order; the keys come back in the same order.
        /// </summary>
        public long?[] AddFolderNodes(IList<EctdFoldernode> folderNodes)
        {
            // Runs one INSERT per folder, in list order. If one throws, the folders after it are
            // not inserted.
            return folderNodes.Select(AddNew).ToArray();
        }

        public long? Update(EctdFoldernode param)
        {
            // Returns the row count from RETURNING, not the key: 1 when the key exists, 0 when it
            // does not.
            return QueryTable("Update", $"UPDATE ectd_foldernode SET ({Columns}) = ({Values}) WHERE foldernodekey = ? RETURNING foldernodekey", Table, ValuesOf(param, param.FolderNodeKey)).Rows.Count;
        }

        public long? Delete(long param)
        {
            // Removes the row outright rather than setting isdeleted, and returns 1 or 0 as Update
            // does.
            return QueryTable("Delete", "DELETE FROM ectd_foldernode WHERE foldernodekey = ? RETURNING foldernodekey", Table, param).Rows.Count;
        }

        public EctdFoldernode Find(long param)
        {
            // Unlike the other reads, this one does not filter on isdeleted, so a marked row is
            // still found.
            return First("Find", "SELECT * FROM ectd_foldernode WHERE foldernodekey = ?", param);
        }

        public EctdFoldernode GetFolderNodesByNodeGroupAndTemplateNode(long nodeGroupKey, string templateNodeId)
        {
            // Ordered by key, so when several folders match, the one with the lowest key is
            // returned.
            return First("GetFolderNodesByNodeGroupAndTemplateNode", $"SELECT f.* FROM ectd_foldernode f WHERE f.nodegroupkey = ? AND f.templatenodeid = ? AND {Active} ORDER BY f.foldernodekey", nodeGroupKey, templateNodeId);
        }

        /// <summary>
        /// The node group's first folder (its root).
        /// </summary>
        public EctdFoldernode GetFolderNodesbyNodeGroup(long nodeGroupKey)
        {
            return First("GetFolderNodesbyNodeGroup", $"SELECT f.* FROM ectd_foldernode f WHERE f.nodegroupkey = ? AND {Active} ORDER BY f.foldernodekey", nodeGroupKey);
        }

        /// <summary>
        /// Folders of the application under node groups that are (includeParent) or are not children
        /// of another node group.
        /// </summary>
        public DataSet GetFolderNodes(bool includeParent, long applicationId)
        {
            return FolderNodes("GetFolderNodes", includeParent, applicationId, false);
        }

        /// <summary>
        /// Also the folders of the primary submissions that the application's submissions name
        /// (IsPrimaryFolderNode 1).
        /// </summary>
        public DataSet GetFolderNodesIncludePrimary(bool includeParent, long applicationId)
        {
            return FolderNodes("GetFolderNodesIncludePrimary", includeParent, applicationId, true);
        }

        private DataSet FolderNodes(string method, bool includeParent, long applicationId, bool includePrimary)
        {
            // Values follow the marker order in the SQL: the CASE key, the parent flag, the WHERE
            // key, and, with primaries, the key for the PrimarySubmissions subquery. Example:
            // includeParent true, applicationId 7 and includePrimary true give {7, "true", 7, 7}.
            var values = new List<object> { applicationId, includeParent ? "true" : "false", applicationId };
            if (includePrimary) values.Add(applicationId);
            // The flag is sent as text and cast to boolean. True keeps node groups whose parentkey
            // is neither null nor -1; false keeps only those with null or -1. IsPrimaryFolderNode
            // is 0 for the application's own rows and 1 for rows reached through
            // DBLeafNodeService.PrimarySubmissions.
            return Set(method, $@"SELECT f.*, CASE WHEN s.applicationkey = ? THEN 0 ELSE 1 END AS IsPrimaryFolderNode FROM ectd_foldernode f
                JOIN ectd_nodegroup ng ON ng.nodegroupkey = f.nodegroupkey AND COALESCE(ng.isdeleted, 0) = 0 AND (COALESCE(ng.parentkey, -1) <> -1) = CAST(? AS boolean)
                JOIN ectd_submission s ON s.submissionkey = ng.submissionkey AND COALESCE(s.isdeleted, 0) = 0
                WHERE (s.applicationkey = ?{(includePrimary ? $" OR s.submissionkey IN ({DBLeafNodeService.PrimarySubmissions})" : string.Empty)}) AND {Active} ORDER BY f.foldernodekey", values.ToArray());
        }

        public DataSet GetFolderNodesbyTemplate(long applicationId, string templateNodeId)
        {
            // Values follow OfApplication's order: the application key first, then the template
            // node id appended here.
            return Set("GetFolderNodesbyTemplate", OfApplication + " AND f.templatenodeid = ? ORDER BY f.foldernodekey", applicationId, templateNodeId);
        }

        /// <summary>
        /// GetFolderNodesbySubmission.
        /// </summary>
        public override DataTable Query1DataTable(object param0)
        {
            // param0 goes through Convert.ToInt64, so it may be any numeric value or numeric
            // string.
            return QueryTable("GetFolderNodesbySubmission", $"SELECT f.* FROM ectd_foldernode f WHERE f.submissionkey = ? AND {Active} ORDER BY f.foldernodekey", Table, Convert.ToInt64(param0));
        }

        /// <summary>
        /// GetFolderNodesbyParentTemplate: folders of node groups hanging under the parent template node.
        /// </summary>
        public override DataSet Execute2DataSet(object param0, object param1)
        {
            // param0 is the application key and param1 the parent template node id, matched
            // against the node group's parenttemplatenodeid.
            return Set("GetFolderNodesbyParentTemplate", OfApplication + " AND ng.parenttemplatenodeid = ? ORDER BY f.foldernodekey", Convert.ToInt64(param0), Convert.ToString(param1));
        }
    }
}

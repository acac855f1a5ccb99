/*
 * Reads and writes leaf-node rows through the base class's QueryTable, binding values by position
 * to the "?" markers of each SQL text. Inserts and updates share Columns and Values, which
 * ValuesOf fills in the same order. Single-value reads go through Scalar and DataSet reads through
 * Set, and key lists expand into marker lists through Markers. Besides its named methods, the
 * class overrides the base's generic QueryN and ExecuteN members; each stands for the one lookup
 * named in its summary and converts its object parameters to the types the SQL expects.
 * PrimarySubmissions is shared with the folder-node service for its include-primary queries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBLeafNodeService served in process over ectd_leafnode. Rows marked deleted are left out of
    /// every read; values go as parameters ("?"), nullable ones cast to the column type.
    /// </summary>
    public class DBLeafNodeService : DBAccess, IDBLeafNodeService
    {
        private const string Table = "ectd_leafnode";
        /// <summary>
        /// Columns, Values and ValuesOf must stay in step: twenty columns, twenty markers and
        /// twenty values, in the same order.
        /// </summary>
        private const string Columns = "foldernodekey, submissionkey, title, sortorder, dmsrenditionkey, checksum, leafid, operation, modifiedfile, xlinkhref, lifecycleorigin, leafnodestatus, referenceleafnodekey, nodegroupkey, leaftype, filetag, siteid, isdeleted, filelocator, propertykey";
        /// <summary>
        /// The sortorder marker casts text to double precision, which is why ValuesOf sends
        /// SortOrder as invariant text. isdeleted stores 0 when IsDeleted is null.
        /// </summary>
        private const string Values = "?, CAST(? AS bigint), CAST(? AS varchar), CAST(? AS double precision), CAST(? AS bigint), CAST(? AS varchar), CAST(? AS varchar), CAST(? AS varchar), CAST(? AS varchar), CAST(? AS varchar), CAST(? AS bigint), CAST(? AS bigint), CAST(? AS bigint), CAST(? AS bigint), CAST(? AS bigint), CAST(? AS varchar), CAST(? AS varchar), COALESCE(CAST(? AS integer), 0), CAST(? AS bigint), CAST(? AS bigint)";
        /// <summary>
        /// A null isdeleted counts as 0. This text is spliced into queries that alias the leaf
        /// table as l.
        /// </summary>
        private const string Active = "COALESCE(l.isdeleted, 0) = 0";
        /// <summary>
        /// Counts leaves whose node group has a 'Study ID' metadata row equal to the first
        /// parameter. Callers append their own JOIN or WHERE clause and its parameters.
        /// </summary>
        private const string StudyLeaves = "SELECT count(*) FROM ectd_leafnode l JOIN ectd_metadata m ON m.nodegroupkey = l.nodegroupkey AND m.metadataname = 'Study ID' AND m.metadatavalue = ?";

        /// <summary>
        /// The primary submissions the application's submissions name: the "Primary Submission Key"
        /// metadata of their us-admin-primary node groups.
        /// </summary>
        internal const string PrimarySubmissions = @"SELECT CAST(pm.metadatavalue AS bigint) FROM ectd_nodegroup png
            JOIN ectd_submission ps ON ps.submissionkey = png.submissionkey AND COALESCE(ps.isdeleted, 0) = 0
            JOIN ectd_template pt ON pt.templatekey = png.templatekey AND pt.templatename = 'us-admin-primary'
            JOIN ectd_metadata pm ON pm.nodegroupkey = png.nodegroupkey AND pm.metadataname = 'Primary Submission Key'
            WHERE ps.applicationkey = ? AND COALESCE(png.isdeleted, 0) = 0 AND pm.metadatavalue ~ '^[0-9]+$'";

        public override string Name => "LEAFNODE";

        private static object[] ValuesOf(EctdLeafnode p, params object[] more)
        {
            // SortOrder goes as round-trip ("R") text in the invariant culture, so the database
            // cast reads the same digits whatever the current culture; a null SortOrder stays
            // null. Extra values follow the twenty column values, so Update's key binds to its
            // WHERE marker.
            return new object[] { p.FolderNodeKey, p.SubmissionKey, p.Title, p.SortOrder?.ToString("R", CultureInfo.InvariantCulture), p.DmsRenditionKey, p.Checksum,
                p.LeafId, p.Operation, p.ModifiedFile, p.XlinkHref, p.LifecycleOrigin, p.LeafNodeStatus, p.ReferenceLeafNodeKey, p.NodeGroupKey, p.LeafType,
                p.FileTag, p.SiteId, p.IsDeleted, p.FileLocator, p.PropertyKey }.Concat(more).ToArray();
        }

        private DataSet Set(string method, string sql, params object[] values)
        {
            // Wraps the one result table in a DataSet for the members that return a DataSet.
            DataSet ds = new DataSet();
            ds.Tables.Add(QueryTable(method, sql, Table, values));
            return ds;
        }

        private object Scalar(string method, string sql, params object[] values)
        {
            DataTable table = QueryTable(method, sql, Table, values);
            // Returns null both when there is no row and when the first cell is a database null,
            // so callers test for null before converting. Count queries always return a row.
            return table.Rows.Count == 0 || table.Rows[0].IsNull(0) ? null : table.Rows[0][0];
        }

        /// <summary>
        /// "?, ?, ?" for the given number of values (at least one, so an empty list matches nothing).
        /// </summary>
        private static string Markers(int count)
        {
            // Example: 3 gives "?, ?, ?". Zero gives the literal NULL, so the query still parses
            // as IN (NULL), which no value equals.
            return count == 0 ? "NULL" : string.Join(", ", Enumerable.Repeat("?", count));
        }

        public long? AddNew(EctdLeafnode param)
        {
            // RETURNING yields the new key, and Scalar hands back that first cell.
            return Convert.ToInt64(Scalar("AddNew", $"INSERT INTO ectd_leafnode ({Columns}) VALUES ({Values}) RETURNING leafnodekey", ValuesOf(param)));
        }

        public long? Update(EctdLeafnode param)
        {
            // Returns how many rows RETURNING gave back, not the key: 1 for an existing key, 0
            // otherwise.
            return QueryTable("Update", $"UPDATE ectd_leafnode SET ({Columns}) = ({Values}) WHERE leafnodekey = ? RETURNING leafnodekey", Table, ValuesOf(param, param.LeafNodeKey)).Rows.Count;
        }

        public long? Delete(long param)
        {
            // Deletes the row outright instead of setting isdeleted, and returns 1 or 0 like
            // Update.
            return QueryTable("Delete", "DELETE FROM ectd_leafnode WHERE leafnodekey = ? RETURNING leafnodekey", Table, param).Rows.Count;
        }

        public EctdLeafnode Find(long param)
        {
            // Does not filter on isdeleted, so a marked leaf is still found. With no row the
            // result is null.
            return QueryTable("Find", "SELECT * FROM ectd_leafnode WHERE leafnodekey = ?", Table, param).Rows.Cast<DataRow>().Select(r => r.ConvertToModel<EctdLeafnode>()).FirstOrDefault();
        }

        public DataSet RetrieveAll()
        {
            return Set("RetrieveAll", $"SELECT l.* FROM ectd_leafnode l WHERE {Active} ORDER BY l.leafnodekey");
        }

        public int CountLeafsbyStudyandApplication(string studyId, long applicationId)
        {
            // Parameters follow the SQL: the study id for the metadata join in StudyLeaves, then
            // the application key for the appended WHERE.
            return Convert.ToInt32(Scalar("CountLeafsbyStudyandApplication", $"{StudyLeaves} JOIN ectd_submission s ON s.submissionkey = l.submissionkey WHERE s.applicationkey = ? AND {Active}", studyId, applicationId));
        }

        public int CountLeafsbyStudyandFolder(string studyId, long folderKey)
        {
            // Same shape as the application count, with the folder key bound after the study id.
            // count(*) always returns one row, so the result is never null.
            return Convert.ToInt32(Scalar("CountLeafsbyStudyandFolder", $"{StudyLeaves} WHERE l.foldernodekey = ? AND {Active}", studyId, folderKey));
        }

        public int CountLeafsbyStudyandSubmission(string studyId, long submissionId)
        {
            // The submission key is bound after the study id.
            return Convert.ToInt32(Scalar("CountLeafsbyStudyandSubmission", $"{StudyLeaves} WHERE l.submissionkey = ? AND {Active}", studyId, submissionId));
        }

        /// <summary>
        /// The leaf with the Category, Version and Type of its node group's template, which pick the
        /// package that builds the leaf object.
        /// </summary>
        public DataTable GetLeafInfo(long leafId)
        {
            // The inner joins go through folder, node group and template, so a leaf missing any of
            // these links gives an empty table. Deleted marks are not checked here.
            return QueryTable("GetLeafInfo", @"SELECT l.*, t.category AS Category, t.version AS Version, t.type AS Type FROM ectd_leafnode l
                JOIN ectd_foldernode f ON f.foldernodekey = l.foldernodekey JOIN ectd_nodegroup ng ON ng.nodegroupkey = f.nodegroupkey
                JOIN ectd_template t ON t.templatekey = ng.templatekey WHERE l.leafnodekey = ?", Table, leafId);
        }

        /// <summary>
        /// Leaves of the application's sequence whose property holds one of the document ids (the
        /// values of docIds), with the property value and name.
        /// </summary>
        public DataTable GetLeafInfoByDocId(IDictionary<string, string> docIds, string appName, int sequenceNumber)
        {
            // Only the dictionary's values are used, each once; the keys are ignored. An empty
            // dictionary leaves zero ids, so Markers gives NULL and no rows come back.
            var ids = docIds.Values.Distinct().ToList();
            // Parameters follow the SQL: the application name, the sequence number widened to
            // long, then one per distinct id. Example: values {"A", "B", "A"} give markers "?, ?"
            // and parameters (appName, seq, "A", "B").
            var values = new List<object> { appName, (long)sequenceNumber };
            values.AddRange(ids);
            return QueryTable("GetLeafInfoByDocId", $@"SELECT l.propertykey AS PropertyKey, pv.value AS Value, l.leafnodekey AS LeafNodeKey, l.title AS Title, pv.name AS Name,
                l.leafid AS LeafID, s.sequencenumber AS SequenceNumber, l.submissionkey AS SubmissionKey FROM ectd_leafnode l
                JOIN ectd_submission s ON s.submissionkey = l.submissionkey JOIN ectd_application a ON a.applicationkey = s.applicationkey
                JOIN velvovo_propertyvalue pv ON pv.propertykey = l.propertykey
                WHERE a.applicationname = ? AND s.sequencenumber = ? AND pv.value IN ({Markers(ids.Count)})", Table, values.ToArray());
        }

        public IList<long> GetLeafKeysBySubmissionAndLeafId(long submissionId, string leafId)
        {
            // Both sides are lowered, so the match ignores case. Keys come back in ascending
            // order.
            return QueryTable("GetLeafKeysBySubmissionAndLeafId", $"SELECT l.leafnodekey FROM ectd_leafnode l WHERE l.submissionkey = ? AND lower(l.leafid) = lower(?) AND {Active} ORDER BY l.leafnodekey", Table, submissionId, leafId)
                .Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r[0])).ToList();
        }

        /// <summary>
        /// Like GetLeafKeysBySubmissionAndLeafId, with the leaf id matched exactly (case kept).
        /// </summary>
        public IList<long> GetLeafKeysBySubmissionAndLeafIdPreserveLeafID(long submissionId, string leafId)
        {
            return QueryTable("GetLeafKeysBySubmissionAndLeafIdPreserveLeafID", $"SELECT l.leafnodekey FROM ectd_leafnode l WHERE l.submissionkey = ? AND l.leafid = ? AND {Active} ORDER BY l.leafnodekey", Table, submissionId, leafId)
                .Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r[0])).ToList();
        }

        /// <summary>
        /// The leaf of the submission in the lifecycle that starts at the origin leaf.
        /// </summary>
        public DataSet GetLeafNodeByLifeCycleOrigin(long lifeCycleOriginLeafKey, long submissionKey)
        {
            // Matches the origin leaf itself or any leaf that names it as lifecycleorigin, within
            // the one submission. The origin key is bound twice because it fills two markers. The
            // newest key comes first.
            return Set("GetLeafNodeByLifeCycleOrigin", $"SELECT l.* FROM ectd_leafnode l WHERE (l.lifecycleorigin = ? OR l.leafnodekey = ?) AND l.submissionkey = ? AND {Active} ORDER BY l.leafnodekey DESC",
                lifeCycleOriginLeafKey, lifeCycleOriginLeafKey, submissionKey);
        }

        public long? GetLeafNodeStatus(long leafNodeKey)
        {
            // Returns null when no leaf has the key or its status is null. Marked leaves are still
            // read.
            object status = Scalar("GetLeafNodeStatus", "SELECT leafnodestatus FROM ectd_leafnode WHERE leafnodekey = ?", leafNodeKey);
            return status == null ? null : Convert.ToInt64(status);
        }

        /// <summary>
        /// Leaves of the application under node groups that are (includeParent) or are not children
        /// of another node group.
        /// </summary>
        public DataSet GetLeafNodes(bool includeParent, long applicationId)
        {
            return LeafNodes("GetLeafNodes", includeParent, applicationId, false);
        }

        /// <summary>
        /// Also the leaves of the primary submissions that the application's submissions name
        /// (IsPrimaryLeaf 1).
        /// </summary>
        public DataSet GetLeafNodesIncludePrimary(bool includeParent, long applicationId)
        {
            return LeafNodes("GetLeafNodesIncludePrimary", includeParent, applicationId, true);
        }

        public DataSet GetLeafNodesByApplicationIncludePrimary(long applicationId)
        {
            return LeafNodes("GetLeafNodesByApplicationIncludePrimary", null, applicationId, true);
        }

        public DataSet GetLeafNodesbyApplication(long applicationId)
        {
            return LeafNodes("GetLeafNodesbyApplication", null, applicationId, false);
        }

        private DataSet LeafNodes(string method, bool? includeParent, long applicationId, bool includePrimary)
        {
            // Values track the marker order: the CASE key; the parent flag, only when
            // includeParent has a value; the WHERE key; and the key for PrimarySubmissions when
            // primaries are wanted. Example: GetLeafNodes(false, 5) sends {5, "false", 5}, and
            // GetLeafNodesByApplicationIncludePrimary(5) sends {5, 5, 5}.
            var values = new List<object> { applicationId };
            if (includeParent.HasValue) values.Add(includeParent.Value ? "true" : "false");
            values.Add(applicationId);
            if (includePrimary) values.Add(applicationId);
            // A null includeParent leaves out the node-group parent test, so leaves under both
            // kinds of node group come back. IsPrimaryLeaf is 0 for the application's own
            // submissions and 1 for those reached only through PrimarySubmissions. Submission,
            // folder and node group must all be unmarked; rows sort by submission, then folder,
            // then sortorder.
            return Set(method, $@"SELECT l.*, CASE WHEN s.applicationkey = ? THEN 0 ELSE 1 END AS IsPrimaryLeaf FROM ectd_leafnode l
                JOIN ectd_submission s ON s.submissionkey = l.submissionkey AND COALESCE(s.isdeleted, 0) = 0
                JOIN ectd_foldernode f ON f.foldernodekey = l.foldernodekey AND COALESCE(f.isdeleted, 0) = 0
                JOIN ectd_nodegroup ng ON ng.nodegroupkey = f.nodegroupkey AND COALESCE(ng.isdeleted, 0) = 0{(includeParent.HasValue ? " AND (COALESCE(ng.parentkey, -1) <> -1) = CAST(? AS boolean)" : string.Empty)}
                WHERE (s.applicationkey = ?{(includePrimary ? $" OR s.submissionkey IN ({PrimarySubmissions})" : string.Empty)}) AND {Active} ORDER BY l.submissionkey, l.foldernodekey, l.sortorder", values.ToArray());
        }

        public DataSet GetLeafNodesbyFolderKey(long folderNodeKey)
        {
            // Sorted by sortorder first, with the key breaking ties.
            return Set("GetLeafNodesbyFolderKey", $"SELECT l.* FROM ectd_leafnode l WHERE l.foldernodekey = ? AND {Active} ORDER BY l.sortorder, l.leafnodekey", folderNodeKey);
        }

        public DataSet GetLeafNodesbyTemplate(long applicationId, string templateNodeId)
        {
            // Only the leaf's own deleted mark is checked; the folder and submission joins ignore
            // theirs.
            return Set("GetLeafNodesbyTemplate", $@"SELECT l.* FROM ectd_leafnode l JOIN ectd_foldernode f ON f.foldernodekey = l.foldernodekey
                JOIN ectd_submission s ON s.submissionkey = l.submissionkey WHERE s.applicationkey = ? AND f.templatenodeid = ? AND {Active} ORDER BY l.sortorder", applicationId, templateNodeId);
        }

        /// <summary>
        /// Leaf and folder keys of the application's leaves of the study.
        /// </summary>
        public DataSet GetLeafandFolderKey(string studyId, long applicationId)
        {
            // Parameters: the study id first, for the metadata join, then the application key.
            return Set("GetLeafandFolderKey", $@"SELECT l.leafnodekey, l.foldernodekey FROM ectd_leafnode l
                JOIN ectd_metadata m ON m.nodegroupkey = l.nodegroupkey AND m.metadataname = 'Study ID' AND m.metadatavalue = ?
                JOIN ectd_submission s ON s.submissionkey = l.submissionkey WHERE s.applicationkey = ? AND {Active}", studyId, applicationId);
        }

        public DataTable GetLeafType(List<long> leafNodeKeys)
        {
            // No deleted filter here. An empty list gives IN (NULL) and an empty table.
            return QueryTable("GetLeafType", $"SELECT leafnodekey, leaftype FROM ectd_leafnode WHERE leafnodekey IN ({Markers(leafNodeKeys.Count)})", Table, leafNodeKeys.Cast<object>().ToArray());
        }

        public DataSet GetLeafsbyKeys(IEnumerable<long> leafNodeKeys)
        {
            // The keys are boxed into one array, so the marker count and the parameters come from
            // the same single pass over the sequence.
            var keys = leafNodeKeys.Cast<object>().ToArray();
            return Set("GetLeafsbyKeys", $"SELECT l.* FROM ectd_leafnode l WHERE l.leafnodekey IN ({Markers(keys.Length)}) AND {Active}", keys);
        }

        public DataSet GetLeafsbyRefKey(long referenceLeafNodeKey)
        {
            return Set("GetLeafsbyRefKey", $"SELECT l.* FROM ectd_leafnode l WHERE l.referenceleafnodekey = ? AND {Active}", referenceLeafNodeKey);
        }

        public DataSet GetLeafsbySubmissionNodeStatusandHref(long submissionKey, IEnumerable<long> leafNodeStatuses, string xlinkHref)
        {
            var values = new List<object> { submissionKey };
            values.AddRange(leafNodeStatuses.Cast<object>());
            values.Add(xlinkHref);
            // values holds the submission key, then the statuses, then the href, so the number of
            // status markers is values.Count - 2. Example: statuses {1, 3} make four values and
            // "?, ?". No statuses give IN (NULL) and no rows.
            return Set("GetLeafsbySubmissionNodeStatusandHref", $"SELECT l.* FROM ectd_leafnode l WHERE l.submissionkey = ? AND l.leafnodestatus IN ({Markers(values.Count - 2)}) AND l.xlinkhref = ? AND {Active}", values.ToArray());
        }

        public DataSet GetLeafsbySubmissionandNodeStatus(long submissionKey, IEnumerable<long> leafNodeStatuses)
        {
            var values = new List<object> { submissionKey };
            values.AddRange(leafNodeStatuses.Cast<object>());
            // Here only the submission key comes before the statuses, so the count is values.Count
            // - 1.
            return Set("GetLeafsbySubmissionandNodeStatus", $"SELECT l.* FROM ectd_leafnode l WHERE l.submissionkey = ? AND l.leafnodestatus IN ({Markers(values.Count - 1)}) AND {Active}", values.ToArray());
        }

        /// <summary>
        /// The xlink:href of every leaf of the application's sequence (the widget counts files by module).
        /// </summary>
        public DataTable GetNumberOfFilesInSequence(long applicationKey, long sequenceNumber)
        {
            // Leaves with a null or empty href are dropped; COALESCE turns null into an empty
            // string for this test.
            return QueryTable("GetNumberOfFilesInSequence", $"SELECT l.xlinkhref AS XLINKHREF FROM ectd_leafnode l JOIN ectd_submission s ON s.submissionkey = l.submissionkey WHERE s.applicationkey = ? AND s.sequencenumber = ? AND {Active} AND COALESCE(l.xlinkhref, '') <> ''",
                Table, applicationKey, sequenceNumber);
        }

        /// <summary>
        /// Leaves that refer to the leaf, in the submission or any other.
        /// </summary>
        public DataSet GetReferenceLeafNodes(long leafId, long submisionId)
        {
            // The submission id fills two markers. Passing 0 makes the second test true, so
            // referring leaves in every submission come back.
            return Set("GetReferenceLeafNodes", $"SELECT l.* FROM ectd_leafnode l WHERE l.referenceleafnodekey = ? AND (l.submissionkey = ? OR ? = 0) AND {Active}", leafId, submisionId, submisionId);
        }

        /// <summary>
        /// lpad turns sequence 7 into "0007", so ORDER BY 1, 2 sorts sequences numerically up to
        /// four digits, then by href. Callers append the id condition, which is bound after the
        /// volume, initial id, version label and content type.
        /// </summary>
        private const string DocumentLeaves = @"SELECT lpad(s.sequencenumber::text, 4, '0') AS sequencenumber, l.xlinkhref FROM ectd_leafnode l
            JOIN ectd_submission s ON s.submissionkey = l.submissionkey JOIN velvovo_dmsrendition r ON r.dmsrenditionkey = l.dmsrenditionkey
            JOIN velvovo_dmsversion v ON v.dmsversionkey = r.dmsversionkey JOIN velvovo_dmsdocument d ON d.dmsdocumentkey = v.dmsdocumentkey
            WHERE d.volume = ? AND d.initialid = ? AND v.versionlabel = ? AND r.contenttype = ? AND COALESCE(l.isdeleted, 0) = 0";

        /// <summary>
        /// Sequence and href of the application's leaves that use the DMS document.
        /// </summary>
        public DataSet GetSequenceandXlinkhrefforApplication(string volume, string initialId, string versionLabel, string contentType, long id)
        {
            // The id is an application key here and a submission key in the method below.
            return Set("GetSequenceandXlinkhrefforApplication", DocumentLeaves + " AND s.applicationkey = ? ORDER BY 1, 2", volume, initialId, versionLabel, contentType, id);
        }

        public DataSet GetSequenceandXlinkhrefforSubmission(string volume, string initialId, string versionLabel, string contentType, long id)
        {
            return Set("GetSequenceandXlinkhrefforSubmission", DocumentLeaves + " AND s.submissionkey = ? ORDER BY 1, 2", volume, initialId, versionLabel, contentType, id);
        }

        public bool IsExistEctdLeafWithRenditionKey(long submissionKey, long renditionKey)
        {
            // Counts unmarked leaves of the submission that use the rendition; any positive count
            // gives true.
            return Convert.ToInt64(Scalar("IsExistEctdLeafWithRenditionKey", $"SELECT count(*) FROM ectd_leafnode l WHERE l.submissionkey = ? AND l.dmsrenditionkey = ? AND {Active}", submissionKey, renditionKey)) > 0;
        }

        /// <summary>
        /// Sets the named text column (title, xlinkhref, checksum, leafid, operation, modifiedfile,
        /// filetag or siteid) of each leaf key to its value; returns the rows changed.
        /// </summary>
        public long ReplaceLeafNodes(IDictionary<long, string> param, string column)
        {
            // A column name cannot be a bound parameter, so it is spliced into the SQL; only names
            // from this fixed list ever reach it.
            string[] textColumns = { "title", "xlinkhref", "checksum", "leafid", "operation", "modifiedfile", "filetag", "siteid" };
            // The name is lowered first, so "Title" is accepted. A null column becomes empty and
            // fails the check below.
            string name = (column ?? string.Empty).ToLowerInvariant();
            if (!textColumns.Contains(name))
                throw new ArgumentException("Column " + column + " cannot be replaced", nameof(column));
            // Runs one UPDATE per pair, binding the value and then the key. The sum counts only
            // rows actually changed, so keys with no row add 0; for example, {10: "a", 11: "b"}
            // with no leaf 11 returns 1. An empty dictionary returns 0, and the deleted mark is
            // not checked.
            return param.Sum(p => (long)QueryTable("ReplaceLeafNodes", $"UPDATE ectd_leafnode SET {name} = ? WHERE leafnodekey = ? RETURNING leafnodekey", Table, p.Value, p.Key).Rows.Count);
        }

        /// <summary>
        /// ContainsLeaf: the submission holds a leaf with the href.
        /// </summary>
        public override bool Query2Bool(object param0, object param1)
        {
            // Reuses the href lookup and is true whenever a key comes back.
            return Query2Long(param0, param1).HasValue;
        }

        /// <summary>
        /// GetLeafFromHRef: the key of the submission's leaf with the href, or null.
        /// </summary>
        public override long? Query2Long(object param0, object param1)
        {
            // param0 is the submission key and param1 the href. Among several matches, the lowest
            // key is returned.
            object key = Scalar("GetLeafFromHRef", $"SELECT l.leafnodekey FROM ectd_leafnode l WHERE l.submissionkey = ? AND l.xlinkhref = ? AND {Active} ORDER BY l.leafnodekey LIMIT 1", Convert.ToInt64(param0), Convert.ToString(param1));
            return key == null ? null : Convert.ToInt64(key);
        }

        public override long? GetLeafFromHRefFolderNodeTemplateId(long submissionId, string href, string folderNodeTemplateId)
        {
            // The same lookup, narrowed by the folder's templatenodeid; the lowest key wins.
            object key = Scalar("GetLeafFromHRefFolderNodeTemplateId", $@"SELECT l.leafnodekey FROM ectd_leafnode l JOIN ectd_foldernode f ON f.foldernodekey = l.foldernodekey
                WHERE l.submissionkey = ? AND l.xlinkhref = ? AND f.templatenodeid = ? AND {Active} ORDER BY l.leafnodekey LIMIT 1", submissionId, href, folderNodeTemplateId);
            return key == null ? null : Convert.ToInt64(key);
        }

        /// <summary>
        /// GetLifecycleOrigin: the lifecycle origin keys of the leaves of the application's
        /// submission (param1), or of the whole application when it is 0.
        /// </summary>
        public override ArrayList Query2ArrayList(object param0, object param1)
        {
            // Binds the application key, then the submission key twice, because it fills both the
            // equality and the 0 test. Null origins are skipped, and DISTINCT lists each origin
            // once.
            DataTable table = QueryTable("GetLifecycleOrigin", $@"SELECT DISTINCT l.lifecycleorigin FROM ectd_leafnode l JOIN ectd_submission s ON s.submissionkey = l.submissionkey
                WHERE s.applicationkey = ? AND (l.submissionkey = ? OR ? = 0) AND l.lifecycleorigin IS NOT NULL AND {Active}", Table, Convert.ToInt64(param0), Convert.ToInt64(param1), Convert.ToInt64(param1));
            // The ArrayList holds boxed long values.
            return new ArrayList(table.Rows.Cast<DataRow>().Select(r => (object)Convert.ToInt64(r[0])).ToList());
        }

        /// <summary>
        /// HasDependentLeaf: a leaf of a later submission of the application continues the leaf's
        /// lifecycle.
        /// </summary>
        public override bool Query3Bool(object param0, object param1, object param2)
        {
            // The SQL takes the parameters in a different order from the method. param1 is the
            // reference submission whose sequence number sets the lower bound, param0 the
            // application, and param2 the leaf, bound three times for the exclusion and the two
            // link tests. A leaf counts when it sits in a higher sequence of the application and
            // names the leaf as lifecycle origin or reference.
            return Convert.ToInt64(Scalar("HasDependentLeaf", $@"SELECT count(*) FROM ectd_leafnode l JOIN ectd_submission s ON s.submissionkey = l.submissionkey
                JOIN ectd_submission own ON own.submissionkey = ? WHERE s.applicationkey = ? AND s.sequencenumber > own.sequencenumber
                AND l.leafnodekey <> ? AND (l.lifecycleorigin = ? OR l.referenceleafnodekey = ?) AND {Active}",
                Convert.ToInt64(param1), Convert.ToInt64(param0), Convert.ToInt64(param2), Convert.ToInt64(param2), Convert.ToInt64(param2))) > 0;
        }

        /// <summary>
        /// RetrieveLeafsBySubmissionAndLeafAndLeafNode: the submission's leaves with the leaf id,
        /// other than the given leaf node.
        /// </summary>
        public override DataSet Query3DataSet(object param0, object param1, object param2)
        {
            // param0 is the submission, param1 the leaf id matched exactly, and param2 the leaf
            // node left out.
            return Set("RetrieveLeafsBySubmissionAndLeafAndLeafNode", $"SELECT l.* FROM ectd_leafnode l WHERE l.submissionkey = ? AND l.leafid = ? AND l.leafnodekey <> ? AND {Active}",
                Convert.ToInt64(param0), Convert.ToString(param1), Convert.ToInt64(param2));
        }

        /// <summary>
        /// GetReferencedLeafCount: how many leaves refer to the leaf.
        /// </summary>
        public override int Query1Int32(object param0)
        {
            // Only unmarked referring leaves are counted.
            return Convert.ToInt32(Scalar("GetReferencedLeafCount", $"SELECT count(*) FROM ectd_leafnode l WHERE l.referenceleafnodekey = ? AND {Active}", Convert.ToInt64(param0)));
        }

        /// <summary>
        /// GetDmsRenditionKeyByLeafNodeKey.
        /// </summary>
        public override long? Query1Long(object param0)
        {
            // Returns null when no leaf has the key or the leaf has no rendition. The deleted mark
            // is not checked.
            object key = Scalar("GetDmsRenditionKeyByLeafNodeKey", "SELECT dmsrenditionkey FROM ectd_leafnode WHERE leafnodekey = ?", Convert.ToInt64(param0));
            return key == null ? null : Convert.ToInt64(key);
        }

        /// <summary>
        /// GetLifeCycleOriginSubmissionKey: the submission of the application holding the first leaf
        /// of the lifecycle of the leaf that uses the rendition.
        /// </summary>
        public override long? Query3Long(object param0, object param1, object param2)
        {
            // Takes the first leaf, by key, that uses rendition param1 or is leaf param2. Its
            // origin is its lifecycleorigin, or the leaf itself when that is null, and the
            // origin's submission must belong to application param0. Deleted marks are not
            // checked.
            object key = Scalar("GetLifeCycleOriginSubmissionKey", $@"SELECT o.submissionkey FROM ectd_leafnode l JOIN ectd_leafnode o ON o.leafnodekey = COALESCE(l.lifecycleorigin, l.leafnodekey)
                JOIN ectd_submission s ON s.submissionkey = o.submissionkey WHERE s.applicationkey = ? AND (l.dmsrenditionkey = ? OR l.leafnodekey = ?) ORDER BY l.leafnodekey LIMIT 1",
                Convert.ToInt64(param0), Convert.ToInt64(param1), Convert.ToInt64(param2));
            return key == null ? null : Convert.ToInt64(key);
        }

        /// <summary>
        /// GetLeafNodesbyParentTemplate: the application's leaves whose node group hangs under the
        /// parent template node.
        /// </summary>
        public override DataSet Execute2DataSet(object param0, object param1)
        {
            // param0 is the application key and param1 the parent template node id. Only the
            // leaf's own deleted mark is checked.
            return Set("GetLeafNodesbyParentTemplate", $@"SELECT l.* FROM ectd_leafnode l JOIN ectd_foldernode f ON f.foldernodekey = l.foldernodekey
                JOIN ectd_nodegroup ng ON ng.nodegroupkey = f.nodegroupkey JOIN ectd_submission s ON s.submissionkey = l.submissionkey
                WHERE s.applicationkey = ? AND ng.parenttemplatenodeid = ? AND {Active} ORDER BY l.sortorder", Convert.ToInt64(param0), Convert.ToString(param1));
        }

        /// <summary>
        /// GetELNERENTitles: leaf key, study id and title of the study leaves of the application's sequence.
        /// </summary>
        public override DataTable Query2DataTable(object param0, object param1)
        {
            // param0 is the application key and param1 the sequence number. The inner join leaves
            // out any leaf whose node group has no 'Study ID' metadata.
            return QueryTable("GetELNERENTitles", $@"SELECT l.leafnodekey, m.metadatavalue AS studyid, l.title FROM ectd_leafnode l
                JOIN ectd_metadata m ON m.nodegroupkey = l.nodegroupkey AND m.metadataname = 'Study ID'
                JOIN ectd_submission s ON s.submissionkey = l.submissionkey WHERE s.applicationkey = ? AND s.sequencenumber = ? AND {Active}",
                Table, Convert.ToInt64(param0), Convert.ToInt64(param1));
        }
    }
}

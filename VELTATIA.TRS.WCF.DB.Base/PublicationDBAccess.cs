/*
 * Reads and writes ipub_publication through the DBAccess query helpers, with positional "?"
 * markers bound in list order. AddNew and Update share Columns, Values and ValuesOf, which must
 * keep one order; string columns go through CAST(? AS varchar) so their parameters carry a text
 * type. The list methods share List, which adds the not-deleted filter, and most lookups skip rows
 * marked deleted. The overrides answer named calls for rename, existence, privileges and two
 * reports. LoadPublication fills one DataSet with the publication row and every table its parts
 * are read from, each query scoped by the same publication key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Data access for ipub_publication. A publication has a publication type; a row without one
    /// is a publication template. Deletes only mark the row deleted. LoadPublication reads the
    /// publication with everything the publication factory builds it from, one table each.
    /// </summary>
    public class PublicationDBAccess : DBAccess, IPublicationDBAccess
    {
        /// <summary>
        /// The result table name used by most queries here.
        /// </summary>
        private const string Table = "ipub_publication";

        /// <summary>
        /// These 18 columns are matched one to one by the markers in Values and by the entries of
        /// ValuesOf.
        /// </summary>
        private const string Columns = "publicationname, publicationtypekey, volumesize, masterpagekey, coverpagekey, tabkey, outputlocation, toclocation, "
            + "xreffont, xrefformatstring, xrefpattern, xrefmargin, papersize, options, isdeleted, propertykey, nodecoverpagekey, printeroptions";

        /// <summary>
        /// String columns take their marker inside CAST(? AS varchar), while key and number columns
        /// take a bare "?".
        /// </summary>
        private const string Values = "CAST(? AS varchar), ?, ?, ?, ?, ?, CAST(? AS varchar), CAST(? AS varchar), CAST(? AS varchar), CAST(? AS varchar), "
            + "CAST(? AS varchar), CAST(? AS varchar), CAST(? AS varchar), CAST(? AS varchar), ?, ?, ?, CAST(? AS varchar)";

        /// <summary>
        /// The columns List returns when only core columns are asked for.
        /// </summary>
        private const string CoreColumns = "publicationkey, publicationname, publicationtypekey";

        public override string Name => "PUBLICATION";

        #region IRepository

        private static object[] ValuesOf(IpubPublication param)
        {
            // IsDeleted falls back to 0, so a new row is live and the lists find it. Update writes
            // this value too, so a publication passed with IsDeleted null comes back as not
            // deleted.
            return new object[]
            {
                param.PublicationName, param.PublicationTypeKey, param.VolumeSize, param.MasterPageKey, param.CoverPageKey, param.TabKey,
                param.OutPutLocation, param.TocLocation, param.XRefFont, param.XRefFormatString, param.XRefPattern, param.XRefMargin,
                param.PaperSize, param.Options, param.IsDeleted ?? 0, param.PropertyKey, param.NodeCoverPageKey, param.PrinterOptions
            };
        }

        public long? AddNew(IpubPublication param)
        {
            DataTable table = QueryTable("AddNew", "INSERT INTO ipub_publication (" + Columns + ") VALUES (" + Values + ") RETURNING publicationkey", Table, ValuesOf(param));
            // RETURNING yields the new publicationkey as the only field of the only row.
            return Convert.ToInt64(table.Rows[0][0]);
        }

        public IpubPublication Find(long param)
        {
            // Returns null when no row has the key. Rows marked deleted are found as well.
            return QueryTable("Find", "SELECT * FROM ipub_publication WHERE publicationkey = ?", Table, param)
                .Rows.Cast<DataRow>().Select(r => r.ConvertToModel<IpubPublication>()).FirstOrDefault();
        }

        public long? Update(IpubPublication param)
        {
            // The key goes last, for the marker in the WHERE clause that follows the 18 SET
            // markers.
            object[] values = ValuesOf(param).Concat(new object[] { param.PublicationKey }).ToArray();
            // Sets all 18 columns at once with a row assignment. Returns 1 when the row exists,
            // else 0.
            return QueryTable("Update", "UPDATE ipub_publication SET (" + Columns + ") = (" + Values + ") WHERE publicationkey = ? RETURNING publicationkey", Table, values).Rows.Count;
        }

        public long? Delete(long param)
        {
            // Only marks the row. A row already deleted does not match, so a second call returns
            // 0.
            return QueryTable("Delete", "UPDATE ipub_publication SET isdeleted = 1 WHERE publicationkey = ? AND isdeleted = 0 RETURNING publicationkey", Table, param).Rows.Count;
        }

        /// <summary>
        /// Renames the publication (param0) to param1 under the publication type param2.
        /// </summary>
        public override long Execute3Int64(object param0, object param1, object param2)
        {
            // Values are reordered to match the markers: the new name, the type key, then the
            // publication key from param0.
            return QueryTable("UpdateBy3Param", "UPDATE ipub_publication SET publicationname = CAST(? AS varchar), publicationtypekey = ? WHERE publicationkey = ? RETURNING publicationkey", Table,
                param1, param2, Convert.ToInt64(param0)).Rows.Count;
        }

        #endregion

        #region Lists

        private DataSet List(string methodName, bool coreColumnsOnly, bool includeDeleted, string condition)
        {
            // The condition comes first so the deleted filter can join it with AND. For example,
            // List(_, true, false, "publicationtypekey IS NULL") gives "SELECT publicationkey,
            // publicationname, publicationtypekey FROM ipub_publication WHERE publicationtypekey
            // IS NULL AND isdeleted = 0 ORDER BY publicationname".
            string sql = "SELECT " + (coreColumnsOnly ? CoreColumns : "*") + " FROM ipub_publication WHERE " + condition
                + (includeDeleted ? string.Empty : " AND isdeleted = 0") + " ORDER BY publicationname";
            return ToDataSet(QueryTable(methodName, sql, Table));
        }

        public DataSet GetPublications(bool queryCoreColumsOnly, bool includeDeleted)
        {
            // Rows that have a publication type.
            return List("GetPublications", queryCoreColumsOnly, includeDeleted, "publicationtypekey IS NOT NULL");
        }

        public DataSet GetTemplates(bool queryCoreColumsOnly, bool includeDeleted)
        {
            // Rows without a publication type.
            return List("GetTemplates", queryCoreColumsOnly, includeDeleted, "publicationtypekey IS NULL");
        }

        /// <summary>
        /// Publications and templates (param0: core columns only, param1: deleted ones too).
        /// </summary>
        public override DataSet Query2DataSet(object param0, object param1)
        {
            // The condition "true" keeps every row, so templates and publications come back
            // together.
            return List("GetPublicationsAndTemplates", Convert.ToBoolean(param0), Convert.ToBoolean(param1), "true");
        }

        /// <summary>
        /// Whether a publication of the type (param0) has the name (param1).
        /// </summary>
        public override bool Query2Bool(object param0, object param1)
        {
            // Deleted publications do not count, so a name held only by a deleted publication
            // gives false.
            return QueryTable("IsPublicationExist", "SELECT publicationkey FROM ipub_publication WHERE publicationtypekey = ? AND publicationname = CAST(? AS varchar) AND isdeleted = 0", Table,
                Convert.ToInt64(param0), param1).Rows.Count > 0;
        }

        public DataSet GetSimplePublicationbyPubKey(long pubKey)
        {
            // Unlike the lists, this also returns a deleted row.
            return ToDataSet(QueryTable("GetSimplePublicationbyPubKey", "SELECT * FROM ipub_publication WHERE publicationkey = ?", Table, pubKey));
        }

        public DataSet GetAllPublicationsUsingMasterPage(long masterPageKey)
        {
            // Only the publication's own masterpagekey is checked here, unlike
            // GetReferencingPublicationUsingMasterPage.
            return ToDataSet(QueryTable("GetAllPublicationsUsingMasterPage", "SELECT * FROM ipub_publication WHERE masterpagekey = ? AND isdeleted = 0", Table, masterPageKey));
        }

        /// <summary>
        /// The publications using the master page themselves or on one of their volumes, documents
        /// or cover pages.
        /// </summary>
        public DataSet GetReferencingPublicationUsingMasterPage(long masterPageKey)
        {
            // The key is bound four times because each positional marker takes its own value. The
            // document branch follows each live node's referenceobjectkey into ipub_document.
            // Cover pages are matched only through the publication's own coverpagekey.
            return ToDataSet(QueryTable("GetReferencingPublicationUsingMasterPage",
                "SELECT * FROM ipub_publication p WHERE p.isdeleted = 0 AND (p.masterpagekey = ? "
                + "OR EXISTS (SELECT 1 FROM ipub_volume v WHERE v.publicationkey = p.publicationkey AND v.isdeleted = 0 AND v.masterpagekey = ?) "
                + "OR EXISTS (SELECT 1 FROM ipub_node n JOIN ipub_document d ON d.documentkey = n.referenceobjectkey WHERE n.publicationkey = p.publicationkey AND n.isdeleted = 0 AND d.masterpagekey = ?) "
                + "OR EXISTS (SELECT 1 FROM ipub_coverpage c WHERE c.coverpagekey = p.coverpagekey AND c.masterpagekey = ?))",
                Table, masterPageKey, masterPageKey, masterPageKey, masterPageKey));
        }

        public DataSet GetAllPublicationsUsingTabTemplate(long tabKey)
        {
            // Goes through the publication's tab to that tab's template key.
            return ToDataSet(QueryTable("GetAllPublicationsUsingTabTemplate",
                "SELECT p.* FROM ipub_publication p JOIN ipub_tab t ON t.tabkey = p.tabkey WHERE t.tabtemplatekey = ? AND p.isdeleted = 0", Table, tabKey));
        }

        public DataSet GetAllPublicationsUsingTocTemplate(long tocKey)
        {
            // DISTINCT is needed because one publication can have several live tables of contents
            // on the same template.
            return ToDataSet(QueryTable("GetAllPublicationsUsingTocTemplate",
                "SELECT DISTINCT p.* FROM ipub_publication p JOIN ipub_toc t ON t.publicationkey = p.publicationkey WHERE t.toctemplatekey = ? AND t.isdeleted = 0 AND p.isdeleted = 0", Table, tocKey));
        }

        public DataSet GetPublicationsNotInSubPubMapping()
        {
            // Runs the shared SQL with no values bound.
            return ToDataSet(QueryTable("GetPublicationsNotInSubPubMapping", PubPublicationSqls.PublicationsNotInSubPubMapping, Table));
        }

        public DataSet GetPublicationsWithNoMetadataValue()
        {
            return ToDataSet(QueryTable("GetPublicationsWithNoMetadataValue", PubPublicationSqls.PublicationsWithNoMetadataValue, Table));
        }

        public DataSet GetMappedSubmissions(long publicationKey)
        {
            // The key is written into the SQL text by string.Format rather than bound to a marker.
            return ToDataSet(QueryTable("GetMappedSubmissions", string.Format(PubPublicationSqls.GetMappedSubmissions, publicationKey), "velvovo_subpubmapping"));
        }

        public IList<VelvovoSubpubmapping> GetSubPubMappings(long publicationKey)
        {
            // Uses the same string.Format approach, and each row becomes one VelvovoSubpubmapping.
            return QueryTable("GetSubPubMappings", string.Format(PubPublicationSqls.GetSubPubMappings, publicationKey), "velvovo_subpubmapping")
                .Rows.Cast<DataRow>().Select(r => r.ConvertToModel<VelvovoSubpubmapping>()).ToList();
        }

        /// <summary>
        /// The publications mapped to a sequence of the application.
        /// </summary>
        public IList<IpubPublication> GetMappedPublications(long applicationId)
        {
            // DISTINCT is needed because a publication can be mapped to several sequences of one
            // application.
            return QueryTable("GetMappedPublications",
                "SELECT DISTINCT p.* FROM ipub_publication p JOIN velvovo_subpubmapping m ON m.publicationkey = p.publicationkey "
                + "JOIN ectd_submission s ON s.submissionkey = m.submissionkey WHERE s.applicationkey = ? AND p.isdeleted = 0", Table, applicationId)
                .Rows.Cast<DataRow>().Select(r => r.ConvertToModel<IpubPublication>()).ToList();
        }

        public IpubExplorer GetProductGroup(long publicationKey)
        {
            return ExplorerOf("GetProductGroup", PubPublicationSqls.SelectProductGroup, publicationKey);
        }

        public IpubExplorer GetProduct(long publicationKey)
        {
            return ExplorerOf("GetProduct", PubPublicationSqls.SelectProduct, publicationKey);
        }

        private IpubExplorer ExplorerOf(string methodName, string sql, long publicationKey)
        {
            // The key fills the format placeholders of the given SQL. Returns the first row as an
            // IpubExplorer, or null when there is none.
            return QueryTable(methodName, string.Format(sql, publicationKey), "ipub_explorer")
                .Rows.Cast<DataRow>().Select(r => r.ConvertToModel<IpubExplorer>()).FirstOrDefault();
        }

        #endregion

        #region Privileges

        /// <summary>
        /// The access entries of the security object (param0; with its groups' when param1) on the
        /// publication (param2) and on the explorer nodes above it: its type (param3), product
        /// (param4), category (param5) and the root (key 0).
        /// </summary>
        public override DataSet Query6DataSet(object param0, object param1, object param2, object param3, object param4, object param5)
        {
            // param0 is bound twice: as the entry's userkey, and as the childkey whose parent
            // groups are looked up.
            long security = Convert.ToInt64(param0);
            // An entry matches either the publication itself (publishing object type, key from
            // param2) or the granted-publications type on key param3, param4, param5 or 0. param1
            // goes in as 1 or 0, so "? = 1" turns on the group branch, which takes the user groups
            // the object tree lists as parents of this user.
            return ToDataSet(QueryTable("GetAllPrivilges",
                "SELECT * FROM velvovo_aclentry c WHERE ((c.objecttype = ? AND c.objectkey = ?) OR (c.objecttype = ? AND c.objectkey IN (?, ?, ?, 0))) "
                + "AND (c.userkey = ? OR (? = 1 AND c.userkey IN (SELECT parentkey FROM velvovo_objecttree WHERE childkey = ? AND parenttype = ? AND childtype = ?)))",
                "VelvovoAclentry",
                (long)ObjectType.pOBJECTPUBLISHING, Convert.ToInt64(param2), (long)ObjectType.pOBJECTGRANTEDPUBLICATIONS,
                Convert.ToInt64(param3), Convert.ToInt64(param4), Convert.ToInt64(param5),
                security, Convert.ToBoolean(param1) ? 1L : 0L, security, (long)ObjectType.UserGroup, (long)ObjectType.User));
        }

        #endregion

        #region Reports

        /// <summary>
        /// The documents of the publications (param0, "[ALL]" for every one) in the volumes (param1)
        /// and DMS (param2), with their rendition's status.
        /// </summary>
        public override DataTable Query3DataTable(object param0, object param1, object param2)
        {
            // Each filter value is bound twice, once for the "[ALL]" test and once for the
            // comparison, following the marker pairs in DocumentsSql.
            return QueryTable("GetObjectInfoReport", DocumentsSql, "ObjectInfo", param0, param0, param1, param1, param2, param2);
        }

        public DataTable GetDmsDocumentsForReport(string publicationName, string volumeName, string dmsName)
        {
            // Runs the same query as Query3DataTable with string filters; only the result table
            // name differs.
            return QueryTable("GetDmsDocumentsForReport", DocumentsSql, "DmsDocuments", publicationName, publicationName, volumeName, volumeName, dmsName, dmsName);
        }

        /// <summary>
        /// Lists only live nodes of type 2 that refer to an ipub_document. The volume and DMS joins
        /// are left joins, so a node without a volume or rendition still appears unless a volume or
        /// DMS filter other than "[ALL]" asks for a value it lacks. IsPdf holds the path's
        /// extension with its dot: "docs/report.final.PDF" gives ".PDF", and a path whose last dot
        /// comes before a slash gives NULL.
        /// </summary>
        private const string DocumentsSql =
            "SELECT p.publicationname AS \"Publication\", v.volumename AS \"Volume\", r.status AS \"Status\", dd.dms AS \"DMS\", dd.volume AS \"DMS Volume\", "
            + "dd.initialid AS \"File ID\", n.nodetitle AS \"File Title\", substring(dd.referencepath from '\\.[^.\\\\/]*$') AS \"IsPdf\", "
            + "CAST(NULL AS varchar) AS \"File Type\", dd.referencepath AS \"Location\", n.nodekey AS \"NodeKey\", n.referenceobjectkey AS \"ReferenceObjectKey\", "
            + "n.nodekey AS documentnodekey "
            + "FROM ipub_node n JOIN ipub_publication p ON p.publicationkey = n.publicationkey AND p.isdeleted = 0 "
            + "LEFT JOIN ipub_volume v ON v.volumekey = n.volumekey "
            + "JOIN ipub_document d ON d.documentkey = n.referenceobjectkey "
            + "LEFT JOIN velvovo_dmsrendition r ON r.dmsrenditionkey = d.dmsrenditionkey "
            + "LEFT JOIN velvovo_dmsversion dv ON dv.dmsversionkey = r.dmsversionkey "
            + "LEFT JOIN velvovo_dmsdocument dd ON dd.dmsdocumentkey = dv.dmsdocumentkey "
            + "WHERE n.isdeleted = 0 AND n.type = 2 "
            + "AND (CAST(? AS varchar) = '[ALL]' OR p.publicationname = CAST(? AS varchar)) "
            + "AND (CAST(? AS varchar) = '[ALL]' OR v.volumename = CAST(? AS varchar)) "
            + "AND (CAST(? AS varchar) = '[ALL]' OR dd.dms = CAST(? AS varchar))";

        /// <summary>
        /// The publications (param0, "[ALL]" for every one) with their status (param1, "[ALL]" for
        /// any) and creation date.
        /// </summary>
        public override DataTable Query2DataTable(object param0, object param1)
        {
            // Status is the value named Status under the publication's PubOptions property, or ''
            // when there is none; LIMIT 1 keeps a single value if several exist. Creation Date is
            // the earliest history action. The inner query names the columns so the outer WHERE
            // can filter on "Status". Only live publications that have a type are listed.
            return QueryTable("GetPublicationInStatusForReport",
                "SELECT * FROM (SELECT p.publicationkey AS \"Publication Key\", p.publicationname AS \"Publication\", "
                + "COALESCE((SELECT pv.value FROM velvovo_property k JOIN velvovo_propertyvalue pv ON pv.propertykey = k.propertykey "
                + "WHERE k.parentkey = p.propertykey AND k.name = 'PubOptions' AND pv.name = 'Status' LIMIT 1), '') AS \"Status\", "
                + "(SELECT min(h.actiondate) FROM ipub_publicationhistory h WHERE h.publicationkey = p.publicationkey) AS \"Creation Date\" "
                + "FROM ipub_publication p WHERE p.isdeleted = 0 AND p.publicationtypekey IS NOT NULL "
                + "AND (CAST(? AS varchar) = '[ALL]' OR p.publicationname = CAST(? AS varchar))) s "
                + "WHERE CAST(? AS varchar) = '[ALL]' OR s.\"Status\" = CAST(? AS varchar) ORDER BY s.\"Publication\"",
                "PublicationStatus", param0, param0, param1, param1);
        }

        #endregion

        #region LoadPublication

        /// <summary>
        /// The publication row with what it is built from: the explorer nodes, its volumes, nodes,
        /// documents, tables and their contents, tab, cover pages, templates, metadata, and the DMS
        /// documents, versions and renditions all of these use.
        /// </summary>
        public DataSet LoadPublication(long publicationKey)
        {
            // Tables are added in a fixed order, each under the name passed to QueryTable. The
            // three cover page queries pass three different names, which keeps the table names in
            // the set distinct.
            DataSet ds = new DataSet();
            object key = publicationKey;
            ds.Tables.Add(QueryTable("LoadPublication", "SELECT * FROM ipub_publication WHERE publicationkey = ?", "ipub_publication", key));
            // The explorer table, and the template table further down, are read in full, not only
            // the rows this publication uses.
            ds.Tables.Add(QueryTable("LoadPublication", "SELECT * FROM ipub_explorer WHERE isdeleted = 0", "ipub_explorer"));
            ds.Tables.Add(QueryTable("LoadPublication", "SELECT * FROM ipub_volume WHERE publicationkey = ? AND isdeleted = 0 ORDER BY sortorder", "ipub_volume", key));
            ds.Tables.Add(QueryTable("LoadPublication", "SELECT * FROM ipub_node WHERE publicationkey = ? AND isdeleted = 0 ORDER BY sortorder", "ipub_node", key));
            // Documents, table-of-contents contents and node cover pages are all found through the
            // same list of node referenceobjectkey values. Each query keeps only the keys present
            // in its own table.
            ds.Tables.Add(QueryTable("LoadPublication", "SELECT * FROM ipub_document WHERE documentkey IN (" + NodeReferences + ")", "ipub_document", key));
            ds.Tables.Add(QueryTable("LoadPublication", "SELECT * FROM ipub_toc WHERE publicationkey = ? AND isdeleted = 0", "ipub_toc", key));
            ds.Tables.Add(QueryTable("LoadPublication", "SELECT * FROM ipub_toccontent WHERE toccontentkey IN (" + NodeReferences + ")", "ipub_toccontent", key));
            ds.Tables.Add(QueryTable("LoadPublication", "SELECT t.* FROM ipub_tab t JOIN ipub_publication p ON p.tabkey = t.tabkey WHERE p.publicationkey = ?", "ipub_tab", key));
            // Loads the cover pages of the publication and of its volumes, binding the key once
            // for each subquery.
            ds.Tables.Add(QueryTable("LoadPublication", "SELECT * FROM ipub_coverpage WHERE coverpagekey IN (SELECT coverpagekey FROM ipub_publication WHERE publicationkey = ? "
                + "UNION SELECT coverpagekey FROM ipub_volume WHERE publicationkey = ?)", "ipub_coverpage", key, key));
            // Loads the publication's default node cover page separately from its other cover
            // pages.
            ds.Tables.Add(QueryTable("LoadPublication", "SELECT c.* FROM ipub_coverpage c JOIN ipub_publication p ON p.nodecoverpagekey = c.coverpagekey WHERE p.publicationkey = ?", "ipub_defaultnodecoverpage", key));
            ds.Tables.Add(QueryTable("LoadPublication", "SELECT * FROM ipub_coverpage WHERE coverpagekey IN (" + NodeReferences + ")", "ipub_nodecoverpage", key));
            ds.Tables.Add(QueryTable("LoadPublication", "SELECT * FROM ipub_template WHERE isdeleted = 0", "ipub_template"));
            ds.Tables.Add(QueryTable("LoadPublication", "SELECT * FROM ipub_metadataentries WHERE publicationkey = ? AND isdeleted = 0", "ipub_metadataentries", key));
            ds.Tables.Add(QueryTable("LoadPublication", "SELECT m.* FROM ipub_metadata m JOIN ipub_metadataentries e ON e.metadataentrykey = m.metadataentrykey "
                + "WHERE e.publicationkey = ? AND e.isdeleted = 0 AND m.isdeleted = 0", "ipub_metadata", key));

            // Collects every rendition key the loaded objects point at: documents, all cover
            // pages, every template, both TOC outputs, volume outputs and node hybrid outputs.
            // UNION drops duplicate keys, and NULL keys never match the outer IN.
            string renditions = "SELECT dmsrenditionkey FROM ipub_document WHERE documentkey IN (" + NodeReferences + ") "
                + "UNION SELECT dmsrenditionkey FROM ipub_coverpage WHERE coverpagekey IN (SELECT coverpagekey FROM ipub_publication WHERE publicationkey = ? "
                + "UNION SELECT nodecoverpagekey FROM ipub_publication WHERE publicationkey = ? UNION SELECT coverpagekey FROM ipub_volume WHERE publicationkey = ? "
                + "UNION " + NodeReferences + ") "
                + "UNION SELECT dmsrenditionkey FROM ipub_template "
                + "UNION SELECT tocpdfobjectkey FROM ipub_toccontent WHERE toccontentkey IN (" + NodeReferences + ") "
                + "UNION SELECT tocwordobjectkey FROM ipub_toccontent WHERE toccontentkey IN (" + NodeReferences + ") "
                + "UNION SELECT outputobjectkey FROM ipub_volume WHERE publicationkey = ? UNION SELECT printeroutputfilekey FROM ipub_volume WHERE publicationkey = ? "
                + "UNION SELECT hybridoutputfilekey FROM ipub_node WHERE publicationkey = ?";
            // Ten copies of the key for the ten markers in renditions, counting the single marker
            // inside each spliced-in NodeReferences.
            object[] renditionKeys = { key, key, key, key, key, key, key, key, key, key };
            ds.Tables.Add(QueryTable("LoadPublication", "SELECT * FROM velvovo_dmsrendition WHERE dmsrenditionkey IN (" + renditions + ")", "velvovo_dmsrendition", renditionKeys));
            // Loads the versions of those renditions. The rendition subquery is repeated in full,
            // so the same ten keys bind.
            ds.Tables.Add(QueryTable("LoadPublication", "SELECT * FROM velvovo_dmsversion WHERE dmsversionkey IN (SELECT dmsversionkey FROM velvovo_dmsrendition WHERE dmsrenditionkey IN ("
                + renditions + "))", "velvovo_dmsversion", renditionKeys));
            // Loads the DMS documents reached from the renditions through their versions.
            ds.Tables.Add(QueryTable("LoadPublication", "SELECT * FROM velvovo_dmsdocument WHERE dmsdocumentkey IN (SELECT v.dmsdocumentkey FROM velvovo_dmsversion v JOIN velvovo_dmsrendition r "
                + "ON r.dmsversionkey = v.dmsversionkey WHERE r.dmsrenditionkey IN (" + renditions + "))", "velvovo_dmsdocument", renditionKeys));
            return ds;
        }

        /// <summary>
        /// The objects the publication's nodes refer to (documents, table contents, node cover
        /// pages), for the publication key given once.
        /// </summary>
        private const string NodeReferences = "SELECT referenceobjectkey FROM ipub_node WHERE publicationkey = ? AND isdeleted = 0";

        #endregion

        /// <summary>
        /// Wraps one table in a new set for the methods that return a DataSet.
        /// </summary>
        private static DataSet ToDataSet(DataTable table)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(table);
            return ds;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Data access for ipub_explorer, the publication tree above the publications: categories
    /// (type 2), their products (type 1) and the products' publication types (type 3, or 0).
    /// Deletes only mark the row deleted.
    /// </summary>
    public class ExplorerDBAccess : DBAccess, IExplorerDBAccess
    {
        private const string Table = "tbIpubExplorer";

        public override string Name => "EXPLORER";

        public long? AddNew(IpubExplorer param)
        {
            DataTable table = QueryTable("AddNew", "INSERT INTO ipub_explorer (name, type, parentobjectkey, isdeleted) VALUES (CAST(? AS varchar), ?, ?, ?) RETURNING pubexplorerkey", Table,
                param.Name, param.Type, param.ParentObjectKey, param.Isdeleted ?? 0);
            return Convert.ToInt64(table.Rows[0][0]);
        }

        public IpubExplorer Find(long param)
        {
            return QueryTable("Find", "SELECT * FROM ipub_explorer WHERE pubexplorerkey = ?", Table, param)
                .Rows.Cast<DataRow>().Select(r => r.ConvertToModel<IpubExplorer>()).FirstOrDefault();
        }

        public long? Update(IpubExplorer param)
        {
            return QueryTable("Update", "UPDATE ipub_explorer SET name = CAST(? AS varchar), type = ?, parentobjectkey = ?, isdeleted = ? WHERE pubexplorerkey = ? RETURNING pubexplorerkey", Table,
                param.Name, param.Type, param.ParentObjectKey, param.Isdeleted ?? 0, param.PubExplorerKey).Rows.Count;
        }

        public long? Delete(long param)
        {
            return QueryTable("Delete", "UPDATE ipub_explorer SET isdeleted = 1 WHERE pubexplorerkey = ? RETURNING pubexplorerkey", Table, param).Rows.Count;
        }

        /// <summary>
        /// The nodes of a type (param0), in "tbIpubExplorer".
        /// </summary>
        public override DataSet Query1DataSet(object param)
        {
            return ToDataSet(QueryTable("GetPubExplorersbyType", "SELECT * FROM ipub_explorer WHERE type = ? AND isdeleted = 0 ORDER BY name", Table, Convert.ToInt64(param)));
        }

        /// <summary>
        /// The nodes of a type (param0) below a parent (param1), in "tbIpubExplorer".
        /// </summary>
        public override DataSet Query2DataSet(object param0, object param1)
        {
            return ToDataSet(QueryTable("GetPubExplorersbyTypeandParentKey", "SELECT * FROM ipub_explorer WHERE type = ? AND parentobjectkey = ? AND isdeleted = 0 ORDER BY name", Table,
                Convert.ToInt64(param0), Convert.ToInt64(param1)));
        }

        public DataSet GetPubExplorersbyNames(IEnumerable<string> names)
        {
            object[] values = (names ?? Enumerable.Empty<string>()).Cast<object>().ToArray();
            if (values.Length == 0)
                return ToDataSet(QueryTable("GetPubExplorersbyNames", "SELECT * FROM ipub_explorer WHERE false", Table));
            string markers = string.Join(", ", values.Select(v => "CAST(? AS varchar)"));
            return ToDataSet(QueryTable("GetPubExplorersbyNames", "SELECT * FROM ipub_explorer WHERE isdeleted = 0 AND name IN (" + markers + ")", Table, values));
        }

        /// <summary>
        /// The nodes of a type with a name, both as "tbIpubExplorer" and as "ipub_explorer".
        /// </summary>
        public DataSet GetPubExplorersbyTypeandName(long type, string name)
        {
            return ToDataSet(QueryTable("GetPubExplorersbyTypeandName", "SELECT * FROM ipub_explorer WHERE type = ? AND name = CAST(? AS varchar) AND isdeleted = 0", Table, type, name), "ipub_explorer");
        }

        public DataSet RetrieveAll()
        {
            return ToDataSet(QueryTable("RetrieveAll", "SELECT * FROM ipub_explorer WHERE isdeleted = 0 ORDER BY type DESC, name", "ipub_explorer"));
        }

        public DataSet GetPublicationTree(bool bAllTree, bool bAllPubColumn)
        {
            return ToDataSet(QueryTable("GetPublicationTree", PublicationTreeSql(bAllTree, bAllPubColumn, false), "PublicationTree"));
        }

        public DataSet GetPublicationTreeByPublicationId(long publicationId, bool bAllTree, bool bAllPubColumn)
        {
            return ToDataSet(QueryTable("GetPublicationTreeByPublicationId", PublicationTreeSql(false, bAllPubColumn, true), "PublicationTree", publicationId));
        }

        /// <summary>
        /// One row per publication with its category, product and type (keys and names); with the
        /// whole tree also the nodes without publications below them (null keys from that level
        /// down); with all columns the publication's own columns too.
        /// </summary>
        private static string PublicationTreeSql(bool allTree, bool allPubColumns, bool onePublication)
        {
            string join = allTree ? "LEFT JOIN" : "JOIN";
            return "SELECT cat.pubexplorerkey AS categorykey, cat.name AS category, prod.pubexplorerkey AS productkey, prod.name AS product, "
                + "pt.pubexplorerkey AS pubtypekey, pt.name AS pubtype, "
                + (allPubColumns ? "pub.*, " : "pub.publicationkey, ")
                + "pub.publicationname AS publication "
                + "FROM ipub_explorer cat "
                + join + " ipub_explorer prod ON prod.parentobjectkey = cat.pubexplorerkey AND prod.type = 1 AND prod.isdeleted = 0 "
                + join + " ipub_explorer pt ON pt.parentobjectkey = prod.pubexplorerkey AND pt.type IN (0, 3) AND pt.isdeleted = 0 "
                + join + " ipub_publication pub ON pub.publicationtypekey = pt.pubexplorerkey AND pub.isdeleted = 0 "
                + "WHERE cat.type = 2 AND cat.isdeleted = 0" + (onePublication ? " AND pub.publicationkey = ?" : string.Empty)
                + " ORDER BY category, product, pubtype, publication";
        }

        /// <summary>
        /// The tables in a data set, the first also under the other names given.
        /// </summary>
        protected static DataSet ToDataSet(DataTable table, params string[] alsoAs)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(table);
            foreach (string name in alsoAs)
            {
                DataTable copy = table.Copy();
                copy.TableName = name;
                ds.Tables.Add(copy);
            }
            return ds;
        }
    }
}

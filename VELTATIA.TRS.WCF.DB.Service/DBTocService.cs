/*
 * Maps IpubToc records to and from ipub_toc through the inherited QueryTable helper. ValuesOf lays
 * an entity out in the order of the Columns and Values lists, and AddNew and Update splice those
 * lists into one INSERT or UPDATE. Delete and Query1DataSet bind only a key. Every statement
 * returns rows, so each result is read from the returned table.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Base;
using VELTATIA.TRS.WCF.DB.Contract;

namespace VELTATIA.TRS.WCF.DB.Service
{
    /// <summary>
    /// IDBTocService served in process over ipub_toc (the publication schema's table of a
    /// publication's tables of contents: its type, table template and format). Values go as
    /// parameters ("?"), nullable ones cast to the column type.
    /// </summary>
    public class DBTocService : DBAccess, IDBTocService
    {
        private const string Table = "ipub_toc";
        private const string Columns = "type, formatstring, toctemplatekey, masterpagekey, publicationkey, usenodenumber, isdeleted, tablecontenttype, matchrules, addparentnode, includetablenodes, donotlinkextracolumns, ignoreemptyoutlinenodes, useshortnodetitle";
        /// <summary>
        /// Fourteen placeholders, one per entry in Columns, bound by position. COALESCE turns a
        /// null isdeleted into 0, on insert and on update alike.
        /// </summary>
        private const string Values = "CAST(? AS integer), CAST(? AS varchar), CAST(? AS bigint), CAST(? AS bigint), CAST(? AS bigint), CAST(? AS integer), COALESCE(CAST(? AS integer), 0), CAST(? AS integer), CAST(? AS varchar), CAST(? AS integer), CAST(? AS integer), CAST(? AS integer), CAST(? AS integer), CAST(? AS integer)";

        public override string Name => "TOC";

        private static object[] ValuesOf(IpubToc p)
        {
            // Must stay in Columns order. If two entries swapped places, each value would be
            // written into the other's column.
            return new object[] { p.Type, p.FormatString, p.TocTemplateKey, p.MasterpageKey, p.PublicationKey, p.UseNodeNumber, p.Isdeleted, p.Tablecontenttype, p.Matchrules, p.AddParentNode, p.IncludeTableNodes, p.DoNotLinkExtraColumns, p.IgnoreEmptyOutlineNodes, p.UseShortNodeTitle };
        }

        public long? AddNew(IpubToc param)
        {
            // RETURNING yields one row holding the new tockey, and the key is read from its first
            // cell.
            return Convert.ToInt64(QueryTable("AddNew", $"INSERT INTO ipub_toc ({Columns}) VALUES ({Values}) RETURNING tockey", Table, ValuesOf(param)).Rows[0][0]);
        }

        public long? Update(IpubToc param)
        {
            object[] values = ValuesOf(param);
            // TocKey goes last because it binds the WHERE placeholder, which follows the fourteen
            // SET placeholders, making 15 values in all.
            Array.Resize(ref values, values.Length + 1);
            values[values.Length - 1] = param.TocKey;
            // Returns the count of rows changed, not the key: 1, or 0 when no row has that tockey.
            // Delete returns its count the same way.
            return QueryTable("Update", $"UPDATE ipub_toc SET ({Columns}) = ({Values}) WHERE tockey = ? RETURNING tockey", Table, values).Rows.Count;
        }

        public long? Delete(long param)
        {
            return QueryTable("Delete", "DELETE FROM ipub_toc WHERE tockey = ? RETURNING tockey", Table, param).Rows.Count;
        }

        /// <summary>
        /// GetReferencingPublicationsOnTOCTemplateKey: the publications whose table of contents uses
        /// the table template.
        /// </summary>
        public override DataSet Query1DataSet(object param)
        {
            DataSet ds = new DataSet();
            // DISTINCT lists a publication once even when several of its live tables of contents
            // use the template. A null param converts to key 0.
            ds.Tables.Add(QueryTable("GetReferencingPublicationsOnTOCTemplateKey", @"SELECT DISTINCT p.* FROM ipub_publication p JOIN ipub_toc t ON t.publicationkey = p.publicationkey
                WHERE t.toctemplatekey = ? AND COALESCE(t.isdeleted, 0) = 0 AND COALESCE(p.isdeleted, 0) = 0 ORDER BY p.publicationkey", "ipub_toc_pub_reference", Convert.ToInt64(param)));
            return ds;
        }
    }
}

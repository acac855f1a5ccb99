/*
 * Reads and writes template mapping rows through IDBTemplateMappingRepository, exposing one row as
 * a mapping whose properties pass straight through to DataModel. Every operation obtains a fresh
 * repository from the injected factory and disposes it when done. Lookups that return several rows
 * go through ToMappings, which turns each row of the first DataTable into a new mapping from
 * CreateTemplateMapping. The node id lookup filters typed rows instead. Save chooses between
 * insert and update from the key, which InsertDb fills from the repository.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// One ectd_templatemapping row: under a DTD type and version, the element name a template node
    /// id is written as, and the module its folders belong to.
    /// </summary>
    public class TemplateMapping : ITemplateMapping
    {
        [Dependency]
        public Func<IDBTemplateMappingRepository> GetDBTemplateMappingRepository { get; set; }

        [Dependency]
        public Func<ITemplateMapping> CreateTemplateMapping { get; set; }

        /// <summary>
        /// The model starts empty, so the properties can be used before any row is loaded.
        /// </summary>
        public EctdTemplatemapping DataModel { get; set; } = new EctdTemplatemapping();

        #region Properties

        public string DtdType
        {
            get => DataModel.DtdType;
            set => DataModel.DtdType = value;
        }

        public string DtdVersion
        {
            get => DataModel.DtdVersion;
            set => DataModel.DtdVersion = value;
        }

        public string TemplateNodeId
        {
            get => DataModel.TemplateNodeId;
            set => DataModel.TemplateNodeId = value;
        }

        public string ElementName
        {
            get => DataModel.ElementName;
            set => DataModel.ElementName = value;
        }

        /// <summary>
        /// A row without module reads as Modules.Ectd, the first member.
        /// </summary>
        public Modules Module
        {
            // A null module reads as 0. Setting the property always writes a value, so the module
            // is not null afterwards.
            get => (Modules)(DataModel.Module ?? 0);
            set => DataModel.Module = (long)value;
        }

        #endregion

        #region Lookups

        /// <summary>
        /// The repository's answer is returned unchanged, and the repository is disposed on return.
        /// </summary>
        public string GetMappedElement(string dtdType, string dtdVersion, string templateNodeId)
        {
            using (IDBTemplateMappingRepository repository = GetDBTemplateMappingRepository())
                return repository.GetMappedElementNameByDtdAndTemplateNodeId(dtdType, dtdVersion, templateNodeId);
        }

        public ITemplateMapping[] FromElementName(string elementName)
        {
            using (IDBTemplateMappingRepository repository = GetDBTemplateMappingRepository())
                return ToMappings(repository.GetTemplateMappingsByElementName(elementName)).ToArray();
        }

        public ITemplateMapping[] GetTemplateMappings()
        {
            using (IDBTemplateMappingRepository repository = GetDBTemplateMappingRepository())
                return ToMappings(repository.GetAllTemplateMappings()).ToArray();
        }

        /// <summary>
        /// Keyed by template node id; of two rows with one node id the last read wins.
        /// </summary>
        public Hashtable GetTemplateMappings(string dtdType, string dtdVersion)
        {
            var mappings = new Hashtable();
            using (IDBTemplateMappingRepository repository = GetDBTemplateMappingRepository())
            {
                // Example: rows with node ids "A", "B", "A" give two entries, and key "A" holds
                // the mapping from the third row.
                foreach (ITemplateMapping mapping in ToMappings(repository.GetTemplateMappings(dtdType, dtdVersion)))
                    mappings[mapping.TemplateNodeId] = mapping;
            }
            return mappings;
        }

        /// <summary>
        /// Null when the node id has no mapping; with a DTD type (and version), only a mapping under
        /// that DTD counts, compared ignoring case.
        /// </summary>
        public ITemplateMapping FromTemplateNodeID(string templateNodeId, string DtdType = null, string DtdVersion = null)
        {
            IList<EctdTemplatemapping> rows;
            using (IDBTemplateMappingRepository repository = GetDBTemplateMappingRepository())
                rows = repository.GetTemplateMappingsByTemplateNodeId(templateNodeId);
            // The parameters DtdType and DtdVersion hide the properties of the same names, so the
            // filter uses the arguments. With a type given and no version, the first row of that
            // type is taken whatever its version; with neither, the first row is taken. A null
            // list from the repository also gives null.
            EctdTemplatemapping row = rows?.FirstOrDefault(r =>
                (string.IsNullOrEmpty(DtdType) || StringHelper.Equals(r.DtdType, DtdType, true, true, true)) &&
                (string.IsNullOrEmpty(DtdVersion) || StringHelper.Equals(r.DtdVersion, DtdVersion, true, true, true)));
            if (row == null)
                return null;
            // The typed row is attached as it is, without passing through a DataRow.
            ITemplateMapping mapping = CreateTemplateMapping();
            mapping.DataModel = row;
            return mapping;
        }

        private IEnumerable<ITemplateMapping> ToMappings(DataSet ds)
        {
            // A null DataSet, or one without tables, yields nothing; otherwise only the first
            // table is read.
            if ((ds?.Tables.Count ?? 0) == 0)
                yield break;
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                ITemplateMapping mapping = CreateTemplateMapping();
                mapping.Db2Object(row);
                yield return mapping;
            }
        }

        #endregion

        #region Db Access

        /// <summary>
        /// Inserts a new mapping, updates a read one.
        /// </summary>
        public bool Save()
        {
            // A key of 0 means the mapping was never stored. InsertDb leaves the key at 0 when
            // AddNew returns null, so a later Save inserts again.
            if (DataModel.TemplateMappingKey == 0)
                InsertDb();
            else
                UpdateDb();
            return true;
        }

        public void InsertDb()
        {
            using (IDBTemplateMappingRepository repository = GetDBTemplateMappingRepository())
                DataModel.TemplateMappingKey = repository.AddNew(DataModel) ?? 0;
        }

        public void UpdateDb()
        {
            using (IDBTemplateMappingRepository repository = GetDBTemplateMappingRepository())
                repository.Update(DataModel);
        }

        /// <summary>
        /// The mapping service deletes no mapping; the repository refuses.
        /// </summary>
        public void DeleteDb()
        {
            using (IDBTemplateMappingRepository repository = GetDBTemplateMappingRepository())
                repository.Delete(DataModel.TemplateMappingKey);
        }

        public EctdTemplatemapping Data2Object(DataRow row)
        {
            // The key column must hold a value. A DBNull in a text column becomes null through the
            // as cast, and a null module stays null.
            return new EctdTemplatemapping
            {
                TemplateMappingKey = Convert.ToInt64(row["templatemappingkey"]),
                TemplateNodeId = row["templatenodeid"] as string,
                ElementName = row["elementname"] as string,
                DtdType = row["dtdtype"] as string,
                DtdVersion = row["dtdversion"] as string,
                Module = row["module"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["module"])
            };
        }

        public void Db2Object(DataRow row)
        {
            // This replaces the whole model, so values set earlier on this object are lost.
            DataModel = Data2Object(row);
        }

        public Hashtable Object2Db()
        {
            var ht = new Hashtable();
            ht["TEMPLATE_MAPPING_KEY"] = DataModel.TemplateMappingKey;
            ht["TEMPLATE_NODE_ID"] = TemplateNodeId;
            ht["ELEMENT_NAME"] = ElementName;
            ht["DTD_TYPE"] = DtdType;
            ht["DTD_VERSION"] = DtdVersion;
            // The raw nullable module is written, so an unset module stays null here even though
            // the Module property reads it as 0.
            ht["MODULE"] = DataModel.Module;
            return ht;
        }

        #endregion
    }
}

/*
 * Wraps one IpubToc row as a table (of contents, figures and so on) whose flags, type and keys are
 * read and written on that model. The template, master page and publication are kept as objects,
 * and their setters copy the objects' keys into the model. Match rules exist both as the stored
 * string and as a TableMatchRules collection, which is parsed from that string on first use.
 * Before an insert or update, SetDataModel copies the object keys and serializes the rules back,
 * so edits to the collection reach the store. Data2Object replaces the model from a DataSet row
 * and drops the parsed rules, while GetTableList and Clone build further tables through the
 * injected GetTableService factory.
 */
using System;
using System.Collections;
using System.Data;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// A table (of contents, figures, tables, ...) of a publication: its type, template, master
    /// page, format and match rules; stored in ipub_toc.
    /// </summary>
    public class Table : NameObject, ITable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IMasterPage _masterPage;
        private ITableTemplate _tableTemplate;
        private IPublication _publication;
        private CollectionBase _matchRules;
        private IDBTocRepository _dbTocRepository;

        public Table()
        {
            // The strings start empty rather than null and the node number flag starts at 0, so a
            // new table stores defined values before any are set.
            DataModel = new IpubToc { FormatString = string.Empty, Matchrules = string.Empty, UseNodeNumber = 0 };
        }

        #region Dependency

        [Dependency]
        public Func<ITable> GetTableService { get; set; }

        [Dependency]
        public Func<IDBTocRepository> GetDBTocRepository { get; set; }

        /// <summary>
        /// The repository is resolved on first use and then cached. It stays null while
        /// GetDBTocRepository is not injected.
        /// </summary>
        protected IDBTocRepository DBTocRepository
        {
            get
            {
                if (_dbTocRepository == null && GetDBTocRepository != null)
                    _dbTocRepository = GetDBTocRepository();
                return _dbTocRepository;
            }
        }

        #endregion

        #region Properties

        public IpubToc DataModel { get; set; }

        public override long ID
        {
            get { return DataModel.TocKey; }
            set { DataModel.TocKey = value; }
        }

        /// <summary>
        /// The table type and its content, unless a name was given.
        /// </summary>
        public override string Name
        {
            // Example: with no name given and content type Figure, the name is the TableType
            // value's text, a space, then "Table of Figures".
            get { return base.Name ?? TableType + " " + GetTableContentTypeString; }
            set { base.Name = value; }
        }

        /// <summary>
        /// A table can be generated only with a template.
        /// </summary>
        public bool IsEnabled
        {
            // A row flagged deleted is also disabled; a null Isdeleted counts as not deleted.
            get { return TableTemplate != null && DataModel.Isdeleted.GetValueOrDefault() == 0; }
        }

        public string FormatString
        {
            get { return DataModel.FormatString; }
            set { DataModel.FormatString = value; }
        }

        public IMasterPage MasterPage
        {
            get { return _masterPage; }
            set
            {
                _masterPage = value;
                DataModel.MasterpageKey = value?.ID;
            }
        }

        public IPublication Publication
        {
            get { return _publication; }
            set
            {
                _publication = value;
                DataModel.PublicationKey = value?.ID;
            }
        }

        public ITableTemplate TableTemplate
        {
            get { return _tableTemplate; }
            set
            {
                _tableTemplate = value;
                DataModel.TocTemplateKey = value?.ID;
            }
        }

        public TableType TableType
        {
            // A null stored type reads as the TableType member with value 0.
            get { return (TableType)DataModel.Type.GetValueOrDefault(); }
            set { DataModel.Type = (long)value; }
        }

        public bool UseNodeNumber
        {
            get { return DataModel.UseNodeNumber.GetValueOrDefault() != 0; }
            set { DataModel.UseNodeNumber = value ? 1 : 0; }
        }

        /// <summary>
        /// Each flag is stored as an integer: null or 0 reads false, and anything else reads true.
        /// Setting a flag writes 1 or 0.
        /// </summary>
        public bool AddParentNode { get => DataModel.AddParentNode.GetValueOrDefault() != 0; set => DataModel.AddParentNode = value ? 1 : 0; }
        public bool IncludeTableNodes { get => DataModel.IncludeTableNodes.GetValueOrDefault() != 0; set => DataModel.IncludeTableNodes = value ? 1 : 0; }
        public bool DoNotLinkExtraColumns { get => DataModel.DoNotLinkExtraColumns.GetValueOrDefault() != 0; set => DataModel.DoNotLinkExtraColumns = value ? 1 : 0; }
        public bool IgnoreEmptyOutlineNodes { get => DataModel.IgnoreEmptyOutlineNodes.GetValueOrDefault() != 0; set => DataModel.IgnoreEmptyOutlineNodes = value ? 1 : 0; }
        public bool UseShortNodeTitle { get => DataModel.UseShortNodeTitle.GetValueOrDefault() != 0; set => DataModel.UseShortNodeTitle = value ? 1 : 0; }

        public TableContentType TableContentType
        {
            // A null stored content type reads as the member with value 0.
            get { return (TableContentType)DataModel.Tablecontenttype.GetValueOrDefault(); }
            set { DataModel.Tablecontenttype = (int)value; }
        }

        /// <summary>
        /// The rules as stored: one MatchRule element a line.
        /// </summary>
        public string MatchRulesString
        {
            // Once the rules have been parsed or set, their serialized form wins over the stored
            // string, so changes made to the collection show here. Before that, the stored string
            // is returned, with null read as empty.
            get { return _matchRules != null ? ((TableMatchRules)_matchRules).GetXmlString() : DataModel.Matchrules ?? string.Empty; }
        }

        public CollectionBase MatchRules
        {
            // The rules are parsed from the stored string on first read and cached, so later reads
            // return the same collection. Changes to that collection reach DataModel.Matchrules
            // only when SetDataModel runs.
            get { return _matchRules ?? (_matchRules = new TableMatchRules(DataModel.Matchrules)); }
            set
            {
                _matchRules = value;
                // The value must be a TableMatchRules, because any other CollectionBase fails this
                // cast. Null stores an empty string, and the next read then parses that empty
                // string into a new collection.
                DataModel.Matchrules = value == null ? string.Empty : ((TableMatchRules)value).GetXmlString();
            }
        }

        public string GetTableContentTypeString
        {
            get
            {
                // Pairs of content types share one title. Every other value, including values
                // outside the enum, gets "Table of Contents".
                switch (TableContentType)
                {
                    case TableContentType.TOF:
                    case TableContentType.Figure:
                        return "Table of Figures";
                    case TableContentType.TOT:
                    case TableContentType.Table:
                        return "Table of Tables";
                    case TableContentType.TOL:
                    case TableContentType.List:
                        return "Table of Listings";
                    case TableContentType.Transparency:
                        return "Table of Transparencies";
                    default:
                        return "Table of Contents";
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The copy is not stored yet (ID 0); it shares the template, master page and publication
        /// and has its own copy of the rules.
        /// </summary>
        public ITable Clone()
        {
            // The copy comes from GetTableService. A name given through base.Name, the ID and the
            // deleted flag are not copied.
            ITable table = GetTableService();
            table.FormatString = FormatString;
            table.MasterPage = MasterPage;
            table.Publication = Publication;
            table.TableTemplate = TableTemplate;
            table.TableType = TableType;
            table.UseNodeNumber = UseNodeNumber;
            table.AddParentNode = AddParentNode;
            table.IncludeTableNodes = IncludeTableNodes;
            table.DoNotLinkExtraColumns = DoNotLinkExtraColumns;
            table.IgnoreEmptyOutlineNodes = IgnoreEmptyOutlineNodes;
            table.UseShortNodeTitle = UseShortNodeTitle;
            table.TableContentType = TableContentType;
            // Reading MatchRules parses the rules if needed. The cloned rules then go through the
            // copy's setter, which also writes their XML into the copy's model.
            table.MatchRules = (CollectionBase)((TableMatchRules)MatchRules).Clone();
            return table;
        }

        /// <summary>
        /// The tables the user may see.
        /// </summary>
        public CollectionBase GetTableList(IUser user)
        {
            TableCollection tables = new TableCollection();
            DataSet ds = DBTocRepository.GetTableList(user.ID);
            // A null DataSet, or one without tables, gives an empty collection; otherwise only the
            // first table is read.
            if (ds == null || ds.Tables.Count == 0)
                return tables;
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                ITable table = GetTableService();
                table.Data2Object(row);
                tables.Add(table);
            }
            return tables;
        }

        public void InsertDb()
        {
            SetDataModel();
            // The repository's result becomes the key, and a null result converts to 0.
            DataModel.TocKey = Convert.ToInt64(DBTocRepository.AddNew(DataModel));
            Log.Debug("Table " + DataModel.TocKey + " stored.");
        }

        public void UpdateDb()
        {
            SetDataModel();
            DBTocRepository.Update(DataModel);
        }

        public void DeleteDb()
        {
            DBTocRepository.Delete(DataModel.TocKey);
        }

        public IpubToc Data2Object(DataRow row)
        {
            // Every named column must exist except IsDeleted, which reads 0 when it is missing or
            // null. Null flags, type and keys stay null and read as false or 0 through the
            // properties. Null FormatString and MatchRules become empty strings.
            var model = new IpubToc
            {
                TocKey = Convert.ToInt64(row["TocKey"]),
                Type = row["Type"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["Type"]),
                FormatString = row["FormatString"] == DBNull.Value ? string.Empty : row["FormatString"].ToString(),
                TocTemplateKey = row["TocTemplateKey"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["TocTemplateKey"]),
                MasterpageKey = row["MasterPageKey"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["MasterPageKey"]),
                PublicationKey = row["PublicationKey"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["PublicationKey"]),
                UseNodeNumber = row["UseNodeNumber"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["UseNodeNumber"]),
                AddParentNode = row["AddParentNode"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["AddParentNode"]),
                IncludeTableNodes = row["IncludeTableNodes"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["IncludeTableNodes"]),
                DoNotLinkExtraColumns = row["DoNotLinkExtraColumns"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["DoNotLinkExtraColumns"]),
                IgnoreEmptyOutlineNodes = row["IgnoreEmptyOutlineNodes"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["IgnoreEmptyOutlineNodes"]),
                UseShortNodeTitle = row["UseShortNodeTitle"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["UseShortNodeTitle"]),
                Isdeleted = row.Table.Columns.Contains("IsDeleted") && row["IsDeleted"] != DBNull.Value ? Convert.ToInt32(row["IsDeleted"]) : 0,
                Tablecontenttype = row["TableContentType"] == DBNull.Value ? (int?)null : Convert.ToInt32(row["TableContentType"]),
                Matchrules = row["MatchRules"] == DBNull.Value ? string.Empty : row["MatchRules"].ToString()
            };
            // Without this, MatchRules and MatchRulesString would keep returning the rules parsed
            // from the previously loaded row.
            _matchRules = null;
            DataModel = model;
            return model;
        }

        /// <summary>
        /// The keys of the template, master page and publication objects decide what is stored.
        /// </summary>
        private void SetDataModel()
        {
            DataModel.TocTemplateKey = TableTemplate?.ID;
            DataModel.MasterpageKey = MasterPage?.ID;
            // Unlike the template and master page keys, a missing publication leaves the stored
            // PublicationKey unchanged. A table read by Data2Object therefore keeps its
            // publication key when saved without a Publication object.
            if (Publication != null)
                DataModel.PublicationKey = Publication.ID;
            // If the collection was parsed or set, this writes back its serialized form, so edits
            // made through MatchRules are stored.
            DataModel.Matchrules = MatchRulesString;
        }

        #endregion
    }
}

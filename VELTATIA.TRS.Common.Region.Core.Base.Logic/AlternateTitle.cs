/*
 * Alternate titles are loaded, stored and deleted through a repository, and one entity's fields
 * are kept in a single EctdAlternatetitle DataModel. ID, Data2Object and the three Db methods all
 * read or write that same model. GetTitles queries rows by category and gets a fresh title from
 * the injected factory for each row. It fills each title from its row and gathers them in an
 * AlternateTitleCollection. That collection also keeps a lookup from template node id to title.
 * The repository and the service helper are pulled from injected factories the first time they are
 * used.
 */
using System;
using System.Collections;
using System.Data;

using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;

using Unity;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    /// <summary>
    /// Summary description for AlternateTitle.
    /// </summary>
    public class AlternateTitle : NameObject, IAlternateTitle, IWCFObject<EctdAlternatetitle>
    {
        /// <summary>
        /// The key lives only in DataModel, so replacing DataModel through Data2Object also changes
        /// ID.
        /// </summary>
        public override long ID
        {
            get
            {
                return DataModel.AlternateTitleKey;
            }
            set
            {
                DataModel.AlternateTitleKey = value;
            }
        }


        private IServiceHelper _serviceHelper;

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        /// <summary>
        /// Resolved on first read and then cached; stays null while no factory has been injected.
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        /// <summary>
        /// Factory for the new title instances that GetTitles creates, one per row; calling
        /// GetTitles without it injected fails at the first row.
        /// </summary>
        [Dependency]
        public Func<IAlternateTitle> GetAlternateTitle { get; set; }

        private IDBAlternateTitleRepository _dbAlternateTitleRepository;

        [Dependency]
        public Func<IDBAlternateTitleRepository> GetDBAlternateTitleRepository { get; set; }
        /// <summary>
        /// Same lazy pattern: the factory is called once, and every Db method and GetTitles then
        /// use the cached repository.
        /// </summary>
        protected IDBAlternateTitleRepository DBAlternateTitleRepository
        {
            get
            {
                if (_dbAlternateTitleRepository == null  && GetDBAlternateTitleRepository != null)
                {
                    _dbAlternateTitleRepository = GetDBAlternateTitleRepository();
                }
                return _dbAlternateTitleRepository;
            }
        }


        public EctdAlternatetitle DataModel { get; set; } = new EctdAlternatetitle();

        public AlternateTitle()
        {

        }

        /// <summary>
        /// The category enum is passed to the repository by its name via ToString, so renaming an
        /// enum member changes the query.
        /// </summary>
        public ArrayList GetTitles(AltTitleCategory category)
        {
            DataSet dsTitles = DBAlternateTitleRepository.GetAlternateTitltebyCategory(category.ToString());

            // Returns null rather than an empty collection when the first table has no rows, so
            // callers must check for null.
            if (dsTitles.Tables[0].Rows.Count == 0)
                return null;
 
            AlternateTitleCollection titleObjects = new AlternateTitleCollection();
            foreach (DataRow row in dsTitles.Tables[0].Rows)
            {
                IAlternateTitle title = this.GetAlternateTitle();
                // Data2Object replaces that instance's DataModel with the row's values before it
                // is added, so the collection index sees its TemplateNodeId.
                title.Data2Object(row);
                titleObjects.Add(title);
            }

            return titleObjects;        
        }

        public void InsertDb()
        {            
            // The repository's return value is taken as the new key and written back, so ID holds
            // the database key after insert.
            this.DataModel.AlternateTitleKey= Convert.ToInt64(DBAlternateTitleRepository.AddNew(DataModel));
            
        }

        public void DeleteDb()
        {
            DBAlternateTitleRepository.Delete(this.DataModel.AlternateTitleKey);
        }

        public void UpdateDb()
        {
            DBAlternateTitleRepository.Update(DataModel);

        }

        /// <summary>
        /// A DBNull in AlternateTitleKey or IsSystem makes long.Parse or int.Parse throw, because
        /// DBNull prints as an empty string. The text columns come back null when DBNull.
        /// </summary>
        public EctdAlternatetitle Data2Object(DataRow row)
        {            
            EctdAlternatetitle alternatetitle = new EctdAlternatetitle()
            {
                AlternateTitle = row.Field<string>("AlternateTitle"),
                AlternateTitleKey = long.Parse(row["AlternateTitleKey"].ToString()),
                Category = row.Field<string>("Category"),
                IsSystem = int.Parse(row["IsSystem"].ToString()),
                TemplateNodeId = row.Field<string>("TemplateNodeID")
            };
            // The parsed model replaces the current one, so any earlier unsaved field values are
            // discarded.
            DataModel = alternatetitle;
            return alternatetitle;
        }
    }

    /// <summary>
    /// ArrayList that also indexes added titles by TemplateNodeId so a title can be looked up by
    /// template node.
    /// </summary>
    public class AlternateTitleCollection : ArrayList
    {
        /// <summary>
        /// Maps a TemplateNodeId to the first title added with it; only Add(IAlternateTitle) fills
        /// it.
        /// </summary>
        private Hashtable _htTemplates = new Hashtable();

        public void Add(IAlternateTitle value)
        {
            base.Add(value);
            // Only the first title for a given node id is indexed. For example, if A then B both
            // have node "N1", both sit in the list but the lookup returns A. Hashtable rejects
            // null keys, so TemplateNodeId must be set.
            if (!_htTemplates.ContainsKey(value.DataModel.TemplateNodeId))
                _htTemplates.Add(value.DataModel.TemplateNodeId, value);

        }

        /// <summary>
        /// These items go into the list without being added to the template index.
        /// </summary>
        public void AddRange(ArrayList leaves)
        {
            foreach (LeafObject leaf in leaves)
                base.Add(leaf);
        }

        public int IndexOf(IAlternateTitle value)
        {
            return base.IndexOf(value);
        }

        public void Remove(IAlternateTitle value)
        {
            base.Remove(value);
        }

        public bool Contains(IAlternateTitle value)
        {
            return base.Contains(value);
        }

        public IAlternateTitle GetFirst()
        {
            if (Count > 0)
                return this[0] as AlternateTitle;
            else
                return null;
        }

        public IAlternateTitle GetLast()
        {
            if (Count > 0)
                return this[Count - 1] as AlternateTitle;
            else
                return null;
        }

        /// <summary>
        /// Gives the Name of the indexed title for that node. It returns an empty string, not null,
        /// when the node is unknown or its entry is not an AlternateTitle.
        /// </summary>
        public string GetAlternateTitle(string templateNodeID)
        {
            IAlternateTitle alternateTitle = _htTemplates[templateNodeID] as AlternateTitle;
            if (alternateTitle != null)
                return (_htTemplates[templateNodeID] as AlternateTitle).Name;
            else
                return "";
        }

    }

}

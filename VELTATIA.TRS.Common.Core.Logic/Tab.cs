/*
 * Wraps one IpubTab row as a tab setting whose typed properties read and write that model
 * directly. The template and master page are held as objects, and their setters copy the objects'
 * keys into the model. SetDataModel copies those keys once more before every insert or update.
 * Data2Object replaces the model with a row read from a DataSet, and GetTabList turns each row of
 * a user's DataSet into a tab. The repository comes from an injected factory on first use and is
 * kept for the life of the object.
 */
using System;
using System.Collections;
using System.Data;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// The tab settings of a publication: the tab template, the master page, face-out printing and
    /// node numbering; stored in ipub_tab.
    /// </summary>
    public class Tab : NameObject, ITab
    {
        private ITabTemplate _tabTemplate;
        private IMasterPage _masterPage;
        private IDBTabRepository _dbTabRepository;

        public Tab()
        {
            DataModel = new IpubTab();
        }

        #region Dependency

        [Dependency]
        public Func<ITab> GetTabService { get; set; }

        [Dependency]
        public Func<IDBTabRepository> GetDBTabRepository { get; set; }

        /// <summary>
        /// The repository is resolved on first use and then cached. It stays null while
        /// GetDBTabRepository has not been injected, so a later call tries again.
        /// </summary>
        protected IDBTabRepository DBTabRepository
        {
            get
            {
                if (_dbTabRepository == null && GetDBTabRepository != null)
                    _dbTabRepository = GetDBTabRepository();
                return _dbTabRepository;
            }
        }

        #endregion

        #region Properties

        public IpubTab DataModel { get; set; }

        public override long ID
        {
            get { return DataModel.TabKey; }
            set { DataModel.TabKey = value; }
        }

        /// <summary>
        /// The name of the tab template, unless a name was given.
        /// </summary>
        public override string Name
        {
            // With no name given, the tab takes its template's name. With neither a name nor a
            // template, the result is null.
            get { return base.Name ?? TabTemplate?.Name; }
            set { base.Name = value; }
        }

        public bool IsFaceOut
        {
            // The flag is stored as an integer: null and 0 read false, and any other value reads
            // true. Setting it writes 1 or 0.
            get { return DataModel.IsFaceOut.GetValueOrDefault() != 0; }
            set { DataModel.IsFaceOut = value ? 1 : 0; }
        }

        public ITabTemplate TabTemplate
        {
            get { return _tabTemplate; }
            set
            {
                _tabTemplate = value;
                // The key is kept in step with the object so that the model alone can be stored. A
                // null template clears the key.
                DataModel.TabTemplateKey = value?.ID;
            }
        }

        public IMasterPage MasterPage
        {
            get { return _masterPage; }
            set
            {
                _masterPage = value;
                DataModel.MasterPageKey = value?.ID;
            }
        }

        public bool UseNodeNumber
        {
            get { return DataModel.UseNodeNumber.GetValueOrDefault() != 0; }
            set { DataModel.UseNodeNumber = value ? 1 : 0; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The tabs the user may see.
        /// </summary>
        public CollectionBase GetTabList(IUser user)
        {
            ArrayList tabs = new ArrayList();
            // Rows come only from the first table of the DataSet. A null DataSet, or one without
            // tables, gives an empty collection. Each row is loaded into the ITab that
            // GetTabService returns.
            DataSet ds = DBTabRepository.GetDataSet(user.ID);
            if (ds != null && ds.Tables.Count > 0)
            {
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    ITab tab = GetTabService();
                    tab.Data2Object(row);
                    tabs.Add(tab);
                }
            }
            return new TabCollection(tabs);
        }

        public void InsertDb()
        {
            SetDataModel();
            // The repository's result becomes the new key, and Convert.ToInt64 turns a null result
            // into 0.
            DataModel.TabKey = Convert.ToInt64(DBTabRepository.AddNew(DataModel));
        }

        public void UpdateDb()
        {
            SetDataModel();
            DBTabRepository.Update(DataModel);
        }

        public void DeleteDb()
        {
            DBTabRepository.Delete(DataModel.TabKey);
        }

        public IpubTab Data2Object(DataRow row)
        {
            // Every named column must exist except IsDeleted, which reads 0 when it is missing or
            // null. Null flags become 0, while null template and master page keys stay null.
            var model = new IpubTab
            {
                TabKey = Convert.ToInt64(row["TabKey"]),
                TabTemplateKey = row["TabTemplateKey"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["TabTemplateKey"]),
                MasterPageKey = row["MasterPageKey"] == DBNull.Value ? (long?)null : Convert.ToInt64(row["MasterPageKey"]),
                IsFaceOut = row["IsFaceOut"] == DBNull.Value ? 0 : Convert.ToInt64(row["IsFaceOut"]),
                UseNodeNumber = row["UseNodeNumber"] == DBNull.Value ? 0 : Convert.ToInt64(row["UseNodeNumber"]),
                Isdeleted = row.Table.Columns.Contains("IsDeleted") && row["IsDeleted"] != DBNull.Value ? Convert.ToInt32(row["IsDeleted"]) : 0
            };
            // Only the model is replaced; the template and master page objects keep their earlier
            // values.
            DataModel = model;
            return model;
        }

        /// <summary>
        /// The keys of the template and master page objects decide what is stored.
        /// </summary>
        private void SetDataModel()
        {
            DataModel.TabTemplateKey = TabTemplate?.ID;
            DataModel.MasterPageKey = MasterPage?.ID;
        }

        public void Dispose()
        {
        }

        #endregion

        /// <summary>
        /// The tabs of a list.
        /// </summary>
        private class TabCollection : CollectionBase
        {
            public TabCollection(ICollection tabs)
            {
                // Filling InnerList directly bypasses CollectionBase's insert hooks.
                InnerList.AddRange(tabs);
            }
        }
    }
}

namespace VELTATIA.TRS.Common.Core.Logic
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Reflection;
    using Data.Domain;
    using Data.Logic;
    using global::Unity;
    using WCF.DB.Repository.Interface;
    using Interface;
    using Data.Interface.Enums;
    using log4net;
    using WCF.DB.Interface;
    using Data.Interface;

    /// <summary>
    /// <see cref="ICoverPage"/> implementation of the ICoverPage interface.
    /// </summary>
    public class CoverPage : NameObject, ICoverPage
    {
        private readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private IDmsRendition _dmsRendition;
        private IMasterPage _masterPage;
        private IDBCoverPageRepository _dbCoverPageRepository;

        /// <summary>
        /// Initializes a new instance of the <see cref="CoverPage" /> class.
        /// </summary>
        public CoverPage()
        {
            DataModel = new IpubCoverpage();
            // Gives a new instance a non-null page type, so the getter can be read before anything
            // is loaded.
            MasterPageType = MasterPageType.FirstPage;
        }

        /// <summary>
        /// Gets the database id of the cover page, velvovo_pub_coverpage.CoverPageKey.
        /// Is reflected by changes in DataModel.CoverPageKey.
        /// </summary>
        public override long ID
        {
            get { return DataModel.CoverPageKey; }
            set { DataModel.CoverPageKey = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [count as page].
        /// Reflected by velvovo_pub_coverpage.CountAsPage.
        /// </summary>
        /// <value>
        /// <c>true</c> if [count as page]; otherwise, <c>false</c>.
        /// </value>
        public bool CountAsPage
        {
            // A null CountAsPage reads as false and any non-zero value as true; the setter always
            // stores 1 or 0.
            get { return Convert.ToBoolean(DataModel.CountAsPage); }
            set { DataModel.CountAsPage = Convert.ToInt64(value); }
        }

        public IDmsRendition Document
        {
            get { return _dmsRendition; }
            set
            {
                _dmsRendition = value;
                // Assigning null leaves the old key in DataModel; SetDataModel clears it before
                // the next insert or update.
                if (value != null)
                    DataModel.DmsRenditionKey = value.ID;
            }
        }

        public IMasterPage MasterPage
        {
            get { return _masterPage; }
            set
            {
                _masterPage = value;
                // Writes the template key here, but SetDataModel replaces it with MasterPage.ID
                // before every insert or update.
                if (value != null)
                    DataModel.MasterPageKey = value.DataModel.TemplateKey;
            }
        }

        /// <summary>
        /// Gets or sets the master page type, reflected in velvovo_pub_coverpage.MasterPageType.
        /// Warning: Valid values: 1 = <see cref="MasterPageType.FirstPage"/> 2 = <see cref="MasterPageType.MiddlePage"/>, 3 = <see cref="MasterPageType.LastPage"/>.
        /// </summary>
        /// <value>
        /// Valid values: 1 = <see cref="MasterPageType.FirstPage"/> 2 = <see cref="MasterPageType.MiddlePage"/>, 3 = <see cref="MasterPageType.LastPage"/>.
        /// </value>
        public MasterPageType MasterPageType
        {
            // Unwraps a nullable long, so this throws when MasterPageType is null, for example
            // after Data2Object read a DBNull column.
            get { return (MasterPageType)DataModel.MasterPageType; }
            set { DataModel.MasterPageType = Convert.ToInt64(value); }
        }

        public CollectionBase GetCoverPageList()
        {
            // Passes 0 for the deleted flag, so only rows not marked deleted come back, together
            // with their rendition rows in the "velvovo_dmsrendition" table.
            var dsList = DBCoverPageRepository.GetConverPageIncludeDmsRenditionByDeleted(0);

            CoverPageCollection resList = new CoverPageCollection();
            // An empty result gives an empty collection, never null.
            if (dsList.Tables[0].Rows.Count == 0)
                return resList;
            foreach (DataRow row in dsList.Tables[0].Rows)
            {
                try
                {
                    var coverpage = GetCoverPageService();
                    coverpage.Data2Object(row);

                    var cpDmsRenditionKey = Convert.ToString(row["DmsRenditionKey"]);
                    var dmsRendition = GetDmsRenditionService();
                    // Looks up the rendition row by key in the same result set. If no row matches,
                    // or the key is empty so the filter is invalid, this throws, the catch below
                    // logs it and that cover page is left out of the list.
                    DataRow rowDmsRendition = dsList.Tables["velvovo_dmsrendition"].Select("DmsRenditionKey=" + cpDmsRenditionKey)[0];
                    dmsRendition.Data2Object(rowDmsRendition);

                    // Sets the object and, through the setter, DataModel.DmsRenditionKey.
                    // Data2Object only fills keys, so without this a later save would clear the
                    // rendition key.
                    coverpage.Document = dmsRendition;
                    resList.Add(coverpage);
                }
                catch (Exception ex)
                {
                    Log.Error("GetCoverPageList", ex);
                }
            }
            return resList;
        }

        /// <summary>
        /// The clone shares the same Document and MasterPage objects. Its ID of 0 means it is not
        /// yet saved and must go through InsertDb.
        /// </summary>
        public object Clone()
        {
            var coverPage = GetCoverPageService();
            coverPage.MasterPage = MasterPage;
            coverPage.MasterPageType = MasterPageType;
            coverPage.Name = Name;
            coverPage.Document = Document;
            coverPage.CountAsPage = CountAsPage;
            coverPage.ID = 0;
            coverPage.Description = Description;
            return coverPage;
        }

        [Dependency]
        public Func<IDBCoverPageRepository> GetDBCoverPageRepository { get; set; }
        protected IDBCoverPageRepository DBCoverPageRepository
        {
            get
            {
                // Resolved once and cached. If no factory was injected this stays null and every
                // repository call fails.
                if (_dbCoverPageRepository == null && GetDBCoverPageRepository != null)
                {
                    _dbCoverPageRepository = GetDBCoverPageRepository();
                }
                return _dbCoverPageRepository;
            }
        }

        [Dependency]
        public  Func<IDmsRendition> GetDmsRenditionService { get; set; }

        [Dependency]
        public Func<ICoverPage> GetCoverPageService { get; set; }

        public IpubCoverpage DataModel { get; set; }

        public void InsertDb()
        {
            // Copies the keys from Document and MasterPage into DataModel, so those objects, not
            // earlier DataModel values, decide what is stored.
            SetDataModel();
            // The key returned by the repository becomes this object's ID.
            DataModel.CoverPageKey = Convert.ToInt64(DBCoverPageRepository.AddNew(DataModel));
        }

        public void DeleteDb()
        {
            // Deletes by the current key; an unsaved instance still has key 0.
            DBCoverPageRepository.Delete(DataModel.CoverPageKey);
        }

        public void UpdateDb()
        {
            SetDataModel();
            DBCoverPageRepository.Update(DataModel);
        }

        /// <summary>
        /// Replaces DataModel as a whole but leaves Document and MasterPage unchanged. CoverPageKey
        /// has no DBNull check and throws when it is null.
        /// </summary>
        public IpubCoverpage Data2Object(DataRow row)
        {
            var model = new IpubCoverpage
            {
                CoverPageKey = long.Parse(row["CoverPageKey"].ToString()),
                CountAsPage = row["CountAsPage"] == DBNull.Value ? (long?)null : long.Parse(row["CountAsPage"].ToString()),
                MasterPageType = row["MasterPageType"] == DBNull.Value ? (long?)null : long.Parse(row["MasterPageType"].ToString()),
                DmsRenditionKey = row["DmsRenditionKey"] == DBNull.Value ? (long?)null : long.Parse(row["DmsRenditionKey"].ToString()),
                MasterPageKey = row["MasterPageKey"] == DBNull.Value ? (long?)null : long.Parse(row["MasterPageKey"].ToString())
            };
            DataModel = model;
            return model;
        }

        private void SetDataModel()
        {
            DataModel.MasterPageKey = MasterPage == null ? null : MasterPage.ID;
            DataModel.DmsRenditionKey = Document == null ? null : Document.ID;
        }
    }

    /// <summary>
    /// Cover page collection contains instances of cover pages.
    /// </summary>
    public class CoverPageCollection : CollectionBase
    {
        /// <summary>
        /// Gets or sets the <see cref="ICoverPage" /> at the specified index.
        /// </summary>
        /// <value>
        /// The <see cref="ICoverPage" />.
        /// </value>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public ICoverPage this[int index]
        {
            get { return (ICoverPage)List[index]; }
            set { List[index] = value; }
        }

        /// <summary>
        /// Appends the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public int Add(ICoverPage value)
        {
            return List.Add(value);
        }

        /// <summary>
        /// Indexes the of.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public int IndexOf(ICoverPage value)
        {
            return List.IndexOf(value);
        }

        /// <summary>
        /// Gets the first element of a collection.
        /// Returns <code>NULL</code> if the collection is empty.
        /// </summary>
        /// <value>
        /// The first.
        /// </value>
        public ICoverPage GetFirst()
        {
            return Count > 0 ? this[0] : null;
        }

        /// <summary>
        /// Gets the last.
        /// Returns <code>NULL</code> if the collection is empty.
        /// </summary>
        /// <value>
        /// The last.
        /// </value>
        public ICoverPage GetLast()
        {
            return Count > 0 ? this[Count - 1] : null;
        }

        /// <summary>
        /// Inserts the specified value at a specific index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="value">The value.</param>
        public void Insert(int index, ICoverPage value)
        {
            List.Insert(index, value);
        }

        /// <summary>
        /// Removes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public void Remove(ICoverPage value)
        {
            List.Remove(value);
        }

        /// <summary>
        /// Determines whether [contains] [the specified value].
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        ///     <c>true</c> if [contains] [the specified value]; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(ICoverPage value)
        {
            return List.Contains(value);
        }
    }
}

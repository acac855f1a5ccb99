/*
 * Maps a product record onto an IpubExplorer data model and moves it between the database
 * repository and callers. ID, Name and the parent key all live in DataModel, so rows read through
 * Data2Object and writes through InsertDb, UpdateDb or DeleteDb all act on that one object. The
 * list and lookup methods read DataSets from the repository, build each result with the injected
 * product and category factories, and fill it from a row. Each write clears the whole object cache
 * afterwards. The repository, cache and factories come from Unity-injected delegates and are
 * resolved on first use.
 */
using System.Collections;
using System.Data;
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Unity;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class Product : NameObject, IProduct
    {
        /// <summary>
        /// Product delete , update , add
        /// 
        /// For:
        ///     Adding Product, Deleting Product, Updating Product 
        /// </summary>
        private ICategory _category;
        private IDBExplorerRepository _DBExplorerRepository;
        private ObjectCacheManager _objectCacheManager;


        /// <summary>
        /// Constructor
        /// </summary>
        public Product() : base()
        {
            PublicationTypes = new PublicationTypeCollection();
            // Type is set at construction from PubExplorerType, which always yields Product, so a
            // new product's model is typed before any save.
            DataModel = new IpubExplorer() { Type = (long)this.PubExplorerType };
        }

        /// <summary>
        /// Compares product name to other product name 
        /// </summary>
        public int CompareTo(object obj)
        {
            IProduct p = obj as IProduct;
            // A non-product argument, including null, throws instead of sorting somewhere.
            // Products are ordered by Name using string's culture-aware CompareTo.
            if (p == null) throw new ArgumentException("Trying to compare to an object that is not a Product object");
            return Name.CompareTo(p.Name);
        }

        #region IProduct Members

        //INTERFACE IPRODUCT IMPLEMENTATION

        public override long ID
        {
            get { return DataModel.PubExplorerKey; }
            set { DataModel.PubExplorerKey = value; }
        }

        public override string Name
        {
            get { return DataModel.Name; }
            set { DataModel.Name = value; }
        }

        public CollectionBase PublicationTypes { get; set; }

        public ICategory Category
        {
            get { return this._category; }
            set
            {
                this._category = value;
                // A null category is stored, but ParentObjectKey keeps its earlier value, so the
                // model still points at the previous parent.
                if (this._category != null) 
                    this.DataModel.ParentObjectKey = this._category.DataModel.PubExplorerKey;
            }
        }

        public PubExplorerType PubExplorerType
        {
            get { return PubExplorerType.Product; }
        }

        #endregion
        //GETTERS FOR PRODUCT
        public CollectionBase GetProductList(ICategory category)
        {
            DataSet productSet = DBExplorerRepository.GetPubExplorersbyTypeandParentKey(Convert.ToInt64(PubExplorerType.Product), category.ID);
            ProductCollection products = new ProductCollection();

            // A missing or empty result table gives an empty collection rather than null.
            if(productSet.Tables["tbIpubExplorer"] == null || productSet.Tables["tbIpubExplorer"].Rows.Count == 0)
                return products;
            
            foreach (DataRow row in productSet.Tables["tbIpubExplorer"].Rows)
            {
                // Rows are checked against category.ID again, so only children of this category
                // are kept even if the query returns other rows.
                if (Convert.ToInt64(row["ParentObjectKey"]) == category.ID)
                {
                    // Each row gets its own instance from the injected factory, not this object,
                    // so the entries don't share one DataModel.
                    IProduct prod = this.CreateProductService();
                    prod.Data2Object(row);
                    products.Add(prod);
                }
            }
            return products;
        }

        public CollectionBase GetProductList()
        {
            DataSet productSet = DBExplorerRepository.GetPubExplorersbyType(Convert.ToInt64(PubExplorerType.Product));
            ProductCollection products = new ProductCollection();

            if (productSet.Tables["tbIpubExplorer"].Rows.Count == 0)
                return products;

            var rows = productSet.Tables["tbIpubExplorer"].Rows;
            foreach (DataRow row in rows)
            {
                try
                {
                    // Only rows whose Type is 2 are kept. A row whose Type can't be converted
                    // throws inside the try and is skipped, so one bad row doesn't stop the list.
                    if (Convert.ToInt32(row["Type"]) == 2)
                    {
                        IProduct prod = this.CreateProductService();
                        prod.Data2Object(row);
                        products.Add(prod);
                    }
                }
                catch (Exception)
                {
                    continue;
                }
                
            }
            return products;
        }

        public IProduct GetProduct(string prodName, string ctgName)
        {
            DataSet productSet = this.DBExplorerRepository.RetrieveAll();

            if (productSet.Tables["ipub_explorer"].Rows.Count == 0) 
                return null;

            // Single quotes are doubled to fit the DataTable.Select filter syntax, so Kid's
            // becomes Kid''s. A null name searches for an empty name.
            string escapedName = (prodName ?? string.Empty).Replace("'", "''");
            DataRow[] rows1 = productSet.Tables["ipub_explorer"].Select(string.Format(@"{0}='{1}' and {2}={3}", "Name",escapedName,"Type",Convert.ToInt32(PubExplorerType.Product)));
            DataRow[] rows2;
            IProduct prod = null;
            if (rows1.Length != 0)
            {
                // The first matching product row whose parent row exists is returned with that
                // parent as its Category. If no match has a parent row, the result is null.
                foreach (DataRow r in rows1)
                {
                    rows2 = productSet.Tables["ipub_explorer"].Select("PubExplorerKey="+Convert.ToString(r["ParentObjectKey"]));
                    if (rows2.Length != 0)
                    {
                        ICategory cat = this.CreateCategoryService();
                        cat.Data2Object(rows2[0]);
                        prod = this.CreateProductService();
                        prod.Data2Object(r);
                        prod.Category = cat;
                        break;
                    }
                }
                
            }

            return prod;
        }

        [Dependency]
        public Func<IDBExplorerRepository> GetDBExplorerRepository { get; set; }
        protected IDBExplorerRepository DBExplorerRepository
        {
            get
            {
                // The repository is resolved once on first access and then reused. If no factory
                // was injected, this returns null.
                if (_DBExplorerRepository == null && GetDBExplorerRepository != null)
                {
                    _DBExplorerRepository = GetDBExplorerRepository();
                }
                return _DBExplorerRepository;
            }
        }

        [Dependency]
        public Func<IProduct> CreateProductService { get; set; }
        [Dependency]
        public Func<ICategory> CreateCategoryService { get; set; }
        [Dependency]
        public Func<ObjectCacheManager> GetObjectCacheManager { get; set; }
        private ObjectCacheManager ObjectCacheManager
        {
            get
            {
                if (_objectCacheManager == null && GetObjectCacheManager != null)
                    _objectCacheManager = GetObjectCacheManager();
                return _objectCacheManager;
            }
        }

        #region IWCFObject Members

        public IpubExplorer DataModel { get; set; }

        public void InsertDb()
        {
            // The key returned by AddNew is written back so later UpdateDb or DeleteDb calls
            // target the new record.
            DataModel.PubExplorerKey = Convert.ToInt64(DBExplorerRepository.AddNew(DataModel));
            // The whole cache is cleared after the write, so cached reads can't show the state
            // from before the insert.
            ObjectCacheManager.ClearAll();
        }


        public void DeleteDb()
        {
            DBExplorerRepository.Delete(DataModel.PubExplorerKey);

            ObjectCacheManager.ClearAll();
        }

        public void UpdateDb()
        {
            DBExplorerRepository.Update(DataModel);
            ObjectCacheManager.ClearAll();
        }

        public IpubExplorer Data2Object(DataRow row)
        {
            IpubExplorer dataModel = new IpubExplorer
            {
                PubExplorerKey = long.Parse(row["PubExplorerKey"].ToString()),
                Name = row.Field<string>("Name"),
                ParentObjectKey = row["ParentObjectKey"] == System.DBNull.Value ? (long?)null : long.Parse(row["ParentObjectKey"].ToString()),
                Type = row["Type"] == System.DBNull.Value ? (long?)null : long.Parse(row["Type"].ToString())
            };
            // Replacing DataModel makes ID and Name read from the row, while Category stays
            // unchanged. DBNull parent or type values become null.
            DataModel = dataModel;
            return dataModel;
        }
        #endregion
    }
}

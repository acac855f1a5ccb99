/*
 * Represents one explorer record of the publication-type kind, held in an IpubExplorer DataModel
 * whose ParentObjectKey points at its product. The repository, cache manager and the factories for
 * new types, products and categories are injected as Func delegates; the repository and cache
 * manager are resolved on first use and kept. List and lookup methods read explorer rows, create a
 * fresh instance per row and fill it with Data2Object. Every write goes through the repository and
 * then clears the object cache. GetPublicationType rebuilds the type, product and category chain
 * from parent keys in one loaded table.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System;
using System.Collections;
using System.Data;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class PublicationType : NameObject, IPublicationType
    {
        #region Fields
        /// <summary>
        /// Product link; the Product setter mirrors its key into DataModel.ParentObjectKey, but
        /// Data2Object does not touch it.
        /// </summary>
        private IProduct _product;
        private IDBExplorerRepository _dbExplorerRepository;
        private ObjectCacheManager _objectCacheManager;
        #endregion

        #region Constructors

        public PublicationType()
        {            
            // Publications starts empty and is not filled by this class.
            Publications = new PublicationCollection();            
            // Type is taken from PubExplorerType, which always returns PublicationType.
            DataModel = new IpubExplorer
            {
                Type = (long)PubExplorerType                
            };
        }
        #endregion


        #region Properties     
        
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

        public CollectionBase Publications { get; set; }

        /// <summary>
        /// A null product resets ParentObjectKey to 0; otherwise the product's own PubExplorerKey
        /// is copied.
        /// </summary>
        public IProduct Product
        {
            get { return _product; }
            set
            {
                _product = value;
                if (_product != null)
                    DataModel.ParentObjectKey = _product.DataModel.PubExplorerKey;
                else
                    DataModel.ParentObjectKey = 0;
            }
        }

        
        public PubExplorerType PubExplorerType { get { return PubExplorerType.PublicationType; } }
        #endregion

        #region Public Methods

        
        /// <summary>
        /// Lists the types under one product. The repository already filters by type and parent
        /// key, and the loop checks ParentObjectKey again, keeping only rows equal to product.ID. A
        /// missing table or no rows gives an empty collection.
        /// </summary>
        public CollectionBase GetPublicationTypeList(IProduct product)
        {
            DataSet ds = DBExplorerRepository.GetPubExplorersbyTypeandParentKey(Convert.ToInt64(PubExplorerType.PublicationType), product.ID);                       

            PublicationTypeCollection pubTypeList = new PublicationTypeCollection();

            if (ds.Tables["tbIpubExplorer"] == null || ds.Tables["tbIpubExplorer"].Rows.Count == 0)
                return pubTypeList;

            foreach (DataRow dr in ds.Tables["tbIpubExplorer"].Rows)
            {
                if (Convert.ToInt64(dr["ParentObjectKey"]) == product.ID)
                {
                    IPublicationType pubType = CreatePublicationTypeService();
                    pubType.Data2Object(dr);
                    pubTypeList.Add(pubType);
                }
            }

            return pubTypeList;
        }

        /// Gets all publication types
        public CollectionBase GetPublicationTypeList()
        {
            // Lists every publication type; rows whose Type is not the publication-type value are
            // skipped.
            DataSet ds = DBExplorerRepository.GetPubExplorersbyType(Convert.ToInt32(PubExplorerType.PublicationType));

            PublicationTypeCollection pubTypeList = new PublicationTypeCollection();

            if (ds.Tables["tbIpubExplorer"].Rows.Count == 0) return pubTypeList;

            DataRowCollection drc = ds.Tables["tbIpubExplorer"].Rows;
            foreach (DataRow dr in drc)
            {                
                // Any row that throws while converting or mapping is left out without error, so
                // one bad row does not stop the list.
                try
                {                                                                       
                    if (Convert.ToInt32(dr["Type"]) == (int)PubExplorerType.PublicationType)
                     {
                         IPublicationType pubType = CreatePublicationTypeService();
                         pubType.Data2Object(dr);                     
                         pubTypeList.Add(pubType);
                     }
                }
                catch (Exception) { }
            }
                          
            return pubTypeList;
        }

        /// <summary>
        /// get a publication type by calling GetPublicationType in Product class
        /// </summary>
        /// <param name="pubTypeName"></param>
        /// <param name="prodName"></param>
        /// <param name="ctgName"></param>
        /// <returns></returns>
        public IPublicationType GetPublicationType(string pubTypeName, string prodName, string ctgName)
        {
            // This loads the whole explorer table and filters it in memory.
            DataSet ds = DBExplorerRepository.RetrieveAll();
            if (ds.Tables["ipub_explorer"].Rows.Count == 0)
                return null;

            // Apostrophes in the name are doubled for the DataTable filter, e.g. O'Neil becomes
            // 'O''Neil'. A null name formats as an empty literal.
            DataRow[] drs = ds.Tables["ipub_explorer"].Select(string.Format("{0}='{1}' and {2}={3}", "Name", pubTypeName?.Replace("'", "''"), "Type", Convert.ToInt32(PubExplorerType.PublicationType)));
            if (drs.Length != 0)
            {
                DataRow[] drProduct;
                DataRow[] drCategory;

                IProduct product = null;
                IPublicationType pt = null;

                // For each type with that name, the parent row is its product and the product's
                // parent row is its category; the first type whose product has a category wins.
                foreach (DataRow dr in drs)
                {
                    drProduct = ds.Tables["ipub_explorer"].Select("PubExplorerKey=" + Convert.ToString(dr["ParentObjectKey"]));
                    if (drProduct.Length != 0)
                    {
                        foreach (DataRow drproduct in drProduct)
                        {                         
                            drCategory = ds.Tables["ipub_explorer"].Select("PubExplorerKey=" + Convert.ToString(drproduct["ParentObjectKey"]));
                            if (drCategory.Length != 0)
                            {
                                ICategory category = GetCategoryService();
                                // Only the first category row is used, and the objects are built
                                // only once the full chain is found.
                                category.Data2Object(drCategory[0]);
                                product = GetProductService();
                                product.Data2Object(drproduct);
                                product.Category = category;
                                pt = CreatePublicationTypeService();
                                pt.Data2Object(dr);
                                pt.Product = product;
                                break;
                            }
                        }
                        // product is only assigned once a full chain is found, so a non-null value
                        // means a match and ends the search.
                        if (product != null)
                        {
                            break;
                        }
                    }
                }

                // Null when no same-named type has a product with a category.
                return pt;
            }

            return null;
        }

        #endregion Public Methods


        #region IOC

        /// <summary>
        /// Resolved on first read and kept; null while no factory is set.
        /// </summary>
        [Dependency]
        public Func<IDBExplorerRepository> GetDBExplorerRepository { get; set; }
        protected IDBExplorerRepository DBExplorerRepository
        {
            get
            {
                if (_dbExplorerRepository == null && null != GetDBExplorerRepository)
                {
                    _dbExplorerRepository = GetDBExplorerRepository();
                }
                return _dbExplorerRepository;
            }
        }

        [Dependency]
        public Func<ObjectCacheManager> GetObjectCacheManager { get; set; }
        /// <summary>
        /// Resolved lazily like the repository and null when no factory is set; the write methods
        /// call ClearAll on it.
        /// </summary>
        ObjectCacheManager ObjectCacheManager =>
            _objectCacheManager ?? (GetObjectCacheManager != null ? _objectCacheManager = GetObjectCacheManager() : null);

        /// <summary>
        /// Factories for the fresh objects that the list and lookup methods fill.
        /// </summary>
        [Dependency]
        public Func<IPublicationType> CreatePublicationTypeService { get; set; }

        [Dependency]
        public Func<ICategory> GetCategoryService { get; set; }

        [Dependency]
        public Func<IProduct> GetProductService { get; set; }
        #endregion IOC

        #region IDBAccess

        public IpubExplorer DataModel { get; set; }
       
        /// <summary>
        /// Stores the key returned by the repository, then clears the cache; if the repository call
        /// throws, the cache is not cleared.
        /// </summary>
        public void InsertDb()
        {
            DataModel.PubExplorerKey = Convert.ToInt64(DBExplorerRepository.AddNew(DataModel));
            ObjectCacheManager.ClearAll();
        }
        
        public void DeleteDb()
        {
            DBExplorerRepository.Delete(DataModel.PubExplorerKey);            
            ObjectCacheManager.ClearAll();
        }

        
        /// <summary>
        /// Writes the whole DataModel, then clears the cache as InsertDb and DeleteDb do.
        /// </summary>
        public void UpdateDb()
        {
            DBExplorerRepository.Update(DataModel);
            ObjectCacheManager.ClearAll();
        }


        /// <summary>
        /// PubExplorerKey is parsed from text, so a DBNull key throws FormatException. Name is null
        /// for DBNull, and ParentObjectKey and Type become null. DataModel is replaced but Product
        /// is not, so Product may no longer match ParentObjectKey.
        /// </summary>
        public IpubExplorer Data2Object(DataRow row)
        {
            IpubExplorer dataModel = new IpubExplorer
            {
                PubExplorerKey = long.Parse(row["PubExplorerKey"].ToString()),
                Name = row.Field<string>("Name"),

                ParentObjectKey = row["ParentObjectKey"] != DBNull.Value ? long.Parse(row["ParentObjectKey"].ToString()) : (long?)null,

                Type = row["Type"] != DBNull.Value ? long.Parse(row["Type"].ToString()) : (long?)null
            };

            DataModel = dataModel;
            return dataModel;
        }



        #endregion

        #region IComparable Members

        /// <summary>
        /// Orders by Name using string.CompareTo, which is culture-sensitive. Anything that is not
        /// an IPublicationType, including null, throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            IPublicationType valuePublication = obj as IPublicationType;
            if (valuePublication == null)
                throw new ArgumentException("Trying to compare to an object that is not a PublicationType object");
            return Name.CompareTo(valuePublication.Name);
        }
        #endregion
    }
}

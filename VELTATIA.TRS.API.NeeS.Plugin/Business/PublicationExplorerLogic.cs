/*
 * Serves the category, product and publication type hierarchy, with methods to list, fetch, add,
 * rename and delete each level and to check whether any publication uses a given type. Lookups go
 * top-down: a type is found by first resolving its product, and a product by first resolving its
 * category. Each level reloads its full list and matches on ID. Adds insert the new object and
 * then name its node through the injected explorer service, renames call only that naming step,
 * and deletes call DeleteDb. Each of these writes then queues an audit entry for the current user.
 * Most methods log and rethrow exceptions; the two list methods for products and types have no
 * handler.
 */
using log4net;
using System;
using System.Data;
using System.Linq;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using System.Threading.Tasks;
using Unity;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Configuration.Interface;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using VELTATIA.TRS.Pub.Main.Interface;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    public class PublicationExplorerLogic : BaseNeeSLogic
    {
        #region Declare

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private IPublicationExplorerLogic _publicationExplorerService;

        /// <summary>
        /// Category 
        /// </summary>
        [Dependency]
        public Func<ICategory> CreateCategory { get; set; }

        /// <summary>
        /// Product 
        /// </summary>
        [Dependency]
        public Func<IProduct> CreateProduct { get; set; }

        /// <summary>
        /// Publication type 
        /// </summary>
        [Dependency]
        public Func<IPublicationType> CreatePublicationType { get; set; }

        /// <summary>
        /// Supplies the explorer service used for new domain objects, node naming and the full
        /// publication list.
        /// </summary>
        [Dependency]
        public Func<IPublicationExplorerLogic> GetPublicationExplorerService { get; set; }

        /// <summary>
        /// Creates the service from the factory on first read and caches it. While no factory is
        /// set the property returns null, and a write that uses it then fails with a null
        /// reference.
        /// </summary>
        protected IPublicationExplorerLogic PublicationExplorerService
        {
            get
            {
                if (_publicationExplorerService == null && GetPublicationExplorerService != null)
                {
                    _publicationExplorerService = GetPublicationExplorerService();
                }
                return _publicationExplorerService;
            }
        }
        #endregion

        #region Public Function

        /// <summary>
        /// This method used to retrieve all categories
        /// </summary>
        /// <returns>List<CategoryModel></returns>
        public async Task<List<CategoryModel>> GetCategories()
        {
            try
            {
                var result = new List<CategoryModel>();
                // The category list is requested for the logged-in user. If the result is not a
                // CategoryCollection, the cast yields null and the method returns an empty list.
                var catCollection = this.CreateCategory().GetCategoryList(ServiceHelper.LoginService.User) as CategoryCollection;

                if (catCollection != null)
                {
                    foreach (ICategory cat in catCollection)
                    {
                        var model = new CategoryModel(cat);
                        result.Add(model);
                    }
                }
                // Sorts by the model's Name. The methods only await completed tasks, so all of
                // their work runs synchronously before the returned task completes.
                return await Task.FromResult(result.OrderBy(a => a.Name).ToList());
            }
            catch (Exception ex)
            {
                Log.Error("GetCategories throw error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// This method used to retrieve a single categories
        /// </summary>
        /// <returns>CategoryModle</returns>
        public async Task<CategoryModel> GetCategory(long categoryID)
        {
            try
            {
                // Any exception from the lookup is logged twice: once in GetCategoryObject and
                // again here.
                var cat = await this.GetCategoryObject(categoryID);
                return await Task.FromResult(new CategoryModel(cat));
            }
            catch (Exception ex)
            {
                Log.Error("GetCategory throw error: ", ex);
                throw;
            }
        }
        /// <summary>
        /// This method used to retrieve a single categories
        /// </summary>
        /// <returns>ICategory</returns>
        public async Task<ICategory> GetCategoryObject(long categoryID)
        {
            try
            {
                // Reloads the whole category list on every call and keeps the first ID match. For
                // example, with IDs 3, 5, 5 and categoryID 5, the first 5 is returned. No match
                // yields null. A list that is not a CategoryCollection makes OfType throw
                // ArgumentNullException, which is logged and rethrown.
                var cat = (this.CreateCategory().GetCategoryList(ServiceHelper.LoginService.User) as CategoryCollection).OfType<ICategory>().Where(x => x.ID.Equals(categoryID)).FirstOrDefault();
                return await Task.FromResult(cat);
            }
            catch (Exception ex)
            {
                Log.Error("GetCategoryObject throw error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// This method used to add a category
        /// </summary>
        /// <returns>bool</returns>
        public bool AddCategory(CategoryModel category)
        {
            try
            {
                // The new category object comes from the explorer service rather than from the
                // CreateCategory factory.
                ICategory newCategory = PublicationExplorerService.GetCategoryService();
                newCategory.Name = category.Name;
                newCategory.InsertDb();

                // UpdateNode runs after InsertDb, so it receives the object once it has been
                // written.
                PublicationExplorerService.UpdateNode(newCategory, category.Name);
                // The audit task is not awaited, so the method returns true without waiting for
                // the entry to be written.
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(
                    ServiceHelper.LoginService.User.ID,
                    7,
                    "AuditTrail.Category.Added.2",
                    category.Name, ServiceHelper.LoginService.User.Name));

                return true;
            }
            catch (Exception ex)
            {
                Log.Error("AddCategory throw error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// This method used to update a category
        /// </summary>
        /// <returns>bool</returns>
        public async Task<bool> UpdateCategory(CategoryModel category)
        {
            try
            {
                // An unknown ID gives a null category, so reading its Name on the next line
                // throws; the exception is logged and rethrown.
                var tempCategory = await this.GetCategoryObject(category.ID);
                // The old name is captured before UpdateNode so that the audit entry records the
                // previous name alongside the new one.
                var oldName = tempCategory.Name;
                // Only the name is compared and applied. If the names are equal, nothing is
                // written and no audit entry is made, but the method still returns true.
                if (tempCategory.Name != category.Name)
                {
                    PublicationExplorerService.UpdateNode(tempCategory, category.Name);
                    ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(
                        ServiceHelper.LoginService.User.ID,
                        7,
                        "AuditTrail.Category.Renamed.3",
                        oldName,
                        category.Name,
                        ServiceHelper.LoginService.User.Name));
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error("UpdateCategory throw error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// This method used to delete a category
        /// </summary>
        /// <returns>bool</returns>
        public async Task<bool> DeleteCategory(CategoryModel category)
        {
            try
            {
                // An unknown ID leaves this null, so DeleteDb throws before anything is deleted.
                var tempCategory = await this.GetCategoryObject(category.ID);

                tempCategory.DeleteDb();

                // The audit entry uses the name read from the object after DeleteDb has run.
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(
                        ServiceHelper.LoginService.User.ID,
                        7,
                        "AuditTrail.Category.Removed.2",
                        tempCategory.Name,
                        ServiceHelper.LoginService.User.Name
                        ));
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("DeleteCategory throw error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// This method used to retrieve all products of a category
        /// </summary>
        /// <returns>List<ProductModel></returns>
        public async Task<List<ProductModel>> GetProductList(long categoryID)
        {
            // This method has no try block, so its errors reach the caller without being logged
            // here.
            var productList = new List<ProductModel>();
            var category = await this.GetCategoryObject(categoryID);
            // An unknown category returns null, not an empty list, so callers must check for null.
            if (category != null)
            {
                // The product list is loaded for the resolved category. If it is not a
                // ProductCollection, the foreach over null throws NullReferenceException.
                foreach (IProduct tempProduct in this.CreateProduct().GetProductList(category) as ProductCollection)
                {
                    // Each product is linked to the resolved category before it is wrapped in a
                    // model.
                    tempProduct.Category = category;
                    var model = new ProductModel(tempProduct);
                    productList.Add(model);
                }
                return await Task.FromResult(productList.OrderBy(a => a.Name).ToList());
            }
            return null;
        }

        /// <summary>
        /// This method used to retrieve a single Product
        /// </summary>
        /// <returns>ProductModle</returns>
        public async Task<ProductModel> GetProduct(long categoryID, long productID)
        {
            try
            {
                var product = await GetProductObject(categoryID, productID);
                return await Task.FromResult(new ProductModel(product));
            }
            catch (Exception ex)
            {
                Log.Error("GetProduct throw error: ", ex);
                throw;
            }
        }

        public async Task<IProduct> GetProductObject(long categoryID, long productID)
        {
            try
            {
                var category = await this.GetCategoryObject(categoryID);
                // Keeps the first product whose ID matches. The category passed in may be null
                // when categoryID is unknown.
                var product = (this.CreateProduct().GetProductList(category) as ProductCollection).OfType<IProduct>()
                    .Where(x => x.ID.Equals(productID)).FirstOrDefault();
                // With no match, product is null and this line throws. The exception is logged and
                // rethrown, so the method never returns null.
                product.Category = category;
                return await Task.FromResult(product);
            }
            catch (Exception ex)
            {
                Log.Error("GetProductObject throw error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// This method used to add a product
        /// </summary>
        /// <returns>bool</returns>
        public async Task<bool> AddProduct(ProductModel product)
        {
            try
            {
                // The model must carry its Category, because the category ID is read from it; a
                // missing Category throws here.
                var tempCategory = await this.GetCategoryObject(product.Category.ID);

                // The new product object comes from the explorer service, gets the resolved
                // category attached, and is inserted before its node is named.
                IProduct newProduct = PublicationExplorerService.GetProductService();
                newProduct.Name = product.Name;
                newProduct.Category = tempCategory;
                newProduct.InsertDb();

                PublicationExplorerService.UpdateNode(newProduct, product.Name);
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(
                    ServiceHelper.LoginService.User.ID,
                    7,
                    "AuditTrail.Product.Added.2",
                    product.Name,
                    ServiceHelper.LoginService.User.Name
                    ));
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("AddProduct throw error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// This method used to update a product
        /// </summary>
        /// <returns>bool</returns>
        public async Task<bool> UpdateProduct(ProductModel product)
        {
            try
            {
                // Both the product's own ID and its category's ID come from the model, and an
                // unknown product throws inside GetProductObject.
                var tempProduct = await this.GetProductObject(product.Category.ID, product.ID);
                var oldName = tempProduct.Name;
                // As with categories, only a changed name triggers the node rename and the audit
                // entry; otherwise nothing happens and true is returned.
                if (tempProduct.Name != product.Name)
                {
                    PublicationExplorerService.UpdateNode(tempProduct, product.Name);
                    ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(
                        ServiceHelper.LoginService.User.ID,
                        7,
                        "AuditTrail.Product.Renamed.3",
                        oldName,
                        product.Name,
                        ServiceHelper.LoginService.User.Name));
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error("UpdateProduct throw error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// This method used to delete a product
        /// </summary>
        /// <returns>bool</returns>
        public async Task<bool> DeleteProduct(ProductModel product)
        {
            try
            {
                // The lookup throws if the product is not found, so DeleteDb only runs on an
                // existing product.
                var tempProduct = await this.GetProductObject(product.Category.ID, product.ID);

                tempProduct.DeleteDb();
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(
                        ServiceHelper.LoginService.User.ID,
                        7,
                        "AuditTrail.Product.Removed.2",
                        tempProduct.Name,
                        ServiceHelper.LoginService.User.Name
                        ));
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("DeleteProduct throw error: ", ex);
                throw;
            }
        }

        #region Publication Type

        /// <summary>
        /// The int IDs widen to long for GetProductObject. There is no try block, and an unknown
        /// product makes GetProductObject throw.
        /// </summary>
        public async Task<List<PublicationTypeModel>> GetPublicationTypes(int categoryID, int productID)
        {
            var publicationType = new List<PublicationTypeModel>();
            var product = await GetProductObject(categoryID, productID);

            // A result that is not a PublicationTypeCollection gives an empty list here, whereas
            // GetProductList returns null for an unknown category.
            var ptCollection = this.CreatePublicationType().GetPublicationTypeList(product) as PublicationTypeCollection;
            if (ptCollection != null)
            {
                foreach (IPublicationType pt in ptCollection)
                {
                    // Each type is linked to its resolved product, which already carries its
                    // category, before it is wrapped.
                    pt.Product = product;
                    var model = new PublicationTypeModel(pt);
                    publicationType.Add(model);
                }
            }
            return await Task.FromResult(publicationType.OrderBy(a => a.Name).ToList());
        }



        /// <summary>
        /// This method used to retrieve a single publication type
        /// </summary>
        /// <returns>PublicationType</returns>
        public async Task<PublicationTypeModel> GetPublicationType(long categoryID, long productID, long publicationTypeID)
        {
            try
            {
                var pt = await GetPublicationTypeObject(categoryID, productID, publicationTypeID);

                return await Task.FromResult(new PublicationTypeModel(pt));
            }
            catch (Exception ex)
            {
                Log.Error("GetPublicationType throw error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// This method used to retrieve a single publication type
        /// </summary>
        /// <returns>PublicationType</returns>
        public async Task<IPublicationType> GetPublicationTypeObject(long categoryID, long productID, long publicationTypeID)
        {
            try
            {
                // Resolving a type loads three lists in turn. For example, (2, 10, 40) loads the
                // categories and finds 2, then loads the products of 2 and finds 10, then loads
                // the types of 10 and finds 40.
                var product = await GetProductObject(categoryID, productID);
                var ptCollection = this.CreatePublicationType().GetPublicationTypeList(product) as PublicationTypeCollection;
                // A null collection makes OfType throw. With no matching ID, pt is null and the
                // next line throws, so this method never returns null either.
                var pt = ptCollection.OfType<IPublicationType>().Where(x => x.ID.Equals(publicationTypeID)).FirstOrDefault();
                pt.Product = product;
                return await Task.FromResult(pt);
            }
            catch (Exception ex)
            {
                Log.Error("GetPublicationTypeObject throw error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// This method used to add a publication type
        /// </summary>
        /// <returns>bool</returns>
        public async Task<bool> AddPublicationType(PublicationTypeModel publicationType)
        {
            try
            {
                // The category ID is taken from the model's Product.Object, so the model must
                // carry the product's domain object with its category set.
                var categoryID = publicationType.Product.Object.Category.ID;
                var tempProduct = await GetProductObject(categoryID, publicationType.Product.ID);
                // The new type comes from the explorer service and is tied to the resolved product
                // before InsertDb and the node naming.
                IPublicationType newPublicationType = PublicationExplorerService.GetPublicationTypeService();
                newPublicationType.Name = publicationType.Name;
                newPublicationType.Product = tempProduct;
                newPublicationType.InsertDb();

                PublicationExplorerService.UpdateNode(newPublicationType, publicationType.Name);
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(
                            ServiceHelper.LoginService.User.ID,
                            7,
                            "AuditTrail.PublicationType.Added.2",
                            publicationType.Name,
                            ServiceHelper.LoginService.User.Name
                            ));
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("AddPublicationType throw error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// This method used to update a publication type
        /// </summary>
        /// <returns>bool</returns>
        public async Task<bool> UpdatePublicationType(PublicationTypeModel publicationType)
        {
            try
            {
                var categoryID = publicationType.Product.Object.Category.ID;
                // Needs the category, product and type IDs all to match existing records, or the
                // lookup throws.
                var tempPublicationType = await GetPublicationTypeObject(categoryID, publicationType.Product.ID, publicationType.ID);
                var oldName = tempPublicationType.Name;
                // Only a changed name leads to UpdateNode and an audit entry.
                if (tempPublicationType.Name != publicationType.Name)
                {
                    PublicationExplorerService.UpdateNode(tempPublicationType, publicationType.Name);
                    ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(
                        ServiceHelper.LoginService.User.ID,
                        7,
                        "AuditTrail.PublicationType.Renamed.3",
                        oldName,
                        publicationType.Name,
                        ServiceHelper.LoginService.User.Name));
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error("UpdatePublicationType throw error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// This method used to delete a PublicationType
        /// </summary>
        /// <returns>bool</returns>
        public async Task<bool> DeletePublicationType(PublicationTypeModel publicationType)
        {
            try
            {
                var categoryID = publicationType.Product.Object.Category.ID;
                // Resolves the stored type through its category and product before deleting it.
                var tempPublicationType = await GetPublicationTypeObject(categoryID, publicationType.Product.ID, publicationType.ID);

                tempPublicationType.DeleteDb();
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(
                                        ServiceHelper.LoginService.User.ID,
                                        7,
                                        "AuditTrail.PublicationType.Removed.2",
                                        tempPublicationType.Name,
                                        ServiceHelper.LoginService.User.Name
                                        ));
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("DeletePublicationType throw error: ", ex);
                throw;
            }
        }

        /// <summary>
        /// This method used to check whether the publication type is used for any publication
        /// </summary>
        /// <returns>bool</returns>
        public async Task<bool> CheckDeletePublicationType(long publicationTypeID)
        {
            try
            {
                // Every publication is read, whatever the user's rights on it; the category,
                // product and type out lists are discarded.
                var publicationCollection = this.PublicationExplorerService.GetPublicationService().GetPublications(
                                            includeDeleted: false,
                                            ctgs: out CollectionBase unused,
                                            products: out CollectionBase unused1,
                                            pubTypes: out CollectionBase unused2,
                                            ignorePrivilege: true
                                            ) as PublicationCollection;
                // Returns true when any non-deleted publication references the type. Publications
                // with no type are skipped. For example, publications typed 4, null and 9 with
                // publicationTypeID 9 give true, meaning the type is in use. If the result is not
                // a PublicationCollection, OfType throws.
                return await Task.FromResult(publicationCollection.OfType<IPublication>().Any(x => x.PublicationType != null && x.PublicationType.ID.Equals(publicationTypeID)));
            }
            catch (Exception ex)
            {
                Log.Error("DeletePublicationType throw error: ", ex);
                throw;
            }
        }
        #endregion

        #endregion
    }
}

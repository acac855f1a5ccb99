/*
 * Handles the current user's favorites, which are titled links tied to a product, and lists
 * products. Repository objects (IProducts, IFavorite) are mapped into ProductsModel and
 * FavoriteModel. Changes are written back through InsertDb, UpdateDb or DeleteDb, and each add,
 * delete or detected change is followed by an audit entry. The current user is read from
 * ServiceHelper's LoginService, and GetFavoritesListByProduct overwrites that user with
 * LoggedinUser before querying. The work is synchronous and wrapped in completed tasks. Most
 * methods log failures and rethrow them.
 */
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class Favorites : BaseLogic
    {
        /// <summary>
        /// Logger named after the declaring type, shared by all instances.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Unity Production instance
        /// </summary>
        [Dependency]
        public Lazy<IProducts> ProductsService { get; set; }

        /// <summary>
        /// Unity Favorite Favorites Service instance
        /// </summary>
        [Dependency]
        public Func<IFavorite> FavoritesService { get; set; }

        /// <summary>
        /// Supplies the logged-in user that scopes favorite queries and the audit trail service
        /// used after each change.
        /// </summary>
        [Dependency]
        public Lazy<IServiceHelper> ServiceHelper { get; set; }

        /// <summary>
        /// Only drops the references; the services themselves are not disposed here.
        /// </summary>
        public override void Dispose()
        {
            ProductsService = null;
            FavoritesService = null;
            ServiceHelper = null;
        }

        /// <summary>
        /// This method get list of all Products from the database.
        /// </summary>
        /// <returns>All Products</returns>
        public Task<IEnumerable<ProductsModel>> GetProductsList()
        {
            IEnumerable<ProductsModel> retAll = Enumerable.Empty<ProductsModel>();
            try
            {
                using (IProducts serviceProduct = ProductsService.Value)
                {
                    System.Collections.CollectionBase products = serviceProduct.GetProductsList();
                    var allModel = new List<ProductsModel>();
                    // The untyped collection's elements are cast to IProducts one by one, so an
                    // element of any other type throws here and is logged and rethrown.
                    foreach (IProducts product in products)
                    {
                        ProductsModel model = new ProductsModel
                        {
                            ProductKey = product.ID,
                            ProductName = product.ProductName
                        };
                        allModel.Add(model);
                    }
                    retAll = allModel;
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetProductsList throws exception", ex);
                throw;
            }
            return Task.FromResult(retAll);
        }

        /// <summary>
        /// This method get list of all favorites from the database.
        /// </summary>
        /// <returns>All favorites </returns>
        public Task<IEnumerable<FavoriteModel>> GetFavoritesList()
        {
            IEnumerable<FavoriteModel> retAll = Enumerable.Empty<FavoriteModel>();
            try
            {
                // The factory is invoked twice: once for the object the using block disposes, and
                // again for the object that runs the query.
                using (FavoritesService())
                {
                    System.Collections.CollectionBase coll = FavoritesService().GetFavorites(ServiceHelper.Value.LoginService.User, false);
                    var allModel = new List<FavoriteModel>();
                    foreach (IFavorite fav in coll)
                    {
                        // fav.User and fav.Product are dereferenced, so a favorite missing either
                        // one throws and is logged and rethrown.
                        FavoriteModel model = new FavoriteModel
                        {
                            FavoriteKey = fav.ID,
                            Title = fav.Title,
                            Link = fav.Link,
                            UserName = fav.User.Name,
                            AccessType = fav.AccessType,
                            ProductKey = fav.Product.ID,
                            ProductName = fav.Product.ProductName,
                        };
                        allModel.Add(model);
                    }
                    retAll = allModel;
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetFavoritesList throws exception", ex);
                throw;
            }

            return Task.FromResult(retAll);

        }

        /// <summary>
        /// This Method is used to Save a New Favorite in the Database
        /// </summary>
        /// <param name="newFavorite">contains New Favorite to be Saved in the database</param>
        /// <returns></returns>
        public Task<bool> SaveFavorite(FavoriteModel newFavorite)
        {
            try
            {
                // A new favorite object from the factory is filled from the model. The product is
                // looked up by key and the owner is the current login user.
                IFavorite newFav = FavoritesService();
                IProducts attachedProducts = ProductsService.Value.GetProductById(newFavorite.ProductKey);
                newFav.AccessType = newFavorite.AccessType;
                newFav.User = ServiceHelper.Value.LoginService.User;
                newFav.Title = newFavorite.Title;
                newFav.Link = newFavorite.Link;
                newFav.Product = attachedProducts;
                // After the insert, an audit entry of type 7 is queued with four values: title,
                // user name, product name and access type. The trailing ".4" in its key matches
                // the count FormatMessage reads from a key. AuditAsync is not awaited, so true is
                // returned without waiting for the audit write.
                newFav.InsertDb();

                // Add Audit Trail
                ServiceHelper.Value.AuditTrailService.AuditAsync(new TrsHistory(ServiceHelper.Value.LoginService.User.ID, 7,
                   "AuditTrail.Favorites.Added.4", newFav.Title, ServiceHelper.Value.LoginService.User.Name, newFav.Product.Name, newFav.AccessType.ToString()));

                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("SaveFavorite threw exception: ", ex);
                throw;
            }

        }

        /// <summary>
        /// This Method is used to DElete existing Favorites
        /// </summary>
        /// <param name="favoriteKey">Used to fetch the Correct favorite to be deleted </param>
        /// <returns></returns>
        public Task<bool> DeleteFavorite(long favoriteKey)
        {
            try
            {
                // Only the current user's favorites are searched, so a key that is absent or
                // belongs to someone else yields null. In that case nothing is deleted and true is
                // still returned.
                IFavorite deleteFav = FavoritesService().GetFavorites(ServiceHelper.Value.LoginService.User, false).Cast<IFavorite>().FirstOrDefault(x => x.ID == favoriteKey);
                if (deleteFav != null)
                {
                    // The audit entry reads the title, product and access type from the object
                    // after DeleteDb, so those in-memory values must stay readable after deletion.
                    deleteFav.DeleteDb();
                    // Add Audit Trail
                    ServiceHelper.Value.AuditTrailService.AuditAsync(new TrsHistory(ServiceHelper.Value.LoginService.User.ID, 7,
                       "AuditTrail.Favorites.Deleted.4", deleteFav.Title, ServiceHelper.Value.LoginService.User.Name, deleteFav.Product.Name, deleteFav.AccessType.ToString()));
                }
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("DeleteFavorite threw exception: ", ex);
                throw;
            }
        }

        /// <summary>
        /// This Method is Used to Update existing Favorites in the Database
        /// </summary>
        /// <param name="modifiedModel">to be saved in the Database</param>
        /// <param name="favoriteKey">Used to fetch the Correct favorite to be Updated </param>
        /// <returns></returns>
        public Task<bool> UpdateFavorite(FavoriteModel modifiedModel, long favoriteKey)
        {
            try
            {
                // The product is fetched before the null check, so a bad ProductKey throws even
                // when the favorite does not exist.
                IFavorite favEdit = FavoritesService().GetFavorites(ServiceHelper.Value.LoginService.User, false).Cast<IFavorite>().FirstOrDefault(x => x.ID == favoriteKey);
                IProducts attachedProducts = ProductsService.Value.GetProductById(modifiedModel.ProductKey);
                if (favEdit != null)
                {
                    // The old title, link, access type and product are captured before
                    // overwriting, so they can be compared with the new values once UpdateDb has
                    // run.
                    string title = favEdit.Title;
                    string link = favEdit.Link;
                    FavoritesAccessType accessType = favEdit.AccessType;
                    IProducts product = favEdit.Product;
                    favEdit.AccessType = modifiedModel.AccessType;
                    favEdit.Title = modifiedModel.Title;
                    favEdit.Link = modifiedModel.Link;
                    favEdit.Product = attachedProducts;
                    // After saving, two independent audits may fire. A link change logs
                    // "Modified.3" with the new link, the old link and the new link again. A
                    // change to the title, access type or product logs "Modified.6" with the old
                    // and new title, user name, old and new product name, and access type.
                    favEdit.UpdateDb();

                    // Add Audit Trail
                    if (!StringHelper.Equals(favEdit.Link, link, true, true, true))
                        ServiceHelper.Value.AuditTrailService.AuditAsync(new TrsHistory(ServiceHelper.Value.LoginService.User.ID, 7,
                           "AuditTrail.Favorites.Modified.3", modifiedModel.Link, link, favEdit.Link));
                    // The product is compared by reference, because != on an interface type is
                    // reference equality. Unless GetProductById returns the very same instance,
                    // choosing the same product still counts as a change and produces the
                    // six-value entry.
                    if (!StringHelper.Equals(favEdit.Title, title, true, true, true) || favEdit.AccessType != accessType || favEdit.Product != product)
                        ServiceHelper.Value.AuditTrailService.AuditAsync(new TrsHistory(ServiceHelper.Value.LoginService.User.ID,
                            7,
                            "AuditTrail.Favorites.Modified.6",
                            title, favEdit.Title, ServiceHelper.Value.LoginService.User.Name, product.ProductName, favEdit.Product.ProductName, favEdit.AccessType.ToString()
                        ));
                }
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("UpdateFavorite threw exception: ", ex);
                throw;
            }
        }

        /// <summary>
        /// This function gets favorites based on product key
        /// </summary>
        /// <returns>List of favorites</returns>
        public async Task<List<FavoriteModel>> GetFavoritesListByProduct()
        {
            // Overwrites the shared login user with LoggedinUser, so later calls on this
            // ServiceHelper see the same user.
            ServiceHelper.Value.LoginService.User = LoggedinUser;
            // Unlike the other methods, this one has no try/catch, so failures propagate without
            // being logged. The query passes true where GetFavoritesList passes false.
            System.Collections.CollectionBase coll = FavoritesService().GetFavorites(ServiceHelper.Value.LoginService.User, true);
            var allModel = new List<FavoriteModel>();
            FavoriteModel model = null;
            foreach (IFavorite fav in coll)
            {
                // ProductName is not set in this mapping, so callers get only ProductKey for the
                // product.
                model = new FavoriteModel
                {
                    FavoriteKey = fav.ID,
                    Title = fav.Title,
                    Link = fav.Link,
                    UserName = fav.User.Name,
                    AccessType = fav.AccessType,
                    ProductKey = fav.Product.ID,
                };
                if (model != null)
                {
                    allModel.Add(model);
                }
            }
            // Awaiting an already completed task finishes at once; the method still runs
            // synchronously.
            return await Task.FromResult(allModel);
        }
    }
}

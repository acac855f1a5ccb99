using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    /// <summary>
    /// [ApiController] makes route and body binding errors return 400 automatically, so these
    /// actions do not check ModelState themselves.
    /// </summary>
    [Route("api/ectd/[controller]")]
    [ApiController]
    public class FavoritesController : EctdBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Func<Favorites> _favoritesFunc;

        public FavoritesController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            // Favorites is resolved only when an action runs, inside that action's try block, so a
            // failure to resolve it is logged and reported like any other error.
            this._favoritesFunc = () =>
            {
                return PluginPackage.PluginContainer.Resolve<Favorites>();
            };
        }


        #region HTTP GET
        /// <summary>
        /// Get products records for a given user
        /// </summary>
        /// <returns>IActionResult: ProductsModelList</returns>
        [HttpGet("productsList")]
        public async Task<IActionResult> GetProductsList()
        {
            try
            {
                var productsModelList = Enumerable.Empty<ProductsModel>();
                // The await must complete inside the using block. Returning the task unawaited
                // would dispose the service while the call may still be running. The same holds
                // for every action below.
                using (var favService = this._favoritesFunc())
                {
                    productsModelList = await favService.GetProductsList();
                }
                return Ok(productsModelList);
            }
            catch (Exception ex)
            {
                // Every failure ends here and goes through InternalServer, including one raised
                // while resolving or disposing the service.
                Log.Error($"GetProductsList throws exception", ex);
                return InternalServer(ex);
            }
        }
        #endregion

        #region HTTP GET
        /// <summary>
        /// Get favorites records for a given user
        /// </summary>
        /// <returns>IActionResult: FavoriteModelList</returns>
        [HttpGet("favoritesList")]
        public async Task<IActionResult> GetFavoritesList()
        {
            try
            {
                var favoriteModelList = Enumerable.Empty<FavoriteModel>();

                using (var favService = this._favoritesFunc())
                {
                    favoriteModelList = await favService.GetFavoritesList();
                }
                return Ok(favoriteModelList);
            }
            catch (Exception ex)
            {
                Log.Error($"GetFavoritesList throws exception", ex);
                return InternalServer(ex);
            }
        }
        #endregion

        #region HTTP POST
        /// <summary>
        /// Save a favorite record for a given user
        /// </summary>
        /// <returns>IActionResult: Boolean</returns>
        [HttpPost]
        public async Task<IActionResult> SaveFavorite([FromBody] FavoriteModel newFavorite)
        {
            try
            {
                var response = false;
                using (var favService = this._favoritesFunc())
                {
                    response = await favService.SaveFavorite(newFavorite);
                }
                return Ok(response);
            }
            catch (Exception ex)
            {
                Log.Error($"SaveFavorite throws exception", ex);
                return InternalServer(ex);
            }
        }
        #endregion

        #region HTTP DELETE
        /// <summary>
        /// Delete a favorite record for a given user
        /// </summary>
        /// <returns>IActionResult: Boolean</returns>
        [HttpDelete("{favoriteKey}")]
        public async Task<IActionResult> DeleteFavorite(long favoriteKey)
        {
            // favoriteKey is bound from the route as a long. A non-numeric segment fails binding,
            // and [ApiController] answers 400 before this body runs.
            try
            {
                var response = false;
                using (var favService = this._favoritesFunc())
                {
                    response = await favService.DeleteFavorite(favoriteKey);
                }
                return Ok(response);
            }
            catch (Exception ex)
            {
                Log.Error($"DeleteFavorite throws exception", ex);
                return InternalServer(ex);
            }
        }
        #endregion

        #region HTTP PUT
        /// <summary>
        /// Update a favorite record for a given user
        /// </summary>
        /// <returns>IActionResult: Boolean</returns>
        [HttpPut("{favoriteKey}")]
        public async Task<IActionResult> UpdateFavorite([FromBody] FavoriteModel modifiedModel, long favoriteKey)
        {
            try
            {
                var response = false;

                using (var favService = this._favoritesFunc())
                {
                    // The key comes from the route and the model from the JSON body. Both are
                    // passed to UpdateFavorite unchanged.
                    response = await favService.UpdateFavorite(modifiedModel, favoriteKey);
                }
                return Ok(response);
            }
            catch (Exception ex)
            {
                Log.Error($"UpdateFavorite throws exception", ex);
                return InternalServer(ex);
            }
        }
        #endregion

        #region HTTP GET
        /// <summary>
        /// Get favorites records for a given user and agrupated by product
        /// </summary>
        /// <returns>IActionResult: FavoriteModelList</returns>
        [HttpGet("favoritesListByProduct")]
        public async Task<IActionResult> GetFavoritesListByProduct()
        {
            try
            {
                var favoriteModelList = Enumerable.Empty<FavoriteModel>();

                using (var favService = this._favoritesFunc())
                {
                    favoriteModelList = await favService.GetFavoritesListByProduct();
                }
                return Ok(favoriteModelList);
            }
            catch (Exception ex)
            {
                Log.Error($"GetFavoritesListByProduct throws exception", ex);
                return InternalServer(ex);
            }
        }
        #endregion
    }
}

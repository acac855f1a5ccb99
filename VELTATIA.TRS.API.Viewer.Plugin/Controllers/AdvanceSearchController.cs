/*
 * Exposes the advanced-search feature of the viewer as HTTP endpoints: saved search filters,
 * search preferences, criteria name lists, public searches, favorites and the current user's
 * identity and admin flag. Each action hands its input to the injected AdvanceSearchBusiness and
 * returns the result as a 200 OK body. Most business calls are synchronous and are run through
 * Task.Factory.StartNew and awaited. Delete-search awaits an asynchronous business call directly.
 * In every action, an exception thrown by the business layer is logged through the shared static
 * logger and turned into an empty 500 response.
 */
using VELTATIA.TRS.API.Viewer.Plugin.Attributes;
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using VELTATIA.TRS.API.Viewer.Plugin.Models.AdvanceSearch;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers
{
    /// <summary>
    /// The [controller] token resolves to the class name without its Controller suffix, so every
    /// action sits under api/viewer/AdvanceSearch; for example, the first action answers GET
    /// api/viewer/AdvanceSearch/search-filters.
    /// </summary>
    [Route("api/viewer/[controller]")]
    public class AdvanceSearchController : ViewerBaseController
    {
        /// <summary>
        /// Apart from the static logger, this injected business object is the controller's only
        /// state. Every endpoint delegates its work to it.
        /// </summary>
        readonly AdvanceSearchBusiness _advanceSearch;
        /// <summary>
        /// The accessor goes to the base controller, which supplies CurrentVwrUser and CurrentUser
        /// to the current-user and favorite endpoints.
        /// </summary>
        public AdvanceSearchController(IHttpContextAccessor httpContextAccessor, AdvanceSearchBusiness advanceSearchBusiness) : base(httpContextAccessor)
        {
            _advanceSearch = advanceSearchBusiness;
        }

        [HttpGet("search-filters")]
        public async Task<IActionResult> GetGrantedSearchFilters()
        {
            // The result is declared outside the lambda so that the lambda can capture and assign
            // it. It is read only after the awaited task has finished, so on success it holds the
            // Ok result.
            IActionResult objectResult;
            try
            {
                objectResult = null;
                // StartNew runs the synchronous business call on a thread-pool thread. Awaiting
                // the task rethrows any exception raised inside the lambda, so that exception
                // reaches the catch block below instead of being lost.
                await Task.Factory.StartNew(() =>
                {
                    objectResult = Ok(_advanceSearch.GetGrantedSearchFilters());
                });
                return objectResult;
            }
            catch (Exception ex)
            {
                // The exception object goes to the log, while the client receives only the bare
                // status code with no error details.
                _log.Error($"GetGrantedSearchFilters throw an exception: ", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Same pattern as above; only the business method differs, here the filters for the edit
        /// section.
        /// </summary>
        [HttpGet("search-filters-edit-section")]
        public async Task<IActionResult> GetSearchFiltersForUpdateSection()
        {
            IActionResult objectResult;
            try
            {
                objectResult = null;
                await Task.Factory.StartNew(() =>
                {
                    objectResult = Ok(_advanceSearch.GetSearchFiltersForEditSection());
                });
                return objectResult;
            }
            catch (Exception ex)
            {
                _log.Error($"GetSearchFiltersForUpdateSection throw an exception: ", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Same pattern, returning the filters that the business layer offers for the delete
        /// section.
        /// </summary>
        [HttpGet("search-filters-delete-section")]
        public async Task<IActionResult> GetSearchFiltersForDeleteSection()
        {
            IActionResult objectResult;
            try
            {
                objectResult = null;
                await Task.Factory.StartNew(() =>
                {
                    objectResult = Ok(_advanceSearch.GetSearchFiltersForDeleteSection());
                });
                return objectResult;
            }
            catch (Exception ex)
            {
                _log.Error($"GetSearchFiltersForDeleteSection throw an exception: ", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The id is taken from the last route segment, as in search-filter/42, and is passed
        /// unchanged to GetAdvancedSearch.
        /// </summary>
        [HttpGet("search-filter/{id}")]
        public async Task<IActionResult> GetSearchFilter(long id)
        {
            IActionResult objectResult;
            try
            {
                objectResult = null;
                await Task.Factory.StartNew(() =>
                {
                    objectResult = Ok(_advanceSearch.GetAdvancedSearch(id));
                });
                return objectResult;
            }
            catch (Exception ex)
            {
                _log.Error($"GetSearchFilter throw an exception: ", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Returns whatever IsPublicSearchPrivilege reports for the request, wrapped in a 200
        /// response.
        /// </summary>
        [HttpGet("has-public-search-privilege")]
        public async Task<IActionResult> GetPublicSearchPrivilege()
        {
            IActionResult objectResult;
            try
            {
                objectResult = null;
                await Task.Factory.StartNew(() =>
                {
                    objectResult = Ok(_advanceSearch.IsPublicSearchPrivilege());
                });
                return objectResult;
            }
            catch (Exception ex)
            {
                _log.Error($"GetPublicSearchPrivilege throw an exception: ", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// This POST carries no body: the route segment is the only input, as in
        /// save-search-preference/7, which passes 7 to SaveSearchFilter.
        /// </summary>
        [HttpPost("save-search-preference/{searchKey}")]
        public async Task<IActionResult> SaveSearchFilter(long searchKey)
        {
            IActionResult objectResult;
            try
            {
                objectResult = null;
                await Task.Factory.StartNew(() =>
                {
                    objectResult = Ok(_advanceSearch.SaveSearchFilter(searchKey));
                });
                return objectResult;
            }
            catch (Exception ex)
            {
                _log.Error($"SaveSearchFilter throw an exception: ", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Returns the stored preference from GetUserSearchPreference; the action passes no user
        /// argument itself.
        /// </summary>
        [HttpGet("search-preference")]
        public async Task<IActionResult> GetUserSearchPreferences()
        {
            IActionResult objectResult;
            try
            {
                objectResult = null;
                await Task.Factory.StartNew(() =>
                {
                    objectResult = Ok(_advanceSearch.GetUserSearchPreference());
                });
                return objectResult;
            }
            catch (Exception ex)
            {
                _log.Error($"GetUserSearchPreferences throw an exception: ", ex);
                return StatusCode(500);
            }
        }

        [HttpGet("current-user")]
        public async Task<IActionResult> GetCurrentUser()
        {
            IActionResult objectResult;
            try
            {
                objectResult = null;
                await Task.Factory.StartNew(() =>
                {
                    // The admin check uses the viewer user's ID. The same user object then
                    // supplies Id and UserName, so all three fields describe one user, for example
                    // Id 5, UserName plus Admin true or false.
                    bool isAdminResult = _advanceSearch.IsAdmin(this.CurrentVwrUser.ID);
                    objectResult = Ok(new
                    {
                        Id = this.CurrentVwrUser.ID,
                        UserName = this.CurrentVwrUser.Name,
                        Admin = isAdminResult
                    });
                });
                return objectResult;
            }
            catch (Exception ex)
            {
                _log.Error($"GetCurrentUser throw an exception: ", ex);
                return StatusCode(500);
            }

        }

        /// <summary>
        /// The PUT and the POST below both pass the body model to the same SaveAdvancedSearch call
        /// and share its result, so this controller makes no distinction between creating and
        /// updating.
        /// </summary>
        [HttpPut]
        [ValidateModel]
        public async Task<IActionResult> UpdateAdvanceSearch([FromBody] AdvanceSearch model)
        {
            IActionResult objectResult;
            try
            {
                objectResult = null;
                await Task.Factory.StartNew(() =>
                {
                    objectResult = Ok(_advanceSearch.SaveAdvancedSearch(model));
                });
                return objectResult;
            }
            catch (Exception ex)
            {
                _log.Error($"UpdateAdvanceSearch throw an exception: ", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Same call as the PUT above, reached with POST on the bare controller route.
        /// </summary>
        [HttpPost]
        [ValidateModel]
        public async Task<IActionResult> SaveAdvancedSearch([FromBody] AdvanceSearch model)
        {
            IActionResult objectResult;
            try
            {
                objectResult = null;
                await Task.Factory.StartNew(() =>
                {
                    objectResult = Ok(_advanceSearch.SaveAdvancedSearch(model));
                });
                return objectResult;
            }
            catch (Exception ex)
            {
                _log.Error($"SaveAdvancedSearch throw an exception: ", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Returns the dossier criteria name list; the route spelling creteria must be kept as it
        /// is for clients that call this path.
        /// </summary>
        [HttpGet("dossier-search-creteria-names")]
        public async Task<IActionResult> GetDossierSearchCriteriaNames()
        {
            IActionResult objectResult;
            try
            {
                objectResult = null;
                await Task.Factory.StartNew(() =>
                {
                    objectResult = Ok(_advanceSearch.GetDossierSearchNameList());
                });
                return objectResult;
            }
            catch (Exception ex)
            {
                _log.Error($"GetDossierSearchCriteriaNames throw an exception: ", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Counterpart of the dossier list, returning the metadata criteria names under the same
        /// route spelling.
        /// </summary>
        [HttpGet("metadata-search-creteria-names")]
        public async Task<IActionResult> GetMetadataSearchCriteriaNames()
        {
            IActionResult objectResult;
            try
            {
                objectResult = null;
                await Task.Factory.StartNew(() =>
                {
                    objectResult = Ok(_advanceSearch.GetMetadataSearchNameList());
                });
                return objectResult;
            }
            catch (Exception ex)
            {
                _log.Error($"GetMetadataSearchCriteriaNames throw an exception: ", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The ids arrive as a JSON array in the body, for example [3, 8]. The business call
        /// already returns a task, so it is awaited directly without StartNew, and any exception it
        /// raises still reaches the catch.
        /// </summary>
        [HttpPost("delete-search")]
        public async Task<IActionResult> DeleteAdvanceSearch([FromBody] List<long> searchIds)
        {
            try
            {
                var success = await _advanceSearch.DeleteAdvanceSearch(searchIds);
                return Ok(success);
            }
            catch (Exception e)
            {
                _log.Error($"DeleteAdvanceSearch throw an exception: ", e);
                return StatusCode(500);
            }
        }

        [HttpGet("get-advance-search-public")]
        public async Task<IActionResult> GetAdvanceSearchPublic()
        {
            try
            {
                // This form lets the lambda return the Ok result, so awaiting the task yields the
                // response directly with no captured variable. The failure handling is the same as
                // in the earlier actions.
                return await Task.Factory.StartNew(() =>
                {
                    return Ok(_advanceSearch.GetAdvanceSearchPublicData());
                });
            }
            catch (Exception e)
            {
                _log.Error($"GetAdvanceSearchPublic throw an exception: ", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The favorite model is passed to the business layer exactly as it was bound, and whatever
        /// InsertAdvancedSearchFavorite returns becomes the response body.
        /// </summary>
        [HttpPost("insert-favorite")]
        public async Task<IActionResult> InsertAdvancedSearchFavorite(AdvancedSearchFavoriteModel model)
        {
            try
            {
                return await Task.Factory.StartNew(() =>
                {
                    return Ok(_advanceSearch.InsertAdvancedSearchFavorite(model));
                });
            }
            catch (Exception e)
            {
                _log.Error($"InsertAdvancedSearchFavorite throw an exception: ", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Mirrors the insert action, using the same model type for removal.
        /// </summary>
        [HttpPost("delete-favorite")]
        public async Task<IActionResult> DeleteAdvancedSearchFavorite(AdvancedSearchFavoriteModel model)
        {
            try
            {
                return await Task.Factory.StartNew(() =>
                {
                    return Ok(_advanceSearch.DeleteAdvancedSearchFavorite(model));
                });
            }
            catch (Exception e)
            {
                _log.Error($"DeleteAdvancedSearchFavorite throw an exception: ", e);
                return StatusCode(500);
            }
        }

        [HttpGet("get-favorite-by-user")]
        public async Task<IActionResult> GetFavoriteByUser()
        {
            try
            {
                return await Task.Factory.StartNew(() =>
                {
                    // Favorites are looked up by CurrentUser.UserKey, a different property from
                    // the CurrentVwrUser.ID that the current-user endpoint uses.
                    return Ok(_advanceSearch.GetFavoriteByUser(this.CurrentUser.UserKey));
                });
            }
            catch (Exception e)
            {
                _log.Error($"GetFavoriteByUser throw an exception: ", e);
                return StatusCode(500);
            }
        }
        /// <summary>
        /// Returns the result of GetAllSearchFilter as it stands, with the same StartNew-and-await
        /// wrapping as the actions above.
        /// </summary>
        [HttpGet("get-all-search-filter")]
        public async Task<IActionResult> GetAllSearchFilter()
        {
            try
            {
                return await Task.Factory.StartNew(() =>
                {
                    return Ok(_advanceSearch.GetAllSearchFilter());
                });
            }
            catch (Exception e)
            {
                _log.Error($"GetAllSearchFilter throw an exception: ", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// A single static logger is shared by all instances of this controller, and each catch
        /// block writes to it before answering 500.
        /// </summary>
        private static ILog _log = LogManager.GetLogger(typeof(DossierController));
    }
}

/*
 * Exposes bookmark operations as POST endpoints. Each action first checks its input and answers
 * 400 with the model state when the check fails. Otherwise it gets a Bookmark from the plugin
 * container through a factory delegate, makes one or two calls on it inside a using block, and
 * returns 200 with the result. Virtual-bookmark reads, saves and deletes pass the base
 * controller's current user name, so that data is scoped to the caller rather than to anything in
 * the route. Exceptions are logged and turned into 500, either as a bare status code or through
 * the base InternalServer(ex) helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using System.Diagnostics.CodeAnalysis;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.PDF.Vlm.Business;
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm;
using VELTATIA.TRS.API.VLM.Plugin.Models;
using Microsoft.Extensions.Configuration;
using VELTATIA.TRS.Common.Logging.Timer;
using System.Configuration;
using ConfigurationManager = System.Configuration.ConfigurationManager;
using System.Text.RegularExpressions;
using System.Threading;
using System.Reflection;
using Unity;

// ReSharper disable InconsistentNaming

namespace VELTATIA.TRS.API.VLM.Plugin.Controllers
{
    /// <summary>
    /// The [controller] token is replaced by the class name minus "Controller", so every action
    /// below is reached at api/vlm/Bookmark/ followed by its own route segment.
    /// </summary>
    [Route("api/vlm/[controller]")]
    public class BookmarkController : VlmBaseController
    {
        /// <summary>
        /// A static logger shared by all controller instances. Inside the static initializer,
        /// GetCurrentMethod is the type initializer, so DeclaringType is BookmarkController and log
        /// entries are named after this class.
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "[DMS-679]")]
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The factory that each action calls once. The action owns the returned Bookmark and
        /// disposes it at the end of its using block.
        /// </summary>
        private Func<Bookmark> _bookMarkFunc;

        public BookmarkController(IHttpContextAccessor httpContextAccessor, IConfiguration configuration)
            : base(httpContextAccessor, configuration)
        {
            // Resolution is deferred until an action runs, not done here. Because every action
            // invokes the delegate inside its try block, a container resolution failure is logged
            // and returned as a 500 instead of failing controller construction.
            this._bookMarkFunc = () => PluginPackage.PluginContainer.Resolve<Bookmark>();
        }

        /// <summary>
        /// Get bookmark count
        /// </summary>
        /// <returns>
        /// IActionResult result
        /// - OK=200; w/ true value
        /// - BadRequest=400;
        /// - InternalServerError=500;
        /// </returns>
        [HttpPost]
        [Route("getBookmarkCount")]
        public async Task<IActionResult> GetBookmarkCount([FromBody] BookmarkCountRequestModel model)
        {
            // Relies on model binding and validation attributes of BookmarkCountRequestModel.
            // Invalid input is logged through the base helper and echoed back as the 400 body.
            if (!this.ModelState.IsValid)
            {
                await this.LogErrorModelState("GetBookmarkCount", Log, this.ModelState);
                return this.BadRequest(this.ModelState);
            }

            try
            {
                // The Bookmark is disposed only after the awaited count call finishes and Ok has
                // been built, because returning from inside a using block still runs Dispose.
                using (var bookmarkFunc = this._bookMarkFunc())
                {
                    (long toalBookmarkCount, long curBookmarkCount) = await bookmarkFunc.GetBookmarkCount(model.Dms, model.CurUser, model.BookmarkInfo, model.UseGroupName);

                    // Renames the tuple parts for the response body. For example, a tuple of (12,
                    // 4) becomes an object whose TotalBookmarkCount is 12 and whose
                    // CurBookmarkCount is 4.
                    var bookmarkCount = new { TotalBookmarkCount = toalBookmarkCount, CurBookmarkCount = curBookmarkCount };

                    return this.Ok(bookmarkCount);
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetBookmarkCount throw exception", ex);
                // Only the status code is returned; the exception detail stays in the log.
                return this.StatusCode(500);
            }
        }

        /// <summary>
        /// convert virtual bookmark, create high light
        /// POST /convertvirtualbookmarks
        /// </summary>
        /// <param name="option">Model POST Request</param>
        /// <returns>
        /// IActionResult result
        /// - OK=200; w/ true value
        /// - BadRequest=400;
        /// - InternalServerError=500;
        /// </returns>
        [Route("convertvirtualbookmarks")]
        [HttpPost]
        public async Task<IActionResult> ConvertVirtualBookmarks([FromBody] ConvertBookmarkOptions option)
        {
            if (!this.ModelState.IsValid)
            {
                await this.LogErrorModelState("ConvertVirtualBookmarks", Log, this.ModelState);
                return this.BadRequest(this.ModelState);
            }

            try
            {
                using (var bookmarkFunc = this._bookMarkFunc())
                {
                    // A synchronous call whose return value goes into the 200 body unchanged. The
                    // user name comes from the authenticated context, not from the request model.
                    var result = bookmarkFunc.ConvertVirtualBookmarks(option.DmsInfo, option.StreamId, option.IsDeleteAllBks, option.AppType, this.CurrentUser.UserName);
                    return this.Ok(result);
                }
            }
            catch (Exception ex)
            {
                Log.Error("ConvertVirtualBookmarks throw exception", ex);
                return this.StatusCode(500);
            }
        }

        /// <summary>
        /// Delete all virtual bookmarks for a specific dmsDoc and the current user
        /// </summary>
        /// <param name="user">nick name of the user; unused, the current user's bookmarks are deleted</param>
        /// <param name="dmsInfo">info of the dms doc</param>
        /// <returns>
        /// IActionResult result
        /// - OK=200; w/ true value
        /// - BadRequest=400;
        /// - InternalServerError=500;
        /// </returns>
        [Route("deleteAllvirtualbookmarks/{user}")]
        [HttpPost]
        public async Task<IActionResult> DeleteAllvirtualbookmarks(string user, [FromBody] DmsInfo dmsInfo)
        {
            if (!this.ModelState.IsValid)
            {
                await this.LogErrorModelState("DeleteAllvirtualbookmarks", Log, this.ModelState);
                return this.BadRequest(this.ModelState);
            }

            // Holds the delete outcome outside the using block so the Ok response is built after
            // the Bookmark has been disposed.
            var dbCommand = false;
            try
            {
                using (var bookmarkFunc = this._bookMarkFunc())
                {
                    // Deleting is done in two steps: all of this user's virtual bookmarks for the
                    // document are fetched, then that whole list is handed to the delete call.
                    var allVirtualBookmarks = bookmarkFunc.GetAllVirtualBookmarks(dmsInfo, this.CurrentUser.UserName);
                    dbCommand = bookmarkFunc.DeleteVirtualBookmarks(allVirtualBookmarks);
                }
            }
            catch (Exception ex)
            {
                Log.Error("ConvertVirtualBookmarks throw exception", ex);
                // Unlike the bare StatusCode(500) used elsewhere, this passes the exception to the
                // base helper that builds the 500 response.
                return this.InternalServer(ex);
            }

            return this.Ok(dbCommand);
        }

        /// <summary>
        /// Delete the virtual bookmarks of a group for a specific dmsDoc and the current user
        /// </summary>
        /// <param name="virtualBookmarkCriteria">Criteria</param>
        /// <returns>
        /// IActionResult result
        /// - OK=200; w/ true value
        /// - BadRequest=400;
        /// - InternalServerError=500;
        /// </returns>
        [Route("DeleteVirtualBookmarks")]
        [HttpPost]
        public async Task<IActionResult> DeleteVirtualbookmarks([FromBody] VirtualBookmarkCriteria virtualBookmarkCriteria)
        {
            // Validation here is a manual null check instead of ModelState.IsValid. A missing body
            // or missing DmsInfo gives 400; any other shape of the criteria is accepted.
            if (virtualBookmarkCriteria == null || virtualBookmarkCriteria.DmsInfo == null)
            {
                await this.LogErrorModelState("DeleteAllvirtualbookmarks", Log, this.ModelState);
                return this.BadRequest(this.ModelState);
            }

            var dbCommand = false;
            try
            {
                using (var bookmarkFunc = this._bookMarkFunc())
                {
                    // The ?? turns a null lookup result into an empty list so the Where below
                    // cannot throw. With no bookmarks, the delete call simply receives an empty
                    // sequence.
                    var allVirtualBookmarks = bookmarkFunc.GetAllVirtualBookmarks(virtualBookmarkCriteria.DmsInfo, this.CurrentUser.UserName) ?? new List<BookmarkInfoData>();
                    // Where is lazy, so filtering happens when DeleteVirtualBookmarks enumerates
                    // it, still inside the using block. Matching is exact string equality on
                    // GroupName. For example, bookmarks in groups "A", "B", "a" with criteria "A"
                    // pass only the first one. A null GroupName in the criteria matches only
                    // bookmarks whose GroupName is null.
                    dbCommand = bookmarkFunc.DeleteVirtualBookmarks(allVirtualBookmarks.Where(bm => bm.GroupName == virtualBookmarkCriteria.GroupName));
                }
            }
            catch (Exception ex)
            {
                Log.Error("DeleteVirtualbookmarks throw exception", ex);
                return this.InternalServer(ex);
            }

            return this.Ok(dbCommand);
        }

        /// <summary>
        /// InsertBookmarkInfo
        /// </summary>
        /// <param name="bookmarkInfodata">Insert bookmarkInfodata</param>
        /// <returns>
        /// IActionResult result
        /// - OK=200; w/ true value
        /// - BadRequest=400;
        /// - InternalServerError=500;
        /// </returns>
        [Route("insertBookmark")]
        [HttpPost]
        public async Task<IActionResult> InsertBookmarkInfo([FromBody] BookmarkInfoData bookmarkInfodata)
        {
            // A body whose BookmarkKey is already positive is rejected. Only a key of zero or
            // below is accepted for insertion.
            if (bookmarkInfodata == null || bookmarkInfodata.BookmarkKey > 0)
            {
                await this.LogErrorModelState("InsertBookmarkInfo", Log, this.ModelState);
                return this.BadRequest(this.ModelState);
            }

            // Placeholders that the out arguments overwrite. If the insert throws, the action
            // returns 500 and these values are never sent.
            long bookmarkKey = -1;
            long duplicateBookmarkKey = -1;
            long withoutLanguage = -1;
            try
            {
                using (var bookmark = this._bookMarkFunc())
                {
                    bookmark.InsertBookmarkInfo(bookmarkInfodata, out bookmarkKey, out duplicateBookmarkKey, out withoutLanguage);
                }
            }
            catch (Exception ex)
            {
                Log.Error("InsertBookmarkInfo throw exception", ex);
                return this.InternalServer(ex);
            }

            // The body carries three members named after the locals: the new key, the duplicate
            // key and the withoutLanguage value from the insert call.
            return this.Ok(new
            {
                bookmarkKey,
                duplicateBookmarkKey,
                withoutLanguage
            });
        }

        /// <summary>
        /// Change sortorder of the attached bookmark
        /// </summary>
        /// <param name="data">Data to update order</param>
        /// <returns>
        /// IActionResult result
        /// - OK=200; w/ true value
        /// - BadRequest=400;
        /// - InternalServerError=500;
        /// </returns>
        [Route("updateChildSortOrder")]
        [HttpPost]
        public async Task<IActionResult> UpdateChildSortOrder([FromBody] UpdateChildSortOrderOption data)
        {
            // Requires the body and its bookmarkInfo. parentBookmarkKey and nIncrease are
            // forwarded without any range check.
            if (data == null || data.bookmarkInfo == null)
            {
                await this.LogErrorModelState("UpdateChildSortOrder", Log, this.ModelState);
                return this.BadRequest(this.ModelState);
            }

            var result = false;
            try
            {
                using (var bookmark = this._bookMarkFunc())
                {
                    // The boolean from the update becomes the 200 body. It stays false only if the
                    // call itself returns false.
                    result = bookmark.UpdateChildSortOrder(data.bookmarkInfo, data.parentBookmarkKey, data.nIncrease);
                }
            }
            catch (Exception ex)
            {
                Log.Error("UpdateChildSortOrder throw exception", ex);
                return this.InternalServer(ex);
            }

            return this.Ok(result);
        }

        /// <summary>
        /// Check bookmark with the same name in table BOOKMARK.
        /// - If exists, delete child bookmark of the old one and update new bookmark with new content
        /// - If not, insert new bookmark.
        /// </summary>
        /// <param name="data">Data to overwrite bookmark</param>
        /// <returns>
        /// IActionResult result
        /// - OK=200; w/ true value
        /// - BadRequest=400;
        /// - InternalServerError=500;
        /// </returns>
        [Route("overwriteBookmark")]
        [HttpPost]
        public async Task<IActionResult> OverwriteBookmark([FromBody] OverWriteBookmarkOption data)
        {
            // The title must be non-empty. A title made only of whitespace still passes this
            // check.
            if (data == null || data.bookmarkInfo == null || String.IsNullOrEmpty(data.bookmarkTitle))
            {
                await this.LogErrorModelState("OverwriteBookmark", Log, this.ModelState);
                return this.BadRequest(this.ModelState);
            }

            var result = false;
            try
            {
                using (var bookmark = this._bookMarkFunc())
                {
                    // deleteChildBookmark is passed through, so the caller decides whether the
                    // existing bookmark's children are removed.
                    result = bookmark.OverwriteBookmark(data.bookmarkTitle, data.bookmarkInfo, data.deleteChildBookmark);
                }
            }
            catch (Exception ex)
            {
                Log.Error("OverwriteBookmark throw exception", ex);
                return this.InternalServer(ex);
            }

            return this.Ok(result);
        }

        /// <summary>
        /// Save info of "Create Virutal Bookmark". If Dms is not null, insert or update on database, other wise create into class. 
        /// Update: integrate findBookmark + overwriteBookmarkm insertBookmarkInfo
        /// 
        /// </summary>
        /// <param name="model">Save Bookmark</param>
        /// <returns>
        /// IActionResult result
        /// - OK=200; w/ true value
        /// - BadRequest=400;
        /// - InternalServerError=500;
        /// </returns>
        [Route("saveBookmark")]
        [HttpPost]
        public async Task<IActionResult> SaveBookmark([FromBody] SaveBookmarkModel model)
        {
            if (!this.ModelState.IsValid)
            {
                await this.LogErrorModelState("GetBookmarkCount", Log, this.ModelState);
                return this.BadRequest(this.ModelState);
            }

            // Reads the optional regex from application settings. A missing or empty setting
            // yields an empty string, which switches the special-character check off.
            var patternValidateSpecialChars = !string.IsNullOrEmpty(ConfigurationManager.AppSettings["PatternValidateSpecialChars"])
                ? $"{ConfigurationManager.AppSettings["PatternValidateSpecialChars"]}" : string.Empty;

            // The check runs only when both Dms and a pattern are present. Each of SubmissionKey,
            // SubmissionNumber and Version is tested only if non-empty, and the first match ends
            // the request with 400. IsMatch succeeds on a match anywhere in the value unless the
            // configured pattern is anchored.
            if (model.Dms != null && !string.IsNullOrEmpty(patternValidateSpecialChars))
            {
                // The Regex is constructed per request from the current setting, so a changed
                // setting takes effect on the next call.
                var regexValidateSpecialChars = new Regex(patternValidateSpecialChars);
                if (!string.IsNullOrEmpty(model.Dms.SubmissionKey) && regexValidateSpecialChars.IsMatch(model.Dms.SubmissionKey))
                {
                    // ModelState is valid at this point, so this 400 carries no field errors
                    // explaining which value was rejected.
                    return this.BadRequest(this.ModelState);
                }

                if (!string.IsNullOrEmpty(model.Dms.SubmissionNumber) && regexValidateSpecialChars.IsMatch(model.Dms.SubmissionNumber))
                {
                    return this.BadRequest(this.ModelState);
                }

                if (!string.IsNullOrEmpty(model.Dms.Version) && regexValidateSpecialChars.IsMatch(model.Dms.Version))
                {
                    return this.BadRequest(this.ModelState);
                }
            }

            try
            {
                using (var bookmark = this._bookMarkFunc())
                {
                    // The saved records are reduced to their BookmarkKey values, in the order the
                    // save call returns them. Only that key array is sent back.
                    var bookmarkKeys = bookmark.SaveVirtualBookmarks(model.Dms, model.Bookmarks, this.CurrentUser.UserName).Select(t => t.BookmarkKey).ToArray();
                    return this.Ok(new
                    {
                        bookmarkKeys,
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Error("SaveBookmark throw exception", ex);
                return this.StatusCode(500);
            }
        }

        /// <summary>
        /// Delete list of bookmark
        /// </summary>
        /// <param name="virtualBookmarks">List of virtual bookmarks to delete</param>
        /// <returns>
        /// IActionResult result
        /// - OK=200; w/ true value
        /// - BadRequest=400;
        /// - InternalServerError=500;
        /// </returns>
        [Route("deleteBookmarks")]
        [HttpPost]
        public async Task<IActionResult> DeleteBookmarks(
            [FromBody] IEnumerable<BookmarkInfoData> virtualBookmarks)
        {
            if (!this.ModelState.IsValid)
            {
                await this.LogErrorModelState("DeleteBookmarks", Log, this.ModelState);
                return this.BadRequest(this.ModelState);
            }

            try
            {
                using (var bookmark = this._bookMarkFunc())
                {
                    // The posted list goes straight to the delete call without per-item checks
                    // here.
                    var result = bookmark.DeleteVirtualBookmarks(virtualBookmarks);

                    return this.Ok(result);
                }
            }
            catch (Exception ex)
            {
                Log.Error("DeleteBookmarks throw exception", ex);
                return this.StatusCode(500);
            }
        }

        /// <summary>
        /// Update list of bookmark
        /// </summary>
        /// <param name="model">model belong to class SaveBookmarkModel</param>
        /// <returns>
        /// IActionResult result
        /// - OK=200; w/ true value
        /// - BadRequest=400;
        /// - InternalServerError=500;
        /// </returns>
        [Route("updateBookmarks")]
        [HttpPost]
        public async Task<IActionResult> UpdateBookmarks([FromBody] SaveBookmarkModel model)
        {
            if (!this.ModelState.IsValid)
            {
                await this.LogErrorModelState("UpdateBookmarks", Log, this.ModelState);
                return this.BadRequest(this.ModelState);
            }

            try
            {
                using (var bookmark = this._bookMarkFunc())
                {
                    // Unlike the save actions, no user name is passed to the update call.
                    var result = bookmark.UpdateVirtualBookmarks(model.Dms, model.Bookmarks);
                    return this.Ok(result);
                }
            }
            catch (Exception ex)
            {
                Log.Error("UpdateBookmarks throw exception", ex);
                return this.StatusCode(500);
            }
        }

        /// <summary>
        /// Save info of "Bookmark Management". If Dms is not null, insert or update on database, other wise create into class. 
        /// </summary>
        /// <param name="model">Save Bookmark</param>
        /// <returns>
        /// IActionResult result
        /// - OK=200; w/ true value
        /// - BadRequest=400;
        /// - InternalServerError=500;
        /// </returns>
        [Route("BookmarkManagement/SaveBookmarks")]
        [HttpPost]
        public async Task<IActionResult> BookmarkManagementSaveBookmarks([FromBody] SaveBookmarkModel model, CancellationToken token)
        {
            if (!this.ModelState.IsValid)
            {
                await this.LogErrorModelState("GetBookmarkCount", Log, this.ModelState);
                return this.BadRequest(this.ModelState);
            }

            try
            {
                // Replaced by the task result. That result can be null, in which case the body's
                // bookmarkKeys is null rather than an empty array.
                var bookmarkKeys = new long[0];
                using (var bookmark = this._bookMarkFunc())
                {
                    // Task.Run moves the synchronous save onto a thread-pool thread. The token
                    // cancels the work only if it fires before the delegate starts. A cancelled
                    // task surfaces as an exception that the catch turns into 500. Awaiting inside
                    // the using keeps the Bookmark alive until the work completes.
                    bookmarkKeys = await Task.Run(() =>
                    {
                        var bookmarkList = bookmark.BookmarkManagementSaveBookmarks(model.Dms, model.Bookmarks, this.CurrentUser.UserName);
                        // A null list from the save is passed on as null instead of being
                        // projected.
                        if (bookmarkList == null)
                        {
                            return null;
                        }
                        return bookmarkList.Select(t => t.BookmarkKey).ToArray();
                    }, token);
                };

                return this.Ok(new
                {
                    bookmarkKeys,
                });
            }
            catch (Exception ex)
            {
                Log.Error("BookmarkManagementSaveBookmarks throw exception", ex);
                return this.StatusCode(500);
            }
        }

        /// <summary>
        /// Load information of virtual bookmarks
        /// </summary>
        /// <param name="dmsInfo">ivalue: DmsInfo</param>
        /// <returns>
        /// IActionResult result:
        /// - OK=200; w/ list of virtual bookmarks value
        /// - BadRequest=400;
        /// - InternalServerError=500;
        /// </returns>
        [Route("loadVirtualBookmarks")]
        [HttpPost]
        public async Task<IActionResult> LoadVirtualBookmarks([FromBody] DmsInfo dmsInfo)
        {
            if (!this.ModelState.IsValid)
            {
                await this.LogErrorModelState("GetBookmarkCount", Log, this.ModelState);
                return this.BadRequest(this.ModelState);
            }

            try
            {
                using (var bookmark = this._bookMarkFunc())
                {
                    // The list is wrapped in an object with a virtualBookmarks member rather than
                    // returned as a bare array.
                    var virtualBookmarks = bookmark.GetAllVirtualBookmarks(dmsInfo, this.CurrentUser.UserName);
                    return this.Ok(new
                    {
                        virtualBookmarks,
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Error("LoadVirtualBookmarks throw exception", ex);
                return this.StatusCode(500);
            }
        }

        /// <summary>
        /// Get bookmark count
        /// </summary>
        /// <param name="dmsInfo">ivalue: DmsInfo</param>
        /// <returns>
        /// IActionResult result
        /// - OK=200; w/ true value
        /// - BadRequest=400;
        /// - InternalServerError=500;
        /// </returns>
        [Route("getBookmarkCountByGroupName")]
        [HttpPost]
        public async Task<IActionResult> GetBookmarkCountByGroupName([FromBody] DmsInfo dmsInfo)
        {
            // The timer spans the whole action, including the error path, and stops when this
            // outer using ends. This action has no model-state check before calling the service.
            using (LogTimerFactory.DMSTimer(Log, $"GetBookmarkCountByGroupName"))
            {
                // Typed as object because the body is whatever the awaited group-count call
                // returns.
                object bookmarkCounts = null;
                try
                {
                    using (var bookmark = this._bookMarkFunc())
                    {
                        bookmarkCounts = await bookmark.GetBookmarkCountByGroupName(dmsInfo);
                        bookmark.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("GetBookmarkCountByGroupName throw exception", ex);
                    return this.InternalServer(ex);
                }

                return this.Ok(bookmarkCounts);
            }
        }

        /// <summary>
        /// Gets the acrobat bookmarks.
        /// </summary>
        /// <param name="dmsInfo">The DMS information.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        [Route("getAcrobatBookmarks")]
        [HttpPost]
        public async Task<IActionResult> GetAcrobatBookmarks([FromBody] DmsInfo dmsInfo, CancellationToken cancellationToken)
        {
            if (!this.ModelState.IsValid)
            {
                await this.LogErrorModelState("GetAcrobatBookmarks", Log, this.ModelState);
                return this.BadRequest(this.ModelState);
            }

            try
            {
                // Declared outside the using so the Bookmark is disposed before the 200 response
                // is built. The request's cancellation token is forwarded to the service call.
                IList<BookmarkInfoDataEx> acrobatBookmarks;
                using (var bookmark = this._bookMarkFunc())
                {
                    acrobatBookmarks = await bookmark.GetAcrobatBookmarks(dmsInfo, this.CurrentUser.UserName, cancellationToken);
                }

                return this.Ok(new { acrobatBookmarks });
            }
            catch (Exception ex)
            {
                Log.Error("GetAcrobatBookmarks throw exception", ex);
                return this.InternalServer(ex);
            }
        }

        /// <summary>Releases unmanaged and - optionally - managed resources.</summary>
        public override void Dispose()
        {
            // Only forwards to the base. Bookmark instances are not held by the controller; each
            // action disposes its own.
            base.Dispose();
        }
    }
}

/*
 * Exposes annotation endpoints that read, count, save, flag, delete and migrate PDF annotations
 * for a document identified by its DMS, volume, initial ID, version and content type. Every action
 * first checks model state and answers 400 if it is invalid. It then asks the plugin container for
 * a business object through a factory delegate, calls it and turns the outcome into an HTTP
 * response. Reads get FDF bytes from VManager and have AnnotationUtil turn them into XML. Saves go
 * the other way: AnnotationUtil writes the XML to FDF files, VManager stores their paths with a
 * content-history record, and the files are deleted afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core;
using VELTATIA.TRS.API.VLM.Plugin.Models;
using VELTATIA.TRS.API.VLM.Plugin.Models.Annotation;
using VELTATIA.TRS.Common.PDF.Vlm.Business;
using VELTATIA.TRS.Common.PDF.Vlm.Core;
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using Microsoft.AspNetCore.Mvc;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using VELTATIA.TRS.Common.PDF.Vlm.Enums;
using Unity;

namespace VELTATIA.TRS.API.VLM.Plugin.Controllers
{
    [Route("api/vlm/[controller]")]
    public class AnnotationController : VlmBaseController
    {

        /// <summary>
        /// The logger is keyed to the declaring type, so entries from every action share one logger
        /// name.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// This is public and settable, so the factory can be swapped after construction; each
        /// invocation asks the container again rather than reusing one instance.
        /// </summary>
        public Func<VManager> CreateVManager { get; set; }

        private Func<Migrate> MigrateBusiness { get; set; }

        private Func<AnnotationUtil> AnnotationUtil { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="httpContextAccessor"></param>
        /// <remarks></remarks>
        public AnnotationController(IHttpContextAccessor httpContextAccessor, IConfiguration configuration) : base(httpContextAccessor, configuration)
        {
            // The lambdas defer resolution, so nothing is resolved until an action calls the
            // delegate.
            CreateVManager = () => PluginPackage.PluginContainer.Resolve<VManager>();
            MigrateBusiness = () => PluginPackage.PluginContainer.Resolve<Migrate>();
            AnnotationUtil = () => PluginPackage.PluginContainer.Resolve<AnnotationUtil>();
        }

        #region Request APIs

        #region Poststrar

        [HttpPost]
        [Route("getAnnotUsers")]
        public async Task<IActionResult> GetAnnotUsers([FromBody] AnnotationUserGetRequestModel model)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    await LogErrorModelState(nameof(GetAnnotUsers), Log, ModelState);
                    return BadRequest(ModelState);
                }

                DataRowCollection annoList = null;
                // When the call returns false, annoList is left unused and the client gets a bare
                // 500.
                var isSuccess = CreateVManager().GetAnnotUsers(model.Dms, model.Volume, model.InitialID, model.Version, model.ContentType, model.GroupName, out annoList);

                if (isSuccess)
                {
                    // The user passed here comes from the request body, whereas the write actions
                    // below take the requestor from the authenticated CurrentUser.
                    return Ok(AnnotationUtil().GetAnnoUsers(annoList, model.CurrentUser));
                }
                else
                {
                    return StatusCode(StatusCodes.Status500InternalServerError);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(GetAnnotUsers)} throw exception", ex);
                return InternalServer(ex);
            }
        }
        #endregion

        [HttpPost]
        [Route("getAnnotCount")]
        public async Task<IActionResult> GetAnnotCount([FromBody] GetAnnotCountRequest request)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    await LogErrorModelState(nameof(GetAnnotCount), Log, ModelState);
                    return BadRequest(ModelState);
                }

                // A request with no DmsInfo fails here with a null dereference, which the catch
                // turns into InternalServer(ex).
                var count = CreateVManager().GetAnnotCount(
                    request.DmsInfo.Dms,
                    request.DmsInfo.Volume,
                    request.DmsInfo.InitialId,
                    request.DmsInfo.Version,
                    request.DmsInfo.ContentType,
                    request.GroupName);

                return Ok(count);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(GetAnnotCount)} throw exception", ex);
                return InternalServer(ex);
            }
        }

        [HttpPost]
        [Route("isExistMigratedAnnot")]
        public async Task<IActionResult> IsExistMigratedAnnot([FromBody] AnnoMigrateCheckExistingRequestModel model)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    await LogErrorModelState(nameof(IsExistMigratedAnnot), Log, ModelState);
                    return BadRequest(ModelState);
                }

                var isExist = CreateVManager().IsExistMigratedAnnot(model.Dms, model.Volume, model.InitialID, model.Version, model.ContentType, model.GroupName);
                return Ok(isExist);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(IsExistMigratedAnnot)} throw exception", ex);
                return InternalServer(ex);
            }
        }

        [HttpPost]
        [Route("getAnnotsFromDB")]
        public async Task<IActionResult> GetAnnotsFromDB([FromBody] AnnotationGetRequestModel model)
        {
            // The response object is created before the try but returned only after the success
            // branch finishes; failures leave through the earlier returns.
            var result = new AnnotationsResponseModel();
            try
            {
                if (!ModelState.IsValid)
                {
                    await LogErrorModelState(nameof(GetAnnotsFromDB), Log, ModelState);
                    return BadRequest(ModelState);
                }

                byte[] FDFData = null;
                byte[] PriFDFData = null;

                // Both FDF streams come back through out parameters: the shared one and the
                // private one.
                var isSuccess = CreateVManager().GetAnnotsFromDB(model.Dms, model.Volume, model.InitialID, model.Owner,
                    model.Version, model.ContentType, model.GroupName, out FDFData, out PriFDFData);

                if (isSuccess)
                {
                    // Get Annotation XML using FDF
                    List<VAnnoCustomInfo> fdfAnnoInfos = null;
                    AnnotationUtil annoUtil = AnnotationUtil();                    

                    // One out variable is reused for both exports, so its list must be stored in
                    // the result before the private export replaces it.
                    result.FDFXml = annoUtil.ExportAnnoXml(FDFData, out fdfAnnoInfos);
                    result.FDFAnnoInfos = fdfAnnoInfos;


                    result.PriFDFXml = annoUtil.ExportAnnoXml(PriFDFData, out fdfAnnoInfos);
                    result.PriFDFAnnoInfos = fdfAnnoInfos;

                }
                else
                {
                    return StatusCode(StatusCodes.Status500InternalServerError);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(GetAnnotsFromDB)} throw exception", ex);
                return InternalServer(ex);
            }
            return Ok(result);
        }

        [HttpPost]
        [Route("saveAnnotToDB")]
        public async Task<IActionResult> SaveAnnotToDB([FromBody] AnnotationSaveRequestModel model)
        {
            // The keys stay 0 unless the database save runs, and they reach the client only when
            // returnVal ends up true.
            Int64 annotKey = 0, documentKey = 0;
            bool returnVal = false;
            string fdfFilePath = "";
            string privFdfFilePath = "";
            // This is resolved outside the try, so a resolution failure is not caught or logged by
            // this action, and the finally block is never entered.
            AnnotationUtil annoUtil = AnnotationUtil();
            

            try
            {
                if (!ModelState.IsValid)
                {
                    await LogErrorModelState(nameof(SaveAnnotToDB), Log, ModelState);
                    return BadRequest(ModelState);
                }

                // This writes the two XML payloads to FDF files and reports their paths; if it
                // returns false, nothing reaches the database and the action answers 500.
                returnVal = annoUtil.SaveFDFAnnotation(model.FDFXml, model.PriFDFXml, model.FDFAnnoInfos, model.PriFDFAnnoInfos, model.Owner, out fdfFilePath, out privFdfFilePath);
                
                if (returnVal)
                {
                    var vBiz = CreateVManager();

                    // The numeric app type from the request is cast to ApplicationType and then
                    // converted into the string that the history record and the save both use.
                    string appType = vBiz.GetAppTypeStringValue((ApplicationType)model.ContentHis.NAppType);

                    // The requestor is the authenticated user; the owner strings in the history
                    // come from the request.
                    string requestor = CurrentUser.UserName;
                    LMContentHistory contentHis = new LMContentHistory(model.ContentHis.AnnotKey, model.ContentHis.DocumentKey
                                , model.ContentHis.takeOwnerShipOwnerString, requestor, model.Owner, appType);

                    // When a migrate message is present, the history built above is discarded and
                    // replaced by a migrate script.
                    if (!string.IsNullOrEmpty(model.MigrateMessage))
                    {
                        contentHis = new LMContentHistory().GetAnnotMigrateScript(model.MigrateMessage, requestor, appType);
                    }

                    // The database record stores the file paths produced above, so the files must
                    // still exist at this point; the new annotation and document keys come back
                    // through the out parameters.
                    returnVal = vBiz.SaveAnnotToDB(model.DmsDoc.Dms, model.DmsDoc.Volume,
                        model.DmsDoc.InitialID, model.DmsDoc.Version, model.DmsDoc.ContentType, model.DmsDoc.ObjectID,
                        model.DmsDoc.ReferencePath, model.DmsDoc.FileName,
                        model.DmsDoc.IsPrimaryRendition, model.DmsDoc.PageCount,
                        model.DmsDoc.GetDateTime(model.DmsDoc.CreatedDate),
                        model.DmsDoc.GetDateTime(model.DmsDoc.ModifiedDate),
                        model.GroupName, model.Author, model.Owner,
                        model.AppCategory, model.Ismigrate, model.Deleted, model.LeafNodeKey
                        , fdfFilePath, privFdfFilePath, contentHis, out annotKey, out documentKey);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the client sees a bare 500 with no
                // details, unlike the other actions.
                Log.Error($"{nameof(SaveAnnotToDB)} throw exception", ex);
                returnVal = false;
            }
            finally
            {
                // The finally block also runs when the BadRequest return leaves the try, and this
                // inner try keeps a cleanup failure from changing the response.
                try
                {
                    // Both deletes share one try, so an exception from the first one skips the
                    // second and is only logged.
                    annoUtil.DeleteFDFFile(fdfFilePath);
                    annoUtil.DeleteFDFFile(privFdfFilePath);
                }
                catch (Exception ex)
                {
                    Log.Error($"{nameof(SaveAnnotToDB)} throw exception: Failed to delete VLM template files [{fdfFilePath}/{privFdfFilePath}]", ex);
                }

            }
            // False here means either the FDF write or the database save failed, or an exception
            // was caught.
            if (returnVal)
            {
                return Ok(new { AnnotKey = annotKey, DocumentKey = documentKey });
            }
            else
            {
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        [HttpPut]
        [Route("updateAnnotDeleteColumn")]
        public async Task<IActionResult> UpdateAnnotDeleteColumn([FromBody] AnnoUpdateDeleteColummRequestModel model)
        {
            bool returnVal = false;

            try
            {
                if (!ModelState.IsValid)
                {
                    await LogErrorModelState(nameof(UpdateAnnotDeleteColumn), Log, ModelState);
                    return BadRequest(ModelState);
                }
                var vBiz = CreateVManager();

                string appType = vBiz.GetAppTypeStringValue((ApplicationType)model.ContentHis.NAppType);
                string requestor = CurrentUser.UserName;

                LMContentHistory contentHis = new LMContentHistory().GetAnnotDeleteScript(
                    model.ContentHis.AnnotKey, model.ContentHis.DocumentKey,
                    requestor, appType, model.IsFromSaved);

                // The result is returned as a 200 with a boolean body, so a false outcome is not
                // mapped to an error status.
                returnVal = vBiz.UpdateAnnotDeleteColumn(contentHis,
                    model.ContentHis.AnnotKey, appType,
                    model.LeafNodeKey, model.IsDeleted);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(UpdateAnnotDeleteColumn)} throw exception", ex);
                return InternalServer(ex);
            }

            return Ok(returnVal);
        }

        #endregion
        /// <summary>
        /// The model is bound from the query string, including the nested ContentHis keys and app
        /// type.
        /// </summary>
        [HttpDelete]
        [Route("deleteAnnot")]
        public async Task<IActionResult> DeleteAnnot([FromQuery] AnnoDeleteRequestModel model)
        {
            bool returnVal = false;
            try
            {
                if (!ModelState.IsValid)
                {
                    await LogErrorModelState(nameof(DeleteAnnot), Log, ModelState);
                    return BadRequest(ModelState);
                }
                var vBiz = CreateVManager();

                string appType = vBiz.GetAppTypeStringValue((ApplicationType)model.ContentHis.NAppType);
                string requestor = CurrentUser.UserName;

                // This builds the same delete-script history as the flag update, using the
                // IsFromSaved flag from the request.
                LMContentHistory contentHis = new LMContentHistory().GetAnnotDeleteScript(
                    model.ContentHis.AnnotKey, model.ContentHis.DocumentKey,
                    requestor, appType, model.IsFromSaved);

                returnVal = vBiz.DeleteAnnot(model.Dms, model.Volume,
                    model.InitialID, model.Version, model.ContentType, model.Author, model.Owner,
                    model.GroupName, appType, model.LeafNodeKey, contentHis);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(DeleteAnnot)} throw exception", ex);
                return InternalServer(ex);
            }

            return Ok(returnVal);
        }

        [HttpPost]
        [Route("migrateAnno")]
        public async Task<IActionResult> MigrateAnno([FromBody] AnnotationMigrateRequestModel model)
        {
            bool returnVal = false;

            try
            {

                if (!ModelState.IsValid)
                {
                    await LogErrorModelState(nameof(MigrateAnno), Log, ModelState);
                    return BadRequest(ModelState);
                }


                // The migration runs on Migrate, while VManager is used only to turn the app type
                // into its string.
                Migrate vBiz = MigrateBusiness();
                string appType = CreateVManager().GetAppTypeStringValue((ApplicationType)model.AppType);
                string requestor = CurrentUser.UserName;

                // The history links the previous object ID to the current document's object ID.
                LMContentHistory contentHis = new LMContentHistory().GetAnnotMigrateScript(
                    model.PreObjectID, model.CurDmsDoc.ObjectID,
                    requestor, appType);

                returnVal = vBiz.MigrateAnno(model.PreDmsInfo, model.CurDmsDoc,
                    model.GroupName, model.Author, model.Owner, appType, model.CurleafNodeKey, contentHis);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(MigrateAnno)} throw exception", ex);
                return InternalServer(ex);
            }

            return Ok(returnVal);
        }

        /// <summary>
        /// The factory delegates are cleared before the base class disposes.
        /// </summary>
        public override void Dispose()
        {
            CreateVManager = null;
            MigrateBusiness = null;
            base.Dispose();
        }
    }
}

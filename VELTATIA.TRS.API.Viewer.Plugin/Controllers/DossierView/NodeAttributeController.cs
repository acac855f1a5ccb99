/*
 * Serves node-level actions for the dossier outline tree: reading node attributes, opening a
 * document version, and viewing or exporting CDIS study data. Each action creates a new
 * NodeAttributeBusiness, runs its call on a task-pool thread and returns the result wrapped in
 * 200. Localized messages are looked up here through ViewerLocalizer and passed down as a
 * key-to-text dictionary, except in ViewVersion, which hands the localizer itself to the business
 * layer. Failures are logged; GetNodeAttribute reports them as a failed ApiResult with status 200,
 * the other actions as 500.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using VELTATIA.TRS.API.Viewer.Plugin.Models.CdisStudyData;
using VELTATIA.TRS.API.Viewer.Plugin.Models.NodeAttribute;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers.DossierView
{
    [Route("api/viewer/[Controller]")]
    public class NodeAttributeController : ViewerBaseController
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(NodeAttributeController));
        private Func<IDmsMetaRepository> dmsRepo;
        public NodeAttributeController(IHttpContextAccessor httpContextAccessor, Func<IDmsMetaRepository> dmsMetaRepositoryFunc)
            : base(httpContextAccessor)
        {
            dmsRepo = dmsMetaRepositoryFunc;
        }
        /// <summary>
        /// API to get the node attributes.
        /// </summary>
        /// <param name="model">Submission/module details</param>
        /// <returns>PDF file information</returns>
        [HttpPost]
        public async Task<IActionResult> GetNodeAttribute([FromBody] NodeAttributeModel model)
        {
            // The notification texts are resolved on the request thread before the work moves to
            // the task, and each dictionary key equals its resource key so the business layer can
            // look texts up by the same name; because this block sits outside the try, a failure
            // here is not turned into the ApiResult below.
            var resources = new System.Collections.Generic.Dictionary<string, string>();
            resources.Add("OutlineTree.ViewAttribute.OpenSourceFileNotCompiledWithUserMappingNotification", ViewerLocalizer["OutlineTree.ViewAttribute.OpenSourceFileNotCompiledWithUserMappingNotification"].Value);
            resources.Add("OutlineTree.ViewAttribute.OpenSourceFileCompiledWithNoUserMappingNotification", ViewerLocalizer["OutlineTree.ViewAttribute.OpenSourceFileCompiledWithNoUserMappingNotification"].Value);
            resources.Add("OutlineTree.OpenDocument.InProgress.NotMapping.NotCompile.Compile", ViewerLocalizer["OutlineTree.OpenDocument.InProgress.NotMapping.NotCompile.Compile"].Value);
            resources.Add("ELNEREN.ViewNodeAttribute.NotCompiled", ViewerLocalizer["ELNEREN.ViewNodeAttribute.NotCompiled"].Value);
            resources.Add("OutlineTree.OpenDocument.OpenSourceFileNotExistNotification", ViewerLocalizer["OutlineTree.OpenDocument.OpenSourceFileNotExistNotification"].Value);
            var business = new NodeAttributeBusiness(false);
            IActionResult result = null;
            try
            {
                // result is set inside the lambda; the await rethrows anything GetNodeAttribute
                // throws so the catch can handle it.
                await Task.Factory.StartNew(() =>
                {
                    var apResult = business.GetNodeAttribute(model, resources);
                    result = Ok(apResult);
                });
            }
            catch (Exception e)
            {
                _log.Error("GetNodeAttribute throw an error: ", e);
                // Unlike the other actions, a failure here still returns 200, with Success false
                // and the exception message in Messages, so the client receives a readable error.
                result = Ok(new VELTATIA.TRS.API.Core.Models.ApiResult
                {
                    Success = false,
                    Messages = new System.Collections.Generic.List<VELTATIA.TRS.API.Core.Models.ErrorMessage>()
                    {
                        new VELTATIA.TRS.API.Core.Models.ErrorMessage()
                        {
                            Success = false,
                            Message = e.Message
                        }
                    }
                });
            }

            return result;
        }

        /// <summary>
        /// The API to open new a primary source document's new version.
        /// Can open SourceFile, JobView (Eu only)
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpGet("view-version")]
        public async Task<IActionResult> ViewVersion([FromQuery] NodeAttributeModel model)
        {
            IActionResult result = null;
            var business = new NodeAttributeBusiness(false);
            try
            {
                // Same task-and-closure pattern as above, but any error ends in a bare 500 with no
                // message body.
                await Task.Factory.StartNew(() =>
                {
                    // The whole localizer is passed rather than a resource dictionary, so the
                    // business layer picks the texts it needs.
                    var apResult = business.ViewVersion(model, ViewerLocalizer);
                    result = Ok(apResult);
                });

                return result;
            }
            catch (Exception e)
            {
                _log.Error("ViewVersion throw an error: ", e);
                return StatusCode(500);
            }
        }

        ///<summary>
        /// to propmpt cdis excel data file, for (EMA only)
        ///</summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost("view-cdis-study-data")]
        public async Task<IActionResult> ViewCDISStudyData([FromBody] CdisStudyDataModel model, CancellationToken token)
        {
            IActionResult result = null;
            var business = new NodeAttributeBusiness(false);
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    // Resources are built inside the task here; if ViewerLocalizer is null the
                    // dictionary stays empty and the business call still runs.
                    var resources = new System.Collections.Generic.Dictionary<string, string>();
                    if (ViewerLocalizer != null)
                    {
                        resources.Add("None.Priviledge.LifeCycle", ViewerLocalizer["None.Priviledge.LifeCycle"].Value);
                        resources.Add("Invalid.LifeCycle.Document", ViewerLocalizer["Invalid.LifeCycle.Document"].Value);
                        resources.Add("Document.Duplicate", ViewerLocalizer["Document.Duplicate"].Value);
                        resources.Add("Invalid.LifeCycle.EmptyModifiedId", ViewerLocalizer["Invalid.LifeCycle.EmptyModifiedId"].Value);
                        resources.Add("Invalid.LifeCycle.Multiple", ViewerLocalizer["Invalid.LifeCycle.Multiple"].Value);
                    }
                    // The request's cancellation token is handed to the business layer; StartNew
                    // itself is not given the token, so cancellation only has effect where
                    // ViewCDISStudyData checks it.
                    var apResult = business.ViewCDISStudyData(model, token, resources);
                    result = Ok(apResult);
                });

                return result;
            }
            catch (Exception e)
            {
                _log.Error("ViewCDISStudyData throw an error: ", e);
                return StatusCode(500);
            }
        }

        ///<summary>
        /// to propmpt cdis excel data file, for (EMA only)
        ///</summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost("export-cdis")]
        public async Task<IActionResult> ExportCDIS([FromBody] CdisStudyDataModel model, CancellationToken token)
        {
            IActionResult result = null;
            var business = new NodeAttributeBusiness(false);
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    // Builds the same five lifecycle and duplicate-document texts as
                    // ViewCDISStudyData, so both actions report those cases with identical
                    // wording.
                    var resources = new System.Collections.Generic.Dictionary<string, string>();
                    if (ViewerLocalizer != null)
                    {
                        resources.Add("None.Priviledge.LifeCycle", ViewerLocalizer["None.Priviledge.LifeCycle"].Value);
                        resources.Add("Invalid.LifeCycle.Document", ViewerLocalizer["Invalid.LifeCycle.Document"].Value);
                        resources.Add("Document.Duplicate", ViewerLocalizer["Document.Duplicate"].Value);
                        resources.Add("Invalid.LifeCycle.EmptyModifiedId", ViewerLocalizer["Invalid.LifeCycle.EmptyModifiedId"].Value);
                        resources.Add("Invalid.LifeCycle.Multiple", ViewerLocalizer["Invalid.LifeCycle.Multiple"].Value);
                    }
                    // Export receives the same token and resources, and its result is returned
                    // unchanged inside 200.
                    var apResult = business.ExportCDIS(model, token, resources);
                    result = Ok(apResult);
                });

                return result;
            }
            catch (Exception e)
            {
                _log.Error("ViewCDISStudyData throw an error: ", e);
                return StatusCode(500);
            }
        }

    }
}

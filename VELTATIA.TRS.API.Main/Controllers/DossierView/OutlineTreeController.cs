/*
 * Serves the outline-tree viewer over HTTP under api/viewer/OutlineTree. Each action hands its
 * request to the injected OutlineTreeBusiness and wraps the answer in Ok. Actions that can surface
 * user-facing messages first read translated texts from the localizer inherited from
 * ViewerBaseController into a dictionary keyed by resource name, and pass that dictionary to the
 * business call. Synchronous business calls run inside Task.Factory.StartNew, set a captured local
 * inside the lambda and return it after the await. Most actions log failures through the shared
 * static logger and answer 500, but FindReferenceLeaf still answers 200; OpenRepository and
 * GetPrivOpenRFM also rewrite message text in the returned ApiResult.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Outline;
using VELTATIA.TRS.API.Viewer.Plugin.Controllers;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers;
using VELTATIA.TRS.API.Viewer.Plugin.Models.NodeAttribute;
using VELTATIA.TRS.API.Viewer.Plugin.Models.OutlineTree;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Services;
using log4net;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.Viewer.Utilities;
namespace VELTATIA.TRS.API.Main.Controllers.DossierView
{
    [Route("api/viewer/[Controller]")]
    public class OutlineTreeController : ViewerBaseController
    {
        /// <summary>
        /// Every action goes through this object; the controller itself only binds requests,
        /// gathers localized strings and turns failures into status codes.
        /// </summary>
        private readonly OutlineTreeBusiness OutlineTreeBusiness;

        /// <summary>
        /// Read only by GetPrivOpenRFM, which takes the current user's ID from it.
        /// </summary>
        private readonly ApiLoginService _apiLoginService;

        private Func<IDmsMetaRepository> _dmsMetaRepositoryFunc;

        /// <summary>
        /// Static, so one logger serves every controller instance; each catch block tags its entry
        /// with an action name.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(OutlineTreeController));
        public OutlineTreeController(IHttpContextAccessor httpContextAccessor, Func<IDmsMetaRepository> dmsMetaRepositoryFunc,
            OutlineTreeBusiness outlineTreeBusiness,ApiLoginService apiLoginService) : base(httpContextAccessor, dmsMetaRepositoryFunc)
        {
            OutlineTreeBusiness = outlineTreeBusiness;
            _dmsMetaRepositoryFunc = dmsMetaRepositoryFunc;
            _apiLoginService = apiLoginService;

        }

        #region get content for treeview
        /// <summary>
        /// No try/catch here, so an exception from the business layer leaves this action unhandled
        /// instead of becoming the logged 500 that most other actions give.
        /// </summary>
        [HttpGet("config")]
        public OutlineTreeConfigModel GetOulineTreeConfig()
        {
            return OutlineTreeBusiness.GetOulineTreeConfig();
        }
        #region check access rights for outlined view
        /// <summary>
        /// Both values come from the route: check-access/42/true gives key 42 with isECTD true. The
        /// boolean is returned as is, without Ok wrapping.
        /// </summary>
        [HttpGet("check-access/{dossierKey}/{isECTD}")]
        public bool CheckAccessDossiers(long dossierKey, bool isECTD)
        {
            return OutlineTreeBusiness.CheckAccessDossiers(dossierKey, isECTD);
        }
        #endregion
        /// <summary>
        /// Errors in this action and the other try/catch actions are logged and returned as status
        /// 500 without a body.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> GetDossier([FromBody] DossierRequestModel dossierModel, CancellationToken token)
        {
            try
            {
                // Each entry pairs a resource key with its text already translated by the
                // localizer, and the dictionary is handed to the business call. A repeated key
                // would make the initializer's Add throw, and the request would end as 500.
                var resources = new Dictionary<string, string>
                {
                  { "OutlineTree.GetDossier.InAccessible", ViewerLocalizer["OutlineTree.GetDossier.InAccessible"].Value },
                  { "Common.Error.AccessDenied", ViewerLocalizer["Common.Error.AccessDenied"].Value },
                  { "Dossier.NoSubmissionPrivilege", ViewerLocalizer["Dossier.NoSubmissionPrivilege"].Value },
                  { "OutlineTree.GetDossier.NotSupportDmsType", ViewerLocalizer["OutlineTree.GetDossier.NotSupportDmsType"].Value },
                  { "OutlineTree.GetDossier.URLInvalid", ViewerLocalizer["OutlineTree.GetDossier.URLInvalid"].Value },
                  { "OutlineTree.GetDossier.InvalidInput", ViewerLocalizer["OutlineTree.GetDossier.InvalidInput"].Value },
                  {"OutlineTree.GetDossier.UnsupportedSubmission",  ViewerLocalizer["OutlineTree.GetDossier.UnsupportedSubmission"].Value },
                  { "OutlineTree.GetDossier.DossierDuplicateNPSub", ViewerLocalizer["OutlineTree.GetDossier.DossierDuplicateNPSub"].Value },
                  { "OutlineTree.GetDossier.DossierContainNPSub", ViewerLocalizer["OutlineTree.GetDossier.DossierContainNPSub"].Value },
                  {"Dossier.NoMapping.CacheLocation", ViewerLocalizer["Dossier.NoMapping.CacheLocation"].Value},
                };

                // The two nulls are the selected node and the sequence tree, and false marks this
                // as a plain load rather than a related-sequence load; compare the true passed by
                // GetDossierRelatedSequence. A missing key (0) is passed as none, so the dossier is
                // then found by its name.
                var result = await OutlineTreeBusiness.GetDossier(dossierModel.DossierKey > 0 ? dossierModel.DossierKey.ToString() : null, dossierModel.DossierName, dossierModel.SequenceNumber,
                dossierModel.TreeView, null, null, resources, false,dossierModel.LangCode, 
                dossierModel.IsOpened, token, dossierModel.IsRefresh, dossierModel.IsTOC,dossierModel.DossierType);

                return Ok(result);
            }
            catch (Exception ex)
            {
                _log.Error("GetDossier throw an error: ", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Passes the request model and cancellation token through unchanged, with no localized
        /// resources.
        /// </summary>
        [HttpPost("intial-dossier")]
        public async Task<IActionResult> IntialDossier([FromBody] IntialDossierRequestModel requestModel, CancellationToken token)
        {
            try
            {
                var result = await OutlineTreeBusiness.IntialDossier(requestModel, token);

                return Ok(result);
            }
            catch (Exception ex)
            {
                _log.Error("GetDossier throw an error: ", ex);
                return StatusCode(500);
            }
        }
        /// <summary>
        /// Only DossierKey is read from the body, and it is sent as text. A missing key 0 therefore
        /// goes out as "0", not as the null that GetDossier passes. No cancellation token is taken.
        /// </summary>
        [HttpPost("CheckConnectionDossierXP")]
        public async Task<IActionResult> CheckConnectionDossierXP([FromBody] DossierRequestModel model)
        {


            try
            {
                var result = await OutlineTreeBusiness.CheckConnectionDossierXP(model.DossierKey.ToString());


                return Ok(result);
            }
            catch (Exception ex)
            {
                _log.Error("CheckConnectionDossierXP throw an error: ", ex);
                return StatusCode(500);
            }
        }
        /// <summary>
        /// Loads the dossier in related-sequence mode, shown by the true flag. It carries the
        /// client's selected node and sequence tree where GetDossier passes nulls, and fixes both
        /// refresh and TOC to false.
        /// </summary>
        [HttpPost("get-dossier-relatedsequence")]
        public async Task<IActionResult> GetDossierRelatedSequence(RelatedSequenceView obj,CancellationToken token)
        {
            try
            {
                // The same keys as GetDossier's set, minus Dossier.NoMapping.CacheLocation.
                var resources = new Dictionary<string, string>
                {
                  { "OutlineTree.GetDossier.InAccessible", ViewerLocalizer["OutlineTree.GetDossier.InAccessible"].Value },
                  { "Common.Error.AccessDenied", ViewerLocalizer["Common.Error.AccessDenied"].Value },
                  { "Dossier.NoSubmissionPrivilege", ViewerLocalizer["Dossier.NoSubmissionPrivilege"].Value },
                  { "OutlineTree.GetDossier.NotSupportDmsType", ViewerLocalizer["OutlineTree.GetDossier.NotSupportDmsType"].Value },
                  { "OutlineTree.GetDossier.URLInvalid", ViewerLocalizer["OutlineTree.GetDossier.URLInvalid"].Value },
                  { "OutlineTree.GetDossier.InvalidInput", ViewerLocalizer["OutlineTree.GetDossier.InvalidInput"].Value },
                  {"OutlineTree.GetDossier.UnsupportedSubmission",  ViewerLocalizer["OutlineTree.GetDossier.UnsupportedSubmission"].Value },
                  { "OutlineTree.GetDossier.DossierDuplicateNPSub", ViewerLocalizer["OutlineTree.GetDossier.DossierDuplicateNPSub"].Value },
                  { "OutlineTree.GetDossier.DossierContainNPSub", ViewerLocalizer["OutlineTree.GetDossier.DossierContainNPSub"].Value },

                };
                var result = await OutlineTreeBusiness.GetDossier(obj.dossierKey, obj.dossierName, obj.sequenceNumber, obj.treeView,obj.selectedNode, obj.sequenceTree,resources,true,obj.langcode,obj.isOpened,token,false,false,obj.dossierType);

                return Ok(result);
            }
            catch (Exception ex)
            {
                _log.Error("GetDossierRelatedSequence throw an error: ", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Awaiting StartNew ensures result is set before it is returned. If InitiateTree throws,
        /// the exception resurfaces at the await and the catch answers 500, so a null result is
        /// never returned from here.
        /// </summary>
        [HttpPost("init-tree-combobox")]
        public async Task<IActionResult> InitiateTreeCbx(RelatedSequenceTreeCombobox cbx)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    var initTreeModel = OutlineTreeBusiness.InitiateTree(cbx.treeViewType, cbx.dossierKey, cbx.isRefreshComboTree,cbx.DossierType,cbx.langcode);
                    result = Ok(initTreeModel);
                });

                return result;
            }
            catch (Exception ex)
            {
                _log.Error("InitiateTreeCbx throw an error: ", ex);
                return StatusCode(500);
            }
        }


        /// <summary>
        /// Expands one tree node for the requested page. The cancellation token reaches the
        /// business call but not StartNew, so cancelling does not stop the task from starting.
        /// </summary>
        [HttpPost("expand")]
        public async Task<IActionResult> TreeNodeExpand(ViewerExpandNodeModel model,CancellationToken token)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    // Built inside the task. If the localizer is null the dictionary stays empty,
                    // and the business call gets none of the lifecycle or duplicate-document
                    // texts.
                    var resources = new Dictionary<string, string>();
                    if (ViewerLocalizer != null)
                    {
                        resources.Add("None.Priviledge.LifeCycle", ViewerLocalizer["None.Priviledge.LifeCycle"].Value);
                        resources.Add("Invalid.LifeCycle.Document", ViewerLocalizer["Invalid.LifeCycle.Document"].Value);
                        resources.Add("Document.Duplicate", ViewerLocalizer["Document.Duplicate"].Value);
                        resources.Add("Invalid.LifeCycle.EmptyModifiedId", ViewerLocalizer["Invalid.LifeCycle.EmptyModifiedId"].Value);
                        resources.Add("Invalid.LifeCycle.Multiple", ViewerLocalizer["Invalid.LifeCycle.Multiple"].Value);
                    }


                    var dossierInfo = OutlineTreeBusiness.TreeViewNodeExpand(model.DossierKey, model.Page, model.SequenceNumber, model.WorkflowSequenceNumber, 
                        model.TreeView, model.CurrentNode, model.isTOCView,model.DossierType,model.langcode,
                        model.NextLeaf,model.WorkflowStatus,model.TransitionRule,model.IsRefresh,
                        model.RelatedSequences,token, resources,model.IsOrderDescending,model.TreeNodes);
                    result = Ok(dossierInfo);
                });

                return result;
            }
            catch (Exception ex)
            {
                _log.Error("TreeNodeExpand throw an error: ", ex);
                return StatusCode(500);
            }
        }
        #endregion

        #region Advanced search in OutlineTree

        /// <summary>
        /// Passes the search request and token through unchanged, with no localized resources.
        /// </summary>
        [HttpPost("search-content")]
        public async Task<IActionResult> GetContainSearch(SearchingContentRequest request, CancellationToken token)
        {
            try
            {
                 var res = await OutlineTreeBusiness.GetContainSearch(request, token);
                return Ok(res);
            }
            catch (Exception ex)
            {
                _log.Error("GetContainSearch throw an error: ", ex);
                return StatusCode(500);
            }
        }
        #endregion

        #region get oulinetree <=> flatbook nodes
        /// <summary>
        /// Reuses ViewerExpandNodeModel but reads only the two sequence numbers, LimitSequences,
        /// Page, TreeView, DossierKey and langcode; the other expand fields are ignored.
        /// </summary>
        [HttpPost("get-full-dossier-nodes")]
        public async Task<IActionResult> GetFullDossierNodes([FromBody] ViewerExpandNodeModel model, CancellationToken token)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    var dossierInfo = OutlineTreeBusiness.GetFullDossierNodes(model.SequenceNumber, model.WorkflowSequenceNumber, model.LimitSequences, model.Page, model.TreeView, model.DossierKey,model.langcode, token);
                    result = Ok(dossierInfo);
                });

                return result;
            }
            catch (Exception ex)
            {
                _log.Error("GetFullDossierNodes throw an error: ", ex);
                return StatusCode(500);
            }
        }
        #endregion

        #region download submission
        /// <summary>
        /// Mirrors GetDossier's arguments with two differences. It hands over the localizer itself
        /// instead of a dictionary, and it sends the key as text, so 0 becomes "0" rather than
        /// null.
        /// </summary>
        [HttpPost("download-submission")]
        public async Task<IActionResult> GetDossierToDownloadSubmission([FromBody] DossierRequestModel dossierModel, CancellationToken token)
        {
            try
            {

                var result = await OutlineTreeBusiness.GetDossierToDownloadSubmission(dossierModel.DossierKey.ToString(), dossierModel.DossierName, dossierModel.SequenceNumber,
                dossierModel.TreeView, null, null, ViewerLocalizer, false, dossierModel.LangCode, dossierModel.IsOpened, token);

                return Ok(result);
            }
            catch (Exception ex)
            {
                _log.Error("GetDossierToDownloadSubmission throw an error: ", ex);
                return StatusCode(500);
            }
        }
        #endregion
        #region view group submission data
        /// <summary>
        /// Passes the whole request model to the business call with no localization and returns its
        /// data in Ok.
        /// </summary>
        [Route("view-group-submission-data")]
        [HttpPost]
        public async Task<IActionResult> ViewGroupSubmissionData([FromBody] RequestViewGroupSubmissionModel model)
        {
            IActionResult result = null;
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    var SubmissionData = OutlineTreeBusiness.ViewGroupSubmissionData(model);
                    result = Ok(SubmissionData);

                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("ViewGroupSubmissionData throw an error: ", ex);
                return StatusCode(500);
            }
        }
        #endregion
        #region Open repository
        [HttpGet("repository-url")]
        public async Task<IActionResult> OpenRepository([FromQuery] NodeAttributeModel model)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    ApiResult sapApiResult = OutlineTreeBusiness.GetUrlRepository(model);

                    // Messages are rewritten only when the call failed and returned at least one.
                    // A successful result, or an empty list, goes back exactly as the business
                    // layer built it.
                    if (!sapApiResult.Success && sapApiResult.Messages.Count > 0)
                    {
                        // The first message's subject serves as a resource key, and its translated
                        // text is used in every branch below.
                        var messageContent = ViewerLocalizer.GetString(sapApiResult.Messages[0].MessageSubject);

                        // For these two subjects, and for any subject containing NotMapping, the
                        // translated text simply replaces the first message's Message; the rest of
                        // the list is kept.
                        if (sapApiResult.Messages[0].MessageSubject == "ELNEREN.OpenRepository.NotCompiled"||
                            sapApiResult.Messages[0].MessageSubject == "Access.Feature.error")
                        {
                            sapApiResult.Messages[0].Message = messageContent;

                        }
                        else if (sapApiResult.Messages[0].MessageSubject.Contains("NotMapping"))
                        {
                            sapApiResult.Messages[0].Message = messageContent;
                        }
                        else
                        {
                            // Any other subject's text is a format string whose {0} takes the
                            // translated subject of the second message. For example, "{0} is
                            // missing" with a second subject translating to "Node A" becomes "Node
                            // A is missing". This branch needs a second message: with only one,
                            // the index throws and the request ends as 500.
                            var node = ViewerLocalizer.GetString(sapApiResult.Messages[1].MessageSubject);

                            var messages = new List<ErrorMessage>
                            {
                                new ErrorMessage
                                {
                                    Success = false,
                                    Message = string.Format(messageContent, node),
                                    Type = MessageType.Warning,

                                }
                            };
                            // The whole list is replaced by the single formatted warning, so every
                            // original message is dropped.
                            sapApiResult.Messages = messages;
                        }
                    }
                    result = Ok(sapApiResult);
                });

                return result;
            }
            catch (Exception ex)
            {
                _log.Error("OpenRepository throw an error: ", ex);
                return StatusCode(500);
            }
        }

        #endregion

        #region check modified data is current data or not
        /// <summary>
        /// Forwards the four values unchanged and wraps the business answer in Ok.
        /// </summary>
        [HttpGet("check-modified-data")]
        public async Task<IActionResult> CheckModifiedData([FromQuery]string leafID, long dossierKey, string module, string sequenceNumber)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(OutlineTreeBusiness.CheckModifiedData(leafID, dossierKey, module, sequenceNumber));
                });

                return result;
            }
            catch (Exception ex)
            {
                _log.Error("CheckModifiedData throw an error: ", ex);
                return StatusCode(500);
            }
        }
        #endregion

        /// <summary>
        /// Gathers only the two non-primary-submission texts, a subset of GetDossier's resources.
        /// </summary>
        [Route("notify-non-primary-submission")]
        [HttpPost]
        public async Task<IActionResult> NotifyNPrSubmission(
            [FromBody] DossierRequestModel dossierModel)
        {
            IActionResult result = null;
            try
            {
                var resources = new Dictionary<string, string>
                {
                  { "OutlineTree.GetDossier.DossierDuplicateNPSub", ViewerLocalizer["OutlineTree.GetDossier.DossierDuplicateNPSub"].Value },
                  { "OutlineTree.GetDossier.DossierContainNPSub", ViewerLocalizer["OutlineTree.GetDossier.DossierContainNPSub"].Value }};

                await Task.Factory.StartNew(() =>
                {
                    var dossierResult = OutlineTreeBusiness.NotifyNPrSubmission(dossierModel, resources);
                    result = Ok(dossierResult);
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("NotifyNPrSubmission throw an error: ", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Forwards only EncryptedKey and returns the business layer's answer in Ok.
        /// </summary>
        [Route("decrypt-dossier-information")]
        [HttpPost]
        public async Task<IActionResult> DecryptDossierInfor([FromBody] DecryptDossierInformation model)
        {
            IActionResult result = null;
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    var dossier= OutlineTreeBusiness.DecryptDossierInfor(model.EncryptedKey);
                    result = Ok(dossier);
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("DecryptDossierInfor throw an error: ", ex);
                return StatusCode(500);
            }
        }
        [HttpGet]
        [Route("GetPrivOpenRFM")]
        public async Task<IActionResult> GetPrivOpenRFM([FromQuery] NodeAttributeModel model)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    // The privilege is checked for the logged-in user, whose ID comes from the
                    // login service.
                    ApiResult sapApiResult = OutlineTreeBusiness.GetPrivilegeOpenRFM(model, _apiLoginService.User.ID);
                    // Unlike OpenRepository, the first message is localized whenever one exists,
                    // on success as well as failure. Later messages keep their text.
                    if (sapApiResult.Messages.Count > 0)
                    {
                        var messageContent= ViewerLocalizer.GetString(sapApiResult.Messages[0].MessageSubject);
                        sapApiResult.Messages[0].Message = messageContent;
                    }
                    result = Ok(sapApiResult);
                });

                return result;
            }
            catch (Exception ex)
            {
                _log.Error("GetPrivOpenRFM throw an error: ", ex);
                return StatusCode(500);
            }
        }
        /// <summary>
        /// Synchronous, and pages through one dossier per call. It never answers 500: a failure is
        /// logged, and whatever result is held at that point, the default one or a filled one, is
        /// returned with 200.
        /// </summary>
        [HttpPost]
        [Route("FindReferenceLeaf")]
        public IActionResult FindReferenceLeaf([FromBody] FindReferenceLeafModel model)
        {
            var result = new FindRerefenceDocResult();
            try
            {

                // An empty leaf list skips the search and returns a default
                // FindRerefenceDocResult. A null list throws here and ends in the catch with that
                // same default result.
                if (model.ListLeafScan.Count > 0)
                {
                    // pageSize 1 makes PageDossier a 1-based index into ListDossier: PageDossier 3
                    // skips 2 and takes the third dossier. A page of 0 gives Skip(-1), which LINQ
                    // treats as skipping nothing, so the first dossier is taken.
                    int pageSize = 1;
                    int dossierPageNumber = model.PageDossier;
                    int subOfDossierPageNumber = model.PageSubmissionOfDossier;
                    var dossierContent = model.ListDossier.Skip(pageSize * (dossierPageNumber - 1)).Take(pageSize).FirstOrDefault();
                    if (dossierContent != null)
                    {
                        // Both page numbers are passed by ref, so the business call can change
                        // them. The values it leaves are sent back to the client in the result.
                        var listDocReference = OutlineTreeBusiness.FindReferenceLeaf(model.CurrentDossier, model.ListLeafScan,
                        dossierContent, ref dossierPageNumber, ref subOfDossierPageNumber);

                        result = new FindRerefenceDocResult
                        {
                            DocReferenceList = listDocReference,
                            PageDossier = dossierPageNumber,
                            PageSubmissionOfDossier = subOfDossierPageNumber
                        };
                    }
                    else
                    {
                        // When no dossier exists at the requested page, there is nothing to
                        // search, and the result carries a null list with both pages set to 0.
                        result = new FindRerefenceDocResult
                        {
                            DocReferenceList = null,
                            PageDossier = 0,
                            PageSubmissionOfDossier = 0
                        };
                    }

                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                _log.Error("FindReferenceLeaf throw an error: ", ex);
                return Ok(result);
            }


        }

        /// <summary>
        /// Hands the whole refresh request to the business layer, with the same resource set as
        /// GetDossier.
        /// </summary>
        [HttpPost("refresh-dossier")]
        public async Task<IActionResult> RefreshArchive([FromBody]RefreshDossierRequest model, CancellationToken token)
        {
            try
            {
                var resources = new Dictionary<string, string>
                {
                  { "OutlineTree.GetDossier.InAccessible", ViewerLocalizer["OutlineTree.GetDossier.InAccessible"].Value },
                  { "Common.Error.AccessDenied", ViewerLocalizer["Common.Error.AccessDenied"].Value },
                  { "Dossier.NoSubmissionPrivilege", ViewerLocalizer["Dossier.NoSubmissionPrivilege"].Value },
                  { "OutlineTree.GetDossier.NotSupportDmsType", ViewerLocalizer["OutlineTree.GetDossier.NotSupportDmsType"].Value },
                  { "OutlineTree.GetDossier.URLInvalid", ViewerLocalizer["OutlineTree.GetDossier.URLInvalid"].Value },
                  { "OutlineTree.GetDossier.InvalidInput", ViewerLocalizer["OutlineTree.GetDossier.InvalidInput"].Value },
                  {"OutlineTree.GetDossier.UnsupportedSubmission",  ViewerLocalizer["OutlineTree.GetDossier.UnsupportedSubmission"].Value },
                  { "OutlineTree.GetDossier.DossierDuplicateNPSub", ViewerLocalizer["OutlineTree.GetDossier.DossierDuplicateNPSub"].Value },
                  { "OutlineTree.GetDossier.DossierContainNPSub", ViewerLocalizer["OutlineTree.GetDossier.DossierContainNPSub"].Value },
                  {"Dossier.NoMapping.CacheLocation", ViewerLocalizer["Dossier.NoMapping.CacheLocation"].Value},
                };

                var outlineModel = await OutlineTreeBusiness.RefreshArchivedDossier(model, resources, token);

                return Ok(outlineModel);
            }
            catch (Exception ex)
            {
                _log.Error("RefreshArchive throw an error: ", ex);
                return StatusCode(500);
            }
        }
    }
}

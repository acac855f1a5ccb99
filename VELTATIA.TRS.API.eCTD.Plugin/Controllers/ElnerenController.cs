using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Exceptions;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.eCTD.Framework.Logic;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using VELTATIA.TRS.Common.Data.Interface;
using Application = VELTATIA.TRS.API.eCTD.Plugin.Business.Application;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class ElnerenController : EctdBaseController
    {
        #region Fields
        private const string MSG_INVALID = "Message.Error.Invalid";
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Func<Elneren> _getElnerenFunc;

        private Func<ITrsApplication> _trsApplication = () => PluginPackage.PluginContainer.Resolve<ITrsApplication>();
        #endregion

        #region Properties
        private Lazy<Application> _ectdApplicationLogic { get; set; }

        private Lazy<ErrorMessageHelper> _messageHelper { get; set; }

        private Func<LeafObject> _leafObjectLogicFunc { get; set; }

        #endregion
        #region Methods
        public ElnerenController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            this._getElnerenFunc = () => PluginPackage.PluginContainer.Resolve<Elneren>();
            this._ectdApplicationLogic = new Lazy<Application>(() => PluginPackage.PluginContainer.Resolve<Application>());
            this._messageHelper = new Lazy<ErrorMessageHelper>(() => PluginPackage.PluginContainer.Resolve<ErrorMessageHelper>());
            this._leafObjectLogicFunc = () => PluginPackage.PluginContainer.Resolve<LeafObject>();

        }

        [HttpPost("addElneren")]
        public async Task<IActionResult> Post([FromBody] ElnerenViewModel model)
        {
            object result = new { Need = false, NewStudyTitle = "", PlaceholderId = 0 };
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                result = await elnerenLogic.AddElneren(model);
            }
            catch (Exception exception)
            {
                Log.Error("Post throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }

            return this.Ok(result);
        }

        [HttpPut("modifyStudyTitle")]
        public async Task<IActionResult> Put([FromBody] List<ElnerenViewModel> models, [FromQuery] string newStudyTitle)
        {
            bool success = false;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                success = await elnerenLogic.ModiyStudyTitle(models, newStudyTitle);
            }
            catch (Exception exception)
            {
                Log.Error("Post throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }

            return this.Ok(success);
        }

        [HttpPost("isXlinkHrefExists")]
        public async Task<IActionResult> IsXlinkHrefExists([FromBody] ElnerenContentViewModel studyFileModel)
        {
            string result = string.Empty;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                result = await elnerenLogic.isXlinkHrefExists(studyFileModel);
            }
            catch (Exception exception)
            {
                Log.Error("IsXlinkHrefExists throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }

            return this.Ok(new string[]{result});
        }

        [HttpPost("fileExistsInOutputFolder")]
        public async Task<IActionResult> FileExistsInOutputFolder([FromBody] ElnerenContentViewModel studyFileModel)
        {
            string result = string.Empty;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                result = await elnerenLogic.FileExistsInOutputFolder(studyFileModel);
            }
            catch (Exception exception)
            {
                Log.Error("FileExistsInOutputFolder throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }

            return this.Ok(new string[] { result});
        }

        [HttpPost("fileExists")]
        public async Task<IActionResult> FileExists([FromBody] ElnerenContentViewModel studyFileModel)
        {
            string result = string.Empty;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                result = await elnerenLogic.FileExists(studyFileModel);
            }
            catch (Exception exception)
            {
                Log.Error("FileExists throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }

            return this.Ok(new string[] { result});
        }
        [HttpPost("validateSourceContentAlreadyAdded")]
        public async Task<IActionResult> ValidateSourceContentAlreadyAdded([FromBody] ElnerenContentViewModel studyFileModel)
        {
            IList<string> result = new List<string>();
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                result = await elnerenLogic.ValidateSourceContentAlreadyAdded(studyFileModel);
            }
            catch (Exception exception)
            {
                Log.Error("ValidateSourceContentAlreadyAdded throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }

            return this.Ok(result);
        }

        [HttpGet("getStudyFiles")]
        public async Task<IActionResult> GetStudyFilesAsync([FromQuery] string fullPath, [FromQuery] string region, [FromQuery] long applicationID, [FromQuery] long submissionID, [FromQuery] long selectedNodeKey, [FromQuery] StudyFileFormat studyFileFormat)
        {
            IList<ElnerenContentViewModel> result = new List<ElnerenContentViewModel>();
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                result = await elnerenLogic.GetStudyFiles(fullPath, region, applicationID, submissionID, selectedNodeKey, studyFileFormat);
            }
            catch (Exception exception)
            {
                Log.Error("GetStudyFilesAsync throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }

            return this.Ok(result);
        }

        [HttpGet("FormatStudyId")]
        public async Task<IActionResult> FormatStudyId([FromQuery] string studyId)
        {
            string result = string.Empty;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                result = await elnerenLogic.FormatStudyId(studyId);
            }
            catch (Exception exception)
            {
                Log.Error("FormatStudyId throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }

            return this.Ok(new string[] { result});
        }

        [HttpGet("FormatFolderName")]
        public async Task<IActionResult> FormatFolderName([FromQuery] string studyId)
        {
            string result = string.Empty;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                result = await elnerenLogic.FormatFolderName(studyId);
            }
            catch (Exception exception)
            {
                Log.Error("FormatFolderName throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }

            return this.Ok(new string[] { result});
        }

        [HttpGet("AllowCreateElneren/{applicationKey}/{leafNodeKey}")]
        public async Task<IActionResult> CanCreateStudy(long applicationKey, long leafNodeKey)
        {
            try
            {
                var application = await this._ectdApplicationLogic.Value.GetApplication(applicationKey);
                if (application == null)
                {
                    return BadRequest();
                }

                var leaf = application.GetLeaf(leafNodeKey);
                using var elnerenLogic = this._getElnerenFunc();
                bool isAllow = elnerenLogic.CanCreateStudyFromLeaf(leaf);
                return Ok(isAllow);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        [HttpPost("AutoElneren")]
        public async Task<IActionResult> AddStudy([FromBody] AddStudyRequestModel model)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                var application = await this._ectdApplicationLogic.Value.GetApplication(model.ApplicationKey);
                if (application == null)
                {
                    ModelState.AddModelError(nameof(model.ApplicationKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(model.ApplicationKey)));
                    return BadRequest(ModelState);
                }
                var submission = application.Submissions.Cast<ISubmission>().FirstOrDefault(x => x.ID == model.SubmissionKey);
                if (submission == null)
                {
                    ModelState.AddModelError(nameof(model.SubmissionKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(model.SubmissionKey)));
                    return BadRequest(ModelState);
                }
                var targetFolder = application.GetFolderObject(application, model.TargetFolderKey);
                if (targetFolder == null)
                {
                    ModelState.AddModelError(nameof(model.TargetFolderKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(model.TargetFolderKey)));
                    return BadRequest(ModelState);
                }
                var mainLeaf = application.GetLeaf(model.MainLeafKey);
                if (mainLeaf == null)
                {
                    ModelState.AddModelError(nameof(model.MainLeafKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(model.MainLeafKey)));
                    return BadRequest(ModelState);
                }
                using var elnerenLogic = this._getElnerenFunc();
                var elnerenMapping = elnerenLogic.GetElnerenMappingLogic(submission, model.EnableNamingCheck, model.IgnoreUnderscore);
                var fileSource = elnerenLogic.GetStudyFile(model.Filename, submission.Region);

                Hashtable contentMapping = new Hashtable();
                if (model.EctdMappings != null) {
                    foreach(var eCTDMapping in model.EctdMappings) {
                        contentMapping.Add(eCTDMapping.Name, eCTDMapping.Value);
                    }  
                }
                
                bool result = elnerenLogic.AddStudyFromLeaf(submission, targetFolder, fileSource, mainLeaf, mainLeaf.SortOrder - model.SortOrderIncrement / 2.0, elnerenMapping, contentMapping);

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        [HttpGet("AllowAssignFileTag/{applicationKey}/{leafNodeKey}")]
        public async Task<IActionResult> IsLeafValidToAssignFileTag(long applicationKey, long leafNodeKey)
        {
            try
            {
                var application = await this._ectdApplicationLogic.Value.GetApplication(applicationKey);
                if (application == null)
                {
                    ModelState.AddModelError(nameof(applicationKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(applicationKey)));
                    return BadRequest(ModelState);
                }

                var leaf = application.GetLeaf(leafNodeKey);
                if (leaf == null)
                {
                    ModelState.AddModelError(nameof(leafNodeKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(leafNodeKey)));
                    return BadRequest(ModelState);
                }

                using var elnerenLogic = this._getElnerenFunc();
                bool isValidLeaf = elnerenLogic.IsTargetLeafValidToAssignFileTag(leaf);
                return Ok(isValidLeaf);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }


        [HttpGet("filetag/{region}/{applicationKey}/{submissionKey}")]
        public async Task<IActionResult> GetFileTags(string region, long applicationKey, long submissionKey)
        {
            try
            {
                if (string.IsNullOrEmpty(region))
                {
                    ModelState.AddModelError(nameof(region), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(region)));
                    return BadRequest(ModelState);
                }

                var application = await this._ectdApplicationLogic.Value.GetApplication(applicationKey);
                if (application == null)
                {
                    ModelState.AddModelError(nameof(applicationKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(applicationKey)));
                    return BadRequest(ModelState);
                }

                var submission = application.Submissions.Cast<ISubmission>().FirstOrDefault(x => x.ID == submissionKey);
                if (submission == null)
                {
                    ModelState.AddModelError(nameof(submissionKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(submissionKey)));
                    return BadRequest(ModelState);
                }

                using var elnerenLogic = this._getElnerenFunc();
                var fileTags = await elnerenLogic.GetFileTags(region, submission);
                var models = fileTags.Select(fileTag => new Models.DescriptiveObject() { Name = fileTag.Name, Description = fileTag.Description });
                return Ok(models);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        [HttpGet("ValidateDocContentAlreadyExists/{applicationKey}/{submissionKey}/{elnerenLeafNodeKey}/{sourceLeafNodeKey}/{allowSameFile}")]
        public async Task<IActionResult> ValidateDocContentAlreadyExists(long applicationKey, long submissionKey, long elnerenLeafNodeKey, long sourceLeafNodeKey, bool allowSameFile)
        {
            try
            {
                // Get Application
                var application = await this._ectdApplicationLogic.Value.GetApplication(applicationKey);
                if (application == null)
                {
                    ModelState.AddModelError(nameof(applicationKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(applicationKey)));
                    return BadRequest(ModelState);
                }

                // Get Submission
                var submission = application.Submissions.Cast<ISubmission>().FirstOrDefault(x => x.ID == submissionKey);
                if (submission == null)
                {
                    ModelState.AddModelError(nameof(submissionKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(submissionKey)));
                    return BadRequest(ModelState);
                }

                // Get ELNEREN leaf
                var elnerenLeaf = application.GetLeaf(elnerenLeafNodeKey);
                if (elnerenLeaf == null)
                {
                    ModelState.AddModelError(nameof(elnerenLeafNodeKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(elnerenLeafNodeKey)));
                    return BadRequest(ModelState);
                }

                // Get source leaf
                var sourceLeaf = application.GetLeaf(sourceLeafNodeKey);
                if (sourceLeaf == null)
                {
                    ModelState.AddModelError(nameof(sourceLeafNodeKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(sourceLeafNodeKey)));
                    return BadRequest(ModelState);
                }

                using var elnerenLogic = this._getElnerenFunc();
                // Get Elneren
                var currentElneren = elnerenLogic.GetElnerenInfoFromStudyLeaf(elnerenLeaf, submission);
                if (currentElneren != null)
                {
                    var error = elnerenLogic.ValidateDocContentLeafAlreadyAddToElneren(sourceLeaf, currentElneren, allowSameFile);
                    if (error != null)
                    {
                        _messageHelper.Value.FormatMessage(error, EctdLocalizer, CommonLocalizer);
                    }

                    return Ok(error);
                }

                return Ok(null);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        [HttpGet("ValidateSameFileNameInElneren/{applicationKey}/{submissionKey}/{elnerenLeafNodeKey}/{sourceLeafNodeKey}")]
        public async Task<IActionResult> ValidateSameFileNameInElneren(long applicationKey, long submissionKey, long elnerenLeafNodeKey, long sourceLeafNodeKey)
        {
            try
            {
                // Get Application
                var application = await this._ectdApplicationLogic.Value.GetApplication(applicationKey);
                if (application == null)
                {
                    ModelState.AddModelError(nameof(applicationKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(applicationKey)));
                    return BadRequest(ModelState);
                }

                // Get Submission
                var submission = application.Submissions.Cast<ISubmission>().FirstOrDefault(x => x.ID == submissionKey);
                if (submission == null)
                {
                    ModelState.AddModelError(nameof(submissionKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(submissionKey)));
                    return BadRequest(ModelState);
                }

                // Get ELNEREN leaf
                var elnerenLeaf = application.GetLeaf(elnerenLeafNodeKey);
                if (elnerenLeaf == null)
                {
                    ModelState.AddModelError(nameof(elnerenLeafNodeKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(elnerenLeafNodeKey)));
                    return BadRequest(ModelState);
                }

                // Get source leaf
                var sourceLeaf = application.GetLeaf(sourceLeafNodeKey);
                if (sourceLeaf == null)
                {
                    ModelState.AddModelError(nameof(sourceLeafNodeKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(sourceLeafNodeKey)));
                    return BadRequest(ModelState);
                }

                using var elnerenLogic = this._getElnerenFunc();
                // Get Elneren
                var currentElneren = elnerenLogic.GetElnerenInfoFromStudyLeaf(elnerenLeaf, submission);
                if (currentElneren != null)
                {
                    var error = elnerenLogic.ValidateFileNameAlreadyExistsInElneren(sourceLeaf, currentElneren);
                    if (error != null)
                    {
                        _messageHelper.Value.FormatMessage(error, EctdLocalizer, CommonLocalizer);
                    }

                    return Ok(error);
                }

                return Ok(null);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        [HttpGet("ValidateFileTagAlreadyAssigned/{applicationKey}/{docContentLeafNodeKey}")]
        public async Task<IActionResult> ValidateFileTagAlreadyAssigned(long applicationKey, long docContentLeafNodeKey, [FromQuery] string fileTag)
        {
            try
            {
                // Get Application
                var application = await this._ectdApplicationLogic.Value.GetApplication(applicationKey);
                if (application == null)
                {
                    ModelState.AddModelError(nameof(applicationKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(applicationKey)));
                    return BadRequest(ModelState);
                }

                // Get the leaf to validate FileTag
                var docContentLeaf = application.GetLeaf(docContentLeafNodeKey);
                if (docContentLeaf == null)
                {
                    ModelState.AddModelError(nameof(docContentLeafNodeKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(docContentLeafNodeKey)));
                    return BadRequest(ModelState);
                }

                using var elnerenLogic = this._getElnerenFunc();
                // Validate whether FileTag is already assigned or not
                var error = elnerenLogic.ValidateFileTagAlreadyAssigned(docContentLeaf, fileTag);
                if (error != null)
                {
                    _messageHelper.Value.FormatMessage(error, EctdLocalizer, CommonLocalizer);
                }

                return Ok(error);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        [HttpGet("ValidateSiteIdAlreadyAssigned/{applicationKey}/{docContentLeafNodeKey}")]
        public async Task<IActionResult> ValidateSiteIdAlreadyAssigned(long applicationKey, long docContentLeafNodeKey, [FromQuery] string siteId)
        {
            try
            {
                // Get Application
                var application = await this._ectdApplicationLogic.Value.GetApplication(applicationKey);
                if (application == null)
                {
                    ModelState.AddModelError(nameof(applicationKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(applicationKey)));
                    return BadRequest(ModelState);
                }

                // Get the leaf to validate SiteId
                var docContentLeaf = application.GetLeaf(docContentLeafNodeKey);
                if (docContentLeaf == null)
                {
                    ModelState.AddModelError(nameof(docContentLeafNodeKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(docContentLeafNodeKey)));
                    return BadRequest(ModelState);
                }

                using var elnerenLogic = this._getElnerenFunc();
                // Validate whether SiteId is already assigned or not
                var error = elnerenLogic.ValidateSiteIdAlreadyAssigned(docContentLeaf, siteId);
                if (error != null)
                {
                    _messageHelper.Value.FormatMessage(error, EctdLocalizer, CommonLocalizer);
                }

                return Ok(error);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        [HttpGet("ValidateSiteId")]
        public IActionResult ValidateSiteId([FromQuery] string siteId)
        {
            try
            {
                using var elnerenLogic = this._getElnerenFunc();
                var error = elnerenLogic.ValidateSiteId(siteId);
                if (error != null)
                {
                    _messageHelper.Value.FormatMessage(error, EctdLocalizer, CommonLocalizer);
                }

                return Ok(error);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }
        [HttpPost("AssignElneren")]
        public async Task<IActionResult> AssignToStudy([FromBody] AssignToStudyRequestModel requestModel)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                AssignToStudyResponseModel response = null;

                // Get Application
                var application = await this._ectdApplicationLogic.Value.GetApplication(requestModel.ApplicationKey);
                if (application == null)
                {
                    ModelState.AddModelError(nameof(requestModel.ApplicationKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(requestModel.ApplicationKey)));
                    return BadRequest(ModelState);
                }

                // Get Submission
                var submission = application.Submissions.Cast<ISubmission>().FirstOrDefault(x => x.ID == requestModel.SubmissionKey);
                if (submission == null)
                {
                    ModelState.AddModelError(nameof(requestModel.SubmissionKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(requestModel.SubmissionKey)));
                    return BadRequest(ModelState);
                }

                // Get ELNEREN leaf
                var elnerenLeaf = application.GetLeaf(requestModel.StudyNodeKey);
                if (elnerenLeaf == null)
                {
                    ModelState.AddModelError(nameof(requestModel.StudyNodeKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(requestModel.StudyNodeKey)));
                    return BadRequest(ModelState);
                }

                // Get Source leaf
                var sourceLeaf = application.GetLeaf(requestModel.SourceLeafNodeKey);
                if (sourceLeaf == null)
                {
                    ModelState.AddModelError(nameof(requestModel.SourceLeafNodeKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(requestModel.SourceLeafNodeKey)));
                    return BadRequest(ModelState);
                }

                using var elnerenLogic = this._getElnerenFunc();
                // Get Elneren
                var currentElneren = elnerenLogic.GetElnerenInfoFromStudyLeaf(elnerenLeaf, submission);
                if (currentElneren != null)
                {
                    ILeafObject docContentLeaf = null;
                    ErrorMessage error = null;
                    try
                    {
                        // Call business to assign documentContentLeaf to ELNEREN
                        docContentLeaf = await elnerenLogic.AssignToStudy(sourceLeaf, currentElneren, requestModel.AllowSameFile,
                                        requestModel.AcceptAssignToOtherELNEREN, requestModel.AcceptSameFileNameInELNEREN);
                    }
                    catch (ErrorMessageException e)
                    {
                        error = e.ErrorMessage;
                        _messageHelper.Value.FormatMessage(error, EctdLocalizer, CommonLocalizer);
                    }

                    // Create response
                    response = new AssignToStudyResponseModel
                    {
                        StudyID = currentElneren.StudyID,
                        StudyTitle = currentElneren.Title,
                        StudyLeafKey = currentElneren.StudyLeaf.ID,
                        StudyNodeGroupKey = currentElneren.NodeGroup.ID,
                        ErrorMessage = error
                    };

                    if (docContentLeaf != null)
                    {
                        response.DocContentLeafKey = docContentLeaf.ID;
                        response.DocContentTitle = docContentLeaf.Title;
                        response.FileTag = docContentLeaf.FileTag;
                        response.SiteId = docContentLeaf.SiteId;
                        response.Href = docContentLeaf.ReferenceLeaf.HRef;
                    }
                }


                return Ok(response);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        [HttpPost("AssignFileTag")]
        public async Task<IActionResult> AssignFileTag([FromBody] AssignFileTagRequestModel requestModel)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                AssignFileTagResponseModel response = null;

                // Get Application
                var application = await this._ectdApplicationLogic.Value.GetApplication(requestModel.ApplicationKey);
                if (application == null)
                {
                    ModelState.AddModelError(nameof(requestModel.ApplicationKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(requestModel.ApplicationKey)));
                    return BadRequest(ModelState);
                }

                // Get Submission
                var submission = application.Submissions.Cast<ISubmission>().FirstOrDefault(x => x.ID == requestModel.SubmissionKey);
                if (submission == null)
                {
                    ModelState.AddModelError(nameof(requestModel.SubmissionKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(requestModel.SubmissionKey)));
                    return BadRequest(ModelState);
                }

                // Get ELNEREN leaf
                var elnerenLeaf = application.GetLeaf(requestModel.StudyNodeKey);
                if (elnerenLeaf == null)
                {
                    ModelState.AddModelError(nameof(requestModel.StudyNodeKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(requestModel.StudyNodeKey)));
                    return BadRequest(ModelState);
                }

                // Get Target leaf that needs to be assigned with FileTag and SiteId
                var docContentLeaf = application.GetLeaf(requestModel.DocContentLeafNodeKey);
                if (docContentLeaf == null)
                {
                    ModelState.AddModelError(nameof(requestModel.DocContentLeafNodeKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(requestModel.DocContentLeafNodeKey)));
                    return BadRequest(ModelState);
                }

                using var elnerenLogic = this._getElnerenFunc();
                // Get Elneren
                var currentElneren = elnerenLogic.GetElnerenInfoFromStudyLeaf(elnerenLeaf, submission);
                if (currentElneren != null)
                {
                    bool isSuccess = false;
                    ErrorMessage error = null;
                    try
                    {
                        // Call business to assign FileTag and SiteId to DocumentContentLeaf
                        isSuccess = await elnerenLogic.AssignFileTagToDocContentLeaf(currentElneren, docContentLeaf,
                                        requestModel.FileTag, requestModel.SiteId,
                                        requestModel.AcceptOverwriteFileTag, requestModel.AcceptOverwriteSiteId);
                    }
                    catch (ErrorMessageException e)
                    {
                        isSuccess = false;
                        error = e.ErrorMessage;
                        _messageHelper.Value.FormatMessage(error, EctdLocalizer, CommonLocalizer);
                    }

                    // Create response
                    response = new AssignFileTagResponseModel { IsSuccess = isSuccess, ErrorMessage = error };
                }


                return Ok(response);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        [HttpGet("GetStudyInformation/{applicationKey}/{submissionKey}/{leafNodeKey}")]
        public async Task<IActionResult> GetStudyInformation(long applicationKey, long submissionKey, long leafNodeKey)
        {
            // Set default value returned
            ElnerenViewModel elneren = null;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                elneren = await elnerenLogic.GetStudyLeaf(applicationKey, submissionKey, leafNodeKey);
            }
            catch (Exception exception)
            {
                Log.Error("GetStudyInformation throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }

            return this.Ok(elneren);
        }

        [HttpPut("modifyElnerenInformation")]
        public async Task<IActionResult> ModifyElnerenInformation([FromBody] ElnerenViewModel model)
        {
            bool success = false;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                success = await elnerenLogic.ModifyStudyLeaf(model);
            }
            catch (Exception exception)
            {
                Log.Error("ModifyElnerenInformation throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }

            return this.Ok(success);
        }


        [HttpGet("CheckStudyIdExists/{applicationKey}/{submissionKey}/{folderObjectId}")]
        public async Task<IActionResult> CheckStudyIdExists(long applicationKey, long submissionKey, long folderObjectId, [FromQuery] string studyId = null)
        {
            bool result = false;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                result = await elnerenLogic.CheckStudyIdExists(applicationKey, submissionKey, Math.Abs(folderObjectId), studyId);
            }
            catch (Exception exception)
            {
                Log.Error("CheckStudyIdExists throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }

            return this.Ok(result);
        }

        [HttpGet("GetCategory/{applicationKey}/{submissionKey}/{folderNodeKey}")]
        public async Task<IActionResult> GetCategory(long applicationKey, long submissionKey, long folderNodeKey)
        {
            // Set default value returned
            ElnerenCategoryViewModel[] categories = null;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                // Call GetCategory
                categories = await elnerenLogic.GetCategory(applicationKey, submissionKey, folderNodeKey);
            }
            catch (Exception exception)
            {
                Log.Error("GetCategory throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }

            return this.Ok(categories);
        }

        #region CheckIn006 - Get Category by Id

        [HttpGet("GetCategoryForElneren/{applicationKey}/{submissionKey}/{leafNodeKey}")]
        public async Task<IActionResult> GetCategoryForElneren(long applicationKey, long submissionKey, long leafNodeKey)
        {
            // Set default value returned
            ElnerenCategoryViewModel[] categories = null;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                // Call GetCategoryForElneren
                categories = await elnerenLogic.GetCategoryForElneren(applicationKey, submissionKey, leafNodeKey);
            }
            catch (Exception exception)
            {
                Log.Error("GetCategoryForElneren throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }

            return this.Ok(categories);
        }

        [HttpGet("GetValueForCategory/{applicationKey}/{submissionKey}/{category}/{folderNodeKey}")]
        public async Task<IActionResult> GetValueForCategory(long applicationKey, long submissionKey, string category, long folderNodeKey)
        {
            try
            {
                // Set default value returned
                ElnerenValueViewModel[] values = null;
                using var elnerenLogic = this._getElnerenFunc();
                try
                {
                    // Call GetValueForCategory
                    values = await elnerenLogic.GetValueForCategory(applicationKey, submissionKey, category, folderNodeKey);
                }
                catch (Exception exception)
                {
                    Log.Error("GetValueForCategory throw exception", exception);
                    return this.StatusCode(StatusCodes.Status500InternalServerError);
                }

                return this.Ok(values);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex);

                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        #endregion

        #region CheckIn007 - Save Category
        [HttpPut("UpdateCategoryForElneren/{applicationKey}/{submissionKey}/{leafNodeKey}")]
        public async Task<IActionResult> UpdateCategoryForElneren(long applicationKey, long submissionKey, long leafNodeKey, [FromBody] ElnerenCategoryViewModel[] categories)
        {
            bool result = false;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                result = await elnerenLogic.UpdateCategoryForElneren(applicationKey, submissionKey, leafNodeKey, categories);
            }
            catch (Exception exception)
            {
                Log.Error("UpdateCategoryForElneren throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }

            return this.Ok(result);
        }

        [HttpPost("AddCategoryForElneren/{applicationKey}/{submissionKey}/{leafNodeKey}")]
        public async Task<IActionResult> AddCategoryForElneren(long applicationKey, long submissionKey, long leafNodeKey, [FromBody] ElnerenCategoryViewModel[] categories)
        {
            bool result = false;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                result = await elnerenLogic.AddCategoryForElneren(applicationKey, submissionKey, leafNodeKey, categories);
            }
            catch (Exception exception)
            {
                Log.Error("AddCategoryForElneren throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }

            return this.Ok(result);
        }

        [HttpPost("CheckCategoryIsExisted/{applicationKey}/{submissionKey}/{leafNodeKey}")]
        public async Task<IActionResult> CheckCategoryIsExisted(long applicationKey, long submissionKey, long leafNodeKey, [FromBody] ElnerenCategoryViewModel[] categories)
        {
            bool result = false;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                result = await elnerenLogic.CheckCategoryIsExisted(applicationKey, submissionKey, leafNodeKey, categories);
            }
            catch (Exception exception)
            {
                Log.Error("CheckCategoryIsExisted throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }

            return this.Ok(result);
        }
        #endregion

        #region CheckIn008 - Get List document contents
        [HttpGet("GetDocumentContents/{applicationKey}/{submissionKey}/{leafNodeKey}/{autoSort}")]
        public async Task<IActionResult> GetDocumentContents(long applicationKey, long submissionKey, long leafNodeKey, bool autoSort)
        {
            // Set default value returned
            ElnerenContentViewModel[] documentContents = null;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                // Call GetDocumentContents
                documentContents = await elnerenLogic.GetDocumentContents(applicationKey, submissionKey, leafNodeKey, autoSort);
            }
            catch (Exception exception)
            {
                Log.Error("GetDocumentContents throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }

            return this.Ok(documentContents);
        }
        #endregion
        [HttpGet("CheckElnerenIsRequired/{applicationKey}/{submissionKey}")]
        public async Task<IActionResult> CheckElnerenIsRequired(long applicationKey, long submissionKey)
        {
            bool result = false;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                // Call CheckElnerenIsRequired
                result = await elnerenLogic.CheckElnerenIsRequired(applicationKey, submissionKey);
            }
            catch (Exception exception)
            {
                Log.Error("CheckElnerenIsRequired throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }

            return this.Ok(result);
        }

        [HttpGet("CanEditElneren/{applicationKey}/{submissionKey}/{leafNodeKey}")]
        public async Task<IActionResult> CanEditElneren(long applicationKey, long submissionKey, long leafNodeKey)
        {
            bool result = false;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                // Call CanEditElneren
                result = await elnerenLogic.CanEditElnerenAsync(applicationKey, submissionKey, leafNodeKey);
            }
            catch (Exception exception)
            {
                Log.Error("CanEditElneren throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }

            return this.Ok(result);
        }

        [HttpPut("modifyDocumentContentSortOrder")]
        public async Task<IActionResult> ModifyDocumentContentSortOrder([FromBody] ElnerenContentViewModel model)
        {
            bool success = false;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                success = await elnerenLogic.ModifyDocumentContentSortOrder(model);
            }
            catch (Exception exception)
            {
                Log.Error("ModifyDocumentContentSortOrder throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }

            return this.Ok(success);
        }

        [HttpPost("addAuditElnerenModified")]
        public async Task<IActionResult> AddAuditElnerenModified([FromBody] ElnerenViewModel model)
        {
            bool success = false;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                success = await elnerenLogic.AddAuditElnerenModified(model);
            }
            catch (Exception exception)
            {
                Log.Error("AddAuditElnerenModified throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }

            return this.Ok(success);
        }

        [HttpPost("validateDocumentContent")]
        public async Task<IActionResult> ValidateDocumentContent([FromBody] ElnerenViewModel model)
        {
            bool success = false;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                success = await elnerenLogic.ValidateDocumentContent(model);
            }
            catch (Exception exception)
            {
                Log.Error("ValidateDocumentContent throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }

            return this.Ok(success);
        }
        [HttpPut("UpdateDocumentContent/{applicationKey}/{submissionKey}/{leafNodeKey}")]
        public async Task<IActionResult> UpdateDocumentContent(long applicationKey, long submissionKey, long leafNodeKey, [FromBody] ElnerenContentViewModel[] documentContents)
        {
            bool result = false;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                result = await elnerenLogic.UpdateDocumentContent(applicationKey, submissionKey, leafNodeKey, documentContents);
            }
            catch (Exception exception)
            {
                Log.Error("UpdateDocumentContent throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }

            return this.Ok(result);
        }

        [HttpPut("UpdateFileTag/{applicationKey}/{submissionKey}/{leafNodeKey}")]
        public async Task<IActionResult> UpdateFileTag(long applicationKey, long submissionKey, long leafNodeKey, [FromBody] ElnerenContentViewModel[] documentContents)
        {
            bool result = false;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                result = await elnerenLogic.UpdateFileTag(applicationKey, submissionKey, leafNodeKey, documentContents);
            }
            catch (Exception exception)
            {
                Log.Error("UpdateFileTag throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }

            return this.Ok(result);
        }

        [HttpGet("GetElnerenFromDocContentRefLeaf/{applicationKey}/{submissionKey}/{leafNodeKey}")]
        public async Task<IActionResult> GetElnerenLeafFromDocContentReferenceLeaf(long applicationKey, long submissionKey, long leafNodeKey)
        {
            try
            {
                // Get Application
                var application = await this._ectdApplicationLogic.Value.GetApplication(applicationKey);
                if (application == null)
                {
                    ModelState.AddModelError(nameof(applicationKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(applicationKey)));
                    return BadRequest(ModelState);
                }

                // Get Submission
                var submission = application.Submissions.Cast<ISubmission>().FirstOrDefault(x => x.ID == submissionKey);
                if (submission == null)
                {
                    ModelState.AddModelError(nameof(submissionKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(submissionKey)));
                    return BadRequest(ModelState);
                }

                // Get leaf
                var leaf = application.GetLeaf(leafNodeKey);
                if (leaf == null)
                {
                    ModelState.AddModelError(nameof(leafNodeKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(leafNodeKey)));
                    return BadRequest(ModelState);
                }
                IElneren elneren;
                using var elnerenLogic = this._getElnerenFunc();
                // Get Elneren
                elneren = elnerenLogic.GetElnerenFromDocContentReferenceLeaf(leaf, submission);
                if (elneren != null)
                {
                    var elnerenModel = new ElnerenViewModel
                    {
                        Id = elneren.ID,
                        StudyID = elneren.StudyID,
                        StudyTitle = elneren.Title,
                        FolderObjectID = elneren.StudyLeaf.FolderNodeKey,
                    };
                    return Ok(elnerenModel);
                }

                return Ok(null);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        [HttpPost("LifecycleElneren")]
        public async Task<IActionResult> CreateLifeCyleElneren([FromBody] LeafObjectRequestModel model)
        {
            try
            {
                // Get Application
                var application = await this._ectdApplicationLogic.Value.GetApplication(model.ApplicationKey);
                if (application == null)
                {
                    ModelState.AddModelError(nameof(model.ApplicationKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(model.ApplicationKey)));
                    return BadRequest(ModelState);
                }
                var submission = application.Submissions.Cast<ISubmission>().FirstOrDefault(x => x.ID == model.SubmissionKey);
                if (submission == null)
                {
                    ModelState.AddModelError(nameof(model.SubmissionKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(model.SubmissionKey)));
                    return BadRequest(ModelState);
                }

                var leaf = application.GetLeaf(model.LeafNodeKey);
                if (leaf == null)
                {
                    ModelState.AddModelError(nameof(model.LeafNodeKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(model.LeafNodeKey)));
                    return BadRequest(ModelState);
                }
                using var elnerenLogic = this._getElnerenFunc();
                CreateLifeCycleElnerenResultModel resultModel = elnerenLogic.CreateLifecycleELNEREN(submission, leaf);
                if (resultModel?.Message != null)
                {
                    _messageHelper.Value.FormatMessage(resultModel.Message, EctdLocalizer, CommonLocalizer);
                }

                return Ok(resultModel);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        [HttpGet("StudyLeaf/{applicationKey}/{submissionKey}/{studyId}")]
        public async Task<IActionResult> GetElnerenLeafFromStudyID(long applicationKey, long submissionKey, string studyId)
        {
            try
            {
                // Get Application
                var application = await this._ectdApplicationLogic.Value.GetApplication(applicationKey);
                if (application == null)
                {
                    ModelState.AddModelError(nameof(applicationKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(applicationKey)));
                    return BadRequest(ModelState);
                }

                // Get Submission
                var submission = application.Submissions.Cast<ISubmission>().FirstOrDefault(x => x.ID == submissionKey);
                if (submission == null)
                {
                    ModelState.AddModelError(nameof(submissionKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(submissionKey)));
                    return BadRequest(ModelState);
                }

                ILeafObject leaf;
                using var elnerenLogic = this._getElnerenFunc();
                // Get leaf
                leaf = elnerenLogic.GetStudyLeafInSubmission(submission, studyId);
                if (leaf != null)
                {
                    using var leafObjectLogic = this._leafObjectLogicFunc();
                    var leafObject = await leafObjectLogic.ToModel(leaf);
                    return Ok(leafObject);
                }

                return Ok(null);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        [HttpGet("DocContent/{applicationKey}/{submissionKey}/{sourceLeafKey}")]
        public async Task<IActionResult> GetDocContentLeaf(long applicationKey, long submissionKey, long sourceLeafKey)
        {
            try
            {
                // Get Application
                var application = await this._ectdApplicationLogic.Value.GetApplication(applicationKey);
                if (application == null)
                {
                    ModelState.AddModelError(nameof(applicationKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(applicationKey)));
                    return BadRequest(ModelState);
                }

                // Get Submission
                var submission = application.Submissions.Cast<ISubmission>().FirstOrDefault(x => x.ID == submissionKey);
                if (submission == null)
                {
                    ModelState.AddModelError(nameof(submissionKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(submissionKey)));
                    return BadRequest(ModelState);
                }

                // Get sourceLeaf
                var sourceLeaf = application.GetLeaf(sourceLeafKey);
                if (sourceLeaf == null)
                {
                    ModelState.AddModelError(nameof(sourceLeafKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(sourceLeafKey)));
                    return BadRequest(ModelState);
                }

                ILeafObject leaf;
                using var elnerenLogic = this._getElnerenFunc();
                // Get leaf
                leaf = elnerenLogic.GetDocContentLeaf(submission, sourceLeaf);
                if (leaf != null)
                {
                    var elnerenModel = new DocContentLeafViewModel
                    {
                        ID = leaf.ID,
                        FileTag = leaf.FileTag,
                        SiteId = leaf.SiteId,
                    };
                    return Ok(elnerenModel);
                }

                return Ok(null);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        [HttpGet("GetAllStfs/{applicationKey}/{submissionKey}")]
        public async Task<IActionResult> GetAllStfs(long applicationKey, long submissionKey, CancellationToken token)
        {
            // Set default value returned
            ElnerenViewModel[] stfs = null;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                stfs = await elnerenLogic.GetAllStfs(applicationKey, submissionKey, token);
            }
            catch (Exception exception)
            {
                Log.Error("GetAllStfs throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }
            return this.Ok(stfs);
        }

        [HttpPost("AddToElneren")]
        public async Task<IActionResult> AddToElneren([FromBody] ElnerenContentViewModel documentContent)
        {
            bool success = false;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                success = await elnerenLogic.AddToElneren(documentContent);
            }
            catch (Exception exception)
            {
                Log.Error("AddToElneren throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }
            return this.Ok(success);
        }

        [HttpPost("AddToElnerenWithListDocument")]
        public async Task<IActionResult> AddToElnerenWithListDocument([FromBody] ElnerenContentViewModel[] documentContents)
        {
            bool success = false;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                foreach (var content in documentContents)
                {
                    success = await elnerenLogic.AddToElneren(content);
                }

            }
            catch (Exception exception)
            {
                Log.Error("AddToElnerenWithListDocument throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }
            return this.Ok(success);
        }

        [HttpGet("getSameDocumentInElneren/{applicationKey}/{submissionKey}/{documentLeafId}/{studyLeafId}")]
        public async Task<IActionResult> GetSameDocumentInElneren(long applicationKey, long submissionKey, long documentLeafId, long studyLeafId)
        {
            // Set default value returned 
            ElnerenContentViewModel elnerenContent = null;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                // Call GetSameDocumentInElneren
                elnerenContent = await elnerenLogic.GetSameDocumentInElneren(applicationKey, submissionKey, documentLeafId, studyLeafId);
            }
            catch (Exception exception)
            {
                Log.Error("GetSameDocumentInElneren throw exception", exception);
                // Return status code 500
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }
            return this.Ok(elnerenContent);
        }

        [HttpGet("checkDocumentReferenced/{applicationKey}/{submissionKey}/{documentLeafId}")]
        public async Task<IActionResult> CheckDocumentReferenced(long applicationKey, long submissionKey, long documentLeafId)
        {
            // Set default value returned
            bool result = false;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                // Call CheckDocumentReferenced
                result = await elnerenLogic.CheckDocumentReferenced(applicationKey, submissionKey, documentLeafId);
            }
            catch (Exception exception)
            {
                Log.Error("CheckDocumentReferenced throw exception", exception);
                // Return status code 500
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }
            return this.Ok(result);
        }

        [HttpGet("getLeafObjectSameReferenceHref/{applicationKey}/{submissionKey}/{documentLeafId}/{studyLeafId}")]
        public async Task<IActionResult> GetLeafObjectSameReferenceHref(long applicationKey, long submissionKey, long documentLeafId, long studyLeafId)
        {
            // Set default value returned
            ElnerenContentViewModel result = null;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                // Call GetLeafObjectSameReferenceHref
                result = await elnerenLogic.GetLeafObjectSameReferenceHref(applicationKey, submissionKey, documentLeafId, studyLeafId);
            }
            catch (Exception exception)
            {
                Log.Error("GetLeafObjectSameReferenceHref throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }

            return this.Ok(result);
        }

        [HttpPost("addPlaceholderElneren")]
        public async Task<IActionResult> AddPlaceholderElneren([FromBody] ElnerenViewModel model)
        {
            // Set default value returned
            ElnerenViewModel result = null;
            using var elnerenLogic = this._getElnerenFunc();
            try
            {
                // Call AddPlaceholderstf
                result = await elnerenLogic.AddPlaceholderElneren(model);
            }
            catch (Exception exception)
            {
                Log.Error("AddPlaceholderElneren throw exception", exception);
                return this.StatusCode(StatusCodes.Status500InternalServerError);
            }

            return this.Ok(result);
        }

        #region Import Placeholder Elneren Template
        [HttpPost("checkImportStudyTemplateValid")]
        public async Task<IActionResult> CheckImportStudyTemplateValid(ElnerenViewModel model)
        {
            try
            {
                using var elnerenLogic = this._getElnerenFunc();
                Dictionary<string, string> messageXML = new Dictionary<string, string>
                {
                    { "Placeholder.Import.Template.CurrenteCTDSubmission.NotFound", EctdLocalizer["Placeholder.Import.Template.CurrenteCTDSubmission.NotFound"].Value},
                    { "PlaceholderElneren.Import.Template.InvalidXml", EctdLocalizer["PlaceholderElneren.Import.Template.InvalidXml"].Value },
                    { "PlaceholderElneren.Import.Template.InvalidPlaceholderXml", EctdLocalizer["PlaceholderElneren.Import.Template.InvalidPlaceholderXml"].Value },
                    { "PlaceholderElneren.Import.Template.InvalidType", EctdLocalizer["PlaceholderElneren.Import.Template.InvalidType"].Value },
                    { "Placeholder.Import.Template.ELNERENTemplate.NotAvailable", EctdLocalizer["Placeholder.Import.Template.ELNERENTemplate.NotAvailable"].Value },
                    { "PlaceholderElneren.Import.Template.ElnerenNotSupported", EctdLocalizer["PlaceholderElneren.Import.Template.ElnerenNotSupported"].Value },
                    { "PlaceholderElneren.Import.Template.ImportPlaceholderElnerenNotSupported", EctdLocalizer["PlaceholderElneren.Import.Template.ImportPlaceholderElnerenNotSupported"].Value },
                    { "PlaceholderElneren.Import.Template.ImportPlaceholderElnerenFailed", EctdLocalizer["PlaceholderElneren.Import.Template.ImportPlaceholderElnerenFailed"].Value },
                    { "PlaceholderElneren.Import.Template.ImportPlaceholderElnerenSuccess", EctdLocalizer["PlaceholderElneren.Import.Template.ImportPlaceholderElnerenSuccess"].Value },
                    { "PlaceholderElneren.Import.Template.ImportPlaceholderElnerenFailedXml", EctdLocalizer["PlaceholderElneren.Import.Template.ImportPlaceholderElnerenFailedXml"].Value }
                };
                var result = await elnerenLogic.CheckImportStudyTemplateValid(model, messageXML);
                return Ok(result);
            }
            catch (Exception exception)
            {
                Log.Error("CheckImportStudyTemplateValid throw exception", exception);
                return InternalServer(exception);
            }
        }

        [HttpPost("importStudyPlaceholderTemplate")]
        public async Task<IActionResult> ImportStudyPlaceholderTemplate(ElnerenViewModel model)
        {
            try
            {
                using var elnerenLogic = this._getElnerenFunc();
                Dictionary<string, string> messageXML = new Dictionary<string, string>
                {
                    { "Placeholder.Import.Template.CurrenteCTDSubmission.NotFound", EctdLocalizer["Placeholder.Import.Template.CurrenteCTDSubmission.NotFound"].Value},
                    { "PlaceholderElneren.Import.Template.InvalidXml", EctdLocalizer["PlaceholderElneren.Import.Template.InvalidXml"].Value },
                    { "PlaceholderElneren.Import.Template.InvalidPlaceholderXml", EctdLocalizer["PlaceholderElneren.Import.Template.InvalidPlaceholderXml"].Value },
                    { "PlaceholderElneren.Import.Template.InvalidType", EctdLocalizer["PlaceholderElneren.Import.Template.InvalidType"].Value },
                    { "Placeholder.Import.Template.ELNERENTemplate.NotAvailable", EctdLocalizer["Placeholder.Import.Template.ELNERENTemplate.NotAvailable"].Value },
                    { "PlaceholderElneren.Import.Template.ElnerenNotSupported", EctdLocalizer["PlaceholderElneren.Import.Template.ElnerenNotSupported"].Value },
                    { "PlaceholderElneren.Import.Template.ImportPlaceholderElnerenNotSupported", EctdLocalizer["PlaceholderElneren.Import.Template.ImportPlaceholderElnerenNotSupported"].Value },
                    { "PlaceholderElneren.Import.Template.ImportPlaceholderElnerenFailed", EctdLocalizer["PlaceholderElneren.Import.Template.ImportPlaceholderElnerenFailed"].Value },
                    { "PlaceholderElneren.Import.Template.ImportPlaceholderElnerenSuccess", EctdLocalizer["PlaceholderElneren.Import.Template.ImportPlaceholderElnerenSuccess"].Value },
                    { "PlaceholderElneren.Import.Template.ImportPlaceholderElnerenFailedXml", EctdLocalizer["PlaceholderElneren.Import.Template.ImportPlaceholderElnerenFailedXml"].Value }
                };
                var result = await elnerenLogic.ImportStudyPlaceholderTemplate(model, messageXML);
                return Ok(result);
            }
            catch (Exception exception)
            {
                Log.Error("ImportStudyPlaceholderTemplate throw exception", exception);
                return InternalServer(exception);
            }
        }
        #endregion

        [HttpPut("RemoveDocumentContents/{applicationKey}/{submissionKey}/{leafNodeKeys}")]
        public async Task<IActionResult> RemoveDocumentContents(long applicationKey, long submissionKey, string leafNodeKeys)
        {
            IEnumerable<long> removedLeafKeys = null;
            try
            {
                using var elnerenLogic = this._getElnerenFunc();
                removedLeafKeys = await elnerenLogic.RemoveDocumentContents(applicationKey, submissionKey, leafNodeKeys);
            }
            catch (Exception exception)
            {
                Log.Error("RemoveDocumentContents throw exception", exception);
                return InternalServer(exception);
            }

            return Ok(removedLeafKeys.ToArray());
        }

        [HttpGet("InvalidElnerenCategories/{applicationKey}/{submissionKey}/{elnerenLeafKey}")]
        public async Task<IActionResult> GetInvalidElnerenCategory(long applicationKey, long submissionKey, long elnerenLeafKey, [FromQuery] string folderPath)
        {
            try
            {
                // Get Application
                var application = await this._ectdApplicationLogic.Value.GetApplication(applicationKey);
                if (application == null)
                {
                    ModelState.AddModelError(nameof(applicationKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(applicationKey)));
                    return BadRequest(ModelState);
                }

                // Get ELNEREN leaf
                var leaf = application.GetLeaf(elnerenLeafKey);
                if (leaf == null || leaf.Submission.ID != submissionKey)
                {
                    ModelState.AddModelError(nameof(elnerenLeafKey), string.Format(EctdLocalizer[MSG_INVALID]?.Value, nameof(elnerenLeafKey)));
                    return BadRequest(ModelState);
                }

                using var elnerenLogic = this._getElnerenFunc();
                // Get Elneren
                var result = await elnerenLogic.GetInvalidElnerenCategories(leaf, folderPath);
                return Ok(result);
            }
            catch (Exception exception)
            {
                Log.Error("GetInvalidElnerenCategory throw exception", exception);
                return InternalServer(exception);
            }
        }

        #endregion

        public override void Dispose()
        {
            this._trsApplication = null;
            base.Dispose();
        }

    }
}

using VELTATIA.TRS.API.Core;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Comparers;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Job.Interface;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Unity;
using JobQueue = VELTATIA.TRS.API.eCTD.Plugin.Models.JobQueue;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class CloneController : EctdBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Func<CloneBusiness> CloneBusiness { get; set; }

        private Func<Business.Application> GetApplicationFunc { get; set; }

        public CloneController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            CloneBusiness = () => { return PluginPackage.PluginContainer.Resolve<CloneBusiness>(); };
            GetApplicationFunc = () => { return PluginPackage.PluginContainer.Resolve<Business.Application>(); };
        }

        [HttpGet("sectionCloneSettingLoadTreeAllSubmissions")]
        public async Task<IActionResult> SectionCloneSettingLoadTreeAllSubmissions([FromQuery] long applicationID, [FromQuery] bool isRemoveOldCache, CancellationToken token)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "SectionCloneSettingLoadTreeAllSubmissions"))
            {
                try
                {
                    IList<ModelBase> returnModel = new List<ModelBase>();
                    var cloneLogic = CloneBusiness.Invoke();
                    returnModel = await cloneLogic.SectionCloneSettingLoadTreeAllSubmissions(applicationID, isRemoveOldCache, token);
                    cloneLogic.Dispose();
                    return this.Ok(returnModel);
                }
                catch (Exception ex)
                {
                    Log.Error("SectionCloneSettingLoadTreeAllSubmissions throws exception", ex);
                    return StatusCode(500, "An internal error occurred.");
                }
            }
        }

        [HttpGet("countLeafsOfApplication")]
        public async Task<IActionResult> CountLeafsOfApplication([FromQuery] long applicationID)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "CountLeafsOfApplication"))
            {
                try
                {
                    int res = 0;
                    var app = await GetApplicationFunc.Invoke().GetApplication(applicationID, true);
                    if (app != null)
                    {
                        res = app.Leafs.Count;
                    }
                    return this.Ok(res);
                }
                catch (Exception ex)
                {
                    Log.Error("CountLeafsOfApplication throws exception", ex);
                    return StatusCode(500, "An internal error occurred.");
                }
            }
        }

        [HttpGet("getPreviousSubmissionFromSubmissionCached")]
        public async Task<IActionResult> GetPreviousSubmissionFromSubmissionCached()
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "GetPreviousSubmissionFromSubmissionCached"))
            {
                try
                {
                    var cloneLogic = CloneBusiness.Invoke();
                    var res = await cloneLogic.GetPreviousSubmissionFromSubmissionCached();
                    cloneLogic.Dispose();
                    return this.Ok(res);
                }
                catch (Exception ex)
                {
                    Log.Error("GetPreviousSubmissionFromSubmissionCached throws exception", ex);
                    return StatusCode(500, "An internal error occurred.");
                }
            }
        }

        [HttpGet("getSpecificSubmissionFromApplication")]
        public async Task<IActionResult> GetSpecificSubmissionFromApplication([FromQuery] long applicationID, [FromQuery] int sequence)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "GetSpecificSubmissionFromApplication"))
            {
                try
                {
                    var cloneLogic = CloneBusiness.Invoke();
                    var res = await cloneLogic.GetSpecificSubmissionFromApplication(applicationID, sequence);
                    cloneLogic.Dispose();
                    return this.Ok(res);
                }
                catch (Exception ex)
                {
                    Log.Error("GetSpecificSubmissionFromApplication throws exception", ex);
                    return StatusCode(500, "An internal error occurred.");
                }
            }
        }

        [HttpGet("getICHTemplates")]
        public async Task<IActionResult> GetICHTemplates()
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "GetICHTemplates"))
            {
                try
                {
                    var cloneLogic = CloneBusiness.Invoke();
                    var allICH = await cloneLogic.GetEctdTemplatesByCategory("ICH", null);
                    if (allICH == null)
                    {
                        cloneLogic.Dispose();
                        return this.Ok(null);
                    }
                    var returnModel = await Task.WhenAll(allICH.Select((x) => cloneLogic.ToICHViewModel(x)));
                    cloneLogic.Dispose();
                    return this.Ok(returnModel.Where(x => x != null));
                }
                catch (Exception ex)
                {
                    Log.Error("GetICHTemplates throws exception", ex);
                    return StatusCode(500, "An internal error occurred.");
                }
            }
        }

        [HttpGet("getRegionTemplates")]
        public async Task<IActionResult> GetRegionTemplates([FromQuery] bool isGetAll)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "GetRegionTemplates"))
            {
                try
                {
                    var cloneLogic = CloneBusiness.Invoke();
                    var allRegionals = await cloneLogic.GetRegionalList(isGetAll);
                    cloneLogic.Dispose();
                    return this.Ok(allRegionals.Where(x => x != null));
                }
                catch (Exception ex)
                {
                    Log.Error("GetRegionTemplates throws exception", ex);
                    return StatusCode(500, "An internal error occurred.");
                }
            }
        }

        [HttpGet("grantedApplications")]
        public async Task<IActionResult> GetGrantedApplicationsCloneSelections(bool writeDeleteOnly = false)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "GetGrantedApplicationsCloneSelections"))
            {
                try
                {
                    var returnModel = new List<Models.Application>();
                    var cloneService = CloneBusiness.Invoke();
                    var grantedTask = await cloneService.GetGrantedApplicationsCloneSelections(writeDeleteOnly);

                    if (grantedTask == null)
                    {
                        returnModel = null;
                    }
                    else
                    {
                        returnModel.AddRange(await Task.WhenAll(grantedTask.Cast<GrantedEctdApplication>().Select((x) => cloneService.ToApplicationModel(x.Application))));
                    }

                    cloneService.Dispose();
                    return this.Ok(returnModel);
                }
                catch (Exception ex)
                {
                    Log.Error($"GetGrantedApplicationsCloneSelections throws exception", ex);
                    return StatusCode(500, "An internal error occurred.");
                }
            }
        }

        [HttpPost("getAvailableApplications/{sourceApplicationName}/{includeSource}/{isGetAllApp}")]
        public async Task<IActionResult> GetAvailableApplications(string sourceApplicationName, bool includeSource, bool isGetAllApp, [FromBody]TemplateModel sourceTemplateModel)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, ModelState);
                return BadRequest(ModelState);
            }

            using (var timer = LogTimerFactory.DMSTimer(Log, "GetAvailableApplications"))
            {
                try
                {
                    var returnModel = new List<Models.Application>();
                    var sourceEctdTemplate = new Template();
                    sourceEctdTemplate.ICHTemplateName = sourceTemplateModel.ICHTemplateName;
                    sourceEctdTemplate.ICHType = sourceTemplateModel.ICHType;
                    sourceEctdTemplate.ICHVersion = sourceTemplateModel.ICHVersion;
                    sourceEctdTemplate.RegionalTemplateName = sourceTemplateModel.RegionalTemplateName;
                    sourceEctdTemplate.RegionalType = sourceTemplateModel.RegionalType;
                    sourceEctdTemplate.RegionalVersion = sourceTemplateModel.RegionalVersion;

                    var cloneService = CloneBusiness.Invoke();
                    var result = await cloneService.GetAvailableApplications(sourceApplicationName, includeSource, sourceEctdTemplate, isGetAllApp);
                    if (result != null)
                    {

                        returnModel.AddRange(await Task.WhenAll(result.Cast<Common.Core.Interface.IEctdApplication>().Select((x) => cloneService.ToApplicationModel(x))));
                    }

                    cloneService.Dispose();
                    return this.Ok(returnModel);
                }
                catch (Exception ex)
                {
                    Log.Error($"GetAvailableApplications throws exception", ex);
                    return StatusCode(500, "An internal error occurred.");
                }
            }
        }

        [HttpGet("getAvailableSequenceNumber")]
        public async Task<IActionResult> GetAvailableSequenceNumber([FromQuery]string sourceSequenceNumber, [FromQuery]string destinationSequenceNumber, [FromQuery]string applicationName)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "GetAvailableSequenceNumber"))
            {
                try
                {
                    int destinationSeqNum = int.MaxValue;
                    int sourceSeqNum = int.MaxValue;
                    if (destinationSequenceNumber != "MAX_VALUE")
                    {
                        destinationSeqNum = Convert.ToInt32(destinationSequenceNumber);
                    }

                    if (sourceSequenceNumber != "MAX_VALUE")
                    {
                        sourceSeqNum = Convert.ToInt32(sourceSequenceNumber);
                    }

                    var cloneLogic = CloneBusiness.Invoke();
                    var res = await cloneLogic.GetAvailableSequenceNumber(sourceSeqNum, destinationSeqNum, applicationName);
                    cloneLogic.Dispose();
                    return this.Ok(res);
                }
                catch (Exception ex)
                {
                    Log.Error("GetAvailableSequenceNumber throws exception", ex);
                    return StatusCode(500, "An internal error occurred.");
                }
            }
        }

        [HttpPost("getSequencesWithHasWritePrivilege/{applicationId}")]
        public async Task<IActionResult> GetSequencesWithHasWritePrivilege(int applicationId, [FromBody]TemplateModel sourceTemplateModel)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, ModelState);
                return BadRequest(ModelState);
            }

            using (var timer = LogTimerFactory.DMSTimer(Log, "GetSequencesWithHasWritePrivilege"))
            {
                try
                {
                    var returnModel = new List<Models.Submission>();
                    var sourceEctdTemplate = new Template();
                    sourceEctdTemplate.ICHTemplateName = sourceTemplateModel.ICHTemplateName;
                    sourceEctdTemplate.ICHType = sourceTemplateModel.ICHType;
                    sourceEctdTemplate.ICHVersion = sourceTemplateModel.ICHVersion;
                    sourceEctdTemplate.RegionalTemplateName = sourceTemplateModel.RegionalTemplateName;
                    sourceEctdTemplate.RegionalType = sourceTemplateModel.RegionalType;
                    sourceEctdTemplate.RegionalVersion = sourceTemplateModel.RegionalVersion;

                    var cloneService = CloneBusiness.Invoke();
                    var result = await cloneService.GetSequencesWithHasWritePrivilege(applicationId, sourceEctdTemplate);
                    if (result != null)
                    {

                        returnModel.AddRange(await Task.WhenAll(result.Select((x) => cloneService.ToSummisionModel(x))));
                    }

                    cloneService.Dispose();
                    return this.Ok(returnModel);
                }
                catch (Exception ex)
                {
                    Log.Error($"GetSequencesWithHasWritePrivilege throws exception", ex);
                    return StatusCode(500, "An internal error occurred.");
                }
            }
        }

        [HttpGet("getSequencesWithHasReadPrivilege")]
        public async Task<IActionResult> GetSequencesWithHasReadPrivilege([FromQuery]int applicationId)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "GetSequencesWithHasReadPrivilege"))
            {
                try
                {
                    var returnModel = new List<Models.Submission>();

                    var cloneService = CloneBusiness.Invoke();
                    var result = await cloneService.GetSequencesWithHasReadPrivilege(applicationId);
                    if (result != null)
                    {

                        returnModel.AddRange(await Task.WhenAll(result.Select((x) => cloneService.ToSummisionModel(x))));
                    }

                    cloneService.Dispose();
                    return this.Ok(returnModel);
                }
                catch (Exception ex)
                {
                    Log.Error($"GetSequencesWithHasReadPrivilege throws exception", ex);
                    return StatusCode(500, "An internal error occurred.");
                }
            }
        }

        [HttpGet("isNonPrimarySubmission")]
        public async Task<IActionResult> IsNonPrimarySubmission([FromQuery]string sequenceNumber, [FromQuery]string applicationKey)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "IsNonPrimarySubmission"))
            {
                try
                {
                    var cloneService = CloneBusiness.Invoke();
                    var result = await cloneService.IsNonPrimarySubmission(sequenceNumber, applicationKey);
                    cloneService.Dispose();
                    return this.Ok(result);
                }
                catch (Exception ex)
                {
                    Log.Error($"IsNonPrimarySubmission throws exception", ex);
                    return StatusCode(500, "An internal error occurred.");
                }
            }
        }

        [HttpGet("validateCloneToNonPrimarySubmission")]
        public async Task<IActionResult> ValidateCloneToNonPrimarySubmission([FromQuery]string sequenceNumber, [FromQuery]string applicationKey)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "ValidateCloneToNonPrimarySubmission"))
            {
                try
                {
                    var cloneService = CloneBusiness.Invoke();
                    var result = await cloneService.ValidateCloneToNonPrimarySubmission(sequenceNumber, applicationKey);
                    cloneService.Dispose();
                    return this.Ok(result);
                }
                catch (Exception ex)
                {
                    Log.Error($"ValidateCloneToNonPrimarySubmission throws exception", ex);
                    return StatusCode(500, "An internal error occurred.");
                }
            }
        }

        [HttpGet("HaveSufficientPrivilegesOnTheSequence")]
        public async Task<IActionResult> HaveSufficientPrivilegesOnTheSequence([FromQuery]string sequenceNumber, [FromQuery]string applicationKey)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "HaveSufficientPrivilegesOnTheSequence"))
            {
                try
                {
                    var cloneService = CloneBusiness.Invoke();
                    var result = await cloneService.HaveSufficientPrivilegesOnTheSequence(sequenceNumber, applicationKey);
                    cloneService.Dispose();
                    return this.Ok(result);
                }
                catch (Exception ex)
                {
                    Log.Error($"HaveSufficientPrivilegesOnTheSequence throws exception", ex);
                    return StatusCode(500, "An internal error occurred.");
                }
            }
        }

        [HttpGet("getTemplateInfoFromSubmission")]
        public async Task<IActionResult> GetTemplateInfoFromSubmission([FromQuery]string sourceApplicationName, [FromQuery]string sourceSequenceNumber, [FromQuery]string category)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "GetTemplateInfoFromSubmission"))
            {
                try
                {
                    int sourceSeqNum = int.MaxValue;
                    if (sourceSequenceNumber != "MAX_VALUE")
                    {
                        sourceSeqNum = Convert.ToInt32(sourceSequenceNumber);
                    }
                    var cloneLogic = CloneBusiness.Invoke();
                    var res = await cloneLogic.GetTemplateInfoFromSubmission(sourceApplicationName, sourceSeqNum, category);
                    if (res == null)
                    {
                        cloneLogic.Dispose();
                        return this.Ok(null);
                    }

                    if (category == "ICH")
                    {
                        var rtn = await cloneLogic.ToICHViewModel(res);
                        cloneLogic.Dispose();
                        return this.Ok(rtn);
                    }
                    else if (category == "REGIONAL")
                    {
                        var rtn = await cloneLogic.ToRegionalViewModel(res);
                        cloneLogic.Dispose();
                        return this.Ok(rtn);
                    }

                    cloneLogic.Dispose();
                    return this.Ok(null);
                }
                catch (Exception ex)
                {
                    Log.Error("GetTemplateInfoFromSubmission throws exception", ex);
                    return StatusCode(500, "An internal error occurred.");
                }
            }
        }

        [HttpPost("isFullPermissionNotApplicable")]
        public async Task<IActionResult> IsFullPermissionNotApplicable([FromBody]JobQueue options)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, ModelState);
                return BadRequest(ModelState);
            }

            using (var timer = LogTimerFactory.DMSTimer(Log, "IsFullPermissionNotApplicable"))
            {
                try
                {
                    var cloneLogic = CloneBusiness.Invoke();
                    var res = await cloneLogic.IsFullPermissionNotApplicable(options.IncrementalClone, options.FullPermissions, options.DestinationSequenceNumberToString, options.DestinationApplicationName, options.Region, options.RegionalDtd);
                    cloneLogic.Dispose();
                    return this.Ok(res);
                }
                catch (Exception ex)
                {
                    Log.Error("IsFullPermissionNotApplicable throws exception", ex);
                    return StatusCode(500, "An internal error occurred.");
                }
            }
        }

        [HttpGet("isEnableRegionList")]
        public async Task<IActionResult> IsEnableRegionList([FromQuery]string sourceApplicationName, [FromQuery]string sourceSequenceNumber, [FromQuery]string category, [FromQuery]bool retainM1)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "IsEnableRegionList"))
            {
                try
                {
                    int sourceSeqNum = int.MaxValue;
                    if (sourceSequenceNumber != "MAX_VALUE")
                    {
                        sourceSeqNum = Convert.ToInt32(sourceSequenceNumber);
                    }
                    var cloneLogic = CloneBusiness.Invoke();
                    var res = await cloneLogic.IsEnableRegionList(sourceApplicationName, sourceSeqNum, category, retainM1);
                    cloneLogic.Dispose();
                    return this.Ok(res);
                }
                catch (Exception ex)
                {
                    Log.Error("IsEnableRegionList throws exception", ex);
                    return StatusCode(500, "An internal error occurred.");
                }
            }
        }

        [HttpGet("isValidApplicationId")]
        public IActionResult IsValidApplicationId([FromQuery]string applicationName, [FromQuery]string seqNumber, [FromQuery]string regionType, [FromQuery]string regionDTDVersion)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "IsValidApplicationId"))
            {
                try
                {
                    string message = string.Empty;
                    var clone = CloneBusiness.Invoke();
                    var mefPackage = clone.GetRegionMefPackage(regionType, regionDTDVersion);
                    ResultMessage<string> applicationIdError = new ResultMessage<string>(string.Empty);

                    if (mefPackage != null && !mefPackage.EctdRegionDtd.IsValidApplicationId(applicationName, out message, seqNumber))
                    {
                        applicationIdError = new ResultMessage<string>(string.Format(message, "Application Name"));
                    }

                    clone.Dispose();
                    return this.Ok(applicationIdError);
                }
                catch (Exception ex)
                {
                    Log.Error("IsValidApplicationId throws exception", ex);
                    return StatusCode(500, "An internal error occurred.");
                }
            }
        }

        [HttpGet("isApplicationExisted")]
        public async Task<IActionResult> IsApplicationExisted([FromQuery]string applicationName)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "IsApplicationExisted"))
            {
                try
                {
                    var cloneLogic = CloneBusiness.Invoke();
                    var res = await cloneLogic.IsApplicationExisted(applicationName);
                    cloneLogic.Dispose();
                    return this.Ok(res);
                }
                catch (Exception ex)
                {
                    Log.Error("IsApplicationExisted throws exception", ex);
                    return StatusCode(500, "An internal error occurred.");
                }
            }
        }

        [HttpGet("getSubmisisonsFromApplicationName")]
        public async Task<IActionResult> GetSubmisisonsFromApplicationName([FromQuery]string applicationName)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "GetSubmisisonsFromApplicationName"))
            {
                try
                {
                    var cloneLogic = CloneBusiness.Invoke();
                    var subList = await cloneLogic.GetSubmisisonsFromApplicationName(applicationName);
                    var allSubs = await Task.WhenAll(subList.Select((x) => cloneLogic.ToSummisionModel(x)));
                    cloneLogic.Dispose();
                    return this.Ok(allSubs);
                }
                catch (Exception ex)
                {
                    Log.Error("GetSubmisisonsFromApplicationName throws exception", ex);
                    return StatusCode(500, "An internal error occurred.");
                }
            }
        }

        [HttpGet("getAllWaitAndInPropressOfCloneJobsWithApplicationName")]
        public async Task<IActionResult> GetAllWaitAndInPropressOfCloneJobsWithApplicationName([FromQuery]string applicationName)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "GetAllWaitAndInPropressOfCloneJobsWithApplicationName"))
            {
                try
                {
                    var cloneLogic = CloneBusiness.Invoke();
                    var jobList = await cloneLogic.GetAllWaitAndInPropressOfCloneJobsWithApplicationName(applicationName);
                    cloneLogic.Dispose();
                    return this.Ok(jobList.Select(j => j.DataModel).OrderByDescending(o=>o.JobKey));
                }
                catch (Exception ex)
                {
                    Log.Error("GetAllWaitAndInPropressOfCloneJobsWithApplicationName throws exception", ex);
                    return StatusCode(500, "An internal error occurred.");
                }
            }
        }

        [HttpGet("checkRegionalTemplateVersionDowngrade")]
        public IActionResult CheckRegionalTemplateVersionDowngrade([FromQuery]string regionalType, [FromQuery]string regionalVersion, [FromQuery]string templateType, [FromQuery]string templateVersion)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "CheckRegionalTemplateVersionDowngrade"))
            {
                try
                {
                    ResultMessage<string> versionCheckError = new ResultMessage<string>(string.Empty);

                    StringVersionNumberComparer<string> comparer = new StringVersionNumberComparer<string>();
                    if (StringHelper.Equals(regionalType, templateType) && comparer.Compare(regionalVersion, templateVersion) < 0)
                    {
                        versionCheckError = new ResultMessage<string>("Regional version cannot be downgraded for Clone.");
                    }

                    return this.Ok(versionCheckError);
                }
                catch (Exception ex)
                {
                    Log.Error("CheckRegionalTemplateVersionDowngrade throws exception", ex);
                    return StatusCode(400, "Regional version cannot be compared from an error.");
                }
            }
        }

        [HttpGet("checkIsValidRegionWithDestinationTemplateName")]
        public IActionResult CheckIsValidRegionWithDestinationTemplateName([FromQuery]string regionalType, [FromQuery]string regionalVersion)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "CheckIsValidRegionWithDestinationTemplateName"))
            {
                try
                {
                    var clone = CloneBusiness.Invoke();
                    var res = clone.CheckIsValidRegionWithDestinationTemplateName(regionalType, regionalVersion);

                    clone.Dispose();
                    return this.Ok(res);
                }
                catch (Exception ex)
                {
                    Log.Error("CheckIsValidRegionWithDestinationTemplateName throws exception", ex);
                    return StatusCode(400, "Regional version cannot be compared from an error.");
                }
            }
        }

        [HttpGet("clearCache")]
        public async Task<IActionResult> ClearCache()
        {
            using (var clone = CloneBusiness.Invoke())
            {
                await clone.ClearCache();
            }

            return this.Ok(true);
        }

        [HttpGet("getSubmissionWithHigherDTD")]
        public async Task<IActionResult> GetSubmissionWithHigherDTD([FromQuery]string appName, [FromQuery]string regionType, [FromQuery]string region)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "GetSubmissionWithHigherDTD"))
            {
                try
                {
                    var cloneLogic = CloneBusiness.Invoke();

                    var sub = await cloneLogic.GetSubmissionWithHigherDTD(appName, regionType, region);
                    if (sub != null)
                    {
                        var ConvertedSub = await cloneLogic.ToSummisionModel(sub);

                        cloneLogic.Dispose();
                        return this.Ok(ConvertedSub);
                    }

                    cloneLogic.Dispose();
                    return this.Ok(null);
                }
                catch (Exception ex)
                {
                    Log.Error("GetSubmissionWithHigherDTD throws exception", ex);
                    return StatusCode(400, "Fail to check Submission with higher DTD.");
                }
            }
        }

        [HttpGet("getSubmissionWithDifferentRegion")]
        public async Task<IActionResult> GetSubmissionWithDifferentRegion([FromQuery]string appName, [FromQuery]string regionType, [FromQuery]string region)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "GetSubmissionWithDifferentRegion"))
            {
                try
                {
                    var cloneLogic = CloneBusiness.Invoke();

                    var sub = await cloneLogic.GetSubmissionWithDifferentRegion(appName, regionType, region);
                    if (sub != null)
                    {
                        var ConvertedSub = await cloneLogic.ToSummisionModel(sub);

                        cloneLogic.Dispose();
                        return this.Ok(ConvertedSub);
                    }

                    cloneLogic.Dispose();
                    return this.Ok(null);
                }
                catch (Exception ex)
                {
                    Log.Error("GetSubmissionWithDifferentRegion throws exception", ex);
                    return StatusCode(400, "Fail to get submission with different region");
                }
            }
        }

        [HttpGet("getRegionalTemplateWhenApplicationNameTextChanged")]
        public async Task<IActionResult> GetRegionalTemplateWhenApplicationNameTextChanged([FromQuery]string applicationName, [FromQuery]string category)
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "GetRegionalTemplateWhenApplicationNameTextChanged"))
            {
                try
                {
                    var res = new RegionViewModel();
                    var cloneLogic = CloneBusiness.Invoke();

                    var regionalTemplate = await cloneLogic.GetRegionalTemplateWhenApplicationNameTextChanged(applicationName, category);
                    if (regionalTemplate != null)
                    {
                        if (category == "REGIONAL")
                        {
                            res = await cloneLogic.ToRegionalViewModel(regionalTemplate);
                        }
                    }

                    cloneLogic.Dispose();
                    return this.Ok(res);
                }
                catch (Exception ex)
                {
                    Log.Error("GetRegionalTemplateWhenApplicationNameTextChanged throws exception", ex);
                    return StatusCode(500, "An internal error occurred.");
                }
            }
        }

        [HttpGet("getIncrementalModes")]
        public IActionResult GetIncrementalModes()
        {
            using (var timer = LogTimerFactory.DMSTimer(Log, "GetIncrementalModes"))
            {
                try
                {
                    Dictionary<int, string> returnModel = new Dictionary<int, string>();
                    returnModel.Add(0, EctdLocalizer["cbFileExistAction.Items"].Value);
                    returnModel.Add(1, EctdLocalizer["cbFileExistAction.Items1"].Value);
                    returnModel.Add(2, EctdLocalizer["cbFileExistAction.Items2"].Value);

                    return this.Ok(returnModel);
                }
                catch (Exception ex)
                {
                    Log.Error("GetIncrementalModes throws exception", ex);
                    return StatusCode(500, "An internal error occurred.");
                }
            }
        }
        #region POST

        [HttpPost]
        public async Task<IActionResult> Post([FromBody] JobQueue jobQueue)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                var cloneWizardCommand = (CloneWizardCommand)PluginPackage.PluginContainer.Resolve<ICommand>("CloneCommandService");
                cloneWizardCommand.Initialize();
                if (!await cloneWizardCommand.HasPrivilege())
                {
                    return Unauthorized();
                }

                var cloneLogic = CloneBusiness.Invoke();

                await cloneLogic.CreateJob(jobQueue);

                cloneLogic.Dispose();
                return Ok();
            }
            catch (Exception ex)
            {
                Log.Error($"Post throws exception", ex);
                return StatusCode(500, "An internal error occurred.");
            }
        }

        #endregion POST
    }
}

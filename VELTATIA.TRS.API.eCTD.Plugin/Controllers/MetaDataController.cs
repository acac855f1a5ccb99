/*
 * Serves HTTP endpoints under api/ectd/MetaData that read, check and change the ICH metadata of
 * one submission of an application. The constructor stores factories that resolve the business
 * objects from the plugin container, and GetIchMetaData keeps one IchMetaData for the controller
 * instance. Most actions follow one of two paths. In the first, the action range-checks the keys,
 * loads the application, picks the submission by ID, finds the ICH MEF package for the
 * submission's ICH version and takes a metadata service from it. In the second,
 * IchMetaData.GetInfApplication returns the current submission and its metadata service together.
 * Write actions validate first and return 400 with ModelState errors before changing anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.ICH.Base.Interface.Services;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Win.Interface;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Unity;
using Application = VELTATIA.TRS.API.eCTD.Plugin.Business.Application;
using IClientMefPackage = VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    /// <summary>
    /// Resolves to api/ectd/MetaData. For example, GET api/ectd/MetaData/12/0001 reaches the
    /// submission-number Get, and GET api/ectd/MetaData/12/45/ich reaches the submission-ID Get.
    /// </summary>
    [Route("api/ectd/[controller]")]
    public class MetaDataController : EctdBaseController
    {
        /// <summary>
        /// Backing field for GetIchMetaData; it stays null until a read finds a non-null factory.
        /// </summary>
        private IchMetaData _getIchMetaData;

        /// <summary>
        /// Public so the factory can be replaced before first use. The constructor sets a default
        /// that resolves from the plugin container.
        /// </summary>
        public Func<IchMetaData> CreateIchMetaData { get; set; }

        /// <summary>
        /// Builds IchMetaData on first read and keeps it for the life of this controller instance,
        /// so every call in one action shares one object. If CreateIchMetaData is null at first
        /// read, this returns null and tries again on later reads. Replacing the factory after the
        /// first successful read has no effect.
        /// </summary>
        public IchMetaData GetIchMetaData
        {
            get
            {
                if (_getIchMetaData == null && CreateIchMetaData != null)
                {
                    _getIchMetaData = CreateIchMetaData();
                }
                return _getIchMetaData;
            }
        }

        /// <summary>
        /// Factory for the Summary service used by the summary Get and the cumulative Post. Each
        /// call goes to the container, and the calling action disposes what it receives.
        /// </summary>
        private Func<Summary> _getSummaryFunc;
        /// <summary>
        /// Factory for the ITrsApplication. Its IchDtdInfos and FindIchMefPackage turn a
        /// submission's ICH version into DTD info and a MEF package.
        /// </summary>
        private Func<VELTATIA.TRS.Common.Package.Interface.ITrsApplication> _getTrsApplication;

        /// <summary>
        /// Factory for the Application service. Its GetApplication loads an application by key, and
        /// every call in this controller passes true as the second argument.
        /// </summary>
        private Func<Application> GetApplicationFunc { get; set; }

        /// <summary>
        /// The logger is named after this controller's type.
        /// </summary>
        private static readonly ILog Log =
            LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// These are localization resource keys, not message text. The SubmissionNumber key is also
        /// used for errors on submissionId.
        /// </summary>
        private const string AppicationKey = "application_key_invalid";
        private const string SubmissionNumber = "submission_number_require";
        private const string MSG_INVALID = "Message.Error.Invalid";

        /// <summary>
        /// The factories resolve from PluginPackage.PluginContainer only when they are called, not
        /// here. The container must therefore hold its registrations before the first action runs,
        /// not before construction.
        /// </summary>
        public MetaDataController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            // Each lambda reads the static PluginPackage when it runs, so it uses whichever
            // package the base constructor last stored.
            CreateIchMetaData = () => PluginPackage.PluginContainer.Resolve<IchMetaData>();

            // Used only by the two summary routes. Each of them disposes the resolved Summary
            // after its tree is built.
            _getSummaryFunc = () => PluginPackage.PluginContainer.Resolve<Summary>();

            // Every route that needs a MEF package or DTD info for a submission's ICH version goes
            // through this factory.
            _getTrsApplication = () => PluginPackage.PluginContainer.Resolve<VELTATIA.TRS.Common.Package.Interface.ITrsApplication>();

            // Every route that loads the application itself goes through this factory. The
            // GetInfApplication routes do not.
            GetApplicationFunc = () => PluginPackage.PluginContainer.Resolve<Application>();
        }

        // GET: api/<MetaDataController>
        [HttpGet("{applicationKey}/{submissionNumber}")]
        public async Task<IActionResult> Get(long applicationKey, string submissionNumber)
        {
            // Both checks run before returning, so a request with two bad values reports both
            // fields at once. applicationKey must be positive; submissionNumber only has to be
            // non-empty.
            if (applicationKey <= 0)
            {
                // The message is read from the eCTD plugin's resources by key. It is logged at
                // debug level and then attached to the applicationKey field.
                var msg = EctdLocalizer[AppicationKey].Value;
                Log.Debug(msg);
                ModelState.AddModelError("applicationKey", msg);
            }

            // A string of only spaces passes this check, because IsNullOrEmpty rejects only null
            // and "".
            if (string.IsNullOrEmpty(submissionNumber))
            {
                var msg = EctdLocalizer[SubmissionNumber].Value;
                Log.Debug(msg);
                ModelState.AddModelError("submissionNumber", msg);
            }

            // ErrorCount also includes any errors that model binding recorded before the action
            // ran, not only the two added above.
            if (ModelState.ErrorCount > 0)
                return BadRequest(ModelState);
            try
            {
                // Resolved inside the try, so a container failure is logged and returned through
                // InternalServer instead of escaping.
                var applicationService = GetApplicationFunc();
                // Loads the whole application by key. The submission is not selected in this
                // action.
                var application = await applicationService.GetApplication(applicationKey, true);
                // The application service is disposed as soon as the application is loaded; only
                // the loaded application is used after this.
                applicationService.Dispose();
                // The summary service is resolved and disposed within this call, after the trees
                // are built and before Ok is returned.
                var summary = _getSummaryFunc();
                // The raw submissionNumber string is handed over as given, together with the
                // loaded application.
                var trees = await summary.GetSubmissionMetaDataSummary(application, submissionNumber);
                summary.Dispose();
                return Ok(trees);
            }
            catch (System.Exception ex)
            {
                // The exception is logged together with a fixed message, and InternalServer builds
                // the response from the same exception.
                Log.Error("Get throws exception", ex);
                return InternalServer(ex);
            }
        }

        // GET: api/<MetaDataController>
        [HttpGet("{applicationKey}/{submissionId}/ich")]
        public async Task<IActionResult> Get(long applicationKey, long submissionId)
        {
            // applicationKey is checked the same way as in the submission-number Get. For example,
            // 0 or -5 both add the applicationKey error.
            if (applicationKey <= 0)
            {
                var msg = EctdLocalizer[AppicationKey].Value;
                Log.Debug(msg);
                ModelState.AddModelError("applicationKey", msg);
            }

            // A zero or negative submissionId is reported with the submission-number message key,
            // under the field name submissionId.
            if (submissionId <= 0)
            {
                var msg = EctdLocalizer[SubmissionNumber].Value;
                Log.Debug(msg);
                ModelState.AddModelError("submissionId", msg);
            }

            // When either check failed, the response is 400 and nothing below runs, so no
            // application is loaded.
            if (ModelState.ErrorCount > 0)
                return BadRequest(ModelState);
            try
            {

                // From here on, the steps repeat in most of the range-checked routes: application,
                // ITrsApplication, submission by ID, ICH version, DTD info, MEF package, metadata
                // service.
                var applicationService = GetApplicationFunc();
                var application = await applicationService.GetApplication(applicationKey, true);
                // Resolved after the application is loaded. The ITrsApplication provides the DTD
                // list and the MEF package lookup for the version read below.
                var trsApp = _getTrsApplication();
                // Picks the submission by ID from the loaded application. FirstOrDefault gives
                // null when no submission has that ID; the IchVersion read below then throws, and
                // the catch turns it into a 500.
                var submission = application.Submissions.Cast<VELTATIA.TRS.Common.Core.Interface.ISubmission>()
                    .FirstOrDefault(sub => sub.ID == submissionId);
                var version = submission.IchVersion;
                // If several DTD entries share the version, FirstOrDefault takes the first one in
                // IchDtdInfos order.
                IIchDTDInfo ichInfo = trsApp.IchDtdInfos.FirstOrDefault(r => r.IchDTDVersion == version);
                // The package is found by the submission's ICH version. The "as" cast gives null
                // if it is not an IClientMefPackage, and the MetaDataService call below then
                // throws into the catch.
                var clientMefPackage = trsApp.FindIchMefPackage(version) as IClientMefPackage;
                
                // Resolves the IUnityContainer registered under this DTD's FullName and takes
                // IMetadataVariable from it, so each ICH DTD version supplies its own variable
                // set. This needs an IchDtdInfos entry whose IchDTDVersion equals the submission's
                // IchVersion. With none, ichInfo is null, the FullName read throws, and the catch
                // returns a 500.
                var metaDataVariable = PluginPackage.PluginContainer.Resolve<IUnityContainer>(ichInfo.FullName)
                    .Resolve<VELTATIA.TRS.Common.Core.Interface.IMetadataVariable>();
                // This action owns the service returned by MetaDataService(). It is disposed after
                // the awaited result is built and before Ok is returned, so the returned result
                // must not need the service to stay open.
                var callFunc = clientMefPackage.MetaDataService();

                // This may be the first read of GetIchMetaData, which then builds the instance
                // through CreateIchMetaData. The call receives the application, the chosen
                // submission, the service and the DTD-specific variable set.
                var result =
                    await GetIchMetaData.GetMetaData(application, submission, callFunc, metaDataVariable);

                // These locals are cleared before returning. callFunc is the only object disposed
                // at this point.
                application = null;
                submission = null;
                callFunc.Dispose();
                metaDataVariable = null;
                return Ok(result);
            }
            catch (System.Exception ex)
            {
                Log.Error("Get throws exception", ex);
                return InternalServer(ex);
            }
        }

        // GET: api/<MetaDataController>
        [HttpGet("canaddsubstancemetadata")]
        public async Task<IActionResult> CanAddSubstanceMetadata([FromQuery] long applicationKey, [FromQuery] long submissionId)
        {
            // Both keys must be positive. As in the ICH Get, both errors can be reported in one
            // 400.
            if (applicationKey <= 0)
            {
                var msg = EctdLocalizer[AppicationKey].Value;
                Log.Debug(msg);
                ModelState.AddModelError("applicationKey", msg);
            }

            if (submissionId <= 0)
            {
                var msg = EctdLocalizer[SubmissionNumber].Value;
                Log.Debug(msg);
                ModelState.AddModelError("submissionId", msg);
            }

            // Any error from the two checks stops the action here, before the container is
            // touched.
            if (ModelState.ErrorCount > 0)
                return BadRequest(ModelState);

            try
            {
                // Same load sequence as the ICH Get. This check needs only the submission and the
                // metadata service.
                var applicationService = GetApplicationFunc();
                var application = await applicationService.GetApplication(applicationKey, true);
                var trsApp = _getTrsApplication();
                // An unknown submissionId gives null here. The IchVersion read below then throws,
                // and the catch returns through InternalServer.
                var submission = application.Submissions.Cast<VELTATIA.TRS.Common.Core.Interface.ISubmission>()
                    .FirstOrDefault(sub => sub.ID == submissionId);
                var version = submission.IchVersion;
                // The DTD info is looked up by version as in the ICH Get. This route resolves no
                // metadata variable.
                IIchDTDInfo ichInfo = trsApp.IchDtdInfos.FirstOrDefault(r => r.IchDTDVersion == version);
                // The MEF package is chosen by the same ICH version. If the result is not an
                // IClientMefPackage, the "as" gives null and the next call throws into the catch.
                var clientMefPackage = trsApp.FindIchMefPackage(version) as IClientMefPackage;
                // This action owns the service and disposes it after CanAddMetadata finishes.
                var callFunc = clientMefPackage.MetaDataService();

                // CanAddMetadata receives only the submission and the service. Whatever it returns
                // becomes the 200 body.
                var result =
                    await GetIchMetaData.CanAddMetadata(submission, callFunc);

                submission = null;
                trsApp = null;
                // Runs only on success. If an exception is thrown before this point, callFunc is
                // not disposed here.
                callFunc.Dispose();

                return Ok(result);
            }
            catch (System.Exception ex)
            {
                Log.Error("Get throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Check substance and manufacturer exits 32ax or not --> Create Indication/Novel + same 32a
        /// </summary>
        /// <param name="applicationKey"></param>
        /// <param name="submissionId"></param>
        /// <param name="substance">Substance</param>
        /// <param name="manufacturer">Manufacturer at substance level</param>
        /// <returns>Number of count over 32a</returns>
        // GET: api/<MetaDataController>
        [HttpGet("counting32ax")]
        public async Task<IActionResult> Counting32ax([FromQuery] long applicationKey, [FromQuery] long submissionId, [FromQuery] string substance, [FromQuery] string manufacturer)
        {
            // The same positive-key checks as the other range-checked routes. The substance and
            // manufacturer strings are not checked.
            if (applicationKey <= 0)
            {
                var msg = EctdLocalizer[AppicationKey].Value;
                Log.Debug(msg);
                ModelState.AddModelError("applicationKey", msg);
            }

            if (submissionId <= 0)
            {
                var msg = EctdLocalizer[SubmissionNumber].Value;
                Log.Debug(msg);
                ModelState.AddModelError("submissionId", msg);
            }

            if (ModelState.ErrorCount > 0)
                return BadRequest(ModelState);
            try
            {

                // Loads the application and selects the submission the same way the ICH Get does.
                var applicationService = GetApplicationFunc();
                var application = await applicationService.GetApplication(applicationKey, true);
                var trsApp = _getTrsApplication();
                var submission = application.Submissions.Cast<VELTATIA.TRS.Common.Core.Interface.ISubmission>()
                    .FirstOrDefault(sub => sub.ID == submissionId);
                var version = submission.IchVersion;
                IIchDTDInfo ichInfo = trsApp.IchDtdInfos.FirstOrDefault(r => r.IchDTDVersion == version);

                // The MEF package and service are found by the submission's ICH version, as in the
                // other range-checked routes.
                var clientMefPackage = trsApp.FindIchMefPackage(version) as IClientMefPackage;
                var callFunc = clientMefPackage.MetaDataService();

                // substance and manufacturer come from the query string and are passed unchanged.
                // Each is null when absent.
                var result =
                    await GetIchMetaData.CountNg32ax(submission, callFunc, substance, manufacturer);

                submission = null;
                trsApp = null;
                callFunc.Dispose();

                // The count from CountNg32ax is returned as the 200 body.
                return Ok(result);
            }
            catch (System.Exception ex)
            {
                Log.Error("Get throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// counting32 sits before "ich" and the mapping name comes last. For example, POST
        /// .../12/45/3/ich/addichdata/MapA binds applicationKey 12, submissionId 45, counting32 3
        /// and selectedMappingName "MapA".
        /// </summary>
        [Route("{applicationKey}/{submissionId}/{counting32}/ich/addichdata/{selectedMappingName}")]
        [HttpPost]
        public async Task<IActionResult> Post(long applicationKey, long submissionId, string selectedMappingName, int counting32,
            [FromBody] List<MetaDataObject> mdObject)
        {
            // These checks run before the mapping name is normalized, so a bad key returns 400
            // whatever the name is.
            if (applicationKey <= 0)
            {
                var msg = EctdLocalizer[AppicationKey].Value;
                Log.Debug(msg);
                ModelState.AddModelError("applicationKey", msg);
            }

            if (submissionId <= 0)
            {
                var msg = EctdLocalizer[SubmissionNumber].Value;
                Log.Debug(msg);
                ModelState.AddModelError("submissionId", msg);
            }

            if (ModelState.ErrorCount > 0)
                return BadRequest(ModelState);
            // Declared outside the try but assigned and read only inside it.
            List<string> results;
            try
            {
                // Turns a null mapping name into an empty string so the add methods always get a
                // non-null value.
                selectedMappingName =
                    string.IsNullOrEmpty(selectedMappingName) ? "" : selectedMappingName;
                // The rest of the lookup follows the ICH Get: an unknown submission or a missing
                // MEF package throws into the catch.
                var applicationService = GetApplicationFunc();
                var application = await applicationService.GetApplication(applicationKey, true);
                var trsApp = _getTrsApplication();
                var submission = application.Submissions.Cast<VELTATIA.TRS.Common.Core.Interface.ISubmission>()
                    .FirstOrDefault(sub => sub.ID == submissionId);


                var version = submission.IchVersion;
                IIchDTDInfo ichInfo = trsApp.IchDtdInfos.FirstOrDefault(r => r.IchDTDVersion == version);

                var clientMefPackage = trsApp.FindIchMefPackage(version) as IClientMefPackage;
                var callFunc = clientMefPackage.MetaDataService();

                // Set to null before the branch. One of the two branches below always assigns it.
                results = null;

                // counting32 only picks the callee. Zero or a negative value adds with AddICHData,
                // and any positive value adds with AddICHSameData; the number itself is not passed
                // on. For example, 0 calls AddICHData and 3 calls AddICHSameData.
                if (counting32 <= 0)
                {
                    // The arguments go in this order: body items, submission, mapping name,
                    // service.
                    results = await GetIchMetaData.AddICHData(mdObject, submission, selectedMappingName, callFunc);
                }
                else
                {
                    // Same arguments as AddICHData. Only the callee differs.
                    results = await GetIchMetaData.AddICHSameData(mdObject, submission, selectedMappingName, callFunc);
                }

                submission = null;
                trsApp = null;
                // Disposed after the add finishes, whichever branch ran.
                callFunc.Dispose();

                // The list of strings returned by the chosen add method becomes the 200 body.
                return Ok(results);
            }
            catch (System.Exception ex)
            {
                Log.Error("Get throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// userModify is a path segment, for example PUT .../12/45/true/modifysubstance. It is
        /// handed to ModifySubstance unchanged.
        /// </summary>
        [Route("{applicationKey}/{submissionId}/{userModify}/modifysubstance")]
        [HttpPut]
        public async Task<IActionResult> ModifySubstance(long applicationKey, long submissionId, bool userModify,
            [FromBody] List<List<MetaDataObject>> mdObject)
        {
            // GetInfApplication runs before the try. Anything it throws bypasses this action's
            // catch and its log entry and goes to the framework's own exception handling. Most
            // routes that use GetInfApplication share this shape.
            var infApp = await GetIchMetaData.GetInfApplication(applicationKey, submissionId);
            try
            {
                // The whole list of lists is validated. CommonLocalizer is passed so the validator
                // can produce text from the common resources.
                var errors = await GetIchMetaData.ValidateToModifySubstance(infApp.CurrenSubmission, mdObject, infApp.MetaDataService, CommonLocalizer);

                // Validation comes before any change. On error, each item's key becomes the
                // ModelState field name with its value as the message, and the action returns 400
                // without calling the modify method.
                if (errors.Count > 0)
                {
                    // Every returned error is added, so a client sees all of them in one 400.
                    errors.ForEach(item =>
                    {
                        ModelState.AddModelError(item.Key, item.Value);
                    });
                    return BadRequest(ModelState);
                }
                // Runs only when validation found nothing. The arguments are the body, the
                // submission, the service and userModify, in that order.
                var result = await GetIchMetaData.ModifySubstance(mdObject, infApp.CurrenSubmission,
                    infApp.MetaDataService, userModify);
                return Ok(result);
            }
            catch (System.Exception ex)
            {
                Log.Error("Post throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// The delete uses POST, and the body lists the items to remove.
        /// </summary>
        [Route("{applicationKey}/{submissionId}/deletesubstance")]
        [HttpPost]
        public async Task<IActionResult> DeleteSubstance(long applicationKey, long submissionId,
            [FromBody] List<MetaDataObject> mdObject)
        {
            // Like the other GetInfApplication routes, the keys are not range-checked in this
            // action.
            var infApp = await GetIchMetaData.GetInfApplication(applicationKey, submissionId);
            try
            {
                // The node group ID is read from the first body item. An empty list makes
                // mdObject[0] throw inside the try, and the action returns through InternalServer.
                // No validation runs before this delete.
                var result = await GetIchMetaData.DeleteICHSubstance(mdObject, infApp.CurrenSubmission,
                 infApp.MetaDataService, mdObject[0].NodeGroupID);
                return Ok(result);
            }
            catch (System.Exception ex)
            {
                Log.Error("Post throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Reads only query values. No range checks run on them here, and both go to
        /// GetInfApplication as given.
        /// </summary>
        [HttpGet("canaddmetadata")]
        public async Task<IActionResult> CanAddMetaData([FromQuery] long applicationKey, [FromQuery] long submissionId)
        {
            var infApp = await GetIchMetaData.GetInfApplication(applicationKey, submissionId);
            try
            {
                // CanAddProduct32A receives the current submission and its service from the
                // GetInfApplication result.
                var results =
                    await GetIchMetaData.CanAddProduct32A(infApp.CurrenSubmission, infApp.MetaDataService);
                return Ok(results);
            }
            catch (System.Exception ex)
            {
                Log.Error("Get throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Same POST verb as the other Post overloads, but it is told apart by the fixed
        /// "ich/addproduct32" segments.
        /// </summary>
        [Route("{applicationKey}/{submissionId}/ich/addproduct32")]
        [HttpPost]
        public async Task<IActionResult> Post(long applicationKey, long submissionId,
            [FromBody] List<MetaDataObject> mdObject)
        {
            var infApp = await GetIchMetaData.GetInfApplication(applicationKey, submissionId);
            try
            {
                // The number of errors is read with the LINQ Count() extension here, where other
                // routes use the Count property. Both give the same value.
                var errors = await GetIchMetaData.ValidateProduct32(infApp.CurrenSubmission, mdObject, infApp.MetaDataService);
                if (errors.Count() > 0)
                {
                    // Each error key becomes a ModelState field carrying its message.
                    errors.ForEach(item =>
                    {
                        ModelState.AddModelError(item.Key, item.Value);
                    });
                    return BadRequest(ModelState);
                }
                // Runs only when ValidateProduct32 returned no errors.
                var result = await GetIchMetaData.AddICHProduct32Data(mdObject, infApp.CurrenSubmission,
                                infApp.MetaDataService);

                return Ok(result);
            }
            catch (System.Exception ex)
            {
                Log.Error("Get throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// userModify is a path segment. For example, .../12/45/false/modifyproduct32 passes false
        /// to ModifyICHProduct32.
        /// </summary>
        [Route("{applicationKey}/{submissionId}/{userModify}/modifyproduct32")]
        [HttpPut]
        public async Task<IActionResult> ModifyProduct32(long applicationKey, long submissionId, bool userModify, [FromBody] List<List<MetaDataObject>> mdObject)
        {
            // The body's two lists are not read before this call, so an empty body does not stop
            // the lookup.
            var infApp = await GetIchMetaData.GetInfApplication(applicationKey, submissionId);
            try
            {
                // The body holds two lists. Index 0 is checked with ValidateProduct32 and index 1
                // with ValidateProduct32ForDelete, the same checks the add and delete routes use.
                // A body with fewer than two lists throws inside the try and returns a 500.
                var errors = await GetIchMetaData.ValidateProduct32(infApp.CurrenSubmission, mdObject[0], infApp.MetaDataService);
                var errorsForDelete = await GetIchMetaData.ValidateProduct32ForDelete(infApp.CurrenSubmission, mdObject[1], infApp.MetaDataService);
                // Both validations run before either result is reported. When both fail, only the
                // first set of errors reaches the response, because the first BadRequest returns
                // before the delete errors are added.
                if (errors.Count > 0)
                {
                    // These errors come from the first list only.
                    errors.ForEach(item =>
                    {
                        ModelState.AddModelError(item.Key, item.Value);
                    });
                    return BadRequest(ModelState);
                }
                // Reached only when the first list had no errors.
                if (errorsForDelete.Count > 0)
                {
                    errorsForDelete.ForEach(item =>
                    {
                        ModelState.AddModelError(item.Key, item.Value);
                    });
                    return BadRequest(ModelState);
                }
                // Receives the whole two-list body together with userModify.
                var result = await GetIchMetaData.ModifyICHProduct32(mdObject, infApp.CurrenSubmission,
                    infApp.MetaDataService, userModify);
                return Ok(result);
            }
            catch (System.Exception ex)
            {
                Log.Error("Post throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// nodeGroupId comes from the path here, where DeleteSubstance reads it from the first body
        /// item.
        /// </summary>
        [Route("{applicationKey}/{submissionId}/{nodeGroupId}/deleteproduct32")]
        [HttpPost]
        public async Task<IActionResult> DeleteProduct32(long applicationKey, long submissionId, string nodeGroupId, [FromBody] List<MetaDataObject> mdObject)
        {
            // The keys are passed without range checks, as in the other GetInfApplication routes.
            var infApp = await GetIchMetaData.GetInfApplication(applicationKey, submissionId);
            try
            {
                // The same check the modify route applies to its second list. Any error stops the
                // delete before DeleteICHProduct32 runs.
                var errors = await GetIchMetaData.ValidateProduct32ForDelete(infApp.CurrenSubmission, mdObject, infApp.MetaDataService);
                if (errors.Count > 0)
                {
                    errors.ForEach(item =>
                    {
                        ModelState.AddModelError(item.Key, item.Value);
                    });
                    return BadRequest(ModelState);
                }
                // The arguments go in this order: body, submission, service, then the path's
                // nodeGroupId.
                var result = await GetIchMetaData.DeleteICHProduct32(mdObject, infApp.CurrenSubmission,
                 infApp.MetaDataService, nodeGroupId);
                return Ok(result);
            }
            catch (System.Exception ex)
            {
                Log.Error("Post throws exception", ex);
                return InternalServer(ex);
            }
        }
        /// <summary>
        /// All three values come from the query string.
        /// </summary>
        [HttpGet("canaddindicationmetadata")]
        public async Task<IActionResult> CanAddIndicationMetaData([FromQuery] long applicationKey, [FromQuery] long submissionId, [FromQuery] string name)
        {
            // This lookup runs before the try, as in most GetInfApplication routes.
            var infApp = await GetIchMetaData.GetInfApplication(applicationKey, submissionId);
            try
            {
                // name comes from the query string and is null when absent.
                var results = await GetIchMetaData.CanAddMetadataICH(infApp.CurrenSubmission, infApp.MetaDataService, name);
                return Ok(results);
            }
            catch (System.Exception ex)
            {
                Log.Error("Get throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Takes title straight from the query string; if the parameter is absent, title is null.
        /// </summary>
        [HttpGet("formattitle")]
        public async Task<IActionResult> FormatTitle([FromQuery] string title)
        {

            // Needs neither an application nor a submission, so no lookup comes first.
            try
            {
                // The formatted title returned by FormatTitle becomes the 200 body.
                var results = await GetIchMetaData.FormatTitle(title);
                return Ok(results);
            }
            catch (System.Exception ex)
            {
                Log.Error("Get throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// type is the third segment. For example, POST .../12/45/indication/addindicationandnovel
        /// takes the indication path, and .../12/45/novel/addindicationandnovel takes the excipient
        /// path.
        /// </summary>
        [Route("{applicationKey}/{submissionId}/{type}/addindicationandnovel")]
        [HttpPost]
        public async Task<IActionResult> AddIndicationandnovel(long applicationKey, long submissionId, string type, [FromBody] List<MetaDataObject> mdObject)
        {
            // The lookup runs before type is examined, so an unknown type still loads the
            // submission.
            var infApp = await GetIchMetaData.GetInfApplication(applicationKey, submissionId);
            try
            {
                // The comparison ignores case, so "Indication" and "INDICATION" both take the
                // indication path. Any other value, including an unknown one, is handled as a
                // novel excipient.
                if (string.Compare(type, "indication", true) == 0)
                {
                    // The indication validator receives CommonLocalizer. The novel-excipient
                    // validator below is not given a localizer.
                    var errors = await GetIchMetaData.ValidateIndication(infApp.CurrenSubmission, mdObject, infApp.MetaDataService, CommonLocalizer);

                    if (errors.Count > 0)
                    {
                        errors.ForEach(item =>
                        {
                            ModelState.AddModelError(item.Key, item.Value);
                        });
                        return BadRequest(ModelState);
                    }
                    // Runs only when ValidateIndication returned no errors.
                    var resultIndication = await GetIchMetaData.AddICHIndication(mdObject, infApp.CurrenSubmission,
                                infApp.MetaDataService);
                    return Ok(resultIndication);
                }
                else
                {
                    // ValidateNoveExcipient takes a list of lists, so the single list from the
                    // body is wrapped as the only element. This is the same shape the modify route
                    // sends.
                    var excpList = new List<List<MetaDataObject>>();
                    excpList.Add(mdObject);
                    // The wrapped list holds exactly one element, the body list.
                    var errorsExcip = await GetIchMetaData.ValidateNoveExcipient(infApp.CurrenSubmission, excpList, infApp.MetaDataService);
                    if (errorsExcip.Count > 0)
                    {
                        errorsExcip.ForEach(item =>
                        {
                            ModelState.AddModelError(item.Key, item.Value);
                        });
                        return BadRequest(ModelState);
                    }
                    // The unwrapped body list is passed here, not the wrapper.
                    var result = await GetIchMetaData.AddICHNovelExcipient(mdObject, infApp.CurrenSubmission,
                                infApp.MetaDataService);
                    return Ok(result);
                }
            }
            catch (System.Exception ex)
            {
                Log.Error("Post throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// POST with a CheckNodeGroupModel body that carries the two keys and NodeGroupsId.
        /// </summary>
        [HttpPost("canupdatemetadata")]
        public async Task<IActionResult> CanUpdateMetaData([FromBody] CheckNodeGroupModel model)
        {
            // Keys come from the body model instead of the route, so a missing body fails on this
            // line, before the try.
            var infApp = await GetIchMetaData.GetInfApplication(model.ApplicationKey, model.SubmissionId);
            try
            {
                // NodeGroupsId is passed from the body as given.
                var results =
                    await GetIchMetaData.CanUpdateMetadata(infApp.CurrenSubmission, infApp.MetaDataService, model.NodeGroupsId);
                return Ok(results);
            }
            catch (System.Exception ex)
            {
                Log.Error("Get throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Uses the same two-list body shape as the other modify routes.
        /// </summary>
        [Route("{applicationKey}/{submissionId}/{userModify}/modifyindication")]
        [HttpPut]
        public async Task<IActionResult> ModifyIndication(long applicationKey, long submissionId, bool userModify,
            [FromBody] List<List<MetaDataObject>> mdObject)
        {
            // The lookup comes before the body is inspected.
            var infApp = await GetIchMetaData.GetInfApplication(applicationKey, submissionId);
            // This validation sits outside the try. A body with no first list, or an exception
            // from ValidateIndication, is not handled by this action's catch. Only mdObject[0] is
            // validated, but the whole body goes to ModifyICHIndication.
            var errors = await GetIchMetaData.ValidateIndication(infApp.CurrenSubmission, mdObject[0], infApp.MetaDataService, CommonLocalizer);

            // All errors from the first list are added before the single 400 is returned.
            if (errors.Count > 0)
            {
                errors.ForEach(item =>
                {
                    ModelState.AddModelError(item.Key, item.Value);
                });
                return BadRequest(ModelState);
            }

            // Only the modify call is guarded by this try.
            try
            {
                // The whole body goes through here, together with userModify.
                var result = await GetIchMetaData.ModifyICHIndication(mdObject, infApp.CurrenSubmission,
                    infApp.MetaDataService, userModify);
                return Ok(result);
            }
            catch (System.Exception ex)
            {
                Log.Error("Post throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// type is a path segment. For example, .../12/45/substance/checkupdatefoldername runs the
        /// substance check.
        /// </summary>
        [Route("{applicationKey}/{submissionId}/{type}/checkupdatefoldername")]
        [HttpPost]
        public async Task<IActionResult> CheckUpdateFolderName(long applicationKey, long submissionId, string type,
            [FromBody] List<List<MetaDataObject>> mdObject)
        {
            // The lookup runs for every type, including the ones that match no branch.
            var infApp = await GetIchMetaData.GetInfApplication(applicationKey, submissionId);
            try
            {
                var result = false;
                // These comparisons are case-sensitive, unlike AddIndicationandnovel. A type
                // outside the five listed values, or one with different casing, skips every check
                // and returns Ok(false). Each branch reads mdObject[0] and mdObject[1], so the
                // body needs two lists.
                if (type == "indication")
                {
                    // The first list is passed before the service and the second list after it.
                    // The same pattern holds in every branch.
                    result = await GetIchMetaData.CheckUpdateFolderName(infApp.CurrenSubmission, mdObject[0], infApp.MetaDataService, mdObject[1]);
                }
                else if (type == "novel")
                {
                    // Chosen only for the exact value "novel".
                    result = await GetIchMetaData.CheckUpdateFolderNameNovel(infApp.CurrenSubmission, mdObject[0], infApp.MetaDataService, mdObject[1]);
                }
                else if (type == "substance")
                {
                    // Chosen only for the exact value "substance".
                    result = await GetIchMetaData.CheckUpdateFolderNameSubstance(infApp.CurrenSubmission, mdObject[0], infApp.MetaDataService, mdObject[1]);
                }
                else if (type == "product32a")
                {
                    // "product32a" is checked before "product". Because the comparison is exact
                    // equality, the order does not change which branch runs.
                    result = await GetIchMetaData.CheckUpdateFolderNameProduct32(infApp.CurrenSubmission, mdObject[0], infApp.MetaDataService, mdObject[1]);
                }
                else if (type == "product")
                {
                    // Chosen only for the exact value "product".
                    result = await GetIchMetaData.CheckUpdateFolderNameProduct(infApp.CurrenSubmission, mdObject[0], infApp.MetaDataService, mdObject[1]);
                }
                // The boolean from the branch that ran, or false if no branch ran.
                return Ok(result);
            }
            catch (System.Exception ex)
            {
                Log.Error("Post throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// userModify is the third path segment, as in the other modify routes.
        /// </summary>
        [Route("{applicationKey}/{submissionId}/{userModify}/modifynovelexcipient")]
        [HttpPut]
        public async Task<IActionResult> ModifyNovelExcipient(long applicationKey, long submissionId, bool userModify,
            [FromBody] List<List<MetaDataObject>> mdObject)
        {
            // Like most GetInfApplication routes, the lookup runs outside the try.
            var infApp = await GetIchMetaData.GetInfApplication(applicationKey, submissionId);
            // Unlike ModifyIndication, the whole list of lists is validated. This validation also
            // runs outside the try.
            var errors = await GetIchMetaData.ValidateNoveExcipient(infApp.CurrenSubmission, mdObject, infApp.MetaDataService);

            // Every error from the list of lists is added before the 400 is returned.
            if (errors.Count > 0)
            {
                errors.ForEach(item =>
                {
                    ModelState.AddModelError(item.Key, item.Value);
                });
                return BadRequest(ModelState);
            }

            try
            {
                // Runs only after the validation has passed.
                var result = await GetIchMetaData.ModifyICHNovelExcipient(mdObject, infApp.CurrenSubmission,
                    infApp.MetaDataService, userModify);
                return Ok(result);
            }
            catch (System.Exception ex)
            {
                Log.Error("Post throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// nodegroups is one query string. isCheckInherit binds as false when it is absent.
        /// </summary>
        [HttpGet("allow-modify")]
        public async Task<IActionResult> AllowSaveMetadata([FromQuery] long applicationKey, [FromQuery] long submissionId, [FromQuery] string nodegroups, [FromQuery] bool isCheckInherit)
        {
            // The keys come from the query and are not range-checked here.
            var infApp = await GetIchMetaData.GetInfApplication(applicationKey, submissionId);
            try
            {
                // isCheckInherit picks the check: true calls ConfirmModifyInheritMetadata and
                // false calls AllowModifyMetadata. Both receive the nodegroups string as given.
                if (isCheckInherit)
                {
                    // Returns immediately, so AllowModifyMetadata is not called when
                    // isCheckInherit is true.
                    var result1 =
                         await GetIchMetaData.ConfirmModifyInheritMetadata(infApp.CurrenSubmission, infApp.MetaDataService, nodegroups);
                    return Ok(result1);
                }
                // Reached only when isCheckInherit is false.
                var result =
                    await GetIchMetaData.AllowModifyMetadata(infApp.CurrenSubmission, infApp.MetaDataService, nodegroups);
                return Ok(result);
            }
            catch (System.Exception ex)
            {
                Log.Error("AllowSaveMetadata throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// nodegroups is a single path segment, handed to DeleteICHIndication as a string.
        /// </summary>
        [Route("{applicationKey}/{submissionId}/{nodegroups}/deleteindication")]
        [HttpDelete]
        public async Task<IActionResult> DeleteIndication(long applicationKey, long submissionId, string nodegroups)
        {
            // This route takes no body, so only the path values drive the delete.
            var infApp = await GetIchMetaData.GetInfApplication(applicationKey, submissionId);
            try
            {
                // No validation runs before this delete.
                var result = await GetIchMetaData.DeleteICHIndication(infApp.CurrenSubmission,
                 infApp.MetaDataService, nodegroups);
                return Ok(result);
            }
            catch (System.Exception ex)
            {
                Log.Error("Post throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// nodegroupcollection is a single path segment, handed to DeleteICHNovelExcipient as a
        /// string.
        /// </summary>
        [Route("{applicationKey}/{submissionId}/{nodegroupcollection}/deletenovelexcipient")]
        [HttpDelete]
        public async Task<IActionResult> DeleteNovelExcipient(long applicationKey, long submissionId, string nodegroupcollection)
        {
            // Same lookup as the indication delete.
            var infApp = await GetIchMetaData.GetInfApplication(applicationKey, submissionId);
            try
            {
                // No validation runs before this delete.
                var result = await GetIchMetaData.DeleteICHNovelExcipient(infApp.CurrenSubmission,
                 infApp.MetaDataService, nodegroupcollection);
                return Ok(result);
            }
            catch (System.Exception ex)
            {
                Log.Error("Post throws exception", ex);
                return InternalServer(ex);
            }
        }

        // GET: api/<MetaDataController>
        [HttpGet("{applicationKey}/{submissionId}/ich/{mdName}/{selectedMetaDataProductId}")]
        public async Task<IActionResult> Get(long applicationKey, long submissionId, string selectedMetaDataProductId)
        {
            // The {mdName} segment of this route only takes part in matching. No parameter binds
            // it, so any value there reaches this same action.
            if (applicationKey <= 0)
            {
                // Same range checks as the ICH Get. selectedMetaDataProductId is not checked.
                var msg = EctdLocalizer[AppicationKey].Value;
                Log.Debug(msg);
                ModelState.AddModelError("applicationKey", msg);
            }

            if (submissionId <= 0)
            {
                var msg = EctdLocalizer[SubmissionNumber].Value;
                Log.Debug(msg);
                ModelState.AddModelError("submissionId", msg);
            }

            if (ModelState.ErrorCount > 0)
                return BadRequest(ModelState);

            try
            {
                // From here on, the lookup matches the ICH Get, including the DTD-specific
                // variable set.
                var applicationService = GetApplicationFunc();
                var application = await applicationService.GetApplication(applicationKey, true);
                var trsApp = _getTrsApplication();
                var submission = application.Submissions.Cast<VELTATIA.TRS.Common.Core.Interface.ISubmission>()
                    .FirstOrDefault(sub => sub.ID == submissionId);
                var version = submission.IchVersion;
                IIchDTDInfo ichInfo = trsApp.IchDtdInfos.FirstOrDefault(r => r.IchDTDVersion == version);
                var clientMefPackage = trsApp.FindIchMefPackage(version) as IClientMefPackage;
                // Needs an IchDtdInfos entry whose version equals the submission's. Without one,
                // ichInfo is null and the FullName read throws into the catch.
                var metaDataVariable = PluginPackage.PluginContainer.Resolve<IUnityContainer>(ichInfo.FullName)
                    .Resolve<VELTATIA.TRS.Common.Core.Interface.IMetadataVariable>();
                var callFunc = clientMefPackage.MetaDataService();

                // The product ID is passed first, as the raw path string.
                var result =
                    await GetIchMetaData.LoadExcipient(selectedMetaDataProductId, submission, callFunc, metaDataVariable);

                trsApp = null;
                submission = null;
                // The service is disposed only after LoadExcipient has finished.
                callFunc.Dispose();
                metaDataVariable = null;
                return Ok(result);
            }
            catch (System.Exception ex)
            {
                Log.Error("Get throws exception", ex);
                return InternalServer(ex);
            }
        }

        // POST api/<MetaDataController>
        [HttpPost]
        public async Task<IActionResult> Post([FromBody] SummaryInfoModel info)
        {
            // This route depends on model binding and validation of SummaryInfoModel. Any binding
            // or validation error recorded in ModelState is logged and returned as 400 before the
            // application is loaded.
            if (!ModelState.IsValid)
            {
                // LogErrorModelState comes from the base class. It receives this action's name,
                // this controller's logger and the ModelState.
                await LogErrorModelState(nameof(Post), Log, ModelState);
                return BadRequest(ModelState);
            }
            try
            {
                // The application service is resolved only after the model is valid.
                var applicationService = GetApplicationFunc();
                // info.ApplicationKey picks the application, and the whole info model goes to the
                // summary call below.
                var application = await applicationService.GetApplication(info.ApplicationKey, true);
                // Disposed right after loading, as in the submission-number Get; only the loaded
                // application is used later.
                applicationService.Dispose();

                var summary = _getSummaryFunc();
                // GetCumulativeMetaDataSummary receives the application and the full request
                // model.
                var trees = await summary.GetCumulativeMetaDataSummary(application, info);
                summary.Dispose();
                return Ok(trees);
            }
            catch (System.Exception ex)
            {
                Log.Error("Get throws exception", ex);
                return InternalServer(ex);
            }
        }

        // PUT api/<MetaDataController>/5
        [HttpPut("{id}")]
        public void Put(int id, [FromBody] string value)
        {
        }

        // DELETE api/<MetaDataController>/5
        [HttpDelete("{id}")]
        public void Delete(int id)
        {
        }

        /// <summary>
        /// checkadd binds from the path as a bool, for example .../12/45/true/getallelementstatus.
        /// </summary>
        [HttpPost("{applicationKey}/{submissionId}/{checkadd}/getallelementstatus")]
        public async Task<IActionResult> GetAllElementStatus(long applicationKey, long submissionId, bool checkadd, [FromBody] List<Product32AModel> mdObject)
        {
            // The keys are not range-checked in this action.
            var infApp = await GetIchMetaData.GetInfApplication(applicationKey, submissionId);
            try
            {
                // The argument order differs from most routes: list, checkadd, service, then
                // submission.
                var results = await GetIchMetaData.GetAllElementStatusProduct32(mdObject, checkadd,
                infApp.MetaDataService, infApp.CurrenSubmission);
                return Ok(results);
            }
            catch (System.Exception ex)
            {
                Log.Error("Get throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// The product, dosage and manufacturer values come from the query string and pass
        /// unchanged. Each is null when absent.
        /// </summary>
        [HttpGet("counting32axproduct")]
        public async Task<IActionResult> Counting32axProduct([FromQuery] long applicationKey, [FromQuery] long submissionId, [FromQuery] string product,
            [FromQuery] string dosageForm, [FromQuery] string dosageStrength, [FromQuery] string manufacturer)
        {
            // Only the two keys are checked. The four strings are not.
            if (applicationKey <= 0)
            {
                var msg = EctdLocalizer[AppicationKey].Value;
                Log.Debug(msg);
                ModelState.AddModelError("applicationKey", msg);
            }

            if (submissionId <= 0)
            {
                var msg = EctdLocalizer[SubmissionNumber].Value;
                Log.Debug(msg);
                ModelState.AddModelError("submissionId", msg);
            }

            if (ModelState.ErrorCount > 0)
                return BadRequest(ModelState);
            try
            {
                // Same lookup as Counting32ax. An unknown submission throws into the catch.
                var applicationService = GetApplicationFunc();
                var application = await applicationService.GetApplication(applicationKey, true);
                var trsApp = _getTrsApplication();
                var submission = application.Submissions.Cast<VELTATIA.TRS.Common.Core.Interface.ISubmission>()
                    .FirstOrDefault(sub => sub.ID == submissionId);
                var version = submission.IchVersion;
                IIchDTDInfo ichInfo = trsApp.IchDtdInfos.FirstOrDefault(r => r.IchDTDVersion == version);

                var clientMefPackage = trsApp.FindIchMefPackage(version) as IClientMefPackage;
                var callFunc = clientMefPackage.MetaDataService();

                // The submission and service come first, followed by the four query strings in
                // declaration order.
                var results = await GetIchMetaData.CountNg32axProduct(submission, callFunc, product, dosageForm,
                    dosageStrength, manufacturer);

                submission = null;
                trsApp = null;
                callFunc.Dispose();

                return Ok(results);
            }
            catch (System.Exception ex)
            {
                Log.Error("Get throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Same path shape as the substance add, with the segment "addichdataproduct". For example,
        /// .../12/45/0/ich/addichdataproduct/MapA calls AddICHDataProduct with "MapA".
        /// </summary>
        [Route("{applicationKey}/{submissionId}/{counting32}/ich/addichdataproduct/{selectedMappingName}")]
        [HttpPost]
        public async Task<IActionResult> Post(long applicationKey, long submissionId, int counting32, string selectedMappingName,
            [FromBody] List<MetaDataObject> mdObject)
        {
            // These checks run before the mapping name is normalized.
            if (applicationKey <= 0)
            {
                var msg = EctdLocalizer[AppicationKey].Value;
                Log.Debug(msg);
                ModelState.AddModelError("applicationKey", msg);
            }

            if (submissionId <= 0)
            {
                var msg = EctdLocalizer[SubmissionNumber].Value;
                Log.Debug(msg);
                ModelState.AddModelError("submissionId", msg);
            }

            if (ModelState.ErrorCount > 0)
                return BadRequest(ModelState);
            try
            {
                // Turns a null mapping name into an empty string, as in the substance add route.
                selectedMappingName =
                    string.IsNullOrEmpty(selectedMappingName) ? "" : selectedMappingName;
                // Same lookup as the substance add route.
                var applicationService = GetApplicationFunc();
                var application = await applicationService.GetApplication(applicationKey, true);
                var trsApp = _getTrsApplication();
                var submission = application.Submissions.Cast<VELTATIA.TRS.Common.Core.Interface.ISubmission>()
                    .FirstOrDefault(sub => sub.ID == submissionId);

                var version = submission.IchVersion;
                IIchDTDInfo ichInfo = trsApp.IchDtdInfos.FirstOrDefault(r => r.IchDTDVersion == version);

                var clientMefPackage = trsApp.FindIchMefPackage(version) as IClientMefPackage;
                var callFunc = clientMefPackage.MetaDataService();

                // Starts at null. Both branches below assign it.
                List<string> results= null;

                // Same switch as the substance add route: counting32 of 0 or below calls
                // AddICHDataProduct, and anything above 0 calls AddICHSameDataProduct. The count
                // itself is not passed on.
                if (counting32 <= 0)
                {
                    // The arguments go in this order: body, submission, mapping name, service.
                    results = await GetIchMetaData.AddICHDataProduct(mdObject, submission, selectedMappingName, callFunc);
                }
                else
                {
                    // Same arguments as AddICHDataProduct.
                    results = await GetIchMetaData.AddICHSameDataProduct(mdObject, submission, selectedMappingName, callFunc);
                }
                
                submission = null;
                trsApp = null;
                // Disposed after the add returns, whichever branch ran.
                callFunc.Dispose();


                return Ok(results);
            }
            catch (System.Exception ex)
            {
                Log.Error("Get throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// For example, PUT .../12/45/0/ich/modifyichdataproduct/77/true binds counting32 0,
        /// nodeGroupId "77" and userModify true.
        /// </summary>
        [Route("{applicationKey}/{submissionId}/{counting32}/ich/modifyichdataproduct/{nodeGroupId}/{userModify}")]
        [HttpPut]
        public async Task<IActionResult> Put(long applicationKey, long submissionId, int counting32, string nodeGroupId, bool userModify,
            [FromBody] List<MetaDataObject> mdObject)
        {
            // Both keys are range-checked before any lookup runs.
            if (applicationKey <= 0)
            {
                var msg = EctdLocalizer[AppicationKey].Value;
                Log.Debug(msg);
                ModelState.AddModelError("applicationKey", msg);
            }

            if (submissionId <= 0)
            {
                var msg = EctdLocalizer[SubmissionNumber].Value;
                Log.Debug(msg);
                ModelState.AddModelError("submissionId", msg);
            }

            if (ModelState.ErrorCount > 0)
                return BadRequest(ModelState);
            try
            {
                // Same lookup sequence as the other range-checked routes.
                var applicationService = GetApplicationFunc();
                var application = await applicationService.GetApplication(applicationKey, true);
                var trsApp = _getTrsApplication();
                var submission = application.Submissions.Cast<VELTATIA.TRS.Common.Core.Interface.ISubmission>()
                    .FirstOrDefault(sub => sub.ID == submissionId);

                var version = submission.IchVersion;
                IIchDTDInfo ichInfo = trsApp.IchDtdInfos.FirstOrDefault(r => r.IchDTDVersion == version);

                var clientMefPackage = trsApp.FindIchMefPackage(version) as IClientMefPackage;
                var callFunc = clientMefPackage.MetaDataService();
                // Validation uses the same submission, service and nodeGroupId as the modify call
                // below. Any error returns 400 before ModifyICHDataProduct runs.
                var errorObject = await GetIchMetaData.ValidateToModifyProduct(submission, mdObject, callFunc, nodeGroupId, CommonLocalizer);
                if (errorObject.Count > 0)
                {
                    // Each error key becomes a ModelState field.
                    errorObject.ForEach(item =>
                    {
                        ModelState.AddModelError(item.Key, item.Value);
                    });
                    return BadRequest(ModelState);
                }
                // nodeGroupId comes before callFunc here, while the validation call above takes it
                // after the service.
                var result = await GetIchMetaData.ModifyICHDataProduct(mdObject, submission, nodeGroupId,
                    callFunc, userModify);

                application = null;
                // Disposes the service after the modify result has been obtained.
                callFunc.Dispose();

                return Ok(result);
            }
            catch (System.Exception ex)
            {
                Log.Error("Get throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// A DELETE with no body. For example, DELETE .../12/45/ich/deleteichdataproduct/77.
        /// </summary>
        [Route("{applicationKey}/{submissionId}/ich/deleteichdataproduct/{nodeGroupId}")]
        [HttpDelete]
        public async Task<IActionResult> Delete(long applicationKey, long submissionId, string nodeGroupId)
        {
            // Same range checks as the other range-checked routes.
            if (applicationKey <= 0)
            {
                var msg = EctdLocalizer[AppicationKey].Value;
                Log.Debug(msg);
                ModelState.AddModelError("applicationKey", msg);
            }

            if (submissionId <= 0)
            {
                var msg = EctdLocalizer[SubmissionNumber].Value;
                Log.Debug(msg);
                ModelState.AddModelError("submissionId", msg);
            }

            if (ModelState.ErrorCount > 0)
                return BadRequest(ModelState);
            try
            {
                // Same lookup sequence as the product modify route.
                var applicationService = GetApplicationFunc();
                var application = await applicationService.GetApplication(applicationKey, true);
                var trsApp = _getTrsApplication();
                var submission = application.Submissions.Cast<VELTATIA.TRS.Common.Core.Interface.ISubmission>()
                    .FirstOrDefault(sub => sub.ID == submissionId);

                var version = submission.IchVersion;
                IIchDTDInfo ichInfo = trsApp.IchDtdInfos.FirstOrDefault(r => r.IchDTDVersion == version);

                var clientMefPackage = trsApp.FindIchMefPackage(version) as IClientMefPackage;
                var callFunc = clientMefPackage.MetaDataService();
                // Checks only the route's nodeGroupId against the submission; this route takes no
                // body. Any error returns 400 before anything is deleted.
                var errorObject = await GetIchMetaData.ValidateToDeleteProduct(submission, callFunc, nodeGroupId);
                if (errorObject.Count > 0)
                {
                    errorObject.ForEach(item =>
                    {
                        ModelState.AddModelError(item.Key, item.Value);
                    });
                    return BadRequest(ModelState);
                }
                // The arguments go in this order: submission, nodeGroupId, service.
                var result = await GetIchMetaData.DeleteICHDataProduct(submission, nodeGroupId,
                    callFunc);

                application = null;
                callFunc.Dispose();

                return Ok(result);
            }
            catch (System.Exception ex)
            {
                Log.Error("Get throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// For example, POST .../12/45/ich/addichdataexcipient/77 adds the body's excipient items
        /// under node group "77".
        /// </summary>
        [Route("{applicationKey}/{submissionId}/ich/addichdataexcipient/{nodeGroupId}")]
        [HttpPost]
        public async Task<IActionResult> Post(long applicationKey, long submissionId, string nodeGroupId,
            [FromBody] List<MetaDataObject> mdObject)
        {
            // Same key checks as the excipient modify route.
            if (applicationKey <= 0)
            {
                var msg = EctdLocalizer[AppicationKey].Value;
                Log.Debug(msg);
                ModelState.AddModelError("applicationKey", msg);
            }

            if (submissionId <= 0)
            {
                var msg = EctdLocalizer[SubmissionNumber].Value;
                Log.Debug(msg);
                ModelState.AddModelError("submissionId", msg);
            }

            if (ModelState.ErrorCount > 0)
                return BadRequest(ModelState);
            try
            {
                // Same lookup sequence as the product routes.
                var applicationService = GetApplicationFunc();
                var application = await applicationService.GetApplication(applicationKey, true);
                var trsApp = _getTrsApplication();
                var submission = application.Submissions.Cast<VELTATIA.TRS.Common.Core.Interface.ISubmission>()
                    .FirstOrDefault(sub => sub.ID == submissionId);

                var version = submission.IchVersion;
                IIchDTDInfo ichInfo = trsApp.IchDtdInfos.FirstOrDefault(r => r.IchDTDVersion == version);

                var clientMefPackage = trsApp.FindIchMefPackage(version) as IClientMefPackage;
                var callFunc = clientMefPackage.MetaDataService();

                // The add route passes 2 here and the modify route passes 1. Keep each value with
                // its route when moving code between them.
                var errorObject = await GetIchMetaData.ValidateExcipient(submission, mdObject, callFunc, nodeGroupId, 2);
                if (errorObject.Count > 0)
                {
                    // Every validation error is added before the 400 is returned.
                    errorObject.ForEach(item =>
                    {
                        ModelState.AddModelError(item.Key, item.Value);
                    });
                    return BadRequest(ModelState);
                }
                // AddICHDataExcipient takes the service before nodeGroupId, the reverse of the
                // validation call's order.
                var results = await GetIchMetaData.AddICHDataExcipient(mdObject, submission, callFunc, nodeGroupId);

                application = null;
                callFunc.Dispose();

                return Ok(results);
            }
            catch (System.Exception ex)
            {
                Log.Error("Get throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Same path shape as the excipient add, but with PUT and "modifyichdataexcipient".
        /// </summary>
        [Route("{applicationKey}/{submissionId}/ich/modifyichdataexcipient/{nodeGroupId}")]
        [HttpPut]
        public async Task<IActionResult> Put(long applicationKey, long submissionId, string nodeGroupId,
            [FromBody] List<MetaDataObject> mdObject)
        {
            // Both keys are range-checked before the lookup.
            if (applicationKey <= 0)
            {
                var msg = EctdLocalizer[AppicationKey].Value;
                Log.Debug(msg);
                ModelState.AddModelError("applicationKey", msg);
            }

            if (submissionId <= 0)
            {
                var msg = EctdLocalizer[SubmissionNumber].Value;
                Log.Debug(msg);
                ModelState.AddModelError("submissionId", msg);
            }

            if (ModelState.ErrorCount > 0)
                return BadRequest(ModelState);
            try
            {
                // Same lookup sequence as the excipient add.
                var applicationService = GetApplicationFunc();
                var application = await applicationService.GetApplication(applicationKey, true);
                var trsApp = _getTrsApplication();
                var submission = application.Submissions.Cast<VELTATIA.TRS.Common.Core.Interface.ISubmission>()
                    .FirstOrDefault(sub => sub.ID == submissionId);

                var version = submission.IchVersion;
                IIchDTDInfo ichInfo = trsApp.IchDtdInfos.FirstOrDefault(r => r.IchDTDVersion == version);

                var clientMefPackage = trsApp.FindIchMefPackage(version) as IClientMefPackage;
                var callFunc = clientMefPackage.MetaDataService();
                // Passes 1 where the add route passes 2. Otherwise the call matches the add
                // route's validation.
                var errorObject = await GetIchMetaData.ValidateExcipient(submission, mdObject, callFunc, nodeGroupId, 1);
                if (errorObject.Count > 0)
                {
                    errorObject.ForEach(item =>
                    {
                        ModelState.AddModelError(item.Key, item.Value);
                    });
                    return BadRequest(ModelState);
                }
                // Runs only when ValidateExcipient found nothing for this node group.
                var results = await GetIchMetaData.ModifyICHDataExcipient(mdObject, submission, callFunc, nodeGroupId);

                application = null;
                callFunc.Dispose();

                return Ok(results);
            }
            catch (System.Exception ex)
            {
                Log.Error("Get throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// excipientNodeGroupId binds as a long, while nodeGroupId stays a string; they are passed
        /// to DeleteICHDataExcipient in that order.
        /// </summary>
        [Route("{applicationKey}/{submissionId}/ich/deleteichdataexcipient/{nodeGroupId}/{excipientNodeGroupId}")]
        [HttpDelete]
        public async Task<IActionResult> Delete(long applicationKey, long submissionId, string nodeGroupId, long excipientNodeGroupId)
        {
            // Both keys must be positive. The two node group values are not checked.
            if (applicationKey <= 0)
            {
                var msg = EctdLocalizer[AppicationKey].Value;
                Log.Debug(msg);
                ModelState.AddModelError("applicationKey", msg);
            }

            if (submissionId <= 0)
            {
                var msg = EctdLocalizer[SubmissionNumber].Value;
                Log.Debug(msg);
                ModelState.AddModelError("submissionId", msg);
            }

            if (ModelState.ErrorCount > 0)
                return BadRequest(ModelState);
            try
            {
                // Same lookup sequence as the other excipient routes.
                var applicationService = GetApplicationFunc();
                var application = await applicationService.GetApplication(applicationKey, true);
                var trsApp = _getTrsApplication();
                var submission = application.Submissions.Cast<VELTATIA.TRS.Common.Core.Interface.ISubmission>()
                    .FirstOrDefault(sub => sub.ID == submissionId);

                var version = submission.IchVersion;
                IIchDTDInfo ichInfo = trsApp.IchDtdInfos.FirstOrDefault(r => r.IchDTDVersion == version);

                var clientMefPackage = trsApp.FindIchMefPackage(version) as IClientMefPackage;
                var callFunc = clientMefPackage.MetaDataService();

                // No validation runs before this delete.
                var result = await GetIchMetaData.DeleteICHDataExcipient(excipientNodeGroupId, submission,
                    callFunc, nodeGroupId);

                submission = null;
                trsApp = null;
                callFunc.Dispose();

                return Ok(result);
            }
            catch (System.Exception ex)
            {
                Log.Error("Get throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// The template says {editindex} while the parameter is editIndex. Route values are matched
        /// without regard to case, so the value still binds. operation is passed on unchanged.
        /// </summary>
        [HttpPost("{applicationKey}/{submissionId}/{editindex}/{operation}/updatesortorderich")]
        public async Task<IActionResult> UpdateSortOrderICH(long applicationKey, long submissionId, int editIndex, int operation,
           [FromBody] List<MetaDataObject> mdObject)
        {
            // The keys are not range-checked in this action.
            var infApp = await GetIchMetaData.GetInfApplication(applicationKey, submissionId);
            try
            {
                // editIndex and operation are passed through as bound integers, without range
                // checks here.
                var results = await GetIchMetaData.UpdateSortOrderICH(mdObject, infApp.CurrenSubmission,
                infApp.MetaDataService, editIndex, operation);
                return Ok(results);
            }
            catch (System.Exception ex)
            {
                Log.Error("Post throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Same path shape as updatesortorderich, ending in "updatesortordersubstanceich".
        /// </summary>
        [HttpPost("{applicationKey}/{submissionId}/{editindex}/{operation}/updatesortordersubstanceich")]
        public async Task<IActionResult> UpdateSortOrderSubstanceICH(long applicationKey, long submissionId, int editIndex, int operation,
           [FromBody] List<MetaDataObject> mdObject)
        {
            // The lookup runs before the try, as in updatesortorderich.
            var infApp = await GetIchMetaData.GetInfApplication(applicationKey, submissionId);
            try
            {
                // The same five arguments as UpdateSortOrderICH, sent to the substance reorder.
                var results = await GetIchMetaData.UpdateSortOrderSubstance(mdObject, infApp.CurrenSubmission,
                infApp.MetaDataService, editIndex, operation);
                return Ok(results);
            }
            catch (System.Exception ex)
            {
                Log.Error("Post throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Same path shape as the other sort-order routes, with editindex also choosing the list.
        /// </summary>
        [HttpPost("{applicationKey}/{submissionId}/{editindex}/{operation}/updatesortorderindinovelich")]
        public async Task<IActionResult> UpdateSortOrderIndicationAndNovel(long applicationKey, long submissionId, int editIndex, int operation,
           [FromBody] List<MetaDataObject> mdObject)
        {
            // The lookup runs for every editIndex, including values that reorder nothing.
            var infApp = await GetIchMetaData.GetInfApplication(applicationKey, submissionId);
            try
            {
                // Starts at false, so an editIndex that matches neither check below returns
                // Ok(false).
                var results = false;
                // editIndex picks the list to reorder: 1 reorders indications and 2 reorders novel
                // excipients. Any other value touches nothing and returns Ok(false). editIndex is
                // also passed on to the callee.
                if (editIndex == 1)
                {
                    results = await GetIchMetaData.UpdateSortOrderIndication(mdObject, infApp.CurrenSubmission,
                    infApp.MetaDataService, editIndex, operation);
                }
                // The two checks are separate, but editIndex cannot equal both 1 and 2, so at most
                // one reorder runs.
                if (editIndex == 2)
                {
                    results = await GetIchMetaData.UpdateSortOrderNovel(mdObject, infApp.CurrenSubmission,
                  infApp.MetaDataService, editIndex, operation);
                }
                return Ok(results);
            }
            catch (System.Exception ex)
            {
                Log.Error("Post throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Neither range checks nor GetInfApplication run here. Both keys go straight to
        /// GetSubstanceTemplates.
        /// </summary>
        [HttpGet("GetSubstanceTemplates/{applicationKey}/{submissionId}")]
        public async Task<IActionResult> GetSubstanceTemplates(long applicationKey, long submissionId)
        {
            try
            {
                // The template list returned by GetSubstanceTemplates becomes the 200 body.
                var results = await GetIchMetaData.GetSubstanceTemplates(applicationKey, submissionId);
                return Ok(results);
            }
            catch (System.Exception ex)
            {
                Log.Error("GetSubstanceTemplates throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Both keys go straight to the business call, with no lookup in this action.
        /// </summary>
        [HttpGet("CheckAllowChangeSubstanceTemplate/{applicationKey}/{submissionId}")]
        public async Task<IActionResult> CheckAllowChangeSubstanceTemplate(long applicationKey, long submissionId)
        {
            try
            {
                // The yes-or-no answer from CheckAllowChangeSubstanceTemplate becomes the 200
                // body.
                var result = await GetIchMetaData.CheckAllowChangeSubstanceTemplate(applicationKey, submissionId);
                return Ok(result);
            }
            catch (System.Exception ex)
            {
                Log.Error("CheckAllowChangeSubstanceTemplate throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// nodeGroupKey binds from the path as a long, for example GetSubstanceTemplate/12/45/7.
        /// </summary>
        [HttpGet("GetSubstanceTemplate/{applicationKey}/{submissionId}/{nodeGroupKey}")]
        public async Task<IActionResult> GetSubstanceTemplate(long applicationKey, long submissionId, long nodeGroupKey)
        {
            try
            {
                // The three keys are passed in path order.
                var result = await GetIchMetaData.GetSubstanceTemplate(applicationKey, submissionId, nodeGroupKey);
                return Ok(result);
            }
            catch (System.Exception ex)
            {
                Log.Error("GetSubstanceTemplate throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// PUT with a SubstanceTemplateModel body carrying ApplicationKey, SubmissionKey and the
        /// template data.
        /// </summary>
        [HttpPut("UpdateSubstanceTemplate")]
        public async Task<IActionResult> UpdateSubstanceTemplate(
            [FromBody] SubstanceTemplateModel model)
        {
            // Stays false unless ModifySubstanceTemplate completes. A false result returns 200
            // with false. An exception returns a bare 500 without the InternalServer payload the
            // other routes use.
            var updateSucceeded = false;
            try
            {
                // Every lookup step sits inside the try, so any failure ends in the bare 500
                // below.
                var applicationService = GetApplicationFunc();
                // model.ApplicationKey is used without a range check.
                var application = await applicationService.GetApplication(model.ApplicationKey, true);
                var trsApp = _getTrsApplication();
                // model.SubmissionKey is matched against the submission ID.
                var submission = application.Submissions.Cast<VELTATIA.TRS.Common.Core.Interface.ISubmission>()
                    .FirstOrDefault(sub => sub.ID == model.SubmissionKey);
                // An unknown SubmissionKey leaves submission null, and this read throws into the
                // catch.
                var version = submission.IchVersion;
                // Same package lookup by ICH version as the other routes. This route does not look
                // up DTD info.
                var clientMefPackage = trsApp.FindIchMefPackage(version) as IClientMefPackage;
                var metadata = clientMefPackage.MetaDataService();
                // The model, the service and the submission are passed in that order, and the
                // result becomes the response body.
                updateSucceeded = await GetIchMetaData.ModifySubstanceTemplate(model, metadata, submission);
            }
            catch (Exception ex)
            {
                // Logs the exception object alone, without a message text.
                Log.Error(ex);
                return StatusCode(500);
            }
            // Reached only after the try has finished, so the value is the callee's result.
            return Ok(updateSucceeded);
        }

        /// <summary>
        /// POST with a CheckSubstanceTemplateModel body that carries the keys, Nodegroups and
        /// TemplateName.
        /// </summary>
        [HttpPost("canChangeSubstanceTemplate")]
        public async Task<IActionResult> CanChangeSubstanceTemplate([FromBody] CheckSubstanceTemplateModel model)
        {
            // Keys and template name come from the body model, and this line runs before the try.
            var infApp = await GetIchMetaData.GetInfApplication(model.ApplicationKey, model.SubmissionId);
            try
            {
                // Nodegroups and TemplateName from the body are passed after the service.
                var results = await GetIchMetaData.CanChangeSubstanceTemplate(infApp.CurrenSubmission, 
                    infApp.MetaDataService, model.Nodegroups, model.TemplateName);
                return Ok(results);
            }
            catch (System.Exception ex)
            {
                Log.Error("CanChangeSubstanceTemplate throws exception", ex);
                return InternalServer(ex);
            }
        }


        /// <summary>
        /// Same path shape as the other sort-order routes, ending in "updatesortorderproductich".
        /// </summary>
        [HttpPost("{applicationKey}/{submissionId}/{editindex}/{operation}/updatesortorderproductich")]
        public async Task<IActionResult> UpdateSortOrderProductICH(long applicationKey, long submissionId, int editIndex, int operation,
           [FromBody] List<MetaDataObject> mdObject)
        {
            // The lookup runs before the try.
            var infApp = await GetIchMetaData.GetInfApplication(applicationKey, submissionId);
            try
            {
                // The same five arguments as the other sort-order calls, sent to the product
                // reorder.
                var results = await GetIchMetaData.UpdateSortOrderProductICH(mdObject, infApp.CurrenSubmission,
                infApp.MetaDataService, editIndex, operation);
                return Ok(results);
            }
            catch (System.Exception ex)
            {
                Log.Error("Post throws exception", ex);
                return InternalServer(ex);
            }
        }


        /// <summary>
        /// nodeGroupId is an extra path segment. For example, POST
        /// .../12/45/1/2/77/updatesortorderexcipientich reorders within node group "77".
        /// </summary>
        [HttpPost("{applicationKey}/{submissionId}/{editindex}/{operation}/{nodeGroupId}/updatesortorderexcipientich")]
        public async Task<IActionResult> UpdateSortOrderExcipientICH(long applicationKey, long submissionId, int editIndex, int operation, string nodeGroupId,
           [FromBody] List<MetaDataObject> mdObject)
        {
            // The lookup runs before the try.
            var infApp = await GetIchMetaData.GetInfApplication(applicationKey, submissionId);
            try
            {
                // nodeGroupId is passed last, after editIndex and operation.
                var results = await GetIchMetaData.UpdateSortOrderExcipientICH(mdObject, infApp.CurrenSubmission,
                infApp.MetaDataService, editIndex, operation, nodeGroupId);
                return Ok(results);
            }
            catch (System.Exception ex)
            {
                Log.Error("Post throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// snodegroups goes through as the raw route string.
        /// </summary>
        [HttpPost("{applicationKey}/{submissionId}/{snodegroups}/canaddexcipientmetadata")]
        public async Task<IActionResult> CanaddExcipientMetadata(long applicationKey, long submissionId, string snodegroups, 
           [FromBody] List<MetaDataObject> mdObject)
        {
            try
            {
                // Here GetInfApplication sits inside the try, so its exceptions are logged and
                // returned through InternalServer, unlike most GetInfApplication routes above.
                var infApp = await GetIchMetaData.GetInfApplication(applicationKey, submissionId);
                // snodegroups goes after the service.
                var results = await GetIchMetaData.CanAddExcipient(mdObject, infApp.CurrenSubmission,
                                            infApp.MetaDataService, snodegroups);
                return Ok(results);
            }
            catch (System.Exception ex)
            {
                Log.Error("CanaddExcipientMetadata throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// excipientNodeGroupId binds from the {excipientnodegroupid} segment; route value names
        /// are matched without regard to case.
        /// </summary>
        [HttpPost("{applicationKey}/{submissionId}/{snodegroups}/{excipientnodegroupid}/canupdateexcipientmetadata")]
        public async Task<IActionResult> CanUpdateExcipientMetadata(long applicationKey, long submissionId, string snodegroups, long excipientNodeGroupId,
           [FromBody] List<MetaDataObject> mdObject)
        {
            // As in CanaddExcipientMetadata, the lookup sits inside the try.
            try
            {
                // The keys are not range-checked before this call.
                var infApp = await GetIchMetaData.GetInfApplication(applicationKey, submissionId);
                // snodegroups and excipientNodeGroupId go in that order after the service.
                var results = await GetIchMetaData.CanUpdateExcipient(mdObject, infApp.CurrenSubmission,
                                            infApp.MetaDataService, snodegroups, excipientNodeGroupId);
                return Ok(results);
            }
            catch (System.Exception ex)
            {
                Log.Error("CanUpdateExcipientMetadata throws exception", ex);
                return InternalServer(ex);
            }
        }


        /// <summary>
        /// Both keys come from the query string and are not range-checked.
        /// </summary>
        [HttpGet("isAdvancedTemplate")]
        public async Task<IActionResult> IsAdvancedTemplate([FromQuery] long applicationKey, [FromQuery] long submissionId)
        {
            try
            {
                // Only the application is loaded. No ITrsApplication or MEF package is needed for
                // this check.
                var applicationService = GetApplicationFunc();
                var application = await applicationService.GetApplication(applicationKey, true);
                // Reads the SpecificICHNodeGroup setting from the submission's region
                // configuration. A missing key gives null through ?. and an empty or missing value
                // falls back to "ICH". If no submission matches the ID, the chained access throws
                // and the catch returns a 500.
                var specificNode = application.Submissions.Cast<VELTATIA.TRS.Common.Core.Interface.ISubmission>()
                    .FirstOrDefault(sub => sub.ID == submissionId)
                    .RegionConfiguration.AppSettings.Settings["SpecificICHNodeGroup"]?.Value;
                // For example, a setting value of "X" gives "X", while an empty or missing setting
                // gives "ICH".
                var desiredID = string.IsNullOrEmpty(specificNode) ? "ICH" : specificNode.ToString();
                // Only the node group ID reaches IsAdvancedTemplate. The application and
                // submission stay in this action.
                var result =
                    await GetIchMetaData.IsAdvancedTemplate(desiredID);
                return Ok(result);
            }
            catch (System.Exception ex)
            {
                Log.Error("IsAdvancedTemplate throws exception", ex);
                return InternalServer(ex);
            }
        }


        /// <summary>
        /// Takes no input and loads neither an application nor a submission.
        /// </summary>
        [HttpGet("getConfigAllowAmpersAnd")]
        public async Task<IActionResult> GetConfigAllowAmpersAnd()
        {
            try
            {
                // The configuration value from GetConfigAllowAmpersAnd becomes the 200 body.
                var results =
                    await GetIchMetaData.GetConfigAllowAmpersAnd();
                return Ok(results);
            }
            catch (System.Exception ex)
            {
                Log.Error("GetConfigAllowAmpersAnd throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Calls CanAddProduct32A, the same method canaddmetadata uses, but builds its own metadata
        /// service after range-checking the keys.
        /// </summary>
        [HttpGet("canaddproductmetadata")]
        public async Task<IActionResult> CanAddProductMetadata([FromQuery] long applicationKey, [FromQuery] long submissionId)
        {
            // Both keys must be positive, and both errors can be reported in one 400.
            if (applicationKey <= 0)
            {
                var msg = EctdLocalizer[AppicationKey].Value;
                Log.Debug(msg);
                ModelState.AddModelError("applicationKey", msg);
            }

            if (submissionId <= 0)
            {
                var msg = EctdLocalizer[SubmissionNumber].Value;
                Log.Debug(msg);
                ModelState.AddModelError("submissionId", msg);
            }

            if (ModelState.ErrorCount > 0)
                return BadRequest(ModelState);
            try
            {
                // Same lookup sequence as CanAddSubstanceMetadata.
                var applicationService = GetApplicationFunc();
                var application = await applicationService.GetApplication(applicationKey, true);
                var trsApp = _getTrsApplication();
                var submission = application.Submissions.Cast<VELTATIA.TRS.Common.Core.Interface.ISubmission>()
                    .FirstOrDefault(sub => sub.ID == submissionId);
                var version = submission.IchVersion;
                IIchDTDInfo ichInfo = trsApp.IchDtdInfos.FirstOrDefault(r => r.IchDTDVersion == version);
                var clientMefPackage = trsApp.FindIchMefPackage(version) as IClientMefPackage;
                var callFunc = clientMefPackage.MetaDataService();

                // The same call canaddmetadata makes, using the submission and service built here.
                var result =
                    await GetIchMetaData.CanAddProduct32A(submission, callFunc);

                submission = null;
                trsApp = null;
                callFunc.Dispose();

                return Ok(result);
            }
            catch (System.Exception ex)
            {
                Log.Error("Get throws exception", ex);
                return InternalServer(ex);
            }
        }
    }
}

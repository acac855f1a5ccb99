/*
 * Exposes HTTP endpoints under api/vlm/DmsDocument for reading and changing document lock state,
 * checking existence, page count and crop box, auditing links and external targets, listing
 * earlier versions and history, and converting a PDF to XOD. Each action calls one of two factory
 * delegates to get a business object or a VManager from the plugin container, uses it inside a
 * using block so it is disposed before the response is returned, and wraps the result in Ok.
 * Failures are logged and turned into a bare 500 or handed to InternalServer. Several actions
 * first check ModelState, log its errors and answer BadRequest. The two delegates are set in the
 * constructor and cleared in Dispose.
 */
using VELTATIA.TRS.API.VLM.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm.Business;
using VELTATIA.TRS.Common.PDF.Vlm.Core;
using VELTATIA.TRS.Common.PDF.Vlm.Enums;
using VELTATIA.TRS.Common.PDF.Vlm.Helpers;
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.VLM.Plugin.Controllers
{
    /// <summary>
    /// The [controller] token is replaced by the class name without its Controller suffix, so every
    /// route below starts with api/vlm/DmsDocument.
    /// </summary>
    [Route("api/vlm/[controller]")]
    public class DmsDocumentController : VlmBaseController
    {
        /// <summary>
        /// One static logger is shared by all instances and named after the declaring type, which
        /// MethodBase gives at type initialization.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Called once per action, so the business object is resolved when a request needs it
        /// rather than when the controller is built, and each action disposes what it gets.
        /// </summary>
        private Func<DmsDocumentBusiness> _dmsDocumentBusinessFunc;
        /// <summary>
        /// Used by the version and history-insert actions, which go to VManager directly instead of
        /// through the business layer.
        /// </summary>
        private Func<VManager> _createVManager;

        public DmsDocumentController(
            IHttpContextAccessor httpContextAccessor,
            IConfiguration configuration) : base(httpContextAccessor, configuration)
        {
            // Both lambdas only capture the container lookup; nothing is resolved here, so
            // constructing the controller cannot fail on a missing registration.
            _createVManager = () => PluginPackage.PluginContainer.Resolve<VManager>();
            _dmsDocumentBusinessFunc = () => PluginPackage.PluginContainer.Resolve<DmsDocumentBusiness>();
        }

        
        /// <summary>
        /// Lock state is sent partly in the body (document identity) and partly in the route (key
        /// name, lock flag, application type as an integer).
        /// </summary>
        [HttpPost]
        [Route("UpdateDocState/{keyName}/{isLocked}/{appType}")]
        public async Task<IActionResult> UpdateDocState(
            [FromBody]DmsVlmInfo requestModel,
            string keyName,
            bool isLocked,
            int appType)
        {
            // Invalid body binding is logged through the base helper and answered with 400
            // carrying the ModelState errors, before any business object is created.
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("UpdateDocState", Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                ApplicationType appTempType;
                // Because appType.ToString() is always a numeric string, TryParse accepts it and
                // casts the number to ApplicationType even when no member has that value; for
                // example appType 7 yields (ApplicationType)7.
                Enum.TryParse<ApplicationType>(appType.ToString(), out appTempType);

                // The timer is the outer using, so the measured time includes resolving the
                // business object, the update and disposing that object.
                using (LogTimerFactory.WebServiceTimer(Log, "UpdateDocState"))
                using (var bm = _dmsDocumentBusinessFunc())
                {
                    // The user recorded with the change is the authenticated CurrentUser from the
                    // base controller, not anything supplied in the request.
                    var result = bm.UpdateDocState(requestModel.Dms, requestModel.Volume, requestModel.InitialId, requestModel.Version,
                        requestModel.ContentType, requestModel.ReferencePath, requestModel.FileName, keyName, isLocked, appTempType, CurrentUser.UserName);

                    return Ok(result);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one while resolving or disposing the business object, is
                // logged and answered with an empty 500.
                Log.Error("UpdateDocState throw exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Returns whether the named lock is held on the document together with who holds it, when
        /// it was taken and a readable message.
        /// </summary>
        [HttpPost]
        [Route("DocIsLocked/{keyName}")]
        public async Task<IActionResult> DocIsLocked(
            [FromBody]DmsVlmInfo requestModel,
            string keyName)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("DocIsLocked", Log, ModelState);

                return BadRequest(ModelState);
            }

            try
            {
                using (LogTimerFactory.WebServiceTimer(Log, "DocIsLocked"))
                using (var bm = _dmsDocumentBusinessFunc())
                {
                    string explanation = "";
                    string author;
                    string lockDateText;
                    DateTime lockDate;

                    // The three out values are filled by the business call; the response passes
                    // author and lockDate through unchanged whether or not the lock is held.
                    var isLocked = bm.DocIsLocked(
                        requestModel.Dms, requestModel.Volume, requestModel.InitialId, requestModel.Version, requestModel.ContentType, keyName,
                        out author, out lockDateText, out lockDate);
                    if (isLocked)
                    {
                        // Lowercasing first makes the match case-insensitive, so "Bookmark Lock"
                        // and "BOOKMARK LOCK" both pick the bookmark message; any other key name
                        // leaves the explanation empty even when locked.
                        if (keyName.ToLower().CompareTo("bookmark lock") == 0)
                        {
                            explanation =
                                "The bookmarks of current document are locked.\r\n" +
                                $"  - User : {author}\r\n" +
                                $"  - Date : {lockDateText}\r\n";
                        }
                        else if (keyName.ToLower().CompareTo("annotation lock") == 0)
                        {
                            explanation =
                                "The annotations of current document are locked.\r\n" +
                                $"  - User : {author}\r\n" +
                                $"  - Date : {lockDateText}\r\n";
                        }
                    }

                    // The anonymous object is serialized as the response body; explanation stays
                    // "" unless the document is locked and the key is one of the two known lock
                    // names.
                    var result = new
                    {
                        isLocked = isLocked,
                        explanation = explanation,
                        author = author,
                        lockDate = lockDate
                    };

                    return Ok(result);
                }
            }
            catch (Exception ex)
            {
                Log.Error("DocIsLocked throw exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The two route flags are handed straight to ConvertPdfToXod together with the document
        /// and preference info from the body, and the business result is returned as is.
        /// </summary>
        [HttpPost]
        [Route("getXodDocument/{isMigrate}/{isConvertVirtualBookmark}")]
        public async Task<IActionResult> GetXodDocument(
            [FromBody] PdfToXodModel requestModel,
            bool isMigrate,
            bool isConvertVirtualBookmark)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("UpdateDocState", Log, ModelState);

                return BadRequest(ModelState);
            }

            try
            {
                using (LogTimerFactory.WebServiceTimer(Log, "UpdateDocState"))
                using (var bm = _dmsDocumentBusinessFunc())
                {
                    var result = bm.ConvertPdfToXod(requestModel.DmsInfo, requestModel.PreferenceInfo, isMigrate, isConvertVirtualBookmark);

                    return Ok(result);
                }
            }
            catch (Exception ex)
            {
                Log.Error("UpdateDocState throw exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// No ModelState check is done here; the bound body goes straight to the business call.
        /// </summary>
        [HttpPost]
        [Route("isExisting")]
        public async Task<IActionResult> IsExisting([FromBody] DmsVlmInfo dmsInfo)
        {
            // The DMS timer wraps the whole try/catch, so the logged duration also covers the
            // failure path.
            using (LogTimerFactory.DMSTimer(Log, "IsExisting"))
            {
                try
                {
                    using (var dmsDocumentBusiness = _dmsDocumentBusinessFunc())
                    {
                        var isExisting = await dmsDocumentBusiness.IsExisting(dmsInfo);
                        return Ok(isExisting);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("IsExisting throw exception", ex);
                    // Unlike the earlier actions, failures go to the base InternalServer helper
                    // with the exception rather than to a bare status code.
                    return InternalServer(ex);
                }
            }
        }

        /// <summary>
        /// The request model itself serves as the file description, and its PageNum is passed again
        /// as a separate argument to pick the page.
        /// </summary>
        [HttpPost]
        [Route("getCropBox")]
        public async Task<IActionResult> GetCropBox([FromBody] GetCropBoxRequestModel fileInfo)
        {
            using (LogTimerFactory.DMSTimer(Log, "GetCropBox"))
            {
                try
                {
                    using (var dmsDocumentBussiness = _dmsDocumentBusinessFunc())
                    {
                        var result = await dmsDocumentBussiness.GetCropBox(fileInfo, fileInfo.PageNum);
                        return Ok(result);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("GetCropBox throw exception", ex);
                    return InternalServer(ex);
                }
            }
        }

        /// <summary>
        /// Unlike the other actions, a failing page-count lookup still answers 200, with 0 as the
        /// count.
        /// </summary>
        [HttpPost]
        [Route("getPageCount")]
        public async Task<IActionResult> GetPageCount([FromBody] DmsVlmInfo dmsInfo)
        {
            using (LogTimerFactory.DMSTimer(Log, "GetPageCount"))
            using (var dmsDocumentBus = _dmsDocumentBusinessFunc())
            {
                // Starts at 0 so that when GetPageCount throws, the logged error leaves 0 as the
                // returned count; callers cannot tell that from a document with no pages.
                int nPageCount = 0;

                try
                {
                    // Only this call is inside the try; resolving the business object happens in
                    // the using header, so an exception there leaves the action unhandled.
                    nPageCount = await dmsDocumentBus.GetPageCount(dmsInfo);
                }
                catch (Exception ex)
                {
                    Log.Error("GetPageCount throw exception", ex);
                }

                return Ok(nPageCount);
            }
        }

        /// <summary>
        /// Audits one hyperlink given by its source page and rectangle, passing nCurAudit through
        /// to the business layer.
        /// </summary>
        [HttpPost]
        [Route("auditLinkProperties")]
        public async Task<IActionResult> AuditHyperlinkProperties([FromBody] AuditHyperlinkPropertiesRequestModel request)
        {
            using (LogTimerFactory.DMSTimer(Log, "AuditHyperlinkProperties"))
            {
                try
                {
                    // Declared outside the using so the result can be returned after the business
                    // object has been disposed.
                    AuditResult auditResult = default(AuditResult);

                    using (var dmsDocumentBus = _dmsDocumentBusinessFunc())
                    {
                        auditResult = await dmsDocumentBus.AuditHyperlinkProperties(request.DmsInfo, request.nSourcePage, request.linkRect, request.nCurAudit);
                    }

                    return Ok(auditResult);
                }
                catch (Exception er)
                {
                    // This catch does not write to the log; the exception reaches only
                    // InternalServer.
                    return InternalServer(er);
                }
            }
        }

        /// <summary>
        /// Forwards the destination details of a link into another DMS document (magnification,
        /// named destination and its magnification, destination page, zoom rectangle and zoom) for
        /// auditing.
        /// </summary>
        [HttpPost]
        [Route("auditActionExternalDmsDoc")]
        public async Task<IActionResult> AuditActionExternalDmsDoc([FromBody] AuditActionExternalDmsDocRequest request)
        {
            using (LogTimerFactory.DMSTimer(Log, "AuditActionExternalDmsDoc"))
            {
                try
                {
                    AuditResult auditResult = default(AuditResult);

                    using (var dmsDocumentBus = _dmsDocumentBusinessFunc())
                    {
                        auditResult = await dmsDocumentBus.AuditActionExternalDmsDoc(
                            request.DmsInfo, request.magnification, request.nNamedDestMagnification, request.namedDest, request.nDestPage,
                            request.zoomRect, request.zoom, request.nCurAudit);
                    }

                    return Ok(auditResult);
                }
                catch (Exception er)
                {
                    Log.Error("AuditActionExternalDmsDoc throw exception", er);
                    return InternalServer(er);
                }
            }
        }

        /// <summary>
        /// Body shape for validateDmsFiles, declared inside the controller because only that action
        /// binds it.
        /// </summary>
        public class DmsFileValidationRequest
        {
            public IList<LinkKeyword> Keywords { get; set; }
        }

        /// <summary>
        /// Checks a list of link keywords against the DMS and reports which came back from the
        /// check and how many did not.
        /// </summary>
        [HttpPost]
        [Route("validateDmsFiles")]
        public async Task<IActionResult> ValidateDmsFiles([FromBody] DmsFileValidationRequest request)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("ValidateDmsFiles", Log, ModelState);

                return BadRequest(ModelState);
            }

            using (LogTimerFactory.DMSTimer(Log, "ValidateDmsFiles"))
            {
                try
                {
                    using (var dmsDocumentBussiness = _dmsDocumentBusinessFunc())
                    {
                        var resultKeys = dmsDocumentBussiness.ValidateDmsFiles(request.Keywords);
                        // Each key returned by ValidateDmsFiles is counted as not validated, so 10
                        // keywords with 3 returned gives ValidatedNum 7.
                        int nValidatedCount = request.Keywords.Count - resultKeys.Count;
                        return Ok(new
                        {
                            ResultKeys = resultKeys,
                            ValidatedNum = nValidatedCount
                        });
                    }
                }
                catch (Exception er)
                {
                    Log.Error("ValidateDmsFiles throw exception", er);

                    return InternalServer(er);
                }
            }
        }

        /// <summary>
        /// Audits a link to an external file by path, named destination and page, at the requested
        /// audit level.
        /// </summary>
        [HttpPost]
        [Route("auditExternalDoc")]
        public async Task<IActionResult> AuditExternalDoc([FromBody] AuditExternalDmsDocRequest request)
        {
            using (LogTimerFactory.DMSTimer(Log, "AuditExternalDoc"))
            {
                try
                {
                    AuditResult auditResult = default(AuditResult);

                    using (var dmsDocumentBus = _dmsDocumentBusinessFunc())
                    {
                        auditResult = await dmsDocumentBus.AuditExternalDoc(
                            request.DmsInfo, request.magnification, request.filePath,
                            request.namedDest, request.nDestPage, request.auditLevel);
                    }

                    return Ok(auditResult);
                }
                catch (Exception er)
                {
                    Log.Error("AuditExternalDoc throw exception", er);
                    return InternalServer(er);
                }
            }
        }

        /// <summary>
        /// Query-string variant: the document is identified by four separate parameters and
        /// answered by VManager rather than the business layer.
        /// </summary>
        [HttpGet]
        [Route("isCurrentVersion")]
        public async Task<IActionResult> IsCurrentVersion([FromQuery]string dms, [FromQuery]string volume, [FromQuery]string objectID, [FromQuery]string contentType)
        {
            bool result = false;

            try
            {
                // The check sits inside the try, so an exception thrown while logging the model
                // errors is also caught and logged.
                if (!ModelState.IsValid)
                {
                    await LogErrorModelState("IsCurrentVersion", Log, ModelState);

                    return BadRequest(ModelState);
                }

                // The flag is read while the VManager is alive and kept in result, which is
                // returned after the using block disposes it.
                using (VManager vManager = _createVManager())
                {
                    result = vManager.IsCurrentVersion(dms, volume, objectID, contentType);
                }
            }
            catch (Exception er)
            {
                Log.Error("IsCurrentVersion throw exception", er);
                return InternalServer(er);
            }

            return Ok(result);
        }

        /// <summary>
        /// Same flow as IsCurrentVersion; only the VManager method differs.
        /// </summary>
        [HttpGet]
        [Route("isLatestVersion")]
        public async Task<IActionResult> IsLatestVersion([FromQuery]string dms, [FromQuery]string volume, [FromQuery]string objectID, [FromQuery]string contentType)
        {
            bool result = false;
            try
            {
                if (!ModelState.IsValid)
                {
                    await LogErrorModelState("IsLatestVersion", Log, ModelState);

                    return BadRequest(ModelState);
                }

                using (VManager vManager = _createVManager())
                {
                    result = vManager.IsLatestVersion(dms, volume, objectID, contentType);
                }
            }
            catch (Exception er)
            {
                Log.Error("IsLatestVersion throw exception", er);
                return InternalServer(er);
            }

            return Ok(result);
        }

        /// <summary>
        /// Response for getVersionLabels: the newest qualifying version and its rendition, plus
        /// every qualifying version-rendition pair.
        /// </summary>
        public class VersionRendtionsResponseModel
        {
            /// <summary>
            /// Empty strings and an empty list mean a request with no qualifying version still
            /// returns a fully populated object rather than nulls.
            /// </summary>
            public VersionRendtionsResponseModel()
            {
                Version = string.Empty;
                Rendition = string.Empty;
                VersionRenditions = new List<VersionRendition>();
            }
            public string Version { get; set; }
            public string Rendition { get; set; }

            public List<VersionRendition> VersionRenditions { get; set; }
        }

        /// <summary>
        /// Lists the versions of a document that are older than the given version and picks the
        /// newest of them as Version and Rendition.
        /// </summary>
        [HttpGet]
        [Route("getVersionLabels")]
        public async Task<IActionResult> GetVersionLabels(
            [FromQuery]string dms, [FromQuery]string volume, [FromQuery]string initialID, [FromQuery]string version)
        {
            var result = new VersionRendtionsResponseModel();
            try
            {
                if (!ModelState.IsValid)
                {
                    await LogErrorModelState("GetVersionLabels", Log, ModelState);

                    return BadRequest(ModelState);
                }

                using (VManager vManager = _createVManager())
                {
                    VersionRenditionHelper versionRenditionHelper = new VersionRenditionHelper();
                    // All rows for the document's initial ID are fetched once and then filtered in
                    // memory.
                    DataRowCollection foundRowCollections = vManager.GetListObjectVersionLabels(dms, volume, initialID);
                    // The running maximum starts at 0.0, so the first qualifying row always
                    // becomes the maximum.
                    string strMaxVersion = "0.0";
                    int nVersionInputMajor, nVersionInputMinor;

                    // If the input version cannot be parsed or no rows come back, the loop is
                    // skipped and the empty response model is returned with 200.
                    if (versionRenditionHelper.GetVersionFromFloadString(version, out nVersionInputMajor, out nVersionInputMinor)
                        && foundRowCollections != null)
                    {
                        int nMaxVersionMajor, nMaxVersionMinor, nVersionMajor, nVersionMinor;
                        // Declared outside the loop and overwritten per row; a column holding
                        // DBNull gives "" through Convert.ToString.
                        string strVersionLabel = "";
                        string strContentType = "";
                        foreach (DataRow dataRow in foundRowCollections)
                        {
                            if (dataRow["VersionLabel"] != null)
                            {
                                strVersionLabel = Convert.ToString(dataRow["VersionLabel"]);
                            }

                            if (dataRow["ContentType"] != null)
                            {
                                strContentType = Convert.ToString(dataRow["ContentType"]);
                            }

                            // Rows are kept only if the helper's filter accepts the label and the
                            // label parses into major and minor parts; others are ignored
                            // silently.
                            if (versionRenditionHelper.VersionFilterring(strVersionLabel)
                                && versionRenditionHelper.GetVersionFromFloadString(strVersionLabel, out nVersionMajor, out nVersionMinor))
                            {
                                //Exclude all versions with greater equal than current version
                                if (nVersionMajor > nVersionInputMajor || (nVersionMajor == nVersionInputMajor && nVersionMinor >= nVersionInputMinor))
                                {
                                    continue;
                                }

                                // The stored maximum is parsed again on each row so the comparison
                                // below uses its current major and minor numbers.
                                if (!versionRenditionHelper.GetVersionFromFloadString(strMaxVersion, out nMaxVersionMajor, out nMaxVersionMinor))
                                {
                                    continue;
                                }

                                // Every version older than the input is added to the list, not
                                // just the newest one.
                                VersionRendition versionRendition = new VersionRendition();
                                versionRendition.Version = strVersionLabel;
                                versionRendition.Rendition = strContentType;
                                result.VersionRenditions.Add(versionRendition);

                                // With input (2,0) and rows (1,0), (1,5), (2,0): (2,0) is skipped,
                                // (1,0) beats (0,0) by major, and (1,5) ties on major with minor 5
                                // >= 0, so Version ends as the (1,5) label.
                                if (nVersionMajor > nMaxVersionMajor)
                                {
                                    strMaxVersion = strVersionLabel;
                                    result.Version = strMaxVersion;
                                    result.Rendition = strContentType;
                                }
                                else if (nVersionMajor == nMaxVersionMajor && nVersionMinor >= nMaxVersionMinor)
                                {
                                    strMaxVersion = strVersionLabel;
                                    result.Version = strMaxVersion;
                                    result.Rendition = strContentType;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception er)
            {
                Log.Error("GetVersionLabels throw exception", er);
                return InternalServer(er);
            }

            return Ok(result);
        }

        /// <summary>
        /// The history view type and application type come from the route, and the document
        /// identity from the body.
        /// </summary>
        [HttpPost]
        [Route("getHistoriesInfo/{contentsKey}/{viewType}/{appType}")]
        public async Task<IActionResult> GetHistoriesInfo(
            [FromBody] DmsInfo document, long contentsKey, HistoryViewType viewType, string appType)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("GetVersionLabels", Log, ModelState);

                return BadRequest(ModelState);
            }

            try
            {
                IEnumerable<HistoryInfo> result = null;

                using (var documentBus = _dmsDocumentBusinessFunc())
                {
                    // The synchronous business call runs on a thread-pool thread; the await is
                    // inside the using, so the business object is only disposed after the call
                    // finishes.
                    result = await Task.Run(() =>
                    {
                        return documentBus.GetHistoriesInfo(document, contentsKey, viewType, appType);
                    });
                }

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetHistoriesInfo throw exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Reads the document lock states of one lock type for one application type, with both
        /// values bound from the route.
        /// </summary>
        [HttpGet]
        [Route("getDocStateInfoFromDB/{documentLockType}/{appType}")]
        public async Task<IActionResult> GetDocStateInfoFromDB(
            LmDocumentLockType documentLockType, ApplicationType appType)
        {
            try
            {
                var result = new List<LMDocState>();

                using (var documentBus = _dmsDocumentBusinessFunc())
                {
                    result = await Task.Run(() =>
                    {
                        return documentBus.GetDocStateInfoFromDB(documentLockType, appType);
                    });
                }

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetDocStateInfoFromDB throw exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Writes a lock change for one DMS rendition key through the business layer.
        /// </summary>
        [HttpPatch]
        [Route("updateDocStateToDB/{dmsRenditionKey}/{userId}/{keyName}/{isLock}")]
        public async Task<IActionResult> UpdateDocStateToDB(
            long dmsRenditionKey, string userId, string keyName, bool isLock)
        {
            try
            {
                var result = false;

                using (var documentBus = _dmsDocumentBusinessFunc())
                {
                    result = await Task.Run(() =>
                    {
                        // CurrentUser is read inside the lambda on the thread-pool thread, and its
                        // user name is what gets stored with the lock.
                        return documentBus.UpdateDocStateToDB(dmsRenditionKey, CurrentUser.UserName, keyName, isLock);
                    });
                }

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("UpdateDocStateToDB throw exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Builds the complete DmsInfo for a document identified by query parameters; a null from
        /// the business layer is passed to Ok unchanged.
        /// </summary>
        [HttpGet]
        [Route("GetFullDmsInfo")]
        public async Task<IActionResult> GetFullDmsInfo([FromQuery]string dms, [FromQuery]string volume, [FromQuery]string contentType, [FromQuery]string version, [FromQuery]string initialId)
        {
            try
            {
                DmsInfo result = null;

                using (var documentBus = _dmsDocumentBusinessFunc())
                {
                    result = await Task.Run(() =>
                    {
                        return documentBus.GetFullDmsInfo(dms, volume, contentType, version, initialId);
                    });
                }

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetFullDmsInfo throw exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Stores one content-history entry through VManager and returns whether the insert
        /// succeeded.
        /// </summary>
        [HttpPost]
        [Route("insertHistoryInfo")]
        public async Task<IActionResult> InsertHistoryInfo([FromBody] LMContentHistory info)
        {
            try
            {
                bool result = false;

                using (var vManager = _createVManager())
                {
                    result = await Task.Run(() =>
                    {
                        return vManager.InsertHistoryInfo(info);
                    });
                }

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("InsertHistoryInfo throw exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Drops both factory delegates before the base controller releases its own resources, so
        /// this controller keeps no references to them afterward.
        /// </summary>
        public override void Dispose()
        {
            _createVManager = null;
            _dmsDocumentBusinessFunc = null;
            base.Dispose();
        }
    }
}

/*
 * Exposes HTTP endpoints that create, save, fetch, update and delete document hyperlink records
 * and read link annotations out of stored files, handing almost every request to a Hyperlink
 * business object resolved from the plugin container. Most actions follow one pattern: they reject
 * bad input with a logged BadRequest, resolve a business object inside a using block, make one
 * call, and turn any exception into a logged InternalServer response. Batch endpoints loop over
 * the request array, in parallel for saves and history inserts and in order for deletes, and
 * return one result per item. Apart from the two factory delegates set in the constructor, no
 * state is kept between requests.
 */
using Unity;
using VELTATIA.TRS.API.VLM.Plugin.Models;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm.Business;
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using VELTATIA.TRS.Common.PDF.Vlm.Enums;
using System.Threading;
using System.Collections.Generic;
using System;

namespace VELTATIA.TRS.API.VLM.Plugin.Controllers
{
    /// <summary>
    /// The [controller] token becomes the class name without its Controller suffix, so each action
    /// is reached as api/vlm/Hyperlink/ followed by the action's own route segment.
    /// </summary>
    [Route("api/vlm/[controller]")]
    public class HyperlinkController : VlmBaseController
    {
        /// <summary>
        /// Key looked up in VmlLocalizer when HyperlinkKey is rejected; the localized text is used
        /// as a format string, and the property name is inserted as its first argument.
        /// </summary>
        private const string MSG_INVALID = "Message.Error.Invalid";
        /// <summary>
        /// One static logger for the class, named after the declaring type found by reflection, and
        /// shared by every request.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Factory for business objects; each call resolves from the container at that moment, and
        /// every action disposes whatever it receives.
        /// </summary>
        private Func<Hyperlink> _hyperLinkFunc;
        /// <summary>
        /// Factory for Bookmark business objects; only PrecheckLinkGroup uses it.
        /// </summary>
        private Func<Bookmark> _bookmarkFunc;

        public HyperlinkController(IHttpContextAccessor httpContextAccessor, IConfiguration configuration) : base(httpContextAccessor, configuration)
        {
            // Resolution is deferred to call time, so building the controller never touches the
            // container; each action decides when an instance is created and how long it lives.
            _hyperLinkFunc = () => PluginPackage.PluginContainer.Resolve<Hyperlink>();
            _bookmarkFunc = () => PluginPackage.PluginContainer.Resolve<Bookmark>();
        }

        /// <summary>
        /// Create link relation between source document and dest document
        /// </summary>
        /// <param name="model"></param>
        /// <returns>long</returns>
        [HttpPost]
        [Route("insertLinkInfoIntoDB")]
        public async Task<IActionResult> InsertLinkInfoIntoDB([FromBody] LMHyperlinkInfo model)
        {
            // Data-annotation failures on the bound body are logged under this action's name and
            // sent back as a 400 with the ModelState errors before any business object is created.
            if (!ModelState.IsValid)
            {
                await LogErrorModelState(nameof(InsertLinkInfoIntoDB), Log, ModelState);
                return BadRequest(ModelState);
            }

            InsertLinkResponse resouorce;
            try
            {
                // The business object is disposed once the keys have been copied out, before the
                // response is built.
                using (var hyperlinkBusiness = _hyperLinkFunc())
                {
                    // The business call gives back three keys through out parameters, for the new
                    // hyperlink and for the source and destination documents; they are packed into
                    // InsertLinkResponse for the caller.
                    hyperlinkBusiness.InsertLinkInfoIntoDB(model, out var newHyperLinkKey, out var srcDocKey, out var destDocKey);
                    resouorce = new InsertLinkResponse()
                    {
                        DstDocKey = destDocKey,
                        HyperlinkKey = newHyperLinkKey,
                        SrcDocKey = srcDocKey
                    };
                }

                if (resouorce == null)
                {
                    return InternalServer(new Exception("Insert failed"));
                }
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(SaveHyperlink)} throw exception", ex);
                return InternalServer(ex);
            }

            // On success the response body is the InsertLinkResponse holding the three keys.
            return Ok(resouorce);
        }
        /// <summary>
        /// save link information to database for a link
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("saveHyperlink")]
        public async Task<IActionResult> SaveHyperlink([FromBody] SavingHyperLink model)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState(nameof(SaveHyperlink), Log, ModelState);
                return BadRequest(ModelState);
            }

            // The pattern comes from the classic AppSettings store, not the injected
            // IConfiguration; if the key is missing or empty, allowСhars stays empty and the whole
            // special-character check below is skipped.
            string allowСhars = !string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["PatternValidateSpecialChars"])
                ? $"{System.Configuration.ConfigurationManager.AppSettings["PatternValidateSpecialChars"]}" : string.Empty;
            // The check runs only when a SourceDoc object was sent and a pattern is configured; a
            // null SourceDoc goes straight to saving.
            if (model.SourceDoc is not null && !string.IsNullOrEmpty(allowСhars))
            {
                // Any match of the configured regex anywhere in a field counts as a rejection, so
                // the pattern describes forbidden input. For example, with a pattern like [<>] an
                // ApplicationKey of "A<1" matches and the request ends with 400.
                Regex regexValidate = new Regex(allowСhars);

                // The four fields are tested in order (ApplicationKey, SubmissionKey,
                // SubmissionNumber, Version), and the first match returns; null or empty fields
                // are skipped instead of being matched.
                if (!string.IsNullOrEmpty(model.SourceDoc.ApplicationKey) && regexValidate.IsMatch(model.SourceDoc.ApplicationKey))
                {
                    return BadRequest(ModelState);
                }
                else if (!string.IsNullOrEmpty(model.SourceDoc.SubmissionKey) && regexValidate.IsMatch(model.SourceDoc.SubmissionKey))
                {
                    return BadRequest(ModelState);
                }
                else if (!string.IsNullOrEmpty(model.SourceDoc.SubmissionNumber) && regexValidate.IsMatch(model.SourceDoc.SubmissionNumber))
                {
                    return BadRequest(ModelState);
                }
                else if (!string.IsNullOrEmpty(model.SourceDoc.Version) && regexValidate.IsMatch(model.SourceDoc.Version))
                {
                    return BadRequest(ModelState);
                }
            }

            try
            {
                using (var hyperlinkBusiness = _hyperLinkFunc())
                {
                    // The save receives the calling user's name from the base controller; the bool
                    // it returns does not change the response, which always echoes the model's key
                    // fields as they are after the call.
                    if (hyperlinkBusiness.SaveHyperlink(model, CurrentUser.UserName))
                    {
                        long newHyperlinkKey = model.HyperlinkKey;
                    }
                }
                // The reply is an anonymous object with HyperlinkKey, DocumentKey and DestDocKey,
                // read from the same model instance that was passed to the business layer.
                return Ok(new
                {
                    model.HyperlinkKey,
                    model.DocumentKey,
                    model.DestDocKey,
                });
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(SaveHyperlink)} throw exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// save link information to database for a link(withour creating Leaf relation)
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("saveHyperlinkNoLeafRelation")]
        public async Task<IActionResult> SaveHyperlinkNoLeafRelation([FromBody] SavingHyperLink model)
        {
            // Same flow as SaveHyperlink, except there is no special-character pattern check on
            // SourceDoc before saving.
            if (!ModelState.IsValid)
            {
                await LogErrorModelState(nameof(SaveHyperlinkNoLeafRelation), Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                using (var hyperlinkBusiness = _hyperLinkFunc())
                {
                    // Calls the variant of the save that does not create the leaf relation; the
                    // user name and response shape match SaveHyperlink.
                    if (hyperlinkBusiness.SaveHyperlink_NoLeafRelation(model, CurrentUser.UserName))
                    {
                        long newHyperlinkKey = model.HyperlinkKey;
                    }
                }
                return Ok(new
                {
                    model.HyperlinkKey,
                    model.DocumentKey,
                    model.DestDocKey,
                });
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(SaveHyperlinkNoLeafRelation)} throw exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// SaveHyperlinks: this method is not use OPTION in MODEL
        /// </summary>
        /// <param name="models">old sample json</param>
        /// <returns></returns>
        [HttpPost]
        [Route("saveHyperlinks")]
        public async Task<IActionResult> SaveHyperlinks([FromBody] SavingHyperLink[] models)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState(nameof(SaveHyperlink), Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                long hyperlinkKey = 0;
                // A single business object serves every parallel iteration, and the using block
                // disposes it only after Parallel.ForEach has returned, that is, after all items
                // finish.
                using (var hyperlink = _hyperLinkFunc())
                {
                    // At most five models are saved at the same time.
                    var options = new ParallelOptions { MaxDegreeOfParallelism = 5 };
                    // Parallel.ForEach blocks until every model is processed; an exception in any
                    // iteration comes out as an AggregateException, which the catch below turns
                    // into a 500 for the whole batch, even if some models were already saved.
                    Parallel.ForEach(models, options, (model) =>
                    {
                        if (hyperlink.SaveHyperlink(model, CurrentUser.UserName))
                        {
                            hyperlinkKey = model.HyperlinkKey;
                        }
                    });
                }
                // Select keeps the order of the request array, so the n-th result belongs to the
                // n-th input model; an empty array yields an empty JSON array. Keys are read from
                // the models after all saves have finished.
                return Ok(models.Select(m => new
                {
                    m.HyperlinkKey,
                    m.DocumentKey,
                    m.DestDocKey,
                }));
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(SaveHyperlinks)} throw exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// SaveHyperlinksNoLeafRelation: this method is not use OPTION in MODEL and without creating Leaf relation
        /// </summary>
        /// <param name="models">old sample json</param>
        /// <returns></returns>
        [HttpPost]
        [Route("saveHyperlinksNoLeafRelation")]
        public async Task<IActionResult> SaveHyperlinksNoLeafRelation([FromBody] SavingHyperLink[] models)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState(nameof(SaveHyperlinksNoLeafRelation), Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                long hyperlinkKey = 0;
                // Same parallel pattern as SaveHyperlinks: one shared business object, at most
                // five concurrent saves, and disposal after the loop ends.
                using (var hyperlink = _hyperLinkFunc())
                {
                    var options = new ParallelOptions { MaxDegreeOfParallelism = 5 };
                    Parallel.ForEach(models, options, (model) =>
                    {
                        // Each model goes through the no-leaf-relation save with the current
                        // user's name.
                        if (hyperlink.SaveHyperlink_NoLeafRelation(model, CurrentUser.UserName))
                        {
                            hyperlinkKey = model.HyperlinkKey;
                        }
                    });
                }
                // Results come back in input order, with each model's key fields as they stand
                // after its save.
                return Ok(models.Select(m => new
                {
                    m.HyperlinkKey,
                    m.DocumentKey,
                    m.DestDocKey,
                }));
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(SaveHyperlinksNoLeafRelation)} throw exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// The Hyperlink unapproval for files subject to Reconcile and Duplicate Update, only the callout / document details of the update move from the original link to the new target 
        /// The Bookmark unapproval for files subject to Reconcile and Duplicate Update, only the callout details of the restore bookmark move from the original callout to the new target
        /// </summary>
        /// <param name="model">for link in sharepoint: fill fileName, siteName, libraryName; fill dmsinfo.streamId for link in dms</param>
        /// <returns>reconciled link information if there is a link in the target file and the reconciled link is successfully deleted. otherwise returns a empty array</returns>

        [HttpPost]
        [Route("deleteReconciledLink")]
        public async Task<IActionResult> DeleteReconciledLink([FromBody] Reconcile model)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState(nameof(DeleteReconciledLink), Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                // The incoming AppType is converted to ApplicationType by matching its string
                // form; if the parse fails, applicationType keeps the enum's default value, which
                // is the zero member, and that value is passed on.
                Enum.TryParse<ApplicationType>(model.AppType.ToString(), out var applicationType);

                ReconcileResult reconcileResult;

                using (var hyperlinkBusiness = _hyperLinkFunc())
                {
                    // The DMS location, the link annotations to reconcile, the application type
                    // and the user name all go to the business layer, and its ReconcileResult is
                    // returned unchanged.
                    reconcileResult = hyperlinkBusiness.DeleteReconciledLink(model.DmsInfo, model.LinkAnnotInfos, applicationType, CurrentUser.UserName);
                }

                return Ok(reconcileResult);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(DeleteReconciledLink)} throw exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Retrieve the reconciled hyperlinks on a file.
        /// </summary>
        /// <param name="retrieveOptions"></param>
        /// <code>
        /// to retrieve info of link in dms: fill dmsinfo.streamId
        /// </code>
        /// <returns></returns>
        [HttpPost]
        [Route("reconciledhyperlinks")]
        public async Task<IActionResult> GetReconciledHyperlinks([FromBody] RetrieveHyperlinkOptions retrieveOptions)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState(nameof(GetReconciledHyperlinks), Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                IEnumerable<HyperLinkInfoData> hyperLinkInfoDatasFiltered;

                using (var hyperlinkBusiness = _hyperLinkFunc())
                {
                    // Only the DmsDocument part of the options is used here, together with the
                    // current user's name; HyperlinkType is ignored by this action.
                    hyperLinkInfoDatasFiltered = hyperlinkBusiness.GetReconciledHyperlinks(retrieveOptions.DmsDocument, CurrentUser.UserName);
                }

                return Ok(hyperLinkInfoDatasFiltered);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(GetReconciledHyperlinks)} throw exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Retrieve the hyperlinks on a file.
        /// </summary>
        /// <param name="retrieveOptions"></param>
        /// <code>
        /// to retrieve info of link in dms: fill dmsinfo.streamId
        /// only HyperlinkType Hyperlink = 0 returns links
        /// </code>
        /// <returns>the hyperlinks of the document, or null for any other HyperlinkType</returns>
        [HttpPost]
        [Route("hyperlinks")]
        public async Task<IActionResult> GetHyperlinks([FromBody] RetrieveHyperlinkOptions retrieveOptions)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState(nameof(GetHyperlinks), Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                // Starts as null so that requests for any other link type get a 200 with no data;
                // ASP.NET Core's default formatters send a null Ok value as 204 No Content.
                IEnumerable<HyperLinkInfoData>? hyperLinkInfoDatasFiltered = null;

                using (var hyperlinkBusiness = _hyperLinkFunc())
                {
                    string userName = CurrentUser.UserName;

                    //Only Retrieve Hyperlink
                    if (retrieveOptions.HyperlinkType == LinkType.Hyperlink)
                    {
                        // The requested type is passed along even though it can only be Hyperlink
                        // at this point.
                        hyperLinkInfoDatasFiltered = hyperlinkBusiness.GetAllHyperlinks(retrieveOptions.HyperlinkType, retrieveOptions.DmsDocument, userName);
                    }
                }
                return Ok(hyperLinkInfoDatasFiltered);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(GetHyperlinks)} throw exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Update a specific generic target to generic
        /// </summary>
        /// <param name="hyperlinkInfoData"></param>
        /// <code>
        /// sample input
        /// {
        ///     "HyperlinkKey": 40455,
        /// }
        /// </code>
        /// <returns></returns>
        [HttpPatch]
        [Route("updateLinkToGeneric")]
        public async Task<IActionResult> UpdateLinkToGeneric([FromBody] HyperLinkInfoData hyperlinkInfoData)
        {
            // This action has no ModelState check; its only validation is that HyperlinkKey is
            // positive, so a body with 0 or -5 returns 400 before the database is touched.
            if (hyperlinkInfoData.HyperlinkKey <= 0)
            {
                // The error is filed under the HyperlinkKey property name, and the localized
                // message is formatted with that same name.
                ModelState.AddModelError(nameof(hyperlinkInfoData.HyperlinkKey), string.Format(VmlLocalizer[$"{MSG_INVALID}"]?.Value, nameof(hyperlinkInfoData.HyperlinkKey)));
                return BadRequest(ModelState);
            }

            try
            {
                // The starting value is always replaced by the business result, because any
                // exception skips the return below.
                bool result = true;
                using (var hyperlinkBusiness = _hyperLinkFunc())
                {
                    // The synchronous update runs on a thread-pool thread; awaiting it inside the
                    // using block ensures the business object is disposed only after the update
                    // finishes.
                    result = await Task.Run(() => hyperlinkBusiness.UpdateLinkToGeneric(hyperlinkInfoData));
                }

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(UpdateLinkToGeneric)} throw exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Update a specific generic target to Specific 
        /// </summary>
        /// <param name="hyperlinkInfoData"></param>
        /// <code>
        /// sample input
        /// {
        ///    "HyperlinkKey": 40455,
        ///    "SiteName": "eCTD-IN-SUP",
        ///    "CurrentLinkFileObject": {
        ///        "FileName": "cm-10001.pdf",
        ///        "LibraryName": "m3",
        ///        "StreamId": "",
        ///        "Version": "2",
        ///        "PageNo": "1",
        ///        "Category": "m3",
        ///        "FileRole": "File",
        ///        "CtaDocumentNumber": ""
        ///    },
        ///    "CurrentLinkTextObject": {
        ///        "Author": "",
        ///        "Color": "255,0,0",
        ///        "Height": 0,
        ///        "Left": 381,
        ///        "Page": 8,
        ///        "Rotate": 0,
        ///        "SelectedText": "C15",
        ///        "Subj": "Link",
        ///        "Top": 1232,
        ///        "Width": 45
        ///    }
        ///}
        /// </code>
        /// <returns></returns>
        [HttpPatch]
        [Route("updateLinkToSpecific")]
        public async Task<IActionResult> UpdateLinkToSpecific([FromBody] HyperLinkInfoData hyperlinkInfoData)
        {
            // As in UpdateLinkToGeneric, the only input check is that HyperlinkKey is positive;
            // the rest of the payload, such as the file and text objects in the sample, is passed
            // on unchecked.
            if (hyperlinkInfoData.HyperlinkKey <= 0)
            {
                ModelState.AddModelError(nameof(hyperlinkInfoData.HyperlinkKey), string.Format(VmlLocalizer[$"{MSG_INVALID}"]?.Value, nameof(hyperlinkInfoData.HyperlinkKey)));
                return BadRequest(ModelState);
            }

            try
            {
                // Holds the long the business layer returns; -1 is never sent, because the call
                // either assigns a value or throws into the catch.
                long result = -1;
                using (var hyperlinkBusiness = _hyperLinkFunc())
                {
                    // Runs the synchronous update on the thread pool and waits for it before the
                    // business object is disposed.
                    result = await Task.Run(() => hyperlinkBusiness.UpdateLinkToSpecific(hyperlinkInfoData));
                }

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(UpdateLinkToSpecific)} throw exception", ex);
                return InternalServer(ex);
            }

        }

        /// <summary>
        /// Delete a link from database
        /// </summary>
        /// <param name="hyperlinkInfoData"></param>
        /// <code>
        /// sample input
        /// {
        ///    "HyperlinkKey": 40455
        /// }
        /// </code>
        /// <returns></returns>
        [HttpPost]
        [Route("deleteHyperlink")]
        public async Task<IActionResult> DeleteHyperlink([FromBody] HyperLinkInfoData hyperlinkInfoData)
        {
            // A non-positive key is rejected with the localized invalid message before any delete
            // is attempted.
            if (hyperlinkInfoData.HyperlinkKey <= 0)
            {
                ModelState.AddModelError(nameof(hyperlinkInfoData.HyperlinkKey), string.Format(VmlLocalizer[$"{MSG_INVALID}"]?.Value, nameof(hyperlinkInfoData.HyperlinkKey)));
                return BadRequest(ModelState);
            }

            try
            {
                bool result = false;
                using (var hyperlinkBusiness = _hyperLinkFunc())
                {
                    // This delete is asynchronous in the business layer and is awaited inside the
                    // using block, so disposal waits for it to complete.
                    result = await hyperlinkBusiness.DeleteLinkFromDB(hyperlinkInfoData);
                }

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(DeleteHyperlink)} throw exception", ex);
                return InternalServer(ex);
            }

        }

        /// <summary>
        /// Delete multiple a links from database
        /// </summary>
        /// <param name="hyperlinkInfoDatas"></param>
        /// <code>
        /// sample input
        /// [
        ///    {
        ///        "HyperlinkKey": 40455
        ///    },
        ///    {
        ///        "HyperlinkKey": 32201
        ///    }
        ///]
        ///
        /// </code>
        /// <returns></returns>
        [HttpPost]
        [Route("deleteMultipleHyperlinks")]
        public async Task<IActionResult> DeleteMultipleHyperlinks([FromBody] HyperLinkInfoData[] hyperlinkInfoDatas)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState(nameof(DeleteMultipleHyperlinks), Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                // Collects one flag per input element, in input order, so the returned array lines
                // up index by index with the request array.
                List<bool> response = new List<bool>();

                // Process each HyperlinkInfoData item
                foreach (var hyperlinkInfo in hyperlinkInfoDatas)
                {
                    // Null entries and non-positive keys become false without a database call. For
                    // example, keys [40455, 0] give [result of deleting 40455, false].
                    if (hyperlinkInfo == null || hyperlinkInfo.HyperlinkKey <= 0)
                    {
                        response.Add(false);
                        continue;
                    }

                    try
                    {
                        bool result = false;
                        using (var hyperlinkBusiness = _hyperLinkFunc())
                        {
                            // Each delete is awaited before the next item starts, and its business
                            // object is disposed before the flag is recorded.
                            result = await hyperlinkBusiness.DeleteLinkFromDB(hyperlinkInfo);
                        }
                        response.Add(result);
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"{nameof(DeleteMultipleHyperlinks)} throws an exception while deleting hyperlink {hyperlinkInfo.HyperlinkKey}:", ex);
                        response.Add(false);
                    }
                }
                // The outer catch handles only failures outside the per-item try, such as a null
                // array when the loop starts.
                return Ok(response.ToArray());
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(DeleteMultipleHyperlinks)} throw exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Update a link properties
        /// </summary>
        /// <param name="hyperlinkInfoData"></param>
        /// <code>
        /// sample input
        /// {
        ///    "HyperlinkKey": 40455,
        ///    "Author": "",
        ///    "Color": "255,0,0",
        ///    "SelectedText": "C15",
        ///    "Subj": "Link",
        /// }
        /// </code>
        /// <returns></returns>
        [HttpPatch]
        [Route("updateLinkProperties")]
        public async Task<IActionResult> UpdateLinkProperties([FromBody] HyperLinkInfoData hyperlinkInfoData)
        {
            // Only the key is validated; the other property values, such as Author, Color,
            // SelectedText and Subj in the sample, are left for the business layer.
            if (hyperlinkInfoData.HyperlinkKey <= 0)
            {
                ModelState.AddModelError(nameof(hyperlinkInfoData.HyperlinkKey), string.Format(VmlLocalizer[$"{MSG_INVALID}"]?.Value, nameof(hyperlinkInfoData.HyperlinkKey)));
                return BadRequest(ModelState);
            }

            try
            {
                bool result = false;
                using (var hyperlinkBusiness = _hyperLinkFunc())
                {
                    // Runs the synchronous properties update on the thread pool and returns its
                    // bool as the response body.
                    result = await Task.Run(() => hyperlinkBusiness.UpdateLinkPropertiesToDB(hyperlinkInfoData));
                }

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(DeleteHyperlink)} throw exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Retrieve all existing hyperlink annots in dmsInfo.
        /// </summary>
        /// <param name="dmsInfo"></param>
        /// <param name="includeText">get text under link annots to each annot, if the stream has many links, retrieve time of this api may take a while</param>
        /// <returns></returns>
        [HttpPost]
        [Route("getAcrobatHyperlinks")]
        public async Task<IActionResult> GetAcrobatHyperlinks([FromBody] DmsInfo dmsInfo, [FromQuery] bool includeText, CancellationToken cancellationToken)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState(nameof(GetAcrobatHyperlinks), Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                IList<LinkAnnotInfo> linkAnnotInfos;
                using (var hyperlinkBusiness = _hyperLinkFunc())
                {
                    // The includeText flag comes from the query string, and the list of annotation
                    // infos from the business layer is returned as is. Per the includeText
                    // description, setting it can slow the call on files with many links.
                    linkAnnotInfos = await hyperlinkBusiness.GetAcrobatHyperlinks(
                        dmsInfo,
                        includeText,
                        CurrentUser.UserName);
                }
                return Ok(linkAnnotInfos);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(GetAcrobatHyperlinks)} throw exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Retrieve one specific existing hyperlink annot by page number and annot index in dmsInfo
        /// </summary>
        /// <param name="dmsInfo"></param>
        /// <param name="streamId">streamId of linkedd document(docted version of streamId in dmsInfo)</param>
        /// <param name="pageNumber">page number of annot which you want to get (1 based number)</param>
        /// <param name="annotIndex">the index of annot in the page, for example, there are 10 annots on the page, if you want to get the 10th one, you can use index as 9 (0 based number) </param>
        /// <returns></returns>
        [HttpPost]
        [Route("getAcrobatHyperlink/{streamId}/{pageNumber}/{annotIndex}")]
        public async Task<IActionResult> GetAcrobatHyperlink([FromBody] DmsInfo dmsInfo, string streamId, int pageNumber, int annotIndex, CancellationToken cancellationToken)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState(nameof(GetAcrobatHyperlinks), Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                LinkAnnotInfo linkAnnotInfo;
                using (var hyperlinkBusiness = _hyperLinkFunc())
                {
                    // The StreamId in the bound body is overwritten with the route value before
                    // the lookup, so the route, not the body, decides which stream is read.
                    dmsInfo.StreamId = streamId;

                    // The page number arrives 1-based and is converted to 0-based here, while
                    // annotIndex is already 0-based and passed unchanged. For example, page 3 and
                    // index 9 become 2 and 9, which is the tenth annotation on the third page.
                    linkAnnotInfo = await hyperlinkBusiness.GetAcrobatHyperlink(
                        dmsInfo,
                        CurrentUser.UserName,
                        pageNumber - 1,
                        annotIndex,
                        cancellationToken);
                }
                return Ok(linkAnnotInfo);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(GetAcrobatHyperlinks)} throw exception", ex);
                return InternalServer(ex);
            }
        }


        /// <summary>
        /// if the link group exists in sharepoint, check whether the property of link group is updated in database
        /// </summary>
        /// <param name="dmsInfo">set the property of GroupName in dmsInfo </param>
        /// <returns></returns>
        [HttpPost]
        [Route("precheckLinkGroup")]
        public async Task<IActionResult> PrecheckLinkGroup([FromBody] DmsInfo dmsInfo)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState(nameof(PrecheckLinkGroup), Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                // Stays 0 unless the link-group check returns a key.
                long groupKey = 0;
                using (var hyperlinkBusiness = _hyperLinkFunc())
                {
                    // The link group is checked first, and its returned key becomes the response.
                    groupKey = hyperlinkBusiness.PreCheckLinkGroup(dmsInfo.GroupName);
                }

                // The bookmark group with the same name is checked next; its result is not used,
                // and it runs only if the link-group check did not throw.
                using (var bookmarkBusiness = _bookmarkFunc())
                {
                    bookmarkBusiness.PreCheckBookmarkGroup(dmsInfo.GroupName);
                }

                return Ok(groupKey);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(PrecheckLinkGroup)} throw exception", ex);
                // Every failure in either check is logged but answered with 200 and 0, never a
                // 500, so callers get the same value as when no group key exists.
                return Ok(0);
            }
        }

        [HttpPost]
        [Route("insertHistoriesInfo")]
        public async Task<IActionResult> InsertHistoriesInfo([FromBody] List<LMContentHistory> infos)
        {
            // This action has no ModelState check; the list is used exactly as bound.
            try
            {
                bool result = true;
                // The instance is created outside a using block because it is shared by every
                // parallel iteration, and it must outlive the whole loop.
                Hyperlink hyperlinkBusiness = _hyperLinkFunc();
                try
                {
                    // At most ten history records are inserted at the same time.
                    var options = new ParallelOptions { MaxDegreeOfParallelism = 10 };
                    // ForEachAsync finishes only when every item is done; the finally below
                    // disposes the shared instance only after that, whether the loop succeeded or
                    // threw. If any insert throws, the exception goes to the outer catch and the
                    // request gets a 500.
                    await Parallel.ForEachAsync(infos, options, async (info, cancellationToken) =>
                    {
                        // Each synchronous insert runs on the thread pool under the loop's
                        // cancellation token.
                        var resultInfo = await Task.Run(() => hyperlinkBusiness.InsertHistoryInfo(info), cancellationToken);
                        // Concurrent iterations only ever write false into the shared flag, so
                        // they cannot overwrite each other with different values; one failed
                        // insert makes the whole response false, and an empty list returns true.
                        if (!resultInfo) result = false;
                    });
                }
                finally
                {
                    // Dispose only objects which created in Func<>, not a singleton instance
                    if (hyperlinkBusiness is not null)
                    {
                        hyperlinkBusiness.Dispose();
                    }
                }

                // Wrapping the result in a completed task and awaiting it gives back the same
                // Ok(result) with no real asynchronous work.
                return await Task.FromResult(Ok(result)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(InsertHistoriesInfo)} throw exception", ex);
                return await Task.FromResult(InternalServer(ex)).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Drops the link factory delegate, then lets the base class clean up; business objects are
        /// not touched here, because each action has already disposed the ones it created.
        /// </summary>
        public override void Dispose()
        {
            _hyperLinkFunc = null;
            base.Dispose();
        }
    }
}

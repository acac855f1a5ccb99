/*
 * Lists a DMS application folder's submission sequence folders, with each one's index XML and
 * regional DTD types, and exposes the related-sequence operations of the RelatedSequence service
 * over HTTP. The listing scans the application folder's child folders in parallel. For each folder
 * it finds an index file by three lookups in turn, reads regional information from that file, and
 * collects the results into a list guarded by a lock. Each related-sequence endpoint first rejects
 * ids below 1. It then resolves a fresh RelatedSequence from the plugin container, hands it the
 * container, awaits one call and disposes it. Unexpected exceptions are logged and answered with
 * status 500.
 */
#region Using Directives

using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Win.Base;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.eCTD.Main.Logic;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

#endregion

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class SequenceController : EctdBaseController
    {
        #region Constructor

        /// <summary>
        /// Only the service helper comes from ASP.NET dependency injection; the DMS business and
        /// import logic are resolved from the plugin's Unity container, once per controller
        /// instance.
        /// </summary>
        public SequenceController(IServiceHelper serviceHelper, IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _dmsBusiness = PluginPackage.PluginContainer.Resolve<DmsBusiness>();
            _serviceHelper = serviceHelper;
            _importLogic = PluginPackage.PluginContainer.Resolve<ImportLogic>();
        }

        #endregion
        #region Get Sequences

        /// <summary>
        /// Returns 404 when the folder is not known to the DMS, 500 on any exception, and otherwise
        /// 200 with one ImportSubmission per sequence folder for which an index path was found, in
        /// no guaranteed order.
        /// </summary>
        [HttpGet("GetSubmissionsByFolderApplication")]
        public async Task<IActionResult> GetSubmissionsByFolderApplication([FromQuery] string folderName)
        {
            try
            {
                var subFolders = new List<ImportSubmission>();

                // Rooted paths are first turned into a network path so the DMS lookup receives the
                // same form of name for local and network input.
                if (Path.IsPathRooted(folderName))
                {
                    folderName = new FileSystemUtil().ConvertToNetworkPath(folderName);
                }

                var applicationDmsFolder = _dmsBusiness.GetFolder(folderName);

                if (applicationDmsFolder == null)
                {
                    return NotFound();
                }

                // Shared lock for the result list, because List<T> is not safe for concurrent Add
                // calls from the parallel workers.
                object syncObject;
                // The meta repository is disposed only after Parallel.ForEach returns, so every
                // worker can still use the folder enumeration it supplies.
                using (var dmsMetaRepo = _serviceHelper.GetDmsMetaRepository())
                {
                    syncObject = new object();

                    var parallelOptions = new ParallelOptions();
                    // Allows 1.5 times the processor count, rounded up: 8 processors give 8 * 0.75
                    // * 2.0 = 12 workers, 6 give 9, and 1 gives ceil(1.5) = 2.
                    parallelOptions.MaxDegreeOfParallelism = Convert.ToInt32(Math.Ceiling(Environment.ProcessorCount * 0.75 * 2.0));

                    Parallel.ForEach(
                        dmsMetaRepo.FolderGetFolders(applicationDmsFolder),
                        parallelOptions,
                        delegate (DmsFolder submissionFolder)
                        {
                            // Folders with no name, or whose name the import logic does not accept
                            // as a sequence folder name, are skipped and never reach the result.
                            if (submissionFolder.Name == null || !_importLogic.IsSequenceFolder(submissionFolder.Name))
                                return;

                            // Picks the regional parser further down: false only when the first
                            // index lookup succeeds.
                            var isFolder = false;

                            var indexFileXml = _dmsBusiness
                                .GetIndexFile(submissionFolder)?.FullPath;

                            // Second lookup: when no standard index file is present, the R022
                            // index file is tried.
                            if (string.IsNullOrEmpty(indexFileXml))
                            {
                                indexFileXml = _dmsBusiness
                                    .GetIndexR022File(submissionFolder)?.FullPath;

                                // Third lookup: with neither index file present, the folder's
                                // direct XML children are gathered and the import logic chooses
                                // one path from them using its configuration.
                                if (string.IsNullOrEmpty(indexFileXml))
                                {
                                    var children = _dmsBusiness.GetChildrenFolder(submissionFolder);
                                    if (children != null && children.Count > 0)
                                    {
                                        var childFileItems = children.Where(x => x is DmsFile).Cast<DmsFile>();
                                        if (childFileItems != null && childFileItems.Count() > 0)
                                        {
                                            var xmlList = childFileItems.Where(x => x.ContentType == "xml").ToList();
                                            if (xmlList != null && xmlList.Count > 0)
                                            {
                                                indexFileXml = _importLogic.GetFullPathFromConfig(xmlList);
                                            }
                                        }
                                    }
                                }

                                // Set whenever the first lookup failed, even when the R022 lookup
                                // then found a file, so both the R022 index and the configured XML
                                // are read as dossier content.
                                isFolder = true;
                            }


                            var regionDTDTypes = new List<string>();

                            // A folder for which all three lookups gave no path is left out of the
                            // result rather than returned with an empty index.
                            if (!string.IsNullOrEmpty(indexFileXml))
                            {
                                // Only the keys of the regional information are kept; for example,
                                // a dictionary with two regional entries gives a RegionDTDs list
                                // of those two keys.
                                if (!isFolder)
                                {
                                    regionDTDTypes = _importLogic
                                        .GetRegionalInformation(indexFileXml)
                                        .Keys
                                        .ToList();
                                }
                                else
                                {
                                    regionDTDTypes = _importLogic
                                        .GetRegionalInformationForDossierContent(indexFileXml)
                                        .Keys
                                        .ToList();
                                }

                                lock (syncObject)
                                {
                                    subFolders.Add(new ImportSubmission()
                                    {
                                        Name = submissionFolder.Name,
                                        Folder = submissionFolder,
                                        IndexFileXml = indexFileXml,
                                        RegionDTDs = regionDTDTypes
                                    });
                                }

                            }
                        });
                }

                // Wraps a value that already exists, so the await completes at once; all the
                // folder work above has already finished by this point.
                var outputResult = await Task.FromResult(subFolders);

                return Ok(outputResult);
            }
            catch (Exception ex)
            {
                Log.Error("GetSubmissionsByFolderApplication throws exception", ex);
                return StatusCode(500);
            }
        }

        #endregion
        #region Related sequence

        /// <summary>
        /// Recalculates the related sequences of one submission; selectedSequenceOnly is passed
        /// straight to the service.
        /// </summary>
        [HttpGet]
        [Route("CalcRelatedSequences/{applicationId}/{submissionId}/{selectedSequenceOnly}")]
        public async Task<IActionResult> Get(long applicationId, long submissionId, bool selectedSequenceOnly)
        {
            if (applicationId < 1)
            {
                // Both ids must be 1 or more; the message is the localized RequiredField text
                // formatted with the field's display name.
                return BadRequest(string.Format(CommonLocalizer["RequiredField"], "Application Id"));
            }
            if (submissionId < 1)
            {
                return BadRequest(string.Format(CommonLocalizer["RequiredField"], "Submission Id"));
            }
            try
            {
                var relatedSequenceService = PluginPackage.PluginContainer.Resolve<RelatedSequence>();
                // The service is given the plugin container before any call, so it can resolve its
                // own dependencies from it.
                relatedSequenceService.PluginContainer = PluginPackage.PluginContainer;

                var result = await relatedSequenceService.CalcRelatedSequences(applicationId, submissionId, selectedSequenceOnly);
                // Disposed only after the awaited call completes; when that call throws, control
                // goes to the catch block before this line.
                relatedSequenceService.Dispose();
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Returns the related sequences sorted by key in ascending order.
        /// </summary>
        [HttpGet]
        [Route("GetRelatedSequences/{applicationId}/{submissionId}")]
        public async Task<IActionResult> Get(long applicationId, long submissionId)
        {
            if (applicationId < 1)
            {
                return BadRequest(string.Format(CommonLocalizer["RequiredField"], "Application Id"));
            }
            if (submissionId < 1)
            {
                return BadRequest(string.Format(CommonLocalizer["RequiredField"], "Submission Id"));
            }
            try
            {
                var relatedSequenceService = PluginPackage.PluginContainer.Resolve<RelatedSequence>();
                relatedSequenceService.PluginContainer = PluginPackage.PluginContainer;

                var result = await relatedSequenceService.GetRelatedSequences(applicationId, submissionId);
                relatedSequenceService.Dispose();
                return Ok(result.OrderBy(t => t.Key));
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Turns each check result into a (type, message) pair: the type comes from the item name's
        /// prefix and the message from the localized text stored under that name.
        /// </summary>
        [HttpGet]
        [Route("CheckSubmissionMode/{applicationId}/{submissionId}")]
        public async Task<IActionResult> CheckSubmissionMode(long applicationId, long submissionId)
        {
            if (applicationId < 1)
            {
                return BadRequest(string.Format(CommonLocalizer["RequiredField"], "Application Id"));
            }
            if (submissionId < 1)
            {
                return BadRequest(string.Format(CommonLocalizer["RequiredField"], "Submission Id"));
            }
            try
            {
                var relatedSequenceService = PluginPackage.PluginContainer.Resolve<RelatedSequence>();
                relatedSequenceService.PluginContainer = PluginPackage.PluginContainer;

                var result = await relatedSequenceService.CheckSubmissionMode(applicationId, submissionId);
                relatedSequenceService.Dispose();
                if (result.Any())
                {
                    var dataList = new List<INameValueItem>();
                    foreach (var item in result)
                    {
                        var msg = string.Empty;
                        if (string.IsNullOrEmpty(item.Value))
                        {
                            // An item without a value uses its localized text unchanged.
                            msg = EctdLocalizer[$"{item.Name}"].Value;
                        }
                        else
                        {
                            // Semicolon-separated values become the format arguments in order; for
                            // example, the value "0001;0003" fills {0} with 0001 and {1} with
                            // 0003.
                            var splitArr = item.Value.Split(';');
                            msg = string.Format(EctdLocalizer[$"{item.Name}"].Value, splitArr);
                        }
                        // Names starting with neither "Information." nor "Warning." are reported
                        // as errors.
                        var msgType = "error";
                        if (item.Name.StartsWith("Information."))
                        {
                            msgType = "information";
                        }
                        else if (item.Name.StartsWith("Warning."))
                        {
                            msgType = "warning";
                        }
                        dataList.Add(new NameValueItem(msgType, msg));
                    }
                    return Ok(dataList);
                }

                // When there are no findings the body is an empty string rather than an empty
                // list.
                return Ok(string.Empty);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Reports whether the submission mode is enabled for the given submission type code and
        /// isFdrd flag; both are passed to the service unchanged.
        /// </summary>
        [HttpGet]
        [Route("IsSubmissionModeEnabled/{applicationId}/{submissionId}/{submissionTypeCode}/{isFdrd}")]
        public async Task<IActionResult> IsSubmissionModeEnabled(long applicationId, long submissionId, string submissionTypeCode, bool isFdrd)
        {
            if (applicationId < 1)
            {
                return BadRequest(string.Format(CommonLocalizer["RequiredField"], "Application Id"));
            }
            if (submissionId < 1)
            {
                return BadRequest(string.Format(CommonLocalizer["RequiredField"], "Submission Id"));
            }
            try
            {
                var relatedSequenceService = PluginPackage.PluginContainer.Resolve<RelatedSequence>();
                relatedSequenceService.PluginContainer = PluginPackage.PluginContainer;

                var result = await relatedSequenceService.IsSubmissionModeEnabled(applicationId, submissionId, submissionTypeCode, isFdrd);
                relatedSequenceService.Dispose();
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The body must hold at least one sequence; a null or empty array is refused before the
        /// service is resolved.
        /// </summary>
        [HttpPost]
        [Route("AddRelatedSequences/{applicationId}/{submissionId}")]
        public async Task<IActionResult> Post(long applicationId, long submissionId, [FromBody] string[] sequences)
        {
            if (applicationId < 1)
            {
                return BadRequest(string.Format(CommonLocalizer["RequiredField"], "Application Id"));
            }
            if (submissionId < 1)
            {
                return BadRequest(string.Format(CommonLocalizer["RequiredField"], "Submission Id"));
            }
            if (sequences == null || !sequences.Any())
            {
                return BadRequest(string.Format(CommonLocalizer["RequiredField"], "Adding related sequences"));
            }
            try
            {
                var relatedSequenceService = PluginPackage.PluginContainer.Resolve<RelatedSequence>();
                relatedSequenceService.PluginContainer = PluginPackage.PluginContainer;

                var result = await relatedSequenceService.AddNew(applicationId, submissionId, sequences);
                relatedSequenceService.Dispose();
                // An empty result means success; any other result is a localizer key whose text is
                // formatted with the application id as {0} and the submission id as {1} and
                // returned as 400.
                if (string.IsNullOrEmpty(result))
                {
                    return Ok();
                }
                var msg = string.Format(EctdLocalizer[$"{result}"].Value, applicationId, submissionId);
                return BadRequest(msg);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return StatusCode(500);
            }
        }

        [HttpPost]
        [Route("RemoveRelatedSequences/{applicationId}/{submissionId}")]
        public async Task<IActionResult> RemoveRelatedSequences(long applicationId, long submissionId, [FromBody] string[] sequences)
        {
            if (applicationId < 1)
            {
                return BadRequest(string.Format(CommonLocalizer["RequiredField"], "Application Id"));
            }
            if (submissionId < 1)
            {
                return BadRequest(string.Format(CommonLocalizer["RequiredField"], "Submission Id"));
            }
            if (sequences == null || !sequences.Any())
            {
                return BadRequest(string.Format(CommonLocalizer["RequiredField"], "Removing related sequences"));
            }
            try
            {
                var relatedSequenceService = PluginPackage.PluginContainer.Resolve<RelatedSequence>();
                relatedSequenceService.PluginContainer = PluginPackage.PluginContainer;

                // Same result rule as adding: an empty string means the sequences were removed,
                // and anything else becomes a localized 400 message.
                var result = await relatedSequenceService.Remove(applicationId, submissionId, sequences);
                relatedSequenceService.Dispose();
                if (string.IsNullOrEmpty(result))
                {
                    return Ok();
                }
                var msg = string.Format(EctdLocalizer[$"{result}"].Value, applicationId, submissionId);
                return BadRequest(msg);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The sequences route segment must parse as a single Int32; a non-numeric segment makes
        /// Convert.ToInt32 throw, which is caught and answered with 500.
        /// </summary>
        [HttpGet]
        [Route("CheckAddNewRelatedSequence/{applicationId}/{submissionId}/{sequences}")]
        public async Task<IActionResult> CheckAddNewRelatedSequence(long applicationId, long submissionId, string sequences)
        {
            if (applicationId < 1)
            {
                return BadRequest(string.Format(CommonLocalizer["RequiredField"], "Application Id"));
            }
            if (submissionId < 1)
            {
                return BadRequest(string.Format(CommonLocalizer["RequiredField"], "Submission Id"));
            }
            try
            {
                var relatedSequenceService = PluginPackage.PluginContainer.Resolve<RelatedSequence>();
                relatedSequenceService.PluginContainer = PluginPackage.PluginContainer;
                var isNewSubmission = await relatedSequenceService.CheckAddNewRelatedSequence(applicationId, submissionId, Convert.ToInt32(sequences));
                relatedSequenceService.Dispose();
                return Ok(isNewSubmission);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return StatusCode(500);
            }
        }

        #endregion
        #region private properties
        private DmsBusiness _dmsBusiness;
        private IServiceHelper _serviceHelper;
        /// <summary>
        /// Read-only after construction; derived controllers can read it, but only the constructor
        /// sets it.
        /// </summary>
        protected ImportLogic _importLogic { get; }
        /// <summary>
        /// A single logger for the type, shared by all controller instances.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }
}

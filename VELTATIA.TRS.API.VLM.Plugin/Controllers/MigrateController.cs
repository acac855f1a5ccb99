using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Unity;

using VELTATIA.TRS.API.VLM.Plugin.Models.Migrate;
using VELTATIA.TRS.Common.Configuration.AppSetting;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.PDF.Vlm.Business;
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.API.VLM.Plugin.Controllers
{
    /// <summary>
    /// A Core Controller class that migrates commands with application data to the new VLM repository.
    /// This controller also migrates all the hyperlinks inside of the documents submitted in each application.
    /// </summary>
    [Route("api/vlm/[controller]")]
    public class MigrateController : VlmBaseController
    {
        /// <summary>
        /// One logger is shared by all instances of this controller and named after the declaring
        /// type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected AppSetting _appSetting;
        private Func<Migrate> MigrateBus { get; set; }
        private Func<Hyperlink> HyperlinkManager { get; set; }

        public MigrateController(IHttpContextAccessor httpContextAccessor, AppSetting appSetting, IConfiguration configuration) : base(httpContextAccessor, configuration)
        {
            // The business objects are resolved from the plugin container on every call rather
            // than injected once, so each action gets its own instance and disposes it when the
            // action ends.
            MigrateBus = () => PluginPackage.PluginContainer.Resolve<Migrate>();
            HyperlinkManager = () => PluginPackage.PluginContainer.Resolve<Hyperlink>();

            _appSetting = appSetting;
        }

        #region Public Methods

        /// <summary>
        /// Migrates commands that had executed on a submission application to the new VLM database.
        /// </summary>
        /// <param name="dmsInfo">A DmsInfo object consisting of a DMS, volume, initial_id, version, and content_type.</param>
        /// <returns>The action result that contains the processed commands with submission application data.</returns>
        [HttpPost]
        [Route("migrateLinkCommand")]
        public async Task<IActionResult> MigrateLinkCommand([FromBody] DmsInfo dmsInfo)
        {
            // The timer scope wraps the whole action, so the logged duration also covers the error
            // path and the response creation.
            using (LogTimerFactory.DMSTimer(Log, "MigrateLinkCommand"))
            {
                // The list starts empty rather than null, but on failure the catch returns a
                // server error, so this initial value is never sent.
                IList<VersionRendition> response = new List<VersionRendition>();
                try
                {
                    // The using block already disposes the business object. The explicit Dispose
                    // inside it runs first, so Dispose must tolerate being called twice.
                    using (var migrateBusiness = MigrateBus())
                    {
                        response = await migrateBusiness.MigrateLinkCommand(dmsInfo);
                        migrateBusiness.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    // Every action logs the exception and turns it into a server error response,
                    // so callers never see a partial result.
                    Log.Error("MigrateLinkCommand throw exception", ex);
                    return InternalServer(ex);
                }
                return Ok(response);
            }
        }

        /// <summary>
        /// Retrieves the bookmarks for migration based on the given group name.
        /// </summary>
        /// <param name="dmsInfo">A DmsInfo object consisting of a DMS, volume, initial_id, version, and content_type.</param>
        /// <returns>The action result that specifies a list of bookmarks.</returns>
        [HttpPost]
        [Route("getBookmarkCountByGroupName")]
        public async Task<IActionResult> GetBookmarkCountByGroupName([FromBody] DmsInfo dmsInfo)
        {
            using (LogTimerFactory.DMSTimer(Log, "GetBookmarkCountByGroupName"))
            {
                // A null initial value is never returned, because the only path that skips the
                // assignment is the exception path.
                object response = null;
                try
                {
                    using (var migrateBusiness = MigrateBus())
                    {
                        response = await migrateBusiness.GetBookmarkCountByGroupName(dmsInfo);
                        migrateBusiness.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("GetBookmarkCountByGroupName throw exception", ex);
                    return InternalServer(ex);
                }
                return Ok(response);
            }
        }

        /// <summary>
        /// Gets the link count from the database that uses a specified file ID and filters it based on the given link type.
        /// </summary>
        /// <param name="dmsInfo">A DmsInfo object consisting of a DMS, volume, initial_id, version, and content_type.</param>
        /// <param name="linkType">A value that determines the type of link that will be queried. 
        /// This is based from the <see cref="VELTATIA.TRS.Common.PDF.Vlm.Enums.LinkType"/> object.</param>
        /// <returns>The link count that is based on the given information.</returns>
        [HttpPost]
        [Route("getLinkCountFromDB/{linkType}")]
        public async Task<IActionResult> GetLinkCountFromDB(int linkType, [FromBody] DmsInfo dmsInfo)
        {
            // The link type comes from the route as a raw integer and is passed on without a range
            // check, so any integer reaches the business layer.
            using (LogTimerFactory.DMSTimer(Log, "GetLinkCountFromDB"))
            {
                object response = null;
                try
                {
                    using (var migrateBusiness = MigrateBus())
                    {
                        response = await migrateBusiness.GetLinkCountFromDB(dmsInfo, linkType);
                        migrateBusiness.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("GetLinkCountFromDB throw exception", ex);
                    return InternalServer(ex);
                }
                return Ok(response);
            }
        }

        /// <summary>
        /// Checks whether if a migrated link exists.
        /// </summary>
        /// <param name="dmsInfo">A DmsInfo object consisting of a DMS, volume, initial_id, version, and content_type.</param>
        /// <returns>If the link exists, returns true, otherwise returns false.</returns>
        [HttpPost]
        [Route("isExistMigratedLink")]
        public async Task<IActionResult> IsExistMigratedLink(int linkType, [FromBody] DmsInfo dmsInfo)
        {
            // The link type is bound here but is not passed to the business call, so it has no
            // effect on the result.
            using (LogTimerFactory.DMSTimer(Log, "IsExistMigratedLink"))
            {
                bool response = false;
                try
                {
                    using (var migrateBusiness = MigrateBus())
                    {
                        response = await migrateBusiness.IsExistMigratedLink(dmsInfo);
                        migrateBusiness.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("IsExistMigratedLink throw exception", ex);
                    return InternalServer(ex);
                }
                return Ok(response);
            }
        }

        /// <summary>
        /// Checks whether if a migrated submission exists.
        /// </summary>
        /// <param name="dmsInfo">A DmsInfo object consisting of a DMS, volume, initial_id, version, and content_type.</param>
        /// <returns>If the link exists, returns true, otherwise returns false.</returns>
        [HttpPost]
        [Route("isExistMigratedBookmark")]
        public async Task<IActionResult> IsExistMigratedBookmark([FromBody] DmsInfo dmsInfo)
        {
            using (LogTimerFactory.DMSTimer(Log, "IsExistMigratedBookmark"))
            {
                bool response = false;
                try
                {
                    using (var migrateBusiness = MigrateBus())
                    {
                        response = await migrateBusiness.IsExistMigratedBookmark(dmsInfo);
                        migrateBusiness.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("IsExistMigratedBookmark throw exception", ex);
                    return InternalServer(ex);
                }
                return Ok(response);
            }
        }

        /// <summary>
        /// Retrieves the submission key of a previous document.
        /// </summary>
        /// <param name="request">A request that specifies the DmsInfo, the application key, the submission number
        /// and the leaf node key of an application.</param>
        [HttpPost]
        [Route("getSubmissionKeyContainsPrevDocument")]
        public async Task<IActionResult> GetSubmissionKeyContainsPrevDocument([FromBody] GetSubmissionKeyContainsPrevDocumentRequest request)
        {
            using (LogTimerFactory.DMSTimer(Log, "GetSubmissionKeyContainsPrevDocument"))
            {
                // Zero is only a placeholder. Whatever the business call returns, zero included,
                // is sent as is.
                long response = 0;
                try
                {
                    using (var migrateBusiness = MigrateBus())
                    {
                        response = await migrateBusiness.GetSubmissionKeyContainsPrevDocument(request.DmsInfo, request.ApplicationKey, request.SubmissionNumber, request.LeafNodeKey);
                        migrateBusiness.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("GetSubmissionKeyContainsPrevDocument throw exception", ex);
                    return InternalServer(ex);
                }
                return Ok(response);
            }
        }

        /// <summary>
        /// Checks whether a specific link exists in the VLM database.
        /// </summary>
        /// <param name="request">A request that specifies the DmsInfo and the name of the group that should be used
        /// to filter existing links from the database.</param>
        /// <returns>Returns the result from the Links table within the VLM database.</returns>
        [HttpPost]
        [Route("getLinkIsExist")]
        public async Task<IActionResult> GetLinkIsExist([FromBody] LinkIsExistRequest request)
        {
            using (LogTimerFactory.DMSTimer(Log, "GetLinkIsExist"))
            {
                ObjCount response = new ObjCount();
                try
                {
                    using (var migrateBusiness = MigrateBus())
                    {
                        // The request is unpacked field by field, so a null DmsInfo throws here
                        // and is reported as a server error.
                        response = await migrateBusiness.GetLinkIsExist(
                            request.DmsInfo.Dms,
                            request.DmsInfo.Volume,
                            request.DmsInfo.InitialId,
                            request.DmsInfo.Version,
                            request.DmsInfo.ContentType,
                            request.GroupName);
                        migrateBusiness.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("GetLinkIsExist throw exception", ex);
                    return InternalServer(ex);
                }
                return Ok(response);
            }
        }

        /// <summary>
        /// Removes higher version of links based on the given name.
        /// </summary>
        /// <param name="docVersion">A string that specifies document version.</param>
        /// <param name="obj">A object that contains list of version information.</param>
        [HttpPost]
        [Route("removeHigherVersion/{docVersion}")]
        public async Task<IActionResult> RemoveHigherVersion(string docVersion, [FromBody] MigrateLinkVersionList obj)
        {
            // The document version comes from the route as a string and is handed to the business
            // layer unparsed.
            using (LogTimerFactory.DMSTimer(Log, "RemoveHigherVersion"))
            {
                MigrateLinkVersionList response = new MigrateLinkVersionList();
                try
                {
                    using (var migrateBusiness = MigrateBus())
                    {
                        response = await migrateBusiness.RemoveHigherVersion(docVersion, obj);
                        migrateBusiness.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("RemoveHigherVersion throw exception", ex);
                    return InternalServer(ex);
                }
                return Ok(response);
            }
        }

        /// <summary>
        /// Gets the file id from the initial_id.  
        /// </summary>
        [HttpGet]
        [Route("getFileIDFromInitialID")]
        public async Task<IActionResult> GetFileIDFromInitialID(
            [FromQuery] string dms,
            [FromQuery] string volume,
            [FromQuery] string initialID,
            [FromQuery] string version)
        {
            using (LogTimerFactory.DMSTimer(Log, "GetFileIDFromInitialID"))
            {
                object response = null;
                try
                {
                    using (var migrateBusiness = MigrateBus())
                    {
                        // The file id is wrapped in an anonymous object, so the JSON body carries
                        // it under a fileID property instead of as a bare value.
                        response = new
                        {
                            fileID = await migrateBusiness.GetFileIDFromInitialID(dms, volume, initialID, version)
                        };
                        migrateBusiness.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("GetFileIDFromInitialID throw exception", ex);
                    return InternalServer(ex);
                }
                return Ok(response);
            }
        }

        /// <summary>
        /// Delete a specific link from the database VLM.
        /// </summary>
        /// <param name="sourceDocDmsInfo">A DmsInfo object consisting of a DMS, volume, initial_id, version, and content_type of a document.</param>
        /// <param name="hyperLinkKey">The key that identifies the link that should be deleted.</param>
        /// <param name="submissionLink">Whether if the link is a submission link.</param>
        /// <param name="appType">Identifies the application type of the link that should be deleted.</param>
        [HttpPost]
        [Route("deleteLinkFromDB/{hyperLinkKey}/{submissionLink}/{appType}")]

        public async Task<IActionResult> DeleteLinkFromDB(
            long hyperLinkKey,
            bool submissionLink,
            string appType,
            [FromBody] DmsInfo sourceDocDmsInfo)
        {
            // The key, the submission flag and the application type all come from the route, while
            // the document identity comes from the body.
            using (LogTimerFactory.DMSTimer(Log, "DeleteLinkFromDB"))
            {
                bool response = false;
                try
                {
                    using (var migrateBusiness = MigrateBus())
                    {
                        response = await migrateBusiness.DeleteLinkFromDB(sourceDocDmsInfo, hyperLinkKey, submissionLink, appType);
                        migrateBusiness.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("DeleteLinkFromDB throw exception", ex);
                    return InternalServer(ex);
                }
                return Ok(response);
            }
        }

        /// <summary>
        /// Gets the bookmark that already exists from the local VLM database based on the given information.
        /// </summary>
        /// <param name="request">A request that specifies the DmsInfo and the group name to check whether a bookmark
        /// return result from the database already contains specific group name.</param>
        /// <returns>The bookmark result set from the local VLM database.</returns>
        [HttpPost]
        [Route("getBookmarkIsExist")]
        public async Task<IActionResult> GetBookmarkIsExist(BookmarkIsExistRequest request)
        {
            // Unlike the other POST actions, the request has no FromBody attribute, so it is bound
            // by the default rules for a complex type.
            using (LogTimerFactory.DMSTimer(Log, "GetBookmarkIsExist"))
            {
                ObjCount response = new ObjCount();
                try
                {
                    using (var migrateBusiness = MigrateBus())
                    {
                        response = await migrateBusiness.GetBookmarkIsExist(
                            request.DmsInfo.Dms,
                            request.DmsInfo.Volume,
                            request.DmsInfo.InitialId,
                            request.DmsInfo.Version,
                            request.DmsInfo.ContentType,
                            request.GroupName);
                        migrateBusiness.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("GetBookmarkIsExist throw exception", ex);
                    return InternalServer(ex);
                }
                return Ok(response);
            }
        }

        /// <summary>
        /// Inserts a new document to the VLM database.
        /// </summary>
        /// <param name="dmsInfo">A DmsInfo object consisting of a DMS, volume, initial_id, version, and content_type.</param>
        /// <returns>The action result that consists of the rendition id that was inserted.</returns>
        [HttpPost]
        [Route("insertNewDocument")]
        public async Task<IActionResult> InsertNewDocument([FromBody] DmsInfo dmsInfo)
        {
            using (LogTimerFactory.DMSTimer(Log, "InsertNewDocument"))
            {
                long response = 0;
                try
                {
                    using (var migrateBusiness = MigrateBus())
                    {
                        response = await migrateBusiness.InsertNewDocument(dmsInfo);
                        migrateBusiness.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("InsertNewDocument throw exception", ex);
                    return InternalServer(ex);
                }
                return Ok(response);
            }
        }

        /// <summary>
        /// Get the property details of a specific dms from the local VLM database.
        /// </summary>
        /// <param name="dmsRenditionKey">Dms_rendition_key to identify</param>
        [HttpGet]
        [Route("getDmsDocumentInfo")]
        public async Task<IActionResult> GetDmsDocumentInfo(long dmsRenditionKey)
        {
            using (LogTimerFactory.DMSTimer(Log, "GetDmsDocumentInfo"))
            {
                LMDmsDocument response = new LMDmsDocument();
                try
                {
                    using (var migrateBusiness = MigrateBus())
                    {
                        response = await migrateBusiness.GetDmsDocumentInfo(dmsRenditionKey);
                        migrateBusiness.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("GetDmsDocumentInfo throw exception", ex);
                    return InternalServer(ex);
                }
                return Ok(response);
            }
        }

        /// <summary>
        /// Gets the next version index for mapping a link document.
        /// </summary>
        /// <param name="listVersion">List of objects that contains information about the version and sequence in list.</param>
        /// <param name="sVersion">String of version to identify next query.</param>
        [HttpPost]
        [Route("getVersionIndex/{sVersion}")]
        public async Task<IActionResult> GetVersionIndex(string sVersion, [FromBody] List<VersionRendition> listVersion)
        {
            using (LogTimerFactory.DMSTimer(Log, "GetVersionIndex"))
            {
                int response = 0;
                try
                {
                    using (var migrateBusiness = MigrateBus())
                    {
                        response = await migrateBusiness.GetVersionIndex(listVersion, sVersion);
                        migrateBusiness.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("GetVersionIndex throw exception", ex);
                    return InternalServer(ex);
                }
                return Ok(response);
            }
        }

        /// <summary>
        /// Gets the list of version links.
        /// </summary>
        /// <param name="dmsInfo">A DmsInfo object consisting of a DMS, volume, initial_id, version, and content_type.</param>
        [HttpPost]
        [Route("getMigrateLinkVersionList")]
        public async Task<IActionResult> GetMigrateLinkVersionList([FromBody] DmsInfo dmsInfo)
        {
            using (LogTimerFactory.DMSTimer(Log, "GetMigrateLinkVersionList"))
            {
                MigrateLinkVersionList response = new MigrateLinkVersionList();
                try
                {
                    using (var migrateBusiness = MigrateBus())
                    {
                        response = await migrateBusiness.GetVersionList(dmsInfo);
                        migrateBusiness.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("GetMigrateLinkVersionList throw exception", ex);
                    return InternalServer(ex);
                }
                return Ok(response);
            }
        }

        /// <summary>
        /// Checks whether if a generic destination should be ignored from being updated during a migration process.
        /// </summary>
        /// <returns>Returns a boolean value that indicates if generic destination updates should be ignored.</returns>
        [HttpGet]
        [Route("isIgnoreMigrateGenericDestUpdate")]
        public IActionResult IsIgnoreMigrateGenericDestUpdate()
        {
            // This action reads only the app setting. The business object is created and disposed
            // here but is not used for the value.
            using (LogTimerFactory.DMSTimer(Log, "IsIgnoreMigrateGenericDestUpdate"))
            {
                bool response = false;
                try
                {
                    using (var migrateBusiness = MigrateBus())
                    {
                        // The setting is converted with the shared helper, so an absent or
                        // non-boolean value yields whatever that helper returns for it.
                        response = new ConvertHelper().ToBoolean(_appSetting["IgnoreMigrateGenericDestUpdate"]);
                        migrateBusiness.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("IsIgnoreMigrateGenericDestUpdate throw exception", ex);
                    return InternalServer(ex);
                }
                return Ok(response);
            }
        }

        [HttpPost]
        [Route("migrateBookmark")]
        public async Task<IActionResult> MigrateBookmark([FromBody] MigrateBookmarkModel migrateBookmarkModel)
        {
            using (LogTimerFactory.DMSTimer(Log, "MigrateBookmark"))
            {
                bool response = false;
                try
                {
                    using (var migrateBusiness = MigrateBus())
                    {
                        response = await migrateBusiness.MigrateBookmark(migrateBookmarkModel);
                        migrateBusiness.Dispose();
                    }
                }
                catch (Exception e)
                {
                    Log.Error("MigrateBookmark throw exception", e);
                    return InternalServer(e);
                }
                return Ok(response);
            }
        }

        [HttpPost]
        [Route("migrateLink")]
        public async Task<IActionResult> MigrateLink([FromBody] MigrateLinkModel migrateLinkModel)
        {
            using (LogTimerFactory.DMSTimer(Log, "MigrateLink"))
            {
                bool response = false;
                try
                {
                    // Existing destination links are deleted before migrating only when the model
                    // asks to discard generic or specific links.
                    if (migrateLinkModel.DiscardGeneric || migrateLinkModel.DiscardSpecific)
                    {
                        using (Hyperlink hyperlinkManager = HyperlinkManager())
                        {
                            // The current user name is passed as the application id when fetching
                            // the document's links.
                            string applicationID = CurrentUser.UserName;
                            IEnumerable<HyperLinkInfoData> destinationLinks = null;

                            // Without DmsInfo no links are fetched, so the discard step does
                            // nothing and migration proceeds.
                            if (migrateLinkModel.DmsInfo != null)
                            {
                                // A new DmsInfo is built so the link group name from the model is
                                // used as the group filter, with the document fields copied over.
                                destinationLinks = hyperlinkManager.GetAllHyperlinks(
                                    Common.PDF.Vlm.Enums.LinkType.Destination,
                                    new DmsInfo
                                    {
                                        Dms = migrateLinkModel.DmsInfo.Dms,
                                        Volume = migrateLinkModel.DmsInfo.Volume,
                                        InitialId = migrateLinkModel.DmsInfo.InitialId,
                                        ContentType = migrateLinkModel.DmsInfo.ContentType,
                                        Version = migrateLinkModel.DmsInfo.Version,
                                        GroupName = migrateLinkModel.LinkGroupName,
                                        LeafNodeKey = migrateLinkModel.DmsInfo.LeafNodeKey,
                                    },
                                    applicationID
                                    );
                            }
                            // The null-conditional check covers both a null result and an empty
                            // sequence.
                            if (destinationLinks?.Any() == true)
                            {
                                foreach (var destinationInfo in destinationLinks)
                                {
                                    // A link with a group name counts as specific and one without
                                    // a name counts as generic. Whitespace-only names count as
                                    // generic.
                                    if ((migrateLinkModel.DiscardSpecific && !string.IsNullOrWhiteSpace(destinationInfo.GroupName)) ||
                                        (migrateLinkModel.DiscardGeneric && string.IsNullOrWhiteSpace(destinationInfo.GroupName)))
                                    {
                                        // Deletes run one at a time in sequence. A failure stops
                                        // the loop and the migration call below never runs.
                                        await hyperlinkManager.DeleteLinkFromDB(destinationInfo);
                                    }
                                }
                            }
                        }
                    }
                    // Migration always runs after the optional discard step, so the deletions are
                    // not undone if the migration fails.
                    using (var migrateBusiness = MigrateBus())
                    {
                        response = await migrateBusiness.MigrateLink(migrateLinkModel);
                    }
                }
                catch (Exception e)
                {
                    Log.Error("MigrateLink throw exception", e);
                    return InternalServer(e);
                }
                return Ok(response);
            }
        }

        [HttpGet]
        [Route("getConfigValueFromDB")]
        public async Task<IActionResult> GetConfigValueFromDB([FromQuery] string configName,
                        [FromQuery] string valueName)
        {
            using (LogTimerFactory.DMSTimer(Log, "GetConfigValueFromDB"))
            {
                // The configuration lookup goes to the database through the business layer, not to
                // the app settings.
                ConfigModel response = new ConfigModel();
                try
                {
                    using (var migrateBusiness = MigrateBus())
                    {
                        response = await migrateBusiness.GetConfigValueFromDB(configName, valueName);
                        migrateBusiness.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("GetConfigValueFromDB throw exception", ex);
                    return InternalServer(ex);
                }
                return Ok(response);
            }
        }

        #endregion

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}

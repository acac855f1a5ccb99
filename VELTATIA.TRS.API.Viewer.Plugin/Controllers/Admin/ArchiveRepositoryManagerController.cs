/*
 * Provides admin HTTP endpoints, gated by the configuration privilege attribute, for creating,
 * updating, deleting and listing archive repositories, refreshing their caches, saving and reading
 * docbase settings, and browsing or validating DMS nodes. Every action except RebuildArchive calls
 * an ArchiveRepositoryManager inside a task started with Task.Factory.StartNew. That task stores
 * an IActionResult in a captured local, and the action returns the local after the await.
 * Exceptions are logged through the shared static logger and turned into InternalServer responses.
 * The DMS browsing actions open an IDmsMetaRepository per request, map the driver name to an
 * endpoint with GetEndPoint, and answer 502 when no endpoint matches.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Viewer.Plugin.Attributes;
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using VELTATIA.TRS.API.Viewer.Plugin.Models;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Admin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers.Admin
{

    /// <summary>
    /// Repository Managing Controller
    /// </summary>
    [ViewerAdminPrivilege(ViewerAdminPrivileges.Configuration)]
    [Route("api/viewer/[controller]")]
    public class ArchiveRepositoryManagerController : ViewerBaseController
    {
        /// <summary>
        /// Factory rather than an instance, so the manager is resolved from the plugin container
        /// each time an action invokes it, not once when the controller is built.
        /// </summary>
        private Func<ArchiveRepositoryManager> _repoManager;
        /// <summary>
        /// Static, so one logger is shared by all controller instances and requests.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(ArchiveRepositoryManagerController));
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="httpContextAccessor">HttpContextAccessor injected by ASP.NET Core</param>
        /// <param name="dmsMetaRepositoryFunc">Factory of the dms meta repository</param>
        public ArchiveRepositoryManagerController(IHttpContextAccessor httpContextAccessor, Func<IDmsMetaRepository> dmsMetaRepositoryFunc) : base(httpContextAccessor, dmsMetaRepositoryFunc)
        {
            // Resolution is deferred into this delegate, so constructing the controller does not
            // touch PluginPackage.PluginContainer; the container is consulted only when an action
            // runs.
            _repoManager = delegate ()
            {
                return PluginPackage.PluginContainer.Resolve<ArchiveRepositoryManager>();
            };
        }

        #region API Methods
        /// <summary>
        /// API Action for insert new repo
        /// </summary>
        /// <returns>Result of insert</returns>
        [HttpPost]
        [Route("repository")]
        public async Task<IActionResult> InsertRepository([FromBody]ArchiveRepository repository, CancellationToken cancellationToken)
        {
            try
            {
                // A null body or failed model binding returns 400 with the model state errors
                // before the manager is resolved or called.
                if (repository == null || !ModelState.IsValid)
                {
                    return BadRequest(ModelState);
                }

                IActionResult actionResult = null;
                // The lambda writes actionResult from the worker thread. The task is awaited
                // before the return, so the value is set by then, and an exception thrown inside
                // the task is rethrown by the await into the catch below.
                await Task.Factory.StartNew(() => {
                ApiResult result = _repoManager().InsertRepository(repository, cancellationToken);
                // Success and failure both produce 200 OK with the same ApiResult body, so callers
                // must read Success from the payload rather than the status code.
                if (result.Success)
                    actionResult = Ok(result);
                else
                    {
                        // Only the first message is passed to StringLocalizerHelper.FormatMessage
                        // with the viewer localizer; any further messages are returned as they
                        // came from the manager.
                        if (result.Messages.Count > 0)
                        {
                            StringLocalizerHelper.FormatMessage(result.Messages[0], ViewerLocalizer);
                        }
                        actionResult = Ok(result);
                    }
                });
                return actionResult;
            }
            catch (Exception ex)
            {
                _log.Error("Insert Repository action is failed", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// API Action for update repo
        /// </summary>
        /// <returns>Result of update</returns>
        [HttpPut]
        [Route("repository")]
        public async Task<IActionResult> UpdateRepository([FromBody]ArchiveRepository repository, CancellationToken cancellationToken)
        {
            try
            {
                // Only model state decides the 400 here; the repository is handed to the manager
                // as bound.
                if (!ModelState.IsValid)
                {
                    return BadRequest(ModelState);
                }
                IActionResult actionResult = null;
                await Task.Factory.StartNew(() => {
                    ApiResult result = _repoManager().UpdateRepository(repository, cancellationToken);
                    if (result.Success)
                        actionResult = Ok(result);
                    else
                    {
                        // Same localization rule as insert: the first message only, and still a
                        // 200 response.
                        if(result.Messages.Count > 0)
                        {
                            StringLocalizerHelper.FormatMessage(result.Messages[0], ViewerLocalizer);
                        }
                        actionResult = Ok(result);
                    }
                });
                return actionResult;
            }
            catch (Exception ex)
            {
                _log.Error("Update Repository action is failed", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// API Action for update repo
        /// </summary>
        /// <returns>Result of update</returns>
        [HttpPut("repository/autovalidation")]
        public async Task<IActionResult> UpdateAutoValidationRepository([FromBody] ArchiveRepository repository, CancellationToken cancellationToken)
        {
            try
            {
                // The 400 is returned only when both parts hold. For example, invalid model state
                // with Key 3 still proceeds to the manager, and valid state with Key -1 also
                // proceeds.
                if (!ModelState.IsValid && repository.Key < 0)
                {
                    return BadRequest(ModelState);
                }
                IActionResult actionResult = null;

                await Task.Factory.StartNew(() => {
                    // Unlike insert and update, the localizer is also passed into the manager, and
                    // the first message is formatted again here on failure.
                    ApiResult result = _repoManager().UpdateArchiveAutoValidation(repository, cancellationToken, ViewerLocalizer);
                    if (result.Success)
                        actionResult = Ok(result);
                    else
                    {
                        if (result.Messages.Count > 0)
                        {
                            StringLocalizerHelper.FormatMessage(result.Messages[0], ViewerLocalizer);
                        }
                        actionResult = Ok(result);
                    }
                });
                return actionResult;
            }
            catch (Exception ex)
            {
                _log.Error("Update Repository action is failed", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// API Action for refresh repository cache
        /// </summary>
        /// <param name="repository">Repository which need to refresh cache</param>
        /// <returns>Result of refresh</returns>
        [HttpPut]
        [Route("refresh-repository-cache")]
        public async Task<IActionResult> RefreshRepositoryCache([FromBody]ArchiveRepository repository, CancellationToken cancellationToken)
        {
            try
            {
                // Same combined condition as the auto-validation action: 400 only when model state
                // is invalid and Key is below zero together.
                if (!ModelState.IsValid && repository.Key < 0)
                {
                    return BadRequest(ModelState);
                }

                IActionResult actionResult = null;
                await Task.Factory.StartNew(() =>
                {
                    bool result = false;

                    // If cancellation was requested before the task body runs, the response is 200
                    // with false and the manager is never called; the token is not passed further.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        actionResult = Ok(result);
                        return;
                    }

                    // The manager's bool is returned as the body as-is, so false may mean either a
                    // refused refresh or the cancelled path above.
                    result = _repoManager().RefreshRepositoryCache(repository);
                    actionResult = Ok(result);
                    return;
                });

                return actionResult;
            }
            catch (Exception ex)
            {
                _log.Error("Refresh Repository Cache is failed.", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// API Action for delete by repoKey
        /// </summary>
        /// <param name="repositoryKey">Repo Key to delete</param>
        /// <returns>Result of delete</returns>
        [HttpDelete]
        [Route("repository/{repositoryKey}")]
        public async Task<IActionResult> DeleteRepository(int repositoryKey, CancellationToken cancellationToken)
        {
            try
            {
                IActionResult result = null;
                // The key comes from the route, so no model state check is made; whatever the
                // manager returns is wrapped in 200 OK.
                await Task.Factory.StartNew(() => { result = Ok(_repoManager().DeleteRepository(repositoryKey, cancellationToken)); });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Delete Repository.", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// API Action for get archive repositories with certain type
        /// </summary>
        /// <param name="archiveType">Archive type to get</param>
        /// <returns>List of archive repositories</returns>
        [HttpGet]
        [Route("certain-type-repository/{archiveType}")]
        public async Task<IActionResult> GetCertainTypeRepositories(string archiveType)
        {
            try
            {
                IActionResult result = null;
                // ToArray copies the manager's collection into an array inside the task, so the
                // response body holds that array.
                await Task.Factory.StartNew(() => { result = Ok(_repoManager().GetArchiveRepositories(archiveType).ToArray()); });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Certain Type Repositories.", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// API Action for get all repositories that has unique name
        /// </summary>
        /// <returns>List of repositories</returns>
        [HttpGet]
        [Route("getAllArchiveRepositories")]
        public async Task<IActionResult> GetAllArchiveRepositories()
        {
            try
            {
                IActionResult result = null;
                // Same pattern as the typed listing, with no filter argument passed to the
                // manager.
                await Task.Factory.StartNew(() => { result = Ok(_repoManager().GetAllArchiveRepositories().ToArray()); });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get All Repositories.", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// API Action for get all repositories that has unique name and license date
        /// </summary>
        /// <returns>List of repositories</returns>
        [HttpGet]
        [Route("getAllArchiveRepositoriesAndLicense")]
        public async Task<IActionResult> GetAllArchiveRepositoriesAndLicense()
        {
            try
            {
                IActionResult result = null;
                // Same as GetAllArchiveRepositories but through the manager's license-aware
                // listing.
                await Task.Factory.StartNew(() => { result = Ok(_repoManager().GetAllArchiveRepositoriesAndLicense().ToArray()); });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get All Repositories And License.", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// API Action for rebuild-archive
        /// </summary>
        /// <returns>archieve data</returns>
        [HttpGet("rebuild-archive")]
        public async Task<IActionResult> RebuildArchive([FromQuery] string path, string type)
        {
            try
            {
                // The manager's own task is awaited directly rather than wrapped in StartNew, and
                // whatever object it yields becomes the 200 body.
                object result = await _repoManager().GetArchiveType(path, type);

                return Ok(result);
            }
            catch (Exception ex)
            {
                _log.Error("Can't rebuild archive", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// API Action for validate whether the selected repository can be refreshed or not.
        /// </summary>
        /// <returns>boolean</returns>
        [HttpPost]
        [Route("can-refresh-repository-cache")]
        public async Task<IActionResult> CanRefreshRepositoryCache([FromBody]int repositoryKey)
        {
            try
            {
                IActionResult result = null;
                // The key is bound from the request body, so the body is a bare JSON number rather
                // than an object; the manager's answer is returned with 200.
                await Task.Factory.StartNew(() => { result = Ok(_repoManager().CanRefreshRepositoryCache(repositoryKey)); });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Validate Can Refresh Repository.", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// API Action for save Setting a webtop docbase
        /// </summary>
        /// <param name="webtop">the webtop configuration</param>
        /// <returns>Result of save</returns>
        [HttpPut]
        [Route("docbase")]
        public async Task<IActionResult> SaveDocbaseSetting([FromBody]Webtop webtop, CancellationToken cancellationToken)
        {
            try
            {
                // Only model state is checked before the webtop configuration is passed to the
                // manager with the cancellation token.
                if (!ModelState.IsValid)
                {
                    return BadRequest(ModelState);
                }

                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(_repoManager().SaveDocbaseSetting(webtop, cancellationToken));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot SaveDocbaseSetting.", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// API Action for get configurations a webtop docbase
        /// </summary>
        /// <returns>docbase configurations</returns>
        [HttpGet]
        [Route("docbase")]
        public async Task<IActionResult> GetDocBaseConfig(CancellationToken cancellationToken)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    using (IDmsMetaRepository dmsMetaRepository = GetDmsMetaRepository())
                    {
                        result = Ok(_repoManager().GetDocBaseConfig(cancellationToken));
                    }
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get DMS Config Setting.", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// API Action for get a list of volume nodes from a driver
        /// </summary>
        /// <returns>list of volume nodes</returns>
        [HttpGet]
        [Route("dms/{driver}")]
        public async Task<IActionResult> GetDmsNodeUserMappingVolumes(string driver, CancellationToken cancellationToken)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    using (IDmsMetaRepository dmsMetaRepository = GetDmsMetaRepository())
                    {
                        // The driver name from the route is looked up among the repository's
                        // endpoints; an empty Key means no endpoint is mapped to that driver.
                        KeyValuePair<string, string> kvp = GetEndPoint(dmsMetaRepository, driver);
                        if (string.IsNullOrEmpty(kvp.Key))
                        {
                            // The 502 result carries an Exception object as its body. The return
                            // only leaves the lambda, so result already holds this response when
                            // the outer method returns it.
                            result = StatusCode(502, new Exception("Invalid dms driver name"));
                            return;
                        }

                        // The open meta repository is passed into the manager, and it is disposed
                        // when the using block ends, so the manager must finish with it inside
                        // this call.
                        result = Ok(_repoManager().GetDmsVolumeNodes(kvp, dmsMetaRepository, cancellationToken));
                    }
                });
                    return result;
            }
            catch (Exception ex)
            {
                _log.Error("GetDmsNodeUserMappingVolumes", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Scans EndPointToDriver in enumeration order and returns the first pair whose Value
        /// equals driver with case-sensitive string equality. If none matches, it returns a default
        /// pair whose Key and Value are null, which callers detect with string.IsNullOrEmpty.
        /// Example: with {"ep1": "fs"}, driver "fs" returns that pair, while "FS" returns the
        /// default pair.
        /// </summary>
        private KeyValuePair<string, string> GetEndPoint(IDmsMetaRepository repo, string driver)
        {
            KeyValuePair<string, string> kvp = new KeyValuePair<string, string>();
            foreach (KeyValuePair<string, string> kvpPair in repo.EndPointToDriver)
            {
                if (kvpPair.Value == driver)
                {
                    return kvpPair;
                }
            }
            return kvp;
        }

        /// <summary>
        /// API Action for get a list of folders from a parent
        /// </summary>
        /// <returns>list of folders</returns>
        [HttpPost]
        [Route("dms/children")]
        public async Task<IActionResult> GetDmsNodeFolders([FromBody]DmsNode parent, CancellationToken cancellationToken)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    using (IDmsMetaRepository dmsMetaRepository = GetDmsMetaRepository())
                    {
                        // The driver name is read from the posted parent node rather than from the
                        // route.
                        KeyValuePair<string, string> kvp = GetEndPoint(dmsMetaRepository, parent.DriverName);
                        if (string.IsNullOrEmpty(kvp.Key))
                        {
                            result = StatusCode(502, new Exception("Invalid dms driver name"));
                            return;
                        }

                        // ListChildren gets the whole parent node along with the open meta
                        // repository; only the endpoint check result is used from kvp here.
                        result = Ok(_repoManager().ListChildren(parent, dmsMetaRepository, cancellationToken));
                    }
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("GetDmsNodeFolders.", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// API Action for validate a dms node
        /// </summary>
        /// <returns>validated node</returns>
        [HttpPut]
        [Route("dms/validation")]
        public async Task<IActionResult> ValidateDmsNode([FromBody]DmsNode node, CancellationToken cancellationToken)
        {
            try
            {
                IActionResult result = null;
                // Initialized so that Ok always has an object to return; it is replaced by the
                // manager's validated node when the driver lookup succeeds.
                DmsNode dmsNode = new DmsNode();
                await Task.Factory.StartNew(() =>
                {
                    using (IDmsMetaRepository dmsMetaRepository = GetDmsMetaRepository())
                    {
                        KeyValuePair<string, string> kvp = GetEndPoint(dmsMetaRepository, node.DriverName);
                        if (string.IsNullOrEmpty(kvp.Key))
                        {
                            result = StatusCode(502, new Exception("Invalid dms driver name"));
                            return;
                        }

                        // Because GetEndPoint matches on Value, kvp.Value equals node.DriverName
                        // here, so the manager receives the node's path and its driver name, not
                        // the endpoint key.
                        dmsNode = _repoManager().ValidateDmsNode(node.Path, kvp.Value, cancellationToken);
                    }
                });
                // result is non-null only on the 502 path; otherwise the validated node is
                // returned with 200.
                return result ?? Ok(dmsNode);
            }
            catch (Exception ex)
            {
                _log.Error("ValidateDmsNode.", ex);
                return InternalServer(ex);
            }
        }
        #endregion
    }
}

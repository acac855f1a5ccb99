/*
 * Exposes HTTP endpoints under api/viewer/dms that build DmsNode items for a document management
 * browser: volume nodes for a driver, folder nodes beneath a path, and a volume node for a path
 * that passes an access check, plus checks of driver support and path validity. Each action runs
 * its work inside Task.Factory.StartNew and stores its IActionResult in a captured local that is
 * returned after the await. The actions that need a repository open one from the base class's
 * GetDmsMetaRepository in a using block and resolve the driver name to an endpoint through
 * GetEndPoint. Any exception thrown inside the task surfaces at the await, is logged and becomes a
 * bare 502 response.
 */
using VELTATIA.TRS.API.Viewer.Plugin.Models;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.API.Viewer.Plugin.Business;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers
{
    [Route("api/viewer/[controller]")]
    public class DmsController : ViewerBaseController
    {
        /// <summary>
        /// A single static logger is shared by every controller instance, since a new instance is
        /// created per request.
        /// </summary>
        private static ILog _log = LogManager.GetLogger(typeof(DmsController));
        /// <summary>
        /// Injected service that lists volumes for the Documentum branch and answers the
        /// check-valid-path endpoint.
        /// </summary>
        private readonly DmsAccessService _dmsAccessService;

        /// <summary>
        /// The accessor and the repository factory are passed to ViewerBaseController, and each
        /// action obtains its repository through GetDmsMetaRepository.
        /// </summary>
        public DmsController(IHttpContextAccessor httpContextAccessor, Func<IDmsMetaRepository> dmsMetaRepositoryFunc,
            DmsAccessService dmsAccessService)
            : base(httpContextAccessor, dmsMetaRepositoryFunc)
        {
            _dmsAccessService = dmsAccessService;
        }

        /// <summary>
        /// Does a reverse lookup on EndPointToDriver, which maps endpoint keys to driver names, and
        /// returns the first key whose value equals the driver under case-sensitive string ==. For
        /// example, if the map holds "ep1" -&gt; "Documentum", then "Documentum" returns "ep1" and
        /// "documentum" returns an empty string. When several keys share a driver, the key that
        /// enumeration yields first wins. An empty result tells callers the driver is unknown.
        /// </summary>
        private string GetEndPoint(IDmsMetaRepository repo, string  driver)
        {
            var dictionary = repo.EndPointToDriver;
            foreach (var item in dictionary.Keys)
            {
                if (dictionary[item] == driver)
                {
                    return item;
                }
            }
            return string.Empty;
            
        }

        [HttpGet]
        [Route("getDmsNodeUserMappingVolumes/{driver}")]
        public async Task<IActionResult> GetDmsNodeUserMappingVolumes(string driver)
        {
            try
            {
                IActionResult result = null;
                var dmsNodes = new List<DmsNode>();
                // The result local is assigned inside the lambda, so it must be set on every path
                // before the task completes.
                await Task.Factory.StartNew(() =>
                {
                    using (var repo = GetDmsMetaRepository())
                    {
                        var endpoint = GetEndPoint(repo, driver);
                        // An unknown driver ends the request early with status 502 and the
                        // exception object as the response body.
                        if(string.IsNullOrEmpty(endpoint))
                        {
                            result = StatusCode(502, new Exception("Invalid dms driver name"));
                            return;
                        }

                        // Documentum volumes come from the access service and are filtered per
                        // volume by CanAccessVolume. Every other driver builds its volumes from
                        // the logged-on user's own DMS mappings.
                        if(driver=="Documentum")
                        {
                            var volumes = _dmsAccessService.GetVolumes(driver, repo.LoggedOnUser);
                            // A null volume list is not an error, and the request still returns Ok
                            // with an empty list.
                            if (volumes != null)
                            {
                                foreach (var volume in volumes)
                                {
                                    if (DmsAccessUtil.CanAccessVolume(repo.LoggedOnUser, volume.RootFolderPath, driver))
                                    {
                                        // Id is the volume object's GetHashCode as a string. Icon
                                        // is the lowercased driver name, so "Documentum" becomes
                                        // "documentum".
                                        var dmsNode = new DmsNode
                                        {
                                            Id = volume.GetHashCode().ToString(),
                                            DriverName = driver,
                                            Icon = driver.ToLower(),
                                            Name = volume.Name,
                                            Type = "volume",
                                            HasChildren = true,
                                            Path = volume.RootFolderPath
                                        };
                                        dmsNodes.Add(dmsNode);
                                    }
                                }
                            }

                        }
                        else
                        {
                            // Only mappings whose Dms equals the requested driver are used, and
                            // each one triggers its own volume lookup and login.
                            var userMappings = repo.LoggedOnUser.DmsMappings.Where(m => m.Dms == driver);
                            foreach (var mapping in userMappings)
                            {
                                var vol= repo.GetVolume(endpoint, mapping.Volume);
                                // The mapping's stored encrypted password is decrypted, with the
                                // mapped user name as an argument, and the result is passed to
                                // VolumeLogin.
                                var pswd = new VELTATIA.TRS.Common.Security.Cryptography.DesEncode(mapping.EncryptedPassword, true, mapping.MappedUserName).DecryptValue;
                                repo.VolumeLogin(vol, mapping.MappedUserName, pswd);
                                // A volume whose login fails is dropped from the list without any
                                // error, so the response may list fewer volumes than there are
                                // mappings.
                                if (vol.IsLoggedOn)
                                {
                                    var dmsNode = new DmsNode
                                    {
                                        Id = vol.GetHashCode().ToString(),
                                        DriverName = driver,
                                        Icon = "filesystem",
                                        Name = vol.Name,
                                        Type = "volume",
                                        HasChildren = true,
                                        Path =vol.RootFolder == null? vol.Name : vol.RootFolder.FullPath,
                                    };
                                    dmsNodes.Add(dmsNode);
                                }
                            }
                        }

                        result = Ok(dmsNodes);
                    }
                });
                return result;
            }
            catch (Exception ex)
            {
                // Any failure, including one from the repository or the login, is logged and
                // answered with a 502 that has no body.
                _log.Error("GetUserMappingVolumes.", ex);
                return StatusCode(502);
            }
        }

        [HttpPost]
        [Route("getDmsNodeFolders")]
        public async Task<IActionResult> GetDmsNodeFolders([FromBody] DmsNode parent)
        {

            try
            {
                IActionResult result = null;
                var dmsNodes = new List<DmsNode>();
                await Task.Factory.StartNew(() =>
                {
                    using (var repo = GetDmsMetaRepository())
                    {
                        // A null request body makes parent.DriverName throw inside the task, and
                        // that request ends in the catch below with a 502.
                        var endpoint = GetEndPoint(repo, parent.DriverName);
                        if (string.IsNullOrEmpty(endpoint))
                        {
                            // An unknown driver here goes through the base class's InternalServer
                            // helper and not through StatusCode(502) as in the volume endpoint.
                            result = InternalServer(new Exception("Invalid dms driver name"));
                            return;
                        }

                        // Folders for the parent path are fetched for the logged-on user. Each
                        // folder node takes its DriverName from the folder's own Driver value and
                        // not from the parent node.
                        var dmsFolders = DmsAccessUtil.GetDmsFolders(parent.Path, parent.DriverName, repo.LoggedOnUser);
                        foreach (var dmsFolder in dmsFolders)
                        {
                            {
                                var dmsNode = new DmsNode
                                {
                                    Id = dmsFolder.GetHashCode().ToString(),
                                    DriverName = dmsFolder.Driver,
                                    Icon = "fa-folder",
                                    Name = dmsFolder.Name,
                                    Type = "folder",
                                    HasChildren = true,
                                    Path = dmsFolder.FullPath
                                };
                                dmsNodes.Add(dmsNode);
                            }
                        }

                        result = Ok(dmsNodes);
                    }
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("GetDmsNodeFolders.", ex);
                return StatusCode(502);
            }
        }

        [HttpPut]
        [Route("validateVolumeNode")]
        public async Task<IActionResult> ValidateVolumeNode([FromBody] DmsNode parent)
        {
            try
            {
                IActionResult result = null;
                var dmsNode = new DmsNode();
                await Task.Factory.StartNew(() =>
                {
                    using (var repo = GetDmsMetaRepository())
                    {
                        var endpoint = GetEndPoint(repo, parent.DriverName);
                        // Access is decided only by CanAccessVolume on the given path, driver and
                        // logged-on user. A refusal returns 502 with the exception as the response
                        // body.
                        if (!DmsAccessUtil.CanAccessVolume(repo.LoggedOnUser, parent.Path, parent.DriverName))
                        {
                            result = StatusCode(502, new Exception("The specified value is not valid volume name"));
                            return;
                        }
                        
                        {
                            // The new node's Id is the hash code of the empty placeholder node
                            // created earlier. Name and Path are both the requested path.
                            dmsNode = new DmsNode
                            {
                                Id = dmsNode.GetHashCode().ToString(),
                                DriverName = parent.DriverName,
                                Icon = "computer",
                                Name = parent.Path,
                                Type = "volume",
                                HasChildren = true,
                                Path = parent.Path
                            };
                        }
                    }
                });
                // On success the lambda leaves result null, so the ?? operator falls back to Ok
                // with the built node.
                return result ?? Ok(dmsNode);
            }
            catch (Exception ex)
            {
                // This log message carries the GetDmsNodeFolders label, although it is written by
                // ValidateVolumeNode.
                _log.Error("GetDmsNodeFolders.", ex);
                return StatusCode(502);
            }
        }

        [HttpPost]
        [Route("check-valid-dms")]
        public async Task<IActionResult> CheckValidDms(CheckValidDmsModel model)
        {
            try
            {
                IActionResult result = null;

                await Task.Factory.StartNew(() =>
                {
                    // The driver support check for model.Name is wrapped as is in Ok, so the
                    // response body is whatever IsDmsTypeSupported returns.
                    result = Ok(DmsAccessUtil.IsDmsTypeSupported(model.Name));
                    return;
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Check Dms licence", ex);
                return StatusCode(502);
            }
        }

        [HttpGet]
        [Route("check-valid-path")]
        public async Task<IActionResult> CheckValidPath(string path)
        {
            try
            {
                IActionResult result = null;

                await Task.Factory.StartNew(() =>
                {
                    // Validation is delegated to the access service, and its return value becomes
                    // the Ok body.
                    result = Ok(_dmsAccessService.CheckValidPath(path));
                    return;
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Check valid path", ex);
                return StatusCode(502);
            }
        }
    }
}

/*
 * Exposes viewer file-manager access checks over HTTP, handing the actual checks to the injected
 * FileManagerBusiness. The two POST actions read the target path or paths from the request and
 * check them. When a check passes, they replace the result's Message with an AES256-encrypted
 * string built from the login user, the session id taken from HttpContext.Items and a path. The
 * upload action returns a successful result without consulting the business object. Any exception
 * is logged and answered with a bare 500.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using VELTATIA.TRS.Common.PDF.Logic;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers
{
    [Route("api/viewer/[controller]")]
    [ApiController]
    public class FileManagerController : ViewerBaseController
    {
        /// <summary>
        /// Performs every access check made by the POST actions.
        /// </summary>
        private readonly FileManagerBusiness _fileManagerBusiness;
        public FileManagerController(IHttpContextAccessor httpContextAccessor, FileManagerBusiness fileManagerBusiness) : base(httpContextAccessor)
        {
            _fileManagerBusiness = fileManagerBusiness;
        }
        [HttpPost("HasAccessRight")]
        public IActionResult RemoteFileManagerHasAccessRight([FromBody] object model)
        {
            try
            {
                // This may be null if the item is missing, and it is used both inside the
                // encrypted text and as the final argument to the encryption provider.
                string tokenSession = HttpContext.Items["SessionId"]?.ToString();
                string loginUser = CurrentUser.UserName;
                // The body is bound as a plain object and accepts three shapes: a fullPath array,
                // a single fullPath value, or a nested FullPathRequest.fullPath. For example,
                // {"fullPath":["a","","b"]} yields the paths a and b, because blank entries are
                // dropped.
                JToken token = model as JToken ?? JToken.FromObject(model);
                List<string> paths = new List<string>();
                JArray arr = token["fullPath"] as JArray;
                if (arr != null)
                {
                    paths.AddRange(arr.Select(x => x?.ToString()).Where(x => !string.IsNullOrWhiteSpace(x)));
                }
                else
                {
                    // Unlike the array branch, this branch does not filter out a blank single
                    // value.
                    JValue jvalue = token["fullPath"] as JValue;
                    if (jvalue != null)
                    {
                        paths.Add(jvalue.ToString());
                    }
                    else if (token["FullPathRequest"]?["fullPath"] != null)
                    {
                        paths.Add(token["FullPathRequest"]["fullPath"].ToString());
                    }
                }

                if (!paths.Any())
                {
                    return BadRequest("No file path was processed.");
                }

                // Every path must pass, and the first failure is returned unchanged with status
                // 200. For the paths a and b, a passes and the count becomes 1, which is below 2,
                // so the loop continues. Then b passes and the count becomes 2, so the message is
                // encrypted using paths[0], which is a.
                int checkedCount = 0;
                foreach (string fullPath in paths)
                {
                    var result = _fileManagerBusiness.HasAccessRight(fullPath, false);
                    if (!result.Success)
                    {
                        return Ok(result);
                    }

                    if (++checkedCount < paths.Count)
                    {
                        continue;
                    }

                    result.Message = EncryptErrorMessage(loginUser, tokenSession, paths[0]);
                    return Ok(result);
                }

                // With a non-empty list, the last iteration always returns, so this line is
                // reached only if the loop ends without returning.
                return BadRequest("No file path was processed.");
            }
            catch (Exception err)
            {
                _log.Error("RemoteFileManagerHasAccessRight throw an error: ", err);
                return StatusCode(500);
            }
        }

        [HttpPost("HasAccessRightOnMultipleItems")]
        public async Task<IActionResult> RemoteFileManagerHasAccessRightOnMultipleItems([FromBody] DownloadDmsInfo downloadDmsInfo, CancellationToken cancellationToken)
        {
            try
            {
                // A failing result is returned as-is. A null FolderInfo makes the access below
                // throw, which ends in a 500.
                var result = _fileManagerBusiness.HasAccessRightOnMultipleItems(downloadDmsInfo);
                if (result.Success)
                {
                    string tokenSession = HttpContext.Items["SessionId"]?.ToString();
                    string loginUser = CurrentUser.UserName;
                    result.Message = EncryptErrorMessage(loginUser, tokenSession, downloadDmsInfo.FolderInfo.FilePath);
                }

                return Ok(result);
            }
            catch (Exception err)
            {
                _log.Error("RemoteFileManagerHasAccessRight throw an error: ", err);
                return StatusCode(500);
            }
        }


        [HttpGet("HasAccessRightUpload")]
        public async Task<IActionResult> HasAccessRightUpload(string fullPath, string function, string uploadedPath)
        {
            try
            {
                //ignore checking HasAccessRight
                var result = new VELTATIA.TRS.API.Core.Models.ErrorMessage()
                {
                    Success = true,
                    Message = "No need checking priv"
                };

                return Ok(result);
            }
            catch (Exception err)
            {
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Builds the text "loginuser:{user}-sessionId:{session}-fullPath:{path}" and returns the
        /// EncryptValue that AES256 produces from it, passing the session id as the last argument.
        /// </summary>
        private string EncryptErrorMessage(string loginUser, string tokenSession, string fullPath)
        {
            var input = $"loginuser:{loginUser}-sessionId:{tokenSession}-fullPath:{fullPath}";
            return VELTATIA.TRS.Common.Security.Cryptography.CryptographyProvider.InitializeFactories().ExecuteCreation(VELTATIA.TRS.Common.Security.Interface.CryptographyAlgorithm.AES256, input, false, tokenSession).EncryptValue;
        }
        /// <summary>
        /// A single static logger is shared by all controller instances.
        /// </summary>
        private static ILog _log = LogManager.GetLogger(typeof(FileManagerController));
    }

}

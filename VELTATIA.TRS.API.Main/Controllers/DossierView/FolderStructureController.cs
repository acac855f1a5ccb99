using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.API.Viewer.Plugin.Controllers;
using VELTATIA.TRS.API.Viewer.Plugin.Models.FolderStructure;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Outline;
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using System.Linq;

namespace VELTATIA.TRS.API.Main.Controllers.DossierView
{
    [Produces("application/json")]
    [Route("api/viewer/[Controller]")]
    public class FolderStructureController : ViewerBaseController
    {
        private static log4net.ILog _log = log4net.LogManager.GetLogger(typeof(FolderStructureController));

        /// <summary>
        /// Static, so one instance is shared by every controller instance and request.
        /// </summary>
        private static VELTATIA.TRS.API.Viewer.Plugin.Business.FolderStructure FolderStructureBusiness;

        public FolderStructureController(OutlineTreeBusiness outlineTreeBusiness, IHttpContextAccessor httpContextAccessor, Func<VELTATIA.TRS.WCF.DMS.Repository.Interface.IDmsMetaRepository> dmsMetaRepositoryFunc) : base(httpContextAccessor, dmsMetaRepositoryFunc)
        {
            // Resolved with outlineTreeBusiness as its constructor argument. Each controller
            // construction replaces the shared static value.
            FolderStructureBusiness = DIContainerAccess.Instance.Resolve<VELTATIA.TRS.API.Viewer.Plugin.Business.FolderStructure>(new System.Collections.Generic.List<object> { outlineTreeBusiness });
        }

        /// <summary>
        /// Get root folder(s)
        /// <para>
        /// If model.dmsGuid is not null then return all root folders from DmsGuid if user has access
        /// </para>
        /// <para>
        /// Else then return all root folders that user has privilege
        /// </para>
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("get-root-folder")]
        public async Task<IActionResult> GetRootFolder([FromBody] GetRootFolderParams model)
        {
            IActionResult result = null;

            try
            {
                // The business call runs on a thread-pool task. Awaiting it sets result before the
                // return, and any exception reaches the catch below.
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(FolderStructureBusiness.GetRootFolder(model));
                });

                return result;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                // Any failure is returned as a bare 502.
                return StatusCode(502);
            }
        }

        /// <summary>
        /// Get list of child nodes from Viewer.PARTITION
        /// <para>
        /// For level with index >= 3:
        /// get child nodes from branch folders (not including dosser-folder)
        /// </para>
        /// <para>
        /// For level with index == 2:
        /// get child nodes from branch folder(s) and dosser-folder(s)
        /// </para>
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("get-child-nodes")]
        public async Task<IActionResult> GetChildNodes([FromBody] GetChildNodesParams model)
        {
            IActionResult result;

            try
            {
                result = null;
                await Task.Factory.StartNew(() =>
                {
                    var data = FolderStructureBusiness.GetChildNodes(model);
                    // A null result from the business layer becomes 400 with an empty body.
                    result = data != null ? Ok(data) : StatusCode(400, "");
                });

                return result;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return StatusCode(502);
            }

        }

        /// <summary>
        /// Check if user has privilege download a file
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost("check-privilege-download-file")]
        public async Task<IActionResult> CheckPrivilegeDownloadFile([FromBody] GetRootFolderParams model)
        {
            IActionResult result;

            try
            {
                result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(FolderStructureBusiness.CheckPrivilegeDownloadFile(model));
                });

                return result;
            }
            catch (Exception ex)
            {
                // Uses the log4net overload that takes a message and an exception, so the stack
                // trace is logged.
                _log.Error("CheckPrivilegeDownloadFile throw an error: ", ex);
                // Returns 500 here, while the other endpoints return 502 on failure.
                return StatusCode(500);
            }
        }


    }
}

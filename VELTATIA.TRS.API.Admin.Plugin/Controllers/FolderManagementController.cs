/*
 * Admin controller under api/admin/FolderManagement for two folder lists, copy folders and output
 * folders, with the isCopy route flag choosing which one. Each action resolves a FolderManagement
 * object through a stored factory, calls the copy or the output method, and returns 200 with
 * whatever that method returns. The list action returns folder models, add, modify and delete
 * return a bool, and the two validation actions return a Dictionary<int, object>. Any exception
 * thrown inside the try is logged and becomes a 500.
 */
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Unity;


namespace VELTATIA.TRS.API.Admin.Plugin.Controllers
{
    [Route("api/admin/[controller]")]
    public class FolderManagementController : AdminBaseController
    {
        /// <summary>
        /// One static logger shared by all instances, named after this controller type.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// This factory is nulled in Dispose, so each action must call it while the controller is
        /// still live.
        /// </summary>
        private Func<FolderManagement> _folderManagementsFunc;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="httpContextAccessor"></param>
        public FolderManagementController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            // The container is only used when an action calls this lambda, not when the controller
            // is built.
            _folderManagementsFunc = () => PluginPackage.PluginContainer.Resolve<FolderManagement>();

        }

        /// <summary>
        /// Get Folder Data
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("GetFolderData/{isCopy}")]
        public async Task<IActionResult> GetFolderData(bool isCopy)
        {
            var logic = _folderManagementsFunc();
            try
            {
                var result = new List<FolderManagementModel>();
                // true reads the copy folder list and false reads the output folder list, and
                // either branch replaces the initial empty list.
                if (isCopy)
                {
                    result = await logic.GetListCopyFolder();
                }
                else
                {
                    result = await logic.GetListOutputFolder();

                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(GetFolderData)} throws exception", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        /// <summary>
        /// Delete Folder Data
        /// </summary>
        /// <returns></returns>
        [HttpDelete]
        [Route("DeleteFolderData/{isCopy}")]
        public async Task<IActionResult> DeleteFolderData(bool isCopy, [FromQuery]string name)
        {
            var logic = _folderManagementsFunc();
            try
            {
               // The logic's bool is returned unchanged inside a 200, so a false result does not
               // produce an error status.
               var result = false;
                if (isCopy)
                {
                    result = await logic.DeleteCopyFolder(name);
                }
                else
                {
                    result = await logic.DeleteOutputFolder(name);

                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(DeleteFolderData)} throws exception", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        /// <summary>
        /// Add Folder Data
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("AddFolderData/{isCopy}")]
        public async Task<IActionResult> AddFolderData([FromBody] DataFolderModel data, bool isCopy)
        {

            // The body is handed to the logic without a null check here.
            var logic = _folderManagementsFunc();
            try
            {
                var result = false;
                if (isCopy)
                {
                    result = await logic.AddNewCopyFolder(data);
                }
                else
                {
                    result = await logic.AddNewOuputFolder(data);

                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(AddFolderData)} throws exception", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }


        /// <summary>
        /// Check Validation
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("CheckValidation/{isCopy}")]
        public async Task<IActionResult> CheckValidation([FromBody] DataFolderModel data, bool isCopy)
        {
            var logic = _folderManagementsFunc();
            try
            {
                var result = new Dictionary<int, object>();
                if (isCopy)
                {
                    // Only ValueName and StringValue are read from the body. A null body throws
                    // inside the try and therefore becomes a 500.
                    result = await logic.CheckValidationCopy(data.ValueName, data.StringValue);
                }
                else
                {
                    result = await logic.CheckValidationOutput(data.ValueName, data.StringValue);

                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(CheckValidation)} throws exception", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }


        /// <summary>
        /// Modify Folder Data
        /// </summary>
        /// <returns></returns>
        [HttpPut]
        [Route("ModifyFolderData/{isCopy}")]
        public async Task<IActionResult> ModifyFolderData([FromBody] DataFolderModel data, bool isCopy)
        {
            var logic = _folderManagementsFunc();
            try
            {
                var result = false;
                if (isCopy)
                {
                    // Copy and output changes go to separate logic methods, as in AddFolderData.
                    result = await logic.ModifyCopyFolder(data);
                }
                else
                {
                    result = await logic.ModifyOuputFolder(data);
                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(ModifyFolderData)} throws exception", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }


        /// <summary>
        /// Check Validation Modify
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("CheckValidtionModify/{isCopy}")]
        public async Task<IActionResult> CheckValidtionModify([FromBody] DataFolderModel data, bool isCopy)
        {
            var logic = _folderManagementsFunc();
            try
            {
                var result = new Dictionary<int, object>();
                if (isCopy)
                {
                    // Validation for a change also passes SelectedFolder, so the logic knows which
                    // existing folder the new values are for.
                    result = await logic.CheckValidationModifyCopy(data.SelectedFolder, data.ValueName, data.StringValue);
                }
                else
                {
                    result = await logic.CheckValidationModifyOutput(data.SelectedFolder, data.ValueName, data.StringValue);

                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(CheckValidtionModify)} throws exception", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }


        /// <summary>
        /// Dispose
        /// </summary>
        public override void Dispose()
        {
            // The factory is cleared before base disposal, as in the other admin controllers.
            _folderManagementsFunc = null;
            base.Dispose();
        }

    }
}

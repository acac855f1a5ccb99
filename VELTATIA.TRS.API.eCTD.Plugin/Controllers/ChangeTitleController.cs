using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using System.Linq;
using Application = VELTATIA.TRS.API.eCTD.Plugin.Business.Application;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class ChangeTitleController : EctdBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly Func<LeafObject> _leafObjectLogic;
        private readonly Func<ChangeTitle> _changeTitleLogic;
        private Func<Application> _applicationFunc;
        public ChangeTitleController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _applicationFunc = () => PluginPackage.PluginContainer.Resolve<Application>();
            _leafObjectLogic = () => PluginPackage.PluginContainer.Resolve<LeafObject>();
            _changeTitleLogic = () => PluginPackage.PluginContainer.Resolve<ChangeTitle>();
        }

        [HttpPut("update-leaf-name/{applicationId}/{leafId}/{newName}")]
        public async Task<IActionResult> UpdateLeafName(long applicationId, long leafId, string newName)
        {
            try
            {
                if (string.IsNullOrEmpty(newName.Trim()) || newName.Length > 256)
                {
                    ModelState.AddModelError(nameof(newName), EctdLocalizer["ChangeTitle.Invalid"].Value);
                    return BadRequest(ModelState);
                }

                if (leafId <= 0)
                {
                    ModelState.AddModelError(nameof(leafId), EctdLocalizer["ChangeTitle.Invalid"].Value);
                    return BadRequest(ModelState);
                }

                var changeTitleLogic = _changeTitleLogic();
                var leafObjectLogic = _leafObjectLogic();
                var application = await _applicationFunc().GetApplication(applicationId);
                ILeafObject leaf = application.GetLeaf(leafId);
                var changedLeaf = await changeTitleLogic.UpdateLeafName(leaf, newName);
                var result = await leafObjectLogic.ToModel(changedLeaf);

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("UpdateLeafName throw error: ", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        [HttpPut("update-leaf-titles")]
        public async Task<IActionResult> UpdateLeafTitles(List<ChangeTitleModel> request)
        {
            try
            {
                var leaves = new Dictionary<long, string>();
                foreach (var item in request)
                {

                    if (string.IsNullOrEmpty(item.NewName.Trim()) || item.NewName.Length > 256)
                    {
                        ModelState.AddModelError("newName", EctdLocalizer["ChangeTitle.Invalid"].Value);
                        return BadRequest(ModelState);
                    }

                    if (item.Id <= 0)
                    {
                        ModelState.AddModelError("leafId", EctdLocalizer["ChangeTitle.Invalid"].Value);
                        return BadRequest(ModelState);
                    }

                    if (!leaves.ContainsKey(item.Id))
                    {
                        leaves.Add(item.Id, item.NewName);
                    }
                }

                var changeTitleLogic = _changeTitleLogic();
                var leafObjectLogic = _leafObjectLogic();
                var application = await _applicationFunc().GetApplication(request.FirstOrDefault().ApplicationId);
                var getLeafs = application.GetLeaves(leaves);
                var changedLeaves = await changeTitleLogic.UpdateLeafNames(getLeafs, request);

                return Ok(changedLeaves);
            }
            catch (Exception ex)
            {
                Log.Error("UpdateLeafTitles throw error: ", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }
    }
}

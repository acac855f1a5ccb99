/*
 * Serves formatted-attribute operations over HTTP: listing all entries, fetching one by name,
 * saving a formula, removing an entry and checking a name. Each action gets its FormattedAttribute
 * from the stored factory and answers 400 with a localized message when that gives null. Otherwise
 * it passes one argument to the logic and wraps the result in Ok. Any exception from the logic is
 * logged under the action's name and becomes a bare 500. The actions that take a string array read
 * only its first element. Dispose clears the factory before the base dispose runs.
 */
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.Admin.Plugin.Controllers
{
    [Route("api/admin/[controller]")]
    public class FormattedAttributeController : AdminBaseController
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A factory resolving FormattedAttribute per action, and the null check in each action
        /// runs against what it returns.
        /// </summary>
        private Func<FormattedAttribute> _formattedAttributeFunc;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="httpContextAccessor"></param>
        public FormattedAttributeController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            // The lambda captures no state of its own; the plugin container is read each time an
            // action invokes it, not when the controller is built.
            _formattedAttributeFunc = () => PluginPackage.PluginContainer.Resolve<FormattedAttribute>();
        }

        /// <summary>
        /// Fetch all formatted
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("getFormattedAttribute")]
        public async Task<IActionResult> GetFormattedAttribute()
        {
            // The factory runs before the try, so an exception thrown while resolving escapes this
            // action's catch and is neither logged here nor turned into the 500 below.
            var logic = _formattedAttributeFunc();
            try
            {
                // When resolution yields null, the caller gets a 400 with a localized message
                // instead of a 500.
                if (logic == null)
                {
                    // The same localizer key and BadRequest path are repeated in every action, so
                    // a caller sees one message whichever endpoint found the logic missing.
                    var emptyFormattedMsg = AdminLocalizer["AdminPlugin.FormattedNotFound"].Value;
                    return BadRequest(emptyFormattedMsg);
                }
                // The logic's result is returned without any shaping; an empty or null result
                // still gives 200.
                var result = await logic.GetFormattedAttribute();
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(GetFormattedAttribute)} throws exception", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        /// <summary>
        /// Fetch formatted by name
        /// </summary>
        /// <param name="names"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("getFormattedByName")]
        public async Task<IActionResult> GetFormattedByName([FromBody]string[] names)
        {
            var logic = _formattedAttributeFunc();
            try
            {
                if (logic == null)
                {
                    var emptyFormattedMsg = AdminLocalizer["AdminPlugin.FormattedNotFound"].Value;
                    return BadRequest(emptyFormattedMsg);
                }
                // Only the first name is looked up. An empty array throws IndexOutOfRangeException
                // and a null body throws NullReferenceException; both land in the catch and give
                // 500, not 400.
                var result = await logic.GetFormattedByName(names[0]);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(GetFormattedByName)} throws exception", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }


        /// <summary>
        /// Save formula
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("saveFormula")]
        public async Task<IActionResult> SaveFormula(FormattedAttributeModel model)
        {
            var logic = _formattedAttributeFunc();
            try
            {
                if (logic == null)
                {
                    var emptyFormattedMsg = AdminLocalizer["AdminPlugin.FormattedNotFound"].Value;
                    return BadRequest(emptyFormattedMsg);
                }
                // The model is handed on with no null or content check in this action; any
                // rejection must come from the logic, and a thrown one becomes 500.
                var result = await logic.SaveFormula(model);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(SaveFormula)} throws exception", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }



        /// <summary>
        /// Remove name
        /// </summary>
        /// <param name="names"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("removeFormatted")]
        public async Task<IActionResult> RemoveFormattedAttribute([FromBody] string[] names)
        {

            // Same pattern as the other actions: resolve, check for null, then call with the first
            // array element.
            var logic = _formattedAttributeFunc();
            try
            {
                if (logic == null)
                {
                    var emptyFormattedMsg = AdminLocalizer["AdminPlugin.FormattedNotFound"].Value;
                    return BadRequest(emptyFormattedMsg);
                }
                // Only names[0] is removed, and any further names in the array are ignored.
                var result = await logic.RemoveFormattedAttribute(names[0]);
                // The returned value is the logic's own outcome, so a failed removal that does not
                // throw still comes back as 200.
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(RemoveFormattedAttribute)} throws exception", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }


        /// <summary>
        /// Check valid name
        /// </summary>
        /// <param name="names"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("checkValidName")]
        public async Task<IActionResult> CheckValidName([FromBody] string[] names)
        {
            var logic = _formattedAttributeFunc();
            try
            {
                if (logic == null)
                {
                    var emptyFormattedMsg = AdminLocalizer["AdminPlugin.FormattedNotFound"].Value;
                    return BadRequest(emptyFormattedMsg);
                }
                // The single name is wrapped in an array in the body; the result of the validity
                // check is returned as it stands.
                var result = await logic.CheckValidName(names[0]);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(CheckValidName)} throws exception", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }





        /// <summary>
        /// Dispose
        /// </summary>
        public override void Dispose()
        {
            // After this, any action invoked on the same instance throws NullReferenceException at
            // the factory call, which sits outside the try.
            _formattedAttributeFunc = null;
            base.Dispose();
        }
    }
}

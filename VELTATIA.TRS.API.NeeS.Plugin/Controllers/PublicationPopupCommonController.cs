/*
 * Exposes HTTP endpoints under api/nees/PublicationPopupCommon that return variables, variables
 * for a value format, a converted custom size, and DMS entries with their volumes, document types
 * and attributes. Each action gets a PublicationPopupCommonLogic from the plugin's Unity container
 * through a factory built in the constructor, calls one logic member and returns the awaited
 * result with status 200. The DMS lookups take a growing set of keys: a DMS name for volumes, then
 * the name and volume for document types, then the name, volume and document type for attributes.
 * Exceptions raised inside the try are logged and answered with status 500.
 */
#region
using System;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.API.NeeS.Plugin.Business;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Unity;
using Unity.Resolution;
#endregion

namespace VELTATIA.TRS.API.NeeS.Plugin.Controllers
{
	[Route("api/nees/[controller]")]
	public class PublicationPopupCommonController : NeeSBaseController
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Resolution is deferred to each action; Invoke runs outside the try, so a resolution
		/// failure is not logged by these handlers.
		/// </summary>
		Func<PublicationPopupCommonLogic> _publicationPopupCommonFunc;

		public PublicationPopupCommonController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
		{
			_publicationPopupCommonFunc = new Func<PublicationPopupCommonLogic>(() => PluginPackage.PluginContainer.Resolve<PublicationPopupCommonLogic>(Array.Empty<ResolverOverride>()));
		}

		#region Common
		#region MovementalRules

		[HttpGet]
		[Route("GetVariables/{isHybrid}/{variableType}")]
		public async Task<IActionResult> GetVariables(bool isHybrid, VariableType variableType)
		{
			var funcData = _publicationPopupCommonFunc.Invoke().GetVariables;
			try
			{
				// isHybrid and variableType bind from the route segments; the enum segment may be
				// given either as a member name or as its number.
				var result = await funcData(isHybrid, variableType);
				return Ok(result);
			}
			catch (Exception e)
			{
				Log.Error("GetVariables throws exception", e);
				return StatusCode(500);
			}
		}

		[HttpPost]
		[Route("GetAllVarsFromValueFormat")]
		public async Task<IActionResult> GetAllVarsFromValueFormat([FromBody] string[] valueFormat)
		{
			var funcData = _publicationPopupCommonFunc.Invoke().GetAllVarsFromValueFormat;
			try
			{
				// The body is a JSON string array and only its first element is used, and any
				// extra elements are ignored. An empty array throws inside the try and yields 500.
				var result = await funcData(valueFormat[0]);
				return Ok(result);
			}
			catch (Exception e)
			{
				Log.Error("GetAllVarsFromValueFormat throws exception", e);
				return StatusCode(500);
			}
		}

		[HttpGet]
		[Route("ConverDataCustomSize/{width}/{height}/{isInches}")]
		public async Task<IActionResult> ConverDataCustomSize(string width, string height, bool isInches)
		{
			var funcData = _publicationPopupCommonFunc.Invoke().ConverCustomSize;
			try
			{
				// width and height reach the logic as raw route strings, so any parsing of them
				// and any use of isInches happens inside ConverCustomSize.
				var result = await funcData(width, height, isInches);
				return Ok(result);
			}
			catch (Exception e)
			{
				Log.Error("ConverDataCustomSize throws exception", e);
				return StatusCode(500);
			}
		}
		#endregion
		#endregion

		#region DocSource
		#region DMS TAB

		[HttpGet]
		[Route("GetDMSList")]
		public async Task<IActionResult> GetDMSList()
        {
			var funcData = _publicationPopupCommonFunc.Invoke().GetDMSList;
			try
            {
				var result = await funcData();
				return Ok(result);
			}
			catch (Exception e)
			{
				Log.Error("GetDMSList throws exception", e);
				return StatusCode(500);
			}
		}

		[HttpGet]
		[Route("GetVolumeList/{dsmName}")]
		public async Task<IActionResult> GetVolumeList(string dsmName)
		{
			var logic = _publicationPopupCommonFunc.Invoke();
			try
			{
				// Here the logic method is awaited directly rather than through a delegate, with
				// dsmName taken from the route segment.
				var result = await logic.GetVolumeByDMSList(dsmName);
				return Ok(result);
			}
			catch (Exception e)
			{
				Log.Error("GetVolumeList throws exception", e);
				return StatusCode(500);
			}
		}

        [HttpPost]
        [Route("GetDocTypeList")]
        public async Task<IActionResult> GetDocTypeList([FromBody] string[] paramDocType)
        {
			var logic = _publicationPopupCommonFunc.Invoke();
            try
            {
				// The body must hold at least two strings in order, e.g. ["D","V"] gives dsmName D
				// and volume V. A shorter array throws inside the try and yields 500.
				string dsmName = paramDocType[0];
				string volume = paramDocType[1];
                var result = await logic.GetDocTypeList(dsmName, volume);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("GetDocTypeList throws exception", e);
                return StatusCode(500);
            }
        }

        [HttpPost]
        [Route("GetAttributeList")]
        public async Task<IActionResult> GetAttributeList([FromBody] string[] paramAttribute)
        {
            var logic = _publicationPopupCommonFunc.Invoke();
            try
            {
                // Three strings are read in order, e.g. ["D","V","T"] gives dsmName D, volume V
                // and docType T. Fewer elements throw inside the try and yield 500, while extra
                // elements are ignored.
                string dsmName = paramAttribute[0];
                string volume = paramAttribute[1];
                string docType = paramAttribute[2];
                var result = await logic.GetAttributeList(dsmName, volume, docType);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("GetAttributeList throws exception", e);
                return StatusCode(500);
            }
        }

        #endregion
        #endregion
    }
}

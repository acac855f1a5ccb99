/*
 * Serves publication property data over HTTP under api/nees/PublicationProperties. Most endpoints
 * are GETs that either take a publication ID or return a lookup list with no input. Every action
 * follows one pattern: it gets a PublicationPropertiesLogic from the plugin's Unity container
 * through a shared factory delegate, awaits one method on it, and wraps the result in a 200
 * response. Any exception thrown inside the try block is logged through one class-wide log4net
 * logger and becomes a bare 500, so callers get no exception details from these handlers. Only the
 * save endpoint adds an authorization step, checking the EditMetadata privilege for the target
 * publication before anything is written.
 */
using log4net;
using VELTATIA.TRS.API.NeeS.Plugin.Business;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using VELTATIA.TRS.API.NeeS.Plugin.Business.Commands;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.Reflection;
using Unity;

namespace VELTATIA.TRS.API.NeeS.Plugin.Controllers
{
    /// <summary>
    /// The [controller] token resolves to the class name without the Controller suffix, so every
    /// route below starts with api/nees/PublicationProperties. The per-action Route values, not the
    /// method names, form the URLs that clients call.
    /// </summary>
    [Route("api/nees/[controller]")]
    public class PublicationPropertiesController : NeeSBaseController
    {
        /// <summary>
        /// This is a factory rather than a stored instance. Each action invokes it to fetch the
        /// logic object from the plugin container at request time, so the container is not touched
        /// while the controller is being constructed.
        /// </summary>
        private Func<PublicationPropertiesLogic> _publicationFunc;
        /// <summary>
        /// In this static initializer, GetCurrentMethod is the type's static constructor, and its
        /// DeclaringType is this controller. The logger is therefore named after this class and
        /// shared by all instances and requests.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Only the HTTP context accessor comes in by constructor injection, and it is passed
        /// straight to the base class. The business logic is pulled from the plugin container
        /// instead.
        /// </summary>
        public PublicationPropertiesController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _publicationFunc = () =>
            {
                // PluginPackage.PluginContainer is read each time the delegate runs, not when the
                // lambda is created, so it must be populated before the first request reaches any
                // action here. Whether each call yields a new PublicationPropertiesLogic depends
                // on how that type is registered in the container.
                return PluginPackage.PluginContainer.Resolve<PublicationPropertiesLogic>();
            };
        }

        [HttpGet]
        [Route("GetVolume/{publicationID}")]
        public async Task<IActionResult> GetVolume(long publicationID)
        {
            // Resolution sits outside the try block, so a failure to resolve the logic object
            // escapes this handler instead of becoming the logged 500. Every action below uses the
            // same layout.
            var publicationProperties = _publicationFunc();

            try
            {
                // publicationID comes from the route segment; for example, GET
                // api/nees/PublicationProperties/GetVolume/42 passes 42. No range or existence
                // check happens here, so the value reaches GetVolumeData exactly as bound.
                var volume = await publicationProperties.GetVolumeData(publicationID);
                return Ok(volume);
            }
            catch (Exception ex)
            {
                // Only the exception is recorded. The publication ID is not in the message, so the
                // log entry alone does not show which request failed.
                Log.Error($"GetVolume throws exception", ex);
                // This is a status-only 500 with no body, so the client cannot tell one
                // server-side failure from another.
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetOutputData/{publicationID}")]
        public async Task<IActionResult> GetOutputData(long publicationID)
        {
            var publicationProperties = _publicationFunc();

            try
            {
                // The object returned by GetOutputData becomes the 200 body unchanged; nothing is
                // filtered or reshaped in the controller.
                var output = await publicationProperties.GetOutputData(publicationID);
                return Ok(output);
            }
            catch (Exception ex)
            {
                Log.Error($"GetOutputData throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The URL segment is GetPageSizes while the method is GetPageSizeList. Renaming the method
        /// leaves the URL as it is, but editing the Route value changes the address existing
        /// callers use.
        /// </summary>
        [HttpGet]
        [Route("GetPageSizes")]
        public async Task<IActionResult> GetPageSizeList()
        {
            var publicationProperties = _publicationFunc();
            try
            {
                // This call takes no input, so the response is the same kind of list for every
                // caller and is tied to no publication.
                var pageSizeList = await publicationProperties.GetPageSizeList();
                return Ok(pageSizeList);
            }
            catch (Exception ex)
            {
                Log.Error("GetPageSizeList throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetBookmarkOptionList")]
        public async Task<IActionResult> GetBookmarkOptionList()
        {
            var publicationProperties = _publicationFunc();
            try
            {
                // This is a parameterless lookup; its result is passed straight into the 200 body.
                var bookmarkOptionList = await publicationProperties.GetBookmarkOptionList();
                return Ok(bookmarkOptionList);
            }
            catch (Exception ex)
            {
                Log.Error("GetBookmarkOptionList throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Clients reach this action at GetPublicationStatus, not at the method name.
        /// </summary>
        [HttpGet]
        [Route("GetPublicationStatus")]
        public async Task<IActionResult> GetPublicationStatusList()
        {
            var publicationProperties = _publicationFunc();
            try
            {
                // The local named regionList holds whatever GetPublicationStatusList returns and
                // is returned unchanged.
                var regionList = await publicationProperties.GetPublicationStatusList();
                return Ok(regionList);
            }
            catch (Exception ex)
            {
                Log.Error("GetPublicationStatusList throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Clients reach this action at GetRegions, while the logic call is GetRegionList.
        /// </summary>
        [HttpGet]
        [Route("GetRegions")]
        public async Task<IActionResult> GetRegionsList()
        {
            var publicationProperties = _publicationFunc();
            try
            {
                var regionList = await publicationProperties.GetRegionList();
                return Ok(regionList);
            }
            catch (Exception ex)
            {
                Log.Error("GetRegionsList throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// regionName is a required string route segment. A request to GetDTDVersions with nothing
        /// after the slash does not match this route.
        /// </summary>
        [HttpGet]
        [Route("GetDTDVersions/{regionName}")]
        public async Task<IActionResult> GetDTDVersionList(string regionName)
        {
            var publicationProperties = _publicationFunc();
            try
            {
                // The decoded route value is forwarded as-is to GetDTDVersionList, with no
                // trimming or case normalization in the controller.
                var dtdVersionList = await publicationProperties.GetDTDVersionList(regionName);
                return Ok(dtdVersionList);
            }
            catch (Exception ex)
            {
                Log.Error("GetDTDVersionList throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Clients reach this action at GetICHVersions; it takes no input.
        /// </summary>
        [HttpGet]
        [Route("GetICHVersions")]
        public async Task<IActionResult> GetICHVersionList()
        {
            var publicationProperties = _publicationFunc();
            try
            {
                var ichVersionList = await publicationProperties.GetICHVersionList();
                return Ok(ichVersionList);
            }
            catch (Exception ex)
            {
                Log.Error("GetICHVersionList throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetTabTemplates")]
        public async Task<IActionResult> GetTabTemplates()
        {
            var publicationProperties = _publicationFunc();
            try
            {
                // The local named pageSizeList carries the tab templates returned by
                // GetTabTemplates, and they are sent back unchanged.
                var pageSizeList = await publicationProperties.GetTabTemplates();
                return Ok(pageSizeList);
            }
            catch (Exception ex)
            {
                Log.Error("GetTabTemplates throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The URL segment is GetPublicationTab, but the logic call is GetTabData for the given
        /// publication.
        /// </summary>
        [HttpGet]
        [Route("GetPublicationTab/{publicationID}")]
        public async Task<IActionResult> GetPublicationTab(long publicationID)
        {
            var publicationProperties = _publicationFunc();

            try
            {
                var tab = await publicationProperties.GetTabData(publicationID);
                return Ok(tab);
            }
            catch (Exception ex)
            {
                Log.Error($"GetPublicationTab throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// This is the one endpoint here that writes data. The JSON body is bound into
        /// PublicationPropertiesModel, and a privilege check must pass before the save is
        /// attempted.
        /// </summary>
        [HttpPost]
        [Route("SavePublicationProperties")]
        public async Task<IActionResult> SavePublicationProperties([FromBody] PublicationPropertiesModel propertiesData)
        {
            var publicationProperties = _publicationFunc();
            // The checker is resolved by its registration name as ICommand and then cast to the
            // concrete class so its PublicationId and Privileges can be set. Because this runs
            // before the try block, a failed resolve or cast is not turned into the logged 500.
            CheckPublicationAccessPrivilegeCommandService commandService =
                (CheckPublicationAccessPrivilegeCommandService)PluginPackage.PluginContainer.Resolve<ICommand>("CheckPublicationAccessPrivilegeCommandService");
            // The publication to authorize is read from the same request body that is passed to
            // the save, so the check and the save see the same PublicationID value.
            commandService.PublicationId = propertiesData.PublicationID;
            // EditMetadata is the only privilege this endpoint asks the checker to verify.
            commandService.Privileges = new AccessPrivileges[] { AccessPrivileges.EditMetadata };
            try
            {
                // The check runs before SavePublicationProperties, so a caller who lacks the
                // privilege gets a 401 and the save is never called. An exception thrown by the
                // check itself falls into the catch and yields a 500.
                if (!await commandService.HasPrivilege())
                {
                    // Unauthorized() produces a 401 even when the caller is authenticated but
                    // simply lacks EditMetadata for this publication.
                    return Unauthorized();
                }

                // Whatever SavePublicationProperties returns is echoed in the 200 body.
                var result = await publicationProperties.SavePublicationProperties(propertiesData);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"SavePublicationProperties throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetTable/{publicationID}")]
        public async Task<IActionResult> GetTable(long publicationID)
        {
            var publicationProperties = _publicationFunc();

            try
            {
                // This returns table settings for one publication, using the same pass-through
                // pattern as GetVolume.
                var table = await publicationProperties.GetTableData(publicationID);
                return Ok(table);
            }
            catch (Exception ex)
            {
                Log.Error($"GetTable throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetCrossReference/{publicationID}")]
        public async Task<IActionResult> GetCrossReference(long publicationID)
        {
            var publicationProperties = _publicationFunc();

            try
            {
                // The cross-reference data for the publication is returned as produced by
                // GetCrossReferenceData.
                var crossReference = await publicationProperties.GetCrossReferenceData(publicationID);
                return Ok(crossReference);
            }
            catch (Exception ex)
            {
                Log.Error($"GetCrossReference throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetPDF/{publicationID}")]
        public async Task<IActionResult> GetPDF(long publicationID)
        {
            var publicationProperties = _publicationFunc();

            try
            {
                // Ok wraps the value in an ObjectResult, so it goes through the configured output
                // formatters rather than being sent as a file download.
                var pdf = await publicationProperties.GetPDFData(publicationID);
                return Ok(pdf);
            }
            catch (Exception ex)
            {
                Log.Error($"GetPDF throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Clients reach this action at GetShowList, while the logic call is GetShowDropdownData.
        /// </summary>
        [HttpGet]
        [Route("GetShowList")]
        public async Task<IActionResult> GetShowList()
        {
            var publicationProperties = _publicationFunc();
            try
            {
                var pageSizeList = await publicationProperties.GetShowDropdownData();
                return Ok(pageSizeList);
            }
            catch (Exception ex)
            {
                Log.Error("GetShowList throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetPageLayoutList")]
        public async Task<IActionResult> GetPageLayoutList()
        {
            var publicationProperties = _publicationFunc();

            try
            {
                // This parameterless lookup returns the page layout options unchanged.
                var output = await publicationProperties.GetPageLayoutList();
                return Ok(output);
            }
            catch (Exception ex)
            {
                Log.Error($"GetPageLayoutList throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The method is spelled GetMangificationList, but clients call the route
        /// GetMagnificationList. The log message below uses the method's spelling.
        /// </summary>
        [HttpGet]
        [Route("GetMagnificationList")]
        public async Task<IActionResult> GetMangificationList()
        {
            var publicationProperties = _publicationFunc();

            try
            {
                // The magnification options come from the logic layer with no input and no
                // filtering here.
                var output = await publicationProperties.GetMagnificationList();
                return Ok(output);
            }
            catch (Exception ex)
            {
                Log.Error($"GetMangificationList throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetTextColorList")]
        public async Task<IActionResult> GetTextColorList()
        {
            var publicationProperties = _publicationFunc();

            try
            {
                // The text color options are returned exactly as GetTextColorList produces them.
                var output = await publicationProperties.GetTextColorList();
                return Ok(output);
            }
            catch (Exception ex)
            {
                Log.Error($"GetTextColorList throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetOutputVersionList")]
        public async Task<IActionResult> GetOutputVersionList()
        {
            var publicationProperties = _publicationFunc();

            try
            {
                // This parameterless lookup returns the output version options.
                var output = await publicationProperties.GetOutputVersionList();
                return Ok(output);
            }
            catch (Exception ex)
            {
                Log.Error($"GetOutputVersionList throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetBookmark/{publicationID}")]
        public async Task<IActionResult> GetBookmark(long publicationID)
        {
            var publicationProperties = _publicationFunc();

            try
            {
                // The local named bookmarkModel holds the bookmark settings for the given
                // publication and is returned unchanged.
                var bookmarkModel = await publicationProperties.GetBookmarkData(publicationID);
                return Ok(bookmarkModel);
            }
            catch (Exception ex)
            {
                Log.Error($"GetBookmark throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetVLMDataList")]
        public async Task<IActionResult> GetVLMDataList()
        {
            var publicationProperties = _publicationFunc();

            try
            {
                // The list from GetVLMDataList is sent back as the 200 body.
                var output = await publicationProperties.GetVLMDataList();
                return Ok(output);
            }
            catch (Exception ex)
            {
                Log.Error($"GetVLMDataList throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetNodeCover/{publicationID}")]
        public async Task<IActionResult> GetNodeCover(long publicationID)
        {
            var publicationProperties = _publicationFunc();

            try
            {
                // The local named bookmarkModel here holds the result of GetNodeCoverData, not
                // bookmark data, and is passed through unchanged.
                var bookmarkModel = await publicationProperties.GetNodeCoverData(publicationID);
                return Ok(bookmarkModel);
            }
            catch (Exception ex)
            {
                Log.Error($"GetNodeCover throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetCustomVariables/{publicationID}")]
        public async Task<IActionResult> GetCustomVariables(long publicationID)
        {
            var publicationProperties = _publicationFunc();

            try
            {
                // The custom variables for the publication are returned exactly as
                // GetCustomVariablesData yields them.
                var CustomVariables = await publicationProperties.GetCustomVariablesData(publicationID);
                return Ok(CustomVariables);
            }
            catch (Exception ex)
            {
                Log.Error($"GetCustomVariables throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetAutomationData/{publicationID}")]
        public async Task<IActionResult> GetAutomationData(long publicationId)
        {
            var publicationProperties = _publicationFunc();

            try
            {
                var automationModel = await publicationProperties.GetAutomationData(publicationId);
                return Ok(automationModel);
            }
            catch (Exception ex)
            {
                Log.Error($"GetAutomationData throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetPublicationPropertiesPrivilege/{publicationID}")]
        public async Task<IActionResult> GetPublicationPropertiesPrivilege(long publicationID)
        {
            var publicationProperties = _publicationFunc();

            try
            {
                // Privileges are read here through PublicationPropertiesLogic.GetPrivileges, which
                // is a separate path from the command-service check used by
                // SavePublicationProperties. The value it returns is sent to the client as-is.
                var hasPrivileges = await publicationProperties.GetPrivileges(publicationID);
                return Ok(hasPrivileges);
            }
            catch (Exception ex)
            {
                Log.Error("GetPublicationPropertiesPrivilege throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetPrinterOptionDetail/{publicationID}")]
        public async Task<IActionResult> GetPrinterOptionDetail(long publicationID)
        {
            var publicationProperties = _publicationFunc();
            try
            {
                // The printer option detail is fetched for one publication and returned unchanged.
                var printerOption = await publicationProperties.GetPrinterOptionDetail(publicationID);
                return Ok(printerOption);
            }
            catch (Exception ex)
            {
                Log.Error("GetPrinterOptionDetail throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetXRXVersionList")]
        public async Task<IActionResult> GetXRXVersionList()
        {
            var publicationProperties = _publicationFunc();
            try
            {
                // This parameterless lookup returns the list from GetXRXVersionList.
                var xrxVersionList = await publicationProperties.GetXRXVersionList();
                return Ok(xrxVersionList);
            }
            catch (Exception ex)
            {
                Log.Error("GetXRXVersionList throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetJDFSchemaList")]
        public async Task<IActionResult> GetJDFSchemaList()
        {
            var publicationProperties = _publicationFunc();
            try
            {
                // This parameterless lookup returns the list from GetJDFSchemaList.
                var jdfSchemaList = await publicationProperties.GetJDFSchemaList();
                return Ok(jdfSchemaList);
            }
            catch (Exception ex)
            {
                Log.Error("GetJDFSchemaList throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetXPIFDTDList")]
        public async Task<IActionResult> GetXPIFDTDList()
        {
            var publicationProperties = _publicationFunc();
            try
            {
                // This parameterless lookup returns the list from GetXPIFDTDList.
                var XPIFDTD = await publicationProperties.GetXPIFDTDList();
                return Ok(XPIFDTD);
            }
            catch (Exception ex)
            {
                Log.Error("GetXPIFDTDList throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetHoleTypeList")]
        public async Task<IActionResult> GetHoleTypeList()
        {
            var publicationProperties = _publicationFunc();
            try
            {
                // This parameterless lookup returns the hole type options.
                var HoleTypeList = await publicationProperties.GetHoleTypeList();
                return Ok(HoleTypeList);
            }
            catch (Exception ex)
            {
                Log.Error("GetHoleTypeList throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetWidthList")]
        public async Task<IActionResult> GetWidthList()
        {
            var publicationProperties = _publicationFunc();
            try
            {
                // This parameterless lookup returns the width options.
                var WidthList = await publicationProperties.GetWidthList();
                return Ok(WidthList);
            }
            catch (Exception ex)
            {
                Log.Error("GetWidthList throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetCutDataList")]
        public async Task<IActionResult> GetCutDataList()
        {
            var publicationProperties = _publicationFunc();
            try
            {
                // This parameterless lookup returns the cut data options.
                var CutDataList = await publicationProperties.GetCutDataList();
                return Ok(CutDataList);
            }
            catch (Exception ex)
            {
                Log.Error("GetCutDataList throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetColorList")]
        public async Task<IActionResult> GetColorList()
        {
            var publicationProperties = _publicationFunc();
            try
            {
                // This parameterless lookup returns the color options.
                var ColorList = await publicationProperties.GetColorList();
                return Ok(ColorList);
            }
            catch (Exception ex)
            {
                Log.Error("GetColorList throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// This endpoint is a POST only because it takes a list of PrinterOptionDropDownType values
        /// in the body. The whole list is forwarded in one call, so one request can ask for several
        /// dropdowns at once.
        /// </summary>
        [HttpPost]
        [Route("GetDataDropDownPrinterOption")]
        public async Task<IActionResult> GetDataDropDownPrinterOption([FromBody] List<PrinterOptionDropDownType> listDropdown)
        {
            var publicationProperties = _publicationFunc();
            try
            {
                // listDropdown is passed on without a null or empty check. If the body is missing,
                // binding can leave it null, and that null reaches GetDataDropDownPrinterOption.
                // The local named HoleTypeList holds the combined dropdown result.
                var HoleTypeList = await publicationProperties.GetDataDropDownPrinterOption(listDropdown);
                return Ok(HoleTypeList);
            }
            catch (Exception ex)
            {
                Log.Error("GetDataDropDownPrinterOption throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetFonts")]
        public async Task<IActionResult> GetFonts()
        {
            var publicationProperties = _publicationFunc();
            try
            {
                // This parameterless lookup returns the font list from GetFonts, and failures
                // follow the same log-and-500 path as every other action.
                var fonts = await publicationProperties.GetFonts();
                return Ok(fonts);
            }
            catch (Exception ex)
            {
                Log.Error("GetFonts throws exception", ex);
                return StatusCode(500);
            }
        }
    }
}

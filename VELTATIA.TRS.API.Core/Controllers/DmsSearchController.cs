/*
 * Serves the cascading DMS search endpoints: clients list driver names, then the volumes of a
 * driver, the document types of a driver and volume, and attribute data types and operators,
 * before searching by attribute or by object ids. Each action gets the DmsSearch logic from a
 * factory, awaits one call inside a using block and returns the outcome with status 200. Any
 * exception is logged and turned into the base controller's InternalServer result. For
 * attribute-type and attribute-search failures, the message keys in the ApiResult are localized,
 * and a pair of keys is merged into one readable message.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Reflection;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using System.Threading;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Resources;
using log4net;
using Microsoft.Extensions.Localization;

namespace VELTATIA.TRS.API.Core.Controllers
{
    [Route("api/dms/[controller]")]
    public class DmsSearchController : BaseController
    {
        /// <summary>
        /// Logger named after the declaring type, so every entry written by these actions is tagged
        /// with this controller.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// Each factory returns the very instance passed to the constructor, not a new one;
        /// GetDmsManager and GetDocumentumQuery are not called by any action here.
        /// </summary>
        protected Func<DmsSearch> GetDmsSearchLogic;
        protected Func<IDmsManager> GetDmsManager { get; }
        protected Func<DocumentumQuery> GetDocumentumQuery;

        public DmsSearchController(IHttpContextAccessor httpContextAccessor, DmsSearch dmsSearch,
            IDmsManager dmsManager, DocumentumQuery documentumQuery, IStringLocalizer<CommonResource> localizer) :
            base(httpContextAccessor)
        {
            GetDmsSearchLogic = () => dmsSearch;
            GetDmsManager = () => dmsManager;
            GetDocumentumQuery = () => documentumQuery;
        }


        /// <summary>
        /// Search and get driver name list
        /// </summary>
        [HttpGet("driver-names")]
        public async Task<IActionResult> GetDriverNameList()
        {
            try
            {
                List<string> driverNameList = new List<string>();
                // The using block disposes the search logic as soon as the awaited call returns,
                // before the 200 result is built; an exception thrown inside it is still caught
                // below.
                using (var dmsSearchLogic = GetDmsSearchLogic())
                {
                    driverNameList = await dmsSearchLogic.GetDriverNameList();
                }

                return Ok(driverNameList);
            }
            catch (Exception ex)
            {
                Log.Error("GetDriverNameList throw error: ", ex);
                // The error is logged with its exception before the InternalServer result is
                // returned, so a failed call never yields a 200 with a partial list.
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Search and get volume name list
        /// </summary>
        [HttpGet("volume-names")]
        public async Task<IActionResult> GetVolumeNameList([FromQuery] string driverName)
        {
            try
            {
                // Typed as object, so whatever shape GetVolumeNameList produces is serialized
                // unchanged.
                object volumeNameList = null;
                using (var dmsSearchLogic = GetDmsSearchLogic())
                {
                    volumeNameList = await dmsSearchLogic.GetVolumeNameList(driverName);
                }

                return Ok(volumeNameList);
            }
            catch (Exception ex)
            {
                Log.Error("GetVolumeNameList throw error: ", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Search and get document type
        /// </summary>
        [HttpGet("document-types")]
        public async Task<IActionResult> GetDocumentTypes([FromQuery] string driverName,
            [FromQuery] string volumeName)
        {
            try
            {
                List<String> documentTypes = null;
                using (var dmsSearchLogic = GetDmsSearchLogic())
                {
                    documentTypes = await dmsSearchLogic.GetDocumentTypes(driverName, volumeName);
                }

                return Ok(documentTypes);
            }
            catch (Exception ex)
            {
                Log.Error("GetDocumentTypes throw error: ", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Search and get attribute data type
        /// </summary>
        [HttpPost("attribute-data-types")]
        public async Task<IActionResult> GetAttributeDataType([FromBody] GetAttributeModel model)
        {
            try
            {
                ApiResult result = null;
                using (var dmsSearchLogic = GetDmsSearchLogic())
                {
                    result = await dmsSearchLogic.GetAttributeDataType(model.DriverName,
                        model.VolumeName,
                        model.DocumentType);
                    // A failed result here carries two message keys: the first localizes to a
                    // format string and the second to the value placed at its {0}. The pair is
                    // replaced by one combined message, so keys localizing to "Attribute {0} is
                    // invalid" and "Date" become the single message "Attribute Date is invalid".
                    if (!result.Success)
                    {
                        string errorMasterAttribute =
                            CommonLocalizer.GetString(result.Messages[0].Message);
                        string errorAttribute =
                            CommonLocalizer.GetString(result.Messages[1].Message);
                        result.Messages.Clear();
                        result.Messages.Add(new ErrorMessage
                        {
                            Message = string.Format(errorMasterAttribute, errorAttribute)
                        });
                    }
                }

                // Failures are still sent with status 200, so the client must read Success in the
                // body.
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetAttributeDataType throw error: ", ex);
                return InternalServer(ex);
            }
        }


        /// <summary>
        /// Search and get operator list
        /// </summary>
        [HttpPost("operators")]
        public async Task<IActionResult> GetOperators([FromBody] GetOperatorModel model)
        {
            try
            {
                List<string> operators = null;
                using (var dmsSearchLogic = GetDmsSearchLogic())
                {
                    operators = await dmsSearchLogic.GetOperators(model);
                }

                return Ok(operators);
            }
            catch (Exception ex)
            {
                Log.Error("GetOperators throw error: ", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Search by attribute
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Search([FromBody] DmsSearchModel model, CancellationToken cancellationToken)
        {
            try
            {
                // The bound token is replaced with the request's abort token, so the search is
                // cancelled when the client disconnects.
                cancellationToken = HttpContext.RequestAborted;
                using (var dmsSearch = GetDmsSearchLogic())
                {
                    ApiResult result = await dmsSearch.SetupSearch(model, cancellationToken);
                    if (!result.Success)
                    {
                        // Any message count other than one is treated as the two-key format pair
                        // described for GetAttributeDataType; a count of one is a single key that
                        // is localized in place.
                        if (result.Messages.Count != 1)
                        {
                            string errorMasterAttribute =
                                CommonLocalizer.GetString(result.Messages[0].Message);
                            string errorAttribute =
                                CommonLocalizer.GetString(result.Messages[1].Message);
                            result.Messages.Clear();
                            result.Messages.Add(new ErrorMessage
                            {
                                Message = string.Format(errorMasterAttribute, errorAttribute)
                            });
                        }
                        else //error is dynamic error or error is common error
                        {
                            // Only the message text is swapped for its localized form; the message
                            // object itself stays in the list.
                            result.Messages[0].Message = CommonLocalizer.GetString(result.Messages[0].Message);
                        }
                    }

                    return Ok(result);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Search throw error: ", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Search by Object ids
        /// </summary>
        [HttpPost("searchObjectId")]
        public async Task<IActionResult> SearchObjectId([FromBody] DmsSearchObjectIdModel model, CancellationToken cancellationToken)
        {
            try
            {
                using (var dmsSearch = GetDmsSearchLogic())
                {
                    // The call's own result is not read; the response is the request model itself,
                    // in whatever state it holds after the call.
                    await dmsSearch.SearchByObjectIdsAsync(model, cancellationToken);
                }
                return Ok(model);
            }
            catch (Exception ex)
            {
                Log.Error("SearchObjectId throw error ", ex);
                return InternalServer(ex);
            }
        }
    }
}

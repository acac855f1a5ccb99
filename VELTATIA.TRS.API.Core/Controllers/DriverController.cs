using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Utilities;
using log4net;
using log4net.Core;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace VELTATIA.TRS.API.Core.Controllers
{
    [Route("api/dms/[controller]")]
    public class DriverController : DmsBaseController
    {
        private readonly IDmsManager _dmsManager;
        private readonly IServiceHelper _serviceHelper;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

        public DriverController(IHttpContextAccessor httpContextAccessor,
            Func<IDmsMetaRepository> dmsMetaRepositoryFunc, IDmsManager dmsManager, IServiceHelper serviceHelper) :
            base(httpContextAccessor, dmsMetaRepositoryFunc)
        {
            _dmsManager = dmsManager;
            _serviceHelper = serviceHelper;
        }

        /// <summary>
        /// Gets the list of all drivers.
        /// </summary>
        /// <returns>The list of all drivers.</returns>
        /// <response code="200">Request has been serviced and an array of drivers has been returned. Note that the array may be empty.</response>
        /// <response code="204">Request has been cancelled.</response>
        /// <response code="500">Server-side error.</response>
        /// <response code="401">User is not authenticated. See the `/me` endpoint to learn more.</response>
        [HttpGet]
        public async Task<IActionResult> GetDrivers(CancellationToken token, [FromQuery] bool isFilterSupportAttribute = false)
        {
            using (LogTimerFactory.DMSTimer(Log, nameof(GetDrivers)))
            {
                try
                {
                    // A request cancelled before the work starts returns 204 instead of an empty
                    // list, and no driver lookup is made.
                    if (token.IsCancellationRequested)
                    {
                        return NoContent();
                    }

                    // The synchronous manager call runs on the thread pool. The token only stops
                    // the task before it starts; once running, the lookup finishes even if the
                    // request is cancelled.
                    string[] result = await Task.Run(() => _dmsManager.GetDriverNameList(), token).ConfigureAwait(false);

                    if (isFilterSupportAttribute)
                    {
                        using (IDmsMetaRepository repo = _serviceHelper.GetDmsMetaRepository())
                        {
                            // The filter is lazy, so each driver's endpoint and attribute support
                            // are checked while Except enumerates it, which happens while the
                            // repository is still open. Moving the Except outside the using block
                            // would query a disposed repository.
                            var driversNotSupportAttribute = result.ToList().Where(driver =>
                                !repo.CanSupportAttribute(_serviceHelper.DmsManager.GetDriverServiceEndpoint(driver)));
                            // Except also removes duplicate driver names and keeps the first-seen
                            // order of the ones that remain.
                            result = result.Except<string>(driversNotSupportAttribute).ToArray();
                        }
                    }

                    // Cancellation is checked again after the lookup and the filter, so a request
                    // aborted during that work gets 204 rather than a result nobody will read.
                    if (token.IsCancellationRequested)
                    {
                        return NoContent();
                    }

                    return Ok(result);
                }
                catch (Exception e)
                {
                    return HandleError(e);
                }
            }
        }
        
        /// <summary>
        /// Gets the default driver.
        /// </summary>
        /// <returns>An array holding the name of the default driver.</returns>
        /// <response code="200">Request has been serviced and the default driver has been returned.</response>
        /// <response code="500">Server-side error.</response>
        /// <response code="401">User is not authenticated. See the `/me` endpoint to learn more.</response>
        [HttpGet("default")]

        public async Task<IActionResult> GetDefaultDrivers()
        {
            using (LogTimerFactory.DMSTimer(Log, nameof(GetDefaultDrivers)))
            {
                try
                {
                    // The default driver is wrapped in a one-element array so clients get the same
                    // shape as the full driver list.
                    string[] result = new[] {_dmsManager.Repository.DefaultDriver};
                    return await Task.FromResult(Ok(result));
                }
                catch (Exception e)
                {
                    return HandleError(e);
                }
            }
        }

        /// <summary>
        /// Gets the list of drivers' properties.
        /// </summary>
        /// <param name="driver">The drivers' name whose properties wanted to be returned.</param>
        /// <returns>The list of properties associated with the specified driver.</returns>
        /// <response code="200">Request has been serviced and the driver's properties have been returned.</response>
        /// <response code="400">The search driver could not be found.</response>
        /// <response code="500">Server error.</response>
        /// <response code="401">User is not authenticated. See the `/me` endpoint to learn more.</response>
        [HttpGet("property/{driver}")]
        public async Task<IActionResult> GetDriverProperties(string driver)
        {
            // The timer is labelled with the single-property endpoint's name, so timings for both
            // property endpoints are logged under that one label.
            using (LogTimerFactory.DMSTimer(Log, nameof(GetDriverProperty)))
            {
                try
                {
                    // Only properties declared on the interface itself are listed; members
                    // inherited from parent interfaces are not returned by GetProperties here.
                    PropertyInfo[] properties = typeof(IDmsRepositoryProperties).GetProperties();
                    var driverServiceEndpoint = _dmsManager.GetDriverServiceEndpoint(driver);
                    var result = new Dictionary<string, object>();
                    // An unknown driver gives a null or empty endpoint and a 400. A known endpoint
                    // with no entry in the properties dictionary throws instead and goes through
                    // HandleError.
                    if (!string.IsNullOrEmpty(driverServiceEndpoint))
                    {
                        var dmsProperties =
                            _dmsManager.Repository.RepositoryPropertieses[driverServiceEndpoint];
                        foreach (var property in properties)
                        {
                            // A getter that throws is left out of the result and logged at info
                            // level, so one unsupported property does not fail the whole listing.
                            try
                            {
                                var value = property.GetValue(dmsProperties);
                                result.Add(property.Name, value);
                            }
                            catch (Exception)
                            {
                                Log.Info("Driver: " + driver + " - Cannot get property: " + property.Name);
                            }
                        }

                        await Task.CompletedTask;
                        return Ok(result);
                    }
                    else
                    {
                        return BadRequest();
                    }
                }
                catch (Exception e)
                {
                    return HandleError(e);
                }
            }
        }

        /// <summary>
        /// Gets the driver's proprety about specific driver name
        /// </summary>
        /// <param name="driver">The drivers' names whose properties wanted to be returned.</param>
        /// <param name="name">The properties with the specified names and their values are returned.</param>
        /// <returns>The properties associated with the specified driver.</returns>
        /// <response code="200">Request has been serviced and the value of the driver property has been returned.</response>
        /// <response code="400">The search driver or property could not be found.</response>
        /// <response code="500">Server error.</response>
        /// <response code="401">User is not authenticated. See the `/me` endpoint to learn more.</response>
        [HttpGet("property/{driver}/{name}")]
        public async Task<IActionResult> GetDriverProperty(string driver, string name)
        {
            using (LogTimerFactory.DMSTimer(Log, nameof(GetDriverProperty)))
            {
                try
                {
                    PropertyInfo[] allProperties = typeof(IDmsRepositoryProperties).GetProperties();

                    // Property names are matched exactly and case-sensitively; a name that differs
                    // only in case gives 400.
                    PropertyInfo propertyTobeGet = allProperties.FirstOrDefault(x => x.Name == name);

                    var driverServiceEndpoint = _dmsManager.GetDriverServiceEndpoint(driver);

                    if (!string.IsNullOrEmpty(driverServiceEndpoint) && propertyTobeGet != null)
                    {
                        var dmsProperties = _dmsManager.Repository.RepositoryPropertieses[driverServiceEndpoint];
                        await Task.CompletedTask;
                        // A getter exception here is not caught per property as in the listing
                        // endpoint; it goes through HandleError for the whole request.
                        return Ok(propertyTobeGet.GetValue(dmsProperties));
                    }
                    else
                    {
                        return BadRequest();
                    }
                }
                catch (Exception e)
                {
                    return HandleError(e);
                }
            }
        }
    }
}

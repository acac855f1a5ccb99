/*
 * Reads and writes property values over HTTP by handing request bodies to a PropertyBusiness
 * captured at construction. Each action runs its business call on the thread pool with Task.Run
 * and awaits it. An exception from the business layer therefore surfaces at the await, where it is
 * caught, logged at Fatal level and returned through InternalServer. Reads are POST endpoints that
 * take the lookup models in the body. Writes are PUT endpoints that return the business layer's
 * bool.
 */
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Core.Controllers
{
    [Route("api/[controller]")]
    public class PropertyController : BaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        protected Func<PropertyBusiness> GetPropertyBusiness;
        public PropertyController(IHttpContextAccessor httpContextAccessor, PropertyBusiness propertyBusiness) : base(httpContextAccessor)
        {
            // The lambda returns the same injected instance on every call.
            GetPropertyBusiness = () => propertyBusiness;
        }
        [HttpPost]
        [Route("get-property")]
        public async Task<IActionResult> GetProperty([FromBody] PropertyModel property)
        {
            try
            {
                PropertyModel result = null;
                // The try wraps the await, so an exception thrown inside Task.Run reaches the
                // catch instead of being swallowed in the lambda.
                await Task.Run(() => {
                    result = GetPropertyBusiness().GetProperty(property);
                });
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Fatal("GetProperty throws exception", e);
                return InternalServer(e);
            }
        }

        [HttpPost]
        [Route("get-properties")]
        public async Task<IActionResult> GetProperties([FromBody] IList<PropertyModel> properties)
        {
            try
            {
                await Task.Run(() => {
                    // The parameter is reassigned to the list the business layer returns, so the
                    // reply is that list rather than necessarily the request objects.
                    properties = GetPropertyBusiness().GetProperties(properties);
                });
                return Ok(properties);
            }
            catch (Exception e)
            {
                Log.Fatal("GetProperties throws exception", e);
                return InternalServer(e);
            }
        }

        [HttpPut]
        [Route("set-property")]
        public async Task<IActionResult> SetProperty([FromBody] PropertyModel property)
        {
            try
            {
                bool result = false;
                // false is only a starting value; the reply carries whatever SetProperty returns
                // once the task completes.
                await Task.Run(() => {
                    result = GetPropertyBusiness().SetProperty(property);
                });
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Fatal("SetProperty throws exception", e);
                return InternalServer(e);
            }
        }

        [HttpPut]
        [Route("set-properties")]
        public async Task<IActionResult> SetProperties([FromBody] IList<PropertyModel> properties)
        {
            try
            {
                bool result = false;
                await Task.Run(() => {
                    // All properties go to the business layer in one call, and a single bool
                    // reports the outcome for the whole list.
                    result = GetPropertyBusiness().SetProperties(properties);
                });
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Fatal("SetProperties throws exception", e);
                return InternalServer(e);
            }
        }
    }
}

/*
 * ASP.NET Core middleware that runs the rest of the pipeline and turns any exception escaping it
 * into a 500 response with a JSON body. The body is a ResultMessage<object> wrapping whatever
 * ApiLogHelper.HandleMessageException produces for the exception. Exceptions already caught by a
 * controller, such as those turned into InternalServer results, never reach it.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using VELTATIA.TRS.API.Core.Resources;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.WCF.DB.Objects;
using System;
using System.Collections;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Core.Exceptions
{
    public class ErrorHandlingMiddleware
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly RequestDelegate next;

        private readonly IStringLocalizer<CommonResource> _localizerLazy;
        private readonly ArrayList _usedIdentifiers;

        public ErrorHandlingMiddleware(RequestDelegate next, IStringLocalizer<CommonResource> localizerFunc)
        {
            this.next = next;
            this._localizerLazy = localizerFunc;
            _usedIdentifiers = new ArrayList();
        }

        public async Task Invoke(HttpContext context)
        {
            try
            {
                // Only exceptions thrown downstream of this middleware are caught, so its position
                // in the pipeline decides what it covers.
                await next(context);
            }
            catch (Exception e)
            {
                await HandleReponseMessage(context, e);
            }
        }


        private async Task WriteReponseMessage(HttpContext context, Exception exception)
        {
            // Serialized with Newtonsoft.Json; a new ApiLogHelper is created for each failure.
            string json = JsonConvert.SerializeObject(new ResultMessage<object>(new ApiLogHelper().HandleMessageException(exception)));
            await context.Response.WriteAsync(json);
        }

        private async Task HandleReponseMessage(HttpContext context, Exception exception)
        {
            context.Response.StatusCode = StatusCodes.Status500InternalServerError;//don't change this response code. client side is depended on it
            // The status is set before the body is written, because headers are sent with the
            // first write.
            await WriteReponseMessage(context, exception);
        }
    }
}

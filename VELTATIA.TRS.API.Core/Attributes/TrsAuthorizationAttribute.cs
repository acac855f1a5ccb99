/*
 * Authorization attribute and filter that requires Bearer authentication and answers 401 with a
 * JSON result when the request's session is marked as expired. Requests whose path is in a short
 * list of exempt paths skip the session check.
 */
using log4net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System;
using System.Linq;
using System.Reflection;
using System.Security.Claims;

namespace VELTATIA.TRS.API.Core.Attributes
{
	public class TrsAuthorizationAttribute : AuthorizeAttribute, IAuthorizationFilter
	{
		/// <summary>
		/// Paths are compared exactly, case and all, with Request.Path.Value, so "/api/Token" or
		/// "/api/token/" is still checked.
		/// </summary>
		private readonly string[] IgnorePaths = {
			"/api/token",
			"/api/token/signout",
			"/api/profile/changePwd"
		};

		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		public TrsAuthorizationAttribute() : base()
		{
			this.AuthenticationSchemes = "Bearer";
		}

		public TrsAuthorizationAttribute(string policy) : base(policy)
		{
			this.AuthenticationSchemes = "Bearer";

		}

		public void OnAuthorization(AuthorizationFilterContext context)
		{
			this.AuthenticationSchemes = "Bearer";

			var requestPath = context.HttpContext.Request.Path.Value;
			// Returning without setting context.Result lets the request continue to the action.
			if (IgnorePaths.Contains(requestPath)) return;

			// Reads the SessionId entry from the request's Items; a missing entry gives null, and
			// the request passes.
			var sessionId = context.HttpContext.Items["SessionId"]?.ToString();
			if (!string.IsNullOrEmpty(sessionId) && sessionId == "Expired")
			{
				// Setting Result stops the pipeline here, so the action never runs.
				context.Result = new JsonResult(new ApiResult<string>("Unauthorized")) { StatusCode = 401 };
			}
		}
	}
}

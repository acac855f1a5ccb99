/*
 * Response-cache attribute that caches on the client only (private Cache-Control), reading its
 * settings from appsettings.json in the working directory; an explicit false for
 * Cache:Response:Cacheable switches caching off.
 */
using VELTATIA.TRS.Common.Core.Logic;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;

using System;
using System.IO;

namespace VELTATIA.TRS.API.Core.Attributes
{
	public class TrsResponseCacheAttribute : ResponseCacheAttribute
	{
		public TrsResponseCacheAttribute() : base()
		{
			this.Location = ResponseCacheLocation.Client;
            string value = Configuration["Cache:Response:Duration"];
            // A missing or empty value gives 5 seconds; a non-numeric value throws
            // FormatException.
            Duration = string.IsNullOrEmpty(value) ? 5 : Convert.ToInt32(value);

            // Only an explicit "false" disables caching, giving NoStore with zero duration; a
            // missing or empty key leaves caching on.
            if (!string.IsNullOrEmpty(Configuration["Cache:Response:Cacheable"]) && !Convert.ToBoolean(Configuration["Cache:Response:Cacheable"]))
			{
				NoStore = true;
				Duration = 0;
			}

		}

		public TrsResponseCacheAttribute(int maxAge) : base()
		{
			this.Location = ResponseCacheLocation.Client;
			Duration = maxAge;

			if (!string.IsNullOrEmpty(Configuration["Cache:Response:Cacheable"]) && !Convert.ToBoolean(Configuration["Cache:Response:Cacheable"]))
			{
				NoStore = true;
				Duration = 0;
			}

		}

		/// <summary>
		/// With expiresOnSpecifiedDateTime, the client cache ends at the date time set in
		/// Cache:Response:ExpiresOn when that is still ahead; otherwise maxAge applies.
		/// </summary>
		public TrsResponseCacheAttribute(int maxAge, bool expiresOnSpecifiedDateTime) : this(maxAge)
		{
			// Example: maxAge 3600 with ExpiresOn ten minutes ahead gives 600; with ExpiresOn two
			// hours ahead gives 3600. The cast truncates, so 599.7 seconds becomes 599.
			if (expiresOnSpecifiedDateTime && !NoStore && DateTime.TryParse(Configuration["Cache:Response:ExpiresOn"], out var expiresOn) && expiresOn > DateTime.Now)
			{
				Duration = (int)Math.Min(maxAge, (expiresOn - DateTime.Now).TotalSeconds);
			}
		}

		/// <summary>
		/// Built once per type; the file is required, so a missing appsettings.json throws when the
		/// type is first used.
		/// </summary>
		protected static IConfiguration Configuration { get; } = new ConfigurationBuilder().SetBasePath(Directory.GetCurrentDirectory()).AddJsonFile("appsettings.json", optional: false, reloadOnChange: true).Build();
	}
}

/*
 * One application row in search results: key, name, region, submission count, description and
 * creation date.
 */
using System;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
	public class SearchApplicationModel : Core.Models.ModelBase
	{
		public long ApplicationKey { get; set; }
		public string ApplicationName { get; set; }
		public string Region { get; set; }
		public int NumberOfSubmissions { get; set; }
		public string Description { get; set; }
		public DateTime CreationDate { get; set; }
	}
}

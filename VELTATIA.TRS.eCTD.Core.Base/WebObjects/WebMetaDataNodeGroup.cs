/*
 * Tree node for metadata: each group carries its key, parent key, submission key, template and
 * status, plus a list of child groups and a list of its own metadata entries.
 */
using System;
using System.Collections.Generic;
namespace VELTATIA.TRS.eCTD.Core.Base.WebObjects
{
	public class WebMetaDataNodeGroup
	{
		public Int64 nodeGroupKey { get; set; }
		public string submissionkey { get; set; }
		public string template { get; set; }			
		public List<WebMetaDataNodeGroup> nodegroups { get; set; }
		public List<WebMetaData> metadata { get; set; }
		public Int64 parentKey { get; set; }
		public int status { get; set; }
		/// <summary>
		/// Both lists start empty, so callers can add children and metadata without null checks.
		/// </summary>
		public WebMetaDataNodeGroup()
		{
			nodegroups = new List<WebMetaDataNodeGroup>();
			metadata = new List<WebMetaData>();
		}
	}
}

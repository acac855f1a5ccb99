/*
 * Plain data holder for one metadata name and value, with its previous value, version,
 * description, and the keys of its node group and parent group.
 */
using System;
namespace VELTATIA.TRS.eCTD.Core.Base.WebObjects
{
	public class WebMetaData
	{
		public string metadataname { get; set; }
		public string metadatavalue { get; set; }
		public string oldmetadatavalue { get; set; }
		public string version { get; set; }
		public string description { get; set; }
		public Int64 nodegroupKey { get; set; }
		public Int64 parentnodegroupkey { get; set; }

		public WebMetaData()
		{
		}
	}
}

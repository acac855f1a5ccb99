/*
 * One metadata entry of a node group: its name, value, version, sort position, hidden flag and
 * last update time.
 */
using System;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models;

public class MetaData : Core.Models.ModelBase
{
	public string NodeGroupKey { get; set; }

	public string MetadataName { get; set; }

	public string MetadataValue { get; set; }

	public string Version { get; set; }

	public int SortOrder { get; set; }

	public bool IsHidden { get; set; }

	public DateTime LastUpdate { get; set; }
}

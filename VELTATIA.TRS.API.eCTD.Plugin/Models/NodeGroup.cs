/*
 * Tree node for a node group. It holds string keys for the submission, template, parent and
 * primary submission, a sort order and template category, its metadata, its folder nodes and child
 * node groups of the same type. Child nodes can therefore nest to any depth. The first and last
 * child sort orders are stored alongside.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models;

public class NodeGroup : Core.Models.ModelBase
{
	public string Text { get; set; }
	public string SubmissionKey { get; set; }
	public string TemplateKey { get; set; }
	public string ParentKey { get; set; }
	public string ParentTemplateNodeId { get; set; }
	public double SortOrder { get; set; }
	public string TemplateCategory { get; set; }
    public string PrimarySubmmisionKey { get; set; }
    public string Template { get; set; }

    public IList<MetaData> Metadata { get; set; }

    public IList<FolderNode> FolderNodes { get; set; }
    public IList<NodeGroup> NodeGroups { get; set; }
    /// <summary>
    /// Stored values rather than derived ones. They are not recomputed when FolderNodes or
    /// NodeGroups change.
    /// </summary>
    public double FirstChildSortOrder { get; set; }
    public double LastChildSortOrder { get; set; }
}

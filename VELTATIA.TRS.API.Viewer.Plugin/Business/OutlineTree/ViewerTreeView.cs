/*
 * Holds the leaf nodes that make up a viewer outline tree; the list starts empty rather than null.
 */
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Ectd.Entity.SubmissionWorkflow;
using System.Collections.Generic;


namespace VELTATIA.TRS.API.Viewer.Plugin.Business.OutlineTree
{
    public class ViewerTreeView
    {
        public List<LeafNode> Nodes { get; set; } = new List<LeafNode>();

    }
}

using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Comment
{
    /// <summary>
    /// A comment of the comment tree with its names for display and its replies.
    /// </summary>
    public class CommentViewerNode : CommentViewer
    {
        public string ToolTip { get; set; }
        public string StatusName { get; set; }
        public string TypeName { get; set; }
        public List<CommentViewerNode> Children { get; set; } = new List<CommentViewerNode>();
    }
}

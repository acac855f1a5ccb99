using System.Collections.Generic;
using VELTATIA.TRS.API.Core.Models;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// A node of the comment tree: an application, a submission, a file or a comment (whose Tag holds it).
    /// </summary>
    public class TrsCommentNode
    {
        public string Text { get; set; }
        public string Tooltip { get; set; }
        public string CommentAssignTo { get; set; }
        public bool IsFile { get; set; }
        public TrsCommentModel Tag { get; set; }
        public List<TrsCommentNode> Children { get; set; }
    }
}

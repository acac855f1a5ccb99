/*
 * Pairs an int Status with a list of bookmark nodes.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class SplitBookmarkModel
    {
        public int Status { get; set; }
        public List<PublicationNodeModel> Bookmarks { get; set; }
    }
}

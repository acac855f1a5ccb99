/*
 * Tree node with a key, a name and nested child nodes; Children starts null.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.eCTD.Core.Base.Model
{
    public class PublicationNode
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public List<PublicationNode> Children { get; set; }
    }
}

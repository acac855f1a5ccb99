using System.Collections.Generic;
using System.Xml.Linq;

namespace VELTATIA.TRS.Viewer.Ectd.Logic
{
    /// <summary>
    /// a cache item for leaf expanding
    /// </summary>
    public class ExpandCacheItem
    {
        /// <summary>
        /// The XPath this cache entry was built for, paired with the matching elements.
        /// </summary>
        public string XPath { get; set; }

        public List<XElement> Elements { get; set; }
    }
}

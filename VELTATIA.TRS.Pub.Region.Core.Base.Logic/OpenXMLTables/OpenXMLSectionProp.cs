/*
 * Exposes the page size and page margin of one SectionProperties element through the
 * OpenXMLPageSize and OpenXMLPageMargin wrappers. Each is found by a descendant search and wrapped
 * once. A found element is cached, but a missing one is not, so every read while it is absent
 * repeats the search and will pick up an element added later.
 */
using System.Linq;
using DocumentFormat.OpenXml.Wordprocessing;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables
{
    /// <summary>
    /// Wraps SectionProperties; unlike the other wrappers, page size and margin are never created,
    /// and null is returned when absent.
    /// </summary>
    public class OpenXMLSectionProp
    {
        public SectionProperties Handle = null;
        public OpenXMLSectionProp(SectionProperties prop)
        {
            Handle = prop;
        }

        private OpenXMLPageSize _pageSize = null;
        public OpenXMLPageSize PageSize
        {
            get
            {
                if (_pageSize == null)
                {
                    // The search covers the whole subtree, so the first PageSize at any depth is
                    // used and any later ones are ignored.
                    var ps = Handle.Descendants<PageSize>().FirstOrDefault();
                    if (ps != null)
                        _pageSize = new OpenXMLPageSize(ps);
                }
                return _pageSize;
            }
        }
        private OpenXMLPageMargin _pageMargin = null;
        public OpenXMLPageMargin PageMargin
        {
            get
            {
                if (_pageMargin == null)
                {
                    var pmar = Handle.Descendants<PageMargin>().FirstOrDefault();
                    if (pmar != null)
                        _pageMargin = new OpenXMLPageMargin(pmar);
                }
                return _pageMargin;
            }
        }
    }
}

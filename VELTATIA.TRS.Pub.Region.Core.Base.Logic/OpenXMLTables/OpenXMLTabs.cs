/*
 * Wraps a Word Tabs element and lists its tab stops as wrappers. The list is built on first read
 * and cached; AddTabStop appends to the XML and clears the cache, so the next read scans again and
 * includes the new stop.
 */
using DocumentFormat.OpenXml.Wordprocessing;
using System.Linq;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables
{
    public class OpenXMLTabs
    {
        public DocumentFormat.OpenXml.Wordprocessing.Tabs Handle = null;
        private OpenXMLTabStop[] _tabStops = null;

        public OpenXMLTabs(DocumentFormat.OpenXml.Wordprocessing.Tabs tabs)
        {
            Handle = tabs;
        }

        public OpenXMLTabStop[] TabStops
        {
            get
            {
                if (_tabStops == null)
                {
                    TabStop[] tabs = Handle.Descendants<TabStop>().ToArray<TabStop>();

                    _tabStops = tabs.Select(t => new OpenXMLTabStop(t)).ToArray();
                }

                return _tabStops;
            }
        }

        public void AddTabStop(OpenXMLTabStop tabStop)
        {
            Handle.Append(tabStop.Handle);
            _tabStops = null;
        }
    }
}

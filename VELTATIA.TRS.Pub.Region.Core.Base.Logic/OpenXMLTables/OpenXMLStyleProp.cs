/*
 * OpenXMLStyle.Properties builds this wrapper around a style's paragraph properties so that their
 * tab stops can be reached through OpenXMLTabs.
 */
using DocumentFormat.OpenXml.Wordprocessing;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables
{
    /// <summary>
    /// Wraps a style's paragraph properties; Tabs is created when absent and cached.
    /// </summary>
    public class OpenXMLStyleProp
    {
        public StyleParagraphProperties Handle = null;
        public OpenXMLStyleProp(StyleParagraphProperties prop)
        {
            Handle = prop;
        }
        private OpenXMLTabs _tabs;
        public OpenXMLTabs Tabs
        {
            get
            {
                if (_tabs == null)
                {
                    var tbs = Handle.Tabs;
                    if (tbs == null)
                    {
                        // The new Tabs is read back through the property, so the cached wrapper
                        // holds the element actually attached to Handle; this means merely reading
                        // Tabs alters the style.
                        Handle.Tabs = new DocumentFormat.OpenXml.Wordprocessing.Tabs();
                        tbs = Handle.Tabs;
                    }

                    _tabs = new OpenXMLTabs(tbs);
                }
                return _tabs;
            }
        }
    }
}

/*
 * Wraps a style definition and exposes its id and its paragraph properties. The properties wrapper
 * is created on demand and cached.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables
{
    public class OpenXMLStyle
    {
        public Style Handle = null;
        public OpenXMLStyle(Style style)
        {
            Handle = style;
        }

        public string StyleId
        {
            get
            {
                // Gives "" rather than null when the style or its id is missing.
                return Handle?.StyleId?.Value ?? "";
            }
            set
            {
                Handle.StyleId = value.ToString();
            }
        }

        private OpenXMLStyleProp _properties;
        public OpenXMLStyleProp Properties
        {
            get
            {
                if (_properties == null)
                {
                    var sp = Handle.StyleParagraphProperties;
                    if (sp == null)
                    {
                        // The new element is assigned and then read back from Handle, so sp is the
                        // element actually attached to the style.
                        Handle.StyleParagraphProperties = new StyleParagraphProperties();
                        sp = Handle.StyleParagraphProperties;
                    }

                    _properties = new OpenXMLStyleProp(sp);
                }
                return _properties;
            }
        }
    }
}

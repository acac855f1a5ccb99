/*
 * Wraps a Word TabStop element and exposes its alignment and leader attributes as strings. Getters
 * return the attribute's XML text, and setters convert the string into the SDK's value type.
 */
using DocumentFormat.OpenXml.Wordprocessing;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables
{
    public class OpenXMLTabStop
    {
        public TabStop Handle = null;

        public OpenXMLTabStop(TabStop tabStop)
        {
            Handle = tabStop;
        }

        public string Val
        {
            get { return Handle.Val.InnerText; }
            set { Handle.Val.Value = new TabStopValues(value.ToString()); }
        }

        public string Leader
        {
            get { return Handle.Leader.InnerText; }
            set { Handle.Leader.Value = new TabStopLeaderCharValues(value.ToString()); }
        }
    }
}

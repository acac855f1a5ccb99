/*
 * Exposes a section's page width and height as ints by casting to and from the element's unsigned
 * attributes. Reading needs the attribute to be present.
 */
using DocumentFormat.OpenXml.Wordprocessing;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables
{
    public class OpenXMLPageSize
    {
        public PageSize Handle = null;
        public OpenXMLPageSize(PageSize pSz)
        {
            Handle = pSz;
        }

        public int Height
        {
            get { return (int)Handle.Height.Value; }
            set { Handle.Height.Value = (uint)value; }
        }

        public int Width
        {
            get { return (int)Handle.Width.Value; }
            set { Handle.Width.Value = (uint)value; }
        }
    }
}

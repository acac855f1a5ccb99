/*
 * Exposes a section's page margins as ints and reads and writes the wrapped PageMargin attributes
 * directly. Top and Bottom are signed in the schema; Right, Left, Footer and Gutter are unsigned
 * and are cast. Each getter needs its attribute to be present.
 */
using DocumentFormat.OpenXml.Wordprocessing;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables
{
    public class OpenXMLPageMargin
    {
        public PageMargin Handle = null;
        public OpenXMLPageMargin(PageMargin pMar)
        {
            Handle = pMar;
        }

        public int Top
        {
            get { return Handle.Top.Value; }
            set { Handle.Top.Value = value; }
        }

        public int Right
        {
            // In the default unchecked context the casts wrap: setting -1 stores 4294967295, and
            // values above int.MaxValue read back negative.
            get { return (int)Handle.Right.Value; }
            set { Handle.Right.Value = (uint)value; }
        }

        public int Bottom
        {
            get { return Handle.Bottom.Value; }
            set { Handle.Bottom.Value = value; }
        }

        public int Left
        {
            get { return (int)Handle.Left.Value; }
            set { Handle.Left.Value = (uint)value; }
        }

        public int Footer
        {
            get { return (int)Handle.Footer.Value; }
            set { Handle.Footer.Value = (uint)value; }
        }

        public int Gutter
        {
            get { return (int)Handle.Gutter.Value; }
            set { Handle.Gutter.Value = (uint)value; }
        }
    }
}

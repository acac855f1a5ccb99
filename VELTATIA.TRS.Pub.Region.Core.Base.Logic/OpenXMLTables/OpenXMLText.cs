/*
 * Holds a Word Text element as Handle; it adds no behavior of its own.
 */
using DocumentFormat.OpenXml.Wordprocessing;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables
{
    public class OpenXMLText
    {
        public Text Handle = null;

        public OpenXMLText(Text paragraph)
        {
            Handle = paragraph;
        }
    }
}

/*
 * Wraps a Word paragraph and hands out its first run and its paragraph properties. Either one is
 * created when missing, so callers always get a usable wrapper, and both are cached on first
 * access.
 */
using System.Linq;
using DocumentFormat.OpenXml.Wordprocessing;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables
{
    public class OpenXMLParagraph
    {
        public Paragraph Handle = null;

        private OpenXMLRun _run = null;
        public OpenXMLRun Run
        {
            get
            {
                if (_run == null)
                {
                    // Descendants finds the first run at any depth, such as inside a hyperlink.
                    // Without one, an empty run is appended at the end.
                    var run = Handle.Descendants<Run>().FirstOrDefault();
                    if (run == null)
                    {
                        run = new Run();
                        Handle.Append(run);
                    }
                    _run = new OpenXMLRun(run);
                }
                return _run;
            }
        }

        private OpenXMLParagraphProp _properties = null;
        public OpenXMLParagraphProp Properties
        {
            get
            {
                if (_properties == null)
                {
                    ParagraphProperties pp = Handle.Descendants<ParagraphProperties>().FirstOrDefault();
                    if (pp == null)
                    {
                        pp = new ParagraphProperties();
                        // The new properties go in at index 0 because the schema requires pPr to
                        // be the paragraph's first child.
                        Handle.InsertAt(pp, 0);
                    }
                    _properties = new OpenXMLParagraphProp(pp);
                }
                return _properties;
            }
        }

        public OpenXMLParagraph(Paragraph paragraph)
        {
            Handle = paragraph;
        }
    }
}

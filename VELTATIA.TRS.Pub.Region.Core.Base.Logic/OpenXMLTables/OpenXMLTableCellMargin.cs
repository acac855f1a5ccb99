/*
 * Gives access to the left margin inside a table cell margin element. On first read it reuses the
 * first LeftMargin found among the descendants, or appends a new empty one, and caches it.
 */
using DocumentFormat.OpenXml.Wordprocessing;
using System.Linq;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables
{
    public class OpenXMLTableCellMargin
    {
        public TableCellMargin Handle = null;
        private LeftMargin _leftMargin = null;

        public OpenXMLTableCellMargin(TableCellMargin cellMargin)
        {
            Handle = cellMargin;
        }

        public LeftMargin LeftMargin
        {
            get
            {
                if (_leftMargin == null)
                {
                    _leftMargin = Handle.Descendants<LeftMargin>().FirstOrDefault();

                    // Reading the property can therefore add an element to the document when none
                    // exists.
                    if (_leftMargin == null)
                    {
                        _leftMargin = new LeftMargin();
                        Handle.Append(_leftMargin);
                    }
                }

                return _leftMargin;
            }
        }
    }
}

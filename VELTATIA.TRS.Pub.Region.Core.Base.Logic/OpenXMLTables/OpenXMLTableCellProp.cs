/*
 * Wraps table cell properties and hands out wrappers for the cell margin and cell width. Both are
 * found by searching the descendants and cached after the first hit. The margin is created when
 * absent, while the width is not.
 */
using DocumentFormat.OpenXml.Wordprocessing;
using System.Linq;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables
{
    public class OpenXMLTableCellProp
    {
        public TableCellProperties Handle = null;
        private OpenXMLTableCellMargin _margin = null;
        private OpenXMLTableCellWidth _cellWidth = null;

        public OpenXMLTableCellProp(TableCellProperties cellProp)
        {
            Handle = cellProp;
        }

        public OpenXMLTableCellMargin Margin
        {
            get
            {
                if (_margin == null)
                {
                    // The first read appends an empty TableCellMargin when the properties have
                    // none, so merely reading Margin changes the XML.
                    TableCellMargin cm = Handle.Descendants<TableCellMargin>().FirstOrDefault();

                    if (cm == null)
                    {
                        cm = new TableCellMargin();
                        Handle.Append(cm);
                    }

                    _margin = new OpenXMLTableCellMargin(cm);
                }

                return _margin;
            }
        }

        public OpenXMLTableCellWidth CellWidth
        {
            get
            {
                if (_cellWidth == null)
                {
                    TableCellWidth width = Handle.Descendants<TableCellWidth>().FirstOrDefault();

                    // With no width element this returns null, and nothing is cached, so each
                    // later read searches again.
                    if (width != null)
                        _cellWidth = new OpenXMLTableCellWidth(width);
                }

                return _cellWidth;
            }
        }
    }
}

/*
 * Holds a table cell's left-margin element in Handle for direct access and adds no behaviour of
 * its own.
 */
using DocumentFormat.OpenXml.Wordprocessing;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables
{
    public class OpenXMLTableCellLeftMargin
    {
        public TableCellLeftMargin Handle = null;
        public OpenXMLTableCellLeftMargin(TableCellLeftMargin leftMargin)
        {
            Handle = leftMargin;
        }
    }
}

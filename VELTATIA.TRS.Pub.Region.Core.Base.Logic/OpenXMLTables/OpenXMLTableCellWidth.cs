/*
 * Wraps a table cell width element: Value reads and writes the width text, and Type maps the unit
 * between string and the SDK's unit type.
 */
using DocumentFormat.OpenXml.Wordprocessing;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables
{
    public class OpenXMLTableCellWidth
    {
        public TableCellWidth Handle = null;

        public OpenXMLTableCellWidth(TableCellWidth tcW)
        {
            Handle = tcW;
        }

        public string Value
        {
            get { return Handle.Width.Value; }
            set { Handle.Width.Value = value.ToString(); }
        }

        public string Type
        {
            get => Handle.Type.InnerText;
            set => Handle.Type.Value = new TableWidthUnitValues(value.ToString());
        }
    }
}

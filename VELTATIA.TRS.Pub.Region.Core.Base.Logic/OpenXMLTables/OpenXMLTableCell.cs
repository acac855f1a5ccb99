/*
 * Wraps a table cell with cached wrappers for its properties and its first paragraph, each created
 * when missing. RemoveChild drops both caches, so the next access looks up the current children
 * again instead of using a wrapper for a removed element.
 */
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables
{
    public class OpenXMLTableCell
    {
        public TableCell Handle = null;

        private OpenXMLTableCellProp _properties = null;

        private OpenXMLParagraph _paragraph = null;

        public OpenXMLTableCell(TableCell cell)
        {
            Handle = cell;
        }

        public OpenXMLTableCellProp Properties
        {
            get
            {
                if (_properties == null)
                {
                    // A missing tcPr is inserted at index 0 because the schema requires it to be
                    // the cell's first child.
                    var tblCellProp = Handle.Descendants<TableCellProperties>().FirstOrDefault() as OpenXmlElement;
                    if (tblCellProp == null)
                    {
                        tblCellProp = new TableCellProperties();
                        Handle.InsertAt(tblCellProp, 0);
                    }
                    _properties = new OpenXMLTableCellProp(tblCellProp as TableCellProperties);
                }
                return _properties;
            }
        }

        public OpenXMLParagraph Paragraph
        {
            get
            {
                if (_paragraph == null)
                {
                    // Descendants can return a paragraph inside a table nested in this cell. When
                    // the cell has none, a new paragraph is appended, since a cell must hold at
                    // least one block element.
                    var para = Handle.Descendants<Paragraph>().FirstOrDefault();
                    if (para == null)
                    {
                        para = new Paragraph();
                        Handle.Append(para);
                    }
                    _paragraph = new OpenXMLParagraph(para);
                }
                return _paragraph;
            }
        }

        /// <summary>
        /// Each element is removed from this cell's own children. The caches are cleared even when
        /// the removed elements are unrelated to them, which costs only a fresh lookup on the next
        /// access.
        /// </summary>
        public void RemoveChild(params OpenXmlElement[] elements)
        {
            foreach (var element in elements)
            {
                Handle.RemoveChild(element);
            }
            _paragraph = null;
            _properties = null;
        }
    }
}

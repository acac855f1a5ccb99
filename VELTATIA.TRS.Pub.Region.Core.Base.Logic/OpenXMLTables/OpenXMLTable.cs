using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using System;
using System.Linq;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.OpenXMLTables
{
    public class OpenXMLTable
    {
        public Table Handle = null;
        private OpenXMLTableRow[] _rows = null;

        public OpenXMLTable(Table table)
        {
            Handle = table;
        }

        /// <summary>
        /// The rows are a snapshot taken on first read and hold only the table's own rows, not
        /// rows of nested tables. Only RemoveChild clears the snapshot.
        /// </summary>
        public OpenXMLTableRow[] Rows
        {
            get
            {
                if (_rows == null)
                {
                    _rows = Handle.Elements<TableRow>().Select(r => new OpenXMLTableRow(r)).ToArray();
                }

                return _rows;
            }
        }

        /// <summary>
        /// The element is appended as is. An Open XML element that already has a parent cannot be
        /// appended, so clone it first.
        /// </summary>
        public OpenXMLTableRow AddNewRow(OpenXMLTableRow row)
        {
            Handle.Append(row.Handle);
            return row;
        }

        public OpenXmlElement AddNewRow(OpenXmlElement row)
        {
            Handle.Append(row);
            return row;
        }

        /// <summary>
        /// Remove Child elements
        /// </summary>
        /// <param name="elements">Array of Elements to be removed. AVOID DUPLICATES ELEMENTS!</param>
        public void RemoveChild(params OpenXmlElement[] elements)
        {
            // Each element must be a direct child of the table. A removed element no longer has
            // this parent, which is why duplicates fail.
            foreach (OpenXmlElement element in elements)
            {
                Handle.RemoveChild(element);
            }

            _rows = null;
        }
    }
}

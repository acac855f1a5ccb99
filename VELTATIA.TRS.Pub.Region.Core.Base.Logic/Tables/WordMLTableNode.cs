/*
 * Wraps a tbl element, exposing its rows as wrappers made by the injected row factory, along with
 * its tblPr properties. Rows are collected once and cached. The AddNewRow overloads append to the
 * XML but do not touch that cache, so Rows keeps returning the array built before the append.
 */
using System;
using Unity;
using System.Xml;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables
{
	/// <summary>
	/// w:tbl
	/// </summary>
	public class WordMLTableNode : WordMLNode
	{
		#region Private variables
        private WordMLTableRowNode _wordMLTableRowNode = null;
        /// <summary>
        /// Unity injects this factory. GetAllRows and both AddNewRow overloads call it directly for
        /// every row wrapper.
        /// </summary>
        [Dependency]
        public Func<WordMLTableRowNode> GetWordMLTableRowNode { get; set; }
        protected WordMLTableRowNode WordMLTableRowNode { get { if (_wordMLTableRowNode is null && GetWordMLTableRowNode is not null) { _wordMLTableRowNode = GetWordMLTableRowNode(); } return _wordMLTableRowNode; } }

        WordMLTableRowNode[] _rows = null;
        private WordMLTablePropNode _properties;
		#endregion

		#region Public Method

		#endregion
		#region Public properties

        /// <summary>
        /// Get the w:tbl tag name (i.e. tbl).
        /// </summary>
        /// <value>
        /// The tag name.
        /// </value>
        public new static string Tag { get { return "tbl"; } }

        public WordMLTableRowNode[] Rows
        {
            get
            {
                if (_rows == null)
                {
                    _rows = GetAllRows();
                }

                return _rows;
            }
        }

        private WordMLTableRowNode[] GetAllRows()
        {
            // Only direct child rows are selected, so rows of nested tables are excluded.
            string xpath = string.Format("./{0}", string.Format("{0}:{1}", WordXmlProcessor.WnsPref, WordMLTableRowNode.Tag));
            // A table without rows gives a zero-length array.
            XmlNodeList rows = _node.SelectNodes(xpath, _owner.NamespaceManager);
            WordMLTableRowNode[] tblRows = new WordMLTableRowNode[rows.Count];

            for (int i = 0; i < rows.Count; i++)
            {
                tblRows[i] = GetWordMLTableRowNode();
                tblRows[i].Initialize(rows[i], _owner);
            }

            return tblRows;
        }

        /// <summary>
        /// Adds the new row.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <returns></returns>
        public WordMLTableRowNode AddNewRow(XmlNode row)
        {
            WordMLTableRowNode newRow = GetWordMLTableRowNode();
            // AppendChild moves the node if it already sits elsewhere in the tree. The row must
            // belong to the same XmlDocument as the table, or AppendChild throws.
            newRow.Initialize(_node.AppendChild(row), _owner);
            return newRow;
        }

        /// <summary>
        /// Appends the row's existing element, then replaces the caller's reference with a fresh
        /// wrapper bound to the appended node and to this table's owner document.
        /// </summary>
        public void AddNewRow(ref WordMLTableRowNode row)
        {
            XmlNode newnode = _node.AppendChild(row.Node);
            row = GetWordMLTableRowNode();
            row.Initialize(newnode, _owner);
        }

        public WordMLTablePropNode Properties
        {
            get
            {
                // Cached tblPr wrapper, found anywhere below the table or appended at its end on
                // the first read.
                if (_properties == null)
                    _properties = (WordMLTablePropNode)_owner.GetChildElementWithType(typeof(WordMLTablePropNode), _node);
                return _properties;
            }
        }
        #endregion
	}
}

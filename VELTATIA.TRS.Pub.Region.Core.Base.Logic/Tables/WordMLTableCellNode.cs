using System;
using Unity;
using System.Xml;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables
{
	/// <summary>
	/// w:tc
	/// </summary>
	public class WordMLTableCellNode : WordMLNode
	{
		#region Private variables

        private WordMLParagraphNode _paragraphNode = null;

		#endregion

		#region Public Method

		/// <summary>
		/// The cell properties element is fetched here, so initializing a cell also appends a tcPr
		/// if the cell has none.
		/// </summary>
		public override void Initialize(XmlNode cell, WordMLDocument owner)
		{
            base.Initialize(cell, owner);
            Properties = (WordMLTableCellPropNode)_owner.GetChildElementWithType(typeof(WordMLTableCellPropNode), _node);
		}
		#endregion
		#region Public properties

        /// <summary>
        /// Get the w:tc tag name (i.e. tc).
        /// </summary>
        /// <value>
        /// The tag name.
        /// </value>
        public new static string Tag { get { return "tc"; } }

        /// <summary>
        /// Gets or sets the cell text. 
        /// </summary>
        /// <value>
        /// The cell text.
        /// </value>
        public string CellText
        {
            get
            {
                // Reading the text walks paragraph, run and text element, creating each one that
                // is missing. Only the first paragraph and first run are used.
                return ParagraphNode.Range.TextNode.Text;
            }

            set
            {

                ParagraphNode.Range.TextNode.Text = value;
            }
        }

        /// <summary>
        /// Visibility is read from and written to the first run's rPr, not the cell's tcPr.
        /// </summary>
        public bool Visible
        { get { return ParagraphNode.Range.Properties.Visible; } set { ParagraphNode.Range.Properties.Visible = value; } }

        /// <summary>
        /// Gets the pragraph node.
        /// </summary>
        public WordMLParagraphNode ParagraphNode
        {
            get
            {
                if (_paragraphNode == null)
                {
                    _paragraphNode = (WordMLParagraphNode)_owner.GetChildElementWithType(typeof(WordMLParagraphNode), _node);
                }

                return _paragraphNode;
            }
        }
        public WordMLTableCellPropNode Properties { get; set; }
		#endregion
	}
}

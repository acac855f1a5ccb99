/*
 * Wraps a tcPr element. Visible toggles a vanish element inside it, and Padding gives a cached
 * wrapper for its cell-margin child.
 */
using System.Xml;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables
{
	/// <summary>
	/// w:tcPr
	/// </summary>
	public class WordMLTableCellPropNode : WordMLNode
	{
        private WordMLCellMarginNode _padding;

		#region Constructors

		public WordMLTableCellPropNode() { }

		#endregion

		#region Methods

		#endregion

		#region Public properties

		public new static string Tag { get { return "tcPr"; } }

        public bool Visible
        {
            get
            {
                // True only when no vanish element exists anywhere below tcPr.
                XmlNode node = _node.SelectSingleNode(string.Format(".//{0}", string.Format("{0}:{1}", WordXmlProcessor.WnsPref, WordMLVanishPropNode.Tag)), _owner.NamespaceManager);

                //  visible, if vanish tag is absent
                return (node == null);
            }
            set
            {
                XmlNode node = _node.SelectSingleNode(string.Format(".//{0}", string.Format("{0}:{1}", WordXmlProcessor.WnsPref, WordMLVanishPropNode.Tag)), _owner.NamespaceManager);

                //  visible, if vanish tag is absent
                if (value == true)
                {
                    if (node != null)
                    {
                        // Only the first vanish found is removed, and RemoveChild requires it to
                        // be a direct child of tcPr.
                        _node.RemoveChild(node);
                    }
                }
                else
                {
                    if (node == null)
                    {
                        // Appended in the tcPr node's namespace and only when none exists, so
                        // setting false twice still leaves a single vanish.
                        _node.AppendChild(_node.OwnerDocument.CreateElement(WordXmlProcessor.WnsPref, WordMLVanishPropNode.Tag, _node.NamespaceURI));
                    }
                }
            }
        }

        public WordMLCellMarginNode Padding
        {
            get
            {
                if (_padding == null)
                {
                    // Resolved once through the owner's find-or-append using
                    // WordMLCellMarginNode's Tag, then reused.
                    _padding = (WordMLCellMarginNode)_owner.GetChildElementWithType(typeof(WordMLCellMarginNode), _node);
                }

                return _padding;
            }
        }

		#endregion
	}
}

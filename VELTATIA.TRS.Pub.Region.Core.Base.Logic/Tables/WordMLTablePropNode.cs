/*
 * Wraps a tblPr element. Visible follows whether a vanish element exists below it, and Padding
 * returns a cached wrapper for its tblCellMar child.
 */
using System.Xml;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables
{
    /// <summary>
    /// w:tblPr
    /// </summary>
    public class WordMLTablePropNode : WordMLNode
    {
        private WordMLTableCellMarginNode _padding;

        #region Constructors

        public WordMLTablePropNode() { }

        #endregion

        #region Methods

        #endregion

        #region Public properties

        public new static string Tag { get { return "tblPr"; } }

        public bool Visible
        {
            get
            {
                // Any vanish descendant counts, so one nested deeper than a direct child also
                // makes this return false.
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
                        // RemoveChild needs the first vanish found to be a direct child of tblPr,
                        // and any further vanish elements are left in place.
                        _node.RemoveChild(node);
                    }
                }
                else
                {
                    if (node == null)
                    {
                        // Adds a vanish only if none exists, in the tblPr node's namespace.
                        _node.AppendChild(_node.OwnerDocument.CreateElement(WordXmlProcessor.WnsPref, WordMLVanishPropNode.Tag, _node.NamespaceURI));
                    }
                }
            }
        }

        public WordMLTableCellMarginNode Padding
        {
            get
            {
                if (_padding == null)
                {
                    // Looked up once and then cached; the first read may append an empty
                    // tblCellMar.
                    _padding = (WordMLTableCellMarginNode)_owner.GetChildElementWithType(typeof(WordMLTableCellMarginNode), _node);
                }

                return _padding;
            }
        }

        #endregion
    }
}

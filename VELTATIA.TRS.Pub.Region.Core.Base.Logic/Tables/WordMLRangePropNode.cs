/*
 * Wraps an rPr element. Visible maps to whether a vanish element is present. The font and size
 * accessors return wrappers for child elements that the owner document finds or appends on every
 * read, without caching.
 */
using System.Xml;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables
{
	/// <summary>
	/// w:rPr
	/// </summary>
    public class WordMLRangePropNode : WordMLNode
    {
        private WordMLRangeFontsNode _rangeFonts;
        private WordMLFontNode _font;
        private WordMLFontSizeNode _size;
        private WordMLFontSizeCSNode _sizeCs;


        #region Public Method

        #endregion

        #region Public properties

        public new static string Tag { get { return "rPr"; } }

        public bool Visible
        {
            get
            {
                // Searches all descendants of rPr for a vanish element, using the Word prefix
                // registered in the owner's namespace manager.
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
                        // be a direct child of rPr.
                        _node.RemoveChild(node);
                    }
                }
                else
                {
                    if (node == null)
                    {
                        // The new vanish takes the namespace of the rPr node itself. For example,
                        // setting Visible to false on an rPr without vanish adds one empty vanish
                        // as its last child.
                        _node.AppendChild(_node.OwnerDocument.CreateElement(WordXmlProcessor.WnsPref, WordMLVanishPropNode.Tag, _node.NamespaceURI));
                    }
                }
            }
        }

        public WordMLRangeFontsNode RangeFonts
        {
            get
            {
                _rangeFonts = (WordMLRangeFontsNode)_owner.GetChildElementWithType(typeof(WordMLRangeFontsNode), _node);
                return _rangeFonts;
            }
        }

        public WordMLFontNode Font
        {
            get
            {
                // Font is looked up in the auxiliary namespace with its prefix, which must be
                // registered in the owner's namespace manager.
                _font = (WordMLFontNode)_owner.GetChildElementWithType(typeof(WordMLFontNode), _node, WordXmlProcessor.WordAuxNamespace, WordXmlProcessor.AuxNsPref);
                return _font;
            }
        }

        public WordMLFontSizeNode Size
        {
            get
            {
                _size = (WordMLFontSizeNode)_owner.GetChildElementWithType(typeof(WordMLFontSizeNode), _node);
                return _size;
            }
        }

        public WordMLFontSizeCSNode SizeCs
        {
            get
            {
                _sizeCs = (WordMLFontSizeCSNode)_owner.GetChildElementWithType(typeof(WordMLFontSizeCSNode), _node);
                return _sizeCs;
            }
        }

		#endregion
    }
}

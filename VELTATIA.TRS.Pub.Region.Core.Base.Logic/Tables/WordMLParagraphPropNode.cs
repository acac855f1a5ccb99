/*
 * Wraps a pPr element and exposes its formatting children as wrappers; each child is found among
 * its descendants or appended by the owner document when absent. RangeProperties, Tabs,
 * Justification, Style and Spacing are looked up once and cached. RangeFonts, Font, Size and
 * SizeCs are looked up again on every access, so their fields only hold the latest result.
 * RemoveParagraphStyle detaches the pStyle element and clears the cache, so the next Style read
 * searches again.
 */
using Unity;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables
{
	/// <summary>
	/// w:pPr
	/// </summary>
    public class WordMLParagraphPropNode : WordMLNode
    {
        private WordMLRangePropNode _rangeProperties;
        private WordMLTabsNode _tabs;
        private WordMLJustifyCellNode _justification;
        private WordMLRangeFontsNode _rangeFonts;
        private WordMLFontNode _font;
        private WordMLFontSizeNode _size;
        private WordMLFontSizeCSNode _sizeCs;
        private WordMLParagraphStyle _style;
        private WordMLParagraphPropSpacingNode _spacing;

        public WordMLParagraphPropNode() { }


		#region Public Method
        public new static string Tag { get { return "pPr"; } }

        
        public WordMLRangePropNode RangeProperties
        {
            get
            {
                if (_rangeProperties == null)
                {
                    _rangeProperties = (WordMLRangePropNode)_owner.GetChildElementWithType(typeof(WordMLRangePropNode), _node);
                }

                return _rangeProperties;
            }
        }

        public WordMLTabsNode Tabs 
        {
            get 
            {
                if (_tabs == null)
                {
                    _tabs = (WordMLTabsNode)_owner.GetChildElementWithType(typeof(WordMLTabsNode), _node);
                }

                return _tabs;
            }
        }

        public WordMLJustifyCellNode Justification
        {
            get 
            {
                if (_justification == null)
                {
                    _justification = (WordMLJustifyCellNode)_owner.GetChildElementWithType(typeof(WordMLJustifyCellNode), _node);
                }

                return _justification;
            }
        }

        public WordMLRangeFontsNode RangeFonts
        {
            get
            {
                // Looked up afresh on every read; the field is assigned here but never read back.
                _rangeFonts = (WordMLRangeFontsNode)_owner.GetChildElementWithType(typeof(WordMLRangeFontsNode), _node);
                return _rangeFonts;
            }
        }

        public WordMLFontNode Font
        {
            get 
            {
                // Font lives in the auxiliary namespace, so this uses the explicit-namespace
                // lookup. It needs the auxiliary prefix to have been registered during
                // initialization.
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

        /// <summary>
        /// Gets the style.
        /// </summary>
        /// <value>
        /// The style.
        /// </value>
        public WordMLParagraphStyle Style
        {
            get
            {
                if (_style == null)
                {
                    _style = (WordMLParagraphStyle)_owner.GetChildElementWithType(typeof(WordMLParagraphStyle), _node);
                }

                return _style;
            }
        }
        public WordMLParagraphPropSpacingNode Spacing
        {
            get
            {
                if (_spacing == null)
                {
                    _spacing = (WordMLParagraphPropSpacingNode)_owner.GetChildElementWithType(typeof(WordMLParagraphPropSpacingNode), _node);
                }

                return _spacing;
            }
        }


        /// <summary>
        /// Removes the paragraph style.
        /// </summary>
        public void RemoveParagraphStyle()
        {
            // Reading Style first creates a pStyle if none exists, so there is always a node to
            // detach. RemoveChild requires that node to be a direct child of this pPr and throws
            // if the descendant search found one deeper.
            _node.RemoveChild(Style.Node);
            // Clearing the cache makes the next Style access search again, and that search appends
            // a new empty pStyle.
            _style = null;
        }
        #endregion

    }
}

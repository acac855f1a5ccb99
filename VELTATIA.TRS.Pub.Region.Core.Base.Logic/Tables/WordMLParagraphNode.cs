/*
 * Wraps a p element and gives lazy access to its first r and pPr descendants.
 */
namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables
{
	/// <summary>
	/// w:p
	/// </summary>
    public class WordMLParagraphNode : WordMLNode
    {
        WordMLParagraphPropNode _properties;
        #region Public Method

        #endregion

        #region Public properties

        /// <summary>
        /// Get the w:p tag name (i.e. p).
        /// </summary>
        /// <value>
        /// The tag name.
        /// </value>
        public new static string Tag { get { return "p"; } }

        #region Private variables

        WordMLRangeNode _range = null;

        #endregion

        public WordMLRangeNode Range
        {
            get
            {
                if (_range == null)
                {
                    // On first access, the owner returns the first r anywhere below this paragraph
                    // and appends an empty one if none exists. The wrapper is then cached, so
                    // later edits to the XML are not seen.
                    _range = (WordMLRangeNode)_owner.GetChildElementWithType(typeof(WordMLRangeNode), _node);
                }

                return _range;
            }
        }

        public WordMLParagraphPropNode Properties
        {
            get
            {
                if (_properties is null)
                {
                    // Same find-or-append for pPr; a newly created pPr is appended after any
                    // existing children.
                    _properties = (WordMLParagraphPropNode)_owner.GetChildElementWithType(typeof(WordMLParagraphPropNode), _node);
                }

                return _properties;
            }
        }
        #endregion
    }
}

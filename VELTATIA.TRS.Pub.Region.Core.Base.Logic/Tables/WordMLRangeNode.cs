/*
 * Wraps an r element and gives lazy access to its rPr properties and its text child.
 */
namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables
{
	/// <summary>
	/// w:r
	/// </summary>
    public class WordMLRangeNode : WordMLNode
    {
		#region Public Method

		#endregion
		#region Public properties

        /// <summary>
        /// Get the w:r tag name (i.e. r).
        /// </summary>
        /// <value>
        /// The tag name.
        /// </value>
        public new static string Tag { get { return "r"; } }

        WordMLTextNode _text = null;
        WordMLRangePropNode _properties;
        public WordMLTextNode TextNode
        {
            get
            {
                // Properties is evaluated first, so when neither child exists, rPr is appended
                // before the text element. After that, the cached text wrapper is reused.
                if (Properties is not null)
                {
                    if (_text is null)
                    {
                        _text = (WordMLTextNode)_owner.GetChildElementWithType(typeof(WordMLTextNode), _node);
                    }
                }

                return _text;
            }
        }

        public WordMLRangePropNode Properties { get { if (_properties is null) { _properties = (WordMLRangePropNode)_owner.GetChildElementWithType(typeof(WordMLRangePropNode), _node); } return _properties; } }

        #endregion
    }
}

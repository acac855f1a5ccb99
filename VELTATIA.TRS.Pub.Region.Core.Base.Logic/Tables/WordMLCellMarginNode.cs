/*
 * Gives typed access to one cell's margin element and finds its left margin child on first read,
 * keeping it for later reads.
 */
namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables
{
	/// <summary>
	/// w:tcMar, the margins of one table cell.
	/// </summary>
    public class WordMLCellMarginNode : WordMLNode
    {
        private WordMLTableMarginLeftNode _left;

        #region Public properties

        public new static string Tag { get { return "tcMar"; } }

        public WordMLTableMarginLeftNode Left
        {
            get
            {
                if ( _left is null )
                {
                    // The owner finds the child of this node by its type. A null result is not
                    // kept, so the next read searches again.
                    _left = (WordMLTableMarginLeftNode)_owner.GetChildElementWithType( typeof( WordMLTableMarginLeftNode ), _node );
                }

                return _left;
            }
        }

        #endregion
    }
}

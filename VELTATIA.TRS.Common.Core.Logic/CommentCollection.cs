/*
 * A CollectionBase typed for IComment. The indexer casts each stored item back to IComment, and
 * Add returns the index that the underlying list assigns.
 */
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Collection class for IComment objects
    /// </summary>
    public class CommentCollection : CollectionBase
    {
        public IComment this[int index]
        {
            get { return (IComment)List[index]; }
            set { List[index] = value; }
        }

        public int Add(IComment value)
        {
            return List.Add(value);
        }
    }
}

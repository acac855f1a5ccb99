/*
 * A typed list of filter nodes built on CollectionBase. Most members forward to the inner List.
 * ContainsID and GetFilterNode do linear searches by template node ID.
 */
using System.Collections;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class FilterNodeCollection : CollectionBase
    {

        #region Indexer Methods
        public IFilterNode this[int index]
        {
            get
            {
                return (IFilterNode)List[index];
            }
            set
            {
                List[index] = value;
            }
        }
        #endregion

        #region Public Methods
        public int Add(IFilterNode value)
        {
            // Invokes OnInsert and OnInsertComplete before &
            // after the new item is inserted, respectively.
            return List.Add(value);
        }

        public int IndexOf(IFilterNode value)
        {
            // Invokes OnValidate before the value is searched for.
            return List.IndexOf(value);
        }

        public void Insert(int index, IFilterNode value)
        {
            // Invokes OnInsert and OnInsertComplete before &
            // after inserting the new element, respectively.
            List.Insert(index, value);
        }

        public void Remove(IFilterNode value)
        {
            // Invokes OnValidate, OnRemove, and
            // OnRemoveComplete.
            List.Remove(value);
        }

        public bool Contains(IFilterNode value)
        {
            // Invokes OnValidate before the value is searched for.
            return List.Contains(value);
        }

        /// <summary>
        /// Every element must be a FilterNode instance, because the foreach casts to it and throws
        /// InvalidCastException otherwise. The ID comparison is ordinal and case-sensitive.
        /// </summary>
        public bool ContainsID(string templateNodeID)
        {
            foreach (FilterNode fNode in List)
            {
                if (fNode.DataModel.TemplateNodeId == templateNodeID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null for an empty collection instead of throwing, as GetLast does.
        /// </summary>
        public IFilterNode GetFirst()
        {
            if (Count > 0)
                return this[0];
            return null;
        }

        public IFilterNode GetLast()
        {
            if (Count > 0)
                return this[Count - 1];
            return null;
        }

        /// <summary>
        /// Matching uses the same ordinal rules as ContainsID, and the first match in list order is
        /// returned.
        /// </summary>
        public IFilterNode GetFilterNode(string templateNodeId)
        {
            foreach (FilterNode fNode in List)
            {
                if (fNode.DataModel.TemplateNodeId == templateNodeId)
                {
                    return fNode;
                }
            }
            return null;
        }
        #endregion
    }
}

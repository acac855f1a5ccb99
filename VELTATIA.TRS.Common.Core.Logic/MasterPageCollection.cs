/*
 * A strongly typed list of IMasterPage objects built on CollectionBase, where each typed wrapper
 * casts to and from the untyped List. GetFirst and GetLast return null on an empty collection
 * instead of throwing. Sort reorders the items in place through MasterPageCollectionSorter, which
 * hands each comparison to the pages' own CompareTo.
 */
using VELTATIA.TRS.Common.Core.Interface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class MasterPageCollection : CollectionBase
    {
        public IMasterPage this[int index]
        {
            get { return (IMasterPage)List[index]; }
            set { List[index] = value; }
        }

        public int Add(IMasterPage value)
        {
            return List.Add(value);
        }

        public int IndexOf(IMasterPage value)
        {
            return List.IndexOf(value);
        }

        public void Insert(int index, IMasterPage value)
        {
            List.Insert(index, value);
        }

        public void Remove(IMasterPage value)
        {
            List.Remove(value);
        }

        public bool Contains(IMasterPage value)
        {
            return List.Contains(value);
        }

        public IMasterPage GetFirst()
        {
            if (Count > 0)
                return this[0];
            else
                return null;
        }

        public IMasterPage GetLast()
        {
            if (Count > 0)
                return this[Count - 1];
            else
                return null;
        }

        public void Sort()
        {
            MasterPageCollectionSorter mpcs = new MasterPageCollectionSorter();
            // Sorting InnerList rather than List skips CollectionBase's OnSet and OnInsert hooks,
            // so the reorder raises no per-item notifications.
            InnerList.Sort(mpcs);
        }
    }

    public class MasterPageCollectionSorter:IComparer
    {
        /// <summary>
        /// Both arguments are cast to IMasterPage, so the resulting order is exactly the one
        /// IMasterPage.CompareTo defines.
        /// </summary>
        public int Compare(Object x, Object y)
        {
            IMasterPage elemLeft = (IMasterPage)x;

            IMasterPage elemRight = (IMasterPage)y;

            int intResult = elemLeft.CompareTo(elemRight);

            return intResult;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections;

using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Collection of items of type TableTemplateItem
    /// </summary>
    public class TableTemplateCollection: System.Collections.CollectionBase
    {
        #region Public Properties

        /// <summary>
        /// The getter casts, so an item of another type stored through the IList interface throws
        /// InvalidCastException here.
        /// </summary>
        public ITableTemplate this[int index]
        {
            get { return (ITableTemplate)List[index]; }
            set { List[index] = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// add new item
        /// </summary>
        /// <param name="value">TableTemplateItem object</param>
        /// <returns>The position of the new item</returns>
        public int Add(ITableTemplate value)
        {
            return List.Add(value);
        }

        /// <summary>
        /// Index of a object
        /// </summary>
        /// <param name="value">TableTemplateItem object</param>
        /// <returns>The index of the specified value if found, else -1</returns>
        public int IndexOf(ITableTemplate value)
        {
            return List.IndexOf(value);
        }

        /// <summary>
        /// Insert new item
        /// </summary>
        /// <param name="index">position</param>
        /// <param name="value">TableTemplateItem</param>
        public void Insert(int index, ITableTemplate value)
        {
            List.Insert(index, value);
        }

        /// <summary>
        /// Remove the object from the collection
        /// </summary>
        /// <param name="value">TableTemplateItem</param>
        public void Remove(ITableTemplate value)
        {
            List.Remove(value);
        }

        /// <summary>
        /// Whether exist in the collection
        /// </summary>
        /// <param name="value">TableTemplateItem</param>
        /// <returns>True : exist, false : Not exist</returns>
        public bool Contains(ITableTemplate value)
        {
            return List.Contains(value);
        }

        /// <summary>
        /// Get first TableTemplateItem
        /// </summary>
        /// <returns>TableTemplateItem object</returns>
        public ITableTemplate GetFirst()
        {
            // Returns null on an empty collection instead of throwing.
            if (Count > 0)
                return this[0];
            else
                return null;
        }

        /// <summary>
        /// Get last TableTemplateItem
        /// </summary>
        /// <returns>TableTemplateItem object</returns>
        public ITableTemplate GetLast()
        {
            // Count - 1 is the last index. Returns null when the collection is empty.
            if (Count > 0)
                return this[Count - 1];
            else
                return null;
        }

        /// <summary>
        /// Sort TableTemplateItem
        /// </summary>
        public void Sort()
        {
            // Sorts in place through the items' own CompareTo. Working on InnerList bypasses the
            // CollectionBase validation hooks.
            IComparer myComparer = new TableTemplateCollectionSorter();
            this.InnerList.Sort(myComparer);
        }

        #endregion
    }

    /// <summary>
    /// To sort TableTemplateItem
    /// </summary>
    public class TableTemplateCollectionSorter : System.Collections.IComparer
    {
        /// <summary>
        /// Implements the IComparer.Compare method
        /// </summary>
        /// <param name="x">TableTemplateItem</param>
        /// <param name="y">TableTemplateItem</param>
        /// <returns>x is less than y, -1 ; x is greater than y, 1 ; x equals y, 0 </returns>
        public int Compare(object x, object y)
        {
            // Both arguments must be ITableTemplate. A null x throws when CompareTo is called on
            // it.
            ITableTemplate left = (ITableTemplate)x;
            ITableTemplate right = (ITableTemplate)y;

            return left.CompareTo(right);
        }
    }
}

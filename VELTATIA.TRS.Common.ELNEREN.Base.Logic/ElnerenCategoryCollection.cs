/*
 * A typed list of categories built on CollectionBase, with lookups by name and value and a query
 * for the highest node group sort order. Contains(IElnerenCategory), IndexOf and Remove use the
 * list's own equality, not IsEqual.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using System.Linq;

namespace VELTATIA.TRS.Common.ELNEREN.Base.Logic
{
    public class ElnerenCategoryCollection : CollectionBase
    {
        public IElnerenCategory this[int index]
        {
            get
            {
                return (IElnerenCategory)List[index];
            }
            set
            {
                List[index] = value;
            }
        }

        public int Add(IElnerenCategory value)
        {
            return (List.Add(value));
        }

        public int IndexOf(IElnerenCategory value)
        {
            return (List.IndexOf(value));
        }

        public void Insert(int index, IElnerenCategory value)
        {
            List.Insert(index, value);
        }

        public void Remove(IElnerenCategory value)
        {
            List.Remove(value);
        }

        public bool Contains(IElnerenCategory value)
        {
            return List.Contains(value);
        }

        /// <summary>
        /// Needs an exact, case-sensitive match on both name and value. It stops at the first hit
        /// and returns false for an empty collection.
        /// </summary>
        public bool Contains(string categoryName, string categoryValue)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Name == categoryName &&
                    this[i].Value == categoryValue)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Get all value of indicated category sepearted by comma.
        /// </summary>
        /// <param name="category">target category name</param>
        /// <returns>a string that lists all value of indicated category</returns>
        public string GetCategory(string category)
        {
            // Name matches ignore case. Values are joined with ", " and the trailing separator is
            // trimmed, so values "A" and "B" give "A, B". No match gives an empty string.
            string value = "";
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Name.ToLower() == category.ToLower())
                {
                    value += this[i].Value + ", ";
                }
            }

            return value.Trim().Trim(',');
        }

        /// <summary>
        /// Gives the largest SortOrder among the categories' node groups, counting null as 0. It
        /// returns 0 for an empty collection or when no order is above 0. Each NodeGroup is cast to
        /// IWCFObject&lt;EctdNodegroup&gt;, so any other implementation throws
        /// InvalidCastException.
        /// </summary>
        public double LastSortOrder
        {
            get
            {
                double lastSortOrder = 0;
                for (int i = 0; i < Count; i++)
                {
                    double sortOrderCat = ((IWCFObject<EctdNodegroup>)(this[i].NodeGroup)).DataModel.SortOrder ?? 0;
                    
                    if (sortOrderCat > lastSortOrder)
                        lastSortOrder = sortOrderCat;
                }
                return lastSortOrder;
            }
        }
    }
}

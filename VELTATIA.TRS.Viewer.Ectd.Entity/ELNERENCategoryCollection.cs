/*
 * A list of category entries with two lookups: an exact name-and-value test, and a
 * case-insensitive name search that returns every matching value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    /// <summary>
    /// Serialises as a list of ElnerenCategory items and keeps object references; the extra methods
    /// below are lookups only.
    /// </summary>
    [CollectionDataContract(Name = "ElnerenCategoryCollection", ItemName = "ElnerenCategory", IsReference = true)]
    public class ElnerenCategoryCollection : List<ElnerenCategory>
    {
        /// <summary>
        /// Compares both name and value case-sensitively, returns true at the first hit, and
        /// returns false for an empty list.
        /// </summary>
        public bool Contains(string categoryName, string categoryValue)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Name == categoryName && this[i].Value == categoryValue)
                    return true;
            }

            return false;
        }

        public string[] GetCategory(string category)
        {
            string value = "";
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Name.ToLower() == category.ToLower())
                {
                    value += this[i].Value + ", ";
                }
            }

            // Returns null when no name matched. Otherwise values "a" and "b" build "a, b, ", the
            // trims give "a, b", and the split yields "a" and " b", keeping the leading space.
            return value == "" ? null : value.Trim().Trim(',').Split(',');
        }
    }
}

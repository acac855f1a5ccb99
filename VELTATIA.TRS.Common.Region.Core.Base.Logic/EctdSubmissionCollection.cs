/*
 * Typed list of submissions over CollectionBase, returned by the submission queries. Every
 * accessor casts between IEctdSubmission and the base list, and GetFirst and GetLast return null
 * when the list is empty. IndexOf, Contains and Remove compare with Equals, which for
 * EctdSubmission matches by submission key.
 */
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using System.Collections;
using System.Collections.Generic;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class EctdSubmissionCollection : CollectionBase
    {
        /// <summary>
        /// Define Indexer.
        /// </summary>
        /// <param name="index">int</param>
        /// <returns>IEctdSubmission</returns>
        public IEctdSubmission this[int index]
        {
            get
            {
                return (IEctdSubmission)List[index];
            }
            set
            {
                List[index] = value;
            }
        }

        /// <summary>
        /// Add method
        /// </summary>
        /// <param name="value">IEctdSubmission</param>
        /// <returns>int</returns>
        public int Add(IEctdSubmission value)
        {
            return List.Add(value);
        }

        /// <summary>
        /// Adds items in the order the source enumerates them, so the SortedList values from
        /// GetForExplorer arrive in ascending key order. Any item that is not an IEctdSubmission
        /// throws InvalidCastException.
        /// </summary>
        public void AddRange(ICollection col)
        {
            foreach (IEctdSubmission item in col)
                List.Add(item);
        }
        /// <summary>
        /// Return the index.
        /// </summary>
        /// <param name="value">IEctdSubmission</param>
        /// <returns>int</returns>
        public int IndexOf(IEctdSubmission value)
        {
            return (List.IndexOf(value));
        }

        public IEctdSubmission GetFirst()
        {
            if (Count > 0)
                return this[0];
            else
                return null;
        }

        public IEctdSubmission GetLast()
        {
            if (Count > 0)
                return this[Count - 1];
            else
                return null;
        }

        public void Insert(int index, IEctdSubmission value)
        {
            List.Insert(index, value);
        }

        /// <summary>
        /// Remove a item.
        /// </summary>
        /// <param name="value">IEctdSubmission</param>
        public void Remove(IEctdSubmission value)
        {
            // Removes only the first equal item; for EctdSubmission that is the first item with
            // the same submission key.
            List.Remove(value);
        }

        public bool Contains(IEctdSubmission value)
        {
            return List.Contains(value);
        }
    }
}

using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    /// <summary>
    ///	Collectionclass	for instances of GrantedSubmission.
    /// </summary>
    public class GrantedSubmissionCollection : CollectionBase
    {
        /// <summary>
        /// Gets or sets the <see cref="IGrantedSubmission" /> at the specified index.
        /// </summary>
        /// <value>The <see cref="IGrantedSubmission" />.</value>
        public IGrantedSubmission this[int index]
        {
            // The getter casts to the concrete class, so an item of any other IGrantedSubmission
            // type throws on read.
            get { return (GrantedSubmission) List[index]; }
            set { List[index] = value; }
        }

        /// <summary>
        /// Adds the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Index.</returns>
        public int Add(IGrantedSubmission value)
        {
            return (List.Add(value));
        }

        /// <summary>
        /// Indexes the of.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Index.</returns>
        public int IndexOf(IGrantedSubmission value)
        {
            return (List.IndexOf(value));
        }

        /// <summary>
        /// Gets the first.
        /// </summary>
        /// <returns>IGrantedSubmission.</returns>
        public IGrantedSubmission GetFirst()
        {
            // Returns null when the list is empty, not an exception.
            if (Count > 0)
                return this[0];
            return null;
        }

        /// <summary>
        /// Gets the last.
        /// </summary>
        /// <returns>IGrantedSubmission.</returns>
        public IGrantedSubmission GetLast()
        {
            // Same as GetFirst: null when empty, otherwise the item at Count - 1.
            if (Count > 0)
                return this[Count - 1];
            return null;
        }

        /// <summary>
        /// Inserts the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="value">The value.</param>
        public void Insert(int index, IGrantedSubmission value)
        {
            List.Insert(index, value);
        }

        /// <summary>
        /// Removes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        public void Remove(IGrantedSubmission value)
        {
            List.Remove(value);
        }

        /// <summary>
        ///  Checks to see if a GrantedSubmission is in a array list.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns><c>true</c> if contains the specified value, otherwise <c>false</c>.</returns>
        public bool Contains(IGrantedSubmission value)
        {
            return (List.Contains(value));
        }
    }
}

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Collection of submissions
    /// </summary>
    public class SubmissionCollection : CollectionBase, IEnumerable<ISubmission>
    {
        // Explicit, so foreach over a SubmissionCollection keeps CollectionBase's enumerator.
        IEnumerator<ISubmission> IEnumerable<ISubmission>.GetEnumerator()
        {
            return InnerList.Cast<ISubmission>().GetEnumerator();
        }

        /// <summary>
        /// Gets or sets the <see cref="ISubmission"/> at the specified index.
        /// </summary>
        /// <value>
        /// The <see cref="ISubmission"/> at the specified index.
        /// </value>
        /// <param name="index">The index of the element</param>
        public ISubmission this[int index]
        {
            get
            {
                // The item is cast from the untyped inner list. An index outside 0..Count-1 throws
                // ArgumentOutOfRangeException.
                return (ISubmission)List[index];
            }
            set
            {
                List[index] = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="ISubmission"/> with the specified name.
        /// </summary>
        /// <value>
        /// The <see cref="ISubmission"/> with the specified name.
        /// </value>
        /// <param name="name">Name of the element.</param>
        public ISubmission this[string name]
        {
            get
            {
                // A linear scan with case-sensitive ==. The first submission with that name wins,
                // and null means no match.
                foreach (ISubmission param in List)
                    if (param.Name == name) return param;
                return null;
            }
            set
            {
                for (int i = 0; i < List.Count; i++)
                    if (((ISubmission)List[i]).Name == name) { List[i] = value; return; }
                List.Add(value);
            }
        }

        /// <summary>
        /// Adds the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        public int Add(ISubmission value)
        {
            // Returns the new index. CollectionBase rejects null, so Add(null) throws
            // ArgumentNullException; Insert behaves the same.
            return List.Add(value);
        }

        /// <summary>
        /// Finds the index of the given <see cref="ISubmission"/>
        /// </summary>
        /// <param name="value">The element to search for</param>
        /// <returns></returns>
        public int IndexOf(ISubmission value)
        {
            // Uses Equals, so the match is by reference unless the implementation overrides it.
            return List.IndexOf(value);
        }

        /// <summary>
        /// Gets the first <see cref="ISubmission"/> in this collection type
        /// </summary>
        /// <returns>A <see cref="ISubmission"/></returns>
        public ISubmission GetFirst()
        {
            // Returns null on an empty collection instead of throwing.
            if (Count > 0)
                return this[0];
            return null;
        }

        /// <summary>
        /// Gets the last <see cref="ISubmission"/> in this class.
        /// </summary>
        /// <returns></returns>
        public ISubmission GetLast()
        {
            if (Count > 0)
                return this[Count - 1];
            return null;
        }

        /// <summary>
        /// Gets the submission by the specified submissionID.
        /// </summary>
        /// <param name="submissionID">The submission identifier.</param>
        public ISubmission GetSubmission(long submissionID)
        {
            foreach (ISubmission s in List)
            {
                // A linear search; the first match by ID is returned, or null if there is none.
                if (s.ID == submissionID)
                    return s;
            }
            return null;
        }

        /// <summary>
        /// Inserts the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="value">The value.</param>
        public void Insert(int index, ISubmission value)
        {
            List.Insert(index, value);
        }

        /// <summary>
        /// Removes the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        public void Remove(ISubmission value)
        {
            // CollectionBase throws ArgumentException when the value is not in the collection.
            List.Remove(value);
        }

        /// <summary>
        /// Determines whether the specified value contains value.
        /// </summary>
        /// <param name="value">The value.</param>
        public bool Contains(ISubmission value)
        {
            return (List.Contains(value));
        }
    }
}

using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Collection class for ICustomStatus objects
    /// </summary>
    public class CustomStatusCollection : CollectionBase
    {
        public ICustomStatus this[int index]
        {
            get { return (ICustomStatus)List[index]; }
            set { List[index] = value; }
        }

        public int Add(ICustomStatus value)
        {
            return List.Add(value);
        }

        /// <summary>
        /// The first status with the given key, or null when none has it.
        /// </summary>
        public ICustomStatus GetByID(long id)
        {
            foreach (ICustomStatus status in List)
            {
                if (status.ID == id)
                    return status;
            }
            return null;
        }

        /// <summary>
        /// Orders the statuses by their own comparison (ICustomStatus is IComparable).
        /// </summary>
        public void Sort()
        {
            InnerList.Sort();
        }
    }
}

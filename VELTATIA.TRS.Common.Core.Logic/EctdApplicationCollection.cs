/*
 * Keeps eCTD applications in CollectionBase's untyped list and exposes them through typed members
 * that forward to that list.
 */
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// A list of eCTD applications.
    /// </summary>
    public class EctdApplicationCollection : CollectionBase
    {
        public IEctdApplication this[int index]
        {
            // The cast cannot fail for items added through Add.
            get { return (IEctdApplication)List[index]; }
            set { List[index] = value; }
        }

        public int Add(IEctdApplication value)
        {
            // Returns the index the new item got.
            return List.Add(value);
        }

        public void Remove(IEctdApplication value)
        {
            // CollectionBase throws ArgumentException when the value is not in the list.
            List.Remove(value);
        }

        public bool Contains(IEctdApplication value)
        {
            return List.Contains(value);
        }
    }
}

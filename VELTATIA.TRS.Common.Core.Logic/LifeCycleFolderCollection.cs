/*
 * A typed list of ILifeCycleFolder items built on CollectionBase. Every member forwards to the
 * inner List and casts on read, so index ranges, exceptions and equality are those of that list.
 * Nothing stops the same folder from being added twice.
 */
using System;
using System.Collections;
using System.Linq;

using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class LifeCycleFolderCollection : CollectionBase
    {
        /// <summary>
        /// 根据位置委托摸板结合集。
        /// </summary>
        public ILifeCycleFolder this[int index]
        {
            get
            {
                // The cast on read returns the stored ILifeCycleFolder; an index outside 0 to
                // Count - 1 throws from the inner list.
                return (ILifeCycleFolder)List[index];
            }
            set
            {
                List[index] = value;
            }
        }

        /// <summary>
        /// 得到第一个摸板结合集。
        /// </summary>
        public ILifeCycleFolder GetFirst()
        {
            // An empty collection yields null instead of throwing. With three items, GetFirst
            // reads index 0 and GetLast reads index 2.
            if (Count > 0)
                return this[0];
            else
                return null;
        }

        /// <summary>
        /// 得到最后一个摸板结合集。
        /// </summary>
        public ILifeCycleFolder GetLast()
        {
            if (Count > 0)
                return this[Count - 1];
            else
                return null;
        }

        /// <summary>
        /// 添加摸板到生命周期结合集。
        /// </summary>
        /// <param name="value">摸板委托</param>
        public int Add(ILifeCycleFolder value)
        {
            // Returns the position the item was stored at, which is the new last index.
            return List.Add(value);
        }

        /// <summary>
        /// 它返回一个指定的摸板在生命周期结合集的索引。
        /// </summary>
        /// <param name="value">摸板委托</param>
        public int IndexOf(ILifeCycleFolder value)
        {
            // Returns -1 when the item is absent; matching uses the items' Equals.
            return List.IndexOf(value);
        }

        /// <summary>
        /// 插入摸板在生命周期结合集。
        /// </summary>
        /// <param name="index">位置索引</param>
        /// <param name="value">摸板委托</param>
        public void Insert(int index, ILifeCycleFolder value)
        {
            List.Insert(index, value);
        }

        /// <summary>
        /// 删除摸板从生命周期结合集。
        /// </summary>
        /// <param name="value">摸板委托</param>
        public void Remove(ILifeCycleFolder value)
        {
            // Removes only the first match, and CollectionBase throws ArgumentException when the
            // value is not in the list.
            List.Remove(value);
        }

        /// <summary>
        /// 检查有没有摸版在生命周期结合集。
        /// </summary>
        /// <param name="value">生命周期委托</param>
        public bool Contains(ILifeCycleFolder value)
        {
            return List.Contains(value);
        }
    }
}

using System;
using System.Collections;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
	/// <summary>
	/// NodeGroupCollection contains the child node groups of a node group, in list order.
	/// </summary>
	public class NodeGroupCollection : CollectionBase
	{
		public INodeGroup this[int index]
		{
			get { return (INodeGroup)List[index]; }
			set { List[index] = value; }
		}

		public int Add(INodeGroup value)
		{
			return List.Add(value);
		}

		public void Insert(int index, INodeGroup value)
		{
			List.Insert(index, value);
		}

		/// <summary>
		/// Removes the first entry that is the specified node group.
		/// </summary>
		public void Remove(INodeGroup value)
		{
			List.Remove(value);
		}

		/// <summary>
		/// Orders the node groups by the key the function gives (default string order); the caller
		/// may add ThenBy for ties.
		/// </summary>
		public IOrderedEnumerable<INodeGroup> GetSortedNodeGroups(Func<INodeGroup, string> keySelector)
		{
			return List.Cast<INodeGroup>().OrderBy(keySelector);
		}
	}
}

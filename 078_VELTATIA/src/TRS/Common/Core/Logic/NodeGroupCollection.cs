using System;
using System.Collections;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
	/// <summary>
	/// NodeGroupCollection contains the child node groups of a node group, in list order.
	/// </summary>
	public class NodeGroupCollection : ArrayList
	{
		/// <summary>
		/// Gets the node group at the specified index.
		/// </summary>
		public new INodeGroup this[int index]
		{
			get { return (INodeGroup)base[index]; }
			set { base[index] = value; }
		}

		/// <summary>
		/// Adds the specified node group.
		/// </summary>
		public int Add(INodeGroup value)
		{
			return base.Add(value);
		}

		/// <summary>
		/// Removes the first entry that is the specified node group.
		/// </summary>
		public void Remove(INodeGroup value)
		{
			base.Remove(value);
		}

		/// <summary>
		/// Orders the node groups by the key the function gives (default string order); the caller
		/// may add ThenBy for ties.
		/// </summary>
		public IOrderedEnumerable<INodeGroup> GetSortedNodeGroups(Func<INodeGroup, string> keySelector)
		{
			return this.Cast<INodeGroup>().OrderBy(keySelector);
		}
	}
}

/*
 * Creates nodes through two injected delegates, one that also takes a parent; each overload
 * returns null for a null folder without calling its delegate.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using System;
using Unity;
using Unity;
using INode = VELTATIA.TRS.eCTD.Core.Interface.Agents.INode;

namespace VELTATIA.TRS.eCTD.Core.Base.Agents
{
	public class NodeFactory {
		
		[Dependency]
		public Func<INode, IFolderObject, INode> CreateNodeWithParent { get; set; }

		[Dependency]
		public System.Func<IFolderObject, INode> CreateNode { get; set; }

		#region Class Methods

		/// <summary>
		/// Node.GetChildren calls this overload, passing itself as the parent.
		/// </summary>
		public virtual INode Create(INode parent, IFolderObject folder)
		{
			if (folder == null) return null;
			return CreateNodeWithParent(parent, folder);
		}

		public virtual INode Create(IFolderObject folder)
		{
			if (folder == null) return null;
			return CreateNode(folder);
		}

		#endregion
	}
}

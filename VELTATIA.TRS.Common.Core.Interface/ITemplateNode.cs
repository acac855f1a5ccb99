/*
 * Read-only view of one node in a template tree. It gives the node's identity, folder type and
 * permitted kinds of content, and links up to its parent, down to its children and to its
 * template.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Interface
{
	public interface ITemplateNode
	{
		#region Properties

		string Name { get; }
		string Title { get; }
		string Id { get; }
		FolderType Type { get; }
		bool CanHaveLeaf { get; }
		bool CanHaveElneren { get; }
		bool CanHaveLabel { get; }
		bool CanHaveNodeExtension { get; }
		bool CanHaveCustomFolder { get; }
		bool Visible { get; }
		string LeafPath { get; }
		string FileName { get; }
		ITemplateNode Parent { get; }
		ITemplateNode[] ChildNodes { get; }
		ITemplate Template { get; }

		#endregion
	}
}

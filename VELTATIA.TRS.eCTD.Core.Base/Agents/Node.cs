/*
 * Presents a folder object as a tree node whose name and leaf and extension flags come from the
 * folder. Template, Children, Aliases and Properties are computed on first read and kept. Children
 * come from a walk over subfolders that dissolves plain Folder containers into the node groups
 * attached to them and turns every other subfolder into a child through NodeFactory. Aliases pair
 * the folder name with the element name mapped to the folder's template node ID. SelectNode uses
 * them, together with property compatibility, to match a node against these children.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

using log4net;
using System.Reflection;
using Unity;
using Unity;

using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using System.Xml.XPath;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Logging.LogEntry;
using INode = VELTATIA.TRS.eCTD.Core.Interface.Agents.INode;
using ITemplate = VELTATIA.TRS.eCTD.Core.Interface.Agents.ITemplate;
using INodeGroup = VELTATIA.TRS.Common.Core.Interface.INodeGroup;

namespace VELTATIA.TRS.eCTD.Core.Base.Agents
{
	public class Node : INode
	{
		#region Dependency Declartion

		[Dependency]
		public Func<IEctdTemplate, ITemplate> GetTemplate { get; set; }
		#endregion

		#region Class Properties

		protected IFolderObject _folder = null;
		protected INode _parent = null;
		protected ITemplate _template = null;
		protected IEnumerable<INode> _children = null;
		protected string[] _aliases = null;
		private IPropertyCollection _properties = null;

		public virtual ITemplate Template
		{
			get
			{
				if (_template == null && (GetTemplate != null))
					_template = GetTemplate(_folder.NodeGroup.Template);
				return _template;
			}
		}

		#endregion

		#region Constructor

		[Dependency]
		public Func<NodeFactory> NodeFactory { get; set; }

		[Dependency]
		public Func<MetaDataCollection, IPropertyCollection> CreatePropertyCollection { get; set; }

		public Node(IFolderObject folder)
		{
			if (folder == null) throw new ArgumentNullException("folder");
			_folder = folder;
		}

		public Node(INode parent, IFolderObject folder)
			: this(folder)
		{
			_parent = parent;
		}

		#endregion

		#region Class Methods

		public virtual string Name
		{
			get { return _folder.Name; }
		}

		/// <summary>
		/// Children sharing an alias with the given node are candidates. A single candidate is
		/// returned without checking properties; with several, the first whose properties are
		/// compatible wins. For example, if two match and only the second is compatible, the second
		/// is returned. If there are no candidates or none is compatible, the result is null.
		/// </summary>
		public virtual INode SelectNode(INode node)
		{
			List<INode> found = Children.Where(x => StringHelper.EqualsAny(x.Aliases, node.Aliases)).ToList();
			int length = found.Count;
			if (length == 1) return found[0];
			for (int i = 0; i < length; i++)
			{
				bool isCompatible = found[i].Properties.IsCompatible(node.Properties);
				if (isCompatible)
				{
					return found[i];
				}
			}
			if (Log.IsDebugEnabled) Log.Debug("select node failed");
			return null;
		}

		public virtual bool CanHaveLeaf
		{
			get { return _folder.CanHaveLeaf; }
		}

		public virtual bool CanHaveNodeExtension
		{
			get { return _folder.CanHaveNodeExtension; }
		}

		/// <summary>
		/// For a Folder-type subfolder, the node groups under NodeGroups whose ParentTemplateNodeID
		/// equals the subfolder's TemplateNodeID are expanded recursively from their root folders.
		/// Node groups under Children are tried only when none matched. Nodes found this way still
		/// get this node as their parent.
		/// </summary>
		protected virtual IEnumerable<INode> GetChildren(IFolderObject folder)
		{
			List<INode> children = new List<INode>();
			foreach (IFolderObject child in folder.SubFolders)
			{
				if (child.FolderType == Common.Data.Interface.Enums.FolderType.Folder)
				{
					// process non documents containers
					bool match = false;
					foreach (INodeGroup nodeGroup in child.NodeGroup.NodeGroups)
					{
						if (StringHelper.Equals(nodeGroup.ParentTemplateNodeID, child.TemplateNodeID, true, true, true))
						{
							match = true;
							children.AddRange(GetChildren(nodeGroup.RootFolder));
						}
					}
					if (!match)
					{
						foreach (INodeGroup nodeGroup in child.NodeGroup.Children)
						{
							if (StringHelper.Equals(nodeGroup.ParentTemplateNodeID, child.TemplateNodeID, true, true, true))
								children.AddRange(GetChildren(nodeGroup.RootFolder));
						}
					}
				}
				else children.Add(NodeFactory().Create(this, child));
			}
			return children;
		}

		public virtual IEnumerable<INode> Children
		{
			get
			{
				if (_children == null) _children = GetChildren(_folder);
				return _children;
			}
		}

		public virtual string[] Aliases
		{
			get
			{
				// An empty name gives an empty array. Any failure in the mapping lookup is logged
				// and leaves only the name, and that result is kept too.
				if (_aliases == null)
				{
					List<string> list = new List<string>();
					string name = Name;
					if (StringHelper.IsNullOrEmpty(name)) {/* no-op*/}
					else
					{
						list.Add(name);
						try
						{
							string mapped = "";
							mapped = Template.Mappings.GetElementName(_folder.TemplateNodeID);
							if (StringHelper.IsNullOrEmpty(mapped)) {/* no-op*/}
							else list.Add(mapped);
						}
						catch (Exception ex)
						{
							Log.Error(string.Format("Failed to get element name for '{0}'.", name), ex);
						}
					}
					_aliases = list.ToArray();
				}
				return _aliases;
			}
		}

		public virtual IPropertyCollection Properties
		{
			get
			{
				if (_properties == null)
				{
					INodeGroup nodeGroup = _folder.NodeGroup;
					// If the node group's properties are not a MetaDataCollection, the factory
					// receives null.
					_properties = CreatePropertyCollection(nodeGroup.Properties as MetaDataCollection);
				}
				return _properties;
			}
		}

		public virtual INode Parent
		{
			// A null ParentFolder makes the factory return null, which is not stored, so the
			// lookup is tried again on each read.
			get { return _parent ?? (_parent = NodeFactory().Create(_folder.ParentFolder)); }
		}
		private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		#endregion
	}
}

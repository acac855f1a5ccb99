using System;
using System.Collections;
using System.Linq;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.eCTD.Core.Base
{
    /// <summary>
    /// Shows the metadata of a submission as a tree of summary nodes: one node per metadata node
    /// group, titled after its template, with one child per metadata value. The packages say
    /// which groups the tree starts from (PopulateMetadata) and how a value reads.
    /// </summary>
    public abstract class SummaryView
    {
        protected const string MetadataCategory = "METADATA";
        protected const string NodeGroupCategory = "NODEGROUP";

        [Dependency]
        public Func<IMetaData> GetMetaData { get; set; }

        [Dependency]
        public IMetadataVariable MetadataVariable { get; set; }

        protected ITemplateNodeId _templateNodeId;

        protected virtual ITemplateNodeId TemplateNodeId => _templateNodeId;

        /// <summary>
        /// The tree of the metadata under the given root node group.
        /// </summary>
        public abstract Interface.ISummaryNode PopulateMetadata(INodeGroup ngRoot);

        /// <summary>
        /// The metadata of several submissions in one tree, each submission's groups merged into
        /// the nodes of the same title.
        /// </summary>
        public virtual Interface.ISummaryNode DisplayCummulativeMetaData(CollectionBase submissions)
        {
            Interface.ISummaryNode root = new SummaryNode();
            foreach (ISubmission submission in submissions)
            {
                INodeGroup ngRoot = submission?.RootNodeGroup;
                if (ngRoot == null) continue;
                foreach (INodeGroup ng in ngRoot.SortedByTemplateTitleSortOrder.Where(IsShown))
                {
                    GetMetaDataRecursive(ng, null, root);
                }
            }
            return root;
        }

        /// <summary>
        /// Adds the node of a group, then walks its metadata and node-group children. Extension
        /// groups are left out with their whole subtree.
        /// </summary>
        public virtual void GetMetaDataRecursive(INodeGroup nodeGroup, Interface.ISummaryNode parentNode, Interface.ISummaryNode root)
        {
            Interface.ISummaryNode metadataNode = DisplayMetadata(nodeGroup, parentNode, root);
            foreach (INodeGroup child in nodeGroup.SortedByTemplateTitleSortOrder)
            {
                if (child.IsNodeExtension) continue;
                if (IsShown(child)) GetMetaDataRecursive(child, metadataNode, root);
            }
        }

        /// <summary>
        /// The node of a group, put under the parent (or the root when there is none); a node of
        /// the same title already there is reused. Each metadata value of the group is added to it.
        /// </summary>
        public virtual Interface.ISummaryNode DisplayMetadata(INodeGroup nodeGroup, Interface.ISummaryNode parentNode, Interface.ISummaryNode root)
        {
            Interface.ISummaryNode owner = parentNode ?? root;
            string title = nodeGroup.Template?.Title;
            Interface.ISummaryNode metadataNode = owner.Nodes.FirstOrDefault(x => x.Tag == null && x.Text == title);
            if (metadataNode == null)
            {
                metadataNode = new SummaryNode { Text = title, Parent = owner };
                owner.Nodes.Add(metadataNode);
            }

            foreach (IMetaData metadata in nodeGroup.Properties)
            {
                if (string.Compare(metadataNode.Text, metadata.Name, StringComparison.OrdinalIgnoreCase) == 0)
                    GetMetaDataByNodeGroupTitle(metadata, metadataNode, nodeGroup);
                else if (metadata.IsAttribute())
                    GetMetaDataByAttribute(metadata, metadataNode, nodeGroup);
                else
                    GetMetaDataByDefault(metadata, metadataNode, nodeGroup);
            }
            return metadataNode;
        }

        /// <summary>
        /// A value named like its group is shown in the group's own text, e.g. "Substance : X".
        /// </summary>
        public virtual void GetMetaDataByNodeGroupTitle(IMetaData metadata, Interface.ISummaryNode metadataNode, INodeGroup nodeGroup)
        {
            metadataNode.Text += " : " + metadata.Value;
        }

        /// <summary>
        /// An attribute is shown in brackets after the group's text.
        /// </summary>
        public virtual void GetMetaDataByAttribute(IMetaData metadata, Interface.ISummaryNode metadataNode, INodeGroup nodeGroup)
        {
            metadataNode.Text += $" [{metadata.Name} : {metadata.Value}]";
        }

        /// <summary>
        /// Any other value becomes a child node; nothing is added when it has no text.
        /// </summary>
        public virtual void GetMetaDataByDefault(IMetaData metadata, Interface.ISummaryNode metadataNode, INodeGroup nodeGroup)
        {
            SummaryNode node = GetMetaDataByDescription(metadata, metadataNode, nodeGroup);
            if (node == null) return;
            node.Tag = metadata;
            node.Parent = metadataNode;
            metadataNode.Nodes.Add(node);
        }

        /// <summary>
        /// The node that shows one value, as "name : value".
        /// </summary>
        protected virtual SummaryNode GetMetaDataByDescription(IMetaData metadata, Interface.ISummaryNode metadataNode, INodeGroup nodeGroup)
        {
            return new SummaryNode { Text = metadata.Name + " : " + metadata.Value };
        }

        protected virtual bool IsShown(INodeGroup nodeGroup)
        {
            string category = nodeGroup.Template?.Category;
            return category == MetadataCategory || category == NodeGroupCategory;
        }
    }
}

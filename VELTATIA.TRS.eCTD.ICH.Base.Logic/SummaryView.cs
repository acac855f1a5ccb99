/*
 * Builds the tree for a summary view of metadata. PopulateMetadata makes an untitled root and adds
 * a titled branch for each section whose template ID has children under the given root: drug
 * substances, drug products, the 3.2.A appendix (only when the new appendix template applies),
 * indications and novel excipients. GetMetaDataRecursive walks each child. It takes a node from
 * the inherited DisplayMetadata, adds a default appendix folder line where needed, then descends
 * into qualifying children. GetMetaDataByDefault adds "name : value" leaves. The framework logic
 * factory and the appendix checker are set by Unity property injection.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.Common.ICH.Base.Logic;
using Unity;
using VELTATIA.TRS.eCTD.ICH.Base.Interface;
using System;
using System.Linq;
using VELTATIA.TRS.eCTD.Core.Base;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    public abstract class SummaryView : VELTATIA.TRS.eCTD.Core.Base.SummaryView, VELTATIA.TRS.eCTD.ICH.Base.Interface.ISummaryView
    {
        #region Properties 
        /// <summary>
        /// A factory rather than an instance, so each use below calls the delegate again to get a
        /// FrameworkCommon.
        /// </summary>
        [Dependency]
        public Func<FrameworkCommon> GetICHFrameworkCommonLogic
        {
            get;
            set;
        }

        protected override ITemplateNodeId TemplateNodeId
        {
            get
            {
                // Created on first read and then reused for every later read.
                if (_templateNodeId == null)
                {
                    _templateNodeId = new TemplateNodeId();
                }

                return _templateNodeId;
            }
        }

        [Dependency]
        public IAppendix32A Appendix32AInstance { get; set; }


        #endregion

        #region Interface Methods
        public override ISummaryNode PopulateMetadata(INodeGroup ngRoot)
        {
            // Sections appear in the fixed order below, and a branch is added only when its
            // template ID has children. If no section matches, the returned root has no nodes.
            SummaryNode tree = new SummaryNode();
            NodeGroupCollection children;

            children =
                ngRoot.FindChildrenByTemplateNodeID(TemplateNodeId.IchM32S) as NodeGroupCollection;
            if (children.Count > 0)
            {
                var drugSubstancesNode =
                    new SummaryNode() { Text = "Drug Substances" };
                tree.Nodes.Add(drugSubstancesNode);

                foreach (INodeGroup child in children)
                {
                    GetMetaDataRecursive(child, drugSubstancesNode, tree);
                }
            }

            children =
                ngRoot.FindChildrenByTemplateNodeID(TemplateNodeId.IchM32P) as NodeGroupCollection;
            if (children.Count > 0)
            {
                var drugProducts =
                       new SummaryNode() { Text = "Drug Products" };
                tree.Nodes.Add(drugProducts);

                foreach (INodeGroup child in children)
                {
                    GetMetaDataRecursive(child, drugProducts, tree);
                }
            }

            // This is the only section gated by a template check. When IsNew32ATemplate is false,
            // the IchM32A1 children are not shown at all.
            if (Appendix32AInstance.IsNew32ATemplate())
            {
                children =
                    ngRoot.FindChildrenByTemplateNodeID(TemplateNodeId.IchM32A1) as NodeGroupCollection;
                if (children.Count > 0)
                {
                    var appendixBlock =
                        new SummaryNode() { Text = "3.2.A. Appendix Metadata" };
                    tree.Nodes.Add(appendixBlock);
                    foreach (INodeGroup child in children)
                    {
                        GetMetaDataRecursive(child, appendixBlock, tree);
                    }
                }
            }

            //Get Indications
            children =
                ngRoot.FindChildrenByTemplateNodeID(TemplateNodeId.IchM535) as NodeGroupCollection;
            if (children.Count > 0)
            {
                var Indications =
                       new SummaryNode() { Text = "Indications" };
                tree.Nodes.Add(Indications);

                foreach (INodeGroup child in children)
                {
                    GetMetaDataRecursive(child, Indications, tree);
                }
            }

            //Get Excipients
            children =
                ngRoot.FindChildrenByTemplateNodeID(TemplateNodeId.IchM32A3) as NodeGroupCollection;
            // Children of IchM32A3 are shown under the "Novel Excipients" heading.
            if (children.Count > 0)
            {
                var novelExcipients =
                       new SummaryNode() { Text = "Novel Excipients" };
                tree.Nodes.Add(novelExcipients);

                foreach (INodeGroup child in children)
                {
                    GetMetaDataRecursive(child, novelExcipients, tree);
                }
            }

            return tree;
        }
        #endregion

        #region OverRides

        /// <summary>
        /// The same root is passed unchanged down every level, while parentNode becomes each
        /// level's metadata node.
        /// </summary>
        public override void GetMetaDataRecursive(INodeGroup nodeGroup, ISummaryNode parentNode, ISummaryNode root)
        {
            ISummaryNode metadataNode = DisplayMetadata(nodeGroup, parentNode, root);

            // Runs before the children are walked, so a default folder line sits ahead of the
            // child branches in this node's list.
            SupplementApendixMetadata(nodeGroup, metadataNode);

            foreach (INodeGroup child in nodeGroup.SortedByTemplateTitleSortOrder)
            {
                // Skipping an extension also skips everything beneath it.
                if (child.IsNodeExtension)
                    continue;

                // Children in other categories are left out together with their whole subtree.
                if ((child.Template.Category == "METADATA" || child.Template.Category == "NODEGROUP"))
                    GetMetaDataRecursive(child, metadataNode, root);
            }
        }

        public override void GetMetaDataByDefault(IMetaData metadata, ISummaryNode metadataNode, INodeGroup nodeGroup)
        {
            // The folder call runs for every metadata item, including the inherited flag that is
            // hidden just after. A true result means the framework logic has taken over this item,
            // so no plain leaf is added.
            var IsappendixFolderExist = GetICHFrameworkCommonLogic().AddApendixMetadataFolder(nodeGroup, metadata, metadataNode);
            // don't show in summary view metadata where "isInherited=true"
            if (IsappendixFolderExist || metadata.Name == MetadataVariable.MetaDataIsInherited)
            {
                return;
            }

            // For example, a name "Form" with value "Tablet" gives the text "Form : Tablet".
            var childNode = new SummaryNode()
            {
                Text = metadata.Name + " : " + metadata.Value,
                Parent = metadataNode
            };

            metadataNode.Nodes.Add(childNode);
        }
        #endregion

        /// <summary>
        /// Acts only on node groups whose parent template ID is IchM32A1, and does nothing if the
        /// appendix folder name already has a value. For the template "ich-m3-2-a-1 (2)" without a
        /// product folder name, it shows the default product folder name. For "ich-m3-2-a-1"
        /// without a substance folder name, it shows the default substance folder name.
        /// </summary>
        public virtual void SupplementApendixMetadata(INodeGroup nodeGroup, ISummaryNode metadataNode)
        {
            var metaDataCollection = nodeGroup.Properties as MetaDataCollection;
            if (nodeGroup.DataModel.ParentTemplateNodeId == TemplateNodeId.IchM32A1)
            {
                var metaDataFolder = !StringHelper.IsNullOrEmpty(metaDataCollection.GetMetaDataValue(MetadataVariable.Appendix32AMetadataFolderName), true);
                if (metaDataFolder)
                {
                    return;
                }
                var productMetadataFolder = !StringHelper.IsNullOrEmpty(metaDataCollection.GetMetaDataValue(MetadataVariable.ProductMetadataFolderName), true);
                var subMetadataFolder = !StringHelper.IsNullOrEmpty(metaDataCollection.GetMetaDataValue(MetadataVariable.SubstanceMetadataFolderName), true);
                var appendixMetadataFolderName = string.Empty;
                if (!metaDataFolder && nodeGroup.Template.Name == "ich-m3-2-a-1 (2)" && !productMetadataFolder)
                {
                    appendixMetadataFolderName = GetICHFrameworkCommonLogic().GetDefaultProdApendixMetadataFolderName(nodeGroup);
                }
                else if (!metaDataFolder && nodeGroup.Template.Name == "ich-m3-2-a-1" && !subMetadataFolder)
                {
                    appendixMetadataFolderName = GetICHFrameworkCommonLogic().GetDefaultSubstanceApendixMetadataFolderName(nodeGroup);
                }
                // Any other template name leaves the name empty, so no line is added.
                if (!StringHelper.IsNullOrEmpty(appendixMetadataFolderName, true))
                {
                    var childNode = new SummaryNode()
                    {
                        Text = MetadataVariable.Appendix32AMetadataFolderName + " : " + appendixMetadataFolderName,

                    };

                    // Matching on text keeps the same folder line from being added twice to one
                    // node.
                    if (metadataNode.Nodes.FirstOrDefault(t => t.Text == childNode.Text) == null)
                        metadataNode.Nodes.Add(childNode);
                }
            }
        }
    }
}

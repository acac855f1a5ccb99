using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using log4net;
using LogManager = log4net.LogManager;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Comparers;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Framework.Logic;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.eCTD.Core.Interface;
using Unity;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    public abstract class SummaryView : Region.Core.Base.Logic.SummaryView
    {
        protected abstract string RegionalVersion { get; }
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected abstract void DisplayMetadataFromOlderVersion(ISummaryNode metadataTree, ISubmission inheritedSubmission);

        #region <<Main Methods>>

        [Dependency]
        public Func<EctdCommon> GetEctdCommon { get; set; }

        /// <summary>
        /// Display cumulative metadata from a list of submissions.
        /// Each submission can be from different versions of regional eCTD.
        /// </summary>
        public override ISummaryNode DisplayCummulativeMetaData(CollectionBase submissions)
        {
            ISummaryNode metadataTree = new SummaryNode();
            INodeGroup regionalAdminNodeGroup = null;
            SubmissionCollection submissionCollection = (SubmissionCollection)submissions;
            // Submissions are merged into one tree in collection order, so a later submission adds
            // to the nodes an earlier one created rather than starting a new branch.
            for (int i = 0; i < submissionCollection.Count; i++)
            {
                ISubmission inheritedSubmission = submissionCollection[i];
                StringVersionNumberComparer<byte> comparer = new StringVersionNumberComparer<byte>();
                // The comparer reads both strings as dotted version numbers, so a submission whose
                // region version is lower than RegionalVersion goes to the older-version display
                // instead of the template-driven path.
                if (comparer.Compare(RegionalVersion, inheritedSubmission.RegionVersion) > 0)
                {
                    DisplayMetadataFromOlderVersion(metadataTree, inheritedSubmission);
                }
                else
                {
                    regionalAdminNodeGroup = GetRegionalAdminNodeGroup(inheritedSubmission);

                    // Only node groups whose template category is METADATA are walked; a missing
                    // admin group or any other category adds nothing for that submission.
                    if (regionalAdminNodeGroup != null && regionalAdminNodeGroup.Template.Category == "METADATA")
                    {
                        GetMetaDataRecursive(regionalAdminNodeGroup, null, metadataTree);
                    }
                }

            }

            return metadataTree;
        }

        protected override SummaryNode GetMetaDataByDescription(IMetaData metadata, ISummaryNode metadataNode, INodeGroup nodeGroup)
        {
            string description = TitleNodeMetadata(metadata, nodeGroup);
            // Returns null when no description is found, and the caller then adds no node.
            return (description != null ? new SummaryNode { Text = description, Parent = metadataNode } : null);
        }

        public override void GetMetaDataByDefault(IMetaData metadata, ISummaryNode metadataNode, INodeGroup nodeGroup)
        {
            if (metadataNode == null)
                return;

            ISummaryNode node = GetMetaDataByDescription(metadata, metadataNode, nodeGroup);

            // The index only matters once a node exists; with no description the tree stays
            // unchanged.
            int index = metadataNode.Nodes.Count;
            if (node != null)
            {
                index = GetInsertIndex(metadataNode.Nodes, metadata);
                node.Tag = metadata;
                node.Parent = metadataNode;
                metadataNode.Nodes.Insert(index, node);
            }

        }
        #endregion

        #region <<Metadata Display Methods>>
        public override ISummaryNode DisplayMetadata(INodeGroup nodeGroup, ISummaryNode parentNode, ISummaryNode root)
        {
            ISummaryNode metadataNode = new SummaryNode()
            {
                Text = GetSummaryTitleFromTemplateTitle(nodeGroup.Template.Title),
            };

            // With no parent, the first node under root is reused, so every top-level group from
            // every submission shares a single root child whatever its title.
            if (parentNode == null)
            {
                if (!root.Nodes.Any())
                {
                    metadataNode.Parent = root;
                    root.Nodes.Add(metadataNode);
                }
                else
                {
                    metadataNode = root.Nodes.FirstOrDefault();
                }
            }
            else
            {
                metadataNode.Parent = parentNode;
                // Nodes are matched by display text, so two groups whose templates give the same
                // title merge into one node.
                ISummaryNode existedMetadataNode = parentNode.Nodes.FirstOrDefault(x => x.Text == metadataNode.Text);
                if (existedMetadataNode != null)
                {
                    metadataNode = existedMetadataNode;
                }
                else
                {
                    parentNode.Nodes.Add(metadataNode);
                }
            }
            IList<string> multipleInstanceField = ((MetadataVariable)MetadataVariable).MultipleFieldsMetadata;
            foreach (IMetaData metadata in nodeGroup.Properties)
            {

                IEnumerable<ISummaryNode> metaNodes =
                    metadataNode.Nodes.Where(x => x.Tag != null && x.Tag.Name == metadata.Name);

                if (metaNodes.Any())
                {
                    // A property already shown is skipped unless its name is listed as a
                    // multiple-instance field and its value is new; such fields get one node per
                    // distinct value, while the others keep the first value seen.
                    if (!multipleInstanceField.Contains(metadata.Name) || metaNodes.Any(x => x.Tag.Value == metadata.Value))
                    {
                        continue;
                    }
                }

                // A property named like its own group title is shown through the title handler,
                // not as a separate child.
                if (String.Compare(metadataNode.Text, metadata.Name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    GetMetaDataByNodeGroupTitle(metadata, metadataNode, nodeGroup);
                    continue;
                }

                if (metadata.IsAttribute())
                {
                    GetMetaDataByAttribute(metadata, metadataNode, nodeGroup);
                    continue;
                }

                // Default display option for metadata
                GetMetaDataByDefault(metadata, metadataNode, nodeGroup);
            }

            return metadataNode;
        }

        protected virtual string GetSummaryTitleFromTemplateTitle(string templateTitle)
        {
            return templateTitle;
        }

        protected virtual string GetMetadataDescription(string metadataName, string metadataCode, string version)
        {
            string description = metadataCode;
            var values = GetMetaData().GetDescriptiveMetaData(metadataName, MetadataFile, version).Cast<DescriptiveObject>();
            var result = values?.FirstOrDefault(t => t.Name == metadataCode);

            if (result == null)
            {
                Log.Info("Unable to find Metadata description with Metadata name: " + metadataName + ", code: " + metadataCode);
            }

            // If no description matches the code, the raw code is shown.
            description = result?.ToString() ?? metadataCode;

            return description;
        }

        protected virtual string GetMetadataDescriptionFromNodeGroup(INodeGroup nodeGroup, string metadataName, string metadataVersionName, string metadataCode)
        {
            string version = nodeGroup.Properties.Cast<IMetaData>().FirstOrDefault(t => t.Name == metadataVersionName)?.Value;
            // A missing version property, or a version with no descriptive entries, falls back to
            // the latest version that holds this code.
            if (String.IsNullOrEmpty(version) || GetMetaData().GetDescriptiveMetaData(metadataName, MetadataFile, version).Count == 0)
            {
                Log.Info($"Unable to find Metadata version with Metadata name: {metadataName}, code: {metadataCode}, NodeGroup: {nodeGroup.ID}");
                version = GetMetaData().GetLastVersionOfMetaData(metadataName, metadataCode, MetadataFile);
            }

            // An empty string is returned rather than null, so the caller still creates a node
            // with empty text.
            if (String.IsNullOrEmpty(version))
                return String.Empty;

            return GetMetadataDescription(metadataName, metadataCode, version);
        }

        protected virtual string MetadataFile { get; }

        protected virtual int GetInsertIndex(ISummaryNodeList nodes, IMetaData metadata)
        {
            if (nodes == null) return 0;
            int index = nodes.Count;
            // Scans from the end and keeps the lowest position of any node that should sort after
            // the new one. For example, with tagged sort orders 1, 3, 5 and a new order of 2, the
            // result is 1. Untagged nodes are ignored, and if nothing sorts later the node is
            // appended.
            for (int i = (nodes.Count - 1); i >= 0; i--)
            {
                ISummaryNode node = nodes[i];
                if (node.Tag != null)
                {
                    long metadataSortOrder = MetadataVariable.GetMetadataSortOrder(node.Tag.Name);
                    long metadatasortOrder = MetadataVariable.GetMetadataSortOrder(metadata.Name);

                    // Equal metadata sort orders fall back to the owning node group's sort order;
                    // full ties insert after the existing node.
                    if (metadatasortOrder < metadataSortOrder || (metadatasortOrder == metadataSortOrder && metadata.NodeGroup.SortOrder < node.Tag.NodeGroup.SortOrder))
                    {
                        index = i;
                    }
                }
            }

            return index;
        }
        #endregion
    }
}

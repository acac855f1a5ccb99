/*
 * Builds summary trees of regional metadata for display. PopulateMetadata takes the metadata node
 * groups under a root, and DisplayCummulativeMetaData takes a cumulative regional node group built
 * from several submissions. Both pass their groups to the inherited GetMetaDataRecursive, which
 * fills a fresh root SummaryNode. Metadata codes are turned into readable text by looking up
 * descriptive metadata in the file named by MetadataFileName. NewSequenceNumber must be set before
 * DisplayCummulativeMetaData is called.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.WCF.DB.Objects;
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Unity;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    public abstract partial class SummaryView : eCTD.Core.Base.SummaryView, Interface.ISummaryView
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Every descriptive metadata lookup in this class uses this name, so overriding it changes
        /// where code descriptions come from.
        /// </summary>
        public virtual string MetadataFileName
        {
            get
            {
                return "m1-administrative-information-and-prescribing-information";
            }
        }

        [Dependency]
        public Func<ISubmission> SubmissionInstance { get; set; }

        public override eCTD.Core.Interface.ISummaryNode PopulateMetadata(INodeGroup ngRoot)
        {
            eCTD.Core.Base.SummaryNode summaryNode = new SummaryNode();

            // Only direct children of ngRoot are visited, in template title sort order. The
            // category match here is case-sensitive.
            foreach (var ng in ngRoot.SortedByTemplateTitleSortOrder.Where(ng => ng.Template.Category == "METADATA"))
            {
                GetMetaDataRecursive(ng, null, summaryNode);
            }

            return summaryNode;
        }

        public override void GetMetaDataByDefault(IMetaData metadata, eCTD.Core.Interface.ISummaryNode metadataNode, INodeGroup nodeGroup)
        {
            // GetMetaDataByDescription may return null. In that case this metadata adds no node.
            eCTD.Core.Base.SummaryNode node = GetMetaDataByDescription(metadata, metadataNode, nodeGroup);
            if (node != null)
            {
                // The node keeps the IMetaData it came from as its Tag, and it is linked to its
                // parent in both directions.
                node.Tag = metadata;
                node.Parent = metadataNode;
                metadataNode.Nodes.Add(node);
            }
        }

        /// <summary>
        /// Searches two levels: first the root's REGIONAL-category groups, then their children. It
        /// returns the first child that matches, or null if none does.
        /// </summary>
        public virtual INodeGroup GetRegionalAdminNodeGroup(ISubmission submission)
        {
            foreach (INodeGroup nodeGroup in submission.RootNodeGroup.NodeGroups)
            {
                if (!StringHelper.Equals(nodeGroup.Template.Category, "REGIONAL", true, true, true))
                {
                    continue;
                }
                foreach (INodeGroup nodeGroup1 in nodeGroup.NodeGroups)
                {
                    // A child matches when its template Type and Version equal the submission's
                    // Region and Version and its category is METADATA. Its ParentTemplateNodeID
                    // must also be empty, which means it is a top-level template node. For
                    // example, submission "us" / "2.3" matches a template with Type "us", Version
                    // "2.3" and Category "METADATA".
                    if (StringHelper.Equals(nodeGroup1.Template.Type, submission.Region, true, true, true)
                        && StringHelper.Equals(nodeGroup1.Template.Version, submission.Version, true, true, true)
                        && StringHelper.Equals(nodeGroup1.Template.Category, "METADATA", true, true, true)
                        && StringHelper.IsNullOrEmpty(nodeGroup1.Template.ParentTemplateNodeID, true))
                    {
                        return nodeGroup1;
                    }
                }
            }
            return null;
        }
        public string NewSequenceNumber { get; set; }

        public virtual string GetNodeText(IMetaData md)
        {
            // Shows the raw value, unlike TitleNodeMetadata: name "a" with value "b" gives "a :
            // b".
            return md.Name + " : " + md.Value;
        }
        /// <summary>
        /// Text of a metadata node: its name and the description of its value (the value itself
        /// when the metadata file does not describe it).
        /// </summary>
        protected virtual string TitleNodeMetadata(IMetaData metadata, INodeGroup nodeGroup)
        {
            return metadata.Name + " : " + GetMetadataDescription(metadata.Name, metadata.Value);
        }

        public virtual string GetEnvelopeNodeTitle()
        {
            return "Envelope";
        }
        protected virtual string GetMetadataDescription(string metadataName, string metadataCode)
        {
            // If GetMetaData is null, the whole chain short-circuits to null. The entry used is
            // the first one whose Name equals the code. When nothing matches, the code itself is
            // returned, so code "x" with no entry gives "x".
            DescriptiveObject metaData = GetMetaData?.Invoke().GetDescriptiveMetaData(metadataName, MetadataFileName).Cast<DescriptiveObject>()?.FirstOrDefault(t => t.Name == metadataCode);
            if (metaData == null)
            {
                Log.Info("Unable to find Metadata description with Metadata name: " + metadataName + ", code: " + metadataCode);
            }
            return metaData?.ToString() ?? metadataCode;
        }

        protected virtual string GetMetadataDescriptionByVersion(string metadataName, string metadataCode, string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                // A null or empty version falls back to the unversioned lookup. That lookup
                // returns the code when nothing matches.
                return GetMetadataDescription(metadataName, metadataCode);
            }
            else
            {
                DescriptiveObject metaData = GetMetaData?.Invoke().GetDescriptiveMetaData(metadataName, MetadataFileName, version).Cast<DescriptiveObject>()?.FirstOrDefault(t => t.Name == metadataCode);
                if (metaData == null)
                {
                    Log.Info("Unable to find Metadata description with Metadata name: " + metadataName + ", code: " + metadataCode);
                }
                // Unlike the unversioned lookup, a miss with a version returns an empty string
                // rather than the code.
                return metaData?.ToString() ?? string.Empty;
            }
        }

        public override eCTD.Core.Interface.ISummaryNode DisplayCummulativeMetaData(CollectionBase submissions)
        {
            eCTD.Core.Interface.ISummaryNode node = new eCTD.Core.Base.SummaryNode();
            INodeGroup newRegionalNodeGroup = null;
            // A fresh submission instance is used to call GetCumulativeRegionalMetadata. Its
            // region type and version are first filled from RegionName and RegionalVersion.
            Submission subTemp = SubmissionInstance() as Submission;
            subTemp.RegionVersion = subTemp.RegionalVersion;
            subTemp.RegionType = subTemp.RegionName;
            // If NewSequenceNumber is null, the ToString call throws. Every item in submissions
            // must implement ISubmission for the cast to succeed.
            newRegionalNodeGroup = subTemp.GetCumulativeRegionalMetadata(this.NewSequenceNumber.ToString(), submissions.Cast<ISubmission>().ToArray());
            GetMetaDataRecursive(newRegionalNodeGroup, null, node);
            return node;
        }
    }
}

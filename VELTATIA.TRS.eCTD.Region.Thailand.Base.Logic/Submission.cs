/*
 * Abstract Thailand submission that copies regional envelope metadata from earlier submissions and
 * reports which sequences relate to this one. InheritRegionalMetadata walks the inheriting
 * submissions from last to first. For each one that has an envelope, it hands off to
 * InheritOlderVersion when this submission's region version is newer. Otherwise it copies
 * single-value metadata and then each multi-value entry listed by MultipleMetadataInfos. Copying
 * never replaces existing data: a single value is added only when the envelope lacks that name,
 * and a repeated value only when it is not already present. Subclasses supply the template node
 * ID, the multi-value list, the metadata variable and the older-version handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper.Comparers;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using MetadataVariable = VELTATIA.TRS.Common.Core.Logic.MetadataVariable;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
	public abstract class Submission : VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Submission
	{
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Lazy<CommonLogic> CommonLogic { get; set; }

        [Dependency]
        public Lazy<IMetaData> MetadataService { get; set; }
        
        public Submission() : base()
        {
        }

        public Submission(VELTATIA.TRS.Common.Region.Core.Base.Interface.ICreateSubmissionInfo createSubmissionInfo) :
            base(createSubmissionInfo)
        {

        }

        protected abstract ITemplateNodeId TemplateNodeId { get; }

        /// <summary>
        /// Each tuple holds the template node ID of the repeating child group, the metadata name
        /// and the starting sort order. They are passed to InheritMultipleFieldMetadata in that
        /// order; a null list skips multi-value copying.
        /// </summary>
        protected abstract List<Tuple<string, string, double>> MultipleMetadataInfos { get; }

        public override void InheritRegionalMetadata(ISubmission[] inheritingSubmissions)
        {
            // An empty array returns at once. A null array throws here, because this check sits
            // outside the try block.
            if (inheritingSubmissions.Length == 0)
                return;

            try
            {
                // Without an envelope on this submission there is nowhere to copy metadata, so
                // nothing is inherited.
                INodeGroup envelopeNodeGroup = GetEnvelopeNodeGroup(this);
                if (envelopeNodeGroup == null)
                    return;

                // Walks backwards, so entries nearer the end of the array are offered first.
                // Single-field copying then skips names the envelope already holds.
                for (int index = inheritingSubmissions.Length - 1; index >= 0; index--)
                {
                    ISubmission inheritedSubmission = inheritingSubmissions[index];

                    INodeGroup inheritedEnvelopeNodeGroup = GetEnvelopeNodeGroup(inheritedSubmission);
                    if (inheritedEnvelopeNodeGroup == null)
                        continue;

                    var versionInheitedSubmission = inheritedSubmission.RegionVersion;
                    StringVersionNumberComparer<byte> comparer = new StringVersionNumberComparer<byte>();
                    // A positive result means this submission's region version sorts after the
                    // inherited one. An equal or older version takes the direct-copy branch below.
                    if (comparer.Compare(this.RegionVersion, versionInheitedSubmission) > 0)
                        InheritOlderVersion(this, inheritedSubmission);
                    else
                    {
                        if (inheritedEnvelopeNodeGroup != null)
                        {
                            InheritSingleFieldMetadata(envelopeNodeGroup, inheritedEnvelopeNodeGroup);

                            if (MultipleMetadataInfos != null)
                            {
                                foreach (var metadataInfo in MultipleMetadataInfos)
                                {
                                    // Each multi-value entry is timed and logged under its
                                    // metadata name.
                                    using (LogTimerFactory.DatabaseRunTimer(Log,
                                               $"Inherit Metadata: {metadataInfo.Item2}"))
                                    {
                                        InheritMultipleFieldMetadata(envelopeNodeGroup, inheritedEnvelopeNodeGroup,
                                            metadataInfo.Item1, metadataInfo.Item2, metadataInfo.Item3);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the whole loop, so the remaining submissions are not
                // processed. It is logged and not rethrown.
                Log.Error("InheritRegionalMetadata threw exception", ex);
            }
        }

        protected abstract void InheritOlderVersion(ISubmission newSubmission, ISubmission inheritedSubmission);

        /// <summary>
        /// Copies each inherited envelope property whose name is not multi-valued and not already
        /// on the target envelope. When additionalPredicate is given, it can veto individual
        /// entries by returning false. The name, value and order are copied unchanged.
        /// </summary>
        protected virtual void InheritSingleFieldMetadata(INodeGroup envelopeNodeGroup, INodeGroup inheritedEnvelopeNodeGroup, Func<INodeGroup, INodeGroup, IMetaData, bool> additionalPredicate = null)
        {
            try
            {
                var variable = MetadataVariable as MetadataVariable;
                foreach (IMetaData metadata in inheritedEnvelopeNodeGroup.Properties)
                {
                    // Multi-valued names are handled by InheritMultipleFieldMetadata, which
                    // creates a separate child node for each value, so they are skipped here.
                    if (variable.MultipleFieldsMetadata.Contains(metadata.Name))
                        continue;

                    if (envelopeNodeGroup.Properties.Cast<IMetaData>().Any(x => x.Name == metadata.Name))
                        continue;

                    if (additionalPredicate != null && !additionalPredicate(envelopeNodeGroup, inheritedEnvelopeNodeGroup, metadata))
                        continue;

                    this.SaveMetadata(null, envelopeNodeGroup, metadata.Name, metadata.Value, metadata.Order);
                }
            }
            catch (Exception ex)
            {
                Log.Error("InheritSingleFieldMetadata threw exception", ex);
            }
        }

        /// <summary>
        /// Collects the values of metadataName from the target's child groups built from
        /// templateNodeId. For each inherited value not yet present, it adds a new child node and
        /// saves that value into it. Nothing happens when the inherited envelope is null or has no
        /// such child groups.
        /// </summary>
        protected virtual void InheritMultipleFieldMetadata(INodeGroup envelopeNodeGroup, INodeGroup inheritedEnvelopeNodeGroup, string templateNodeId, string metadataName, double? sortOrder)
        {
            try
            {
                if (inheritedEnvelopeNodeGroup == null)
                    return;
                var nodeGroups = inheritedEnvelopeNodeGroup.NodeGroups.Cast<INodeGroup>().Where(x => x.Template != null && x.Template.Name == templateNodeId);
                if (nodeGroups.Any())
                {
                    // Values already on the target are gathered once here so they are not
                    // duplicated.
                    List<string> existedMetadatas = envelopeNodeGroup.NodeGroups
                        .Cast<INodeGroup>().Where(x => x.Template != null && x.Template.Name == templateNodeId)
                        .SelectMany(x => x.Properties.Cast<IMetaData>().Where(md => md.Name == metadataName))
                        .Select(md => md.Value).ToList();

                    //then only add new metadata values of the input dataset to output dataset:
                    var metadatasToAdd = nodeGroups.SelectMany(x => x.Properties.Cast<IMetaData>())
                        .Where(x => x.Name == metadataName && !existedMetadatas.Contains(x.Value));

                    // This is the metadata's own sort order inside each new node. It is separate
                    // from sortOrder, which positions the node itself.
                    long metadataSortOrder = MetadataVariable.GetMetadataSortOrder(metadataName);

                    foreach (var metadata in metadatasToAdd)
                    {
                        // sortOrder is replaced on each pass, so each new node's position is
                        // derived from the previous result. A null start becomes 0, and a
                        // fractional value such as 2.7 is truncated to 2.
                        sortOrder = CommonLogic.Value.GetNewSortOrderForMultipleValues(templateNodeId, envelopeNodeGroup,
                            (long)sortOrder.GetValueOrDefault());

                        INodeGroup newNodeGroup =
                            CommonLogic.Value.AddNewNode(envelopeNodeGroup, templateNodeId, sortOrder);

                        this.SaveMetadata(null, newNodeGroup, metadata.Name, metadata.Value,
                            metadataSortOrder);
                        // The query above is lazy and reads this list for each item. Recording the
                        // value therefore also drops later duplicates among the inherited groups:
                        // inherited values "X", "X", "Y" add X once and Y once.
                        existedMetadatas.Add(metadata.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("InheritMultipleFieldMetadata threw exception", ex);
            }
        }

        protected abstract IMetadataVariable MetadataVariable { get; }

        /// <summary>
        /// Same four-part match as ServerCreate's lookup, except that the version is compared
        /// against RegionalNodeGroup's template rather than RegionalTemplate.
        /// </summary>
        protected virtual INodeGroup GetEnvelopeNodeGroup(ISubmission submission)
        {
            if (submission == null) throw new ArgumentNullException(nameof(submission));

            if (submission.RegionalNodeGroup != null)
            {
                foreach (INodeGroup child in submission.RegionalNodeGroup.NodeGroups)
                {
                    if (child.Template.Type == "TH" && child.Template.Version == submission.RegionalNodeGroup.Template.Version &&
                        child.Template.Category == "METADATA" && string.IsNullOrEmpty(child.Template.ParentTemplateNodeID))
                    {
                        return child;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the first metadata named versionMappedMetadataName and asks it for its last
        /// version in metadataFile. The result is an empty string when no such metadata exists or
        /// when the lookup throws; the exception is logged.
        /// </summary>
        protected virtual string GetVersionForSupportBackwardCompatible(IEnumerable<IMetaData> metadataCollection, IMetaData versionMetadata, string versionMappedMetadataName, string metadataFile)
        {
            string version = string.Empty;
            var companyMetadata =
                metadataCollection.FirstOrDefault(x => x.Name == versionMappedMetadataName);
            if (companyMetadata != null)
            {
                try
                {
                    version = companyMetadata.GetLastVersionOfMetaData(companyMetadata.Name, companyMetadata.Value, metadataFile);
                }
                catch (Exception ex)
                {
                    Log.Error("Unable get version for metadata: " + companyMetadata.Name + " - " + companyMetadata.Value, ex);
                }
            }

            return version;
        }

        /// <summary>
        /// Scans every submission in the application for related-sequence node groups whose
        /// related-sequence value equals this submission's Name, and collects those submissions'
        /// names as integers. For example, with Name "0003", submission "0005" holding "0003" adds
        /// 5. There is no de-duplication, so two matching nodes add the number twice.
        /// </summary>
        public override int[] RelatingSequenceNumbers
        {
            get
            {
                var metadataVariable = CreateMetaDataVariable();

                System.Collections.ArrayList seqNumbers = new System.Collections.ArrayList();
                foreach (ISubmission submission in Application.Submissions)
                {
                    INodeGroup[] relatedNodeGroup =
                        submission.RootNodeGroup.GetRelatedSequenceNodeGroups(GetRelatedSeqString());
                    foreach (INodeGroup relatedSequenceNode in relatedNodeGroup)
                    {
                        if (relatedSequenceNode.Properties is MetaDataCollection metaDataCollection)
                        {
                            string relSeqStr = metaDataCollection.GetMetaDataValue(metadataVariable.RelatedSequence);
                            if (string.IsNullOrEmpty(relSeqStr))
                                continue;

                            // This is an exact string match, so "3" does not match a Name of
                            // "0003". int.Parse throws if the matching submission's name is not
                            // numeric.
                            if (relSeqStr == this.Name)
                                seqNumbers.Add(int.Parse(submission.Name));
                        }
                    }
                }
                
               return (int[])seqNumbers.ToArray(typeof(int));
            }
        }

        /// <summary>
        /// Returns the non-empty metadataKey values from each related node group under
        /// templateNodeId. It returns an empty array when there are no groups or metadataKey is
        /// empty. Groups whose properties are not a MetaDataCollection are skipped.
        /// </summary>
        public override string[] GetRelatedSequenceNumbers(string templateNodeId,
            string metadataKey)
        {
            INodeGroup[] relatedNodeGroup =
                RootNodeGroup.GetRelatedSequenceNodeGroups(templateNodeId);
            List<string> relateSequences = new List<string>();
            if (relatedNodeGroup != null)
            {
                if (!string.IsNullOrEmpty(metadataKey))
                {
                    foreach (INodeGroup relatedSequenceNode in relatedNodeGroup)
                    {
                        if (relatedSequenceNode.Properties is MetaDataCollection metaDataCollection)
                        {
                            string metadataValue = metaDataCollection.GetMetaDataValue(metadataKey);
                            if (string.IsNullOrEmpty(metadataValue))
                                continue;

                            relateSequences.Add(metadataValue);
                        }

                    }
                }
            }
            
            return relateSequences.ToArray();
        }
	}
}

/*
 * Stores the related sequence number for this region as one metadata value on the region's
 * top-level metadata node group. Adding and removing both locate that node group under the
 * REGIONAL branch of the submission tree and go through SaveMetadata. SaveMetadata inserts,
 * updates or deletes the database record and writes an audit entry. The region reports that no
 * related sequence is required, and removal is expressed as saving an empty value.
 */
using VELTATIA.TRS.Common.Core.Interface;
using System;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Data.Domain;
using Unity;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
	public class RelatedSequenceLogic : VELTATIA.TRS.eCTD.Region.Core.Base.Logic.RelatedSequenceLogic
    {
        /// <summary>
        /// Used here only to get the related-sequence field name.
        /// </summary>
        MetadataVariable metadataVariable = new MetadataVariable();

        private VELTATIA.TRS.Common.Core.Interface.IServiceHelper _serviceHelper = null;

        [Dependency]
        public Func<VELTATIA.TRS.Common.Core.Interface.IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Created from the injected factory on first read and cached; it stays null if no factory
        /// was injected.
        /// </summary>
        protected VELTATIA.TRS.Common.Core.Interface.IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }


        public override void GetParentTemplateNodeIdAndMetadataName(out string strMetaDataName, out string templateNodeId)
        {
            base.GetParentTemplateNodeIdAndMetadataName(out strMetaDataName, out templateNodeId);
        }
        public override bool IsRegionHasRequiredRelatedSequence()
        {
            return false;
        }

        /// <summary>
        /// Has three cases. With no existing record and a non-empty name, a new record is inserted
        /// with the given order, audited and added to the node group's collection. With an existing
        /// record whose value differs, an empty new value deletes the record and any other value
        /// updates it. An unchanged value does nothing. A null record with an empty name also does
        /// nothing.
        /// </summary>
        public override void SaveMetadata(
            INodeGroup adminNodeGroup,
            ISubmission sub,
            IMetaData md,
            string mdName,
            string mdValue,
            long order)
        {
            if (md == null)
            {
                // Save
                if (!String.IsNullOrEmpty(mdName))
                {
                    md = GetMetaDataWith4Params(adminNodeGroup, mdName, mdValue, order);

                    // The insert comes before the audit and the in-memory add. If the audit
                    // throws, the record exists in the database but not in the collection.
                    md.InsertDb();
                    ServiceHelper.AuditTrailService.Audit(new TrsHistory(sub.ID, (long)AuditTrailObject.Submission, "AuditTrail.SubmissionMetadata.Created.2", mdValue, mdName));

                    (adminNodeGroup.Properties as MetaDataCollection).Add(md);
                }
            }
            else
            {
                //Update/Remove
                string oldValue = md.Value;
                // String inequality is ordinal, so a change in letter case alone counts as an
                // update.
                if (md.Value != mdValue)
                {
                    if (String.IsNullOrEmpty(mdValue))
                    {
                        //Remove
                        md.DeleteDb();
                        // The in-memory removal is skipped when the record has no node group or
                        // collection loaded.
                        if (md.NodeGroup?.Properties != null)
                        {
                            (md.NodeGroup.Properties as MetaDataCollection).Remove(md);
                        }
                        ServiceHelper.AuditTrailService.Audit(new TrsHistory(sub.ID, (long)AuditTrailObject.Submission, "AuditTrail.SubmissionMetadata.Modified.3", mdName, oldValue, mdValue));
                    }
                    else
                    {
                        //Update
                        md.Value = mdValue;
                        md.UpdateDb();
                        ServiceHelper.AuditTrailService.Audit(new TrsHistory(sub.ID, (long)AuditTrailObject.Submission, "AuditTrail.SubmissionMetadata.Modified.3", mdName, oldValue, mdValue));
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing for a null submission, and parentNodeGroup is not used. Within each
        /// REGIONAL group the first match stops the inner loop, but later REGIONAL groups are still
        /// scanned, so a match in the last such group wins.
        /// </summary>
        public override void AddRelatedSequenceNodeGroup(
            string relatedSequenceNumber,
            INodeGroup parentNodeGroup,
            ISubmission submission)
        {
            if (submission == null) return;

            INodeGroup metadataNodeGroup = null;
            foreach (INodeGroup child in submission.RootNodeGroup.NodeGroups)
            {
                if (child.Template.Category == "REGIONAL")
                {
                    foreach (INodeGroup child2 in child.NodeGroups)
                    {
                        // A match needs type TH, category METADATA and an empty parent template
                        // node ID.
                        if (child2.Template.Type == "TH" && child2.Template.Category == "METADATA" &&
                            child2.Template.ParentTemplateNodeID == string.Empty)
                        {
                            metadataNodeGroup = child2;
                            break;
                        }
                    }
                }
            }
            if (metadataNodeGroup != null)
            {
                MetaDataCollection md = metadataNodeGroup.Properties as MetaDataCollection;
                IMetaData metaData = md.GetMetaData(metadataVariable.RelatedSequence);
                // Order 7 applies only when a new record is inserted; an existing record keeps its
                // stored order because only its value changes.
                SaveMetadata(metadataNodeGroup, submission, metaData, metadataVariable.RelatedSequence, relatedSequenceNumber, 7);
            }
        }

        /// <summary>
        /// Saving an empty value makes SaveMetadata delete an existing related-sequence record;
        /// relatedSequenceNumber itself is not used.
        /// </summary>
        public override void RemoveRelatedSequenceNodeGroup(
            string relatedSequenceNumber,
            ISubmission submission)
        {
            if (submission == null) return;

            INodeGroup metadataNodeGroup = null;
            foreach (INodeGroup child in submission.RootNodeGroup.NodeGroups)
            {
                if (child.Template.Category == "REGIONAL")
                {
                    foreach (INodeGroup child2 in child.NodeGroups)
                    {
                        if (child2.Template.Type == "TH" && child2.Template.Category == "METADATA" &&
                            child2.Template.ParentTemplateNodeID == string.Empty)
                        {
                            metadataNodeGroup = child2;
                            break;
                        }
                    }
                }
            }
            if (metadataNodeGroup != null)
            {
                MetaDataCollection md = metadataNodeGroup.Properties as MetaDataCollection;
                IMetaData metaData = md.GetMetaData(metadataVariable.RelatedSequence);
                SaveMetadata(metadataNodeGroup, submission, metaData, metadataVariable.RelatedSequence, string.Empty, 7);
            }
        }
    }
}

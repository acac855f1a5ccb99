/*
 * Supplies the default, mostly empty related-sequence behavior that region subclasses override.
 * Adding and removing related-sequence node groups both depend on
 * GetParentTemplateNodeIdAndMetadataName. That hook gives the template node ID and the metadata
 * name, which by default are both empty. Node groups, metadata and templates come from
 * Unity-injected factories. Adds write to the database and then link the group into the parent.
 * Removes unlink the group and then delete it from the database.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    public class RelatedSequenceLogic : eCTD.Region.Core.Base.Interface.IRelatedSequenceLogic
    {
        [Dependency]
        public Func<INodeGroup> GetNodeGroupInstance { get; set; }

        [Dependency]
        public Func<ITemplateManager> TemplateManagerService { get; set; }

        /// <summary>
        /// Arguments are the owning node group, metadata name, value and order.
        /// </summary>
        [Dependency]
        public Func<INodeGroup, string, string, long, IMetaData> GetMetaDataWith4Params { get; set; }


        #region Implement interface IRelatedSequence
        /// <summary>
        /// Default function in US region.
        /// </summary> 
        public virtual bool IsRegionHasRequiredRelatedSequence() { return false; }

        /// <summary>
        /// Default function in US region.
        /// </summary>
        /// <param name="submission"></param>
        /// <returns></returns>
        public virtual ISubmission GetFirstRelatedSubmission(ISubmission submission)
        {
            // A null submission, or one with no related sequence numbers, yields null.
            if (submission == null)
                return null;

            int[] sequences = submission.RelatedSequenceNumbers;

            if ((sequences == null) || (sequences.Length == 0))
                return null;

            ArrayList al = new ArrayList(sequences);

            // The order of the application's submissions decides the result, not the related list.
            // For example, with related numbers {3, 1} and submissions ordered 1, 2, 3, the
            // submission with sequence 1 is returned.
            foreach (ISubmission s in submission.Application.Submissions)
            {
                if (al.Contains(s.SequenceNumber))
                    return s;
            }

            return null;
        }

		/// <summary>
		/// Default function in US region.
		/// </summary>
		/// <param name="relatedSequenceNumber"></param>
		/// <param name="parentNodeGroup"></param>
		/// <param name="submission"></param>
		public virtual void AddRelatedSequenceNodeGroup(
			string relatedSequenceNumber,
			INodeGroup parentNodeGroup,
			ISubmission submission)
		{
			// Without a parent there is nowhere to attach the group, so nothing is created or
			// saved.
			if (parentNodeGroup == null)
				return;

			INodeGroup newNodeGroup = GetNodeGroupInstance();
			newNodeGroup.OwnerSubmission = submission;
			newNodeGroup.ParentGroup = parentNodeGroup;

			string strMetaDataName = string.Empty;
			string templateNodeId = string.Empty;
			// The template node ID returned here is used to pick the template; the metadata name
			// becomes the key of the stored related sequence number.
			GetParentTemplateNodeIdAndMetadataName(out strMetaDataName, out templateNodeId);
			newNodeGroup.ParentTemplateNodeID = templateNodeId;

			// Get the corresponding template
			IEctdTemplate parentTemplate = parentNodeGroup.Template;

			foreach (IEctdTemplate t in TemplateManagerService().GetAllEctdTemplates())
			{
				// A template must match the parent's type and version and the hook's parent
				// template node ID. If none matches, the template the factory supplied is kept.
				if (t.Type == parentTemplate.Type &&
					 t.Version == parentTemplate.Version &&
					 t.ParentTemplateNodeID == newNodeGroup.ParentTemplateNodeID)
				{
					newNodeGroup.Template = t;
					break;
				}
			}

			// Set sort order
			newNodeGroup.SortOrder = parentNodeGroup.LastChildSortOrder + 1;

			// Create metadata
			(newNodeGroup.Properties as MetaDataCollection).Add(GetMetaDataWith4Params(newNodeGroup, strMetaDataName, relatedSequenceNumber, 1));

			// Record a new nodegroup in database
			newNodeGroup.InsertDb();

			// Add new nodegroup into the submission structure.
			(parentNodeGroup.NodeGroups as NodeGroupCollection).Add(newNodeGroup);
			// Run after the Add, so the parent's relations include the new child.
			newNodeGroup.ParentGroup.RefreshRelation();
		}

		/// <summary>
		/// Default function in US region.
		/// </summary>
		/// <param name="sequence"></param>
		/// <param name="submission"></param>
		/// <returns></returns>
		public virtual string GetSubmissionDescription(
			string sequence,
			ISubmission submission)
		{
			// Find submission object by sequence number
			int seq = 0;
			try
			{
				// Text that is not a valid Int32, such as "abc" or a value out of range, returns
				// an empty string. Leading zeros parse normally, so "0005" becomes 5.
				seq = Convert.ToInt32(sequence);
			}
			catch
			{
				return string.Empty;
			}

			ISubmission sub = submission.Application.GetSubmission(seq);
			if (sub != null)
				return GetSubmissionDescription(sub);

			return string.Empty;
		}

		/// <summary>
		/// Default function in US region.
		/// </summary>
		/// <param name="sub"></param>
		/// <returns></returns>
		public virtual string GetSubmissionDescription(ISubmission sub)
		{
			if (sub == null)
				return string.Empty;

			string submissionDescription = string.Empty;

			return submissionDescription;
		}

		/// <summary>
		/// Default function in US region.
		/// </summary>
		/// <param name="sub"></param>
		/// <param name="templateNodeId"></param>
		/// <param name="metaDataName"></param>
		/// <returns></returns>
		public virtual string GetSubmissionDescription(
			ISubmission sub,
			string templateNodeId,
			string metaDataName)
		{
			INodeGroup regNodeGroup = sub.RegionalNodeGroup;

			if (regNodeGroup == null)
			{
				return string.Empty;
			}

			NodeGroupCollection submissionDescription = null;

			foreach (INodeGroup n in regNodeGroup.NodeGroups)
			{
				// Uses only the first top-level METADATA group under the regional node group;
				// later ones are not searched.
				if (n.Template.Category == "METADATA" && n.Template.ParentTemplateNodeID == string.Empty)
				{
					submissionDescription = n.FindChildrenByTemplateNodeID(templateNodeId) as NodeGroupCollection;
					break;
				}
			}

			// If several children match the template node ID, only the first one's metadata value
			// is returned.
			if (submissionDescription != null && submissionDescription.Count > 0)
			{
				INodeGroup ngNode = submissionDescription[0];

				return (ngNode.Properties as MetaDataCollection).GetMetaDataValue(metaDataName);
			}
			else return string.Empty;
		}

		/// <summary>
		/// Default function in US region.
		/// </summary>
		/// <param name="strMetaDataName"></param>
		/// <param name="templateNodeId"></param>
		public virtual void GetParentTemplateNodeIdAndMetadataName(
			out string strMetaDataName,
			out string templateNodeId)
		{
            // Out parameters must be assigned; subclasses supply real values used by the add and
            // remove paths.
            strMetaDataName = string.Empty;
            templateNodeId = string.Empty;
		}



		/// <summary>
		/// Default function in US region.
		/// </summary>
		/// <param name="relatedSequenceNumber"></param>
		/// <param name="submission"></param>
		public virtual void RemoveRelatedSequenceNodeGroup(
			string relatedSequenceNumber,
			ISubmission submission)
		{
			string templateId = "";
			string metaDataName = "";

			GetParentTemplateNodeIdAndMetadataName(out metaDataName, out templateId);

			foreach (INodeGroup n in submission.RootNodeGroup.NodeGroups)
			{
				// Only REGIONAL children of the root node group are searched for matching
				// related-sequence groups.
				if (n.Template.Category == "REGIONAL")
				{
					NodeGroupCollection relatedSequenceNgs = new NodeGroupCollection();

					foreach (INodeGroup ng in n.NodeGroups)
					{
						if (ng.Template.Type == n.Template.Type &&
							 ng.Template.Version == n.Template.Version &&
							 ng.Template.ParentTemplateNodeID == templateId)
						{
							// Removal needs both a template match and a stored metadata value
							// equal to the given sequence number text.
							if ((ng.Properties as MetaDataCollection).GetMetaDataValue(metaDataName) == relatedSequenceNumber)
							{
								relatedSequenceNgs.Add(ng);
							}
						}
					}
					// Matches are collected first and removed afterward, so n.NodeGroups is not
					// changed while it is being enumerated.
					foreach (INodeGroup ng in relatedSequenceNgs)
					{
						(ng.ParentGroup.NodeGroups as NodeGroupCollection).Remove(ng);
						// The group is detached from its parent before it is deleted from the
						// database.
						ng.DeleteDb();
					}

				}
			}
		}

		/// <summary>
		/// Default: nothing is found, so the method returns null and sets found to false.
		/// </summary>
		public virtual INodeGroup GetParentNodeGroup(DescriptiveObject item, INodeGroup ngRoot, out bool found)
		{
			INodeGroup parentNodeGroup = null;
			found = false;

			return parentNodeGroup;
		}

        public virtual void SaveMetadata(INodeGroup adminNodeGroup, ISubmission sub, IMetaData md, string mdName, string mdValue, long order)
        {
        }

        /// <summary>
        /// Returns an already completed task with an empty sequence.
        /// </summary>
        public virtual async Task<IEnumerable<INameValueItem>> CheckSubmissionMode(ISubmission relatedSubmission, ISubmission firstSubmission)
        {
            return await Task.FromResult(Enumerable.Empty<INameValueItem>());
        }

        public virtual bool IsSubmissionModeEnabled(ISubmission relatedSubmission)
        {
            return false;
        }

        public virtual bool CheckAddNewRelatedSequence(ISubmission relatedSubmission, int sequenceNumber)
        {
            return false;                           
        }

        #endregion
    }
}

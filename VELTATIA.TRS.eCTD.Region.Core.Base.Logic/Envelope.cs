/*
 * Envelope works on the child node groups of a submission envelope. It finds them by a metadata
 * name and value or by ID, changes a metadata value, and deletes groups from both the in-memory
 * collection and the database, writing audit entries as it goes. Unity injects its dependencies as
 * factories, and ServiceHelper caches the helper on first read.
 * DeleteRedundancyNodeGroupsAndSpecificNodes calls DeleteSpecificNodes, which calls
 * MoveMetadataLeavesFromCompiledOutput before each deletion, and that method reaches the ICH
 * framework logic by reflection through GetIchFrameworkCommon.
 */
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using log4net;
using LogManager = log4net.LogManager;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
	public class Envelope
	{
		private readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Filled the first time ServiceHelper is read and reused after that.
		/// </summary>
		private IServiceHelper _serviceHelper;

		/// <summary>
		///  Func to retrieve Common Service Helper
		/// </summary>
		[Dependency]
		public Func<IServiceHelper> GetServiceHelper { get; set; }

		/// <summary>
		///  Func to retrieve Meta Data
		/// </summary>
		[Dependency]
		public Func<IMetaData> GetMetaData { get; set; }

		/// <summary>
		///  Func to retrieve CommonLogic for use of Common functionality
		/// </summary>
		[Dependency]
		public System.Lazy<CommonLogic> GetCommonLogic { get; set; }

		/// <summary>
		/// Gets the service helper.
		/// </summary>
		/// <value>
		/// The service helper.
		/// </value>
		public IServiceHelper ServiceHelper
		{
			get
			{
				// The factory is called only while the cache is empty and the factory was
				// injected; without a factory this stays null.
				if (_serviceHelper == null && this.GetServiceHelper != null)
					_serviceHelper = this.GetServiceHelper();
				return _serviceHelper;
			}
		}

		/// <summary>
		///  Func to retrieve TRS Application
		/// </summary>
		[Dependency]
		public Func<ITrsApplication> GetTrsApplication { get; set; }

		/// <summary>
		/// Provides ref to Audit Trail manager
		/// </summary>
		public IAuditTrailManager AuditTrailService
		{
			// Depends on ServiceHelper being non-null, so GetServiceHelper must have been injected
			// first.
			get { return ServiceHelper.AuditTrailService; }
		}

		#region "Common Region Methods"

		/// <summary>
		/// Returns Country level node group
		/// </summary>
		///<returns> INodeGroup </returns>
		public virtual INodeGroup GetMetadataNodeGroup(INodeGroup countryNg, string metadataName, string metadataValue)
		{
			INodeGroup ng = null;
			try
			{
				// Only direct children are searched. The first child with a property whose name
				// and value both match, ignoring case with invariant culture, wins: metadataName
				// "country" with "DE" matches a property Country=de.
				var countryVersionNodes = countryNg.NodeGroups;
				foreach (INodeGroup t in countryVersionNodes)
				{
					foreach (IMetaData variable in t.Properties)
					{
						if (String.Equals(variable.Name, metadataName, StringComparison.InvariantCultureIgnoreCase) && String.Equals(variable.Value, metadataValue, StringComparison.InvariantCultureIgnoreCase))
						{
							ng = t;
							break;
						}
					}
					// The inner break leaves only the property loop, so this check stops the outer
					// loop once a match is found.
					if (ng != null) break;
				}
			}
			catch (Exception ex)
			{
				// An exception can only come before a match is assigned, so the method then
				// returns null.
				Log.Error("GetMetadataNodeGroup thrown error", ex);
			}
			return ng;
		}

		/// <summary>
		/// Gets the metadata node group by group identifier.
		/// </summary>
		/// <param name="parentNodeGroup">The parent node group.</param>
		/// <param name="nodeGroupID">The node group identifier.</param>
		/// <returns></returns>
		public virtual INodeGroup GetMetadataNodeGroupByGroupId(INodeGroup parentNodeGroup, long nodeGroupID)
		{
			INodeGroup ngroup = null;

			// Looks at direct children only and returns null when no ID matches.
			foreach (INodeGroup t in parentNodeGroup.NodeGroups)
			{
				if (t.ID == nodeGroupID)
				{
					ngroup = t;
					break;
				}
			}
			return ngroup;
		}

		/// <summary>
		/// Removes the node groups (Application, SDTM Data etc.) from envelop, audit that region specific data is removed from the envelop
		/// </summary>
		/// <param name="sub"></param>
		/// <param name="ctryNodeGroup"></param>
		public virtual void DeleteDataFromList(ISubmission sub, INodeGroup ctryNodeGroup, INodeGroup ng, string metadataValue)
		{
			// With no group there is nothing to remove or audit.
			if (ng == null) return;
			(ctryNodeGroup.NodeGroups as NodeGroupCollection).Remove(ng);
			ng.DeleteDb();
			// The audit entry records the removed metadata value and is written after both the
			// collection and database removal.
			GetServiceHelper().AuditTrailService.Audit(new TrsHistory(sub.ID, (long)SubjectType.Submission, "AuditTrail.SubmissionMetadata.Removed.1", new String[] { metadataValue }));
		}

		/// <summary>
		/// Updates the metadata and data values
		/// </summary>
		/// <param name="nodeGroup"></param>
		/// <param name="metadataVariableName"></param>
		/// <param name="newValue"></param>
		/// <param name="submission"></param>
		/// <returns></returns>
		public virtual INodeGroup UpdateMetadata(INodeGroup nodeGroup, String metadataVariableName, String newValue, ISubmission submission)
		{
			try
			{
				// Null is returned only when the property is absent; on any exception the group
				// comes back anyway, possibly with the new value already set.
				var variable = (nodeGroup.Properties as MetaDataCollection).GetMetaData(metadataVariableName);
				if (variable == null) return null;

				var oldValue = variable.Value;
				variable.Value = newValue;
				variable.UpdateDb();
				nodeGroup.UpdateDb();

				// Records the variable name together with its old and new values.
				this.AuditTrailService.Audit(new TrsHistory(submission.ID, (long)SubjectType.Submission, "AuditTrail.SubmissionMetadata.Modified.3", new String[] { metadataVariableName, oldValue, newValue }));
				return nodeGroup;
			}
			catch (Exception ex)
			{
				Log.Error("UpdateMetadata thrown error", ex);
			}
			return nodeGroup;
		}

		/// <summary>
		/// Deletes country level redundancy node groups 
		/// </summary>
		/// <param name="subNodeGroupIDs"></param>
		/// <param name="template"></param>
		public virtual void DeleteRedundancyNodeGroups(INodeGroup envelopeNodeGroup, List<long> subNodeGroupIDs, String template)
		{
			// Children whose DataModel.NodeGroupKey is not in subNodeGroupIDs are removed. With
			// IDs [5] and children keyed 5 and 7, only 7 goes. A template further limits removal
			// to children with that ParentTemplateNodeID.
			List<NodeGroup> removeNodegroups = new List<NodeGroup>();
			if (template != null)
			{
				// ToList copies the matches, so removing from the collection later does not
				// disturb the enumeration.
				removeNodegroups = envelopeNodeGroup.NodeGroups.Cast<NodeGroup>()
													 .Where(t => !subNodeGroupIDs.Contains(t.DataModel.NodeGroupKey) && t.ParentTemplateNodeID == template)
													 .ToList();
			}
			else
			{
				removeNodegroups = envelopeNodeGroup.NodeGroups.Cast<NodeGroup>()
													 .Where(t => !subNodeGroupIDs.Contains(t.DataModel.NodeGroupKey))
													 .ToList();
			}

			if (removeNodegroups != null)
			{
				foreach (var redundantNodeGroup in removeNodegroups)
				{
					redundantNodeGroup.DeleteDb();
					(envelopeNodeGroup.NodeGroups as NodeGroupCollection).Remove(redundantNodeGroup);
					// This TrsHistory form takes the group ID cast to int and the message key as
					// its argument.
					GetServiceHelper().AuditTrailService.Audit(new TrsHistory((int)redundantNodeGroup.ID, SubjectType.Submission.ToString(), new String[] { "AuditTrail.SubmissionMetadata.Removed.1" }));
				}
			}
		}

		protected FrameworkCommon GetIchFrameworkCommon(string ichVersion)
		{
			// Reads the package's EctdIchDtd property and then that object's
			// ICHFrameworkCommonLogic. The as-cast yields null if that object is not a
			// FrameworkCommon.
			IClientMefPackage mefPackage = GetTrsApplication().FindIchMefPackage(ichVersion);
			object ichInstance = mefPackage.GetType().GetProperty("EctdIchDtd").GetValue(mefPackage, null);
			FrameworkCommon ichFrameworkCommon = ichInstance.GetType().GetProperty("ICHFrameworkCommonLogic").GetValue(ichInstance, null) as FrameworkCommon;
			return ichFrameworkCommon;
		}

		public bool MoveMetadataLeavesFromCompiledOutput(INodeGroup ng)
		{
			LeafObjectCollection leaves = new LeafObjectCollection();
			// Leaves are taken from the root folder when there is one, otherwise from the node
			// group itself.
			if (ng.RootFolder != null)
			{
				leaves = ng.RootFolder.Leaves as LeafObjectCollection;
			}
			else
			{
				leaves = ng.Leaves as LeafObjectCollection;
			}			

			FrameworkCommon ichFrameworkCommon = GetIchFrameworkCommon(ng.OwnerSubmission?.IchVersion);
			foreach (ILeafObject leafObj in leaves)
			{
				string errorMsg = string.Empty;
				// A failed move stops the loop only when it reports a message; a failure with an
				// empty message is passed over.
				if (!ichFrameworkCommon.MoveFileToConfiguredLocation(leafObj, out errorMsg))
				{
					if (errorMsg.Length > 0)
					{
						return false;
					}
				}
			}
			return true;
		}


		protected virtual bool DeleteSpecificNodes(INodeGroup envNodeGroup, string country, string metadataVariable)
		{
			ArrayList removedNodegroup = new ArrayList();
			// Scans the siblings of envNodeGroup for those whose metadataVariable equals country,
			// ignoring case, and whose ParentTemplateNodeID is not empty. Each match has its
			// leaves moved before its database row is deleted.
			foreach (INodeGroup tmpNodeGroup in envNodeGroup.ParentGroup.NodeGroups)
			{
				MetaDataCollection metadata = tmpNodeGroup.Properties as MetaDataCollection;
				if (metadata.GetMetaData(metadataVariable) != null)
				{
					if ((string.Compare(metadata.GetMetaData(metadataVariable).Value, country, true) == 0)
						&& tmpNodeGroup.ParentTemplateNodeID != string.Empty)
					{
						if (!MoveMetadataLeavesFromCompiledOutput(tmpNodeGroup))
						{
							// Returning here skips the collection removal and the RefreshRelation
							// below for groups already deleted from the database.
							return false;
						}
						removedNodegroup.Add(tmpNodeGroup);
						tmpNodeGroup.DeleteDb();
					}
				}
			}
			// Removal waits until the scan ends because the same collection was being enumerated.
			foreach (INodeGroup nodeGroup in removedNodegroup)
			{
				(envNodeGroup.ParentGroup.NodeGroups as NodeGroupCollection).Remove(nodeGroup);
			}
			// Called after all removals so the parent's relations reflect the new set of children.
			envNodeGroup.ParentGroup.RefreshRelation();
			return true;
		}

		/// <summary>
		/// Deletes only of Meta Data Nodegroups and all other specific nodes
		/// </summary>
		/// <param name="subNodeGroupIDs"></param>
		/// <param name="template"></param>
		public virtual void DeleteRedundancyNodeGroupsAndSpecificNodes(INodeGroup envelopeNodeGroup, List<long> subNodeGroupIDs, String template, string metadataVariable)
		{
			List<NodeGroup> removeNodegroups = new List<NodeGroup>();
			if (template != null)
			{
				// Uses the same selection rule as DeleteRedundancyNodeGroups.
				removeNodegroups = envelopeNodeGroup.NodeGroups.Cast<NodeGroup>()
													 .Where(t => !subNodeGroupIDs.Contains(t.DataModel.NodeGroupKey) && t.ParentTemplateNodeID == template)
													 .ToList();
			}
			else
			{
				removeNodegroups = envelopeNodeGroup.NodeGroups.Cast<NodeGroup>()
													 .Where(t => !subNodeGroupIDs.Contains(t.DataModel.NodeGroupKey))
													 .ToList();
			}

			if (removeNodegroups != null)
			{
				foreach (var redundantNodeGroup in removeNodegroups)
				{
					// The removed group's value for metadataVariable picks which sibling nodes
					// DeleteSpecificNodes deletes before the group itself goes.
					string country = (redundantNodeGroup.Properties as MetaDataCollection).GetMetaData(metadataVariable).Value;
					DeleteSpecificNodes(envelopeNodeGroup, country, metadataVariable);
					redundantNodeGroup.DeleteDb();
					(envelopeNodeGroup.NodeGroups as NodeGroupCollection).Remove(redundantNodeGroup);
					GetServiceHelper().AuditTrailService.Audit(new TrsHistory((int)redundantNodeGroup.ID, SubjectType.Submission.ToString(), new String[] { "AuditTrail.SubmissionMetadata.Removed.1" }));
				}
			}
		}
		#endregion
	}
}

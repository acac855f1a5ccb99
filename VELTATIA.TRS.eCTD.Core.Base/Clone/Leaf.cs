/*
 * Clones eCTD leaves from one submission into a target submission's compatible folder and writes
 * the new leaf records, their properties, files and comments. CopyTo clones a single leaf.
 * ConsolidateTo walks a leaf's ModifiedLeaf chain and re-creates the surviving leaves as New
 * leaves. Both resolve the target folder first, then rewrite reference hrefs, then apply the
 * incremental-clone file-exists policy (CanCloneToTarget), then shift sort orders and call
 * CreateLeaf. The sort-order offset dictionary and the consolidated-leaf table are passed by ref
 * and shared across calls, so every leaf cloned in one run sees the same per-folder offsets and
 * does not process a leaf twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Common.Core.Logic.Vlm;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Clone;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using Unity;
using Path = VELTATIA.TRS.Common.Win.IO.Path;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Clone.ILeaf;
using ISubmission = VELTATIA.TRS.eCTD.Core.Interface.Clone.ISubmission;
using IApplication = VELTATIA.TRS.eCTD.Core.Interface.Clone.IApplication;
using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.Clone.IConfigurationSettings;
using IProperty = VELTATIA.TRS.Common.Data.Interface.IProperty;

namespace VELTATIA.TRS.eCTD.Core.Base.Clone
{
	public class Leaf : Base.Agents.Leaf, ILeaf
	{
		/// <summary>
		/// Unity-injected factory for an empty clone-layer leaf; CreateLeaf and
		/// CreateElnerenFileTagLeaf fill it through InitializeData.
		/// </summary>
		[Dependency]
		public Func<ILeaf> CloneLeafObject { get; set; }

		[Dependency]
		public Func<ILeafObject> CoreLeafObject { get; set; }

		/// <summary>
		/// Unity-injected factory that wraps a leaf and its DMS rendition as an IFile; CloneFile
		/// uses it to copy Clob-stored content.
		/// </summary>
		[Dependency]
		public Func<eCTD.Core.Interface.Agents.ILeaf, IDmsRendition, IFile> FileObject { get; set; }

		[Dependency]
		public Func<IServiceHelper> GetServiceHelper { get; set; }

		[Dependency]
		public Func<Common.Core.Logic.Property> GetPropertyCommon { get; set; }

		/// <summary>
		/// Narrows the base Settings to the clone settings; the "as" cast yields null when Settings
		/// is not the clone interface, and every member read through it then throws.
		/// </summary>
		protected new IConfigurationSettings ConfigurationSettings => Settings as IConfigurationSettings;

		/// <summary>
		/// Maps this leaf's folder onto the matching folder in the target submission, passing the
		/// shared offset dictionary through.
		/// </summary>
		public IFolderObject GetFolder(ISubmission submission, ref Dictionary<long, double> offsetSortOrderDic)
		{
			return Folder.GetCompatibleNodeFrom(submission, ref offsetSortOrderDic);
		}

		/// <summary>
		/// Looks up the clone-layer wrapper for a leaf object in the submission of this application
		/// with the same sequence number. For example, sequence 7 is formatted as "0007". On a
		/// match, the ref argument is swapped for the wrapper's own Handle, so later hashtable
		/// lookups use that instance. Returns null when no leaf in that submission has the ID.
		/// </summary>
		private ILeaf FindLeaf(ref ILeafObject leafObject)
		{
			var app = Submission.Application as IApplication;
			var sequenceNumber = new SequenceNumber(leafObject.Submission.SequenceNumber.ToString("0000"));
			var submission = app.GetSubmission(sequenceNumber);
			var id = leafObject.ID;
			foreach (var leaf in submission.Leaves)
				if (leaf.Handle.ID == id)
				{
					leafObject = leaf.Handle;
					return leaf;
				}

			return null;
		}

		#region Constructors

		[InjectionConstructor]
		public Leaf()
		{
		}

		public Leaf(ISubmission submission, ILeafObject source) : base(submission, source)
		{
		}

		#endregion

		#region Methods

        /// <summary>
        /// Rebuilds a leaf's lifecycle as New leaves in the target. Title nodes, an unresolved
        /// folder or a folder that takes no leaves return null. The shared consolidatedLeafs table,
        /// keyed by leaf object, marks leaves already handled in this run; a leaf found there again
        /// returns null. Returns a table mapping each source leaf to its created target leaf.
        /// </summary>
        public virtual Hashtable ConsolidateTo(ISubmission submission, ref Hashtable consolidatedLeafs, ref Dictionary<long, double> offsetSortOrderDic, bool isUpdateHref = false, Dictionary<string, string> languageCodes=null)
        {
            if (Handle.LeafType == LeafType.VirtualTitleNode || Handle.LeafType == LeafType.TitleNode) return null;

            var targetFolderObj = GetFolder(submission, ref offsetSortOrderDic);
            if (targetFolderObj == null) return null;

            if (!targetFolderObj.CanHaveLeaf) return null;

            if (consolidatedLeafs == null)
            {
                consolidatedLeafs = new Hashtable();
            }

            var leaf = (ILeaf)this;
            var leafObject = leaf.Handle;
            var al = new ArrayList();

            // A Delete leaf is not cloned itself, but its chain is still walked so that the leaves
            // it removed are recorded as handled.
            if (leaf.Operation != Operation.Delete)
            {
                if (consolidatedLeafs.ContainsKey(leafObject))
                {
                    return null;
                }
                consolidatedLeafs.Add(leafObject, leaf);
                al.Add(leaf);
            }

            // prevOperation is always the operation of the newer leaf that points at the current
            // leafObject, and it decides what happens to that older leaf.
            var prevOperation = leafObject.Operation;

            leafObject = leafObject.ModifiedLeaf;
            while (leafObject != null)
            {
                leaf = FindLeaf(ref leafObject);
                // Leaves behind a Replace or Delete are marked as consumed here; for Add, the case
                // below does the marking so that it can detect a leaf seen before.
                if (prevOperation != Operation.Add)
                    if (!consolidatedLeafs.ContainsKey(leafObject))
                    {
                        consolidatedLeafs.Add(leafObject, leaf);
                    }

                switch (prevOperation)
                {
                    case Operation.New:
                        leafObject = null;
                        continue;
                    case Operation.Replace:
                        prevOperation = leafObject.Operation;
                        leafObject = leafObject.ModifiedLeaf;
                        continue;
                    // Trace: current C (Add) points at B (Add), and B points at A (New). B is
                    // recorded and al becomes [B, C]. A is then recorded and al becomes [A, B, C].
                    // The walk stops because A has no modified leaf.
                    case Operation.Add:
                        if (consolidatedLeafs.ContainsKey(leafObject))
                        {
                            leafObject = null;
                            continue;
                        }

                        consolidatedLeafs.Add(leafObject, leaf);

                        // Leaves listed in ExclusiveLeaves are still recorded as handled but are
                        // not re-created.
                        if (!ConfigurationSettings.ExclusiveLeaves.Contains(leafObject.ID))
                        {
                            al.Insert(0, leaf);
                        }

                        prevOperation = leafObject.Operation;
                        leafObject = leafObject.ModifiedLeaf;
                        continue;
                    // A deletion that points at a title node ends the walk there; otherwise the
                    // walk continues past the deleted leaf.
                    case Operation.Delete:
                        if (leafObject.LeafType == LeafType.TitleNode ||
                            leafObject.LeafType == LeafType.VirtualTitleNode)
                        {
                            leafObject = null;
                            continue;
                        }

                        prevOperation = leafObject.Operation;
                        leafObject = leafObject.ModifiedLeaf;
                        continue;
                    default:
                        leafObject = null;
                        continue;
                }
            }

            var targetHashTable = new Hashtable();
            var idx = 0;
            // al runs from the oldest appended leaf to the current one, so target leaves are
            // created in lifecycle order.
            foreach (ILeaf leafItem in al)
            {
                UpdateReferenceLeafHref(submission, targetFolderObj, leafItem.Handle);
                if (!CanCloneToTarget(leafItem, targetFolderObj, submission)) continue;

                // The offset is added to the source handle's in-memory SortOrder, and CreateLeaf
                // then copies it. With a target folder maximum of 12, source orders 3 and 5 become
                // 15 and 17, because the cached offset does not grow.
                leafItem.Handle.SortOrder += CalculateOffsetSortOrder(targetFolderObj, ref offsetSortOrderDic);

                ILeaf targetLeaf = leafItem.CreateLeaf(submission, targetFolderObj, Operation.New, isUpdateHref, languageCodes);
                targetHashTable[leafItem] = targetLeaf;
            }
            return targetHashTable;
        }

		/// <summary>
		/// Clones just this leaf. Title nodes and folders that cannot take leaves yield null. In an
		/// incremental clone with a source sequence set, Delete leaves are skipped and the others
		/// become New, because their lifecycle targets are not carried over. Returns the created
		/// leaf, or null when the file-exists policy refuses it.
		/// </summary>
		public virtual ILeaf CopyTo(ISubmission submission, ref Dictionary<long, double> offsetSortOrderDic, bool isUpdateHref = false, Dictionary<string, string> languageCodes = null)
		{
			if (Handle.LeafType == LeafType.VirtualTitleNode || Handle.LeafType == LeafType.TitleNode) return null;

			var targetFolderObj = GetFolder(submission, ref offsetSortOrderDic);
			if (targetFolderObj == null) return null;

			if (!targetFolderObj.CanHaveLeaf) return null;

			if (ConfigurationSettings.IncrementalClone &&
				_settings.SourceSequence != null &&
				Handle.Operation == Operation.Delete)
			{
				return null;
			}

			UpdateReferenceLeafHref(submission, targetFolderObj, Handle);
			if (CanCloneToTarget(this, targetFolderObj,submission))
			{
				Operation operation;
				if (ConfigurationSettings.IncrementalClone &&
					_settings.SourceSequence != null)
				{
					operation = Operation.New;
				}
				else
				{
					operation = Handle.Operation;
				}

				// Sort orders are shifted past the target folder's current maximum for incremental
				// clones, or when the region or region version differs, which places the cloned
				// leaves after existing content.
				if (ConfigurationSettings.IncrementalClone ||
					(Handle.Submission.Region != submission.Handle.Region ||
					Handle.Submission.RegionVersion != submission.Handle.RegionVersion))
				{
					Handle.SortOrder += CalculateOffsetSortOrder(targetFolderObj, ref offsetSortOrderDic);
				}

				return CreateLeaf(submission, targetFolderObj, operation, isUpdateHref, languageCodes);
			}

			return null;
		}

		/// <summary>
		/// A leaf counts as standalone only when nothing references it (title and comment nodes
		/// skip that check), it starts its own lifecycle (LifeCycleOrigin equals its ID), and no
		/// leaf in the submission uses it as a lifecycle origin. Only such a leaf can be replaced
		/// without breaking other leaves.
		/// </summary>
		public virtual bool IsStandaloneLeaf(Common.Region.Core.Base.Logic.LeafObject leaf,
			ISubmission submission)
		{
			if (leaf.LeafType != LeafType.VirtualTitleNode &&
				leaf.LeafType != LeafType.TitleNode && leaf.LeafType != LeafType.Comment)
				if (leaf.ReferencedLeafs.Count > 0)
					return false;

			if (leaf.LifeCycleOrigin != leaf.ID)
				return false;

			if (submission.LeafLifecycleOriginList.Contains(leaf.ID))
				return false;

			return true;
		}

		/// <summary>
		/// Adjusts a Ref leaf's href in place before cloning. Example: "../0003/m1/a.pdf" has its
		/// leading "../" stripped to "0003/m1/a.pdf". If the applications differ, it becomes
		/// "../../AppA/0003/m1/a.pdf", with AppA being the source application's name. Hrefs without
		/// a leading "../", or with a second "../", are left alone.
		/// </summary>
		private void UpdateReferenceLeafHref(ISubmission submission, IFolderObject folder, ILeafObject leafObject)
		{
			if (leafObject.LeafType != LeafType.Ref)
				return;

			// When the reference points into the same folder, that call has already turned the
			// leaf into a plain File leaf, so there is nothing further to do.
			if (IsReferenceFromSameFolder(submission, folder, leafObject))
				return;

			var oldFileName = leafObject.HRef;

			if (oldFileName.IndexOf("../") != 0)
				return;

			oldFileName = oldFileName.Substring(3);

			if (oldFileName.IndexOf("../") >= 0)
				return;

			if (submission.Application.Name != leafObject.Submission.Application.Name)
			{
				var basePath = "{0}/{1}/{2}";
				leafObject.HRef = string.Format(basePath, "../..", leafObject.Submission.Application.Name, oldFileName);
			}

			// Reached only for cross-sequence refs: the leaf takes over the referenced leaf's
			// rendition key.
			leafObject.DmsRenditionKey = leafObject.ReferenceLeaf.DmsRenditionKey;
		}

		/// <summary>
		/// Despite its name, this method changes the leaf. A Ref leaf whose href starts with "../"
		/// and whose referenced leaf sits in the same folder node is rewritten as a File leaf under
		/// the target folder. Example: "../0002/m1/a.pdf" with LeafPath "m1/eu" becomes
		/// "m1/eu/a.pdf". It takes the referenced leaf's rendition and file locator, clears the
		/// reference key and returns true.
		/// </summary>
		private bool IsReferenceFromSameFolder(ISubmission submission, IFolderObject folder, ILeafObject leaf)
		{
			if (submission == null || folder == null || leaf == null)
			{
				return false;
			}

			if (leaf.LeafType != LeafType.Ref)
			{
				return false;
			}

			var originalHRef = leaf.HRef;
			var referenceLeaf = leaf.ReferenceLeaf;
			if (!(originalHRef.IndexOf("../") == 0 && referenceLeaf != null))
			{
				return false;
			}

			if (leaf.FolderNodeKey != referenceLeaf.FolderNodeKey)
			{
				return false;
			}

			var fileName = originalHRef.Substring(originalHRef.LastIndexOf("/") + 1);
			var newHRef = folder.LeafPath + "/" + fileName;

			leaf.HRef = newHRef;
			leaf.LeafType = LeafType.File;
			leaf.DmsRenditionKey = referenceLeaf.DmsRenditionKey;
			leaf.FileLocator = referenceLeaf.FileLocator;
			leaf.ReferenceLeafNodeKey = 0;

			return true;
		}

		/// <summary>
		/// Applies the FileExistAction policy, and only during incremental clones. "Skip" refuses
		/// the leaf when a matching file is already in the target folder. "Append" and any
		/// unrecognised value always allow it. "Replace" deletes the existing leaf first, but only
		/// if it is standalone; otherwise it logs a warning and refuses.
		/// </summary>
		private bool CanCloneToTarget(ILeaf sourceLeaf, IFolderObject targetFolder,ISubmission submission)
		{
			if (!ConfigurationSettings.IncrementalClone)
			{
				return true;
			}

			var targetLeaf = IsFileNameExists(sourceLeaf, targetFolder);
			switch (ConfigurationSettings.FileExistAction)
			{
				case "Skip":
					return targetLeaf == null;
				case "Append":
					return true;
				case "Replace":
					if (targetLeaf != null)
					{
						if (!IsStandaloneLeaf(targetLeaf, submission))
						{
							ConfigurationSettings.Logger.CloneWarning(sourceLeaf.Handle, "Warning.Clone.Leaf.Skipped.1",
								sourceLeaf.Handle.LeafID);
							return false;
						}

						DeleteLeaf(targetFolder, targetLeaf);
					}

					return true;
				default:
					return true;
			}
		}

		/// <summary>
		/// Returns the first target-folder leaf with the same leaf type and an equal file name, or
		/// null. For Ref leaves, on either side, the referenced leaf's href is compared. Target
		/// leaves without a DMS rendition are ignored.
		/// </summary>
		private ILeafObject IsFileNameExists(ILeaf sourceLeaf, IFolderObject targetFolder)
		{
			var sourceLeafObject = sourceLeaf.Handle;
			string sourceFileName = sourceLeafObject.HRef;

			if (sourceLeafObject.LeafType == LeafType.Ref)
			{
				sourceFileName = sourceLeafObject.ReferenceLeaf.HRef;
			}

			foreach (ILeafObject targetLeafObject in targetFolder.GetLeafNodes())
			{
				string targetFileName = string.Empty;
				if (targetLeafObject.LeafType == LeafType.Ref)
				{
					if (targetLeafObject.ReferenceLeaf.DmsRendition == null)
					{
						continue;
					}

					targetFileName = targetLeafObject.ReferenceLeaf.HRef;
				}
				else
				{
					if (targetLeafObject.DmsRendition == null)
					{
						continue;
					}

					targetFileName = targetLeafObject.HRef;
				}

				if (sourceLeafObject.LeafType == targetLeafObject.LeafType &&
					StringHelper.Equals(sourceFileName, targetFileName, true, true, true))
					return targetLeafObject;
			}

			return null;
		}

		/// <summary>
		/// Removes the leaf from the folder, deletes its database-stored file when it uses the Clob
		/// locator, marks each hyperlink and bookmark as Deleted = 1 and deletes it, and deletes
		/// the leaf row last.
		/// </summary>
		private void DeleteLeaf(IFolderObject targetFolder, ILeafObject leaf)
		{

			targetFolder.RemoveLeaf(leaf);

			if (leaf.FileLocator== FileLocator.Clob)
			{
				if(leaf.FileObject!= null) leaf.FileObject.DeleteDb();
			}
			foreach (var link in leaf.Links)
			{
				if (link is ILeafHyperLink)
				{
					var hyperLink = link as ILeafHyperLink;
					var vlmLink = hyperLink.HyperLink as VlmLink;
					if (vlmLink != null)
					{
						vlmLink.Deleted = 1;
						vlmLink.DeleteDb();
					}
				}
				else if(link is ILeafBookmark)
				{
					var bookmark = link as ILeafBookmark;
					var vlmBookmark = bookmark.Bookmark as VlmBookmark;
					if (vlmBookmark != null)
					{
						vlmBookmark.Deleted = 1;
						vlmBookmark.DeleteDb();
					}
				}
			}
			leaf.DeleteDb();
		}
		protected virtual ILeaf Open(ISubmission submission, eCTD.Core.Interface.Agents.ILeaf leaf)
		{
			if (submission == null) throw new ArgumentNullException("submission is null");
			if (leaf == null) throw new ArgumentNullException("leaf is null");
			return new Leaf(submission, leaf.Handle);
		}

		/// <summary>
		/// Resolves the referenced leaf's LeafID to a leaf object key in refKey; refKey stays 0 on
		/// failure. Warnings are logged only when validate is true. The lookup tries the target's
		/// submission, then this leaf's submission, then the referenced leaf's own submission.
		/// </summary>
		public override bool ValidateReference(eCTD.Core.Interface.Agents.ILeaf target, bool validate, out long refKey)
		{
			refKey = 0;
			ILeafObject leaf = Handle;

			long referenceLeafNodeKey = leaf.ReferenceLeafNodeKey;
			if (referenceLeafNodeKey == 0)
			{
				if (validate)
					Settings.Logger.CloneWarning(leaf, "Warning.Clone.Leaf.Reference.1", leaf.ID);
				return false;
			}

			ILeafObject outref = leaf.ReferenceLeaf;
			if (outref == null)
			{
				if (validate)
					Settings.Logger.CloneWarning(leaf, "Warning.Clone.Leaf.Reference.NotExist.1", leaf.ID);
				return false;
			}

			string leafId = outref.LeafID;
			if (leafId == null || leafId.Length == 0)
			{
				if (validate)
					Settings.Logger.CloneWarning(outref, "Warning.Clone.Leaf.NoLeafId.1", outref.ID);
				return false;
			}

			ISubmissionBase container = target.Submission;
			refKey = container.GetLeafObjectIdFromLeafId(leafId);
			if (refKey == 0)
			{
				container = Submission;
				refKey = container.GetLeafObjectIdFromLeafId(leafId);
			}

			if (refKey == 0 && outref != null)
			{
				refKey = outref.Submission.GetLeafObjectIdFromLeafId(leafId);
			}

			if (refKey == 0)
			{
				// When the first lookup failed, container was switched to this leaf's submission,
				// so the warning reports that submission's ID.
				if (validate)
					Settings.Logger.CloneWarning(outref, "Warning.Clone.Leaf.NotExist.2", leafId, container.ID);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Creates and persists a copy of this leaf under the given folder in the target
		/// submission. The Operation is set before SetTargetLifeCycleOrigin, because that method
		/// acts only on non-New leaves.
		/// </summary>
		public virtual ILeaf CreateLeaf(ISubmission submission, IFolderObject folder, Operation operation, bool isUpdateHref = false, Dictionary<string, string> languageCodes=null)
		{
			var newFolder = this.Folder.CreateInstance(folder, submission);

			ILeafObject leafObject = Handle.CreateLeafObject();

			ILeaf newLeaf = CloneLeafObject();
			newLeaf.InitializeData(submission, leafObject);

            newLeaf.Handle.Name = Handle.Name;

            newLeaf.Handle.Description = Handle.Description;
			
			newLeaf.Handle.ParentFolder = folder;
			newLeaf.Handle.Operation = operation;
			newLeaf.Handle.SortOrder = Handle.SortOrder;			
			newLeaf.Handle.Checksum = Handle.Checksum;
			newLeaf.Handle.FileLocator = Handle.FileLocator;

			if (ConfigurationSettings.PreserveLeafID)
			{
				newLeaf.Handle.LeafID = Handle.LeafID;
			}

			// When isUpdateHref is set, only the file name of the old href is kept and it is
			// placed under the target folder's LeafPath.
			if (isUpdateHref)
			{
				newLeaf.HRef = CreateNewHref(HRef, folder.LeafPath);
			}
			else
			{
				newLeaf.HRef = HRef;
			}
						
			SetReference(newLeaf, false);
			SetTargetLifeCycleOrigin(submission, newLeaf);

			newLeaf.Handle.LeafType = Handle.LeafType;
			newLeaf.Handle.FileTag = Handle.FileTag;
			newLeaf.Handle.SiteId = Handle.SiteId;

			// Clob content is copied into a new rendition of the target document type; any other
			// locator shares the source rendition.
			if (Handle.FileLocator == FileLocator.Clob)
			{
				CloneFile(newLeaf, ConfigurationSettings.TargetDocumentType);
			}
			else
			{
				newLeaf.Handle.DmsRendition = Handle.DmsRendition;
			}

			// The property set must be saved before the data model is given its key, and both must
			// happen before InsertDb so that the key is stored with the row.
			if (Handle.Property != null)
			{
				newLeaf.Handle.Property = ClonePropertyLeaf(languageCodes);
				newLeaf.Handle.Property.Save();
				newLeaf.Handle.DataModel.PropertyKey = newLeaf.Handle.Property?.ID ?? newLeaf.Handle.DataModel.PropertyKey;
			}
			if(!ConfigurationSettings.PreserveLeafID)
			{
				SetOldLeafId(newLeaf.Handle);
			}
			newLeaf.Handle.InsertDb();

			var fileName = newLeaf.Handle.FileObject == null ? null : newLeaf.Handle.FileObject.Name;
			ConfigurationSettings.Logger.Log(newLeaf.Handle, "AuditTrail.Leaf.Created.3", newLeaf.Handle.Name, newLeaf.Handle.LeafID, fileName);
			ConfigurationSettings.Logger.Log(newLeaf.Handle, "AuditTrail.Leaf.Cloned.2", Submission.Application.Name, Submission.Sequence.ToString());

			// Comments are copied only after the leaf is inserted and attached to the folder.
			folder.InsertLeaf(newLeaf.Handle);

			CopyCommentsTo(newLeaf.Handle);
			return newLeaf;
		}

		/// <summary>
		/// Builds a leaf from an ELNEREN file-tag leaf object rather than from this leaf. It takes
		/// the supplied reference key and the lifecycle fields as given, and copies no properties,
		/// files or comments and writes no audit entries.
		/// </summary>
		public virtual ILeaf CreateElnerenFileTagLeaf(ISubmission submission, IFolderObject folder, ILeafObject sourceElnerenFileTag,long referenceLeafNodeKey, Operation operation)
		{
			var leafObject = CoreLeafObject();
			ILeaf newLeaf = CloneLeafObject();
			newLeaf.InitializeData(submission, leafObject);

            newLeaf.Handle.Name = sourceElnerenFileTag.Name;
            newLeaf.Handle.Description = sourceElnerenFileTag.Description;

            newLeaf.Handle.ParentFolder = folder;
			newLeaf.Handle.Operation = operation;
			newLeaf.Handle.SortOrder = sourceElnerenFileTag.SortOrder;
			newLeaf.Handle.Checksum = sourceElnerenFileTag.Checksum;
			newLeaf.Handle.FileLocator = sourceElnerenFileTag.FileLocator;
			newLeaf.HRef = sourceElnerenFileTag.HRef;
			newLeaf.Handle.ReferenceLeafNodeKey = referenceLeafNodeKey;
			newLeaf.Handle.ModifiedFile = sourceElnerenFileTag.ModifiedFile;
			newLeaf.Handle.LifeCycleOrigin = sourceElnerenFileTag.LifeCycleOriginValue;
			newLeaf.Handle.LeafNodeStatus = sourceElnerenFileTag.LeafNodeStatus;
			newLeaf.Handle.NodeGroupKey = 0; // ELNEREN section node does not have parent node group.

			SetTargetLifeCycleOrigin(submission, newLeaf);

			newLeaf.Handle.LeafType = sourceElnerenFileTag.LeafType;
			newLeaf.Handle.FileTag = sourceElnerenFileTag.FileTag;
			newLeaf.Handle.SiteId = sourceElnerenFileTag.SiteId;

			newLeaf.Handle.InsertDb();

			return newLeaf;
		}

		/// <summary>
		/// Copies each comment when IncludeComment is set. A failing comment is logged against this
		/// leaf and the copy moves on to the next one; a failure outside the loop is logged against
		/// the target.
		/// </summary>
		public virtual void CopyCommentsTo(ILeafObject target)
		{
			try
			{
				if (ConfigurationSettings.IncludeComment)
				{
					var commentCount = Comments.Count();
					for (var i = 0; i < commentCount; ++i)
					{
						try
						{
							Comments[i].CopyTo(target);
						}
						catch (Exception ex)
						{
							var errorMsg = "Error.Clone.Comment.Failed.1";
							var args = new object[] { Comments[i].Handle.ID };
							ConfigurationSettings.Logger.CloneError(Handle, ex, errorMsg, args);
						}
					}
				}
			}
			catch (Exception ex)
			{
				var errorMsg = "Error.Clone.Leaf.Comment.Failed.1";
				var args = new object[] { Handle.ID };
				ConfigurationSettings.Logger.CloneError(target, ex, errorMsg, args);
			}
		}

		/// <summary>
		/// Without a file object the target's rendition is left untouched; otherwise the file is
		/// cloned and the target takes the new rendition.
		/// </summary>
		public virtual void CloneFile(ILeaf target, DocumentType targetDocumentType)
		{
			if (Handle.FileObject == null) return;
			IFile docInfo = FileObject(this, Handle.DmsRendition);
			target.Handle.DmsRendition = docInfo.Clone(target, targetDocumentType).Handle;
		}

		/// <summary>
		/// For non-New leaves, links the target into the target application's lifecycle. It copies
		/// ModifiedFile and resolves the modified submission by parsing the source modified leaf's
		/// submission name as a sequence number. It then copies LifeCycleOrigin from the resolved
		/// modified leaf.
		/// </summary>
		private void SetTargetLifeCycleOrigin(ISubmission targetSubmission,
			ILeaf targetLeaf)
		{
			if (targetSubmission == null || targetLeaf == null)
				return;

			if (targetLeaf.Handle.Operation != Operation.New)
			{
				targetLeaf.Handle.ModifiedFile = Handle.ModifiedFile;

				var sequenceNumber = Convert.ToInt32(Handle.ModifiedLeaf.Submission.Name);
				targetLeaf.Handle.ModifiedSubmission = targetSubmission.Application.Handle.GetSubmission(sequenceNumber);

				var leafObject = !ConfigurationSettings.PreserveLeafID ? targetLeaf.Handle.ModifiedLeafPreserveLeafID : targetLeaf.Handle.ModifiedLeaf;
				if (leafObject != null)
				{
					targetLeaf.Handle.LifeCycleOrigin = leafObject.LifeCycleOrigin;

					if(!ConfigurationSettings.PreserveLeafID)
					{
						var modifiedFileStr = targetLeaf.Handle.ModifiedFile;
						if (string.IsNullOrEmpty(modifiedFileStr))
						{
							return;
						}
						// Without preserved leaf IDs, the fragment after '#' is replaced with the
						// resolved leaf's new ID, so "a/index.xml#L1" becomes "a/index.xml#L7".
						// Values without '#' are kept as they are.
						var hashIndex = modifiedFileStr.IndexOf('#');
						if (hashIndex != -1)
						{
							targetLeaf.Handle.ModifiedFile = modifiedFileStr.Substring(0, hashIndex + 1) + leafObject.LeafID;
						}
					}
				}
				
			}
		}

		/// <summary>
		/// Same standalone rule as the overload above, here for any leaf object; CanCloneToTarget
		/// calls this one.
		/// </summary>
		public virtual bool IsStandaloneLeaf(ILeafObject leaf, ISubmission submission)
		{
			if (leaf.LeafType != LeafType.VirtualTitleNode &&
				leaf.LeafType != LeafType.TitleNode && leaf.LeafType != LeafType.Comment)
				if (leaf.ReferencedLeafs.Count > 0)
					return false;

			if (leaf.LifeCycleOrigin != leaf.ID)
				return false;

			if (submission.LeafLifecycleOriginList.Contains(leaf.ID))
				return false;

			return true;
		}

		/// <summary>
		/// Gates cloning by the module-inclusion flags for modules 1 to 5; leaves in any other
		/// module are always eligible.
		/// </summary>
		public virtual bool IsEligibleToClone()
		{
			switch (Handle.Module)
			{
				case Modules.Module1:
					return ConfigurationSettings.IncludeModule1;
				case Modules.Module2:
					return ConfigurationSettings.IncludeModule2;
				case Modules.Module3:
					return ConfigurationSettings.IncludeModule3;
				case Modules.Module4:
					return ConfigurationSettings.IncludeModule4;
				case Modules.Module5:
					return ConfigurationSettings.IncludeModule5;
				default:
					return true;
			}
		}

		public string CreateNewHref(string oldHref, string newPath)
		{
			var fileName = Path.GetFileName(oldHref);
			var result = Path.Combine(newPath, fileName);

			return result;
		}

		/// <summary>
		/// Returns the per-folder offset cached in the shared dictionary, computing it once as the
		/// folder's maximum sort order. Later calls return that same value, even after leaves have
		/// been added.
		/// </summary>
		public double CalculateOffsetSortOrder(IFolderObject targetFolderObj, ref Dictionary<long, double> offsetSortOrderDic)
		{
			double offsetSortOrder = 0;
			if (!offsetSortOrderDic.ContainsKey(targetFolderObj.ID))
			{
				double maxSortOrder = GetMaxSortOrder(targetFolderObj);
				offsetSortOrderDic.Add(targetFolderObj.ID, maxSortOrder);
				offsetSortOrder = maxSortOrder;
			}
			else
			{
				double sortOrder = offsetSortOrderDic[targetFolderObj.ID];
				offsetSortOrder = sortOrder;
			}
			return offsetSortOrder;
		}

		/// <summary>
		/// Takes the largest sort order among the folder's leaves and its node-extension groups
		/// under the same template node, starting from 0, so an empty folder gives 0.
		/// </summary>
		public double GetMaxSortOrder(IFolderObject folder)
		{
			double maxSortOrder = 0;
			if (folder.NodeGroup.NodeGroups != null)
			{
				foreach (VELTATIA.TRS.Common.Core.Interface.INodeGroup nodeGroup in folder.NodeGroup.NodeGroups)
				{
					// only consider node groups with the folder's template node id that are node extensions
					if (nodeGroup.ParentTemplateNodeID != folder.TemplateNodeID || !nodeGroup.IsNodeExtension)
					{
						continue;
					}
					if (nodeGroup.SortOrder > maxSortOrder)
					{
						maxSortOrder = nodeGroup.SortOrder;
					}
				}
			}

			foreach (ILeafObject leaf in folder.Leaves)
			{
				if (leaf.SortOrder > maxSortOrder)
				{
					maxSortOrder = leaf.SortOrder;
				}
			}
			return maxSortOrder;
		}

		/// <summary>
		/// Copies all named values into a new property set, except that ManuallyValidated is reset
		/// to false. When languageCodes is non-empty, XmlLang is dropped unless its value appears
		/// among the dictionary's values, not its keys: with "en" present, "en" is kept and "fr" is
		/// dropped.
		/// </summary>
		public IProperty ClonePropertyLeaf(Dictionary<string, string> languageCodes=null)
		{
			IProperty targetLeafProperty = GetPropertyCommon().Create(GetServiceHelper().LoginService.Service);

			string[] sourceLeafNamedProperties = Handle.Property.GetValueNames();
			foreach (string name in sourceLeafNamedProperties)
			{
				if (name == "ManuallyValidated")
				{
					targetLeafProperty.SetValue(name, false);
				}
				else
				{
					object value = Handle.Property.GetValue(name);
					if (name == "XmlLang" && languageCodes != null && languageCodes.Count > 0)
					{
						if (!languageCodes.ContainsValue(value.ToString()))
						{
							continue;
						}
					}
					targetLeafProperty.SetValue(name, value);
				}
				
			}
			return targetLeafProperty;
		}

		/// <summary>
		/// Records this leaf's LeafID under "OldLeafId" on the target, creating and linking a
		/// property set when the target has none; an empty LeafID does nothing. The key is written
		/// to the data model only for a newly created set, because an existing one is already
		/// linked.
		/// </summary>
		public void SetOldLeafId(ILeafObject leafObject)
		{
			if (!string.IsNullOrEmpty(Handle.LeafID))
			{
				var isSetPropertyKey = false;
				var targetLeafProperty = leafObject.Property;
				if (targetLeafProperty == null)
				{
					isSetPropertyKey = true;

					targetLeafProperty = GetPropertyCommon().Create(GetServiceHelper().LoginService.Service);
					leafObject.Property = targetLeafProperty;
				}

				targetLeafProperty.SetValue("OldLeafId", Handle.LeafID);
				targetLeafProperty.Save();

				if (isSetPropertyKey)
				{
					leafObject.DataModel.PropertyKey = leafObject.Property?.ID ?? leafObject.DataModel.PropertyKey;
				}

			}
		}

        #endregion Methods
    }
}

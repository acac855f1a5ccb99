/*
 * Runs a publication clone as a cancellable, progress-reporting worker job. The loaded publication
 * object itself becomes the copy: its ID is cleared, it gets a unique name, and it is inserted
 * together with a user grant, its volumes, tables and nodes, while the source is reopened from the
 * database by its old ID. CreatePubNodes walks the cloned node list in step with the source's and,
 * when MigrateVLM is set, copies each document's links and bookmarks into groups keyed by the new
 * publication ID. Shared state carries results between steps: _leafPubHash maps old node IDs to
 * new ones and _leafRelations holds relations that Clone inserts only after every node exists.
 * Table entries are copied in two passes joined by _origTableEntries and _origTableEntryCounter.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Security.Permissions;
using System.Resources;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Enums;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Vlm;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables;
using System.Data;
using Unity;
using VELTATIA.TRS.Common.AuditTrail.Base;


namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.WorkerProcess
{
	/// <summary>
	/// Clone Publication Thread
	/// </summary>
	public class CloneWorker : WorkerProcess, ICloneWorker
	{
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private IPublication _publication;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="publication">Publication</param>
		/// <param name="migrateVLM">MigrateVLM</param>
		public CloneWorker(IPublication publication, bool migrateVLM)
		{
			// MigrateVLM is read for each document node in CreatePubNodes, so setting it false
			// skips all link and bookmark copying.
			this.MigrateVLM = migrateVLM;
			this.Publication = publication;
		}

		#region Fields

		/// <summary>
		/// Each of these getters calls its injected factory on every read, so every use returns a
		/// fresh object; a single line that uses one of them twice works on two separate instances.
		/// </summary>
		VlmLinkRelationShip _vcmLinkRelationShip
		{
			get { return CreateVcmLinkRelationShip(); }
		}

		VlmLinkAuditTrail _vcmLinkAuditTrail
		{
			get { return CreateVcmLinkAuditTrail(); }
		}

		VlmBookmarkRelationShip _vcmBookmarkRelationShip
		{
			get { return CreateVcmBookmarkRelationShip(); }
		}


		VlmBookmarkGroup _vcmBookmarkGroup
		{
			get { return CreateVcmBookmarkGroup(); }
		}


		VlmLeafRelation _vcmLeafRelation
		{
			get { return CreateVcmLeafRelation(); }
		}

		VlmBookmark _vcmBookmark
		{
			get { return CreateVcmBookmark(); }
		}


		VlmLink _vcmLink
		{
			get { return CreateVcmLink(); }
		}

		/// <summary>
		/// Both group IDs stay at -1 until the first document node creates the group, and are then
		/// shared by every later node of this clone.
		/// </summary>
		private long _linkGroupId = -1;
		private long _bookmarkGroupId = -1;
		/// <summary>
		/// This product key is stamped on every leaf relation this worker builds.
		/// </summary>
		private long _ipubProductKey = 2;
		/// <summary>
		/// These hold the original keys of link rows and root bookmark rows already copied, so a
		/// row returned for more than one document node is copied only once; lookups are linear.
		/// </summary>
		private ArrayList _processedLinks = new ArrayList();
		private ArrayList _processedBookmarks = new ArrayList();
		private ArrayList _leafRelations = new ArrayList();
		/// <summary>
		/// Maps each source document node ID to the ID of its inserted copy, and is used to
		/// re-point leaf relation targets once all nodes exist.
		/// </summary>
		private Hashtable _leafPubHash = new Hashtable();
		/// <summary>
		/// Pass 1 fills this list with the source table entries in tree order, and pass 2 reads it
		/// back by position through the counter.
		/// </summary>
		private ArrayList _origTableEntries = new ArrayList();
		private int _origTableEntryCounter = 0;
		private bool _migrateVLM = true;

		#endregion

		#region Properties
		public IPublication Publication
		{
			get { return _publication; }
			set { _publication = value; }
		}

		/// <summary>
		/// The factories below are set by Unity property injection and must be in place before the
		/// job runs, because the getters above call them directly.
		/// </summary>
		[Dependency]
		public Func<VlmBookmark> CreateVcmBookmark { get; set; }

		[Dependency]
		public Func<VlmLinkAttribute> CreateVcmLinkAttribute { get; set; }


		[Dependency]
		public Func<VlmLeafRelation> CreateVcmLeafRelation { get; set; }


		[Dependency]
		public Func<VlmLinkAuditTrail> CreateVcmLinkAuditTrail { get; set; }

		[Dependency]
		public Func<VlmLink> CreateVcmLink { get; set; }

		[Dependency]
		public Func<VlmLinkRelationShip> CreateVcmLinkRelationShip { get; set; }

		[Dependency]
		public Func<VlmBookmarkRelationShip> CreateVcmBookmarkRelationShip { get; set; }

		[Dependency]
		public Func<VlmLinkGroup> CreateVcmLinkGroup { get; set; }

		[Dependency]
		public Func<VlmBookmarkGroup> CreateVcmBookmarkGroup { get; set; }

		[Dependency]
		public Func<VlmBookmarkAttribute> CreateVcmBookmarkAttribute { get; set; }

		[Dependency]
		public Func<TableEntryCollection> CreateTableEntryCollection { get; set; }

		[Dependency]
		public Func<IVolume> CreateVolumeService { get; set; }

		[Dependency]
		public Func<IPublication, IPrivileges, IGrantedPublications> GetGrantedPublicationsByPublicationAndPrivileges { get; set; }

		[Dependency]
		public Func<IServiceHelper> GetServiceHelper { get; set; }

		public override DatabaseTransactionType DatabaseTransactionType
		{
			get { return DatabaseTransactionType.Write; }
		}


		public override bool SupportsProgressBar
		{
			get { return true; }
		}

		public override String WorkerName
		{
			get { return "Clone"; }
		}
		#endregion

		/// <summary>
		/// Adds the publication being cloned to the data the base class builds.
		/// </summary>
		protected override WorkerProcessData WorkerProcessData
		{
			get
			{
				WorkerProcessData data = base.WorkerProcessData;
				data.Publication = this.Publication;
				return data;
			}
		}


		protected override WorkerProcessStatus DoWorkInternal()
		{
			return Clone();
		}

		#region Clone Methods


		public WorkerProcessStatus Clone()
		{
			// The custom variables are copied before any database work and written back after the
			// nodes are created; when there are none, an empty list is written back.
			SortedList customVars = new SortedList();
			if ((Publication.CustomVars != null) && (Publication.CustomVars.Count > 0))
			{
				customVars = (SortedList)Publication.CustomVars.Clone();
			}

			int nodeCount = 0;
			if (Publication.RootNode is IOutlineNode)
				nodeCount = ((IOutlineNode)Publication.RootNode).GetFlatNodes().Count;

			// Example: a root with 15 flat nodes gives a maximum of 300. At the end the bar is set
			// straight to this maximum, whatever number of steps was taken.
			SetProgressBarMax(nodeCount * 10 * 2);


			// Clearing the ID makes InsertDb store this same object as a new publication; origId
			// is then the only handle on the source, used to reopen it from the database.
			long origId = Publication.ID;
			Publication.ID = 0;
			Publication.Name = GetUniquePubName(Publication.Name);

			CheckCancellationFlag();

			SetStatusMessage("Creating new publication", MessageSeverity.Debug);


			Publication.InsertDb();


			// Assign privileges to the new publication.
			AssignPrivilege();


			// Volumes are inserted before any node, because each inserted node is assigned one of
			// these volumes.
			CreateVolumeNodes(origId);


			SetStatusMessage("Copying nodes", MessageSeverity.Debug);

			CheckCancellationFlag();

			// A false result comes from CreatePubNodes when a node that must be removed is the
			// last in the list; any exception is logged and reported as critical. In both cases
			// the job finishes with errors, and the rows inserted so far are left in place.
			try
			{
				if (CreatePubNodes(Publication, origId) == false)
					return WorkerProcessStatus.FinishedWithErrors;
			}
			catch (Exception e)
			{
				log.Error(e.Message, e);
				// A node failure is reported as critical, and the job finishes with errors.
				SetStatusMessage(String.Format("An exception occurred creating publication nodes: {0}", e.Message), MessageSeverity.Critical);
				return WorkerProcessStatus.FinishedWithErrors;
			}

			CheckCancellationFlag();
			// The status read here is assigned again after the custom variables are reset and
			// updated, so UpdateDb writes the status the publication had before that step.
			string pubStatus = Publication.PublicationStatus;
			Publication.ResetCustomVars();
			Publication.CustomVars = customVars;
			Publication.UpdateCustomVars();
			Publication.PublicationStatus = pubStatus;
			Publication.UpdateDb();

			// Targets are remapped only now, because a relation can point at a node that was
			// inserted after its source. Example: a target of old node 501, cloned as 902, becomes
			// 902. A target that was never cloned becomes 0.
			foreach (VlmLeafRelation leafRelation in _leafRelations)
			{
				CheckCancellationFlag();
				if (_leafPubHash.Contains(leafRelation.TargetLeafKey))
				{
					leafRelation.TargetLeafKey = (long)_leafPubHash[leafRelation.TargetLeafKey];
				}
				else
				{
					leafRelation.TargetLeafKey = 0;
				}
				leafRelation.InsertDb();
			}

			// Cancellation is switched off once the relations are written, and the bar is filled
			// to its maximum.
			SetCancellable(false, false);
			SetProgressBarValue(GetProgressBarMax());

			SetStatusMessage("Finished creating new publication", MessageSeverity.Debug);
			CheckCancellationFlag();

			return WorkerProcessStatus.FinishedSuccessfully;
		}

		/// <summary>
		/// Copies the links and bookmarks of one document node and records its old-to-new node
		/// mapping. The mapping is recorded first, even when the node has no PDF rendition, so
		/// relations can still target such nodes. Both groups are created once per clone, keyed by
		/// the new publication ID. If a group insert fails, the method returns and leaves that
		/// group ID at -1, so the next node tries to create it again; a failed link group insert
		/// also skips the bookmarks.
		/// </summary>
		private void MigrateVirtualLinksAndBookmarks(long pubNodeId, long pubID, IDmsRendition dmsRend, long oldPubNodeId, long oldPubId)
		{
			if (!_leafPubHash.Contains(oldPubNodeId))
			{
				_leafPubHash.Add(oldPubNodeId, pubNodeId);
			}

			dmsRend = dmsRend.PdfDmsRendition;

			if (dmsRend == null)
				return;


			if (_linkGroupId == -1)
			{
				//Create a lik group if it is not existing..
				VlmLinkGroup newvcmLinkGroup = CreateVcmLinkGroup();
				if (!newvcmLinkGroup.InsertLinkGroupInfo(@"IPUB\PublicationKey\" + pubID.ToString()))
					return;
				_linkGroupId = newvcmLinkGroup.ID;
			}

			string origPubLinkKey = @"IPUB\PublicationKey\" + oldPubId.ToString();
			// The source group ID is used to test whether each link row belongs to the source
			// publication.
			long orgLinkGroupId = CreateVcmLinkGroup().GetLinkGroupKey(origPubLinkKey);

			//Copy the existing link
			Object[] result = _vcmLink.GetAllLinkInfo(dmsRend.ID, origPubLinkKey, String.Empty, 0, 0, 0, null);
			// The first element is a success flag and the second holds the rows, so a failed
			// lookup skips every link but still goes on to the bookmarks.
			if (Convert.ToBoolean(result[0]))
			{
				DataRowCollection drc = (DataRowCollection)result[1];

				foreach (DataRow dr in drc)
				{
					try
					{
						if (_processedLinks.Contains(Convert.ToInt64(dr["HYPERLINK_KEY"])))
							continue;
						_processedLinks.Add(Convert.ToInt64(dr["HYPERLINK_KEY"]));
						VlmLink vcmLink = CreateVcmLink();
						vcmLink.Db2Object(dr);

						// This is the ID loaded from the source row, captured before InsertDb so
						// that the source link can still be referred to after the object is saved
						// as a new row.
						long newLinkKey = vcmLink.ID;
						// Only links related to the source publication's group are copied. The
						// attribute and the relationship to the new group are tied to the ID the
						// link carries after InsertDb.
						if (_vcmLinkRelationShip.IsExistLinkRelationShip(newLinkKey, orgLinkGroupId, true))
						{
							vcmLink.InsertDb();
							//Insert audit trail
							_vcmLinkAuditTrail.Log(vcmLink, VcmActionCode.LinkCopy, @"VELVOVOPublisher", _vcmLinkAuditTrail.GetDescriptionForCopy(vcmLink, newLinkKey));

							//Insert link attribute
							VlmLinkAttribute attribute = CreateVcmLinkAttribute();
							attribute.Db2Object(dr);
							attribute.HyperLinkKey = vcmLink.ID;
							attribute.InsertDb();

							//insert link relationshipo
							VlmLinkRelationShip vcmLinkRelationShip = CreateVcmLinkRelationShip();
							vcmLinkRelationShip.InsertLinkRelationShipInfo(vcmLink.ID, _linkGroupId);
						}

						// The leaf relation lookup runs for every row, inserted or not, keyed by
						// the source link and the old node. Its target is stored as an old node ID
						// for Clone to remap later.
						long tKey = _vcmLeafRelation.GetTargetLeafNodeKey("VELVOVOPublisher", (long)VcmItemType.LINK, newLinkKey, oldPubNodeId);

						if (tKey != 0)
						{
							VlmLeafRelation lRel = CreateVcmLeafRelation();
							lRel.ProductKey = _ipubProductKey;
							lRel.Type = (long)VcmItemType.LINK;
							lRel.LinkKey = vcmLink.ID;
							lRel.SourceLeafKey = pubNodeId;
							lRel.TargetLeafKey = tKey;
							_leafRelations.Add(lRel);
						}
					}
					catch (Exception e)
					{
						// A failing row is logged and skipped, and the loop goes on with the next
						// link.
						Logger.Error(e);
					}
				}
			}

			if (_bookmarkGroupId == -1)
			{
				//Create a bookmark group if it is not existing..
				VlmBookmarkGroup newvcmBookmarkGroup = CreateVcmBookmarkGroup();
				if (!newvcmBookmarkGroup.InsertBookmarkGroupInfo(@"IPUB\PublicationKey\" + pubID.ToString()))
					return;
				_bookmarkGroupId = newvcmBookmarkGroup.ID;
			}

			string origPubBookmarkKey = @"IPUB\PublicationKey\" + oldPubId.ToString();
			// Bookmarks follow the same pattern as links. The source bookmark group ID decides
			// which root bookmarks are copied.
			long orgBookmarkGroupId = _vcmBookmarkGroup.GetBookmarkGroupKey(origPubBookmarkKey);

			//Copy the existing bookmark.
			DataRowCollection rootBookmarks = _vcmBookmark.GetRootBookmarks(dmsRend.ID, origPubBookmarkKey, true) as DataRowCollection;

			// When there are no root bookmarks the method ends; child bookmarks are only reached
			// through their roots.
			if (rootBookmarks == null)
				return;

			foreach (DataRow dr in rootBookmarks)
			{
				try
				{
					if (_processedBookmarks.Contains(Convert.ToInt64(dr["BOOKMARK_KEY"])))
						continue;
					_processedBookmarks.Add(Convert.ToInt64(dr["BOOKMARK_KEY"]));

					VlmBookmark originalbookmark = CreateVcmBookmark();
					originalbookmark.Db2Object(dr);

					long newBookmarkKey = originalbookmark.ID;
					bool bookmarkExists = false;
					// bookmarkExists records whether this bookmark was copied. Children are
					// recursed into either way, and their parent becomes originalbookmark.ID,
					// which is the new ID only when the insert happened.
					if (_vcmBookmarkRelationShip.IsExistBookmarkRelationShip(newBookmarkKey, orgBookmarkGroupId, true))
					{
						bookmarkExists = true;
						originalbookmark.InsertDb();
						//Insert audit trail
						_vcmLinkAuditTrail.Log(originalbookmark, VcmActionCode.LinkCopy, @"VELVOVOPublisher", _vcmLinkAuditTrail.GetDescriptionForCopy(originalbookmark, newBookmarkKey));
						//Insert link attribute
						VlmBookmarkAttribute attribute = CreateVcmBookmarkAttribute();
						attribute.Db2Object(dr);
						attribute.BookmarkKey = originalbookmark.ID;
						attribute.InsertDb();


						VlmBookmarkRelationShip vcmbookmarkrelationshipP = CreateVcmBookmarkRelationShip();
						vcmbookmarkrelationshipP.InsertBookmarkRelationShipInfo(originalbookmark.ID, _bookmarkGroupId);
					}
					MigrateBookmarkRecursively(dmsRend.ID, newBookmarkKey, originalbookmark.ID, origPubBookmarkKey, orgBookmarkGroupId, pubNodeId, oldPubNodeId);

					if (bookmarkExists)
					{
						// Unlike links, a bookmark gets a leaf relation only when it was actually
						// copied.
						long tKey = _vcmLeafRelation.GetTargetLeafNodeKey("VELVOVOPublisher", (long)VcmItemType.BOOKMARK, newBookmarkKey, oldPubNodeId);
						if (tKey != 0)
						{
							VlmLeafRelation lRel = CreateVcmLeafRelation();
							lRel.ProductKey = _ipubProductKey;
							lRel.Type = (long)VcmItemType.BOOKMARK;
							lRel.LinkKey = originalbookmark.ID;
							lRel.SourceLeafKey = pubNodeId;
							lRel.TargetLeafKey = tKey;
							_leafRelations.Add(lRel);
						}
					}

				}
				catch (Exception e)
				{
					log.Error(e.Message, e);
				}
			}
		}

		/// <summary>
		/// Copies one level of child bookmarks depth-first, calling itself for each child's own
		/// children. Children are not checked against _processedBookmarks. A child that throws is
		/// dropped without any log entry, and the loop moves on to its next sibling; if the failure
		/// comes before the recursive call, that child's descendants are skipped too.
		/// </summary>
		private void MigrateBookmarkRecursively(long documentKey, long orgParentKey, long newParentKey, String orgBookmarkGroup, long orgBookmarkGroupId, long pubNodeId, long oldPubNodeId)
		{
			//Loop through child bookmarks
			DataRowCollection childBookmarks = _vcmBookmark.GetChildBookmarks(documentKey, orgParentKey, orgBookmarkGroup, true) as DataRowCollection;

			if (childBookmarks == null)
				return;

			foreach (DataRow dr in childBookmarks)
			{
				try
				{
					VlmBookmark originalbookmark = CreateVcmBookmark();
					originalbookmark.Db2Object(dr);

					long orgBookmarkKey = originalbookmark.ID;
					bool bookmarkExists = false;
					if (_vcmBookmarkRelationShip.IsExistBookmarkRelationShip(orgBookmarkKey, orgBookmarkGroupId, true))
					{
						bookmarkExists = true;
						// Re-parenting under the copied parent keeps the copied tree in the same
						// shape as the source tree.
						originalbookmark.ParentKey = newParentKey;
						originalbookmark.InsertDb();

						//Insert audit trail
						_vcmLinkAuditTrail.Log(originalbookmark, VcmActionCode.LinkCopy, @"VELVOVOPublisher", _vcmLinkAuditTrail.GetDescriptionForCopy(originalbookmark, orgBookmarkKey));

						//Insert link attribute
						VlmBookmarkAttribute attribute = CreateVcmBookmarkAttribute();
						attribute.Db2Object(dr);
						attribute.BookmarkKey = originalbookmark.ID;
						attribute.InsertDb();


						VlmBookmarkRelationShip vcmbookmarkrelationshipP = CreateVcmBookmarkRelationShip();
						vcmbookmarkrelationshipP.InsertBookmarkRelationShipInfo(originalbookmark.ID, _bookmarkGroupId);

					}
					MigrateBookmarkRecursively(documentKey, orgBookmarkKey, originalbookmark.ID, orgBookmarkGroup, orgBookmarkGroupId, pubNodeId, oldPubNodeId);

					if (bookmarkExists)
					{
						long tKey = _vcmLeafRelation.GetTargetLeafNodeKey("VELVOVOPublisher", (long)VcmItemType.BOOKMARK, orgBookmarkKey, oldPubNodeId);
						if (tKey != 0)
						{
							VlmLeafRelation lRel = CreateVcmLeafRelation();
							lRel.ProductKey = _ipubProductKey;
							lRel.Type = (long)VcmItemType.BOOKMARK;
							lRel.LinkKey = originalbookmark.ID;
							lRel.SourceLeafKey = pubNodeId;
							lRel.TargetLeafKey = tKey;
							_leafRelations.Add(lRel);
						}
					}
				}
				catch
				{
				}
			}
		}

        //For migrationg VLM connection to document.
        public bool MigrateVLM
        {
            get { return _migrateVLM; }
            set { _migrateVLM = value; }
        }

		/// <summary>
		/// Inserts each volume held in memory by the publication being cloned.
		/// </summary>
		public void CreateVolumeNodes(long origId)
		{
			foreach (IVolume volume in Publication.Volumes)
			{
				volume.InsertDb();
			}
		}
		/// <summary>
		/// Makes three passes over the cloned node list. The first inserts ordinary nodes and their
		/// documents, and migrates VLM data. The second binds table and cover nodes to the new
		/// tables and volumes. The third creates table entries from the source's entries. It
		/// returns false only when a node that must be removed has no next node.
		/// </summary>
		private bool CreatePubNodes(IPublication publication, long origID)
		{
			//For cloning volume
			int volCounter = 0;
			IVolume volume = null;
			if (publication.Volumes.Count > 0)
				volume = ((VolumeCollection)publication.Volumes)[volCounter];
			else
				volume = CreateVolumeService().CreateDefaultVolume(publication);


			// Tables are inserted first so that table nodes can be matched to them by type in the
			// second pass.
			foreach (ITable table in publication.Tables)
			{
				table.InsertDb();
			}

			CheckCancellationFlag();

			IPublication pubToCopy = Publication.Open(origID, null);

			// The cloned root is never inserted, and it replaces the publication's root. Its
			// NextNode chain is walked in step with the reopened source, and this relies on both
			// lists having the same order and length.
			IPubNode rootNode = publication.RootNode.Clone();
			IPubNode oldRootNode = pubToCopy.RootNode;
			rootNode.ID = -1;

			rootNode.Publication = publication;
			publication.RootNode = rootNode;

			IPubNode currentNode = rootNode.NextNode;

			if (currentNode == null)
				return true;

			IPubNode oldNode = oldRootNode.NextNode as IPubNode;
			// A volume change in the source moves the clone to the next volume. Example: source
			// nodes in volumes 11, 11, 12 get volumes [0], [0], [1]. When changes outnumber the
			// volumes, the last volume reached is kept.
			long curVolumeId = oldNode.Volume.ID;

			while (currentNode != null)
			{
				if (oldNode.Volume.ID != curVolumeId)
				{
					
					volCounter++;
					if (volCounter < publication.Volumes.Count)
						volume = ((VolumeCollection)publication.Volumes)[volCounter];
				}

				curVolumeId = oldNode.Volume.ID;

				// Root and AppIndex nodes are stepped over without being inserted. In a hybrid
				// publication, cover, spine and table nodes are unlinked after moving forward, and
				// the old cursor also moves forward so the two walks stay aligned.
				switch (currentNode.NodeType)
				{
					case NodeType.Root:
						currentNode = currentNode.NextNode;
						oldNode = oldNode.NextNode as IPubNode;
						continue;
					case NodeType.Part:
					case NodeType.Section:
					case NodeType.Index:
						if (currentNode.Document != null)
						{
							currentNode.Document.InsertDb();
						}
						break;
					case NodeType.Cover:
						if (publication.IsHybrid)
						{
							IPubNode node = currentNode;
							if (currentNode.NextNode == null) return false;
							currentNode = currentNode.NextNode;
							(currentNode.Siblings as PubNodeCollection).Remove(node);
							oldNode = oldNode.NextNode as IPubNode;
							continue;
						}
						break;
					case NodeType.Spine:
						if (publication.IsHybrid)
						{
							IPubNode node = currentNode;
							if (currentNode.NextNode == null) return false;
							currentNode = currentNode.NextNode;
							(currentNode.Siblings as PubNodeCollection).Remove(node);
							oldNode = oldNode.NextNode as IPubNode;
							continue;
						}
						break;
					case NodeType.Table:
						if (publication.IsHybrid)
						{
							IPubNode node = currentNode;
							if (currentNode.NextNode == null) return false;
							currentNode = currentNode.NextNode;
							(currentNode.Siblings as PubNodeCollection).Remove(node);
							oldNode = oldNode.NextNode as IPubNode;
							continue;
						}
						break;
					case NodeType.AppIndex:
						currentNode = currentNode.NextNode;
						oldNode = oldNode.NextNode as IPubNode;
						continue;
				}

				// Every node not skipped above is attached to the new publication and the current
				// volume before it is inserted.
				currentNode.Publication = publication;
				currentNode.Volume = volume;
				currentNode.InsertDb();


				if (currentNode.Document != null)
				{
					// Keep the merge targets of merged document nodes in the clone.
					if (currentNode.NodeType == NodeType.Section && currentNode.IsMergedSection())
					{
						// Merged sections get a MergeTarget of -1 in a non-hybrid publication and
						// their own document ID in a hybrid one. The primary document and each
						// merged node's document get the same value.
						long oldMergeTarget = -1;
						if (publication.IsHybrid)
							oldMergeTarget = currentNode.Document.ID;

						// update the merged node's document nodes.
						foreach (IDocumentNode node in ((IOutlineNode)currentNode).GetMergedDocumentNodes())
						{
							node.Document.MergeTarget = oldMergeTarget;
							node.Document.UpdateDb();
						}

						// the primary document node should never be migrated.
						currentNode.Document.MergeTarget = oldMergeTarget;
						currentNode.Document.UpdateDb();

					}

					// The source node's ID keys both the old-to-new mapping and the VLM lookups.
					long orgDocNodeId = oldNode.ID;
					
					try
					{
                        //For migrationg VLM connection to document.

                        if (MigrateVLM)
                            MigrateVirtualLinksAndBookmarks(currentNode.ID, publication.ID,
                                                            currentNode.Document.DmsRendition, orgDocNodeId, origID);
					}
					catch (Exception e)
					{
						log.Error(e.Message, e);
						//Ignore all VLM exceptions
					}
				}
				currentNode = currentNode.NextNode;
				oldNode = oldNode.NextNode as IPubNode;
				CheckCancellationFlag();
				// Only nodes that reach this point advance the progress bar; skipped and removed
				// nodes do not.
				PerformProgressBarStep();
			}

			// The volume cursor is reset because the second walk repeats the same volume tracking.
			volCounter = 0;
			if (publication.Volumes.Count > 0)
				volume = ((VolumeCollection)publication.Volumes)[volCounter];
			else
				volume = CreateVolumeService().CreateDefaultVolume(publication);

			TableCollection tableTypes = publication.Tables as TableCollection;

			IPublication origPub = _publication.Open(origID, null);
			IPubNode origRootNode = origPub.RootNode.NextNode;

			//collect the tabel entry data
			while (origRootNode != null)
			{
				ArrayList docIds = new ArrayList();

				// Pass 1 flattens the entries of every source table node, parent before children,
				// into _origTableEntries.
				if (origRootNode is ITableNode)
				{

					ITableNode tNode = origRootNode as ITableNode;

					if (tNode.GetTableDocumentData(null, out docIds, true))
					{
						TableEntryCollection trows = CreateTableEntryCollection();
						//Pass 1 - Create tree
						trows.InitializeTableEntryCollectionWithBool(tNode, docIds, true);
						RecurseTableEntries(trows, true);
					}
				}
				origRootNode = origRootNode.NextNode;
			}

			currentNode = rootNode.NextNode;
			oldNode = origPub.RootNode.NextNode as IPubNode;
			curVolumeId = oldNode.Volume.ID;

			while (currentNode != null)
			{
				if (oldNode.Volume.ID != curVolumeId)
				{
					volCounter++;
					if (volCounter < Publication.Volumes.Count)
						volume = ((VolumeCollection)Publication.Volumes)[volCounter];
				}

				curVolumeId = oldNode.Volume.ID;

				if (currentNode is ITableNode || currentNode is ICoverNode)
				{
					if (currentNode is ITableNode)
					{
						ITableNode tableNode = currentNode as ITableNode;
						// The cloned table node's Tag holds the source node ID, which is used to
						// find its counterpart. If no counterpart or matching table is found, the
						// node is unlinked from the list.
						ITableNode origTableNode = origPub.RootNode.GetNodeByID((long)tableNode.Tag) as ITableNode;
						if (origTableNode == null)
						{
							IPubNode node = currentNode;
							if (currentNode.NextNode == null) return false;
							currentNode = currentNode.NextNode;
							(currentNode.Siblings as PubNodeCollection).Remove(node);
							oldNode = oldNode.NextNode as IPubNode;
							continue;
						}

						ITable curTable = tableTypes.GetSingleTableWithTypes(origTableNode.TableType, origTableNode.ContentType);
						if (curTable == null)
						{
							IPubNode node = currentNode;
							if (currentNode.NextNode == null) return false;
							currentNode = currentNode.NextNode;
							(currentNode.Siblings as PubNodeCollection).Remove(node);
							oldNode = oldNode.NextNode as IPubNode;
							continue;
						}

						tableNode.TableContent.Table = curTable;

						// Chapter and link tables reference the new publication, and volume tables
						// reference the current volume. User-defined tables reference the cloned
						// node whose Tag equals the source target's ID, found by a linear scan; if
						// there is none, the node is removed.
						if (tableNode.TableType == TableType.Chapter || tableNode.TableType == TableType.Link)
						{
							tableNode.TableContent.ReferenceObjectKey = publication.ID;
						}
						else if (tableNode.TableType == TableType.Volume)
						{
							tableNode.TableContent.ReferenceObjectKey = volume.ID;
						}
						else//user defined tables
						{
							//source node
							IPubNode target = origTableNode.TableContent.ReferenceObject as IPubNode;

							if (target == null)
							{
								IPubNode node = currentNode;
								if (currentNode.NextNode == null) return false;
								currentNode = currentNode.NextNode;
								(currentNode.Siblings as PubNodeCollection).Remove(node);
								oldNode = oldNode.NextNode as IPubNode;
								continue;
							}


							IPubNode newTarget = publication.RootNode.NextNode;
							while (newTarget != null)
							{
								if (newTarget.Tag != null && target.ID == (long)newTarget.Tag)
									break;
								newTarget = newTarget.NextNode;
							}

							if (newTarget == null)
							{
								IPubNode node = currentNode;
								if (currentNode.NextNode == null) return false;
								currentNode = currentNode.NextNode;
								(currentNode.Siblings as PubNodeCollection).Remove(node);
								oldNode = oldNode.NextNode as IPubNode;
								continue;
							}

							tableNode.TableContent.ReferenceObjectKey = newTarget.ID;
						}

						// The table content is inserted before the node that owns it.
						tableNode.TableContent.InsertDb();

						tableNode.Volume = volume;
						tableNode.InsertDb();
					}
					else
					{
						ICoverNode coverNode = currentNode as ICoverNode;
						// A cover node is dropped when the new publication has no cover page.
						if (coverNode == null || coverNode.Publication.CoverPage == null)
						{
							IPubNode node = currentNode;
							currentNode = currentNode.NextNode;
							(currentNode.Siblings as PubNodeCollection).Remove(node);
							oldNode = oldNode.NextNode as IPubNode;
							continue;
						}
						coverNode.Volume = volume;
						coverNode.InsertDb();
					}
				}
				CheckCancellationFlag();
				currentNode = currentNode.NextNode;
				oldNode = oldNode.NextNode as IPubNode;
			}

			//fill in table data

			currentNode = rootNode.NextNode;

			// Pass 2 builds the entries of each cloned table node and fills them by position from
			// pass 1. This relies on the same order and count; for example, tables with 4, 2 and 5
			// entries use list indexes 0 to 10.
			while (currentNode != null)
			{
				if (currentNode is ITableNode)
				{

					ITableNode tNode = currentNode as ITableNode;
					ArrayList docIds = new ArrayList();

					if (tNode.GetTableDocumentData(null, out docIds, true))
					{
						TableEntryCollection trows = CreateTableEntryCollection();
						//Pass 2 -- creates the entries in the database
						trows.InitializeTableEntryCollectionWithBool(tNode, docIds, true);
						RecurseTableEntries(trows, false);
					}
				}
				currentNode = currentNode.NextNode;
			}

			publication.UpdateDb();

			return true;
		}

		/// <summary>
		/// Walks the entries pre-order, so parents come before their children, in the same order in
		/// both passes. The counter advances even when an insert fails, which keeps later entries
		/// aligned; an index past the end of the list throws inside the try and is logged.
		/// </summary>
		public void RecurseTableEntries(CollectionBase tbEntryCollection, bool isOrig)
		{

			foreach (ITableEntry tEntry in tbEntryCollection)
			{
				if (isOrig)
				{
					_origTableEntries.Add(tEntry);
				}
				else
				{
					try
					{

						ITableEntry origEntry = _origTableEntries[_origTableEntryCounter] as ITableEntry;

						tEntry.Text = origEntry.Text;
						tEntry.OmittedFlags = origEntry.OmittedFlags;

						tEntry.InsertDb();
					}
					catch (Exception e)
					{
						log.Error(e.Message, e);
						SetStatusMessage(String.Format("An exception occurred creating a table entry. This table entry will not be added: {0}", e.Message), MessageSeverity.Debug);
					}
					_origTableEntryCounter++;
				}

				if (tEntry.HasChildren())
				{
					RecurseTableEntries(tEntry.Children as TableEntryCollection, isOrig);
				}
			}
		}

		/// <summary>
		/// Always appends a number, even when the base name itself is unused. The counter starts at
		/// 1 and rises until no publication of the same type has that name. Example: with "Guide 1"
		/// and "Guide 2" taken, the result is "Guide 3". Without a publication type the list stays
		/// empty, so the result is " 1".
		/// </summary>
		private string GetUniquePubName(string baseName)
		{
			bool hasCol = true;
			int counter = 0;
			ArrayList nameList = new ArrayList();
			CollectionBase pubList = Publication.GetPublications(false, out CollectionBase pubTypes, out CollectionBase templates, out CollectionBase subjects, false, false);
			if (pubList.Count == 0)
			{
				// A random suffix keeps names unique when several publications are cloned consecutively.
				return baseName + " " + VELTATIA.TRS.Common.Utility.Helper.RandomHelper.GetRandomNumber(0, 999999);
			}
			else
			{
				// Only check for name collision on publications that are of the same publication type
				// as we're about to clone.
				if (Publication != null && Publication.PublicationType != null)
				{
					foreach (IPublication pub in pubList)
					{
						if (pub.PublicationType != null && pub.PublicationType.ID == Publication.PublicationType.ID)
							nameList.Add(pub.Name);
					}
				}

				while (hasCol == true)
				{
					hasCol = false;
					counter = counter + 1;
					if (HasCollision(baseName + " " + counter.ToString(), nameList))
					{
						hasCol = true;
					}

				}
				return baseName + " " + counter.ToString();
			}
		}

		/// <summary>
		/// The comparison is an exact, case-sensitive string match.
		/// </summary>
		private bool HasCollision(string name, ArrayList siblings)
		{
			foreach (string sibling in siblings)
			{
				if (sibling == name)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Does nothing when no user is logged in. Otherwise it sets the division login privilege
		/// on the publication's privileges and grants the resulting publication access to that
		/// user.
		/// </summary>
		public void AssignPrivilege()
		{
			if (Publication != null)
			{

				IUser user = GetServiceHelper().LoginService.User;


				if (user != null)
				{
					IPrivileges privileges = Publication.Privileges;
					privileges.SetPrivilege(AccessPrivileges.DocumentManagementSysDivisionLogin, true);

					IGrantedPublications grantedPublications = GetGrantedPublicationsByPublicationAndPrivileges(Publication, privileges);

					if (grantedPublications != null)
						grantedPublications.Grant(user);
				}
			}
		}

		/// <summary>
		/// The factories are cleared after the base dispose. The getters above call them, so this
		/// worker cannot be run again afterwards.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();

			CreateVcmBookmark = null;
			CreateVcmLinkAttribute = null;
			CreateVcmLeafRelation = null;
			CreateVcmLinkAuditTrail = null;
			CreateVcmLink = null;
			CreateVcmLinkRelationShip = null;
			CreateVcmBookmarkRelationShip = null;
			CreateVcmLinkGroup = null;
			CreateVcmBookmarkGroup = null;
			CreateVcmBookmarkAttribute = null;
			CreateTableEntryCollection = null;
			CreateVolumeService = null;
		}

		#endregion
	}
}

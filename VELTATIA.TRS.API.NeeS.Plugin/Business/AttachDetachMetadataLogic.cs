/*
 * Opens a publication by id, finds metadata entries in its ICH and regional lists and nodes in its
 * node tree, then attaches an entry to an outline node, detaches it, or adds a new outline node
 * carrying it. Each public method opens the publication first and resolves its entry and node
 * through private lookups that throw KeyNotFoundException on a miss. Cancellation is checked only
 * after those lookups and before the node is changed. Each change ends in Changed, which names the
 * publication and the one node the client refreshes. Both services are created lazily from
 * injected factories and then reused by this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNetCore.Http;
using Unity;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Pub.Framework.Interface;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    /// <summary>
    /// Attaches a publication's metadata entries (ICH or regional) to its outline nodes and detaches
    /// them: the node is renamed after the entry's metadata and keeps the entry's key.
    /// </summary>
    public class AttachDetachMetadataLogic : BaseNeeSLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Cached service instances, null until the matching property below first calls its
        /// factory.
        /// </summary>
        private PublicationLogic _publicationLogic;
        private IPublicationBrowserLogic _publicationBrowserService;

        /// <summary>
        /// Unity sets this factory by property injection; PublicationLogicService calls it once and
        /// keeps the result.
        /// </summary>
        [Dependency]
        public Func<PublicationLogic> PublicationLogic { get; set; }

        protected PublicationLogic PublicationLogicService => _publicationLogic ?? (_publicationLogic = PublicationLogic());

        [Dependency]
        public Func<IPublicationBrowserLogic> GetPublicationBrowserService { get; set; }

        protected IPublicationBrowserLogic PublicationBrowserService => _publicationBrowserService ?? (_publicationBrowserService = GetPublicationBrowserService());

        public AttachDetachMetadataLogic(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
        }

        /// <summary>
        /// The entries of the publication in the subset: a category (ICH, REGIONAL) or an entry
        /// name; in their sort order.
        /// </summary>
        public async Task<IList<IMetadataCollection>> LoadMetadataCollection(long pubId, string subset)
        {
            IPublication publication = await OpenPublication(pubId);
            IEnumerable<IMetaDataEntry> entries = AllEntries(publication);
            PublicationMetadataCategory category;
            // The subset is first tried as a category name, ignoring case, so "regional" selects
            // the REGIONAL entries; IsDefined rejects numeric strings such as "7", which TryParse
            // accepts but which name no category, so those fall through to the match by entry
            // name.
            if (Enum.TryParse(subset, true, out category) && Enum.IsDefined(typeof(PublicationMetadataCategory), category))
                entries = entries.Where(e => e.Category == category);
            else
                entries = entries.Where(e => string.Equals(e.Name, subset, StringComparison.OrdinalIgnoreCase));

            // OrderBy is stable, so entries with equal SortOrder keep the ICH-then-regional order
            // of AllEntries; no match gives an empty list.
            return entries.OrderBy(e => e.SortOrder).Select(e => (IMetadataCollection)new MetadataCollectionModel(e)).ToList();
        }

        public async Task<ExportModel> AttachMetadata(long pubId, long entryKey, long parentEntryKey, long selectedNodeId, CancellationToken cancellationToken)
        {
            IPublication publication = await OpenPublication(pubId);
            IMetaDataEntry entry = FindEntry(publication, entryKey, parentEntryKey);
            IOutlineNode node = FindOutlineNode(publication, selectedNodeId);
            // Last point where cancellation is honoured; a missing entry or node has already
            // thrown by now.
            cancellationToken.ThrowIfCancellationRequested();

            node.AttachMetadata(entry);
            Log.Info($"Metadata entry {entryKey} attached to node {selectedNodeId} of publication {pubId}.");
            return Changed(publication, node);
        }

        public async Task<ExportModel> DetachMetadata(long pubId, long selectedNodeId, CancellationToken cancellationToken)
        {
            IPublication publication = await OpenPublication(pubId);
            IOutlineNode node = FindOutlineNode(publication, selectedNodeId);
            // Detaching from a node that carries no entry is refused with an exception.
            if (node.MetadataEntry == null)
                throw new InvalidOperationException($"Node {selectedNodeId} of publication {pubId} carries no metadata.");
            cancellationToken.ThrowIfCancellationRequested();

            node.DetachMetadata();
            Log.Info($"Metadata detached from node {selectedNodeId} of publication {pubId}.");
            return Changed(publication, node);
        }

        /// <summary>
        /// A new outline node, the last child of the selected node, carrying the entry.
        /// </summary>
        public async Task<ExportModel> AddOutlineNodeAndAttachMetadata(long pubId, long entryKey, long parentEntryKey, long selectedNodeId, CancellationToken cancellationToken)
        {
            IPublication publication = await OpenPublication(pubId);
            IMetaDataEntry entry = FindEntry(publication, entryKey, parentEntryKey);
            // The ?? applies only to the search branch; the root is matched directly by id so the
            // new node can also go under the root, and unlike FindOutlineNode the target need not
            // be an outline node.
            IPubNode target = publication.RootNode.ID == selectedNodeId ? publication.RootNode : publication.RootNode.GetNodeByID(selectedNodeId)
                ?? throw new KeyNotFoundException($"Node {selectedNodeId} is not in publication {pubId}.");
            cancellationToken.ThrowIfCancellationRequested();

            // The new node takes the entry's name and then has the entry attached to it, as in
            // AttachMetadata.
            IOutlineNode node = PublicationBrowserService.AddOutline(entry.Name, target, true);
            node.AttachMetadata(entry);
            Log.Info($"Node {node.ID} added under node {selectedNodeId} of publication {pubId} with metadata entry {entryKey}.");
            return Changed(publication, node);
        }

        private async Task<IPublication> OpenPublication(long pubId)
        {
            // A null publication becomes KeyNotFoundException, so callers never receive null.
            return await PublicationLogicService.GetPublication(pubId, true) ?? throw new KeyNotFoundException($"Publication {pubId} cannot be opened.");
        }

        private static IEnumerable<IMetaDataEntry> AllEntries(IPublication publication)
        {
            // A null list counts as empty; ICH entries come before regional ones.
            return (publication.IchMetaDataEntries ?? new List<IMetaDataEntry>()).Concat(publication.RegionalMetaDataEntries ?? new List<IMetaDataEntry>());
        }

        /// <summary>
        /// The entry of the key; when a parent key is given the entry must be under that parent.
        /// </summary>
        private static IMetaDataEntry FindEntry(IPublication publication, long entryKey, long parentEntryKey)
        {
            // If an id occurs in both lists, the ICH entry wins.
            IMetaDataEntry entry = AllEntries(publication).FirstOrDefault(e => e.ID == entryKey)
                ?? throw new KeyNotFoundException($"Metadata entry {entryKey} is not in publication {publication.ID}.");
            // A parentEntryKey of 0 or less skips this check; entryKey 12 with parentEntryKey 5
            // passes only when entry 12's ParentEntry has id 5, and an entry without a parent
            // fails any positive parent key.
            if (parentEntryKey > 0 && entry.ParentEntry?.ID != parentEntryKey)
                throw new KeyNotFoundException($"Metadata entry {entryKey} is not under entry {parentEntryKey}.");
            return entry;
        }

        private static IOutlineNode FindOutlineNode(IPublication publication, long nodeId)
        {
            // A node that exists but is not an outline node fails like a missing one, because the
            // as cast yields null.
            return publication.RootNode.GetNodeByID(nodeId) as IOutlineNode
                ?? throw new KeyNotFoundException($"Node {nodeId} is no outline node of publication {publication.ID}.");
        }

        /// <summary>
        /// The publication and the node the client refreshes.
        /// </summary>
        private static ExportModel Changed(IPublication publication, IPubNode node)
        {
            // SelectedNodes holds exactly one id, that of the changed or added node.
            return new ExportModel { PubId = publication.ID, PubName = publication.Name, SelectedNodes = new[] { node.ID } };
        }
    }
}

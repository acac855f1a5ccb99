/*
 * Wraps one LmHyperlink row as a link-manager hyperlink and also serves as the entry point for the
 * link look-ups and bulk updates on the hyperlink table. Each data call takes a fresh repository
 * from the injected factory and disposes it before returning, so no repository outlives a method.
 * The row lives in DataModel; SourceRendition and TargetRendition are loaded lazily from its keys
 * and cached, and the paths that replace a key or the whole model through Db2Object clear the
 * matching cache. Copies, attributes, group membership and leaf relations are handed to VlmLink,
 * VlmLinkAttribute, VlmLinkGroup and VlmLeafRelation instances made by the injected factories,
 * which Dispose drops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Enums;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
    /// <summary>
    /// One virtual hyperlink of the link manager: an LmHyperlink row drawn on a page of its source
    /// rendition (DocumentKey) and leading into a destination rendition (DestdocKey). Deleting a
    /// link only marks its row deleted, so its history stays readable; the look-ups skip such rows.
    /// </summary>
    [Serializable]
    public class VlmLink : IdObject, IHyperLink, IDbObject, IWCFObject<LmHyperlink>
    {
        /// <summary>
        /// Shared by every instance; within this class only CopyTo writes to it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(VlmLink));

        /// <summary>Link type filters of the look-ups: every link, the locked ones, the others.</summary>
        private const long AllLinks = 0;
        private const long LockedLinks = 1;

        /// <summary>
        /// Caches of the renditions behind DocumentKey and DestdocKey; null means not loaded yet,
        /// so the next read asks the rendition service again.
        /// </summary>
        private IDmsRendition _sourceRendition;
        private IDmsRendition _targetRendition;

        /// <summary>
        /// Unity builds instances through this constructor and then fills the [Dependency]
        /// properties; an instance made with plain new has null factories and cannot reach the
        /// repository or its helpers.
        /// </summary>
        [InjectionConstructor]
        public VlmLink() { }

        /// <summary>
        /// Starts as an empty row with key 0, so Save on a fresh link inserts rather than updates.
        /// </summary>
        public LmHyperlink DataModel { get; set; } = new LmHyperlink();

        /// <summary>
        /// The identity is the row key, so a new link reads 0 until InsertDb stores the key that
        /// AddNew returns.
        /// </summary>
        public override long ID
        {
            get { return DataModel.HyperlinkKey; }
            set { DataModel.HyperlinkKey = value; }
        }

        /// <summary>
        /// 0 means live; DeleteDb sets 1, and IsDeleted treats any non-zero value as deleted.
        /// </summary>
        public long Deleted
        {
            get { return DataModel.Deleted; }
            set { DataModel.Deleted = value; }
        }

        /// <summary>
        /// Setting goes through TargetRenditionKey so the cached target rendition is dropped; the
        /// stored destination name is left as it was.
        /// </summary>
        public long DestinationDocumentKey
        {
            get { return DataModel.DestdocKey; }
            set { TargetRenditionKey = value; }
        }

        public string DestinationDocumentName
        {
            get { return DataModel.Destdocname; }
            set { DataModel.Destdocname = value; }
        }

        /// <summary>
        /// Invoked once per database operation; each repository it returns is disposed by a using
        /// block in the caller.
        /// </summary>
        [Dependency]
        public Func<IDBHyperlinkRepository> GetDBHyperlinkRepository { get; set; }

        [Dependency]
        public Func<VlmLink> CreateVcmLink { get; set; }

        [Dependency]
        public Func<VlmFile> CreateVcmFile { get; set; }

        [Dependency]
        public Func<VlmLinkAttribute> CreateVcmLinkAttribute { get; set; }

        [Dependency]
        public Func<VlmLinkGroup> CreateVcmLinkGroup { get; set; }

        [Dependency]
        public Func<VlmLeafRelation> CreateVcmLeafRelation { get; set; }

        [Dependency]
        public Func<IDmsRendition> GetDmsRenditionService { get; set; }

        #region ILink

        /// <summary>
        /// The stored action number read as a link action: 0 go-to in the document, 1 go-to into
        /// another PDF, 2 open a file, 3 web address, anything else none.
        /// </summary>
        public ActionType ActionType
        {
            get
            {
                switch (DataModel.ActionType)
                {
                    case 0: return ActionType.GoTo;
                    case 1: return ActionType.GoToR;
                    case 2: return ActionType.OpenFile;
                    case 3: return ActionType.WebURI;
                    default: return ActionType.None;
                }
            }
        }

        /// <summary>
        /// Changing the key clears the cached target so the next TargetRendition read loads the new
        /// one; the stored destination name is not changed.
        /// </summary>
        public long TargetRenditionKey
        {
            get { return DataModel.DestdocKey; }
            set
            {
                DataModel.DestdocKey = value;
                _targetRendition = null;
            }
        }

        public IDmsRendition SourceRendition
        {
            // Loaded on first read; with DocumentKey 0 GetRendition returns null without asking
            // the service, and since null is not cached, each later read tries again.
            get { return _sourceRendition ?? (_sourceRendition = GetRendition(DataModel.DocumentKey)); }
        }

        public IDmsRendition TargetRendition
        {
            get { return _targetRendition ?? (_targetRendition = GetRendition(DataModel.DestdocKey)); }
            // Assigning keeps key, name and cache in step; assigning null stores key 0 and a null
            // name.
            set
            {
                _targetRendition = value;
                DataModel.DestdocKey = value?.ID ?? 0;
                DataModel.Destdocname = value?.Name;
            }
        }

        public IAction Action
        {
            // A new VlmAction is built on every read from the destination fields, with the
            // destination name as its target path.
            get
            {
                return new VlmAction(DataModel.DestPg, DataModel.Nameddest, DataModel.Magnification, DataModel.Zoom,
                    DataModel.DestrectL, DataModel.DestrectT, DataModel.DestrectR, DataModel.DestrectB)
                {
                    _targetPath = DataModel.Destdocname
                };
            }
        }

        /// <summary>
        /// Same field as DestinationDocumentName; setting it touches neither the key nor the cached
        /// target.
        /// </summary>
        public string TargetRenditionName
        {
            get { return DataModel.Destdocname; }
            set { DataModel.Destdocname = value; }
        }

        /// <summary>
        /// The leaf the link leads to from the given source leaf; 0 when no relation is stored.
        /// </summary>
        public long GetTargetLeafKey(INode node)
        {
            // Looks the relation up by this link's content type, its key and the source leaf key,
            // so node must not be null.
            return CreateVcmLeafRelation().GetTargetLeafNodeKey(Type, ID, node.ID);
        }

        public void Save()
        {
            // A positive key means the row exists; a new link with key 0 is inserted and receives
            // its key, so a second Save on the same object updates.
            if (ID > 0)
                UpdateDb();
            else
                InsertDb();
        }

        public long Style => DataModel.Style;

        public bool IsDeleted => DataModel.Deleted != 0;

        public long OpenInWindow => DataModel.Openinwindow;

        /// <summary>
        /// The same constant for every instance; it is passed to the leaf-relation look-up as the
        /// content type of this object.
        /// </summary>
        public long Type => (long)LMContentType.Link;

        /// <summary>
        /// Whether the link belongs to the group of the application, submission or publication.
        /// </summary>
        public bool IsRelated(INodeContainer nodeContainer)
        {
            return CreateVcmLinkGroup().IsRelated(nodeContainer, this);
        }

        /// <summary>
        /// Records (or moves) the leaf the link leads to from its source leaf.
        /// </summary>
        public void Relate(INode sourceNode, INode targetNode)
        {
            CreateVcmLeafRelation().Relate(this, sourceNode, targetNode);
        }

        #endregion ILink

        #region IHyperLink

        public long PageNumber => DataModel.SourcePg;

        /// <summary>
        /// Built on every read from the link rectangle, passed in left, top, right, bottom order,
        /// with the border width and color.
        /// </summary>
        public IAnnotation Annotation =>
            new Annotation(DataModel.LinkrectL, DataModel.LinkrectT, DataModel.LinkrectR, DataModel.LinkrectB, DataModel.Width, DataModel.Color);

        public long Highlight => DataModel.Highlight;

        public string LinkText => DataModel.Linktext;

        public long DestinationPageType => DataModel.Destpagetype;

        public string BookmarkTitle => DataModel.Bookmarktitle;

        /// <summary>
        /// Both shorter overloads copy as a non-generic link, so the copy always joins the group of
        /// the new source node.
        /// </summary>
        public void CopyTo(INode targetSourceNode, INode targetTargetNode)
        {
            CopyTo(targetSourceNode, targetTargetNode, false, null);
        }

        public void CopyTo(INode targetSourceNode, INode targetTargetNode, IUser user)
        {
            CopyTo(targetSourceNode, targetTargetNode, false, user);
        }

        /// <summary>
        /// Stores a copy of the link on the rendition of targetSourceNode. A link into another
        /// document leads to the rendition of targetTargetNode when one is given; a link inside
        /// its document stays inside the new one. The copy takes the link's attributes, joins the
        /// group of the new source node unless it is generic, and records its target leaf.
        /// </summary>
        public void CopyTo(INode targetSourceNode, INode targetTargetNode, bool isGeneric, IUser user)
        {
            // The copy gets its own model, so writing its keys leaves this link untouched; key 0
            // makes InsertDb create a new row instead of touching this one.
            VlmLink copy = CreateVcmLink();
            copy.DataModel = CopyDataModel();
            copy.DataModel.HyperlinkKey = 0;
            copy.DataModel.DocumentKey = targetSourceNode.DmsRendition.ID;
            // Action 0 goes to a page of the same document, so the copy must point at its own new
            // document: a link on rendition 10 copied to a node whose rendition is 20 gets
            // DestdocKey 20. Other actions keep the old target unless a target node with a
            // rendition is given.
            if (DataModel.ActionType == 0)
            {
                copy.DataModel.DestdocKey = copy.DataModel.DocumentKey;
            }
            else if (targetTargetNode?.DmsRendition != null)
            {
                // The setter also copies the rendition name into Destdocname and caches the
                // rendition.
                copy.TargetRendition = targetTargetNode.DmsRendition;
            }
            // Inserted before the attributes and relations are stored, because those are tied to
            // the copy, which only now has its key.
            copy.InsertDb();

            // Attributes are read from this link, not the copy; with a user, author and owner are
            // overwritten on the loaded attribute objects before each is copied to the new link.
            foreach (IAttribute attribute in CreateVcmLinkAttribute().GetAttributes(this))
            {
                var linkAttribute = (VlmLinkAttribute)attribute;
                if (user != null)
                {
                    linkAttribute.Author = user.Name;
                    linkAttribute.Owner = user.Name;
                }
                linkAttribute.CopyTo(copy);
            }

            // A generic copy stays outside every group.
            if (!isGeneric)
            {
                CreateVcmLinkGroup().Relate(targetSourceNode.NodeContainer, copy);
            }
            // Runs for generic copies too; targetTargetNode may be null here, as the check above
            // allows.
            CreateVcmLeafRelation().Relate(copy, targetSourceNode, targetTargetNode);
            Log.DebugFormat("Link {0} copied as {1}", ID, copy.ID);
        }

        #endregion IHyperLink

        #region IDbObject

        public void InsertDb()
        {
            // AddNew yields a nullable key; a null leaves ID at 0, which InsertLinkInfoIntoDB
            // reports as false and which makes a later Save insert again.
            using (IDBHyperlinkRepository repository = GetDBHyperlinkRepository())
            {
                ID = repository.AddNew(DataModel) ?? 0;
            }
        }

        /// <summary>
        /// Marks the row deleted; it is kept for the history of the link.
        /// </summary>
        public void DeleteDb()
        {
            // Soft delete: the flag is written together with the whole model, so any unsaved edits
            // on this object are stored too.
            DataModel.Deleted = 1;
            UpdateDb();
        }

        public void UpdateDb()
        {
            using (IDBHyperlinkRepository repository = GetDBHyperlinkRepository())
            {
                repository.Update(DataModel);
            }
        }

        /// <summary>
        /// Replacing the model may change both keys, so both rendition caches are cleared.
        /// </summary>
        public void Db2Object(DataRow row)
        {
            DataModel = Data2Object(row);
            _sourceRendition = null;
            _targetRendition = null;
        }

        /// <summary>
        /// Uses the same column names Data2Object reads, one entry for every LmHyperlink field.
        /// </summary>
        public Hashtable Object2Db()
        {
            Hashtable table = new Hashtable();
            table["HYPERLINK_KEY"] = DataModel.HyperlinkKey;
            table["DOCUMENT_KEY"] = DataModel.DocumentKey;
            table["SOURCE_PG"] = DataModel.SourcePg;
            table["LINKRECT_L"] = DataModel.LinkrectL;
            table["LINKRECT_R"] = DataModel.LinkrectR;
            table["LINKRECT_T"] = DataModel.LinkrectT;
            table["LINKRECT_B"] = DataModel.LinkrectB;
            table["WIDTH"] = DataModel.Width;
            table["HIGHLIGHT"] = DataModel.Highlight;
            table["STYLE"] = DataModel.Style;
            table["COLOR"] = DataModel.Color;
            table["LINKTEXT"] = DataModel.Linktext;
            table["ACTION_TYPE"] = DataModel.ActionType;
            table["DESTDOC_KEY"] = DataModel.DestdocKey;
            table["DESTDOCNAME"] = DataModel.Destdocname;
            table["DESTPAGETYPE"] = DataModel.Destpagetype;
            table["DEST_PG"] = DataModel.DestPg;
            table["BOOKMARKTITLE"] = DataModel.Bookmarktitle;
            table["NAMEDDEST"] = DataModel.Nameddest;
            table["MAGNIFICATION"] = DataModel.Magnification;
            table["OPENINWINDOW"] = DataModel.Openinwindow;
            table["ZOOM"] = DataModel.Zoom;
            table["DESTRECT_L"] = DataModel.DestrectL;
            table["DESTRECT_R"] = DataModel.DestrectR;
            table["DESTRECT_T"] = DataModel.DestrectT;
            table["DESTRECT_B"] = DataModel.DestrectB;
            table["DELETED"] = DataModel.Deleted;
            return table;
        }

        #endregion IDbObject

        #region IWCFObject

        /// <summary>
        /// Reads the hyperlink columns of a row; columns the query did not select stay 0 or null.
        /// </summary>
        public LmHyperlink Data2Object(DataRow row)
        {
            // DBNull also reads as 0 or null, so a null column and a stored zero cannot be told
            // apart afterwards.
            return new LmHyperlink
            {
                HyperlinkKey = GetLong(row, "HYPERLINK_KEY"),
                DocumentKey = GetLong(row, "DOCUMENT_KEY"),
                SourcePg = GetLong(row, "SOURCE_PG"),
                LinkrectL = GetLong(row, "LINKRECT_L"),
                LinkrectR = GetLong(row, "LINKRECT_R"),
                LinkrectT = GetLong(row, "LINKRECT_T"),
                LinkrectB = GetLong(row, "LINKRECT_B"),
                Width = GetLong(row, "WIDTH"),
                Highlight = GetLong(row, "HIGHLIGHT"),
                Style = GetLong(row, "STYLE"),
                Color = GetLong(row, "COLOR"),
                Linktext = GetString(row, "LINKTEXT"),
                ActionType = GetLong(row, "ACTION_TYPE"),
                DestdocKey = GetLong(row, "DESTDOC_KEY"),
                Destdocname = GetString(row, "DESTDOCNAME"),
                Destpagetype = GetLong(row, "DESTPAGETYPE"),
                DestPg = GetLong(row, "DEST_PG"),
                Bookmarktitle = GetString(row, "BOOKMARKTITLE"),
                Nameddest = GetString(row, "NAMEDDEST"),
                Magnification = GetLong(row, "MAGNIFICATION"),
                Openinwindow = GetLong(row, "OPENINWINDOW"),
                Zoom = GetLong(row, "ZOOM"),
                DestrectL = GetLong(row, "DESTRECT_L"),
                DestrectR = GetLong(row, "DESTRECT_R"),
                DestrectT = GetLong(row, "DESTRECT_T"),
                DestrectB = GetLong(row, "DESTRECT_B"),
                Deleted = GetLong(row, "DELETED")
            };
        }

        #endregion IWCFObject

        #region Link manager look-ups

        /// <summary>
        /// { found, rows } of the links on a document, limited to a group (plus the generic links)
        /// when one is named, to the locked or the other links by linkType, to a row window when
        /// rowNumHigh is set, and to some pages when pageRange is given.
        /// </summary>
        public object[] GetAllLinkInfo(long documentKey, string linkGroupName, string author, long linkType, long rowNumLow, long rowNumHigh, int[] pageRange = null)
        {
            // A null or empty group name means no group filter.
            bool byGroup = !string.IsNullOrEmpty(linkGroupName);
            // rowNumHigh of 0 or less turns paging off, and rowNumLow is then ignored.
            bool inRange = rowNumHigh > 0;
            DataSet ds;
            using (IDBHyperlinkRepository repository = GetDBHyperlinkRepository())
            {
                // pageRange reaches only the non-paged queries over all links; the paged, locked
                // and other queries do not take it. Example: linkType 1, rowNumHigh 0 and no group
                // call GetLockedLinksbyKey(documentKey).
                if (linkType == AllLinks)
                {
                    ds = inRange
                        ? (byGroup ? repository.GetAllLinksinRangebyKeyandGroup(documentKey, linkGroupName, rowNumLow, rowNumHigh) : repository.GetAllLinksinRangebyKey(documentKey, rowNumLow, rowNumHigh))
                        : (byGroup ? repository.GetAllLinksbyKeyandGroup(documentKey, linkGroupName, pageRange) : repository.GetAllLinksbyKey(documentKey, pageRange));
                }
                else if (linkType == LockedLinks)
                {
                    ds = inRange
                        ? (byGroup ? repository.GetLockedLinksinRangebyKeyandGroup(documentKey, linkGroupName, rowNumLow, rowNumHigh) : repository.GetLockedLinksinRangebyKey(documentKey, rowNumLow, rowNumHigh))
                        : (byGroup ? repository.GetLockedLinksbyKeyandGroup(documentKey, linkGroupName) : repository.GetLockedLinksbyKey(documentKey));
                }
                else
                {
                    // Any linkType other than 0 or 1 selects the other links.
                    ds = inRange
                        ? (byGroup ? repository.GetOtherLinksinRangebyKeyandGroup(documentKey, linkGroupName, rowNumLow, rowNumHigh) : repository.GetOtherLinksinRangebyKey(documentKey, rowNumLow, rowNumHigh))
                        : (byGroup ? repository.GetOtherLinksbyKeyandGroup(documentKey, linkGroupName) : repository.GetOtherLinksbyKey(documentKey));
                }
            }
            return Found(ds);
        }

        /// <summary>
        /// Same { found, rows } shape as GetAllLinkInfo, for the one link with that key.
        /// </summary>
        public object[] GetLinkInfomation(long hyperlinkKey)
        {
            using (IDBHyperlinkRepository repository = GetDBHyperlinkRepository())
            {
                return Found(repository.GetLinkInfomation(hyperlinkKey));
            }
        }

        /// <summary>
        /// { count, document key } of the links of a stored file, filtered as GetAllLinkInfo
        /// filters them; { 0, 0 } when the file is not stored.
        /// </summary>
        public object[] GetLinkCount(VelvovoDmsdocument dmsDocument, string objectID, string versionLabel, string contentType, DateTime? createdDate,
            int pageCount, int isPrimaryRendition, long fileSize, string linkGroupName, string author, int linkType, int[] pageRange = null)
        {
            // The file is found from the document's DMS fields plus the given version data;
            // createdDate is passed into the modified-date slot of GetDocumentKey.
            long documentKey = GetDocumentKey(dmsDocument, objectID, versionLabel, contentType, createdDate, pageCount, isPrimaryRendition);
            // A key below 1 means no stored file; the answer uses long zeros so callers can cast
            // both slots to long.
            if (documentKey < 1) return new object[] { 0L, 0L };

            bool byGroup = !string.IsNullOrEmpty(linkGroupName);
            int count;
            using (IDBHyperlinkRepository repository = GetDBHyperlinkRepository())
            {
                // linkType is an int compared with the long filters; values other than 0 and 1
                // count the unlocked links, and pageRange reaches only the all-links counts.
                if (linkType == AllLinks)
                    count = byGroup ? repository.CountAllLinksbyKeyandGroup(documentKey, linkGroupName, pageRange) : repository.CountAllLinksbyKey(documentKey, pageRange);
                else if (linkType == LockedLinks)
                    count = byGroup ? repository.CountLockedLinksbyKeyandGroup(documentKey, linkGroupName) : repository.CountLockedLinksbyKey(documentKey);
                else
                    count = byGroup ? repository.CountUnlockedLinksbyKeyandGroup(documentKey, linkGroupName) : repository.CountUnlockedLinksbyKey(documentKey);
            }
            // The int count is widened so both slots hold long, matching the not-found answer.
            return new object[] { (long)count, documentKey };
        }

        /// <summary>
        /// { count, document key } of all the links of a file in a group (or of all groups).
        /// </summary>
        public object[] GetLinkIsExist(string dms, string volume, string initialID, string version, string contentType, string linkGroupName)
        {
            // Unlike GetLinkCount, this finds the file from DMS, volume, initial ID, version and
            // content type alone.
            long documentKey = CreateVcmFile().GetDocumentKey(dms, volume, initialID, version, contentType);
            if (documentKey < 1) return new object[] { 0L, 0L };

            using (IDBHyperlinkRepository repository = GetDBHyperlinkRepository())
            {
                int count = string.IsNullOrEmpty(linkGroupName)
                    ? repository.CountAllLinksbyKey(documentKey)
                    : repository.CountAllLinksbyKeyandGroup(documentKey, linkGroupName);
                return new object[] { (long)count, documentKey };
            }
        }

        /// <summary>
        /// { found, rows } of the reconciled links of a document, in a group when one is named.
        /// </summary>
        public object[] GetReconciledLinkInfo(long documentKey, string linkGroupName)
        {
            using (IDBHyperlinkRepository repository = GetDBHyperlinkRepository())
            {
                // The reconciled look-ups return a DataTable rather than a DataSet, so Found is
                // not used; a null table gives { false, null }.
                DataTable table = string.IsNullOrEmpty(linkGroupName)
                    ? repository.GetReconciledLinkInfoByDocument(documentKey)
                    : repository.GetReconciledLinkInfoByDocumentAndLinkGroupName(documentKey, linkGroupName);
                return table == null ? new object[] { false, null } : new object[] { table.Rows.Count > 0, table.Rows };
            }
        }

        public object[] GetReconciledLinkCount(VelvovoDmsdocument dmsDocument, string objectID, string versionLabel, string contentType, DateTime? createdDate,
            int pageCount, int isPrimaryRendition, long fileSize, string linkGroupName)
        {
            // Same file look-up and the same { 0, 0 } not-found answer as GetLinkCount.
            long documentKey = GetDocumentKey(dmsDocument, objectID, versionLabel, contentType, createdDate, pageCount, isPrimaryRendition);
            if (documentKey < 1) return new object[] { 0L, 0L };

            using (IDBHyperlinkRepository repository = GetDBHyperlinkRepository())
            {
                int count = string.IsNullOrEmpty(linkGroupName)
                    ? repository.GetReconciledLinkCountByDocument(documentKey)
                    : repository.GetReconciledLinkCountByDocumentAndLinkGroupName(documentKey, linkGroupName);
                return new object[] { (long)count, documentKey };
            }
        }

        /// <summary>
        /// Stores a new link; the model gets its key.
        /// </summary>
        public bool InsertLinkInfoIntoDB(LmHyperlink hyperlink)
        {
            // The given model becomes this object's model, so the new key is written into the
            // caller's object; the rendition caches are not cleared here.
            DataModel = hyperlink;
            InsertDb();
            return ID > 0;
        }

        /// <summary>
        /// Stores the changed link row. Its group relations, which toSubmission decides, are the
        /// caller's to update.
        /// </summary>
        public bool UpdateLinkInfoInDB(LmHyperlink hyperlink, bool toSubmission)
        {
            // Returns true whenever the repository call completes without throwing; the rendition
            // caches are not cleared.
            DataModel = hyperlink;
            UpdateDb();
            return true;
        }

        public bool DeleteLinkInfo(LmHyperlink hyperlink)
        {
            // Goes through DeleteDb, so the caller's model gets Deleted set to 1 and every other
            // field in it is written as well.
            DataModel = hyperlink;
            DeleteDb();
            return true;
        }

        /// <summary>
        /// Points the links into one destination document at another, renaming them when a name is
        /// given; with a leaf and a group only the links of that group are moved.
        /// </summary>
        public bool UpdateDestDocKeyName(long orgDestDocKey, long newDestDocKey, string destDocName, long leafKey, string groupName)
        {
            // Narrowing needs both a positive leaf and a group name; leafKey 5 with an empty
            // group, or a group with leaf 0, moves every link into orgDestDocKey.
            bool byGroup = leafKey > 0 && !string.IsNullOrEmpty(groupName);
            bool rename = !string.IsNullOrEmpty(destDocName);
            using (IDBHyperlinkRepository repository = GetDBHyperlinkRepository())
            {
                if (byGroup)
                    return rename
                        ? repository.UpdateHyperlinkWithDocKeyNameAndLeafAndGroup(orgDestDocKey, newDestDocKey, destDocName, leafKey, groupName)
                        : repository.UpdateHyperlinkWithDocAndLeafKeyAndGroup(orgDestDocKey, newDestDocKey, leafKey, groupName);
                return rename
                    ? repository.UpdateHyperLinkByDestDocKeyAndName(orgDestDocKey, newDestDocKey, destDocName)
                    : repository.UpdateHyperLinkByDestDocKey(orgDestDocKey, newDestDocKey);
            }
        }

        /// <summary>
        /// Moves the links of one source document to another; with a leaf and a group only those
        /// of the group drawn from the leaf.
        /// </summary>
        public bool UpdateDocumentKey(long orgDocKey, long newDocKey, long leafKey, string groupName)
        {
            using (IDBHyperlinkRepository repository = GetDBHyperlinkRepository())
            {
                // Same narrowing rule as UpdateDestDocKeyName: the leaf and the group must both be
                // given, or neither is used.
                return leafKey > 0 && !string.IsNullOrEmpty(groupName)
                    ? repository.UpdateDocumentKeyByKeysAndName(orgDocKey, newDocKey, leafKey, groupName)
                    : repository.UpdateDocumentKeyByKeys(orgDocKey, newDocKey);
            }
        }

        /// <summary>
        /// As UpdateDestDocKeyName, for the generic links (those in no group) only.
        /// </summary>
        public bool UpdateDestDocKeyNameGeneric(long orgDestDocKey, long newDestDocKey, string destDocName)
        {
            using (IDBHyperlinkRepository repository = GetDBHyperlinkRepository())
            {
                // An empty name keeps the stored destination names.
                return string.IsNullOrEmpty(destDocName)
                    ? repository.UpdateDestDocKeyNameGenericWithKeys(orgDestDocKey, newDestDocKey)
                    : repository.UpdateDestDocKeyNameGenericWithKeysAndName(orgDestDocKey, newDestDocKey, destDocName);
            }
        }

        public bool IsExistMigratedLink(VelvovoDmsdocument dmsDocument, string objectID, string versionLabel, string contentType, DateTime? createdDate,
            int pageCount, int isPrimaryRendition, long fileSize, string groupName)
        {
            // A file without a stored key cannot have links, so the query is skipped and false
            // returned.
            long documentKey = GetDocumentKey(dmsDocument, objectID, versionLabel, contentType, createdDate, pageCount, isPrimaryRendition);
            if (documentKey < 1) return false;

            using (IDBHyperlinkRepository repository = GetDBHyperlinkRepository())
            {
                DataSet ds = string.IsNullOrEmpty(groupName)
                    ? repository.IsExistMigratedLinkByKey(documentKey)
                    : repository.IsExistMigratedLinkByKeyAndGroupName(documentKey, groupName);
                // Counted reads TOTAL_CNT of the first row; any positive count means true.
                return Counted(ds) > 0;
            }
        }

        /// <summary>
        /// Whether a link is stored at that rectangle of that page of the document.
        /// </summary>
        public bool IsExistHyperlink(long documentKey, int sourcePage, int linkRectLeft, int linkRectRight, int linkRectTop, int linkRectBottom, string groupName)
        {
            using (IDBHyperlinkRepository repository = GetDBHyperlinkRepository())
            {
                // Matches the exact page and all four rectangle edges, with a group filter only
                // when a group is named.
                DataSet ds = string.IsNullOrEmpty(groupName)
                    ? repository.IsExistHyperlinkByKeysAndPageAndLinkRects(documentKey, sourcePage, linkRectLeft, linkRectRight, linkRectTop, linkRectBottom)
                    : repository.IsExistHyperlinkByKeysAndPageAndLinkRectsAndGroupName(documentKey, sourcePage, linkRectLeft, linkRectRight, linkRectTop, linkRectBottom, groupName);
                return Counted(ds) > 0;
            }
        }

        #endregion Link manager look-ups

        #region Link factory

        /// <summary>
        /// The links drawn on a rendition in the group of the container, with the generic links
        /// when includeGeneric is set.
        /// </summary>
        public IEnumerable<IHyperLink> GetHyperLinks(IDmsRendition rendition, INodeContainer nodeContainer, bool includeGeneric)
        {
            var links = new List<IHyperLink>();
            DataSet ds;
            using (IDBHyperlinkRepository repository = GetDBHyperlinkRepository())
            {
                // A null container asks with an empty group name.
                ds = repository.GetLinks(rendition.ID, nodeContainer?.GroupName ?? string.Empty, 0, includeGeneric);
            }
            // No table gives an empty list, never null.
            if ((ds?.Tables.Count ?? 0) == 0) return links;

            foreach (DataRow row in ds.Tables[0].Rows)
            {
                // Each row gets a fresh injected link, so it can reach the repository for later
                // saves or deletes.
                VlmLink link = CreateVcmLink();
                link.Db2Object(row);
                links.Add(link);
            }
            return links;
        }

        /// <summary>
        /// Deletes the links of the node's rendition that belong to the node's container; returns
        /// how many were deleted.
        /// </summary>
        public int DeleteHyperLinks(INode node)
        {
            // A node without a rendition has no links to delete.
            if (node?.DmsRendition == null) return 0;

            int count = 0;
            // Generic links are left alone because GetHyperLinks is asked without them; the cast
            // holds since GetHyperLinks adds only VlmLink objects. Each delete is its own update,
            // so an exception part way leaves the earlier links deleted.
            foreach (VlmLink link in GetHyperLinks(node.DmsRendition, node.NodeContainer, false))
            {
                link.DeleteDb();
                count++;
            }
            return count;
        }

        #endregion Link factory

        private long GetDocumentKey(VelvovoDmsdocument dmsDocument, string objectID, string versionLabel, string contentType,
            DateTime? modifiedDate, int pageCount, int isPrimaryRendition)
        {
            // A fresh VlmFile is filled with the document and version data and then asked for its
            // key.
            VlmFile file = CreateVcmFile();
            file.SetData(dmsDocument.Dms, dmsDocument.Volume, dmsDocument.InitialId, objectID, versionLabel, contentType,
                dmsDocument.ReferencePath, dmsDocument.Name, isPrimaryRendition, pageCount, dmsDocument.CreationDate, modifiedDate);
            return file.GetDocumentKey();
        }

        private IDmsRendition GetRendition(long renditionKey)
        {
            // Keys of 0 or less mean no rendition and skip the service call.
            return renditionKey > 0 ? GetDmsRenditionService().GetByRenditionKey(renditionKey) : null;
        }

        private LmHyperlink CopyDataModel()
        {
            // Copies every column, so the copy's keys can be changed without touching this link's
            // model.
            return new LmHyperlink
            {
                HyperlinkKey = DataModel.HyperlinkKey,
                DocumentKey = DataModel.DocumentKey,
                SourcePg = DataModel.SourcePg,
                LinkrectL = DataModel.LinkrectL,
                LinkrectR = DataModel.LinkrectR,
                LinkrectT = DataModel.LinkrectT,
                LinkrectB = DataModel.LinkrectB,
                Width = DataModel.Width,
                Highlight = DataModel.Highlight,
                Style = DataModel.Style,
                Color = DataModel.Color,
                Linktext = DataModel.Linktext,
                ActionType = DataModel.ActionType,
                DestdocKey = DataModel.DestdocKey,
                Destdocname = DataModel.Destdocname,
                Destpagetype = DataModel.Destpagetype,
                DestPg = DataModel.DestPg,
                Bookmarktitle = DataModel.Bookmarktitle,
                Nameddest = DataModel.Nameddest,
                Magnification = DataModel.Magnification,
                Openinwindow = DataModel.Openinwindow,
                Zoom = DataModel.Zoom,
                DestrectL = DataModel.DestrectL,
                DestrectR = DataModel.DestrectR,
                DestrectT = DataModel.DestrectT,
                DestrectB = DataModel.DestrectB,
                Deleted = DataModel.Deleted
            };
        }

        /// <summary>
        /// Only the first table is read: no table gives { false, null }, an empty first table gives
        /// { false, rows }.
        /// </summary>
        private static object[] Found(DataSet ds)
        {
            if ((ds?.Tables.Count ?? 0) == 0) return new object[] { false, null };
            DataRowCollection rows = ds.Tables[0].Rows;
            return new object[] { rows.Count > 0, rows };
        }

        /// <summary>
        /// The TOTAL_CNT of a one-row count query; 0 when it returned no row.
        /// </summary>
        private static long Counted(DataSet ds)
        {
            // Found's first slot guards the Rows[0] read; a missing TOTAL_CNT column or a DBNull
            // count yields 0.
            return (bool)Found(ds)[0] ? GetLong(ds.Tables[0].Rows[0], "TOTAL_CNT") : 0;
        }

        private static long GetLong(DataRow row, string column)
        {
            // A missing column or DBNull reads as 0, so rows from narrower selects still load;
            // Convert.ToInt64 turns, for example, a decimal 42 into 42L.
            return row.Table.Columns.Contains(column) && row[column] != DBNull.Value ? Convert.ToInt64(row[column]) : 0;
        }

        private static string GetString(DataRow row, string column)
        {
            // A missing column or DBNull reads as null, never as an empty string.
            return row.Table.Columns.Contains(column) && row[column] != DBNull.Value ? Convert.ToString(row[column]) : null;
        }

        /// <summary>
        /// Drops every factory, so after Dispose this object can no longer reach the database or
        /// make helpers; the model and the rendition caches are kept.
        /// </summary>
        public override void Dispose()
        {
            GetDBHyperlinkRepository = null;
            CreateVcmLink = null;
            CreateVcmFile = null;
            CreateVcmLinkAttribute = null;
            CreateVcmLinkGroup = null;
            CreateVcmLeafRelation = null;
            GetDmsRenditionService = null;
        }
    }
}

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
    /// One virtual bookmark of the link manager: an LmBookmark row in the bookmark tree of its
    /// source rendition (DocumentKey). Root bookmarks have parent key -1; the children of a
    /// bookmark are ordered by their sort order. Deleting a bookmark only marks its row deleted,
    /// so it can be restored; the look-ups skip such rows.
    /// </summary>
    [Serializable]
    public class VlmBookmark : IdObject, IBookmark, IDbObject, IWCFObject<LmBookmark>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(VlmBookmark));

        /// <summary>Parent key of a bookmark at the top of the tree.</summary>
        public const long RootParentKey = -1;

        private IDmsRendition _sourceRendition;
        private IDmsRendition _targetRendition;
        private string _groupName = string.Empty;

        [InjectionConstructor]
        public VlmBookmark() { }

        public LmBookmark DataModel { get; set; } = new LmBookmark { Parentkey = RootParentKey };

        public override long ID
        {
            get { return DataModel.BookmarkKey; }
            set { DataModel.BookmarkKey = value; }
        }

        public int Deleted
        {
            get { return DataModel.Deleted; }
            set { DataModel.Deleted = value; }
        }

        public long ParentKey
        {
            get { return DataModel.Parentkey; }
            set { DataModel.Parentkey = value; }
        }

        public long DestDocKey
        {
            get { return DataModel.DestdocKey; }
            set
            {
                DataModel.DestdocKey = value;
                _targetRendition = null;
            }
        }

        public string DestDocName
        {
            get { return DataModel.Destdocname; }
            set { DataModel.Destdocname = value; }
        }

        [Dependency]
        public Func<IDBBookmarkRepository> GetDBBookmarkRepository { get; set; }

        [Dependency]
        public Func<VlmBookmark> CreateVcmBookmark { get; set; }

        [Dependency]
        public Func<VlmFile> CreateVcmFile { get; set; }

        [Dependency]
        public Func<VlmBookmarkAttribute> CreateVcmBookmarkAttribute { get; set; }

        [Dependency]
        public Func<VlmBookmarkGroup> CreateVcmBookmarkGroup { get; set; }

        [Dependency]
        public Func<VlmBookmarkRelationShip> CreateVcmBookmarkRelationShip { get; set; }

        [Dependency]
        public Func<VlmLinkGroup> CreateVcmLinkGroup { get; set; }

        [Dependency]
        public Func<VlmLeafRelation> CreateVcmLeafRelation { get; set; }

        [Dependency]
        public Func<IDmsRendition> GetDmsRenditionService { get; set; }

        #region ILink

        /// <summary>
        /// The stored bookmark action (BookmarkActionType) read as a link action: a page or a
        /// named destination of the document is a go-to, a page of another file a go-to into it,
        /// a web address a URI; anything else none.
        /// </summary>
        public ActionType ActionType
        {
            get
            {
                switch (DataModel.ActionType)
                {
                    case (long)BookmarkActionType.Page_all: return ActionType.GoTo;
                    case (long)BookmarkActionType.Local_file: return ActionType.GoToR;
                    case (long)BookmarkActionType.Named_Destination: return ActionType.GoTo;
                    case (long)BookmarkActionType.Url: return ActionType.WebURI;
                    default: return ActionType.None;
                }
            }
        }

        public long TargetRenditionKey
        {
            get { return DestDocKey; }
            set { DestDocKey = value; }
        }

        public IDmsRendition SourceRendition
        {
            get { return _sourceRendition ?? (_sourceRendition = GetRendition(DataModel.DocumentKey)); }
        }

        public IDmsRendition TargetRendition
        {
            get { return _targetRendition ?? (_targetRendition = GetRendition(DataModel.DestdocKey)); }
            set
            {
                _targetRendition = value;
                DataModel.DestdocKey = value?.ID ?? 0;
                DataModel.Destdocname = value?.Name;
            }
        }

        public IAction Action
        {
            get
            {
                return new VlmAction(DataModel.DestPg, DataModel.Nameddest, DataModel.Magnification, DataModel.Zoom,
                    DataModel.DestrectL, DataModel.DestrectT, DataModel.DestrectR, DataModel.DestrectB)
                {
                    _targetPath = DataModel.Destdocname
                };
            }
        }

        public string TargetRenditionName
        {
            get { return DestDocName; }
            set { DestDocName = value; }
        }

        /// <summary>
        /// The leaf the bookmark leads to from the given source leaf; 0 when no relation is stored.
        /// </summary>
        public long GetTargetLeafKey(INode node)
        {
            return CreateVcmLeafRelation().GetTargetLeafNodeKey(Type, ID, node.ID);
        }

        public void Save()
        {
            if (ID > 0)
                UpdateDb();
            else
                InsertDb();
        }

        public long Style => DataModel.Style;

        public bool IsDeleted => DataModel.Deleted != 0;

        public long OpenInWindow => DataModel.Openinwindow;

        public long Type => (long)LMContentType.Bookmark;

        /// <summary>
        /// Whether the bookmark belongs to the group of the application, submission or publication.
        /// </summary>
        public bool IsRelated(INodeContainer nodeContainer)
        {
            return CreateVcmLinkGroup().IsRelated(nodeContainer, this);
        }

        /// <summary>
        /// Records (or moves) the leaf the bookmark leads to from its source leaf.
        /// </summary>
        public void Relate(INode sourceNode, INode targetNode)
        {
            CreateVcmLeafRelation().Relate(this, sourceNode, targetNode);
        }

        #endregion ILink

        #region IBookmark

        public string Title => DataModel.Title;

        /// <summary>
        /// The bookmarks directly below this one, by sort order, in the group it was read for
        /// (with the generic ones).
        /// </summary>
        public IBookmark[] Children
        {
            get
            {
                DataSet ds;
                using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
                {
                    ds = repository.GetChildren(ID, _groupName, true);
                }
                return ToBookmarks(ds, _groupName);
            }
        }

        public IBookmark Parent
        {
            get
            {
                if (ParentKey <= 0) return null;
                object[] info = GetBookmarkInfomation(ParentKey);
                if (!(bool)info[0]) return null;

                VlmBookmark parent = CreateVcmBookmark();
                parent.Db2Object(((DataRowCollection)info[1])[0]);
                parent._groupName = _groupName;
                return parent;
            }
        }

        public long Color => DataModel.Color;

        public long PageJustification => DataModel.Pagejustification;

        public bool IsOpen => DataModel.Isopen != 0;

        public long Indent => DataModel.Indent;

        public double SortOrder => DataModel.Sortorder;

        public IBookmark CopyTo(INode targetSourceNode, INode targetTargetNode, IBookmark targetParentBookmark)
        {
            return CopyTo(targetSourceNode, targetTargetNode, targetParentBookmark, false, null);
        }

        public IBookmark CopyTo(INode targetSourceNode, INode targetTargetNode, IBookmark targetParentBookmark, IUser user)
        {
            return CopyTo(targetSourceNode, targetTargetNode, targetParentBookmark, false, user);
        }

        /// <summary>
        /// Stores a copy of the bookmark in the tree of targetSourceNode's rendition, under
        /// targetParentBookmark (at the root when none). A bookmark into another file leads to the
        /// rendition of targetTargetNode when one is given. The copy takes the bookmark's
        /// attributes, joins the group of the new source node unless it is generic, and records
        /// its target leaf. The children are not copied; callers walk them with the copy as parent.
        /// </summary>
        public IBookmark CopyTo(INode targetSourceNode, INode targetTargetNode, IBookmark targetParentBookmark, bool isGeneric, IUser user)
        {
            VlmBookmark copy = CreateVcmBookmark();
            copy.DataModel = CopyDataModel();
            copy.DataModel.BookmarkKey = 0;
            copy.DataModel.DocumentKey = targetSourceNode.DmsRendition.ID;
            copy.DataModel.Parentkey = targetParentBookmark?.ID ?? RootParentKey;
            copy.DataModel.Indent = targetParentBookmark == null ? 0 : targetParentBookmark.Indent + 1;
            if (DataModel.ActionType == (long)BookmarkActionType.Local_file)
            {
                if (targetTargetNode?.DmsRendition != null)
                    copy.TargetRendition = targetTargetNode.DmsRendition;
            }
            else if (DataModel.ActionType != (long)BookmarkActionType.Url)
            {
                copy.DataModel.DestdocKey = copy.DataModel.DocumentKey;
            }
            copy.InsertDb();

            foreach (IAttribute attribute in CreateVcmBookmarkAttribute().GetAttributes(this))
            {
                var bookmarkAttribute = (VlmBookmarkAttribute)attribute;
                if (user != null)
                {
                    bookmarkAttribute.Author = user.Name;
                    bookmarkAttribute.Owner = user.Name;
                }
                bookmarkAttribute.CopyTo(copy);
            }

            if (!isGeneric)
            {
                CreateVcmLinkGroup().Relate(targetSourceNode.NodeContainer, copy);
            }
            CreateVcmLeafRelation().Relate(copy, targetSourceNode, targetTargetNode);
            Log.DebugFormat("Bookmark {0} copied as {1}", ID, copy.ID);
            return copy;
        }

        #endregion IBookmark

        #region IDbObject

        public void InsertDb()
        {
            using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
            {
                ID = repository.AddNew(DataModel) ?? 0;
            }
        }

        /// <summary>
        /// Marks the row deleted; it is kept so the bookmark can be restored and its history read.
        /// </summary>
        public void DeleteDb()
        {
            DataModel.Deleted = 1;
            using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
            {
                repository.DeleteDbObject(DataModel);
            }
        }

        public void UpdateDb()
        {
            using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
            {
                repository.Update(DataModel);
            }
        }

        public void Db2Object(DataRow row)
        {
            DataModel = Data2Object(row);
            _sourceRendition = null;
            _targetRendition = null;
        }

        public Hashtable Object2Db()
        {
            Hashtable table = new Hashtable();
            table["BOOKMARK_KEY"] = DataModel.BookmarkKey;
            table["DOCUMENT_KEY"] = DataModel.DocumentKey;
            table["TITLE"] = DataModel.Title;
            table["COLOR"] = DataModel.Color;
            table["STYLE"] = DataModel.Style;
            table["MAGNIFICATION"] = DataModel.Magnification;
            table["NAMEDDEST"] = DataModel.Nameddest;
            table["OPENINWINDOW"] = DataModel.Openinwindow;
            table["PAGEJUSTIFICATION"] = DataModel.Pagejustification;
            table["ACTION_TYPE"] = DataModel.ActionType;
            table["DESTDOC_KEY"] = DataModel.DestdocKey;
            table["DESTDOCNAME"] = DataModel.Destdocname;
            table["DEST_PG"] = DataModel.DestPg;
            table["ZOOM"] = DataModel.Zoom;
            table["DESTRECT_L"] = DataModel.DestrectL;
            table["DESTRECT_R"] = DataModel.DestrectR;
            table["DESTRECT_T"] = DataModel.DestrectT;
            table["DESTRECT_B"] = DataModel.DestrectB;
            table["ISOPEN"] = DataModel.Isopen;
            table["INDENT"] = DataModel.Indent;
            table["SORTORDER"] = DataModel.Sortorder;
            table["PARENTKEY"] = DataModel.Parentkey;
            table["DELETED"] = DataModel.Deleted;
            return table;
        }

        #endregion IDbObject

        #region IWCFObject

        /// <summary>
        /// Reads the bookmark columns of a row; columns the query did not select stay 0 or null,
        /// a missing parent key reads as the root.
        /// </summary>
        public LmBookmark Data2Object(DataRow row)
        {
            return new LmBookmark
            {
                BookmarkKey = GetLong(row, "BOOKMARK_KEY"),
                DocumentKey = GetLong(row, "DOCUMENT_KEY"),
                Title = GetString(row, "TITLE"),
                Color = GetLong(row, "COLOR"),
                Style = GetLong(row, "STYLE"),
                Magnification = GetLong(row, "MAGNIFICATION"),
                Nameddest = GetString(row, "NAMEDDEST"),
                Openinwindow = GetLong(row, "OPENINWINDOW"),
                Pagejustification = GetLong(row, "PAGEJUSTIFICATION"),
                ActionType = GetLong(row, "ACTION_TYPE"),
                DestdocKey = GetLong(row, "DESTDOC_KEY"),
                Destdocname = GetString(row, "DESTDOCNAME"),
                DestPg = GetLong(row, "DEST_PG"),
                Zoom = GetLong(row, "ZOOM"),
                DestrectL = GetLong(row, "DESTRECT_L"),
                DestrectR = GetLong(row, "DESTRECT_R"),
                DestrectT = GetLong(row, "DESTRECT_T"),
                DestrectB = GetLong(row, "DESTRECT_B"),
                Isopen = GetLong(row, "ISOPEN"),
                Indent = GetLong(row, "INDENT"),
                Sortorder = GetLong(row, "SORTORDER"),
                Parentkey = row.Table.Columns.Contains("PARENTKEY") && row["PARENTKEY"] != DBNull.Value ? Convert.ToInt64(row["PARENTKEY"]) : RootParentKey,
                Deleted = (int)GetLong(row, "DELETED")
            };
        }

        #endregion IWCFObject

        #region Link manager look-ups

        /// <summary>
        /// { found, rows } of the bookmarks of a document with their attributes and group: of
        /// every group when none is named, else of that group and the generic ones.
        /// </summary>
        public object[] GetAllBookmarkInfo(long documentKey, string bookmarkGroupName, string author)
        {
            using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
            {
                return Found(string.IsNullOrEmpty(bookmarkGroupName)
                    ? repository.GetAllBookmarkInfo(documentKey)
                    : repository.GetAllBookmarkInfoByGroupName(documentKey, bookmarkGroupName));
            }
        }

        /// <summary>
        /// { found, rows } of the bookmarks of a group and the generic ones; with no group, of the
        /// generic ones only.
        /// </summary>
        public object[] GetAllBookmarkInfoByGroupName(long documentKey, string bookmarkGroupName, string author)
        {
            using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
            {
                return Found(repository.GetAllBookmarkInfoByGroupName(documentKey, bookmarkGroupName ?? string.Empty));
            }
        }

        public object[] GetBookmarkInfomation(long bookmarkKey)
        {
            using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
            {
                return Found(repository.GetBookmarkInfomation(bookmarkKey));
            }
        }

        /// <summary>
        /// { count, document key } of the bookmarks of a stored file, counted as GetAllBookmarkInfo
        /// lists them; { 0, 0 } when the file is not stored.
        /// </summary>
        public object[] GetBookmarkCount(VelvovoDmsdocument dmsDocument, string objectID, string versionLabel, string contentType, DateTime? createdDate,
            int pageCount, int isPrimaryRendition, long fileSize, string bookmarkGroupName, string author)
        {
            long documentKey = GetDocumentKey(dmsDocument, objectID, versionLabel, contentType, createdDate, pageCount, isPrimaryRendition);
            if (documentKey < 1) return new object[] { 0L, 0L };

            using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
            {
                long count = string.IsNullOrEmpty(bookmarkGroupName)
                    ? repository.GetBookmarkCount(documentKey)
                    : repository.GetBookmarkCountByGroupName(documentKey, bookmarkGroupName);
                return new object[] { count, documentKey };
            }
        }

        public object[] GetBookmarkCountByGroupName(VelvovoDmsdocument dmsDocument, string objectID, string versionLabel, string contentType, DateTime? createdDate,
            int pageCount, int isPrimaryRendition, long fileSize, string bookmarkGroupName, string author)
        {
            long documentKey = GetDocumentKey(dmsDocument, objectID, versionLabel, contentType, createdDate, pageCount, isPrimaryRendition);
            if (documentKey < 1) return new object[] { 0L, 0L };

            using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
            {
                return new object[] { repository.GetBookmarkCountByGroupName(documentKey, bookmarkGroupName ?? string.Empty), documentKey };
            }
        }

        /// <summary>
        /// { 1 or 0, document key }: whether the file has a bookmark in the group (or a generic one).
        /// </summary>
        public object[] GetBookmarkIsExistByGroupName(string dms, string volume, string initialID, string version, string contentType, string bookmarkGroupName)
        {
            long documentKey = CreateVcmFile().GetDocumentKey(dms, volume, initialID, version, contentType);
            if (documentKey < 1) return new object[] { 0L, 0L };

            using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
            {
                DataSet ds = repository.GetBookmarkIsExistByGroupName(documentKey, bookmarkGroupName ?? string.Empty);
                long count = (ds?.Tables.Count ?? 0) == 0 ? 0 : ds.Tables[0].Rows.Count;
                return new object[] { count, documentKey };
            }
        }

        /// <summary>
        /// { count, document key } of all the rows of the file's bookmarks, the deleted ones too.
        /// </summary>
        public object[] GetBookmarkCountIncludeDeletedBookmark(VelvovoDmsdocument dmsDocument, string objectID, string versionLabel, string contentType, DateTime? createdDate,
            int pageCount, int isPrimaryRendition, long fileSize, string bookmarkGroupName, string author)
        {
            long documentKey = GetDocumentKey(dmsDocument, objectID, versionLabel, contentType, createdDate, pageCount, isPrimaryRendition);
            if (documentKey < 1) return new object[] { 0L, 0L };

            using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
            {
                return new object[] { repository.GetBookmarkCountIncludeDeletedBookmark(documentKey), documentKey };
            }
        }

        public object[] GetReconciledBookmarkInfo(long documentKey, string bookmarkGroupName)
        {
            using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
            {
                return Found(repository.GetReconciledBookmarkInfo(documentKey, bookmarkGroupName ?? string.Empty));
            }
        }

        public object[] GetReconciledBookmarkCount(VelvovoDmsdocument dmsDocument, string objectID, string versionLabel, string contentType, DateTime? createdDate,
            int pageCount, int isPrimaryRendition, long fileSize, string bookmarkGroupName, string author)
        {
            long documentKey = GetDocumentKey(dmsDocument, objectID, versionLabel, contentType, createdDate, pageCount, isPrimaryRendition);
            if (documentKey < 1) return new object[] { 0L, 0L };

            using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
            {
                return new object[] { repository.GetReconciledBookmarkCount(documentKey, bookmarkGroupName ?? string.Empty), documentKey };
            }
        }

        public bool IsReconciledBookmark(long documentKey, long bookmarkKey)
        {
            using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
            {
                return repository.IsReconciledBookmark(documentKey, bookmarkKey);
            }
        }

        public bool IsExistMigratedBookmark(VelvovoDmsdocument dmsDocument, string objectID, string versionLabel, string contentType, DateTime? createdDate,
            int pageCount, int isPrimaryRendition, long fileSize, string groupName)
        {
            long documentKey = GetDocumentKey(dmsDocument, objectID, versionLabel, contentType, createdDate, pageCount, isPrimaryRendition);
            if (documentKey < 1) return false;

            using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
            {
                return repository.IsExistMigratedBookmark(documentKey, groupName ?? string.Empty);
            }
        }

        /// <summary>
        /// { found, rows (BOOKMARK_KEY, BOOKMARKGROUP_NAME) } of the top-level bookmarks of a
        /// document titled so, in the group or generic.
        /// </summary>
        public object[] GetBookmarmkKeyFromTitle(long documentKey, string title, string bookmarkGroupName)
        {
            using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
            {
                return Found(repository.GetBookmarkKeyFromTitle(documentKey, title, bookmarkGroupName ?? string.Empty));
            }
        }

        /// <summary>
        /// The top-level bookmarks of a document in the group (with the generic ones when
        /// includeGeneric), by sort order, as a DataRowCollection; null when there are none.
        /// </summary>
        public object GetRootBookmarks(long documentKey, string bookmarkGroupName, bool includeGeneric)
        {
            using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
            {
                return RowsOrNull(repository.GetRootBookmarks(documentKey, bookmarkGroupName ?? string.Empty, includeGeneric));
            }
        }

        /// <summary>
        /// Every bookmark directly below parentKey, of any group, by sort order, with its group
        /// name (BOOKMARKGROUP_NAME): the caller decides which of them belong to its group. Null
        /// when there are none.
        /// </summary>
        public object GetChildBookmarks(long documentKey, long parentKey, string bookmarkGroupName)
        {
            using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
            {
                return RowsOrNull(repository.GetChildBookmarks(documentKey, parentKey));
            }
        }

        /// <summary>
        /// The bookmarks directly below parentKey in the group (with the generic ones when
        /// includeGeneric), with their attributes, by sort order; null when there are none.
        /// </summary>
        public object GetChildBookmarks(long documentKey, long parentKey, string bookmarkGroupName, bool includeGeneric)
        {
            using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
            {
                return RowsOrNull(repository.GetChildBookmarksByDockeyAndBookmarkgroup(parentKey, bookmarkGroupName ?? string.Empty, includeGeneric));
            }
        }

        /// <summary>
        /// Whether a bookmark of the given group may be changed for the source group: only the
        /// bookmarks of the same group, or generic ones when the source has no group.
        /// </summary>
        public bool IsAvailabelBookmark(string sourceBookmarkGroupName, string bookmarkGroupName)
        {
            return string.Equals(sourceBookmarkGroupName ?? string.Empty, bookmarkGroupName ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Whether a child bookmark belongs to another group than the source's, so it must not be
        /// changed with its parent.
        /// </summary>
        public bool HasChildBookmark(string sourceBookmarkGroupName, string childBookmarkGroupName)
        {
            return !IsAvailabelBookmark(sourceBookmarkGroupName, childBookmarkGroupName);
        }

        /// <summary>
        /// { found, sort order } of a bookmark that is not deleted.
        /// </summary>
        public object[] GetBookmarkSortOrder(long bookmarkKey)
        {
            using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
            {
                if (!repository.CheckIsValidBookmark(bookmarkKey)) return new object[] { false, 0d };
                return new object[] { true, (double)repository.GetBookmarkSortOrder(bookmarkKey) };
            }
        }

        /// <summary>
        /// The highest sort order among the document's bookmarks that are not deleted; 0 when none.
        /// </summary>
        public double GetMaxSortOrder(long documentKey)
        {
            using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
            {
                return repository.GetMaxSortOrder(documentKey);
            }
        }

        /// <summary>
        /// { found, highest sort order } of a stored file's bookmarks; { false, 0 } when the file
        /// is not stored.
        /// </summary>
        public object[] GetMaxSortOrder(VelvovoDmsdocument dmsDocument, string objectID, string versionLabel, string contentType, DateTime? createdDate,
            int pageCount, int isPrimaryRendition, long fileSize, string groupName)
        {
            long documentKey = GetDocumentKey(dmsDocument, objectID, versionLabel, contentType, createdDate, pageCount, isPrimaryRendition);
            if (documentKey < 1) return new object[] { false, 0d };
            return new object[] { true, GetMaxSortOrder(documentKey) };
        }

        #endregion Link manager look-ups

        #region Link manager changes

        /// <summary>
        /// Stores a new bookmark; the model gets its key.
        /// </summary>
        public bool InsertBookmarkInfoIntoDB(LmBookmark bookmark)
        {
            DataModel = bookmark;
            InsertDb();
            return ID > 0;
        }

        public bool UpdateBookmarkInfoInDB(LmBookmark bookmark)
        {
            DataModel = bookmark;
            UpdateDb();
            return true;
        }

        /// <summary>
        /// Marks the bookmark of the model deleted; only the deleted flag of its row changes.
        /// </summary>
        public bool DeleteBookmarkInfo(LmBookmark bookmark)
        {
            DataModel = bookmark;
            DeleteDb();
            return true;
        }

        /// <summary>
        /// Marks the bookmark with the given key deleted, whatever key the model held.
        /// </summary>
        public bool DeleteBookmarkInfo(LmBookmark bookmark, long bookmarkKey)
        {
            bookmark.BookmarkKey = bookmarkKey;
            return DeleteBookmarkInfo(bookmark);
        }

        public bool UpdateOpenFlag(VelvovoDmsdocument dmsDocument, string objectID, string versionLabel, string contentType, DateTime? createdDate,
            int pageCount, int isPrimaryRendition, long fileSize, long bookmarkKey, long open)
        {
            long documentKey = GetDocumentKey(dmsDocument, objectID, versionLabel, contentType, createdDate, pageCount, isPrimaryRendition);
            if (documentKey < 1) return false;

            using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
            {
                return repository.UpdateOpenFlag(documentKey, bookmarkKey, open);
            }
        }

        /// <summary>
        /// Moves a bookmark under another parent (-1: the top), at the given sort order and level.
        /// </summary>
        public bool UpdateBookmarkDataRelatedMove(long documentKey, long bookmarkKey, long parentKey, double sortOrder, long levelIndent)
        {
            using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
            {
                return repository.UpdateBookmarkDataRelatedMove(documentKey, bookmarkKey, parentKey, sortOrder, levelIndent);
            }
        }

        /// <summary>
        /// Renumbers the bookmarks of a document below each parent in their present order:
        /// increase, 2 x increase, ..., leaving room between them. A step below 1 counts as 1.
        /// </summary>
        public bool ReOrderBookmark(long documentKey, int increase)
        {
            ReOrderChildren(documentKey, RootParentKey, Math.Max(1, increase));
            return true;
        }

        private void ReOrderChildren(long documentKey, long parentKey, long step)
        {
            if (!(GetChildBookmarks(documentKey, parentKey, null) is DataRowCollection children)) return;

            long position = 0;
            foreach (DataRow child in children)
            {
                long childKey = GetLong(child, "BOOKMARK_KEY");
                position += step;
                using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
                {
                    repository.UpdateSortOrder(documentKey, childKey, position);
                }
                ReOrderChildren(documentKey, childKey, step);
            }
        }

        /// <summary>
        /// Shifts the sort order of the bookmarks directly below parentKey (-1: the top) by increase.
        /// </summary>
        public bool UpdateChildSortOrder(long documentKey, long parentKey, int increase)
        {
            using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
            {
                return repository.UpdateChildSortOrder(documentKey, parentKey, increase);
            }
        }

        /// <summary>
        /// Puts the descendants of bookmarkKey right after it: each one takes the next sort order
        /// (sortOrder counts on) and the level below its parent's, parentIndent being the level of
        /// bookmarkKey.
        /// </summary>
        public void UpdateChildBookmarksSortOrderAndIndent(long documentKey, long bookmarkKey, ref double sortOrder, long parentIndent, string bookmarkGroupName)
        {
            if (!(GetChildBookmarks(documentKey, bookmarkKey, bookmarkGroupName) is DataRowCollection children)) return;

            foreach (DataRow child in children)
            {
                long childKey = GetLong(child, "BOOKMARK_KEY");
                sortOrder += 1.0d;
                using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
                {
                    repository.UpdateBookmarkSortOrderAndIndent(documentKey, childKey, sortOrder, parentIndent + 1);
                }
                UpdateChildBookmarksSortOrderAndIndent(documentKey, childKey, ref sortOrder, parentIndent + 1, bookmarkGroupName);
            }
        }

        /// <summary>
        /// Brings back a deleted bookmark at the given level and sort order.
        /// </summary>
        public bool RestoreBookmark(VelvovoDmsdocument dmsDocument, string objectID, string versionLabel, string contentType, DateTime? createdDate,
            int pageCount, int isPrimaryRendition, long fileSize, long bookmarkKey, long indent, double sortOrder)
        {
            long documentKey = GetDocumentKey(dmsDocument, objectID, versionLabel, contentType, createdDate, pageCount, isPrimaryRendition);
            if (documentKey < 1) return false;

            using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
            {
                return repository.RestoreBookmark(documentKey, bookmarkKey, indent, sortOrder);
            }
        }

        /// <summary>
        /// Points the bookmarks into one destination document at another, renaming them when a
        /// name is given; with a leaf and a group only the bookmarks of that group leading to the
        /// leaf are moved.
        /// </summary>
        public bool UpdateDestDocKeyName(long orgDestDocKey, long newDestDocKey, string destDocName, long leafKey, string groupName)
        {
            using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
            {
                return repository.UpdateDestDocKeyName(orgDestDocKey, newDestDocKey, destDocName ?? string.Empty, leafKey, groupName ?? string.Empty);
            }
        }

        /// <summary>
        /// As UpdateDestDocKeyName, for the generic bookmarks (those in no group) only.
        /// </summary>
        public bool UpdateDestDocKeyNameGeneric(long orgDestDocKey, long newDestDocKey, string destDocName)
        {
            using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
            {
                return repository.UpdateDestDocKeyNameGeneric(orgDestDocKey, newDestDocKey, destDocName ?? string.Empty);
            }
        }

        /// <summary>
        /// Moves the bookmarks of one source document to another; with a leaf and a group only
        /// those of the group drawn from the leaf.
        /// </summary>
        public bool UpdateDocumentKey(long orgDocKey, long newDocKey, long leafKey, string groupName)
        {
            using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
            {
                return repository.UpdateDocumentKey(orgDocKey, newDocKey, leafKey, groupName ?? string.Empty);
            }
        }

        #endregion Link manager changes

        #region Groups and leaf relations

        /// <summary>
        /// The key of the named bookmark group, stored first when it is new.
        /// </summary>
        public bool InsertBookmarkGroupInfo(string bookmarkGroupName, out long bookmarkGroupKey)
        {
            bookmarkGroupKey = CreateVcmBookmarkGroup().GetBookmarkGroupKey(bookmarkGroupName);
            if (bookmarkGroupKey > 0) return true;

            VlmBookmarkGroup group = CreateVcmBookmarkGroup();
            if (!group.InsertBookmarkGroupInfo(bookmarkGroupName)) return false;
            bookmarkGroupKey = group.ID;
            return true;
        }

        /// <summary>
        /// Puts the bookmark in the group unless it is there already.
        /// </summary>
        public bool InsertBookmarkRelationShipInfo(long bookmarkKey, long bookmarkGroupKey)
        {
            if (CreateVcmBookmarkRelationShip().IsExistBookmarkRelationShip(bookmarkKey, bookmarkGroupKey, true)) return true;
            return CreateVcmBookmarkRelationShip().InsertBookmarkRelationShipInfo(bookmarkKey, bookmarkGroupKey);
        }

        /// <summary>
        /// Takes the bookmark out of the source group. A generic bookmark, or a group that is not
        /// stored, has nothing to take out.
        /// </summary>
        public bool DeleteBookmarkRelationShipInfo(long bookmarkKey, string sourceBookmarkGroupName, string groupName)
        {
            if (string.IsNullOrEmpty(sourceBookmarkGroupName)) return true;
            if (CreateVcmBookmarkGroup().GetBookmarkGroupKey(sourceBookmarkGroupName) < 1) return true;
            return CreateVcmBookmarkRelationShip().DeleteBookmarkRelationShipInfo(bookmarkKey, sourceBookmarkGroupName);
        }

        /// <summary>
        /// Makes a bookmark of a group generic: it leaves the group and is then shown in all.
        /// </summary>
        public bool MakeGenericBookmark(long bookmarkKey, string bookmarkGroupName)
        {
            return DeleteBookmarkRelationShipInfo(bookmarkKey, bookmarkGroupName, null);
        }

        /// <summary>
        /// The leaf a bookmark leads to once it belongs to the source submission: for a bookmark
        /// into another file, the leaf of that submission holding the destination document; for
        /// any other (or when the submission does not hold it), the given destination leaf.
        /// </summary>
        public long MakeSubmissionSpecificBookmark(string appType, int actionType, long destLeafNodeKey, string sourceSubmissionKey, long destDocKey)
        {
            if (actionType != (int)BookmarkActionType.Local_file || destDocKey < 1) return destLeafNodeKey;

            string key = sourceSubmissionKey ?? string.Empty;
            key = key.Substring(key.LastIndexOf('\\') + 1);
            if (!long.TryParse(key, out long submissionKey) || submissionKey < 1) return destLeafNodeKey;

            long? leafKey = CreateVcmFile().GetLeafNodeKeyFromRenditionKey(submissionKey, destDocKey);
            return leafKey > 0 ? leafKey.Value : destLeafNodeKey;
        }

        /// <summary>
        /// Removes the record of the leaf the bookmark leads to from its source leaf.
        /// </summary>
        public void DeleteVlmLeafRelationShip(string appType, string bookmarkGroupName, long bookmarkKey, long sourceLeafKey, long targetLeafKey)
        {
            if (sourceLeafKey < 1) return;
            VlmLeafRelation leafRelation = CreateVcmLeafRelation();
            leafRelation.ID = leafRelation.GetLeafRelationKey(Type, bookmarkKey, sourceLeafKey);
            if (leafRelation.ID > 0) leafRelation.DeleteDb();
        }

        /// <summary>
        /// Removes the record of the leaf the bookmark leads to from its source leaf when it leads
        /// elsewhere than targetLeafKey; a record of that leaf is kept.
        /// </summary>
        public void DeleteVlmLeafRelationShip(string appType, long bookmarkKey, long sourceLeafKey, long targetLeafKey)
        {
            if (sourceLeafKey < 1) return;
            VlmLeafRelation leafRelation = CreateVcmLeafRelation();
            if (leafRelation.GetTargetLeafNodeKey(Type, bookmarkKey, sourceLeafKey) == targetLeafKey) return;
            DeleteVlmLeafRelationShip(appType, null, bookmarkKey, sourceLeafKey, targetLeafKey);
        }

        #endregion Groups and leaf relations

        #region Link factory

        /// <summary>
        /// The top-level bookmarks of a rendition in the group of the container, with the generic
        /// ones when includeGeneric is set; their Children give the rest of the tree.
        /// </summary>
        public IBookmark[] GetBookmarks(IDmsRendition rendition, INodeContainer nodeContainer, bool includeGeneric)
        {
            string groupName = nodeContainer?.GroupName ?? string.Empty;
            DataSet ds;
            using (IDBBookmarkRepository repository = GetDBBookmarkRepository())
            {
                ds = repository.GetBookmarks(rendition.ID, groupName, includeGeneric);
            }
            return ToBookmarks(ds, groupName);
        }

        public int DeleteBookmarks(INode node)
        {
            return DeleteBookmarks(node, false);
        }

        /// <summary>
        /// Deletes the bookmarks of the node's rendition that belong to the node's container, the
        /// generic ones too when deleteGeneric, with everything below them; returns how many.
        /// </summary>
        public int DeleteBookmarks(INode node, bool deleteGeneric)
        {
            if (node?.DmsRendition == null) return 0;

            int count = 0;
            foreach (VlmBookmark bookmark in GetBookmarks(node.DmsRendition, node.NodeContainer, deleteGeneric))
            {
                count += bookmark.DeleteTree();
            }
            return count;
        }

        #endregion Link factory

        private int DeleteTree()
        {
            int count = 0;
            foreach (VlmBookmark child in Children)
            {
                count += child.DeleteTree();
            }
            DeleteDb();
            return count + 1;
        }

        private IBookmark[] ToBookmarks(DataSet ds, string groupName)
        {
            var bookmarks = new List<IBookmark>();
            if ((ds?.Tables.Count ?? 0) == 0) return bookmarks.ToArray();

            foreach (DataRow row in ds.Tables[0].Rows)
            {
                VlmBookmark bookmark = CreateVcmBookmark();
                bookmark.Db2Object(row);
                bookmark._groupName = groupName;
                bookmarks.Add(bookmark);
            }
            return bookmarks.ToArray();
        }

        private long GetDocumentKey(VelvovoDmsdocument dmsDocument, string objectID, string versionLabel, string contentType,
            DateTime? modifiedDate, int pageCount, int isPrimaryRendition)
        {
            VlmFile file = CreateVcmFile();
            file.SetData(dmsDocument.Dms, dmsDocument.Volume, dmsDocument.InitialId, objectID, versionLabel, contentType,
                dmsDocument.ReferencePath, dmsDocument.Name, isPrimaryRendition, pageCount, dmsDocument.CreationDate, modifiedDate);
            return file.GetDocumentKey();
        }

        private IDmsRendition GetRendition(long renditionKey)
        {
            return renditionKey > 0 ? GetDmsRenditionService().GetByRenditionKey(renditionKey) : null;
        }

        private LmBookmark CopyDataModel()
        {
            return new LmBookmark
            {
                BookmarkKey = DataModel.BookmarkKey,
                DocumentKey = DataModel.DocumentKey,
                Title = DataModel.Title,
                Color = DataModel.Color,
                Style = DataModel.Style,
                Magnification = DataModel.Magnification,
                Nameddest = DataModel.Nameddest,
                Openinwindow = DataModel.Openinwindow,
                Pagejustification = DataModel.Pagejustification,
                ActionType = DataModel.ActionType,
                DestdocKey = DataModel.DestdocKey,
                Destdocname = DataModel.Destdocname,
                DestPg = DataModel.DestPg,
                Zoom = DataModel.Zoom,
                DestrectL = DataModel.DestrectL,
                DestrectR = DataModel.DestrectR,
                DestrectT = DataModel.DestrectT,
                DestrectB = DataModel.DestrectB,
                Isopen = DataModel.Isopen,
                Indent = DataModel.Indent,
                Sortorder = DataModel.Sortorder,
                Parentkey = DataModel.Parentkey,
                Deleted = DataModel.Deleted
            };
        }

        private static object[] Found(DataSet ds)
        {
            if ((ds?.Tables.Count ?? 0) == 0) return new object[] { false, null };
            DataRowCollection rows = ds.Tables[0].Rows;
            return new object[] { rows.Count > 0, rows };
        }

        private static DataRowCollection RowsOrNull(DataSet ds)
        {
            return (ds?.Tables.Count ?? 0) == 0 || ds.Tables[0].Rows.Count == 0 ? null : ds.Tables[0].Rows;
        }

        private static long GetLong(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) && row[column] != DBNull.Value ? Convert.ToInt64(row[column]) : 0;
        }

        private static string GetString(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) && row[column] != DBNull.Value ? Convert.ToString(row[column]) : null;
        }

        public override void Dispose()
        {
            GetDBBookmarkRepository = null;
            CreateVcmBookmark = null;
            CreateVcmFile = null;
            CreateVcmBookmarkAttribute = null;
            CreateVcmBookmarkGroup = null;
            CreateVcmBookmarkRelationShip = null;
            CreateVcmLinkGroup = null;
            CreateVcmLeafRelation = null;
            GetDmsRenditionService = null;
        }
    }
}

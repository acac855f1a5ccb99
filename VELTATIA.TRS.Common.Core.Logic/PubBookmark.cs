/*
 * Wraps a bookmark for a publication node. It is built either from a stored IBookmark (virtual) or
 * from a bookmark read from a PDF document. Each Init method copies or converts the bookmark's
 * fields, then gets a child collection from the injected CreatePubBookmarkCollection factory and
 * hands it the children, so building the child level is left to PubBookmarkCollection. One Init
 * method has to be called after construction and injection. Afterwards, only ID and the target
 * rendition fields can be set. The copy, save and relation members of IBookmark throw
 * NotImplementedException.
 */
using System;
using log4net;
using VELTATIA.TRS.Common.Core.Interface;
using System.Collections;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using Unity;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class PubBookmark : IPubBookmark
	{
		#region Private Members

        private log4net.ILog _log = log4net.LogManager.GetLogger(typeof(IPubBookmark));

		#endregion

		#region Properties

        /// <summary>
        /// Has to be injected before any Init call, since every Init calls it. Dispose clears it.
        /// </summary>
        [Dependency]
        public Func<PubBookmarkCollection> CreatePubBookmarkCollection { get; set; }

        /// <summary>
        /// True only after Init2Params. WebURI uses it to choose between the action's path and
        /// TargetRenditionName.
        /// </summary>
        public bool IsVirtual { get; private set; } = false;

        public IPubNode OwnerNode { get; private set; } = null;

        public long PageJustification { get; private set; } = 0;

        public string Title { get; private set; } = null;

        public bool IsOpen { get; private set; } = false;

        public double SortOrder { get; private set; } = 0;

        public long OpenInWindow { get; private set; } = 0;

        public long Color { get; private set; } = 0;

        public long Indent { get; private set; } = 0;

        public long Style { get; private set; } = 0;

        public IDmsRendition SourceRendition { get; private set; }

        public IDmsRendition TargetRendition { get; set; } = null;

        public string TargetRenditionName { get; set; } = null;

        public bool IsDeleted { get; private set; } = false;

        public long Type { get; private set; } = 0;

        public ActionType ActionType { get; private set; } = ActionType.None;

        public IBookmark Parent { get; private set; } = null;

        public IAction Action { get; private set; } = null;

        public long ID { get; set; } = 0;

        #endregion

        public PubBookmark()
        {
        }

        /// <summary>
        /// Builds a virtual bookmark by copying every field of a stored bookmark. Its Children
        /// array is passed to the child collection together with this bookmark's owner node.
        /// </summary>
        public void Init2Params(IPubNode owner, IBookmark bookmark)
        {
            OwnerNode = owner;
            IsVirtual = true;
            Action = bookmark.Action;
            ActionType = bookmark.ActionType;
            Color = bookmark.Color;
            ID = bookmark.ID;
            Indent = bookmark.Indent;
            IsDeleted = bookmark.IsDeleted;
            IsOpen = bookmark.IsOpen;
            OpenInWindow = bookmark.OpenInWindow;
            PageJustification = bookmark.PageJustification;
            SortOrder = bookmark.SortOrder;
            SourceRendition = bookmark.SourceRendition;
            Style = bookmark.Style;
            TargetRendition = bookmark.TargetRendition;
            Title = bookmark.Title;
            Type = bookmark.Type;
            Parent = bookmark.Parent;
            TargetRenditionName = bookmark.TargetRenditionName;

            //input data
            var pubBookmarkCollection = CreatePubBookmarkCollection();

            pubBookmarkCollection.Init2ParamsWithArray(OwnerNode, bookmark.Children);

            ChildCollection = pubBookmarkCollection;
        }

        /// <summary>
        /// Builds a top-level bookmark from a PDF bookmark. Parent stays null, TargetRenditionName
        /// takes the action's TargetPath, and this object is passed as parent to the child
        /// collection.
        /// </summary>
        public void Init3Params(IPubNode owner, VELTATIA.TRS.Common.PDF.Interface.IBookmark bookmark, VELTATIA.TRS.Common.PDF.Interface.IDocument pdfDoc)
        {
            OwnerNode = owner;
            IsVirtual = false;

            Title = bookmark.Text;
            Color = bookmark.Color;
            // The PDF bookmark's Flags value is kept as Style.
            Style = bookmark.Flags;
            Indent = bookmark.Indent;

            if (bookmark.Action != null)
            {
                // PubBookmarkAction works out the action type, target page and magnification from
                // the PDF action and document.
                Action = new PubBookmarkAction(bookmark.Action, pdfDoc);
                ActionType = Action.Type;
                TargetRenditionName = Action.TargetPath;
            }
            else
            {
                ActionType = ActionType.None;
                // Without a PDF action, an empty action is stored so that WebURI and other readers
                // of Action do not meet null.
                Action = new PubBookmarkAction();
            }

            //get the children.
            ArrayList bookmarkChildren = new ArrayList();
            // The children are a linked list: start at FirstChild and follow Next until null,
            // which keeps their order.
            VELTATIA.TRS.Common.PDF.Interface.IBookmark childBookmark = bookmark.FirstChild;

            while (childBookmark != null)
            {
                bookmarkChildren.Add(childBookmark);
                childBookmark = childBookmark.Next;
            }

            var pubBookmarkCollection = CreatePubBookmarkCollection();

            pubBookmarkCollection.Init4Params(OwnerNode, this, bookmarkChildren, pdfDoc);

            ChildCollection = pubBookmarkCollection;
        }

        /// <summary>
        /// Same conversion as Init3Params but for nested bookmarks. It records the parent, and it
        /// does not set TargetRenditionName.
        /// </summary>
        public void Init4Params(IPubNode owner, IBookmark parent, VELTATIA.TRS.Common.PDF.Interface.IBookmark bookmark, VELTATIA.TRS.Common.PDF.Interface.IDocument pdfDoc)
        {
            OwnerNode = owner;
            IsVirtual = false;

            Title = bookmark.Text;
            Color = bookmark.Color;
            Style = bookmark.Flags;
            Indent = bookmark.Indent;

            if (bookmark.Action != null)
            {
                Action = new PubBookmarkAction(bookmark.Action, pdfDoc);
                ActionType = Action.Type;
            }
            else
            {
                ActionType = ActionType.None;
                Action = new PubBookmarkAction();
            }

            //get the children.
            ArrayList bookmarkChildren = new ArrayList();
            VELTATIA.TRS.Common.PDF.Interface.IBookmark childBookmark = bookmark.FirstChild;

            while (childBookmark != null)
            {
                bookmarkChildren.Add(childBookmark);
                childBookmark = childBookmark.Next;
            }

            var pubBookmarkCollection = CreatePubBookmarkCollection();

            pubBookmarkCollection.Init4Params(this.OwnerNode, this, bookmarkChildren, pdfDoc);

            ChildCollection = pubBookmarkCollection;

            Parent = parent;
        }
		
        public CollectionBase ChildCollection { get; private set; }

        #region WebURI

        public string WebURI
        {
            get
            {
				// For a PDF bookmark with an action, TargetPath is the PDF location or an empty
				// string, so that is returned. With no action, TargetPath is null and
				// TargetRenditionName is returned. That is null for bookmarks built by
				// Init4Params.
				if (Action.TargetPath != null && !this.IsVirtual)
				{
					return Action.TargetPath;
				}
				else
				{
					return TargetRenditionName;
				}
			}
        }
		#endregion

		#region ITocItem

		IBookmark[] IBookmark.Children
        {
            get
            {
                // The as cast gives null when no Init has run, so Children is then null rather
                // than empty.
                PubBookmarkCollection bookmarks = (ChildCollection as PubBookmarkCollection);

                if (bookmarks != null)
                { return bookmarks.ToIBookmarkArray(); }

                return null;
            }
        }

        public IBookmark CopyTo(INode targetSourceNode, INode targetTargetNode, IBookmark targetParentBookmark)
        {
            throw new NotImplementedException("This method should not be implemented for PubBookmarks");
        }

        public IBookmark CopyTo(INode targetSourceNode, INode targetTargetNode, IBookmark targetParentBookmark, IUser user)
        {
            throw new NotImplementedException("This method should not be implemented for PubBookmarks");
        }

        public IBookmark CopyTo(INode targetSourceNode, INode targetTargetNode, IBookmark targetParentBookmark, bool isGeneric, IUser user)
		{
			throw new NotImplementedException("This method should not be implemented for PubBookmarks");
		}

		public void Save()
		{
			throw new NotImplementedException();
		}

		public long GetTargetLeafKey(INode node)
		{
			throw new NotImplementedException();
		}

		public long TargetRenditionKey
		{
			get
			{
				// Gives -1 when no target rendition is set.
				return (TargetRendition == null) ? -1 : TargetRendition.ID;
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		public bool IsRelated(INodeContainer nodeContainer)
		{
			throw new NotImplementedException();
		}

        public virtual void Dispose()
        {
            // Drops the factory reference. Children already built are left as they are.
            CreatePubBookmarkCollection = null;
        }

        #endregion
    }
}

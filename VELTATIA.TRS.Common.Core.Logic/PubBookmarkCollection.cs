using System;
using System.Collections;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Job.Interface;
using IPDFBookmark = VELTATIA.TRS.Common.PDF.Interface.IBookmark;
using IPDFDocument = VELTATIA.TRS.Common.PDF.Interface.IDocument;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// The bookmarks of one level under a publishing node: read from the node's PDF outline, or from
    /// the bookmarks stored for the node's PDF rendition.
    /// </summary>
    public class PubBookmarkCollection : CollectionBase
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<IPubBookmark> CreatePubBookmark { get; set; }

        public IPubBookmark this[int index]
        {
            get { return (IPubBookmark)List[index]; }
            set { List[index] = value; }
        }

        public int Add(IPubBookmark value)
        {
            return List.Add(value);
        }

        public IBookmark[] ToIBookmarkArray()
        {
            IBookmark[] bookmarks = new IBookmark[Count];
            List.CopyTo(bookmarks, 0);
            return bookmarks;
        }

        #region Init

        /// <summary>
        /// The top level of the stored bookmarks of the owner's PDF rendition (publishing client).
        /// </summary>
        public void Init1Param(IPubNode owner)
        {
            InitFromStoredBookmarks(owner);
        }

        /// <summary>
        /// The top level of the stored bookmarks of the owner's PDF rendition (publishing agent);
        /// a failure is written to the job's log and leaves the collection empty.
        /// </summary>
        public void Init3ParamsWithJob(IPubNode owner, IJob job, ILogWriter logger)
        {
            try
            {
                InitFromStoredBookmarks(owner);
            }
            catch (Exception ex)
            {
                Clear();
                logger?.Write(string.Format(@"Unable to read the stored bookmarks of node ""{0}"".", owner.Name), ex, MessageSeverity.Error, string.Empty);
            }
        }

        /// <summary>
        /// The top level of the PDF outline (publishing client).
        /// </summary>
        public void Init2ParamsWithPdf(IPubNode owner, IPDFDocument pdfDoc)
        {
            Init4Params(owner, null, Siblings(pdfDoc?.Bookmark?.FirstChild), pdfDoc);
        }

        /// <summary>
        /// The top level of the PDF outline (publishing agent); a failure is written to the job's log
        /// and leaves the collection empty.
        /// </summary>
        public void Init3ParamsWithPdf(IPubNode owner, IPDFDocument pdfDoc, ILogWriter logger)
        {
            try
            {
                Init2ParamsWithPdf(owner, pdfDoc);
            }
            catch (Exception ex)
            {
                Clear();
                logger?.Write(string.Format(@"Unable to read the bookmarks of node ""{0}"" from its pdf.", owner.Name), ex, MessageSeverity.Error, string.Empty);
            }
        }

        /// <summary>
        /// Copies of the given bookmarks (the children of a bookmark being copied).
        /// </summary>
        public void Init2ParamsWithArray(IPubNode owner, IBookmark[] bookmarks)
        {
            Clear();
            if (bookmarks == null)
                return;

            foreach (IBookmark bookmark in bookmarks)
            {
                IPubBookmark pubBookmark = CreatePubBookmark();
                pubBookmark.Init2Params(owner, bookmark);
                Add(pubBookmark);
            }
        }

        /// <summary>
        /// One bookmark for each PDF outline entry of the list, under the given parent (null at the
        /// top level); each builds its own children.
        /// </summary>
        public void Init4Params(IPubNode owner, IBookmark parent, ArrayList pdfBookmarks, IPDFDocument pdfDoc)
        {
            Clear();
            foreach (IPDFBookmark pdfBookmark in pdfBookmarks)
            {
                IPubBookmark pubBookmark = CreatePubBookmark();
                if (parent == null)
                    pubBookmark.Init3Params(owner, pdfBookmark, pdfDoc);
                else
                    pubBookmark.Init4Params(owner, parent, pdfBookmark, pdfDoc);
                Add(pubBookmark);
            }
        }

        #endregion

        private void InitFromStoredBookmarks(IPubNode owner)
        {
            IDmsRendition rendition = owner.GetDocument()?.BindDmsVersion?.PdfDmsRendition;
            if (rendition == null)
            {
                Clear();
                Log.WarnFormat("Node {0} has no pdf rendition; it has no stored bookmarks.", owner.Name);
                return;
            }
            Init2ParamsWithArray(owner, rendition.GetBookmarks(null, false));
        }

        /// <summary>
        /// The entry and the entries after it on the same outline level.
        /// </summary>
        private static ArrayList Siblings(IPDFBookmark first)
        {
            ArrayList siblings = new ArrayList();
            for (IPDFBookmark bookmark = first; bookmark != null; bookmark = bookmark.Next)
            {
                siblings.Add(bookmark);
            }
            return siblings;
        }
    }
}

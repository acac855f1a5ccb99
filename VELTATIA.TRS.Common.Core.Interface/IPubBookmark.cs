/*
 * Extends IBookmark with publication-tree context: an owning IPubNode, a child collection, a
 * virtual flag and a web URI. It adds initializers that take the owner and a bookmark, and in the
 * longer forms also a parent and a PDF document.
 */
using VELTATIA.TRS.Common.Data.Interface;

using System.Collections;

using VELTATIA.TRS.Common.PDF.Interface;
namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IPubBookmark : IBookmark
    {
        bool IsVirtual { get; }

        IPubNode OwnerNode { get; }

        CollectionBase ChildCollection { get; }

        string WebURI { get; }
        

        new void Init4Params(IPubNode owner, IBookmark parent, VELTATIA.TRS.Common.PDF.Interface.IBookmark bookmark, VELTATIA.TRS.Common.PDF.Interface.IDocument pdfDoc);
        new void Init3Params(IPubNode owner, VELTATIA.TRS.Common.PDF.Interface.IBookmark bookmark, VELTATIA.TRS.Common.PDF.Interface.IDocument pdfDoc);
        void Init2Params(IPubNode owner, IBookmark bookmark);
    }
}

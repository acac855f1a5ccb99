using System;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// A document entry in the publication tree that can be turned into a placeholder node.
    /// </summary>
    public interface IDocumentNode : IPubNode, INode, IIdObject, IDisposable, INamedObject, IWCFObject<IpubNode>
    {
        BookmarkOptions BookmarkOptions { get; set; }
        /// <summary>
        /// Returns a placeholder copy; TransformToPlaceholder is the separate call for converting.
        /// </summary>
        IPlaceholderNode CloneAsPlaceholder();
        IMasterPage MasterPage { get; }
        IPubNode GetMergeParent();
        IPlaceholderNode TransformToPlaceholder();
        ITable Table { get; set; }
    }
}

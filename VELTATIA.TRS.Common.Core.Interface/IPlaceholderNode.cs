/*
 * Extends IPubNode with placeholder behaviour. Its three conversion methods each return an
 * IDocumentNode, and HasReattachDocument is exposed read-only next to Reattach.
 */
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IPlaceholderNode : IPubNode
    {
        bool HasReattachDocument { get; }

        IDocumentNode CloneAsDocument();

        IDocumentNode Reattach();

        /// <summary>
        /// Transforms the placeholder node to DocumentNode
        /// </summary>
        IDocumentNode TransformToDocument(IDocument document);
    }
}

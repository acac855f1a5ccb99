/*
 * Turns tree nodes of several kinds (slip sheet, table, placeholder, tab, outline, node cover
 * page) into attribute models derived from AbstractNodeAttributeModel. Each node-taking
 * constructor first hands the node to the base constructor, then copies only the values specific
 * to that kind, sometimes filling inherited properties such as BookmarkOptions or MasterPage. The
 * parameterless constructors leave every property at its default. Placeholder and tab models add
 * nothing beyond the base data.
 */
using VELTATIA.TRS.Common.Core.Logic;
using System;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class NodeAttributeSlipSheetModel : AbstractNodeAttributeModel
    {
        /// <summary>
        /// Defaults to White, and the default stays when the constructor gets a null slip node.
        /// </summary>
        public VELTATIA.TRS.Common.Data.Interface.Enums.SheetColor SheetColor { get; set; } = VELTATIA.TRS.Common.Data.Interface.Enums.SheetColor.White;

        public NodeAttributeSlipSheetModel() { }

        public NodeAttributeSlipSheetModel(VELTATIA.TRS.Common.Core.Interface.ISlipNode slipNode) : base(slipNode)
        {
            if (slipNode != null)
            {
                // The stored value is cast directly to the enum, so the enum member with the same
                // underlying number is chosen.
                this.SheetColor = (VELTATIA.TRS.Common.Data.Interface.Enums.SheetColor)slipNode.DataModel.SheetColor.Value;
            }
        }
    }

    public class NodeAttributeTableModel : AbstractNodeAttributeModel
    {
        public string TableTemplate { get; set; }
        public TableContentObjectModel TableContentObject { get; set; }
        public string TableFile { get; set; }
        public bool EnableLocalToc { get; set; }
        public VELTATIA.TRS.Common.Data.Interface.Enums.TableContentType ContentType { get; set; }
        public VELTATIA.TRS.Common.Data.Interface.Enums.TableType TableType { get; set; }

        public NodeAttributeTableModel()
        {
        }

        /// <summary>
        /// Unlike the slip sheet constructor, this one does not check node or node.TableContent for
        /// null before reading from them.
        /// </summary>
        public NodeAttributeTableModel(VELTATIA.TRS.Common.Core.Interface.ITableNode node) : base(node)
        {
            this.ContentType = node.ContentType;
            this.TableType = node.TableType;
            this.TableContentObject = new TableContentObjectModel(node.TableContent);
            if (node.TableContent.WordDocument != null)
            {
                this.TableFile = node.TableContent.WordDocument.Version.Document.ReferencePath;
            }
            // The PDF branch runs after the Word branch, so when both documents exist the PDF path
            // overwrites TableFile.
            if (node.TableContent.PdfDocument != null)
            {
                var fileToDisplay = node.TableContent.PdfDocument.Version.Document.ReferencePath;
                // The extension check is an exact, case-sensitive match, so "x/report.doc" becomes
                // "x/report.pdf" but ".DOC" or ".docx" paths are kept unchanged.
                if (System.IO.Path.GetExtension(node.TableContent.PdfDocument.Version.Document.ReferencePath) == ".doc")
                {
                    fileToDisplay = System.IO.Path.ChangeExtension(node.TableContent.PdfDocument.Version.Document.ReferencePath, ".pdf");
                }
                this.TableFile = fileToDisplay;
            }
            if (node.TableContent.Table != null && node.TableContent.Table.TableTemplate != null)
            {
                this.TableTemplate = node.TableContent.Table.TableTemplate.Name;
            }
            // EnableLocalToc is not read from the node; it mirrors whether the node's publication
            // grants PublicationModify.
            this.EnableLocalToc = node.Publication.Privileges.GetPrivilege(VELTATIA.TRS.Common.Data.Interface.Enums.AccessPrivileges.PublicationModify);
            // The stored bookmark option number is cast straight to the enum and overwrites
            // whatever the base constructor set.
            this.BookmarkOptions = (VELTATIA.TRS.Common.Data.Interface.Enums.BookmarkOptions)node.DataModel.BookMarkOptions.Value;
        }
    }

    public class NodeAttributePlaceholderModel : AbstractNodeAttributeModel
    {
        public NodeAttributePlaceholderModel() { }

        public NodeAttributePlaceholderModel(VELTATIA.TRS.Common.Core.Interface.IPlaceholderNode placeholderNode) : base(placeholderNode) { }
    }

    public class NodeAttributeTabModel : AbstractNodeAttributeModel
    {
        public NodeAttributeTabModel() { }

        public NodeAttributeTabModel(VELTATIA.TRS.Common.Core.Interface.ITabNode tabNode) : base(tabNode) { }
    }

    public class NodeAttributeOutlineModel : AbstractNodeAttributeModel
    {
        public bool HasAttachment { get; set; }
        public NodeAttributeDocumentModel NodeAttributeDocument { get; set; }

        public NodeAttributeOutlineModel() { }

        public NodeAttributeOutlineModel(VELTATIA.TRS.Common.Core.Interface.IOutlineNode node) : base(node)
        {
            this.HasAttachment = node.HasAttachment;
            // Without an attachment, NodeAttributeDocument stays null and BookmarkOptions keeps
            // the value from the base constructor.
            if (this.HasAttachment)
            {
                this.NodeAttributeDocument = new NodeAttributeDocumentModel(node);
                this.BookmarkOptions = node.BookmarkOptions;
            }
        }
    }

    public class NodeAttributeNodeCoverPageModel : AbstractNodeAttributeModel
    {
        public bool PrefixCountAsPage { get; set; }
        /// <summary>
        /// Defaults to Custom and keeps that value when the node has no cover page.
        /// </summary>
        public VELTATIA.TRS.Common.Data.Interface.Enums.MasterPageType MasterPageType { get; set; } = VELTATIA.TRS.Common.Data.Interface.Enums.MasterPageType.Custom;
        public string PrefixSource { get; set; }

        public NodeAttributeNodeCoverPageModel() { }

        public NodeAttributeNodeCoverPageModel(VELTATIA.TRS.Common.Core.Interface.INodeCoverPageNode coverNode) : base(coverNode)
        {
            this.PrefixCountAsPage = coverNode.CountAsPage;
            // MasterPageType is copied whenever a cover page exists, but MasterPage and
            // PrefixSource stay null if their own sources are missing.
            if (coverNode.CoverPage != null)
            {
                if (coverNode.CoverPage.MasterPage != null)
                {
                    this.MasterPage = new MasterPageModel(coverNode.CoverPage.MasterPage);
                }
                this.MasterPageType = coverNode.CoverPage.MasterPageType;
                if (coverNode.CoverPage.Document != null)
                {
                    this.PrefixSource = coverNode.CoverPage.Document.ReferencePath;
                }
            }
        }
    }
}

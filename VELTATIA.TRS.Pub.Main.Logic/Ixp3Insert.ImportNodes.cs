using System;
using System.Xml;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using Unity;

namespace VELTATIA.TRS.Pub.Main.Logic
{
    public partial class Ixp3Insert
    {
        [Dependency]
        public Func<ICoverPage> CreateCoverPage { get; set; }

        /// <summary>
        /// Creates the nodes of the standard doc below parentNode and saves them, depth first. The
        /// top-level nodes are placed by GetSortOrder as children of the selected node or as its
        /// following siblings; nested nodes follow each other under their new parent (1, 2, 3 ...).
        /// Nodes that the page-level filter excludes, and table nodes (their tables belong to the
        /// source publication), are skipped with their children.
        /// </summary>
        private void RecImportNodes(XmlNode standardNodes, IPubNode parentNode, bool isTopLevelInsert)
        {
            if (standardNodes == null) return;

            double sortOrder = 0;
            foreach (XmlNode xmlNode in standardNodes.ChildNodes)
            {
                if (xmlNode.NodeType != XmlNodeType.Element || string.CompareOrdinal(xmlNode.Name, "Node") != 0) continue;

                HandleProcessCancellation();
                if (Ixp3Common.FilterNode(xmlNode)) continue;

                IPubNode newNode = CreatePubNode(xmlNode);
                if (newNode == null) continue;

                newNode.Name = GetNodeTitle(xmlNode);
                newNode.NodeNumber = GetNodeNumber(xmlNode);
                newNode.Publication = Publication;

                sortOrder = GetSortOrder(parentNode, isTopLevelInsert, sortOrder);
                newNode.SortOrder = sortOrder;

                // A top-level sibling insert joins the selected node's siblings; everything else
                // becomes a child of parentNode. The node takes the volume of the node it is placed
                // under or beside.
                PubNodeCollection target = (isTopLevelInsert && !_insertAsChild)
                    ? (PubNodeCollection)parentNode.Siblings
                    : (PubNodeCollection)parentNode.ChildNodes;
                newNode.Volume = parentNode.Volume;
                target.Add(newNode);

                // The document row goes in first so that the node row can point at it.
                if (newNode.Document != null)
                    newNode.Document.InsertDb();
                newNode.InsertDb();

                RecImportNodes(xmlNode, newNode, false);
            }
        }

        /// <summary>
        /// Builds the publication node for one standard doc node from its type attribute; null for
        /// a type that is not inserted.
        /// </summary>
        private IPubNode CreatePubNode(XmlNode xmlNode)
        {
            switch (xmlNode.GetAttributeValue("type"))
            {
                case "Outline":
                    IOutlineNode outlineNode = GetOutlineNode();
                    SetCommonAttributes(outlineNode, xmlNode);
                    outlineNode.BookmarkOptions = (BookmarkOptions)xmlNode.GetAttributeValue<int>("bookmarkOptions");
                    outlineNode.IsScaleDown = (ScalingType)xmlNode.GetAttributeValueAsEnum<ScalingType>("isScale");
                    outlineNode.Document = Ixp3Common.CreateDocument(xmlNode);
                    return outlineNode;
                case "Document":
                    if (xmlNode.Attributes["documentKey"] == null) return null;
                    IDocumentNode documentNode = GetDocumentNode();
                    SetCommonAttributes(documentNode, xmlNode);
                    documentNode.BookmarkOptions = (BookmarkOptions)xmlNode.GetAttributeValue<int>("bookmarkOptions");
                    documentNode.IsScaleDown = (ScalingType)xmlNode.GetAttributeValueAsEnum<ScalingType>("isScale");
                    documentNode.Document = Ixp3Common.CreateDocument(xmlNode);
                    if (documentNode.Document == null)
                    {
                        UpdateWorkerStatus("Document Node does not have a document. This node will not be inserted", MessageSeverity.Error);
                        return null;
                    }
                    return documentNode;
                case "Placeholder":
                    IPlaceholderNode placeholderNode = GetPlaceholderNode();
                    SetCommonAttributes(placeholderNode, xmlNode);
                    placeholderNode.Document = Ixp3Common.CreateDocument(xmlNode);
                    return placeholderNode;
                case "NodeCoverPage":
                    if (xmlNode.Attributes["documentKey"] == null) return null;
                    INodeCoverPageNode coverNode = GetNodeCoverPageNode();
                    SetCommonAttributes(coverNode, xmlNode);
                    coverNode.BookmarkOptions = (BookmarkOptions)xmlNode.GetAttributeValue<int>("bookmarkOptions");
                    coverNode.IsScaleDown = (ScalingType)xmlNode.GetAttributeValueAsEnum<ScalingType>("isScale");
                    ICoverPage coverPage = CreateCoverPage();
                    coverPage.CountAsPage = xmlNode.GetAttributeValue<bool>("countAsPage");
                    coverPage.Document = Ixp3Common.CreateDmsRendition(xmlNode);
                    coverPage.InsertDb();
                    coverNode.CoverPage = coverPage;
                    return coverNode;
                case "Slip":
                    ISlipNode slipNode = GetSlipNode();
                    SetCommonAttributes(slipNode, xmlNode);
                    slipNode.SlipSheetColor = (SheetColor)xmlNode.GetAttributeValueAsEnum<SheetColor>("sheetColor");
                    return slipNode;
                case "Tab":
                    ITabNode tabNode = GetTabNode();
                    SetCommonAttributes(tabNode, xmlNode);
                    return tabNode;
                case "Table":
                    UpdateWorkerStatus("A table node has been encountered. Tables are not inserted; they can be added or auto-created in this publication.", MessageSeverity.Warning);
                    return null;
                default:
                    return null;
            }
        }

        private static void SetCommonAttributes(IPubNode node, XmlNode xmlNode)
        {
            node.OmitFromTable = xmlNode.GetAttributeValue<bool>("omitFromTable");
            node.ShortTitle = xmlNode.GetAttributeValue("shortTitle");
            node.OutputMapping = xmlNode.GetAttributeValue("outputMapping");
        }
    }
}

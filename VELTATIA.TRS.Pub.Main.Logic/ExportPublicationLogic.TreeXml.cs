using System.Xml;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Pub.Main.Logic
{
    public partial class ExportPublicationLogic
    {
        /// <summary>
        /// The volume of the node written last; a node in another volume carries a Volume_ID.
        /// </summary>
        private IVolume _lastExportedVolume;

        /// <summary>
        /// Writes the children of rootNode below previousElement as "Node" elements, depth first,
        /// in the form the ixp3 import reads: the common attributes, then those of the node's kind
        /// (the document, cover page, table, tab or slip sheet). The volume is sticky on import, so
        /// a node whose volume differs from the node written before it gets a Volume_ID element
        /// naming its volume as its last child.
        /// </summary>
        public void SaveTreeXml(IPubNode rootNode, XmlElement previousElement)
        {
            if (rootNode.ChildNodes == null)
                return;

            foreach (IPubNode node in rootNode.ChildNodes.Values)
            {
                XmlElement elem = _xmlOutput.CreateElement("Node");
                previousElement.AppendChild(elem);
                elem.SetAttribute("id", node.ID.ToString());
                elem.SetAttribute("name", node.Name ?? string.Empty);
                elem.SetAttribute("node-number", node.NodeNumber ?? string.Empty);
                elem.SetAttribute("shortTitle", node.ShortTitle ?? string.Empty);
                elem.SetAttribute("outputMapping", node.OutputMapping ?? string.Empty);
                elem.SetAttribute("omitFromTable", node.OmitFromTable.ToString().ToLower());

                if (node is INodeCoverPageNode)
                {
                    elem.SetAttribute("type", "NodeCoverPage");
                    ExportNodeCover(elem, (INodeCoverPageNode)node);
                }
                else if (node is ITableNode)
                {
                    elem.SetAttribute("type", "Table");
                    ExportTableNode(elem, (ITableNode)node);
                }
                else if (node is ITabNode)
                {
                    elem.SetAttribute("type", "Tab");
                }
                else if (node is ISlipNode)
                {
                    elem.SetAttribute("type", "Slipsheet");
                    elem.SetAttribute("slip-color", ((ISlipNode)node).SlipSheetColor.ToString());
                }
                else if (node is IPlaceholderNode)
                {
                    elem.SetAttribute("type", "Placeholder");
                    if (node.Document != null) ExportDocumentNode(elem, (IPlaceholderNode)node);
                }
                else if (node is IOutlineNode)
                {
                    elem.SetAttribute("type", "Outline");
                    if (node.Document != null) ExportDocumentNode(elem, (IOutlineNode)node);
                }
                else if (node is IDocumentNode)
                {
                    elem.SetAttribute("type", "Document");
                    if (node.Document != null) ExportDocumentNode(elem, (IDocumentNode)node);
                }

                bool startsVolume = node.Volume != null && (_lastExportedVolume == null || _lastExportedVolume.ID != node.Volume.ID);
                if (node.Volume != null)
                    _lastExportedVolume = node.Volume;

                SaveTreeXml(node, elem);

                if (startsVolume)
                {
                    XmlElement volume = _xmlOutput.CreateElement("Volume_ID");
                    volume.SetAttribute("Name", node.Volume.Name);
                    elem.AppendChild(volume);
                }
            }
        }

        /// <summary>
        /// The table a table node shows: its type and content type, levels, match rules and the
        /// object it refers to.
        /// </summary>
        private void ExportTableNode(XmlElement elem, ITableNode node)
        {
            ITableContent content = node.TableContent;
            if (content == null)
                return;
            if (content.Table != null)
            {
                elem.SetAttribute("table-type", content.Table.TableType.ToString());
                elem.SetAttribute("table-content-type", content.Table.TableContentType.ToString());
            }
            elem.SetAttribute("table-levels", content.BookmarkLevels ?? string.Empty);
            elem.SetAttribute("table-goto-levels", content.GoToLevel.ToString());
            if (content.MatchRules != null)
                elem.SetAttribute("table-match-rules", content.MatchRules.ToString());
            elem.SetAttribute("table-reference-object-key", content.ReferenceObjectKey.ToString());
        }
    }
}

/*
 * Turns a publication tree node into the model the publication browser shows. The IPubNode
 * constructor copies node flags, numbering, volume, history, table content and a plugin
 * configuration flag. GenerateIcons is a separate call that builds the node's ordered icon list:
 * one primary icon chosen by node type, then lock or group status, then, for non-table nodes,
 * rendition, DMS driver, newer-version and draft indicators. While it runs it writes
 * DocumentExtension and DriverName on this instance, so those values depend on GenerateIcons
 * having been called. It returns a new list rather than filling Icons.
 */
using System;
using System.Collections.Generic;
using System.Composition;
using System.Linq;
using System.Reflection;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;
using VELTATIA.TRS.Pub.Framework.Logic;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class PublicationNodeModel : NamedNodeObjModel
    {
        /// <summary>
        /// Backing field for ShowIndicatorForNewVersion. When true, GenerateIcons adds the PDF
        /// rendition, newer-version and draft indicators even if the user preferences turn them
        /// off.
        /// </summary>
        private bool _showIndicatorForNewVersion = false;
        private PublicationBrowserLogic publicationBrowserLogic;

        /// <summary>
        /// Written only by GenerateIcons. Document nodes and outlines with an attachment get the
        /// extension from GetDosExtension, and tables get "pdf" or "doc". For a table the rendition
        /// check runs last, so its value wins.
        /// </summary>
        public String DocumentExtension { get; set; }

        /// <summary>
        /// Set when the tree could not be built; the template controller answers it as a bad request.
        /// </summary>
        public string ErrorMsg { get; set; }

        /// <summary>
        /// Set by GetDocumentIcon to the DMS driver name exactly as stored, before a
        /// SharePoint-prefixed name is shortened for icon matching; an empty name leaves it
        /// unchanged.
        /// </summary>
        public string DriverName { get; set; }

        public NodeType NodeType { get; set; }

        /// <summary>
        /// The node constructor sets this to an empty list. GenerateIcons builds and returns its
        /// own list, so the caller has to assign the result here.
        /// </summary>
        public IList<PubTreeBitmap> Icons { get; set; }

        /// <summary>
        /// level of a node in the publication tree
        /// </summary>
        public Int32 Level { get; set; }

        public Double SortOrder { get; set; }

        /// <summary>
        /// Child models are not built by any constructor shown here; this stays null until
        /// assigned.
        /// </summary>
        public IList<PublicationNodeModel> Nodes { get; set; }

        public bool IsMergedSubDocument { get; set; }

        public bool IsMergedSection { get; set; }

        public bool IsModule { get; set; }

        /// <summary>
        /// Stays false unless the node's data model holds a value for OmitFromToc.
        /// </summary>
        public bool OmitFromToc { get; set; }

        /// <summary>
        /// Volume where a node resides in
        /// </summary>
        public VolumeObjectModel VolumeObject { get; set; }
        public object NodeAttribute { get; set; }

        /// <summary>
        /// False when the node has no child collection; otherwise it is taken from the child
        /// collection's own flag.
        /// </summary>
        public bool ContainsLockedOrGroupedVolumes { get; set; }
        public PubNodeHistoryInfo PubNodeHistoryInfo { get; set; }
        public bool IsDocument { get; set; }
        public TableContentModel TableContent { get; set; }
        public string NodeNumber { get; set; }
        public string ShortTitle { get; set; }
        public string OutputMapping { get; set; }
        public int ModuleNum { get; set; }
        public bool IsRootNode { get; set; }
        public bool HasAttachment { get; set; }
        /// <summary>
        /// Filled from the DoNotUseNodeNumberInPubTree plugin setting in the node constructor.
        /// </summary>
        public bool IsDoNotUseNodeNumber { get; set; }
        public bool HasMetadataEntry { get; set; }

        public bool ShowIndicatorForNewVersion
        {
            get
            {
                return _showIndicatorForNewVersion;
            }
            set
            {
                _showIndicatorForNewVersion = value;
            }
        }

        public PublicationNodeModel()
            : base()
        {
        }

        public PublicationNodeModel(INamedObject namedObject)
            : base(namedObject)
        { }

        /// <summary>
        /// The volume argument, when given, replaces the node's own volume in VolumeObject. The
        /// parameterless and INamedObject constructors skip all of this and leave the node-specific
        /// fields at their defaults.
        /// </summary>
        public PublicationNodeModel(IPubNode node, VolumeObjectModel volume = null, ViewMode viewMode = default)
             : base(node)
        {
            NodeType = node.NodeType;
            IsMergedSubDocument = node.IsMergedSubDocument();
            IsMergedSection = node.IsMergedSection();
            IsModule = node.IsModule;
            Level = node.Level;
            SortOrder = node.SortOrder;
            IsDocument = node.IsDocument();
            NodeNumber = node.NodeNumber;
            HasAttachment = node.Document != null;
            ShortTitle = node.ShortTitle;
            OutputMapping = node.OutputMapping;
            // ModuleNum is copied only for a node with a non-zero ID that has a parent; otherwise
            // it stays 0.
            if (node.ID != 0 && node.ParentNode != null)
            {
                ModuleNum = node.ModuleNum;
            }

            // Collect Icons
            Icons = new List<PubTreeBitmap>();

            if (node.DataModel.OmitFromToc.HasValue)
            {
                OmitFromToc = Convert.ToBoolean(node.DataModel.OmitFromToc);
            }

            // A supplied volume model is used as is. Otherwise the node's own volume is wrapped,
            // and VolumeObject stays null when the node has none.
            if (volume != null)
            {
                VolumeObject = volume;
            }
            else
            {
                if (node.Volume != null)
                    this.VolumeObject = new VolumeObjectModel(node.Volume);
            }
            this.ContainsLockedOrGroupedVolumes = node.ChildNodes != null && (node.ChildNodes as PubNodeCollection).ContainsLockedOrGroupedVolumes;
            this.PubNodeHistoryInfo = new PubNodeHistoryInfo(node);

            // Only table nodes get a TableContentModel; every other node type leaves TableContent
            // null.
            if (node.NodeType == NodeType.Table && (ITableNode)node != null)
            {
                this.TableContent = new TableContentModel(((ITableNode)node).TableContent);
            }
            this.IsRootNode = node.IsRootNode;
            
            this.IsDoNotUseNodeNumber = false;
            // Every construction creates a new PluginConfigurationService rooted at the directory
            // of this assembly's file and reads the setting from it.
            var doNotUseNodeNumberInPubTree = new PluginConfigurationService(Path.GetDirectoryName(GetType().Assembly.Location)).GetConfigValue("DoNotUseNodeNumberInPubTree");
            // A missing or empty setting keeps the flag false. Any other value goes through
            // Convert.ToBoolean, which accepts "true" or "false" in any letter case and throws
            // FormatException for other text.
            if (!StringHelper.IsNullOrEmpty(doNotUseNodeNumberInPubTree, true))
            {
                this.IsDoNotUseNodeNumber = Convert.ToBoolean(doNotUseNodeNumberInPubTree);
            }
            // True only for an OutlineNode that has a metadata entry; other node types give false.
            this.HasMetadataEntry = node is OutlineNode outlineNode && outlineNode.MetadataEntry != null;
        }

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Looks up the DMS endpoint for the rendition's driver, fetches the rendition's volume and
        /// asks the repository to map the volume's content type to a DOS extension. Exceptions from
        /// the lookup are logged and swallowed, and the repository is disposed before any fallback
        /// is returned.
        /// </summary>
        private string GetDosExtension(IServiceHelper serviceHelper, IDmsRendition dmsRendtion)
        {
            using (var dmsMetaRepository = serviceHelper.GetDmsMetaRepository())
            {
                // FirstOrDefault takes the first entry whose DriverName matches. When the
                // rendition is null the key is null, so only an entry whose DriverName is also
                // null can match.
                var driver = dmsMetaRepository.RepositoryPropertieses.Values.FirstOrDefault(x => x.DriverName == dmsRendtion?.Dms);

                string endpointName = driver?.EndPointName;
                if (!string.IsNullOrEmpty(endpointName))
                {
                    try
                    {
                        var volume = dmsMetaRepository.GetVolume(endpointName, dmsRendtion?.Volume);
                        if (volume != null) 
                        {
                            return dmsMetaRepository.VolumeContentType2DosExt(volume, dmsRendtion.ContentType);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e);
                    }
                }
            }

            // Reached when no endpoint, no volume or an exception; a null rendition gives "pdf".
            if (dmsRendtion?.IsPdf == false)
            {
                // When the lookup fails for a rendition that is not a PDF, its content type string
                // is returned as the extension.
                return dmsRendtion.ContentType;
            }
            return "pdf";
        }

        #region Generate Bitmap
        /// <summary>
        /// Generate Bitmap
        /// </summary>
        public IList<PubTreeBitmap> GenerateIcons(PublicationBrowserLogic publicationBrowserLogic, IPubNode curNode, ViewMode viewMode)
        {
            // Stores the browser logic on the instance. The checks below read the parameter,
            // including the PreferenceSettings flags.
            this.publicationBrowserLogic = publicationBrowserLogic;
            IList<PubTreeBitmap> Icons = new List<PubTreeBitmap>();
            var Document = (IDocument)null;
            // Every branch below replaces this starting value except a table whose content type
            // matches none of the inner cases.
            var imageType = (PubTreeBitmap)Enum.ToObject(typeof(PubTreeBitmap), -1);
            switch (curNode.NodeType)
            {
                case NodeType.Root:
                    imageType = PubTreeBitmap.BookstackIcon;
                    break;
                case NodeType.Merge:
                    imageType = PubTreeBitmap.Merge;
                    break;
                case NodeType.Document:
                    Document = (curNode as IDocumentNode).Document;
                    // A split document shows the Split icon only when its page range does not
                    // cover the whole PDF, and in that case the extension lookup is skipped. For
                    // example, pages 1 to 10 of a 25-page PDF give Split, while pages 1 to 25 fall
                    // through to DocumentIcon.
                    if (Document.IsSplit)
                    {
                        if (Document.StartPage != 1 || Document.EndPage != Document.PdfPageCount)
                        {
                            imageType = PubTreeBitmap.Split;
                            break;
                        }
                    }
                    DocumentExtension = GetDosExtension(
                        publicationBrowserLogic.ServiceHelper,
                        Document.DmsRendition);

                    imageType = PubTreeBitmap.DocumentIcon;
                    break;
                case NodeType.Outline:
                    // In restricted view an outline with ID 0 is drawn as a volume and banded by
                    // page count. With VolumeSize 100 and Threshold 20, 130 pages gives a
                    // ThreshExceeded icon, 110 pages gives VolumeMine, VolumeGrouped or
                    // VolumeExceeds20, and 100 or fewer gives V1Locked, V1Grouped or
                    // V1YellowClosed. Within each band a locked volume is checked before a grouped
                    // one.
                    if (viewMode == ViewMode.Restricted && curNode.ID == 0)
                    {
                        // Outlines - volume icons
                        if (curNode.Volume.PageCount > (curNode.Publication.VolumeSize + curNode.Publication.PubOptions.Threshold))
                        {
                            if (curNode.Volume.IsLocked)
                            {
                                imageType = PubTreeBitmap.V1LockedThreshExceeded;
                            }
                            else if (curNode.Volume.IsGrouped)
                            {
                                imageType = PubTreeBitmap.V1GroupedThreshExceeded;
                            }
                            else
                            {
                                imageType = PubTreeBitmap.V1ThreshExceeded;
                            }
                        }
                        else if (curNode.Volume.PageCount <= (curNode.Publication.VolumeSize + curNode.Publication.PubOptions.Threshold) && curNode.Volume.PageCount > curNode.Publication.VolumeSize)
                        {
                            if (curNode.Volume.IsLocked)
                            {
                                imageType = PubTreeBitmap.VolumeMine;
                            }
                            else if (curNode.Volume.IsGrouped)
                            {
                                imageType = PubTreeBitmap.VolumeGrouped;
                            }
                            else
                            {
                                imageType = PubTreeBitmap.VolumeExceeds20;
                            }
                        }
                        else if (curNode.Volume.IsLocked)
                        {
                            imageType = PubTreeBitmap.V1Locked;
                        }
                        else if (curNode.Volume.IsGrouped)
                        {
                            imageType = PubTreeBitmap.V1Grouped;
                        }
                        else
                        {
                            imageType = PubTreeBitmap.V1YellowClosed;
                        }
                    }
                    else

                    {
                        // Any other outline with an attachment shows as a document and gets its
                        // extension; a merged section uses DocumentIcon instead of Document.
                        var outline = curNode as IOutlineNode;
                        if (outline.HasAttachment)
                        {
                            Document =(curNode as IOutlineNode).Document;
                            DocumentExtension = GetDosExtension(
                                publicationBrowserLogic.ServiceHelper,
                                Document.DmsRendition);
                            imageType = PubTreeBitmap.Document;
                            if (curNode.IsMergedSection())
                            {
                                imageType = PubTreeBitmap.DocumentIcon;
                            }
                        }
                        else
                        {
                            imageType = PubTreeBitmap.Outline;
                        }
                    }
                    break;
                case NodeType.Custom:
                    imageType = PubTreeBitmap.Customdocument;
                    break;
                case NodeType.Placeholder:
                    imageType = PubTreeBitmap.Placeholder;
                    break;
                case NodeType.Table:

                    // Picks the table icon from the header layout of the table's content.
                    switch (((ITableNode)curNode).TableContent.Table.TableContentType)
                    {
                        case TableContentType.Default:
                            imageType = PubTreeBitmap.SimpleTable;
                            break;
                        case TableContentType.HorizontalHeader:
                            imageType = PubTreeBitmap.TableHorizontalHeader;
                            break;
                        case TableContentType.HorizontalVerticalHeader:
                            imageType = PubTreeBitmap.TableBoth;
                            break;
                        case TableContentType.VerticalHeader:
                            imageType = PubTreeBitmap.TableVerticleHeader;
                            break;
                    }
                    break;
                case NodeType.TableFooter:
                     imageType = PubTreeBitmap.TableFooter;
                    break;
                default:
                    imageType = PubTreeBitmap.None;
                    break;
            }
            // The primary icon is added only when it is not NullImage.
            if (imageType != PubTreeBitmap.NullImage)
                Icons.Add(imageType);
            // Reads curNode.Volume for every node type; a node without a volume gets neither
            // icon here.
            if (curNode.Volume?.IsLocked == true)
            {
                // Locked is checked before grouped, so at most one of the two status icons is
                // added.
                imageType = PubTreeBitmap.Locked;
                Icons.Add(imageType);
            }
            else if (curNode.Volume?.IsGrouped == true)
            {
                imageType = PubTreeBitmap.Grouped;
                Icons.Add(imageType);
            }

            // Tables get only a rendition icon here and skip the PDF, DMS, newer-version and draft
            // indicators.
            if (curNode.NodeType == NodeType.Table)
            {
                imageType = GetTableRenditionImage(curNode as ITableNode);
                if (imageType != PubTreeBitmap.NullImage)
                    Icons.Add(imageType);
            }
            else
            {
                // Unlike the DMS icon, the PDF, newer-version and draft results are added without
                // a NullImage check, so the list can contain NullImage entries when these
                // indicators are enabled.
                if (publicationBrowserLogic.PreferenceSettings.PubShowPdfRenditionIndicator || ShowIndicatorForNewVersion)
                {
                    imageType = GetPDFRenditionImage(curNode);
                    Icons.Add(imageType);
                }
                imageType = GetDMSImage(curNode);
                if (imageType != PubTreeBitmap.NullImage)
                    Icons.Add(imageType);
                if (publicationBrowserLogic.PreferenceSettings.PubShowNewVersionIndicator || ShowIndicatorForNewVersion)
                {
                    imageType = GetNewerVersionImage(curNode);
                    Icons.Add(imageType);
                    imageType = GetWarningDraftFileImage(curNode);
                    Icons.Add(imageType);
                }
            }
            return Icons;
        }

        /// <summary>
        /// Maps a DMS driver name to its icon with an exact, case-sensitive match after any name
        /// that starts with "SharePoint" is shortened to "SharePoint". An empty name or an unlisted
        /// driver gives NullImage.
        /// </summary>
        private PubTreeBitmap GetDocumentIcon(string driverName)
        {
            if (string.IsNullOrEmpty(driverName))
            {
                return PubTreeBitmap.NullImage;
            }
            DriverName = driverName;
            PubTreeBitmap imageType = PubTreeBitmap.NullImage;
            if (driverName.StartsWith("SharePoint"))
                driverName = "SharePoint";

            switch (driverName)
            {
                case "Documentum":
                    imageType = PubTreeBitmap.Documentum;
                    break;
                case "SharePoint":
                    imageType = PubTreeBitmap.SharePoint;
                    break;
                case "OpenText":
                    imageType = PubTreeBitmap.OpenText;
                    break;
                case "TortenexVault":
                    imageType = PubTreeBitmap.TortenexVault;
                    break;
                case "AmazonS3":
                    imageType = PubTreeBitmap.AmazonS3;
                    break;
                case "Cara":
                    imageType = PubTreeBitmap.Cara;
                    break;
            }
            return imageType;
        }

        /// <summary>
        /// Uses the document of a document node, or of an outline that has an attachment. The icon
        /// comes from the DMS of the bound document, not from its rendition.
        /// </summary>
        private PubTreeBitmap GetDMSImage(IPubNode curNode)
        {
            IDocument Document = null;
            if (curNode.NodeType == NodeType.Document)
            {
                Document = (curNode as IDocumentNode).Document;
            }
            else if (curNode.NodeType == NodeType.Outline
                && (curNode as IOutlineNode).HasAttachment)
            {
                Document = (curNode as IOutlineNode).Document;
            }

            // check if image exists for this node
            if (Document == null)
            {
                return PubTreeBitmap.NullImage;
            }

            return GetDocumentIcon(Document.DmsDocument.Dms);
        }

        /// <summary>
        /// A PDF document is checked before a Word document, so a table with both shows as "pdf".
        /// The extension is written as a side effect.
        /// </summary>
        private PubTreeBitmap GetTableRenditionImage(ITableNode tableNode)
        {
            if (tableNode.TableContent.PdfDocument != null)
            {
                DocumentExtension = "pdf";
                return PubTreeBitmap.Document;
            }
            if (tableNode.TableContent.WordDocument != null)
            {
                DocumentExtension = "doc";
                return PubTreeBitmap.Document;
            }
            return PubTreeBitmap.NullImage;
        }

        private PubTreeBitmap GetPDFRenditionImage(IPubNode curNode)
        {
            IDocument Document = null;
            if (curNode.NodeType == NodeType.Document)
            {
                Document = ((IDocumentNode)curNode).Document;
            }
            else if (curNode.NodeType == NodeType.Outline
                && ((IOutlineNode)curNode).HasAttachment)
            {
                Document = ((IOutlineNode)curNode).Document;
            }

            if (HasPDFAsRendition(Document))
            {
                return PubTreeBitmap.AcrobatImage;
            }

            return PubTreeBitmap.NullImage;
        }

        /// <summary>
        /// True only when the primary rendition is not a PDF, a separate PDF rendition with a
        /// different content type exists, and that PDF rendition has a page count. For example, a
        /// Word primary with a counted PDF rendition gives true, while a PDF primary gives false.
        /// </summary>
        private bool HasPDFAsRendition(IDocument doc)
        {
            if (doc != null)
            {
                var primaryRendition = doc.DmsRendition;
                var pdfRendition = doc.BindDmsVersion.PdfDmsRendition;
                if (primaryRendition != null && pdfRendition != null && primaryRendition.ContentType != pdfRendition.ContentType && !primaryRendition.IsPdf)
                {
                    if (pdfRendition.PageCount != null)
                    {
                        return true;
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// Get Newer version image
        /// </summary>
        /// <param name="curNode"></param>
        /// <returns></returns>
        private PubTreeBitmap GetNewerVersionImage(IPubNode curNode)
        {
            IDocument document = null;
            if (curNode.NodeType == NodeType.Document)
            {
                document = (curNode as IDocumentNode).Document;
            }
            else if (curNode.NodeType == NodeType.Outline && (curNode as IOutlineNode).HasAttachment)
            {
                document = (curNode as IOutlineNode).Document;
            }

            // A node with no document, or whose document reports no newer version, gets NullImage.
            if (document == null || !document.IsNewerVersionAvailable)
            {
                return PubTreeBitmap.NullImage;
            }
            else
            {
                return PubTreeBitmap.NewerVersionAvailable;
            }
        }

        /// <summary>
        /// Get the icon to indicate this is a draft document. 
        /// </summary>
        /// <param name="curNode"></param>
        /// <returns></returns>
        private PubTreeBitmap GetWarningDraftFileImage(IPubNode curNode)
        {
            IDocument document = null;
            if (curNode.NodeType == NodeType.Document)
            {
                document = (curNode as IDocumentNode).Document;
            }
            else if (curNode.NodeType == NodeType.Outline && (curNode as IOutlineNode).HasAttachment)
            {
                document = (curNode as IOutlineNode).Document;
            }

            // Returns the draft icon only when the document itself reports IsDraft.
            if (document == null || !document.IsDraft)
            {
                return PubTreeBitmap.NullImage;
            }
            else
            {
                return PubTreeBitmap.DraftDocument;
            }

        }
        #endregion
    }
}

/*
 * Converts a publication description stored as XML in the document management system into entries
 * of the engine's standard document. Initialize downloads the file to a GUID-named file in the
 * session folder and loads it. It then fills the publication node with names, paper size,
 * templates, cover page, tables of contents, cross-reference style and folders, and walks the
 * node-obj tree to add volumes and nodes. Every template, cover, table or node that points to a
 * stored document goes through CreateDocument, which registers document, version and rendition and
 * returns the key other entries store. "-1" marks an absent entry, and _curVolKey carries the
 * current volume key across the tree walk.
 */
using System;
using System.IO;
using System.Xml;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using Directory = VELTATIA.TRS.Common.Win.IO.Directory;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.Common.Win.Base;

namespace VELTATIA.TRS.Pub.Main.Logic.ImportEngine
{
    /// <summary>
    /// This class represents an IXP1.0 file.
    /// </summary>
    public class ImportIxp
    {
        #region Log4net Declaration
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
        #region Private Variables

        /// <summary>
        /// Engine passed to Initialize; StandardDoc and every cancellation check go through it, so
        /// no other member can run before Initialize has set it.
        /// </summary>
        private ImportEngine _importEngine;
        private DmsFile _dmsIxpFile;
        /// <summary>
        /// Parsed source XML; every XPath query in this class runs against it, so it must be loaded
        /// before ImportPublication or ImportNodes runs.
        /// </summary>
        public XmlDocument _ixpDoc;

        #endregion

        #region Private Variables

        /// <summary>
        /// Target document owned by the engine; every key this class writes into an attribute comes
        /// from one of its Create methods.
        /// </summary>
        private IStandardDoc StandardDoc
        {
            get { return _importEngine.StandardDoc; }
        }

        #endregion

        #region Dependency Injection Functions

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        #endregion

        #region Public Functions

        /// <summary>
        /// Function to init
        /// </summary>
        /// <param name="importEngine"></param>
        /// <param name="dmsFile"></param>
        public void Initialize(ImportEngine importEngine, DmsFile dmsFile)
        {
            // The arguments are stored first because StandardDoc and the later steps read them.
            _importEngine = importEngine;
            _dmsIxpFile = dmsFile;
            // The download gets a new GUID name inside the session folder, so repeated imports in
            // one session do not overwrite each other's copies.
            string strFileName = Path.Combine(GetServiceHelper().LoginService.SessionFolder, Guid.NewGuid().ToString());
            if (!Directory.Exists(GetServiceHelper().LoginService.SessionFolder))
                Directory.CreateDirectory(GetServiceHelper().LoginService.SessionFolder);

            // The folder has been created if missing, so the target path inside it can be written.
            try
            {
                using (LogTimerFactory.DMSTimer(Log, "ImportIxp"))
                {
                    using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
                    {
                        // Copies the stored file's content to strFileName; the repository object
                        // is disposed right after the copy.
                        dmsMetaRepository.FileGetFile(dmsFile, strFileName, null);
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                    Log.Error("methodname threw exception: ", ex);
                // The error is logged and rethrown, so a failed download ends Initialize before
                // any XML is read or any entry is created.
                throw;
            }

            // Load throws on malformed XML, again before anything is written to StandardDoc.
            _ixpDoc = new XmlDocument();
            _ixpDoc.Load(strFileName);

            // Publication settings are written first; the cancellation check between the two steps
            // lets a cancelled import stop before the node walk in ImportNodes starts.
            ImportPublication();

            _importEngine.ImportEngineLogic.HandleProcessCancellation();

            ImportNodes();
        }
        #endregion

        #region Private Variables

        /// <summary>
        /// Volume key given to each imported node; starts at "-1", is set by CreateVolumes only
        /// when the file lists no volume, and is updated by GetVolumeKey as the walk meets
        /// Volume_ID markers.
        /// </summary>
        private string _curVolKey = "-1";

        #endregion

        #region Constructors

        /// <summary>
        /// The arguments are not stored here; all state comes from Initialize, which the caller has
        /// to invoke after the container builds the instance.
        /// </summary>
        [InjectionConstructor]
        public ImportIxp(ImportEngine importEngine, DmsFile dmsFile)
        {
        }

        #endregion

        #region Private Functions
        /// <summary>
        /// Create the Standard Publication
        /// </summary>
        private void ImportPublication()
        {
            var convert = new ConvertHelper();
            // The publication, Category_ID, Product_ID and PubType_ID nodes and their Name
            // attributes are required, as are VolumeSize, PaperWidth and PaperHeight; a missing
            // one raises an exception.
            var pubNode = _ixpDoc.SelectSingleNode("/velvovo-publication");
            var catNode = _ixpDoc.SelectSingleNode("/velvovo-publication/Category_ID");
            var productNode = _ixpDoc.SelectSingleNode("/velvovo-publication/Product_ID");
            var pubTypeNode = _ixpDoc.SelectSingleNode("/velvovo-publication/PubType_ID");

            // Only Value is assigned, so each target attribute must already exist on
            // PublicationNode.
            var stdPubNode = StandardDoc.PublicationNode;
            stdPubNode.Attributes["category"].Value = catNode.Attributes["Name"].Value;
            stdPubNode.Attributes["product"].Value = productNode.Attributes["Name"].Value;
            stdPubNode.Attributes["pubType"].Value = pubTypeNode.Attributes["Name"].Value;
            stdPubNode.Attributes["name"].Value = pubNode.Attributes["Name"].Value;
            stdPubNode.Attributes["volumeSize"].Value = pubNode.Attributes["VolumeSize"].Value;

            // Convert Paper Size to centimeters
            var paperWidth = convert.ToDouble(pubNode.Attributes["PaperWidth"].Value) / 1000;
            // Both dimensions are divided by 1000; for example a PaperWidth of 21590 becomes
            // 21.59.
            var paperHeight = convert.ToDouble(pubNode.Attributes["PaperHeight"].Value) / 1000;

            //BUG FIX: Fixed this to keep the proper paper size when default values are present in IXP 1.0 file
            if (paperWidth == 21.59)
            {
                // Only exact matches are changed: 21.59 becomes 21.6 and 27.94 becomes 27.9, while
                // a value such as 21.5 passes unchanged.
                paperWidth = 21.6;
            }
            if (paperHeight == 27.94)
            {
                paperHeight = 27.9;
            }

            // double.ToString uses the current culture, so the decimal separator written here
            // follows the thread's culture settings.
            stdPubNode.Attributes["paperWidth"].Value = paperWidth.ToString();
            stdPubNode.Attributes["paperHeight"].Value = paperHeight.ToString();
            stdPubNode.Attributes["paperUnit"].Value = "cm";

            //
            //Check for MasterPages
            //
            string strTemplateKey = CreateTemplate(_ixpDoc.SelectSingleNode("/velvovo-publication/MasterPage_ID"),
                                                        TemplateType.MasterPage.ToString());
            // CreateTemplate gives "-1" when MasterPage_ID is absent or its document cannot be
            // resolved, and that value is stored in place of a key.
            stdPubNode.Attributes["masterPageKey"].Value = strTemplateKey;

            //
            //Check for CoverPage
            //
            stdPubNode.Attributes["coverPageKey"].Value = CreateCoverPage();

            //
            //Create Tab templates
            //
            var strTabTemplate = CreateTemplate(_ixpDoc.SelectSingleNode("/velvovo-publication/TabTemplate_ID"),
                                                                TemplateType.TabTemplate.ToString());
            stdPubNode.Attributes["tabTemplateKey"].Value = strTabTemplate;

            // strTemplateKey is reused for the tab master page; its earlier value has already been
            // written to masterPageKey.
            strTemplateKey = CreateTemplate(_ixpDoc.SelectSingleNode("/velvovo-publication/TabMasterPage_ID"),
                                                        TemplateType.MasterPage.ToString());
            stdPubNode.Attributes["tabMasterPageKey"].Value = strTemplateKey;

            //
            //Create the tables
            //
            CreateTables(pubNode);


            //
            // Create Cross References
            //
            CreateCrossReferences(stdPubNode, pubNode);

            //
            // Create folder locations
            //
            CreateFolders(stdPubNode, pubNode);
        }

        /// <summary>
        /// This Function Creates the Cross Reference for the Standatd pub.
        /// </summary>
        /// <param name="standardPubNode"></param>
        /// <param name="ixpPubNode"></param>
        private void CreateCrossReferences(XmlNode standardPubNode, XmlNode ixpPubNode)
        {
            // Each of the four values stays empty when its source attribute is missing, and all
            // four target attributes are written in every case.
            string strXRefStyle = string.Empty;
            string strXRefFormatString = string.Empty;
            string strXRefPattern = string.Empty;
            string strXRefMargin = string.Empty;

            if (ixpPubNode.Attributes["XrefFormatStr"] != null)
                strXRefFormatString = ixpPubNode.Attributes["XrefFormatStr"].Value;

            if (ixpPubNode.Attributes["XrefPattern"] != null)
                strXRefPattern = ixpPubNode.Attributes["XrefPattern"].Value;

            // XrefRightMargin is optional; when present it is converted to a scaled number before
            // storing.
            if (ixpPubNode.Attributes["XrefRightMargin"] != null)
            {
                strXRefMargin = ixpPubNode.Attributes["XrefRightMargin"].Value;
                double strTouch = 0;
                try
                {
                    // An unparsable margin leaves strTouch at 0, so xRefMargin becomes "0"; only
                    // FormatException is absorbed, and any other error propagates.
                    strTouch = new ConvertHelper().ToDouble(strXRefMargin);
                }
                catch (FormatException)
                {
                    //DO Nothing
                }
                // Division by 2540 scales the stored number: "5080" becomes 2 and "1270" becomes
                // 0.5.
                strTouch /= 2540;
                strXRefMargin = strTouch.ToString();
            }

            if (ixpPubNode.Attributes["XrefFontDesc"] != null)
            {
                // XrefFontDesc holds escaped XML: the two Replace calls drop the escaped
                // declaration and restore the brackets so LoadXml can parse it; the root must
                // carry family, size, italic and weight or an exception follows.
                String strDesc = ixpPubNode.Attributes["XrefFontDesc"].Value;
                //Format String
                strDesc = strDesc.Replace("&lt;?xml version='1.0' encoding='utf-8'?&gt;&lt;", @"<");
                strDesc = strDesc.Replace("&gt;", ">");

                var descDoc = new XmlDocument();
                descDoc.LoadXml(strDesc);

                var strFont = descDoc.DocumentElement.Attributes["family"].Value;
                var strSize = descDoc.DocumentElement.Attributes["size"].Value;
                var strItalic = descDoc.DocumentElement.Attributes["italic"].Value;
                var strWeight = descDoc.DocumentElement.Attributes["weight"].Value;

                // Only the exact lowercase "true" counts as italic, since this string.Compare call
                // is case-sensitive.
                strItalic = (string.Compare(strItalic, "true") == 0) ? ", Italic" : string.Empty;

                // Weight "700" gives ", Bold"; any other weight gives ", Regular" only when not
                // italic, otherwise nothing.
                if (strWeight == "700")
                    strWeight = ", Bold";
                else
                    strWeight = (strItalic == "") ? ", Regular" : string.Empty;

                // Examples: Arial, 10, weight 700, italic true gives "Arial, 10, Bold, Italic";
                // weight 400, italic false gives "Arial, 10, Regular"; weight 400, italic true
                // gives "Arial, 10, Italic".
                strXRefStyle = string.Format("{0}, {1}{2}{3}", strFont, strSize, strWeight, strItalic);
            }

            //
            //Set the cross reference
            //
            standardPubNode.Attributes["xRefFont"].Value = strXRefStyle;
            standardPubNode.Attributes["xRefFormatString"].Value = strXRefFormatString;
            standardPubNode.Attributes["xRefPattern"].Value = strXRefPattern;
            standardPubNode.Attributes["xRefMargin"].Value = strXRefMargin;

        }

        /// <summary>
        /// This Functions will Create the output and TOC Locations
        /// </summary>
        /// <param name="standardPubNode"></param>
        /// <param name="ixpPubNode"></param>
        private void CreateFolders(XmlNode standardPubNode, XmlNode ixpPubNode)
        {
            // Each folder attribute is optional; when one is missing, the matching location key on
            // the standard node keeps the value it already had.
            string strXml = "";

            if (ixpPubNode.Attributes["OutputFolder"] != null)
            {
                strXml = ixpPubNode.Attributes["OutputFolder"].Value;
                // The folder description is turned into a document entry, and its key is stored as
                // the output location.
                standardPubNode.Attributes["outputLocationKey"].Value = CreateFolder(strXml);
            }

            if (ixpPubNode.Attributes["TocFolder"] != null)
            {
                strXml = ixpPubNode.Attributes["TocFolder"].Value;
                standardPubNode.Attributes["tocLocationKey"].Value = CreateFolder(strXml);
            }
        }
        /// <summary>
        /// Create StandardDoc Folder nodes
        /// </summary>
        /// <param name="strXml"></param>
        /// <returns></returns>
        private string CreateFolder(string strXml)
        {


            //Clean the string
            //
            strXml = strXml.Replace("&lt;?xml version='1.0' encoding='utf-8'?&gt;&lt;", @"<");
            // Same unescaping as the cross-reference font description: the escaped declaration and
            // opening bracket collapse to "<" and escaped closing brackets become ">".
            strXml = strXml.Replace("&gt;", ">");

            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(strXml);

            // The root element must carry dms, volume, docid and display-text; a missing one
            // throws.
            var dmsName = xmlDoc.DocumentElement.Attributes["dms"].Value;
            var volumeNumber = xmlDoc.DocumentElement.Attributes["volume"].Value;
            var dmsId = xmlDoc.DocumentElement.Attributes["docid"].Value;
            // Below, when "]" appears after the first character, the text up to it and the one
            // character after it is removed: "[SYS: A] C:\Out" becomes "C:\Out".
            var displayText = xmlDoc.DocumentElement.Attributes["display-text"].Value;

            // Delete the [SYS: XXX] from the file path
            if (displayText.IndexOf("]") > 0)
                displayText = displayText.Substring(displayText.IndexOf("]") + 2);

            // The driver setting for this DMS name decides whether a drive-letter volume path is
            // rewritten to a network path of the local host.
            var thirdDriverFlag = GetServiceHelper().DmsManager.AdjustReferencePathOnDmsDriver(dmsName);

            // Replace a local drive letter with the network path of this host when the driver adjusts reference paths
            if (volumeNumber.IndexOf(":") == 1 && thirdDriverFlag)
            {
                // Applies when the second character is a colon. Replace changes every occurrence
                // of the drive text, so "D:\Pubs" becomes "\\HOSTNAME\Pubs", and the display text
                // gets the same change.
                string drive = volumeNumber.Substring(0, 2);
                string hostPath = "\\\\" + System.Net.Dns.GetHostName();
                volumeNumber = volumeNumber.Replace(drive, hostPath);
                displayText = displayText.Replace(drive, hostPath);
            }

            string strDmsVolumeKey;
            // Registers the folder as a document entry with version label "CURRENT" and the fixed
            // values shown; the returned key is what CreateFolders stores.
            strDmsVolumeKey = StandardDoc.CreateDocument(dmsName, volumeNumber, dmsId, "", displayText, "CURRENT", "0", "", "");

            return strDmsVolumeKey;
        }
        /// <summary>
        /// Create the Standard Template
        /// </summary>
        /// <param name="ixpTemplateNode"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private string CreateTemplate(XmlNode ixpTemplateNode, string type)
        {
            // An absent template node yields "-1", the value the publication stores for no
            // template.
            if (ixpTemplateNode == null)
                return "-1";

            // The document descriptor is the template node's first child, unlike CreateCoverPage,
            // which passes the cover node itself; a template node with no children ends in an
            // exception inside CreateDocument.
            string documentKey = CreateDocument(ixpTemplateNode.ChildNodes[0]);
            // If the document cannot be created, no template entry is made either.
            if (documentKey == null)
                return "-1";

            // The template entry is named from the IXP Name attribute and linked to the document
            // key; its own key is returned.
            XmlNode standardTemplate = StandardDoc.CreateTemplate(ixpTemplateNode.Attributes["Name"].Value, type);
            standardTemplate.Attributes["documentKey"].Value = documentKey;

            return standardTemplate.Attributes["key"].Value;
        }
        /// <summary>
        /// Create the standard Cover Page
        /// </summary>
        /// <returns></returns>
        private string CreateCoverPage()
        {
            // A missing VolumeCover_ID means no cover page, stored as "-1".
            var coverPage = _ixpDoc.SelectSingleNode("/velvovo-publication/VolumeCover_ID");
            if (coverPage == null)
                return "-1";

            // Here the cover node itself is the document descriptor and must carry the attributes
            // CreateDocument reads.
            string documentKey = CreateDocument(coverPage);
            if (documentKey == null)
                return "-1";

            // The cover entry is created only once a document key exists; its master page comes
            // from CoverMasterPage_ID and is "-1" when that node is absent.
            var standardCoverPage = StandardDoc.CreateCoverPage(true);
            standardCoverPage.Attributes["documentKey"].Value = documentKey;
            standardCoverPage.Attributes["masterPageKey"].Value = CreateTemplate(
                                        _ixpDoc.SelectSingleNode("/velvovo-publication/CoverMasterPage_ID"),
                                        TemplateType.MasterPage.ToString());

            return standardCoverPage.Attributes["key"].Value;
        }
        /// <summary>
        /// Create all the available Standard Tables
        /// </summary>
        /// <param name="ixpPubNode"></param>
        private void CreateTables(XmlNode ixpPubNode)
        {
            // Five table levels (book, volume, module, section, document) follow one pattern: if
            // the level's template node exists, a "TOC" table is created with that level's format
            // string, then its TOC template and master page keys are filled.
            XmlNode ixpNode, masterNode;
            string formatString;
            string type = "TOC";

            //Book Toc
            ixpNode = _ixpDoc.SelectSingleNode("/velvovo-publication/TOCTemplate_ID");
            if (ixpNode != null)
            {
                masterNode = _ixpDoc.SelectSingleNode("/velvovo-publication/TocMasterPage_ID");
                // When the template node exists, the format string attribute is required; a
                // missing master page only yields "-1".
                formatString = ixpPubNode.Attributes["TocFormatString"].Value;
                var node = StandardDoc.CreateTable
                                         (TableType.Book.ToString(), type,
                                          string.Empty, formatString, false);

                // The table entry exists before its template is resolved, so it stays even when
                // CreateTemplate returns "-1".
                node.Attributes["tocTemplateKey"].Value = CreateTemplate(ixpNode, "TOC");
                node.Attributes["masterPageKey"].Value = CreateTemplate(masterNode,
                                                                           TemplateType.MasterPage.ToString());

            }

            //Volume Toc
            ixpNode = _ixpDoc.SelectSingleNode("/velvovo-publication/VolumeTocTemplate_ID");
            if (ixpNode != null)
            {
                masterNode = _ixpDoc.SelectSingleNode("/velvovo-publication/VolumeTocMasterPage_ID");
                formatString = ixpPubNode.Attributes["VolumeTocFormatStr"].Value;
                var node = StandardDoc.CreateTable
                                         (TableType.Volume.ToString(), type,
                                          string.Empty, formatString, false);

                node.Attributes["tocTemplateKey"].Value = CreateTemplate(ixpNode, "TOC");
                node.Attributes["masterPageKey"].Value = CreateTemplate(masterNode,
                                                                           TemplateType.MasterPage.ToString());

            }

            //Module Toc
            ixpNode = _ixpDoc.SelectSingleNode("/velvovo-publication/ModuleTocTemplate_ID");
            if (ixpNode != null)
            {
                masterNode = _ixpDoc.SelectSingleNode("/velvovo-publication/ModuleTocMasterPage_ID");
                formatString = ixpPubNode.Attributes["ModuleTocFormatStr"].Value;
                var node = StandardDoc.CreateTable
                                         (TableType.Module.ToString(), type,
                                          string.Empty, formatString, false);

                node.Attributes["tocTemplateKey"].Value = CreateTemplate(ixpNode, "TOC");
                node.Attributes["masterPageKey"].Value = CreateTemplate(masterNode,
                                                                           TemplateType.MasterPage.ToString());

            }

            //Section Toc
            ixpNode = _ixpDoc.SelectSingleNode("/velvovo-publication/SectionTocTemplate_ID");
            if (ixpNode != null)
            {
                masterNode = _ixpDoc.SelectSingleNode("/velvovo-publication/SectionTocMasterPage_ID");
                formatString = ixpPubNode.Attributes["SectionTocFormatStr"].Value;
                var node = StandardDoc.CreateTable
                                         (TableType.Section.ToString(), type,
                                          string.Empty, formatString, false);

                node.Attributes["tocTemplateKey"].Value = CreateTemplate(ixpNode, "TOC");
                node.Attributes["masterPageKey"].Value = CreateTemplate(masterNode,
                                                                           TemplateType.MasterPage.ToString());

            }

            //Doc Toc
            ixpNode = _ixpDoc.SelectSingleNode("/velvovo-publication/DocTocTemplate_ID");
            if (ixpNode != null)
            {
                masterNode = _ixpDoc.SelectSingleNode("/velvovo-publication/DocTocMasterPage_ID");
                formatString = ixpPubNode.Attributes["DocTocFormatStr"].Value;
                var node = StandardDoc.CreateTable
                                         (TableType.Document.ToString(), type,
                                          string.Empty, formatString, false);

                node.Attributes["tocTemplateKey"].Value = CreateTemplate(ixpNode, "TOC");
                node.Attributes["masterPageKey"].Value = CreateTemplate(masterNode,
                                                                           TemplateType.MasterPage.ToString());
            }
        }
        /// <summary>
        /// Create all the nodes in the table
        /// </summary>
        private void ImportNodes()
        {
            // Volumes are created first, so volume names met during the walk can be resolved to
            // keys through StandardDoc.GetVolumeKey.
            CreateVolumes();
            var xmlNode = _ixpDoc.SelectSingleNode("/velvovo-publication/node-obj");
            // The root node-obj is only a container: its own attributes are not copied, only its
            // descendants are; a missing root node-obj throws in CreateNodes.
            CreateNodes(xmlNode, StandardDoc.NodesNode);
        }

        /// <summary>
        /// Create the passed in node and it children
        /// </summary>
        /// <param name="ixpNode"></param>
        /// <param name="standardNode"></param>
        private void CreateNodes(XmlNode ixpNode, XmlNode standardNode)
        {
            // Depth-first walk in document order: each qualifying child becomes a "Node" element
            // appended under standardNode, and its own children are then processed under that new
            // element.
            foreach (XmlNode child in ixpNode.ChildNodes)
            {
                if (child.NodeType != XmlNodeType.Element) continue;
                // The element is created before filtering; for skipped children it is never
                // attached, so nothing is added for them.
                XmlNode stdChild = StandardDoc.XmlDoc.CreateNode(XmlNodeType.Element, "Node", "");

                // Only node-obj elements whose parent is also node-obj become nodes; other child
                // elements such as Document_ID or Volume_ID are skipped here but read by the type
                // handlers and GetVolumeKey.
                if (string.Compare(child.Name, "node-obj") == 0)
                {
                    //Ignore all other "children" that are simply "Information notes"
                    if (string.Compare(child.ParentNode.Name, "node-obj") != 0)
                    {
                        continue;
                    }
                    // Type is required. Values 1, 2, 3 and 5 set type-specific attributes; "4" and
                    // any unlisted value still add a Node without a type, carrying number, title
                    // and volume key.
                    switch (child.Attributes["Type"].Value)
                    {
                        case "1":
                            CreateOutlineNode(child, stdChild);
                            break;
                        case "2":
                            CreateDocumentNode(child, stdChild);
                            break;
                        case "3":
                            CreateTabNode(child, stdChild);
                            break;
                        case "4":
                            //NO TABLES BECAUSE IXP 3 TABLES ARE DIFFERENT. THEY DO NOT CONTAIN THE NUMBER OF COLUMNS AND OTHER TABLE INFORMATION.
                            break;
                        case "5":
                            CreateSlipNode(child, stdChild);
                            break;
                    }
                }
                else
                {
                    continue;
                }

                // NodeNumber and Title are optional and copied only when present.
                if (child.Attributes["NodeNumber"] != null)
                {
                    StandardDoc.CreateAttribute(stdChild, "nodeNumber", child.Attributes["NodeNumber"].Value);
                }

                if (child.Attributes["Title"] != null)
                {
                    StandardDoc.CreateAttribute(stdChild, "title", child.Attributes["Title"].Value);
                }

                // Computed before recursion, so a Volume_ID that is this node's last child
                // switches _curVolKey for this node, its descendants and every later node until
                // another marker appears.
                StandardDoc.CreateAttribute(stdChild, "volumeKey", GetVolumeKey(child));
                standardNode.AppendChild(stdChild);

                // Cancellation is checked after each node is attached and before descending into
                // its children.
                _importEngine.ImportEngineLogic.HandleProcessCancellation();

                CreateNodes(child, stdChild);
            }
        }

        /// <summary>
        /// Create the passed in Outline node
        /// </summary>
        /// <param name="ixpNode"></param>
        /// <param name="standardNode"></param>
        private void CreateOutlineNode(XmlNode ixpNode, XmlNode standardNode)
        {
            // Outline nodes always get a type, even when no document can be linked.
            StandardDoc.CreateAttribute(standardNode, "type", "Outline");
            // The mere presence of OmitFromTOC marks omission, whatever its value; StartPage and
            // EndPage are required.
            bool omit = ixpNode.Attributes["OmitFromTOC"] != null;
            StandardDoc.CreateAttribute(standardNode, "omitFromTable", omit.ToString());
            StandardDoc.CreateAttribute(standardNode, "startPage", ixpNode.Attributes["StartPage"].Value);
            StandardDoc.CreateAttribute(standardNode, "endPage", ixpNode.Attributes["EndPage"].Value);

            // bool.ToString writes "True" or "False": StartPage "3" gives "True", StartPage "-1"
            // gives "False".
            bool split = ixpNode.Attributes["StartPage"].Value != "-1";
            StandardDoc.CreateAttribute(standardNode, "isSplit", split.ToString());

            // Document_ID is optional for outlines; when the document resolves to null the outline
            // is kept without a documentKey.
            XmlNode docIxpNode = ixpNode.SelectSingleNode("./Document_ID");
            if (docIxpNode != null)
            {
                string documentKey = CreateDocument(docIxpNode);
                if (documentKey != null)
                    StandardDoc.CreateAttribute(standardNode, "documentKey", documentKey);
            }
        }

        /// <summary>
        /// Create the passed in Document node
        /// </summary>
        /// <param name="ixpNode"></param>
        /// <param name="standardNode"></param>
        private void CreateDocumentNode(XmlNode ixpNode, XmlNode standardNode)
        {
            // Document_ID is required here; a missing one throws inside CreateDocument.
            XmlNode docIxpNode = ixpNode.SelectSingleNode("./Document_ID");
            string documentKey = CreateDocument(docIxpNode);
            // When the document resolves to null, the Node gets none of these attributes, not even
            // a type.
            if (documentKey != null)
            {
                StandardDoc.CreateAttribute(standardNode, "documentKey", documentKey);
                StandardDoc.CreateAttribute(standardNode, "type", "Document");
                StandardDoc.CreateAttribute(standardNode, "startPage", ixpNode.Attributes["StartPage"].Value);
                StandardDoc.CreateAttribute(standardNode, "endPage", ixpNode.Attributes["EndPage"].Value);

                bool omit = ixpNode.Attributes["OmitFromTOC"] != null;
                StandardDoc.CreateAttribute(standardNode, "omitFromTable", omit.ToString());
                bool split = ixpNode.Attributes["StartPage"].Value != "-1";
                StandardDoc.CreateAttribute(standardNode, "isSplit", split.ToString());
            }
        }

        /// <summary>
        /// Create the passed in Slip node
        /// </summary>
        /// <param name="ixpNode"></param>
        /// <param name="standardNode"></param>
        private void CreateSlipNode(XmlNode ixpNode, XmlNode standardNode)
        {
            // Sheet_ID and its Color are required; the exact value "13353215" selects "Pink", and
            // every other value selects "White".
            string sheetColor = ixpNode.SelectSingleNode("./Sheet_ID").Attributes["Color"].Value == "13353215" ? "Pink" : "White";
            StandardDoc.CreateAttribute(standardNode, "type", "Slip");
            StandardDoc.CreateAttribute(standardNode, "sheetColor", sheetColor);
        }

        /// <summary>
        /// Create the passed in Tab node
        /// </summary>
        /// <param name="ixpNode"></param>
        /// <param name="standardNode"></param>
        private void CreateTabNode(XmlNode ixpNode, XmlNode standardNode)
        {
            StandardDoc.CreateAttribute(standardNode, "type", "Tab");
        }

        /// <summary>
        /// Create the passed in Table node
        /// </summary>
        /// <param name="ixpNode"></param>
        /// <param name="standardNode"></param>
        private void CreateTableNode(XmlNode ixpNode, XmlNode standardNode)
        {
            StandardDoc.CreateAttribute(standardNode, "type", "TOC");
        }

        /// <summary>
        ///  Create the passed in Cover(Title) node
        /// </summary>
        /// <param name="ixpNode"></param>
        /// <param name="standardNode"></param>
        private void CreateCoverNode(XmlNode ixpNode, XmlNode standardNode)
        {
            StandardDoc.CreateAttribute(standardNode, "type", "Cover");
        }

        /// <summary>
        /// Create the standard document
        /// </summary>
        /// <param name="docIxpNode"></param>
        /// <returns></returns>
        private string CreateDocument(XmlNode docIxpNode)
        {
            // All eight attributes are required; a missing one throws before the try block, so
            // that error is not logged here.
            string dms = docIxpNode.Attributes["DMS"].Value;
            string volume = docIxpNode.Attributes["Volume"].Value;
            string docId = docIxpNode.Attributes["DocId"].Value;
            string ext = docIxpNode.Attributes["ContentType"].Value;
            string pageCount = docIxpNode.Attributes["PageCount"].Value;
            string displayText = docIxpNode.Attributes["DisplayText"].Value;
            string versionId = docIxpNode.Attributes["VersionId"].Value;
            string versionLabel = docIxpNode.Attributes["VersionLabel"].Value;
            // Both timestamps are the local time of the call, formatted with the current culture.
            string createTimestamp = DateTime.Now.ToString();
            string modifyTimestamp = DateTime.Now.ToString();

            try
            {
                var serviceHelper = GetServiceHelper();
                // The DMS name is mapped to a driver endpoint and the volume name is looked up
                // there; an unknown volume returns null, which callers treat as no document.
                var driverEndpoint = serviceHelper.DmsManager.GetDriverServiceEndpoint(dms);
                var dmsVolume = serviceHelper.DmsManager.GetVolume(driverEndpoint, volume);
                if (dmsVolume == null)
                {
                    return null;
                }

                // For repositories flagged for network paths, volume plus docId is converted to a
                // network path and split back into dms, volume and docId, replacing the IXP
                // values.
                bool flag = serviceHelper.DmsManager.GetNetworkPathToSplitPath(dmsVolume.DmsRepositoryName);
                if (flag)
                {
                    using (LogTimerFactory.DMSTimer(Log, "CreateDocument"))
                    {
                        using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
                        {
                            string networkPath = new FileSystemUtil().ConvertToNetworkPath(volume + docId);
                            // The split overwrites the local dms, volume and docId used by the
                            // later lookup and entry creation.
                            dmsMetaRepository.SplitFullName(networkPath, out dms, out volume, out docId);
                            //using NetworkPath instead of display text for linking
                            displayText = networkPath;
                        }
                    }
                }
                
                // When LoginProcedure returns true, the method returns an empty string before any
                // entry is created.
                if (GetServiceHelper().DmsManager.LoginProcedure(dmsVolume, null))
                {
                    return string.Empty;
                }

                // The reference-path flag decides whether the display text is rebuilt under the
                // volume's root folder.
                bool refPath = GetServiceHelper().DmsManager.GetReferencePathToSplitPath(dmsVolume.DmsRepositoryName);

                // Determine Volume Path Override               
                using (LogTimerFactory.DMSTimer(Log, "CreateDocument"))
                {
                    using (var dmsMetaRepository = GetServiceHelper().GetDmsMetaRepository())
                    {
                        //if the reference path flag is set, adjust the root folders      
                        if (refPath)
                        {
                            //Check Rooth Folder
                            var sFolder = dmsMetaRepository.VolumeGetRootFolder(dmsVolume);
                            // The root folder path loses its last character: "\\srv\root\" becomes
                            // "\\srv\root".
                            var sPath = sFolder.FullPath;
                            sPath = sPath.Substring(0, sPath.Length - 1);

                            // Rebuilt only when a "/" appears after the first character. With root
                            // "\\srv\root" and ext "pdf", "Lib/A/B" becomes "\\srv\root\A\B.pdf".
                            if (displayText.IndexOf("/") > 0)
                            {
                                displayText = displayText.Substring(displayText.IndexOf("/"));
                                displayText = displayText.Replace("/", "\\");
                                displayText = string.Concat(sPath, displayText, ".", ext);
                            }
                        }
                        //
                        // Determine Versioning IXP1.0 Synch
                        //
                        var ixpFile = dmsMetaRepository.VolumeGetDmsObjectFromLabel(dmsVolume, docId, versionLabel) as DmsFile;

                        // The file is looked up by docId and version label; when it is not found
                        // or is not a DmsFile, no entry is created and null is returned.
                        if (ixpFile != null)
                        {
                            // sync is true when the IXP content type equals the stored file's
                            // content type.
                            bool sync = (ext == ixpFile.ContentType);

                            //
                            // Create Document
                            //
                            var dmsVolumeKey = StandardDoc.CreateDmsDocument(dms, volume, docId, displayText, createTimestamp);

                            // Document, version and rendition are created in that order, each
                            // linked by the key from the step before.
                            var dmsVersionKey = StandardDoc.CreateDmsVersion(dmsVolumeKey, versionId, versionLabel, modifyTimestamp);

                            var dmsRenditionKey = StandardDoc.CreateDmsRendition(dmsVersionKey, ext, pageCount,
                                                                                    sync.ToString());
                            // The document key is what templates, covers and nodes store as
                            // documentKey.
                            return dmsVolumeKey;
                        }
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure inside the try is logged and rethrown, so it propagates out of
                // Initialize.
                if (Log.IsErrorEnabled)
                    Log.Error("CreateDocument threw exception: ", ex);
                throw;
            }
        }
        /// <summary>
        /// Create All the volumes in the document
        /// </summary>
        private void CreateVolumes()
        {
            // "//Volume_ID" matches at any depth, including markers inside node-obj elements;
            // volumes are created in document order with no TOC and "-1" type, style and master
            // page keys.
            XmlNodeList nodeList = _ixpDoc.SelectNodes("//Volume_ID");
            string volumeNumber = "Volume-1";
            string hasToC = "false";
            string stdVolType = "-1";
            string stdStyleKey = "-1";
            string stdMasterPageKey = "-1";
            
            //Create Volume
            if (nodeList.Count == 0)
            {
                // With no Volume_ID anywhere, one volume named "Volume-1" is created and its key
                // becomes the current volume for every node.
                _curVolKey = StandardDoc.CreateVolume(volumeNumber, hasToC, stdVolType, stdStyleKey, stdMasterPageKey);
            }
            else
            {
                foreach (XmlNode node in nodeList)
                {
                    volumeNumber = node.Attributes["Name"].Value;

                    _importEngine.ImportEngineLogic.HandleProcessCancellation();

                    // The returned key is not kept here, so _curVolKey stays "-1" until
                    // GetVolumeKey meets a Volume_ID marker.
                    StandardDoc.CreateVolume(volumeNumber, hasToC, stdVolType, stdStyleKey, stdMasterPageKey);
                }
            }
        }

        /// <summary>
        /// Only the last child of a node is checked; a Volume_ID elsewhere among the children does
        /// not switch the volume, and a node with no children or another last child keeps the
        /// current key.
        /// </summary>
        private string GetVolumeKey(XmlNode ixpNode)
        {
            //Added the Volume key to the Node Object Since we have it, no need to ever go find it again.
            if (ixpNode.ChildNodes.Count == 0)
                return _curVolKey;

            XmlNode lastChild = ixpNode.ChildNodes[ixpNode.ChildNodes.Count - 1];

            if (lastChild.Name != "Volume_ID")
                return _curVolKey;

            // The volume name is resolved through StandardDoc and stored, making it current for
            // later nodes.
            _curVolKey = StandardDoc.GetVolumeKey(lastChild.Attributes["Name"].Value);

            return _curVolKey;
        }

        #endregion
    }
}

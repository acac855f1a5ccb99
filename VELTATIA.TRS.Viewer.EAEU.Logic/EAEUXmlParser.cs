/*
 * Turns an EAEU registration dossier XML document into the tree held by a Submission. Each
 * RegistrationDossierDocDetails element under the root becomes a leaf keyed by its dotted document
 * code, and ancestor nodes, node-extension folders and tree titles are added to AllNodeContent,
 * TreeNodeTitleList and TreeNodeTitleIdList. ProcessMetadataAndContent runs the subclass's
 * ProcessMetadata first, then either builds only module roots or selects details by expand node,
 * search text or module and pages them. Selected details go through ProcessAllSubNodes,
 * ProcessNodeExtensions and ProcessLeafNode in that order. Subclasses supply the modules, the
 * template mapping and the metadata handling.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Entity.EAEU;
using VELTATIA.TRS.Viewer.Ectd.Logic;
using VELTATIA.TRS.Viewer.Ectd.Region.Interface;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Plugin;
using log4net;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.Viewer.Ectd.Region.DossierView.Logic;

namespace VELTATIA.TRS.Viewer.EAEU.Logic
{
    public abstract class EAEUXmlParser : XmlProcessing
    {
        /// <summary>
        /// Language code passed to every template description lookup and stored as the Code of each
        /// DescriptionTitle added to the tree.
        /// </summary>
        protected string _languageCode = "en";
        protected string _expandNode = "";
        /// <summary>
        /// Chooses between the first-level, search, flat and expand-node branches in
        /// ProcessMetadataAndContent and ProcessContent.
        /// </summary>
        protected ReadModeType _readMode = default(ReadModeType);
        /// <summary>
        /// Only consulted together with FileSystemStructure or TreeMetadataFlatten: the flat branch
        /// of ProcessContent runs only in Normal mode, otherwise the expand-node branch is used.
        /// </summary>
        protected EctdProcessMode _processingMode = default(EctdProcessMode);
        /// <summary>
        /// First code segments accepted by IsNodeBelongToCurrentModule; must be assigned before any
        /// module filter runs, since Contains on a null array throws.
        /// </summary>
        protected string[] _processModule = null;
        /// <summary>
        /// Maps dotted codes to template titles and leaf folder paths; all tree titles, folder
        /// paths and file indicator descriptions in this class come from it.
        /// </summary>
        protected abstract EAEUTemplateIds TemplateNodeIdMapping { get; }
        private static ILog _log = LogManager.GetLogger(typeof(EAEUXmlParser));
        protected abstract IMetadataParser MetadataParser { get; }

        /// <summary>
        /// Module codes, compared with the first code segment, for which ProcessFirstLevel creates
        /// root nodes, in this order.
        /// </summary>
        protected abstract string[] Modules { get; }

        protected abstract void ProcessMetadata(Submission submission, XDocument xmlDocument);

        protected virtual MetadataCaching MetadataCaching { get; set; }
        // Process the leaves matching the given ID or href
        protected virtual void ProcessGetLeaf(
            Submission submission, XDocument xmlDocument, string modules, string LeafByIDOrHref, ReadModeType readModeType)
        {

            var rootNode = xmlDocument.Root;

            if (rootNode != null)
            {
                IEnumerable<XElement> proccingNodes = null;
                // FindReference first matches by document ID and, only when that finds nothing,
                // falls back to matching the reference against each DocName path; other modes
                // match by ID only.
                if(readModeType == ReadModeType.FindReference)
                {
                    proccingNodes = xmlDocument.Root.Elements().Where(n => 
                    string.Compare(Util.GetXmlNodeName(n), EAEUConstants.RegistrationDossierDocDetails) == 0 && n.Elements().Any(c => IsCurrrentLeaf(c, LeafByIDOrHref)) && n.Elements().Any(c => IsNodeBelongToCurrentModule(c)));
                    if (proccingNodes.Count() == 0)
                    {
                        // Fallback: the reference is treated as a path that must contain the
                        // DocName, so a full file path finds the document whose relative DocName
                        // appears inside it.
                        proccingNodes = xmlDocument.Root.Elements().Where(n =>
                        string.Compare(Util.GetXmlNodeName(n), EAEUConstants.RegistrationDossierDocDetails) == 0 && n.Elements().Any(c => GetLeafByDocName(c, LeafByIDOrHref)) && n.Elements().Any(c => IsNodeBelongToCurrentModule(c)));
                    }
                }
                else
                {
                    proccingNodes = xmlDocument.Root.Elements().Where(n =>
                    string.Compare(Util.GetXmlNodeName(n), EAEUConstants.RegistrationDossierDocDetails) == 0 && n.Elements().Any(c => IsCurrrentLeaf(c, LeafByIDOrHref)) && n.Elements().Any(c => IsNodeBelongToCurrentModule(c)));
                }
                                
                // Same per-document steps as ProcessLeafs: ancestor nodes first, then extension
                // folders, then the leaf under the deepest folder.
                foreach (XElement registrationDossierDocDetails in proccingNodes)
                {
                    XElement codeXml = GetXmlSingleNode(registrationDossierDocDetails, EAEUConstants.DrugRegistrationDocCode);
                    if (codeXml == null)
                    {
                        continue;
                    }
                    string codeValue = codeXml.Value;
                    string[] codeSplit = codeValue.Split('.');
                    // The module number is the last character of the first code segment, so code
                    // "3.2.S.1" gives "3" and the leaf is tagged "M3".
                    string currMod = codeSplit[0].Substring(codeSplit[0].Length - 1);
                    if (string.IsNullOrEmpty(codeValue))
                    {
                        continue;
                    }
                    ProcessAllSubNodes(submission, registrationDossierDocDetails, ref codeValue);
                    List<string> listTitleExtension = GetTitlesFromExtensionsTag(registrationDossierDocDetails);
                    // Extension titles become extra path segments: code "3.2.S" with titles Site
                    // and Lot gives the key "3.2.S.Site.Lot".
                    string TreeFullPath = listTitleExtension?.Count > 0 ? codeValue + "." + String.Join(".", listTitleExtension) : codeValue;
                    ProcessNodeExtensions(registrationDossierDocDetails, submission, codeValue, "M" + currMod, listTitleExtension);
                    ProcessLeafNode(registrationDossierDocDetails, submission, "M" + currMod, TreeFullPath);
                }

            }
        }

        /// <summary>
        /// Tells whether a file path points into the template folder of any document code in the
        /// whole document. For each DrugRegistrationDocCode it takes the template leaf path (code
        /// 3.2.R.1 uses the path of 1.6.10), turns forward slashes into backslashes and looks for
        /// that folder followed by the file name of leafPath. Example: a\m1\x\f.pdf matches when
        /// some code maps to m1/x.
        /// </summary>
        private bool isCurrentXHrefLeaf(XElement codeXml, string leafPath)
        {
            var codeXmlNodeList = codeXml.Document.Descendants(EAEUConstants.DrugRegistrationDocCode);
            var splitXmlLeafPath = leafPath.Split('\\');
            var fileName = splitXmlLeafPath[splitXmlLeafPath.Length - 1]; //get file name
            foreach (var codeXmlNode in codeXmlNodeList)
            {
                string treeFullPath = codeXmlNode.Value == "3.2.R.1" ? TemplateNodeIdMapping.GetLeafPath("1.6.10") : TemplateNodeIdMapping.GetLeafPath(codeXmlNode.Value);
                if (leafPath.Contains(treeFullPath.Replace("/", "\\") + "\\" + fileName))
                {
                    return true;
                }
            }
            return false;


        }

        /// <summary>
        /// Metadata is always processed first. With no expand node, and outside the flat
        /// FileSystemStructure and TreeMetadataFlatten modes, only module roots are built;
        /// otherwise ProcessContent selects and pages details. The branch depends on the _readMode
        /// field, not on a parameter.
        /// </summary>
        protected virtual void ProcessMetadataAndContent(Submission submission, XDocument xmlDocument, string expandNode, int nextLeaf)
        {
            ProcessMetadata(submission, xmlDocument);
            if(String.IsNullOrEmpty(expandNode) && _readMode != ReadModeType.FileSystemStructure && _readMode != ReadModeType.TreeMetadataFlatten)
                ProcessFirstLevel(submission, xmlDocument);
            else
                ProcessContent(submission, xmlDocument, expandNode, nextLeaf);
        }

        /// <summary>
        /// Returns the first element matching a relative XPath, or null when the parent is null or
        /// nothing matches; with a namespace manager the path is rewritten by GetPathWithNamespace
        /// so prefixed names resolve.
        /// </summary>
        protected virtual XElement GetXmlSingleNode(XElement parentXmlNode, string xPath)
        {
            if (parentXmlNode == null) return null;
            XElement foundXmlNode = null;
            if (_nsmgr != null)
            {
                foundXmlNode = parentXmlNode.XPathSelectElement(GetPathWithNamespace(xPath), _nsmgr);
            }
            else
            {
                foundXmlNode = parentXmlNode.XPathSelectElement(xPath);
            }
            return foundXmlNode;
        }

        /// <summary>
        /// True only for a DrugRegistrationDocCode element whose text before the first dot is
        /// listed in _processModule; any other element returns false, which lets callers test every
        /// child of a detail with Any.
        /// </summary>
        public bool IsNodeBelongToCurrentModule(XElement codeXml)
        {
            string xmlNodeName = Util.GetXmlNodeName(codeXml);
            if (string.Compare(xmlNodeName, EAEUConstants.DrugRegistrationDocCode) != 0) return false;
            string codeValue = codeXml.Value;
            string[] items = codeValue.Split('.');
            if (items.Length == 0) return false;
            return _processModule.Contains(items[0]);
        }

        /// <summary>
        /// Same test as IsNodeBelongToCurrentModule against one given module, used by
        /// ProcessFirstLevel to find a detail per module.
        /// </summary>
        private bool IsNodeBelongToModule(XElement codeXml, string module)
        {
            string xmlNodeName = Util.GetXmlNodeName(codeXml);
            if (string.Compare(xmlNodeName, EAEUConstants.DrugRegistrationDocCode) != 0) return false;
            string codeValue = codeXml.Value;
            string[] items = codeValue.Split('.');
            if (items.Length == 0) return false;
            if (module == items[0]) return true;
            return false;
        }

        /// <summary>
        /// The appended dot keeps siblings apart: parent "1.1" matches "1.1.2" but not "1.10" or
        /// "1.1" itself.
        /// </summary>
        private bool IsSubNodeBelongToParentNode(XElement codeXml, string parentNodeCode)
        {
            string xmlNodeName = Util.GetXmlNodeName(codeXml);
            if (string.Compare(xmlNodeName, EAEUConstants.DrugRegistrationDocCode) != 0) return false;
            string codeValue = codeXml.Value;
            if (codeValue.StartsWith(parentNodeCode + ".")) return true;
            return false;
        }

        private string GetSubNextNode(string expandNode, XElement contextOfUse)
        {
            XElement codeXml = GetXmlSingleNode(contextOfUse, EAEUConstants.DrugRegistrationDocCode);
            if (codeXml == null) return "";
            string codeValue = codeXml.Value;
            string[] expandNodeItems = expandNode.Split('.');
            string[] codeValueItems = codeValue.Split('.');
            return String.Join(".", codeValueItems, 0, expandNodeItems.Length+1);            
        }

        /// <summary>
        /// Exact, case-sensitive match of a DrugRegistrationDocCode text against the expand node.
        /// </summary>
        private bool IsCurrrentNode(XElement codeXml, string expandNode)
        {
            string xmlNodeName = Util.GetXmlNodeName(codeXml);
            if (string.Compare(xmlNodeName, EAEUConstants.DrugRegistrationDocCode) != 0) return false;
            string codeValue = codeXml.Value;
            if (string.Compare(codeValue, expandNode) == 0) return true;
            return false;
        }

        /// <summary>
        /// Case-insensitive substring test against this element's node-extension titles; the titles
        /// keep their dot, slash and backslash entities, so a search text containing a dot does not
        /// match a title that has one.
        /// </summary>
        private bool IsCurrrentNodeExtension(XElement codeXml, string expandNode)
        {
            List<string> extensions = GetTitlesFromExtensionsTag(codeXml);
            if (extensions == null) return false;
            return extensions.Any(x => x.IndexOf(expandNode, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Compares a DocId element's text with the given value exactly and case-sensitively; the
        /// value is a document ID here, not a tree code.
        /// </summary>
        private bool IsCurrrentLeaf(XElement codeXml, string expandNode)
        {
            string xmlNodeName = Util.GetXmlNodeName(codeXml);
            if (string.Compare(xmlNodeName, EAEUConstants.DocId) != 0) return false;
            string codeValue = codeXml.Value;
            if (string.Compare(codeValue, expandNode) == 0) return true;
            return false;
        }

        /// <summary>
        /// Used by content search: case-sensitive substring match inside DocName or
        /// DrugRegistrationDocName text.
        /// </summary>
        private bool GetLeafByName(XElement codeXml, string expandNode)
        {
            string xmlNodeName = Util.GetXmlNodeName(codeXml);
            if (string.Compare(xmlNodeName, EAEUConstants.DocName) != 0 && string.Compare(xmlNodeName, EAEUConstants.DrugRegistrationDocName) != 0) return false;
            string codeValue = codeXml.Value;
            if(codeValue.Contains(expandNode)) return true;
            return false;
        }

        /// <summary>
        /// Matches in reverse: the requested path must contain the DocName value, after both have
        /// forward slashes turned into backslashes. DocName m1/1.2/f.pdf matches C:\d\m1\1.2\f.pdf.
        /// An empty DocName is contained in any string and so matches every reference.
        /// </summary>
        private bool GetLeafByDocName(XElement codeXml, string expandNode)
        {
            string xmlNodeName = Util.GetXmlNodeName(codeXml);
            if (string.Compare(xmlNodeName, EAEUConstants.DocName) != 0) return false;
            string codeValue = codeXml.Value?.Replace('/', '\\');
            _log.Info("code: " + codeValue);
            _log.Info("expandNode: " + expandNode);
            if (expandNode.Replace('/', '\\').Contains(codeValue)) return true;
            return false;
        }

        /// <summary>
        /// Page size for ProcessContent, read from viewer configuration with 800 as default;
        /// int.Parse throws when the configured value is not an integer.
        /// </summary>
        public int GetMaxNumberOfNodesToProccessing()
        {
            return int.Parse(ViewerAppSettings.GetViewerConfigValue("MaxNumberOfNodesToProccessing", "800"));
        }

        /// <summary>
        /// Builds only module roots: for each module in Modules, at most one node, and only if some
        /// detail has a code whose first segment equals that module. Modules without documents get
        /// no root, and a root already in AllNodeContent is left as is.
        /// </summary>
        protected virtual void ProcessFirstLevel(Submission submission, XDocument xmlDocument)
        {
            if (xmlDocument != null)
            {
                foreach (string module in Modules)
                {

                    XElement registrationDossierDocDetails =
                        xmlDocument.Root
                        .Elements()
                        .FirstOrDefault(n => string.Compare(Util.GetXmlNodeName(n), EAEUConstants.RegistrationDossierDocDetails) == 0 && n.Elements().Any(c => IsNodeBelongToModule(c, module)));
                    if (registrationDossierDocDetails != null)
                    {
                        //Create module object
                        var moduleNode = new EAEUNodeContent()
                        {
                            Name = module,
                            TreeParentFullPath = module,
                            Title = TemplateNodeIdMapping.GetTemplateDescription(module, _languageCode, EAEUConstants.TemplateNameOutlineTree),
                            Module = "M" + module
                        };
                        if (!submission.AllNodeContent.ContainsKey(module))
                        {
                            AddTreeTitle(submission, module, moduleNode.Title);
                            submission.AllNodeContent.Add(module, new List<IContent> { moduleNode });
                            
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers tree titles for a dotted key once: when the key is first added to
        /// TreeNodeTitleList, each ancestor prefix gets its template title if it has one and none
        /// is stored, then the key itself gets the given description. For "1.2.3" this stores
        /// titles for "1" and "1.2" from the template, then "1.2.3". Keys already listed are
        /// skipped entirely.
        /// </summary>
        protected void AddTreeTitle(Submission submission, string xPath, string description)
        {
            if (!submission.TreeNodeTitleList.Contains(xPath))
            {
                if (!submission.TreeNodeTitleList.Contains(xPath))
                {
                    submission.TreeNodeTitleList.Add(xPath);
                }

                var items = xPath.Split('.');
                for (int i = 0; i < items.Length - 1; i++)
                {
                    string tmpNodeId = String.Join(".", items.Take(i + 1));
                    string moduleDescription = TemplateNodeIdMapping.GetTemplateDescription(tmpNodeId,_languageCode, EAEUConstants.TemplateNameOutlineTree);
                    if (!submission.TreeNodeTitleIdList.ContainsKey(tmpNodeId) && !string.IsNullOrEmpty(moduleDescription))
                    {
                        submission.TreeNodeTitleIdList.Add(tmpNodeId, new List<Entity.DescriptionTitle>());
                        submission.TreeNodeTitleIdList[tmpNodeId].Add(new Entity.DescriptionTitle() { Code = _languageCode, Description = moduleDescription });
                    }
                }

                // The key may already have an entry from the ancestor pass of an earlier call for
                // a deeper key, so the description is appended instead of replacing it.
                if (!submission.TreeNodeTitleIdList.ContainsKey(xPath))
                {
                    submission.TreeNodeTitleIdList.Add(xPath, new List<Entity.DescriptionTitle>());
                }
                submission.TreeNodeTitleIdList[xPath].Add(new Entity.DescriptionTitle()
                {
                    Code = _languageCode,
                    Description = description
                });
            }
        }

        /// <summary>
        /// Adds a leaf under its tree key. Deleted leaves are filed under the module root chosen by
        /// CreateEAEULeaf instead of their document path. The tree title is only registered when
        /// the key is new; later leaves are appended to the existing list.
        /// </summary>
        protected virtual void ProcessLeafNode(XElement registrationDossierDocDetails, Submission submission, string module, string codeValue)
        {

            var leaf = CreateEAEULeaf(registrationDossierDocDetails, submission, module, codeValue);
            if (leaf.Operation == "delete") codeValue = leaf.TreeParentFullPath;
            //Add To submission object
            if (!submission.AllNodeContent.ContainsKey(codeValue))
            {
                AddTreeTitle(submission, codeValue, leaf.Title);
                submission.AllNodeContent.Add(codeValue, new List<IContent> { leaf });
                
            }
            else
            {
                submission.AllNodeContent[codeValue].Add(leaf);
            }
        }

        /// <summary>
        /// The default binary source is the DocCopyBinaryText text; overrides may return another
        /// object type.
        /// </summary>
        protected virtual object GetBinarySource(XElement details)
        {
            return GetXmlNodeText(details, EAEUConstants.DocCopyBinaryText);
        }

        /// <summary>
        /// True when there is no embedded text: null, empty, or any non-string object; only then
        /// does CreateEAEULeaf rebuild the href from the template folder.
        /// </summary>
        protected virtual bool ShouldProcessBinary(object binary)
        {
            return String.IsNullOrEmpty(binary as string);
        }

        /// <summary>
        /// Builds a leaf from one detail: identity and title, href, operation, file indicator,
        /// descriptions, display attributes and checksums. A DrugRegistrationDocCode element is
        /// required when ShouldProcessBinary is true, since its value is read without a null check.
        /// </summary>
        protected virtual EAEULeaf CreateEAEULeaf(XElement registrationDossierDocDetails, Submission submission, string module, string codeValue)
        {

            var leaf = new EAEULeaf(submission, module == "M1", false);
            leaf.SequenceNumber = submission.SequenceNumber;
            leaf.TreeParentFullPath = codeValue;
            leaf.EctdAttributes.Add("ID", GetXmlNodeText(registrationDossierDocDetails, EAEUConstants.DocId)); ;
            leaf.Title = GetXmlNodeText(registrationDossierDocDetails, EAEUConstants.DrugRegistrationDocName);
            var binarySource = GetBinarySource(registrationDossierDocDetails);
            String docName = GetXmlNodeText(registrationDossierDocDetails, EAEUConstants.DocName);
            if (ShouldProcessBinary(binarySource))
            {
                var codeElement = GetXmlSingleNode(registrationDossierDocDetails, EAEUConstants.DrugRegistrationDocCode);
                // From here codeValue is the raw code without extension titles; later only its
                // first segment is used, for deleted leaves.
                codeValue = codeElement.Value;
                var leafPath = TemplateNodeIdMapping.GetLeafPath(codeValue);
                var mediaType = GetXmlNodeAttribute(registrationDossierDocDetails, EAEUConstants.DocCopyBinaryText, EAEUConstants.MediaTypeCode);
                if (!String.IsNullOrEmpty(leafPath))
                {
                    var docFullName = GetXmlNodeText(registrationDossierDocDetails, EAEUConstants.DocName);
                    // A DocName already under the template folder is re-anchored to that folder
                    // with forward slashes. Other DocNames are kept as given when they look like
                    // paths with an extension, otherwise placed directly in the folder, e.g.
                    // folder m1/x and DocName f.pdf give m1/x/f.pdf.
                    if (docFullName.StartsWith(leafPath))
                    {
                        var relativePath = StringHelper.GetRelativePath(docFullName, leafPath).Replace('/', Path.DirectorySeparatorChar);
                        docName = Path.Combine(leafPath, relativePath).Replace("\\", "/");
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(docFullName)
                            && (docFullName.Contains(Path.DirectorySeparatorChar) || docFullName.Contains('/') || Path.IsPathRooted(docFullName))
                            && Path.HasExtension(docFullName))
                        {
                            docName = docFullName.Replace("\\", "/");
                        }
                        else
                        {
                            docName = Path.Combine(leafPath, docFullName).Replace("\\", "/");
                        }   
                    }

                    // A name without extension gets whatever Path.GetExtension finds in the media
                    // type code, i.e. the part from its last dot after any slash; nothing is added
                    // when there is none.
                    if (!Path.HasExtension(docName) && !string.IsNullOrEmpty(mediaType)) docName += Path.GetExtension(mediaType);
                }
                else
                {
                    docName = GetXmlNodeText(registrationDossierDocDetails, EAEUConstants.DocName);
                    if (!Path.HasExtension(docName) && !string.IsNullOrEmpty(mediaType)) docName += Path.GetExtension(mediaType);

                }
            }

            leaf.EctdAttributes.Add("xlink:href", docName);
            leaf.EctdAttributes.Add("operation", GetXmlNodeText(registrationDossierDocDetails, EAEUConstants.OperationAtribute));
            // Deleted leaves are moved to the module root, e.g. code "3.2.S.1" goes to "3".
            if (leaf.Operation == "delete")
            {
                leaf.TreeParentFullPath = codeValue.Split('.')[0];
            }
            var registrationFileIndicatorCode = GetXmlNodeText(registrationDossierDocDetails, EAEUConstants.RegistrationFileIndicator);
            if (!String.IsNullOrEmpty(registrationFileIndicatorCode))
            {
                leaf.EctdAttributes["File Indicator"] = TemplateNodeIdMapping.GetTemplateDescription(registrationFileIndicatorCode, _languageCode, EAEUConstants.TemplateNameFileIndicator);
            }

            // Every DrugAttributeEnumText except the two checksum kinds becomes a
            // DocumentDescription; the checksum values are copied separately below.
            var docDescriptions = GetXmlNodes(registrationDossierDocDetails, EAEUConstants.DrugAttributeEnumText)?
                .Where(e => (string)e.Attribute(EAEUConstants.AttributeKindName) != EAEUConstants.CheckSum &&
                            (string)e.Attribute(EAEUConstants.AttributeKindName) != EAEUConstants.CheckSumType);
            var docDescriptionsInfoList = new List<DocumentDescription>();
            foreach (var docDescription in docDescriptions)
            {
                var docDescriptionType = docDescription.Attribute(EAEUConstants.DrugAttributeKindEnumCode)?.Value;
                var docDescriptionsModel = new DocumentDescription()
                {
                    DocDescription = docDescription.Value,
                    DocumentTypeName = docDescription.Attribute(EAEUConstants.AttributeKindName)?.Value,
                    DocumentTypeCode = docDescriptionType != null ? TemplateNodeIdMapping.GetTemplateDescription(docDescriptionType, _languageCode, EAEUConstants.TemplateNameAttributeKindName) : null
                };
                docDescriptionsInfoList.Add(docDescriptionsModel);
            }
            leaf.DocumentDescriptions = docDescriptionsInfoList;
           
            // These display attributes come from the detail's element text, except the document
            // code, which is taken from the code element's code attribute.
            leaf.EctdAttributes.Add("Drug Registration Document Code", GetXmlNodeAttribute(registrationDossierDocDetails, EAEUConstants.DrugRegistrationDocCode, "code"));
            leaf.EctdAttributes.Add("Drug Registration Document Name", GetXmlNodeText(registrationDossierDocDetails, EAEUConstants.DrugRegistrationDocName));
            leaf.EctdAttributes.Add("Drug Registration File Code", GetXmlNodeText(registrationDossierDocDetails, EAEUConstants.DrugRegistrationFileCode));
            leaf.EctdAttributes.Add("Drug Registration File Name", GetXmlNodeText(registrationDossierDocDetails, EAEUConstants.DrugRegistrationFileName));
            leaf.EctdAttributes.Add("Validity Date", GetXmlNodeText(registrationDossierDocDetails, EAEUConstants.DocValidityDate));
            leaf.EctdAttributes.Add("Business Entity Name", GetXmlNodeText(registrationDossierDocDetails, EAEUConstants.BusinessEntityName));
            leaf.EctdAttributes.Add("XML Document", GetXmlNodeText(registrationDossierDocDetails, EAEUConstants.AnyDetails));
            leaf.EctdAttributes.Add("Creation Date", GetXmlNodeText(registrationDossierDocDetails, EAEUConstants.DocCreationDate));
            leaf.EctdAttributes.Add("Document ID", GetXmlNodeText(registrationDossierDocDetails, EAEUConstants.DocId));
            leaf.EctdAttributes.Add("Document Name", GetXmlNodeText(registrationDossierDocDetails, EAEUConstants.DocName));
            // Picks the first DrugAttributeEnumText whose kind attribute equals CheckSumType (and,
            // on the next line, CheckSum); each leaf attribute is only set when such an element
            // exists.
            var checksumtype = GetXmlNodes(registrationDossierDocDetails, EAEUConstants.DrugAttributeEnumText)?.FirstOrDefault(e => (string)e.Attributes().FirstOrDefault(lc => lc.Name == EAEUConstants.AttributeKindName.ToString() && lc.Value == EAEUConstants.CheckSumType.ToString()) != null)?.Value;
            string checksumtypevalue = checksumtype;
            var checksum = GetXmlNodes(registrationDossierDocDetails, EAEUConstants.DrugAttributeEnumText)?.FirstOrDefault(e => (string)e.Attributes().FirstOrDefault(lc => lc.Name == EAEUConstants.AttributeKindName.ToString() && lc.Value == EAEUConstants.CheckSum.ToString()) != null)?.Value;
            string checksumvalue = checksum;
            if (checksumvalue != null) leaf.EctdAttributes[LeafEAEUAttributeConstants.CheckSum] = checksumvalue;
            if (checksumtypevalue != null) leaf.EctdAttributes[LeafEAEUAttributeConstants.CheckSumType] = checksumtypevalue;
            leaf.SequenceNumber = submission.SequenceNumber;
            leaf.Module = module;
            return leaf;
        }

        /// <summary>
        /// Selects details for the current read mode and processes them, at most one page at a
        /// time. SearchContent matches by text; the flat modes in Normal processing take every
        /// detail of the current modules; otherwise only details whose code equals expandNode are
        /// taken.
        /// </summary>
        protected virtual void ProcessContent(Submission submission, XDocument xmlDocument, string expandNode, int nextLeaf)
        {
            if (xmlDocument != null)
            {
                XElement rootElement = xmlDocument.Root;
                IEnumerable<XElement> proccingNodesOfModules = null;
                IEnumerable<XElement> proccingNodesOfExpand = null;
                if (rootElement != null)
                {
                    // if we search by text then we have to seaarch all the file
                    if (_readMode == ReadModeType.SearchContent)
                    {
                        proccingNodesOfExpand = SearchContent(rootElement, expandNode, submission);

                    }
                    // if we get all the file or tree metadata view then we only need to fisrt level
                    else if ((_readMode == ReadModeType.FileSystemStructure || _readMode == ReadModeType.TreeMetadataFlatten) && _processingMode == EctdProcessMode.Normal)
                    {
                        // it's first-level
                        proccingNodesOfModules = xmlDocument.Root.Elements().Where(n =>
                        string.Compare(Util.GetXmlNodeName(n), EAEUConstants.RegistrationDossierDocDetails) == 0);
                        proccingNodesOfExpand = xmlDocument.Root.Elements().Where(n =>
                        string.Compare(Util.GetXmlNodeName(n), EAEUConstants.RegistrationDossierDocDetails) == 0 && n.Elements().Any(c => IsNodeBelongToCurrentModule(c)));
                    }
                    // if we load a full tree then wo only need to parent node and their children
                    else
                    {
                        proccingNodesOfModules = xmlDocument.Root.Elements().Where(n =>
                        string.Compare(Util.GetXmlNodeName(n), EAEUConstants.RegistrationDossierDocDetails) == 0 && n.Elements().Any(c => IsSubNodeBelongToParentNode(c, expandNode)));
                        proccingNodesOfExpand = xmlDocument.Root.Elements().Where(n =>
                       string.Compare(Util.GetXmlNodeName(n), EAEUConstants.RegistrationDossierDocDetails) == 0 && n.Elements().Any(c => IsCurrrentNode(c, expandNode)));
                    }
                    // NextLeaf stays -1 unless a further page remains after this one.
                    submission.NextLeaf = -1;
                    int maxNumberOfNodes = GetMaxNumberOfNodesToProccessing();
                    List<XElement> proccingNodes = proccingNodesOfExpand.ToList();
                    // Paging applies only for nextLeaf >= 0; a negative value processes all
                    // matches. With 2000 matches, page size 800 and nextLeaf 800, items 800 to
                    // 1599 are processed and NextLeaf becomes 1600; from 1600 only 400 remain, and
                    // NextLeaf stays -1.
                    if (nextLeaf >= 0)
                    {
                        int elementToGet = nextLeaf + maxNumberOfNodes < proccingNodes.Count ? maxNumberOfNodes : proccingNodes.Count - nextLeaf;
                        proccingNodes = proccingNodes.Skip(nextLeaf).Take(elementToGet).ToList();
                    }
                    ProcessLeafs(submission, proccingNodes);

                    // create a next node index
                    if (nextLeaf >= 0 && nextLeaf + maxNumberOfNodes < proccingNodesOfExpand.Count())
                    {
                        submission.NextLeaf = nextLeaf + maxNumberOfNodes;
                    }
                }
            }


        }

        /// <summary>
        /// Creates tree nodes for every prefix of the code, including the full code, unless the key
        /// exists already: "1.2.3" gives "1", "1.2" and "1.2.3", all with the module number taken
        /// from the last character of the first segment. Prefixes without a template title get no
        /// node.
        /// </summary>
        protected virtual void ProcessAllSubNodes(Submission submission, XElement contextOfUse, ref string codeValue)
        {
            string[] splitedCode = codeValue.Split('.');
            string parentModuleNumber = splitedCode[0].Substring(splitedCode[0].Length - 1);
            for (int i = 0; i < splitedCode.Length; i++)
            {
                string subTreeCode = String.Join(".", splitedCode.Take(i + 1));
                if (!submission.AllNodeContent.ContainsKey(subTreeCode))
                {
                    AddNodeToSubmission(submission, subTreeCode, parentModuleNumber);
                }
            }
        }
        /// <summary>
        /// Reads the first DrugAttributeEnumText whose kind is node-extension (case-insensitive)
        /// and returns its titles in order; never null, and empty when the tag is missing or blank.
        /// </summary>
        public List<string> GetTitlesFromExtensionsTag(XElement currentNode)
        {
            var result = new List<string>();

            // find the node-extension (case-insensitive)
            var extensionVal = GetXmlNodes(currentNode, EAEUConstants.DrugAttributeEnumText)?
                               .FirstOrDefault(e => string.Equals(
                                   (string)e.Attribute(EAEUConstants.AttributeKindName),
                                   "node-extension",
                                   StringComparison.OrdinalIgnoreCase))?.Value;

            if (string.IsNullOrWhiteSpace(extensionVal))
                return result;
            // Each title is the text after "title:" up to a following "; folder name:" (also
            // folder-name), "; | title:" or a final ";". Example: "title: A.B; folder-name: x; |
            // title: C;" yields A.B and C. A title not followed by one of these terminators is not
            // returned.
            var regex = new Regex(
                @"(?is)\btitle\s*:\s*(?<title>.*?)(?=\s*;\s*folder\s*[- ]?name\s*:|\s*;\s*\|\s*title\s*:|\s*;\s*$)",
                RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant
            );

            var matches = regex.Matches(extensionVal);
            foreach (Match m in matches)
            {
                if (!m.Success) continue;

                var raw = m.Groups["title"].Value;

                // Dots and slashes are replaced by entities so a title stays one segment of a
                // dotted tree key; ProcessNodeExtensions decodes them for display. A.B becomes
                // A&#46;B.
                result.Add(raw.Trim().Replace(".", "&#46;").Replace("/", "&#47;").Replace("\\", "&#92;"));
            }
            
            return result;
        }

        /// <summary>
        /// Order matters: ProcessAllSubNodes creates template ancestors, ProcessNodeExtensions
        /// creates the folder chain whose deepest key equals TreeFullPath, and ProcessLeafNode then
        /// appends the leaf to that key. Without extensions the leaf joins the code's own node, or
        /// creates the key when the template has no title for the code.
        /// </summary>
        protected void ProcessLeafs(Submission submission, IEnumerable<XElement> proccingNodes)
        {
            foreach (XElement registrationDossierDocDetails in proccingNodes)
            {
                XElement codeXml = GetXmlSingleNode(registrationDossierDocDetails, EAEUConstants.DrugRegistrationDocCode);
                if (codeXml == null)
                {
                    continue;
                }
                string codeValue = codeXml.Value;
                string[] codeSplit = codeValue.Split('.');
                string currMod = codeSplit[0].Substring(codeSplit[0].Length - 1);
                if (string.IsNullOrEmpty(codeValue))
                {
                    continue;
                }
                ProcessAllSubNodes(submission, registrationDossierDocDetails, ref codeValue);
                List<string> listTitleExtension = GetTitlesFromExtensionsTag(registrationDossierDocDetails);
                string TreeFullPath = listTitleExtension?.Count > 0 ? codeValue + "." + String.Join(".", listTitleExtension) : codeValue;
                ProcessNodeExtensions(registrationDossierDocDetails, submission, codeValue, "M" + currMod, listTitleExtension);
                ProcessLeafNode(registrationDossierDocDetails, submission, "M" + currMod, TreeFullPath);
            }
        }

        /// <summary>
        /// Creates one folder per extension title, each nested under the previous: code 3.2.S with
        /// titles Site and Lot&amp;#46;1 gives keys "3.2.S.Site" and "3.2.S.Site.Lot&amp;#46;1",
        /// the second shown as Lot.1. A folder with the same decoded title already under a key is
        /// not added twice, so several documents share one folder.
        /// </summary>
        protected virtual void ProcessNodeExtensions(XElement currentNode, Submission submission, string codeValue, string module, List<string> listTitleExtension)
        {
            string treeCodeValue = codeValue;
            foreach (string title in listTitleExtension)
            {
                treeCodeValue = treeCodeValue + "." + title;
                var extensionFolder = new ExtensionFolder(submission)
                {
                    Title = title.Replace("&#46;", ".").Replace("&#47;", "/").Replace("&#92;", "\\"),
                    NodeExtensionTitle = title,
                    TreeParentFullPath = treeCodeValue,
                    Module = module
                };
                var node = submission.AllNodeContent.ContainsKey(treeCodeValue) ? submission.AllNodeContent[treeCodeValue].Where(i => i is ExtensionFolder && (i as ExtensionFolder).Title == extensionFolder.Title).FirstOrDefault() : null;
                if (node == null)
                {
                    if (!submission.AllNodeContent.ContainsKey(treeCodeValue))
                    {
                        AddTreeTitle(submission, treeCodeValue, title);
                        submission.AllNodeContent.Add(treeCodeValue, new List<IContent> { extensionFolder });
                    }
                    else
                    {
                        submission.AllNodeContent[treeCodeValue].Add(extensionFolder);
                    }
                }

            }

        }
        /// <summary>
        /// Adds a template node for a code prefix only when the template has a title for it. A code
        /// containing an underscore is looked up by its last segment with underscores turned to
        /// dots: "1.2.3_4" uses "3.4".
        /// </summary>
        protected void AddNodeToSubmission(Submission submission, string codeValue, string module)
        {
            string tmpCodeValue = codeValue;
            if (tmpCodeValue.Contains("_"))
            {
                tmpCodeValue = tmpCodeValue.Split('.').LastOrDefault()?.Replace('_', '.');
            }
            var moduleTitle = TemplateNodeIdMapping.GetTemplateDescription(tmpCodeValue, _languageCode, EAEUConstants.TemplateNameOutlineTree);
            if (string.IsNullOrEmpty(moduleTitle)) return;
            var subNode = new EAEUNodeContent()
            {
                Name = codeValue,
                TreeParentFullPath = codeValue,
                Title = moduleTitle,
                Module = "M" + module
            };
            if (!submission.AllNodeContent.ContainsKey(codeValue))
            {
                AddTreeTitle(submission, codeValue, subNode.Title);
                submission.AllNodeContent.Add(codeValue, new List<IContent> { subNode });
            }
            else
            {
                submission.AllNodeContent[codeValue].Add(subNode);
            }
        }

        /// <summary>
        /// Marks the submission as EAEU with ICH version 3.2, and uses the version read from the
        /// root namespace for both the DTD and the region version.
        /// </summary>
        protected virtual void ProcessInformation(
            Submission submission, XDocument xmlDocument)
        {

            if (xmlDocument != null)
            {
                XElement xElement = xmlDocument.Root;
                if (xElement != null)
                {
                    var region = new EAEURegion();
                    region.RegionName = "EAEU";
                    region.DTDVersion = GetDtdVersion(xElement);
                    region.RegionVersion = region.DTDVersion;
                    submission.IchVersion = "3.2";
                    submission.RegionInformation = region;
                }
            }
        }

        /// <summary>
        /// Finds details for a search text within the current modules. Only the name match is tied
        /// to the RegistrationDossierDocDetails element name; the exact ID, exact code and
        /// extension title tests are ORed beside it and apply to any root child. The module filter
        /// is then applied to all results.
        /// </summary>
        protected virtual List<XElement> SearchContent(XElement xElement, string contentSearch, Submission submission)
        {
            IEnumerable<XElement> proccingNodes = xElement.Elements().Where(n => (string.Compare(Util.GetXmlNodeName(n), EAEUConstants.RegistrationDossierDocDetails) == 0 && n.Elements().Any(c => GetLeafByName(c, contentSearch)))
            || n.Elements().Any(c => IsCurrrentLeaf(c, contentSearch)) || n.Elements().Any(c => IsCurrrentNode(c, contentSearch)) || IsCurrrentNodeExtension(n, contentSearch)
            );
            proccingNodes = proccingNodes.Where(n => n.Elements().Any(c => IsNodeBelongToCurrentModule(c)));
            return proccingNodes.ToList();
        }

        /// <summary>
        /// Derives the version from the root's xmlns:doc value: the text after the last colon with
        /// every "v" removed, e.g. urn:x:v1.4.0 gives 1.4.0. A missing value or any exception gives
        /// 1.0.0.
        /// </summary>
        protected virtual string GetDtdVersion(XElement xElement)
        {
            string dtdVersion = string.Empty;
            try
            {
                if (xElement != null)
                {
                    dtdVersion = Util.GetAttributeValueInXmlNode(xElement, "xmlns:doc");
                }
                if (string.IsNullOrEmpty(dtdVersion))
                {
                    return "1.0.0";
                }
                dtdVersion = dtdVersion.Split(':').LastOrDefault().Replace("v", "");
                return dtdVersion;
            }
            catch (Exception)
            {
                return "1.0.0";
            }
        }
    }
}

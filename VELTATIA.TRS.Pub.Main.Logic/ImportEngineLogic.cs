/*
 * Turns the nodes of an import XML tree into publication-tree nodes and database records, and
 * picks the import path for a file. CreatePubNode reads each element's "type" attribute and hands
 * it to one of the Create...Node builders. Each builder gets a fresh object from an injected
 * factory, copies XML attributes onto it, and asks the IIxp3Common passed in to build any attached
 * document. The region and version helpers hand the actual parsing to the eCTD or Ixp3 logic,
 * chosen by ImportType. Status messages, cancellation checks and cancellability go to the worker
 * process set by AttachWorkerProcess, and are silently skipped while none is attached.
 */
using System;
using System.Xml;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Utility;
using System.IO;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.Data;
using VELTATIA.TRS.Pub.Framework.Interface;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;
using VELTATIA.TRS.WCF.DMS.Domain;
using System.Reflection;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Pub.Main.Interface;
using System.Linq;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using IImportEctdLogic = VELTATIA.TRS.Pub.Main.Interface.IImportEctdLogic;
using ITrsApplication = VELTATIA.TRS.Common.Package.Interface.ITrsApplication;
using Unity;
using log4net;
using System.Xml.Xsl;

namespace VELTATIA.TRS.Pub.Main.Logic
{
    /// <summary>
    /// Serves both as the import engine and as the helper a worker process talks to. The only
    /// mutable state of its own is the attached worker and the three cached logic objects.
    /// </summary>
    public class ImportEngineLogic : IImportEngineLogic, IWorkerProcessHelper
    {

        #region DI parameterless resolution

        /// <summary>
        /// Holds the result of the first successful factory call, so every later read of
        /// ImportEctdLogic returns the same instance.
        /// </summary>
        private IImportEctdLogic _importEctdLogic;
        [Dependency]
        public Func<IImportEctdLogic> GetImportEctdLogic { get; set; }
        /// <summary>
        /// Resolves lazily on first read. If the factory was never injected, it returns null, and
        /// XmlImport calls below would then fail when they dereference it.
        /// </summary>
        public IImportEctdLogic ImportEctdLogic
        {
            get
            {
                if (_importEctdLogic == null && GetImportEctdLogic != null)
                {
                    _importEctdLogic = GetImportEctdLogic();
                }
                return _importEctdLogic;
            }
        }

        /// <summary>
        /// Cached the same way as _importEctdLogic. Only the Ixp3 and Ixp3Template branches of
        /// ParseImportRegionAndVersion read it.
        /// </summary>
        private IImportIxp3Logic _importIxp3Logic;
        [Dependency]
        public Func<IImportIxp3Logic> GetImportIxp3Logic { get; set; }
        public IImportIxp3Logic ImportIxp3Logic
        {
            get
            {
                if (_importIxp3Logic == null && GetImportIxp3Logic != null)
                {
                    _importIxp3Logic = GetImportIxp3Logic();
                }
                return _importIxp3Logic;
            }
        }

        /// <summary>
        /// Cached the same way as the other lazily resolved logic objects.
        /// </summary>
        private IServiceHelper _serviceHelper;
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        public IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        /// <summary>
        /// Factories from here down are invoked directly by the builder methods, once for each
        /// object they need. The builders set properties on whatever each call returns.
        /// </summary>
        [Dependency]
        public Func<INodeCoverPageNode> GetNodeCoverPageNode { get; set; }

        [Dependency]
        public Func<ITable> CreateTable { get; set; }

        [Dependency]
        public Func<IMasterPage> CreateMasterPage { get; set; }

        [Dependency]
        public Func<string, IMasterPage> CreateMasterPageByName { get; set; }

        [Dependency]
        public Func<ICoverNode> CreateCoverNode { get; set; }

        [Dependency]
        public Func<IPublicationType> CreatePublicationTypeInject { get; set; }

        [Dependency]
        public Func<IProduct> CreateProductInject { get; set; }

        [Dependency]
        public Func<ICategory> CreateCategoryInject { get; set; }

        [Dependency]
        public Func<IStandardDoc> CreateStandardDoc { get; set; }

        [Dependency]
        public Func<ITableContent> CreateTableContent { get; set; }

        [Dependency]
        public Func<ITableNode> GetTableNode { get; set; }

        [Dependency]
        public Func<IOutlineNode> CreateNewOutlineNode { get; set; }

        [Dependency]
        public Func<IDocumentNode> CreateNewDocumentNode { get; set; }

        [Dependency]
        public Func<IPlaceholderNode> CreateNewPlaceholderNode { get; set; }   

        [Dependency]
        public Func<ISlipNode> CreateNewSlipNode { get; set; }

        [Dependency]
        public Func<ITabNode> CreateNewTabNode { get; set; }

        [Dependency]
        public Func<IVolume> Createvolume { get; set; }

        [Dependency]
        public Func<ICoverPage> CreateCoverPage { get; set; }

        [Dependency]
        public Func<IStandardDoc, XmlDocument, IPublication, ImportType, DocImportType, IIxp3Common> CreateIxp3Common { get; set; }

        /// <summary>
        /// GetTrsApplication goes through two lazy layers: this Lazy and the TrsApplication value
        /// inside it. Both are resolved on the first call.
        /// </summary>
        [Dependency]
        public Lazy<EctdApplicationDependency> ApplicationLogic { get; set; }
        #endregion

        
        /// <summary>
        /// Stays null until AttachWorkerProcess is called. Every status, cancellation and
        /// cancellability call checks it first, so the engine also works with no worker attached.
        /// </summary>
        private IWorkerProcess _worker = null;
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        public ITrsApplication GetTrsApplication()
        {
            return ApplicationLogic.Value.TrsApplication.Value;
        }

        #region IImportEngineLogic Members

        public IWorkerProcess AttachedWorkerProcess
        {
            get { return _worker; }
        }

        public void AttachWorkerProcess(IWorkerProcess proc)
        {
            _worker = proc;
        }

        /// <summary>
        /// Unlike the other builders, this one writes to the database before returning: the cover
        /// page is inserted through InsertDb. Its content also comes from CreateDmsRendition rather
        /// than CreateDocument. CreatePubNode calls it only when the element has a documentKey
        /// attribute.
        /// </summary>
        public INodeCoverPageNode CreateCoverPageNode(XmlNode childNode, IIxp3Common ixp3Common)
        {
            var newNodeCoverPageNode = GetNodeCoverPageNode();
            newNodeCoverPageNode.OmitFromTable = childNode.GetAttributeValue<bool>("omitFromTable");
            newNodeCoverPageNode.IsScaleDown = (ScalingType)childNode.GetAttributeValueAsEnum<ScalingType>("isScale");
            newNodeCoverPageNode.ShortTitle = childNode.GetAttributeValue("shortTitle");
            newNodeCoverPageNode.OutputMapping = childNode.GetAttributeValue("outputMapping");
            // bookmarkOptions is read as a number and cast straight to the BookmarkOptions enum.
            newNodeCoverPageNode.BookmarkOptions = (BookmarkOptions)childNode.GetAttributeValue<int>("bookmarkOptions");

            var cpage = CreateCoverPage();
            cpage.CountAsPage = childNode.GetAttributeValue<bool>("countAsPage");
            cpage.Document = ixp3Common.CreateDmsRendition(childNode);
            newNodeCoverPageNode.CoverPage = cpage;

            // CoverPage is the same object as cpage, so this inserts the page that was just filled
            // in.
            newNodeCoverPageNode.CoverPage.InsertDb();
            // Return new cover node that will be added to publication tree
            return newNodeCoverPageNode;
        }

        /// <summary>
        /// Returns null when the element or its attribute collection is missing. The Document may
        /// still come back null from CreateDocument, and CreatePubNode checks for that and rejects
        /// the node.
        /// </summary>
        public IDocumentNode CreateDocumentNode(XmlNode childNode, IIxp3Common ixp3Common)
        {
            if (childNode == null || childNode.Attributes == null) return null;
            var documentNode = CreateNewDocumentNode();
            documentNode.OmitFromTable = childNode.GetAttributeValue<bool>("omitFromTable");
            documentNode.IsScaleDown = (ScalingType)childNode.GetAttributeValueAsEnum<ScalingType>("isScale");
            documentNode.ShortTitle = childNode.GetAttributeValue("shortTitle");
            documentNode.OutputMapping = childNode.GetAttributeValue("outputMapping");
            documentNode.BookmarkOptions = (BookmarkOptions)childNode.GetAttributeValue<int>("bookmarkOptions");
            documentNode.Document = ixp3Common.CreateDocument(childNode);
            return documentNode;
        }

        /// <summary>
        /// Outline nodes carry a Document too, built the same way as for document nodes. This
        /// method returns null only when the element has no attributes.
        /// </summary>
        public IOutlineNode CreateOutlineNode(XmlNode xmlNode, IIxp3Common ixp3Common)
        {
            if (xmlNode.Attributes == null) return null;
            var node = CreateNewOutlineNode();

            node.OmitFromTable = xmlNode.GetAttributeValue<bool>("omitFromTable");
            node.ShortTitle = xmlNode.GetAttributeValue("shortTitle");
            node.OutputMapping = xmlNode.GetAttributeValue("outputMapping");
            node.BookmarkOptions = (BookmarkOptions)xmlNode.GetAttributeValue<int>("bookmarkOptions");
            node.IsScaleDown = (ScalingType)xmlNode.GetAttributeValueAsEnum<ScalingType>("isScale");
            node.Document = ixp3Common.CreateDocument(xmlNode);
            return node;
        }

        /// <summary>
        /// Placeholders read only the table, title and mapping attributes. Scaling and bookmark
        /// options are left as the factory produced them.
        /// </summary>
        public IPlaceholderNode CreatePlaceholderNode(XmlNode childNode, IIxp3Common ixp3Common)
        {
            var placeholderNode = CreateNewPlaceholderNode();
            placeholderNode.OmitFromTable = childNode.GetAttributeValue<bool>("omitFromTable");
            placeholderNode.ShortTitle = childNode.GetAttributeValue("shortTitle");
            placeholderNode.OutputMapping = childNode.GetAttributeValue("outputMapping");
            placeholderNode.Document = ixp3Common.CreateDocument(childNode);
            return placeholderNode;
        }

        /// <summary>
        /// Finds or creates the PublicationType, Product and Category chain named by the pubType,
        /// product and category attributes. Each level is first looked up by name and created only
        /// when missing. New rows are inserted bottom-up: the category first, then the product,
        /// then the publication type. For example, if the category exists but the product does not,
        /// the lookup finds no publication type, CreateProduct finds no product, CreateCategory
        /// returns the existing category, and then the new product and publication type are
        /// inserted in that order.
        /// </summary>
        public void CreatePublicationType(IPublication publication, IStandardDoc standardDoc)
        {
            // If publication type is already defined, return.
            if (publication.PublicationType != null && publication.PublicationType.Product != null && publication.PublicationType.Product.Category != null)
            {
                return;
            }

            var pubType = standardDoc.PublicationNode.GetAttributeValue("pubType");
            var product = standardDoc.PublicationNode.GetAttributeValue("product");
            var category = standardDoc.PublicationNode.GetAttributeValue("category");

            // This factory instance serves only as the entry point for the lookup. A separate
            // instance is created below when a new record is needed.
            var existingPubType = CreatePublicationTypeInject().GetPublicationType(pubType, product, category);

            if (existingPubType == null)
            {
                existingPubType = CreatePublicationTypeInject();
                existingPubType.Name = pubType;
                existingPubType.Product = CreateProduct(standardDoc);

                existingPubType.InsertDb();
            }

            publication.PublicationType = existingPubType;
        }

        /// <summary>
        /// Looks up by product name and category together, so the same product name under a
        /// different category gets its own record.
        /// </summary>
        private IProduct CreateProduct(IStandardDoc standardDoc)
        {
            var name = standardDoc.PublicationNode.GetAttributeValue("product");
            var category = standardDoc.PublicationNode.GetAttributeValue("category");

            var existingProduct = CreateProductInject().GetProduct(name, category);
            if (existingProduct == null)
            {
                existingProduct = CreateProductInject();
                existingProduct.Name = name;
                existingProduct.Category = CreateCategory(standardDoc);

                existingProduct.InsertDb();
            }

            return existingProduct;
        }

        /// <summary>
        /// Matched by name only. An existing category is reused as is, and nothing is written to
        /// the database for it.
        /// </summary>
        private ICategory CreateCategory(IStandardDoc standardDoc)
        {
            var name = standardDoc.PublicationNode.GetAttributeValue("category");
            var existingCategory = CreateCategoryInject().GetCategory(name);
            if (existingCategory == null)
            {
                existingCategory = CreateCategoryInject();
                existingCategory.Name = name;

                existingCategory.InsertDb();
            }

            return existingCategory;
        }

        /// <summary>
        /// Dispatches on the exact, case-sensitive value of the "type" attribute. It returns null
        /// for an unknown or missing type, and for Document or NodeCoverPage elements without a
        /// documentKey. Callers must treat null as "skip this node".
        /// </summary>
        public IPubNode CreatePubNode(XmlNode childNode, IIxp3Common ixp3Common, IPublication publication)
        {
            if (childNode == null || childNode.Attributes == null || childNode.Attributes["type"] == null) return null;
            var type = childNode.Attributes["type"].Value;
            switch (type)
            {
                case "Outline":
                    return CreateOutlineNode(childNode, ixp3Common);
                case "Document":
                    if (childNode.Attributes["documentKey"] == null)
                    {
                        return null;
                    }
                    var docNode = CreateDocumentNode(childNode, ixp3Common);
                    // A document node whose document could not be built is dropped. The user is
                    // told through an error-level status message.
                    if (docNode != null && docNode.Document == null)
                    {
                        UpdateStatus("Document Node does not have a document. This node will not be imported", MessageSeverity.Error);
                        return null;
                    }
                    return docNode;
                case "NodeCoverPage":
                    return childNode.Attributes["documentKey"] == null ? null : CreateCoverPageNode(childNode, ixp3Common);
                case "Placeholder":
                    return CreatePlaceholderNode(childNode, ixp3Common);
                case "Slip":
                    return CreateSlipNode(childNode);
                case "Tab":
                    return CreateTabNode(childNode);
                case "Table":
                    return CreateTableNode(childNode, publication);
                case "Cover":
                    // Cover nodes take nothing from the XML; the factory result is returned as is.
                    return CreateCoverNode();
                default:
                    return null;
            }
        }

        /// <summary>
        /// sheetColor is parsed into the SheetColor enum.
        /// </summary>
        public ISlipNode CreateSlipNode(XmlNode childNode)
        {
            var newSlipSheetNode = CreateNewSlipNode();
            newSlipSheetNode.SlipSheetColor = (SheetColor)childNode.GetAttributeValueAsEnum<SheetColor>("sheetColor");
            newSlipSheetNode.ShortTitle = childNode.GetAttributeValue("shortTitle");
            newSlipSheetNode.OutputMapping = childNode.GetAttributeValue("outputMapping");
            return newSlipSheetNode;
        }

        /// <summary>
        /// Requires an "id" attribute even though its value is not read here. Volume or overall
        /// tables are rejected before any database work. The node is returned only after its
        /// TableContent is linked to an existing publication table with the same TableType and
        /// TableContentType, and that content has been inserted.
        /// </summary>
        public ITableNode CreateTableNode(XmlNode childNode, IPublication publication)
        {
            if (childNode == null || childNode.Attributes == null || childNode.Attributes["id"] == null) return null;
            var tableNode = GetTableNode();
            tableNode.OmitFromTable = childNode.GetAttributeValue<bool>("omitFromTable");
            tableNode.ShortTitle = childNode.GetAttributeValue("shortTitle");
            tableNode.OutputMapping = childNode.GetAttributeValue("outputMapping");

            var newTable = CreateTable();
            var newTableContent = CreateTableContent();

            newTableContent.BookmarkLevels = childNode.GetAttributeValue("table-levels");
            // table-goto-levels is numeric, while table-levels above is kept as the raw string.
            newTableContent.GoToLevel = childNode.GetAttributeValue<int>("table-goto-levels");
            var matchRules = childNode.GetAttributeValue("table-match-rules");
            // Match rules are parsed only when the attribute has text. Otherwise MatchRules keeps
            // the value the factory gave it.
            if (!string.IsNullOrEmpty(matchRules))
            {
                newTableContent.MatchRules = new TableMatchRules(matchRules);
            }
            newTable.TableType = (TableType)childNode.GetAttributeValueAsEnum<TableType>("table-type");
            if (newTable.TableType == TableType.VolumeOrOverallToc)
            {
                UpdateStatus("A volume or overall table node has been encountered.  Volume and overall tables can be added by volumizing the imported publication or get auto-created.", MessageSeverity.Warning);
                return null; //Vol or Overall tables are auto-created and not part of the XML, so return null.
            }
            newTable.TableContentType =
                (TableContentType)childNode.GetAttributeValueAsEnum<TableContentType>("table-content-type");
            // The key is stored exactly as it appears in the XML.
            newTableContent.ReferenceObjectKey = childNode.GetAttributeValue<long>("table-reference-object-key");

            // The lookup runs only when Tables is a TableCollection. If the cast fails, no table
            // is assigned here.
            var pubTables = publication.Tables as TableCollection;
            if (pubTables != null) newTableContent.Table = pubTables.GetSingleTableWithTypes(newTable.TableType, newTable.TableContentType);

            if (newTableContent.Table != null)
            {
                // A failed insert is logged and the node is dropped. The exception is not
                // rethrown, so the import goes on with the next node.
                try
                {
                    newTableContent.InsertDb();
                    tableNode.TableContent = newTableContent;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    return null;
                }
            }
            else
             {
                UpdateStatus("An error has occurred creating table nodes.  Table node might not have been added if table type is no longer available.", MessageSeverity.None);
                 return null;
            }
            return tableNode;
        }

        public ITabNode CreateTabNode(XmlNode childNode)
        {
            var newTabSheetNode = CreateNewTabNode();
            newTabSheetNode.ShortTitle = childNode.GetAttributeValue("shortTitle");
            newTabSheetNode.OutputMapping = childNode.GetAttributeValue("outputMapping");
            return newTabSheetNode;
        }

        /// <summary>
        /// Disposes the attached worker and clears it. Calling this again with nothing attached
        /// does nothing.
        /// </summary>
        public void DetachWorkerProcess()
        {
            if (_worker != null)
                _worker.Dispose();
            _worker = null;
        }

        /// <summary>
        /// Only XmlImport fills region and version. For every other import type, both come back as
        /// empty strings.
        /// </summary>
        public void GetImportRegionAndVersion(ImportType importType, DmsFile dmsFile, out string region, out string version)
        {
            region = string.Empty;
            version = string.Empty;

            switch (importType)
            {
                case ImportType.XmlImport:
                    ImportEctdLogic.GetRegionAndVersion(dmsFile, out region, out version);
                    break;
                case ImportType.IxpImport:
                    break;
                case ImportType.Ixp3Import:
                    break;
                case ImportType.Ixp3Template:
                    break;
            }
        }

        /// <summary>
        /// Unlike GetImportRegionAndVersion, this also parses Ixp3 and Ixp3Template files, through
        /// the Ixp3 logic. XmlImport goes through the index-based parser, and IxpImport leaves both
        /// values empty.
        /// </summary>
        public void ParseImportRegionAndVersion(ImportType importType, DmsFile dmsFile, out string region, out string version)
        {
            region = string.Empty;
            version = string.Empty;

            switch (importType)
            {
                case ImportType.XmlImport:
                    ImportEctdLogic.ParseRegionAndVersionByIndex(dmsFile, out region, out version);
                    break;
                case ImportType.IxpImport:
                    break;
                case ImportType.Ixp3Import:
                case ImportType.Ixp3Template:
                    ImportIxp3Logic.ParseRegionAndVersionByIxp3(dmsFile, out region, out version);
                    break;
            }
        }

        /// <summary>
        /// Because it relies on GetImportRegionAndVersion, only XmlImport can change the
        /// publication's region here. Region and DTD version are set together whenever the region
        /// is non-empty, even if the version is empty.
        /// </summary>
        public void SetPublicationRegion(ImportType importType, DmsFile dmsFile, ref IPublication publication)
        {
            string region;
            string version;

            GetImportRegionAndVersion(importType, dmsFile, out region, out version);

            if (region != string.Empty)
            {
                publication.PubOptions.Region = region;
                publication.PubOptions.DTDVersion = version;
            }
        }

        /// <summary>
        /// Check the specified DtdVersion and Region from the dmsFile index.xml file against the RegionDtd AvailableDtdVersion collection.
        /// </summary>
        /// <param name="importType"></param>
        /// <param name="dmsFile"></param>
        /// <param name="region"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public bool CheckRegionVersionSupported(ImportType importType, DmsFile dmsFile, out string region, out string version)
        {
            // Returns true whenever region or version is empty. It returns false only when both
            // values are present and neither a region plugin package nor a DTD schema package is
            // found. For example, a pair with no plugin package but with a schema package still
            // passes.
            region = string.Empty;
            version = string.Empty;

            ParseImportRegionAndVersion(importType, dmsFile, out region, out version);

            //If Region is blank then the DTD Version cannot be parsed from the xml file. 
            //The check against the plugins is then done by ParseRegionAndVersionByChecksum method.
            //Thats why we do the check only if the Region is provided.
            //This is important for the Doc Index Load in DocIndex import which in turn calls the ImportEctd.
            //As the ParseRegionAndVersionByIndex returns blank this will cause the Doc Index import to fail.
            if (!string.IsNullOrEmpty(region) && !string.IsNullOrEmpty(version))
            {
                // Try Plugins
                var regionMefPackage = GetTrsApplication().FindRegionMefPackage(region, version);
                if (regionMefPackage == null)
                {
                    // Not a Plugin, try schema file
                    var regionSchemaMefPackage = GetTrsApplication().FindRegionDTDSchemaMefPackage(region, version);
                    if (regionSchemaMefPackage == null)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// This method determine which importer to invoke based on the extension of the dmsFile.
        /// </summary>
        /// <param name="dmsFile"></param>
        /// <param name="publication"></param>
        /// <returns></returns>
        public ImportType GetImportType(DmsFile dmsFile, IPublication publication)
        {
            // The order of the checks matters: index.xml is tested first, and either FullPath or
            // Name can match. For example, a FullPath ending in INDEX.XML is lowercased and gives
            // XmlImport. A name ending in .ixp3 does not end with ".ixp", so it falls through to
            // the Ixp3 test.
            if ((dmsFile.FullPath != null && dmsFile.FullPath.ToLower().EndsWith("index.xml")) || (dmsFile.Name != null && dmsFile.Name.ToLower().EndsWith("index.xml")))
                return ImportType.XmlImport;
            
            if ((dmsFile.FullPath != null && dmsFile.FullPath.ToLower().EndsWith(".ixp")) || (dmsFile.Name != null && dmsFile.Name.EndsWith(".ixp")))
                return ImportType.IxpImport;

            // An Ixp3 file becomes Ixp3Template when the target publication is a template.
            if ((dmsFile.FullPath != null && dmsFile.FullPath.ToLower().EndsWith(".ixp3")) || (dmsFile.Name != null && dmsFile.Name.EndsWith("ixp3")))
                return publication != null && publication.IsTemplate ? ImportType.Ixp3Template : ImportType.Ixp3Import;

            return ImportType.None;
        }

        /// <summary>
        /// DocumentsReferenced and Custom tables point at the publication itself, so they get its
        /// ID. For other tables, the node list after the root is walked, and the first node whose
        /// Tag, converted to long, equals the key gives its ID. For example, key 42 matches a node
        /// tagged "42" with ID 1005 and returns 1005. The result is -1 when there is no match or no
        /// publication.
        /// </summary>
        public long GetNewReferenceObjectKey(long key, TableType type, IPublication publication)
        {
            if ((type == TableType.DocumentsReferenced || type == TableType.Custom) && publication != null)
            {
                return publication.ID;
            }
            if (publication != null)
            {
                for (var nd = publication.RootNode.NextNode; nd != null; nd = nd.NextNode)
                {
                    var oldKey = Convert.ToInt64(nd.Tag);
                    if (key == oldKey)
                    {
                        return nd.ID;
                    }
                }
            }

            // The key was not found, there is no documentnode.that matches the table.
            return -1;
        }



        /// <summary>
        /// For Document nodes, docNodeNumber picks which attribute supplies the number. If the
        /// chosen attribute is missing, the switch breaks and the plain nodeNumber lookup at the
        /// end applies. For example, "File Size" with fileSize="2048" gives "2048", and without
        /// fileSize it gives the nodeNumber value or "". Other node types always use nodeNumber,
        /// with "" when it is absent.
        /// </summary>
        public string GetNodeNumber(XmlNode xmlNode, string docNodeNumber, bool inheritParentNodeNumber)
        {
            if (xmlNode.Attributes == null) return string.Empty;
            if (xmlNode.Attributes["type"] != null && string.CompareOrdinal(xmlNode.Attributes["type"].Value, "Document") == 0)
            {
                switch (docNodeNumber)
                {
                    case "Creation Time":
                        if (xmlNode.Attributes["createDate"] != null)
                        {
                            return xmlNode.Attributes["createDate"].Value;
                        }
                        break;
                    case "File Name":
                        if (xmlNode.Attributes["fileName"] != null)
                        {
                            return xmlNode.Attributes["fileName"].Value;
                        }
                        break;
                    case "File Extension":
                        if (xmlNode.Attributes["fileExt"] != null)
                        {
                            return xmlNode.Attributes["fileExt"].Value;
                        }
                        break;
                    case "File Size":
                        if (xmlNode.Attributes["fileSize"] != null)
                        {
                            return xmlNode.Attributes["fileSize"].Value;
                        }
                        break;
                    case "Last Update Time":
                        if (xmlNode.Attributes["updateDate"] != null)
                        {
                            return xmlNode.Attributes["updateDate"].Value;
                        }
                        break;
                    default:
                        // The default case covers any other strategy name. An empty or missing
                        // nodeNumber can be inherited from the parent element, but only when
                        // inheritParentNodeNumber is true.
                        if (xmlNode.Attributes["nodeNumber"] == null || xmlNode.Attributes["nodeNumber"].Value == string.Empty)
                        {
                            if (xmlNode.ParentNode != null && xmlNode.ParentNode.Attributes != null && xmlNode.ParentNode != null  && inheritParentNodeNumber && xmlNode.ParentNode.Attributes["nodeNumber"] != null)
                            {
                                // A parent value made only of whitespace counts as empty and gives
                                // "". Any other parent value is returned untrimmed.
                                return xmlNode.ParentNode.Attributes["nodeNumber"].Value.Trim() != string.Empty ? xmlNode.ParentNode.Attributes["nodeNumber"].Value : "";
                            }
                            return "";
                        }
                        return xmlNode.Attributes["nodeNumber"].Value;
                }
            }
            if (xmlNode.Attributes["nodeNumber"] == null) return "";
            return xmlNode.Attributes["nodeNumber"].Value;
        }


        // This method is used to determine the outline node title or the document node title based 
        // on the Node title strategy and the pdf title strategy. This determination is not based on actual title being imported
        // from the xml that is usually stored in "title" attribute, it allows the user to 
        // determine the node title from other attribute fields. 
        public string GetNodeTitle(XmlNode xmlNode, string outlineTitle, bool usePdfTitles, string docTitle)
        {
            // With no attributes at all there is nothing to read, so the title is empty.
            if (xmlNode.Attributes == null) return string.Empty;

            var nodeType = xmlNode.Attributes["type"].Value;
            // sets the node titleattribute based on options selected in the IMPORT OPTIONS dialog box. 
            // When the heading type is used, it does not use the title attribute.
            var attributeName = "title";
            // Strategy names that match none of the cases below, and node types other than Outline
            // and Document, keep the default "title" attribute.
            switch (nodeType)
            {
                case "Outline":
                    switch (outlineTitle)
                    {
                        case "Creation Time":
                            attributeName = "createDate";
                            break;
                        case "Folder Name":
                            attributeName = "folderName";
                            break;
                        case "Last Update Time":
                            attributeName = "updateDate";
                            break;
                    }
                    break;
                case "Document":
                    switch (docTitle)
                    {
                        case "Creation Time":
                            attributeName = "createDate";
                            break;
                        case "File Name":
                            attributeName = "fileName";
                            break;
                        case "File Extension":
                            attributeName = "fileExt";
                            break;
                        case "File Size":
                            attributeName = "fileSize";
                            break;
                        case "Last Update Time":
                            attributeName = "updateDate";
                            break;
                    }
                    break;
            }

            // For Document nodes, a non-empty pdfTitle takes precedence over every strategy when
            // PDF titles are enabled.
            if (usePdfTitles && nodeType == "Document")
            {
                var nodepdfTitle = xmlNode.Attributes["pdfTitle"];
                if (nodepdfTitle != null && !string.IsNullOrEmpty(nodepdfTitle.Value))
                {
                    return nodepdfTitle.Value;
                }
            }
            // The fallback order is the attribute chosen by the strategy, then "title", then an
            // empty string. For example, the "Folder Name" outline strategy on an element without
            // folderName returns its title.
            var nodeTitle = xmlNode.Attributes[attributeName];
            var nodetitle = xmlNode.Attributes["title"];
            return (nodeTitle != null && !string.IsNullOrEmpty(nodeTitle.Value)) ? nodeTitle.Value : ((nodetitle != null && !string.IsNullOrEmpty(nodetitle.Value)) ? nodetitle.Value : string.Empty);
        }

        /// <summary>
        /// When no worker is attached, no check is made.
        /// </summary>
        public void HandleProcessCancellation()
        {
            if (AttachedWorkerProcess != null)
                AttachedWorkerProcess.CheckCancellationFlag();
        }

        /// <summary>
        /// Sets each table's back-reference to the publication and writes the table with UpdateDb.
        /// The loop makes one database update per table.
        /// </summary>
        public void ImportTablesForImportedPublication(IPublication publication)
        {
            foreach (ITable table in publication.Tables)
            {
                table.Publication = publication;
                table.UpdateDb();
            }
        }

        /// <summary>
        /// Forwarded to the attached worker, and ignored when there is none.
        /// </summary>
        public void SetProcessCancellable(bool isCancellable, bool showMessage)
        {
            if (AttachedWorkerProcess != null)
                AttachedWorkerProcess.SetCancellable(isCancellable, showMessage);
        }

        /// <summary>
        /// Builders call this to report skipped nodes. Messages are dropped when no worker is
        /// attached.
        /// </summary>
        public void UpdateStatus(string msg, MessageSeverity severity)
        {
            if (AttachedWorkerProcess != null)
                AttachedWorkerProcess.SetStatusMessage(msg, severity);
        }

        public string XmlDecode(string input)
        {
            // The input is parsed as an XML fragment under a throwaway element, and only its text
            // is returned. Entity references are decoded and tags are removed: "A &amp; B" gives
            // "A & B", and "<b>x</b>" gives "x". Input that is not well-formed XML throws
            // XmlException.
            var doc = new XmlDocument();
            var el = doc.CreateElement("dm");
            el.InnerXml = input;
            return el.InnerText;
        }

        #endregion
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.ICH.Base.Logic;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.ELNEREN.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Agent.Interface;
using VELTATIA.TRS.eCTD.Core.Base.Exceptions;
using VELTATIA.TRS.eCTD.Core.Base.Model;
using VELTATIA.TRS.eCTD.Core.Base.Xml;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.ICH.Base.Interface.Xml;
using IM32PDrugProduct = VELTATIA.TRS.eCTD.ICH.Base.Interface.Xml.IM32PDrugProduct;
using XmlElement = System.Xml.XmlElement;
using log4net;
using Newtonsoft.Json;
using Unity;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;
using IProduct = VELTATIA.TRS.Common.ICH.Base.Interface.IProduct;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic.Xml
{
    public abstract class IchIndexXmlDocument : IndexXmlDocument, IIchIndexXmlDocument
    {

        #region Constructors

        public IchIndexXmlDocument(IXmlSubmission xmlSubmission) : base(xmlSubmission)
        {
            _xmlSubmission = xmlSubmission;
        }

        public IchIndexXmlDocument(IConfigurationSettings settings, IFile file, VELTATIA.TRS.WCF.DMS.Domain.DocumentType documentType) : base(settings, file, documentType)
        {
        }

        public IchIndexXmlDocument(IXmlSubmission xmlSubmission, IFile file) : base(xmlSubmission, file)
        {
        }

        public IchIndexXmlDocument(IXmlSubmission xmlSubmission, System.Xml.XmlDocument xmlDocument, ISchema schema) : base(xmlSubmission, xmlDocument, schema)
        {
        }

        #endregion Constructors

        public override string Type => "index";

        protected virtual string RegionalElementName => "m1-administrative-information-and-prescribing-information";

        public override string Pattern => "(DD/)*[0-9]{4}/indexDxml#[A-Za-z0-9]*";

        public override string[] StudySections => new string[] { "m4-2", "m5-3" };

        public override string[] FileTagSpecificSections => new string[]
        {
            "ich-m4-2-2-7", "ich-m4-2-3-7", "ich-m4-3", "ich-m5-2", "ich-m5-3-1-4", "ich-m5-3-5-3", "ich-m5-3-5-4", "ich-m5-3-6", "ich-m5-4"
        };

        #region Implements IRegional

        public override ILeafElement RegionalLeafElement
        {
            get
            {
                var xpath = string.Format("//{0}/leaf", RegionalElementName);
                var element = DocumentElement?.SelectSingleElement(xpath);
                if (element == null)
                    throw new RegionalNotFoundException();
                return CreateIchLeaf(element);
            }
        }

        public override string RegionalName
        {
            get
            {
                var regionalName = "ICH";
                var regionMefPackage = CreateAgentApplication().FindRegionMefPackage(Settings.RegionalName, Settings.RegionalDtdVersion);
                var specificTemplate = regionMefPackage?.Configuration?.AppSettings.Settings["SpecificICHTemplate"]?.Value;
                if (specificTemplate != null)
                {
                    regionalName = specificTemplate;
                    // Every template whose name starts with ICH-EAEU collapses to the single
                    // ICH-EAEU name.
                    regionalName = regionalName.StartsWith("ICH-EAEU") ? "ICH-EAEU" : regionalName;
                }
                return regionalName;
            }
        }

        #endregion Implements IRegional

        #region Reference

        public override IXmlElement GetLifeCycleElement(IXmlElement element)
        {
            IXmlElement lcElement = null;
            string href = element.GetAttribute(AttributeName.Href);
            if (href == null)
                return lcElement;
            // The href must have exactly one '#', in the form "path#id". Any other shape returns
            // null. The path is resolved against the parent of this document's folder, so a
            // sibling sequence is reached as "../0001/index.xml#id".
            string[] separatorArr = href.Split('#');
            if (separatorArr.Length == 2)
            {
                IXmlDocument xmlDoc = null;
                try
                {
                    IFilePath filePath = DmsPath.Parent.Combine(separatorArr[0], true, DmsDocumentType, null);
                    if (FileService.Exist(Settings, filePath))
                    {
                        IFile file = FileService.Open(Settings, filePath);
                        xmlDoc = CreateIndexXmldocumentWithDocumentType(Settings, file, DmsDocumentType);
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(exception.ToString(), exception);
                    xmlDoc = null;
                }

                if (xmlDoc != null)
                {
                    string id = separatorArr[1];
                    // The id is placed inside quotes without escaping, so an id that contains an
                    // apostrophe breaks the XPath.
                    lcElement = xmlDoc.DocumentElement.SelectSingleElement("//*[@ID='" + id + "']");
                }
            }
            return lcElement;
        }

        #endregion Reference

        /// <summary>
        /// This returns the first leaf whose xlink:href is not empty. If none exists, it returns
        /// null or the last empty value it read.
        /// </summary>
        protected virtual string GetFirstLeafHref(XmlElement element)
        {
            if (element == null)
                return null;
            XmlNodeList leafNodes = element.SelectNodes(".//leaf");
            string href = null;
            foreach (XmlNode leafNode in leafNodes)
            {
                XmlAttribute nodeattribute = leafNode.Attributes["xlink:href"];
                if (nodeattribute == null)
                    continue;
                href = nodeattribute.Value;
                if (StringHelper.IsNullOrEmpty(href))
                    continue;
                return href;
            }
            return href;
        }

        #region Init Node Attributes

        [Dependency]
        public Func<ITemplateMapping> CreateTemplateMapping { get; set; }

        [Dependency]
        public Func<IDirectory, string, IRendition> CreateDmsRendition { get; set; }

        [Dependency]
        public Func<ITemplateNodeId> CreateTemplateNodeId { get; set; }

        [Dependency]
        public Func<ISubstance> CreateSubstance { get; set; }

        [Dependency]
        public Func<IProduct> ProductService { get; set; }

        [Dependency]
        public Func<IAppendix32A> CreateAppendix32A { get; set; }

        [Dependency]
        public Func<IIndication> CreateIndication { get; set; }

        [Dependency]
        public Func<INovelExcipient> CreateNovelExcipient { get; set; }

        [Dependency]
        public Func<string, string, INovelExcipient> CreateNovelExcipientWithTwoParams { get; set; }

        [Dependency]
        public Func<IAttributeNames> CreateAttributeNames { get; set; }

        [Dependency]
        public Func<IXmlElement, IIchLeaf> CreateIchLeaf { get; set; }

        [Dependency]
        public Func<string, string, IIndication> CreateIndication2Param { get; set; }

        [Dependency]
        public Func<XmlElement, string, Func<XmlElement, string>, IM32PDrugProduct> CreateM32PDrugProduct { get; set; }

        [Dependency]
        public Func<ILogMessages> CreateLogMessages { get; set; }

        [Dependency]
        public Func<LogMessage, ILogEntry> CreateLogEntry { get; set; }

        [Dependency]
        public Func<IAgentApplication> CreateAgentApplication { get; set; }

        [Dependency]
        public Func<IConfigurationSettings, IFile, VELTATIA.TRS.WCF.DMS.Domain.DocumentType, IIchIndexXmlDocument> CreateIndexXmldocumentWithDocumentType { get; set; }

        #endregion Init Node Attributes

        #region Ihcl Metadata

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private ITemplateMapping TemplateMappingService => CreateTemplateMapping();

        private readonly IXmlSubmission _xmlSubmission;
        private bool _initIchMetadata = false;

        private SubstanceCollection _substances;
        private ProductCollection _products;
        private IAppendix32A[] _appendix32as;
        private IIndication[] _indications;
        private INovelExcipient[] _novelExcipients;

        private Exception _exception = null;

        private string DtdPath => @"util\dtd\ich-ectd-3-2.dtd";
        private string DtdType => "ICH";

        private bool IsNew32ATemplate { get; }

        private IRendition _dmsRendition = null;
        private IRendition DmsRendition
        {
            get
            {
                if (_dmsRendition == null)
                {
                    if (_dmsFile != null)
                    {
                        var filePath = _dmsFile.LocalCopy.FullName;
                        var fileName = Path.GetFileName(filePath);
                        _dmsRendition = CreateDmsRendition(_dmsFile.Parent, fileName);
                    }
                    else
                    {
                        _dmsRendition = CreateDmsRendition(_xmlSubmission.Directory, "index.xml");
                    }
                }
                return _dmsRendition;
            }
        }

        #endregion Ihcl Metadata

        #region Override Xml Document Methods

        public override void Load()
        {
            try
            {
                string localPath = null;

                if (_dmsFile != null)
                    localPath = _dmsFile.LocalCopy.FullName;
                else
                {
                    // With no DMS file, the submission's index.xml rendition is read instead.
                    localPath = DmsRendition.LocalPath;
                }

                if (localPath != null)
                {
                    using (var xmlReader = new XmlTextReader(localPath))
                    {
                        xmlReader.XmlResolver = Resolver;
                        Handle.Load(xmlReader);
                    }
                }                
            }
            catch (Exception exception)
            {
                // The exception is stored and then rethrown, so callers still see the failure.
                _exception = exception;
                Log.Error(exception);
                throw;
            }
        }

        public override void RemoveEmptyFolder()
        {
            DocumentElement.RemoveEmptyFolder();
        }

        public override void MergeDuplicateNodes()
        {
            try
            {
                // Only the 3.2.A and novel excipient sections are merged. A failure is logged and
                // not rethrown, so loading still goes on.
                MergeDuplicateNodes(CreateAppendix32A().TemplateNodeIds, false);
                MergeDuplicateNodes(CreateNovelExcipient().TemplateNodeIds, false);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        public override void MergeDuplicateNodes(string[] templateNodeIds, bool recur)
        {
            string xpath = null;
            // With no ids, the whole document is merged from the root, level by level. A mapping
            // that yields no element names also gives an empty XPath, and then nothing happens.
            if (templateNodeIds == null || templateNodeIds.Length == 0)
            {
                xpath = "/*";
                recur = true;
            }
            else
            {
                xpath = GetXPath(templateNodeIds);
            }
            if (StringHelper.IsNullOrEmpty(xpath))
                return;
            MergeDuplicateNodes(Handle, xpath, recur);
        }

        public virtual void CheckIchMetadataCombination()
        {
            var validateLogger = Settings.Context.LogManager.GetLogger(typeof(VELTATIA.TRS.eCTD.Validation.Core.Interface.IValidation));
            string[] templateNodeIds = { CreateTemplateNodeId().IchM23S, CreateTemplateNodeId().IchM32S };
            string xpath = GetXPath(templateNodeIds);
            var hndle = Handle;
            XmlNodeList nodes = hndle.SelectNodes(xpath);
            // Each element only reads its own attributes and writes to the logger. Up to ten run
            // at once, so the order of warnings is not fixed.
            Parallel.ForEach(nodes.Cast<XmlElement>().ToArray(), new ParallelOptions { MaxDegreeOfParallelism = 10 }, (element) =>
            {
                // A 2.3.S or 3.2.S section must carry both substance and manufacturer.
                if (!element.HasAttribute(CreateAttributeNames().Substance) || !element.HasAttribute(CreateAttributeNames().Manufacturer))
                {
                    var logEntry = CreateLogEntry(CreateLogMessages().InvalidMetaDataCombination);
                    logEntry.AddArgument("Element Name", element.Name);
                    foreach (XmlAttribute attr in element.Attributes)
                    {
                        logEntry.AddArgument(attr.Name, attr.Value);
                    }
                    validateLogger.Warn(logEntry);
                }
            });
            if (!IsNew32ATemplate)
            {
                templateNodeIds = new string[] { CreateTemplateNodeId().IchM32A1, CreateTemplateNodeId().IchM32A2 };
                xpath = GetXPath(templateNodeIds);
                nodes = hndle.SelectNodes(xpath);
                Parallel.ForEach(nodes.Cast<XmlElement>().ToArray(), new ParallelOptions { MaxDegreeOfParallelism = 10 }, (element) =>
                {
                    Hashtable hashes = new Hashtable();
                    hashes["ProductName"] = element.HasAttribute(CreateAttributeNames().ProductName);
                    hashes["DosageForm"] = element.HasAttribute(CreateAttributeNames().DosageForm);
                    hashes["Manufacturer"] = element.HasAttribute(CreateAttributeNames().Manufacturer);
                    hashes["Substance"] = element.HasAttribute(CreateAttributeNames().Substance);
                    // A section that has both a product attribute and a substance attribute is
                    // reported twice: once with all its attributes and once as an invalid product
                    // combination.
                    if (((bool)hashes["ProductName"] || (bool)hashes["DosageForm"]) && (bool)hashes["Substance"])
                    {
                        var logEntry = CreateLogEntry(CreateLogMessages().InvalidMetaDataCombination);
                        foreach (XmlAttribute attr in element.Attributes)
                        {
                            logEntry.AddArgument(attr.Name, attr.Value);
                        }
                        validateLogger.Warn(logEntry);
                        logEntry = CreateLogEntry(CreateLogMessages().InvalidProductsMetadataCombination);
                        logEntry.AddArgument("Element Name", element.Name);
                        validateLogger.Warn(logEntry);
                    }
                    else if ((bool)hashes["Substance"])
                    {
                        if (!(bool)hashes["Manufacturer"])
                        {
                            var logEntry = CreateLogEntry(CreateLogMessages().InvalidSubstancesMetadataCombination);
                            logEntry.AddArgument("Element Name", element.Name);
                            validateLogger.Warn(logEntry);
                        }
                    }
                    
                    else if (!(bool)hashes["ProductName"] && !(bool)hashes["DosageForm"]
                            && !(bool)hashes["Manufacturer"])
                    {
                        var logEntry = CreateLogEntry(CreateLogMessages().InvalidProductsMetadataCombination);
                        logEntry.AddArgument("Element Name", element.Name);
                        validateLogger.Warn(logEntry);
                    }
                });
            }
        }

        /// <summary>
        /// The metadata is built once and cached. A partial failure leaves the flag false, so the
        /// next access rebuilds everything.
        /// </summary>
        public virtual void InitIchMetadata()
        {
            if (_initIchMetadata)
                return;
            Log.Debug("Init ICH metadata");
            InitSubstances();
            InitProducts();
            InitAppendix32as();

            var appendix32AColection = new Appendix32ACollection();

            foreach (var appendix32A in _appendix32as)
            {
                appendix32AColection.Add(appendix32A);
            }

            // Every substance and product is turned into an appendix entry. Where a matching entry
            // already exists from the 3.2.A sections, only its substance or product link is set.
            var substances = _substances.ToArray();
            foreach (var substance in substances)
            {
                var appendix32A = CreateAppendix32A();
                appendix32A.Initialize(null, substance.Name, null, null, substance.Manufacturer, null, null);
                appendix32A.ParentXmlElement = substance.Tag as XmlElement;
                appendix32A.SubstanceObject = substance;
                var existingAppendix32A = appendix32AColection.Select(appendix32A);
                if (existingAppendix32A == null)
                    appendix32AColection.Add(appendix32A);
                else
                    existingAppendix32A.SubstanceObject = substance;
            }
            var products = _products.ToArray();
            foreach (var product in products)
            {
                var appendix32A = CreateAppendix32A();
                appendix32A.Initialize(product.Name, null, product.DosageForm, product.DosageStrength, product.Manufacturer, null, null);
                appendix32A.ParentXmlElement = product.Tag as XmlElement;
                appendix32A.ProductObject = product;
                var existingAppendix32A = appendix32AColection.Select(appendix32A);
                if (existingAppendix32A == null)
                    appendix32AColection.Add(appendix32A);
                else
                {
                    appendix32A = existingAppendix32A;
                    // A matching appendix that is already linked to a substance keeps that link
                    // and does not also get the product.
                    if (appendix32A.SubstanceObject == null) appendix32A.ProductObject = product;
                }
            }
            _appendix32as = appendix32AColection.ToArray();
            // The indication and novel excipient steps run last. The novel excipient step rewrites
            // section grouping in the document.
            InitIndications();
            InitNovelExcipients();

            _initIchMetadata = true;
            Log.Debug("Init ICH metadata successfully");
        }

        public override ISchema Schema
        {
            get
            {
                if (_schema == null)
                {
                    var documentType = Handle?.DocumentType;
                    _schema = documentType == null
                        ? null
                        : GetSchemaService().CreateInstance(documentType, SchemaVersion);

                    // If no document type is present or it is not known, the ICH schema is used,
                    // so the Schema property always resolves when the service supports ICH.
                    if (_schema == null)
                    {
                        //use ICH dtd even no document type found
                        _schema = GetSchemaService().CreateInstance("ICH", SchemaVersion);
                    }
                }
                return _schema;
            }
        }

        public override IElnerenElement[] ElnerenElements
        {
            get
            {
                if (_elnerenElements == null)
                {
                    var elnerenMefPackage = CreateAgentApplication().FindElnerenMefPackage(Settings.ElnerenDtdVersion) as VELTATIA.TRS.Common.ELNEREN.Package.Interface.IServerMefPackage;

                    if (elnerenMefPackage != null)
                    {
                        _elnerenElements = elnerenMefPackage.XmlServices.GetElnerenElements(this).ToArray();
                    }
                }
                return _elnerenElements;
            }
        }

        #endregion Override Xml Document Methods

        #region IModuleDocument interface

        public IEnumerable<ISubstance> Substances
        {
            get
            {
                InitIchMetadata();
                return _substances.ToArray();
            }
        }

        public IEnumerable<IProduct> Products
        {
            get
            {
                InitIchMetadata();
                return _products.ToArray();
            }
        }

        public IEnumerable<IAppendix32A> Appendix32As
        {
            get
            {
                InitIchMetadata();
                return _appendix32as;
            }
        }

        public IEnumerable<IIndication> Indications
        {
            get
            {
                InitIchMetadata();
                return _indications;
            }
        }

        public IEnumerable<INovelExcipient> NovelExcipients
        {
            get
            {
                InitIchMetadata();
                return _novelExcipients;
            }
        }

        #endregion IModuleDocument interface

        protected virtual string GetXPath(IEnumerable<string> templateNodeIds)
        {
            return GetXPath(templateNodeIds, false, false);
        }

        public override string Checksum
        {
            get
            {
                IFile filemd5 = null;

                try
                {
                    filemd5 = FileService.Open(Settings, Md5TextPath);
                    if (filemd5 != null)
                    {
                        // Checksum trims the stored text, while OriginalChecksum returns it
                        // unchanged. The temporary file is purged in both cases, even when reading
                        // fails.
                        return filemd5.LocalCopy.Text?.Trim();
                    }
                    return null;
                }
                finally
                {
                    filemd5?.Purge();
                }
            }
        }

        public override string OriginalChecksum
        {
            get
            {
                IFile filemd5 = null;

                try
                {
                    filemd5 = FileService.Open(Settings, Md5TextPath);
                    if (filemd5 != null)
                    {
                        return filemd5.LocalCopy.Text;
                    }
                    return null;
                }
                finally
                {
                    filemd5?.Purge();
                }
            }
        }

        protected virtual string GetXPath(IEnumerable<string> templateNodeIds, bool isLeaf, bool isLeafSearch)
        {
            var elementNames = GetMappingElementNames(templateNodeIds);

            var result = new List<string>(elementNames.Count);
            foreach (var item in elementNames)
                result.Add(GetXPath(item, isLeaf, isLeafSearch));

            // Each mapped element becomes one XPath branch, joined into a union. Ids with no
            // mapping are skipped, so all ids unmapped gives an empty string.
            return string.Join("|", result);
        }

        protected virtual List<string> GetMappingElementNames(IEnumerable<string> templateNodeIds)
        {
            var dtdVersion = Schema.DtdVersion;
            var names = new List<string>();
            foreach (var id in templateNodeIds)
            {
                var name = TemplateMappingService.GetMappedElement(DtdType, dtdVersion, id);
                if (!string.IsNullOrEmpty(name))
                    names.Add(name);
                else
                {
                    Log.DebugFormat("Can'f find the template mapping which DtdType '{0}', DtdVersion '{1}' and Id '{2}'", DtdType, dtdVersion, id);
                }
            }
            return names;
        }

        private void MergeDuplicateNodes(XmlNode parent, string xpath, bool recur)
        {
            XmlNodeList nodes = parent.SelectNodes(xpath);
            var duplicaterNodes = new List<XmlNode>();
            foreach (XmlNode node in nodes)
            {
                duplicaterNodes.Add(node);
            }
            // The matched nodes are first copied into a list because merging removes nodes from
            // the document. Removed nodes have a null ParentNode and are skipped.
            foreach (XmlNode node in duplicaterNodes)
            {
                if (node.ParentNode == null)
                    continue;
                XmlNode duplicateNode = FindDuplicatedXmlNode(node, true);
                // All children of each duplicate are moved into the first node, then the duplicate
                // is removed. This repeats until no duplicate remains, so the children end up in
                // document order, duplicate by duplicate.
                while (duplicateNode != null)
                {
                    List<XmlNode> duplicateChildNodes = new List<XmlNode>();
                    foreach (XmlNode duplicateNodeChildNode in duplicateNode.ChildNodes)
                    {
                        duplicateChildNodes.Add(duplicateNodeChildNode);
                    }
                    foreach (XmlNode duplicateChildNode in duplicateChildNodes)
                    {
                        node.AppendChild(duplicateChildNode);
                    }
                    duplicateNode.ParentNode.RemoveChild(duplicateNode);
                    duplicateNode = FindDuplicatedXmlNode(node, true);
                }
                if (recur)
                {
                    MergeDuplicateNodes(node, "./*", true);
                }
                // The query is run again after each merge. Once fewer than two matches remain,
                // nothing more can be merged.
                nodes = parent.SelectNodes(xpath);
                if (nodes != null && nodes.Count < 2)
                {
                    break;
                }
            }
        }

        protected virtual void InitSubstances()
        {
            var substances = new SubstanceCollection();
            // The 3.2.A ids are taken out of the substance and product queries. Those sections are
            // read as appendix entries instead, so keeping them would list them twice.
            var ids = new List<string>(CreateSubstance().TemplateNodeIds);
            ids.Remove(CreateTemplateNodeId().IchM32A1);
            ids.Remove(CreateTemplateNodeId().IchM32A2);
            var xpath = GetXPath(ids.ToArray());
            try
            {
                var nodes = Handle.SelectNodes(xpath);
                foreach (XmlElement node in nodes)
                {
                    if (!node.HasAttribute(CreateAttributeNames().Substance)) continue;
                    var name = node.GetAttribute(CreateAttributeNames().Substance);
                    var manufacturer = node.HasAttribute(CreateAttributeNames().Manufacturer)
                        ? node.GetAttribute(CreateAttributeNames().Manufacturer)
                        : null;
                    var href = GetFirstLeafHref(node);
                    var folderName = CreateSubstance().GetFolderNameByHref(href);

                    var substance = CreateSubstance();
                    substance.Initialize(name, manufacturer, folderName, null);
                    substance.Tag = node;

                    substances.Add(substance);
                }
            }
            catch (Exception exception)
            {
                Log.Error("XPath: " + xpath, exception);
                throw;
            }
            _substances = substances;
        }

        protected virtual void InitProducts()
        {
            var products = new ProductCollection();
            var ids = new List<string>(ProductService().TemplateNodeIds);
            ids.Remove(CreateTemplateNodeId().IchM32A1);
            ids.Remove(CreateTemplateNodeId().IchM32A2);
            var xpath = GetXPath(ids.ToArray());
            var nodes = Handle.SelectNodes(xpath);
            foreach (XmlElement node in nodes)
            {
                if (!IsProduct(node)) continue;

                var manufacturer = node.HasAttribute(CreateAttributeNames().Manufacturer) ? node.GetAttribute(CreateAttributeNames().Manufacturer) : null;
                var substance = node.HasAttribute(CreateAttributeNames().Substance) ? node.GetAttribute(CreateAttributeNames().Substance) : null;
                var dosageForm = node.HasAttribute(CreateAttributeNames().DosageForm) ? node.GetAttribute(CreateAttributeNames().DosageForm) : null;
                var productName = node.HasAttribute(CreateAttributeNames().ProductName) ? node.GetAttribute(CreateAttributeNames().ProductName) : null;
                var href = GetFirstLeafHref(node);
                var folderName = ProductService().GetFolderNameByHref(href);

                var m32pDrugProduct = CreateM32PDrugProduct(node, folderName ?? string.Empty, GetFirstLeafHref);
                var productInfo = m32pDrugProduct.IsValid ? m32pDrugProduct.Excipients : new IExcipient[0];

                var product = ProductService();
                product.Initialize(productName, dosageForm, null, manufacturer, substance, folderName, productInfo);
                product.Tag = node;

                products.Add(product);
            }
            _products = products;
        }

        protected virtual void InitAppendix32as()
        {
            var appendixes = new Appendix32ACollection();
            var ids = new List<string>(CreateAppendix32A().TemplateNodeIds);
            var xpath = GetXPath(ids);
            var nodes = Handle.SelectNodes(xpath);
            foreach (XmlElement node in nodes)
            {
                var productName = node.HasAttribute(CreateAttributeNames().ProductName) ? node.GetAttribute(CreateAttributeNames().ProductName) : null;
                var substance = node.HasAttribute(CreateAttributeNames().Substance) ? node.GetAttribute(CreateAttributeNames().Substance) : null;
                var dosageForm = node.HasAttribute(CreateAttributeNames().DosageForm) ? node.GetAttribute(CreateAttributeNames().DosageForm) : null;
                var manufacturer = node.HasAttribute(CreateAttributeNames().Manufacturer) ? node.GetAttribute(CreateAttributeNames().Manufacturer) : null;
                var href = GetFirstLeafHref(node);
                var folderName = CreateAppendix32A().GetFolderNameByHref(href);
                var appendix = CreateAppendix32A();
                appendix.Initialize(productName, substance, dosageForm, null, manufacturer, folderName, null);
                appendix.ParentXmlElement = node;
                appendixes.Add(appendix);
            }
            _appendix32as = appendixes.ToArray();
        }

        protected virtual void InitIndications()
        {
            var names = new List<string>();
            var indications = new List<IIndication>();
            var xpath = GetXPath(CreateIndication().TemplateNodeIds);
            var nodes = Handle.SelectNodes(xpath);
            foreach (XmlElement node in nodes)
            {
                var name = node.GetAttribute(CreateAttributeNames().Indication) ?? string.Empty;
                var href = GetFirstLeafHref(node);
                var folderName = CreateIndication().GetFolderNameByHref(href);
                var indication = CreateIndication2Param(name, folderName ?? string.Empty);
                // Indications are de-duplicated by name in the same way: first position wins, and
                // an entry gains a folder if a later duplicate has one. A missing attribute gives
                // an empty name, so all unnamed indications collapse into one entry.
                var index = names.IndexOf(name);
                if (index >= 0)
                {
                    var current = indications[index];
                    if (StringHelper.IsNullOrEmpty(current.FolderName) && !StringHelper.IsNullOrEmpty(indication.FolderName))
                    {
                        indications.Remove(current);
                        indications.Insert(index, indication);
                    }
                }
                else
                {
                    names.Add(name);
                    indications.Add(indication);
                }
            }
            _indications = indications.ToArray();
        }

        private void InitNovelExcipients()
        {
            var names = new List<string>();
            var novelExcipients = new List<INovelExcipient>();
            var xpath = GetXPath(CreateNovelExcipient().TemplateNodeIds, true, true);
            var nodes = Handle.SelectNodes(xpath);
            foreach (XmlElement node in nodes)
            {
                IXmlElement element = GetXmlElement(node);
                var ichLeaf = CreateIchLeaf(element);
                var property = ichLeaf.GetNovelExcipient();
                string name = string.Empty;
                if (property != null)
                {
                    name = property.Value;
                }
                else
                {
                    // A leaf that has no novel excipient property of its own is taken as a delete
                    // operation. Its name is then read from the earlier sequence element that it
                    // refers to.
                    var operation = element.GetAttribute(AttributeName.Operation);
                    if (StringHelper.Equals(operation, "delete", true, true, true))
                    {
                        IXmlElement lcElement = GetLifeCycleElement(element);
                        if (lcElement != null)
                        {
                            IIchLeaf lcIchLeaf = CreateIchLeaf(lcElement);
                            property = lcIchLeaf.GetNovelExcipient();
                            if (property != null)
                            {
                                name = property.Value;
                            }
                        }
                        else
                        {
                            // Lifecycle reference doesn't work, derive the novel excipient from the documentDescription attribute
                            var docDescString = element.GetAttribute("documentDescription");

                            if (docDescString != null)
                            {
                                var alternateName = JsonConvert.DeserializeObject<EAEUProperties[]>(docDescString)
                                    .Where(p => p.AttKindName == "Novel Excipient" && p.AttKindEnumCode == "99")
                                    .FirstOrDefault();

                                name = !string.IsNullOrEmpty(alternateName?.AttEnumText)
                                    ? alternateName?.AttEnumText
                                    : name;
                            }
                        }
                    }
                }
                // A null name is mapped to an empty string, so all unnamed leaves share one entry
                // in the de-duplication list.
                if (name == null)
                    name = string.Empty;
                var folderName = name;
                var novelExcipient = CreateNovelExcipientWithTwoParams(name, folderName);
                // Duplicate names keep their first position. The stored entry is swapped out only
                // when the existing one has no folder and the new one has one.
                var index = names.IndexOf(name);
                if (index >= 0)
                {
                    var current = novelExcipients[index];
                    if (current != null && StringHelper.IsNullOrEmpty(current.FolderName) && !StringHelper.IsNullOrEmpty(novelExcipient.FolderName))
                    {
                        novelExcipients.Remove(current);
                        novelExcipients.Insert(index, novelExcipient);
                    }
                }
                else
                {
                    names.Add(name);
                    novelExcipients.Add(novelExcipient);
                }

                XmlNode statusNode = node;
                XmlNode statusNodeParent = node.ParentNode;
                // The loop climbs past any wrapping node-extension elements, so the regrouping
                // below works on the outermost extension, or the leaf itself, and on its real
                // section parent. Without it, the novel excipient attribute would be set on an
                // extension node and not on the section.
                while (statusNodeParent != null && new MetadataVariable().NodeExtension.Equals(statusNodeParent.Name))
                {
                    statusNode = statusNodeParent;
                    statusNodeParent = statusNode.ParentNode;
                }
                // The parent must itself have a parent, because a new sibling section may need to
                // be appended there. An empty name never changes grouping.
                if (statusNodeParent != null && statusNodeParent.ParentNode != null && !StringHelper.IsNullOrEmpty(name))
                {
                    XmlAttribute existExcipients = null;
                    if (statusNodeParent.Attributes != null)
                    {
                        existExcipients = statusNodeParent.Attributes[CreateAttributeNames().NovelExcipient];
                    }
                    // The first named leaf seen under a section gives the section its excipient
                    // attribute. Later leaves with another name are split off below.
                    if (existExcipients == null)
                    {
                        XmlNode attr = Handle.CreateNode(XmlNodeType.Attribute, CreateAttributeNames().NovelExcipient, statusNodeParent.NamespaceURI);
                        attr.Value = name;
                        statusNodeParent.Attributes?.SetNamedItem(attr);
                    }
                    else if (!name.Equals(existExcipients.Value))
                    {
                        string nak = CreateAttributeNames().NovelExcipient;
                        // The name is turned into an XPath literal before it is placed in the
                        // query. This keeps a name such as O'Brien from ending the string early.
                        String findxpath = string.Format("../{0}[@{1}={2}]", statusNodeParent.Name, nak, ToXPathLiteral(name));
                        XmlNode findnode = statusNodeParent.SelectSingleNode(findxpath);
                        if (findnode != null)
                        {
                            findnode.AppendChild(statusNode);
                        }
                        else
                        {
                            XmlNode newnode = Handle.CreateNode(XmlNodeType.Element, statusNodeParent.Name, statusNodeParent.NamespaceURI);
                            statusNodeParent.ParentNode.AppendChild(newnode);
                            newnode.AppendChild(statusNode);
                            XmlNode attr = Handle.CreateNode(XmlNodeType.Attribute, CreateAttributeNames().NovelExcipient, newnode.NamespaceURI);
                            attr.Value = name;
                            newnode.Attributes?.SetNamedItem(attr);
                        }
                    }
                }
            }
            _novelExcipients = novelExcipients.ToArray();
        }

        private static string ToXPathLiteral(string value)
        {
            if (!value.Contains("'"))
                return "'" + value + "'";
            if (!value.Contains("\""))
                return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        private bool IsProduct(XmlElement element)
        {
            return ProductService().IsProduct(element.HasAttribute(CreateAttributeNames().Substance), element.HasAttribute(CreateAttributeNames().DosageForm), false,
                            element.HasAttribute(CreateAttributeNames().ProductName), element.HasAttribute(CreateAttributeNames().Manufacturer));
        }

        public string TypeICH
        {
            get
            {
                return _typeICH;
            }
            set
            {
                _typeICH = value;
            }
        }

        private string _typeICH;
    }
}

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Base.Import;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Import;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using Unity;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;
using INodeGroup = VELTATIA.TRS.Common.Core.Interface.INodeGroup;
using IAgentApplication = VELTATIA.TRS.eCTD.Agent.Interface.IAgentApplication;
using IFolder = VELTATIA.TRS.eCTD.Core.Interface.Xml.IFolder;
using IProduct = VELTATIA.TRS.Common.ICH.Base.Interface.IProduct;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    public abstract class Import : BaseImport, Interface.IImport
    {
        protected const string DosageFormSeparator = "&&DFDSSEP&&";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<IIndication> IndicationMetadataService { get; set; }

        [Dependency]
        public Func<INovelExcipient> NovelExcipientMetadataService { get; set; }

        [Dependency]
        public Func<IAppendix32A> Appendix32AMetadataService { get; set; }

        [Dependency]
        public Func<IProduct> ProductMetadataService { get; set; }

        [Dependency]
        public Func<ISubstance> SubstanceMetadataService { get; set; }

        [Dependency]
        public Func<IRegional, ILeafElement, Core.Interface.Import.ILeaf> CreateImportLeaf { get; set; }

        [Dependency]
        public Func<ISubmissionBase, INodeGroup, IRegional> CreateRegional { get; set; }

        [Dependency]
        public Lazy<IXmlServices> CreateXmlService { get; set; }

        [Dependency]
        public Func<IXmlSubmission, XmlDocument, ISchema, Interface.Xml.IIchIndexXmlDocument> CreateIndexXmlDocument3ParamsWithSchema { get; set; }

        [Dependency]
        public Func<IAttributeNames> CreateAttributeNames { get; set; }

        [Dependency]
        public Func<IXmlElement, ILeafElement> CreateLeafElementInstance { get; set; }

        [Dependency]
        public Func<IFolder> CreateXmlFolder { get; set; }

        [Dependency]
        public Func<IXmlDocument, XmlElement, IXmlElement> CreateXmlElementInstance { get; set; }

        [Dependency]
        public Lazy<IFolder> FolderService { get; set; }

        [Dependency]
        public Func<IXmlElement, ILeafElement> CreateLeafElement { get; set; }

        [Dependency]
        public Lazy<IAgentApplication> CreateAgentApplication { get; set; }

        [Dependency]
        public Func<IMetaData> GetMetaData { get; set; }

        [Dependency]
        public Func<IObjectGenerator> CreateObjectGenerator { get; set; }

        [Dependency]
        public Func<WCF.DB.Repository.Interface.IDBLeafNodeRepository> LeafNodeFunc { get; set; }


        /// <summary>
        /// The generator is created on first use and reused. It stays null if no factory is
        /// injected.
        /// </summary>
        protected IObjectGenerator ObjectGenerator
        {
            get
            {
                if (_objectGenerator == null && CreateObjectGenerator != null)
                {
                    _objectGenerator = CreateObjectGenerator();
                }
                return _objectGenerator;
            }
        }

        [Dependency]
        public Func<IFile> GetFileService { get; set; }
        [Dependency]
        public Func<string, IFilePath> CreateFilePathWith1Params { get; set; }
        private List<IEctdTemplate> ichNodeGroupTemplate = new List<IEctdTemplate>();
        private List<Dictionary<string, string>> listEaeuProperties = new List<Dictionary<string, string>>();
        private const string OperationAtributeSelector = "hcsdo:OperationAtribute";
        private List<Dictionary<string, string>> listEaeuPropertiesMetaData = new List<Dictionary<string, string>>();

        protected Import(IImportApplication application, IXmlSubmission xmlSubmission)
            : base(application, xmlSubmission)
        {
        }

        private Interface.Xml.IIchIndexXmlDocument IchIndexXmlDocument => IndexXmlDocument as Interface.Xml.IIchIndexXmlDocument;

        protected virtual IXmlDocument IndexXmlDocument => ImportSettings.IndexXmlDocument;

        public override void SaveMetadata()
        {
            Log.Debug("Import ICH Metadata");

            // Substances are created first and indications last. The first failure is logged and
            // rethrown, so later metadata is not created.
            try
            {
                CreateSubstances();
                CreateProducts();
                CreateAppendix32AMetadata();
                CreateNovelExcipients();
                CreateIndications();
            }
            catch (Exception exception)
            {
                Log.Error(exception.Message, exception);
                throw;
            }

            Log.Debug("Import ICH metadata successfully");
        }

        public override void SaveReference()
        {
            base.SaveReference();
        }

        public override IEnumerable<Core.Interface.Import.ILeaf> Leaves
        {
            get
            {
                // The list is built once and cached. Later changes to the index do not show up.
                if (_leafs != null)
                {
                    return _leafs;
                }

                _leafs = new List<Core.Interface.Import.ILeaf>();
                var index = ImportSettings.IndexXmlDocument;
                if (index == null)
                {
                    return _leafs;
                }

                var leafs = index.LeafElements;
                var regional = CreateRegional(this, Handle.IchNodeGroup);
                foreach (var leaf in leafs)
                {
                    var isCurrent = false;
                    // A leaf whose IsCurrent throws counts as not current. It is reported only for
                    // cumulative submissions, where currency decides inclusion.
                    try
                    {
                        isCurrent = leaf.IsCurrent;
                    }
                    catch (Exception e)
                    {
                        if (ImportSettings.IsCumulativeSubmission)
                        {
                            var expression = "Error.Import.Elneren.Failed.2";
                            var message = ImportSettings.Logger.HandleMessageException("Leaves", e);
                            var param = new object[] { leaf.Id, message };
                            ImportSettings.Logger.ImportError(Handle, e, expression, param);
                        }
                    }

                    var eleaf = CreateImportLeaf(regional, leaf);
                    if (!eleaf.CanConvertFromLeafElement)
                    {
                        continue;
                    }

                    // ELNEREN leaves are skipped even when they convert.
                    if (leaf.IsElneren)
                    {
                        continue;
                    }

                    // Cumulative submissions keep only current leaves; all others keep every
                    // convertible leaf.
                    if (!ImportSettings.IsCumulativeSubmission || isCurrent) _leafs.Add(eleaf);
                }
                return _leafs;
            }
        }

        public VELTATIA.TRS.eCTD.Core.Interface.Xml.IRegionalXmlDocument RegionalXmlDocument { get; private set; }

        protected virtual void CreateIndications()
        {
            var indications = IchIndexXmlDocument.Indications.ToArray();

            var indicationMetadataService = IndicationMetadataService();
            indicationMetadataService.TypeICH = TypeICH;
            indicationMetadataService.CreateIndications(indications, Submission.IchNodeGroup, Settings.User.Name);
        }

        protected virtual void CreateNovelExcipients()
        {
            var novelExcipients = IchIndexXmlDocument.NovelExcipients.ToArray();

            var novelExcipientMetadataService = NovelExcipientMetadataService();
            novelExcipientMetadataService.TypeICH = TypeICH;
            novelExcipientMetadataService.CreateNovelExcipients(novelExcipients, Submission.IchNodeGroup, Settings.User.Name);
        }

        protected virtual void CreateAppendix32AMetadata()
        {
            var appendix32A = IchIndexXmlDocument.Appendix32As.ToArray();

            var appendix32AMetadataService = Appendix32AMetadataService();
            appendix32AMetadataService.TypeICH = TypeICH;
            appendix32AMetadataService.CreateAppendix32AMetadata(appendix32A, Submission.IchNodeGroup, Settings.User.Name);
        }

        protected virtual void CreateProducts()
        {
            var products = IchIndexXmlDocument.Products.ToArray();

            var productMetadataService = ProductMetadataService();
            productMetadataService.TypeICH = TypeICH;
            productMetadataService.CreateProducts(products, Submission.IchNodeGroup, Settings.User.Name);
        }

        protected virtual void CreateSubstances()
        {
            var ichIndexXmlDocument = IchIndexXmlDocument;
            // TypeICH is set on the index before Substances is enumerated, so that the value is
            // available during enumeration.
            ichIndexXmlDocument.TypeICH = TypeICH;
            var substances = ichIndexXmlDocument.Substances.ToArray();

            var substanceMetadataService = SubstanceMetadataService();
            substanceMetadataService.TypeICH = TypeICH;
            substanceMetadataService.CreateSubstances(substances, Submission.IchNodeGroup, Settings.User.Name);
        }

        /// <summary>
        /// Every leaf element may be created here. Filtering happens in Leaves instead.
        /// </summary>
        protected override bool CanCreateLeaf(ILeafElement leaf)
        {
            return true;
        }

        public override void ProcessLeaves()
        {
            string ichTemplateCategory = ObjectGenerator.GetSpecificConfiguration("SpecificICHTemplate",
                                                                               Settings.RegionalName,
                                                                               Settings.RegionalDtdVersion, "ICH");


            // Any configured value other than "ICH-EAEU" is treated as plain "ICH".
            ichTemplateCategory = ichTemplateCategory.Equals("ICH-EAEU") ? "ICH-EAEU" : "ICH";


            // Only the plain ICH template is checked for a valid metadata combination. EAEU
            // imports build their node groups from the source index instead.
            if (string.Equals(ichTemplateCategory, "ICH"))
            {
                IchIndexXmlDocument.CheckIchMetadataCombination();
            }

            base.ProcessLeaves();
        }

        public virtual Core.Interface.Import.ILeaf CreateICHLeaf(IRegional regional, ILeafElement element = null)
        {
            return CreateImportLeaf(regional, element);
        }

        #region ICH specific import functions

        private IObjectGenerator _objectGenerator;

        private IList<Core.Interface.Import.ILeaf> _leafs;

        public string TypeICH { get; set; }

        /// <summary>
        /// Builds the ICH index from the configured templates and the regional document. It saves
        /// the result as index.xml under the pre-import folder for the source sequence, using
        /// validation settings when isValidation is true.
        /// </summary>
        public void PreImportIch(IRegionalXmlDocument regionalXmlDocument, Boolean isValidation = false)
        {
            RegionalXmlDocument = regionalXmlDocument;
            var serverService = CreateAgentApplication.Value.FindIchMefPackage(Settings.IchDtdVersion) as IServerMefPackage;
            var ichTemplateCategory = ObjectGenerator.GetSpecificConfiguration("SpecificICHTemplate",
                                                                                Settings.RegionalName,
                                                                                Settings.RegionalDtdVersion, "ICH");
            // The template category is configuration-driven. If no template is found, ichTemplate
            // is null and only the administrative node is built.
            var ichTemplate = serverService?.EctdTemplate?.GetEctdTemplatesByCategory("ICH", ichTemplateCategory, Settings.IchDtdVersion)?.FirstOrDefault();
            var nodeGroupCategory = ObjectGenerator.GetSpecificConfiguration("SpecificICHNodeGroup",
                                                                               Settings.RegionalName,
                                                                               Settings.RegionalDtdVersion, string.Empty);

            //ICH Node group tempates (added to support full application import from r 022 index.xml)
            if (!string.IsNullOrEmpty(nodeGroupCategory))
            {
                // The list is replaced only when a node-group category is configured. Otherwise it
                // keeps its earlier value, which starts out empty.
                ichNodeGroupTemplate = new List<IEctdTemplate>();
                ichNodeGroupTemplate = serverService?.EctdTemplate?.GetEctdTemplatesByCategory("NODEGROUP", nodeGroupCategory, Settings.IchDtdVersion)?.ToList();
            }

            var ichSchema = serverService.EctdIchDtd.CreateTemplateSchema(ichTemplate);
            var ichDocument = CreateXmlService.Value.InitializeXmlTemplate(ichSchema);

            var index = CreateIndexXmlDocument3ParamsWithSchema(XmlSubmission, ichDocument, ichSchema);
            CreateIndexXml(index, ichTemplate, ichSchema, isValidation);
            // Empty folders are removed before template mappings are replaced. The order of these
            // steps determines the final document, so it must not change.
            index.RemoveEmptyFolder();
            ReplaceTemplateMappings(index.Handle, ichTemplateCategory, Settings.IchDtdVersion, false);
            index.AddXmlMainElement(ichSchema);
            // Duplicate nodes are merged last, after all nodes have been added.
            index.MergeDuplicateNodes();

            using (var dmsRepository = ServiceHelper.Value.GetDmsMetaRepository())
            using (LogTimerFactory.DMSTimer(Log, nameof(PreImportIch)))
            using (var temp = new WCF.DMS.Utilities.TempFile())
            {
                // The document is written to a temporary file first and then streamed into
                // document management. The temp file is disposed when the outer using ends.
                index.Handle.Save(temp.GetTempFileName());

                using (var stream = new FileStream(temp.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    if (!isValidation)
                    {
                        var parentFolder = System.IO.Path.Combine(PreImportTmpPath, ImportSettings.Job.Options.SourceApplicationName);
                        var path = CreateDmsDirectoryPath(parentFolder);
                        path = path.Combine(Settings.SourceSequence.ToString());
                        var directoryDms = CreateDirectory().Create(ImportSettings, path)?.Handle;
                        var rendition = dmsRepository.FolderCreateRenditionWithStream(directoryDms, stream, "index.xml",
                                                                                      ImportSettings.TargetDocumentType, Settings.TargetVersion);
                    }
                    else
                    {
                        var parentFolder = System.IO.Path.Combine(PreImportTmpPath, ValidationSettings.Job.Options.SourceApplicationName);
                        var path = CreateDmsDirectoryPath(parentFolder);
                        path = path.Combine(ValidationSettings.SourceSequence.ToString());
                        var directoryDms = CreateDirectory().Create(ValidationSettings, path)?.Handle;

                        var rendition = dmsRepository.FolderCreateRenditionWithStream(directoryDms, stream, "index.xml",
                                                                                      ValidationSettings.TargetDocumentType, Settings.TargetVersion);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the ICH index in a fixed order: administrative node, template nodes, node-group
        /// folders, leaves, then clean-up. Leaves need the folders, and clean-up must run last so
        /// holders still exist while folders and leaves are placed.
        /// </summary>
        private void CreateIndexXml(Interface.Xml.IIchIndexXmlDocument index, IEctdTemplate ichTemplate, ISchema ichSchema, Boolean isValidation)
        {
            CreateAdministrativeNode(index);

            index.SchemaVersion = ichSchema.DtdVersion;
            var doc = index.Handle;
            if (ichTemplate == null)
                return;

            var nodes = GetTemplateNode(ichTemplate.TemplateXml);
            index.ImportNodes(nodes);

            // Node-group folders are built only when the configuration names a node-group category
            // and templates were found.
            if (ichNodeGroupTemplate != null && ichNodeGroupTemplate.Count > 0)
            {
                GetMetadataFromR022Xml(ichTemplate);
                ProcessIndexTemplateHolder(index, new XmlElement[] { doc.DocumentElement });
            }

            CreateAgentLeafsFromR022Index(ichTemplate, index, isValidation);
            // Template elements flagged internalNeedToBeCompiled="false" are removed after leaves
            // are placed.
            CleanupNonCompiledLeaves(index.DocumentElement);
            RemoveUnusedAttributes(doc.DocumentElement);
            // All template holders are removed once processing ends. Until then, they mark where
            // new node groups are inserted.
            foreach (XmlNode node in doc.SelectNodes("//*[@nodetype='templateholder']"))
            {
                node.ParentNode.RemoveChild(node);
            }
        }

        private void GetMetadataFromR022Xml(IEctdTemplate ichTemplate)
        {
            try
            {
                var r022TemplateFile = string.Empty;
                if (RO22IndexFile == null)
                {
                    var path = Settings.IndexXmlPath;
                    RO22IndexFile = GetFileService().Open(Settings, CreateFilePathWith1Params(path));
                }

                r022TemplateFile = RO22IndexFile?.LocalCopy.FullName;
                if (!string.IsNullOrEmpty(r022TemplateFile))
                {
                    var tempMappingCodeWithLeafPath = new Dictionary<string, string>();
                    var r022IndexXmlDoc = (Core.Base.Xml.IndexR022XmlDocument)CreateXmlService.Value.CreateIndexR022XmlDocument(null);
                    r022IndexXmlDoc.ichNodeGroupTemplate = ichNodeGroupTemplate;
                    r022IndexXmlDoc.GetCodeToLeafPath(tempMappingCodeWithLeafPath, ichTemplate);

                    var settings = new XmlReaderSettings();
                    using (var reader = XmlReader.Create(r022TemplateFile, settings))
                    {
                        listEaeuProperties = new List<Dictionary<string, string>>();
                        listEaeuPropertiesMetaData = new List<Dictionary<string, string>>();

                        var eaeuProperties = new Dictionary<string, string>();
                        var eaeuPro = new Dictionary<string, string>();
                        var temp = new List<string>();
                        var isIchLeaf = false;
                        string tempValue = string.Empty;
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element
                             && reader.Name == "hccdo:RegistrationDossierDocDetails")
                            {
                                // Each RegistrationDossierDocDetails element starts a new record,
                                // so values never carry over between documents.
                                eaeuProperties = new Dictionary<string, string>();
                                eaeuPro = new Dictionary<string, string>();
                                isIchLeaf = false;
                                tempValue = string.Empty;
                            }
                            else if (reader.NodeType == XmlNodeType.Element
                               && reader.Name == Core.Base.Xml.IndexR022XmlDocument.PropertyNamePrefixNSDict[Core.Base.Xml.IndexR022XmlDocument.DocId] + ":" + Core.Base.Xml.IndexR022XmlDocument.DocId)
                            {
                                reader.Read();
                                // Dictionary.Add throws on a second DocId in the same record, and
                                // the catch below ends the whole scan.
                                eaeuPro.Add(Core.Base.Xml.IndexR022XmlDocument.DocId, reader.Value);
                            }
                            else if (reader.NodeType == XmlNodeType.Element
                               && reader.Name == Core.Base.Xml.IndexR022XmlDocument.PropertyNamePrefixNSDict[Core.Base.Xml.IndexR022XmlDocument.DrugRegistrationDocCode] + ":" + Core.Base.Xml.IndexR022XmlDocument.DrugRegistrationDocCode)
                            {
                                reader.Read();
                                foreach (VELTATIA.TRS.Common.Data.Interface.INamedObject x in R022DocCodes)
                                {
                                    if (string.Equals(x.Description, reader.Value, StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (tempMappingCodeWithLeafPath.ContainsKey(x.Name))
                                        {
                                            var ichLeafPath = tempMappingCodeWithLeafPath[x.Name];
                                            if (IsIchLeaf(ichLeafPath))
                                            {
                                                if (ichLeafPath.StartsWith(Core.Base.Xml.IndexR022XmlDocument.MappingHref["m2/23-qos/23s-drug-sub"]))
                                                {
                                                    var href = Core.Base.Xml.IndexR022XmlDocument.MappingHref["m2/23-qos/23s-drug-sub"];
                                                    eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.DocName, href);
                                                    // tempValue starts with the section href and a ";"
                                                    // separator. Each metadata value is then appended
                                                    // with no separator. For example, an href plus
                                                    // "Paracetamol" plus "Maker" gives
                                                    // "<href>;ParacetamolMaker".
                                                    tempValue = href + ";";
                                                    isIchLeaf = true;
                                                }
                                                else if (ichLeafPath.StartsWith(Core.Base.Xml.IndexR022XmlDocument.MappingHref["m2/23-qos/23p-drug-product"]))
                                                {
                                                    var href = Core.Base.Xml.IndexR022XmlDocument.MappingHref["m2/23-qos/23p-drug-product"];
                                                    eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.DocName, href);
                                                    tempValue = href + ";";
                                                    isIchLeaf = true;
                                                }
                                                else if (ichLeafPath.StartsWith(Core.Base.Xml.IndexR022XmlDocument.MappingHref["m2/27-clin-sum/273-sum-clin-eff"]))
                                                {
                                                    var href = Core.Base.Xml.IndexR022XmlDocument.MappingHref["m2/27-clin-sum/273-sum-clin-eff"];
                                                    eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.DocName, href);
                                                    tempValue = href + ";";
                                                    isIchLeaf = true;
                                                }
                                                else if (ichLeafPath.StartsWith(Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32s-drug-sub"]))
                                                {
                                                    var href = Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32s-drug-sub"];
                                                    eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.DocName, href);
                                                    tempValue = href + ";";
                                                    isIchLeaf = true;
                                                }
                                                else if (ichLeafPath.StartsWith(Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32p-drug-prod"]))
                                                {
                                                    // The excipient path lies under the drug-product
                                                    // path, so it must be tested before the general
                                                    // 3.2.P branch would claim it.
                                                    if (ichLeafPath.StartsWith(Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32p-drug-prod/${Product}-${Dosage Form} ${Dosage Strength}/32p4-contr-excip"]))
                                                    {
                                                        var href = Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32p-drug-prod/${Product}-${Dosage Form} ${Dosage Strength}/32p4-contr-excip"];
                                                        eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.DocName, href);
                                                        tempValue = href + ";";
                                                        isIchLeaf = true;
                                                    }
                                                    else
                                                    {
                                                        var href = Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32p-drug-prod"];
                                                        eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.DocName, href);
                                                        tempValue = href + ";";
                                                        isIchLeaf = true;
                                                    }
                                                }
                                                else if (ichLeafPath.StartsWith(Core.Base.Xml.IndexR022XmlDocument.MappingHref["m5/53-clin-stud-rep/535-rep-effic-safety-stud"]))
                                                {
                                                    var href = Core.Base.Xml.IndexR022XmlDocument.MappingHref["m5/53-clin-stud-rep/535-rep-effic-safety-stud"];
                                                    eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.DocName, href);
                                                    tempValue = href + ";";
                                                    isIchLeaf = true;
                                                }
                                                else if (ichLeafPath.StartsWith(Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32a-app/32a3-excip"]))
                                                {
                                                    var href = Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32a-app/32a3-excip"];
                                                    eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.DocName, href);
                                                    tempValue = href + ";";
                                                    isIchLeaf = true;
                                                }
                                                else if (ichLeafPath.StartsWith(Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32a-app/32a1-fac-equip"]))
                                                {
                                                    var href = Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32a-app/32a1-fac-equip"];
                                                    eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.DocName, href);
                                                    tempValue = href + ";";
                                                    isIchLeaf = true;
                                                }
                                                else if (ichLeafPath.StartsWith(Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32a-app/32a2-advent-agent"]))
                                                {
                                                    var href = Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32a-app/32a2-advent-agent"];
                                                    eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.DocName, href);
                                                    tempValue = href + ";";
                                                    isIchLeaf = true;
                                                }
                                            }
                                            // This break is reached only when the code has a
                                            // mapped path, so the scan stops at the first mapped
                                            // match.
                                            break;
                                        }
                                    }
                                }
                            }
                            else if (reader.NodeType == XmlNodeType.Element
                              && reader.Name == Core.Base.Xml.IndexR022XmlDocument.PropertyNamePrefixNSDict[Core.Base.Xml.IndexR022XmlDocument.ActiveSubstanceName] + ":" + Core.Base.Xml.IndexR022XmlDocument.ActiveSubstanceName
                              && isIchLeaf)
                            {
                                reader.Read();
                                eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.ActiveSubstanceName, reader.Value);
                                eaeuPro.Add(Core.Base.Xml.IndexR022XmlDocument.ActiveSubstanceName, reader.Value);
                                tempValue = tempValue + reader.Value;
                            }
                            else if (reader.NodeType == XmlNodeType.Element
                              && reader.Name == Core.Base.Xml.IndexR022XmlDocument.PropertyNamePrefixNSDict[Core.Base.Xml.IndexR022XmlDocument.AuxiliarySubstanceName] + ":" + Core.Base.Xml.IndexR022XmlDocument.AuxiliarySubstanceName
                              && isIchLeaf)
                            {
                                reader.Read();
                                eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.AuxiliarySubstanceName, reader.Value);
                                eaeuPro.Add(Core.Base.Xml.IndexR022XmlDocument.AuxiliarySubstanceName, reader.Value);
                                tempValue = tempValue + reader.Value;
                            }
                            else if (reader.NodeType == XmlNodeType.Element
                              && reader.Name == Core.Base.Xml.IndexR022XmlDocument.PropertyNamePrefixNSDict[Core.Base.Xml.IndexR022XmlDocument.DrugProductName] + ":" + Core.Base.Xml.IndexR022XmlDocument.DrugProductName
                              && isIchLeaf)
                            {
                                reader.Read();
                                eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.DrugProductName, reader.Value);
                                eaeuPro.Add(Core.Base.Xml.IndexR022XmlDocument.DrugProductName, reader.Value);
                                tempValue = tempValue + reader.Value;
                            }
                            else if (reader.NodeType == XmlNodeType.Element
                              && reader.Name == Core.Base.Xml.IndexR022XmlDocument.PropertyNamePrefixNSDict[Core.Base.Xml.IndexR022XmlDocument.IndicationText] + ":" + Core.Base.Xml.IndexR022XmlDocument.IndicationText
                              && isIchLeaf)
                            {
                                reader.Read();
                                eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.IndicationText, reader.Value);
                                eaeuPro.Add(Core.Base.Xml.IndexR022XmlDocument.IndicationText, reader.Value);
                                tempValue = tempValue + reader.Value;
                            }
                            else if (reader.NodeType == XmlNodeType.Element
                              && reader.Name == Core.Base.Xml.IndexR022XmlDocument.PropertyNamePrefixNSDict[Core.Base.Xml.IndexR022XmlDocument.ManufacturerName] + ":" + Core.Base.Xml.IndexR022XmlDocument.ManufacturerName
                              && isIchLeaf)
                            {
                                reader.Read();
                                eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.ManufacturerName, reader.Value);
                                eaeuPro.Add(Core.Base.Xml.IndexR022XmlDocument.ManufacturerName, reader.Value);
                                tempValue = tempValue + reader.Value;
                            }
                            else if (reader.NodeType == XmlNodeType.Element
                              && reader.Name == Core.Base.Xml.IndexR022XmlDocument.PropertyNamePrefixNSDict[Core.Base.Xml.IndexR022XmlDocument.DrugAttributeEnumText] + ":" + Core.Base.Xml.IndexR022XmlDocument.DrugAttributeEnumText
                              && isIchLeaf)
                            {
                                var attributeKindName = reader.GetAttribute("AttributeKindName");
                                var attributeKindNameCode = reader.GetAttribute("DrugAttributeKindEnumCode");
                                reader.Read();
                                // Only attributes with kind code "99" carry form, strength,
                                // excipient or suffix values. Other codes are ignored here.
                                if (attributeKindNameCode == "99")
                                {
                                    if (attributeKindName == Core.Base.Xml.IndexR022XmlDocument.AttributeKindNameDosageForm)
                                    {
                                        eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.DosageFormName, reader.Value);
                                        eaeuPro.Add(Core.Base.Xml.IndexR022XmlDocument.DosageFormName, reader.Value);
                                        tempValue = tempValue + reader.Value;
                                    }
                                    else if (attributeKindName == Core.Base.Xml.IndexR022XmlDocument.AttributeKindNameDosageStrength)
                                    {
                                        eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.DosageStrengthName, reader.Value);
                                        eaeuPro.Add(Core.Base.Xml.IndexR022XmlDocument.DosageStrengthName, reader.Value);
                                        tempValue = tempValue + reader.Value;
                                    }
                                    else if (attributeKindName == Core.Base.Xml.IndexR022XmlDocument.AttributeKindNameNovelExcipient)
                                    {
                                        eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.NovelExcipientName, reader.Value);
                                        eaeuPro.Add(Core.Base.Xml.IndexR022XmlDocument.NovelExcipientName, reader.Value);
                                        tempValue = tempValue + reader.Value;
                                    }
                                    else if (attributeKindName == Core.Base.Xml.IndexR022XmlDocument.AttributeProductSuffix)
                                    {
                                        eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.ProductSuffixName, reader.Value);
                                        eaeuPro.Add(Core.Base.Xml.IndexR022XmlDocument.ProductSuffixName, reader.Value);
                                        tempValue = tempValue + reader.Value;
                                    }
                                }
                            }
                            else if (reader.NodeType == XmlNodeType.EndElement
                              && reader.Name == "hccdo:RegistrationDossierDocDetails"
                              && isIchLeaf)
                            {
                                // Records are grouped by their concatenated section href and
                                // metadata values, compared case-insensitively. Each distinct
                                // combination creates one node group. Every record, duplicate or
                                // not, is still kept in listEaeuPropertiesMetaData so it can later
                                // be found by DocId.
                                var ifExit = temp.Where(t => string.Equals(t, tempValue, StringComparison.OrdinalIgnoreCase)).Any();
                                if (!ifExit)
                                {
                                    temp.Add(tempValue);
                                    listEaeuProperties.Add(eaeuProperties);
                                }
                                listEaeuPropertiesMetaData.Add(eaeuPro);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure here leaves the lists partly filled. Folder creation then works with
                // whatever was collected, instead of aborting the import.
                if (Log.IsErrorEnabled) Log.Error(nameof(GetMetadataFromR022Xml), ex);
            }
        }

        /// <summary>
        /// ICH Node group templates in r 022 index.xml
        /// will be changed to extension, 
        /// and we need to process those templates
        /// to create folder structures during full EAEU application
        /// </summary>
        /// <param name="document"></param>
        /// <param name="xmlElements"></param>
        private void ProcessIndexTemplateHolder(IXmlDocument document, XmlElement[] xmlElements)
        {
            // These two hrefs mark the excipient holder and the product holder that must exist
            // before it.
            var n32pdrugsubTemplateHref = Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32p-drug-prod/${Product}-${Dosage Form} ${Dosage Strength}/32p4-contr-excip"];
            var m32pdrugprodId = Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32p-drug-prod"];

            try
            {
                foreach (var tempId in Core.Base.Xml.IndexR022XmlDocument.MappingTemplateNodeId)
                {
                    // Only the first-pass records whose DocName equals this holder id produce
                    // folders under it.
                    var items = listEaeuProperties.Where(x => x[Core.Base.Xml.IndexR022XmlDocument.DocName] == tempId).ToList();
                    if (items.Count == 0)
                        continue;

                    foreach (var xmlElement in xmlElements)
                    {
                        // SelectNodes never returns null, so the fallback only guards against
                        // later changes.
                        var nodes = SelectNodes(xmlElement, tempId) ?? Array.Empty<XmlElement>();
                        foreach (var item in items)
                        {
                            // Create m3-2-p-drug-product node if suitable product does not exit.
                            if (tempId == n32pdrugsubTemplateHref && ShouldCreateM32P4(nodes, item))
                            {
                                var m32p = SelectNodes(xmlElement, m32pdrugprodId) ?? Array.Empty<XmlElement>();
                                foreach (var node in m32p)
                                {
                                    TryExecute(() => CreateNodeXml(document, node, m32pdrugprodId, item, xmlElement));
                                }

                                // The selection is repeated because creating the product folder
                                // inserts new excipient template holders.
                                nodes = SelectNodes(xmlElement, tempId) ?? Array.Empty<XmlElement>();
                            }

                            foreach (var node in nodes)
                            {
                                TryExecute(() => CreateNodeXml(document, node, tempId, item, xmlElement));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("ProcessTemplateHolder critical failure", e);
            }
        }

        /// <summary>
        /// Returns true when an excipient holder for this item's product does not yet exist. The
        /// key is built in the same attribute order ReplaceXml writes, so the substring test can
        /// match.
        /// </summary>
        private bool ShouldCreateM32P4(XmlElement[] nodes, Dictionary<string, string> item)
        {
            // If product name is missing, never create
            if (!item.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.DrugProductName) ||
                string.IsNullOrEmpty(item[Core.Base.Xml.IndexR022XmlDocument.DrugProductName]))
            {
                return false;
            }

            // If no nodes exist, always create
            if (nodes.Length == 0)
                return true;

            // Build metadata key to compare
            item.TryGetValue(Core.Base.Xml.IndexR022XmlDocument.DrugProductName, out var productName);
            item.TryGetValue(Core.Base.Xml.IndexR022XmlDocument.DosageFormName, out var dosageForm);
            item.TryGetValue(Core.Base.Xml.IndexR022XmlDocument.DosageStrengthName, out var dosageStrength);
            item.TryGetValue(Core.Base.Xml.IndexR022XmlDocument.ManufacturerName, out var manufacturerName);

            // Trim leaves just the form when there is no strength. For example, "Tablet" with no
            // strength gives "Tablet", not "Tablet ".
            var dosageFormFull = (dosageForm + " " + dosageStrength).Trim();
            var metaDataKey = $"product-name=\"{productName}\" dosageform=\"{dosageFormFull}\" manufacturer=\"{manufacturerName}\"";

            // Return TRUE only if none of the nodes contain this metadata
            return !nodes.Any(n =>
                n.ParentNode?.OuterXml?.IndexOf(metaDataKey, StringComparison.OrdinalIgnoreCase) >= 0
            );
        }

        private void CreateNodeXml(IXmlDocument document, XmlElement node, string tempId, Dictionary<string, string> item, XmlElement xmlElement)
        {
            // Only the first node-group template registered under this holder id is used.
            var tempTemplate = ichNodeGroupTemplate.FirstOrDefault(t => t.ParentTemplateNodeID == tempId);
            if (tempTemplate == null)
                return;

            var xmlNeedReplace = ReplaceXml(tempTemplate.TemplateXml, tempId, item);
            // Null means a placeholder value was missing from the item, and that holder is
            // skipped.
            if (string.IsNullOrEmpty(xmlNeedReplace))
                return;
            var template = new XmlDocument();
            template.LoadXml(xmlNeedReplace);
            // Templates keep their content under a body element. A template without one yields
            // nothing.
            var templateNode = template.GetElementsByTagName("body")[0];
            if (templateNode == null)
                return;
            var newElement = new Core.Base.Xml.XmlElement(document, node);
            foreach (XmlNode xmlNode in templateNode.ChildNodes)
            {
                if (!(xmlNode is XmlElement xmlTempElement))
                    continue;
                // The template nodes belong to a separate XmlDocument, so they must be imported
                // into the index document before insertion.
                XmlNode importNode = xmlElement.OwnerDocument.ImportNode(xmlTempElement, true);
                var toInsert = new Core.Base.Xml.XmlElement(document, (XmlElement)importNode);
                // New folders are inserted before the holder, so the holder stays in place for
                // later items of the same kind.
                var xmlElement1 = InsertBefore(toInsert, newElement);
                if (xmlElement1 != null)
                {
                    // If an identical folder already exists, for example from an earlier record
                    // with the same metadata, the freshly inserted copy is removed again.
                    var x = document.FindDuplicatedXmlNode(xmlElement1.Handle);
                    if (x != null)
                    {
                        newElement.ParentElement.RemoveChild(xmlElement1);
                    }
                }
            }
        }
        private void TryExecute(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                // A failure in one holder is logged and the remaining holders still get processed.
                Log.Error(e);
            }
        }

        /// <summary>
        /// Fills the template placeholders for one section from a single metadata record. Any
        /// placeholder that needs a missing key throws KeyNotFoundException, which makes the method
        /// return null.
        /// </summary>
        private string ReplaceXml(string temp, string tempId, Dictionary<string, string> itemMD)
        {
            try
            {
                if (tempId == Core.Base.Xml.IndexR022XmlDocument.MappingHref["m2/23-qos/23s-drug-sub"] || tempId == Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32s-drug-sub"])
                {
                    temp = temp.Replace("substance=\"${Substance}\"", string.Format("substance=\"{0}\"", itemMD[Core.Base.Xml.IndexR022XmlDocument.ActiveSubstanceName]));
                    temp = temp.Replace("manufacturer=\"${Manufacturer}\"", string.Format("manufacturer=\"{0}\"", itemMD[Core.Base.Xml.IndexR022XmlDocument.ManufacturerName]));
                }
                else if (tempId == Core.Base.Xml.IndexR022XmlDocument.MappingHref["m2/23-qos/23p-drug-product"] || tempId == Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32p-drug-prod"])
                {
                    if (temp.IndexOf("product-name=\"${Product}\"") > -1)
                    {
                        // A missing product name removes the whole attribute, not just its value,
                        // so no empty product-name attribute is written.
                        temp = temp.Replace("product-name=\"${Product}\"", itemMD.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.DrugProductName)
                                                                                                ? string.Format("product-name=\"{0}\"", itemMD[Core.Base.Xml.IndexR022XmlDocument.DrugProductName])
                                                                                                : "");
                    }

                    if (temp.IndexOf("dosageform=\"${Dosage Form} ${Dosage Strength}\"") > -1)
                    {
                        var dosageform = "";
                        if (itemMD.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.DosageFormName) && itemMD.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.DosageStrengthName))
                        {
                            dosageform = string.Format("dosageform=\"{0} {1}\"", itemMD[Core.Base.Xml.IndexR022XmlDocument.DosageFormName], itemMD[Core.Base.Xml.IndexR022XmlDocument.DosageStrengthName]);
                        }
                        else
                        {
                            if (itemMD.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.DosageFormName))
                            {
                                dosageform = string.Format("dosageform=\"{0}\"", itemMD[Core.Base.Xml.IndexR022XmlDocument.DosageFormName]);
                            }
                            else if (itemMD.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.DosageStrengthName))
                            {
                                dosageform = string.Format("dosageform=\"{0}\"", itemMD[Core.Base.Xml.IndexR022XmlDocument.DosageStrengthName]);
                            }
                        }
                        temp = temp.Replace("dosageform=\"${Dosage Form} ${Dosage Strength}\"", dosageform);
                    }
                    if (temp.IndexOf("manufacturer=\"${Manufacturer}\"") > -1)
                    {
                        temp = temp.Replace("manufacturer=\"${Manufacturer}\"", itemMD.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.ManufacturerName)
                                                                                                     ? string.Format("manufacturer=\"{0}\"", itemMD[Core.Base.Xml.IndexR022XmlDocument.ManufacturerName])
                                                                                                     : "");
                    }
                }
                else if (tempId == Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32p-drug-prod/${Product}-${Dosage Form} ${Dosage Strength}/32p4-contr-excip"])
                {
                    temp = temp.Replace("excipient=\"${Excipient}\"", string.Format("excipient=\"{0}\"", itemMD[Core.Base.Xml.IndexR022XmlDocument.AuxiliarySubstanceName]));
                }
                else if (tempId == Core.Base.Xml.IndexR022XmlDocument.MappingHref["m2/27-clin-sum/273-sum-clin-eff"] || tempId == Core.Base.Xml.IndexR022XmlDocument.MappingHref["m5/53-clin-stud-rep/535-rep-effic-safety-stud"])
                {
                    // This reads IndicationText, so the item must contain that key.
                    temp = temp.Replace("indication=\"${Indication}\"", string.Format("indication=\"{0}\"", itemMD[Core.Base.Xml.IndexR022XmlDocument.IndicationText]));
                }
                else if (tempId == Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32a-app/32a3-excip"])
                {
                    temp = temp.Replace("novel-excipient=\"${Novel Excipient}\"", string.Format("novel-excipient=\"{0}\"", itemMD[Core.Base.Xml.IndexR022XmlDocument.NovelExcipientName]));
                }
                else if (tempId == Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32a-app/32a1-fac-equip"] || tempId == Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32a-app/32a2-advent-agent"])
                {
                    if (temp.IndexOf("product-name=\"${Product}\"") > -1)
                    {
                        temp = temp.Replace("product-name=\"${Product}\"", itemMD.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.DrugProductName)
                                                                                                ? string.Format("product-name=\"{0}\"", itemMD[Core.Base.Xml.IndexR022XmlDocument.DrugProductName])
                                                                                                : "");
                    }
                    if (temp.IndexOf("substance=\"${Substance}\"") > -1)
                    {
                        temp = temp.Replace("substance=\"${Substance}\"", itemMD.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.ActiveSubstanceName)
                                                                                                ? string.Format("substance=\"{0}\"", itemMD[Core.Base.Xml.IndexR022XmlDocument.ActiveSubstanceName])
                                                                                                : "");
                    }
                    if (temp.IndexOf("dosageform=\"${Dosage Form} ${Dosage Strength}\"") > -1)
                    {
                        var dosageform = "";
                        if (itemMD.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.DosageFormName) && itemMD.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.DosageStrengthName))
                        {
                            dosageform = string.Format("dosageform=\"{0} {1}\"", itemMD[Core.Base.Xml.IndexR022XmlDocument.DosageFormName], itemMD[Core.Base.Xml.IndexR022XmlDocument.DosageStrengthName]);
                        }
                        else
                        {
                            if (itemMD.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.DosageFormName))
                            {
                                dosageform = string.Format("dosageform=\"{0}\"", itemMD[Core.Base.Xml.IndexR022XmlDocument.DosageFormName]);
                            }
                            else if (itemMD.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.DosageStrengthName))
                            {
                                dosageform = string.Format("dosageform=\"{0}\"", itemMD[Core.Base.Xml.IndexR022XmlDocument.DosageStrengthName]);
                            }
                        }
                        temp = temp.Replace("dosageform=\"${Dosage Form} ${Dosage Strength}\"", dosageform);
                    }
                    if (temp.IndexOf("manufacturer=\"${Manufacturer}\"") > -1)
                    {
                        temp = temp.Replace("manufacturer=\"${Manufacturer}\"", itemMD.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.ManufacturerName)
                                                                                                     ? string.Format("manufacturer=\"{0}\"", itemMD[Core.Base.Xml.IndexR022XmlDocument.ManufacturerName])
                                                                                                     : "");
                    }
                }
                return temp;
            }
            catch
            {
                return null;
            }
        }

        private XmlElement[] SelectNodes(System.Xml.XmlElement element, string tempId)
        {
            var arrayList = new ArrayList();
            // Template holders are matched by their templatenodeid. The id is embedded in single
            // quotes, so an id containing an apostrophe would break the XPath.
            var xpath = GetTemplateHolderXPath(tempId);
            foreach (XmlElement result in element.SelectNodes(xpath))
                arrayList.Add(result);
            // The matches are copied into an array before any caller modifies the document. A live
            // XmlNodeList would shift as nodes are inserted.
            return (XmlElement[])arrayList.ToArray(typeof(XmlElement));
        }

        private string GetTemplateHolderXPath(string tempId)
        {
            return $".//*[@nodetype='templateholder' and @templatenodeid='{tempId}']";
        }

        private IXmlElement InsertBefore(IXmlElement newElement, IXmlElement refElement)
        {
            return refElement.ParentElement.InsertBefore(newElement, refElement);
        }

        private void CleanupNonCompiledLeaves(IXmlElement parent)
        {
            var lockObject = new object();
            // The children are copied first because elements are removed while iterating.
            var childs = new List<IXmlElement>(parent.ChildElements);
            foreach (var element in childs)
            {
                if (element.ChildElements.Any())
                {
                    CleanupNonCompiledLeaves(element);
                }

                if (!element.HasAttribute("internalNeedToBeCompiled"))
                {
                    continue;
                }

                var canCompile = true;
                var property = element.GetAttribute("internalNeedToBeCompiled");
                // An unparsable flag is treated like a missing one, so the element is kept.
                if (!bool.TryParse(property, out canCompile))
                {
                    continue;
                }

                if (!canCompile)
                {
                    lock (parent)
                    {
                        parent.RemoveChild(element);
                    }
                }
            }
        }

        private void ProcessLeaf(IXmlDocument xmlDocument, ILeafObject leaf, Boolean isValidation, string docCodeName, Dictionary<string, string> eaeuProperties, Dictionary<string, IXmlElement> nodeExtLeafPaths)
        {
            try
            {
                // Finds the first element whose title starts with the document code name, for
                // example "2.3.S". An apostrophe in the code would break this XPath.
                var xmlElement = (XmlElement)xmlDocument.Handle.SelectSingleNode("//*[starts-with(@title, '" + docCodeName + "')]");
                var ichNodeGroup = xmlDocument.GetXmlElement(xmlElement);
                if (ichNodeGroup != null)
                {
                    var leafToInsert = CreateLeaf(xmlDocument, leaf, isValidation, eaeuProperties);
                    var nodeExtension = eaeuProperties["NodeExtension"];
                    // NodeExtension is the JSON array of sub-folders between the node group and
                    // the leaf. It is built while reading the record.
                    var arrayOfNodeExtension = JsonConvert.DeserializeObject<List<dynamic>>(nodeExtension);
                    var targetToInsert = BuildNodeExtensionStructure(xmlDocument, isValidation, eaeuProperties, ichNodeGroup, arrayOfNodeExtension,0, nodeExtLeafPaths);
                    var toInsertInFolder = FolderService.Value.Open(targetToInsert);
                    var lastLeaf = toInsertInFolder.LastElement;
                    if (lastLeaf == null)
                        toInsertInFolder.InsertLeaf(leafToInsert);
                    else
                        toInsertInFolder.InsertLeafAfter(leafToInsert, lastLeaf);

                }
            }
            catch (Exception ex)
            {
                Log.Error("ProcessLeaf threw exception at leaf: " + leaf.HRef, ex);
            }
        }

        private void ProcessLeafNodeGroup(IXmlDocument xmlDocument, ILeafObject leaf, Boolean isValidation, string docCodeName, Dictionary<string, string> eaeuProperties, Dictionary<string, IXmlElement> nodeExtLeafPaths)
        {
            try
            {
                var xHref = leaf.HRef;
                // The default lookup is by title prefix equal to the document code name. Sections
                // with metadata override it below.
                var xpathPattern = "//*[starts-with(@title, '" + docCodeName + "')]";
                var nodeName = string.Empty;
                var valueToMatch = string.Empty;
                var valueToExclude = string.Empty;
                var matchFlag = false;
                var checkModifiedFileValue = false;

                if (xHref.StartsWith("m2/23-qos/23s-drug-sub"))
                {
                    // The generic section code is redirected to the placeholder title of the
                    // substance node-group template.
                    if (docCodeName == "2.3.S")
                    {
                        var m23SName = "Substance: ${Substance} Manufacturer: ${Manufacturer}";
                        xpathPattern = "//*[starts-with(@title, '" + m23SName + "')]";
                        matchFlag = true;
                    }
                    nodeName = "m2-3-s-drug-substance";
                    if (eaeuProperties.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.ActiveSubstanceName))
                    {
                        valueToMatch = string.Format("substance=\"{0}\"", eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.ActiveSubstanceName]);
                    }
                    if (eaeuProperties.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.ManufacturerName))
                    {
                        // Attributes are joined with single spaces in the order substance, then
                        // manufacturer. This mirrors how ReplaceXml writes them into the node
                        // group.
                        valueToMatch = string.IsNullOrEmpty(valueToMatch) ? $"manufacturer=\"{eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.ManufacturerName]}\"" : $"{valueToMatch} " + $"manufacturer=\"{eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.ManufacturerName]}\"";
                    }
                    checkModifiedFileValue = true;
                }
                else if (xHref.StartsWith("m2/23-qos/23p-drug-product"))
                {
                    if (docCodeName == "2.3.P")
                    {
                        var m23PName = "Product Name: ${Product} Dosage Form: ${Dosage Form} ${Dosage Strength} Manufacturer: ${Manufacturer}";
                        xpathPattern = "//*[starts-with(@title, '" + m23PName + "')]";
                        matchFlag = true;
                    }
                    nodeName = "m2-3-p-drug-product";
                    // DocumentDescription holds the JSON array of the record's attributes. Code
                    // "99" entries carry dosage form and strength by kind name.
                    var jsonString = eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.DocumentDescription];
                    var documentdetails = JsonConvert.DeserializeObject<List<dynamic>>(jsonString);
                    var dosageForm = string.Empty;
                    var dosageStrength = string.Empty;
                    foreach (var detail in documentdetails)
                    {
                        //Need to Sync with Json Property Names in R0022
                        if (detail is JObject jsonObject &&
                            jsonObject["AttKindEnumCode"]?.ToString() == "99" &&
                            jsonObject["AttKindName"]?.ToString() == Core.Base.Xml.IndexR022XmlDocument.AttributeKindNameDosageForm)
                            dosageForm = jsonObject["AttEnumText"]?.ToString();
                        if (detail is JObject jsonObject2 &&
                            jsonObject2["AttKindEnumCode"]?.ToString() == "99" &&
                            jsonObject2["AttKindName"]?.ToString() == Core.Base.Xml.IndexR022XmlDocument.AttributeKindNameDosageStrength)
                            dosageStrength = jsonObject2["AttEnumText"]?.ToString();
                    }
                    if (eaeuProperties.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.DrugProductName))
                    {
                        valueToMatch = string.Format("product-name=\"{0}\"", eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.DrugProductName]);
                    }
                    if (!string.IsNullOrEmpty(dosageForm) && !string.IsNullOrEmpty(dosageStrength))
                    {
                        // Both form and strength give dosageform="<form> <strength>". Only one
                        // gives just that value, and neither adds nothing. This matches the three
                        // branches in ReplaceXml.
                        valueToMatch = string.IsNullOrEmpty(valueToMatch) ? $"dosageform=\"{dosageForm} {dosageStrength}\"" : $"{valueToMatch} " + $"dosageform=\"{dosageForm} {dosageStrength}\"";
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(dosageForm) && string.IsNullOrEmpty(dosageStrength))
                        {
                            valueToMatch = string.IsNullOrEmpty(valueToMatch) ? $"dosageform=\"{dosageForm}\"" : $"{valueToMatch} " + $"dosageform=\"{dosageForm}\"";
                        }
                        else if (!string.IsNullOrEmpty(dosageStrength) && string.IsNullOrEmpty(dosageForm))
                        {
                            valueToMatch = string.IsNullOrEmpty(valueToMatch) ? $"dosageform=\"{dosageStrength}\"" : $"{valueToMatch} " + $"dosageform=\"{dosageStrength}\"";
                        }
                    }
                    if (eaeuProperties.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.ManufacturerName))
                    {
                        valueToMatch = string.IsNullOrEmpty(valueToMatch) ? $"manufacturer=\"{eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.ManufacturerName]}\"" : $"{valueToMatch} " + $"manufacturer=\"{eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.ManufacturerName]}\"";
                    }
                    checkModifiedFileValue = true;
                } 
                else if (xHref.StartsWith("m3/32-body-data/32s-drug-sub"))
                {
                    nodeName = "m3-2-s-drug-substance";
                    if (eaeuProperties.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.ActiveSubstanceName))
                    {
                        valueToMatch = string.Format("substance=\"{0}\"", eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.ActiveSubstanceName]);
                    }
                    if (eaeuProperties.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.ManufacturerName))
                    {
                        valueToMatch = string.IsNullOrEmpty(valueToMatch) ? $"manufacturer=\"{eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.ManufacturerName]}\"" : $"{valueToMatch} " + $"manufacturer=\"{eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.ManufacturerName]}\"";
                    }
                    checkModifiedFileValue = true;
                }
                else if (xHref.StartsWith("m3/32-body-data/32p-drug-prod"))
                {
                    nodeName = "m3-2-p-drug-product";
                    var jsonString = eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.DocumentDescription];
                    var documentdetails = JsonConvert.DeserializeObject<List<dynamic>>(jsonString);
                    var dosageForm = string.Empty;
                    var dosageStrength = string.Empty;
                    foreach (var detail in documentdetails)
                    {
                        //Need to Sync with Json Property Names in R0022
                        if (detail is JObject jsonObject &&
                            jsonObject["AttKindEnumCode"]?.ToString() == "99" &&
                            jsonObject["AttKindName"]?.ToString() == Core.Base.Xml.IndexR022XmlDocument.AttributeKindNameDosageForm)
                            dosageForm = jsonObject["AttEnumText"]?.ToString();
                        if (detail is JObject jsonObject2 &&
                            jsonObject2["AttKindEnumCode"]?.ToString() == "99" &&
                            jsonObject2["AttKindName"]?.ToString() == Core.Base.Xml.IndexR022XmlDocument.AttributeKindNameDosageStrength)
                            dosageStrength = jsonObject2["AttEnumText"]?.ToString();
                    }
                    if (eaeuProperties.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.DrugProductName))
                    {
                        valueToMatch = string.Format("product-name=\"{0}\"", eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.DrugProductName]);
                    }
                    if (!string.IsNullOrEmpty(dosageForm) && !string.IsNullOrEmpty(dosageStrength))
                    {
                        valueToMatch = string.IsNullOrEmpty(valueToMatch) ? $"dosageform=\"{dosageForm} {dosageStrength}\"" : $"{valueToMatch} " + $"dosageform=\"{dosageForm} {dosageStrength}\"";
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(dosageForm) && string.IsNullOrEmpty(dosageStrength))
                        {
                            valueToMatch = string.IsNullOrEmpty(valueToMatch) ? $"dosageform=\"{dosageForm}\"" : $"{valueToMatch} " + $"dosageform=\"{dosageForm}\"";
                        }
                        else if (!string.IsNullOrEmpty(dosageStrength) && string.IsNullOrEmpty(dosageForm))
                        {
                            valueToMatch = string.IsNullOrEmpty(valueToMatch) ? $"dosageform=\"{dosageStrength}\"" : $"{valueToMatch} " + $"dosageform=\"{dosageStrength}\"";
                        }
                    }
                    if (eaeuProperties.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.ManufacturerName))
                    {
                        valueToMatch = string.IsNullOrEmpty(valueToMatch) ? $"manufacturer=\"{eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.ManufacturerName]}\"" : $"{valueToMatch} " + $"manufacturer=\"{eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.ManufacturerName]}\"";
                    }
                    // The excipient is used only to filter holders, not as part of valueToMatch.
                    // That is because it sits on the nested excipient node, not on the product
                    // node group.
                    if (xHref.IndexOf("32p4-contr-excip") > -1)
                    {
                        valueToExclude = $"excipient=\"{eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.AuxiliarySubstanceName]}\"";
                    }
                    checkModifiedFileValue = true;
                }
                else if (xHref.StartsWith("m2/27-clin-sum/273-sum-clin-eff"))
                {
                    // Clinical efficacy leaves are located by a title starting with "Indication",
                    // whatever the document code.
                    var m27TitleName = "Indication";
                    nodeName = "m2-7-3-summary-of-clinical-efficacy";
                    if (eaeuProperties.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.IndicationText))
                    {
                        valueToMatch = string.Format("indication=\"{0}\"", eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.IndicationText]);
                    }
                    xpathPattern = "//*[starts-with(@title, '" + m27TitleName + "')]";
                    matchFlag = true;
                    checkModifiedFileValue = true;
                }
                else if (xHref.StartsWith("m5/53-clin-stud-rep/535-rep-effic-safety-stud"))
                {
                    nodeName = "m5-3-5-reports-of-efficacy-and-safety-studies";
                    if (eaeuProperties.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.IndicationText))
                    {
                        valueToMatch = string.Format("indication=\"{0}\"", eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.IndicationText]);
                    }
                    checkModifiedFileValue = true;
                }
                else if (xHref.StartsWith("m3/32-body-data/32a-app/32a3-excip"))
                {
                    if (docCodeName == "3.2.A.3")
                    {
                        // The trailing space in this title prefix is part of the match.
                        var m32a3Name = "Novel Excipient: ${Novel Excipient} ";
                        xpathPattern = "//*[starts-with(@title, '" + m32a3Name + "')]";
                        matchFlag = true;
                    }
                    nodeName = "m3-2-a-3-excipients";
                    var jsonString = eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.DocumentDescription];
                    var documentdetails = JsonConvert.DeserializeObject<List<dynamic>>(jsonString);
                    var s = string.Empty;
                    foreach (var detail in documentdetails)
                    {
                        //Need to Sync with Json Property Names in R0022
                        if (detail is JObject jsonObject &&
                            jsonObject["AttKindEnumCode"]?.ToString() == "99" &&
                            jsonObject["AttKindName"]?.ToString() == Core.Base.Xml.IndexR022XmlDocument.AttributeKindNameNovelExcipient)
                            s = jsonObject["AttEnumText"]?.ToString();
                    }
                    if (!string.IsNullOrEmpty(s))
                    {
                        valueToMatch = string.Format("novel-excipient=\"{0}\"", s);
                    }
                    checkModifiedFileValue = true;
                }
                else if (xHref.StartsWith("m3/32-body-data/32a-app/32a1-fac-equip") || xHref.StartsWith("m3/32-body-data/32a-app/32a2-advent-agent"))
                {
                    // The nodeName must stay in sync with the element names in the ICH template.
                    nodeName = xHref.StartsWith("m3/32-body-data/32a-app/32a1-fac-equip") ? "m3-2-a-1-facilities-and-equipment" : "m3-2-a-2-adventitious-agents-safety-evaluation";
                    // Facility and adventitious-agent leaves are matched by element name, not by
                    // title.
                    xpathPattern = "//" + nodeName;
                    var jsonString = eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.DocumentDescription];
                    var documentdetails = JsonConvert.DeserializeObject<List<dynamic>>(jsonString);
                    var dosageForm = string.Empty;
                    var dosageStrength = string.Empty;
                    foreach (var detail in documentdetails)
                    {
                        //Need to Sync with Json Property Names in R0022
                        if (detail is JObject jsonObject &&
                            jsonObject["AttKindEnumCode"]?.ToString() == "99" &&
                            jsonObject["AttKindName"]?.ToString() == Core.Base.Xml.IndexR022XmlDocument.AttributeKindNameDosageForm)
                            dosageForm = jsonObject["AttEnumText"]?.ToString();
                        if (detail is JObject jsonObject2 &&
                            jsonObject2["AttKindEnumCode"]?.ToString() == "99" &&
                            jsonObject2["AttKindName"]?.ToString() == Core.Base.Xml.IndexR022XmlDocument.AttributeKindNameDosageStrength)
                            dosageStrength = jsonObject2["AttEnumText"]?.ToString();
                    }
                    if (eaeuProperties.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.DrugProductName))
                    {
                        valueToMatch = string.Format("product-name=\"{0}\"", eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.DrugProductName]);
                    }
                    if (eaeuProperties.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.ActiveSubstanceName))
                    {
                        valueToMatch = string.IsNullOrEmpty(valueToMatch) ? $"substance=\"{eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.ActiveSubstanceName]}\"" : $"{valueToMatch} " + $"substance=\"{eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.ActiveSubstanceName]}\"";
                    }
                    if (!string.IsNullOrEmpty(dosageForm) && !string.IsNullOrEmpty(dosageStrength))
                    {
                        valueToMatch = string.IsNullOrEmpty(valueToMatch) ? $"dosageform=\"{dosageForm} {dosageStrength}\"" : $"{valueToMatch} " + $"dosageform=\"{dosageForm} {dosageStrength}\"";
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(dosageForm) && string.IsNullOrEmpty(dosageStrength))
                        {
                            valueToMatch = string.IsNullOrEmpty(valueToMatch) ? $"dosageform=\"{dosageForm}\"" : $"{valueToMatch} " + $"dosageform=\"{dosageForm}\"";
                        }
                        else if (!string.IsNullOrEmpty(dosageStrength) && string.IsNullOrEmpty(dosageForm))
                        {
                            valueToMatch = string.IsNullOrEmpty(valueToMatch) ? $"dosageform=\"{dosageStrength}\"" : $"{valueToMatch} " + $"dosageform=\"{dosageStrength}\"";
                        }
                    }
                    if (eaeuProperties.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.ManufacturerName))
                    {
                        valueToMatch = string.IsNullOrEmpty(valueToMatch) ? $"manufacturer=\"{eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.ManufacturerName]}\"" : $"{valueToMatch} " + $"manufacturer=\"{eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.ManufacturerName]}\"";
                    }
                    matchFlag = true;
                    checkModifiedFileValue = true;
                }

                // Node-group sections need at least one metadata attribute to find their folder.
                // Without one, the leaf is reported and not inserted, rather than being dropped
                // into an arbitrary node group.
                if (string.IsNullOrEmpty(valueToMatch) && checkModifiedFileValue)
                {
                    // Log specific validation failure for Leaf element
                    Settings.Logger.ImportError(null
                                                , "Error.Import.Leaf.Failed.2"
                                                , leaf.Title
                                                , " Required metadata may be incomplete or missing");
                    return;
                }
                XmlElement xmlElement = null;
                if (string.IsNullOrEmpty(nodeName))
                {
                    xmlElement = (XmlElement)xmlDocument.Handle.SelectSingleNode(xpathPattern);
                }
                else
                {
                    var xmlNodeList = xmlDocument.Handle.SelectNodes(xpathPattern);
                    foreach (XmlElement node in xmlNodeList)
                    {
                        // Title-matched searches compare the element itself. Other searches
                        // compare the enclosing node group found by walking up from a template
                        // holder.
                        if (matchFlag)
                        {
                            var name = node.Name;
                            if (!string.Equals(name, nodeName, StringComparison.CurrentCultureIgnoreCase))
                            {
                                continue;
                            }
                            // Matching is a case-insensitive substring search over the serialized
                            // element. The attribute order built in valueToMatch must therefore
                            // equal the order in which the node group serializes them.
                            var metaDataFlag = node.OuterXml.IndexOf(valueToMatch, StringComparison.OrdinalIgnoreCase);
                            if (metaDataFlag > -1)
                            {
                                xmlElement = node;
                                break;
                            }
                        }
                        else
                        {
                            XmlNode parentNode = node.ParentNode;
                            var parentName = parentNode.Name;
                            // For 3.2.P.4 excipient leaves, only holders whose direct parent
                            // carries the matching excipient attribute are considered.
                            if (!string.IsNullOrEmpty(valueToExclude))
                            {
                                var indexFlag = parentNode.OuterXml.IndexOf(valueToExclude, StringComparison.OrdinalIgnoreCase);
                                if (indexFlag < 0)
                                {
                                    continue;
                                }
                            }
                            // Climbs ancestors until the element name equals nodeName. If no
                            // ancestor matches, ParentNode eventually becomes null and this
                            // throws. The outer catch then logs the failure and skips the leaf.
                            while (!string.Equals(parentName, nodeName, StringComparison.CurrentCultureIgnoreCase))
                            {
                                parentNode = parentNode.ParentNode;
                                parentName = parentNode.Name;
                            }
                            if (string.Equals(parentName, nodeName, StringComparison.CurrentCultureIgnoreCase))
                            {
                                var metaDataFlag = parentNode.OuterXml.IndexOf(valueToMatch, StringComparison.OrdinalIgnoreCase);
                                if (metaDataFlag > -1)
                                {
                                    xmlElement = node;
                                    break;
                                }
                            }
                        }
                    }
                }
                // If no node matched, xmlElement stays null. ichLeaf is then expected to be null
                // too, and the leaf is silently skipped.
                var ichLeaf = xmlDocument.GetXmlElement(xmlElement);
                if (ichLeaf != null)
                {
                    var leafToInsert = CreateLeaf(xmlDocument, leaf, isValidation, eaeuProperties);
                    var nodeExtension = eaeuProperties["NodeExtension"];
                    var arrayOfNodeExtension = JsonConvert.DeserializeObject<List<dynamic>>(nodeExtension);
                    var targetToInsert = BuildNodeExtensionStructure(xmlDocument, isValidation, eaeuProperties, ichLeaf, arrayOfNodeExtension,0, nodeExtLeafPaths);
                    var toInsertInFolder = FolderService.Value.Open(targetToInsert);
                    var lastLeaf = toInsertInFolder.LastElement;
                    // New leaves go after the folder's last element, so records keep the order in
                    // which they appear in the source file.
                    if (lastLeaf == null)
                        toInsertInFolder.InsertLeaf(leafToInsert);
                    else
                        toInsertInFolder.InsertLeafAfter(leafToInsert, lastLeaf);
                }
            }
            catch (Exception ex)
            {
                Log.Error("ProcessLeaf threw exception at leaf: " + leaf.HRef, ex);
            }
        }

        /// <summary>
        /// This method is used to create LeafElement Instance
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <param name="leaf"></param>
        /// <param name="isValidation"></param>
        /// <param name="eaeuProperties"></param>
        /// <returns></returns>
        private ILeafElement CreateLeaf(IXmlDocument xmlDocument, ILeafObject leaf, Boolean isValidation, Dictionary<string, string> eaeuProperties)
        {
            // Checksum algorithm and value arrive as DrugAttributeEnumText keyed by attribute
            // kind. They are stored under "DrugAttributeEnumText[<kind>]".
            string drugAttributeEnumTextAlgKey = Core.Base.Xml.IndexR022XmlDocument.DrugAttributeEnumText + "[" + Core.Base.Xml.IndexR022XmlDocument.AttributeKindNameCheck_Alg + "]";
            string drugAttributeEnumTextCheckSumKey = Core.Base.Xml.IndexR022XmlDocument.DrugAttributeEnumText + "[" + Core.Base.Xml.IndexR022XmlDocument.AttributeKindNameChecksum + "]";
            string checkAlg = null;
            string checkSum = null;

            var newLeafElement = xmlDocument.CreateLeafElement();
            var xmlElement = xmlDocument.GetXmlElement(newLeafElement);
            var eLeaf = CreateLeafElement(xmlElement);
            xmlDocument.AppendTitleElement(newLeafElement, leaf.Title);
            eLeaf.Operation = leaf.Operation;


            // Create modiefied file
            if (eaeuProperties.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.ModifiedFile))
            {
                // A modified-file reference already present, such as one set for a delete, wins
                // over the computed one.
                eLeaf.ModifiedFile = eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.ModifiedFile];
            }
            else
            {
                SetModifiedFileAttribute(eLeaf, leaf, isValidation);
            }
            SetHRef(newLeafElement, xmlDocument, leaf);
            xmlDocument.SetTypeAttribute(newLeafElement);

            // Checksum subelements:
            if (eaeuProperties != null)
            {
                eaeuProperties.TryGetValue(drugAttributeEnumTextAlgKey, out checkAlg);
                eaeuProperties.TryGetValue(drugAttributeEnumTextCheckSumKey, out checkSum);
                // Every record reaching this point must carry OperationAtribute, since the indexer
                // throws when the key is absent.
                var operationElement = eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.OperationAtribute];
                if (!string.IsNullOrEmpty(operationElement) && operationElement.Equals("Delete", StringComparison.OrdinalIgnoreCase))
                {
                    var documentDescription = eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.DocumentDescription];
                    var documentDescriptions = JsonConvert.DeserializeObject<List<JObject>>(documentDescription);
                    if (documentDescriptions != null)
                    {
                        foreach (var description in documentDescriptions)
                        {
                            var attKindName = description["AttKindName"]?.ToString();
                            var attKindEnumCode = description["AttKindEnumCode"]?.ToString();

                            if (attKindName == Core.Base.Xml.IndexR022XmlDocument.AttributeKindNameNovelExcipient && attKindEnumCode == "99")
                            {
                                var attEnumText = description["AttEnumText"]?.ToString() ?? string.Empty;
                                // Novel-excipient text is stored in folder-safe form for deletes.
                                // This keeps it consistent with the folder names built from it.
                                description["AttEnumText"] = FormatTitle(attEnumText.Trim(), 64);
                            }
                        }
                        eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.DocumentDescription] = JsonConvert.SerializeObject(documentDescriptions);
                    }
                }
            }

            // The algorithm name is lowercased and defaults to "md5" when the file gives none.
            eLeaf.ChecksumType = checkAlg?.ToLower() ?? "md5";
            eLeaf.Checksum = checkSum ?? leaf.Checksum;
            eLeaf.ApplicationVersion = leaf.ApplicationVersion;

            // Every listed property name is copied from the record onto the leaf element.
            foreach (var propertyElementName in Core.Base.Xml.IndexR022XmlDocument.LeafPropertyElementNames)
            {
                SetLeafProperties(newLeafElement, propertyElementName, eaeuProperties);
            }
            return eLeaf;
        }

        /// <summary>
        /// Reads the source index a second time and builds one ICH leaf per record. Non-delete
        /// records are placed immediately. Delete records are collected and resolved in a single
        /// batched lookup after reading ends.
        /// </summary>
        private void CreateAgentLeafsFromR022Index(IEctdTemplate ichTemplate, Interface.Xml.IIchIndexXmlDocument index, Boolean isValidation)
        {
            var r022TemplateFile = string.Empty;
            if (RO22IndexFile == null)
            {
                var path = Settings.IndexXmlPath;
                RO22IndexFile = GetFileService().Open(Settings, CreateFilePathWith1Params(path));
            }

            r022TemplateFile = RO22IndexFile?.LocalCopy.FullName;

            if (!string.IsNullOrEmpty(r022TemplateFile))
            {
                var tempMappingCodeWithLeafPath = new Dictionary<string, string>();
                var r022IndexXmlDoc = (Core.Base.Xml.IndexR022XmlDocument)CreateXmlService.Value.CreateIndexR022XmlDocument(null);
                r022IndexXmlDoc.ichNodeGroupTemplate = ichNodeGroupTemplate;
                r022IndexXmlDoc.GetCodeToLeafPath(tempMappingCodeWithLeafPath, ichTemplate);

                var settings = new XmlReaderSettings();
                using (var reader = XmlReader.Create(r022TemplateFile, settings))
                {
                    ILeafObject docLeaf = null;
                    var eaeuProperties = new Dictionary<string, string>();
                    var nodeExtLeafPaths = new Dictionary<string, IXmlElement>();
                    // key collects the attribute entries of the current record. It is reset at
                    // each record end, not at record start.
                    var key = new List<dynamic>();
                    var listEAEUProperties = new List<dynamic>();
                    var docCodeName = string.Empty;
                    // isAdoc marks a record that contained an embedded binary copy. Such records
                    // were already handled when their binary element was read, so the end-element
                    // branch skips them.
                    var isAdoc = false;

                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element
                         && reader.Name == "hccdo:RegistrationDossierDocDetails")
                        {
                            docLeaf = null;
                            eaeuProperties = new Dictionary<string, string>();
                            docCodeName = string.Empty;
                        }
                        else if (reader.NodeType == XmlNodeType.Element
                               && reader.Name == Core.Base.Xml.IndexR022XmlDocument.PropertyNamePrefixNSDict[Core.Base.Xml.IndexR022XmlDocument.DocName] + ":" + Core.Base.Xml.IndexR022XmlDocument.DocName)
                        {
                            reader.Read();
                            eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.DocName, reader.Value);
                        }
                        else if (reader.NodeType == XmlNodeType.Element
                               && reader.Name == Core.Base.Xml.IndexR022XmlDocument.PropertyNamePrefixNSDict[Core.Base.Xml.IndexR022XmlDocument.DrugRegistrationDocCode] + ":" + Core.Base.Xml.IndexR022XmlDocument.DrugRegistrationDocCode)
                        {
                            reader.Read();
                            eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.DrugRegistrationDocCode, reader.Value);
                        }
                        else if (reader.NodeType == XmlNodeType.Element
                               && reader.Name == Core.Base.Xml.IndexR022XmlDocument.PropertyNamePrefixNSDict[Core.Base.Xml.IndexR022XmlDocument.DocCreationDate] + ":" + Core.Base.Xml.IndexR022XmlDocument.DocCreationDate)
                        {
                            reader.Read();
                            eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.DocCreationDate, reader.Value);
                        }

                        else if (reader.NodeType == XmlNodeType.Element
                               && reader.Name == Core.Base.Xml.IndexR022XmlDocument.PropertyNamePrefixNSDict[Core.Base.Xml.IndexR022XmlDocument.DocCopyBinaryText] + ":" + Core.Base.Xml.IndexR022XmlDocument.DocCopyBinaryText)
                        {
                            try
                            {
                                isAdoc = true;
                                // Only the part after the last dot of mediaTypeCode is kept, and
                                // only "pdf" produces a file.
                                var mimetype = reader.GetAttribute("mediaTypeCode");
                                if (!string.IsNullOrEmpty(mimetype))
                                {
                                    mimetype = System.IO.Path.GetExtension(mimetype).Replace(".", string.Empty);
                                }
                                // DocName and the document code must already have been read. This
                                // depends on their elements coming before the binary element in
                                // the record.
                                var docCode = eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.DrugRegistrationDocCode];
                                var fileName = System.IO.Path.GetFileName(eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.DocName]);
                                // The creation date is used as the modified-file value. An absent
                                // date gives an empty string.
                                var modifiedFileValue = eaeuProperties.FirstOrDefault(pro => pro.Key == Core.Base.Xml.IndexR022XmlDocument.DocCreationDate).Value != null ? eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.DocCreationDate] : string.Empty;
                                if (!string.IsNullOrEmpty(docCode) && !string.IsNullOrEmpty(fileName))
                                {
                                    var ichPathName = string.Empty;
                                    foreach (VELTATIA.TRS.Common.Data.Interface.INamedObject x in R022DocCodes)
                                    {
                                        if (string.Equals(x.Description, docCode, StringComparison.OrdinalIgnoreCase))
                                        {
                                            if (tempMappingCodeWithLeafPath.ContainsKey(x.Name))
                                            {
                                                ichPathName = tempMappingCodeWithLeafPath[x.Name];
                                                docCodeName = x.Name;
                                                break;
                                            }
                                        }
                                    }

                                    if (!string.IsNullOrEmpty(ichPathName) && IsIchLeaf(ichPathName))
                                    {
                                        ILeafObject leaf = new LeafObject();
                                        var leafNode = new Common.Data.Domain.EctdLeafnode
                                        {
                                            LeafNodeKey = 0,
                                            SortOrder = 0,
                                            SubmissionKey = 0,
                                            Title = fileName,
                                            LeafId = "",
                                            Operation = string.Empty,
                                            ModifiedFile = modifiedFileValue,
                                            LifecycleOrigin = 0,
                                            NodeGroupKey = 0,
                                            FolderNodeKey = 0,
                                            LeafNodeStatus = 0,
                                            LeafType = Convert.ToInt64(Common.Data.Interface.Enums.LeafType.Elneren),
                                            FileTag = "",
                                            SiteId = "",
                                            Checksum = "",
                                            DmsRenditionKey = 0
                                        };
                                        leafNode.PropertyKey = 0;
                                        var m2xxxSection = string.Empty;

                                        //non-ich leaf xlink are always m-1
                                        if (!IsIchLeaf(eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.DocName]))
                                        {
                                            foreach (var item in key)
                                            {
                                                var attKindEnumCode = GetPropertyValue(item, "AttKindEnumCode") as string;
                                                var attEnumText = GetPropertyValue(item, "AttEnumText") as string;
                                                // To get relevant folder structure for IchLeaf
                                                if (attKindEnumCode != null && attKindEnumCode == "05" &&
                                                    attEnumText != null && IsIchLeaf(attEnumText))
                                                {
                                                    m2xxxSection = attEnumText;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            m2xxxSection = eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.DocName];
                                        }
                                        var nodeGroupSection = string.Empty;
                                        var nodeExtension = ExtractNodeExtensionFromOutput(ichPathName, key, ref nodeGroupSection);

                                        if (!string.IsNullOrEmpty(m2xxxSection))
                                        {
                                            var fileValue = System.IO.Path.GetFileName(m2xxxSection);
                                            if (!(string.IsNullOrEmpty(fileValue) || fileValue.Equals(leafNode.Title)))
                                            {
                                                leafNode.Title = fileValue;
                                            }
                                            // Empty parts leave doubled slashes, which the Replace
                                            // collapses. For example, "m2/23-qos/", "" and "a.pdf"
                                            // give "m2/23-qos//a.pdf", which becomes
                                            // "m2/23-qos/a.pdf".
                                            leafNode.XlinkHref = $"{ichPathName.TrimEnd('/')}/{nodeGroupSection.Trim('/')}/{leafNode.Title.Trim('/')}".Replace("//", "/").Replace(@"\\", @"\");
                                        }
                                        else
                                        {
                                            leafNode.XlinkHref = $"{ichPathName.TrimEnd('/')}/{nodeGroupSection.Trim('/')}/{leafNode.Title.Trim('/')}".Replace("//", "/").Replace(@"\\", @"\");
                                        }
                                        eaeuProperties.Add("NodeExtension", JsonConvert.SerializeObject(nodeExtension.ToArray()));
                                        if (listEaeuPropertiesMetaData != null && listEaeuPropertiesMetaData.Count > 0)
                                        {
                                            // The metadata saved in the first pass is found by
                                            // DocId. The href is then rebuilt from it, replacing
                                            // the one built just above.
                                            var metaData = listEaeuPropertiesMetaData.Where(x => x[Core.Base.Xml.IndexR022XmlDocument.DocId] == eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.DocId])?.FirstOrDefault();
                                            leafNode.XlinkHref = ichPathName + "/" + leafNode.Title;
                                            leafNode.XlinkHref = BuildICHXlinkHref(metaData, leafNode.XlinkHref, ichPathName, leafNode.Title);
                                            // On Windows, GetDirectoryName returns backslashes, so
                                            // they are converted back to forward slashes before
                                            // the node-group section and title are appended.
                                            var modifiedFileName = System.IO.Path.GetDirectoryName(leafNode.XlinkHref.TrimEnd('/')).Replace(@"\", @"/"); 
                                            leafNode.XlinkHref = $"{modifiedFileName}/{nodeGroupSection.Trim('/')}/{leafNode.Title.Trim('/')}".Replace("//", "/").Replace(@"\\", @"\");
                                        }
                                        leafNode.ReferenceLeafNodeKey = 0;
                                        leaf.DataModel = leafNode;

                                        var hasErrors = false;
                                        if (string.Equals(mimetype, "pdf", StringComparison.OrdinalIgnoreCase))
                                        {
                                            var configurationSettings = ImportSettings;
                                            if (isValidation)
                                            {
                                                configurationSettings = ValidationSettings;
                                            }
                                            var parentFolder = System.IO.Path.Combine(PreImportTmpPath, configurationSettings.Job.Options.SourceApplicationName);
                                            var parentPath = CreateDmsDirectoryPath(parentFolder);
                                            parentPath = parentPath.Combine(configurationSettings.SourceSequence.ToString());

                                            var parent = CreateDirectory().Create(configurationSettings, parentPath);

                                            var parentHref = GetHRef(false, leaf);
                                            try
                                            {
                                                // The file is named after the section path only when
                                                // that path differs from the leaf href.
                                                var docName = string.IsNullOrEmpty(m2xxxSection) || parentHref.Equals(m2xxxSection) ? parentHref : m2xxxSection;
                                                // The reader is passed in so the embedded binary is
                                                // consumed at its current position. The surrounding
                                                // loop resumes after it.
                                                GenerateFileFromIndexR022(reader, docName, parent, configurationSettings, ref leaf, ref hasErrors, parentHref);
                                                docLeaf = leaf;
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.Error(ex.Message, ex);
                                                docLeaf = null;
                                            }
                                        }
                                        else
                                        {
                                            // Non-PDF documents get no leaf and are reported
                                            // instead.
                                            Settings.Logger.ImportError(null, Tables.Error_Imported_NonPdf_1, leaf.Title);
                                        }

                                        if (hasErrors)
                                        {
                                            // BinaryMode records that writing the file reported
                                            // errors, so later steps can see it.
                                            eaeuProperties.Add("BinaryMode", hasErrors.ToString());
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex);
                                // A failed record is reported by DocId when one was read. The scan
                                // then continues with the next element.
                                Settings.Logger.ImportError(null, Tables.Error_Import_Leaf_Failed_2, "DocId", eaeuProperties.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.DocId) ? eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.DocId] : string.Empty);
                            }
                        }
                        else if (reader.NodeType == XmlNodeType.Element
                               && reader.Name == OperationAtributeSelector)
                        {
                            reader.Read();
                            eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.OperationAtribute, reader.Value);
                        }
                        else if (reader.NodeType == XmlNodeType.Element
                               && reader.Name == Core.Base.Xml.IndexR022XmlDocument.PropertyNamePrefixNSDict[Core.Base.Xml.IndexR022XmlDocument.RegistrationFileIndicator] + ":" + Core.Base.Xml.IndexR022XmlDocument.RegistrationFileIndicator)
                        {
                            reader.Read();
                            eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.RegistrationFileIndicator, reader.Value);
                        }
                        else if (reader.NodeType == XmlNodeType.Element
                               && reader.Name == Core.Base.Xml.IndexR022XmlDocument.PropertyNamePrefixNSDict[Core.Base.Xml.IndexR022XmlDocument.DocId] + ":" + Core.Base.Xml.IndexR022XmlDocument.DocId)
                        {
                            reader.Read();
                            eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.DocId, reader.Value);
                        }
                        else if (reader.NodeType == XmlNodeType.Element
                              && reader.Name == Core.Base.Xml.IndexR022XmlDocument.PropertyNamePrefixNSDict[Core.Base.Xml.IndexR022XmlDocument.DrugRegistrationDocName] + ":" + Core.Base.Xml.IndexR022XmlDocument.DrugRegistrationDocName)
                        {
                            reader.Read();
                            eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.DrugRegistrationDocName, reader.Value);
                        }
                        else if (reader.NodeType == XmlNodeType.Element
                              && reader.Name == Core.Base.Xml.IndexR022XmlDocument.PropertyNamePrefixNSDict[Core.Base.Xml.IndexR022XmlDocument.DrugRegistrationFileCode] + ":" + Core.Base.Xml.IndexR022XmlDocument.DrugRegistrationFileCode)
                        {
                            reader.Read();
                            eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.DrugRegistrationFileCode, reader.Value);
                        }
                        else if (reader.NodeType == XmlNodeType.Element
                              && reader.Name == Core.Base.Xml.IndexR022XmlDocument.PropertyNamePrefixNSDict[Core.Base.Xml.IndexR022XmlDocument.DrugRegistrationFileName] + ":" + Core.Base.Xml.IndexR022XmlDocument.DrugRegistrationFileName)
                        {
                            reader.Read();
                            eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.DrugRegistrationFileName, reader.Value);
                        }
                        else if (reader.NodeType == XmlNodeType.Element
                              && reader.Name == Core.Base.Xml.IndexR022XmlDocument.PropertyNamePrefixNSDict[Core.Base.Xml.IndexR022XmlDocument.DocValidityDate] + ":" + Core.Base.Xml.IndexR022XmlDocument.DocValidityDate)
                        {
                            reader.Read();
                            eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.DocValidityDate, reader.Value);
                        }
                        else if (reader.NodeType == XmlNodeType.Element
                              && reader.Name == Core.Base.Xml.IndexR022XmlDocument.PropertyNamePrefixNSDict[Core.Base.Xml.IndexR022XmlDocument.BusinessEntityName] + ":" + Core.Base.Xml.IndexR022XmlDocument.BusinessEntityName)
                        {
                            reader.Read();
                            eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.BusinessEntityName, reader.Value);
                        }
                        else if (reader.NodeType == XmlNodeType.Element
                              && reader.Name == Core.Base.Xml.IndexR022XmlDocument.PropertyNamePrefixNSDict[Core.Base.Xml.IndexR022XmlDocument.DrugAttributeEnumText] + ":" + Core.Base.Xml.IndexR022XmlDocument.DrugAttributeEnumText)
                        {
                            string attributeKindName = reader.GetAttribute("AttributeKindName");
                            string drugAttributeKindEnumCode = reader.GetAttribute("DrugAttributeKindEnumCode");
                            reader.Read();
                            string attEnumText = reader.Value;
                            if (attributeKindName == Core.Base.Xml.IndexR022XmlDocument.AttributeKindNameChecksum)
                            {
                                eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.DrugAttributeEnumText + "[" + Core.Base.Xml.IndexR022XmlDocument.AttributeKindNameChecksum + "]", reader.Value);
                            }
                            else if (attributeKindName == Core.Base.Xml.IndexR022XmlDocument.AttributeKindNameCheck_Alg)
                            {
                                eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.DrugAttributeEnumText + "[" + Core.Base.Xml.IndexR022XmlDocument.AttributeKindNameCheck_Alg + "]", reader.Value);
                            }
                            key.Add(new { AttKindName = attributeKindName, AttEnumText = attEnumText, AttKindEnumCode = drugAttributeKindEnumCode });
                        }
                        else if (reader.NodeType == XmlNodeType.Element
                              && reader.Name == Core.Base.Xml.IndexR022XmlDocument.PropertyNamePrefixNSDict[Core.Base.Xml.IndexR022XmlDocument.AnyDetails] + ":" + Core.Base.Xml.IndexR022XmlDocument.AnyDetails)
                        {
                            reader.Read();
                            eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.AnyDetails, reader.Value);
                        }
                        else if (reader.NodeType == XmlNodeType.Element
                              && reader.Name == Core.Base.Xml.IndexR022XmlDocument.PropertyNamePrefixNSDict[Core.Base.Xml.IndexR022XmlDocument.ActiveSubstanceName] + ":" + Core.Base.Xml.IndexR022XmlDocument.ActiveSubstanceName)
                        {
                            reader.Read();
                            eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.ActiveSubstanceName, reader.Value);
                        }
                        else if (reader.NodeType == XmlNodeType.Element
                              && reader.Name == Core.Base.Xml.IndexR022XmlDocument.PropertyNamePrefixNSDict[Core.Base.Xml.IndexR022XmlDocument.AuxiliarySubstanceName] + ":" + Core.Base.Xml.IndexR022XmlDocument.AuxiliarySubstanceName)
                        {
                            reader.Read();
                            eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.AuxiliarySubstanceName, reader.Value);
                        }
                        else if (reader.NodeType == XmlNodeType.Element
                              && reader.Name == Core.Base.Xml.IndexR022XmlDocument.PropertyNamePrefixNSDict[Core.Base.Xml.IndexR022XmlDocument.DrugProductName] + ":" + Core.Base.Xml.IndexR022XmlDocument.DrugProductName)
                        {
                            reader.Read();
                            eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.DrugProductName, reader.Value);
                        }
                        else if (reader.NodeType == XmlNodeType.Element
                              && reader.Name == Core.Base.Xml.IndexR022XmlDocument.PropertyNamePrefixNSDict[Core.Base.Xml.IndexR022XmlDocument.IndicationText] + ":" + Core.Base.Xml.IndexR022XmlDocument.IndicationText)
                        {
                            reader.Read();
                            eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.IndicationText, reader.Value);
                        }
                        else if (reader.NodeType == XmlNodeType.Element
                              && reader.Name == Core.Base.Xml.IndexR022XmlDocument.PropertyNamePrefixNSDict[Core.Base.Xml.IndexR022XmlDocument.ManufacturerName] + ":" + Core.Base.Xml.IndexR022XmlDocument.ManufacturerName)
                        {
                            reader.Read();
                            eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.ManufacturerName, reader.Value);
                        }
                        else if (reader.NodeType == XmlNodeType.EndElement
                              && reader.Name == "hccdo:RegistrationDossierDocDetails")
                        {
                            var isOperationDelete=false;

                            if (!isAdoc)
                            {
                                try
                                {
                                    var fileName = string.Empty;
                                    var extension = string.Empty;
                                    var docCode = eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.DrugRegistrationDocCode];
                                    // Every record reaching its end must carry OperationAtribute,
                                    // or this throws and the record is reported.
                                    isOperationDelete = eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.OperationAtribute].Equals("Delete", StringComparison.OrdinalIgnoreCase);
                                    var modifiedFileValue = eaeuProperties.FirstOrDefault(pro => pro.Key == Core.Base.Xml.IndexR022XmlDocument.DocCreationDate).Value != null ? eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.DocCreationDate] : string.Empty;
                                    // A delete has no file, so its name and extension stay empty
                                    // and only the document code is required.
                                    if (!isOperationDelete)
                                    {
                                        //Only metadata no folder/nodes so need to extra information
                                        fileName = System.IO.Path.GetFileName(eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.DocName]);
                                        extension = System.IO.Path.GetExtension(eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.DocName]).Replace(".", string.Empty);
                                    }
                                    if (!string.IsNullOrEmpty(docCode) && (isOperationDelete ||!string.IsNullOrEmpty(fileName)))
                                    {
                                        var ichPathName = string.Empty;
                                        foreach (VELTATIA.TRS.Common.Data.Interface.INamedObject x in R022DocCodes)
                                        {
                                            if (string.Equals(x.Description, docCode, StringComparison.OrdinalIgnoreCase))
                                            {
                                                if (tempMappingCodeWithLeafPath.ContainsKey(x.Name))
                                                {
                                                    ichPathName = tempMappingCodeWithLeafPath[x.Name];
                                                    docCodeName = x.Name;
                                                    break;
                                                }
                                            }
                                        }

                                        if (!string.IsNullOrEmpty(ichPathName) && IsIchLeaf(ichPathName))
                                        {
                                            ILeafObject leaf = new LeafObject();
                                            var leafNode = new Common.Data.Domain.EctdLeafnode
                                            {
                                                LeafNodeKey = 0,
                                                SortOrder = 0,
                                                SubmissionKey = 0,
                                                Title = fileName,
                                                LeafId = "",
                                                Operation = string.Empty,
                                                ModifiedFile = modifiedFileValue,
                                                LifecycleOrigin = 0,
                                                NodeGroupKey = 0,
                                                FolderNodeKey = 0,
                                                LeafNodeStatus = 0,
                                                LeafType = Convert.ToInt64(Common.Data.Interface.Enums.LeafType.Elneren),
                                                FileTag = "",
                                                SiteId = "",
                                                Checksum = "",
                                                DmsRenditionKey = 0
                                            };
                                            leafNode.PropertyKey = 0;
                                            var m2xxxSection = string.Empty;


                                            if (isOperationDelete)
                                            {
                                                //Conditions not checked. 
                                            }
                                            //non-ich leaf xlink are always m-1
                                            else if (!IsIchLeaf(eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.DocName]))
                                            {
                                                foreach (var item in key)
                                                {
                                                    var attKindEnumCode = GetPropertyValue(item, "AttKindEnumCode") as string;
                                                    var attEnumText = GetPropertyValue(item, "AttEnumText") as string;
                                                    // To get relevant folder structure for IchLeaf
                                                    if (attKindEnumCode != null && attKindEnumCode == "05" &&
                                                        attEnumText != null && IsIchLeaf(attEnumText))
                                                    {
                                                        m2xxxSection = attEnumText;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                m2xxxSection = eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.DocName];
                                            }
                                            var nodeGroupSection = string.Empty;
                                            var nodeExtension = ExtractNodeExtensionFromOutput(ichPathName, key, ref nodeGroupSection);

                                            if (!string.IsNullOrEmpty(m2xxxSection))
                                            {
                                                var fileValue = System.IO.Path.GetFileName(m2xxxSection);
                                                if (!(string.IsNullOrEmpty(fileValue) || fileValue.Equals(leafNode.Title)))
                                                {
                                                    leafNode.Title = fileValue;
                                                }
                                                leafNode.XlinkHref = $"{ichPathName.TrimEnd('/')}/{nodeGroupSection.Trim('/')}/{leafNode.Title.Trim('/')}".Replace("//", "/").Replace(@"\\", @"\");
                                            }
                                            else
                                            {
                                                leafNode.XlinkHref = $"{ichPathName.TrimEnd('/')}/{nodeGroupSection.Trim('/')}/{leafNode.Title.Trim('/')}".Replace("//", "/").Replace(@"\\", @"\");
                                            }
                                            eaeuProperties.Add("NodeExtension", JsonConvert.SerializeObject(nodeExtension.ToArray()));
                                            if (isOperationDelete)
                                            {
                                                //Conditions not checked. 
                                            }
                                            else if (listEaeuPropertiesMetaData != null && listEaeuPropertiesMetaData.Count > 0)
                                            {
                                                var metaData = listEaeuPropertiesMetaData.Where(x => x[Core.Base.Xml.IndexR022XmlDocument.DocId] == eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.DocId])?.FirstOrDefault();
                                                leafNode.XlinkHref = ichPathName + "/" + leafNode.Title;
                                                leafNode.XlinkHref = BuildICHXlinkHref(metaData, leafNode.XlinkHref, ichPathName, leafNode.Title);
                                                var modifiedFileName = System.IO.Path.GetDirectoryName(leafNode.XlinkHref.TrimEnd('/')).Replace(@"\", @"/"); 
                                                leafNode.XlinkHref = $"{modifiedFileName}/{nodeGroupSection.Trim('/')}/{leafNode.Title.Trim('/')}".Replace("//", "/").Replace(@"\\", @"\");
                                            }
                                            leafNode.ReferenceLeafNodeKey = 0;
                                            leaf.DataModel = leafNode;

                                            var hasErrors = false;
                                            if (isOperationDelete)
                                            {
                                                // A delete keeps an empty checksum because there is
                                                // no file content to hash.
                                                leaf.Checksum = string.Empty;
                                                docLeaf = leaf;
                                            }
                                            else if (string.Equals(extension, "pdf", StringComparison.OrdinalIgnoreCase))
                                            {
                                                var configurationSettings = ImportSettings;
                                                if (isValidation)
                                                {
                                                    configurationSettings = ValidationSettings;
                                                }
                                                var parentFolder = System.IO.Path.Combine(PreImportTmpPath, configurationSettings.Job.Options.SourceApplicationName);
                                                var parentPath = CreateDmsDirectoryPath(parentFolder);
                                                parentPath = parentPath.Combine(configurationSettings.SourceSequence.ToString());

                                                var parent = CreateDirectory().Create(configurationSettings, parentPath);

                                                var parentHref = GetHRef(false, leaf);
                                                try
                                                {
                                                    var docName = string.IsNullOrEmpty(m2xxxSection) || parentHref.Equals(m2xxxSection) ? parentHref : m2xxxSection;
                                                    GenerateFileFromIndexR022(reader, docName, parent, configurationSettings, ref leaf, ref hasErrors, parentHref);
                                                    docLeaf = leaf;
                                                }
                                                catch (Exception ex)
                                                {
                                                    Log.Error(ex.Message, ex);
                                                    docLeaf = null;
                                                }
                                            }
                                            else
                                            {
                                                Settings.Logger.ImportError(null, Tables.Error_Imported_NonPdf_1, leaf.Title);
                                            }

                                            if (hasErrors)
                                            {
                                                eaeuProperties.Add("BinaryMode", hasErrors.ToString());
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Error(ex);
                                    Settings.Logger.ImportError(null, Tables.Error_Import_Leaf_Failed_2, "DocId", eaeuProperties.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.DocId) ? eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.DocId] : string.Empty);
                                }
                            }

                            if (docLeaf != null && docLeaf.DataModel != null)
                            {
                                //Set Operation Atrribute From Meta Data Before Ich Leaf Creation
                                docLeaf.DataModel.Operation = eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.OperationAtribute];
                                // DocumentDescription is the JSON of all attributes collected for
                                // this record. The matching code reads it later.
                                eaeuProperties.Add(Core.Base.Xml.IndexR022XmlDocument.DocumentDescription, JsonConvert.SerializeObject(key.ToArray()));
                                if (isOperationDelete)
                                {
                                    var documentDescription = eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.DocumentDescription];
                                    var documentDescriptions = JsonConvert.DeserializeObject<List<JObject>>(documentDescription);
                                    if (documentDescriptions != null)
                                    {
                                        foreach (var description in documentDescriptions)
                                        {
                                            var attKindName = description["AttKindName"]?.ToString();
                                            var attKindEnumCode = description["AttKindEnumCode"]?.ToString();

                                            if (attKindName == Core.Base.Xml.IndexR022XmlDocument.AttributeKindNameNovelExcipient && attKindEnumCode == "99")
                                            {
                                                var attEnumText = description["AttEnumText"]?.ToString() ?? string.Empty;
                                                description["AttEnumText"] = FormatTitle(attEnumText.Trim(), 64);
                                            }
                                        }
                                        eaeuProperties[Core.Base.Xml.IndexR022XmlDocument.DocumentDescription] = JsonConvert.SerializeObject(documentDescriptions);
                                    }
                                    // Deletes are deferred together with the current metadata
                                    // list, because their folders and titles depend on the stored
                                    // earlier leaves.
                                    listEAEUProperties.Add(new { DocLeaf = docLeaf, EAEUProperties = eaeuProperties, DocCodeName = docCodeName, ListEaeuPropertiesMetaData = listEaeuPropertiesMetaData });
                                }
                                else if (listEaeuPropertiesMetaData != null && listEaeuPropertiesMetaData.Count > 0)
                                {
                                    ProcessLeafNodeGroup(index, docLeaf, isValidation, docCodeName, eaeuProperties, nodeExtLeafPaths);
                                }
                                else
                                {
                                    ProcessLeaf(index, docLeaf, isValidation, docCodeName, eaeuProperties, nodeExtLeafPaths);
                                }
                            }
                            // Attributes are reset only at record end. Anything read between
                            // records would carry into the next record.
                            key = new List<dynamic>();
                            isAdoc = false;
                        }

                    }
                    try
                    {
                        if (listEAEUProperties.Count == 0)
                        {
                            // The source file is released on this early return too, as it is at
                            // the normal end.
                            RO22IndexFile?.Dispose();
                            return;
                        }
                        IDictionary<string, string> metaDatas = new Dictionary<string, string>();
                        foreach (var items in listEAEUProperties)
                        {
                            var leaf = GetPropertyValue(items, "DocLeaf");
                            var itemEAEUProperties = GetPropertyValue(items, "EAEUProperties");
                            // The document code is wrapped in single quotes. The result forms a
                            // key such as "DOC7---'01.02'", which is passed to the repository
                            // lookup.
                            var finalValue = $"'{((Dictionary<string, string>)itemEAEUProperties)[Core.Base.Xml.IndexR022XmlDocument.DrugRegistrationDocCode]}'";
                            // Several deleted records can share the same DocId and code. The key
                            // check keeps one lookup entry per pair, because Dictionary.Add would
                            // throw on a duplicate key.
                            if (!metaDatas.ContainsKey($"{((Dictionary<string, string>)itemEAEUProperties)[Core.Base.Xml.IndexR022XmlDocument.DocId]}---{finalValue}"))
                                metaDatas.Add($"{((Dictionary<string, string>)itemEAEUProperties)[Core.Base.Xml.IndexR022XmlDocument.DocId]}---{finalValue}", ((Dictionary<string, string>)itemEAEUProperties)[Core.Base.Xml.IndexR022XmlDocument.DocId]);
                        }
                        // One batched query resolves every deferred delete against leaves already
                        // stored for the target application and sequence. That is why deletes are
                        // collected in listEAEUProperties first instead of being handled while
                        // reading.
                        var idata = LeafNodeFunc().GetLeafInfoByDocId(metaDatas, ImportSettings.TargetApplicationName, ImportSettings.TargetSequence.ToInt32());

                        var leafInfos = new List<LeafInfo>();
                        if (idata.Rows.Count > 0)
                        {
                           // Every column is read as object and converted. A DBNull in a numeric
                           // column throws from Convert.ToInt64 and ends the whole delete pass in
                           // the catch below.
                           leafInfos = idata.AsEnumerable().Select(x => new LeafInfo { PropertyKey = Convert.ToInt64(x.Field<object>("PropertyKey"))
                                                                                      , Value = Convert.ToString(x.Field<object>("Value"))
                                                                                      , LeafNodeKey = Convert.ToInt64(x.Field<object>("LeafNodeKey"))
                                                                                      , Title = Convert.ToString(x.Field<object>("Title"))
                                                                                      , Name = Convert.ToString(x.Field<object>("Name"))
                                                                                      , LeafID = Convert.ToString(x.Field<object>("LeafID"))
                                                                                      , SequenceNumber = Convert.ToInt64(x.Field<object>("SequenceNumber"))
                                                                                      , SubmissionKey = Convert.ToInt64(x.Field<object>("SubmissionKey"))
                            }).ToList();
                        }

                        // Copies stored metadata over the parsed values. An empty or null stored
                        // value is ignored, so it never erases a value read from the file.
                        var addOrOverRideProperty = new Action<Dictionary<string, string>, string, string>((properties, metadataName, metadataValue) =>
                            {
                                if (string.IsNullOrEmpty(metadataValue))
                                {
                                    return;
                                }
                                if (!properties.ContainsKey(metadataName))
                                {
                                    properties.Add(metadataName, metadataValue);
                                }
                                else
                                {
                                    properties[metadataName] = metadataValue;
                                }
                            });

                        foreach (var items in listEAEUProperties)
                        {
                            var itemLeaf = GetPropertyValue(items, "DocLeaf") as ILeafObject;
                            var itemProperties = GetPropertyValue(items, "EAEUProperties") as Dictionary<string, string>;
                            var docCode = GetPropertyValue(items, "DocCodeName") as string;
                            var metaData = GetPropertyValue(items, "ListEaeuPropertiesMetaData") as List<Dictionary<string, string>>;
                            if (itemLeaf != null && itemLeaf.DataModel != null)
                            {
                                var docId = itemProperties[Core.Base.Xml.IndexR022XmlDocument.DocId];
                                // The row whose Name is "DocId" and whose Value equals this
                                // record's id identifies the earlier leaf. Its PropertyKey is then
                                // used to collect all of that leaf's metadata rows.
                                var leafRowInfo = leafInfos.FirstOrDefault(x => x.Name.Equals("DocId") && x.Value == docId);
                                // Sequence numbers are zero-padded to four digits, so 3 becomes
                                // "0003". If there is no matching row, this is null.
                                var sequenceNumber = leafRowInfo?.SequenceNumber.ToString("0000");
                                var operation = leafRowInfo?.LeafID;
                                var title = leafRowInfo?.Title;
                                var leafNodeKey = leafRowInfo?.LeafNodeKey;
                                var propertyKey = leafRowInfo?.PropertyKey;
                                // With no matching row, propertyKey is null. Only rows with a null
                                // PropertyKey would then match, which none have after
                                // Convert.ToInt64, so the list is empty and no overrides happen.
                                var metadataInfos = leafInfos.Where(x => x.PropertyKey == propertyKey)?.ToList();
                                addOrOverRideProperty(itemProperties, Core.Base.Xml.IndexR022XmlDocument.ActiveSubstanceName, metadataInfos.FirstOrDefault(x => x.Name.Equals("ActiveSubstanceName"))?.Value);
                                addOrOverRideProperty(itemProperties, Core.Base.Xml.IndexR022XmlDocument.AuxiliarySubstanceName, metadataInfos.FirstOrDefault(x => x.Name.Equals("AuxiliarySubstanceName"))?.Value);
                                addOrOverRideProperty(itemProperties, Core.Base.Xml.IndexR022XmlDocument.DrugProductName, metadataInfos.FirstOrDefault(x => x.Name.Equals("DrugProductName"))?.Value);
                                addOrOverRideProperty(itemProperties, Core.Base.Xml.IndexR022XmlDocument.IndicationText, metadataInfos.FirstOrDefault(x => x.Name.Equals("IndicationText"))?.Value);
                                addOrOverRideProperty(itemProperties, Core.Base.Xml.IndexR022XmlDocument.ManufacturerName, metadataInfos.FirstOrDefault(x => x.Name.Equals("ManufacturerName"))?.Value);
                                var docDetailTotalChunkValue = metadataInfos.FirstOrDefault(x => x.Name.Equals("DocumentDetailTotalChunk"))?.Value;
                                var docDetailChunkvalues = metadataInfos.Where(x => x.Name.StartsWith("DocumentDescription"))?.Select(x => x)?.ToList();
                                // The stored description chunks take precedence over the
                                // attributes read from the file. This holds only when they decode
                                // to a non-empty string; an empty result still serializes as "[]"
                                // and overrides.
                                addOrOverRideProperty(itemProperties, Core.Base.Xml.IndexR022XmlDocument.DocumentDescription, JsonConvert.SerializeObject(CombineDocumentDetailChunks(docDetailTotalChunkValue, docDetailChunkvalues)));
                                // The modified-file reference points back to the earlier
                                // sequence's index.xml, using that leaf's LeafID as the fragment.
                                itemProperties.Add(Core.Base.Xml.IndexR022XmlDocument.ModifiedFile, SetModifiedFileAttribute(isValidation, sequenceNumber, operation, false));
                                var documentDetail = itemProperties[Core.Base.Xml.IndexR022XmlDocument.DocumentDescription];
                                var documentdetails = JsonConvert.DeserializeObject<List<dynamic>>(documentDetail);
                                foreach (var detail in documentdetails)
                                {
                                    //Need to Sync with Json Property Names in R0022
                                    if (detail is JObject jsonObject &&
                                        jsonObject["AttKindEnumCode"]?.ToString() == "99"
                                        )
                                    {
                                        if (jsonObject["AttKindName"]?.ToString() == Core.Base.Xml.IndexR022XmlDocument.AttributeKindNameDosageForm)
                                        {
                                            addOrOverRideProperty(itemProperties, Core.Base.Xml.IndexR022XmlDocument.AttributeKindNameDosageForm, jsonObject["AttEnumText"]?.ToString());
                                            addOrOverRideProperty(itemProperties, Core.Base.Xml.IndexR022XmlDocument.DosageFormName, jsonObject["AttEnumText"]?.ToString());
                                        }
                                        else if (jsonObject["AttKindName"]?.ToString() == Core.Base.Xml.IndexR022XmlDocument.AttributeKindNameDosageStrength)
                                        {
                                            addOrOverRideProperty(itemProperties, Core.Base.Xml.IndexR022XmlDocument.AttributeKindNameDosageStrength, jsonObject["AttEnumText"]?.ToString());
                                            addOrOverRideProperty(itemProperties, Core.Base.Xml.IndexR022XmlDocument.DosageStrengthName, jsonObject["AttEnumText"]?.ToString());
                                        }
                                        else if (jsonObject["AttKindName"]?.ToString() == Core.Base.Xml.IndexR022XmlDocument.AttributeKindNameNovelExcipient)
                                        {
                                            // The novel excipient is stored twice. The
                                            // attribute-kind key gets the folder-safe form (at
                                            // most 64 characters, hyphenated). NovelExcipientName
                                            // keeps the raw text, which ReplaceXml writes into the
                                            // node attribute.
                                            var attEnumText = FormatTitle(jsonObject["AttEnumText"]?.ToString()?.Trim(), 64);
                                            addOrOverRideProperty(itemProperties, Core.Base.Xml.IndexR022XmlDocument.AttributeKindNameNovelExcipient, attEnumText);
                                            addOrOverRideProperty(itemProperties, Core.Base.Xml.IndexR022XmlDocument.NovelExcipientName, jsonObject["AttEnumText"]?.ToString());
                                        }
                                        else if (jsonObject["AttKindName"]?.ToString() == Core.Base.Xml.IndexR022XmlDocument.AttributeProductSuffix)
                                        {
                                            addOrOverRideProperty(itemProperties, Core.Base.Xml.IndexR022XmlDocument.AttributeProductSuffix, jsonObject["AttEnumText"]?.ToString());
                                            addOrOverRideProperty(itemProperties, Core.Base.Xml.IndexR022XmlDocument.ProductSuffixName, jsonObject["AttEnumText"]?.ToString());
                                        }
                                    }
                                }
                                // tempMetadata is the same dictionary as itemProperties, not a
                                // copy. The DocName added below therefore lands in itemProperties
                                // as well, until it is overwritten with the title further down.
                                var tempMetadata = itemProperties;
                                // The list is replaced with just this one record. This makes
                                // ProcessIndexTemplateHolder below build node-group folders only
                                // for the current deleted document.
                                listEaeuProperties = new List<Dictionary<string, string>>();
                                foreach (VELTATIA.TRS.Common.Data.Interface.INamedObject x in R022DocCodes)
                                {
                                    if (string.Equals(x.Description, itemProperties[Core.Base.Xml.IndexR022XmlDocument.DrugRegistrationDocCode], StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (tempMappingCodeWithLeafPath.ContainsKey(x.Name))
                                        {
                                            var ichLeafPath = tempMappingCodeWithLeafPath[x.Name];
                                            if (IsIchLeaf(ichLeafPath))
                                            {
                                                if (ichLeafPath.StartsWith(Core.Base.Xml.IndexR022XmlDocument.MappingHref["m2/23-qos/23s-drug-sub"]))
                                                {
                                                    var href = Core.Base.Xml.IndexR022XmlDocument.MappingHref["m2/23-qos/23s-drug-sub"];
                                                    // Dictionary.Add throws if DocName is already
                                                    // present. The surrounding catch would then stop
                                                    // processing every remaining deferred delete.
                                                    tempMetadata.Add(Core.Base.Xml.IndexR022XmlDocument.DocName, href);
                                                }
                                                else if (ichLeafPath.StartsWith(Core.Base.Xml.IndexR022XmlDocument.MappingHref["m2/23-qos/23p-drug-product"]))
                                                {
                                                    var href = Core.Base.Xml.IndexR022XmlDocument.MappingHref["m2/23-qos/23p-drug-product"];
                                                    tempMetadata.Add(Core.Base.Xml.IndexR022XmlDocument.DocName, href);
                                                }
                                                else if (ichLeafPath.StartsWith(Core.Base.Xml.IndexR022XmlDocument.MappingHref["m2/27-clin-sum/273-sum-clin-eff"]))
                                                {
                                                    var href = Core.Base.Xml.IndexR022XmlDocument.MappingHref["m2/27-clin-sum/273-sum-clin-eff"];
                                                    tempMetadata.Add(Core.Base.Xml.IndexR022XmlDocument.DocName, href);
                                                }
                                                else if (ichLeafPath.StartsWith(Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32s-drug-sub"]))
                                                {
                                                    var href = Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32s-drug-sub"];
                                                    tempMetadata.Add(Core.Base.Xml.IndexR022XmlDocument.DocName, href);
                                                }
                                                else if (ichLeafPath.StartsWith(Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32p-drug-prod"]))
                                                {
                                                    if (ichLeafPath.StartsWith(Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32p-drug-prod/${Product}-${Dosage Form} ${Dosage Strength}/32p4-contr-excip"]))
                                                    {
                                                        var href = Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32p-drug-prod/${Product}-${Dosage Form} ${Dosage Strength}/32p4-contr-excip"];
                                                        tempMetadata.Add(Core.Base.Xml.IndexR022XmlDocument.DocName, href);
                                                    }
                                                    else
                                                    {
                                                        var href = Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32p-drug-prod"];
                                                        tempMetadata.Add(Core.Base.Xml.IndexR022XmlDocument.DocName, href);
                                                    }
                                                }
                                                else if (ichLeafPath.StartsWith(Core.Base.Xml.IndexR022XmlDocument.MappingHref["m5/53-clin-stud-rep/535-rep-effic-safety-stud"]))
                                                {
                                                    var href = Core.Base.Xml.IndexR022XmlDocument.MappingHref["m5/53-clin-stud-rep/535-rep-effic-safety-stud"];
                                                    tempMetadata.Add(Core.Base.Xml.IndexR022XmlDocument.DocName, href);
                                                }
                                                else if (ichLeafPath.StartsWith(Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32a-app/32a3-excip"]))
                                                {
                                                    var href = Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32a-app/32a3-excip"];
                                                    tempMetadata.Add(Core.Base.Xml.IndexR022XmlDocument.DocName, href);
                                                }
                                                else if (ichLeafPath.StartsWith(Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32a-app/32a1-fac-equip"]))
                                                {
                                                    var href = Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32a-app/32a1-fac-equip"];
                                                    tempMetadata.Add(Core.Base.Xml.IndexR022XmlDocument.DocName, href);
                                                }
                                                else if (ichLeafPath.StartsWith(Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32a-app/32a2-advent-agent"]))
                                                {
                                                    var href = Core.Base.Xml.IndexR022XmlDocument.MappingHref["m3/32-body-data/32a-app/32a2-advent-agent"];
                                                    tempMetadata.Add(Core.Base.Xml.IndexR022XmlDocument.DocName, href);
                                                }
                                            }
                                            // The first code whose description matches wins, even
                                            // when its path is not an ICH path.
                                            break;
                                        }
                                    }
                                }
                                listEaeuProperties.Add(tempMetadata);

                                var node = index.Handle;

                                // This runs once per deleted document over the whole index, so the
                                // folder for that document exists before the leaf is placed.
                                ProcessIndexTemplateHolder(index, new XmlElement[] { node.DocumentElement });

                                // A deleted leaf takes the title stored for the earlier leaf. It
                                // also points its lifecycle at that leaf's key, which is 0 when no
                                // earlier leaf was found.
                                itemLeaf.DataModel.Title = title;
                                itemLeaf.DataModel.LifecycleOrigin = leafNodeKey.GetValueOrDefault();

                                if (itemProperties != null && itemProperties.Count > 0)
                                {
                                    // The stored metadata fills the template placeholders still
                                    // left in the href, such as ${Indication}.
                                    itemLeaf.DataModel.XlinkHref = BuildICHXlinkHref(itemProperties, itemLeaf.DataModel.XlinkHref, itemLeaf.DataModel.XlinkHref, itemLeaf.DataModel.Title);
                                }

                                if (!itemProperties.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.DocName))
                                {
                                    // DocName is reset to the earlier title after folder creation.
                                    // Folder matching above relied on it holding the template
                                    // href.
                                    itemProperties.Add(Core.Base.Xml.IndexR022XmlDocument.DocName, title);
                                }
                                else
                                {
                                    itemProperties[Core.Base.Xml.IndexR022XmlDocument.DocName] = title;
                                }

                                if (metaData != null && metaData.Count > 0)
                                {
                                    ProcessLeafNodeGroup(index, itemLeaf, isValidation, docCode, itemProperties, nodeExtLeafPaths);
                                }
                                else
                                {
                                    ProcessLeaf(index, itemLeaf, isValidation, docCode, itemProperties, nodeExtLeafPaths);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }
            }
            RO22IndexFile?.Dispose();
        }

        /// <summary>
        /// Replaces the template placeholders in a section href with folder-safe names built from
        /// metadata. On any error, such as a missing key, it logs and returns the href as it came
        /// in, or as changed so far.
        /// </summary>
        private string BuildICHXlinkHref(Dictionary<string, string> metaData, string xlinkHref, string href, string title)
        {
            try
            {
                if (metaData != null)
                {
                    if (xlinkHref.StartsWith("m3/32-body-data/32a-app/32a1-fac-equip") || xlinkHref.StartsWith("m3/32-body-data/32a-app/32a2-advent-agent"))
                    {
                        var fileName = string.Empty;
                        if (metaData.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.DrugProductName))
                        {
                            fileName = fileName + metaData[Core.Base.Xml.IndexR022XmlDocument.DrugProductName];
                        }
                        if (metaData.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.ActiveSubstanceName))
                        {
                            fileName = string.IsNullOrEmpty(fileName) ? metaData[Core.Base.Xml.IndexR022XmlDocument.ActiveSubstanceName] : fileName + "-" + metaData[Core.Base.Xml.IndexR022XmlDocument.ActiveSubstanceName];
                        }
                        if (metaData.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.DosageFormName))
                        {
                            fileName = string.IsNullOrEmpty(fileName) ? metaData[Core.Base.Xml.IndexR022XmlDocument.DosageFormName] : fileName + "-" + metaData[Core.Base.Xml.IndexR022XmlDocument.DosageFormName];
                        }
                        if (metaData.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.DosageStrengthName))
                        {
                            fileName = string.IsNullOrEmpty(fileName) ? metaData[Core.Base.Xml.IndexR022XmlDocument.DosageStrengthName] : fileName + "-" + metaData[Core.Base.Xml.IndexR022XmlDocument.DosageStrengthName];
                        }
                        if (metaData.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.ProductSuffixName))
                        {
                            fileName = string.IsNullOrEmpty(fileName) ? metaData[Core.Base.Xml.IndexR022XmlDocument.ProductSuffixName] : fileName + "-" + metaData[Core.Base.Xml.IndexR022XmlDocument.ProductSuffixName];
                        }else
                        {
                            if (metaData.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.ManufacturerName))
                            {
                                fileName = string.IsNullOrEmpty(fileName) ? metaData[Core.Base.Xml.IndexR022XmlDocument.ManufacturerName] : fileName + "-" + metaData[Core.Base.Xml.IndexR022XmlDocument.ManufacturerName];
                            }
                        }
                        fileName = FormatTitle(fileName.Trim(), 64);
                        // The folder replaces the last segment of href. If href has no "/",
                        // LastIndexOf returns -1, Substring throws, and the catch keeps the input
                        // href.
                        xlinkHref = href.Substring(0, href.LastIndexOf("/")) + "/" + fileName + "/" + title;
                    }
                    else if (xlinkHref.IndexOf("${Substance}-${Manufacturer}") > -1)
                    {
                        string activeSubstanceName = metaData[Core.Base.Xml.IndexR022XmlDocument.ActiveSubstanceName];
                        string manufacturerName = metaData[Core.Base.Xml.IndexR022XmlDocument.ManufacturerName];
                        string hrefValue = $"{activeSubstanceName}-{manufacturerName}";
                        string nodeValue = FormatTitle(hrefValue.Trim(), 64);
                        xlinkHref = xlinkHref.Replace("${Substance}-${Manufacturer}", nodeValue);
                    }
                    else if (xlinkHref.IndexOf("${Product}-${Dosage Form} ${Dosage Strength}") > -1)
                    {
                        string hrefValue = string.Empty;
                        // A missing product still leaves the leading "-", so the folder keeps its
                        // shape.
                        hrefValue = metaData.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.DrugProductName) ? metaData[Core.Base.Xml.IndexR022XmlDocument.DrugProductName].TrimStart() + "-" : "-";
                        hrefValue = metaData.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.DosageFormName) ? hrefValue + metaData[Core.Base.Xml.IndexR022XmlDocument.DosageFormName] : hrefValue;
                        hrefValue = metaData.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.DosageStrengthName) ? hrefValue + " " + metaData[Core.Base.Xml.IndexR022XmlDocument.DosageStrengthName] : hrefValue;
                        var productSuffix = "";
                        if (metaData.ContainsKey(Core.Base.Xml.IndexR022XmlDocument.ProductSuffixName))
                        {
                            productSuffix = metaData[Core.Base.Xml.IndexR022XmlDocument.ProductSuffixName];
                        }
                        // The suffix separator is always appended. For example, "Aspirin",
                        // "Tablet", "10 mg" and no suffix give "Aspirin-Tablet 10 mg-", which
                        // becomes "aspirin-tablet-10-mg-".
                        hrefValue = hrefValue + "-" + productSuffix;
                        hrefValue = FormatTitle(hrefValue.Trim(), 64);
                        xlinkHref = xlinkHref.Replace("${Product}-${Dosage Form} ${Dosage Strength}", hrefValue);
                        // The excipient folder lies below the product folder, so it is filled in
                        // the same pass.
                        if (xlinkHref.IndexOf("${Excipient}") > -1)
                        {
                            string hrefAuxValue = metaData[Core.Base.Xml.IndexR022XmlDocument.AuxiliarySubstanceName];
                            hrefAuxValue = FormatTitle(hrefAuxValue.Trim(), 64);
                            xlinkHref = xlinkHref.Replace("${Excipient}", hrefAuxValue);
                        }
                    }
                    else if (xlinkHref.IndexOf("${Indication}") > -1)
                    {
                        string hrefValue = metaData[Core.Base.Xml.IndexR022XmlDocument.IndicationText];
                        hrefValue = FormatTitle(hrefValue.Trim(), 64);
                        xlinkHref = xlinkHref.Replace("${Indication}", hrefValue);
                    }
                    else if (xlinkHref.IndexOf("${Novel Excipient}") > -1)
                    {
                        string hrefValue = metaData[Core.Base.Xml.IndexR022XmlDocument.NovelExcipientName];
                        hrefValue = FormatTitle(hrefValue.Trim(), 64);
                        xlinkHref = xlinkHref.Replace("${Novel Excipient}", hrefValue);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return xlinkHref;
        }

        private bool IsIchLeaf(string path)
        {
            // We need to convert "\" into "/"
            path = path.Replace("\\", "/");
            // Only module 2 to 5 paths count as ICH leaves; module 1 content is regional.
            return !string.IsNullOrEmpty(path) && (path.StartsWith(@"m2/") || path.StartsWith(@"m3/") || path.StartsWith(@"m4/") || path.StartsWith(@"m5/"));
        }

        /// <summary>
        /// Reads a property by reflection. This is used on anonymous objects and on dynamic entries
        /// stored as anonymous types. An unknown name returns null.
        /// </summary>
        public object GetPropertyValue(object obj, string propName)
        {
            var prop = obj.GetType().GetProperty(propName);
            return prop?.GetValue(obj);
        }
        private XmlNodeList GetTemplateNode(string template)
        {
            var doc = new XmlDocument();

            string xmlString = template;
            doc.LoadXml(xmlString);

            var templateNodes = doc.GetElementsByTagName("body");
            // The template must contain a body element, or indexing [0] yields null and the next
            // line throws.
            var templateNode = templateNodes[0];
            return templateNode.ChildNodes;
        }

        /// <summary>
        /// Ensures that the module 1 folder holds exactly one leaf for the regional index. An
        /// existing leaf with the same id is replaced, not duplicated.
        /// </summary>
        private void CreateAdministrativeNode(Interface.Xml.IIchIndexXmlDocument index)
        {
            const string name = "m1-administrative-information-and-prescribing-information";
            var doc = index.Handle;

            var leafIndexElement = CreateRegionalLeafElement(index);
            var root = index.DocumentElement;
            IFolder m1 = null;
            foreach (var child in root.ChildElements)
            {
                if (child.Name != name)
                    continue;
                m1 = CreateXmlFolder().Open(child);
                break;
            }
            if (m1 == null)
            {
                var element = doc.CreateElement(name);
                m1 = CreateXmlFolder().Open(CreateXmlElementInstance(index, element));
            }
            var oldLeaf = m1.SelectLeaf(leafIndexElement.Id);
            if (oldLeaf == null)
            {
                m1.AppendLeaf(leafIndexElement);
                // The folder is appended to the root here, whether it was found or just created.
                // Appending an existing child only moves it to the end.
                root.AppendChild(m1.XmlElement);
            }
            else
            {
                m1.ReplaceLeaf(leafIndexElement, oldLeaf);
            }
        }

        /// <summary>
        /// Builds the module 1 leaf that points to the regional index file. Its title and path come
        /// from the region settings and the regional schema.
        /// </summary>
        private ILeafElement CreateRegionalLeafElement(IIndexXmlDocument index)
        {
            var doc = index.Handle;
            var region = Settings.ServerRegion;

            var att = CreateAttributeNames();

            var service = CreateAgentApplication.Value.FindRegionMefPackage(Settings.RegionalName,
                                                                            Settings.RegionalDtdVersion) as Common.Region.Core.Package.Interface.IServerMefPackage;
            var templateRegion = service?.EctdTemplate?.GetEctdTemplatesByCategory("REGIONAL",
                                                                                   Settings.RegionalName,
                                                                                   Settings.RegionalDtdVersion)?.FirstOrDefault();
            var regionSchema = service.EctdRegionDtd.CreateTemplateSchema(templateRegion);

            var title = region.FileNameWithoutExtension;
            var regionTitle = regionSchema.Title;
            // The regional schema title is preferred. The region file name is used when that title
            // is empty or whitespace.
            if (!StringHelper.IsNullOrEmpty(regionTitle, true))
                title = regionTitle;
            var txt = doc.CreateTextNode(title);

            var t = doc.CreateElement("title");
            t.AppendChild(txt);

            var leaf = doc.CreateElement("leaf");
            var leafIndexElement = CreateLeafElementInstance(index.GetXmlElement(leaf));

            leaf.AppendChild(t);
            var href = region.FilePath;

            leafIndexElement.Operation = Common.Data.Interface.Enums.Operation.New;


            // href and type go in the XLink namespace, as the ICH index schema expects for leaves.
            leaf.SetAttribute("href", index.Schema.XLinkNamespace, href);
            leaf.SetAttribute(att.Type, index.Schema.XLinkNamespace, "simple");

            leafIndexElement.ChecksumType = "md5";

            if (RegionalXmlDocument != null)
            {
                var file = RegionalXmlDocument.DmsFile;
                // A checksum is set only when the regional document has a stored file. Otherwise
                // the leaf has only its "md5" type.
                if (file != null)
                    leafIndexElement.Checksum = file.Checksum;
            }

            return leafIndexElement;
        }

        #endregion

        #region ICH specific functions

        /// <summary>
        /// Turns free text into a folder-safe name segment. The text is cut to maxLength and mapped
        /// through the extended-character table. It is then lowercased, and every character outside
        /// a-z and 0-9 becomes a hyphen. For example, "Tablet 10 mg/ml" with maxLength 64 becomes
        /// "tablet-10-mg-ml". The result can still start or end with a hyphen, because hyphens are
        /// neither collapsed nor trimmed.
        /// </summary>
        public virtual string FormatTitle(string title, int maxLength)
        {
            string replacedTitle = title.Trim();
            // The length test and the cut are applied to the untrimmed title, so leading spaces
            // count toward maxLength. Only the value kept when no cut is needed has been trimmed.
            if (title.Length > maxLength)
                replacedTitle = title.Substring(0, maxLength);

            if (LoadExtendedChars(out char[] searchChar, out char[] replaceChar))
            {
                replacedTitle = ReplaceExtendedChars(replacedTitle, searchChar, replaceChar);
            }

            // Lowercasing runs after the extended-character replacement. Any uppercase that
            // replacement produces is therefore folded too, before the regex removes everything
            // except a-z and 0-9.
            replacedTitle = replacedTitle.ToLower();
            // Each non-matching character becomes its own hyphen. "a  b" gives "a--b", not "a-b".
            var regExpr = new System.Text.RegularExpressions.Regex("[^a-z0-9]");
            replacedTitle = regExpr.Replace(replacedTitle, "-");

            return replacedTitle;
        }

        protected virtual bool LoadExtendedChars(out char[] searchChar, out char[] replaceChar)
        {
            // Only the first character of each key and value in Map is used. Multi-character
            // entries therefore collapse to a single-character substitution.
            searchChar = Core.Base.Xml.IndexR022XmlDocument.Map.Keys.Select(k => k[0]).ToArray();
            replaceChar = Core.Base.Xml.IndexR022XmlDocument.Map.Values.Select(v => v[0]).ToArray();
            return true;
        }

        protected virtual string ReplaceExtendedChars(string originalString, char[] search, char[] replace)
        {
            var sb = new StringBuilder(originalString);

            // If the two arrays differ in length, the pairs cannot be aligned, so the input is
            // returned unchanged rather than half-replaced.
            if (!(search.Length == replace.Length))
                return originalString;

            var counter = search.Length;
            for (int i = 0; i < counter; i++)
            {
                // The presence test looks at the original string, not the builder. A character
                // introduced by an earlier replacement is still replaced by a later pair only
                // because StringBuilder.Replace acts on the whole current buffer.
                if (originalString.IndexOf(search[i]) >= 0)
                    sb = sb.Replace(search[i], replace[i]);
            }

            return sb.ToString();
        }

        public string SetModifiedFileAttribute(bool isValidation, string sequenceNumber, string modifiedFileId, Boolean isRegional)
        {
            var value = string.Empty;
            if (isValidation == false)
            {
                // The doubled braces escape the interpolation, so {0} and {1} survive as
                // string.Format slots. For example, sequence "0003" and id "ID12" give
                // "../0003/index.xml#ID12" for the ICH case.
                value = isRegional == true ? $"../../../{{0}}/{ImportSettings.ServerRegion.FilePath}#{{1}}" : "../{0}/index.xml#{1}";
            }
            else
            {
                value = isRegional == true ? $"../../../{{0}}/{ValidationSettings.ServerRegion.FilePath}#{{1}}" : "../{0}/index.xml#{1}";
            }
            // If sequenceNumber or modifiedFileId is null, string.Format inserts an empty string.
            // A leaf with no earlier match therefore yields "..//index.xml#".
            return string.Format(value, sequenceNumber, modifiedFileId);
        }

        /// <summary>
        /// Rebuilds one JSON array that was stored across several rows named DocumentDescription0,
        /// DocumentDescription1, and so on. info holds the number of chunks.
        /// </summary>
        public virtual IList<object> CombineDocumentDetailChunks(string info, List<LeafInfo> leafInfos)
        {
            IList<object> result = new List<object>();
            try
            {
                var properties = new Core.Base.Model.EAEUProperties();
                if (!string.IsNullOrEmpty(info))
                {
                    var size = 0;
                    // A non-numeric count leaves size at 0. The loop then does nothing and the
                    // method returns the empty list, not null.
                    int.TryParse(info, out size);
                    var metadataValue = string.Empty;
                    for (int i = 0; i < size; i++)
                    {
                        // The chunks must be joined strictly in index order, 0 up to size-1. The
                        // JSON only parses after all pieces are joined back together. A missing
                        // chunk row throws here, and the catch below turns that into an empty
                        // result.
                        metadataValue = metadataValue + leafInfos.FirstOrDefault(leaf => leaf.Name.Equals($"DocumentDescription{i.ToString()}")).Value;
                    }
                    // An empty metadataValue makes the deserializer return null, so callers can
                    // get null as well as an empty list.
                    result = JsonConvert.DeserializeObject<Core.Base.Model.EAEUProperties[]>(metadataValue);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return result;
        }

        #endregion
    }


}

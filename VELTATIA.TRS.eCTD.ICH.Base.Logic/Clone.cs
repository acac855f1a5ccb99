/*
 * Copies ICH content from one eCTD submission into another. It first copies the metadata held on
 * the ICH node group (substances, products, appendix 3.2.A entries, indications and novel
 * excipients) through injected services, one per kind. It then copies the leaves, either one by
 * one or consolidated into existing targets. Leaf cloning renumbers node-extension leaf sort
 * orders in the source, wraps each source leaf in an injected clone wrapper, and records
 * source/target pairs in copyLinkInfos. Pairs go into ReferenceInvalids for
 * CorrectReferenceLeaves, and the consolidation map is kept in ConsolidatedLeafs so
 * ConsolidateLeaves can continue from where CloneLeaves left it.
 */
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.eCTD.Agent.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Clone;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using log4net;
using CommonIch = VELTATIA.TRS.Common.ICH.Base.Interface;
using IchInterface = VELTATIA.TRS.eCTD.ICH.Base.Interface;
using Coreinterface = VELTATIA.TRS.Common.Core.Interface;
using EctdCore = VELTATIA.TRS.eCTD.Core.Interface;
using Unity;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    /// <summary>
    /// The Func and Lazy members marked [Dependency] are filled by Unity property injection, so
    /// they stay null until the container has built the object; each metadata clone helper invokes
    /// its factory directly without a null check.
    /// </summary>
    public abstract class Clone : IchInterface.IClone, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Clone));
        private IAgentServices _agentServices;
        public Lazy<IAgentServices> GetAgentServices;
        private CommonIch.Services.IMetaDataService _metaDataService;
        private Coreinterface.IObjectGenerator _objectGenerator;

        /// <summary>
        /// Keys under which EAEU document details are read from and written to a leaf's property
        /// object in SetEAEULeafProperties.
        /// </summary>
        private const string CreationDateProperty = "CreationDate";
        private const string RegDocCodeProperty = "RegDocCode";
        private const string RegDocNameProperty = "RegDocName";
        private const string DocIdProperty = "DocId";
        private const string DocNameProperty = "DocName";
        private const string FileIndicatorProperty = "FileInd";
        private const string ActiveSubstanceNameProperty = "ActiveSubstanceName";
        private const string AuxiliarySubstanceNameProperty = "AuxiliarySubstanceName";
        private const string DrugProductNameProperty = "DrugProductName";
        private const string IndicationTextProperty = "IndicationText";
        private const string ManufacturerNameProperty = "ManufacturerName";

        /// <summary>
        /// Names of node-group metadata entries and recursive properties read from the source
        /// leaf's folder when EAEU details are filled; recursive property names are compared with
        /// ==, which is case-sensitive.
        /// </summary>
        private const string INDICATION_NAME = "Indication";
        private const string NOVEL_EXCIPIENT_NAME = "Novel Excipient";
        private const string SUBTANCE_NAME = "Substance";
        private const string PRODUCT_NAME = "Product";
        private const string MANUFACTURER_NAME = "Manufacturer";
        private const string EXCIPIENT_NAME = "Excipient";
        private const string DOSAGEFORM_NAME = "Dosage Form";
        private const string DOSAGESTRENGTH_NAME = "Dosage Strength";
        private const string PRODUCTSUFFIX_NAME = "Product Index";
        /// <summary>
        /// Backing field for TypeICH, which is copied onto each metadata service before it creates
        /// entries in the destination.
        /// </summary>
        private string _typeICH;

        [Dependency]
        public Func<CommonIch.ISubstance> CreateSubstance { get; set; }

        [Dependency]
        public Func<CommonIch.IProduct> CreateProduct { get; set; }

        [Dependency]
        public Func<CommonIch.IAppendix32A> CreateAppendix32A { get; set; }

        [Dependency]
        public Func<CommonIch.INovelExcipient> CreateNovelExcipient { get; set; }

        [Dependency]
        public Func<CommonIch.IIndication> CreateIndication { get; set; }

        [Dependency]
        public Func<ILeaf> CloneLeafObject { get; set; }

        [Dependency]
        public Lazy<Property> GetPropertyCommon { get; set; }

        [Dependency]
        public Lazy<Coreinterface.IServiceHelper> ServiceHelper { get; set; }

        [Dependency]
        public Func<EctdCore.ILeafProperty> LeafPropertyFunc { get; set; }

        [Dependency]
        public Func<CommonIch.Services.IMetaDataService> GetMetaDataService { get; set; }

        /// <summary>
        /// Created once from the injected factory on first access and then cached; it stays null
        /// while no factory is injected, so the factory must be present before CloneLeaves or
        /// ConsolidateLeaves reads the EAEU document codes.
        /// </summary>
        protected CommonIch.Services.IMetaDataService MetaDataService
        {
            get
            {
                if (_metaDataService == null && GetMetaDataService != null)
                {
                    _metaDataService = GetMetaDataService.Invoke();
                }
                return _metaDataService;
            }
        }
        [Dependency]
        public Lazy<Coreinterface.IMetaData> GetMetaData { get; set; }

        [Dependency]
        public Func<Coreinterface.IObjectGenerator> GetObjectGenerator { get; set; }

        /// <summary>
        /// Same lazy, cached pattern as MetaDataService; supplies the region- and version-specific
        /// configuration strings (ICH template and language codes) read by the leaf methods.
        /// </summary>
        protected Coreinterface.IObjectGenerator ObjectGenerator
        {
            get
            {
                if (_objectGenerator == null && GetObjectGenerator != null)
                {
                    _objectGenerator = GetObjectGenerator.Invoke();
                }
                return _objectGenerator;
            }
        }
        public string TypeICH { get => _typeICH; set => _typeICH = value; }
        /// <summary>
        /// Read by the metadata and leaf methods for the user name, exclusive leaves, logger,
        /// consolidation flag and job options, so it must be set before any of them runs.
        /// </summary>
        public IConfigurationSettings ConfigurationSettings { get; set; }

        /// <summary>
        /// Source/target leaf wrapper pairs collected during leaf cloning and consumed by
        /// CorrectReferenceLeaves; CloneLeaves replaces it with an empty table, while
        /// ConsolidateLeaves adds to the existing one.
        /// </summary>
        public Hashtable ReferenceInvalids { get; set; }
        /// <summary>
        /// Consolidation map returned through ConsolidateTo; CloneLeaves stores it, and
        /// ConsolidateLeaves starts from it and stores the updated map back.
        /// </summary>
        public Hashtable ConsolidatedLeafs { get; set; }


        /// <summary>
        /// Copies the five metadata kinds in a fixed order: substances, products, appendix 3.2.A,
        /// indications, novel excipients. The first exception stops the remaining kinds, including
        /// one from a missing ConfigurationSettings or User. That exception is logged and not
        /// rethrown, so the caller continues with metadata that may be partial.
        /// </summary>
        private void CloneMetaData(Coreinterface.INodeGroup sourceIchNodeGroup, Coreinterface.INodeGroup destIchNodeGroup)
        {
            try
            {
                var userName = ConfigurationSettings.User.Name;

                CloneSubstance(sourceIchNodeGroup, destIchNodeGroup, userName);

                CloneProduct(sourceIchNodeGroup, destIchNodeGroup, userName);

                CloneAppendix32AMetadata(sourceIchNodeGroup, destIchNodeGroup, userName);

                CloneIndications(sourceIchNodeGroup, destIchNodeGroup, userName);

                CloneNovelExcipients(sourceIchNodeGroup, destIchNodeGroup, userName);
            }
            catch (Exception e)
            {
                Log.Error("Failed to clone ICH metadata", e);
            }
        }


        /// <summary>
        /// Works on the two submissions' ICH node groups; an exception while reading the handles
        /// here is not caught, only those raised inside the private overload.
        /// </summary>
        public virtual void CloneMetaData(ISubmission sourceSubmission, ISubmission destSubmission)
        {
            CloneMetaData(sourceSubmission.Handle.IchNodeGroup, destSubmission.Handle.IchNodeGroup);
        }

        /// <summary>
        /// Each metadata helper follows the same steps with a service instance created for this
        /// call only. It reads the list from the source node group, copies TypeICH onto the
        /// service, then creates the entries under the destination node group for userName. TypeICH
        /// is set after the read, so it cannot influence the read call.
        /// </summary>
        private void CloneSubstance(Coreinterface.INodeGroup sourceIchNodeGroup, Coreinterface.INodeGroup clonedIchNodeGroup, string userName)
        {
            var substance = CreateSubstance();

            var substances = substance.GetListSubstances(sourceIchNodeGroup);
            substance.TypeICH = this.TypeICH;
            substance.CreateSubstances(substances, clonedIchNodeGroup, userName);
        }

        /// <summary>
        /// Products use the same read, set TypeICH, create sequence as substances.
        /// </summary>
        private void CloneProduct(Coreinterface.INodeGroup sourceIchNodeGroup, Coreinterface.INodeGroup clonedIchNodeGroup, string userName)
        {
            var productService = CreateProduct();

            var products = productService.GetListProducts(sourceIchNodeGroup);
            productService.TypeICH = this.TypeICH;
            productService.CreateProducts(products, clonedIchNodeGroup, userName);
        }

        /// <summary>
        /// Appendix 3.2.A entries use the same read, set TypeICH, create sequence.
        /// </summary>
        private void CloneAppendix32AMetadata(Coreinterface.INodeGroup sourceIchNodeGroup, Coreinterface.INodeGroup clonedIchNodeGroup, string userName)
        {
            var appendix32AService = CreateAppendix32A();

            var appendixes = appendix32AService.GetAppendixes(sourceIchNodeGroup);
            appendix32AService.TypeICH = this.TypeICH;
            appendix32AService.CreateAppendix32AMetadata(appendixes, clonedIchNodeGroup, userName);
        }
        /// <summary>
        /// Novel excipients use the same read, set TypeICH, create sequence.
        /// </summary>
        private void CloneNovelExcipients(Coreinterface.INodeGroup sourceIchNodeGroup, Coreinterface.INodeGroup clonedIchNodeGroup, string userName)
        {
            var novelExcipientService = CreateNovelExcipient();

            var novelExcipients = novelExcipientService.GetNovelExcipients(sourceIchNodeGroup);

            novelExcipientService.TypeICH = this.TypeICH;
            novelExcipientService.CreateNovelExcipients(novelExcipients, clonedIchNodeGroup, userName);
        }

        /// <summary>
        /// Indications use the same read, set TypeICH, create sequence.
        /// </summary>
        private void CloneIndications(Coreinterface.INodeGroup sourceIchNodeGroup, Coreinterface.INodeGroup clonedIchNodeGroup, string userName)
        {
            var indicationService = this.CreateIndication();
            var indications = indicationService.GetIndications(sourceIchNodeGroup);
            indicationService.TypeICH = this.TypeICH;
            indicationService.CreateIndications(indications, clonedIchNodeGroup, userName);
        }

        /// <summary>
        /// Merges metadata from every source into one destination in array order, each source
        /// running the full five-kind copy; nothing here removes entries repeated across sources.
        /// </summary>
        public virtual void ConsolidateMetaData(ISubmission[] sourceSubmissions, ISubmission destSubmission)
        {
            foreach (var sourceSubmission in sourceSubmissions)
            {
                CloneMetaData(sourceSubmission, destSubmission);
            }
        }
        /// <summary>
        /// Wraps each leaf whose runtime type is the concrete LeafObject into a new ILeaf from the
        /// CloneLeafObject factory, initialised with the owning submission; other ILeafObject
        /// implementations are skipped. Returns an empty array when the submission, its handle or
        /// its leaf list is null or empty.
        /// </summary>
        protected ILeaf[] GetIchCloneLeaves(ISubmission submission)
        {
            var cloneLeaves = new ArrayList();

            if (submission != null && submission.Handle != null && submission.Handle.Leaves != null && submission.Handle.Leaves.Count > 0)
            {
                var leaves = submission.Handle.Leaves.Cast<Coreinterface.ILeafObject>().ToArray();

                var leafObjects = leaves.OfType<LeafObject>();
                foreach (var leaf in leafObjects)
                {
                    var leafObject = CloneLeafObject();
                    leafObject.InitializeData(submission, leaf);
                    cloneLeaves.Add(leafObject);
                }
            }

            return cloneLeaves.Cast<ILeaf>().ToArray();
        }

        /// <summary>
        /// Renumbers leaves below node extensions so their sort orders run 1..n across each root
        /// folder, in the order rebuilt by GetSortedLeaves. Nothing is done when the NodeExtension
        /// setting is on. Module 1 extensions and extensions without leaves are skipped, and each
        /// root folder is handled once, tracked by its ID in listFolder, even when several
        /// extensions share it.
        /// </summary>
        protected virtual void RebuildSortOrderForNodeExtensions(ISubmission submission)
        {
            if (ConfigurationSettings.NodeExtension) return;

            var listFolder = new ArrayList();
            foreach (Coreinterface.IFolderObject ne in submission.Handle.NodeExtensions)
            {
                if (ne.Module == Modules.m1) continue;

                if (ne.Leaves.Count == 0) continue;

                var neRootParentFolder = GetNodeExtensionRootParentFolder(ne);

                // A null root means the extension is not a Properties folder or has no ancestor of
                // another folder type.
                if (neRootParentFolder == null || listFolder.Contains(neRootParentFolder.ID)) continue;

                var neLeaves = GetSortedLeaves(neRootParentFolder);
                ReassignLeavesSortOrder(neLeaves);
                listFolder.Add(neRootParentFolder.ID);
            }
        }

        /// <summary>
        /// Overwrites SortOrder with position + 1, so leaves ordered [a, b, c] get 1, 2 and 3
        /// regardless of earlier gaps or fractional values.
        /// </summary>
        private void ReassignLeavesSortOrder(LeafObjectCollection leaves)
        {
            if (leaves == null || leaves.Count == 0) return;


            for (int i = 0; i < leaves.Count; i++)
            {
                ((Coreinterface.ILeafObject)leaves[i]).SortOrder = i + 1;
            }
        }

        /// <summary>
        /// Builds the display order under root. Its leaf nodes from GetLeafNodes(true) and its
        /// Properties-type subfolders are keyed by SortOrder in one SortedList. Leaves are taken as
        /// they are, and subfolders are expanded recursively in place. A null root gives an empty
        /// collection.
        /// </summary>
        private LeafObjectCollection GetSortedLeaves(Coreinterface.IFolderObject root)
        {
            var resultList = new LeafObjectCollection();
            {
                if (root == null) return resultList;

                var sortList = new SortedList();
                foreach (Coreinterface.ILeafObject leaf in root.GetLeafNodes(true))
                {
                    var key = leaf.SortOrder;
                    if (sortList.ContainsKey(key))
                    {
                        //just in case the sortorder is the same.
                        var keyValue = sortList.GetKeyList().Cast<double>().Max(t => t);
                        // When a sort order is already taken, the item goes after the current
                        // maximum key: with keys 1, 2 and 5 present, a second item at 2 gets key 6
                        // and moves to the end instead of staying beside its twin.
                        key = keyValue + 1;
                    }
                    sortList.Add(key, leaf);
                }

                foreach (Coreinterface.IFolderObject fo in root.SubFolders)
                {
                    // Only Properties-type subfolders join the ordering; one without a NodeGroup
                    // is left out, and so are its leaves.
                    if (fo.FolderType != FolderType.Properties) continue;

                    var ns = fo.NodeGroup;
                    if (ns == null) continue;
                    var key = ns.SortOrder;

                    if (sortList.ContainsKey(key))
                    {
                        //just in case the sortorder is the same. 


                        var keyValue = sortList.GetKeyList().Cast<double>().Max(t => t);
                        // Same collision rule as for leaves, checked against the keys of leaves
                        // and earlier subfolders alike.
                        key = keyValue + 1;
                    }
                    sortList.Add(key, fo);
                }

                // SortedList enumerates in ascending key order, so a subfolder's leaves are
                // inserted at the subfolder's own position among its siblings.
                foreach (var val in sortList.Values)
                {
                    if (val is Coreinterface.ILeafObject)
                        resultList.Add(val);
                    else
                        resultList.AddRange(GetSortedLeaves((Coreinterface.IFolderObject)val));
                }

                return resultList;
            }
        }
        /// <summary>
        /// Climbs from a Properties folder to its nearest ancestor that is not of type Properties;
        /// returns null for a null or non-Properties folder, or when the parent chain ends first.
        /// </summary>
        private Coreinterface.IFolderObject GetNodeExtensionRootParentFolder(Coreinterface.IFolderObject ne)
        {
            if (ne == null || ne.FolderType != FolderType.Properties) return null;

            var parentFolder = ne.ParentFolder;
            while (parentFolder != null && parentFolder.FolderType == FolderType.Properties)
            {
                parentFolder = parentFolder.ParentFolder;
            }

            return parentFolder;
        }
        /// <summary>
        /// Clones every eligible, non-excluded leaf of the source into the destination. It uses
        /// CopyTo, or ConsolidateTo when IsNeedToConsolidateSequences is set, which may return
        /// several source/target pairs. Failures are logged per leaf through the configured logger
        /// and the loop goes on. offsetSortOrderDic is passed by reference to every leaf call, so
        /// offsets build up across leaves and across calls.
        /// </summary>
        public virtual void CloneLeaves(ISubmission sourceSubmission, ISubmission destSubmission, Coreinterface.ICopyLinkInfos copyLinkInfos, IConfigurationSettings configurationSettings, ref Dictionary<long, double> offsetSortOrderDic)
        {
            // A fresh table per call, so reference pairs from an earlier CloneLeaves call are
            // dropped before CorrectReferenceLeaves runs.
            ReferenceInvalids = new Hashtable();
            var consolidateSequences = ConfigurationSettings.IsNeedToConsolidateSequences;
            // Starts null and is filled by ConsolidateTo through the ref argument.
            Hashtable consolidatedLeafs = null;

            // Changes the SortOrder values of the source's own leaf objects in memory before they
            // are wrapped.
            RebuildSortOrderForNodeExtensions(sourceSubmission);

            var clonedLeafExtens = GetIchCloneLeaves(sourceSubmission);
            //GetDocumentCodes
            var eaeuDocCodes = MetaDataService.GetEAEUMetaDataValues("doc-codes");
            bool hasTemplateChanges = false;

            // Template changes count only across regions: when region types differ and either side
            // has a SpecificICHTemplate configured for its region and version, the flag goes to
            // every leaf copy. A same-region clone never sets it, even between versions.
            if (destSubmission.Handle.RegionType != sourceSubmission.Handle.RegionType)
            {
                string destSpecificICHTemplate = ObjectGenerator.GetSpecificConfiguration("SpecificICHTemplate", destSubmission.Handle.RegionType, destSubmission.Handle.RegionVersion, string.Empty);
                string sourceSpecificICHTemplate = ObjectGenerator.GetSpecificConfiguration("SpecificICHTemplate", sourceSubmission.Handle.RegionType, sourceSubmission.Handle.RegionVersion, string.Empty);

                if (!string.IsNullOrEmpty(destSpecificICHTemplate) || !string.IsNullOrEmpty(sourceSpecificICHTemplate))
                {
                    hasTemplateChanges = true;
                }
            }

            //get support language code
            var supportLanguageCode = new Dictionary<string, string>();
            var strSupportLanguageCode = ObjectGenerator.GetSpecificConfiguration("SupportLanguageCode", destSubmission.Handle.RegionType, destSubmission.Handle.RegionVersion, string.Empty);
            if (!string.IsNullOrEmpty(strSupportLanguageCode))
            {
                // Parses comma-separated key:value pairs: "x:1,y:2" gives x→1 and y→2, "x" maps x
                // to itself, and "x:1:2" gives x→2. A repeated key makes ToDictionary throw before
                // any leaf is processed, and that is not caught here.
                supportLanguageCode = strSupportLanguageCode.Split(',')
                                .ToDictionary(k => k.Split(':').First(), v => v.Split(':').Last());
            }

            foreach (EctdCore.Clone.ILeaf leafExt in clonedLeafExtens)
            {
                try
                {
                    // Leaves the wrapper reports as ineligible, and leaves whose handle ID is in
                    // ExclusiveLeaves, are not copied.
                    if (!leafExt.IsEligibleToClone()) continue;
                    if (ConfigurationSettings.ExclusiveLeaves.Contains(leafExt.Handle.ID)) continue;


                    if (consolidateSequences)
                    {
                        // Returns a table of source→target wrappers; null means nothing was
                        // produced for this leaf.
                        Hashtable clonedLeafs = leafExt.ConsolidateTo(destSubmission, ref consolidatedLeafs, ref offsetSortOrderDic, hasTemplateChanges, supportLanguageCode);

                        if (clonedLeafs != null)
                        {

                            foreach (DictionaryEntry en in clonedLeafs)
                            {
                                EctdCore.Clone.ILeaf srcLeaf = en.Key as EctdCore.Clone.ILeaf;
                                EctdCore.Clone.ILeaf tgtLeaf = en.Value as EctdCore.Clone.ILeaf;

                                // EAEU document details are only filled in when the leaf moves
                                // into an EAEU submission from a different region. A null target
                                // is skipped here.
                                if (tgtLeaf != null && destSubmission.Handle.RegionType.ToLower() == "eaeu" && sourceSubmission.Handle.RegionType.ToLower() != "eaeu")
                                {
                                    SetEAEULeafProperties(srcLeaf.Handle, tgtLeaf.Handle, eaeuDocCodes);
                                }

                                if (tgtLeaf != null)
                                {
                                    // Each produced pair is registered for link copying; pairs
                                    // with a null target are left out.
                                    copyLinkInfos.AddLeaf(srcLeaf.Handle, tgtLeaf.Handle);

                                    // Hashtable.Add throws when the source wrapper is already a
                                    // key; that is caught by the per-leaf handler and logged as a
                                    // failure of this leaf.
                                    if (tgtLeaf.ReferenceValid) ReferenceInvalids.Add(srcLeaf, tgtLeaf);
                                }
                            }
                        }
                        else
                        {
                            if (destSubmission.Handle.RegionType.ToLower() == "eaeu")
                            {
                                // A null consolidation result is reported only for EAEU
                                // destinations; for other regions it passes silently.
                                ConfigurationSettings.Logger.CloneError(leafExt.Handle, "Error.Clone.Leaf.Failed.1", leafExt.Handle.Name);
                            }
                        }

                    }
                    else
                    {

                        // Returns the single target wrapper, or null when no copy was made.
                        var clonedLeaf = leafExt.CopyTo(destSubmission, ref offsetSortOrderDic, hasTemplateChanges, supportLanguageCode);

                        if (destSubmission.Handle.RegionType.ToLower() == "eaeu" && sourceSubmission.Handle.RegionType.ToLower() != "eaeu")
                        {
                            SetEAEULeafProperties(leafExt.Handle, clonedLeaf.Handle, eaeuDocCodes);
                        }

                        if (clonedLeaf != null)
                        {
                            copyLinkInfos.AddLeaf(leafExt.Handle, clonedLeaf.Handle);

                            if (clonedLeaf.ReferenceValid) ReferenceInvalids.Add(leafExt, clonedLeaf);
                        }
                        else
                        {
                            // In the copy path, a null result is reported only when both
                            // submissions are EAEU.
                            if (destSubmission.Handle.RegionType.ToLower() == "eaeu" && sourceSubmission.Handle.RegionType.ToLower() == "eaeu")
                            {
                                ConfigurationSettings.Logger.CloneError(leafExt.Handle, "Error.Clone.Leaf.Failed.1", leafExt.Handle.Name);
                            }
                        }
                    }

                }
                catch (Exception e)
                {
                    // Any exception from one leaf is logged with the leaf's name, and the loop
                    // continues with the next leaf.
                    ConfigurationSettings.Logger.CloneError(leafExt.Handle, e, "Error.Clone.Leaf.Failed.1", leafExt.Handle.Name);
                }
            }

            // Stored even when consolidation did not run, in which case it becomes null.
            ConsolidatedLeafs = consolidatedLeafs;
            // Registered after all leaves, so link information holds the leaf pairs before the
            // submission pair.
            copyLinkInfos.AddSubmission(sourceSubmission.Handle, destSubmission.Handle);
        }
        /// <summary>
        /// Further consolidation pass for another source. It continues from the ConsolidatedLeafs
        /// left by the previous call and writes the updated map back, so calls must follow
        /// CloneLeaves in sequence. It always uses ConsolidateTo and does not fill EAEU properties.
        /// </summary>
        public virtual void ConsolidateLeaves(ISubmission sourceSubmission, ISubmission destSubmission, Coreinterface.ICopyLinkInfos copyLinkInfos, IConfigurationSettings configurationSettings, ref Dictionary<long, double> offsetSortOrderDic)
        {
            var consolidatedLeafs = ConsolidatedLeafs;
            RebuildSortOrderForNodeExtensions(sourceSubmission);

            var clonedLeafExtens = GetIchCloneLeaves(sourceSubmission);
            //GetDocumentCodes
            var eaeuDocCodes = MetaDataService.GetEAEUMetaDataValues("doc-codes");
            bool hasTemplateChanges = false;

            if (destSubmission.Handle.RegionType != sourceSubmission.Handle.RegionType)
            {
                string destSpecificICHTemplate = ObjectGenerator.GetSpecificConfiguration("SpecificICHTemplate", destSubmission.Handle.RegionType, destSubmission.Handle.RegionVersion, string.Empty);
                string sourceSpecificICHTemplate = ObjectGenerator.GetSpecificConfiguration("SpecificICHTemplate", sourceSubmission.Handle.RegionType, sourceSubmission.Handle.RegionVersion, string.Empty);

                if (!string.IsNullOrEmpty(destSpecificICHTemplate) || !string.IsNullOrEmpty(sourceSpecificICHTemplate))
                {
                    hasTemplateChanges = true;
                }
            }

            //get support language code
            var supportLanguageCode = new Dictionary<string, string>();
            var strSupportLanguageCode = ObjectGenerator.GetSpecificConfiguration("SupportLanguageCode", destSubmission.Handle.RegionType, destSubmission.Handle.RegionVersion, string.Empty);
            if (!string.IsNullOrEmpty(strSupportLanguageCode))
            {
                supportLanguageCode = strSupportLanguageCode.Split(',')
                                .ToDictionary(k => k.Split(':').First(), v => v.Split(':').Last());
            }

            //Consolidation
            clonedLeafExtens = GetIchCloneLeaves(sourceSubmission);

            foreach (EctdCore.Clone.ILeaf leafExt in clonedLeafExtens)
            {
                try
                {
                    if (!leafExt.IsEligibleToClone()) continue;

                    if (ConfigurationSettings.ExclusiveLeaves.Contains(leafExt.Handle.ID)) continue;

                    // Template flag false and language map null here, whatever the regions.
                    Hashtable clonedLeafs = leafExt.ConsolidateTo(destSubmission, ref consolidatedLeafs, ref offsetSortOrderDic, false, null);

                    if (clonedLeafs != null)
                    {

                        foreach (DictionaryEntry en in clonedLeafs)
                        {
                            EctdCore.Clone.ILeaf srcLeaf = en.Key as EctdCore.Clone.ILeaf;
                            EctdCore.Clone.ILeaf tgtLeaf = en.Value as EctdCore.Clone.ILeaf;

                            if (tgtLeaf != null)
                            {
                                copyLinkInfos.AddLeaf(srcLeaf.Handle, tgtLeaf.Handle);

                                // ReferenceInvalids is not recreated here, so pairs join those
                                // left by the preceding CloneLeaves call.
                                if (tgtLeaf.ReferenceValid) ReferenceInvalids.Add(srcLeaf, tgtLeaf);
                            }
                        }                        
                    }
                }
                catch (Exception e)
                {
                    ConfigurationSettings.Logger.CloneError(leafExt.Handle, e, "Error.Clone.Leaf.Failed.1", leafExt.Handle.Name);
                }
            }

            ConsolidatedLeafs = consolidatedLeafs;
            copyLinkInfos.AddSubmission(sourceSubmission.Handle, destSubmission.Handle);
        }


        /// <summary>
        /// For each recorded pair, the source wrapper sets the reference on the target, and then
        /// the target is saved; pairs whose key or value is not an ILeaf are skipped. Run it after
        /// the leaf methods, since it only reads what they collected.
        /// </summary>
        public virtual void CorrectReferenceLeaves()
        {
            if (ReferenceInvalids == null || ReferenceInvalids.Count == 0) return;

            foreach (DictionaryEntry en in ReferenceInvalids)
            {
                EctdCore.Clone.ILeaf srcLeaf = en.Key as EctdCore.Clone.ILeaf;
                EctdCore.Clone.ILeaf tgtLeaf = en.Value as EctdCore.Clone.ILeaf;

                if (srcLeaf == null || tgtLeaf == null) continue;

                srcLeaf.SetReference(tgtLeaf);

                tgtLeaf.Save();
            }
        }
        /// <summary>
        /// Walks up from folder to the first one with a non-empty TemplateNodeID and returns it
        /// only if that ID is the IchM32R node; otherwise null, so an ancestor with any other
        /// template ID ends the search.
        /// </summary>
        private Coreinterface.IFolderObject GetM32RFolder(Coreinterface.IFolderObject folder)
        {
            var templateNodeId = new TemplateNodeId();

            var templateNodeID = folder.TemplateNodeID;

            if (!string.IsNullOrEmpty(templateNodeID))
            {
                if (folder.TemplateNodeID == templateNodeId.IchM32R) return folder;
                return null;
            }
            return GetM32RFolder(folder.ParentFolder);
        }

        /// <summary>
        /// Returns the nearest folder, starting with folder itself, that belongs to a node
        /// extension, has IsZA32RNodeExtensionFolder false, and whose parent carries the IchM32R
        /// template node ID; null when the chain runs out.
        /// </summary>
        private Coreinterface.IFolderObject FolderNeedRebuildOrder(Coreinterface.IFolderObject folder)
        {
            if (folder == null) return null;

            var templateNodeId = new TemplateNodeId();

            if (folder.NodeGroup.IsNodeExtension && !folder.IsZA32RNodeExtensionFolder)
            {
                if (folder.ParentFolder.TemplateNodeID == templateNodeId.IchM32R) return folder;
            }

            return FolderNeedRebuildOrder(folder.ParentFolder);
        }

        /// <summary>
        /// Fills EAEU document details on the destination leaf's property object from the source
        /// leaf and from metadata on the source leaf's folder. DocName, RegDocName, RegDocCode and
        /// DocId are each taken from the source when non-empty, and otherwise derived only if the
        /// destination has none. Five substance/product fields are cleared and refilled according
        /// to how many metadata variables the source folder's template declares. Exceptions are
        /// logged and swallowed, so the caller's clone continues.
        /// </summary>
        public void SetEAEULeafProperties(Coreinterface.ILeafObject sourceLeafObject, Coreinterface.ILeafObject destLeafObject, List<Object> eaeuDocCodes)
        {
            try
            {
                if (sourceLeafObject != null && destLeafObject != null)
                {
                    bool hasChangedDocDetails = false;
                    // The destination property is reset before it is read back. When the read
                    // yields null, a new property is created with the login service and attached,
                    // and the flag makes the method write the leaf with UpdateDb at the end.
                    destLeafObject.Property = null;

                    IProperty clonedProperty = destLeafObject?.Property;
                    bool isCalledByClonedLeafCreateProperty = false;

                    if (clonedProperty == null)
                    {
                        isCalledByClonedLeafCreateProperty = true;
                        clonedProperty = GetPropertyCommon.Value.Create(ServiceHelper.Value.LoginService.Service);
                        destLeafObject.Property = clonedProperty;
                    }

                    // The creation date is always today's local date as year-month-day, and
                    // FileInd is always "1", overwriting any earlier value.
                    clonedProperty.SetValue(CreationDateProperty, DateTime.Now.ToString("yyyy-MM-dd"));
                    clonedProperty.SetValue(FileIndicatorProperty, "1");
                    if (!string.IsNullOrEmpty(sourceLeafObject.Property?.GetValue(DocNameProperty)?.ToString()))
                    {
                        clonedProperty.SetValue(DocNameProperty, sourceLeafObject.Property.GetValue(DocNameProperty));
                    }
                    else if (string.IsNullOrEmpty(clonedProperty.GetValue(DocNameProperty, null)?.ToString()))
                    {
                        // Falls back to the last HRef segment: an HRef of "m3/32/report.pdf" gives
                        // "report.pdf".
                        var hRefs = destLeafObject?.HRef?.Split('/');

                        if (destLeafObject != null) hRefs = destLeafObject.HRef?.Split('/');
                        clonedProperty.SetValue(DocNameProperty, hRefs[hRefs.Length - 1]);
                    }
                    if (!string.IsNullOrEmpty(sourceLeafObject.Property?.GetValue(RegDocNameProperty)?.ToString()))
                    {
                        clonedProperty.SetValue(RegDocNameProperty, sourceLeafObject.Property.GetValue(RegDocNameProperty));
                    }
                    else if (string.IsNullOrEmpty(clonedProperty.GetValue(RegDocNameProperty, null)?.ToString()))
                    {
                        // RegDocName falls back to the destination leaf's title.
                        clonedProperty.SetValue(RegDocNameProperty, destLeafObject.Title);
                    }
                    if (!string.IsNullOrEmpty(sourceLeafObject.Property?.GetValue(RegDocCodeProperty)?.ToString()))
                    {
                        clonedProperty.SetValue(RegDocCodeProperty, sourceLeafObject.Property.GetValue(RegDocCodeProperty));
                    }
                    else if (string.IsNullOrEmpty(clonedProperty.GetValue(RegDocCodeProperty, null)?.ToString()))
                    {
                        // The code is looked up by the parent folder's section number and, when
                        // that gives nothing, by the grandparent's; if neither matches, an empty
                        // string is stored.
                        string sectionNumberToGetDocCode = destLeafObject.ParentFolder.SectionNumber;
                        string regDocCode = GetRegDocCode(sectionNumberToGetDocCode, eaeuDocCodes);

                        if (string.IsNullOrEmpty(regDocCode))
                        {
                            sectionNumberToGetDocCode = destLeafObject.ParentFolder.ParentFolder.SectionNumber;
                            regDocCode = GetRegDocCode(sectionNumberToGetDocCode, eaeuDocCodes);
                        }
                        if (regDocCode != null)
                        {
                            clonedProperty.SetValue(RegDocCodeProperty, regDocCode);
                        }
                        else
                        {
                            clonedProperty.SetValue(RegDocCodeProperty, string.Empty);
                        }
                    }

                    if (!string.IsNullOrEmpty(sourceLeafObject.Property?.GetValue(DocIdProperty)?.ToString()))
                    {
                        clonedProperty.SetValue(DocIdProperty, sourceLeafObject.Property.GetValue(DocIdProperty));
                    }
                    else if (string.IsNullOrEmpty(clonedProperty.GetValue(DocIdProperty, null)?.ToString()))
                    {
                        // A new GUID string becomes DocId when neither side has one.
                        clonedProperty.SetValue(DocIdProperty, Guid.NewGuid().ToString());
                    }

                    var docDescObj = new List<object>();
                    // Collects a document-detail entry (value, fixed text "99", kind) for each
                    // non-empty value and marks the details as changed; empty values add nothing.
                    Action<string, string> ca = (kindName, enumText) =>
                    {
                        if (!string.IsNullOrEmpty(enumText))
                        {
                            docDescObj.Add(new { Value = enumText, Text = "99", Kind = kindName });
                            hasChangedDocDetails = true;
                        }
                    };

                    // Template metadata variables of the source leaf's folder; a null node group
                    // or template leaves the five fields cleared.
                    var metaVariables = sourceLeafObject.ParentFolder.NodeGroup?.Template?.MetadataVariables;
                    var eaeuMetadataKinds = new List<string>()
                    {
                        IndicationTextProperty,
                        ActiveSubstanceNameProperty,
                        ManufacturerNameProperty,
                        DrugProductNameProperty,
                        AuxiliarySubstanceNameProperty
                    };

                    // Clears the five fields on the destination first, so only values found on the
                    // source folder below remain; clearing a non-empty field also counts as a
                    // change to save.
                    foreach (string propertyName in eaeuMetadataKinds)
                    {
                        if (!string.IsNullOrEmpty(clonedProperty.GetValue(propertyName)?.ToString()))
                        {
                            clonedProperty.SetValue(propertyName, String.Empty);
                            hasChangedDocDetails = true;
                        }
                    }

                    if (metaVariables != null)
                    {
                        // The number of template variables picks which names are read: 1 for an
                        // indication or novel excipient, 2 for substance and manufacturer, 4 and 5
                        // for product groups walked through RecursiveProperties. Any other count
                        // copies nothing.
                        switch (metaVariables.Count)
                        {
                            case 1:
                                if (metaVariables.Contains(INDICATION_NAME))
                                {
                                    // An indication goes into IndicationText directly, while a
                                    // novel excipient is recorded only as a document-detail entry.
                                    var indication =
                                       ((MetaDataCollection)sourceLeafObject.ParentFolder.NodeGroup.Properties).GetMetaDataValue(INDICATION_NAME);
                                    if (!string.IsNullOrEmpty(indication))
                                    {
                                        clonedProperty.SetValue(IndicationTextProperty, indication);
                                    }
                                }
                                else if (metaVariables.Contains(NOVEL_EXCIPIENT_NAME))
                                {
                                    var novelExcip =
                                       ((MetaDataCollection)sourceLeafObject.ParentFolder.NodeGroup.Properties).GetMetaDataValue(NOVEL_EXCIPIENT_NAME);
                                    ca(NOVEL_EXCIPIENT_NAME, novelExcip);
                                }
                                break;
                            case 2:
                                // Substance and manufacturer are read by name from the folder's
                                // metadata collection; empty values leave the cleared fields
                                // empty.
                                var substance =
                                    ((MetaDataCollection)sourceLeafObject.ParentFolder.NodeGroup.Properties).GetMetaDataValue(SUBTANCE_NAME);
                                if (!string.IsNullOrEmpty(substance))
                                {
                                    clonedProperty.SetValue(ActiveSubstanceNameProperty, substance);
                                }

                                var manufacturer =
                                    ((MetaDataCollection)sourceLeafObject.ParentFolder.NodeGroup.Properties).GetMetaDataValue(MANUFACTURER_NAME);
                                if (!string.IsNullOrEmpty(manufacturer))
                                {
                                    clonedProperty.SetValue(ManufacturerNameProperty, manufacturer);
                                }
                                break;
                            case 4:
                                // Walks the folder's recursive properties. Product, manufacturer
                                // and excipient go into property fields, while dosage form, dosage
                                // strength and product index become document-detail entries. If a
                                // name repeats, the last non-empty value wins for a field.
                                var properties1 = sourceLeafObject.ParentFolder.NodeGroup.RecursiveProperties;
                                for (int i = 0; i < properties1.Length; i++)
                                {
                                    var prop = properties1[i];

                                    if (prop.Name == PRODUCT_NAME)
                                    {
                                        if (!string.IsNullOrEmpty(prop.Value))
                                        {
                                            clonedProperty.SetValue(DrugProductNameProperty, prop.Value);
                                        }
                                    }
                                    else if (prop.Name == DOSAGEFORM_NAME)
                                    {
                                        ca(DOSAGEFORM_NAME, prop.Value);
                                    }
                                    else if (prop.Name == DOSAGESTRENGTH_NAME)
                                    {
                                        ca(DOSAGESTRENGTH_NAME, prop.Value);
                                    }
                                    else if (prop.Name == MANUFACTURER_NAME)
                                    {
                                        if (!string.IsNullOrEmpty(prop.Value))
                                        {
                                            clonedProperty.SetValue(ManufacturerNameProperty, prop.Value);
                                        }
                                    }
                                    else if (prop.Name == EXCIPIENT_NAME)
                                    {
                                        if (!string.IsNullOrEmpty(prop.Value))
                                        {
                                            clonedProperty.SetValue(AuxiliarySubstanceNameProperty, prop.Value);
                                        }
                                    }
                                    else if (prop.Name == PRODUCTSUFFIX_NAME)
                                    {
                                        ca(PRODUCTSUFFIX_NAME, prop.Value);
                                    }
                                }
                                break;
                            case 5:
                                // Same walk as the four-variable case, but the substance name is
                                // copied instead of an excipient.
                                var properties2 = sourceLeafObject.ParentFolder.NodeGroup.RecursiveProperties;
                                for (int i = 0; i < properties2.Length; i++)
                                {
                                    var prop = properties2[i];

                                    if (prop.Name == PRODUCT_NAME)
                                    {
                                        if (!string.IsNullOrEmpty(prop.Value))
                                        {
                                            clonedProperty.SetValue(DrugProductNameProperty, prop.Value);
                                        }
                                    }
                                    else if (prop.Name == SUBTANCE_NAME)
                                    {
                                        if (!string.IsNullOrEmpty(prop.Value))
                                        {
                                            clonedProperty.SetValue(ActiveSubstanceNameProperty, prop.Value);
                                        }
                                    }
                                    else if (prop.Name == DOSAGEFORM_NAME)
                                    {
                                        ca(DOSAGEFORM_NAME, prop.Value);
                                    }
                                    else if (prop.Name == DOSAGESTRENGTH_NAME)
                                    {
                                        ca(DOSAGESTRENGTH_NAME, prop.Value);
                                    }
                                    else if (prop.Name == MANUFACTURER_NAME)
                                    {
                                        if (!string.IsNullOrEmpty(prop.Value))
                                        {
                                            clonedProperty.SetValue(ManufacturerNameProperty, prop.Value);
                                        }
                                    }
                                    else if (prop.Name == PRODUCTSUFFIX_NAME)
                                    {
                                        ca(PRODUCTSUFFIX_NAME, prop.Value);
                                    }
                                }
                                break;
                        }
                    }
                    // Document details are saved only when a field was cleared or a detail entry
                    // added; the property itself is always saved.
                    if (hasChangedDocDetails)
                    {
                        LeafPropertyFunc().SaveDocumentDetail(clonedProperty, docDescObj);
                    }
                    clonedProperty.Save();

                    if (isCalledByClonedLeafCreateProperty)
                    {
                        destLeafObject.UpdateDb();
                    }
                }
            }
            catch (Exception e)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("Failed to set EAEU leaf properties for leaf when cloning: ", e);
                }
            }
        }
        /// <summary>
        /// Finds the first code entry whose reflected "name" property equals sectionNumber and
        /// returns its "value" as text: for an entry with name "1.2" and value "A", section "1.2"
        /// returns "A". No match gives an empty string, and so does any exception, such as an entry
        /// without a name property or a null list.
        /// </summary>
        public string GetRegDocCode(string sectionNumber, List<object> eaeuDocCodes)
        {
            string regDocCode = string.Empty;
            try
            {
                object regDocCodeObject = eaeuDocCodes
                                           .Where(dc => dc.GetType().GetProperty("name").GetValue(dc, null).ToString() == sectionNumber)
                                           .FirstOrDefault();
                if (regDocCodeObject != null)
                    regDocCode = regDocCodeObject.GetType().GetProperty("value").GetValue(regDocCodeObject, null).ToString();
            }
            catch { return string.Empty; }
            return regDocCode;
        }
        /// <summary>
        /// Narrows previousSubmissions to the sequence numbers in the job's
        /// SourceSequenceNumbersAsString when that lists more than one, then sorts by integer
        /// sequence, ascending unless orderByDescending is set. "3;5" keeps sequences 3 and 5,
        /// while a single value such as "3" keeps all submissions.
        /// </summary>
        protected virtual ISubmission[] GetSubmisisonsForConsolidate(ISubmission[] previousSubmissions, int sourceSequenceNumber, bool orderByDescending = false)
        {
            ISubmission[] submissions = previousSubmissions;

            try
            {
                string[] srcSeqNumbers = ConfigurationSettings.Job.Options.SourceSequenceNumbersAsString.Split(';');

                if (srcSeqNumbers.Length == 0)
                {
                    Log.Error("The SourceSequenceNumbersAsString was not found or does not contain any values.");
                }


                if (srcSeqNumbers.Length > 1)
                {
                    // A part that cannot be converted, such as the empty part after a trailing
                    // ';', throws; the handler then logs it and falls back to all submissions,
                    // which are still sorted.
                    var seqNumbersAsInt = Array.ConvertAll(srcSeqNumbers, sn => Convert.ToInt32(sn));

                    submissions = previousSubmissions.Where(s => seqNumbersAsInt.Contains(s.Sequence.ToInt32())).ToArray();
                }
            }
            catch (Exception e)
            {
                Log.Error("GetSubmisisonsForConsolidate throws an exception: ", e);
                submissions = previousSubmissions;
            }

            if (orderByDescending)
            {
                // Sorting uses the integer value of Sequence, so 10 comes after 9.
                submissions = submissions.OrderByDescending(s => s.Sequence.ToInt32()).ToArray();
            }
            else
            {
                submissions = submissions.OrderBy(s => s.Sequence.ToInt32()).ToArray();
            }
            return submissions;
        }

        /// <summary>
        /// Drops the injected metadata factories, the leaf wrapper factory and the reference table;
        /// the metadata and leaf clone methods cannot run after this.
        /// </summary>
        public virtual void Dispose()
        {
            CreateSubstance = null;
            CreateProduct = null;
            CreateAppendix32A = null;
            CreateNovelExcipient = null;
            CreateIndication = null;
            CloneLeafObject = null;
            ReferenceInvalids = null;
        }
    }
}

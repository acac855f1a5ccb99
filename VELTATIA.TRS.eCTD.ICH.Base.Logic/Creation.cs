/*
 * Builds ICH metadata (drug substances, drug products, appendix 3.2.A entries, novel excipients
 * and indications) in a submission's ICH node group, and finds the submission folder that a
 * publication node should go into. CloneICHMetadata copies each metadata kind from one
 * submission's node group to another's through the matching service.
 * UpdateICHMetadataFromPublication walks a publication outline and creates metadata for each node
 * whose trimmed, lower-cased name starts with a known key. GetTargetFolder filters folders by
 * module, keeps that filtered list between calls, and checks each candidate folder by title,
 * parent chain and metadata. The services come from Unity property injection and are resolved
 * lazily. The submission held in _submission is set by the constructor, by Initialize or by
 * GetTargetFolder, and the private folder lookups read it, so one of these must run first.
 */
namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    #region Using Directives
    using System;
    using System.Collections;
    using VELTATIA.TRS.Common.Core.Interface;
    using VELTATIA.TRS.Common.Core.Logic;
    using VELTATIA.TRS.Common.Core.Logic.Helper;
    using VELTATIA.TRS.Common.Data.Interface;
    using VELTATIA.TRS.Common.Data.Interface.Enums;
    using VELTATIA.TRS.Common.ICH.Base.Interface;
    using VELTATIA.TRS.Common.Utility.Helper;
    using VELTATIA.TRS.eCTD.ICH.Base.Interface;
    using Unity;
    using global::Unity;
    using IProduct = VELTATIA.TRS.Common.ICH.Base.Interface.IProduct;

    #endregion

    /// <summary>
    /// Implements ICreation. Each protected service property resolves its Lazy once and keeps the
    /// object in a field, so every call on one instance works on the same service objects,
    /// including the TypeICH value set on them.
    /// </summary>
    public class Creation : ICreation
    {
        #region local fields.

        /// <summary>
        /// Submission searched with FindFolders by GetTargetFolder and Get32p4Section; each
        /// GetTargetFolder call replaces it.
        /// </summary>
        private ISubmission _submission = null;
        /// <summary>
        /// Module number whose folders are held in _moduleFolders; it starts at 0, so the first
        /// GetTargetFolder call with any other module builds the list.
        /// </summary>
        private int _moduleNumber;
        /// <summary>
        /// Cache behind NovelExcipientService; null until that property first finds an injected
        /// Lazy.
        /// </summary>
        private INovelExcipient _novelExcipientObject = null;
        /// <summary>
        /// Cache behind IndicationService, filled on first read.
        /// </summary>
        private IIndication _indicationObject = null;
        /// <summary>
        /// Cache behind Appendix32AService, filled on first read.
        /// </summary>
        private IAppendix32A _appendix32AObject = null;
        /// <summary>
        /// Cache behind SubstanceService, filled on first read.
        /// </summary>
        private ISubstance _substanceObject = null;
        /// <summary>
        /// Cache behind ProductService, filled on first read.
        /// </summary>
        private IProduct _productObject = null;
        /// <summary>
        /// Folders of module _moduleNumber. The list is keyed only on the module number, so a later
        /// call with a different folders collection but the same module reuses this list.
        /// </summary>
        private FolderObjectCollection _moduleFolders = null;
        /// <summary>
        /// Copied onto each metadata service in CloneICHMetadata before that service creates items
        /// in the destination.
        /// </summary>
        private string _typeICH;

        #endregion

        #region Public Propeties

        /// <summary>
        /// Supplies FormatTitle, which turns node and folder titles into the metadata values used
        /// for creation and lookup throughout this class.
        /// </summary>
        [Dependency]
        public System.Lazy<GlobalCommon> CreateGlobalCommon { get; set; }

        /// <summary>
        /// Factory that builds a novel excipient from a name and a folder name;
        /// UpdateICHMetadataFromPublication passes string.Empty when no folder name is found.
        /// </summary>
        [Dependency]
        public Func<string, string, INovelExcipient> GetNovelExcipient { get; set; }

        /// <summary>
        /// Supplies the IchM32P template id that GetSelected32pNodeGroup compares with each node
        /// group template's parent id.
        /// </summary>
        [Dependency]
        public System.Lazy<ITemplateNodeId> GetTemplateNodeId { get; set; }

        /// <summary>
        /// Factory that builds an indication from a name and a folder name, with string.Empty used
        /// when no folder is known.
        /// </summary>
        [Dependency]
        public Func<string, string, IIndication> GetIndication { get; set; }

        [Dependency]
        public System.Lazy<IServiceHelper> ServiceHelper { get; set; }

        /// <summary>
        /// Supplies the keys that names and titles are searched for, and the property names read
        /// from metadata collections. Names are lower-cased before IndexOf and the key is used as
        /// is, so a key that contains upper-case letters never matches.
        /// </summary>
        [Dependency]
        public System.Lazy<IMetadataVariable> MetadataVariable { get; set; }

        /// <summary>
        /// Used in Get32p4Section for the final IsControlOfExcipient test on a candidate folder.
        /// </summary>
        [Dependency]
        public System.Lazy<IExcipient> ExcipientInstance { get; set; }

        [Dependency]
        public System.Lazy<IFolderObject> GetFolderObject { get; set; }

        /// <summary>
        /// GetName and the novel excipient branch of UpdateICHMetadataFromPublication read this
        /// Lazy directly. NovelExcipientService reads it too, and System.Lazy returns one value, so
        /// both paths reach the same service object.
        /// </summary>
        [Dependency]
        public System.Lazy<INovelExcipient> NovelExcipientInstance { get; set; }
        /// <summary>
        /// gets INovelExcipient service
        /// </summary>
        protected INovelExcipient NovelExcipientService
        {
            get
            {
                // Reads the Lazy only while the cache is empty. If the Lazy was never injected the
                // property returns null, and the next read tries again.
                if (_novelExcipientObject == null)
                {
                    if (NovelExcipientInstance != null)
                    {
                        _novelExcipientObject = NovelExcipientInstance.Value;
                    }
                }
                return _novelExcipientObject;
            }
        }

        [Dependency]
        public System.Lazy<IIndication> IndicationInstance { get; set; }
        /// <summary>
        /// gets IIndication service
        /// </summary>
        protected IIndication IndicationService
        {
            get
            {
                // Same resolve-once caching as NovelExcipientService.
                if (_indicationObject == null)
                {
                    if (IndicationInstance != null)
                    {
                        _indicationObject = IndicationInstance.Value;
                    }
                }
                return _indicationObject;
            }
        }

        [Dependency]
        public System.Lazy<IAppendix32A> Appendix32AInstance { get; set; }
        /// <summary>
        /// gets IAppendix32A service
        /// </summary>
        protected IAppendix32A Appendix32AService
        {
            get
            {
                // Same resolve-once caching as NovelExcipientService.
                if (_appendix32AObject == null)
                {
                    if (Appendix32AInstance != null)
                    {
                        _appendix32AObject = Appendix32AInstance.Value;
                    }
                }
                return _appendix32AObject;
            }
        }

        [Dependency]
        public System.Lazy<ISubstance> SubstanceInstance { get; set; }
        /// <summary>
        /// gets ISubstance service
        /// </summary>
        protected ISubstance SubstanceService
        {
            get
            {
                // Same resolve-once caching as NovelExcipientService.
                if (_substanceObject == null)
                {
                    if (SubstanceInstance != null)
                    {
                        _substanceObject = SubstanceInstance.Value;
                    }
                }
                return _substanceObject;
            }
        }

        [Dependency]
        public System.Lazy<IProduct> ProductInstance { get; set; }
        /// <summary>
        /// gets IProduct service
        /// </summary>
        protected IProduct ProductService
        {
            get
            {
                // Same resolve-once caching as NovelExcipientService.
                if (_productObject == null)
                {
                    if (ProductInstance != null)
                    {
                        _productObject = ProductInstance.Value;
                    }
                }
                return _productObject;
            }
        }

        /// <summary>
        /// gets or sets the Type ICH used by Base to override the Global Type ICH
        /// </summary>
        public string TypeICH
        {
            get { return _typeICH; }
            set { _typeICH = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        [InjectionConstructor]
        public Creation()
        {
        }

        /// <summary>
        /// Constructor which accepts an instance of a Submission object which was used throughout the class
        /// </summary>
        /// <param name="submission">was an instance of a Submission</param>
        public Creation(ISubmission submission)
        {
            // Gives an instance built directly the submission that the injection constructor
            // leaves null.
            _submission = submission;
        }
        #endregion

        /// <summary>
        /// Sets the submission on an instance that the container built through the parameterless
        /// constructor. GetTargetFolder overwrites it with its own argument.
        /// </summary>
        public void Initialize(VELTATIA.TRS.Common.Core.Interface.ISubmission submission)
        {
            _submission = submission;
        }

        /// <summary>
        /// Clones the ICH Metadata information.
        /// </summary>
        /// <param name="srcSubmission">source submission</param>
        /// <param name="destSubmission">destination submission</param>
        public virtual void CloneICHMetadata(ISubmission srcSubmission, ISubmission destSubmission)
        {
            #region Local Variables

            // Each block below reads its items from the source group, sets TypeICH on the shared
            // service, then creates the items in the destination group. The assignment stays on
            // that service object after this method returns, so later callers of the same service
            // see this instance's TypeICH.
            INodeGroup sourceNodeGroup = srcSubmission.IchNodeGroup;
            INodeGroup destNodeGroup = destSubmission.IchNodeGroup;

            #endregion

            #region Substance Creation

            // gets the list of substances from the source IchNodeGroup
            ISubstance[] substances = SubstanceService.GetListSubstances(sourceNodeGroup);

            // set the Type ICH used by Base to override the Global Type ICH
            SubstanceService.TypeICH = this.TypeICH;

            // create all the substances in the destination IchNodeGroup
            SubstanceService.CreateSubstances(substances, destNodeGroup);

            #endregion

            #region Product Creation

            // gets the collection of products from the original IchNodeGroup
            IProduct[] products = ProductService.GetListProducts(sourceNodeGroup);

            // set the Type ICH used by Base to override the Global Type ICH
            ProductService.TypeICH = this.TypeICH;

            // create the products in the IchNodeGroup
            ProductService.CreateProducts(products, destNodeGroup);

            #endregion

            #region Appendix32A Creation

            // Gets the list of all Appendixes from the source IchNodeGroup
            IAppendix32A[] appendixes = Appendix32AService.GetAppendixes(sourceNodeGroup);

            // set the Type ICH used by Base to override the Global Type ICH
            Appendix32AService.TypeICH = this.TypeICH;

            // create appendixes in the destination IchNodeGroup
            Appendix32AService.CreateAppendix32AMetadata(appendixes, destNodeGroup);

            #endregion

            #region Novel Excipient Creation
            // Gets the novel excipients collection
            INovelExcipient[] novelExcipients = NovelExcipientService.GetNovelExcipients(sourceNodeGroup);

            // set the Type ICH used by Base to override the Global Type ICH
            NovelExcipientService.TypeICH = this.TypeICH;

            // create the novel excipients
            NovelExcipientService.CreateNovelExcipients(novelExcipients, destNodeGroup);

            #endregion

            #region Indication Creation
            // Gets the indication collection
            IIndication[] indications = IndicationService.GetIndications(sourceNodeGroup);

            // set the Type ICH used by Base to override the Global Type ICH
            IndicationService.TypeICH = this.TypeICH;

            // create the indications
            IndicationService.CreateIndications(indications, destNodeGroup);

            #endregion
        }

        /// <summary>
        /// Updates the ICH Metadata information.
        /// </summary>
        /// <param name="srcSubmission">source submission</param>
        /// <param name="destSubmission">destination submission</param>
        public virtual void UpdateICHMetadataFromPublication(IPublication srcSubmission, ISubmission destSubmission)
        {
            #region Local Variables

            // The services are read once up front, so the loop below does not pass through the
            // lazy properties on every node.
            IPublication sourcePublication = srcSubmission;
            ISubmission destinationSubmission = destSubmission;
            IIndication indication = IndicationService;
            INovelExcipient novelExcipient = NovelExcipientService;
            ISubstance substance = SubstanceService;
            IProduct product = ProductService;
            IAppendix32A appendix32A = Appendix32AService;
            // Every branch creates items under the destination's ICH node group, except drug
            // substances, which receive the whole destination submission.
            INodeGroup ichNodeGroup = destinationSubmission.IchNodeGroup;
            
            #endregion

            #region Get Metadata from Pub Nodes

            // RootNode must be an OutlineNode; the as cast gives null for any other type, and
            // GetFlatNodes then cannot be called.
            OutlineNode rootNode = sourcePublication.RootNode as OutlineNode;
            
            // gets the flattened nodes
            ArrayList flatNodes = rootNode.GetFlatNodes();
            // The foreach casts each flattened entry to PubNode, so the list may hold only PubNode
            // instances or the loop throws InvalidCastException.
            foreach (PubNode pubNode in flatNodes)
            {
                //if its a caption or excluded node we skip it
                if (pubNode.NodeType == NodeType.Caption || pubNode.NodeType == NodeType.Excluded)
                {
                    continue;
                }

                //skips empty nodes
                if ((object)pubNode.Name == null)
                {
                    continue; 
                }

                // Each branch below matches only when its key starts the trimmed, lower-cased name
                // (IndexOf equals 0). The branches are tried in order and the first match wins, so
                // a name that starts with two keys goes to the earlier branch.
                string nodeName = pubNode.Name.Trim();

                // if its a substance then we create a new drug substance
                if (nodeName.ToLower().IndexOf(MetadataVariable.Value.DrugSubstance, 0) == 0)
                {
                    // Nothing is created when the formatted title comes back empty.
                    string formattedTitle = CreateGlobalCommon.Value.FormatTitle(nodeName);
                    if (!StringHelper.IsNullOrEmpty(formattedTitle, true))
                    {
                        substance.CreateDrugSubstance(
                                    formattedTitle,
                                    destinationSubmission);
                    }
                }

                //if its a product then we create a new drug product
                else if (nodeName.ToLower().IndexOf(MetadataVariable.Value.DrugProduct, 0) == 0)
                {
                    string formattedTitle = CreateGlobalCommon.Value.FormatTitle(nodeName);
                    if (!StringHelper.IsNullOrEmpty(formattedTitle, true))
                    {
                        product.CreateDrugProduct(
                                formattedTitle,
                                ichNodeGroup);
                    }
                }

                //if its a novel excipient then we create a new excipients
                else if (nodeName.ToLower().IndexOf(MetadataVariable.Value.ControlOfExcipient, 0) == 0)
                {
                    // A control-of-excipient node is read as sitting directly under its drug
                    // product node, so the parent's name is formatted and looked up as a product;
                    // that parent name must not be null.
                    IPubNode parentPubNode = pubNode.ParentNode;
                    string parentNodeName = CreateGlobalCommon.Value.FormatTitle(parentPubNode.Name.Trim());
                    if (!StringHelper.IsNullOrEmpty(parentNodeName, true))
                    {
                        // An empty table means the parent is not a known drug product, and the
                        // continue moves on to the next flattened node.
                        Hashtable htProduct = product.GetDrugProduct(parentNodeName);

                        //checks if the processed node is a valid DrugProduct
                        if (htProduct.Count <= 0)
                        {
                            continue;
                        }

                        // For this key GetName returns one element, the text between the first and
                        // second colon of the formatted title; it may be empty, which the next
                        // checks filter out.
                        string[] excipient = GetName(nodeName, ichNodeGroup);
                        if (excipient.Length > 0)
                        {
                            if (!StringHelper.IsNullOrEmpty(excipient[0], true))
                            {
                                // The node group is the first 3.2.P group whose product, dosage
                                // form, strength and manufacturer match htProduct; it is null when
                                // none match.
                                novelExcipient.CreateExcipient(
                                    htProduct,
                                    excipient,
                                    GetSelected32pNodeGroup(htProduct, ichNodeGroup));
                            }
                        }
                        
                    }
                }
                else if (nodeName.ToLower().IndexOf(MetadataVariable.Value.SummaryOfClinicalEfficacy, 0) == 0)
                {
                    // GetName returns an empty array when an indication with this name already
                    // exists in the node group, so an existing indication is not created twice.
                    string[] indicationArray = GetName(nodeName, ichNodeGroup);

                    if (indicationArray.Length > 0)
                    {
                        ArrayList indicationArrayList = new ArrayList();

                        foreach (string indicationName in indicationArray)
                        {
                            if (!StringHelper.IsNullOrEmpty(indicationName, true))
                            {
                                // The folder name comes from the indication service. An empty
                                // result still builds the indication, with string.Empty as its
                                // folder name.
                                string folderName = indication.GetIndicationFolderName(indicationName, ichNodeGroup);

                                if (!StringHelper.IsNullOrEmpty(folderName, true))
                                {
                                    indicationArrayList.Add(GetIndication(indicationName, folderName));
                                }
                                else
                                {
                                    indicationArrayList.Add(GetIndication(indicationName, string.Empty));
                                }
                            }
                        }

                        // ToArray with typeof(Indication) needs every factory result to be an
                        // Indication instance, or an InvalidCastException is thrown.
                        Indication[] completeIndicationArray = (Indication[])indicationArrayList.ToArray(typeof(Indication));
                        indication.CreateIndications(completeIndicationArray, ichNodeGroup);
                    }
                }
                else if (nodeName.ToLower().IndexOf(MetadataVariable.Value.NovelExcipientNode, 0) == 0)
                {
                    // Unlike the other branches this passes the untrimmed name, so GetName runs
                    // its own position-0 test on the raw name.
                    string[] novelExcipientArray = GetName(pubNode.Name, ichNodeGroup);

                    if (novelExcipientArray.Length > 0)
                    {
                        ArrayList novelExcipientArrayList = new ArrayList();

                        foreach (string novelExcipientName in novelExcipientArray)
                        {
                            if (!StringHelper.IsNullOrEmpty(novelExcipientName, true))
                            {
                                string folderName = novelExcipient.GetNovelExcipientFolderName(novelExcipientName, ichNodeGroup);

                                if (!StringHelper.IsNullOrEmpty(folderName, true))
                                {
                                    novelExcipientArrayList.Add(GetNovelExcipient(novelExcipientName, folderName));
                                }
                                else
                                {
                                    novelExcipientArrayList.Add(GetNovelExcipient(novelExcipientName, string.Empty));
                                }
                            }
                        }

                        // As with indications, each factory result must be a NovelExcipient
                        // instance for this typed copy to succeed.
                        NovelExcipient[] completeNovelExcipientArray = (NovelExcipient[])novelExcipientArrayList.ToArray(typeof(NovelExcipient));
                        // Same service object as novelExcipient above, reached through the Lazy
                        // directly.
                        NovelExcipientInstance.Value.CreateNovelExcipients(completeNovelExcipientArray, ichNodeGroup);
                    }
                }
                else if (nodeName.ToLower().IndexOf(MetadataVariable.Value.ReportOfEfficacy, 0) == 0)
                {
                    // Handled the same way as the clinical efficacy branch: existing names yield
                    // an empty array and nothing is created.
                    string[] indicationArray = GetName(nodeName, ichNodeGroup);

                    if (indicationArray.Length > 0)
                    {
                        ArrayList indicationArrayList = new ArrayList();

                        foreach (string indicationName in indicationArray)
                        {
                            if (!StringHelper.IsNullOrEmpty(indicationName, true))
                            {
                                string folderName = indication.GetIndicationFolderName(indicationName, ichNodeGroup);

                                if (!StringHelper.IsNullOrEmpty(folderName, true))
                                {
                                    indicationArrayList.Add(GetIndication(indicationName, folderName));
                                }
                                else
                                {
                                    indicationArrayList.Add(GetIndication(indicationName, string.Empty));
                                }
                            }
                        }

                        Indication[] completeIndicationArray = (Indication[])indicationArrayList.ToArray(typeof(Indication));
                        indication.CreateIndications(completeIndicationArray, ichNodeGroup);
                    }
                }
                else if (nodeName.ToLower().IndexOf(MetadataVariable.Value.FacilitiesAndEquipment, 0) == 0 ||
                         nodeName.ToLower().IndexOf(MetadataVariable.Value.AdvantitiousAgentsSafetyEvaluation, 0) == 0)
                {
                    // Both appendix 3.2.A keys share this creation path, and the formatted title
                    // decides which appendix entry is made.
                    string formattedTitle = CreateGlobalCommon.Value.FormatTitle(nodeName);
                    if (!StringHelper.IsNullOrEmpty(formattedTitle, true))
                    {
                        appendix32A.CreateAppendixMetadata(formattedTitle,
                                    ichNodeGroup);
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Gets the target folder based on the title, module number and folder structure.
        /// </summary>
        /// <param name="submission">Destination Submission</param>
        /// <param name="title">Folder Title</param>
        /// <param name="moduleNum">Module Number</param>
        /// <param name="folders">all the folders in the submission</param>
        /// <returns>target folder</returns>
        public virtual IFolderObject GetTargetFolder(ISubmission submission, string title, string shortTitle, IPubNode pubNode, int moduleNum, CollectionBase folders)
        {
            // Stored in the field because Get32p4Section and the service folder lookups below read
            // _submission rather than the argument.
            _submission = submission;
            // The module filter is rebuilt only when the module changes. For example, calls with
            // modules 3, 3 and 5 filter the folders twice and reuse the list for the second call.
            if (moduleNum != _moduleNumber)
            {
                // This empty collection is replaced at once by the result of GetModuleFolders.
                _moduleFolders = new FolderObjectCollection();

                // extract ONLY the folders of the specific module
                _moduleFolders = GetModuleFolders(moduleNum, folders);
            }

            _moduleNumber= moduleNum;

            // explicity cast the _moduleFolders into an IFolderObject array then iterate through it
            foreach (IFolderObject folder in _moduleFolders)
            {
                // get the list of all folders from the given submission = submission
                IFolderObject[] submissionFolders = _submission.FindFolders(folder.TemplateNodeID);

                // iterate through each folder
                foreach (IFolderObject targetFolder in submissionFolders)
                {
                    // Every submission folder made from the same template node as a module folder
                    // is a candidate, so a template that repeats per substance or product gives
                    // several candidates. The first candidate that passes a test below is
                    // returned, and untitled candidates are skipped.
                    if (StringHelper.IsNullOrEmpty(targetFolder.Title, true))
                    {
                        continue;
                    }
                    // The number prefix is dropped and the rest lower-cased, so the key searches
                    // in the else branch run against lower-case text.
                    string targetFolderTitle = GetTargetFolderTitle(targetFolder);
                    targetFolderTitle = targetFolderTitle.ToLower();

                    // First path: a leaf-capable folder whose unnumbered title equals the
                    // requested title. Every other candidate goes to the key-based checks in the
                    // else branch.
                    if ((targetFolder.CanHaveLeaf)
                        && (StringHelper.Equals(targetFolderTitle, title, true, true, true)))
                    {
                        // In module 3 the choice depends on the metadata name found above the
                        // publication node: substance, product or excipient.
                        if (moduleNum == 3) //Quality Control
                        {
                            string parentTitle = GetParentMetadataName(pubNode);
                            // The drug substance folder is used only when the parent name contains
                            // the substance key and the candidate sits under 3.2.S.
                            if ((parentTitle.ToLower().IndexOf(MetadataVariable.Value.DrugSubstance) >= 0) &&
                                  (targetFolder.Title.StartsWith("3.2.S")))              //Drug Substance
                            {
                                string drugSubstance = CreateGlobalCommon.Value.FormatTitle(parentTitle);
                                if (!StringHelper.IsNullOrEmpty(drugSubstance, true))
                                {
                                    // Returned as is, so a null from the service ends the whole
                                    // search with null.
                                    IFolderObject dSFolderObject = SubstanceService.GetDrugSubstanceFolder(_submission, targetFolder, drugSubstance);
                                    return dSFolderObject;
                                }
                            }
                            else if ((parentTitle.ToLower().IndexOf(MetadataVariable.Value.DrugProduct) >= 0) &&
                                (targetFolder.Title.StartsWith("3.2.P")))   //Drug Product
                            {
                                // Same as the substance case, for candidates under 3.2.P whose
                                // parent name holds the product key.
                                string drugProduct = CreateGlobalCommon.Value.FormatTitle(parentTitle);
                                if (!StringHelper.IsNullOrEmpty(drugProduct, true))
                                {
                                    IFolderObject dPFolderObject = ProductService.GetDrugProductFolder(_submission, targetFolder, drugProduct);
                                    return dPFolderObject;
                                }
                            }
                            else if ((targetFolder.ParentFolder.Title.IndexOf("${Excipient}") >= 0) && //${Excipient} - Dosage Form and Composition
                                     (!StringHelper.IsNullOrEmpty(parentTitle, true)))
                            {
                                // GetParentMetadataName starts at the parent of its argument, so
                                // the product name is looked for above the publication node's
                                // grandparent, while parentTitle (the excipient) came from above
                                // the node itself.
                                string parentNodeTitle = GetParentMetadataName(pubNode.ParentNode.ParentNode);
                                if (!StringHelper.IsNullOrEmpty(parentNodeTitle, true))
                                {
                                    // Get32p4Section returns null when no folder fits, and that
                                    // null is returned here too.
                                    IFolderObject productfolder = Get32p4Section(targetFolder, parentNodeTitle, parentTitle);
                                    return productfolder;
                                }
                            }

                        }
                        // Module 5 Clinical Study Report
                        if (targetFolder.Title.StartsWith("5.3.5"))
                        {
                            // This test runs in every module once a 5.3.5 candidate matches by
                            // title, including module-3 candidates that fell through the branches
                            // above.
                            string parentTitle = GetParentMetadataName(pubNode);
                            if (!StringHelper.IsNullOrEmpty(parentTitle, true))
                            {
                                // The indication folder is returned even when null, which ends the
                                // search.
                                IFolderObject indicationfolder = IndicationService.GetIndicationFolder(_submission, targetFolder, parentTitle);
                                return indicationfolder;
                            }
                        }

                        // Fallback for a title match: the candidate is accepted only when its
                        // ancestor titles match the publication node's ancestor names level by
                        // level.
                        if (IsValidFolder(targetFolder, pubNode.ParentNode))
                        {
                            return targetFolder;
                        }
                        //found match based on title
                    }
                    else
                    {
                        // Key-based path: each region below needs the key in both the candidate's
                        // title and the requested title, except Report of Efficacy, which checks
                        // only the candidate.
                        if ((object)title != null)
                        {
                            #region Excipient Process

                            // Control of excipient (3.2.P.4.1 to 3.2.P.4.5): the product name is
                            // the text after the first colon of the formatted title.
                            if (targetFolderTitle.IndexOf(MetadataVariable.Value.ControlOfExcipient) >= 0)
                            {
                                // 3.2.P.4.1-5
                                if (title.ToLower().IndexOf(MetadataVariable.Value.ControlOfExcipient) >= 0)
                                {
                                    string formattedTitle = CreateGlobalCommon.Value.FormatTitle(title);
                                    if (!StringHelper.IsNullOrEmpty(formattedTitle, true))
                                    {
                                        if (formattedTitle.IndexOf(":") >= 0)
                                        {
                                            string[] metaValues = formattedTitle.Split(new char[] { ':' });
                                            // For example, a formatted title "A: B" splits into
                                            // "A" and " B", and the trimmed "B" is used as the
                                            // excipient value for Get32p4Section.
                                            if ((metaValues.Length > 1) &&
                                                (!StringHelper.IsNullOrEmpty(metaValues[0], true)) &&
                                                (!StringHelper.IsNullOrEmpty(metaValues[1], true)))
                                            {
                                                string product = metaValues[1].Trim();
                                                // The product title is looked for above the parent
                                                // of the publication node.
                                                string productTitle = GetParentMetadataName(pubNode.ParentNode);
                                                if (!StringHelper.IsNullOrEmpty(productTitle, true))
                                                {
                                                    // Returned even when null, so a failed excipient
                                                    // lookup ends the search.
                                                    IFolderObject productFolder = Get32p4Section(targetFolder, productTitle, product);
                                                    return productFolder;
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                            #endregion

                            #region Process DrugSubstance

                            if (targetFolderTitle.IndexOf(MetadataVariable.Value.DrugSubstance) >= 0)
                            {
                                // Only Section folders are considered here. The continue skips
                                // straight to the next candidate, so the 3.2.R checks at the end
                                // of the loop are not run for this one.
                                if (targetFolder.FolderType != FolderType.Section)
                                {
                                    continue;
                                }

                                if (title.ToLower().IndexOf(MetadataVariable.Value.DrugSubstance) >= 0)
                                {
                                    string formattedTitle = CreateGlobalCommon.Value.FormatTitle(title);
                                    if (!StringHelper.IsNullOrEmpty(formattedTitle, true))
                                    {
                                        IFolderObject dSFolderObject = SubstanceService.GetDrugSubstanceFolder(_submission, targetFolder, formattedTitle);
                                        // Unlike the title-match path, a null result here falls
                                        // through to the next region and candidate.
                                        if (dSFolderObject != null)
                                        {
                                            return dSFolderObject;
                                        }
                                    }
                                }
                            }
                            #endregion

                            #region Process DrugProduct

                            if (targetFolderTitle.IndexOf(MetadataVariable.Value.DrugProduct) >= 0)
                            {
                                // Same Section-only rule as for drug substances.
                                if (targetFolder.FolderType != FolderType.Section)
                                {
                                    continue;
                                }

                                if (title.ToLower().IndexOf(MetadataVariable.Value.DrugProduct) >= 0)
                                {
                                    string formattedTitle = CreateGlobalCommon.Value.FormatTitle(title);
                                    if (!StringHelper.IsNullOrEmpty(formattedTitle, true))
                                    {
                                        IFolderObject dPFolderObject = ProductService.GetDrugProductFolder(_submission, targetFolder, formattedTitle);
                                        if (dPFolderObject != null)
                                        {
                                            return dPFolderObject;
                                        }
                                    }
                                }
                            }
                            #endregion

                            #region Summary of Clinical Efficacy

                            if (targetFolderTitle.IndexOf(MetadataVariable.Value.SummaryOfClinicalEfficacy) >= 0)
                            {
                                // The indication folder is found by the formatted title of the
                                // summary node.
                                if (title.ToLower().IndexOf(MetadataVariable.Value.SummaryOfClinicalEfficacy) >= 0)
                                {
                                    string formattedTitle = CreateGlobalCommon.Value.FormatTitle(title);
                                    if (!StringHelper.IsNullOrEmpty(formattedTitle, true))
                                    {
                                        IFolderObject indicationFolderObject = IndicationService.GetIndicationFolder(_submission, targetFolder, formattedTitle);
                                        if (indicationFolderObject != null)
                                        {
                                            return indicationFolderObject;
                                        }
                                    }
                                }
                            }
                            #endregion

                            #region 3.2.A.2 - Novel Excipient

                            if (targetFolderTitle.IndexOf(MetadataVariable.Value.NovelExcipientNode) >= 0)
                            {
                                if (title.ToLower().IndexOf(MetadataVariable.Value.NovelExcipientNode) >= 0)
                                {
                                    string formattedTitle = CreateGlobalCommon.Value.FormatTitle(title);
                                    if (!StringHelper.IsNullOrEmpty(formattedTitle, true))
                                    {
                                        if (formattedTitle.IndexOf(":") >= 0)
                                        {
                                            string[] metaValues = formattedTitle.Split(new char[] { ':' });
                                            // The value is the text after the first colon,
                                            // untrimmed, and is compared with each folder's
                                            // NovelExcipient metadata value.
                                            if (metaValues.Length > 1 && !StringHelper.IsNullOrEmpty(metaValues[0], true) && !StringHelper.IsNullOrEmpty(metaValues[1], true))
                                            {
                                                string value = metaValues[1];
                                                // Every folder of the same template is searched, not
                                                // just the current candidate, and the first
                                                // leaf-capable folder whose metadata names this
                                                // excipient is returned.
                                                IFolderObject[] folderObjectsArray = _submission.FindFolders(targetFolder.TemplateNodeID);

                                                foreach (IFolderObject folderObject in folderObjectsArray)
                                                {
                                                    // The properties must be a MetaDataCollection; the
                                                    // as cast gives null otherwise.
                                                    MetaDataCollection metadataCollection = folderObject.NodeGroup.Properties as MetaDataCollection;
                                                    if (metadataCollection.Count <= 0)
                                                    {
                                                        continue;
                                                    }

                                                    string metadataName = metadataCollection.GetMetaDataValue(MetadataVariable.Value.NovelExcipient);
                                                    if (StringHelper.Equals(value, metadataName, true, true, true) && folderObject.CanHaveLeaf)
                                                    {
                                                        return folderObject;
                                                    }
                                                        
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            #endregion

                            #region 3.2 A.1

                            // Appendix 3.2.A.1; a null from the service falls through.
                            if (targetFolderTitle.IndexOf(MetadataVariable.Value.FacilitiesAndEquipment) >= 0)
                            {
                                if (title.ToLower().IndexOf(MetadataVariable.Value.FacilitiesAndEquipment) >= 0)
                                {
                                    string formattedTitle = CreateGlobalCommon.Value.FormatTitle(title);
                                    if (!StringHelper.IsNullOrEmpty(formattedTitle, true))
                                    {
                                        IFolderObject appendix32AType1 = Appendix32AService.GetAppendixFolder(_submission, targetFolder, formattedTitle);
                                        if (appendix32AType1 != null)
                                        {
                                            return appendix32AType1;
                                        }
                                    }
                                }
                            }
                            #endregion

                            #region 3.2 A.2

                            // Appendix 3.2.A.2, handled like 3.2.A.1.
                            if (targetFolderTitle.IndexOf(MetadataVariable.Value.AdvantitiousAgentsSafetyEvaluation) >= 0)
                            {
                                if (title.ToLower().IndexOf(MetadataVariable.Value.AdvantitiousAgentsSafetyEvaluation) >= 0)
                                {
                                    string formattedTitle = CreateGlobalCommon.Value.FormatTitle(title);
                                    if (!StringHelper.IsNullOrEmpty(formattedTitle, true))
                                    {
                                        IFolderObject appendix32AType2 = Appendix32AService.GetAppendixFolder(_submission, targetFolder, formattedTitle);
                                        if (appendix32AType2 != null)
                                        {
                                            return appendix32AType2;
                                        }
                                    }
                                }
                            }
                            #endregion

                            #region Report of Efficacy
                            // Here only the candidate title needs the key; the requested title is
                            // formatted and passed to the indication lookup directly.
                            if (targetFolderTitle.IndexOf(MetadataVariable.Value.ReportOfEfficacy) >= 0)
                            {
                                string formattedTitle = CreateGlobalCommon.Value.FormatTitle(title);
                                if (!StringHelper.IsNullOrEmpty(formattedTitle, true))
                                {
                                    IFolderObject indicationFolderObject = IndicationService.GetIndicationFolder(_submission, targetFolder, formattedTitle);
                                    if (indicationFolderObject != null)
                                    {
                                        return indicationFolderObject;
                                    }
                                }
                            }
                            #endregion

                        }
                    }

                    // 3.2.R handling: a leaf-capable folder whose element name equals shortTitle,
                    // ignoring case, matches when its full title equals the title, or equals the
                    // parent node's number, a space and the title.
                    if (targetFolder.CanHaveLeaf &&
                        string.Compare(targetFolder.ElementName, shortTitle, true) == 0)
                    {
                        if (targetFolder.FullTitle.StartsWith("3.2.R."))
                        {
                            if (targetFolder.FullTitle == title)
                                return targetFolder;
                            if (!string.IsNullOrEmpty(pubNode.ParentNode?.NodeNumber))
                            {
                                // For example, parent NodeNumber "1.2" and title "X" give "1.2 X",
                                // which must equal FullTitle exactly.
                                var tempTitle = pubNode.ParentNode?.NodeNumber + " " + title;
                                if (targetFolder.FullTitle == tempTitle)
                                    return targetFolder;
                            }
                        }
                    }

                    // A second 3.2.R rule matches a leaf-capable folder whose full title equals
                    // shortTitle, ignoring case. StartsWith is called on shortTitle, so shortTitle
                    // must not be null when this line is reached.
                    if (targetFolder.CanHaveLeaf && 
                       shortTitle.StartsWith("3.2.R") && 
                       string.Compare(targetFolder.FullTitle, shortTitle, true) == 0)
                    {
                                return targetFolder;
                    }
                }
            }
            // No candidate in the module passed any test.
            return null;
        }
        
        /// <summary>
        /// Gets 3.2.P.4 folder.
        /// </summary>
        /// <param name="targetFolder">target folder</param>
        /// <param name="productTitle">Drug Product</param>
        /// <param name="excipient">excipient</param>
        /// <returns>folder</returns>
        private IFolderObject Get32p4Section(IFolderObject targetFolder, string productTitle, string excipient)
        {
            // Candidates are all folders in _submission made from the same template as
            // targetFolder, so _submission must be set before this method runs.
            IFolderObject[] submissionFolders = _submission.FindFolders(targetFolder.TemplateNodeID);
            foreach (IFolderObject folderObject in submissionFolders)
            {
                //htProduct contains drugproducts form and strength for a particular product 
                Hashtable htProduct = ProductService.GetDrugProduct(productTitle);
                // The product table does not depend on the candidate. An unknown product ends the
                // search with null at the first candidate, and with no candidates the method
                // returns null at the end.
                if (htProduct.Count <= 0)
                {
                    return null;
                }

                MetaDataCollection metadataCollection = folderObject.NodeGroup.Properties as MetaDataCollection;
                // The properties are cast with as to MetaDataCollection, so they must be one for
                // GetMetaDataValue to be called.
                string development = metadataCollection.GetMetaDataValue(MetadataVariable.Value.Excipient);
                
                // A candidate is skipped only when both its excipient value and its product
                // metadata differ. A match on either one lets it reach the IsControlOfExcipient
                // test.
                if (!StringHelper.Equals(development, excipient, true, true, true) && 
                    !ProductService.IsProductMetadata(metadataCollection, htProduct))
                {
                    continue;
                }
                // The candidate must also pass the excipient service check and be able to hold
                // leaves.
                if (ExcipientInstance.Value.IsControlOfExcipient(folderObject, htProduct, excipient) && folderObject.CanHaveLeaf)
                {
                    return folderObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets title of parent node.
        /// </summary>
        /// <param name="pubNode">Publication node</param>
        /// <returns>title string</returns>
        private string GetParentMetadataName(IPubNode pubNode)
        {
            string parentNodeName = string.Empty;
            IPubNode parentNode = pubNode.ParentNode;
            // Returns empty at a root or an unnamed parent, which stops the upward search even
            // when higher ancestors have names.
            if ((parentNode == null) || (StringHelper.IsNullOrEmpty(parentNode.Name, true)))
            {
                return parentNodeName;
            }
            // For a control-of-excipient parent, the key and the two characters after it are
            // removed and the text after the next colon is taken. For example, a key K and the
            // name "K: P: E" leave "P: E", and the result is "E". Without a second colon, index 1
            // does not exist and an IndexOutOfRangeException is thrown.
            if (parentNode.Name.ToLower().IndexOf(MetadataVariable.Value.ControlOfExcipient) >= 0)
            {
                if (parentNode.Name.IndexOf(':') >= 0)
                {
                    string title = parentNode.Name;
                    title = title.Remove(0, MetadataVariable.Value.ControlOfExcipient.Length + 2);
                    string[] metadataItems = title.Split(new char[] { ':' });
                    parentNodeName = metadataItems[1].Trim();
                }
            }
            else if (parentNode.Name.ToLower().IndexOf(MetadataVariable.Value.DrugProduct + " -") >= 0 ||
                parentNode.Name.ToLower().IndexOf(MetadataVariable.Value.DrugSubstance + " -") >= 0 )
            {
                // A product or substance parent ("key -") returns the full, untrimmed name, which
                // callers pass to FormatTitle.
                parentNodeName = parentNode.Name;
            }
            else if (parentNode.Name.ToLower().IndexOf(MetadataVariable.Value.ReportOfEfficacy) >= 0)
            {
                // A report-of-efficacy parent drops the key and the two characters after it and
                // keeps the rest, so "K: N" gives "N". A name shorter than the key plus two
                // characters makes Remove throw.
                string title = parentNode.Name;
                title = title.Remove(0, MetadataVariable.Value.ReportOfEfficacy.Length + 2);
                parentNodeName = title;
            }            
            else
            {
                // Otherwise the search moves one level up. The result is empty when no ancestor
                // matches any rule.
                parentNodeName = GetParentMetadataName(parentNode);
            }
            return parentNodeName;
        }

        /// <summary>
        /// Checks the hierarchy of two nodes to see if they are similar or not.
        /// </summary>
        /// <param name="folder">folder</param>
        /// <param name="node">pubnode</param>
        /// <returns>bool</returns>
        public virtual bool IsValidFolder(IFolderObject folder, IPubNode node)
        {
            bool isValid = false;
            // A null on either side fails the check.
            if ((folder == null) || (node == null))
            {
                return false;
            }

            // Compares the folder's parent title, without its number prefix, with the pub node's
            // parent name, then repeats one level higher.
            string folderParentName = GetParentFolderName(folder);
            string nodeParentName = GetParentPubNodeName(node);

            IFolderObject parentFolder = folder.ParentFolder;
            IPubNode parentNode = node.ParentNode;

            // A mismatch at any level gives false. The recursion returns true as soon as either
            // chain runs out of parents, so the shorter chain decides the depth compared.
            if (StringHelper.Equals(folderParentName, nodeParentName, true, true, true))
            {
                if ((folder.ParentFolder != null) && (node.ParentNode != null))
                {
                    isValid = IsValidFolder(parentFolder, parentNode);
                }
                else
                {
                    return true;
                }
            }
            return isValid;
        }

        /// <summary>
        /// Gets parent Publication Node next node.
        /// </summary>
        /// <param name="pubNode">Pub Node</param>
        /// <returns>string</returns>
        public string GetParentPubNodeName(IPubNode pubNode)
        {
            // Empty when the node has no parent or the parent is unnamed.
            string parentPubNodeName = string.Empty;
            IPubNode parentPubNode = pubNode.ParentNode;
            if (parentPubNode != null)
            {
                if (StringHelper.IsNullOrEmpty(parentPubNode.Name, true))
                    return parentPubNodeName;

                parentPubNodeName = parentPubNode.Name;
            }
            return parentPubNodeName;
        }

        /// <summary>
        /// Gets parent folder name.
        /// </summary>
        /// <param name="folder">folder</param>
        /// <returns>String</returns>
        public string GetParentFolderName(IFolderObject folder)
        {
            string parentFolderName = string.Empty;
            IFolderObject parentFolder = folder.ParentFolder;

            if (parentFolder != null)
            {
                // Uses the unnumbered title so it can be compared with a pub node name.
                parentFolderName = GetTargetFolderTitle(parentFolder);
            }
            return parentFolderName;
        }

        /// <summary>
        /// Gets the title of a folder
        /// </summary>
        /// <param name="targetFolder">IFolder Title</param>
        /// <returns>Title string</returns>
        private string GetTargetFolderTitle(IFolderObject targetFolder)
        {
            string targetFolderTitle = string.Empty;
            try
            {
                // Drops everything up to and including the first space, so "3.2.S Drug Substance"
                // becomes "Drug Substance". With no space, IndexOf gives -1, Substring(0) keeps
                // the whole title, and the catch falls back to the raw title on any exception.
                targetFolderTitle = targetFolder.Title.Substring(targetFolder.Title.IndexOf(" ") + 1);
            }
            catch
            {
                targetFolderTitle = targetFolder.Title;
            }
            return targetFolderTitle .Trim();
        }

        /// <summary>
        /// Gets the module folders.
        /// </summary>
        /// <param name="moduleNum">Module Number</param>
        /// <param name="folders">Folder Object collection base</param>
        /// <returns>folder Object Collection</returns>
        private FolderObjectCollection GetModuleFolders(int moduleNum, CollectionBase folders)
        {
            FolderObjectCollection moduleFolders = new FolderObjectCollection();
            foreach (IFolderObject folder in folders)
            {
                // The folder's Module value is compared as an integer with the requested module
                // number.
                if ((int)folder.Module == moduleNum)
                {
                    moduleFolders.Add(folder);
                }
            }
            return moduleFolders;
        }

        /// <summary>
        /// gets 3.2.P.4 , 3.2.S
        /// </summary>
        /// <param name="title"> title of the pub node</param>
        /// <param name="ichNodeGroup">IchNodeGroup</param>
        /// <returns>list</returns>
        private string[] GetName(string title, INodeGroup ichNodeGroup)
        {
            // Returns an empty array when the title matches no branch or the named item already
            // exists, and one element otherwise.
            ArrayList list = new ArrayList();
            if (title.ToLower().IndexOf(MetadataVariable.Value.SummaryOfClinicalEfficacy, 0) == 0
                || title.ToLower().IndexOf(MetadataVariable.Value.ReportOfEfficacy, 0) == 0)
            {
                // For both efficacy keys, the indication name is the text between the first and
                // second colon of the formatted title.
                string formattedTitle = CreateGlobalCommon.Value.FormatTitle(title);
                string indiactionName = Parse(formattedTitle);
                IIndication[] indications = IndicationInstance.Value.GetIndications(ichNodeGroup);
                // Each existing indication must be an Indication instance for this foreach cast.
                foreach (Indication indication in indications)
                {
                    if (StringHelper.Equals(indication.Name, indiactionName, true, true, true))
                    {
                        // The name already exists in the node group, so an empty array tells the
                        // caller to create nothing.
                        return (string[])list.ToArray(typeof(string));
                    }
                }
                list.Add(indiactionName.Trim());
            }
            else if (title.ToLower().IndexOf(MetadataVariable.Value.ControlOfExcipient, 0) == 0)
            {
                string formattedTitle = CreateGlobalCommon.Value.FormatTitle(title);
                // No existence check for excipients; the parsed name is returned even when empty.
                list.Add(Parse(formattedTitle.Trim()));
            }
            else if (title.ToLower().IndexOf(MetadataVariable.Value.NovelExcipientNode, 0) == 0)
            {
                string formattedTitle = CreateGlobalCommon.Value.FormatTitle(title);
                string novelExcipientName = Parse(formattedTitle);

                // Same existence check as for indications, against the novel excipients already in
                // the group.
                INovelExcipient[] novelExcipientArray = NovelExcipientInstance.Value.GetNovelExcipients(ichNodeGroup);
                foreach (NovelExcipient novelExcipient in novelExcipientArray)
                {
                    if (StringHelper.Equals(novelExcipientName, novelExcipient.Name, true, true, true))
                    {
                        return (string[])list.ToArray(typeof(string));
                    }
                }
                list.Add(novelExcipientName.Trim());
            }
            return (string[])list.ToArray(typeof(string));
        }

        /// <summary>
        /// Parse the title and return the Metadata volues
        /// </summary>
        /// <param name="title">title with metadata</param>
        /// <returns>returns the metadata value</returns>
        private string Parse(string title)
        {
            // Returns the text between the first and second colon. "A:B:C" gives "B", "A:" gives
            // an empty string, and a title with no colon also gives an empty string.
            if (title.IndexOf(':') >= 0)
            {
                string[] parts = title.Split(new char[] { ':' });
                if (parts.Length != 0)
                {
                    return parts[1];
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the 3.2.P.4 NodeGroups according to htProduct
        /// </summary>
        /// <param name="htProduct">drugproduct</param>
        /// <param name="ichNodeGroup">Ich Node Group</param>
        /// <returns>node group object</returns>
        private INodeGroup GetSelected32pNodeGroup(Hashtable htProduct, INodeGroup ichNodeGroup)
        {
            // Only the direct child groups of the ICH node group are checked, and the first 3.2.P
            // group whose metadata matches the product wins; null when none match.
            CollectionBase collection = ichNodeGroup.NodeGroups;
            foreach (INodeGroup node in collection)
            {
                if (node.Template.ParentTemplateNodeID == GetTemplateNodeId.Value.IchM32P)
                {
                    if (IsProductMetadata(node.Properties, htProduct))
                    {
                        return node;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Checks if the Nodegroup contains the Metadata provided in ht paramter.
        /// </summary>
        /// <param name="metaCol">Meta data collection</param>
        /// <param name="ht">hashtable that contains metadata properties</param>
        /// <returns>bool</returns>
        private bool IsProductMetadata(CollectionBase metaCol, Hashtable ht)
        {
            // False for missing or empty metadata, or when the product table has fewer than 4
            // entries, as product, form, strength and manufacturer are all read below.
            if (!(metaCol != null && metaCol.Count > 0) || ht.Count < 4)
            {
                return false;
            }
                
            try
            {
                MetaDataCollection metadataCollection = metaCol as MetaDataCollection;
                // A missing metadata value is read as the "[NULL]" default instead of null.
                string metadataProduct = metadataCollection.GetMetaDataValue(MetadataVariable.Value.Product, "[NULL]");
                string metadataDosageFormStrength = metadataCollection.GetMetaDataValue(MetadataVariable.Value.DosageForm, "[NULL]") + " " +
                                                    metadataCollection.GetMetaDataValue(MetadataVariable.Value.DosageStrength, "[NULL]");
                string metadataManufacturer = metadataCollection.GetMetaDataValue(MetadataVariable.Value.Manufacturer, "[NULL]");

                // A Hashtable returns null for a missing key, so ToString then throws
                // NullReferenceException, which the catch turns into false.
                string dosageFormStrength = ht[MetadataVariable.Value.DosageForm].ToString() + " " + ht[MetadataVariable.Value.DosageStrength].ToString();

                // All three must match. Form and strength are joined with one space on both sides,
                // so a form "Tablet" and a strength "10 mg" are compared as "Tablet 10 mg".
                return StringHelper.Equals(metadataProduct, ht[MetadataVariable.Value.Product].ToString(), true, true, true) &&
                       StringHelper.Equals(metadataDosageFormStrength, dosageFormStrength, true, true, true) &&
                       StringHelper.Equals(metadataManufacturer, ht[MetadataVariable.Value.Manufacturer].ToString(), true, true, true);
            }
            catch (NullReferenceException)
            {
                // Also reached when metaCol is not a MetaDataCollection, since the as cast above
                // gives null.
                return false;
            }

        }
    }
}

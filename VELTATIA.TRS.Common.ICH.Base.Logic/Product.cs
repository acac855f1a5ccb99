/*
 * Product holds one drug product's fields (name, dosage form, dosage strength, manufacturer,
 * substance, folder name, excipients) and also reads products from, and writes them into, an ICH
 * node group tree. GetListProducts builds products from the metadata of node groups under the
 * IchM32P and IchM23P template ids, and GetCachedProducts keeps that list per root node group.
 * CreateProducts and CreateProductsForPub add, save and attach one node group per template id for
 * each product, but first ask IsProductExists, which also syncs the folder name and excipients of
 * any match it finds. Folder names come from GetProductFolderName, which numbers against the
 * per-instance _products list, or from BuildDefaultFolderName, which reuses an existing folder or
 * numbers with per-instance counters that LoadExistingSuffixes seeds. GetDrugProduct parses a
 * title into a Hashtable, which CreateDrugProduct and GetDrugProductFolder use. Throughout, the
 * literal "[NULL]" marks a field with no value.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using IProduct = VELTATIA.TRS.Common.ICH.Base.Interface.IProduct;
using VELTATIA.TRS.Common.Integration.Core.Model;
using VELTATIA.TRS.Common.Utility.Helper;

using Unity;
using Unity;


using VELTATIA.TRS.Common.AuditTrail.Base; 
namespace VELTATIA.TRS.Common.ICH.Base.Logic
{
    /// <summary>
    /// Unity fills the [Dependency] members after construction, so members that use them only work
    /// on instances resolved from the container, not on ones built with the parameterized
    /// constructors.
    /// </summary>
    public class Product : IProduct
    {
        /// <summary>
        /// Joins the product, dosage form and dosage strength parts of the keys in _suffixCounters.
        /// </summary>
        private const char KeySeparator = '|';
        /// <summary>
        /// These are passed to ICHHelper.FormatTitle when BuildDefaultFolderName shapes a folder
        /// name.
        /// </summary>
        private readonly string[] _specialCharacters = SpecialCharacter.ToArray();
        /// <summary>
        /// Excipients only grows: AddExcipients appends to it and nothing here removes entries.
        /// </summary>
        private List<IExcipient> _excipients { get; } = new List<IExcipient>();
        /// <summary>
        /// Holds the products this instance created through CreateDrugProduct.
        /// IsProductExists(Hashtable) and GetProductFolderName read it to detect duplicates and to
        /// pick a free folder number.
        /// </summary>
        private ProductCollection _products = new ProductCollection();
        /// <summary>
        /// Maps a BuildKey key to the last suffix number handed out for it. It starts empty on each
        /// instance and is filled by LoadExistingSuffixes and GetSuffixNumber.
        /// </summary>
        private Dictionary<string, int> _suffixCounters = new Dictionary<string, int>();
        private object _tag = null;

        #region Inject Services
        /// <summary>
        /// Factory used wherever a new, container-built product is needed, as in GetListProducts,
        /// CreateDrugProduct and CreateProduct.
        /// </summary>
        [Dependency] public Func<IProduct> ProductInstance { get; set; }
        [Dependency] public Func<INodeGroup> CreateNodeGroup { get; set; }
        [Dependency] public Func<IEctdTemplate> CreateEctdTemplate { get; set; }
        /// <summary>
        /// Builds one metadata entry from the owning node group, the variable name, the value and
        /// the order number. The create methods pass order numbers 1 to 8.
        /// </summary>
        [Dependency] public Func<INodeGroup, string, string, long, IMetaData> CreateMetadataWith4Params { get; set; }
        [Dependency] public Lazy<GlobalCommon> GlobalCommonLogic { get; set; }
        [Dependency] public Lazy<IM32PDrugProduct> M32PDrugProductService { get; set; }
        [Dependency] public Lazy<IServiceHelper> ServiceHelperService { get; set; }
        [Dependency] public Lazy<IMetaData> MetaDataService { get; set; }
        [Dependency] public Lazy<IExcipient> ExcipientService { get; set; }
        [Dependency] public Lazy<ITemplateNodeId> TemplateNodeId { get; set; }
        [Dependency] public Lazy<IMetadataVariable> MetadataVariable { get; set; }
        [Dependency] public Func<string, string, string, IExcipient> CreateExcipient { get; set; }
        #endregion

        /// <summary>
        /// Unity constructs Product through this parameterless constructor. Fields are set later
        /// through Initialize.
        /// </summary>
        [InjectionConstructor]
        public Product()
        {

        }

        /// <summary>
        /// Same as the seven-argument constructor with a null folder name, which Initialize turns
        /// into an empty string.
        /// </summary>
        public Product(string name, string dosageForm, string dosageStrength, string manufacturer, string substance, IExcipient[] excipients)
            : this(name, dosageForm, dosageStrength, manufacturer, substance, null, excipients)
        {
        }

        public Product(string name, string dosageForm, string dosageStrength, string manufacturer, string substance, string folderName, IExcipient[] excipients)
        {
            Initialize(name, dosageForm, dosageStrength, manufacturer, substance, folderName, excipients);
        }

        public object Tag
        {
            get
            {
                return _tag;
            }
            set
            {
                _tag = value;
            }
        }

        /// <summary>
        /// A new array is built on every read, in the order IchM23P, IchM32P, IchM32A1, IchM32A2.
        /// Callers that remove entries from a copy do not change later reads.
        /// </summary>
        public string[] TemplateNodeIds
        {
            get
            {
                return new string[] { TemplateNodeId.Value.IchM23P, TemplateNodeId.Value.IchM32P, TemplateNodeId.Value.IchM32A1, TemplateNodeId.Value.IchM32A2 };
            }
        }

        public string Name { get; protected set; }

        public string DosageForm { get; protected set; }

        public string DosageStrength { get; protected set; }

        public string Manufacturer { get; protected set; }

        public string Substance { get; protected set; }

        public string FolderName { get; protected set; }

        /// <summary>
        /// A product is valid when it has a non-empty name, a non-empty dosage part and a non-empty
        /// manufacturer. A null field is read as the text "[NULL]", so a null name or manufacturer
        /// still passes the length check.
        /// </summary>
        public bool IsValid
        {
            get
            {
                string name = (Name == null ? "[NULL]" : Name);
                // Form and strength are joined with no separator. For example, null form and "10
                // mg" give "[NULL]10 mg".
                string dosage = (DosageForm == null ? "[NULL]" : DosageForm) + (DosageStrength == null ? "[NULL]" : DosageStrength);
                // The dosage part counts as empty only when the joined text is exactly "[NULL]".
                // For example, a null form with an empty strength gives "[NULL]" plus "", which
                // becomes "".
                if (dosage == "[NULL]")
                    dosage = "";
                string company = (Manufacturer == null ? "[NULL]" : Manufacturer);
                return name.Length > 0 && dosage.Length > 0 && company.Length > 0;
            }
        }
        string productSuffixNumber;
        string _typeICH;

        /// <summary>
        /// Plain storage. GetListProducts and CreateDrugProduct copy it from metadata, and
        /// CreateProductsForPub writes it back as metadata.
        /// </summary>
        public string ProductSuffixNumber
        {
            get { return productSuffixNumber; }
            set { productSuffixNumber = value; }
        }

        /// <summary>
        /// Returns a copy, so changing the array does not change the stored list.
        /// </summary>
        public IExcipient[] Excipients
        {
            get
            {
                return _excipients.ToArray();
            }
        }
        /// <summary>
        /// When set to a non-empty value, CreateProducts uses it in place of the parent template's
        /// type to look up templates, and it is passed on to the opened drug product.
        /// </summary>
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
        #region Private Cache Fields
        /// <summary>
        /// Products and root from the last GetListProducts run made through GetCachedProducts. They
        /// are reused while the same root instance is passed.
        /// </summary>
        private IEnumerable<IProduct> _cachedProducts = null;
        private INodeGroup _cachedRootNodeGroup = null;
        #endregion
        /// <summary>
        /// Overwrites every field, but appends the excipients to any already held, so a second call
        /// adds to the earlier list instead of replacing it.
        /// </summary>
        public void Initialize(string name, string dosageForm, string dosageStrength, string manufacturer, string substance, string folderName, IExcipient[] excipients)
        {
            // A null folder name is stored as an empty string, so FolderName is never null after
            // Initialize.
            if (folderName == null)
                folderName = string.Empty;
            Name = name;
            DosageForm = dosageForm;
            DosageStrength = dosageStrength;
            Manufacturer = manufacturer;
            Substance = substance;
            FolderName = folderName;
            AddExcipients(excipients);
        }

        /// <summary>
        /// Matches if either pair, joined as "form strength", matches the other pair. For example,
        /// ("Tablet","10 mg","Tablet","10 mg") builds "Tablet 10 mg" and checks it against form
        /// "Tablet" and strength "10 mg".
        /// </summary>
        public bool DosageFormEquals(string form1, string strength1, string form2, string strength2)
        {
            string dosage1 = string.Format(@"{0} {1}", form1, strength1);
            string dosage2 = string.Format(@"{0} {1}", form2, strength2);
            return DosageFormEquals(dosage1, form2, strength2) || DosageFormEquals(dosage2, form1, strength1);
        }

        /// <summary>
        /// Checks that dosageForm starts with form and ends with strength, then compares it to
        /// "form strength" with hyphens removed. For example, "Tablet, 10 mg" becomes "Tablet- 10
        /// mg" after Escape, passes both checks, and becomes "Tablet 10 mg", which matches "Tablet
        /// 10 mg".
        /// </summary>
        public bool DosageFormEquals(string dosageForm, string form, string strength)
        {
            // Escape turns null or blank values into "" and commas into hyphens. The hyphen
            // removal below then lets comma and hyphen spellings compare the same way.
            dosageForm = Escape(dosageForm);
            form = Escape(form);
            strength = Escape(strength);
            // The app setting "DosageForm.Match.IgnoreCase" is read on every call. When it
            // converts to true, all three values are lower-cased before the prefix and suffix
            // checks.
            bool ignoreCase = new VELTATIA.TRS.Common.Utility.Helper.ConvertHelper().ToBoolean(ConfigurationManager.AppSettings["DosageForm.Match.IgnoreCase"]);
            if (ignoreCase)
            {
                if (!string.IsNullOrEmpty(dosageForm))
                    dosageForm = dosageForm.ToLower();
                if (!string.IsNullOrEmpty(form))
                    form = form.ToLower();
                if (!string.IsNullOrEmpty(strength))
                    strength = strength.ToLower();
            }
            // These two checks reject early. An empty form or strength passes them, because every
            // string starts and ends with "".
            if (!dosageForm.StartsWith(form))
                return false;
            if (!dosageForm.EndsWith(strength))
                return false;

            // Hyphens are removed only after the prefix and suffix checks, so those checks still
            // see the comma-converted text.
            dosageForm = dosageForm.Replace("-", "");
            form = form.Replace("-", "");
            strength = strength.Replace("-", "");
            string dosage = string.Format(@"{0} {1}", form, strength);
            return StringHelper.Equals(dosageForm, dosage, true, false, true);
        }

        /// <summary>
        /// A null array is ignored. Elements, including nulls, are appended as given and never
        /// de-duplicated.
        /// </summary>
        public void AddExcipients(IExcipient[] excipients)
        {
            if (excipients == null) return;

            foreach (IExcipient excipient in excipients)
                _excipients.Add(excipient);
        }

        /// <summary>
        /// Returns the first path segment after a known drug product or appendix folder prefix. For
        /// example, "m3/32-body-data/32p-drug-prod/asp-tab-01/32p1/doc.pdf" gives "asp-tab-01".
        /// </summary>
        public virtual string GetFolderNameByHref(string href)
        {
            if (StringHelper.IsNullOrEmpty(href, true)) return null;

            string knownSearch = string.Empty;
            // The prefixes are tried in this order and the first one found wins. IndexOf is
            // case-sensitive.
            string[] listKeys = new string[] { @"m3/32-body-data/32p-drug-prod/", "m3/32-body-data/32a-app/32a1-fac-equip/", "m3/32-body-data/32a-app/32a2-advent-agent/" };
            int index = -1;

            foreach (string key in listKeys)
            {
                index = href.IndexOf(key);
                if (index >= 0)
                {
                    knownSearch = key;
                    break;
                }
            }

            // No known prefix in the href means it is not under a product folder.
            if (index == -1)
                return null;

            // Skips past the matched prefix so the split starts at the product folder segment.
            index += knownSearch.Length;
            string[] values = href.Substring(index).Split('/');


            // At least two segments are needed. The folder name must be followed by a '/', so
            // "…/32p-drug-prod/asp-tab-01" with nothing after it returns null.
            return (values == null || values.Length < 2 ? null : values[0]);
        }

        /// <summary>
        /// Builds one product per distinct drug product found under IchM32P, and attaches each
        /// matching IchM23P group to it. Each returned product's Tag ends up holding a
        /// NodeGroupCollection of every node group that matched it.
        /// </summary>
        public virtual IProduct[] GetListProducts(INodeGroup rootNodeGroup)
        {
            ProductCollection products = new ProductCollection();
            // The appendix ids are dropped, leaving only IchM23P and IchM32P.
            ArrayList list = new ArrayList(TemplateNodeIds);
            list.Remove(TemplateNodeId.Value.IchM32A1);
            list.Remove(TemplateNodeId.Value.IchM32A2);
            // Reversing puts IchM32P first, so all its groups are visited before the IchM23P
            // groups in the loop below.
            list.Reverse();
            ArrayList productNodeGroups = new ArrayList();
            foreach (string templateName in list)
            {
                productNodeGroups.AddRange(rootNodeGroup.GetNodeGroups(templateName));
            }

            // Groups whose Properties is not a MetaDataCollection are skipped silently.
            foreach (INodeGroup nodeGroup in productNodeGroups)
            {
                MetaDataCollection metaCol = nodeGroup.Properties as MetaDataCollection;
                if (metaCol != null)
                {
                    string product = metaCol.GetMetaDataValue(MetadataVariable.Value.Product, null);
                    string dosageForm = metaCol.GetMetaDataValue(MetadataVariable.Value.DosageForm, null);
                    string dosageStrength = metaCol.GetMetaDataValue(MetadataVariable.Value.DosageStrength, null);
                    string manufacturer = metaCol.GetMetaDataValue(MetadataVariable.Value.Manufacturer, null);
                    string substance = metaCol.GetMetaDataValue(MetadataVariable.Value.Substance, null);
                    // Missing metadata is passed as false. A group is rejected only when it has a
                    // substance but none of product, dosage form or dosage strength.
                    if (!IsProduct(substance != null, dosageForm != null, dosageStrength != null, product != null, manufacturer != null))
                    {
                        continue;
                    }
                    // A missing folder name metadata entry gives an empty folder name instead of
                    // null.
                    IMetaData mdFolderName = metaCol.GetMetaData(MetadataVariable.Value.ProductMetadataFolderName);
                    string folderName = mdFolderName != null ? mdFolderName.Value : string.Empty;
                    // When Open returns a drug product, its excipients are used. Otherwise the
                    // product gets an empty excipient array.
                    IM32PDrugProduct drugProduct = M32PDrugProductService.Value.Open(nodeGroup);
                    IExcipient[] excipients = drugProduct == null ? new IExcipient[0] : drugProduct.Excipients;
                    IProduct tempProduct = ProductInstance();
                    tempProduct.Initialize(product, dosageForm, dosageStrength, manufacturer, substance, folderName, excipients);

                    IMetaData productSuffixNumberMetadata = metaCol.GetMetaData(MetadataVariable.Value.ProductSuffixNumber);
                    if (productSuffixNumberMetadata != null)
                        tempProduct.ProductSuffixNumber = productSuffixNumberMetadata.Value;

                    // A group with a drug product adds or merges an entry through products.Add,
                    // and the returned instance is used from here on.
                    if (drugProduct != null)
                    {
                        tempProduct.Tag = nodeGroup;
                        tempProduct = products.Add(tempProduct);
                    }
                    else
                    {
                        // A group without a drug product only joins an entry added earlier in this
                        // loop. If Select finds none, the group is skipped.
                        tempProduct = products.Select(tempProduct);
                        if (tempProduct == null)
                        {
                            continue;
                        }
                    }

                    // Tag may still hold the single node group set above and not a collection. In
                    // that case it is replaced by a new collection before the group is added.
                    NodeGroupCollection nodeGroupCol = (tempProduct.Tag as NodeGroupCollection);
                    if (nodeGroupCol == null)
                    {
                        nodeGroupCol = new NodeGroupCollection();
                        tempProduct.Tag = nodeGroupCol;
                    }
                    nodeGroupCol.Add(nodeGroup);
                }
            }

            return products.ToArray();
        }

        /// <summary>
        /// Same as the three-argument overload with no user name, so no audit record is written.
        /// </summary>
        public virtual void CreateProducts(IProduct[] products, INodeGroup ichNodeGroup)
        {
            CreateProducts(products, ichNodeGroup, null);
        }

        /// <summary>
        /// For each product not already in the tree, creates one node group under ichNodeGroup for
        /// each of IchM23P and IchM32P. Each group gets the product metadata, is saved, is audited
        /// when userName is given, is attached, and gets excipients when a drug product opens on
        /// it.
        /// </summary>
        public virtual void CreateProducts(IProduct[] products, INodeGroup ichNodeGroup, string userName)
        {

            foreach (IProduct product in products)
            {
                // IsProductExists has side effects: on a match it updates the existing folder name
                // and excipients before the product is skipped here.
                if (IsProductExists(product, ichNodeGroup))
                {
                    continue;
                }

                // TemplateNodeIds order means the IchM23P group is created before the IchM32P
                // group. Appendix ids are skipped.
                foreach (string ichM in TemplateNodeIds)
                {
                    if (ichM == TemplateNodeId.Value.IchM32A1 || ichM == TemplateNodeId.Value.IchM32A2)
                    {
                        continue;
                    }

                    INodeGroup nodeGroup = CreateNodeGroup();
                    nodeGroup.OwnerSubmission = ichNodeGroup.OwnerSubmission;
                    nodeGroup.ParentGroup = ichNodeGroup;
                    nodeGroup.DataModel.ParentTemplateNodeId = ichM;
                    IEctdTemplate iTem = ichNodeGroup.Template;
                    // A non-empty TypeICH overrides the parent template's type. The version always
                    // comes from the parent template.
                    string typeICH = string.IsNullOrEmpty(TypeICH) ? iTem.Type : TypeICH;
                    // Only the first template returned is used. When none exists for this id, that
                    // id is skipped with nothing saved.
                    nodeGroup.Template = CreateEctdTemplate().GetEctdTemplates(typeICH, iTem.Version, ichM).FirstOrDefault();
                    if (nodeGroup.Template == null)
                    {
                        continue;
                    }
                    // Each new group is placed one after the parent's current last child sort
                    // order.
                    nodeGroup.DataModel.SortOrder = (ichNodeGroup.LastChildSortOrder) + 1;
                    nodeGroup.DataModel.SubmissionKey = ichNodeGroup.DataModel.SubmissionKey;
                    nodeGroup.DataModel.ParentKey = ichNodeGroup.DataModel.NodeGroupKey;

                    // Only non-null product fields are written, with fixed order numbers 1 to 5.
                    // The folder name and inherited flag are always written as 7 and 8.
                    MetaDataCollection metaCol = nodeGroup.Properties as MetaDataCollection;
                    if (product.Name != null)
                    {
                        metaCol.Add(CreateMetadataWith4Params(nodeGroup, MetadataVariable.Value.Product, product.Name, 1));
                    }
                    if (product.DosageForm != null)
                    {
                        metaCol.Add(CreateMetadataWith4Params(nodeGroup, MetadataVariable.Value.DosageForm, product.DosageForm, 2));
                    }
                    if (product.DosageStrength != null)
                    {
                        metaCol.Add(CreateMetadataWith4Params(nodeGroup, MetadataVariable.Value.DosageStrength, product.DosageStrength, 3));
                    }
                    if (product.Manufacturer != null)
                    {
                        metaCol.Add(CreateMetadataWith4Params(nodeGroup, MetadataVariable.Value.Manufacturer, product.Manufacturer, 4));
                    }
                    if (product.Substance != null)
                    {
                        metaCol.Add(CreateMetadataWith4Params(nodeGroup, MetadataVariable.Value.Substance, product.Substance, 5));
                    }
                    // The suffix number metadata is always "01" here, and it is left off the group
                    // whose template parent is IchM23P.
                    if (nodeGroup.Template.ParentTemplateNodeID != TemplateNodeId.Value.IchM23P)
                        metaCol.Add(CreateMetadataWith4Params(nodeGroup, MetadataVariable.Value.ProductSuffixNumber, "01", 6));
                    metaCol.Add(CreateMetadataWith4Params(nodeGroup, MetadataVariable.Value.ProductMetadataFolderName, product.FolderName, 7));
                    metaCol.Add(CreateMetadataWith4Params(nodeGroup, MetadataVariable.Value.MetaDataIsInherited, "true", 8));
                    nodeGroup.Properties = metaCol;
                    // The group is saved before it is added to the parent's NodeGroups, and before
                    // excipients are created on it.
                    nodeGroup.InsertDb();

                    string strMetadataKeyName = string.Format("'{0}','{1}','{2}','{3}','{4}','{5}'", MetadataVariable.Value.Product, MetadataVariable.Value.DosageForm, MetadataVariable.Value.DosageStrength, MetadataVariable.Value.Manufacturer, MetadataVariable.Value.Substance, MetadataVariable.Value.ProductMetadataFolderName);
                    string strMetadataValue = string.Format("'{0}','{1}','{2}','{3}','{4}','{5}' in '{6}'", product.Name, product.DosageForm, product.DosageStrength, product.Manufacturer, product.Substance, product.FolderName, nodeGroup.ParentTemplateNodeID);

                    // Auditing runs only when a user name is given. An audit failure is logged and
                    // does not stop the creation.
                    if (!String.IsNullOrEmpty(userName))
                    {
                        try
                        {
                            ServiceHelperService.Value.AuditTrailService.Audit(new TrsHistory(userName, ichNodeGroup.DataModel.SubmissionKey, (int)VELTATIA.TRS.Common.AuditTrail.Interface.HistoryActionType.NodeGroupModified, @"AuditTrail.SubmissionMetadata.Created.2", strMetadataValue, strMetadataKeyName));
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Unable to save audit trail for Metadata: " + strMetadataKeyName + " - value: " + strMetadataValue, ex);
                        }
                    }
                    // The parent's collection is fetched, extended and assigned back, then
                    // RefreshRelation is called on the parent through the new group.
                    NodeGroupCollection nodes = ichNodeGroup.NodeGroups as NodeGroupCollection;
                    nodes.Add(nodeGroup);
                    ichNodeGroup.NodeGroups = nodes;
                    nodeGroup.ParentGroup.RefreshRelation();
                    // Open returns a drug product only for groups that hold one. That drug product
                    // gets this instance's TypeICH before the product's excipients are created on
                    // it.
                    IM32PDrugProduct drugProduct = M32PDrugProductService.Value.Open(nodeGroup);
                    if (drugProduct != null)
                    {
                        drugProduct.TypeICH = TypeICH;
                        drugProduct.CreateExcipients(product);
                    }
                }
            }
        }  // End CreateProducts


        /// <summary>
        /// Variant of CreateProducts that also creates groups for the appendix ids IchM32A1 and
        /// IchM32A2. It writes the product's own ProductSuffixNumber, drops fields equal to
        /// "[NULL]", and writes no audit records. It always uses the parent template's type,
        /// ignoring TypeICH.
        /// </summary>
        public virtual void CreateProductsForPub(IProduct[] products, INodeGroup ichNodeGroup)
        {

            foreach (IProduct product in products)
            {
                if (IsProductExists(product, ichNodeGroup))
                {
                    continue;
                }

                // All four template ids are processed here, in TemplateNodeIds order.
                foreach (string ichM in TemplateNodeIds)
                {
                    INodeGroup nodeGroup = CreateNodeGroup();
                    nodeGroup.OwnerSubmission = ichNodeGroup.OwnerSubmission;
                    nodeGroup.ParentGroup = ichNodeGroup;
                    nodeGroup.DataModel.ParentTemplateNodeId = ichM;
                    IEctdTemplate template = ichNodeGroup.Template;
                    IEnumerable<IEctdTemplate> templates = CreateEctdTemplate().GetEctdTemplates(template.Type, template.Version, ichM);
                    // For a non-appendix id the first template is taken at once. For an appendix
                    // id the loop keeps the first template whose metadata variables pass
                    // IsProduct.
                    foreach (IEctdTemplate temp in templates)
                    {
                        // Variable names are compared case-insensitively. A template declaring a
                        // substance but none of product, dosage form or dosage strength is
                        // rejected.
                        if (ichM == TemplateNodeId.Value.IchM32A1 || ichM == TemplateNodeId.Value.IchM32A2)
                        {
                            bool pro = false;
                            bool dos = false;
                            bool[] dosStr = new bool[] { false };
                            bool sub = false;
                            bool man = false;
                            foreach (string mataName in temp.MetadataVariables)
                            {
                                if (string.Compare(mataName, MetadataVariable.Value.Product, true) == 0)
                                    pro = true;
                                if (string.Compare(mataName, MetadataVariable.Value.DosageForm, true) == 0)
                                    dos = true;
                                if (string.Compare(mataName, MetadataVariable.Value.DosageStrength, true) == 0)
                                    dosStr[0] = true;
                                if (string.Compare(mataName, MetadataVariable.Value.Substance, true) == 0)
                                    sub = true;
                                if (string.Compare(mataName, MetadataVariable.Value.Manufacturer, true) == 0)
                                    man = true;
                            }
                            if (!IsProduct(sub, dos, dosStr[0], pro, man))
                            {
                                continue;
                            }
                        }
                        // The break stops at the first accepted template.
                        nodeGroup.Template = temp;
                        break;
                    }
                    // When no template was accepted for this id, no group is saved for it.
                    if (nodeGroup.Template == null)
                    {
                        continue;
                    }
                    nodeGroup.DataModel.SortOrder = ichNodeGroup.LastChildSortOrder + 1;

                    MetaDataCollection metaCol = nodeGroup.Properties as MetaDataCollection;
                    // A field whose value is the literal "[NULL]" is treated like null and not
                    // written.
                    if (product.Name != null && product.Name != "[NULL]")
                    {
                        metaCol.Add(CreateMetadataWith4Params(nodeGroup, MetadataVariable.Value.Product, product.Name, 1));
                    }
                    if (product.DosageForm != null && product.DosageForm != "[NULL]")
                    {
                        metaCol.Add(CreateMetadataWith4Params(nodeGroup, MetadataVariable.Value.DosageForm, product.DosageForm, 2));
                    }
                    if (product.DosageStrength != null && product.DosageStrength != "[NULL]")
                    {
                        metaCol.Add(CreateMetadataWith4Params(nodeGroup, MetadataVariable.Value.DosageStrength, product.DosageStrength, 3));
                    }
                    if (product.Manufacturer != null && product.Manufacturer != "[NULL]")
                    {
                        metaCol.Add(CreateMetadataWith4Params(nodeGroup, MetadataVariable.Value.Manufacturer, product.Manufacturer, 4));
                    }
                    if (product.Substance != null && product.Substance != "[NULL]")
                    {
                        metaCol.Add(CreateMetadataWith4Params(nodeGroup, MetadataVariable.Value.Substance, product.Substance, 5));
                    }

                    // Unlike CreateProducts, the suffix is copied from the product and written for
                    // every template id, IchM23P included.
                    metaCol.Add(CreateMetadataWith4Params(nodeGroup, MetadataVariable.Value.ProductSuffixNumber, product.ProductSuffixNumber, 6));
                    metaCol.Add(CreateMetadataWith4Params(nodeGroup, MetadataVariable.Value.ProductMetadataFolderName, product.FolderName, 7));
                    metaCol.Add(CreateMetadataWith4Params(nodeGroup, MetadataVariable.Value.MetaDataIsInherited, "true", 8));
                    nodeGroup.Properties = metaCol;
                    nodeGroup.InsertDb();

                    string strMetadataKeyName = string.Format("'{0}','{1}','{2}','{3}','{4}','{5}'", MetadataVariable.Value.Product, MetadataVariable.Value.DosageForm, MetadataVariable.Value.DosageStrength, MetadataVariable.Value.Manufacturer, MetadataVariable.Value.Substance, MetadataVariable.Value.ProductMetadataFolderName);
                    string strMetadataValue = string.Format("'{0}','{1}','{2}','{3}','{4}','{5}' in '{6}'", product.Name, product.DosageForm, product.DosageStrength, product.Manufacturer, product.Substance, product.FolderName, nodeGroup.ParentTemplateNodeID);

                    // The group is attached and refreshed in the same way as in CreateProducts,
                    // but SubmissionKey and ParentKey are not copied from the parent here.
                    NodeGroupCollection nodes = ichNodeGroup.NodeGroups as NodeGroupCollection;
                    nodes.Add(nodeGroup);
                    ichNodeGroup.NodeGroups = nodes;
                    nodeGroup.ParentGroup.RefreshRelation();
                    IM32PDrugProduct drugProduct = M32PDrugProductService.Value.Open(nodeGroup);
                    if (drugProduct != null)
                        drugProduct.CreateExcipients(product);
                }
            }
        }  // End CreateProductsForPub


        /// <summary>
        /// Creates a product from a title unless the title has no product name or this instance
        /// already created the same product. The new product is then recorded in _products.
        /// </summary>
        public virtual void CreateDrugProduct(string productTitle, INodeGroup ichNodeGroup)
        {
            Hashtable drugProduct = GetDrugProduct(productTitle);
            MetaDataCollection metaCol = ichNodeGroup.Properties as MetaDataCollection;
            // GetDrugProduct returns an empty table when the title has no product name. Nothing is
            // created in that case.
            if (drugProduct.Count <= 0)
            {
                return;
            }

            // Only products created earlier on this instance are checked here. CreateProducts then
            // also checks the node tree.
            if (IsProductExists(drugProduct))
            {
                return;
            }

            // The "[NULL]" markers from the title are turned back into null, so CreateProducts
            // leaves those metadata entries out.
            string product = drugProduct[MetadataVariable.Value.Product].ToString();
            product = product.Equals("[NULL]") ? null : product;
            string dosageForm = drugProduct[MetadataVariable.Value.DosageForm].ToString();
            dosageForm = dosageForm.Equals("[NULL]") ? null : dosageForm;
            string dosageStrength = drugProduct[MetadataVariable.Value.DosageStrength].ToString();
            dosageStrength = dosageStrength.Equals("[NULL]") ? null : dosageStrength;
            string manufacturer = drugProduct[MetadataVariable.Value.Manufacturer].ToString();
            manufacturer = manufacturer.Equals("[NULL]") ? null : manufacturer;
            // Because numbering checks _products, and each created product is added to it, the
            // second distinct product with the same base name gets "-02".
            string folderName = GetProductFolderName(product, dosageForm, dosageStrength);
            IExcipient[] excipients = new IExcipient[0];

            ProductCollection products = new ProductCollection();
            IProduct drugProd = ProductInstance();
            drugProd.Initialize(product, dosageForm, dosageStrength, manufacturer, null, folderName, excipients);
            // The suffix is taken from the parent node group's metadata when it has one.
            IMetaData productSuffixNumberMetadata = metaCol.GetMetaData(MetadataVariable.Value.ProductSuffixNumber);
            if (productSuffixNumberMetadata != null)
            {
                drugProd.ProductSuffixNumber = productSuffixNumberMetadata.Value;
            }
            products.Add(drugProd);
            // Creation runs on this instance so its TypeICH applies, and the product must also be
            // recorded in _products.
            CreateProducts(products.ToArray(), ichNodeGroup);
            _products.Add(drugProd);

        } // End CreateDrugProduct

        /// <summary>
        /// Splits a title into product, dosage form, dosage strength and manufacturer. It returns
        /// an empty table when no product name is found, so callers test Count first.
        /// </summary>
        public virtual Hashtable GetDrugProduct(string title)
        {
            Hashtable drugProduct = new Hashtable();
            // ExtractMetdataDataFromTitle is given the product name variable as is. The
            // manufacturer and dosage form node names below are lower-cased first.
            string product = MetaDataService.Value.ExtractMetdataDataFromTitle(title, MetadataVariable.Value.ProductName);
            if (product.Length > 0)
            {
                string manufacturer = MetaDataService.Value.ExtractMetdataDataFromTitle(title, MetadataVariable.Value.ManufacturerNode.ToLower());

                string dosage = MetaDataService.Value.ExtractMetdataDataFromTitle(title, MetadataVariable.Value.DosageFormNode.ToLower());
                string dosageForm = dosage;
                string dosageStrength = "";

                // Escapes the brackets so "[NULL]" is matched as literal text in the regex
                // patterns, not as a character class.
                string metaTag = "[NULL]".Replace("[", @"\[").Replace("]", @"\]");
                // A leading "[NULL]" means the dosage form is absent. For example, "[NULL] 10 mg"
                // gives form "[NULL]" and strength "10 mg".
                if (System.Text.RegularExpressions.Regex.IsMatch(dosageForm, @"^" + metaTag))
                {// Start with
                    dosageForm = "[NULL]";
                    string str = dosage.Replace("[NULL]", string.Empty).Trim();
                    if (str.Length > 0)
                        dosageStrength = str;
                    else
                    {
                        // With nothing but markers left, "[NULL] [NULL]" gives strength "[NULL]",
                        // while a single "[NULL]" leaves strength "".
                        if (dosage.IndexOf("[NULL]") != dosage.LastIndexOf("[NULL]")) // 2 [NULL]
                            dosageStrength = "[NULL]";
                    }
                }
                else if (System.Text.RegularExpressions.Regex.IsMatch(dosageForm, metaTag + @"$"))
                {// End With
                    // A trailing "[NULL]" means the strength is absent. For example, "Tablet
                    // [NULL]" gives form "Tablet" and strength "[NULL]". With no marker, the whole
                    // dosage text is kept as the form and the strength stays "".
                    dosageStrength = "[NULL]";
                    string str = dosage.Replace("[NULL]", string.Empty).Trim();
                    if (str.Length > 0)
                        dosageForm = str;
                }

                drugProduct[MetadataVariable.Value.Product] = product;
                drugProduct[MetadataVariable.Value.DosageForm] = dosageForm;
                drugProduct[MetadataVariable.Value.DosageStrength] = dosageStrength;
                drugProduct[MetadataVariable.Value.Manufacturer] = manufacturer;
            }
            return drugProduct;
        } // End GetDrugProduct

        /// <summary>
        /// Returns the first folder of the submission with the target folder's template node id
        /// whose metadata matches the title's product and which can hold leaves, or null.
        /// </summary>
        public virtual IFolderObject GetDrugProductFolder(ISubmission submission, IFolderObject targetFolder, string productTitle)
        {
            // Candidates are searched by template node id only. Product matching is done in the
            // loop below.
            IFolderObject[] folders = submission.FindFolders(targetFolder.TemplateNodeID);
            Hashtable drugProduct = GetDrugProduct(productTitle);
            if (drugProduct.Count <= 0)
            {
                return null;
            }

            foreach (IFolderObject folder in folders)
            {
                // Both conditions must hold. A matching folder that cannot hold leaves is passed
                // over.
                if (IsProductMetadata(folder.NodeGroup.Properties as MetaDataCollection, drugProduct) && folder.CanHaveLeaf)
                {
                    return folder;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false only when a substance is present and product, dosage form and dosage
        /// strength are all absent. The manufacturer flag does not change the result. For example,
        /// (true,false,false,false,true) gives false, and (false,false,false,false,false) gives
        /// true.
        /// </summary>
        public bool IsProduct(bool substance, bool dosageForm, bool dosageStrength, bool product, bool manufacturer)
        {
            if (!substance)
            {
                return true;
            }
            else if (product || dosageForm || dosageStrength)
                return true;
            return false;
        }

        /// <summary>
        /// Maps an integration metadata record to a new product with a null substance. It returns
        /// null when validation fails or any exception is thrown, logging the error.
        /// </summary>
        public virtual IProduct CreateProduct(VELTATIA.TRS.Common.Integration.Core.Model.Product metaDataInfo, ISubmission submission)
        {
            try
            {
                // Validate is given the four product field names, the folder name field and the
                // shared message. A false result stops here, with the record's Error logged when
                // it has one.
                var validated = metaDataInfo.Validate(new List<string> { "Product", "DosageForm", "DosageStrength", "Manufacturer" }, new List<string> { "ProductMetadataFolderName" }, InvalidMetaDataErrorMsg);
                if (!validated)
                {
                    if (!String.IsNullOrEmpty(metaDataInfo.Error))
                    {
                        Log.Error(metaDataInfo.Error);
                    }
                    return null;
                }

                // GetMetaDataValue gives null for a field that is missing, has a false Status or
                // holds "[NULL]".
                var productName = GetMetaDataValue(metaDataInfo, "Product");
                var manufacturer = GetMetaDataValue(metaDataInfo, "Manufacturer");
                var dosageForm = GetMetaDataValue(metaDataInfo, "DosageForm");
                var dosageStrength = GetMetaDataValue(metaDataInfo, "DosageStrength");
                var folderName = GetMetaDataValue(metaDataInfo, "ProductMetadataFolderName");
                // With no folder name supplied, one is built, either reused from a matching
                // product in the submission tree or newly numbered.
                if (string.IsNullOrEmpty(folderName))
                {
                    folderName = BuildDefaultFolderName(productName, dosageForm, dosageStrength, manufacturer, submission.RootNodeGroup);
                }
                var validFolderName = folderName;
                var retProduct = ProductInstance();
                IExcipient[] excipients = null;
                // An excipient that fails validation or throws becomes a null entry in this array.
                if (metaDataInfo.excipients.Any())
                {
                    excipients = metaDataInfo.excipients.Select(e => this.CreateExcipientMetadata(e, productName)).ToArray();
                }
                // With no excipients, a null array is passed, which AddExcipients ignores.
                retProduct.Initialize(productName, dosageForm, dosageStrength, manufacturer, null, validFolderName, excipients);

                return retProduct;
            }
            catch (Exception ex)
            {
                Log.Error("CreateProduct threw ex", ex);
                return null;
            }
        }

        /// <summary>
        /// Turns one integration excipient into an IExcipient tied to the product name. It returns
        /// null on failed validation or on any exception.
        /// </summary>
        private IExcipient CreateExcipientMetadata(Integration.Core.Model.Excipient metaDataInfo, string productName)
        {
            try
            {
                var validated = metaDataInfo.Validate(new List<string> { "Excipient" }, new List<string> { "ExcipientMetadataFolderName" }, InvalidMetaDataErrorMsg);
                if (!validated)
                {
                    if (!String.IsNullOrEmpty(metaDataInfo.Error))
                    {
                        Log.Error(metaDataInfo.Error);
                    }
                    return null;
                }

                var name = GetMetaDataValue(metaDataInfo, "Excipient");
                var folderName = GetMetaDataValue(metaDataInfo, "ExcipientMetadataFolderName");
                // With no folder name given, the excipient's name is used as its folder name.
                if (String.IsNullOrEmpty(folderName))
                {
                    folderName = name;
                }

                return CreateExcipient(name, folderName, productName);
            }
            catch (Exception)
            {

                return null;
            }
        }

        /// <summary>
        /// Message passed to Validate for both products and excipients.
        /// </summary>
        private const string InvalidMetaDataErrorMsg = @"Only special characters other than non-supported XML characters are allowed.";

        /// <summary>
        /// Compares a node group's product, dosage and manufacturer metadata with a table shaped
        /// like GetDrugProduct's output. Missing metadata reads as "[NULL]", so it matches "[NULL]"
        /// markers from a title.
        /// </summary>
        public bool IsProductMetadata(MetaDataCollection metaCol, Hashtable ht)
        {
            // Fewer than four entries means the table lacks product, form, strength or
            // manufacturer, as with the empty table from a title with no product name.
            if (metaCol == null || metaCol.Count <= 0 || ht.Count < 4)
            {
                return false;
            }
            try
            {
                // The dosage on both sides is "form strength", joined with one space, so the split
                // between form and strength does not have to agree exactly.
                string productMeta = metaCol.GetMetaDataValue(MetadataVariable.Value.Product, "[NULL]");
                string dosageMeta = metaCol.GetMetaDataValue(MetadataVariable.Value.DosageForm, "[NULL]") + " " + metaCol.GetMetaDataValue(MetadataVariable.Value.DosageStrength, "[NULL]");
                string manuMeta = metaCol.GetMetaDataValue(MetadataVariable.Value.Manufacturer, "[NULL]");

                string dosage = (ht[MetadataVariable.Value.DosageForm].ToString() + " " + ht[MetadataVariable.Value.DosageStrength].ToString());
                return StringHelper.Equals(productMeta, ht[MetadataVariable.Value.Product].ToString(), true, true, true) &&
                       StringHelper.Equals(dosageMeta, dosage, true, true, true) &&
                       StringHelper.Equals(manuMeta, ht[MetadataVariable.Value.Manufacturer].ToString(), true, true, true);
            }
            catch (System.NullReferenceException)
            {
                return false;
            }
        } // End IsProductMetadata

        /// <summary>
        /// Builds "product-form-strength-NN" with the lowest two-digit number not used by a product
        /// in _products. For example, "Aspirin","Tablet","[NULL]" becomes "Aspirin-Tablet-", then
        /// "Aspirin-Tablet", then "Aspirin-Tablet-01".
        /// </summary>
        public string GetProductFolderName(string product, string dosageForm, string dosageStrength)
        {
            // Null parts format as empty text, so a null dosage strength leaves a trailing hyphen,
            // which is handled below.
            string folderName = string.Format(@"{0}-{1}-{2}", product, dosageForm, dosageStrength);
            folderName = folderName.Replace("[Empty]", string.Empty);
            folderName = folderName.Replace("[NULL]", string.Empty);
            folderName = GlobalCommonLogic.Value.FormatTitle(folderName.Trim(), 61);

            // Only one trailing hyphen is removed.
            if (folderName.EndsWith("-"))
            {
                folderName = folderName.Substring(0, folderName.Length - 1);
            }

            // Numbering starts at 01 and goes up by one on each clash. Past 99 the format gives
            // three digits, for example "100".
            int counter = 1;
            bool exists = true;
            string retStr = string.Empty;
            while (exists)
            {
                exists = false;
                retStr = string.Format(@"{0}-{1}", folderName, counter.ToString(@"00"));
                // Folder names are compared through StringHelper.Equals against every product this
                // instance has recorded, and the scan restarts after each clash.
                foreach (Product prod in _products.ToArray())
                {
                    if (StringHelper.Equals(prod.FolderName, retStr, true, true, true))
                    {
                        exists = true;
                        counter++;
                        break;
                    }
                }
            }
            return retStr;
        }

        /// <summary>
        /// Checks only products created earlier on this instance. Their null fields read as
        /// "[NULL]" and values are trimmed, so they line up with GetDrugProduct's markers.
        /// </summary>
        private bool IsProductExists(Hashtable drugProduct)
        {
            if (_products.ToArray().Length == 0)
            {
                return false;
            }

            string product = drugProduct[MetadataVariable.Value.Product].ToString();
            string dosage = drugProduct[MetadataVariable.Value.DosageForm].ToString() + " " + drugProduct[MetadataVariable.Value.DosageStrength].ToString();
            string manufacturer = drugProduct[MetadataVariable.Value.Manufacturer].ToString();

            foreach (IProduct p in _products.ToArray())
            {
                string prod = (p.Name == null ? "[NULL]" : p.Name.Trim());
                string dos = (p.DosageForm == null ? "[NULL]" : p.DosageForm.Trim()) + " " + (p.DosageStrength == null ? "[NULL]" : p.DosageStrength.Trim());
                string manu = (p.Manufacturer == null ? "[NULL]" : p.Manufacturer.Trim());
                if (StringHelper.Equals(product, prod, true, true, true) &&
                    StringHelper.Equals(dosage, dos, true, true, true) &&
                    StringHelper.Equals(manufacturer, manu, true, true, true))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Blank or null input becomes "". Otherwise the value is trimmed and each comma becomes a
        /// hyphen.
        /// </summary>
        private string Escape(string value)
        {
            if (StringHelper.IsNullOrEmpty(value, true))
                return string.Empty;

            value = value.Trim();
            value = Regex.Replace(value, ",", "-");
            return value;
        }

        /// <summary>
        /// Returns true when a product group under rootNodeGroup matches all five fields of
        /// newProduct. For every matching group it also writes newProduct's folder name into the
        /// metadata when it differs, and for IchM32P groups it updates excipient folders and
        /// creates missing excipients.
        /// </summary>
        private bool IsProductExists(IProduct newProduct, INodeGroup rootNodeGroup)
        {
            ArrayList list = new ArrayList(TemplateNodeIds);
            list.Remove(TemplateNodeId.Value.IchM32A1);
            list.Remove(TemplateNodeId.Value.IchM32A2);
            list.Reverse();
            // Only IchM32P and IchM23P groups are searched, as in GetListProducts.
            INodeGroup[] productNodeGroups = rootNodeGroup.GetNodeGroups(list.ToArray(typeof(string)) as string[]);

            bool ret = false;

            foreach (INodeGroup nodeGroup in productNodeGroups)
            {
                // Groups owned by a submission with a higher sequence number than the root's are
                // ignored.
                if (rootNodeGroup.OwnerSubmission.SequenceNumber < nodeGroup.OwnerSubmission.SequenceNumber)
                {
                    continue;
                }

                MetaDataCollection metaCol = nodeGroup.Properties as MetaDataCollection;
                if (metaCol == null)
                {
                    continue;
                }

                string product = metaCol.GetMetaDataValue(MetadataVariable.Value.Product, null);
                string dosageForm = metaCol.GetMetaDataValue(MetadataVariable.Value.DosageForm, null);
                string dosageStrength = metaCol.GetMetaDataValue(MetadataVariable.Value.DosageStrength, null);
                string manufacturer = metaCol.GetMetaDataValue(MetadataVariable.Value.Manufacturer, null);
                string substance = metaCol.GetMetaDataValue(MetadataVariable.Value.Substance, null);
                // Same product test as GetListProducts: a group with a substance but no product,
                // form or strength is not a product.
                if (!IsProduct(substance != null, dosageForm != null, dosageStrength != null, product != null, manufacturer != null))
                {
                    continue;
                }

                // All five fields must match, substance included. Two null values can match, so a
                // product with no substance matches a group with no substance metadata.
                if (StringHelper.Equals(product, newProduct.Name, true, false, false) &&
                   StringHelper.Equals(dosageForm, newProduct.DosageForm, true, false, false) &&
                   StringHelper.Equals(dosageStrength, newProduct.DosageStrength, true, false, false) &&
                   StringHelper.Equals(manufacturer, newProduct.Manufacturer, true, false, false) &&
                   StringHelper.Equals(substance, newProduct.Substance, true, false, false))
                {
                    // The loop does not stop at the first match. Every matching group gets the
                    // updates below.
                    IMetaData mdFolderName = metaCol.GetMetaData(MetadataVariable.Value.ProductMetadataFolderName) as MetaData;
                    string folderName = mdFolderName != null ? mdFolderName.Value : string.Empty;
                    ret = true;
                    // The folder name is written only when it differs. An existing entry is
                    // updated in place, and otherwise a new entry is inserted with order number
                    // Count + 1.
                    if (!StringHelper.Equals(folderName, newProduct.FolderName, true, true, true))
                    {
                        if (mdFolderName != null)
                        {
                            mdFolderName.Value = newProduct.FolderName;
                            mdFolderName.UpdateDb();
                        }
                        else
                        {
                            mdFolderName = CreateMetadataWith4Params(nodeGroup, MetadataVariable.Value.ProductMetadataFolderName, newProduct.FolderName, metaCol.Count + 1);
                            metaCol.Add(mdFolderName);
                            mdFolderName.InsertDb();
                        }
                        nodeGroup.UpdateDb();
                    }
                    // Excipient syncing is limited to the drug product group. The existing
                    // excipient folders are updated first, then only excipients missing from the
                    // drug product are created.
                    if (StringHelper.Equals(nodeGroup.ParentTemplateNodeID, TemplateNodeId.Value.IchM32P, true, true, true))
                    {
                        ExcipientService.Value.UpdateExcipientFolders(nodeGroup, newProduct.Excipients);

                        IM32PDrugProduct drugProduct = M32PDrugProductService.Value.Open(nodeGroup);

                        if (drugProduct != null)
                        {
                            IExcipient[] drugProductExcipients = drugProduct == null ? new IExcipient[0] : drugProduct.Excipients;

                            IExcipient[] missedExcipients = ExcipientService.Value.GetMissedExcipients(drugProductExcipients, newProduct.Excipients);

                            if (missedExcipients.Length > 0)
                            {
                                drugProduct.CreateExcipients(missedExcipients);
                            }
                        }
                    }
                }
            }
            // True when at least one group matched.
            return ret;

        }

        /// <summary>
        /// Creates the IchM23P and IchM32P groups for one product with no existence check, using
        /// the parent template's type and ignoring TypeICH. The steps are otherwise the same as
        /// those inside CreateProducts.
        /// </summary>
        private void CreateProduct(IProduct product, INodeGroup ichNodeGroup, string userName)
        {
            foreach (string ichM in TemplateNodeIds)
            {
                if (ichM == TemplateNodeId.Value.IchM32A1 || ichM == TemplateNodeId.Value.IchM32A2)
                {
                    continue;
                }

                INodeGroup nodeGroup = CreateNodeGroup();
                nodeGroup.OwnerSubmission = ichNodeGroup.OwnerSubmission;
                nodeGroup.ParentGroup = ichNodeGroup;
                nodeGroup.DataModel.ParentTemplateNodeId = ichM;
                IEctdTemplate tem = ichNodeGroup.Template;
                // The first template for the id is taken. When there is none, no group is created
                // for that id.
                nodeGroup.Template = CreateEctdTemplate().GetEctdTemplates(tem.Type, tem.Version, ichM).FirstOrDefault();
                if (nodeGroup.Template == null)
                {
                    continue;
                }
                nodeGroup.DataModel.SortOrder = ichNodeGroup.LastChildSortOrder + 1;
                nodeGroup.DataModel.SubmissionKey = ichNodeGroup.DataModel.SubmissionKey;
                nodeGroup.DataModel.ParentKey = ichNodeGroup.DataModel.NodeGroupKey;

                MetaDataCollection metaCol = nodeGroup.Properties as MetaDataCollection;
                if (product.Name != null)
                {
                    metaCol.Add(CreateMetadataWith4Params(nodeGroup, MetadataVariable.Value.Product, product.Name, 1));
                }
                if (product.DosageForm != null)
                {
                    metaCol.Add(CreateMetadataWith4Params(nodeGroup, MetadataVariable.Value.DosageForm, product.DosageForm, 2));
                }
                if (product.DosageStrength != null)
                {
                    metaCol.Add(CreateMetadataWith4Params(nodeGroup, MetadataVariable.Value.DosageStrength, product.DosageStrength, 3));
                }
                if (product.Manufacturer != null)
                {
                    metaCol.Add(CreateMetadataWith4Params(nodeGroup, MetadataVariable.Value.Manufacturer, product.Manufacturer, 4));
                }
                if (product.Substance != null)
                {
                    metaCol.Add(CreateMetadataWith4Params(nodeGroup, MetadataVariable.Value.Substance, product.Substance, 5));
                }
                // As in CreateProducts, the suffix is fixed at "01" and is left off the group
                // whose template parent is IchM23P.
                if (nodeGroup.Template.ParentTemplateNodeID != TemplateNodeId.Value.IchM23P)
                    metaCol.Add(CreateMetadataWith4Params(nodeGroup, MetadataVariable.Value.ProductSuffixNumber, "01", 6));
                metaCol.Add(CreateMetadataWith4Params(nodeGroup, MetadataVariable.Value.ProductMetadataFolderName, product.FolderName, 7));
                metaCol.Add(CreateMetadataWith4Params(nodeGroup, MetadataVariable.Value.MetaDataIsInherited, "true", 8));
                nodeGroup.Properties = metaCol;
                nodeGroup.InsertDb();

                string strMetadataKeyName = string.Format("'{0}','{1}','{2}','{3}','{4}','{5}'", MetadataVariable.Value.Product, MetadataVariable.Value.DosageForm, MetadataVariable.Value.DosageStrength, MetadataVariable.Value.Manufacturer, MetadataVariable.Value.Substance, MetadataVariable.Value.ProductMetadataFolderName);
                string strMetadataValue = string.Format("'{0}','{1}','{2}','{3}','{4}','{5}' in '{6}'", product.Name, product.DosageForm, product.DosageStrength, product.Manufacturer, product.Substance, product.FolderName, nodeGroup.ParentTemplateNodeID);

                // An audit record is written only when userName is given. A failure is logged, not
                // rethrown.
                if (!String.IsNullOrEmpty(userName))
                {
                    try
                    {
                        ServiceHelperService.Value.AuditTrailService.Audit(new TrsHistory(userName, ichNodeGroup.DataModel.SubmissionKey, (int)VELTATIA.TRS.Common.AuditTrail.Interface.HistoryActionType.NodeGroupModified, @"AuditTrail.SubmissionMetadata.Created.2", strMetadataValue, strMetadataKeyName));
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Unable to save audit trail for Metadata: " + strMetadataKeyName + " - value: " + strMetadataValue, ex);
                    }
                }
                NodeGroupCollection nodes = ichNodeGroup.NodeGroups as NodeGroupCollection;
                nodes.Add(nodeGroup);
                ichNodeGroup.NodeGroups = nodes;
                nodeGroup.ParentGroup.RefreshRelation();
                IM32PDrugProduct drugProduct = M32PDrugProductService.Value.Open(nodeGroup);
                if (drugProduct != null)
                    drugProduct.CreateExcipients(product);
            }
        }

        /// <summary>
        /// Takes the first metadata entry whose MappingName equals the name exactly.
        /// </summary>
        private string GetMetaDataValue(Integration.Core.Model.MetaDataGroupAckInfo metaDataInfo, string metaDataName)
        {
            var metaData = metaDataInfo.MetaData.FirstOrDefault(md => md.MappingName == metaDataName);
            // Returns null for a missing entry, a false Status or the "[NULL]" marker, so callers
            // only test for null.
            return metaData != null && metaData.Status && metaData.Value != "[NULL]" ? metaData.Value : null;
        }

        /// <summary>
        /// Reruns GetListProducts only when nothing is cached or a different root instance is
        /// passed. Products added under the same root afterwards are not seen until the root
        /// changes.
        /// </summary>
        public IEnumerable<IProduct> GetCachedProducts(INodeGroup rootNodeGroup)
        {


            if (_cachedProducts == null || _cachedRootNodeGroup != rootNodeGroup)
            {
                _cachedProducts = GetListProducts(rootNodeGroup);
                _cachedRootNodeGroup = rootNodeGroup;
            }
            return _cachedProducts;
        }

        /// <summary>
        /// Returns the folder name of the first cached product whose name, dosage form, dosage
        /// strength and manufacturer match. Substance is not compared. Returns null when none
        /// matches.
        /// </summary>
        private string FindExistingProductFolder(string name, string dosageForm, string dosageStrength, string manufacturer, INodeGroup rootNodeGroup)
        {
            var products = GetCachedProducts(rootNodeGroup);
            foreach (var product in products)
            {
                if (StringHelper.Equals(product.Name, name, true, false, false) &&
            StringHelper.Equals(product.DosageForm, dosageForm, true, false, false) &&
            StringHelper.Equals(product.DosageStrength, dosageStrength, true, false, false) &&
            StringHelper.Equals(product.Manufacturer, manufacturer, true, false, false))
                {
                    return product.FolderName;
                }
            }
            return null;
        }

        /// <summary>
        /// Reuses the folder of a matching product in the tree. Otherwise it builds a lower-case
        /// "product-form-strength-NN" name whose number comes from the per-instance counters. Call
        /// LoadExistingSuffixes first so numbering continues after names already in the tree, not
        /// at 01.
        /// </summary>
        public string BuildDefaultFolderName(string productName, string dosageForm, string dosageStrength, string manufacturer, INodeGroup rootNodeGroup)
        {
            string folderName = string.Empty;
            // Reuse the existing folder if the product already exists
            var existingFolder = FindExistingProductFolder(productName, dosageForm, dosageStrength, manufacturer, rootNodeGroup);
            if (!string.IsNullOrEmpty(existingFolder))
            {
                return existingFolder;
            }

            // Blank parts become "[NULL]" so that BuildKey and the marker replacements below treat
            // them the same as markers from metadata.
            if (string.IsNullOrWhiteSpace(productName))
            {
                productName = "[NULL]";
            }
            if (string.IsNullOrWhiteSpace(dosageForm))
            {
                dosageForm = "[NULL]";
            }
            if (string.IsNullOrWhiteSpace(dosageStrength))
            {
                dosageStrength = "[NULL]";
            }

            if (!string.IsNullOrWhiteSpace(productName) && !string.IsNullOrWhiteSpace(dosageForm) && !string.IsNullOrWhiteSpace(dosageStrength))
            {
                // do not add manufacturer to the folder name as they are user entered values and also the folder name size will not fit the Document title length validation.
                folderName = productName + "-" + dosageForm + "-" + dosageStrength;
                // Markers are stripped before formatting. For example, "Aspirin-Tablet-[NULL]"
                // becomes "Aspirin-Tablet-".
                folderName = ICHHelper.ReplaceAll(folderName, "[NULL]", "");
                folderName = ICHHelper.ReplaceAll(folderName, "[Empty]", "");
                // The 61-character limit leaves room for a hyphen and a two-digit suffix within
                // the 64 applied after the suffix is added.
                folderName = ICHHelper.FormatTitle(folderName, 61, _specialCharacters);

                //do not end folder name with -
                if (folderName.EndsWith("-"))
                {
                    // Removes only the final hyphen. For example, "Aspirin-Tablet-" becomes
                    // "Aspirin-Tablet".
                    folderName = folderName.Substring(0, folderName.LastIndexOf("-"));
                }

                // Each call takes the next number for this product, form and strength. For
                // example, "Aspirin","Tablet","[NULL]" uses key "Aspirin|Tablet|", and with no
                // earlier use the result is "aspirin-tablet-01".
                string suffix = this.GetSuffixNumber(productName, dosageForm, dosageStrength);
                folderName = folderName + "-" + suffix;
                folderName = folderName.ToLower().Trim();
                // The lower-cased name is formatted again with the 64-character limit, which also
                // covers three-digit suffixes such as "-100".
                folderName = ICHHelper.FormatTitle(folderName, 64, _specialCharacters);
                return folderName;
            }
            else
                return folderName;
        }
        /// <summary>
        /// Increments the counter for the key and returns it as at least two digits. Every call
        /// uses up a number, whether or not the resulting name is kept.
        /// </summary>
        private string GetSuffixNumber(string product, string dosageForm, string dosageStrength)
        {
            string key = BuildKey(product, dosageForm, dosageStrength);
            int current;
            // An unknown key starts from 0, so its first number is 01.
            if (!_suffixCounters.TryGetValue(key, out current)) current = 0;

            int next = current + 1;
            _suffixCounters[key] = next;
            return next.ToString("D2"); // two-digit string
        }

        /// <summary>
        /// Seeds the suffix counters from the folder names of the products found under
        /// rootNodeGroup, keeping the highest trailing number for each key. It goes through
        /// GetCachedProducts, so it sees only what was cached for that root.
        /// </summary>
        public void LoadExistingSuffixes(INodeGroup rootNodeGroup)
        {
            // Reset before loading
            _suffixCounters.Clear();

            // Products come from the cache, so a list cached earlier for the same root is reused.
            var products = GetCachedProducts(rootNodeGroup);

            foreach (var product in products)
            {
                string folderName = product.FolderName;
                if (string.IsNullOrEmpty(folderName)) continue;

                // The suffix is whatever follows the last hyphen.
                int lastHyphen = folderName.LastIndexOf('-');
                // At least two characters must follow the hyphen. For example, "aspirin-tablet-03"
                // passes and parses to 3, while "abc-7" is skipped.
                if (lastHyphen >= 0 && lastHyphen < folderName.Length - 2)
                {
                    string suffix = folderName.Substring(lastHyphen + 1);

                    if (int.TryParse(suffix, out int num))
                    {
                        var key = BuildKey(product.Name, product.DosageForm, product.DosageStrength);
                        // Only a higher number replaces the stored one, so the counter holds the
                        // largest suffix seen for the key.
                        if (!_suffixCounters.TryGetValue(key, out int existing) || num > existing)
                            _suffixCounters[key] = num;
                    }
                }
            }
        }

        /// <summary>
        /// Trims each part, maps null to "", joins the parts with '|' and removes the "[NULL]" and
        /// "[Empty]" markers. For example, ("Aspirin ", "[NULL]", null) gives "Aspirin||", the same
        /// key as a blank strength.
        /// </summary>
        private string BuildKey(string product, string dosageForm, string dosageStrength)
        {
            return new StringBuilder()
                .Append(product?.Trim() ?? string.Empty)
                .Append(KeySeparator)
                .Append(dosageForm?.Trim() ?? string.Empty)
                .Append(KeySeparator)
                .Append(dosageStrength?.Trim() ?? string.Empty)
                .ToString().Trim().Replace("[NULL]", string.Empty).Replace("[Empty]", string.Empty);
        }

        /// <summary>
        /// One shared log4net logger for the class, named after the declaring type.
        /// </summary>
        private static readonly ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }  // End class Product
} // End namespace VELTATIA.TRS.Common.ICH.Base.Logic

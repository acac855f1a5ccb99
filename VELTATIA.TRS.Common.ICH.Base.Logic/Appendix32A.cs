/*
 * Holds the product, substance, dosage form, dosage strength, manufacturer and folder values of
 * one appendix, and also serves as the service that reads appendixes back from node groups, parses
 * them from titles or request metadata and writes new appendix node groups. An instance is filled
 * by Initialize and then attached to a parent, either an INodeGroup read from storage or an
 * XmlElement built for a request. The parent's type decides which IsCompatible rule picks a
 * template. CreateAppendix32AMetadata is the write path: it skips appendixes that already exist,
 * picks the first compatible template for each appendix template node id, fills a metadata
 * collection, inserts the node group and optionally records an audit entry. Dependencies arrive
 * through Unity property injection, and ServiceHelper and AttributeNameService resolve lazily on
 * first read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;

using log4net;

using Unity;

using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using IProduct = VELTATIA.TRS.Common.ICH.Base.Interface.IProduct;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Integration.Core.Model;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.ICH.Base.Logic
{
    /// <summary>
    /// The two extension interfaces are implemented explicitly, so the node-group and XML-element
    /// versions of ParentXxx and IsCompatible are reached only through a cast to the matching
    /// interface.
    /// </summary>
    public class Appendix32A : IAppendix32A,
                               IAppendix32AExtensionForNodeGroup,
                               IAppendix32AExtensionForXmlElement
    {
        /// <summary>
        /// Passed as the error text to each of the three Validate calls in CreateAppendix32A.
        /// </summary>
        private const string InvalidMetaDataErrorMsg = "Only special characters other than non-supported XML characters are allowed.";

        #region Static Variables

        /// <summary>
        /// One logger shared by all instances; used for validation errors, creation failures and
        /// audit-trail failures.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Variables

        /// <summary>
        /// Read once per instance and handed to ICHHelper.FormatTitle when a default folder name is
        /// built.
        /// </summary>
        private readonly string[] _specialCharacters = SpecialCharacter.ToArray();
        /// <summary>
        /// Backing field for TypeICH; when it is null or empty, CreateAppendix32AMetadata uses the
        /// ICH node group's own template type instead.
        /// </summary>
        private string _typeICH;
        /// <summary>
        /// Cache for AttributeNameService, filled on first successful read.
        /// </summary>
        private IAttributeNames _attributeNamesService;
        /// <summary>
        /// Cache for ServiceHelper, filled on first successful read.
        /// </summary>
        private IServiceHelper _serviceHelper;
        /// <summary>
        /// Set once, by the first Initialize call, from IsNew32ATemplate. It chooses between
        /// section-based and metadata-variable-based template matching, and while it is true
        /// ProductObject and SubstanceObject never create objects on their own.
        /// </summary>
        private readonly NullableBool _productSubstanceCompossible = new NullableBool();

        #endregion

        #region Properties

        /// <summary>
        /// Factory for fresh instances, used by GetAppendixes, CreateAppendixMetadata and
        /// CreateAppendix32A, so that each result gets its own state and its own injected
        /// dependencies.
        /// </summary>
        [Dependency]
        public Func<IAppendix32A> Appendix32AInstance { get; set; }

        [Dependency]
        public Func<IAttributeNames> GetAttributeNamesService { get; set; }

        /// <summary>
        /// Resolves the service through the injected factory on first use and caches it; while the
        /// factory is not injected it returns null and tries again on the next read.
        /// </summary>
        protected IAttributeNames AttributeNameService
        {
            get
            {
                // Both checks are needed: the cache stops repeated resolution, and the factory
                // check avoids calling a null delegate.
                if (_attributeNamesService == null && GetAttributeNamesService != null)
                {
                    _attributeNamesService = GetAttributeNamesService();
                }
                return _attributeNamesService;
            }
        }

        /// <summary>
        /// The Unity DI for NodeGroup
        /// </summary>
        [Dependency]
        public Func<INodeGroup> CreateNodeGroup { get; set; }

        /// <summary>
        /// The Unity DI for EctdTemplate
        /// </summary>
        [Dependency]
        public Func<IEctdTemplate> CreateEctdTemplate { get; set; }

        /// <summary>
        /// The Unity DI for Product
        /// </summary>
        [Dependency]
        public Lazy<IProduct> ProductService { get; set; }

        /// <summary>
        /// The Unity DI for Product
        /// </summary>
        [Dependency]
        public Func<IProduct> CreateProduct { get; set; }

        /// <summary>
        /// The Unity DI for Substance
        /// </summary>
        [Dependency]
        public Func<ISubstance> CreateSubstance { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Same lazy pattern as AttributeNameService; in this class it is used only to reach the
        /// audit-trail service in CreateAppendix32AMetadata.
        /// </summary>
        protected IServiceHelper ServiceHelper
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
        /// Function to create NodeGroup Metadata with parameters
        /// </summary>
        [Dependency]
        public Func<INodeGroup, string, string, Int64, IMetaData> CreateMetadataWithParam { get; set; }

        #endregion

        #region IAppendix32A constructors

        /// <summary>
        /// Stores the appendix values exactly as given, so nulls stay null; the compatibility rules
        /// and the product/substance checks below depend on which fields are null. The
        /// template-mode flag is computed only on the first call, so re-initializing the same
        /// instance keeps the first result.
        /// </summary>
        public void Initialize(string product, string substance, string dosageForm, string dosageStrength, string manufacturer, string folderName, string productSuffixNumber)
        {
            // A null folder name becomes empty, so FolderName is never null right after
            // Initialize.
            folderName = folderName ?? string.Empty;
            this.Product = product;
            this.Substance = substance;
            DosageForm = dosageForm;
            DosageStrength = dosageStrength;
            Manufacturer = manufacturer;
            FolderName = folderName;
            ProductSuffixNumber = productSuffixNumber;

            // Guard that makes the template-mode flag write-once for the life of the instance.
            if (!_productSubstanceCompossible.HasValue)
            {
                _productSubstanceCompossible.Value = IsNew32ATemplate();
            }
        }

        /// <summary>
        /// Parameterless constructor picked by Unity; it sets nothing, and all state comes from
        /// injected properties and Initialize.
        /// </summary>
        [InjectionConstructor]
        public Appendix32A()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Supplies the template node ids and metadata variable names used throughout; this class
        /// reads these two properties but never assigns them.
        /// </summary>
        protected virtual ITemplateNodeId TemplateNodeId { get; set; }
        protected virtual IMetadataVariable MetadataVariable { get; set; }

        /// <summary>
        /// Builds a new two-element array on every read. Its order sets the loop order in
        /// CreateAppendix32AMetadata, and it is the id filter passed to GetNodeGroups when existing
        /// appendixes are read or checked.
        /// </summary>
        public string[] TemplateNodeIds
        {
            get
            {
                List<string> templateNodeIds = new List<string>
                {
                    TemplateNodeId.IchM32A1,
                    TemplateNodeId.IchM32A2,
                };
                return templateNodeIds.ToArray();
            }
        }

        /// <summary>
        /// Gets or sets the Product.
        /// </summary>
        /// <value>The Product.</value>
        public string Product { get; set; }

        /// <summary>
        /// Gets or sets the Substance.
        /// </summary>
        /// <value>The Substance.</value>
        public string Substance { get; set; }

        /// <summary>
        /// Gets or sets the DosageForm.
        /// </summary>
        /// <value>The DosageForm.</value>
        public string DosageForm { get; set; }

        /// <summary>
        /// Gets or sets the DosageStrength.
        /// </summary>
        /// <value>The DosageStrength.</value>
        public string DosageStrength { get; set; }

        /// <summary>
        /// Gets or sets the Manufacturer.
        /// </summary>
        /// <value>The Manufacturer.</value>
        public string Manufacturer { get; set; }

        /// <summary>
        /// Gets or sets the FolderName.
        /// </summary>
        /// <value>The FolderName.</value>
        public string FolderName { get; set; }

        /// <summary>
        /// Gets or sets the ProductSuffixNumber.
        /// </summary>
        /// <value>The ProductSuffixNumber.</value>
        public string ProductSuffixNumber { get; set; }

        /// <summary>
        /// Gets or sets the TypeICH.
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

        #endregion

        #region IAppendix32AExtensionForNodeGroup Members

        /// <summary>
        /// The getter uses a direct cast, so reading it while Parent is an XmlElement throws
        /// InvalidCastException; a null Parent passes through as null.
        /// </summary>
        INodeGroup IAppendix32AExtensionForNodeGroup.ParentNodeGroup
        {
            get
            {
                return (INodeGroup)Parent;
            }
            set
            {
                // Replaces Parent without touching the cached product and substance objects,
                // unlike the XmlElement setter.
                Parent = value;
            }
        }

        /// <summary>
        /// Decides whether a candidate template fits an appendix loaded from a node group. It
        /// returns false when there is no parent node group, the parent has no template or the
        /// candidate is null. Otherwise it either treats the candidate as an upgrade of the
        /// parent's template or requires the template XML to be identical.
        /// </summary>
        bool IAppendix32AExtensionForNodeGroup.IsCompatible(IEctdTemplate template)
        {
            INodeGroup parentNodeGroup = Parent as INodeGroup;
            if (parentNodeGroup != null &&
                parentNodeGroup.Template != null &&
                template != null)
            {
                // Upgrade case: VersionNumberHelper gives a negative result for the parent's
                // template version against the candidate's, and both templates share the same
                // parent template node id. The appendix then only has to match the candidate's
                // section.
                if (new VersionNumberHelper().Compare(parentNodeGroup.Template.Version, template.Version) < 0 &&
                    string.Equals(parentNodeGroup.Template.ParentTemplateNodeId, template.ParentTemplateNodeId))
                {
                    // A substance-only appendix (Substance set; Product, DosageForm and
                    // DosageStrength all null) needs a Substance section. For example, Substance
                    // "S" with Product "P" falls to the else branch and needs a Product section.
                    // Manufacturer plays no part here.
                    if (Substance != null && Product == null && DosageForm == null && DosageStrength == null)
                    {
                        if (!StringHelper.Equals(template.SectionName, MetadataVariable.Substance, true, true, true))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!StringHelper.Equals(template.SectionName, MetadataVariable.Product, true, true, true))
                        {
                            return false;
                        }
                    }

                    return true;
                }

                // Fallback when the version or node id test fails: every "-EAEU" is removed from
                // both XMLs before they are compared, so two templates that differ only by that
                // token count as compatible.
                string newTemplateXml = template.TemplateXml;
                if (!string.IsNullOrEmpty(newTemplateXml))
                {
                    newTemplateXml = newTemplateXml.Replace("-EAEU", "");
                }
                string currentTemplateXml = parentNodeGroup.Template.TemplateXml;
                if (!string.IsNullOrEmpty(currentTemplateXml))
                {
                    currentTemplateXml = currentTemplateXml.Replace("-EAEU", "");
                }

                // Plain string equality, so two null or two empty template XMLs also compare
                // equal.
                return currentTemplateXml == newTemplateXml;
            }

            return false;
        }

        /// <summary>
        /// Template matching for appendixes built from XML or request data. The candidate must
        /// first belong to one of the two appendix template node ids.
        /// </summary>
        bool IAppendix32AExtensionForXmlElement.IsCompatible(IEctdTemplate template)
        {
            if (template == null)
                return false;

            if (template.ParentTemplateNodeID != TemplateNodeId.IchM32A1
                && template.ParentTemplateNodeID != TemplateNodeId.IchM32A2)
                return false;

            // New-template mode uses the template's section text, compared case-sensitively with
            // "substance". Any other section, including null, is treated as a product section.
            if (_productSubstanceCompossible.Value)
            {
                string section = GetSectionFrom32ATemplate(template);

                // Example: section "substance" with only Substance set returns true; if DosageForm
                // is also set it returns false; if Substance is null it returns false.
                if (section == "substance")
                {
                    if ((Product != null) || DosageForm != null || DosageStrength != null)
                    {
                        return false;
                    }
                    else
                    {
                        if (Substance == null)
                            return false;
                        else
                            return true;
                    }
                }
                else
                {
                    // In a non-substance section only a substance-only appendix is rejected, so an
                    // appendix with every field null is accepted here.
                    if (Substance != null && Product == null && DosageForm == null && DosageStrength == null)
                        return false;
                    else
                        return true;
                }
            }
            else
            {
                // Legacy mode: the appendix is classified through IsProduct from which fields are
                // non-null. The template is classified the same way from which metadata variable
                // names it declares, compared case-insensitively. They are compatible when both
                // classifications agree.
                bool newTemplateIsProduct = ProductService.Value.IsProduct(Substance != null, DosageForm != null, DosageStrength != null, Product != null, Manufacturer != null);

                bool foundProduct = false;
                bool foundDosageForm = false;
                bool foundDosageStrength = false;
                bool foundSubstance = false;
                bool foundManufacturer = false;
                foreach (string s in template.MetadataVariables)
                {
                    if (string.Compare(s, MetadataVariable.Product, true) == 0) foundProduct = true;
                    if (string.Compare(s, MetadataVariable.DosageForm, true) == 0) foundDosageForm = true;
                    if (string.Compare(s, MetadataVariable.DosageStrength, true) == 0) foundDosageStrength = true;
                    if (string.Compare(s, MetadataVariable.Substance, true) == 0) foundSubstance = true;
                    if (string.Compare(s, MetadataVariable.Manufacturer, true) == 0) foundManufacturer = true;
                }

                bool templateIsProduct = ProductService.Value.IsProduct(foundSubstance, foundDosageForm, foundDosageStrength, foundProduct, foundManufacturer);

                return newTemplateIsProduct == templateIsProduct;
            }
        }

        /// <summary>
        /// The getter yields null when Parent is a node group or unset, because it uses "as".
        /// </summary>
        XmlElement IAppendix32AExtensionForXmlElement.ParentXmlElement
        {
            get
            {
                return Parent as XmlElement;
            }
            set
            {
                // Reference comparison on object, so assigning the same element again keeps the
                // cached objects.
                if (Parent != value)
                {
                    Parent = value;
                    // When the parent changes, the cached product is cleared unless
                    // SubstanceObject was set explicitly, and the cached substance is cleared
                    // unless ProductObject was set explicitly. The change flags themselves stay as
                    // they were.
                    if (!_isSubstanceChanged)
                    {
                        _product = null;
                    }
                    if (!_isProductChanged)
                    {
                        this._substance = null;
                    }
                }
            }
        }

        #endregion

        #region IAppendix32A Members

        /// <summary>
        /// Decides the template mode captured by Initialize; here it always returns false, which
        /// selects the legacy metadata-variable matching unless a derived class overrides it.
        /// </summary>
        public virtual bool IsNew32ATemplate()
        {
            return false;
        }

        /// <summary>
        /// Assigned only through the two explicit ParentNodeGroup and ParentXmlElement setters; its
        /// runtime type drives the choice of template rule in CreateAppendix32AMetadata and in
        /// IsAppendixMetadataExists.
        /// </summary>
        public object Parent { get; private set; } = null;

        /// <summary>
        /// Cached product object; _isProductChanged records that it was assigned from outside. From
        /// then on the getter never builds one itself, even if the assigned value was null.
        /// </summary>
        private IProduct _product = null;
        private bool _isProductChanged = false;

        /// <summary>
        /// Built lazily only in legacy mode, when nothing was assigned and IsProduct says the field
        /// pattern is a product. The object is initialized with an empty excipient array and a null
        /// fifth argument. If those conditions fail, null is returned and the check runs again on
        /// the next read.
        /// </summary>
        public IProduct ProductObject
        {
            get
            {
                if (_product == null && !this._isProductChanged)
                {
                    if (!_productSubstanceCompossible.Value)
                    {
                        if (ProductService.Value.IsProduct(Substance != null, DosageForm != null, DosageStrength != null, Product != null, Manufacturer != null))
                        {
                            this._product = CreateProduct();
                            _product.Initialize(Product, DosageForm, DosageStrength, Manufacturer, null, FolderName, new IExcipient[0]);
                        }
                    }
                }

                return this._product;
            }
            set
            {
                this._product = value;
                this._isProductChanged = true;
            }
        }

        private ISubstance _substance = null;
        private bool _isSubstanceChanged = false;


        /// <summary>
        /// Mirror of ProductObject that builds a substance only when IsProduct is false. For the
        /// same field values, the two getters therefore never both create an object on their own.
        /// </summary>
        public ISubstance SubstanceObject
        {
            get
            {
                if (this._substance == null && !_isSubstanceChanged)
                {
                    if (!_productSubstanceCompossible.Value)
                    {
                        if (!ProductService.Value.IsProduct(Substance != null, DosageForm != null, DosageStrength != null, Product != null, Manufacturer != null))
                        {
                            this._substance = CreateSubstance();
                            _substance.Initialize(Substance, Manufacturer, FolderName, null);
                        }
                    }
                }

                return this._substance;
            }
            set
            {
                this._substance = value;
                this._isSubstanceChanged = true;
            }
        }


        /// <summary>
        /// Recomputed on every read from the current parent element's attributes.
        /// </summary>
        public TTAFirstAttribute TTAFirstAttribute => this.GetTTAFirstAttribute();

        #endregion

        #region Common Methods


        #region Split appendix first by substance instead of product

        /// <summary>
        /// Scans the parent element's attributes in document order and returns the type of the
        /// first one that matches the product-name or substance attribute name. For example, an
        /// element whose substance attribute comes before its product attribute yields Substance.
        /// The result is None when the parent is not an XmlElement or neither attribute is present.
        /// </summary>
        private TTAFirstAttribute GetTTAFirstAttribute()
        {
            var xE = Parent as XmlElement;
            if (xE == null)
                return TTAFirstAttribute.None;

            foreach (XmlAttribute att in xE.Attributes)
            {
                if (att.Name == AttributeNameService.ProductName)
                    return TTAFirstAttribute.Product;
                else if (att.Name == AttributeNameService.Substance)
                    return TTAFirstAttribute.Substance;
            }
            return TTAFirstAttribute.None;
        }
        #endregion

        #region Section data of the appendix template

        /// <summary>
        /// Returns the template's section: the "section" attribute of the template-info header,
        /// verbatim, when present. Otherwise it returns "product" or "substance" for whichever of
        /// those variables appears first in MetadataVariables, matched case-sensitively. It returns
        /// null when the template has no XmlDocument or no header node; in that case the variable
        /// fallback is never reached.
        /// </summary>
        private string GetSectionFrom32ATemplate(IEctdTemplate template)
        {
            if (template == null) return null;
            
            XmlDocument xmlDoc = template.XmlDocument;
            if (xmlDoc == null) return null;

            XmlNode xnTemplate = xmlDoc.SelectSingleNode("/ectdxpress-template/header/template-info");
            if (xnTemplate == null) return null;

            var xA = xnTemplate.Attributes["section"];
            if (xA != null) return xA.Value;

            foreach (string var in template.MetadataVariables)
            {
                if (var == MetadataVariable.Product)
                    return "product";
                if (var == MetadataVariable.Substance)
                    return "substance";
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Extracts the appendix folder name from a document href: the path segment right after the
        /// first of the two appendix prefixes found. The prefix may occur anywhere in the href.
        /// Blank input, as judged by StringHelper, gives null.
        /// </summary>
        public string GetFolderNameByHref(string href)
        {
            if(StringHelper.IsNullOrEmpty(href, true)) return null;

            string prefix = string.Empty;
            string[] prefixList = new[] { "m3/32-body-data/32a-app/32a1-fac-equip/", "m3/32-body-data/32a-app/32a2-advent-agent/" };
            int index = -1;
            foreach(string p in prefixList)
            {
                index = href.IndexOf(p);
                if (index < 0) continue;
                prefix = p;
                break;
            }

            // Neither prefix was found.
            if (index == -1) return null;
            index += prefix.Length;

            // Example: "m3/32-body-data/32a-app/32a1-fac-equip/abc-01/doc.pdf" leaves
            // "abc-01/doc.pdf", which splits into ["abc-01", "doc.pdf"] and yields "abc-01".
            string[] hrefParts = href.Substring(index).Split('/');
            // At least two parts are required, so an href ending at ".../32a1-fac-equip/abc-01",
            // with no further slash, gives null rather than treating the last segment as a folder.
            if (hrefParts == null || hrefParts.Length < 2) return null;

            return hrefParts[0];
        }

        /// <summary>
        /// Rebuilds appendix objects from the existing node groups under either appendix template
        /// node id. Each one is a fresh factory instance initialized from that group's metadata,
        /// with missing values as null and a missing folder name as empty, and the group is
        /// attached as its parent. Groups whose Properties are not a MetaDataCollection are
        /// skipped.
        /// </summary>
        public IAppendix32A[] GetAppendixes(INodeGroup ichNodeGroup)
        {
            Appendix32ACollection rs = new Appendix32ACollection(true);
            INodeGroup[] nodeGroupList = ichNodeGroup.GetNodeGroups(TemplateNodeIds);
            foreach (INodeGroup appendixNodeGroup in nodeGroupList)
            {
                MetaDataCollection metaData = appendixNodeGroup.Properties as MetaDataCollection;
                if (metaData == null)
                    continue;

                string product = metaData.GetMetaDataValue(MetadataVariable.Product, null);
                string dosageForm = metaData.GetMetaDataValue(MetadataVariable.DosageForm, null);
                string dosageStrength = metaData.GetMetaDataValue(MetadataVariable.DosageStrength, null);
                string manufacturer = metaData.GetMetaDataValue(MetadataVariable.Manufacturer, null);
                string substance = metaData.GetMetaDataValue(MetadataVariable.Substance, null);
                string productSuffixNumber = metaData.GetMetaDataValue(MetadataVariable.ProductSuffixNumber, null);
                IMetaData mdFolderName = metaData.GetMetaData(MetadataVariable.Appendix32AMetadataFolderName);
                string folderName = (mdFolderName != null) ? mdFolderName.Value : string.Empty;
                appendixNodeGroup.Properties = metaData;
                IAppendix32A ap = Appendix32AInstance();
                ap.Initialize(product, substance, dosageForm, dosageStrength, manufacturer, folderName, productSuffixNumber);
                ((IAppendix32AExtensionForNodeGroup)ap).ParentNodeGroup = appendixNodeGroup;

                rs.Add(ap);
            }

            return rs.ToArray();
        }

        /// <summary>
        /// Parses an appendix title, creates one appendix from it and writes it through
        /// CreateAppendix32AMetadata on the new instance. Because that instance has no TypeICH, the
        /// ICH node group's template type is used. A title that yields no labelled values returns
        /// without writing anything.
        /// </summary>
        public void CreateAppendixMetadata(string title, INodeGroup IchNodeGroup)
        {
            IAppendix32A ap = Appendix32AInstance();
            Hashtable htMetadata = GetMetadata(title);
            if (htMetadata.Count == 0)
            {
                return;
            }
            //Metadata
            string product = GetMetadataValue(htMetadata, MetadataVariable.ProductName.ToLower());
            // GetMetadataValue returns "[NULL]" for a missing label, so an absent label and an
            // explicit "[NULL]" both end up as null.
            product = StringHelper.Equals(product, "[NULL]", true, true, true) ? null : product;
            string substance = GetMetadataValue(htMetadata, MetadataVariable.SubstanceNode.ToLower());
            substance = StringHelper.Equals(substance, "[NULL]", true, true, true) ? null : substance;
            string dosage = GetMetadataValue(htMetadata, MetadataVariable.DosageFormNode.ToLower());
            // GetDosage always returns two entries. A "[NULL]" entry becomes null and any other
            // entry is trimmed, so a strength of string.Empty stays empty rather than null.
            String[] dosages = GetDosage(dosage);

            string dosageForm = StringHelper.Equals(dosages[0].ToString(), "[NULL]", true, true, true) ? null : dosages[0].Trim();
            string dosageStrength = StringHelper.Equals(dosages[1].ToString(), "[NULL]", true, true, true) ? null : dosages[1].Trim();
            string manufacturer = GetMetadataValue(htMetadata, MetadataVariable.ManufacturerNode.ToLower());
            manufacturer = StringHelper.Equals(manufacturer, "[NULL]", true, true, true) ? null : manufacturer;
            //Metadata
            Appendix32ACollection appendixCollection = new Appendix32ACollection(false);
            IAppendix32A adcAppendix32a = null;

            string folderName = string.Empty;
            // A null or empty substance selects the product naming; an empty substance is still
            // passed on as "" to Initialize.
            if (string.IsNullOrEmpty(substance))
            {
                // Example: Product "Alpha", DosageForm "Tablet", DosageStrength "10mg" gives
                // "Alpha-Tablet-10mg-01"; with every part null it gives "---01".
                folderName = (product == null ? string.Empty : product) + "-" + (dosageForm == null ? string.Empty : dosageForm) + "-" + (dosageStrength == null ? string.Empty : dosageStrength) + "-01";
                adcAppendix32a = ap;
                adcAppendix32a.Initialize(product, substance, dosageForm, dosageStrength, manufacturer, folderName, null);
            }
            else
            {
                // Example: Substance "S" with Manufacturer "M" gives "S-M"; a null manufacturer
                // concatenates as empty, giving "S-".
                folderName = substance + "-" + manufacturer;
                adcAppendix32a = ap;
                adcAppendix32a.Initialize(product, substance, dosageForm, dosageStrength, manufacturer, folderName, null);
            }
            appendixCollection.Add(adcAppendix32a);
            ap.CreateAppendix32AMetadata(appendixCollection.ToArray(), IchNodeGroup);
        }

        /// <summary>
        /// Splits one combined dosage text into form and strength around the "[NULL]" placeholder.
        /// Null gives ["[NULL]", "[NULL]"] and empty gives ["", ""]. Text without the placeholder
        /// is not split, so "Tablet 10mg" gives ["Tablet 10mg", ""].
        /// </summary>
        private string[] GetDosage(string dosageForm)
        {
            string[] rs = new string[2];

            if (dosageForm == null)
            {
                rs[0] = "[NULL]";
                rs[1] = "[NULL]";
                return rs;
            }
            else if (StringHelper.Equals(dosageForm, string.Empty, true, true, true))
            {
            
                rs[0] = string.Empty;
                rs[1] = string.Empty;
                return rs;
            }

            dosageForm = dosageForm.Trim();
            string dosageFormBak = dosageForm;
            string dosageStrength = string.Empty;

            // Escapes the brackets so the regex matches the literal placeholder "\[NULL\]" instead
            // of a character class.
            string replaceValue = "[NULL]".Replace("[", "\\[").Replace("]", "\\]");
            // Leading placeholder: "[NULL] 10mg" gives ["[NULL]", "10mg"]. "[NULL] [NULL]" leaves
            // nothing after removal, and because the token occurs twice the strength is "[NULL]".
            // A lone "[NULL]" gives ["[NULL]", ""].
            if (Regex.IsMatch(dosageForm, "^" + replaceValue))
            {
                dosageForm = "[NULL]";
                string tempDs = dosageFormBak.Replace("[NULL]", string.Empty).Trim();
                if (tempDs.Length > 0)
                {
                    dosageStrength = tempDs;
                }
                else if (dosageFormBak.IndexOf("[NULL]") != dosageFormBak.LastIndexOf("[NULL]"))
                {
                    dosageStrength = "[NULL]";
                }
            }
            else if (Regex.IsMatch(dosageForm, replaceValue + "$"))
            {
                dosageStrength = "[NULL]";
                string tempDf = dosageFormBak.Replace("[NULL]", string.Empty).Trim();
                if (tempDf.Length > 0)
                {
                    dosageForm = tempDf;
                }
            }

            rs[0] = dosageForm;
            rs[1] = dosageStrength;
            return rs;
        }

        /// <summary>
        /// Parses a title of labelled values. It finds the first position of each of the four
        /// lowercased label names in the lowercased title, orders the labels by position and cuts
        /// the original-case title into segments at those positions. Each segment containing a
        /// colon adds an entry whose key is its lowercased text before the first colon plus ":",
        /// and whose value is the text between the first and second colons.
        /// </summary>
        private Hashtable GetMetadata(string title)
        {
            Hashtable htMetadata = new Hashtable();
            StringCollection sc = new StringCollection();
            sc.Add(MetadataVariable.SubstanceNode.ToLower());
            sc.Add(MetadataVariable.ManufacturerNode.ToLower());
            sc.Add(MetadataVariable.ProductName.ToLower());
            sc.Add(MetadataVariable.DosageFormNode.ToLower());

            SortedList sl = new SortedList();
            // Trimming before lowercasing keeps the indexes found in source aligned with title.
            title = title.Trim();
            string source = title.ToLower();
            foreach (string node in sc)
            {
                int pos = source.IndexOf(node);
                if (pos < 0)
                {
                    continue;
                }
                // SortedList.Add throws if two labels are found starting at the same index.
                sl.Add(pos, node);
            }
            int startIndex = 0;
            foreach (DictionaryEntry de in sl)
            {
                int index = Convert.ToInt32(de.Key);
                int posLength = index - startIndex;
                // Skips the empty segment when a label starts at the current index; text before
                // the first label is still parsed if it contains a colon.
                if (posLength == 0)
                {
                    continue;
                }
                string tempM = title.Substring(startIndex, posLength);
                string[] metadata = tempM.Split(':');
                if (metadata.Length > 1)
                {
                    // Hashtable.Add throws ArgumentException if two segments produce the same key.
                    htMetadata.Add(metadata[0].ToLower() + ":", metadata[1]);
                }
                startIndex = index;
            }
            // The final segment runs from the last label to the end of the title.
            string tempM2 = title.Substring(startIndex, title.Length - startIndex);
            string[] metadata2 = tempM2.Split(':');
            if (metadata2.Length > 1)
            {
                htMetadata.Add(metadata2[0].ToLower() + ":", metadata2[1]);
            }
            return htMetadata;
        }

        /// <summary>
        /// Looks up a parsed title value; a missing key gives "[NULL]", and every result is
        /// trimmed.
        /// </summary>
        private string GetMetadataValue(Hashtable htMetadata, string metadataName)
        {
            string value = "[NULL]";
            if (htMetadata.ContainsKey(metadataName))
            {
                value = htMetadata[metadataName].ToString();
            }
            return value.Trim();
        }

        /// <summary>
        /// Overload without a user name, so no audit entry is written.
        /// </summary>
        public void CreateAppendix32AMetadata(IAppendix32A[] appendixes, INodeGroup ichNodeGroup)
        {
            CreateAppendix32AMetadata(appendixes, ichNodeGroup, null);
        }

        /// <summary>
        /// Creates the Appendix32A Metadata.
        /// </summary>
        /// <param name="appendixes">The Appendixs.</param>
        /// <param name="ichNodeGroup">The INodeGroup.</param>
        /// <param name="userName">The UserName.</param>
        public void CreateAppendix32AMetadata(IAppendix32A[] appendixes, INodeGroup ichNodeGroup, string userName)
        {
            // For each appendix not already present, tries both appendix template node ids. A node
            // group is created for every id that has a compatible template, so one appendix can
            // add up to two groups.
            foreach (IAppendix32A newAppendixMetadata in appendixes)
            {
                // The existence check also rewrites the folder name on a matching group, so a
                // skipped appendix can still change stored data.
                if (IsAppendixMetadataExists(newAppendixMetadata, ichNodeGroup))
                {
                    continue;
                }

                foreach (string templateNodeId in TemplateNodeIds)
                {
                    // A new, unsaved group per node id, linked to the same submission and parent
                    // as the ICH node group.
                    INodeGroup appendixNodeGroup = CreateNodeGroup();
                    appendixNodeGroup.OwnerSubmission = ichNodeGroup.OwnerSubmission;
                    appendixNodeGroup.ParentGroup = ichNodeGroup;
                    appendixNodeGroup.ParentTemplateNodeID = templateNodeId;

                    IEctdTemplate template = ichNodeGroup.Template;
                    // An explicit TypeICH overrides the ICH template's type; the version always
                    // comes from the ICH node group's template.
                    var typeICH = string.IsNullOrEmpty(TypeICH) ? template.Type : TypeICH;
                    IEnumerable<IEctdTemplate> templates = ichNodeGroup.CreateEctdTemplate().GetEctdTemplates(typeICH, template.Version, templateNodeId);
                    foreach (IEctdTemplate eachTemplate in templates)
                    {
                        // The rule depends on the appendix's parent: node group parents use the
                        // version/XML rule, XmlElement parents use the rule reached through
                        // IAppendix32A, and appendixes with no parent use the inline rules below.
                        if (newAppendixMetadata.Parent is INodeGroup)
                        {
                            if (!((IAppendix32AExtensionForNodeGroup)newAppendixMetadata).IsCompatible(eachTemplate))
                            {
                                continue;
                            }
                        }
                        else if (newAppendixMetadata.Parent is XmlElement)
                        {
                            if (!newAppendixMetadata.IsCompatible(eachTemplate))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // Advanced templates without a parent are matched by SectionName: a
                            // substance-only appendix needs a Substance section, and anything else
                            // needs a Product section.
                            if (eachTemplate.IsAdvancedTemplate)
                            {
                                if (newAppendixMetadata.Substance != null && newAppendixMetadata.Product == null && newAppendixMetadata.DosageForm == null && newAppendixMetadata.DosageStrength == null)
                                {
                                    if (!StringHelper.Equals(eachTemplate.SectionName, MetadataVariable.Substance, true, true, true))
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    if (!StringHelper.Equals(eachTemplate.SectionName, MetadataVariable.Product, true, true, true))
                                    {
                                        continue;
                                    }
                                }
                            }
                            else
                            {
                                bool foundProduct = false;
                                bool foundDosageForm = false;
                                bool foundDosageStrength = false;
                                bool foundSubstance = false;
                                bool foundManufacturer = false;
                                foreach (string s in eachTemplate.MetadataVariables)
                                {
                                    if (string.Compare(s, MetadataVariable.Product, true) == 0) foundProduct = true;
                                    if (string.Compare(s, MetadataVariable.DosageForm, true) == 0) foundDosageForm = true;
                                    if (string.Compare(s, MetadataVariable.DosageStrength, true) == 0) foundDosageStrength = true;
                                    if (string.Compare(s, MetadataVariable.Substance, true) == 0) foundSubstance = true;
                                    if (string.Compare(s, MetadataVariable.Manufacturer, true) == 0) foundManufacturer = true;
                                }
                                bool templateIsProduct = ProductService.Value.IsProduct(foundSubstance, foundDosageForm, foundDosageStrength, foundProduct, foundManufacturer);
                                // Non-advanced templates are classified by their declared
                                // variables. Substance with no Product rejects product templates;
                                // otherwise any of Product, DosageForm or DosageStrength requires
                                // a product template. An appendix with only a manufacturer, or
                                // with nothing set, accepts any template.
                                if (newAppendixMetadata.Substance != null && newAppendixMetadata.Product == null)
                                {
                                    if (templateIsProduct)
                                    {
                                        continue;
                                    }
                                }
                                else if (newAppendixMetadata.Product != null || newAppendixMetadata.DosageForm != null || newAppendixMetadata.DosageStrength != null)
                                {
                                    if (!templateIsProduct)
                                    {
                                        continue;
                                    }
                                }
                            }
                        }

                        // The first compatible template wins, in the order GetEctdTemplates
                        // returns them.
                        appendixNodeGroup.Template = eachTemplate;
                        break;
                    }

                    // No template was assigned for this node id, so no group is created for it.
                    if (appendixNodeGroup.Template == null)
                    {
                        continue;
                    }

                    // Placed after the ICH group's current last child; the value is read before
                    // this group is added to NodeGroups further down.
                    appendixNodeGroup.SortOrder = ichNodeGroup.LastChildSortOrder + 1;

                    // Links the stored row to the same submission and to the ICH node group as its
                    // parent.
                    appendixNodeGroup.DataModel.SubmissionKey = ichNodeGroup.DataModel.SubmissionKey;
                    appendixNodeGroup.DataModel.ParentKey = ichNodeGroup.DataModel.NodeGroupKey;

                    // Each value present is added with its position as the last argument; Product,
                    // DosageForm, DosageStrength, Substance, Manufacturer and ProductSuffixNumber
                    // are added only when not null.
                    MetaDataCollection mCol = appendixNodeGroup.Properties as MetaDataCollection;
                    if (newAppendixMetadata.Product != null)
                    {
                        mCol.Add(CreateMetadataWithParam(appendixNodeGroup, MetadataVariable.Product, newAppendixMetadata.Product, 1));
                    }
                    if (newAppendixMetadata.DosageForm != null)
                    {
                        mCol.Add(CreateMetadataWithParam(appendixNodeGroup, MetadataVariable.DosageForm, newAppendixMetadata.DosageForm, 2));
                    }
                    if (newAppendixMetadata.DosageStrength != null)
                    {
                        mCol.Add(CreateMetadataWithParam(appendixNodeGroup, MetadataVariable.DosageStrength, newAppendixMetadata.DosageStrength, 3));
                    }
                    if (newAppendixMetadata.Substance != null)
                    {
                        mCol.Add(CreateMetadataWithParam(appendixNodeGroup, MetadataVariable.Substance, newAppendixMetadata.Substance, 4));
                    }
                    if (newAppendixMetadata.Manufacturer != null)
                    {
                        mCol.Add(CreateMetadataWithParam(appendixNodeGroup, MetadataVariable.Manufacturer, newAppendixMetadata.Manufacturer, 5));
                    }
                    if (newAppendixMetadata.ProductSuffixNumber != null)
                    {
                        mCol.Add(CreateMetadataWithParam(appendixNodeGroup, MetadataVariable.ProductSuffixNumber, newAppendixMetadata.ProductSuffixNumber, 6));
                    }
                    // The folder name is added only when StringHelper does not consider it null or
                    // empty.
                    if (!StringHelper.IsNullOrEmpty(newAppendixMetadata.FolderName, false))
                    {
                        mCol.Add(CreateMetadataWithParam(appendixNodeGroup, MetadataVariable.Appendix32AMetadataFolderName, newAppendixMetadata.FolderName, 7));
                    }

                    // This entry is added on every group, with the value "true".
                    mCol.Add(CreateMetadataWithParam(appendixNodeGroup, MetadataVariable.MetaDataIsInherited, "true", 7));

                    // Carries over the related product and substance folder names. A node group
                    // parent copies its stored entries where they exist. An XmlElement parent uses
                    // ProductObject and SubstanceObject, whose getters may build the objects
                    // through the factories at this point, and marks the group "true" when neither
                    // object exists. In new-template mode neither object is built automatically,
                    // so unless one was assigned, that "true" entry is written.
                    var p = newAppendixMetadata.Parent;
                    if (p != null)
                    {
                        if (p is INodeGroup)
                        {
                            INodeGroup INodeGroup = p as INodeGroup;
                            MetaDataCollection metaDatas = INodeGroup.Properties as MetaDataCollection;
                            var md = metaDatas.GetMetaData(MetadataVariable.ProductMetadataFolderName);
                            if (md != null)
                            {
                                mCol.Add(CreateMetadataWithParam(appendixNodeGroup, MetadataVariable.ProductMetadataFolderName, md.Value, 8));
                            }
                            md = metaDatas.GetMetaData(MetadataVariable.SubstanceMetadataFolderName);
                            if (md != null)
                            {
                                mCol.Add(CreateMetadataWithParam(appendixNodeGroup, MetadataVariable.SubstanceMetadataFolderName, md.Value, 9));
                            }

                            md = metaDatas.GetMetaData(MetadataVariable.Is32AAppendixMetadata);
                            if (md != null)
                            {
                                mCol.Add(CreateMetadataWithParam(appendixNodeGroup, MetadataVariable.Is32AAppendixMetadata, md.Value, 10));
                            }
                        }
                        else if (p is XmlElement)
                        {
                            IAppendix32AExtensionForXmlElement ap = newAppendixMetadata;
                            var product = ap.ProductObject;
                            var substance = ap.SubstanceObject;

                            if (product != null)
                            {
                                mCol.Add(CreateMetadataWithParam(appendixNodeGroup, MetadataVariable.ProductMetadataFolderName, product.FolderName, 8));
                            }
                            if (substance != null)
                            {
                                mCol.Add(CreateMetadataWithParam(appendixNodeGroup, MetadataVariable.SubstanceMetadataFolderName, substance.FolderName, 9));
                            }
                            if (product == null && substance == null)
                            {
                                mCol.Add(CreateMetadataWithParam(appendixNodeGroup, MetadataVariable.Is32AAppendixMetadata, "true", 10));
                            }
                        }
                    }

                    appendixNodeGroup.Properties = mCol;
                    // The group is saved before the audit and before it joins the parent's
                    // NodeGroups collection.
                    appendixNodeGroup.InsertDb();
                    // Builds the audit text: a quoted, comma-separated list of variable names and
                    // a matching value list that ends with " in '<parent template node id>'".
                    string metadataList = string.Format("'{0}','{1}','{2}','{3}','{4}','{5}'", MetadataVariable.Product, MetadataVariable.DosageForm, MetadataVariable.DosageStrength, MetadataVariable.Manufacturer, MetadataVariable.Substance, MetadataVariable.ProductMetadataFolderName);
                    string value = string.Format("'{0}','{1}','{2}','{3}','{4}','{5}' in '{6}'", newAppendixMetadata.Product, newAppendixMetadata.DosageForm, newAppendixMetadata.DosageStrength, newAppendixMetadata.Manufacturer, newAppendixMetadata.Substance, newAppendixMetadata.FolderName, appendixNodeGroup.ParentTemplateNodeID);
                    // Auditing runs only when a user name is given. A failure is logged and
                    // swallowed, so the inserted node group stays in place.
                    if (!string.IsNullOrEmpty(userName))
                    {
                        try
                        {
                            ServiceHelper.AuditTrailService.Audit(new TrsHistory(userName, ichNodeGroup.DataModel.SubmissionKey, (int)HistoryActionType.NodeGroupModified, "AuditTrail.SubmissionMetadata.Created.2", value, metadataList));
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Unable to save audit trail for Metadata: " + metadataList + " - value: " + value, ex);
                        }
                    }

                    ((NodeGroupCollection)ichNodeGroup.NodeGroups).Add(appendixNodeGroup);
                    // Refreshes the parent's relations after the new child has been added to its
                    // collection.
                    appendixNodeGroup.ParentGroup.RefreshRelation();
                }
            }
        }

        /// <summary>
        /// Finds the folder for an appendix title: the first folder sharing the target's template
        /// node id whose metadata matches the parsed title and that can hold leaves. It returns
        /// null when the title yields no values or when no folder qualifies.
        /// </summary>
        public IFolderObject GetAppendixFolder(ISubmission submission, IFolderObject targetFolder, string appendixTitle)
        {
            IFolderObject appendixFolder = null;
            IFolderObject[] folders = submission.FindFolders(targetFolder.TemplateNodeID);
            Hashtable htAppendixData = GetMetadata(appendixTitle);
            if (htAppendixData.Count == 0)
            {
                return appendixFolder;
            }
            foreach (IFolderObject folder in folders)
            {
                if (IsAppendixMetadata(folder.NodeGroup.Properties as MetaDataCollection, htAppendixData))
                {
                    if (folder.CanHaveLeaf)
                    {
                        appendixFolder = folder;
                        break;
                    }
                }
            }
            return appendixFolder;
        }

        /// <summary>
        /// Compares a folder's stored metadata with parsed title values. Missing values default to
        /// "[NULL]" on both sides, so absent matches absent. A NullReferenceException during the
        /// comparison is treated as no match.
        /// </summary>
        private bool IsAppendixMetadata(MetaDataCollection metaCol, Hashtable htAppendixData)
        {
            if (metaCol == null || metaCol.Count <= 0)
            {
                return false;
            }
            try
            {
                string metaPrductData = metaCol.GetMetaDataValue(MetadataVariable.Product, "[NULL]");
                string metaSubstanceData = metaCol.GetMetaDataValue(MetadataVariable.Substance, "[NULL]");
                // Form and strength are joined with a space to mirror the single dosage text in
                // the title: stored "Tablet" with no strength becomes "Tablet [NULL]" and is
                // compared with the title's dosage value "Tablet [NULL]".
                string metaFormData = metaCol.GetMetaDataValue(MetadataVariable.DosageForm, "[NULL]") + " " + metaCol.GetMetaDataValue(MetadataVariable.DosageStrength, "[NULL]");
                string metaManData = metaCol.GetMetaDataValue(MetadataVariable.Manufacturer, "[NULL]");

                string productData = GetMetadataValue(htAppendixData, MetadataVariable.ProductName.ToLower());
                string substanceData = GetMetadataValue(htAppendixData, MetadataVariable.SubstanceNode.ToLower());
                string formData = GetMetadataValue(htAppendixData, MetadataVariable.DosageFormNode.ToLower());
                string manData = GetMetadataValue(htAppendixData, MetadataVariable.ManufacturerNode.ToLower());

                if (StringHelper.Equals(metaPrductData, productData, true, true, true)
                    && StringHelper.Equals(metaSubstanceData, substanceData, true, true, true)
                    && StringHelper.Equals(metaFormData, formData, true, true, true) &&
                    StringHelper.Equals(metaManData, manData, true, true, true))
                {
                    return true;
                }
                return false;
            }
            catch (NullReferenceException)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the Metadata with Value or DefaultValue in MetaDataGroupAckInfo.
        /// </summary>
        /// <param name="metaDataInfo">The MetaDataGroupAckInfo.</param>
        /// <param name="variableName">The Variable Name.</param>
        /// <param name="defaultValue">The Default Value.</param>
        /// <returns>The Metadata Value.</returns>
        private string GetValueOrDefault(MetaDataGroupAckInfo metaDataInfo, string variableName, string defaultValue)
        {
            // An empty value or the "[NULL]" placeholder both fall back to the default;
            // CreateAppendix32A passes null, so such fields stay unset.
            string metaDataValue = this.GetMetaDataValue(metaDataInfo, variableName);
            return (string.IsNullOrEmpty(metaDataValue) || metaDataValue == "[NULL]") ? defaultValue : metaDataValue;
        }

        /// <summary>
        /// Creates an Appendix32A object following the new definition.
        /// </summary>
        /// <param name="metaDataInfo">Metadata object containing all attributes defined on the request</param>
        /// <param name="submission">An ISubmission object</param>
        /// <returns></returns>
        public IAppendix32A CreateAppendix32A(MetaDataGroupAckInfo metaDataInfo, ISubmission submission)
        {
            // Builds an appendix from request metadata. The request is accepted if it passes any
            // one of three rule sets: all five fields, substance with manufacturer, or product
            // with dosage form and strength. The result has a new detached XmlElement as its
            // parent, so later template matching uses the XmlElement rules. Any exception is
            // logged and yields null.
            try
            {
                var replaceValue = new ConfigRetrievalHelper().GetStringConfig("MetaDataReplaceValue");
                if (replaceValue == null || replaceValue.Trim() == string.Empty)
                {
                    replaceValue = "[NULL]";
                }

                bool isValidForEU = metaDataInfo.Validate(
                    requiredRules: new List<string> { "Product", "Substance", "DosageForm", "DosageStrength", "Manufacturer" },
                    optionalRules: new List<string> { "Appendix32AMetadataFolderName" },
                    invalidMetaDataErrorMsg: InvalidMetaDataErrorMsg);
                bool isValidForRO = metaDataInfo.Validate(
                    requiredRules: new List<string> { "Substance", "Manufacturer" },
                    optionalRules: new List<string> { },
                    invalidMetaDataErrorMsg: InvalidMetaDataErrorMsg);
                bool isValidForProduct = metaDataInfo.Validate(
                    requiredRules: new List<string> { "Product", "DosageForm", "DosageStrength" },
                    optionalRules: new List<string> { "Appendix32AMetadataFolderName" },
                    invalidMetaDataErrorMsg: InvalidMetaDataErrorMsg);
                // Rejected by all three rule sets; the Error text is logged if it is not empty.
                if (!isValidForEU && !isValidForRO && !isValidForProduct)
                {
                    if (!string.IsNullOrEmpty(metaDataInfo.Error))
                    {
                        Log.Error(metaDataInfo.Error);
                    }

                    return null;
                }

                var product = this.GetValueOrDefault(metaDataInfo, "Product", null);
                var substance = this.GetValueOrDefault(metaDataInfo, "Substance", null);
                var dosageForm = this.GetValueOrDefault(metaDataInfo, "DosageForm", null);
                var dosageStrength = this.GetValueOrDefault(metaDataInfo, "DosageStrength", null);
                var manufacturer = this.GetValueOrDefault(metaDataInfo, "Manufacturer", null);
                // The folder name is read without GetValueOrDefault, so only a missing, inactive
                // or empty value triggers the built default; a literal "[NULL]" is kept.
                var folderName = this.GetMetaDataValue(metaDataInfo, "Appendix32AMetadataFolderName");

                var appendix = this.Appendix32AInstance();
                if (string.IsNullOrEmpty(folderName))
                {
                    folderName = this.BuildDefaultFolderName(product, substance, dosageForm, dosageStrength, manufacturer);
                }

                appendix.Initialize(product, substance, dosageForm, dosageStrength, manufacturer, folderName, null);
                ((IAppendix32AExtensionForXmlElement)appendix).ParentXmlElement = new XmlDocument().CreateElement("Root");

                return appendix;
            }
            catch (Exception ex)
            {
                Log.Error("CreateAppendix32A threw ex", ex);
                return null;
            }
        }

        /// <summary>
        /// Gets the Metadata Value in Metadata Information.
        /// </summary>
        /// <param name="metaDataInfo">The Metadata Information.</param>
        /// <param name="metaDataName">The Metadata Name.</param>
        /// <returns>The Metadata Value.</returns>
        private string GetMetaDataValue(MetaDataGroupAckInfo metaDataInfo, string metaDataName)
        {
            // Takes the first entry whose MappingName equals the name exactly, and returns its
            // value only when its Status is true; otherwise it returns null.
            var metaData = metaDataInfo.MetaData.Where(md => md.MappingName == metaDataName).FirstOrDefault();
            return (metaData != null && metaData.Status) ? metaData.Value : null;
        }

        /// <summary>
        /// Reports whether an equivalent appendix group already exists under the ICH node group,
        /// updating the stored folder name of any match. Scanning continues after the first match,
        /// so every matching group is synchronised, and the result is true if at least one matched.
        /// </summary>
        private bool IsAppendixMetadataExists(IAppendix32A newAppendixMetadata, INodeGroup ichNodeGroup)
        {
            bool foundMatchedAppendix = false;

            INodeGroup[] nodeGroupList = ichNodeGroup.GetNodeGroups(TemplateNodeIds);

            foreach (INodeGroup appendixNodeGroup in nodeGroupList)
            {
                // Groups owned by a later sequence than the ICH node group's submission are
                // ignored; groups from the same or earlier sequences are considered.
                if (ichNodeGroup.OwnerSubmission.SequenceNumber < appendixNodeGroup.OwnerSubmission.SequenceNumber)
                {
                    continue;
                }

                // Only appendixes with a node group parent are also required to be compatible with
                // the existing group's template.
                if (newAppendixMetadata.Parent is INodeGroup)
                {
                    if (!((IAppendix32AExtensionForNodeGroup)newAppendixMetadata).IsCompatible(appendixNodeGroup.Template))
                    {
                        continue;
                    }
                }

                var metaCol = appendixNodeGroup.Properties as MetaDataCollection;
                if (metaCol == null)
                {
                    continue;
                }


                // This section get the metadata from the node
                string productData = metaCol.GetMetaDataValue(MetadataVariable.Product, null);
                string formData = metaCol.GetMetaDataValue(MetadataVariable.DosageForm, null);
                string dosageStrengthData = metaCol.GetMetaDataValue(MetadataVariable.DosageStrength, null);
                string manufacturerData = metaCol.GetMetaDataValue(MetadataVariable.Manufacturer, null);
                string substanceData = metaCol.GetMetaDataValue(MetadataVariable.Substance, null);

                // All five stored values must match the appendix's values, with null matching null
                // according to StringHelper.Equals.
                if (StringHelper.Equals(productData, newAppendixMetadata.Product, true, false, false) &&
                    StringHelper.Equals(formData, newAppendixMetadata.DosageForm, true, false, false) &&
                    StringHelper.Equals(dosageStrengthData, newAppendixMetadata.DosageStrength, true, false, false) &&
                    StringHelper.Equals(manufacturerData, newAppendixMetadata.Manufacturer, true, false, false) &&
                    StringHelper.Equals(substanceData, newAppendixMetadata.Substance, true, false, false))
                {
                    
                    var metaData = metaCol.GetMetaData(MetadataVariable.Appendix32AMetadataFolderName);
                    string folderName = (metaData != null) ? metaData.Value : string.Empty;
                    foundMatchedAppendix = true;

                    // The appendix counts as existing whatever its folder name, but a different
                    // folder name is written to the stored group.
                    if (!StringHelper.Equals(folderName, newAppendixMetadata.FolderName, true, true, true))
                    {
                        if (metaData != null)
                        {
                            metaData.Value = newAppendixMetadata.FolderName;
                            metaData.UpdateDb();
                        }
                        else
                        {
                            // No folder-name entry yet, so a new one is appended at position Count
                            // + 1, added to the collection and inserted before the group itself is
                            // updated.
                            metaData = CreateMetadataWithParam(appendixNodeGroup, MetadataVariable.Appendix32AMetadataFolderName, newAppendixMetadata.FolderName, metaCol.Count + 1);
                            metaCol.Add(metaData);
                            metaData.InsertDb();
                        }
                        appendixNodeGroup.UpdateDb();
                    }
                }
            }

            return foundMatchedAppendix;
        }

        // Checks for existing novel excipients
        private bool IsNovelExcipientExists(INovelExcipient newNovelExcipient, INovelExcipient[] novelExcipientArrays)
        {
            IList<INovelExcipient> novelExcipients = novelExcipientArrays;
            if (!novelExcipients.Any())
                return false;

            foreach (INovelExcipient ne in novelExcipients)
            {
                if (StringHelper.Equals(ne.Name, newNovelExcipient.Name, true, true, true))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This method builds the default folder name for an appendix given the Metadatas bassed on the new definition.
        /// </summary>
        /// <param name="product">Product attribute</param>
        /// <param name="substance">Substance attribute</param>
        /// <param name="dosageForm">DosageForm attribute</param>
        /// <param name="dosageStrength">DosageStrength attribute</param>
        /// <param name="manufacturer">Manufacturer attribute</param>
        /// <returns></returns>
        public string BuildDefaultFolderName(string product, string substance, string dosageForm, string dosageStrength, string manufacturer)
        {
            product = GetTruncatedString(product, 14);
            substance = GetTruncatedString(substance, 14);
            dosageForm = GetTruncatedString(dosageForm, 12);
            dosageStrength = GetTruncatedString(dosageStrength, 12);
            manufacturer = GetTruncatedString(manufacturer, 12);

            // Example: product "Alphaproductname", form "Tablet", strength "500mg" and no
            // substance or manufacturer gives "Alphaproductna--Tablet-500mg-".
            string folderName = product + "-" + substance + "-" + dosageForm + "-" + dosageStrength + "-" + manufacturer;

            // Lowercasing happens before placeholder removal, so ReplaceAll works on the
            // lowercased text.
            folderName = folderName.ToLowerInvariant();
            folderName = ICHHelper.ReplaceAll(folderName, "[NULL]", string.Empty);
            folderName = ICHHelper.ReplaceAll(folderName, "[Empty]", string.Empty);
            folderName = ICHHelper.FormatTitle(folderName.Trim(), 64, _specialCharacters);

            return folderName;
        }

        /// <summary>
        /// Returns null or empty input unchanged, and otherwise keeps at most the first maxLength
        /// characters; for example "ABCDEFGHIJKLMNOP" with 12 gives "ABCDEFGHIJKL".
        /// </summary>
        public string GetTruncatedString(string title, int maxLength)
        {
            if (!string.IsNullOrEmpty(title) && title.Length > maxLength)
            {
                title = title.Substring(0, maxLength);
            }

            return title;
        }

        #endregion
    }
}

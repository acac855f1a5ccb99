using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// A publication (or, without a publication type, a publication template): one ipub_publication
    /// row with its node tree, volumes, tables, cover pages, metadata and options. Opening loads the
    /// whole tree through the publication factory; the lists of publications and templates hold the
    /// rows only.
    /// </summary>
    public class Publication : NameObject, IPublication
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IDBPublicationRepository _dbPublicationRepository;
        private IPubOptions _pubOptions;
        private IPrinterOptions _printerOptions;
        private IProperty _properties;
        private string _publicationStatus;
        private SortedList _customVars;

        [InjectionConstructor]
        public Publication()
        {
        }

        #region Dependencies

        [Dependency]
        public Func<IDBPublicationRepository> GetDBPublicationRepository { get; set; }

        protected IDBPublicationRepository DBPublicationRepository
        {
            get
            {
                if (_dbPublicationRepository == null && GetDBPublicationRepository != null)
                    _dbPublicationRepository = GetDBPublicationRepository();
                return _dbPublicationRepository;
            }
        }

        [Dependency]
        public Func<IDBExplorerRepository> GetDBExplorerRepository { get; set; }

        [Dependency]
        public Func<IPublication> CreatePublication { get; set; }

        [Dependency]
        public Func<IPublicationFactory> GetPublicationFactory { get; set; }

        [Dependency]
        public Func<IGrantedPublications> GetGrantedPublications { get; set; }

        [Dependency]
        public Func<ICategory> CreateCategory { get; set; }

        [Dependency]
        public Func<IProduct> CreateProduct { get; set; }

        [Dependency]
        public Func<IPublicationType> CreatePublicationType { get; set; }

        [Dependency]
        public Func<ITableNode> GetTableNodeService { get; set; }

        [Dependency]
        public Func<IMetaDataEntry> CreateMetaDataEntry { get; set; }

        [Dependency]
        public Func<IPrinterOptions> GetPrinterOptionsService { get; set; }

        [Dependency]
        public Func<IProperty> GetPropertyService { get; set; }

        [Dependency]
        public Func<IProducts> GetProductsService { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Func<IPubOptions> GetPubOptionsService { get; set; }

        public ILoginService LoginService
        {
            get { return GetServiceHelper?.Invoke()?.LoginService; }
        }

        #endregion

        #region IWCFObject

        public IpubPublication DataModel { get; set; } = new IpubPublication();

        public override long ID
        {
            get { return DataModel.PublicationKey; }
            set { DataModel.PublicationKey = value; }
        }

        public override string Name
        {
            get { return DataModel.PublicationName; }
            set { DataModel.PublicationName = value; }
        }

        /// <summary>
        /// The model of the row; the options are read again from it.
        /// </summary>
        public IpubPublication Data2Object(DataRow row)
        {
            DataModel = row.ConvertToModel<IpubPublication>();
            _pubOptions = null;
            _printerOptions = null;
            return DataModel;
        }

        public void Db2Object(DataRow row, bool coreColumnOnly)
        {
            if (!coreColumnOnly)
            {
                Data2Object(row);
                return;
            }
            DataModel = new IpubPublication
            {
                PublicationKey = Convert.ToInt64(row["PublicationKey"]),
                PublicationName = Convert.ToString(row["PublicationName"]),
                PublicationTypeKey = row.Table.Columns.Contains("PublicationTypeKey") && !row.IsNull("PublicationTypeKey") ? Convert.ToInt64(row["PublicationTypeKey"]) : (long?)null
            };
        }

        /// <summary>
        /// Writes the options, the keys of the type, master page, cover pages and tab into the model
        /// before a save.
        /// </summary>
        protected virtual void Object2Db()
        {
            if (_pubOptions != null)
                DataModel.Options = _pubOptions.GetOptionsXml();
            if (_printerOptions != null)
                DataModel.PrinterOptions = _printerOptions.GetOptionsXml();
            if (PublicationType != null)
                DataModel.PublicationTypeKey = PublicationType.ID;
            DataModel.MasterPageKey = MasterPage?.ID;
            DataModel.CoverPageKey = CoverPage?.ID;
            DataModel.NodeCoverPageKey = DefaultNodeCoverPage == null ? null : (int)DefaultNodeCoverPage.ID;
            DataModel.TabKey = Tab?.ID;
            DataModel.IsDeleted = DataModel.IsDeleted ?? 0;
        }

        public void InsertDb()
        {
            Object2Db();
            ID = DBPublicationRepository.AddNew(DataModel) ?? 0L;
        }

        public void UpdateDb()
        {
            Object2Db();
            DBPublicationRepository.Update(DataModel);
        }

        public void DeleteDb()
        {
            DBPublicationRepository.Delete(ID);
        }

        #endregion

        #region Properties

        public string GroupName
        {
            get { return PublicationType?.Name; }
        }

        public bool IsTemplate
        {
            get { return PublicationType == null && DataModel.PublicationTypeKey == null; }
        }

        public string OutPutLocation
        {
            get { return DataModel.OutPutLocation; }
            set { DataModel.OutPutLocation = value; }
        }

        public string TableLocation
        {
            get { return DataModel.TocLocation; }
            set { DataModel.TocLocation = value; }
        }

        public int VolumeSize
        {
            get { return (int)(DataModel.VolumeSize ?? 0L); }
            set { DataModel.VolumeSize = value; }
        }

        public string PaperSize
        {
            get { return DataModel.PaperSize; }
            set { DataModel.PaperSize = value; }
        }

        public string XrefFont
        {
            get { return DataModel.XRefFont; }
            set { DataModel.XRefFont = value; }
        }

        public string XrefFormatString
        {
            get { return DataModel.XRefFormatString; }
            set { DataModel.XRefFormatString = value; }
        }

        public string XrefPattern
        {
            get { return DataModel.XRefPattern; }
            set { DataModel.XRefPattern = value; }
        }

        public string XrefMargin
        {
            get { return DataModel.XRefMargin; }
            set { DataModel.XRefMargin = value; }
        }

        public IPubNode RootNode { get; set; }
        public IPublicationType PublicationType { get; set; }
        public IList<IMetaDataEntry> IchMetaDataEntries { get; set; } = new List<IMetaDataEntry>();
        public IList<IMetaDataEntry> RegionalMetaDataEntries { get; set; } = new List<IMetaDataEntry>();
        public SortedList Volumes { get; set; } = new VolumeCollection();
        public CollectionBase Tables { get; set; } = new TableCollection();
        public bool CompletelyLoaded { get; set; }
        public ICoverPage CoverPage { get; set; }
        public ICoverPage DefaultNodeCoverPage { get; set; }
        public DateTime CreationDate { get; set; }
        public IPrivileges Privileges { get; set; }
        public bool ScaleDownForMasterPage { get; set; }
        public IMasterPage MasterPage { get; set; }
        public ITab Tab { get; set; }

        /// <summary>
        /// Read from the options of the model on first use.
        /// </summary>
        public IPubOptions PubOptions
        {
            get
            {
                if (_pubOptions == null && GetPubOptionsService != null)
                {
                    _pubOptions = GetPubOptionsService();
                    _pubOptions.InitializeOptions(DataModel.Options);
                }
                return _pubOptions;
            }
            set { _pubOptions = value; }
        }

        public IPrinterOptions PrinterOptions
        {
            get
            {
                if (_printerOptions == null && GetPrinterOptionsService != null)
                {
                    _printerOptions = GetPrinterOptionsService();
                    _printerOptions.InitializeOptions(DataModel.PrinterOptions);
                }
                return _printerOptions;
            }
            set { _printerOptions = value; }
        }

        public string Region { get { return PubOptions?.Region; } }
        public string DtdVersion { get { return PubOptions?.DTDVersion; } }
        public string IchVersion { get { return PubOptions?.IchVersion; } }
        public OutputType OutputType { get { return PubOptions?.OutputType ?? OutputType.Volume; } }
        public bool IsHybrid { get { return OutputType == OutputType.Hybrid || OutputType == OutputType.HybridOutput; } }
        public bool IsVolumized { get { return Volumes != null && Volumes.Count > 1; } }

        public int ModuleNodeCount
        {
            get { return RootChildren.Count(n => n.IsModule); }
        }

        public IPubNode OverallTableNode
        {
            get { return GetTableNodesWithType(TableType.Overall).FirstOrDefault(); }
        }

        private IEnumerable<IPubNode> RootChildren
        {
            get { return RootNode?.ChildNodes == null ? Enumerable.Empty<IPubNode>() : RootNode.ChildNodes.Values.Cast<IPubNode>(); }
        }

        /// <summary>
        /// Every node below the root, in document order.
        /// </summary>
        private IEnumerable<IPubNode> AllNodes
        {
            get
            {
                for (IPubNode node = RootNode?.NextNode; node != null; node = node.NextNode)
                    yield return node;
            }
        }

        #endregion

        #region Paper and cross reference font

        /// <summary>
        /// The paper size reads "width X height unit", e.g. "8.5 X 11 in" or "21 X 29,7 cm".
        /// </summary>
        private string[] PaperParts
        {
            get { return (PaperSize ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries); }
        }

        private double PaperPart(int index)
        {
            string[] parts = PaperParts;
            double value;
            return parts.Length > index && double.TryParse(parts[index].Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0d;
        }

        public double PaperWidth { get { return PaperPart(0); } }
        public double PaperHeight { get { return PaperPart(2); } }
        public string PaperUnit { get { return PaperParts.Length > 3 ? PaperParts[3] : string.Empty; } }

        /// <summary>
        /// A4 sizes are metric, letter sizes US, any other size custom.
        /// </summary>
        public PaperSizeType PaperSizeType
        {
            get
            {
                double width = PaperUnit == "cm" ? PaperWidth / 2.54 : PaperWidth;
                if (Math.Abs(width - 8.27) < 0.02)
                    return PaperSizeType.Metric;
                if (Math.Abs(width - 8.5) < 0.02)
                    return PaperSizeType.US;
                return PaperSizeType.Custom;
            }
        }

        /// <summary>
        /// The cross reference font reads "family, size" followed by Bold and Italic as set, e.g.
        /// "Arial, 10BoldItalic".
        /// </summary>
        private string XrefFontStyle
        {
            get
            {
                int comma = (XrefFont ?? string.Empty).IndexOf(',');
                return comma < 0 ? string.Empty : XrefFont.Substring(comma + 1).Trim();
            }
        }

        public bool XrefFontIsBold { get { return XrefFontStyle.IndexOf("Bold", StringComparison.OrdinalIgnoreCase) >= 0; } }
        public bool XrefFontIsItalic { get { return XrefFontStyle.IndexOf("Italic", StringComparison.OrdinalIgnoreCase) >= 0; } }

        public string XrefFontFamily
        {
            get { return string.IsNullOrEmpty(XrefFont) ? null : XrefFont.Split(',')[0].Trim(); }
        }

        public string XrefFontSize
        {
            get
            {
                string size = new string(XrefFontStyle.TakeWhile(c => char.IsDigit(c) || c == '.' || c == ',').ToArray());
                return size.Length == 0 ? null : size;
            }
        }

        #endregion

        #region Open and lists

        public IPublication Open(long pubId, IUser user = null)
        {
            DataSet ds = DBPublicationRepository.LoadPublication(pubId);
            IPublication publication = GetPublicationFactory().Open(ds, user);
            if (publication != null)
                publication.CompletelyLoaded = true;
            return publication;
        }

        /// <summary>
        /// The publication's own row only (core columns, no nodes, volumes or options), or null.
        /// </summary>
        public IPublication GetInforPublicationSimple(long pubId)
        {
            return ToPublications(DBPublicationRepository.LoadPublication(pubId), true, null).Cast<IPublication>().FirstOrDefault();
        }

        /// <summary>
        /// The categories, products and publication types of the explorer rows, each linked to the
        /// one above it.
        /// </summary>
        public void CreatePubObjectTree(DataTable dt, out CollectionBase ctgs, out CollectionBase products, out CollectionBase pubTypes)
        {
            CategoryCollection categories = new CategoryCollection();
            ProductCollection productList = new ProductCollection();
            PublicationTypeCollection typeList = new PublicationTypeCollection();
            Dictionary<long, ICategory> categoryByKey = new Dictionary<long, ICategory>();
            Dictionary<long, IProduct> productByKey = new Dictionary<long, IProduct>();
            DataRow[] rows = dt.Select("IsDeleted = 0", "Type desc");

            foreach (DataRow row in rows.Where(r => Convert.ToInt32(r["Type"]) == (int)PubExplorerType.Category))
            {
                ICategory category = CreateCategory();
                category.Data2Object(row);
                categoryByKey[category.ID] = category;
                categories.Add(category);
            }
            foreach (DataRow row in rows.Where(r => Convert.ToInt32(r["Type"]) == (int)PubExplorerType.Product))
            {
                IProduct product = CreateProduct();
                product.Data2Object(row);
                ICategory category;
                product.Category = categoryByKey.TryGetValue(Convert.ToInt64(row["ParentObjectKey"]), out category) ? category : null;
                productByKey[product.ID] = product;
                productList.Add(product);
            }
            foreach (DataRow row in rows.Where(r => Convert.ToInt32(r["Type"]) == (int)PubExplorerType.PublicationType || Convert.ToInt32(r["Type"]) == (int)PubExplorerType.Publication_Type))
            {
                IPublicationType pubType = CreatePublicationType();
                pubType.Data2Object(row);
                IProduct product;
                pubType.Product = productByKey.TryGetValue(Convert.ToInt64(row["ParentObjectKey"]), out product) ? product : null;
                typeList.Add(pubType);
            }

            ctgs = categories;
            products = productList;
            pubTypes = typeList;
        }

        public CollectionBase GetPublications(bool includeDeleted, out CollectionBase ctgs, out CollectionBase products, out CollectionBase pubTypes, bool coreColumnOnly = false, bool ignorePrivilege = false)
        {
            CreatePubObjectTree(GetDBExplorerRepository().RetrieveAll().Tables["ipub_explorer"], out ctgs, out products, out pubTypes);
            PublicationCollection publications = ToPublications(DBPublicationRepository.GetPublications(coreColumnOnly, includeDeleted), coreColumnOnly, pubTypes);
            if (!ignorePrivilege)
            {
                IDictionary<long, IPrivileges> granted = GrantedPrivileges();
                foreach (IPublication publication in publications)
                {
                    IPrivileges privileges;
                    publication.Privileges = granted.TryGetValue(publication.ID, out privileges) ? privileges : new Privileges(typeof(AccessPrivileges), 0L);
                }
            }
            return publications;
        }

        /// <summary>
        /// All publications with full privilege, else only those the user is granted.
        /// </summary>
        public CollectionBase GetPublicationsOptimize(bool includeDeleted, bool hasFullPrivilege, bool coreColumnOnly = false, bool ignorePrivilege = false)
        {
            CollectionBase ctgs, products, pubTypes;
            PublicationCollection all = (PublicationCollection)GetPublications(includeDeleted, out ctgs, out products, out pubTypes, coreColumnOnly, ignorePrivilege || hasFullPrivilege);
            if (hasFullPrivilege || ignorePrivilege)
                return all;
            PublicationCollection granted = new PublicationCollection();
            foreach (IPublication publication in all)
            {
                if (publication.Privileges.GetPrivilege(AccessPrivileges.Browse))
                    granted.Add(publication);
            }
            return granted;
        }

        public CollectionBase GetTemplates(bool includeDeleted, bool coreColumnOnly = false)
        {
            return ToPublications(DBPublicationRepository.GetTemplates(coreColumnOnly, includeDeleted), coreColumnOnly, null);
        }

        public CollectionBase GetAllTemplatesAndPublications(bool includeDeleted, out CollectionBase ctgs, out CollectionBase products, out CollectionBase pubTypes, bool coreColumnOnly)
        {
            PublicationCollection all = (PublicationCollection)GetPublications(includeDeleted, out ctgs, out products, out pubTypes, coreColumnOnly, true);
            foreach (IPublication template in GetTemplates(includeDeleted, coreColumnOnly))
                all.Add(template);
            return all;
        }

        private PublicationCollection ToPublications(DataSet ds, bool coreColumnOnly, CollectionBase pubTypes)
        {
            PublicationCollection publications = new PublicationCollection();
            if (ds == null || ds.Tables.Count == 0)
                return publications;
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                IPublication publication = CreatePublication();
                publication.Db2Object(row, coreColumnOnly);
                if (pubTypes != null && publication.DataModel.PublicationTypeKey != null)
                    publication.PublicationType = pubTypes.Cast<IPublicationType>().FirstOrDefault(t => t.ID == publication.DataModel.PublicationTypeKey);
                publications.Add(publication);
            }
            return publications;
        }

        /// <summary>
        /// The rights of the logged-in user on the publications it is granted, by key.
        /// </summary>
        private IDictionary<long, IPrivileges> GrantedPrivileges()
        {
            Dictionary<long, IPrivileges> result = new Dictionary<long, IPrivileges>();
            IUser user = LoginService?.User;
            if (user == null)
                return result;
            foreach (IGrantedPublications granted in GetGrantedPublications().GetGrantedPublications(user, true, true))
                result[granted.Publication.ID] = granted.Privileges;
            return result;
        }

        public bool PublicationExists(string pubName, IPublicationType pubType)
        {
            return DBPublicationRepository.IsPublicationExist(pubType?.ID ?? 0L, pubName);
        }

        public bool TemplateExists(string templateName)
        {
            return GetTemplates(false, true).Cast<IPublication>().Any(t => string.Equals(t.Name, templateName, StringComparison.OrdinalIgnoreCase));
        }

        private DataRow GetSimpleRow(long pubKey)
        {
            DataSet ds = DBPublicationRepository.GetSimplePublicationbyPubKey(pubKey);
            return ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 ? ds.Tables[0].Rows[0] : null;
        }

        public bool IsPublicationTemplate(long pubKey)
        {
            DataRow row = GetSimpleRow(pubKey);
            return row != null && row.IsNull("PublicationTypeKey");
        }

        public IPubOptions GetPublicationOptions(long publicationKey)
        {
            DataRow row = GetSimpleRow(publicationKey);
            if (row == null)
                return null;
            IPubOptions options = GetPubOptionsService();
            options.InitializeOptions(row.IsNull("Options") ? null : Convert.ToString(row["Options"]));
            return options;
        }

        public bool DeletePubication(long key)
        {
            return (DBPublicationRepository.Delete(key) ?? 0L) > 0L;
        }

        public bool UpdatePublicationName(long iD, string name)
        {
            DataRow row = GetSimpleRow(iD);
            if (row == null)
                return false;
            long? typeKey = row.IsNull("PublicationTypeKey") ? (long?)null : Convert.ToInt64(row["PublicationTypeKey"]);
            return (DBPublicationRepository.UpdateBy3Param(iD, name, typeKey) ?? 0L) > 0L;
        }

        public void DeleteVolumesDb()
        {
            foreach (IVolume volume in Volumes.Values)
                volume.DeleteDb();
        }

        public string GetFullPubPath()
        {
            IProduct product = PublicationType?.Product;
            return string.Join("\\", new[] { product?.Category?.Name, product?.Name, PublicationType?.Name, Name }.Where(s => !string.IsNullOrEmpty(s)));
        }

        #endregion

        #region Privileges

        public IPrivileges GetPrivileges(IUser user)
        {
            return GetGrantedPublications().GetGrantedPrivilege(user, this, false) ?? new Privileges(typeof(AccessPrivileges), 0L);
        }

        public IPrivileges GetPrivileges(DataSet dsPriv, IPublication pub)
        {
            return GetGrantedPublications().GetGrantedPrivilege(dsPriv, LoginService.User, pub) ?? new Privileges(typeof(AccessPrivileges), 0L);
        }

        public void LoadPrivileges()
        {
            Privileges = GetPrivileges(LoginService.User);
        }

        public bool HasPrivilege(AccessPrivileges pubAccessPriv)
        {
            return Privileges != null && Privileges.GetPrivilege(pubAccessPriv);
        }

        /// <summary>
        /// Loads the rights of the logged-in user; true when they hold any of the read, modify and delete access (Browse).
        /// </summary>
        public bool GetPrivilegesForPublication()
        {
            LoadPrivileges();
            return HasPrivilege(AccessPrivileges.Browse);
        }

        /// <summary>
        /// Whether the logged-in user may manage publication templates (Publisher product).
        /// </summary>
        public bool IsHasTemplateManagerPrivilege()
        {
            IUser user = LoginService?.User;
            IProducts product = GetProductsService?.Invoke()?.GetProductByName(TrsProducts.Publisher.ToString());
            if (user == null || product == null)
                return false;
            IPrivileges privileges = user.GetCombinedPrivileges("DEFAULT", "", product.ID);
            return privileges != null && privileges.GetPrivilege(AdminPrivileges.PubTemplateManager);
        }

        #endregion

        #region Properties and custom variables

        /// <summary>
        /// The key below the publication's property (e.g. "PubOptions\Status"); null when there is none.
        /// </summary>
        public IProperty GetProperties(string subKey)
        {
            if (_properties == null && DataModel.PropertyKey != null)
                _properties = GetPropertyService().Open("Publication", new SqlInt64(DataModel.PropertyKey.Value));
            return _properties?.OpenSubKey(subKey?.Replace('\\', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// The key of the publication's property, made (with the property) when missing.
        /// </summary>
        private IProperty GetOrCreateProperties(string subKey)
        {
            IProperty key = GetProperties(subKey);
            if (key != null)
                return key;
            if (_properties == null)
                _properties = ((Property)GetPropertyService()).Create("Publication");
            return _properties.CreateSubKey(subKey.Replace('\\', Path.DirectorySeparatorChar));
        }

        private void SaveProperties()
        {
            _properties.Save();
            if (DataModel.PropertyKey != _properties.ID && ID > 0L)
            {
                DataModel.PropertyKey = _properties.ID;
                UpdateDb();
            }
        }

        public string PublicationStatus
        {
            get
            {
                if (_publicationStatus == null)
                    _publicationStatus = Convert.ToString(GetProperties("PubOptions")?.GetValue("Status", string.Empty) ?? string.Empty);
                return _publicationStatus;
            }
            set
            {
                _publicationStatus = value;
                GetOrCreateProperties("PubOptions").SetValue("Status", value ?? string.Empty);
                SaveProperties();
            }
        }

        public SortedList CustomVars
        {
            get
            {
                if (_customVars == null)
                    ResetCustomVars();
                return _customVars;
            }
            set { _customVars = value; }
        }

        /// <summary>
        /// Stores the custom variables as the values of "PubOptions\CustomVariables".
        /// </summary>
        public void UpdateCustomVars()
        {
            IProperty key = GetOrCreateProperties("PubOptions\\CustomVariables");
            foreach (string name in key.GetValueNames())
            {
                if (!CustomVars.ContainsKey(name))
                    key.DeleteValue(name);
            }
            foreach (DictionaryEntry entry in CustomVars)
                key.SetValue(Convert.ToString(entry.Key), Convert.ToString(entry.Value));
            SaveProperties();
        }

        /// <summary>
        /// Reads the custom variables again from the stored ones.
        /// </summary>
        public void ResetCustomVars()
        {
            _customVars = new SortedList();
            IProperty key = GetProperties("PubOptions\\CustomVariables");
            if (key == null)
                return;
            foreach (string name in key.GetValueNames())
                _customVars[name] = key.GetValue(name);
        }

        /// <summary>
        /// The regional entry "Admin" at the top of the metadata, added (and stored) when missing.
        /// </summary>
        public IMetaDataEntry GetOrCreateAdminEntry()
        {
            IMetaDataEntry entry = RegionalMetaDataEntries.FirstOrDefault(e => e.ParentEntry == null && e.Name == "Admin");
            if (entry != null)
                return entry;
            entry = CreateMetaDataEntry();
            entry.Name = "Admin";
            entry.Category = PublicationMetadataCategory.REGIONAL;
            entry.Publication = this;
            entry.SortOrder = RegionalMetaDataEntries.Count == 0 ? 1d : RegionalMetaDataEntries.Max(e => e.SortOrder) + 1d;
            entry.InsertDb();
            RegionalMetaDataEntries.Add(entry);
            return entry;
        }

        #endregion

        #region Nodes and tables

        private IEnumerable<ITableNode> GetTableNodesWithType(TableType type)
        {
            return AllNodes.OfType<ITableNode>().Where(t => t.TableType == type);
        }

        public ITableNode[] GetTableNodesWithTypes(TableType type, TableContentType conType)
        {
            return GetTableNodesWithType(type).Where(t => t.ContentType == conType).ToArray();
        }

        public ITableNode[] GetAllTableNodes()
        {
            return AllNodes.OfType<ITableNode>().ToArray();
        }

        /// <summary>
        /// The table nodes a regeneration may change: those outside locked or grouped volumes.
        /// </summary>
        public ITableNode[] GetTableNodes()
        {
            return AllNodes.OfType<ITableNode>().Where(t => t.Volume == null || !t.Volume.IsLockedOrGrouped).ToArray();
        }

        public IOutlineNode GetLastModuleNode()
        {
            return RootChildren.LastOrDefault(n => n.IsModule) as IOutlineNode;
        }

        public void RecreateAllTablesAndCoverPages()
        {
            foreach (IVolume volume in Volumes.Values.Cast<IVolume>().Where(v => !v.IsLockedOrGrouped).ToList())
                volume.DeleteVolumeTable(true, false);
            ITableNode tableNodeService = GetTableNodeService();
            tableNodeService.CreateAllVolumeTableNodes(this, false);
            tableNodeService.CreateAllOverallTableNodes(this, false);
            foreach (IVolume volume in Volumes.Values.Cast<IVolume>().Where(v => !v.IsLockedOrGrouped))
                volume.CreateCoverNode();
        }

        public void RecreateMissingTablesAndCoverPages()
        {
            ITableNode tableNodeService = GetTableNodeService();
            tableNodeService.CreateAllVolumeTableNodes(this, true);
            tableNodeService.CreateAllOverallTableNodes(this, true);
            foreach (IVolume volume in Volumes.Values.Cast<IVolume>().Where(v => v.CoverNode == null && !v.IsLockedOrGrouped))
                volume.CreateCoverNode();
        }

        /// <summary>
        /// Checks what publishing needs: a name, a node tree, a volume, a volume size when
        /// volumized, and a document on every document node.
        /// </summary>
        public void Validate()
        {
            List<string> errors = new List<string>();
            if (string.IsNullOrWhiteSpace(Name))
                errors.Add("The publication has no name.");
            if (RootNode == null)
                errors.Add("The publication has no node tree.");
            if (Volumes == null || Volumes.Count == 0)
                errors.Add("The publication has no volume.");
            if (IsVolumized && VolumeSize <= 0)
                errors.Add("The publication is volumized without a volume size.");
            foreach (IPubNode node in AllNodes.Where(n => n is IDocumentNode && n.Document == null))
                errors.Add(string.Format("The node [{0}] has no document.", node.GetNodePath(true)));
            if (errors.Count > 0)
                throw new TrsException(string.Join(Environment.NewLine, errors));
        }

        /// <summary>
        /// Breaks the publication into volumes of about VolumeSize pages: breaks that are not locked,
        /// grouped or (when kept) user created go; then a node of one of the levels starts a new
        /// volume where the current one would pass VolumeSize plus the threshold. The volumes are
        /// renamed by the volume format (locked ones only when asked), and empty ones go unless
        /// allowed.
        /// </summary>
        public void Volumize(ArrayList levels, bool doNotDiscardUserCreated, bool autoVolumeBreakUserCreated, bool renameLockedVolumes, bool allowEmptyVolumes)
        {
            VolumeCollection volumes = (VolumeCollection)Volumes;
            IVolume previous = null;
            foreach (IVolume volume in volumes.Values.Cast<IVolume>().ToList())
            {
                bool keep = previous == null || volume.IsLockedOrGrouped || (doNotDiscardUserCreated && volume.IsUserCreated);
                if (keep)
                {
                    previous = volume;
                    continue;
                }
                foreach (IPubNode node in AllNodes.Where(n => n.Volume == volume).ToList())
                {
                    node.Volume = previous;
                    node.IsStartOfVolume = false;
                    node.UpdateDb(false);
                }
                volumes.Remove(volume.SortOrder);
                volume.DeleteDb();
            }

            int limit = VolumeSize + (PubOptions?.Threshold ?? 0);
            int pages = 0;
            foreach (IPubNode node in AllNodes.ToList())
            {
                HandleProcessCancellation();
                if (node.IsStartOfVolume)
                    pages = 0;
                else if (VolumeSize > 0 && pages > 0 && levels.Contains(node.Level) && !node.Volume.IsLockedOrGrouped && pages + node.PageCount > limit)
                {
                    node.StartNewVolume(autoVolumeBreakUserCreated);
                    pages = 0;
                }
                pages += node.PageCount;
            }

            foreach (IVolume volume in volumes.Values.Cast<IVolume>().ToList())
            {
                if (!allowEmptyVolumes && volume.NodesCount == 0 && volumes.Count > 1)
                {
                    volumes.Remove(volume.SortOrder);
                    volume.DeleteDb();
                    continue;
                }
                if ((!volume.IsLocked || renameLockedVolumes) && volume.SetNameUsingFormatString(PubOptions?.VolumeFormat))
                    volume.UpdateDb();
            }
        }

        #endregion

        #region IWorkerProcessHelper

        public IWorkerProcess AttachedWorkerProcess { get; private set; }

        public void AttachWorkerProcess(IWorkerProcess proc)
        {
            AttachedWorkerProcess = proc;
        }

        public void DetachWorkerProcess()
        {
            AttachedWorkerProcess = null;
        }

        public void HandleProcessCancellation()
        {
            AttachedWorkerProcess?.CheckCancellationFlag();
        }

        public void SetProcessCancellable(bool isCancellable, bool showMessage)
        {
            AttachedWorkerProcess?.SetCancellable(isCancellable, showMessage);
        }

        #endregion

        /// <summary>
        /// Publications sort by name.
        /// </summary>
        public int CompareTo(object obj)
        {
            return string.Compare(Name, (obj as IPublication)?.Name, StringComparison.CurrentCultureIgnoreCase);
        }

        public override void Dispose()
        {
            _dbPublicationRepository?.Dispose();
            _dbPublicationRepository = null;
            Privileges?.Dispose();
        }
    }
}

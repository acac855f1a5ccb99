using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Attributes;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.WCF.DMS.Domain;
using DocumentType = VELTATIA.TRS.WCF.DMS.Domain.DocumentType;
using VELTATIA.TRS.Common.Data.Logic;
using Unity;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Data.Domain;


namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Implements the <see cref="IAttributeMapping"/> interface to provide logic for attribute mapping operations.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AttributeMapping : NameObject, IAttributeMapping
    {
        /// <summary>
        /// The logger is named after the declaring type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private IServiceHelper _serviceHelper;
        /// <summary>
        /// ServiceHelper Property
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Service Helper Property
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            get
            {
                // The helper is resolved lazily and then reused; if no factory was injected, this
                // returns null.
                if (_serviceHelper is null && GetServiceHelper is not null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        /// <summary>
        /// CreateFormattedAttributeManager property
        /// </summary>
        [Dependency]
        public Func<FormattedAttributeManager> CreateFormattedAttributeManager { get; set; }

        /// <summary>
        /// The repository is cached after the first resolve, like the service helper.
        /// </summary>
        private IDBAttrMappingRepository _dbAttrValueMapping;
        /// <summary>
        /// GetDBAttrMappingRepository property
        /// </summary>
        [Dependency]
        public Func<IDBAttrMappingRepository> GetDBAttrMappingRepository { get; set; }

        /// <summary>
        /// DB property
        /// </summary>
        protected IDBAttrMappingRepository DBAttrMappingRepository
        {
            get
            {
                if (_dbAttrValueMapping is null && GetDBAttrMappingRepository is not null)
                {
                    _dbAttrValueMapping = GetDBAttrMappingRepository();
                }
                return _dbAttrValueMapping;
            }
        }

        /// <summary>
        /// CreateAttributeMapping property
        /// </summary>
        [Dependency]
        public Func<IAttributeMapping> CreateAttributeMapping { get; set; }

        /// <summary>
        /// GetAttributeValueMapping property
        /// </summary>
        [Dependency]
        public Func<IAttributeValueMapping> GetAttributeValueMapping { get; set; }

        private IAttributeValueMapping _attrValueMapping;
        /// <summary>
        /// ValueMapping property
        /// </summary>
        protected IAttributeValueMapping AttrValueMapping
        {
            get
            {
                // The value mapping is resolved once and cached; it stays null while no factory is
                // injected.
                if (_attrValueMapping is null && GetAttributeValueMapping is not null)
                {
                    _attrValueMapping = GetAttributeValueMapping();
                }
                return _attrValueMapping;
            }
        }
        /// <summary>
        /// ID property of the attribute
        /// </summary>
        public override long ID
        {
            // ID is stored as the model's MapKey, so setting ID also changes the key that DeleteDb
            // uses.
            get => DataModel.MapKey;
            set => DataModel.MapKey = value;
        }

        /// <summary>
        /// Type of the document associated with the attribute
        /// </summary>
        public DocumentType DocumentType
        {
            get
            {
                // A null or empty DocType yields null instead of a DocumentType.
                if (DataModel.DocType.IsNullOrEmpty(true))
                {
                    return null;
                }
                // Each read builds a new DocumentType, so two reads return distinct objects.
                return new DocumentType(DataModel.DocType);
            }
        }

        /// <summary>
        /// Attribute Mapping model object
        /// </summary>
        public VelvovoAttrmapping DataModel { get; set; } = new VelvovoAttrmapping();

        /// <summary>
        /// Value Mapping list
        /// </summary>
        public CollectionBase ValueMappingList { get; set; } = new AttributeValueMappingCollection();

        /// <summary>
        /// Constructor for AttributeMapping object
        /// </summary>
        public AttributeMapping()
        {
            
        }
        #region DB Method

        /// <summary>
        /// Insert Attribute Mapping in DB
        /// </summary>
        public void InsertDb()
        {
            // A null result from AddNew is stored as ID 0.
            ID = DBAttrMappingRepository.AddNew(DataModel)??0;
        }

        /// <summary>
        /// Delete Attribute Mapping from DB
        /// </summary>
        public void DeleteDb()
        {
            // The delete uses MapKey, which is the same value as ID.
            DBAttrMappingRepository.Delete(DataModel.MapKey);
        }

        /// <summary>
        /// Update Attribute Mapping from DB
        /// </summary>
        public void UpdateDb()
        {
            DBAttrMappingRepository.Update(DataModel);
        }

        /// <summary>
        /// Convert row into AttributeMapping model
        /// </summary>
        /// <param name="row"><see cref="DataRow"/></param>
        /// <returns>Returns VelvovoAttrmapping</returns>
        public VelvovoAttrmapping Data2Object(DataRow row)
        {
            try
            {
                return row.ConvertToModel<VelvovoAttrmapping>();
            }
            catch (Exception ex)
            {
                // A failed conversion is logged and returns null instead of throwing, so the
                // caller gets no model for that row.
                Log.Error("Data2Object throws exception", ex);

                return null;
            }
        }

        /// <summary>
        /// Get all the attribute mapping
        /// </summary>
        /// <param name="product">DralevoProducts</param>
        /// <returns>Returns AttributeMappingCollection<![CDATA[<AttributeMapping>]]></returns>
        public virtual CollectionBase GetAttributeMappingList(TrsProducts? product = null)
        {
            DataSet ds = DBAttrMappingRepository.GetAllAttributeMappings();
            AttributeMappingCollection attrMappingCollection = new AttributeMappingCollection();

            // A null dataset or an empty velvovo_attrmapping table returns an empty collection, never
            // null.
            if ((ds?.Tables?["velvovo_attrmapping"].Rows.Count ?? 0) == 0)
                return attrMappingCollection;
            
            // Get the attribute mapping
            var attrMappingTable = ds.Tables?["velvovo_attrmapping"];

            // Get the attribute value mapping
            var attrValueMappingTable = ds.Tables?["velvovo_attrvaluemapping"];
            // Value mappings are optional; without them each mapping keeps its default empty
            // ValueMappingList.
            var hasValueMapping = attrValueMappingTable is not null && attrValueMappingTable.Rows.Count > 0;

            if (hasValueMapping)
            {
                // FindRows searches on the view's sort key, so this sort must be set before any
                // FindRows call.
                attrValueMappingTable.DefaultView.Sort = "mapkey";
            }
            
            foreach (DataRow r in attrMappingTable.Rows)
            {
                // A fresh instance from the factory is created for each row, so it carries its
                // injected dependencies.
                IAttributeMapping toAdd = this.CreateAttributeMapping();
                toAdd.DataModel = toAdd.Data2Object(r);

                // ProductKey is one-based and the enum value zero-based: ProductKey 3 matches the
                // enum member whose value is 2. A null product keeps every row.
                if (product.HasValue && (int)product.Value != toAdd.DataModel.ProductKey - 1)
                    continue;

                // Add value mapping to it, if there is any
                if (hasValueMapping)
                {
                    // One mapping can own several value-mapping rows with the same mapkey.
                    var foundRows = attrValueMappingTable.DefaultView.FindRows(toAdd.DataModel.MapKey);

                    if (foundRows.Any())
                    {

                        AttributeValueMappingCollection valueMappings = new AttributeValueMappingCollection();

                        foreach (var row in foundRows)
                        {
                            IAttributeValueMapping tAdd = this.GetAttributeValueMapping();
                            tAdd.DataModel = tAdd.Data2Object(row.Row);
                            valueMappings.Add(tAdd);
                        }

                        // The list is replaced only when rows were found; otherwise the default
                        // empty collection stays.
                        toAdd.ValueMappingList = valueMappings;
                    }
                }

                attrMappingCollection.Add(toAdd);
            }
            return attrMappingCollection;
        }

        /// <summary>
        /// Get list of mapping attributes
        /// </summary>
        /// <param name="volume">Volume name</param>
        /// <returns>Collection of IAttributeMapping object</returns>
        public virtual CollectionBase GetAttributeMappingList(string volume)
        {
            DataSet ds = DBAttrMappingRepository.GetAttributeMappingsByVolume(volume);
            AttributeMappingCollection attrMappingCollection = new AttributeMappingCollection();

            // Only the first table of the result is read; a null or empty result gives an empty
            // collection.
            if ((ds?.Tables?[0].Rows.Count ?? 0) == 0)
                return attrMappingCollection;

            foreach (DataRow r in ds.Tables[0].Rows)
            {
                IAttributeMapping toAdd = this.CreateAttributeMapping();
                toAdd.DataModel = toAdd.Data2Object(r);
                // Value mappings are loaded with a separate call for each mapping row.
                toAdd.ValueMappingList = AttrValueMapping.GetAttributeValueMappingList(toAdd.DataModel.MapKey);
                attrMappingCollection.Add(toAdd);
            }
            return attrMappingCollection;
        }

        #endregion

        /// <summary>
        /// Get the value of an attribute, useful when an arguement needs to be composed on multiple attributes
        /// </summary>
        /// <param name="attributes">DMS attributes</param>
        /// <returns>The value</returns>
        public virtual IEnumerable<object> GetValue(IEnumerable<DmsAttributeInfo> attributes)
        {
            // Composes one value from several DMS attributes when a formatted attribute is defined
            // for DmsAttr; otherwise returns that attribute's raw values.
            DmsAttributeInfoHelper service = new DmsAttributeInfoHelper();

            FormattedAttributeManager FormattedAttributeManager = null;

            // If the login serivce is not null then get the login user service from that. Applicable for DB services where there will no login service.
            if (ServiceHelper.LoginService.Service is not null)
            {
                FormattedAttributeManager = CreateFormattedAttributeManager().GetManager(ServiceHelper.LoginService.Service);
            }
            else
            {
                // Otherwise get the manager by the name of the login user
                FormattedAttributeManager = CreateFormattedAttributeManager().GetManager(ServiceHelper.LoginService.User.Name);
            }

            var formattedAttr = FormattedAttributeManager.GetAttribute(DataModel.DmsAttr);
            // Without a formatted attribute, all values of DmsAttr are returned unchanged,
            // possibly more than one.
            if (formattedAttr is null)
            {
                return service.GetValues(attributes.ToArray(), DataModel.DmsAttr);
            }
            var args = new ArrayList();
            // Each argument's values are joined into one string and passed by position, e.g.
            // Format "{0}-{1}" with Arguments a and b gives a's joined values, a hyphen, then b's.
            foreach (string attrName in formattedAttr.Arguments)
            {
                var values = service.GetValues(attributes.ToArray(), attrName).ToArray();
                args.Add(service.Join(values));
            }
            // The result always holds one string; a placeholder index beyond the argument count
            // makes string.Format throw FormatException.
            return new[] { string.Format(formattedAttr.Format, args.ToArray()) };
        }

        /// <summary>
        /// Check if a formatted attribute is defined in the attribute mapping
        /// </summary>
        /// <param name="formattedAttributeName">Formatted attribute name</param>
        /// <returns>Returns True/False</returns>
        public virtual bool Contains(string formattedAttributeName)
        {
            // Every call reloads all mappings for all products from the database.
            CollectionBase attrMaps = GetAttributeMappingList();

            foreach (IAttributeMapping attrMap in attrMaps)
            {
                if (attrMap.DataModel.DmsAttr.Equals(formattedAttributeName, true, true, true))
                {
                    // The search stops at the first matching mapping.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Dispose unmanaged resources
        /// </summary>
        public override void Dispose()
        {
            // Only the factory is cleared; a value mapping already cached in _attrValueMapping
            // stays in use.
            GetAttributeValueMapping = null;
        }

    }
}

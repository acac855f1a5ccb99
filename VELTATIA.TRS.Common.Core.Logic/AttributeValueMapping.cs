using log4net;
using System;
using System.Collections;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Implements the <see cref="IAttributeValueMapping"/> interface: one DMS value mapped to a VELVOVO value
    /// under an attribute mapping (velvovo_attrvaluemapping).
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AttributeValueMapping : NameObject, IAttributeValueMapping
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IDBAttrValueMappingRepository _attrValueMappingRepository;
        /// <summary>
        /// GetDBAttrValueMappingRepository property
        /// </summary>
        [Dependency]
        public Func<IDBAttrValueMappingRepository> GetDBAttrValueMappingRepository { get; set; }

        /// <summary>
        /// Repository of the value mappings, resolved once and cached.
        /// </summary>
        public IDBAttrValueMappingRepository AttrValueMappingRepository
        {
            get
            {
                if (_attrValueMappingRepository is null && GetDBAttrValueMappingRepository is not null)
                {
                    _attrValueMappingRepository = GetDBAttrValueMappingRepository();
                }
                return _attrValueMappingRepository;
            }
        }

        /// <summary>
        /// Factory of new value mappings, one for each row read
        /// </summary>
        [Dependency]
        public Func<IAttributeValueMapping> CreateAttributeValueMapping { get; set; }

        /// <summary>
        /// ID property of the value mapping, stored as the model's ValueKey
        /// </summary>
        public override long ID
        {
            get => DataModel.ValueKey;
            set => DataModel.ValueKey = value;
        }

        /// <summary>
        /// Attribute value mapping model object
        /// </summary>
        public VelvovoAttrvaluemapping DataModel { get; set; } = new VelvovoAttrvaluemapping();

        #region DB Method

        /// <summary>
        /// Insert the value mapping in DB
        /// </summary>
        public void InsertDb()
        {
            ID = AttrValueMappingRepository.AddNew(DataModel) ?? 0;
        }

        /// <summary>
        /// Update the value mapping in DB
        /// </summary>
        public void UpdateDb()
        {
            AttrValueMappingRepository.Update(DataModel);
        }

        /// <summary>
        /// Delete the value mapping from DB
        /// </summary>
        public void DeleteDb()
        {
            AttrValueMappingRepository.Delete(DataModel.ValueKey);
        }

        /// <summary>
        /// Convert row into the value mapping model
        /// </summary>
        /// <param name="row"><see cref="DataRow"/></param>
        /// <returns>Returns VelvovoAttrvaluemapping, or null when the row does not convert</returns>
        public VelvovoAttrvaluemapping Data2Object(DataRow row)
        {
            try
            {
                return row.ConvertToModel<VelvovoAttrvaluemapping>();
            }
            catch (Exception ex)
            {
                Log.Error("Data2Object throws exception", ex);
                return null;
            }
        }

        /// <summary>
        /// All the value mappings
        /// </summary>
        public CollectionBase GetAttributeValueMappingList()
        {
            return ToCollection(AttrValueMappingRepository.GetAllAttributeValueMappings());
        }

        /// <summary>
        /// The value mappings of one attribute mapping
        /// </summary>
        /// <param name="mapKey">Key of the attribute mapping</param>
        public CollectionBase GetAttributeValueMappingList(long mapKey)
        {
            return ToCollection(AttrValueMappingRepository.GetAllAttributeMappingsByMapkey(mapKey));
        }

        #endregion

        /// <summary>
        /// One value mapping for each row of the first table; a null or empty result gives an empty collection.
        /// </summary>
        private AttributeValueMappingCollection ToCollection(DataSet ds)
        {
            var mappings = new AttributeValueMappingCollection();
            if ((ds?.Tables.Count ?? 0) == 0)
                return mappings;

            foreach (DataRow row in ds.Tables[0].Rows)
            {
                IAttributeValueMapping toAdd = CreateAttributeValueMapping();
                toAdd.DataModel = toAdd.Data2Object(row);
                mappings.Add(toAdd);
            }
            return mappings;
        }

        /// <summary>
        /// Dispose unmanaged resources
        /// </summary>
        public override void Dispose()
        {
            GetDBAttrValueMappingRepository = null;
            CreateAttributeValueMapping = null;
        }
    }
}

/*
 * Wraps one metadata record (name, value, node group key and sort order) around a domain data
 * model and saves it through a metadata repository. Every property reads and writes the DataModel
 * instance directly, so a model replaced by Data2Object or assigned from outside changes what the
 * properties return at once. The repository is resolved lazily from an injected factory on first
 * use. InsertDb, UpdateDb and DeleteDb then send the current DataModel or its key to that
 * repository. EctdMetadataCollection is a typed list of these records, filled by the submission
 * metadata queries.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Unity;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class EctdMetadata : IEctdMetadata
    {
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        private IServiceHelper _serviceHelper;
        /// <summary>
        /// Resolved from GetServiceHelper on first read and cached. It stays null when no factory
        /// was injected, and a factory that returns null is called again on the next read.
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

        [Dependency]
        public Func<IDBEctdMetaDataRepository> GetDBEctdMetaDataRepository { get; set; }
        private IDBEctdMetaDataRepository _dbEctdMetaDataRepository;
        /// <summary>
        /// Same lazy pattern as ServiceHelper. If no factory was injected, InsertDb, UpdateDb and
        /// DeleteDb get a NullReferenceException here.
        /// </summary>
        public IDBEctdMetaDataRepository DBEctdMetaDataRepository
        {
            get
            {
                if (_dbEctdMetaDataRepository == null && GetDBEctdMetaDataRepository != null)
                {
                    _dbEctdMetaDataRepository = GetDBEctdMetaDataRepository();
                }
                return _dbEctdMetaDataRepository;
            }
        }

        /// <summary>
        /// Holds the row last passed to Data2Object, and is null for records built in code rather
        /// than loaded from a query.
        /// </summary>
        private DataRow _dataRow;

        [Dependency]
        public Func<IEctdMetadata> CreateEctdMetadata { get; set; }

        #region IEctdMetadata

        public DataRow DataRow => _dataRow;

        public long? MetadataKey
        {
            get { return DataModel.MetadataKey; }
            // GetValueOrDefault stores a null key as 0, so through the model a cleared key cannot
            // be told apart from key 0.
            set { DataModel.MetadataKey = value.GetValueOrDefault(); }
        }

        public string MetadataName
        {
            get { return DataModel.MetadataName; }
            set { DataModel.MetadataName = value; }
        }

        public string MetadataValue
        {
            get { return DataModel.MetadataValue; }
            set { DataModel.MetadataValue = value; }
        }

        public long? NodeGroupKey
        {
            get { return DataModel.NodeGroupKey; }
            // As with MetadataKey, null is written to the model as 0.
            set { DataModel.NodeGroupKey = value.GetValueOrDefault(); }
        }

        public double? SortOrder
        {
            get { return DataModel.SortOrder; }
            // Null is written as 0.
            set { DataModel.SortOrder = value.GetValueOrDefault(); }
        }

        #endregion

        #region IWCFObject

        /// <summary>
        /// Starts as an empty model so the properties can be set before any load; Data2Object
        /// replaces this instance.
        /// </summary>
        public Common.Data.Domain.EctdMetadata DataModel { get; set; } = new Common.Data.Domain.EctdMetadata();

        #endregion
        #region IRepository
        public void InsertDb()
        {
            // The value returned by AddNew is written back as the key, so a later UpdateDb or
            // DeleteDb on this object addresses the inserted row.
            MetadataKey = DBEctdMetaDataRepository.AddNew(DataModel);
        }

        public void DeleteDb()
        {
            // Deletes by key only, so the key must first have been set by InsertDb, Data2Object or
            // the caller.
            DBEctdMetaDataRepository.Delete((long)MetadataKey);
        }

        public void UpdateDb()
        {
            DBEctdMetaDataRepository.Update(DataModel);
        }
        #endregion

        public Common.Data.Domain.EctdMetadata Data2Object(DataRow row)
        {
            _dataRow = row;
            // Keeps the source row for the DataRow property, then swaps in a new model built from
            // the row's columns and returns that same model.
            return DataModel = row.ConvertToModel<Common.Data.Domain.EctdMetadata>();
        }
    }

    #region EctdMetadataCollection
    /// <summary>
    /// Typed wrapper over the inner list of CollectionBase. Every member casts to or from
    /// IEctdMetadata, and IndexOf, Contains and Remove use Equals, which for EctdMetadata is
    /// reference equality.
    /// </summary>
    public class EctdMetadataCollection : System.Collections.CollectionBase
    {
        /// <summary>
        /// Define Indexer.
        /// </summary>
        /// <param name="index">int</param>
        /// <returns>IEctdMetadata</returns>
        public IEctdMetadata this[int index]
        {
            get
            {
                return (IEctdMetadata)List[index];
            }
            set
            {
                List[index] = value;
            }
        }

        /// <summary>
        /// Add method
        /// </summary>
        /// <param name="value">IEctdMetadata</param>
        /// <returns>int</returns>
        public int Add(IEctdMetadata value)
        {
            return List.Add(value);
        }

        /// <summary>
        /// Return the index.
        /// </summary>
        /// <param name="value">IEctdMetadata</param>
        /// <returns>int</returns>
        public int IndexOf(IEctdMetadata value)
        {
            return (List.IndexOf(value));
        }


        /// <summary>
        /// Get the first item.
        /// </summary>
        /// <returns>IEctdMetadata</returns>
        public IEctdMetadata GetFirst()
        {

            // Returns null instead of throwing when the collection is empty.
            return Count > 0 ? this[0] : null;
        }

        /// <summary>
        /// Get the last item.
        /// </summary>
        /// <returns>IEctdMetadata</returns>
        public IEctdMetadata GetLast()
        {
            // With three items this reads index 2, and it returns null when the collection is
            // empty.
            return Count > 0 ? this[Count - 1] : null;
        }

        /// <summary>
        /// Insert a new item to an index of the collection.
        /// </summary>
        /// <param name="index">int</param>
        /// <param name="value">IEctdMetadata</param>
        public void Insert(int index, IEctdMetadata value)
        {
            List.Insert(index, value);
        }

        /// <summary>
        /// Remove a item.
        /// </summary>
        /// <param name="value">IEctdMetadata</param>
        public void Remove(IEctdMetadata value)
        {
            List.Remove(value);
        }

        /// <summary>
        /// Check whether contains a IEctdMetadata.
        /// </summary>
        /// <param name="value">IEctdMetadata</param>
        /// <returns>bool</returns>
        public bool Contains(IEctdMetadata value)
        {
            return List.Contains(value);
        }
    }
    #endregion
}

using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Unity;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    /// <summary>
    /// Contains data for a Pub Explorer.
    /// </summary>
    public class PubExplorer : NameObject, IPubExplorer
    {
        #region Services to be injected
        /// <summary>
        /// Resolved on first use through the DBExplorerRepository property and kept for the life of
        /// this object.
        /// </summary>
        private IDBExplorerRepository _dbExplorerRepository;
        private ObjectCacheManager _cacheManager;
        #endregion
        /// <summary> Object is initialized with its model. </summary>
        public PubExplorer()
        {
            // DataModel is never null after construction, so ID and Name can be read or set
            // straight away.
            DataModel = new IpubExplorer();
        }
        #region IWCFObject Functions
        /// <summary> Model of the information for creating a pub explorer. </summary>
        public IpubExplorer DataModel { get; set; }
        /// <summary> Key of Pub Explorer. </summary>
        public override long ID
        {
            // ID and Name live only in DataModel, so replacing DataModel also replaces the key and
            // name this object reports.
            get { return DataModel.PubExplorerKey; }
            set { DataModel.PubExplorerKey = value; }
        }
        /// <summary> Name of Pub Explorer. </summary>
        public override string Name
        {
            get { return DataModel.Name; }
            set { DataModel.Name = value; }
        }

        /// <summary> Instantiates Pub Explorer. </summary>
        [Dependency]
        public Func<IPubExplorer> CreatePubExplorer { get; set; }
        /// <summary> Instantiates Db Explorer Repository. </summary>
        [Dependency]
        public Func<IDBExplorerRepository> GetDBExplorerRepository { get; set; }
        /// <summary> Db Explorer Repository. </summary>
        protected IDBExplorerRepository DBExplorerRepository
        {
            get
            {
                // The repository is created once, on first access. If no factory was injected this
                // returns null, and InsertDb would then fail with a NullReferenceException.
                if (_dbExplorerRepository == null && GetDBExplorerRepository != null)
                {
                    _dbExplorerRepository = GetDBExplorerRepository();
                }
                return _dbExplorerRepository;
            }
        }
        /// <summary> Instantiates cache manager </summary>
        [Dependency]
        public Func<ObjectCacheManager> GetObjectCacheManager { get; set; }
        /// <summary> Object Cache Manager used to store Pub Explorer </summary>
        protected ObjectCacheManager CacheManager
        {
            get
            {
                // Same lazy pattern as the repository: one cache manager per explorer, or null
                // when the factory was not injected.
                if (_cacheManager == null && GetObjectCacheManager != null)
                {
                    _cacheManager = GetObjectCacheManager();
                }
                return _cacheManager;
            }
        }
        /// <summary> Saves the Pub Explorer into the database and clears the cache manager </summary>
        public void InsertDb()
        {
            // The value returned by AddNew becomes the new key; Convert.ToInt64 throws if it is
            // not numeric and returns 0 for null.
            ID = Convert.ToInt64(DBExplorerRepository.AddNew(DataModel));
            // Every cache entry is cleared, not only explorer entries, so a stale list cannot
            // outlive the insert.
            CacheManager.ClearAll();
        }

        /// <summary>
        /// Maps a row onto a fresh model without touching this object's DataModel.
        /// </summary>
        public IpubExplorer Data2Object(System.Data.DataRow row)
        {
            return row.ConvertToModel<IpubExplorer>();
        }
        #endregion

    }
    /// <summary>
    /// Collection of Pub Explorer.
    /// </summary>
    public class PubExplorerCollection : CollectionBase
    {
        /// <summary>
        /// Gets the Pub Explorer object at a particular index in the collection.
        /// </summary>
        public IPubExplorer this[int index]
        {
            // The cast throws InvalidCastException if something other than an IPubExplorer was put
            // in through the untyped IList.
            get { return (IPubExplorer)List[index]; }
            set { List[index] = value; }
        }

        /// <summary>
        /// Adds a Pub Explorer object to the end of the collection.
        /// </summary>
        /// <param name="value">The Pub Explorer object to add to the collection.</param>
        /// <returns>Int32 - The position into which the new element was inserted.</returns>
        public int Add(IPubExplorer value)
        {
            return List.Add(value);
        }
        /// <summary>
        /// Determines the index of a specific Pub Explorer object in the collection.
        /// </summary>
        /// <param name="value">The Pub Explorer object for which the index is returned.</param>
        /// <returns>The zero-based index of the Pub Explorer object, or -1 if the object is not found</returns>
        public int IndexOf(IPubExplorer value)
        {
            return List.IndexOf(value);
        }
        /// <summary>
        /// Get the first in the list
        /// </summary>
        /// <returns>First in the list</returns>
        public IPubExplorer GetFirst()
        {
            // Returns null instead of throwing when the collection is empty; GetLast does the
            // same.
            if (Count > 0)
                return this[0];
            return null;
        }
        /// <summary>
        /// Get the last in the list
        /// </summary>
        /// <returns>Last in the list</returns>
        public IPubExplorer GetLast()
        {
            if (Count > 0)
                return this[Count - 1];
            return null;
        }
        /// <summary>
        /// Inserts a Pub Explorer object into the collection at the specified index.
        /// </summary>
        /// <param name="index">Int32 - The zero-based index where user object should be inserted.</param>
        /// <param name="value">The Pub Explorer object to insert into the collection.</param>
        public void Insert(int index, IPubExplorer value)
        {
            List.Insert(index, value);
        }
        /// <summary>
        /// Removes a Pub Explorer object from the collection.
        /// </summary>
        /// <param name="value">The Pub Explorer object to remove from the collection.</param>
        public void Remove(IPubExplorer value)
        {
            // Removes only the first matching element. If the value is absent, nothing is removed
            // and no exception is thrown.
            List.Remove(value);
        }
        /// <summary>
        /// Determines whether the collection contains a specific Pub Explorer object.
        /// </summary>
        /// <param name="value">The Pub Explorer object to locate in the collection.</param>
        /// <returns>Bool - true if the collection contains a specific Pub Explorer object, otherwise false.</returns>
        public bool Contains(IPubExplorer value)
        {
            return List.Contains(value);
        }
    }
}

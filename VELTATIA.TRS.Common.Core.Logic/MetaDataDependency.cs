/*
 * Bundles injected factories for metadata objects with lazily resolved repositories and a cache
 * factory, so metadata code receives them through one container-built object. Dispose disposes
 * only the repositories that were actually created, then drops references so this instance creates
 * nothing further.
 */
using System;
using Unity;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class MetaDataDependency : IDisposable
    {
        [Dependency]
        public Func<IMetaData> CreateMetaData { get; set; }

        [Dependency]
        public Func<MetaData> CreateCommonMetaData { get; set; }

        [Dependency]
        public Func<INodeGroup, string, string, long, IMetaData> CreateMetaData4Param { get; set; }

        [Dependency]
        public Lazy<IDBEctdMetaDataRepository> GetEctdMetaDataRepository { get; set; }

        [Dependency]
        public Lazy<IXmlMetadataRepository> GetXmlMetadataRepository { get; set; }

        [Dependency]
        public Lazy<ICacheFactory> GetCacheFactory { get; set; }

        [Dependency]
        public Lazy<IDBMetaDataMasterRepository> GetMetaDataMasterRepository { get; set; }

        [Dependency]
        public Lazy<IDBSubmissionRepository> GetDBSubmissionRepository { get; set; }

        #region IDispose

        public void Dispose()
        {
            CreateMetaData = null;
            CreateCommonMetaData = null;
            CreateMetaData4Param = null;
            // Checking IsValueCreated avoids creating a repository only to dispose it.
            if (GetEctdMetaDataRepository.IsValueCreated) GetEctdMetaDataRepository.Value.Dispose();
            GetEctdMetaDataRepository = null;
            if (GetXmlMetadataRepository.IsValueCreated) GetXmlMetadataRepository.Value.Dispose();
            GetXmlMetadataRepository = null;

            GetCacheFactory = null;
        }

        #endregion
    }
}

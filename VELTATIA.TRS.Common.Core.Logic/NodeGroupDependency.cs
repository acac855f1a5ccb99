/*
 * Bundles container-injected repositories, factories and services for node-group code, so that
 * code receives everything through one object. The metadata service is created on first request
 * and then reused. Dispose releases the repositories that were created and that cached metadata,
 * then clears every reference.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using Unity;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class NodeGroupDependency : IDisposable
    {
        /// <summary>
        /// Cached result of MetaDataService; disposed and cleared by Dispose.
        /// </summary>
        private IMetaData _metaData;

        [Dependency]
        public Lazy<IDBNodeGroupRepository> GetDBNodeGroupRepository { get; set; }

        [Dependency]
        public Lazy<IDBFolderNodeRepository> GetDBFolderNodeRepository { get; set; }

        [Dependency]
        public Func<IMetaData> CreateMetaData { get; set; }

        [Dependency]
        public Func<INodeGroup, string, string, long, IMetaData> CreateMetaDataWith4Params { get; set; }

        public IMetaData MetaDataService()
        {
            // Created on the first call only. Returns null if the factory was never injected.
            if (_metaData == null && CreateMetaData != null)
            {
                _metaData = CreateMetaData();
            }
            return _metaData;
        }

        [Dependency]
        public Func<INodeGroup> CreateNodeGroup { get; set; }

        [Dependency]
        public Lazy<IEctdTemplate> CreateEctdTemplate { get; set; }

        [Dependency]
        public Func<IFolderObject> FolderObjectInstance { get; set; }

        [Dependency]
        public Func<ISubmission> CreateSubmission { get; set; }

        [Dependency]
        public Func<Submission> CreateRawSubmission { get; set; }

        [Dependency]
        public Lazy<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Lazy<ITemplateManager> GetTemplateManager { get; set; }

        #region IDispose
        public void Dispose()
        {            
            // IsValueCreated keeps disposal from creating a repository only to dispose it.
            if (GetDBNodeGroupRepository.IsValueCreated) GetDBNodeGroupRepository.Value.Dispose();
            GetDBNodeGroupRepository = null;
            if (GetDBFolderNodeRepository.IsValueCreated) GetDBFolderNodeRepository.Value.Dispose();
            GetDBFolderNodeRepository = null;
            // Only a metadata object obtained through MetaDataService is disposed; factories and
            // lazy services are just released.
            _metaData?.Dispose();
            _metaData = null;
            CreateMetaData = null;
            CreateMetaDataWith4Params = null;
            CreateNodeGroup = null;
            CreateEctdTemplate = null;
            FolderObjectInstance = null;
            CreateSubmission = null;
            CreateRawSubmission = null;
            GetServiceHelper = null;
            GetTemplateManager = null;
        }
        #endregion
    }
}

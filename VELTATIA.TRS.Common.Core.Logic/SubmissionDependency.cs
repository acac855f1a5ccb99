/*
 * Groups the factories and lazily created services that submission logic needs, all filled in by
 * the Unity container through property injection. Func properties call back into their delegate
 * every time they are used, while Lazy properties build one instance on first use and keep it.
 * Dispose drops every reference and disposes only the three database repositories, and only those
 * that were actually built.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class SubmissionDependency : IDisposable
    {
        /// <summary>
        /// Each call to one of these Func factories invokes the container-supplied delegate again,
        /// rather than reusing an earlier result.
        /// </summary>
        [Dependency] public Func<IFdrdMetadataVariable> CreateFdrdMetadataVariable { get; set; }

        [Dependency] public Func<IEctdApplication> CreateEctdApplication { get; set; }

        [Dependency] public Func<IGrantedSubmission> CreateGrantedSubmission { get; set; }

        [Dependency] public Func<IMetadataVariable> CreateMetaDataVariable { get; set; }

        [Dependency] public Func<IRegionalObject> CreateRegionalObject { get; set; }

        [Dependency] public Func<INodeGroup> CreateNodeGroup { get; set; }

        [Dependency] public Func<ILeafObject> CreateLeafObject { get; set; }

        /// <summary>
        /// The Lazy properties create their value on the first read of Value and then return that
        /// same instance for as long as this object holds the Lazy.
        /// </summary>
        [Dependency] public Lazy<IObjectGenerator> ObjectGeneratorService { get; set; }

        [Dependency] public Lazy<IDBEctdTemplateRepository> GetDBEctdTemplateRepository { get; set; }

        [Dependency] public Lazy<IDBSubmissionRepository> GetDBSubmissionRepository { get; set; }

        [Dependency] public Lazy<IDBLeafNodeRepository> GetDBLeafNodeRepository { get; set; }

        [Dependency] public Lazy<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency] public Func<IMetaData> CreateMetaData { get; set; }

        [Dependency] public Func<ISubmission> CreateSubmission { get; set; }

        [Dependency] public Func<Submission> CreateRawSubmission { get; set; }

        [Dependency] public Func<IGrantedObject> CreateGrantedObject { get; set; }

        [Dependency] public Func<TrsUser> CreateTrsUser { get; set; }

        [Dependency] public Func<UserGroup> CreateUserGroup { get; set; }

        [Dependency] public Func<ILifeCycleFolder> CreateLifeCycleFolderNoParam { get; set; }

        public void Dispose()
        {
            CreateFdrdMetadataVariable = null;
            CreateEctdApplication = null;
            CreateGrantedSubmission = null;
            CreateMetaDataVariable = null;
            CreateRegionalObject = null;
            CreateNodeGroup = null;
            CreateLeafObject = null;
            ObjectGeneratorService = null;
            // IsValueCreated is checked before Value so that disposing never creates a repository
            // that was never used just to dispose it at once.
            if (GetDBEctdTemplateRepository.IsValueCreated) ((IDisposable)GetDBEctdTemplateRepository.Value).Dispose();
            GetDBEctdTemplateRepository = null;
            if (GetDBSubmissionRepository.IsValueCreated) ((IDisposable)GetDBSubmissionRepository.Value).Dispose();
            GetDBSubmissionRepository = null;
            if (GetDBLeafNodeRepository.IsValueCreated) GetDBLeafNodeRepository.Value.Dispose();
            GetDBLeafNodeRepository = null;
            // The object generator and the service helper are only dropped, not disposed, even
            // when their values were created.
            GetServiceHelper = null;
            CreateMetaData = null;
            CreateSubmission = null;
            CreateRawSubmission = null;
            CreateGrantedObject = null;
            CreateTrsUser = null;
            CreateUserGroup = null;
            CreateLifeCycleFolderNoParam = null;
        }
    }
}

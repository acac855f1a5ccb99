/*
 * Builds metadata repositories for DMS access. The single DmsMetaRepository instance resolves a
 * DmsMetaRepositoryHelper from the DI container, calls the factory Unity injected into it, and
 * sets the caller's credential on the repository it returns.
 */
using System;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using VELTATIA.TRS.Viewer.Plugin;

namespace VELTATIA.TRS.Viewer.DmsUtility
{
    public class DmsMetaRepository
    {
        IDmsMetaRepository dmsMetaRepository = null;
        private string _pluginPath = string.Empty;
        private string _dirPattern = string.Empty;
        private string _dllPattern = string.Empty;
        private string _pluginDirNestedDir = string.Empty;
        /// <summary>
        /// Lazy creates the single instance on the first GetInstance call, and by default only one
        /// thread runs the constructor.
        /// </summary>
        private static readonly Lazy<DmsMetaRepository> _instance = new Lazy<DmsMetaRepository>
            (() => new DmsMetaRepository());
        private DmsMetaRepository() { }
        public static DmsMetaRepository GetInstance()
        {
            return _instance.Value;
        }
        public IDmsMetaRepository GetDmsMetaRepository(DmsCredential dmsCredential)
        {
            IDmsMetaRepository dmsMetaRepository = this.dmsMetaRepository;
            try
            {
                // Each call resolves the helper again and invokes its factory.
                dmsMetaRepository = DIContainerAccess.Instance.Resolve<DmsMetaRepositoryHelper>().CreateDmsMetaRepository();                
                dmsMetaRepository.LoggedOnUser = dmsCredential;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dmsMetaRepository;
        }
    }
    public class DmsMetaRepositoryHelper
    {
        /// <summary>
        /// The Dependency attribute makes Unity set this property when the helper is resolved.
        /// </summary>
        [global::Unity.Dependency]
        public Func<IDmsMetaRepository> CreateDmsMetaRepository { get; set; }
    }
}

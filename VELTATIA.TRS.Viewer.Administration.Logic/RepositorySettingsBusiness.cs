/*
 * Business layer over IRepositorySettingsDBAccess for archive repositories: listing, filtering by
 * type, insert, update, delete, and the per-machine "updating by" marker. Most methods return
 * null, false or 0 when no data access object was supplied. UpdateRepository chooses between an
 * in-place update and a delete-then-insert, depending on which fields changed.
 */
namespace VELTATIA.TRS.Viewer.Administration.Logic
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VELTATIA.TRS.Viewer.Administration.DataAccess.Interface;
    using VELTATIA.TRS.Viewer.Administration.Interface;
    using VELTATIA.TRS.Viewer.DmsUtility;
    using VELTATIA.TRS.Viewer.Entity;
    using VELTATIA.TRS.Viewer.Entity.DossierView;
    using log4net;

    /// <summary>
    /// RepositorySettingsBusiness
    /// </summary>
    public class RepositorySettingsBusiness : IRepositorySettingsBusiness
    {
        /// <summary>
        /// Logger for logging exception
        /// </summary>
        private static ILog _log = LogManager.GetLogger(typeof(RepositorySettingsBusiness));

        /// <summary>
        /// Access to database
        /// </summary>
        private IRepositorySettingsDBAccess _dbAccess = null;

        /// <summary>
        /// RepositorySettingsBusiness
        /// </summary>
        /// <param name="dbAccess"></param>
        public RepositorySettingsBusiness(IRepositorySettingsDBAccess dbAccess)
        {
            _dbAccess = dbAccess;
        }
        /// <summary>
        /// GetArchiveRepositoryList
        /// </summary>
        /// <param name="includeDeleted"></param>
        /// <returns></returns>
        public List<ArchiveRepository> GetArchiveRepositoryList(bool includeDeleted)
        {
            // The includeDeleted flag is passed straight to the data layer with no extra filtering
            // here.
            if (_dbAccess == null) return null;
            List<ArchiveRepository> dbList = _dbAccess.GetAllArchiveRepository(includeDeleted);
            return dbList;
        }
        /// <summary>
        /// GetArchiveRepositories
        /// </summary>
        /// <param name="repositoryTypes"></param>
        /// <param name="repositoryNames"></param>
        /// <param name="includeDeleted"></param>
        /// <returns></returns>
        public List<ArchiveRepository> GetArchiveRepositories(string repositoryTypes, string repositoryNames, bool includeDeleted)
        {
            if (_dbAccess == null) return null;
            List<ArchiveRepository> dbList = _dbAccess.GetArchiveRepositories(repositoryTypes, repositoryNames, includeDeleted);
            if (includeDeleted)
            {
                // When deleted repositories are asked for, only those that still have dossiers are
                // kept. A deleted repository with 0 dossiers is dropped, while one with 4 stays.
                // CountDossiers runs once for each deleted entry.
                dbList = dbList.Where(e => !e.IsDeleted || _dbAccess.CountDossiers(e) > 0).ToList();
            }
            return dbList;
        }
        /// <summary>
        /// GetCertainTypeRepositories
        /// </summary>
        /// <param name="archiveType"></param>
        /// <returns></returns>
        public List<ArchiveRepository> GetCertainTypeRepositories(string archiveType)
        {
            // Only non-deleted repositories are used, null entries are dropped, and the type must
            // match exactly.
            List<ArchiveRepository> certainTypeList = GetArchiveRepositoryList(false).Where(repository => repository != null && repository.ArchiveType == archiveType).ToList();
            foreach (ArchiveRepository item in certainTypeList)
            {
                item.IsSupported = DmsAccessUtil.IsDmsTypeSupported(item.ArchiveType);
                // The icon depends on the archiveType argument. Types not listed here keep
                // whatever ImageUrl the data layer set.
                if (archiveType == "File System")
                {
                    item.ImageUrl = "~\\Image\\Tree\\filesystem.png";
                }
                else if (archiveType == "SharePoint2013")
                {
                    item.ImageUrl = "~\\Image\\Tree\\SharePoint2013.png";
                }
                else if (archiveType == "Documentum")
                {
                    item.ImageUrl = "~\\Image\\Tree\\documentum.png";
                }
                else if (archiveType == "FirstDoc")
                {
                    item.ImageUrl = "~\\Image\\Tree\\firstDoc.png";
                }
                else if (archiveType == "TortenexVault")
                {
                    item.ImageUrl = "~\\Image\\Tree\\tortenexIcon.png";
                }
            }
            return certainTypeList;
        }

        public List<ArchiveRepository> GetAllArchiveRepositories()
        {
            // Same source as the type filter, excluding deleted repositories and null entries,
            // with no icon or support flag set.
            return GetArchiveRepositoryList(false).Where(repository => repository != null).ToList();
        }
        /// <summary>
        /// InsertRepository
        /// </summary>
        /// <param name="repository"></param>
        /// <returns></returns>
        public bool InsertRepository(ArchiveRepository repository)
        {
            if (repository == null || _dbAccess == null)
            {
                return false;
            }
            return _dbAccess.InsertArchiveRepository(repository);
        }

        /// <summary>
        /// DeleteRepository
        /// </summary>
        /// <param name="repositoryKey"></param>
        /// <returns></returns>
        public bool DeleteRepository(int repositoryKey)
        {
            if (_dbAccess == null) return false;
            // Success means exactly one row was affected, so 0 or more than one gives false.
            return _dbAccess.DeleteArchiveRepository(repositoryKey) == 1;
        }
        /// <summary>
        /// DeleteRepositoryByPhysics
        /// </summary>
        /// <param name="repositoryKey"></param>
        /// <returns></returns>
        public bool DeleteRepositoryByPhysics(int repositoryKey)
        {
            if (_dbAccess == null) return false;
            return _dbAccess.DeleteArchiveRepositoryByPhysics(repositoryKey);
        }

        /// <summary>
        /// UpdateRepository
        /// </summary>
        /// <param name="repository"></param>
        /// <returns></returns>
        public bool UpdateRepository(ArchiveRepository repository)
        {
            if (repository == null || _dbAccess == null)
            {
                return false;
            }

            // The stored copy is read to find out whether the location settings changed.
            ArchiveRepository oldRepository = _dbAccess.GetArchiveRepository(repository.Key);
            if (oldRepository == null)
            {
                // A key with no stored repository counts as success, and nothing is written.
                return true;
            }
            // Only a change of ArchivePath or SearchingLevel forces the delete-then-insert path.
            // Any other change is updated in place and succeeds when at least one row is affected.
            if (oldRepository.ArchivePath.Equals(repository.ArchivePath)
                && oldRepository.SearchingLevel == repository.SearchingLevel)
            {
                return _dbAccess.UpdateArchiveRepository(repository) > 0;
            }
            else
            {
                // If the delete does not affect exactly one row, nothing is inserted and false is
                // returned.
                if (DeleteRepository(repository.Key))
                {
                    return InsertRepository(repository);
                }
            }
            return false;
        }

        public bool UpdateAutoValidationArchive(ArchiveRepository repository)
        {
            if (repository == null || _dbAccess == null)
            {
                return false;
            }

            // Success when at least one row is affected.
            return _dbAccess.UpdateAutoValidationArchive(repository) > 0;
      
        }

        public bool UpdateStatusRepository(ArchiveRepository repository)
        {
            if (repository == null || _dbAccess == null)
            {
                return false;
            }

            ArchiveRepository oldRepository = _dbAccess.GetArchiveRepository(repository.Key);
            if (oldRepository == null)
            {
                // As in UpdateRepository, a missing stored repository returns true without a
                // write.
                return true;
            }

            return _dbAccess.UpdateStatusRepository(repository) > 0;
        }
        /// <summary>
        /// UpdateRepositoryUpdatingBy
        /// </summary>
        /// <param name="repositoryKey"></param>
        /// <param name="machineName"></param>
        /// <returns></returns>
        public int UpdateRepositoryUpdatingBy(int repositoryKey, string machineName)
        {
            if (_dbAccess == null) return 0;
            // Returns the data layer's integer unchanged, or 0 when there is no data access
            // object.
            return _dbAccess.UpdateRepositoryUpdatingBy(repositoryKey, machineName);
        }
        /// <summary>
        /// GetRepositoryUpdatingBy
        /// </summary>
        /// <param name="repositoryKey"></param>
        /// <returns></returns>
        public string GetRepositoryUpdatingBy(int repositoryKey)
        {
            if (_dbAccess == null) return null;
            return _dbAccess.GetRepositoryUpdatingBy(repositoryKey);
        }
        /// <summary>
        /// GetArchiveRepository
        /// </summary>
        /// <param name="repositoryKey"></param>
        /// <returns></returns>
        public ArchiveRepository GetArchiveRepository(int repositoryKey)
        {
            if (_dbAccess == null) return null;
            ArchiveRepository repository = _dbAccess.GetArchiveRepository(repositoryKey);
            return repository;
        }

        /// <summary>
        /// GetAllSharePointType
        /// </summary>
        /// <returns></returns>
        public List<string> GetAllSharePointType()
        {
            List<string> sharePointTypes = new List<string>();
            // Driver names are matched by a case-insensitive "sharepoint" substring and keep their
            // order and original spelling.
            foreach (string tempType in DmsDriver.GetDmsDrivers())
            {
                if (tempType.ToLower().Contains("sharepoint"))
                    sharePointTypes.Add(tempType);
            }
            return sharePointTypes;
        }
        /// <summary>
        /// UpdateArchiveRepositoryLastModifyDate
        /// </summary>
        /// <param name="repositoryKey"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public bool UpdateArchiveRepositoryLastModifyDate(int repositoryKey, DateTime? date)
        {
            if (_dbAccess == null) return false;
            // Success only when exactly one row was affected.
            return _dbAccess.UpdateArchiveRepositoryLastModifyDate(repositoryKey, date) == 1;
        }

        /// <summary>
        /// ResetRepositoriesAndConnectionsUpdatingBy
        /// </summary>
        /// <param name="machineName"></param>
        public void ResetRepositoriesAndConnectionsUpdatingBy(string machineName)
        {
            if (_dbAccess == null) return;
            // Failures are logged with the machine name and not rethrown, so callers cannot tell
            // whether the reset happened.
            try
            {
                _dbAccess.ResetRepositoriesAndConnectionsUpdatingBy(machineName);
            }
            catch (Exception e)
            {
                _log.Error("Error resetting repositories and connections updating by machine name: " + machineName, e);
            }
        }
    }
}

/*
 * Serves archive repository administration for the viewer API. It lists, inserts, updates, deletes
 * and cache-refreshes archive repositories, browses DMS volumes and folders so a path can be
 * picked, reads and saves Documentum webtop settings per volume, and tests eCTD database
 * connections. Every service is resolved per call through DIContainerAccess.Instance.ResolveFunc,
 * and each successful write is followed by an audit-trail entry; failures while writing that entry
 * are logged and swallowed. Insert and update rebuild the archive type, normalize the path and
 * validate it before the entity is converted and saved, so the stored values are the normalized
 * ones. Dates are stored in server local time, converted to the user's zone on read and converted
 * back on write.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.API.Viewer.Plugin.Models;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Admin;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Security;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Viewer.AuditTrail.Entity;
using VELTATIA.TRS.Viewer.AuditTrail.Service.Contract;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using VELTATIA.TRS.Viewer.Administration.Service.Contract;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Common.Core;
using VELTATIA.TRS.Common.Core.Interface;
using Microsoft.Extensions.Localization;
using System.Xml.XPath;
using VELTATIA.TRS.Viewer.Ectd.Logic;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using log4net;
using Microsoft.Extensions.Primitives;
using DossierView = VELTATIA.TRS.Viewer.Entity.DossierView;
using Util = VELTATIA.TRS.Viewer.Utilities.Util;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    public class ArchiveRepositoryManager : ViewerBaseBusiness
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ArchiveRepositoryManager));
        /// <summary>
        /// Name of the XML attribute that holds each setting's value in the DMS configuration
        /// element, for both volume elements and their webtop children.
        /// </summary>
        private const string VALUE = "value";
        /// <summary>
        /// Child element name selected from the DMS configuration root; each such element describes
        /// one volume, and its value attribute holds the volume name.
        /// </summary>
        private const string VOLUME = "volume";
        /// <summary>
        /// XPath relative to a volume element. The target element carries the setting in its value
        /// attribute. FetchVolumeAttributes treats server and port as required and url as optional.
        /// </summary>
        private const string WEBTOP_SERVER = "Webtop/Server";
        private const string WEBTOP_PORT = "Webtop/Port";
        private const string WEBTOP_URL = "Webtop/Url";
        /// <summary>
        /// Used together with _apiLoginService.User to look up the current user's time zone id,
        /// which every date conversion in this class needs.
        /// </summary>
        ApiUserService _apiUserService;
        ApiLoginService _apiLoginService;

        /// <summary>
        /// Minimum number of hours between repository cache refreshes. It is read once when the
        /// instance is built, and CanRefreshRepositoryCache adds it to the last modify date.
        /// </summary>
        private readonly int _refreshRepoTime = ViewerAppSettings.GetRefreshRepoTime();

        /// <summary>
        /// Initializes a new instance of the <see cref="ArchiveRepositoryManager" /> class.
        /// </summary>
        public ArchiveRepositoryManager()
        {
            // These two services are resolved once and kept in fields. The administration, dossier
            // and audit services are resolved again inside each call instead.
            _apiUserService = DIContainerAccess.Instance.Resolve<ApiUserService>();
            _apiLoginService = DIContainerAccess.Instance.Resolve<ApiLoginService>();
        }

        /// <summary>
        /// Gets the sq l_ conn.
        /// </summary>
        /// <value>The sq l_ conn.</value>
        public string SQL_CONN
        {
            get
            {
                // Format template that TestConnectionDB fills with data source, user, password and
                // catalog as arguments {0} to {3}.
                return ViewerAppSettings.SQL_ConnString();
            }
        }

        /// <summary>
        /// Gets the orac l_ conn.
        /// </summary>
        /// <value>The orac l_ conn.</value>
        public string ORACLE_CONN
        {
            get
            {
                // Format template that TestConnectionDB fills with data source, user and password
                // only; no catalog argument is passed for Oracle.
                return ViewerAppSettings.ORACLE_ConnString();
            }
        }

        #region Archive List

        /// <summary>
        /// Gets the archive repositories.
        /// </summary>
        /// <param name="archiveType">Type of the archive.</param>
        /// <returns>List&lt;ArchiveRepository&gt;.</returns>
        public List<DossierView.ArchiveRepository> GetArchiveRepositories(string archiveType)
        {
            // Get the timezone user
            var configUser = _apiLoginService.User;
            // The user's zone id is read once, before the try block, and reused for every
            // repository in the loop. A failure here propagates without the error log below.
            string zoneUser = _apiUserService.GetCurrentTimeZoneUser(configUser);
            var archiveRepositories = new List<DossierView.ArchiveRepository>();

            try
            {
                // Only repositories of the given archive type come back. ValidateExistence relies
                // on this to limit duplicate checks to one type.
                archiveRepositories = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, List<DossierView.ArchiveRepository>>(s =>
                {
                    return s.GetCertainTypeRepositories(archiveType);
                });

                foreach (DossierView.ArchiveRepository archiveRepository in archiveRepositories)
                {
                    // Stored dates are in server local time and are converted in place to the
                    // user's zone for display; repositories with a null date keep it null.
                    if (archiveRepository.ValidateFromDate != null)
                    {
                        archiveRepository.ValidateFromDate = DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(archiveRepository.ValidateFromDate.Value, zoneUser);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Repositories By Type '" + archiveType + "'.", ex);

                // Rethrown after logging, so callers still see the original exception.
                throw;
            }

            return archiveRepositories;
        }

        /// <summary>
        /// Gets all archive repositories.
        /// </summary>
        /// <returns>List&lt;ArchiveRepository&gt;.</returns>
        public List<DossierView.ArchiveRepository> GetAllArchiveRepositories()
        {
            var repos = new List<DossierView.ArchiveRepository>();
            try
            {
                // Repositories whose archive type fails IsDmsTypeSupported are left out. The
                // resulting list therefore differs from GetAllArchiveRepositoriesAndLicense, which
                // keeps every repository.
                DIContainerAccess.Instance.ResolveFunc<IAdministrationService, List<DossierView.ArchiveRepository>>(service =>
                {
                    return service.GetAllArchiveRepositories();
                }).ForEach(repo =>
                {
                    if (IsDmsTypeSupported(repo.ArchiveType))
                    {
                        repos.Add(repo);
                    }
                });
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get All Repositories.", ex);

                throw;
            }

            return repos;
        }

        /// <summary>
        /// Gets all archive repositories and license.
        /// </summary>
        /// <returns>List&lt;ArchiveRepository&gt;.</returns>
        public List<DossierView.ArchiveRepository> GetAllArchiveRepositoriesAndLicense()
        {
            var repos = new List<DossierView.ArchiveRepository>();
            try
            {
                // Nothing is filtered out here. Unsupported repositories stay in the list and are
                // only flagged through IsSupported below, so a caller can show them as
                // unavailable.
                repos = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, List<DossierView.ArchiveRepository>>(service =>
                {
                    return service.GetAllArchiveRepositories();
                });

                repos.ForEach(repo =>
                {
                    repo.IsSupported = DmsAccessUtil.IsDmsTypeSupported(repo.ArchiveType);
                    // FormatDateAccordingTimezone looks up the user's zone on every call, so the
                    // zone is resolved once per repository that has a date; null dates are kept as
                    // they are.
                    repo.ValidateFromDate = repo.ValidateFromDate is null
                                ? repo.ValidateFromDate
                                : FormatDateAccordingTimezone(repo.ValidateFromDate.Value);
                });
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get All Repositories And License.", ex);

                throw;
            }
            return repos;
        }
        #endregion

        #region Update Archive

        /// <summary>
        /// Inserts the repository.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <returns>ApiResult.</returns>
        public ApiResult InsertRepository(ArchiveRepository repository, CancellationToken token)
        {
            try
            {
                var apiResult = new ApiResult();
                // ValidateBusinessData also rewrites repository.ArchiveType and ArchivePath in
                // place. ToEntity below therefore picks up the rebuilt type and the normalized
                // path, and this call must come before the conversion.
                apiResult = ValidateBusinessData(repository);
                if (!apiResult.Success)
                {
                    return apiResult;
                }

                // A cancelled request returns the successful validation result without inserting
                // anything.
                if (token.IsCancellationRequested)
                {
                    return apiResult;
                }

                DossierView.ArchiveRepository archiveRepository = repository.ToEntity();
                // The audit entry is written only when the service reports a successful insert,
                // and it is built from the converted entity that was sent.
                apiResult.Success = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(s =>
                {
                    return s.InsertRepository(archiveRepository);
                });
                if (apiResult.Success)
                {
                    LogAddingRepositoryAction(archiveRepository, this.CurrentUser);
                }

                return apiResult;
            }
            catch (Exception)
            {
                _log.Error("Cannot Insert Repository.");

                throw;
            }
        }

        /// <summary>
        /// Updates the repository.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <returns>ApiResult.</returns>
        public ApiResult UpdateRepository(ArchiveRepository repository, CancellationToken token)
        {
            try
            {
                var apiResult = new ApiResult();
                // The stored repository is read first so that the incoming path can be compared
                // with the saved one. A null result would throw at the comparison and end in the
                // catch.
                var beforeModify = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, DossierView.ArchiveRepository>(e =>
                {
                    return e.GetArchiveRepository(repository.Key);
                });

                // Type and path are rebuilt and normalized before the comparison, so an incoming
                // "/vol/a " and a stored "\vol\a" count as the same path: trimming and turning
                // slashes into backslashes yields "\vol\a" from both.
                RebuildArchiveType(repository);
                repository.ArchivePath = repository.ArchivePath.Trim().Replace("/", "\\");
                apiResult.Success = true;

                // Path and duplicate checks run only when the normalized path differs from the
                // stored one. The comparison is ordinal and case-sensitive, so a change of letter
                // case alone also triggers them.
                if (!beforeModify.ArchivePath.Equals(repository.ArchivePath))
                {
                    // ValidatePath repeats the type rebuild and path normalization done above
                    // before checking the folder and looking for duplicates.
                    apiResult = ValidateBusinessData(repository);
                }

                if (!apiResult.Success)
                {
                    return apiResult;
                }

                if (token.IsCancellationRequested)
                {
                    return apiResult;
                }

                // Converted only after validation, so the entity holds the rebuilt type and
                // normalized path.
                DossierView.ArchiveRepository archiveRepository = repository.ToEntity();

                // Read before UpdateRepository runs, so it holds the stored values. It is passed
                // as the before state of the audit entry and the converted entity as the after
                // state.
                var afterUpdated = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, DossierView.ArchiveRepository>(s =>
                {
                    return s.GetArchiveRepository(repository.Key);
                });
                apiResult.Success = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(s =>
                {
                    return s.UpdateRepository(archiveRepository);
                });

                if (apiResult.Success)
                {
                    LogModifyingRepositoryAction(afterUpdated, archiveRepository, this.CurrentUser);
                }

                return apiResult;
            }
            catch (Exception)
            {
                _log.Error("Cannot Update Repository.");

                throw;
            }
        }

        /// <summary>
        /// Saves only the auto-validation settings through UpdateAutoValidationRepository. There is
        /// no path or duplicate validation, and the change is audited with localized labels for the
        /// export report type.
        /// </summary>
        public ApiResult UpdateArchiveAutoValidation(ArchiveRepository repository, CancellationToken token, IStringLocalizer stringLocalizer)
        {
            try
            {
                var apiResult = new ApiResult();

                if (token.IsCancellationRequested)
                {
                    return apiResult;
                }

                // The incoming date is in the user's zone and is converted back to server local
                // time before saving, the reverse of the conversion GetArchiveRepositories does on
                // read.
                if (repository.ValidateFromDate != null)
                {
                    // Get the timezone user
                    var configUser = _apiLoginService.User;
                    var zoneUser = _apiUserService.GetCurrentTimeZoneUser(configUser);

                    repository.ValidateFromDate = DateTimeHelper.ConvertDateTimeFromUserZoneToLocalZone(repository.ValidateFromDate.Value, zoneUser);
                }
                DossierView.ArchiveRepository archiveRepository = repository.ToEntity();

                // Captured before the update so that the audit entry can show the old and new
                // auto-validation values side by side.
                var beforeModify = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, DossierView.ArchiveRepository>(e =>
                {
                    return e.GetArchiveRepository(repository.Key);
                });
                apiResult.Success = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(s =>
                {
                    return s.UpdateAutoValidationRepository(archiveRepository);
                });

                if (apiResult.Success)
                {
                    LogModifyingRepositoryValidationAction(beforeModify, archiveRepository, this.CurrentUser, stringLocalizer);
                }

                return apiResult;
            }
            catch (Exception)
            {
                _log.Error("Cannot Update Repository.");

                throw;
            }
        }

        /// <summary>
        /// Deletes the repository.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns><c>true</c> if the repository was deleted, <c>false</c> otherwise.</returns>
        public bool DeleteRepository(int key, CancellationToken token)
        {
            var success = false;

            try
            {
                // A cancelled request returns false before the service is called, so nothing is
                // deleted or audited.
                if (token.IsCancellationRequested)
                {
                    return success;
                }

                success = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(s =>
                {
                    return s.DeleteRepository(key);
                });

                if (success)
                {
                    // The audit entry is built from the repository read back by key after the
                    // delete call has reported success.
                    var repo = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, DossierView.ArchiveRepository>(s =>
                    {
                        return s.GetArchiveRepository(key);
                    });
                    LogDeletingRepositoryAction(repo, this.CurrentUser);
                }
            }
            catch (Exception)
            {
                _log.Error("Cannot Delete Repository.");

                throw;
            }

            return success;
        }

        /// <summary>
        /// Refreshes the repository cache.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <returns><c>true</c> if the cache was refreshed, <c>false</c> otherwise.</returns>
        public bool RefreshRepositoryCache(ArchiveRepository repository)
        {
            // Only key, name, path, type, searching level and status are copied from the request
            // into the entity handed to UpdateDossiersInRepository and to the audit entry.
            var archiveRepository = new DossierView.ArchiveRepository
            {
                Key = repository.Key,
                ArchiveName = repository.ArchiveName,
                ArchivePath = repository.ArchivePath,
                ArchiveType = repository.ArchiveType,
                SearchingLevel = repository.SearchingLevel,
                Status = repository.Status,
            };

            try
            {
                // The last modify date is stamped before the dossier update. The refresh window
                // checked by CanRefreshRepositoryCache therefore starts even when the update
                // returns false or throws.
                DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(s =>
                {
                    return s.UpdateArchiveRepositoryLastModifyDate(repository.Key, DateTime.Now);
                });
                bool update = DIContainerAccess.Instance.ResolveFunc<IDossierService, bool>(s =>
                {
                    return s.UpdateDossiersInRepository(archiveRepository);
                });

                // Only a successful dossier update is audited. A false result is returned to the
                // caller without an entry.
                if (update)
                {
                    LogRefreshRepositoryCacheAction(archiveRepository, this.CurrentUser);
                }

                return update;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Update Dossiers In Repository at RefreshRepositoryCache.", ex);

                throw;
            }
        }

        /// <summary>
        /// Determines whether this instance [can refresh repository cache] the specified repository key.
        /// </summary>
        /// <param name="repositoryKey">The repository key.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can refresh repository cache] the specified repository key; otherwise, <c>false</c>.
        /// </returns>
        public bool CanRefreshRepositoryCache(int repositoryKey)
        {
            bool canRefresh = false;

            try
            {
                DossierView.ArchiveRepository repository = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, DossierView.ArchiveRepository>(s =>
                {
                    return s.GetArchiveRepository(repositoryKey);
                });

                // A repository that has never been stamped gets DateTime.MinValue. MinValue plus
                // the window lies far in the past, so such a repository can be refreshed at once.
                if (repository.LastModifyDate == null)
                {
                    repository.LastModifyDate = DateTime.MinValue;
                }

                // With _refreshRepoTime 24 and a last modify at 10:00 the previous day, the limit
                // is 10:00 today. At 11:00 today Compare returns a negative value and refresh is
                // allowed; at 09:00 it is not, and being exactly at the limit also blocks it.
                if (DateTime.Compare(repository.LastModifyDate.Value.AddHours(_refreshRepoTime), DateTime.Now) < 0)
                {
                    canRefresh = true;
                }
                else
                {
                    canRefresh = false;
                }
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Validate Can Refresh Repository Cache at CanRefreshRepositoryCache.", ex);

                throw;
            }

            return canRefresh;
        }
        #endregion

        #region Audit Trail

        /// <summary>
        /// Logs the adding repository action.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="loginUser">The login user.</param>
        private void LogAddingRepositoryAction(DossierView.ArchiveRepository repository, TrsVwrUser loginUser)
        {
            // Any failure while building or saving the entry is logged and swallowed, so the
            // insert this follows still reports success to its caller.
            try
            {
                string actionDescription = string.Empty;
                string description = string.Empty;

                // A value in NonHierarchyStructure selects the tortenex variant. Its parameters
                // carry one extra field, the negated flag, so a stored false is written as True.
                if (repository.NonHierarchyStructure.HasValue)
                {
                    DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, string>(e =>
                    {
                        return e.GetConfiguration("repository-add-tortenex");
                    });

                    actionDescription = "repository-add-tortenex";
                    // Parameters are comma-joined in a fixed order: type, name, path, searching
                    // level, the extra flag, then status label. Changing the order changes what is
                    // recorded under this key.
                    description = $"{repository.ArchiveType},{repository.ArchiveName},{repository.ArchivePath},{repository.SearchingLevel},{!repository.NonHierarchyStructure.Value},{GetRepoStatus(repository.Status)}";
                }
                else
                {
                    DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, string>(e =>
                    {
                        return e.GetConfiguration("repository-add");
                    });

                    actionDescription = "repository-add";
                    description = $"{repository.ArchiveType},{repository.ArchiveName},{repository.ArchivePath},{repository.SearchingLevel},{GetRepoStatus(repository.Status)}";
                }

                // Description holds the audit key chosen above rather than free text; the values
                // themselves go into Parameters.
                var audit = new AuditTrailEntity
                {
                    ActionType = ActionType.Add,
                    AuditDateTime = DateTime.Now,
                    Description = actionDescription,
                    ObjectType = ObjectType.Repository,
                    UserName = loginUser.FullName,
                    Parameters = description,
                };

                DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, int>(e =>
                {
                    return e.Add(audit);
                });
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Failed to record the audit trail. Error message: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Logs the deleting repository action.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="loginUser">The login user.</param>
        private void LogDeletingRepositoryAction(DossierView.ArchiveRepository repository, TrsVwrUser loginUser)
        {
            // Mirrors the add entry with the delete keys and ActionType.Delete. Failures are
            // logged and swallowed, so the delete still reports success.
            try
            {
                string actionDescription = string.Empty;
                string description = string.Empty;

                // The tortenex choice follows the same rule as for adding: a stored flag adds its
                // negated value before the status.
                if (repository.NonHierarchyStructure.HasValue)
                {
                    DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, string>(e =>
                    {
                        return e.GetConfiguration("repository-delete-tortenex");
                    });

                    actionDescription = "repository-delete-tortenex";
                    description = $"{repository.ArchiveType},{repository.ArchiveName},{repository.ArchivePath},{repository.SearchingLevel},{!repository.NonHierarchyStructure.Value},{GetRepoStatus(repository.Status)}";
                }
                else
                {
                    DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, string>(e =>
                    {
                        return e.GetConfiguration("repository-delete");
                    });

                    actionDescription = "repository-delete";
                    description = $"{repository.ArchiveType},{repository.ArchiveName},{repository.ArchivePath},{repository.SearchingLevel},{GetRepoStatus(repository.Status)}";
                }

                var audit = new AuditTrailEntity
                {
                    ActionType = ActionType.Delete,
                    AuditDateTime = DateTime.Now,
                    Description = actionDescription,
                    ObjectType = ObjectType.Repository,
                    UserName = loginUser.FullName,
                    Parameters = description,
                };

                DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, int>(e =>
                {
                    return e.Add(audit);
                });
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Failed to record the audit trail. Error message: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Logs the modifying repository action.
        /// </summary>
        /// <param name="beforeRepository">The before repository.</param>
        /// <param name="afterRepository">The after repository.</param>
        /// <param name="loginUser">The login user.</param>
        private void LogModifyingRepositoryAction(DossierView.ArchiveRepository beforeRepository, DossierView.ArchiveRepository afterRepository, TrsVwrUser loginUser)
        {
            try
            {
                string actionDescription = string.Empty;
                string description = string.Empty;
                // The key depends on both states. If the after state has a flag, the key is
                // repository-modify-tortenex. If neither state has one, it is repository-modify.
                // If only the before state has one, it is repository-modify-from-tortenex.
                if (afterRepository.NonHierarchyStructure.HasValue)
                {
                    DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, string>(e =>
                    {
                        return e.GetConfiguration("repository-modify-tortenex");
                    });

                    actionDescription = "repository-modify-tortenex";
                    // The before flag is optional here. Without a value its field is empty;
                    // otherwise it reads "Is Hierarchy Folder: " plus the negated flag, for
                    // example True for a stored false. The after flag always has a value in this
                    // branch.
                    description = $"{beforeRepository.ArchiveType},{beforeRepository.ArchiveName},{beforeRepository.ArchivePath},{beforeRepository.SearchingLevel},{(!beforeRepository.NonHierarchyStructure.HasValue ? "" : "Is Hierarchy Folder: " + !beforeRepository.NonHierarchyStructure.Value)},{GetRepoStatus(beforeRepository.Status)},{afterRepository.ArchiveType},{afterRepository.ArchiveName},{afterRepository.ArchivePath},{afterRepository.SearchingLevel},{!afterRepository.NonHierarchyStructure.Value},{GetRepoStatus(afterRepository.Status)}";
                }
                else
                {
                    DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, string>(e =>
                    {
                        // The same condition picks both the configuration key here and
                        // actionDescription below, so the two always agree.
                        return e.GetConfiguration(!beforeRepository.NonHierarchyStructure.HasValue ? "repository-modify" : "repository-modify-from-tortenex");
                    });

                    actionDescription = !beforeRepository.NonHierarchyStructure.HasValue ? "repository-modify" : "repository-modify-from-tortenex";
                    // Ten fields for before and after, plus a last field: a single space when the
                    // before state had no flag, otherwise the negated before flag, for example
                    // False for a stored true.
                    description = $"{beforeRepository.ArchiveType},{beforeRepository.ArchiveName},{beforeRepository.ArchivePath},{beforeRepository.SearchingLevel},{GetRepoStatus(beforeRepository.Status)},{afterRepository.ArchiveType},{afterRepository.ArchiveName},{afterRepository.ArchivePath},{afterRepository.SearchingLevel},{GetRepoStatus(afterRepository.Status)},{(!beforeRepository.NonHierarchyStructure.HasValue ? " " : (!beforeRepository.NonHierarchyStructure.Value).ToString())}";
                }

                var audit = new AuditTrailEntity
                {
                    ActionType = ActionType.Modify,
                    AuditDateTime = DateTime.Now,
                    Description = actionDescription,
                    ObjectType = ObjectType.Repository,
                    UserName = loginUser.FullName,
                    Parameters = description,
                };

                DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, int>(e =>
                {
                    return e.Add(audit);
                });
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Failed to record the audit trail. Error message: {0}", ex.Message);
            }
        }

        private void LogModifyingRepositoryValidationAction(DossierView.ArchiveRepository beforeRepository, DossierView.ArchiveRepository afterRepository, TrsVwrUser loginUser, IStringLocalizer stringLocalizer)
        {
            try
            {
                // The zone is resolved inside the try. An unknown zone id makes
                // FindSystemTimeZoneById throw, which is logged, and then no entry is written.
                var configUser = _apiLoginService.User;
                string zoneUser = _apiUserService.GetCurrentTimeZoneUser(configUser);
                TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById(zoneUser);

                string actionDescription = string.Empty;
                string description = string.Empty;

                DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, string>(e =>
                {
                    return e.GetConfiguration("repository-autovalidation-modify");
                });

                actionDescription = "repository-autovalidation-modify";
                // Each date is converted to the user's zone and formatted as yyyy-MM-dd HH:mm:ss,
                // then a space and the TimeZoneInfo text; a null date interpolates as an empty
                // field. ExportXMLReportType.Value throws for a null type, which also ends in the
                // catch.
                description = $"{beforeRepository.ArchiveType},{beforeRepository.ArchiveName},{beforeRepository.AutoValidation},{ExportXMLReportTypeToString(beforeRepository.ExportXMLReportType.Value, stringLocalizer)},{(beforeRepository.ValidateFromDate.HasValue ? DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(beforeRepository.ValidateFromDate.Value, zoneUser).ToString("yyyy'-'MM'-'dd' 'HH':'mm':'ss ") + timeZone : (object)beforeRepository.ValidateFromDate)},{afterRepository.ArchiveType},{afterRepository.ArchiveName},{afterRepository.AutoValidation},{ExportXMLReportTypeToString(afterRepository.ExportXMLReportType.Value, stringLocalizer)},{(afterRepository.ValidateFromDate.HasValue ? DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(afterRepository.ValidateFromDate.Value, zoneUser).ToString("yyyy'-'MM'-'dd' 'HH':'mm':'ss ") + timeZone : (object)afterRepository.ValidateFromDate)}";

                var audit = new AuditTrailEntity
                {
                    ActionType = ActionType.Modify,
                    AuditDateTime = DateTime.Now,
                    Description = actionDescription,
                    ObjectType = ObjectType.Repository,
                    UserName = loginUser.FullName,
                    Parameters = description,
                };

                // Any failure, including the conversions above, is logged and swallowed, so the
                // auto-validation update still reports success.
                DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, int>(e =>
                {
                    return e.Add(audit);
                });
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Failed to record the audit trail. Error message: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Log refresh repository cache
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="loginUser"></param>
        private void LogRefreshRepositoryCacheAction(DossierView.ArchiveRepository repository, TrsVwrUser loginUser)
        {
            try
            {
                string actionDescription = string.Empty;
                string description = string.Empty;

                // The refresh entry always uses one key and the five plain fields, with no
                // tortenex variant, and is recorded as a Modify action.
                DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, string>(e =>
                {
                    return e.GetConfiguration("repository-refresh-cache");
                });

                description = $"{repository.ArchiveType},{repository.ArchiveName},{repository.ArchivePath},{repository.SearchingLevel},{GetRepoStatus(repository.Status)}";
                actionDescription = "repository-refresh-cache";

                var audit = new AuditTrailEntity
                {
                    ActionType = ActionType.Modify,
                    AuditDateTime = DateTime.Now,
                    Description = actionDescription,
                    ObjectType = ObjectType.Repository,
                    UserName = loginUser.FullName,
                    Parameters = description,
                };

                DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, int>(e =>
                {
                    return e.Add(audit);
                });
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Failed to record the audit trail. Error message: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Maps the stored export type to a localized label: 0, 1 and 2 give the Alway, None and
        /// Default keys; any other number gives an empty string.
        /// </summary>
        private string ExportXMLReportTypeToString(int ExportXMLReportType, IStringLocalizer stringLocalizer)
        {
            string result = String.Empty;
            if (ExportXMLReportType == 0)
            {
                result = stringLocalizer["Validation.ExportXML.Alway"].Value;
            }
            else if (ExportXMLReportType == 1)
            {
                result = stringLocalizer["Validation.ExportXML.None"].Value;
            }
            else if (ExportXMLReportType == 2)
            {
                result = stringLocalizer["Validation.ExportXML.Default"].Value;
            }

            return result;
        }

        /// <summary>
        /// Null gives an empty string. Otherwise Enum.GetName returns the member name, or null for
        /// a number with no named member.
        /// </summary>
        private string GetStringEnum(Type type, int? value)
        {
            if (!value.HasValue)
            {
                return string.Empty;
            }

            return Enum.GetName(type, value);
        }

        #endregion

        #region Dms Tree

        /// <summary>
        /// Get all volumes from specific endpoint
        /// </summary>
        /// <param name="endPoint">Endpoint key and DMS driver name</param>
        /// <param name="dmsRepository">Dms repository instance</param>
        /// <param name="cancellationToken">Token cancellation</param>
        /// <returns>List&lt;DmsNode&gt;.</returns>
        public List<DmsNode> GetDmsVolumeNodes(KeyValuePair<string, string> endPoint, IDmsMetaRepository dmsRepository, CancellationToken cancellationToken)
        {
            var dmsNodeList = new List<DmsNode>();
            // An endpoint without a key yields an empty list before any DMS call is made.
            if (string.IsNullOrEmpty(endPoint.Key))
            {
                return dmsNodeList;
            }

            try
            {
                // The endpoint value is the driver name and picks how volumes are found. The three
                // named drivers list volumes through DmsAccessUtil. Every other driver, including
                // File System, goes through the credential's DMS mappings and logs into each
                // volume.
                switch (endPoint.Value)
                {
                    case "Documentum":
                    case "SharePoint2013":
                    case "TortenexVault":
                        var volumes = DmsAccessUtil.GetVolumes(endPoint.Value, this.DmsCredential);
                        if (volumes != null)
                        {
                            foreach (var volume in volumes)
                            {
                                // Cancellation only stops the loop, so the nodes gathered so far
                                // are returned rather than an empty list.
                                if (cancellationToken.IsCancellationRequested)
                                {
                                    break;
                                }

                                // Volumes the credential cannot access are left out without any
                                // message.
                                if (DmsAccessUtil.CanAccessVolume(this.DmsCredential, volume.RootFolderPath, endPoint.Value))
                                {
                                    // Icon is the lowercased driver name, for example
                                    // SharePoint2013 becomes sharepoint2013; Id comes from the
                                    // volume object's hash code.
                                    DmsNode dmsNode = new DmsNode
                                    {
                                        Id = volume.GetHashCode().ToString(),
                                        DriverName = endPoint.Value,
                                        Icon = endPoint.Value.ToLower(),
                                        Name = volume.Name,
                                        Type = "volume",
                                        HasChildren = true,
                                        Path = volume.RootFolderPath,
                                    };
                                    dmsNodeList.Add(dmsNode);
                                }
                            }
                        }

                        break;
                    case "File System":
                    default:
                        // Only mappings whose Dms equals the driver name are used. Each names a
                        // volume and the user to log into it with.
                        foreach (var mapping in this.DmsCredential.DmsMappings.Where(m => m.Dms == endPoint.Value))
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                break;
                            }

                            var vol = dmsRepository.GetVolume(endPoint.Key, mapping.Volume);

                            // The stored password is decrypted with the mapped user name as key,
                            // then used for the volume login.
                            string password = new DesEncode(mapping.EncryptedPassword, true, mapping.MappedUserName).DecryptValue;
                            dmsRepository.VolumeLogin(vol, mapping.MappedUserName, password);
                            // A failed login leaves the volume out of the list; nothing is
                            // reported to the caller.
                            if (vol.IsLoggedOn)
                            {
                                // Path falls back to the volume name when the volume has no root
                                // folder.
                                DmsNode dmsNode = new DmsNode
                                {
                                    Id = vol.GetHashCode().ToString(),
                                    DriverName = endPoint.Value,
                                    Icon = "filesystem",
                                    Name = vol.Name,
                                    Type = "volume",
                                    HasChildren = true,
                                    Path = vol.RootFolder == null ? vol.Name : vol.RootFolder.FullPath,
                                };
                                dmsNodeList.Add(dmsNode);
                            }
                        }

                        break;
                }
            }
            catch (Exception)
            {
                _log.Error($"An error occured when getting volume nodes of driver {endPoint.Value} at {nameof(GetDmsVolumeNodes)}.");

                throw;
            }

            return dmsNodeList;
        }

        /// <summary>
        /// Lists the children.
        /// </summary>
        /// <param name="parentFolder">The parent folder.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>List&lt;DmsNode&gt;.</returns>
        public List<DmsNode> ListChildren(DmsNode parentFolder, IDmsMetaRepository dmsRepository, CancellationToken cancellationToken)
        {
            var dmsNodeList = new List<DmsNode>();
            if (parentFolder == null)
            {
                return dmsNodeList;
            }

            try
            {
                // Cancellation is checked once, before the fetch; once folders are listed, all of
                // them are returned.
                if (cancellationToken.IsCancellationRequested)
                {
                    return dmsNodeList;
                }

                var subfolders = DmsAccessUtil.GetDmsFolders(parentFolder.Path, parentFolder.DriverName, this.DmsCredential);
                foreach (var folder in subfolders)
                {
                    // HasChildren is always true, so every folder shows as expandable until it is
                    // opened and its own children are listed.
                    DmsNode dmsNode = new DmsNode
                    {
                        Id = folder.GetHashCode().ToString(),
                        DriverName = folder.Driver,
                        Icon = "fa-folder",
                        Name = folder.Name,
                        Type = "folder",
                        HasChildren = true,
                        Path = folder.FullPath
                    };

                    dmsNodeList.Add(dmsNode);
                }
            }
            catch (Exception)
            {
                _log.Error($"An error occured when listing children of path {parentFolder.Path} at {nameof(ListChildren)}.");

                throw;
            }

            return dmsNodeList;
        }

        /// <summary>
        /// Validates selected dms node.
        /// </summary>
        /// <param name="path">The selected node path.</param>
        /// <param name="driver">Name of the driver.</param>
        /// <returns>DmsNode.</returns>
        public DmsNode ValidateDmsNode(string path, string driver, CancellationToken cancellationToken)
        {
            var dmsNode = new DmsNode();
            try
            {
                // A cancelled request returns a node with no fields set.
                if (cancellationToken.IsCancellationRequested)
                {
                    return dmsNode;
                }

                // An inaccessible path throws, so callers get an exception rather than an empty
                // node; the catch logs it and rethrows.
                if (!DmsAccessUtil.CanAccessVolume(this.DmsCredential, path, driver))
                {
                    throw new Exception("The specified value is not valid volume name");
                }

                // The path is used as both name and path, and the node is typed as a volume.
                dmsNode = new DmsNode
                {
                    Id = dmsNode.GetHashCode().ToString(),
                    DriverName = driver,
                    Icon = "computer",
                    Name = path,
                    Type = "volume",
                    HasChildren = true,
                    Path = path
                };
            }
            catch (Exception)
            {
                _log.Error($"An error occured when validating dms node with path {path} at {nameof(ValidateDmsNode)}.");

                throw;
            }

            return dmsNode;
        }
        #endregion

        #region Webtop Setting

        /// <summary>
        /// Gets the doc base configuration
        /// </summary>
        /// <returns>List&lt;Webtop&gt;.</returns>
        public List<Webtop> GetDocBaseConfig(CancellationToken cancellationToken)
        {
            var webtops = new List<Webtop>();
            try
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return webtops;
                }

                // Get the vollumes configure in Documentum
                var dmsv = DmsAccessUtil.GetVolumes("Documentum", this.DmsCredential);

                // Get the dmsconfiguration xml records
                var dmsConfig = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, XElement>(e =>
                {
                    return e.GetDmsConfigureElement();
                });

                // volumes stays null when no configuration element exists. Every Documentum volume
                // is then returned with only its name and root path.
                IEnumerable<XElement> volumes = null;
                if (dmsConfig != null)
                {
                    volumes = dmsConfig.XPathSelectElements(VOLUME);
                }

                foreach (var vol in dmsv)
                {
                    // Identify Basic Repo (volume) Properties
                    var webtop = new Webtop()
                    {
                        VolumeName = vol.Name,
                        RootPath = vol.RootFolderPath,
                    };

                    if (volumes != null)
                    {
                        foreach (var volume in volumes)
                        {
                            // Matching uses the value attribute and ignores case. The first match
                            // fills the settings and ends the inner loop; later duplicates are
                            // ignored.
                            if (!Util.GetAttributeValueInXmlNode(volume, VALUE)
                                .Equals(webtop.VolumeName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                continue;
                            }

                            FetchVolumeAttributes(volume, webtop);
                            break;
                        }
                    }

                    // Every Documentum volume is added, whether or not a configuration entry
                    // matched it.
                    webtops.Add(webtop);
                }
            }
            catch (Exception)
            {
                _log.Error($"An error occured when getting the docbase configuration at {nameof(GetDocBaseConfig)}.");

                throw;
            }

            return webtops;
        }

        /// <summary>
        /// Saves the docbase setting.
        /// </summary>
        /// <param name="docbase">The docbase.</param>
        /// <returns><c>true</c> if the setting was saved, <c>false</c> otherwise.</returns>
        public bool SaveDocbaseSetting(Webtop docbase, CancellationToken cancellationToken)
        {
            var success = false;
            try
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return false;
                }

                var webtopServer = docbase.Server;
                // The port is saved as text, so an int port of 8080 is stored as "8080".
                var webtopPort = docbase.Port.ToString();
                var webtopUrl = docbase.Url;
                // Read before saving so that the audit entry can show the previous server, port
                // and url. It is null when the volume has no settings yet or the lookup failed.
                var beforeModify = GetPreviousDocbaseSettings(docbase.VolumeName);

                success = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(e =>
                {
                    // Settings are saved under the volume name, the same key
                    // GetPreviousDocbaseSettings and GetDocBaseConfig match on.
                    return e.SaveSetting(webtopServer, webtopPort, webtopUrl, docbase.VolumeName);
                });

                if (success)
                {
                    LogModifyingDocBaseAction(beforeModify, docbase, this.CurrentUser);
                }
            }
            catch (Exception)
            {
                _log.Error($"An error occured when saving the docbase configuration at {nameof(SaveDocbaseSetting)}.");

                throw;
            }

            return success;
        }

        /// <summary>
        /// Log modify DOcbase Audit trail
        /// </summary>
        /// <param name="beforeDocbase"></param>
        /// <param name="afterDocbase"></param>
        /// <param name="loginUser"></param>
        public void LogModifyingDocBaseAction(Webtop beforeDocbase, Webtop afterDocbase, TrsVwrUser loginUser)
        {
            try
            {
                string actionDescription;
                string description;
                DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, string>(e =>
                {
                    return e.GetConfiguration("repository-docbase-modify");
                });
                actionDescription = "repository-docbase-modify";
                // With no previous settings, the first three fields are empty. A server srv, port
                // 8080 and url u then give ",,,srv,8080,u".
                description = beforeDocbase == null
                    ? $"{string.Empty},{string.Empty},{string.Empty},{afterDocbase.Server},{afterDocbase.Port},{afterDocbase.Url}"
                    : $"{beforeDocbase.Server},{beforeDocbase.Port},{beforeDocbase.Url},{afterDocbase.Server},{afterDocbase.Port},{afterDocbase.Url}";

                var audit = new AuditTrailEntity
                {
                    ActionType = ActionType.Modify,
                    AuditDateTime = DateTime.Now,
                    Description = actionDescription,
                    ObjectType = ObjectType.Repository,
                    UserName = loginUser.FullName,
                    Parameters = description,
                };
                DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, int>(e =>
                {
                    return e.Add(audit);
                });
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so a saved setting still reports success.
                _log.Error("Failed to add the audit trail", ex);
            }
        }

        /// <summary>
        /// Gets the previous docbase settings.
        /// </summary>
        /// <returns>Webtop.</returns>
        private Webtop GetPreviousDocbaseSettings(string volume)
        {
            Webtop webtop = null;
            try
            {
                // Get the dmsconfiguration xml records
                var dmsConfig = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, XElement>(e =>
                {
                    return e.GetDmsConfigureElement();
                });

                if (dmsConfig != null)
                {
                    foreach (var vol in dmsConfig.XPathSelectElements(VOLUME))
                    {
                        var volumeKey = Util.GetAttributeValueInXmlNode(vol, VALUE);
                        // Entries with an empty key are skipped. The name match ignores case, and
                        // only the first match is used.
                        if (string.IsNullOrEmpty(volumeKey) || !volumeKey.Equals(volume, StringComparison.InvariantCultureIgnoreCase))
                        {
                            continue;
                        }

                        // int.Parse throws on a missing or non-numeric port. The catch below logs
                        // it and the method returns null, the same as when no volume matches.
                        webtop = new Webtop
                        {
                            Url = Util.GetAttributeValueInXmlNode(
                                vol.XPathSelectElement(WEBTOP_SERVER), VALUE),
                            Server = Util.GetAttributeValueInXmlNode(
                                vol.XPathSelectElement(WEBTOP_SERVER), VALUE),
                            Port = int.Parse(Util.GetAttributeValueInXmlNode(
                                vol.XPathSelectElement(WEBTOP_PORT), VALUE)),
                        };

                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to get previous docbase by volume name: {volume}", ex);
            }

            return webtop;
        }
        #endregion

        #region Controller Related

        /// <summary>
        /// Rebuilds the type of the archive.
        /// </summary>
        /// <param name="repository">The repository.</param>
        private void RebuildArchiveType(ArchiveRepository repository)
        {
            // The volume manager's known type for the path's volume is used first. Only when it
            // reports Unsupported is the type worked out from the path and the incoming type. The
            // result replaces repository.ArchiveType in place.
            var instance = DmsVolumeManager.GetDmsVolumeManagerInstance(DmsCredential);
            string volumeName = DmsAccessUtil.GetVolumeName(repository.ArchivePath, DmsCredential);

            var volType = instance.GetVolumeType(volumeName);
            if (volType == DmsVolumeType.Unsupported)
            {
                volType = DmsAccessUtil.InitialVolumeType(repository.ArchivePath, repository.ArchiveType, DmsCredential);
            }

            // The final archive type combines the incoming type with the volume type found above.
            repository.ArchiveType = DmsAccessUtil.GetArchiveType(repository.ArchiveType, volType, DmsCredential);
        }

        public async Task<object> GetArchiveType(string path, string archiveType)
        {
            // Same type resolution as RebuildArchiveType, but nothing is changed. The work runs on
            // a thread-pool thread, and the result is wrapped as an anonymous object with a data
            // property.
            return await Task.Run(() =>
            {
                var instance = DmsVolumeManager.GetDmsVolumeManagerInstance(DmsCredential);
                string volumeName = DmsAccessUtil.GetVolumeName(path, DmsCredential);
                var volType = instance.GetVolumeType(volumeName);
                if (volType == DmsVolumeType.Unsupported)
                {
                    volType = DmsAccessUtil.InitialVolumeType(path, archiveType, DmsCredential);
                }

                return new { data = DmsAccessUtil.GetArchiveType(archiveType, volType, DmsCredential) };
            });
        }

        /// <summary>
        /// Validates the business data.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <returns>ApiResult.</returns>
        private ApiResult ValidateBusinessData(ArchiveRepository repository)
        {
            var apiResult = new ApiResult();
            try
            {
                // Existence is checked only when the path check passed, so an invalid path reports
                // only the path error.
                apiResult = ValidatePath(repository);
                apiResult = apiResult.Success ? ValidateExistence(repository) : apiResult;
            }
            catch (Exception ex)
            {
                // Any exception, such as a DMS access failure or a null name during the duplicate
                // check, becomes a failed result. The result carries the general error key with
                // the path as its parameter instead of propagating.
                _log.Error($"An error occured when access to the path {repository.ArchivePath.Trim()}. Please make sure the path is valid.", ex);

                var msg = new ErrorMessage
                {
                    MessageSubject = "RepositorySettings.Error.GeneralMessage",
                    Type = MessageType.Error,
                    Params = new List<string>
                    {
                        repository.ArchivePath,
                    },
                };
                apiResult.Success = false;
                apiResult.Messages.Add(msg);

                return apiResult;
            }

            return apiResult;
        }

        /// <summary>
        /// Validates the path.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <returns>ApiResult.</returns>
        private ApiResult ValidatePath(ArchiveRepository repository)
        {
            var apiResult = new ApiResult();

            // Changes the repository in place: the type is rebuilt, and the path is trimmed with
            // slashes turned into backslashes. All later checks and the caller see these
            // normalized values.
            RebuildArchiveType(repository);
            repository.ArchivePath = repository.ArchivePath.Trim().Replace("/", "\\");

            var folderInfo = DmsAccessUtil.GetInformationDmsFolder(repository.ArchivePath, this.DmsCredential);
            // A null folder lookup means the path does not resolve in the DMS. The result then
            // fails with the invalid-path key.
            if (folderInfo == null)
            {
                apiResult.Success = false;
                apiResult.Messages.Add(new ErrorMessage
                {
                    MessageSubject = "RepositorySettings.Error.InvalidPath",
                    Type = MessageType.Error,
                });
            }

            return apiResult;
        }

        /// <summary>
        /// Validates the existence.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <returns>ApiResult.</returns>
        private ApiResult ValidateExistence(ArchiveRepository repository)
        {
            var apiResult = new ApiResult();

            // A duplicate is another repository of the same rebuilt type with a different key and
            // either the same name, lowercased and trimmed, or the same path ignoring case. An
            // insert named " Main " clashes with an existing "main"; an update of key 5 never
            // clashes with key 5 itself.
            var existed = GetArchiveRepositories(repository.ArchiveType)
                .FirstOrDefault(x => x.Key != repository.Key &&
                             (x.ArchiveName.ToLower().Trim() == repository.ArchiveName.ToLower().Trim() || x.ArchivePath.Equals(repository.ArchivePath, StringComparison.OrdinalIgnoreCase)));

            if (existed != null)
            {
                // Reported as a warning, but Success is still false, so insert and update stop
                // before saving.
                apiResult.Success = false;
                apiResult.Messages.Add(new ErrorMessage
                {
                    MessageSubject = "RepositorySettings.Warning.existence",
                    Type = MessageType.Warning,
                });
            }

            return apiResult;
        }

        /// <summary>
        /// Chatch attributes to the  volume.
        /// </summary>
        /// <param name="dmsConfig">The dms config.</param>
        /// <param name="webtop">The webtop.</param>
        private void FetchVolumeAttributes(XElement dmsConfig, Webtop webtop)
        {
            // Missing input leaves the webtop unchanged.
            if (webtop == null || dmsConfig == null)
            {
                return;
            }

            // Url is optional and stays empty when its element is missing or has no attributes.
            // Server and Port are required: a missing element throws NullReferenceException and a
            // non-numeric port throws FormatException, both ending in GetDocBaseConfig's catch.
            string surl = string.Empty;
            var volumeElement = dmsConfig.XPathSelectElement(WEBTOP_URL);
            if (volumeElement != null && volumeElement.Attributes().Count() > 0)
            {
                surl = volumeElement.Attribute(VALUE).Value;
            }

            webtop.Server = dmsConfig.XPathSelectElement(WEBTOP_SERVER).Attribute(VALUE).Value;
            webtop.Port = int.Parse(dmsConfig.XPathSelectElement(WEBTOP_PORT).Attribute(VALUE).Value);
            webtop.Url = surl;
        }

        /// <summary>
        /// Gets the label of a connection status.
        /// </summary>
        /// <param name="status">The status code.</param>
        /// <returns>The status label.</returns>
        private string StatusLabel(int status)
        {
            // 1, 2 and 3 map to Active, Disabled and Frozen; any other status gives an empty
            // label.
            string label = string.Empty;
            if (status == 1)
            {
                label = "Active";
            }
            else if (status == 3)
            {
                label = "Frozen";
            }
            else if (status == 2)
            {
                label = "Disabled";
            }

            return label;
        }
        #endregion

        #region Vault

        /// <summary>
        /// Logs the adding eCTD connection action.
        /// </summary>
        /// <param name="ectdCon">The eCTD connection.</param>
        /// <param name="loginUser">The login user.</param>
        public virtual void LogAddingEctdConnectionAction(DossierView.EctdConnection ectdCon, TrsVwrUser loginUser)
        {
            // Failures are logged and swallowed, so the connection operation this follows is not
            // affected.
            try
            {
                DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, string>(e =>
                {
                    return e.GetConfiguration("ectd-connection-add");
                });

                string actionDescription = "ectd-connection-add";
                // Parameters hold type, users, data source, name, catalog, status label and API
                // address. The password is not part of the entry.
                string description = $"{ectdCon.DBType},{ectdCon.DBUser},{ectdCon.EctdUser},{ectdCon.DataSource},{ectdCon.Name},{ectdCon.Catalog},{StatusLabel(ectdCon.Status)},{ectdCon.ApiAddressUrl}";

                var audit = new AuditTrailEntity
                {
                    ActionType = ActionType.Add,
                    AuditDateTime = DateTime.Now,
                    Description = actionDescription,
                    ObjectType = ObjectType.EctdConnection,
                    UserName = loginUser.FullName,
                    Parameters = description,
                };

                DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, int>(e =>
                {
                    return e.Add(audit);
                });
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Failed to add the audit trail. Error message: {0}", ex.Message);
            }
        }

        public bool TestConnectionDB(DossierView.EctdConnection connection)
        {
            bool result = false;
            try
            {
                // DecryptValue returns the input unchanged when it cannot decrypt, so the value
                // used here is either the decrypted text or the stored text.
                var parameterValue = DecryptValue(connection.DBPassword, connection.DBUser);

                string connectionString = string.Empty;

                // Every type other than SQLServer is built with the Oracle template, which takes
                // no catalog.
                if (connection.DBType is DossierView.DatabaseType.SQLServer)
                {
                    connectionString = string.Format(SQL_CONN, connection.DataSource, connection.DBUser, parameterValue, connection.Catalog);
                }
                else
                {
                    connectionString = string.Format(ORACLE_CONN, connection.DataSource, connection.DBUser, parameterValue);
                }

                // The result is whatever TestDBConnection reports for the built connection string.
                result = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, bool>(s =>
                {
                    return s.TestDBConnection(connectionString);
                });
            }
            catch (Exception ex)
            {
                result = false;

                // Data source and user are logged with the exception, then the exception is
                // rethrown to the caller.
                _log.Error("Failed to test connect DB: " + connection.DataSource + " by user: " + connection.DBUser, ex);
                throw;
            }

            return result;
        }

        public string DecryptValue(string encryptedValue, string encryptedKey)
        {
            // Starts as the input, so a failed decryption returns the input unchanged.
            var value = encryptedValue;

            try
            {
                var des = new DesEncode(encryptedValue, true, encryptedKey);
                if (des.CanDecode)
                {
                    value = des.DecryptValue;
                }

                // The fallback runs when the first decoder cannot decode or yields null. It
                // creates a DES provider through CryptographyProvider with the same value and key.
                if (!des.CanDecode || value == null)
                {
                    var res = CryptographyProvider.InitializeFactories()
                                    .ExecuteCreation(CryptographyAlgorithm.Des, encryptedValue, true, encryptedKey);

                    if (res.CanDecode)
                    {
                        value = res.DecryptValue;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed. value then holds the input or whatever the
                // first decoder produced before the failure.
                _log.Error("Failed to decrypt value.", ex);
            }

            return value;
        }

        private string GetRepoStatus(int? statusCode)
        {
            // Null and unknown codes both give an empty string. The int is cast to
            // RepositoryStatus, so the mapping follows that enum's values.
            if (statusCode is null)
            {
                return string.Empty;
            }

            switch ((RepositoryStatus)statusCode)
            {
                case RepositoryStatus.Active:
                    return "Active";
                case RepositoryStatus.Disabled:
                    return "Disabled";
                case RepositoryStatus.Frozen:
                    return "Frozen";
                default:
                    return string.Empty;
            }
        }
        #endregion

        private DateTime FormatDateAccordingTimezone(DateTime datetime)
        {
            // Converts a server-local date to the current user's zone. The zone is looked up again
            // on every call, so a list conversion repeats the lookup per item.
            string zoneUser = this._apiUserService.GetCurrentTimeZoneUser(this._apiLoginService.User);
            return DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(datetime, zoneUser);
        }
    }
}

/*
 * Base for DMS business classes that holds a metadata repository, a manager, a validation object
 * and a configuration service, each built by its factory only on first access. Its shared services
 * find a volume through the driver's endpoint and the repository, and can check that the logged-on
 * user is able to log in to that volume. Dispose releases only those of the repository, manager
 * and validation objects that were actually created.
 */
using VELTATIA.TRS.API.Core.Exceptions;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using System;
using System.IO;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Core.Business
{
    public abstract class BaseDmsBusiness : IDisposable
    {

        private readonly Lazy<IDmsMetaRepository> _dmsRepo;
        private readonly Lazy<IDmsManager> _dmsManager;
        private readonly Lazy<IDmsValidation> _dmsValidation;
        private readonly Lazy<DmsConfigurationService> _dmsConfigService;

        /// <summary>
        /// The factories are not called here; each one runs at most once, the first time its
        /// accessor is read.
        /// </summary>
        protected BaseDmsBusiness(Func<IDmsMetaRepository> dmsMetaRepositoryFactory,
            Func<IDmsManager> dmsManagerFactory,
            Func<IDmsValidation> dmsValidationFactory,
            Func<DmsConfigurationService> dmsConfigFactory)
        {
            _dmsRepo = new Lazy<IDmsMetaRepository>(dmsMetaRepositoryFactory);
            _dmsManager = new Lazy<IDmsManager>(dmsManagerFactory);
            _dmsValidation = new Lazy<IDmsValidation>(dmsValidationFactory);
            _dmsConfigService = new Lazy<DmsConfigurationService>(dmsConfigFactory);
        }

        #region Services

        /// <summary>
        /// Returns true only if a logged-on user exists, that user has a DMS mapping, and
        /// VolumeTryLogin for that user and volume returns zero or more. The login attempt runs on
        /// the thread pool and is skipped when either earlier check fails.
        /// </summary>
        public async Task<bool> IsAuthenticated(DmsVolume volume)
        {
            var result = this.DmsRepo?.LoggedOnUser != null &&
                         this.DmsRepo.LoggedOnUser.HasDmsMapping();
            if (result)
            {
                result = await Task.Run(() => DmsRepo.VolumeTryLogin(DmsRepo.LoggedOnUser, volume)) >= 0;
            }

            if (result)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// If the driver has an empty endpoint, the result is null rather than an exception. A
        /// missing volume, or one with an empty name, throws VolumeNotFoundException. When
        /// authRequired is set, a failed IsAuthenticated check throws DmsUnauthenticatedException
        /// with the volume's name.
        /// </summary>
        public async Task<DmsVolume> GetVolume(string driver, string volume, bool authRequired)
        {
            var driverEndpoint = this.DmsManager.GetDriverServiceEndpoint(driver);
            if (string.IsNullOrEmpty(driverEndpoint))
            {
                return await Task.FromResult((DmsVolume)null);
            }

            var targetVolume = await Task.Run(() => DmsRepo.GetVolume(driverEndpoint, volume));
            if (targetVolume == null || string.IsNullOrEmpty(targetVolume?.Name ?? string.Empty))
            {
                throw new VolumeNotFoundException(driver, volume);
            }

            if (authRequired && !await IsAuthenticated(targetVolume))
            {
                throw new DmsUnauthenticatedException(driver, targetVolume.Name);
            }

            return await Task.FromResult(targetVolume);
        }

        #endregion

        #region Accessors

        public IDmsMetaRepository DmsRepo
        {
            get
            {
                return this._dmsRepo.Value;
            }
        }

        public IDmsManager DmsManager
        {
            get
            {
                return _dmsManager.Value;
            }
        }

        public IDmsValidation DmsValidation
        {
            get
            {
                return _dmsValidation.Value;
            }
        }

        public DmsConfigurationService DmsConfigService
        {
            get
            {
                return _dmsConfigService.Value;
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// A null or empty path gives an empty string; any other path goes to
        /// Path.GetDirectoryName. For example, docs\report\a.pdf gives docs\report, and a root path
        /// gives null.
        /// </summary>
        protected string GetParentPathofFullFilePath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            else
            {
                return Path.GetDirectoryName(path);
            }
        }


        #endregion

        #region Dispose
        /// <summary>
        /// Checks IsValueCreated first, so disposing never calls a factory; the configuration
        /// service is not disposed here.
        /// </summary>
        public virtual void Dispose()
        {
            if (_dmsRepo.IsValueCreated)
            {
                _dmsRepo.Value?.Dispose();
            }

            if (_dmsManager.IsValueCreated)
            {
                _dmsManager.Value?.Dispose();
            }

            if (_dmsValidation.IsValueCreated)
            {
                _dmsValidation.Value?.Dispose();
            }
        }
        #endregion
    }
}

/*
 * Base class for DMS controllers that turns DMS failures into HTTP responses with localized
 * messages. HandleError is the entry point: it checks the exception type and routes to
 * VolumeNotFound, Unauthenticated, FolderNotFound or FileNotFound. Each of these builds a fault
 * model that carries a numeric ErrorCode and a message from CommonLocalizer. IsAuthenticated lets
 * derived controllers test volume access before doing work.
 */
using VELTATIA.TRS.API.Core.Exceptions;

using VELTATIA.TRS.API.Core.Models;

using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

using log4net;

using System;
using System.IO;
using System.Reflection;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;

namespace VELTATIA.TRS.API.Core.Controllers
{
    /// <summary>
    /// Base controller for Dms controllers
    /// </summary>
    public abstract class DmsBaseController : BaseController
    {
        #region [ Constant ]

        /// <summary>
        /// These are resource keys looked up through CommonLocalizer; each message takes one format
        /// argument, such as the volume, path or file name.
        /// </summary>
        private const string ERR_VolumeNotFound = "Err_VolumeNotFound";

        private const string ERR_AccessDenied = "Err_DmsAccessDenied";

        private const string ERR_FolderNotFound = "Err_FolderNotFound";

        private const string ERR_FileNotFound = "Err_FileNotFound";

        #endregion

        #region [ ctor ]
        /// <summary>
        /// Passes the repository factory on to BaseController; apart from the static logger, this
        /// class keeps no state of its own.
        /// </summary>
        protected DmsBaseController(
            IHttpContextAccessor httpContextAccessor,
            Func<IDmsMetaRepository> dmsMetaRepositoryFunc)
            : base(httpContextAccessor, dmsMetaRepositoryFunc)
        {
        }
        #endregion

        #region [ methods ]


        /// <summary>
        /// Volume not found
        /// </summary>
        /// <param name="volume"></param>
        /// <returns></returns>
        protected IActionResult VolumeNotFound(string volume)
        {
            var msg = CommonLocalizer.GetString(ERR_VolumeNotFound, volume);
            var errorModel = new DmsFaultModel
            {
                ErrorCode = 2,
                Message = msg
            };

            // Unlike the folder and file variants, this method logs the fault model before
            // returning 400.
            Log.Error(errorModel);

            return BadRequest(errorModel);
        }

        protected IActionResult FolderNotFound(string path)
        {
            var msg = CommonLocalizer.GetString(ERR_FolderNotFound, path);
            var errorModel = new DmsFaultModel
            {
                ErrorCode = 4,
                Message = msg
            };

            return BadRequest(errorModel);
        }

        protected IActionResult FileNotFound(string name)
        {
            var msg = CommonLocalizer.GetString(ERR_FileNotFound, name);
            var errorModel = new DmsFaultModel
            {
                ErrorCode = 5,
                Message = msg
            };

            return BadRequest(errorModel);
        }

        protected virtual IActionResult Unauthenticated(string driverName, string volume, string location)
        {
            // The message names the location when one is given and falls back to the volume
            // otherwise. The 403 response also carries the driver, volume and location.
            var msg = CommonLocalizer.GetString(ERR_AccessDenied, string.IsNullOrEmpty(location) ? volume : location);
            var errorModel = new DmsUnauthenticatedModel
            {
                ErrorCode = 1,
                Driver = driverName,
                Volume = volume,
                Location = location,
                Message = msg
            };

            return StatusCode(403, errorModel);
        }

        protected virtual bool IsAuthenticated(IDmsMetaRepository repo, DmsVolume volume)
        {
            if (repo == null)
            {
                throw new ArgumentNullException(nameof(repo));
            }
            if (volume == null)
            {
                throw new ArgumentNullException(nameof(volume));
            }

            // Throws on a null repository or volume. Access requires a logged-on user with a DMS
            // mapping and a non-negative VolumeTryLogin result, so a result of -1 gives false. The
            // && chain stops early, so VolumeTryLogin is never called without a mapped user.
            return repo.LoggedOnUser != null
                && repo.LoggedOnUser.HasDmsMapping()
                && repo.VolumeTryLogin(repo.LoggedOnUser, volume, null) >= 0;
        }

        protected IActionResult HandleError(Exception ex)
        {
            // Known DMS exceptions are tested in this order and mapped to 400 or 403 responses.
            // Any other exception is logged and passed to InternalServer from the base controller.
            if (ex is VolumeNotFoundException)
            {
                return VolumeNotFound((ex as VolumeNotFoundException).Volume);
            }
            if (ex is DmsUnauthenticatedException)
            {
                var eD = ex as DmsUnauthenticatedException;
                // This exception carries no location, so an empty string is passed and the message
                // falls back to the volume name.
                return Unauthenticated(eD.Driver, eD.Volume, string.Empty);
            }
            if (ex is DmsAccessDeniedException)
            {
                var eR = ex as DmsAccessDeniedException;
                return Unauthenticated(eR.Driver, eR.Volume, eR.Location);
            }
            if (ex is FolderNotFoundException)
            {
                return FolderNotFound((ex as FolderNotFoundException).InitialID);
            }
            if (ex is Exceptions.FileNotFoundException)
            {
                return FileNotFound((ex as Exceptions.FileNotFoundException).Name);
            }

            Log.Error(ex);

            return InternalServer(ex);
        }

        #endregion

        #region [ private ]

        /// <summary>
        /// Static logger: in a static field initializer, MethodBase.GetCurrentMethod resolves to
        /// the type initializer, so the logger is named after DmsBaseController.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        #endregion

    }

}

/*
 * Serves DMS volume queries under api/dms/Volume: listing a driver's volumes, fetching one volume,
 * alias lists, hidden volumes, an access check, and conversions between content types and file
 * extensions. Each action runs inside a timed log scope and hands its work to a VolumeBusiness
 * built on first use, which also turns volumes into models with ToDmsVolumeModel. Exceptions go to
 * the base HandleError, except that the access check turns a DmsUnauthenticatedException into
 * false.
 */
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Exceptions;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Core.Controllers
{
    [Route("api/dms/[controller]")]
    public class VolumeController : DmsBaseController
    {
        /// <summary>
        /// Created by the factory on first access, then shared by every action of this controller
        /// instance.
        /// </summary>
        private readonly Lazy<VolumeBusiness> _volumeBussiness;

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public VolumeController(IHttpContextAccessor httpContextAccessor,
                            Func<IDmsMetaRepository> dmsMetaRepositoryFunc,
                            Func<VolumeBusiness> volumeBusinessFactory)
            : base(httpContextAccessor, dmsMetaRepositoryFunc)
        {
            _volumeBussiness = new Lazy<VolumeBusiness>(volumeBusinessFactory);
        }

        #region DMS APIs

        [HttpGet("list")]
        public async Task<IActionResult> GetVolumesByDriver([FromQuery] string driverName)
        {
            // The driver name is part of the timer's label, so timings can be told apart for each
            // driver.
            using (var l = LogTimerFactory.DMSTimer(Log, "GetVolumesByDriver - Driver[" + driverName + "] "))
            {
                try
                {
                    var volmes = await _volumeBussiness.Value.GetVolumes(driverName);
                    // Select only builds the tasks. WhenAll runs all conversions at the same time
                    // and keeps the input order, so dmsVols[i] matches volmes[i]. If any
                    // conversion throws, WhenAll throws and HandleError answers.
                    var tasks = volmes.Select(async vol => await _volumeBussiness.Value.ToDmsVolumeModel(driverName, vol));
                    var dmsVols = await Task.WhenAll(tasks);
                    return Ok(dmsVols);
                }
                catch (Exception e)
                {
                    return HandleError(e);
                }
            }
        }

        [HttpGet]
        public async Task<IActionResult> GetVolume([FromQuery] string driverName, [FromQuery] string volumeName)
        {
            using (var l = LogTimerFactory.DMSTimer(Log, $"{nameof(GetVolume)} - [{driverName}] - [{volumeName}] "))
            {
                try
                {

                    // The third argument is false here, unlike in HasAccess, which passes true.
                    var dmsVol = await _volumeBussiness.Value.GetVolume(driverName, volumeName, false);
                    if (dmsVol != null)
                    {
                        var dmsVolModel = await _volumeBussiness.Value.ToDmsVolumeModel(driverName, dmsVol);
                        return Ok(dmsVolModel);
                    }
                    // A null volume still gives a success result, with a null value, rather than
                    // NotFound.
                    return Ok(null);
                }
                catch (Exception e)
                {
                    return HandleError(e);
                }
            }
        }

        [HttpGet("alias")]
        public async Task<IActionResult> GetAlias()
        {
            using (var l = LogTimerFactory.DMSTimer(Log, "GetAlias"))
            {
                try
                {
                    // The alias model comes straight from the business layer; this action adds
                    // only timing and error handling.
                    var aliasModel = await _volumeBussiness.Value.GetVolumeAlias();
                    return Ok(aliasModel);
                }
                catch (Exception e)
                {
                    return HandleError(e);
                }
            }
        }

        [HttpGet("accessibility")]
        public async Task<IActionResult> HasAccess([FromQuery] string driver, [FromQuery] string volume)
        {
            using (var l = LogTimerFactory.DMSTimer(Log, "GetAlias"))
            {
                try
                {
                    // Here the third argument is true. A DmsUnauthenticatedException is answered
                    // as false below, and a null volume also gives false.
                    var dmsVol = await _volumeBussiness.Value.GetVolume(driver, volume, true);
                    return Ok(dmsVol != null);
                }
                catch (DmsUnauthenticatedException e)
                {
                    Log.Error($"Driver: {driver} - Cannot get dmsVolume: {volume}");
                    Log.Error(e);
                    return Ok(false);
                }
                catch (Exception e)
                {
                    return HandleError(e);
                }
            }
        }

        [HttpGet("hidden")]
        public async Task<IActionResult> GetHiddenVolumes()
        {
            using (var l = LogTimerFactory.DMSTimer(Log, "GetHiddenVolumes"))
            {
                try
                {
                    var result = await _volumeBussiness.Value.GetDisabledVolumes();
                    return Ok(result);
                }
                catch (Exception e)
                {
                    return HandleError(e);
                }
            }
        }

        [HttpGet("file-extension")]
        public async Task<IActionResult> GetExtensionFromContentType([FromQuery] string driver, [FromQuery] string volume, [FromQuery] string contentType)
        {
            using (var l = LogTimerFactory.DMSTimer(Log, "GetExtensionFromContentType"))
            {
                try
                {
                    var dmsVol = await _volumeBussiness.Value.GetVolume(driver, volume, false);
                    var ext = _volumeBussiness.Value.DmsRepo.VolumeContentType2DosExt(dmsVol, contentType);
                    // The single extension is returned inside a one-element array.
                    return Ok(new string[] { ext });
                }
                catch (Exception e)
                {
                    return HandleError(e);
                }
            }
        }
        
        [HttpGet("contentType")]
        public async Task<IActionResult> GetContentTypesFromFileExtension([FromQuery] string driver, [FromQuery] string volume, [FromQuery] string fileExtension)
        {
            using (var l = LogTimerFactory.DMSTimer(Log, "GetContentTypesFromFileExtension"))
            {
                try
                {
                    var dmsVol = await _volumeBussiness.Value.GetVolume(driver, volume, false);
                    // When there is no volume, the response is an empty array, so it has the same
                    // shape as a successful lookup.
                    if (dmsVol != null)
                    {
                        var extensions = _volumeBussiness.Value.DmsRepo.VolumeDosExt2ContentType(dmsVol, fileExtension);
                        return Ok(extensions);
                    }
                    return Ok(new string[] { });
                }
                catch (Exception e)
                {
                    return HandleError(e);
                }
            }
        }

        [HttpGet("dmsManagementAlias")]
        public async Task<IActionResult> GetDmsManagementAlias()
        {
            using (var l = LogTimerFactory.DMSTimer(Log, "GetDmsManagementAlias"))
            {
                try
                {
                    var aliasModel = await _volumeBussiness.Value.GetVolumeDmsManagementAlias();
                    return Ok(aliasModel);
                }
                catch (Exception e)
                {
                    return HandleError(e);
                }
            }
        }
        #endregion
    }
}

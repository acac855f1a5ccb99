/*
 * Serves GET api/dms/CombineFullName. It passes the driver, volume and path query values to the
 * DMS metadata repository's CombineFullName and returns its success flag together with the
 * combined path. The call runs on a thread-pool task, and the repository is disposed when it
 * returns. The whole request, failures included, is timed under a label containing the three
 * inputs, and exceptions go to HandleError from DmsBaseController.
 */
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Core.Controllers
{
    [Route("api/dms/[controller]")]
    public class CombineFullNameController : DmsBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public CombineFullNameController(IHttpContextAccessor httpContextAccessor, Func<IDmsMetaRepository> dmsMetaRepositoryFunc) : base(httpContextAccessor, dmsMetaRepositoryFunc)
        { }

        [HttpGet]
        public async Task<IActionResult> Get([FromQuery] string driver, [FromQuery] string volume, [FromQuery] string path)
        {
            using (LogTimerFactory.DMSTimer(Log, $"{nameof(Get)} - [{driver}] [{volume}] [{path}]"))
            {
                try
                {
                    // Task.Run moves the synchronous repository call off the request thread.
                    var result = await Task.Run(() =>
                    {
                        using (IDmsMetaRepository repo = GetDmsMetaRepository())
                        {
                            bool success = repo.CombineFullName(driver, volume, path, out string newPath);
                            // DataResult pairs the flag with the out value, so the client receives
                            // newPath even when success is false.
                            return new DataResult<bool, string>(success, newPath);
                        }
                    });

                    return Ok(result);
                }
                catch (Exception ex)
                {
                    return HandleError(ex);
                }
            }
        }
    }
}

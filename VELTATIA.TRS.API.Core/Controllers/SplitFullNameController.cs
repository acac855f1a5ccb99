/*
 * Exposes a GET under api/dms/SplitFullName that splits a full DMS path into driver, volume and
 * path, using a repository from the base controller. The split runs on the thread pool inside a
 * timed log scope, and any exception goes to the base HandleError.
 */
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Core.Controllers
{
    [Route("api/dms/[controller]")]
    public class SplitFullNameController : DmsBaseController
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public SplitFullNameController(IHttpContextAccessor httpContextAccessor,
                                    Func<IDmsMetaRepository> dmsMetaRepositoryFunc)
            : base(httpContextAccessor, dmsMetaRepositoryFunc)
        {
        }

        #region DMS APIs

        [HttpGet]
        public async Task<IActionResult> Get([FromQuery] string fullPath)
        {
            using (var l = LogTimerFactory.DMSTimer(Log, "Get - [" + fullPath + "]"))
            {
                try
                {
                    // A new repository is opened for this one call and disposed right after it,
                    // before the model is built.
                    var result = await Task.Run(() =>
                        {
                            string driver, volume, path;
                            var isValidPath = false;
                            using (var r = GetDmsMetaRepository())
                            {
                                isValidPath = r.SplitFullName(fullPath, out driver, out volume, out path);
                            }
                            // The model is returned even when IsValidPath is false, holding
                            // whatever parts SplitFullName set. The flag, not the status code,
                            // tells whether the path was valid.
                            return new SplitFullNameModel()
                            {
                                Driver = driver,
                                Volume = volume,
                                Path = path,
                                IsValidPath = isValidPath
                            };
                        });
                    return Ok(result);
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

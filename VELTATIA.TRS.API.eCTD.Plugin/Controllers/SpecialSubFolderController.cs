/*
 * Exposes a POST endpoint at api/ectd/SpecialSubFolder/create that passes an application key and a
 * submission key to a CreateSpecialSubFolders command, returning its result as 200 OK or, on any
 * exception, logging it and answering through the base controller's InternalServer.
 */
using VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]

    public class SpecialSubFolderController : EctdBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public CreateSpecialSubFolders _createSpecialSubFolders;

        public SpecialSubFolderController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            // Resolved from the plugin's Unity container once per controller instance, not taken
            // as a constructor parameter.
            _createSpecialSubFolders = PluginPackage.PluginContainer.Resolve<CreateSpecialSubFolders>();
        }

        /// <summary>
        /// Creation of special sub folder for given application.
        /// </summary>
        /// <param name="applicationKey">application key</param>
        /// <param name="submissionKey">submission key</param>
        /// <returns></returns>
        [HttpPost]
        [Route("create")]
        public async Task<IActionResult> Create(long applicationKey, long submissionKey)
        {
            try
            {
                // A key absent from the request binds as 0 and is passed on unchecked.
                var result = await _createSpecialSubFolders.Create(applicationKey, submissionKey);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("Create throws exception", ex);
                return InternalServer(ex);
            }

        }

        public override void Dispose()
        {
            base.Dispose();
            // Cleared after base disposal, so a later Create call would throw
            // NullReferenceException and end in the catch block.
            _createSpecialSubFolders = null;
        }
    }
}

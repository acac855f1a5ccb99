using System;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Unity;
using VELTATIA.TRS.API.Core.Controllers;
using VELTATIA.TRS.API.NeeS.Plugin.Business;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.API.NeeS.Plugin.Controllers
{
    [Route("api/nees/[controller]")]
    public class CopyPastePubController : NeeSBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Func<CopyPasteNodeLogic> _copyPasteNodeFunc;

        public CopyPastePubController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _copyPasteNodeFunc = () => PluginPackage.PluginContainer.Resolve<CopyPasteNodeLogic>();
        }

        [HttpPost]
        [Route("PasteNode")]
        public async Task<ActionResult> PasteNode([FromBody] PasteNodeRequestModel request, CancellationToken cancellationToken)
        {
            var copyPasteLogic = _copyPasteNodeFunc();

            try
            {
                await copyPasteLogic.PasteNodes(request, cancellationToken);
                return Ok();
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(PasteNode)} throws exception", ex);
                return StatusCode(500);
            }
        }
    }
}

/*
 * Registers a routed controller that keeps a factory for the injected MessageBusiness but declares
 * no actions of its own.
 */
using VELTATIA.TRS.API.Core.Business;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Reflection;

namespace VELTATIA.TRS.API.Core.Controllers
{
    [Route("api/[controller]")]
    public class MessageController : BaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Func<MessageBusiness> _messageBusiness;

        public MessageController(IHttpContextAccessor httpContextAccessor, MessageBusiness messageBusiness) : base(httpContextAccessor)
        {
            // The lambda returns the same injected instance on every call.
            _messageBusiness = () => messageBusiness;
        }
    }
}

using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class IchController : EctdBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Func<ITrsApplication> _trsApplication;

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        protected IServiceHelper ServiceHelper
        {
            get
            {
                if ((_serviceHelper is null) && GetServiceHelper is not null)
                {
                    _serviceHelper = GetServiceHelper.Invoke();
                }

                return _serviceHelper;
            }
        }

        private IServiceHelper _serviceHelper;

        public IchController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _trsApplication = () => PluginPackage.PluginContainer.Resolve<ITrsApplication>();
        }

        [HttpGet]
        public async Task<IActionResult> Get()
        {
            var result = _trsApplication().IchDtdInfos.Where(ich => !ich.IsOutDateDtd).Select(ich => new IchViewModel
            {
                Ich = $"ICH {ich.IchDTDVersion}",
                IchType = "ICH",
                IchVersion = ich.IchDTDVersion
            }).ToList();

            foreach(IchViewModel ichViewModel in result.ToList())
            {
                var test = ServiceHelper.TemplateManager.GetEctdTemplates<Common.Core.Logic.EctdTemplate>("ICH", ichViewModel.IchVersion).FirstOrDefault();
                if(test == null)
                {
                    result.Remove(ichViewModel);
                }
            }
            var data = await Task.FromResult(result);
            return Ok(data);
        }

        public override void Dispose()
        {
            _trsApplication = null;
            base.Dispose();
        }
    }
}

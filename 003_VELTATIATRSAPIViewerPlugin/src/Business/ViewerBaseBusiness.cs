using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using VELTATIA.TRS.API.Viewer.Plugin.Resources;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Plugin;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    /// <summary>
    /// Base of the viewer plugin's business classes that also show the viewer resources (taken on
    /// first use).
    /// </summary>
    public abstract class ViewerBaseBusiness : BaseBusiness
    {
        private IStringLocalizer _viewerLocalizer;

        protected IStringLocalizer ViewerLocalizer
        {
            get
            {
                if (_viewerLocalizer == null)
                {
                    var context = DIContainerAccess.Instance.Resolve<IHttpContextAccessor>().HttpContext;
                    var factory = (IStringLocalizerFactory)context.RequestServices.GetService(typeof(IStringLocalizerFactory));
                    _viewerLocalizer = factory.Create(typeof(ViewerPluginResource));
                }

                return _viewerLocalizer;
            }
        }

        /// <summary>
        /// How many submissions (or dossiers) one page of the paged loads takes; the viewer setting
        /// "MaxProccesingSubmission", 10 when unset.
        /// </summary>
        protected int MaxProccesingSubmission => ViewerAppSettings.GetViewerConfigValue("MaxProccesingSubmission", 10);
    }
}

using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Pub.Framework.Logic;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;
using log4net;
using Microsoft.AspNetCore.Http;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    public class PublicationVolumeLogic : PublicationBrowserLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public PublicationVolumeLogic(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
        }

        public async Task<bool> StartNewVolume(long pubId, PublicationNodeModel selectedNode, bool isUserCreated, ViewMode currentView, CancellationToken cancellationToken)
        {
            var pub = await GetPublicationLogicService.GetPublication(pubId, true);

            var selectedIPubNode = PublicationBrowserService.FilterPubNodes(pub.RootNode.ChildNodes, new long[] { selectedNode.ID }, cancellationToken).SingleOrDefault();
            try
            {
                selectedIPubNode.StartNewVolume(isUserCreated);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("StartNewVolume throws exception", ex);
                }

                return false;
            }

            return true;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}

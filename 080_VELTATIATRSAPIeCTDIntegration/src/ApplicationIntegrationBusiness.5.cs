using System;

namespace VELTATIA.TRS.API.eCTD.Integration
{
    public partial class ApplicationIntegrationBusiness : IDisposable
    {
        /// <summary>
        /// Drops the services and factories Unity handed in, so a disposed instance holds none.
        /// </summary>
        public void Dispose()
        {
            _lockSectionService = null;
            _logicRegional = null;
            LockSections = null;
            GetServiceHelper = null;
            GetLockSectionService = null;
            GetEctdApplicationService = null;
            GetCacheFactory = null;
        }
    }
}

/*
 * Returns the eCTD dossiers that use cached mode, with each last-caching time converted into the
 * calling user's time zone. The constructor resolves the API login and user services from the DI
 * container. GetEctdDossiersWithCachedMode reads the user from the login service and asks the user
 * service for that user's time zone. It then obtains an eCTD manager through
 * GetEctdManagerBusiness and converts every returned date in place.
 */
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using System;
using System.Collections.Generic;
using log4net;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.JobView.Entity;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Admin;
using VELTATIA.TRS.Viewer.Dossier.Logic;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator
{
    /// <summary>
    /// Administrator business object built on ViewerBaseBusiness, which supplies the CurrentUser
    /// that is passed to the eCTD manager.
    /// </summary>
    public class ManualCacheBusiness : ViewerBaseBusiness
    {
        private ApiLoginService _apiLoginService;
        private static readonly ILog _log = LogManager.GetLogger(typeof(ValidateSubmissionBusiness));
        private ApiUserService _apiUserService;

        public ManualCacheBusiness()
        {
            _apiUserService = DIContainerAccess.Instance.Resolve<ApiUserService>();
            _apiLoginService = DIContainerAccess.Instance.Resolve<ApiLoginService>();
        }

        /// <summary>
        /// Builds the ACL access object first, then the granted-object business that wraps it, and
        /// finally the eCTD manager that needs the granted-object business. Each dependency is
        /// passed as a constructor argument, so the resolves must run in this order.
        /// </summary>
        private IEctdManagerBusiness GetEctdManagerBusiness(string regionName = "")
        {
            var aclEntryDBAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object> { false });
            var grantedObjectBusiness = DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object> { aclEntryDBAccess });

            // The manager is resolved by name: "" yields "EctdManager" and "eu" yields
            // "EUEctdManager". The regionName argument must not be null because ToUpper is called
            // on it.
            var ectdManagerBusiness = DIContainerAccess.Instance.Resolve<IEctdManagerBusiness>(
                regionName.ToUpper() + "EctdManager",
                new List<object> { grantedObjectBusiness, CurrentUser }
                );
            return ectdManagerBusiness;
        }

        public List<VELTATIA.TRS.Viewer.Ectd.Entity.EctdApplication> GetEctdDossiersWithCachedMode()
        {
            IUser user = _apiLoginService.User;
            _apiUserService.GetCurrentTimeZoneUser(user);
            // The zone string is what ConvertDateTimeFromLocalZone2UserZone expects as its target
            // zone.
            string userTimeZone = _apiUserService.GetCurrentTimeZoneUser(user);
            var result = GetEctdManagerBusiness("").GetEctdDossiersWithCachedMode();

            // Dossiers without a LastCachingDate keep their null. The others are overwritten in
            // place with the user-zone time, so the returned list holds converted values.
            result.ForEach(eCTDDossier =>
            {
                eCTDDossier.LastCachingDate = eCTDDossier.LastCachingDate.HasValue ?
                DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(eCTDDossier.LastCachingDate.Value, userTimeZone) :
                eCTDDossier.LastCachingDate;
            });
            return result;

        }


    }
}

/*
 * Serves non-eCTD dossier lookups and last-opened-date updates by passing each call to a manager
 * business object resolved from the DI container. Each public method resolves a manager, logs any
 * exception with a fixed message and rethrows it. The database access object is resolved once per
 * service instance and reused by later managers. When a service operation completes, the DMS
 * credential cache for the current user is cleared.
 */
using VELTATIA.TRS.Viewer.Common.Service;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.NonEctd.Interface;
using VELTATIA.TRS.Viewer.NonEctdDossier.Service.Contract;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using log4net;
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.NonEctdDossier.Service.Impl
{
    public class NonEctdDossierService : BaseService, INonEctdDossierService
    {
        private static ILog _log = LogManager.GetLogger(typeof(NonEctdDossierService));
        /// <summary>
        /// Null until the first manager is created, then cached for the life of this service
        /// instance.
        /// </summary>
        IDossierDBAccess _dossierDBAccess = null;
        public List<Entity.DossierView.Dossier> GetDossierListFromDBByName(string dossierName, TrsVwrUser user)
        {
            try
            {
                return CreateNonEctdManagerBusiness().GetDossierListFromDBByName(dossierName, user);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Dossier List From DB By Name.", ex);
                throw ex;
            }
        }

        public Entity.DossierView.Dossier GetInitialDossier(long dossierKey)
        {
            try
            {
                return CreateNonEctdManagerBusiness().GetInitialDossier(dossierKey);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Initial Dossier.", ex);
                throw ex;
            }
        }

        public int UpdateDossierLastOpenedDate(long dossierKey, DateTime lastOpenDate)
        {
            try
            {
                return CreateNonEctdManagerBusiness().UpdateDossierLastOpenedDate(dossierKey, lastOpenDate);
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Update Dossier Last Opened Date.", ex);
                throw ex;
            }
        }

        private INonEctdManagerBusiness CreateNonEctdManagerBusiness()
        {
            // Resolved only once, with the single constructor argument false, so later calls reuse
            // the same access object.
            if (this._dossierDBAccess == null) this._dossierDBAccess = DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object>() { false });
            // Resolved on every call with the cached access object and the current user, so each
            // manager is bound to whoever CurrentUser is at that moment.
            return DIContainerAccess.Instance.Resolve<INonEctdManagerBusiness>(new List<object>() { _dossierDBAccess, CurrentUser });
        }

        protected override void ProcessServiceOperationCompleted()
        {
            // With no current user, a null name is passed on. The cache is cleared before the base
            // completion logic runs.
            DmsAccessUtil.ClearCredentialCache(CurrentUser?.Name);
            base.ProcessServiceOperationCompleted();
        }
    }
}

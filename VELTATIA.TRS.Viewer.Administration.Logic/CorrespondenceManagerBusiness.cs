/*
 * Chooses and builds the correspondence handler for a dossier. The constructor resolves one
 * dossier manager from the DI container with the non-transactional dossier DB access and the
 * current user, and every handler returned gets that same manager and user. Each
 * GetCorrespondenceInstance overload first sets IsFirstDoc on the dossier from its repository, so
 * the passed dossier is changed as a side effect. It then returns an FDRD manager for first-doc
 * repositories and a DMS manager otherwise.
 */
using VELTATIA.TRS.Viewer.Administration.Interface;
using VELTATIA.TRS.Viewer.Common.DataAccess;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Interface;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Administration.Logic
{

    public class CorrespondenceManagerBusiness : BaseBusiness, ICorrespondenceManagerBusiness
    {
        /// <summary>
        /// Resolves the DB access lazily and keeps one instance per flag, so repeated calls with
        /// the same flag return the same object; the flag goes to the container as the constructor
        /// argument.
        /// </summary>
        private IDossierDBAccess GetDossierDBAccess(bool isTransaction = false)
        {
            return isTransaction ?
                _dossierDBAccessWithTransaction ?? (_dossierDBAccessWithTransaction = DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object>() { true }))
                : _dossierDBAccessWithoutTransaction ?? (_dossierDBAccessWithoutTransaction = DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object>() { false }));
        }

        private IDossierDBAccess _dossierDBAccessWithTransaction = null;
        private IDossierDBAccess _dossierDBAccessWithoutTransaction = null;
        IDossierManagerBusiness _dossierManagerBusiness = null;

        public CorrespondenceManagerBusiness(UserManagement.Entity.TrsVwrUser user) :
            base(user)
        {
            // Built once here, so all handlers from this object share one manager and its DB
            // access.
            _dossierManagerBusiness = DIContainerAccess.Instance.Resolve<IDossierManagerBusiness>(new List<object>() { GetDossierDBAccess(), CurrentUser });
        }
        /// <summary>
        /// The sequence folders reach only the FDRD manager; the DMS branch ignores them.
        /// </summary>
        public ICorrespondence GetCorrespondenceInstance(Viewer.Entity.DossierView.Dossier dossier, List<DmsFolder> sequenceFolder)
        {
            dossier.IsFirstDoc = DmsAccessUtil.IsFirstDocDossier(dossier.Repository);
            if (dossier.IsFirstDoc)
                return new CorrespondenceFDRDManager(dossier, sequenceFolder, _dossierManagerBusiness, CurrentUser);
            return new CorrespondenceDMSManager(dossier, _dossierManagerBusiness, CurrentUser);
        }

        /// <summary>
        /// Only this overload checks NonHierarchyStructure. The overloads that take a dossier never
        /// return the Tortenex handler.
        /// </summary>
        public ICorrespondence GetCorrespondenceInstance(long dossierKey)
        {
            Viewer.Entity.DossierView.Dossier dossier = _dossierManagerBusiness.GetInitialDossier(dossierKey);

            dossier.IsFirstDoc = DmsAccessUtil.IsFirstDocDossier(dossier.Repository);
            if (dossier.IsFirstDoc)
                return new CorrespondenceFDRDManager(dossier, null, _dossierManagerBusiness, CurrentUser);
            else if(dossier.Repository.NonHierarchyStructure.HasValue && dossier.Repository.NonHierarchyStructure.Value)
                return new GARVANEX.TRS.Viewer.Administration.Logic.CorrespondenceTortenexManager(dossier, _dossierManagerBusiness, CurrentUser);
            // Reached when the repository is not first-doc and NonHierarchyStructure is null or
            // false; a null value counts as false.
            return new CorrespondenceDMSManager(dossier, _dossierManagerBusiness, CurrentUser);
        }

        public ICorrespondence GetCorrespondenceInstance(Viewer.Entity.DossierView.Dossier dossier)
        {
            dossier.IsFirstDoc = DmsAccessUtil.IsFirstDocDossier(dossier.Repository);
            if (dossier.IsFirstDoc)
                return new CorrespondenceFDRDManager(dossier, null, _dossierManagerBusiness, CurrentUser);
            return new CorrespondenceDMSManager(dossier, _dossierManagerBusiness, CurrentUser);
        }
    }
}

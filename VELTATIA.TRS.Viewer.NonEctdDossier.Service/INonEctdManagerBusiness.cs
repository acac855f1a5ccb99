/*
 * Business contract with the same three operations as the dossier service: a name search limited
 * to the user, loading one dossier by key, and storing its last-opened time. Dossier is aliased to
 * the DossierView entity.
 */
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.Viewer.NonEctd.Interface
{
    using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;
    public interface INonEctdManagerBusiness
    {
        /// <summary>The dossiers of that name the user is granted.</summary>
        List<Dossier> GetDossierListFromDBByName(string dossierName, TrsVwrUser user);

        Dossier GetInitialDossier(long dossierKey);

        int UpdateDossierLastOpenedDate(long dossierKey, DateTime lastOpenDate);
    }
}

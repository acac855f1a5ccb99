/*
 * Service contract for dossiers: finding dossiers by name for a user, loading a dossier by its
 * key, and recording when a dossier was last opened.
 */
using System.Collections.Generic;
using System;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using log4net;

namespace VELTATIA.TRS.Viewer.NonEctdDossier.Service.Contract
{
    public interface INonEctdDossierService
    {
        List<Entity.DossierView.Dossier> GetDossierListFromDBByName(string dossierName, TrsVwrUser user);
        Entity.DossierView.Dossier GetInitialDossier(long dossierKey);
        int UpdateDossierLastOpenedDate(long dossierKey, DateTime lastOpenDate);
    }
}

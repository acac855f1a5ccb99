/*
 * Declares the dossier search contract: methods that return dossiers by search criteria,
 * application-number criteria, regional navigation or keyword, each scoped by a user key, plus
 * single-dossier lookups by document path.
 */
using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System;
using VELTATIA.TRS.Viewer.AdvancedSearch.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using log4net;

namespace VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface
{
    using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;

    public interface IDossierSearchDBAccess
    {
        List<Dossier> GetDossiersBySearchCriteria(List<DossierSearchCriteria> dossierCriteriaConfig, List<AdvancedSearchCriteria> adavancedSearchCriteria, long userKey);
        List<Dossier> GetGroupSubmissionByApplicationNumberKeys(List<AdvancedSearchCriteria> applicationNumberCriterias, long userKey);
        IEnumerable<Dossier> GetDossierByRegionalNavigate(IEnumerable<RegionalCriteria> criteria, string appNumber, long userKey);
        List<Dossier> SearchDossiers(string keyword, string wildcard, long userKey);
        Dossier GetDossier(string documentPath);
        /// <summary>
        /// Unlike the other searches, this one returns plain strings for one dossier key and takes
        /// no user key.
        /// </summary>
        List<string> GetSubmissionFromMetadata(string keyword, long dossierKey);
        Dossier GetDossierByRfmPath(string documentPath);
    }
}

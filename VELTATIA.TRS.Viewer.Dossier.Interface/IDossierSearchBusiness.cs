/*
 * Defines dossier search and lookup. It covers keyword, saved-search and advanced-criteria
 * searches, listing all dossiers or an export of them with a matching record count, single dossier
 * lookup by document path, and favorite and access checks. Several members take an optional column
 * list or region string, and a flag choosing whether rights are checked.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System;
using VELTATIA.TRS.Viewer.AdvancedSearch.Entity;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using log4net;

namespace VELTATIA.TRS.Viewer.Dossier.Interface
{
    public interface IDossierSearchBusiness
    {
        /// <summary>
        /// The column list defaults to null, as it does in GetDossierListIchMetadata and
        /// GetAllDossiers.
        /// </summary>
        List<Entity.DossierView.Dossier> SearchDossiers(string keyword, List<string> IchColumnDisplay = null);
        List<Entity.DossierView.Dossier> GetDossiersBySearchKey(bool checkRight, long searchKey);
        /// <summary>
        /// dossierKeys is a single string, not a list, and defaults to null.
        /// </summary>
        List<IchMetaDataInfoModel> GetDossierListIchMetadata(List<string> IchColumnDisplay = null, string dossierKeys = null);
        List<Entity.DossierView.Dossier> GetAllDossiers(bool checkRight, List<string> IchColumnDisplay = null);
        /// <summary>
        /// The regions string defaults to empty here and in GetNumberRecordsForExport, which takes
        /// the same arguments.
        /// </summary>
        List<Entity.DossierView.Dossier> GetAllDossierByExport(bool checkRight, string regions = "");
        /// <summary>
        /// GetDossier and GetDossierByPath have the same signature: a document path and a privilege
        /// flag.
        /// </summary>
        Entity.DossierView.Dossier GetDossier(string documentPath, bool checkPrivilege);
        Entity.DossierView.Dossier GetDossierByPath(string documentPath, bool checkPrivilege);
        List<string> GetSubmissionFromMetadata(string keyword, long dossierKey);
        List<Entity.DossierView.Dossier> GetReportDossierByStatus();
        int GetNumberRecordsForExport(bool checkRight, string regions = "");
        bool IsFavoriteDossier(long dossierKey, long userKey);
        IEnumerable<Entity.DossierView.Dossier> GetDossierByAppNumber(string applicationNumber);
        /// <summary>
        /// Takes an EctdApplication and a list of sequence numbers and returns an integer count.
        /// </summary>
        int CountAccessSubmission(EctdApplication dosserWithSubmission, List<string> sequenceNumbers);
        /// <summary>
        /// Takes a list of advanced criteria plus the same rights flag as the other listing
        /// methods.
        /// </summary>
        List<Entity.DossierView.Dossier> GetDossiersByAdvancedSearchCriteria(List<AdvancedSearchCriteria> searchCriteriaList, bool checkRight);
    }
}

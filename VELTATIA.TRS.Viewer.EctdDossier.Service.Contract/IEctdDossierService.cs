/*
 * Declares the eCTD dossier viewer service: reading a dossier's content, its submissions and those
 * a user may access, building or uncaching one submission, listing regions and uncached sequences,
 * and keeping document references and dossier lists. EctdDossierService implements it by routing
 * each call to a processor, a region manager or the dossier data access.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.Viewer.EctdDossier.Service.Contract
{
    public interface IEctdDossierService
    {
        /// <summary>
        /// In EctdDossierService, nextLeaf reaches the processor as subTopRecord and runPostApp as
        /// processLeafId. loginSection is only logged, and useCache is used only when the
        /// eCTDXPress service reads the dossier.
        /// </summary>
        EctdApplication GetEctdApplication(Viewer.Entity.DossierView.Dossier dossier, EctdProcessMode mode, string langCode, string expandNodeName, string modules,
            ReadModeType readMode, string loginSection, bool useCache, int nextLeaf, bool runPostApp = true);

        List<Submission> GetAllSubmissionsInfo(Viewer.Entity.DossierView.Dossier dossier);

        List<Submission> GetGrantedAccessSubmissions(long dossierKey, TrsVwrUser user);

        /// <summary>
        /// The returned submission comes from processing a copy of the application, so the given
        /// application's Submissions stay as they were.
        /// </summary>
        Submission BuildSubmission(EctdApplication application, Submission submission, EctdProcessMode mode);

        void CleanSubmissionCache(EctdApplication application, Submission submission);

        List<string> GetSupportedEctdRegions();

        /// <summary>
        /// region selects the manager; the dossier type is always "Ectd".
        /// </summary>
        List<string> GetNonPRSequenceNumberNotCached(long dossierKey, string region, List<string> applicationNumbers);

        /// <summary>
        /// subRegionName selects an archived processor, so it must name a region for which such a
        /// processor is registered.
        /// </summary>
        string GetSubmissionName(XDocument regionalDocument, string subRegionName);

        void UpdateDossierLastOpenedDate(long dossierKey, DateTime lastOpenedDate);

        DocumentReference GetDocumentReferenceInfo(string referenceLeafId, string sourceLeafId, long sourceSubmissionId);

        void InsertDocumentReferenceDossier(DocumentReference documentReference);

        void UpdateDocumentReferenceDossier(DocumentReference documentReference);

        List<DocumentReference> GetListDocumentReference(long dossierKey);

        List<Viewer.Entity.DossierView.Dossier> GetDossierListByIDs(long[] dossierKeys, string hostName);

        /// <summary>The other dossiers of the repository; with forCurrentUser the signed-in user's favourites are marked.</summary>
        List<Viewer.Entity.DossierView.Dossier> GetDossierListSameRepository(bool forCurrentUser, long dossierKey, long repositoryKey);
    }
}

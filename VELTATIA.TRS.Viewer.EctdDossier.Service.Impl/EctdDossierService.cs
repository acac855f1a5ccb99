/*
 * Implements the dossier service by resolving fresh collaborators from the DI container on each
 * call. It holds no state but a logger, and it takes CurrentUser from BaseService. Reading a
 * dossier follows one path: the region manager loads the EctdApplication, then either the
 * eCTDXPress service or the processor for the dossier's stage, region and type fills it from the
 * repository of its type. Submission calls first let the manager build the submission's paths.
 * Document references and dossier lists go straight to the dossier data access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using log4net;
using VELTATIA.TRS.Viewer.Common.Service;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Interface;
using VELTATIA.TRS.Viewer.eCTDXPress.Service.Contract;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.EctdDossier.Service.Contract;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using VELTATIA.TRS.Viewer.Utilities;

namespace VELTATIA.TRS.Viewer.EctdDossier.Service.Impl
{
    /// <summary>
    /// Service facade of the eCTD dossiers. A dossier's content is read by the processor of its
    /// stage, region and type ("{Stage}{REGION}{Type}Processor") from the repository of its type;
    /// a dossier still in progress in eCTDXPress is read through the eCTDXPress service. The region
    /// managers ("{REGION}{Type}Manager") and the dossier manager do the rest.
    /// </summary>
    public class EctdDossierService : BaseService, IEctdDossierService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(EctdDossierService));

        public EctdApplication GetEctdApplication(Viewer.Entity.DossierView.Dossier dossier, EctdProcessMode mode, string langCode, string expandNodeName, string modules,
            ReadModeType readMode, string loginSection, bool useCache, int nextLeaf, bool runPostApp = true)
        {
            // A dossier that already is an EctdApplication is used as is and filled in place;
            // otherwise the region manager loads it with null submission numbers. A null result
            // returns null before any logging.
            var application = dossier as EctdApplication ?? GetEctdManagerBusiness(dossier.Region, dossier.DossierType).GetEctdDossierByDossierKey(dossier.DossierKey, null);
            if (application == null)
            {
                return null;
            }
            if (Log.IsDebugEnabled) Log.DebugFormat("Reading dossier {0} ({1}, session {2})", application.Name, application.Stage, loginSection);
            // An in-progress dossier with a connection is read by eCTDXPress, which returns its
            // own application. That path passes an empty string for the sequence number and does
            // not pass modules, nextLeaf or runPostApp.
            if (application.Stage == DossierStage.InProgress && application.Connection != null)
            {
                return DIContainerAccess.Instance.ResolveFunc<IEctdXPressService, EctdApplication>(e =>
                    e.GetApplication(application.Connection, application, mode, string.Empty, langCode, expandNodeName, useCache, readMode));
            }
            // Process fills the same instance that is returned. nextLeaf goes to subTopRecord and
            // runPostApp to processLeafId.
            GetEctdProcessor(application.Stage, application.Region, application.DossierType)
                .Process(application, GetEctdRepository(application.DossierType), mode, langCode, expandNodeName, modules, readMode, nextLeaf, runPostApp);
            return application;
        }

        public List<Submission> GetAllSubmissionsInfo(Viewer.Entity.DossierView.Dossier dossier)
        {
            // A dossier that is not an EctdApplication reaches the manager as null, because the
            // "as" cast yields null.
            return GetEctdManagerBusiness(dossier.Region, dossier.DossierType).GetAllSubmissionsInfo(dossier as EctdApplication);
        }

        public List<Submission> GetGrantedAccessSubmissions(long dossierKey, TrsVwrUser user)
        {
            return GetDossierManagerBusiness(user).GetGrantedAccessSubmissions(dossierKey, user);
        }

        /// <summary>The submission with its paths set, read in the given mode on its own.</summary>
        public Submission BuildSubmission(EctdApplication application, Submission submission, EctdProcessMode mode)
        {
            var built = GetEctdManagerBusiness(application.Region, application.DossierType).BuildSubmission(submission, application);
            // The clone's Submissions is replaced by a one-entry dictionary keyed by the built
            // submission's sequence number, so the processor sees only that submission.
            var single = (EctdApplication)Util.CloneObject(application);
            single.Submissions = new Dictionary<string, Submission> { { built.SequenceNumber, built } };
            GetEctdProcessor(application.Stage, application.Region, application.DossierType).Process(single, GetEctdRepository(application.DossierType), mode);
            // The result is looked up in the clone by the same key after processing; if processing
            // left no entry under that key, the indexer throws KeyNotFoundException.
            return single.Submissions[built.SequenceNumber];
        }

        /// <summary>Removes the local cache of the submission, so that it is read again.</summary>
        public void CleanSubmissionCache(EctdApplication application, Submission submission)
        {
            var built = GetEctdManagerBusiness(application.Region, application.DossierType).BuildSubmission(submission, application);
            // Only an existing local folder is deleted, recursively with its contents. An empty
            // path or a missing folder does nothing and logs nothing.
            if (!string.IsNullOrEmpty(built.SubmissionVdLocalPath) && Directory.Exists(built.SubmissionVdLocalPath))
            {
                Directory.Delete(built.SubmissionVdLocalPath, true);
                Log.InfoFormat("Cache of {0} sequence {1} removed", application.Name, built.SequenceNumber);
            }
        }

        public List<string> GetSupportedEctdRegions()
        {
            // Regions are asked of the manager resolved for an empty region and type "Ectd", so
            // its name is just the sentence-cased type plus "Manager".
            return GetEctdManagerBusiness(string.Empty, "Ectd").GetSupportedEctdRegions();
        }

        public List<string> GetNonPRSequenceNumberNotCached(long dossierKey, string region, List<string> applicationNumbers)
        {
            return GetEctdManagerBusiness(region, "Ectd").GetNonPRSequenceNumberNotCached(dossierKey, applicationNumbers);
        }

        /// <summary>The submission's name as the archived processor of the (sub)region reads it from the regional XML.</summary>
        public string GetSubmissionName(XDocument regionalDocument, string subRegionName)
        {
            // The stage is always Archived and the type always "Ectd"; subRegionName is
            // upper-cased into the processor name.
            return GetEctdProcessor(DossierStage.Archived, subRegionName, "Ectd").GetSubmissionName(regionalDocument);
        }

        public void UpdateDossierLastOpenedDate(long dossierKey, DateTime lastOpenedDate)
        {
            GetDossierManagerBusiness(CurrentUser).UpdateDossierLastOpenedDate(dossierKey, lastOpenedDate);
        }

        public DocumentReference GetDocumentReferenceInfo(string referenceLeafId, string sourceLeafId, long sourceSubmissionId)
        {
            return GetDossierDBAccess().GetDocumentReferenceInfo(referenceLeafId, sourceLeafId, sourceSubmissionId);
        }

        public void InsertDocumentReferenceDossier(DocumentReference documentReference)
        {
            GetDossierDBAccess().InsertDocumentReferenceDossier(documentReference);
        }

        public void UpdateDocumentReferenceDossier(DocumentReference documentReference)
        {
            GetDossierDBAccess().UpdateDocumentReferenceDossier(documentReference);
        }

        public List<DocumentReference> GetListDocumentReference(long dossierKey)
        {
            return GetDossierDBAccess().GetListDocumentReference(dossierKey);
        }

        public List<Viewer.Entity.DossierView.Dossier> GetDossierListByIDs(long[] dossierKeys, string hostName)
        {
            return GetDossierDBAccess().GetDossierListByIDs(dossierKeys, hostName);
        }

        public List<Viewer.Entity.DossierView.Dossier> GetDossierListSameRepository(bool forCurrentUser, long dossierKey, long repositoryKey)
        {
            // A user id is sent only when forCurrentUser is set and a user is signed in. For
            // example, forCurrentUser true with no CurrentUser sends 0, the same as false.
            return GetDossierDBAccess().GetDossierListSameRepository(forCurrentUser ? CurrentUser?.ID ?? 0 : 0, dossierKey, repositoryKey);
        }

        private static IDossierDBAccess GetDossierDBAccess()
        {
            // A new data access instance is resolved on every call, with false as its one
            // constructor argument.
            return DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object> { false });
        }

        private static IDossierManagerBusiness GetDossierManagerBusiness(TrsVwrUser user)
        {
            // Each manager gets its own new data access instance together with the given user,
            // which is not necessarily CurrentUser.
            return DIContainerAccess.Instance.Resolve<IDossierManagerBusiness>(new List<object> { GetDossierDBAccess(), user });
        }

        private IEctdManagerBusiness GetEctdManagerBusiness(string region, string dossierType)
        {
            // A new ACL data access and granted-object business are built on every call and
            // passed, with CurrentUser, to the manager.
            var aclEntryDBAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object> { false });
            var grantedObjectBusiness = DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object> { aclEntryDBAccess });
            // The name is the upper-cased region, then the sentence-cased type, then "Manager".
            // For example, region "us" with a null type gives "US", then the sentence-cased
            // "Ectd", then "Manager"; a null region adds nothing.
            return DIContainerAccess.Instance.Resolve<IEctdManagerBusiness>((region ?? string.Empty).ToUpper() + (dossierType ?? "Ectd").ToSentenceCase() + "Manager",
                new List<object> { grantedObjectBusiness, CurrentUser });
        }

        private static IEctdProcessor GetEctdProcessor(DossierStage stage, string region, string dossierType)
        {
            // The enum name of the stage comes first, then the upper-cased region, the
            // sentence-cased type and "Processor". For example, Archived with region "eu" gives
            // "ArchivedEU", then the type, then "Processor".
            return DIContainerAccess.Instance.Resolve<IEctdProcessor>(stage + (region ?? string.Empty).ToUpper() + (dossierType ?? "Ectd").ToSentenceCase() + "Processor");
        }

        private IEctdRepository GetEctdRepository(string dossierType)
        {
            // The repository is resolved by the raw dossier type, without sentence-casing, and
            // gets DMS credentials built for CurrentUser.
            return DIContainerAccess.Instance.Resolve<IEctdRepository>(dossierType, new List<object> { DmsAccessUtil.CreateDmsCredential(CurrentUser) });
        }
    }
}

/*
 * Serves integration lookups. Dossier queries pass straight to the injected IDossierDBAccess, and
 * GetLeafByFullPath turns a DMS file, given by path or by object id, into matching eCTD Leaf
 * objects. To do that, it parses the path for the application name and sequence, then lists the
 * archive repositories of the requested DMS type. For each repository it loads the application
 * through IDossierService and has a region- and type-specific manager from the DI container build
 * the submission. IEctdDossierService then builds the full application, whose leaves are searched
 * for the path. Public methods log and rethrow failures, while GetLeafByxHref logs and returns
 * null.
 */
using VELTATIA.TRS.Viewer.Administration.Service.Contract;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Interface;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Ectd4.Region.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.EctdDossier.Service.Contract;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using VELTATIA.TRS.Viewer.Utilities;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace VELTATIA.TRS.Viewer.Dossier.Logic
{
    public class TRSIntegrationServiceBusiness : BaseBusiness, ITRSIntegrationServiceBusiness
    {
        #region Fields

        private const string APPLICATION_NUMBER = "application-number";
        private const string AND_OPERATOR = "AND";
        private static ILog _log = LogManager.GetLogger(typeof(TRSIntegrationServiceBusiness));

        /// <summary>
        /// Supplied by the constructor and used by both GetDossiers overloads.
        /// </summary>
        private IDossierDBAccess _dbAccess = null;

        #endregion

        #region Constructors

        public TRSIntegrationServiceBusiness(
            IDossierDBAccess dbAccess,
            TrsVwrUser user) : base(user)
        {
            _dbAccess = dbAccess;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The manager is resolved by name: regionName in upper case, then ectdType passed through
        /// StringHelper.ToSentenceCase, then "Manager". Its constructor arguments are the current
        /// user and a granted-object business, which is itself built on an ACL access resolved with
        /// false. A null regionName throws on ToUpper.
        /// </summary>
        private IEctdManagerBusiness GetEctdManagerBusiness(string regionName, string ectdType)
        {
            IAclEntryDBAccess aclEntryDBAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object>() { false });

            IGrantedObjectBusiness aclGrantedObjectBo = DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object>() { aclEntryDBAccess });

            return DIContainerAccess.Instance.Resolve<IEctdManagerBusiness>(regionName.ToUpper() + StringHelper.ToSentenceCase(ectdType) + "Manager", new List<object>() { aclGrantedObjectBo, CurrentUser });
        }

        private IEctdRepository GetEctdRepository(string dossierType)
        {
            IEctdRepository eCTDRepository = DIContainerAccess.Instance.Resolve<IEctdRepository>(dossierType, new List<object>() { DmsAccessUtil.DmsCredential });

            return eCTDRepository;
        }

        /// <summary>
        /// The attribute names come from GetAttributeNames, so the query always receives at least
        /// one name.
        /// </summary>
        public List<VELTATIA.TRS.Viewer.Entity.DossierView.Dossier> GetDossiers(string applicationNumber, string regionName, string dossierType, string sequenceNumber)
        {
            try
            {
                List<string> attributeNames = new List<string>();
                attributeNames.AddRange(GetAttributeNames(applicationNumber, regionName));
                return _dbAccess.GetDossiers(applicationNumber, regionName, dossierType, sequenceNumber, attributeNames);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get Dossiers by applicationNumber", ex);
                throw ex;
            }
        }

        public List<VELTATIA.TRS.Viewer.Entity.DossierView.Dossier> GetDossiers(string applicationName, string regionName, string submissionNumber)
        {
            try
            {
                return _dbAccess.GetDossiers(applicationName, regionName, submissionNumber);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get Dossiers by applicationName", ex);
                throw ex;
            }
        }

        public List<Leaf> GetLeafByFullPath(string fullPath, string dmsSource, string dmsObjectId)
        {
            try
            {
                // && binds tighter than ||, so the method returns null when dmsSource is blank, or
                // when fullPath and dmsObjectId are both blank.
                if (string.IsNullOrWhiteSpace(fullPath) && string.IsNullOrWhiteSpace(dmsObjectId) || string.IsNullOrWhiteSpace(dmsSource))
                {
                    return null;
                }

                // An object id takes precedence: the first volume holding the file supplies
                // fullPath. If no volume has it, the passed path is kept, and if that is null the
                // method returns null.
                if (!string.IsNullOrEmpty(dmsObjectId))
                {
                    List<DmsVolume> dmsVolumes = DmsAccessUtil.GetVolumes(dmsSource, DmsAccessUtil.DmsCredential);

                    // With an object id, finding no volumes returns null even if a path was also
                    // passed.
                    if (dmsVolumes == null || dmsVolumes.Count == 0) return null;

                    foreach (var volume in dmsVolumes)
                    {
                        DmsFile dmsFile = DmsAccessUtil.GetFile(volume.RootFolderPath, DmsAccessUtil.DmsCredential, dmsObjectId);

                        if (dmsFile == null) continue;
                        fullPath = dmsFile.FullPath;
                        break;
                    }
                }

                if (string.IsNullOrEmpty(fullPath)) return null;

                // Slashes are turned into backslashes first. AppName is greedy and backslashes
                // count as non-whitespace, so it spans every folder up to the last
                // "\digits\m1..m5\" run. For example, "D:\dms\APP1\0003\m1\a.pdf" gives AppName
                // "dms\APP1" and Sequence "0003".
                Match matchResult = Regex.Match(fullPath.Replace("/", @"\"), @"\\(?<AppName>[\S]+)\\(?<Sequence>\d+)\\(?<Module>m[1-5])\\");

                if (matchResult == null || !matchResult.Success) return null;

                string submissionValue = matchResult.Groups["Sequence"]?.Value;
                string dossierName = matchResult.Groups["AppName"]?.Value;
                // Keeps only the last folder, so the example above yields "APP1".
                if (dossierName.Contains("\\"))
                {
                    string[] splitString = dossierName.Split('\\');
                    dossierName = splitString[splitString.Length - 1];
                }
                if (string.IsNullOrEmpty(submissionValue) || string.IsNullOrEmpty(dossierName)) return null;
                List<ArchiveRepository> listArchiveRepository = DIContainerAccess.Instance.ResolveFunc<IAdministrationService, List<ArchiveRepository>>(s => s.GetAllArchiveRepositories());
                if (listArchiveRepository == null || listArchiveRepository.Count == 0) return null;
                // From here on, an empty list rather than null means that repositories matched but
                // no leaf was found.
                List<ArchiveRepository> matchRepositories = listArchiveRepository.Where(repo => repo.ArchiveType.Equals(dmsSource.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
                if (matchRepositories.Count == 0) return null;
                List<Leaf> leafList = new List<Leaf>();

                foreach (var repository in matchRepositories)
                {
                    EctdApplication dbDossier = DIContainerAccess.Instance.ResolveFunc<IDossierService, EctdApplication>(e => e.GetEctdApplicationByName(repository, dossierName, new string[] { submissionValue }));

                    if (dbDossier == null) continue;

                    // Repositories whose application lacks this sequence are skipped rather than
                    // treated as failures.
                    if (dbDossier.Submissions == null || dbDossier.Submissions.Count == 0 || !dbDossier.Submissions.ContainsKey(submissionValue)) continue;

                    // The submission's own DossierType takes precedence over the application's.
                    // Only the exact, case-sensitive value "eCTD4" switches to a copy as
                    // Ectd4Application.
                    string dossierType = !string.IsNullOrEmpty(dbDossier.Submissions[submissionValue].DossierType) ? dbDossier.Submissions[submissionValue].DossierType : dbDossier.DossierType;

                    if (dossierType == "eCTD4")
                    {
                        dbDossier = Util.CopyTo<EctdApplication, Ectd4Application>(dbDossier);
                    }

                    // The resolved type is stored on the object passed to both BuildSubmission and
                    // GetEctdApplication, and the built submission replaces the loaded one before
                    // the full application is assembled.
                    dbDossier.DossierType = dossierType;

                    Submission sub = GetEctdManagerBusiness(dbDossier.Region, dossierType).BuildSubmission(dbDossier.Submissions[submissionValue], dbDossier);

                    if (sub == null) continue;

                    dbDossier.Submissions[submissionValue] = sub;

                    EctdApplication application = DIContainerAccess.Instance.ResolveFunc<IEctdDossierService, EctdApplication>(e => e.GetEctdApplication(dbDossier, EctdProcessMode.NewDossier, dossierType, fullPath, string.Empty, ReadModeType.Non, string.Empty, true, -1, true));

                    // fullPath, possibly replaced by the DMS object lookup, is the text the leaf's
                    // path must contain.
                    Leaf leaf = GetLeafByxHref(application, submissionValue, fullPath);

                    if (leaf != null) leafList.Add(leaf);
                }
                return leafList;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to get leaf by full path", ex);
                throw;
            }
        }

        /// <summary>
        /// For example, when the region has no mapped names, the result is the single name
        /// "application-number".
        /// </summary>
        private List<string> GetAttributeNames(string applicationNumber, string regionName)
        {
            List<string> attributeNames = new List<string>();
            attributeNames.AddRange(AttributeNameMapping.Instance.GetAttributeNames(APPLICATION_NUMBER, regionName));
            if (attributeNames.Count == 0)
            {
                attributeNames.Add(APPLICATION_NUMBER);
            }
            return attributeNames;
        }

        /// <summary>
        /// Returns the first Leaf whose FullPath contains xHref, with forward slashes turned into
        /// backslashes and case ignored, searching the AllNodeContent groups in their enumeration
        /// order. Any exception, such as one from a null application, submission or leaf path, is
        /// logged and gives null, so one bad repository does not abort GetLeafByFullPath.
        /// </summary>
        private Leaf GetLeafByxHref(EctdApplication application, string sequenceNumber, string xHref)
        {
            try
            {
                if (string.IsNullOrEmpty(sequenceNumber) || !application.Submissions.ContainsKey(sequenceNumber)) return null;

                IContent result = null;

                foreach (var contents in application.Submissions[sequenceNumber]?.AllNodeContent.Values)
                {
                    result = contents.FirstOrDefault(content => content is Leaf && (content as Leaf).FullPath.IndexOf(xHref.ToLower().Replace("/", @"\"), StringComparison.InvariantCultureIgnoreCase) >= 0);

                    if (result != null)
                    {
                        break;
                    }
                }

                return result as Leaf;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to GetLeaf with sequence: '" + sequenceNumber + "' and xHref: '" + xHref + "'", ex);
                return null;
            }
        }

        #endregion
    }
}

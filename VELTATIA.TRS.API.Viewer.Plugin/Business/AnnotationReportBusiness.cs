/*
 * Builds annotation reports for dossiers by reading stored annotation rows, opening each FDF
 * payload as XFDF and turning every enabled annotation into an AnnotationReport. GetBySingle and
 * GetAllData first resolve the dossier and work out which submission keys or document path to
 * query. They then fetch rows through a freshly built annotation manager, map them with
 * ConvertModelDb and parse them with ParseAnnotationFromDb. Private payloads are decrypted with
 * the owner name before parsing. GetAllData pages through submission keys and then drops
 * annotations whose module the user may not see. The configured annotation types are loaded once
 * into a static list that all instances share.
 */
using VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Annotation;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Interface;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.Report;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using VELTATIA.TRS.Viewer.Utilities;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Xml;
using Unity;
using EctdApplication = VELTATIA.TRS.Viewer.Ectd.Entity.EctdApplication;
using StringHelper = VELTATIA.TRS.Viewer.Utilities.StringHelper;
using Util = VELTATIA.TRS.Viewer.Utilities.Util;
using AnnotationMode = VELTATIA.TRS.Viewer.Entity.DossierView.NodeType;
using DmsSource = VELTATIA.TRS.Viewer.Entity.DmsVolumeType;
using DossierStage = VELTATIA.TRS.Viewer.Entity.DossierView.DossierStage;
using Module = VELTATIA.TRS.Viewer.Entity.Modules;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    /// <summary>
    /// The annotation report business.
    /// </summary>
    public class AnnotationReportBusiness : ViewerBaseBusiness
    {
        #region Constructors
        private ILog _log = LogManager.GetLogger(typeof(AnnotationReportBusiness));

        /// <summary>
        /// The managers come from the shared container rather than from constructor parameters. The
        /// [Dependency] properties below are filled only when the container builds this object; if
        /// it is created with plain new, they stay null and parsing or caching fails.
        /// </summary>
        public AnnotationReportBusiness() : base()
        {
            _docViewManager = DIContainerAccess.Instance.Resolve<DocViewManager>();
            _dossierManager = DIContainerAccess.Instance.Resolve<DossierManager>();
            userPrivilegesBusiness = DIContainerAccess.Instance.Resolve<UserPrivilegeBusiness>();
        }
        #endregion

        #region Variables

        #region Annotation
        public const string AnnotationTable = "LM_ANNOTATION";
        #endregion

        #region AnnotationColumn
        /// <summary>
        /// Column names that ConvertModelDb reads from each row returned by the annotation manager.
        /// The DataRow indexer throws ArgumentException for a missing column, so a renamed column
        /// breaks every report.
        /// </summary>
        public const string AnnotationColumnKey = "ANNOTATION_KEY";
        public const string AnnotationColumnDocumentKey = "DOCUMENT_KEY";
        public const string AnnotationColumnAuthor = "AUTHOR";
        public const string AnnotationColumnOwner = "OWNER";
        public const string AnnotationColumnData = "ANNOTATION_DATA";
        public const string AnnotationColumnPrivateData = "PRIVATE_ANNOT_DATA";
        public const string AnnotationColumnIsmigrate = "ISMIGRATE";
        public const string AnnotationColumnDelete = "DELETED";
        public const string AnnotationColumnVersion = "VERSIONLABEL";
        public const string AnnotationColumnVolume = "VOLUME";
        public const string AnnotationColumnDms = "DMS";
        public const string AnnotationColumnName = "NAME";
        public const string AnnotationColumnReferencePath = "REFERENCEPATH";
        public const string AnnotationColumnReGroupName = "ANNOTATIONGROUP_NAME";
        #endregion

        /// <summary>
        /// Reference path stored for each submission's annotations. {0} takes a submission key, or
        /// a dossier key for non-eCTD dossiers, so key 123 gives EXCTDXP\SubmissionKey\123.
        /// </summary>
        private const string SubmissionKeyPath = @"EXCTDXP\SubmissionKey\{0}";
        /// <summary>
        /// Page size for GetAllData: the number of submission keys queried per call.
        /// </summary>
        private const int MaximumSequence = 40;
        /// <summary>
        /// The Dossier manager Instance.
        /// </summary>
        private readonly DossierManager _dossierManager;

        /// <summary>
        /// Doc manager
        /// </summary>
        private readonly DocViewManager _docViewManager;

        /// <summary>
        /// User privilege business instance
        /// </summary>
        private UserPrivilegeBusiness userPrivilegesBusiness;

        /// <summary>
        /// Each result is opened and disposed inside a using block in ParseAnnotationDataContent,
        /// once per payload.
        /// </summary>
        [Dependency]
        public Func<IFdfDocument2> GetFdfDocument { get; set; }

        /// <summary>
        /// Used only by GetAllData, to cache the full in-process dossier.
        /// </summary>
        [Dependency]
        public Func<ICacheFactory> GetCacheFactory { get; set; }
        #endregion

        #region Private Methods
        /// <summary>
        /// Create annotation manager business instance
        /// </summary>
        /// <returns>Return required instance.</returns>
        private IAnnotationManagerBusiness CreateAnnotationManagerBusiness(bool isTransaction = false)
        {
            // The isTransaction flag is passed through as a constructor argument of the DB access
            // object. A new manager is built on every call, so nothing is shared between queries.
            IAnnotationReportDBAccess annotationReportDBAccess = DIContainerAccess.Instance.Resolve<IAnnotationReportDBAccess>(new List<object> { isTransaction });
            return DIContainerAccess.Instance.Resolve<IAnnotationManagerBusiness>(new List<object> { annotationReportDBAccess });
        }

        /// <summary>
        /// Static, so every instance shares the list. It is loaded on first read and never reset by
        /// this class, so later edits to the configuration file are not picked up.
        /// </summary>
        private static List<AnnotationType> _annotationTypes;
        public List<AnnotationType> AnnotationTypes
        {
            get
            {
                if (_annotationTypes == null)
                {
                    // Expects a root element holding a Type element whose add children carry name,
                    // value and enable attributes. A missing name or value attribute throws
                    // NullReferenceException.
                    var xml = System.Xml.Linq.XDocument.Load(TemplatePath.AnnotationsConfigurationPath);
                    if (xml != null)
                    {
                        _annotationTypes = xml
                          .Root
                          .Element("Type")
                		  .Elements("add")
                          .Select(x => {
                              var isEnable = false;
                              // An enable value other than "true" or "false" (in any case) leaves
                              // isEnable false, so that type is treated as disabled.
                              bool.TryParse(x.Attribute("enable").Value, out isEnable);
                              return new AnnotationType()
                              {
                                  Name = x.Attribute("name").Value,
                                  Value = x.Attribute("value").Value,
                                  Enable = isEnable
                              };
                          })
                          .ToList();
                    }
                }
                return _annotationTypes;
            }
        }

        /// <summary>
        /// Builds a new privileges business with non-transactional ACL access on each read. It is
        /// separate from the userPrivilegesBusiness field resolved in the constructor.
        /// </summary>
        private IUserPrivilegesBusiness UserPrivilegesBusiness
        {
            get
            {
                IAclEntryDBAccess aclEntryDBAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object> { false });
                return DIContainerAccess.Instance.Resolve<IUserPrivilegesBusiness>(new List<object> { aclEntryDBAccess });
            }
        }
        /// <summary>
        /// Reads the user's admin privilege value for the VLM section and maps it onto the
        /// VLMPrivileges flags. Any failure is logged and rethrown, so callers never get a partly
        /// filled result.
        /// </summary>
        public Privileges GetVmlPrivilegeByUser(long userId)
        {
            Privileges privileges = new Privileges();
            try
            {
                long userAdminPrivileges = UserPrivilegesBusiness.GetUserViewerAdminPrivileges(userId, (long)Sections.VLM, true);

                privileges = PrivilegeHelper.LoadPrivileges(typeof(VLMPrivileges), userAdminPrivileges);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                throw;
            }
            return privileges;
        }

        /// <summary>
        /// Used to get annotations by call DMS with single document
        /// </summary>
        /// <param name="reportParams"></param>
        /// <param name="timezone"></param>
        /// <returns></returns>
        public AnnotationsResponceModel GetBySingle(AnnotationReportParams reportParams, string timezone)
        {
            // GetInfoByDocument sets application only for eCTD dossiers; it stays null otherwise,
            // which ParseAnnotationFromDb and GetUrlOpenRepository accept.
            EctdApplication application = null;
            var annotationRequestModel = GetInfoByDocument(reportParams, out application);
            // Rows are found by the submission reference path together with the document's source
            // path and optional destination path.
            var sourcePath = string.Format(SubmissionKeyPath, annotationRequestModel.SubmissionKey);
            var table = this.CreateAnnotationManagerBusiness().GetDataFromSourcePath(sourcePath, annotationRequestModel.DmsSource, annotationRequestModel.DestinationSource);
            var reportData = ConvertModelDb(table);
            // The document's source path doubles as the path checked for volume access when the
            // dossier is not in process.
            var lstAnnotations = ParseAnnotationFromDb(reportData, timezone, annotationRequestModel.DmsSource, application).ToList();
            var result = new AnnotationsResponceModel
            {
                Data = lstAnnotations,
                NextPage = -1
            };
            return result;
        }

        /// <summary>
        /// sequenceNumber is an optional comma-separated list, for example "0001,0002", which
        /// limits the sequences read. requestAnnotation.NextPage is the offset into the submission
        /// key list for this page.
        /// </summary>
        public AnnotationsResponceModel GetAllData(AnnotationsReportRequestModel requestAnnotation, string timezone, string sequenceNumber = "")
        {
            List<long> lstKeys = new List<long>();
            List<(string SequenceNumber, long SubmissionKey)> lstSequence = new List<(string SequenceNumber, long SubmissionKey)>();
            EctdApplication application = new EctdApplication();
            var result = new AnnotationsResponceModel
            {
                Data = new List<AnnotationReport>(),
                NextPage = -1
            };

            var dossier = DIContainerAccess.Instance.ResolveFunc<VELTATIA.TRS.Viewer.Dossier.Service.Contract.IDossierService,
                VELTATIA.TRS.Viewer.Entity.DossierView.Dossier>(e => e.GetDossier(requestAnnotation.DossierKey));

            // using paging
            int nextPage = requestAnnotation.NextPage;
            // Non-eCTD dossiers skip the sequence logic: the dossier key is the only key, and no
            // module filtering is applied.
            if (!dossier.DossierType.Equals("Non-eCTD"))
            {
                string[] sequences = !String.IsNullOrEmpty(sequenceNumber) ? sequenceNumber.Split(',').ToArray() : null;
                application = _dossierManager.GetDBEctdApplication(requestAnnotation.DossierKey, sequences: sequences, dossierType: requestAnnotation.DossierType);
                // An in-process dossier is replaced by its full form, read from the cache or
                // loaded once and cached.
                if (application.Stage == DossierStage.InProcess)
                {
                    var cacheManager = GetCacheFactory().GetCacheManager("AnnotationReportBusiness", typeof(AnnotationReportBusiness).FullName);
                    // Each user has an entry of their own, as the access flags of its submissions are the user's.
                    var cacheKey = $"Viewer_GetEctdXPOfAnnotation_{requestAnnotation.DossierKey}_{sequenceNumber}_{CurrentUser.ID}";
                    var cachedData = cacheManager.GetData(cacheKey) as EctdApplication;
                    if (cachedData == null)
                    {
                        // On a miss, the full dossier is read in absolute mode and stored as
                        // returned, including this user's access flags.
                        cachedData = _dossierManager.GetFullEctdDossier(requestAnnotation.DossierKey, EctdProcessMode.Absolute, requestAnnotation.DossierType, sequences: sequences, readMode: ReadModeType.ReadSequenceNumber);

                        cacheManager.AddOrUpdate(cacheKey, cachedData);
                    }
                    else
                    {
                        // On a hit, each cached submission's CanAccess and ModulePrivilege are
                        // overwritten with the values just read, so the checks below use current
                        // flags. This changes the cached object itself.
                        foreach (var submission in cachedData.Submissions)
                        {
                            if (application.Submissions.ContainsKey(submission.Value.SequenceNumber))
                            {
                                submission.Value.CanAccess = application.Submissions[submission.Value.SequenceNumber].CanAccess;
                                submission.Value.ModulePrivilege = application.Submissions[submission.Value.SequenceNumber].ModulePrivilege;
                            }
                        }
                    }
                    // From here on application is the full dossier. The key choice and module
                    // checks below read its submissions.
                    application = cachedData;
                }

                if (application.Submissions.Count > 0)
                {
                    foreach (var submission in application.Submissions)
                    {
                        if (submission.Value != null && submission.Value.CanAccess)
                        {
                            // In-process dossiers store annotations under EctdSubmissionKey,
                            // others under SubmissionKey. Only submissions the user can access
                            // contribute keys. The (sequence, key) pairs let ConvertModelDb map
                            // each row back to its sequence.
                            var submissionKey = application.Stage == DossierStage.InProcess ? submission.Value.EctdSubmissionKey : submission.Value.SubmissionKey;

                            lstSequence.Add((submission.Key, submissionKey));
                            lstKeys.Add(submissionKey);
                        }
                    }
                }
            }
            else
            {
                lstKeys.Add(requestAnnotation.DossierKey);
            }

            var countPage = MaximumSequence;
            result.NextPage = -1;
            // Worked example with 95 keys: NextPage 40 gives 40+40<95, so 40 keys are taken and
            // NextPage becomes 80. NextPage 80 gives 80+40 not below 95, so max is 95-80=15 and
            // NextPage stays -1. An offset past the end makes max negative, and Take then returns
            // nothing.
            var max = nextPage + countPage < lstKeys.Count ? countPage : lstKeys.Count - nextPage;
            // Each path is wrapped in single quotes before it goes to GetAnnotations, for example
            // 'EXCTDXP\SubmissionKey\123'.
            var path = lstKeys.Skip(nextPage).Take(max).ToList().Select(x => string.Format("'{0}'", string.Format(SubmissionKeyPath, x)));
            var table = this.CreateAnnotationManagerBusiness().GetAnnotations(path.ToArray());

            var reportData = ConvertModelDb(table, lstSequence);

            // The dossier's archive location is the path checked for volume access unless the
            // application is in process.
            result.Data = ParseAnnotationFromDb(reportData, timezone, dossier?.ArchiveLocation, application).ToList();
            // Non-eCTD results return here with NextPage still -1, since they have a single key.
            if (dossier.DossierType.Equals("Non-eCTD"))
            {
                return result;
            }
            if (nextPage + countPage < lstKeys.Count)
            {
                result.NextPage = countPage + nextPage;
            }
            // itemsRemove holds file paths to drop. leafsContentRemove remembers leaves found by
            // search, so each unparsable path is looked up only once.
            List<string> itemsRemove = new List<string>();
            Dictionary<string, Leaf> leafsContentRemove = new Dictionary<string, Leaf>();
            foreach (var item in result.Data)
            {
                var filePath = item.FilePath;
                // Paths already resolved or already marked for removal are skipped. The removal
                // check ignores case.
                if (!leafsContentRemove.ContainsKey(filePath) && itemsRemove.FirstOrDefault(x => x.Equals(filePath, StringComparison.OrdinalIgnoreCase)) == null)
                {

                    // The sequence and module are taken from the path when it follows the dossier
                    // layout. Otherwise the leaf is found by a search read of that one sequence.
                    var (submissionNumber, module) = GetSubmissionAndModuleByPath(filePath, application.DisplayName);
                    if (string.IsNullOrEmpty(submissionNumber) || string.IsNullOrEmpty(module))
                    {
                        Leaf leaf = null;
                        submissionNumber = item.SequenceNumber;
                        var getFullLeaf = _dossierManager.GetFullEctdDossier(requestAnnotation.DossierKey, EctdProcessMode.Search, requestAnnotation.DossierType, sequences: new string[] { item.SequenceNumber }, leafId: filePath, readMode: ReadModeType.LeavesContent | ReadModeType.Metadata);
                        leaf = getFullLeaf.Submissions[item.SequenceNumber].AllNodeContent.GetLeafContentByLeafUncPath(filePath);
                        // An annotation whose leaf cannot be found is kept, not removed.
                        if (leaf == null)
                        {
                            continue;
                        }
                        leafsContentRemove[filePath] = leaf;
                        module = leafsContentRemove[filePath].Module;
                    }
                    // Only modules M1 to M5 are checked against the submission's module
                    // privileges. Annotations in any other module are always kept.
                    if ((module == Module.M1.ToString() && !application.Submissions[submissionNumber].ModulePrivilege.M1)
                            || (module == Module.M2.ToString() && !application.Submissions[submissionNumber].ModulePrivilege.M2)
                            || (module == Module.M3.ToString() && !application.Submissions[submissionNumber].ModulePrivilege.M3)
                            || (module == Module.M4.ToString() && !application.Submissions[submissionNumber].ModulePrivilege.M4)
                            || (module == Module.M5.ToString() && !application.Submissions[submissionNumber].ModulePrivilege.M5))
                    {
                        itemsRemove.Add(filePath);
                    }
                }
            }
            // Drops every annotation on a removed path, so one forbidden document removes all its
            // annotations.
            result.Data = result.Data.Where(x => !itemsRemove.Contains(x.FilePath)).ToList();
            return result;
        }

        /// <summary>
        /// Collects keys the same way as GetAllData but without paging, timezone conversion or
        /// module filtering. It passes isAccess false, so no repository URL is built.
        /// </summary>
        public List<AnnotationReport> GetAllAnnotationFromDB(EctdApplication ectdApp)
        {
            List<long> lstKeys = new List<long>();
            List<(string SequenceNumber, long SubmissionKey)> lstSequence = new List<(string SequenceNumber, long SubmissionKey)>();
            List<AnnotationReport> AnnotationsReport = new List<AnnotationReport>();
            if (ectdApp.Submissions.Count > 0)
            {
                foreach (var submission in ectdApp.Submissions)
                {
                    if (submission.Value != null && submission.Value.CanAccess)
                    {
                        var submissionKey = ectdApp.Stage == DossierStage.InProcess ? submission.Value.EctdSubmissionKey : submission.Value.SubmissionKey;

                        lstSequence.Add((submission.Key, submissionKey));
                        lstKeys.Add(submissionKey);
                    }
                }
            }

            var path = lstKeys.Select(x => string.Format("'{0}'", string.Format(SubmissionKeyPath, x)));
            var table = this.CreateAnnotationManagerBusiness().GetAnnotations(path.ToArray());
            var reportData = ConvertModelDb(table, lstSequence);
            foreach (var item in reportData)
            {
                byte[] lstPublicAnnotation = item.PublicData;
                byte[] lstPrivateAnnotation = item.PrivateData;
                // Public and private payloads are parsed separately, and their annotations are
                // appended in that order.
                if (lstPublicAnnotation.Any())
                {
                    AnnotationsReport.AddRange(ParseAnnotationDataContent(lstPublicAnnotation, false, item, "", false));
                }
                if (lstPrivateAnnotation.Any())
                {
                    byte[] decryptedData = null;
                    if (DecryptPrivateAnnotation(lstPrivateAnnotation, item.Owner, out decryptedData))
                    {
                        AnnotationsReport.AddRange(ParseAnnotationDataContent(decryptedData, true, item, "", false));
                    }
                    else
                    {
                        // When decryption fails, the raw bytes are tried as an unencrypted
                        // payload. If that parse throws, this row's private annotations are
                        // dropped and the loop moves on.
                        try
                        {
                            AnnotationsReport.AddRange(ParseAnnotationDataContent(lstPrivateAnnotation, true, item, "", false));
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                }
            }
            return AnnotationsReport;
        }
        /// <summary>
        /// GetSingle Leaf
        /// </summary>
        /// <param name="application"></param>
        /// <param name="leafID"></param>
        /// <param name="submissionNumber"></param>
        /// <param name="treeParentFullPath"></param>
        /// <returns></returns>
        public Leaf GetSingleLeaf(EctdApplication application, string leafID, string submissionNumber, string treeParentFullPath)
        {
            Submission submission = application.Submissions[submissionNumber];
            if (submission == null)
            {
                return null;
            }
            return submission.AllNodeContent.GetLeafsContent(leafID, treeParentFullPath).FirstOrDefault();
        }

        /// <summary>
        /// A null table gives an empty list. Key, document key, migrate and delete columns must
        /// hold integer text, or int.Parse throws.
        /// </summary>
        private List<AnnotationDbReport> ConvertModelDb(DataTable dataTable, List<(string SequenceNumber, long SubmissionKey)> submissionKeys = null)
        {
            var lstAnnotations = new List<AnnotationDbReport>();
            if (dataTable == null)
            {
                return lstAnnotations;
            }
            foreach (DataRow item in dataTable.Rows)
            {
                // SequenceNumber is found by matching a submission key as a whole number inside
                // the group name; the digit lookarounds make key 12 match "grp_12" but not
                // "grp_123". With no match, Find returns a default tuple and SequenceNumber is
                // null. Without submissionKeys it is "". InitialId is read only for rows whose DMS
                // is the vault source type.
                lstAnnotations.Add(new AnnotationDbReport
                {
                    PublicData = (byte[])item[AnnotationColumnData],
                    PrivateData = (byte[])item[AnnotationColumnPrivateData],
                    Owner = item[AnnotationColumnOwner].ToString(),
                    AnnotationKey = int.Parse(item[AnnotationColumnKey].ToString()),
                    DocumentKey = int.Parse(item[AnnotationColumnDocumentKey].ToString()),
                    Author = item[AnnotationColumnAuthor].ToString(),
                    Ismigrate = int.Parse(item[AnnotationColumnIsmigrate].ToString()),
                    Deleted = int.Parse(item[AnnotationColumnDelete].ToString()),
                    DmsVolume = item[AnnotationColumnVolume].ToString(),
                    Version = item[AnnotationColumnVersion].ToString(),
                    DmsType = item[AnnotationColumnDms].ToString(),
                    DocumentName = item[AnnotationColumnName].ToString(),
                    ReferencePath = item[AnnotationColumnReferencePath].ToString(),
                    SequenceNumber = submissionKeys == null ? "" : submissionKeys.Find(x => Regex.IsMatch(item[AnnotationColumnReGroupName].ToString(), $@"(?<!\d){x.SubmissionKey}(?!\d)")).SequenceNumber,
                    InitialId = item[AnnotationColumnDms].ToString() == DmsSource.TortenexVault.ToString() && item["initialId"] != null ? item["initialId"].ToString() : ""
                });
            }

            return lstAnnotations;
        }

        /// <summary>
        /// An empty input returns at once, before any volume access check.
        /// </summary>
        private List<AnnotationReport> ParseAnnotationFromDb(List<AnnotationDbReport> annotationDbReports, string timezone, string pathAccessVolume, EctdApplication application = null)
        {
            var lstAnnotations = new List<AnnotationReport>();
            if (annotationDbReports.Count == 0)
            {
                return lstAnnotations;
            }
            // Volume access is checked once for the whole batch and applied to every row.
            // In-process applications use the first row's reference path; otherwise
            // pathAccessVolume is used.
            bool isAccess = CanAccessVolume((application?.Stage == DossierStage.InProcess ? annotationDbReports?.FirstOrDefault()?.ReferencePath : pathAccessVolume));
            foreach (var item in annotationDbReports)
            {
                byte[] lstPublicAnnotation = item.PublicData;
                byte[] lstPrivateAnnotation = item.PrivateData;
                if (lstPublicAnnotation.Any())
                {
                    lstAnnotations.AddRange(ParseAnnotationDataContent(lstPublicAnnotation, false, item, timezone, isAccess, application));
                }
                if (lstPrivateAnnotation.Any())
                {
                    byte[] decryptedData = null;
                    if (DecryptPrivateAnnotation(lstPrivateAnnotation, item.Owner, out decryptedData))
                    {
                        lstAnnotations.AddRange(ParseAnnotationDataContent(decryptedData, true, item, timezone, isAccess, application));
                    }
                    else
                    {
                        // When decryption fails, the raw bytes are parsed as if they were
                        // unencrypted. If that throws, this row's private annotations are skipped.
                        try
                        {
                            lstAnnotations.AddRange(ParseAnnotationDataContent(lstPrivateAnnotation, true, item, timezone, isAccess, application));
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                }
            }
            return lstAnnotations;
        }

        /// <summary>
        /// The owner name is the DES key. Returns false with result null when the input is null or
        /// decryption throws for any reason; the message is logged and nothing is rethrown.
        /// </summary>
        public bool DecryptPrivateAnnotation(byte[] encryptedData, string key, out byte[] result)
        {
            result = null;
            if (encryptedData != null)
            {
                try
                {
                    DesCrypto desCrypto = new DesCrypto();
                    result = desCrypto.DecryptDes(encryptedData, key);
                    return true;
                }
                catch (CryptographicException ce)
                {
                    _log.ErrorFormat("Failed to DecryptPrivateAnnotation. Error message: {0}", ce.Message);
                }
                catch (Exception ex)
                {
                    _log.ErrorFormat("Failed to DecryptPrivateAnnotation. Error message: {0}", ex.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// Opens one FDF payload, converts it to XFDF and yields one report entry for each visible
        /// annotation of an enabled type. Every entry copies the row's path, DMS, version, owner
        /// and sequence.
        /// </summary>
        private List<AnnotationReport> ParseAnnotationDataContent(byte[] Data, bool isPrivate, AnnotationDbReport annotationReport, string timezone, bool isAccess, EctdApplication application = null)
        {
            List<AnnotationReport> lstAnnotations = new List<AnnotationReport>();
            var dictAnnotName = new Dictionary<string, string>();
            var author = annotationReport.Author;
            var owner = annotationReport.Owner;
            var dmsVolume = annotationReport.DmsVolume;
            var version = annotationReport.Version;
            var dmsType = annotationReport.DmsType;
            var path = annotationReport.ReferencePath;
            var referenceSequence = annotationReport.SequenceNumber;
            try
            {
                using (var pdfFdf = this.GetFdfDocument())
                {
                    pdfFdf.Open(Data);
                    var xFdfResult = pdfFdf.SaveAsXFDF();
                    try
                    {
                        // Builds a map from each dictionary's NM name to its CREATEDBY value. A
                        // duplicate name or a missing creator key throws, and the empty catch
                        // keeps only the entries gathered so far.
                        foreach (var dict in pdfFdf.GetAllDictionary())
                        {
                            if (dict.Count != 0 && dict.ContainsKey("NM"))
                            {
                                dictAnnotName.Add(dict["NM"], dict["VELVOVO:CREATEDBY"]);
                            }
                        }
                    }
                    catch (Exception) { }

                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(xFdfResult);

                    var childNodes = xmlDocument.DocumentElement.GetElementsByTagName("annots");
                    if (childNodes.Count > 0)
                    {
                        foreach (XmlNode annot in childNodes[0].ChildNodes)
                        {
                            // Whitespace-only nodes between elements are skipped.
                            if (string.IsNullOrEmpty(Regex.Replace(annot.OuterXml, @"\t|\n|\r", "").Trim()))
                                continue;
                            // Private annotations are listed only when the row owner is the
                            // current user, compared without regard to case.
                            if (isPrivate && !owner.Equals(CurrentUser.Name, StringComparison.InvariantCultureIgnoreCase))
                                continue;

                            // The type comes from the subject attribute. Stamps use their element
                            // name instead, so "stamp" can match a configured type.
                            var type = annot.Attributes["subject"]?.Value;
                            if (annot.Name.ToLower() == "stamp")
                            {
                                type = annot.Name;
                            }

                            type = CheckTypeWithSpecialName(type);

                            // Types that are not configured, or are configured but disabled, are
                            // left out.
                            if (AnnotationTypes.FirstOrDefault(x => x.Name.Equals(type, StringComparison.OrdinalIgnoreCase) && x.Enable) == null)
                                continue;
                            var annotName = annot.Attributes["name"]?.Value;

                            // The creator from the FDF map takes precedence, and the XFDF title
                            // attribute is the fallback.
                            var createdby = string.IsNullOrEmpty(dictAnnotName.FirstOrDefault(x => x.Key == annotName).Value) ? annot.Attributes["title"]?.Value : dictAnnotName.FirstOrDefault(x => x.Key == annotName).Value;
                            // XFDF pages are zero-based, so page 0 is reported as 1. A missing
                            // page attribute converts to 0 and is also reported as 1.
                            var pageNumber = Convert.ToInt32(annot.Attributes["page"]?.Value) + 1;
                            // Takes the text of the contents element. When that is empty, it falls
                            // back to the preview value held in HTML-escaped quotes inside the
                            // node's markup.
                            string content = Regex.Match(annot.InnerXml, @"<contents xmlns=""http://ns.adobe.com/xfdf/"">((.*\n)*|(.*)(\n|.)*?)</contents>", options: RegexOptions.IgnoreCase | RegexOptions.Multiline).Groups[1]?.Value;
                            if (string.IsNullOrEmpty(content) && annot.ChildNodes.Count > 0)
                            {
                                content = Regex.Match(annot.InnerXml, @"trn-annot-preview&quot;:&quot;(.*?)&quot;").Groups[1]?.Value;
                            }
                            // Strips apostrophes and the D: prefix from a PDF date, so
                            // D:YYYYMMDDHHmmSS+HH'mm' becomes YYYYMMDDHHmmSS+HHmm before timezone
                            // conversion.
                            var createdDate = Regex.Replace(annot.Attributes["creationdate"]?.Value.Replace("'", ""), "D:", "");
                            var urlOpenRepository = "";
                            if (isAccess)
                            {
                                //if already read dossier will get url repository from data. else will get url repository via uri
                                urlOpenRepository = GetUrlOpenRepository(lstAnnotations, application, referenceSequence, path, annotationReport.InitialId);
                            }
                            lstAnnotations.Add(new AnnotationReport
                            {
                                FileName = Path.GetFileName(path),
                                FilePath = path,
                                DMSType = dmsType,
                                DMSVolume = dmsVolume,
                                Content = content,
                                Type = type,
                                SubType = type,
                                DocVersion = version,
                                CreatedDate = DateTimeHelper.ConvertDateTimeAccordingToServer(createdDate, timezone),
                                CreatedBy = createdby,
                                OwnedBy = owner,
                                IsPrivate = isPrivate,
                                Author = author,
                                PageNumber = pageNumber,
                                SequenceNumber = referenceSequence,
                                UrlOpenRepository = urlOpenRepository
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown. In ParseAnnotationFromDb this lets the raw
                // private-payload fallback catch it and skip the row.
                _log.ErrorFormat("{0}. Error message: {1}", System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message);
                throw;
            }
            return lstAnnotations;
        }
        /// <summary>
        /// Tries three sources in order: a URL already set on an earlier entry for the same path in
        /// dataContent, then the folder path of referencePath and initialId, then, for EAEU
        /// dossiers only, a path based on the submission. Any exception gives "".
        /// </summary>
        private string GetUrlOpenRepository(List<AnnotationReport> dataContent, EctdApplication application, string sequenceNumber, string referencePath, string initialId)
        {
            string urlOpenRepository = "";
            try
            {
                urlOpenRepository = dataContent?.FirstOrDefault(link => link.FilePath == referencePath)?.UrlOpenRepository;
                if (string.IsNullOrEmpty(urlOpenRepository))
                {
                    try
                    {
                        urlOpenRepository = new LeafFolderPath().GetFolderPath(referencePath, initialId);
                    }    
                    catch  { }                
                    if (string.IsNullOrEmpty(urlOpenRepository))
                    {
                        if (application?.DossierType == "EAEU")
                        {
                            string path = "";
                            // Without a sequence number, the first submission is used. After
                            // processing, the path is the submission folder joined with its ICH
                            // backbone file; before processing, it is the reference path.
                            Submission submission = !string.IsNullOrEmpty(sequenceNumber) ? application.Submissions[sequenceNumber] : application.Submissions.Values.FirstOrDefault();
                            if (application.Stage == DossierStage.AfterProcess)
                            {
                                path = submission.SubmissionPath + "\\" + submission.IchBackboneFilePath;
                            }
                            else
                            {
                                path = referencePath;
                            }
                            urlOpenRepository = new LeafFolderPath().GetFolderPath(path);
                        }
                    }
                }
            }
            catch (Exception)
            {
                urlOpenRepository = "";
            }
            return urlOpenRepository;
        }
        #endregion

        /// <summary>
        /// Works out the submission key and source document path for one document. It fills
        /// application for eCTD dossiers and leaves it null for all others.
        /// </summary>
        private AnnotationRequestModel GetInfoByDocument(AnnotationReportParams reportParams, out EctdApplication application)
        {
            application = null;
            var ectdAnnotations = new AnnotationRequestModel();
            var filePath = string.Empty;
            var destinationSource = string.Empty;

            // ModuleNumber is upper-cased so it parses as a ModuleType name such as M2. An empty
            // value falls back to M1 below, and an unknown name makes Enum.Parse throw.
            reportParams.ModuleNumber = !string.IsNullOrEmpty(reportParams.ModuleNumber) ? reportParams.ModuleNumber.ToUpper() : "";

            var dossier = DIContainerAccess.Instance.ResolveFunc<VELTATIA.TRS.Viewer.Dossier.Service.Contract.IDossierService,
             VELTATIA.TRS.Viewer.Entity.DossierView.Dossier>(e => e.GetDossier(reportParams.DossierKey));

            if (dossier is EctdApplication)
            {

                // Template holders need full leaf contents; other nodes need only module metadata.
                ReadModeType readMode = (reportParams.NodeType == AnnotationMode.Templateholder.ToString()) ? ReadModeType.LeavesContent : ReadModeType.ModuleMetadata;
                var moduleType = !String.IsNullOrEmpty(reportParams.ModuleNumber) ? (ModuleType)Enum.Parse(typeof(ModuleType), reportParams.ModuleNumber.ToUpper()) : ModuleType.M1;
                string pagingInfo = string.Empty;
                int pageNumber = -1;
                int sectionPerPage = -1;

                var dossierType = string.IsNullOrEmpty(reportParams.dossierType) ? dossier.DossierType : reportParams.dossierType;

                application = _dossierManager.GetDossierByPaging(
                    reportParams.DossierKey, dossierType, EctdProcessMode.Absolute, out pagingInfo, ref pageNumber, ref sectionPerPage, sequenceNumber: reportParams.SequenceNumber, sectionPath: "",
                    moduleNumber: moduleType, readMode: readMode, sortBy: reportParams.TreeView, sequenceSortBy: "", leafSortBy: "");

                // If the paged read lacks the leaf, a search read of that one sequence and leaf is
                // tried. When that also fails, leaf is null and the next line throws.
                var leaf = GetSingleLeaf(application, reportParams.LeafId, reportParams.SequenceNumber, reportParams.SectionPath);
                if (leaf == null)
                {
                    var getFullLeaf = _dossierManager.GetFullEctdDossier(reportParams.DossierKey, EctdProcessMode.Search, dossierType, sequences: new string[] { reportParams.SequenceNumber }, leafId: reportParams.LeafId, moduleNumber: reportParams.ModuleNumber.ToUpper(), readMode: ReadModeType.LeavesContent);
                    leaf = GetSingleLeaf(getFullLeaf, reportParams.LeafId, reportParams.SequenceNumber, reportParams.SectionPath);
                }
                filePath = leaf.FullPath;
                // In-process leaves are addressed by their reference source path. When the leaf
                // has a destination, the reference path becomes the destination source and the
                // leaf's own path stays the file path.
                if (application.Stage == DossierStage.InProcess)
                {
                    filePath = leaf.ReferenceSource.FullPath;
                    if (!string.IsNullOrEmpty(leaf.Destination))
                    {
                        destinationSource = leaf.ReferenceSource.FullPath;
                        filePath = leaf.FullPath;
                    }
                }

                // For the vault archive type, the real source path is resolved from the leaf's
                // virtual path, overriding the choices above.
                if (application.ArchiveType == "TortenexVault")
                {
                    filePath = _docViewManager.GetSourceFilePath(leaf.FileVdPath);
                }

                var submissionKey = 0L;
                // The key order is EctdSubmissionKey when non-zero, then ReferenceSubmissionKey
                // when non-zero and the submission is not a grouped child, then SubmissionKey.
                if (leaf.Submission.EctdSubmissionKey != 0)
                {
                    submissionKey = leaf.Submission.EctdSubmissionKey;
                }
                else
                {
                    submissionKey = (leaf.ReferenceSubmissionKey != 0) && leaf.Submission.GroupedSubmissionType != GroupedSubmissionType.ChildSubmission ? leaf.ReferenceSubmissionKey : leaf.Submission.SubmissionKey;
                }
                ectdAnnotations = new AnnotationRequestModel
                {
                    SubmissionKey = submissionKey.ToString(),
                    DmsSource = filePath,
                    DestinationSource = destinationSource,
                    CurrentUser = CurrentUser.Name
                };
            }
            else
            {
                ectdAnnotations = new AnnotationRequestModel
                {
                    SubmissionKey = reportParams.DossierKey.ToString(),
                    DmsSource = reportParams.FilePath,
                    DestinationSource = string.Empty,
                    CurrentUser = CurrentUser.Name
                };
            }
            // The source path goes through Util.UrlEncode and then WebUtility.UrlDecode before it
            // is used in the query.
            ectdAnnotations.DmsSource = WebUtility.UrlDecode(Util.UrlEncode(ectdAnnotations.DmsSource));
            // The enabled type names are sent upper-cased with the request model.
            ectdAnnotations.AnnotationTypes = AnnotationTypes.Where(a => a.Enable).Select(x => x.Name.ToUpper()).ToArray();
            return ectdAnnotations;
        }

        /// <summary>
        /// Returns (null, null) when the path does not parse as dossier information. GetAllData
        /// then falls back to a leaf search.
        /// </summary>
        private (string SequenceNumber, string Module) GetSubmissionAndModuleByPath(string linkHref, string dossierName)
        {
            var info = StringHelper.ParseDossierInformation(linkHref, false);
            if (info.Success)
            {
                string sequence = info.Sequence;
                string module = info.Module;
                // The module is upper-cased to match Module enum names such as M1.
                return (sequence, module.ToUpper() ?? "");
            }
            return (null, null);
        }

        /// <summary>
        /// Maps alternative subject names to configured type names, ignoring case. Any other value,
        /// including null, is returned unchanged.
        /// </summary>
        private string CheckTypeWithSpecialName(string type)
        {
            var name = type?.ToLower();
            switch (name)
            {
                case "annotation.freehand":
                case "free hand":
                    return "FreeHand";
                case "comment":
                case "note":
                    return "Note";
                case "free text":
                    return "FreeText";
                case "free hand highlight":
                    return "FreeHandHighlight";
            }
            return type;
        }
    }
}

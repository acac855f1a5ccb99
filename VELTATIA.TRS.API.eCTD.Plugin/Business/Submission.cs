using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Vlm;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.PDF.Vlm.Core;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Framework.Logic;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using Newtonsoft.Json;
using Unity;
using Unity.Resolution;
using DescriptiveObject = VELTATIA.TRS.WCF.DB.Objects.DescriptiveObject;
using IClientRegion = VELTATIA.TRS.eCTD.Region.Core.Base.Interface.IClientRegion;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
using MetaDataCollection = VELTATIA.TRS.Common.Core.Logic.MetaDataCollection;
using DmsVersion = VELTATIA.TRS.Common.Core.Logic.DmsVersion;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class Submission : BaseLogic, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [global::Unity.Dependency]
        public Func<IEctdApplication> GetEctdApplicationFunc { get; set; }
        [global::Unity.Dependency]
        public Func<IServiceHelper> GetServiceHelperFunc { get; set; }
       
        [global::Unity.Dependency]
        public Func<EctdCommon> GetEctdCommonFunc { get; set; }
        [global::Unity.Dependency]
        public Func<IProducts> CreateProducts { get; set; }
        [global::Unity.Dependency]
        public Func<ICustomStatus> GetCustomStatusFunc { get; set; }
        [global::Unity.Dependency]
        public Func<ISubmission> GetSubmissionFunc { get; set; }
        [global::Unity.Dependency]
        public Func<ApplicationExplorer> GetApplicationExplorerFunc { get; set; }
        [global::Unity.Dependency]
        public Func<Application> GetApplicationFunc { get; set; }
        [global::Unity.Dependency]
        public Lazy<ITrsApplication> GetTrsApplication { get; set; }
        [global::Unity.Dependency]
        public Lazy<RecentDossier> GetRecentDossier {  get; set; } 

        [global::Unity.Dependency]
        public Func<IConfig> configBusiness { get; set; }
        [global::Unity.Dependency]
        public Func<FolderBusiness> GetDmsFolderBusiness { get; set; }

        public IUnityContainer PluginContainer { get; set; }

        private IEctdApplication _application = null;
        [global::Unity.Dependency]
        public Func<IObjectGenerator> CreateObjectGenerator { get; set; }
        /// <summary>
        /// Created on first use and reused. Stays null when no factory is injected.
        /// </summary>
        protected IObjectGenerator ObjectGenerator
        {
            get
            {
                if (_objectGenerator == null && CreateObjectGenerator != null)
                {
                    _objectGenerator = CreateObjectGenerator();
                }
                return _objectGenerator;
            }
        }
        private IObjectGenerator _objectGenerator = null;
        [global::Unity.Dependency]
        public Func<VLinkManager> CreateVLinkManager { get; set; }
        /// <summary>
        /// Created on first use and reused for every later cache release.
        /// </summary>
        protected VLinkManager VLinkManager
        {
            get
            {
                if (_vLinkManager == null)
                {
                    _vLinkManager = CreateVLinkManager();
                }
                return _vLinkManager;
            }
        }
        private VLinkManager _vLinkManager = null;
        [global::Unity.Dependency]
        public Func<VBookmarkManager> GetVBookmarkManager { get; set; }
        protected VBookmarkManager VBookmarkManager
        {
            get
            {
                if (_vBookmarkManager == null)
                {
                    _vBookmarkManager = GetVBookmarkManager();
                }
                return _vBookmarkManager;
            }
        }
        private VBookmarkManager _vBookmarkManager = null;
        [global::Unity.Dependency]
        public Lazy<LeafPropertiesLogic> GetLeafPropertiesLogic { get; set; }

        [global::Unity.Dependency]
        public Lazy<IUserService> UserService { get; set; }
        #region Functions



        #region Private functions
        
        private IClientRegion GetRegion(string region, string version)
        {
            return FindRegionMefPackage(region, version)?.EctdRegionDtd;
        }

        private IClientMefPackage FindRegionMefPackage(string region, string version)
        {
            return GetTrsApplication.Value.FindRegionMefPackage(region, version) as IClientMefPackage;
        }

        public async Task<(long, List<SubmissionMessage>)> NewSubmission(NewSubmissionModel subModel, IEctdApplication application)
        {
            (long, List<SubmissionMessage>) result = (-1, new List<SubmissionMessage>());
            try
            {
                // Region is expected as "<type> <version>" and Ich as two space-separated words. A
                // value without a space makes the [1] index throw.
                string[] regionInfo = subModel.Region.Split(' ');
                string[] ichInfo = subModel.Ich.Split(' ');
                // The region type is lowercased for the package lookup but is passed to the
                // template lookup as typed.
                IClientMefPackage regionPackage = GetTrsApplication.Value.FindRegionMefPackage(regionInfo[0].ToLower(), regionInfo[1]) as IClientMefPackage;
                if (regionPackage == null)
                {
                    throw new Exception("Failed to find target regional! " + regionInfo[0] + " - " + regionInfo[1]);
                }
                Common.ICH.Package.Interface.IClientMefPackage ichPackage = GetTrsApplication.Value.FindIchMefPackage(ichInfo[1]) as Common.ICH.Package.Interface.IClientMefPackage;
                if (ichPackage == null)
                {
                    throw new Exception("Failed to find target ICH! " + ichInfo[1]);
                }
                // Get template for creation
                subModel.RegionTemplate = regionPackage.EctdTemplate.GetEctdTemplatesByCategory("REGIONAL", regionInfo[0], regionInfo[1]);

                // The ICH template category can be overridden per region through the
                // "SpecificICHTemplate" configuration.
                string specicalTemplate = ObjectGenerator.GetSpecificConfiguration("SpecificICHTemplate", regionInfo[0], regionInfo[1], "ICH");
                subModel.IchTempldate = ichPackage.EctdTemplate.GetEctdTemplatesByCategory("ICH", specicalTemplate, ichInfo[1]);

                // Get Create object
                var clientDtd = regionPackage?.EctdRegionDtd;
                var creation = clientDtd.Creation();

                // _application must be set before GetCreateSubmissionInfo, which reads it through
                // GetInheritedSubmissions.
                _application = application;


                ICreateSubmissionInfo submissionInfo = GetCreateSubmissionInfo(subModel);

                // The creation info is registered in the region package before CreateSubmission
                // runs, so the region's creation code can resolve it.
                regionPackage.RegisterInstance(typeof(ICreateSubmissionInfo), submissionInfo);

                // Inheriting ICH metadata is only passed on when the region DTD offers that
                // option.
                if (clientDtd.OptionToInheritIchMetadata)
                {
                    submissionInfo.EnableToInheritIch = subModel.EnableToInheritIch;
                }
                submissionInfo.Application = _application;
                
                
                SubmissionCollection submissionCollection = GetInheritedSubmissions(subModel);
                submissionInfo.InheritingSubmissions = submissionCollection.Cast<ISubmission>().ToArray();

                // Create Dtd 
                ISubmission submission = creation.CreateSubmission(submissionInfo);
                var messages = new List<SubmissionMessage>();

                // Messages are dynamic objects. A JSON round trip maps them onto SubmissionMessage
                // by property name.
                foreach (dynamic message in submission.Messages)
                {
                    // use Newtonsoft.Json parser
                    SubmissionMessage _new_message = JsonConvert.DeserializeObject<SubmissionMessage>(Newtonsoft.Json.JsonConvert.SerializeObject(message));
                    messages.Add(_new_message);
                }
                // On success the result holds the new submission's ID and its messages; failures
                // are rethrown, so (-1, empty) is never returned.
                result = (submission.ID, messages);
            }
            catch (Exception e)
            {
                throw e;
            }
            return await Task.FromResult(result);
        }

        private ICreateSubmissionInfo GetCreateSubmissionInfo(NewSubmissionModel submissionModel)
        {
            int sequenceNumber = Convert.ToInt32(submissionModel.Sequence);
            string defaultCopyFolder = submissionModel.DefaultCopyFolder;
            string defaultOutputFolder = submissionModel.DefaultOutputFolder;
            // The status text is parsed as a 32-bit integer before being widened to long.
            long status = Convert.ToInt32(submissionModel.SubmissionStatus);
            DateTime creationDate = DateTime.Now;
            // If no template of a category was found, the template stays null.
            IEctdTemplate ichTemplate = submissionModel.IchTempldate.FirstOrDefault();
            IEctdTemplate regionTemplate = submissionModel.RegionTemplate.FirstOrDefault();

            SubmissionCollection submissionCollection = GetInheritedSubmissions(submissionModel);

            CreateSubmissionInfo submissionInfo = new CreateSubmissionInfo();
            submissionInfo.SequenceNumber = sequenceNumber;
            submissionInfo.DefaultCopyFolder = defaultCopyFolder;
            submissionInfo.DefaultOutputFolder = defaultOutputFolder;
            submissionInfo.Status = status;
            submissionInfo.SubmissionDate = creationDate;
            submissionInfo.RegionalTemplate = regionTemplate;
            submissionInfo.ICHTemplate = ichTemplate;
            submissionInfo.InheritingSubmissions = submissionCollection.Cast<ISubmission>().ToArray();
            submissionInfo.IsDetached = Convert.ToInt32(submissionModel.IsDetached);

            return submissionInfo;
        }

        private SubmissionCollection GetInheritedSubmissions(NewSubmissionModel submissionModel)
        {
            SubmissionCollection submissionCollection = new SubmissionCollection();
            var iids = submissionModel.InheritFromSubmissions;
            foreach (var id in iids)
            {
                var submission = _application.GetSubmission(Convert.ToInt32(id)); ;
                // Submissions whose Application is null are left out of the inheritance list.
                if (submission.Application != null)
                    submissionCollection.Add(submission);
            }
            return submissionCollection;
        }

        #endregion Private functions

        public bool SequenceNumberIsValid(IEctdApplication app, int seqNumber)
        {
            try
            {
                // If Submissions is not a SubmissionCollection, the cast gives null and the
                // exception is logged and rethrown.
                SubmissionCollection submissionCollection = app.Submissions as SubmissionCollection;
                // An application with no sequences accepts any number; otherwise the number must
                // not already be used.
                if (submissionCollection.Count == 0)// First submission
                {
                    return true;
                }
                else
                {
                    foreach (ISubmission obj in submissionCollection)
                    {
                        if (obj.SequenceNumber == seqNumber)
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("SequenceNumberIsValid throw exception", ex);
                throw;
            }
            return true;
        }
        public bool IsDowngrading(ISubmission latestSubmission, NewSubmissionModel submission)
        {
            string[] regionInfo = submission.Region.Split(' ');
            IClientMefPackage regionPackage = GetTrsApplication.Value.FindRegionMefPackage(regionInfo[0].ToLower(), regionInfo[1]) as IClientMefPackage;
            if (regionPackage == null)
            {
                throw new Exception("Failed to find target regional! " + regionInfo[0] + " - " + regionInfo[1]);
            }
            // Compares the target region package against the regional template version of the
            // latest existing sequence.
            return regionPackage.EctdRegionDtd.IsDowngrading(latestSubmission.RegionalNodeGroup.Template.Version);
        }

        public bool ValidateSubmissionCompatibility(ISubmission latestSubmission, NewSubmissionModel submission)
        {
            // Only the region type, the first word of Region, must match the latest sequence; the
            // version is checked by IsDowngrading.
            if (submission.Region.Split(' ')[0] != latestSubmission.RegionalNodeGroup.Template.Type)
            {
                return false;
            }
            return true;
        }

        public async Task<string> ValidateSubmissionInfo(NewSubmissionModel submission)
        {
            string errorMessage = string.Empty;
            IEctdApplication ectdApplicationLogic = GetEctdApplicationFunc.Invoke();
            EctdCommon ectdCommon = GetEctdCommonFunc.Invoke();

            try
            {
                IEctdApplication newApp = ectdApplicationLogic.Open(submission.ApplicationName);
                ISubmission latestSubmission = ectdCommon.GetLatestSubmission(newApp.Submissions as SubmissionCollection);

                // Checks run in order and the first failure returns its message key. An empty
                // string means the submission is valid.
                if (ectdApplicationLogic.IsSequenceExist(submission.ApplicationName, Convert.ToInt32(submission.Sequence)))
                {
                    errorMessage = "Message.Error.Sequence.AlreadyExist.1";
                    return await Task.FromResult(errorMessage);
                }
                if (!SequenceNumberIsValid(newApp, Convert.ToInt32(submission.Sequence)))
                {
                    errorMessage = "Message.Error.Invalid";
                    return await Task.FromResult(errorMessage);
                }
                if (!ValidateSubmissionCompatibility(latestSubmission, submission))
                {
                    errorMessage = "Message.Error.CannotChangeRegion";
                    return await Task.FromResult(errorMessage);
                }
                if (IsDowngrading(latestSubmission, submission))
                {
                    errorMessage = "Message.Error.CannotChangeRegion";
                    return await Task.FromResult(errorMessage);
                }
            }
            catch (Exception ex)
            {
                Log.Error("ValidateSubmissionInfo throw exception", ex);
                throw;
            }
            finally
            {
                // Make sure to dispose the cached ectdAPplicationLogic
                ectdApplicationLogic.Dispose();
                ectdCommon = null;
            }
            return await Task.FromResult(errorMessage);
        }

        /// <summary>
        /// validate submission info to create new copy of the current seq
        /// </summary>
        /// <returns></returns>
        public async Task<string> ValidateCreateNewSubmission(NewSubmissionModel submission, IEctdApplication openedApplication)
        {
            string errorMessage = string.Empty;
            EctdCommon ectdCommon = GetEctdCommonFunc();
            IEctdApplication ectdApplicationLogic = GetEctdApplicationFunc();
            // An empty or missing "PatternValidateSpecialChars" setting disables the
            // application-name check below.
            string patternValidateSpecialChars = !string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["PatternValidateSpecialChars"]) ? string.Format("{0}", System.Configuration.ConfigurationManager.AppSettings["PatternValidateSpecialChars"]) : string.Empty;
            try
            {
                ISubmission latestSubmission = ectdCommon.GetLatestSubmission(openedApplication.Submissions as SubmissionCollection);

                if (ectdApplicationLogic.IsSequenceExist(submission.ApplicationName, Convert.ToInt32(submission.Sequence)))
                {
                    errorMessage = "Message.Error.Sequence.AlreadyExist.1";
                    return await Task.FromResult(errorMessage);
                }
                if (!SequenceNumberIsValid(openedApplication, Convert.ToInt32(submission.Sequence)))
                {
                    errorMessage = "Message.Error.Sequence.AlreadyExist.1";
                    return await Task.FromResult(errorMessage);
                }
                if (!ValidateSubmissionCompatibility(latestSubmission, submission))
                {
                    errorMessage = "Message.Error.CannotChangeRegion";
                    return await Task.FromResult(errorMessage);
                }
                if (IsDowngrading(latestSubmission, submission))
                {
                    errorMessage = "Message.Error.CannotChangeRegion";
                    return await Task.FromResult(errorMessage);
                }
                // A match means the application name contains a character the pattern forbids.
                if (!string.IsNullOrEmpty(patternValidateSpecialChars) && new Regex(patternValidateSpecialChars).Match(submission.ApplicationName).Success)
                {
                    errorMessage = "Import.ApplicationName.NotValid";
                    return await Task.FromResult(errorMessage);
                }
            }
            catch (Exception ex)
            {
                Log.Error("ValidateSubmissionInfo throw exception", ex);
                throw;
            }
            finally
            {
                ectdCommon = null;
            }
            return await Task.FromResult(errorMessage);
        }

        #endregion Functions

        /// <summary>
        ///  Check whether the login user has Write, Delete Document, Delete Leaf, Document Privileges, Leaf Privileges in submission
        /// </summary>
        /// <param name="submission"></param>
        /// <returns></returns>
        public async Task<bool> HasNodeFinalizePrivileges(ISubmission submission)
        {
            bool hasFinalizePrivileges = false;
            try
            {
                bool hasWritePrivileges = submission.Privileges.GetPrivilege(AccessPrivileges.WritePrivilege);
                bool hasDelDocPrivileges = submission.Privileges.GetPrivilege(AccessPrivileges.DeleteDocument);
                bool hasDelLeafPrivileges = submission.Privileges.GetPrivilege(AccessPrivileges.DeleteLeaf);
                bool hasDocumentPrivilegesPrivileges = submission.Privileges.GetPrivilege(AccessPrivileges.DocumentPrivilege);
                bool hasLeafPrivilegesPrivileges = submission.Privileges.GetPrivilege(AccessPrivileges.LeafPrivilege);

                submission.Privileges.HasPrivilege(AccessPrivileges.WritePrivilege);

                // All five privileges are required; missing any one gives false.
                if (hasWritePrivileges && hasDelDocPrivileges && hasDelLeafPrivileges && hasDocumentPrivilegesPrivileges && hasLeafPrivilegesPrivileges)
                {
                    hasFinalizePrivileges = true;
                }
            }
            catch (Exception ex)
            {
                Log.Error("HasNodeFinalizePrivileges throw exception", ex);
                throw ex;
            }
            return await Task.FromResult(hasFinalizePrivileges);
        }

        public async Task<bool> IsSubmissionStatusFinalized(long submissionStatus)
        {
            bool result = false;
            string finalizedStatus = string.Empty;
            try
            {
                // The "Finalized" entry of the "SubmissionStatus" section holds the status name.
                // Without it no status counts as finalized.
                NameValueCollection configSection = new ConfigurationHelper().GetConfigCollection("SubmissionStatus");
                if (configSection != null)
                {
                    finalizedStatus = configSection.Get("Finalized");
                }
                if (!string.IsNullOrWhiteSpace(finalizedStatus))
                {
                    ICustomStatus ClientFinalizedStatus = GetCustomStatusFunc.Invoke().GetCustomStatus(finalizedStatus, "Submission Status");
                    // The name is resolved to a custom status and compared by ID with the given
                    // status.
                    if (ClientFinalizedStatus != null && ClientFinalizedStatus.ID == Convert.ToInt32(submissionStatus))
                    {
                        result = true; ;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("IsSubmissionStatusFinalized throw exception", ex);
                throw;
            }
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Set read only status to folder and its contents 
        /// </summary>
        /// <param name="readOnlyStatus"></param>
        /// <param name="openedAppName"></param>
        /// <param name="selectedSubmission"></param>
        /// <param name="isFileSetReadOnly"></param>
        /// <returns></returns>
        public async Task<(bool, ArrayList)> SetSubmissionStatusToReadOnly(bool readOnlyStatus, string openedAppName, ISubmission selectedSubmission, bool isFileSetReadOnly = true)
        {
            DmsVolume volume = null;
            string dmsType = String.Empty;
            string drivername = string.Empty;
            var _serviceHelper = GetServiceHelperFunc.Invoke();
            ArrayList failedToSetReadOnlyFileList = new ArrayList();
            string outputFolder = selectedSubmission.Destination;
            // An empty destination cannot be resolved to a DMS folder, so the call reports failure
            // with no file list.
            if (outputFolder == string.Empty)
            {
                return await Task.FromResult((false, new ArrayList()));
            }

            try
            {
                volume = _serviceHelper.DmsManager.GetDmsVolumeFromFullPath(outputFolder);
                dmsType = volume.Name.ToLower();
                drivername = _serviceHelper.DmsManager.GetDriverName(volume.DmsRepositoryName);
                // The path is lowercased and stripped of the volume name to form a path relative
                // to the volume. For example, volume "vol1" and destination "vol1\\out" give
                // "\\out\\app\\0001\\". Every occurrence of the volume name is removed.
                string submissionPath = $@"{outputFolder.TrimEnd('\\').ToLower()}\{openedAppName}\{selectedSubmission.Name}\".Replace(dmsType, "");
                ArrayList allDocInSubmissionFolder;

                using (var timer = LogTimerFactory.DMSTimer(Log, "SetSubmissionStatusToReadOnly"))
                using (var _dmsMetaRepository = _serviceHelper.GetDmsMetaRepository())
                {
                    allDocInSubmissionFolder = GetAllDocumentInSubmissionFolder(_dmsMetaRepository.VolumeCreateFolderCascade(volume, submissionPath, true, string.Empty));
                }

                ArrayList lstFilePath = new ArrayList();

                using (var _dmsMetaRepository = _serviceHelper.GetDmsMetaRepository())
                {

                    foreach (DmsFile file in allDocInSubmissionFolder)
                    {
                        // File IDs are reduced to the same relative, forward-slash form as leaf
                        // HRefs so the two can be compared below.
                        string dmsPath = file.InitialID.ToLower().Replace(submissionPath.ToLower(), "").Replace("\\", "/");
                        lstFilePath.Add(dmsPath);
                        // A file that fails is recorded and the loop continues; one failure does
                        // not stop the others.
                        try
                        {
                            // With isFileSetReadOnly false, nothing is changed and only the
                            // leaf-to-file check below runs.
                            if (isFileSetReadOnly)
                            {
                                _dmsMetaRepository.FileSetReadOnly(file, readOnlyStatus);
                            }
                        }
                        catch
                        {
                            failedToSetReadOnlyFileList.Add(string.Format("File: {0} could not be set [readonly] operator.", dmsPath));
                        }
                    }
                }

                LeafObjectCollection leafs = selectedSubmission.Leaves as LeafObjectCollection;
                if (leafs != null)
                {
                    foreach (ILeafObject enCache in leafs)
                    {
                        // Every leaf whose HRef was not found among the folder's files is reported
                        // as not retrievable.
                        if (!lstFilePath.Contains(enCache.HRef))
                            failedToSetReadOnlyFileList.Add(string.Format("File: {0} could not be retrieved.", enCache.HRef));
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled) { Log.Error("SetSubmissionStatusToReadOnly threw exception: ", ex); }
                throw ex;
            }
            return await Task.FromResult((true, failedToSetReadOnlyFileList));
        }


        /// <summary>
        /// Check whether DMS loggedIn for the current user
        /// </summary>
        /// <param name="outputFolder"></param>
        /// <returns></returns>
        public async Task<bool> IsLoggedIn(string outputFolder)
        {
            bool isLoggedIn = false;
            DmsVolume volume = null;
            string dmsType = String.Empty;
            var _serviceHelper = GetServiceHelperFunc.Invoke();
            try
            {
                volume = _serviceHelper.DmsManager.GetDmsVolumeFromFullPath(outputFolder);
                // The "Design2Launch" driver is treated as logged in without running the login
                // procedure.
                if (StringHelper.Equals(_serviceHelper.DmsManager.GetDriverName(volume.DmsRepositoryName), "Design2Launch", true, true, true))
                {
                    isLoggedIn= true;
                }
                else {
                    isLoggedIn = _serviceHelper.DmsManager.LoginProcedure(volume, null);
                }
            }
            catch (Exception ex)
            {
                Log.Error("IsLoggedIn throw exception: ", ex);
                throw ex;
            }
            return await Task.FromResult(isLoggedIn);
        }

        /// <summary>
        /// To get all the document in submission folder
        /// </summary>
        /// <param name="rootFolder"></param>
        /// <returns></returns>
        private ArrayList GetAllDocumentInSubmissionFolder(DmsFolder rootFolder)
        {
            try
            {
                using (var timer = LogTimerFactory.DMSTimer(Log, "GetAllDocumentInSubmissionFolder"))
                using (var _dmsMetaRepository = GetServiceHelperFunc.Invoke().GetDmsMetaRepository())
                {
                    ArrayList list = new ArrayList();
                    var children = _dmsMetaRepository.FolderGetChildren(rootFolder);
                    // Files are collected recursively through subfolders; children of any other
                    // type are ignored. Each level opens its own repository.
                    foreach (var child in children)
                    {
                        // Check child is a sub folder or a DmsFile
                        if (child is DmsFile)
                            list.Add(child);
                        else if (child is DmsFolder)
                            list.AddRange(GetAllDocumentInSubmissionFolder(child as DmsFolder));
                    }
                    return list;
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled) { Log.Error("GetAllDocumentInSubmissionFolder threw exception: ", ex); }
                throw;
            }
        }

        /// <summary>
        /// Verify whether the Driver which access to the given output folder support "FileSetReadOnly" feature
        /// </summary>
        /// <param name="outputFolder">output folder where has to check is supported or not</param>
        /// <returns></returns>
        public async Task<bool> IsDriverSupportReadOnly(string outputFolder)
        {
            bool isSupported = false;
            DmsVolume volume = null;
            string dmsType = String.Empty;
            var _serviceHelper = GetServiceHelperFunc.Invoke();
            try
            {
                volume = _serviceHelper.DmsManager.GetDmsVolumeFromFullPath(outputFolder);
                string drivername = _serviceHelper.DmsManager.GetDriverName(volume.DmsRepositoryName);
                // Support is decided by the driver's service endpoint, not by the volume.
                isSupported = _serviceHelper.DmsManager.SupportReadOnlyOperation(_serviceHelper.DmsManager.GetDriverServiceEndpoint(drivername));
            }
            catch (Exception ex)
            {
                Log.Error("IsLoggedIn throw exception: ", ex);
                throw ex;
            }
            return await Task.FromResult(isSupported);
        }

        /// <summary>
        /// To verify the login user has Admin Privileges's Archive Submission(8)
        /// </summary>
        /// <returns></returns>
        public async Task<bool> VerifyPrivilegesToArchiveSubmission()
        {
            bool result = false;
            try
            {
                result =UserHasPrivileges(LoggedinUser.ProductId, AdminPrivileges.ArchiveSubmission);
            }
            catch (Exception ex)
            {
                Log.Error("VerifyPrivilegesToArchiveSubmission throw exception", ex);
                throw;
            }
            return await Task.FromResult(result);
        }

        /// <summary>
        /// To verify the login user has Admin Privileges's Lock/Unlock Submission
        /// </summary>
        /// <returns></returns>
        public async Task<bool> VerifyPrivilegesToLockSubmission()
        {
            bool result = false;
            try
            {
                IProducts reviewProduct = CreateProducts().GetProductByName(Enum.GetName(typeof(Common.Data.Interface.Enums.TrsProducts), Common.Data.Interface.Enums.TrsProducts.REVIEW));
                // Lock privileges are checked against the REVIEW product, not the logged-in user's
                // product.
                result = UserHasPrivileges(reviewProduct.ID, AdminPrivileges.LockSubmission);
            }
            catch (Exception ex)
            {
                Log.Error("VerifyPrivilegesToLockSubmission throw exception", ex);
                throw;
            }
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Archive or unArchive the selected submission 
        /// </summary>
        /// <param name="selectedSubmission"></param>
        /// <param name="newSubmissionStatusKey"></param>
        /// <param name="oldSubmissionStatusKey"></param>
        /// <returns></returns>
        public async Task<bool> EditSubmissionStatus(ISubmission selectedSubmission, long newSubmissionStatusKey, long oldSubmissionStatusKey)
        {
            bool editStatus = true;
            try
            {

                // The new status is saved before the audit entry is written. A false result may
                // still leave the status changed in the database.
                selectedSubmission.Status = newSubmissionStatusKey;
                selectedSubmission.UpdateDb();
                var status = GetCustomStatusFunc.Invoke().GetCustomStatusCollection("Submission Status").Cast<ICustomStatus>().ToList();
                // An unknown status key gives a null name in the audit entry.
                var newSatusName = status.Where(x => x.StatusKey == newSubmissionStatusKey).FirstOrDefault()?.Name;
                var oldSatusName = status.Where(x => x.StatusKey == oldSubmissionStatusKey).FirstOrDefault()?.Name;
                GetServiceHelperFunc.Invoke().AuditTrailService.Audit(new Common.AuditTrail.Base.TrsHistory(selectedSubmission.ID, (int)ModuleName.SUBMISSION_MODULE, "AuditTrail.Submission.Modified.3", new string[] { "Status", oldSatusName, newSatusName }));
            }
            catch (Exception ex)
            {
                editStatus = false;
                Log.Error("EditSubmissionStatus throw exception", ex);
            }
            return await Task.FromResult(editStatus);
        }

        /// <summary>
        /// method to check whether user has a specific admin privilege
        /// </summary>
        /// <param name="productId">product id</param>
        /// <param name="privilege">admin privilege: Archive or Lock</param>
        /// <returns></returns>
        private bool UserHasPrivileges(long productId, AdminPrivileges privilege)
        {
            var combinedPrivileges = GetServiceHelperFunc.Invoke().LoginService.User.GetCombinedPrivileges("DEFAULT", " ", productId);
            bool hasPrivileges = false;
            // A user without combined privileges for the product has none of them.
            if (combinedPrivileges != null)
            {
                hasPrivileges = combinedPrivileges.GetPrivilege(privilege);
            }
            return hasPrivileges;
        }

        public async Task<bool> IsExistingSeqNumber (string openedAppName, int newSeqNumber) 
        {
            return await Task.FromResult(GetEctdApplicationFunc.Invoke().Exists(openedAppName, newSeqNumber));
        }

        public async Task<int> isValidEditedSubmission (long applicationKey, long submissionKey)
        {
            var application = await (GetApplicationExplorerFunc.Invoke()).GetApplication(applicationKey, true);
            // The edit is checked on a fresh submission object from the region DTD, given the old
            // root node group and primary keys. The result is 0 when no DTD or package is found.
            var oldSubmission = application?.Submissions.Cast<ISubmission>().FirstOrDefault(sub => sub.ID == submissionKey);
            var valid_code = 0;
            var regionPackage = GetTrsApplication.Value.FindRegionMefPackage(oldSubmission.Region, oldSubmission.Version) as IClientMefPackage;
            var dtd  = regionPackage?.EctdRegionDtd;
            var newSubmission = dtd?.Submission();

            if (newSubmission != null) 
            {
                newSubmission.RootNodeGroup = oldSubmission.RootNodeGroup;
                newSubmission.PrimaryApplicationKey = oldSubmission.PrimaryApplicationKey;
                newSubmission.PrimarySubmissionKey = oldSubmission.PrimarySubmissionKey;
                newSubmission.RegionConfiguration = regionPackage?.Configuration;
                valid_code = newSubmission.isValidEditedSubmission();
            }
            return await Task.FromResult(valid_code);
        }

        public async Task<bool> CopyFilesToNewCopyFolder(int newSeqNumber, int oldSeqNumber, ISubmission selectedSubmission)
        {
            bool status = true;
            try
            {
                // All folders are created before any file is moved, so every move finds its target
                // folder.
                foreach (ILeafObject leaf in selectedSubmission.Leaves)
                {
                    status &= await CreateCopyFolder(leaf, newSeqNumber, selectedSubmission);
                }
                if (!status)
                {
                    return await Task.FromResult(false);
                }

                foreach (ILeafObject leaf in selectedSubmission.Leaves)
                {
                    status &= await MoveCopyFiles(leaf, newSeqNumber, oldSeqNumber, selectedSubmission);
                }
            }
            catch (Exception ex)
            {
                Log.Error("CopyFilesToNewCopyFolder throw exception", ex);
                throw;
            }
            return await Task.FromResult(status);
        }

        public async Task<bool> MoveCopyFiles(ILeafObject leaf, int newSeqNumber, int oldSeqNumber, ISubmission selectedSubmission)
        {
            bool status = true;
            var _applicationExplorer = GetApplicationExplorerFunc();
            var _serviceHelper = GetServiceHelper();
            // Only new, replaced or appended documents and formats stored on a volume are copied;
            // other leaves keep status true.
            if ((leaf.Operation == Operation.New || leaf.Operation == Operation.Replace || leaf.Operation == Operation.Append)
                && (leaf.LeafType == LeafType.Document || leaf.LeafType == LeafType.Format)
                && leaf.FileLocator == FileLocator.Volume)
            {
                // Try to get the given Dms file in source folder
                long sourceRenditionKey = leaf.DmsRendition.ID;
                string fileName = System.IO.Path.GetFileNameWithoutExtension(leaf.HRef);
                DmsFolder destFolder = null;
                DmsVolume volume = null;
                try
                {
                    using (var _dmsMetaRepository = _serviceHelper.GetDmsMetaRepository())
                    {
                        var drivername = _serviceHelper.DmsManager.GetDriverServiceEndpoint(leaf.FileObject.Dms);
                        volume = _dmsMetaRepository.GetVolume(drivername, leaf.FileObject.Volume);
                        DmsFile source = null;
                        source = _dmsMetaRepository.VolumeGetDmsObjectFromLabel(volume, leaf.FileObject.InitialID, leaf.BindVersion) as DmsFile;

                        // A source that cannot be found is not treated as a failure.
                        if (source == null)
                        {
                            return await Task.FromResult(true);
                        }
                        string dest = _applicationExplorer.GetCopyFolder(leaf, selectedSubmission);

                        // The HRef's folder part becomes a backslash path with a trailing
                        // separator. For example, "m1/eu/a.pdf" gives "m1\\eu\\".
                        List<string> paths = leaf.HRef.Split('/').ToList();
                        paths.RemoveAt(paths.Count - 1);
                        string folderPath = string.Empty;
                        foreach (string path in paths)
                        {
                            folderPath += path + "\\"; 
                        }
                        // The target is <copy folder><application>\<sequence as four digits>\<HRef
                        // folders>. With sequence 12 this is "...\\APP\\0012\\m1\\eu\\", so dest
                        // must end with a separator.
                        string newCopyfoldery = string.Format(@"{0}{1}\{2}\{3}", dest, leaf.Submission.Application.Name, newSeqNumber.ToString("0000"), folderPath);
                        destFolder = _applicationExplorer.CopyFolder(newCopyfoldery,selectedSubmission);

                        // The copy is stored as version "1.0" under the file name without
                        // extension.
                        DmsFile Rendition = (DmsFile)_serviceHelper.DmsManager.Copy(source, destFolder, fileName, "1.0");

                        DmsContent content = new DmsContent(Rendition, Rendition.ContentType);
                        var rendition = _applicationExplorer.CreateDmsRendition(content, leaf.BindVersion, leaf.FileObject.ContentType, selectedSubmission.Region, selectedSubmission.RegionVersion);
                        leaf.DmsRendition = rendition;

                        var newEctdKey = rendition.ID;
                        // The leaf and its file object must both be saved with the new rendition
                        // and initial ID before the VLM entries are remapped from the old key to
                        // the new one.
                        leaf.FileObject.InitialID = Rendition.InitialID;
                        leaf.UpdateDb();

                        _serviceHelper.AuditTrailService.AuditAsync(new Common.AuditTrail.Base.TrsHistory(selectedSubmission.ID, (int)ModuleName.SUBMISSION_MODULE, "AuditTrail.Submission.Modified.1", new string[] { leaf.ID.ToString(), sourceRenditionKey.ToString(), newEctdKey.ToString() }));
                        //update new id
                        leaf.FileObject.UpdateDb();
                        _dmsMetaRepository.VolumeGetDmsObjectFromLabel(volume, leaf.FileObject.InitialID, leaf.BindVersion);

                        selectedSubmission.UpdateVLM(newEctdKey, sourceRenditionKey, newSeqNumber, oldSeqNumber);
                        _serviceHelper.AuditTrailService.AuditAsync(new Common.AuditTrail.Base.TrsHistory(selectedSubmission.ID, (int)ModuleName.SUBMISSION_MODULE, "AuditTrail.Submission.Modified.2", new string[] { leaf.ID.ToString(), sourceRenditionKey.ToString(), newEctdKey.ToString() }));
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("MoveCopyFiles throws exception", ex);
                    status = false;
                }
                finally
                {
                    _applicationExplorer = null;
                    _serviceHelper = null;
                }
            }
            return await Task.FromResult(status);
        }

        /// <summary>
        /// Verify whether copy folder and destination folder can rename or not
        /// </summary>
        /// <param name="submission"></param>
        /// <param name="oldSeqNumber"></param>
        /// <param name="newSeqNumber"></param>
        /// <param name="applicationName"></param>
        /// <param name="errorMessages"></param>
        /// <returns></returns>
        public bool CanCopyFilesToNewSequenceFolder(ISubmission submission, int oldSeqNumber, int newSeqNumber, string applicationName, ArrayList errorMessages)
        {
            bool isValid = true;
            string oldSeqName = oldSeqNumber.ToString("0000");
            string newSeqName = newSeqNumber.ToString("0000");
            IConfig copyFolderconfig = configBusiness().GetConfig("Copy Folder", submission.DefaultCopyFolder);
            if (copyFolderconfig != null)
            {
                if (copyFolderconfig.StringValue == null)
                {
                    isValid = true;
                }
                else
                {
                    // A null copy-folder value counts as valid; otherwise the rename check is run.
                    isValid &= CanRenameFolder(copyFolderconfig.StringValue, applicationName, oldSeqName, newSeqName, errorMessages);
                }
            }
            // Both checks always run (&= does not short-circuit), so every conflict is added to
            // errorMessages.
            if (!string.IsNullOrEmpty(submission.Destination))
            {
                isValid &= CanRenameFolder(submission.Destination, applicationName, oldSeqName, newSeqName, errorMessages);
            }
            return isValid;
        }

        /// <summary>
        /// Check whether a folder can be rename base on some conditions
        /// </summary>
        /// <param name="rootFolderPath"></param>
        /// <param name="applicationName"></param>
        /// <param name="oldSeqName"></param>
        /// <param name="newSeqName"></param>
        /// <param name="errorMessages"></param>
        /// <returns></returns>
        public bool CanRenameFolder(string rootFolderPath, string applicationName, string oldSeqName, string newSeqName, ArrayList errorMessages)
        {

            if (string.IsNullOrEmpty(rootFolderPath) || string.IsNullOrEmpty(applicationName) || string.IsNullOrEmpty(oldSeqName) || string.IsNullOrEmpty(newSeqName))
            {
                return false;
            }
            // For example, root "C:\\Copy\\", application "APP" and old "0003" give
            // "C:\\Copy\\APP\\0003\\".
            string oldPath = rootFolderPath.TrimEnd('\\') + "\\" + applicationName + "\\" + oldSeqName + "\\";
            string newPath = rootFolderPath.TrimEnd('\\') + "\\" + applicationName + "\\" + newSeqName + "\\";

            try
            {
                var folder = GetDmsFolderBusiness().GetFolder(oldPath, false)?.Result;
                // A missing old folder means there is nothing to rename, so the rename is allowed.
                if (folder == null)
                {
                    return true;
                }
                var folderNew = GetDmsFolderBusiness().GetFolder(newPath, false)?.Result;
                // An existing target folder blocks the rename and adds a message.
                if (folderNew != null)
                {
                    string errorMessage = $"' - {newPath}' existed. Can not Rename folder '{oldSeqName}' to '{newSeqName}'.";
                    errorMessages.Add(errorMessage);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Debug($"CanRenameFolder from '{oldPath}' to '{newPath}' throw exception", ex);
            }
            return true;
        }

        private void ChangeSequenceNameInCopyFolder(ISubmission submission, int oldSeqNumber, int newSeqNumber, string applicationName)
        {
            // Renumbering to the same number needs no folder or path changes.
            if (oldSeqNumber == newSeqNumber)
            {
                return;
            }
            using var _dmsMetaRepository = GetServiceHelper.Invoke().GetDmsMetaRepository();
            IConfig copyFolderconfig = configBusiness().GetConfig("Copy Folder", submission.DefaultCopyFolder);
            // Without a configured copy folder the method returns here, which also skips renaming
            // the destination folder.
            if (copyFolderconfig == null)
            {
                 return;
            }
            if (string.IsNullOrEmpty(copyFolderconfig.StringValue))
            {
                return;
            }

            string copyFolderPath = copyFolderconfig.StringValue.TrimEnd('\\');
            string oldSeqName = oldSeqNumber.ToString("0000");
            string newSeqName = newSeqNumber.ToString("0000");

            // A failure while renaming the destination folder is ignored, so the copy-folder
            // rename and path updates below still run.
            try
            {
                if (!string.IsNullOrEmpty(submission.Destination))
                {
                    var destOldFolder = GetDmsFolderBusiness().GetFolder(submission.Destination.TrimEnd('\\') + "\\" + applicationName + "\\" + oldSeqName + "\\", false)?.Result;
                    if (destOldFolder != null)
                    {
                        using (var destDmsMetaRepository = GetServiceHelper.Invoke().GetDmsMetaRepository())
                        {
                            destDmsMetaRepository.FolderRename(destOldFolder, newSeqName);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // If the old copy folder does not exist there is nothing to rename and no leaf paths
            // are touched.
            var copyOldFolder = GetDmsFolderBusiness().GetFolder(copyFolderPath + "\\" + applicationName + "\\" + oldSeqName + "\\", false)?.Result;
            if (copyOldFolder == null)
            {
                return;
            }
            // The old full path is captured before the rename because FolderRename returns the
            // renamed folder. Every reference path, link and bookmark below is rewritten by
            // replacing this prefix.
            string oldPath = copyOldFolder.FullPath;
            var copyNewFolder = _dmsMetaRepository.FolderRename(copyOldFolder, newSeqName);

            LeafObjectCollection leafs = submission.Leaves as LeafObjectCollection;
            if (leafs != null)
            {
                foreach (ILeafObject leaf in leafs)
                {
                    var file = leaf.FileObject;
                    if (file != null)
                    {
                        var oldPath2 = file.DataModel.ReferencePath;
                        // This is a plain string replace, so every occurrence of the old folder
                        // path in the reference path is rewritten.
                        file.DataModel.ReferencePath = file.DataModel.ReferencePath.Replace(oldPath, copyNewFolder.FullPath);

                        string oldInitialId = string.Empty;
                        // Only for "File System" and "AmazonS3" is the initial ID re-derived from
                        // the new reference path. For other stores the ID is kept as is.
                        if (file.DataModel.Dms == "File System" || file.DataModel.Dms == "AmazonS3")
                        {
                            oldInitialId = file.DataModel.InitialId;
                            _dmsMetaRepository.SplitFullName(file.DataModel.ReferencePath, out string undef, out string ext, out string newInitialId);
                            file.DataModel.InitialId = newInitialId;
                        }
                        file.UpdateDb();
                        GetServiceHelper.Invoke().AuditTrailService.AuditAsync(new Common.AuditTrail.Base.TrsHistory(leaf.ID, (int)ModuleName.LEAF_MODULE, "AuditTrail.Leaf.Modified.3", new string[] { "File Path", oldPath2, file.DataModel.ReferencePath }));
                        if (!string.IsNullOrEmpty(oldInitialId))
                        {
                            GetServiceHelper.Invoke().AuditTrailService.AuditAsync(new Common.AuditTrail.Base.TrsHistory(leaf.ID, (int)ModuleName.LEAF_MODULE, "AuditTrail.Leaf.Modified.3", new string[] { "File ID", oldInitialId, file.DataModel.InitialId }));
                        }
                        // For these two stores every version's ID is set to the file's initial ID,
                        // so versions point at the renamed location.
                        if (file.DataModel.Dms == "File System" || file.DataModel.Dms == "AmazonS3")
                        {
                            foreach (DmsVersion version in file.DmsVersions)
                            {
                                string oldVersionId = version.DataModel.VersionId;
                                version.DataModel.VersionId = file.InitialID;
                                version.UpdateDb();
                                GetServiceHelper.Invoke().AuditTrailService.AuditAsync(new Common.AuditTrail.Base.TrsHistory(leaf.ID, (int)ModuleName.LEAF_MODULE, "AuditTrail.Leaf.Modified.3", new string[] { "Version ID", oldVersionId, version.DataModel.VersionId }));
                            }
                        }
                        IEnumerable<ILeafHyperLink> links = leaf.HyperLinks;
                        List<long> linkCachedKeys = new List<long>();
                        List<string> leafPaths = new List<string>();
                        foreach (LeafHyperLink link in links)
                        {
                            VlmLink vlmLink = link.Link as VlmLink;
                            var oldDestDocName = vlmLink.DataModel.Destdocname;
                            vlmLink.DataModel.Destdocname = vlmLink.DataModel.Destdocname.Replace(oldPath, copyNewFolder.FullPath);

                            // Only links whose target actually changed are saved, audited and
                            // queued for cache release.
                            if (oldDestDocName != vlmLink.DataModel.Destdocname)
                            {
                                vlmLink.UpdateDb();
                                linkCachedKeys.Add(vlmLink.DataModel.DestdocKey);
                                GetServiceHelper.Invoke().AuditTrailService.AuditAsync(new Common.AuditTrail.Base.TrsHistory(leaf.ID, (int)ModuleName.LEAF_MODULE, "AuditTrail.Leaf.Modified.3", new string[] { "Hyperlink", oldDestDocName, vlmLink.DataModel.Destdocname }));

                                try
                                {
                                    // The relative key mirrors how a link is written from inside a
                                    // leaf's folder. With module "M1", region "EU" and Destdocname
                                    // "...\\x.pdf", a target in the renamed sequence gives
                                    // "..\\..\\m1\\eu\\x.pdf". The Substring keeps the leading
                                    // backslash, so Destdocname must contain one; otherwise
                                    // Substring gets -1, throws, and the exception is logged and
                                    // rethrown.
                                    string path = $"..\\..\\{leaf.Module.ToString().Trim().ToLower()}\\{submission.Region.Trim().ToLower()}";
                                    string relativePath;
                                    if (link.TargetLeaf.Submission.Name == newSeqName)
                                    {
                                        relativePath = path + vlmLink.DataModel.Destdocname.Substring(vlmLink.DataModel.Destdocname.LastIndexOf("\\"));

                                    }
                                    else
                                    {
                                        // A target leaf in another sequence sits one level higher,
                                        // under its own sequence name. For example,
                                        // "..\\..\\..\\0002\\m1\\eu\\x.pdf".
                                        string parrentPath = $"..\\..\\..\\{link.TargetLeaf.Submission.Name}\\{leaf.Module.ToString().Trim().ToLower()}\\{submission.Region.Trim().ToLower()}";
                                        relativePath = parrentPath + vlmLink.DataModel.Destdocname.Substring(vlmLink.DataModel.Destdocname.LastIndexOf("\\"));
                                    }

                                    string key = GetDestMapKey(false, relativePath);
                                    if (!leafPaths.Contains(key))
                                    {
                                        leafPaths.Add(key);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Error("ChangeSequenceNameInCopyFolder threw exception", ex);
                                    throw;
                                }
                            }
                        }


                        

                        // Cached DMS info is released twice: once by document key for every
                        // changed link, and once by the path keys built above. Stale entries could
                        // otherwise still resolve to the old sequence folder.
                        List<string> lhs = this.VLinkManager.GetCacheVlmDmsInfos.GetCaches<Common.PDF.Logic.DmsInfo>().Where(x => linkCachedKeys.Contains(x.Value.DocumentKey)).Select(cache => cache.Key).ToList();
                        this.VLinkManager.ReleaseDMSInfoCacheByCachedKeys(lhs);
                        this.VLinkManager.ReleaseDMSInfoCacheByCachedKeys(leafPaths);


                        ILeafBookmark[] bookmarks = leaf.Bookmarks;
                        List<long> bmCachedKeys = new List<long>();
                        List<string> bmLeafPaths = new List<string>();
                        foreach (var bookmark in bookmarks)
                        {
                            VlmBookmark vlmBm = (bookmark as ILeafBookmark).Bookmark as VlmBookmark;
                            var OldBmDestName = vlmBm.DataModel.Destdocname;
                            vlmBm.DataModel.Destdocname = vlmBm.DataModel.Destdocname.Replace(oldPath, copyNewFolder.FullPath);

                            // Only bookmarks whose destination changed are saved, audited and
                            // queued for cache release.
                            if (OldBmDestName != vlmBm.DataModel.Destdocname)
                            {
                                vlmBm.UpdateDb();
                                bmCachedKeys.Add(vlmBm.DataModel.DestdocKey);
                                GetServiceHelper.Invoke().AuditTrailService.AuditAsync(new Common.AuditTrail.Base.TrsHistory(leaf.ID, (int)ModuleName.LEAF_MODULE, "AuditTrail.Leaf.Modified.3", new string[] { "Bookmark", OldBmDestName, vlmBm.DataModel.Destdocname }));
                                try
                                {
                                    // Bookmark keys use the absolute path under the pre-rename
                                    // folder with a "T" prefix. Cache entries created before the
                                    // rename are stored under the old location.
                                    string destDoccName = $"{oldPath}{leaf.Module.ToString().Trim().ToLower()}\\{submission.Region.Trim().ToLower()}{vlmBm.DataModel.Destdocname.Substring(vlmBm.DataModel.Destdocname.LastIndexOf("\\"))}";
                                    string key = GetDestMapKey(true, destDoccName);
                                    if (!bmLeafPaths.Contains(key))
                                    {
                                        bmLeafPaths.Add(key);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Error("ChangeSequenceNameInCopyFolder threw exception", ex);
                                    throw;
                                }
                            }
                        }

                        // Same two-step cache release as for links, applied to the bookmark
                        // manager's cache.
                        List<string> values = this.VBookmarkManager.GetCacheVlmDmsInfos.GetCaches<Common.PDF.Logic.DmsInfo>().Where(x => bmCachedKeys.Contains(x.Value.DocumentKey)).Select(cache => cache.Key).ToList();
                        this.VBookmarkManager.ReleaseDMSInfoCacheByCachedKeys(values);
                        this.VBookmarkManager.ReleaseDMSInfoCacheByCachedKeys(bmLeafPaths);

                    }
                }
            }
        }

        /// <summary>
        /// Create new copy folder for each leaf
        /// </summary>
        /// <param name="leaf"></param>
        /// <param name="newSeqNumber"></param>
        /// <param name="selectedSubmission"></param>
        /// <returns></returns>
        public async Task<bool> CreateCopyFolder(ILeafObject leaf, int newSeqNumber, ISubmission selectedSubmission)
        {
            bool status = true;
            var _applicationExplorer = GetApplicationExplorerFunc();
            var _serviceHelper = GetServiceHelper();
            if ((leaf.Operation == Operation.New || leaf.Operation == Operation.Replace || leaf.Operation == Operation.Append)
                && (leaf.LeafType == LeafType.Document || leaf.LeafType == LeafType.Format)
                && leaf.FileLocator == FileLocator.Volume)
            {
                DmsFolder destFolder = null;
                DmsVolume volume = null;
                try
                {
                    using (var _dmsMetaRepository = _serviceHelper.GetDmsMetaRepository())
                    {
                        var drivername = _serviceHelper.DmsManager.GetDriverServiceEndpoint(leaf.FileObject.Dms);
                        volume = _dmsMetaRepository.GetVolume(drivername, leaf.FileObject.Volume);
                        // If login fails, no folder is created and status stays true.
                        if (_serviceHelper.DmsManager.LoginProcedure(volume, null))
                        {
                            string dest = _applicationExplorer.GetCopyFolder(leaf, selectedSubmission);
                            destFolder = _applicationExplorer.CopyFolder(dest, selectedSubmission);
                            if (destFolder != null)
                            {
                                // Builds <copy folder>\<application>\<four-digit sequence>\ plus
                                // every HRef segment except the file name. For example,
                                // "m1/eu/a.pdf" with sequence 12 gives "APP\\0012\\m1\\eu".
                                destFolder = _dmsMetaRepository.FolderCreateFolderWithNativeType(destFolder, leaf.Submission.Application.Name, null);
                                destFolder = _dmsMetaRepository.FolderCreateFolderWithNativeType(destFolder, newSeqNumber.ToString("0000"), null);
                                string[] paths = leaf.HRef.Split('/');
                                for (int index = 0; index < paths.Length - 1; index++)
                                {
                                    destFolder = _dmsMetaRepository.FolderCreateFolderWithNativeType(destFolder, paths[index], null);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("CreateCopyFolder throws exception", ex);
                    status = false;
                }
                finally
                {
                    _applicationExplorer = null;
                    _serviceHelper = null;
                }
            }
            return await Task.FromResult(status);
        }

        /// <summary>
        /// Edit Source Sequence Number
        /// </summary>
        /// <param name="newSeqNum"></param>
        /// <param name="selectedSubmission"></param>
        /// <returns></returns>
        public async Task<bool> EditSubmission(int newSeqNum, ISubmission selectedSubmission, IEctdApplication openedApp)
        {
            bool status = false;
            try
            {
                // Related-sequence node groups are updated first, while the submission still
                // carries its old name; AddAndRemoveRelated matches on that name.
                UpdateRelatedSequence(openedApp, selectedSubmission, newSeqNum);
                selectedSubmission.UpdateDocumentIdentifier(selectedSubmission);
                // The old number must be read before EditSequenceNumber changes it; the folder
                // rename and ModifiedFile update both need it.
                var oldSeqNumber = selectedSubmission.SequenceNumber;
                status = selectedSubmission.EditSequenceNumber(newSeqNum);

                // The folder rename, ModifiedFile update, metadata and the in-memory number
                // change only on success.
                if (status)
                {
                    ChangeSequenceNameInCopyFolder(selectedSubmission, oldSeqNumber, newSeqNum, openedApp.Name);
                    UpdateModifiedFile(selectedSubmission, openedApp, oldSeqNumber, newSeqNum);
                    EditMetadata(newSeqNum, selectedSubmission);
                    selectedSubmission.SequenceNumber = newSeqNum;
                }
            }
            catch (Exception ex)
            {
                Log.Error("EditSubmission throw exception", ex);
                throw;
            }
            return await Task.FromResult(status);
        }

        private string GetDestMapKey(bool bUseAbsolutePath, string sFilePath)
        {
            // Builds a cache key by prefixing the path with "T" for an absolute path or "F" for a
            // relative one. For example, (false, "..\\..\\m1\\eu\\a.pdf") gives
            // "F..\\..\\m1\\eu\\a.pdf". Both link and bookmark releases rely on this exact format.
            return string.Format("{0}{1}", (bUseAbsolutePath ? "T" : "F"), sFilePath);
        }

        private void UpdateRelatedSequence(IEctdApplication openedApp, ISubmission sub, int newSeqNum)
        {
            try
            {
                IClientMefPackage regionPackage = GetTrsApplication.Value.FindRegionMefPackage(sub.Region, sub.RegionVersion) as IClientMefPackage;

                // Each region package has its own child container, registered under the package's
                // full type name.
                IUnityContainer container = PluginContainer.Resolve<IUnityContainer>(regionPackage.GetType().FullName);
                var relatedSequenceLogic = container.Resolve<IRelatedSequenceLogic>();

                // Regions that do not require related sequences need no update.
                if (!relatedSequenceLogic.IsRegionHasRequiredRelatedSequence())
                {
                    return;
                }

                var metadataVariables = container.Resolve<IMetadataVariable>();

                foreach (ISubmission subtemp in openedApp.Submissions)
                {
                    var nodegroups = subtemp.RegionalNodeGroup?.NodeGroups?.Cast<INodeGroup>();
                    AddAndRemoveRelated(nodegroups, relatedSequenceLogic, metadataVariables, subtemp, sub.Name, newSeqNum);
                }
            }
            catch (Exception ex)
            {
                Log.Error("UpdateRelatedSequence throw exception", ex);
            }
        }

        private void AddAndRemoveRelated(IEnumerable<INodeGroup> nodegroups, IRelatedSequenceLogic relatedSequenceLogic, IMetadataVariable metadataVariables, ISubmission submission, string subName, int newSeqNum)
        {
            relatedSequenceLogic.GetParentTemplateNodeIdAndMetadataName(out string parentTemplateNodeIdTemp, out string metadataName);
            foreach (var nodegroup in nodegroups)
            {
                if (nodegroup.ParentTemplateNodeID == parentTemplateNodeIdTemp)
                {
                    string nodegroupValue = (nodegroup.Properties as MetaDataCollection).GetMetaDataValue(metadataVariables.RelatedSequence);
                    // A node group that referenced the renamed sequence is removed and re-added
                    // under the new four-digit name, for example "0007". It is not re-added if the
                    // parent already holds that value.
                    if (nodegroupValue == subName)
                    {

                        relatedSequenceLogic.RemoveRelatedSequenceNodeGroup(nodegroupValue, submission);

                        var newValue = newSeqNum.ToString("0000");
                        DescriptiveObject senqNum = new DescriptiveObject { Name = newValue };
                        INodeGroup nodeGroupParent = relatedSequenceLogic.GetParentNodeGroup(senqNum, submission.RegionalNodeGroup, out bool isNodeGroupExisting);

                        if (!isNodeGroupExisting)
                            relatedSequenceLogic.AddRelatedSequenceNodeGroup(newValue, nodeGroupParent, submission);
                    }
                }
            }

        }

        private void EditMetadata(int newSeqNum, ISubmission selectedSubmission)
        {
            IClientRegion regionDtd = GetRegion(selectedSubmission.Region, selectedSubmission.Version);
            regionDtd.Edit().EditMetadata(newSeqNum, selectedSubmission);
        }

        public async Task<bool> SetAllUsersReadAccessForSubmission(int applicationID, int sequenceNumber)
        {
            try
            {
                // A missing sequence is logged and reported as false; any exception also gives
                // false.
                var submission = (await GetApplicationFunc.Invoke().GetApplication(applicationID)).GetSubmission(sequenceNumber);
                if (submission == null)
                {
                    Log.Error($"{nameof(SetAllUsersReadAccessForSubmission)}: Submission not found for applicationID={applicationID}, sequenceNumber={sequenceNumber}");
                    return await Task.FromResult(false);
                }

                submission.SetAllUsersReadAccessForSubmission();
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Log.Error("SetAllUsersReadAccessForSubmission threw exception", ex);
                return await Task.FromResult(false);
            }
        }
        public async Task<bool> LockSubmission(ISubmission submission)
        {
            try
            {
                submission.Lock();
                return await Task.FromResult(true);
            }
            catch (Exception)
            {
                Log.Error("LockSubmission");
                return await Task.FromResult(false);
            }
        }

        public async Task<int> GetSubmissionLeaves(ISubmission submission)
        {
            try
            {
                return await Task.FromResult(submission.Leaves.Count);
            }
            catch (Exception ex)
            {
                Log.Error("GetSubmissionLeaves", ex);
                throw ex;
            }
        }
        private void UpdateModifiedFile(ISubmission submission, IEctdApplication ectdApp, int oldSeqNumber, int newSeqNumber)
        {
            try
            {
                if (oldSeqNumber == newSeqNumber)
                {
                    return;
                }
                // With old 3 and new 7, "/0003/" becomes "/0007/". Only a match after the first
                // character of ModifiedFile counts, and Replace rewrites every occurrence.
                string oldTestStr = "/" + oldSeqNumber.ToString("0000") + "/";
                string newTestStr = "/" + newSeqNumber.ToString("0000") + "/";

                LeafObjectCollection leafs = submission.Leaves as LeafObjectCollection;
                if (leafs != null)
                {
                    var leafPropertiesBusiness = GetLeafPropertiesLogic.Value;
                    if (leafPropertiesBusiness == null) return;
                    // The root life-cycle folder must be set before GetLCFolderByFolderID is used
                    // to find each leaf's life-cycle folder.
                    leafPropertiesBusiness.RootLifeCycleFolder = ectdApp.GetRootLifeCycle();

                    foreach (ILeafObject leaf in leafs)
                    {
                        // Deleted leaves and leaves without a parent folder are skipped.
                        if (leaf != null && leaf.ParentFolder != null && leaf.Operation != Operation.Delete)
                        {
                            var lcFolder = GetLeafPropertiesLogic.Value.GetLCFolderByFolderID(leaf.ParentFolder.ID);
                            if (lcFolder != null)
                            {
                                var dependentLeafs = lcFolder.GetDependentLeafs(leaf);
                                foreach (ILeafObject dependentLeaf in dependentLeafs)
                                {
                                    if (dependentLeaf != null && !string.IsNullOrEmpty(dependentLeaf.ModifiedFile))
                                    {
                                        string str = dependentLeaf.ModifiedFile;
                                        if (str.IndexOf(oldTestStr, StringComparison.OrdinalIgnoreCase) > 0)
                                        {
                                            str = str.Replace(oldTestStr, newTestStr);
                                            dependentLeaf.ModifiedFile = str;
                                            dependentLeaf.UpdateDb();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                Log.Error("UpdateModifiedFile");
            }
        }

        public async Task<bool> HasPrivilegesInAllSubmission(IEctdApplication openedApp)
        {
            bool status = true;
            try
            {
                // Every sequence needs write privilege. Missing privileges give false, and an
                // application with no sequences gives true.
                IEnumerable<ISubmission> submissionCollection = openedApp.Submissions.Cast<ISubmission>();
                foreach (var submission in submissionCollection)
                {
                    var submissionPrivileges = submission.Privileges;
                    if (submissionPrivileges == null)
                    {
                        return await Task.FromResult(false);
                    }
                    if (!submissionPrivileges.GetPrivilege(AccessPrivileges.WritePrivilege))
                    {
                        return await Task.FromResult(false);
                    }
                    
                }
            }
            catch (Exception ex)
            {
                Log.Error("HasPrivilegesInAllSubmission throw exception", ex);
                throw;
            }
            return await Task.FromResult(status);
        }

        public async Task<bool> HasPrivilegesToRemoveSelectedSubmission(ISubmission submission)
        {
            bool status = true;
            try
            {
                var submissionPrivileges = submission.Privileges;
                if (submissionPrivileges == null)
                {
                    return await Task.FromResult(false);
                }
                if (!submissionPrivileges.GetPrivilege(AccessPrivileges.WritePrivilege))
                {
                    return await Task.FromResult(false);
                }
            }
            catch (Exception ex)
            {
                Log.Error("HasPrivilegesToRemoveSelectedSubmission throw exception", ex);
                throw;
            }
            return await Task.FromResult(status);
        }

        public async Task<bool> HasPrivilegesInSelectedSubmission(ISubmission submission)
        {
            bool status = true;
            try
            {
                // Only the presence of a privilege set is checked here, not any single privilege.
                if (submission.Privileges == null)
                {
                    return await Task.FromResult(false);
                }
            }
            catch (Exception ex)
            {
                Log.Error("HasPrivilegesInSelectedSubmission throw exception", ex);
                throw;
            }
            return await Task.FromResult(status);
        }

        public async Task<string> GetDependentSequences(long applicationID, long seletedSubmissionID, int seqNumber)
        {
            string result = string.Empty;
            ApplicationExplorer applicationExplorer = GetApplicationExplorerFunc();
            try
            {
                string dependences = "";
                ArrayList arr = applicationExplorer.GetDependentSequences(applicationID, seletedSubmissionID, seqNumber);
                // Duplicate numbers are dropped and the first-seen order is kept. For example, [5,
                // 3, 5] gives "0005,0003"; an empty list gives "".
                if (arr.Count != 0)
                {
                    Hashtable map = new Hashtable();
                    dependences = "";
                    foreach (int value in arr)
                    {
                        if (!map.ContainsKey(value))
                        {
                            map.Add(value, null);
                            dependences += value.ToString("0000") + ",";
                        }
                    }
                }
                result = dependences.Trim(',');
            }
            catch (Exception ex)
            {
                Log.Error("GetDependentSequences throw expcetion", ex);
                throw;
            }
            finally
            {
                applicationExplorer.Dispose();
            }
            return await Task.FromResult(result);
        }

        public async Task<(bool, bool)> RemoveSubmissions(IEnumerable<SubmissionViewModel> submissions, long applicationID)
        {
            bool status = false;
            bool  isRemoveApplication= false;
            var _application = GetEctdApplicationFunc.Invoke();
            var _trsApp = GetTrsApplication.Value;
            try
            {
                var currentApp = _application.Open(applicationID, false, false);
                foreach (var sub in submissions)
                {
                    // Sequence numbers that do not exist in the application are skipped.
                    var _sub = currentApp.GetSubmission(Convert.ToInt32(sub.Sequence));
                    if (_sub != null)
                    {
                        (_trsApp.FindRegionMefPackage(_sub.Region, _sub.RegionVersion) as IClientMefPackage).RemoveApplication.RemoveSubmission(_sub);
                        _sub.DeleteDb();
                    }
                }
                // Removing the last sequence also deletes the application and drops it from the
                // recent-dossier list.
                if (currentApp.Submissions.Count == 0)
                {
                    isRemoveApplication = true;
                    currentApp.DeleteDb();
                    await GetRecentDossier.Value.RemoveRecentDossier(applicationID);
                }
                status = true;
            }
            catch (Exception ex)
            {
                Log.Error("RemoveSubmissions throw expcetion", ex);
                throw;
            }
            finally
            {
                // The factory is cleared after every call, so this instance cannot open an
                // application again.
                GetEctdApplicationFunc = null;
            }
            return await Task.FromResult((status, isRemoveApplication));
        }

        /// <summary>
        /// To get submission inofrmation
        /// </summary>
        /// <param name="submissionKey"></param>
        /// <returns></returns>
        public SubmissionInformationModel GetSubmissionInformation(long submissionKey)
        {
            try
            {
                // No matching row, or any conversion failure, returns null.
                var row = GetSubmissionFunc.Invoke().GetSubmissionInformation(submissionKey).FirstOrDefault();
                var _result = new SubmissionInformationModel()
                {
                    SubmissionKey = row["SubmissionKey"] == DBNull.Value ? 0 : Convert.ToInt64(row["SubmissionKey"]),
                    DestinationLocation = row["Destination"] == DBNull.Value ? string.Empty : (Convert.ToString(row["Destination"]) ?? string.Empty).Replace("/", "\\"),
                    CreationDate = row["CreationDate"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(row["CreationDate"]),
                    CreatedBy = row["CreatedBy"] != DBNull.Value ? (Convert.ToString(row["CreatedBy"]) ?? string.Empty) : String.Empty,
                    NumberOfLeafs = row["NumberOfLeafs"] == DBNull.Value ? 0 : Convert.ToInt32(row["NumberOfLeafs"]),
                };
                // Dates are converted from local time to the user's time zone before returning.
                return UserService.Value.ConvertDateTimeFromLocal2UserBaseonObject(_result);
            }
            catch (Exception ex)
            {
                Log.Error("GetSubmissionInformation threw exception: ", ex);
                return null;
            }
        }

        /// <summary>
        /// To set read-only attributes recursively on a folder and its contents
        /// </summary>
        /// <param name="inputModel"></param>
        /// <returns></returns>
        public VELTATIA.TRS.API.Core.Models.SetNTFSReadOnlyResult SetNTFSReadOnlyRecursive(VELTATIA.TRS.API.Core.Models.SetNTFSReadOnlyRecursiveModel inputModel)
        {
            Application _applicationNative = GetApplicationFunc.Invoke();
            DmsVolume volume = null;
            string drivername = string.Empty;
            var _serviceHelper = GetServiceHelperFunc.Invoke();

            try
            {
                Log.Debug($"SetNTFSReadOnlyRecursive called for applicationName: {inputModel.ApplicationName}, SequenceNumber: {inputModel.SequenceNumber}");
                string seqName, submissionPath;

                var sequenceNumber = inputModel.SequenceNumber;
                seqName = sequenceNumber.ToString("0000");
                // For example, base "D:\\Out", application "APP" and sequence 12 give
                // "D:\\Out\\APP\\0012".
                submissionPath = Path.Combine(inputModel.BaseDestination, inputModel.ApplicationName, seqName);

                Log.Info("Setting NTFS Read-Only permissions DMS folder: " + submissionPath);

                // The volume is resolved from the base destination, not from the full submission
                // path.
                volume = _serviceHelper.DmsManager.GetDmsVolumeFromFullPath(inputModel.BaseDestination);
                if (volume == null)
                {
                    Log.Error($"DMS Volume not found for base destination: {inputModel.BaseDestination}");
                    return new VELTATIA.TRS.API.Core.Models.SetNTFSReadOnlyResult
                    {
                        Success = false,
                        Message = "DMS Volume not found for the specified base destination",
                        Error = "VolumeNotFound"
                    };
                }

                drivername = _serviceHelper.DmsManager.GetDriverName(volume.DmsRepositoryName);

                using (var _dmsMetaRepository = ServiceHelper.GetDmsMetaRepository())
                {
                    var endpoint = ServiceHelper.DmsManager.GetDriverServiceEndpoint(drivername);
                    _dmsMetaRepository.SetNTFSReadOnlyRecursive(volume.Name, endpoint, submissionPath);
                }

                return new VELTATIA.TRS.API.Core.Models.SetNTFSReadOnlyResult
                {
                    Success = true,
                    Message = "NTFS Read-Only permissions set successfully",
                    FolderPath = submissionPath,
                    DmsType = "FileSystem"
                };
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error($"Access denied while setting NTFS permissions for applicationName: {inputModel.ApplicationName}, SequenceNumber: {inputModel.SequenceNumber}", ex);
                return new VELTATIA.TRS.API.Core.Models.SetNTFSReadOnlyResult
                {
                    Success = false,
                    Message = "Access denied. Insufficient permissions to modify folder security settings.",
                    Error = ex.Message
                };
            }
            catch (DirectoryNotFoundException ex)
            {
                Log.Error($"Directory not found for applicationName: {inputModel.ApplicationName}, SequenceNumber: {inputModel.SequenceNumber}", ex);
                return new VELTATIA.TRS.API.Core.Models.SetNTFSReadOnlyResult
                {
                    Success = false,
                    Message = "Submission folder not found",
                    Error = ex.Message
                };
            }
            catch (Exception ex)
            {
                Log.Error($"Error setting NTFS Read-Only permissions for applicationName: {inputModel.ApplicationName}, SequenceNumber: {inputModel.SequenceNumber}", ex);
                return new VELTATIA.TRS.API.Core.Models.SetNTFSReadOnlyResult
                {
                    Success = false,
                    Message = "An error occurred while setting NTFS Read-Only permissions",
                    Error = ex.Message
                };
            }
            finally
            {
                _applicationNative?.Dispose();
            }
        }
        /// <summary>
        /// Drops the injected factories and the cached application before the base class disposes.
        /// </summary>
        public override void Dispose()
        {
            GetEctdApplicationFunc = null;
            GetTrsApplication = null;
            _application = null;
            GetEctdApplicationFunc = null;
            GetTrsApplication = null;
            PluginContainer = null;

            base.Dispose();
        }
    }
}

/*
 * Adds ELNEREN leaves to an eCTD application tree, renames study titles, and lists or rebuilds
 * study file entries; this part of the partial class holds those operations. AddElneren loads the
 * application, resolves the submission's DTD package and looks for an existing study leaf. With no
 * usable study leaf it creates a new leaf in the requested folder; otherwise it appends a
 * NoModification leaf to the study leaf's life cycle. Services arrive through Unity-injected Func
 * and Lazy properties; several are wrapped in getters that cache the first non-null instance.
 * Failures are logged and rethrown, not turned into an unsuccessful result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Framework.Logic;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.ELNEREN.Package.Interface;
using VELTATIA.TRS.eCTD.Main.Logic;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Interface;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Logic;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using CoreLogic = VELTATIA.TRS.Common.Core.Logic;
using CoreInterface = VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Cache;
using System.Linq.Expressions;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.eCTD.Core.Base;
using Common = VELTATIA.TRS.Common.Data.Domain;
using IClientMefPackage = VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    using Microsoft.Extensions.Localization;
    using PluginResource = VELTATIA.TRS.API.eCTD.Plugin.Resources.EctdPluginResource;
    using Models;
    using VELTATIA.TRS.eCTD.Placeholder.Interface;
    using VELTATIA.TRS.Common.Configuration.AppSetting;
    using VELTATIA.TRS.eCTD.Core.Interface;
    using IClientMefPackage = VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage;
    using LifeCycleFolder = VELTATIA.TRS.Common.Core.Logic.LifeCycleFolder;

    /// <summary>
    ///     Utility call for create, etc. ELNEREN
    /// </summary>
    public partial class Elneren : IDisposable
    {
        private const string IgnoreUnderscoreForFiles = "Ignore Underscore For Files";
        /// <summary>
        /// Setting name read with ELNERENContentsConfigName in AddElneren's append branch; its
        /// value decides whether categories are cloned from the existing study.
        /// </summary>
        private const string CarryContentsForELNERENValueName = "Carry Contents For ELNEREN";
        /// <summary>
        /// Configuration group passed with CarryContentsForELNERENValueName to
        /// ConfigService.GetConfig.
        /// </summary>
        private const string ELNERENContentsConfigName = "ELNERENContents";

        /// <summary>
        /// The secret key by pass naming convention
        /// </summary>
        private const string KeyByPassNamingConvention = "ElnerenBypassNamingConvention";
        /// <summary>
        /// Backing field for FrameworkCommonLogic; stays null until the getter first obtains an
        /// instance from GetFrameworkCommon.
        /// </summary>
        private EctdFrameworkCommon _frameworkCommon;

        #region Dependency Injection

        /// <summary>
        /// Func dependencies like this one invoke the container-supplied factory on every call,
        /// whereas Lazy dependencies resolve once, on first access to Value, and reuse that
        /// instance.
        /// </summary>
        [global::Unity.Dependency]
        public Func<string, StudyFileFormat, string, IStudyFile> CreateStudyFile { get; set; }

        [global::Unity.Dependency]
        public Lazy<ITrsApplication> TrsApplication { get; set; }

        [global::Unity.Dependency]
        public Func<IServiceHelper> GetServiceHelperFunc { get; set; }

        [global::Unity.Dependency]
        public Lazy<ApplicationExplorer> GetApplicationExplorer { get; set; }

        [global::Unity.Dependency]
        public Lazy<Application> GetApplicationFunc { get; set; }
        [global::Unity.Dependency]
        public Func<ILifeCycleFolder> CreateLifeCycleFolder { get; set; }

        [global::Unity.Dependency]
        public Func<IElnerenCategory> GetElnerenCategory { get; set; }
        [global::Unity.Dependency]
        public Lazy<VELTATIA.TRS.Common.Configuration.Interface.IConfig> ConfigService { get; set; }

        /// <summary>
        /// Get a new instance of <see cref="NodeExtensionVariable"/>.
        /// </summary>
        [global::Unity.Dependency]
        public Lazy<NodeExtensionVariable> GetNodeExtensionVariable { get; set; }

        /// <summary>
        /// Get a new instance of <see cref="EctdFrameworkCommon"/>.
        /// </summary>
        [global::Unity.Dependency]
        public Func<EctdFrameworkCommon> GetFrameworkCommon { get; set; }

        /// <summary>
        /// Gets the Framework Common business 
        /// </summary>
        protected EctdFrameworkCommon FrameworkCommonLogic
        {
            get
            {
                // The factory is tried only while nothing is cached and it is injected. If it is
                // missing the getter returns null, and if it returns null it is called again next
                // time.
                if ((_frameworkCommon == null) && (this.GetFrameworkCommon != null))
                {
                    _frameworkCommon = this.GetFrameworkCommon();
                }
                return _frameworkCommon;
            }
        }

        /// <summary>
        /// Get a new instance of <see cref="IStudyFile"/>.
        /// </summary>
        [global::Unity.Dependency]
        public Lazy<IStudyFile> StudyFileLogic { get; set; }

        /// <summary>
        /// Get a new instance of <see cref="IDmsDocument"/>.
        /// </summary>
        [global::Unity.Dependency]
        public Lazy<IDmsDocument> DmsDocumentLogic { get; set; }

        /// <summary>
        /// Get a new instance of <see cref="IDmsVersion"/>.
        /// </summary>
        [global::Unity.Dependency]
        public Lazy<IDmsVersion> DmsVersionLogic { get; set; }

        [global::Unity.Dependency]
        public Lazy<VELTATIA.TRS.Common.AuditTrail.Interface.IAuditTrailManager> AuditTrailService { get; set; }

        [global::Unity.Dependency]
        public Lazy<VELTATIA.TRS.Common.Security.Interface.ILoginService> LoginService { get; set; }
        [global::Unity.Dependency]
        public Lazy<EctdDragDrop> EctdDragDrop { get; set; }

        [global::Unity.Dependency]
        public Lazy<VELTATIA.TRS.Common.ELNEREN.Base.Logic.Helper.ElnerenUtility> ElnerenUtility { get; set; }
        [global::Unity.Dependency]
        public Lazy<LeafPropertiesLogic> LeafPropertiesLogic { get; set; }
        [global::Unity.Dependency]
        public Func<VELTATIA.TRS.Common.Data.Interface.IFileObject> GetFileObject { get; set; }

        [global::Unity.Dependency]
        public Func<CoreInterface.IObjectGenerator> CreateObjectGenerator { get; set; }
        [global::Unity.Dependency]
        public Func<VELTATIA.TRS.Common.ELNEREN.Base.Logic.Helper.ElnerenUtility> GetElnerenUtility { get; set; }

        [global::Unity.Dependency]
        public Func<EctdDragDrop> CreateEctdDragDrop { get; set; }

        [global::Unity.Dependency]
        public Func<ICommon> GetCommonService { get; set; }

        protected ICommon CommonService
        {
            get
            {
                // Same caching rule as FrameworkCommonLogic: the first non-null ICommon from
                // GetCommonService is kept for the lifetime of this object.
                if ((this._commonService == null) && (this.GetCommonService != null))
                {
                    this._commonService = this.GetCommonService();
                }
                return this._commonService;
            }
        }

        private ICommon _commonService;

        [global::Unity.Dependency]
        public Func<ImportTemplate> GetImportTemplate { get; set; }

        [global::Unity.Dependency]
        public Func<AppSetting> GetConfiguration { get; set; }

        /// <summary>
        /// Gets the configuration business.
        /// </summary>
        protected AppSetting Configuration
        {
            get
            {
                // Unlike the other cached getters, the factory is called without a null check, so
                // GetConfiguration must be injected before Configuration is first read.
                if (this._appSetting == null)
                {
                    this._appSetting = GetConfiguration();
                }
                return this._appSetting;
            }
        }

        private AppSetting _appSetting;
        [global::Unity.Dependency]
        public Func<LeafObject> LeafObjectBusiness { get; set; }

        [global::Unity.Dependency]
        public Func<LockSectionBusiness> GetLockSectionBusiness { get; set; }

        /// <summary>
        /// Gets the LockSection business.
        /// </summary>
        protected LockSectionBusiness LockSectionBusiness
        {
            get
            {
                // Caches the first LockSectionBusiness from the factory; returns null when the
                // factory is not injected.
                if ((this._lockSectionBusiness == null) && (this.GetLockSectionBusiness != null))
                {
                    this._lockSectionBusiness = this.GetLockSectionBusiness();
                }
                return this._lockSectionBusiness;
            }
        }

        private LockSectionBusiness _lockSectionBusiness;

        [global::Unity.Dependency]
        public Lazy<CoreInterface.IPropertyService> GetPropertyService { get; set; }

        [global::Unity.Dependency]
        public Func<IStringLocalizerFactory> LocalizerFactory { get; set; }

        IStringLocalizer _ectdLocalizer;

        public IStringLocalizer EctdLocalizer
        {
            get
            {
                // The localizer is created once from the injected factory for the PluginResource
                // type and reused for every later lookup, such as the appended-message text in
                // AddElneren.
                if (_ectdLocalizer == null)
                {
                    _ectdLocalizer = LocalizerFactory().Create(typeof(PluginResource));
                }
                return _ectdLocalizer;
            }
        }

        [global::Unity.Dependency]
        public Func<ApplicationExplorer> ApplicationExplorer { get; set; }
        #endregion Dependency Injection

        /// <summary>
        /// AddElneren.
        /// </summary>
        /// <param name="model">ELNERENViewModel</param>
        /// <returns>ELNERENViewModel</returns>
        public async Task<object> AddElneren(ElnerenViewModel model)
        {
            // Default result. It is returned unchanged when the folder cannot be found; nodeKey is
            // 0 unless the leaf is appended to a folder other than the requested one.
            object result = new
            {
                isSuccess = false,
                message = "",
                nodeKey = 0
            };
            // message and parentId stay empty and 0 on the create path; only the append path can
            // fill them.
            string message = string.Empty;
            long parentId = 0;
            try
            {
                ITrsApplication trsApplicationLogic = TrsApplication.Value;

                var serviceHelperLogic = this.GetServiceHelperFunc();

                var application = await this.GetApplicationFunc.Value.GetApplication(model.ApplicationID, true);

                // FirstOrDefault yields null when no submission has model.SubmissionID.
                var submission = application.Submissions.Cast<CoreInterface.ISubmission>().Where(x => x.ID == model.SubmissionID).FirstOrDefault();

                CoreInterface.IFolderObject folderObject = application.GetFolderObject(submission, model.FolderObjectID);
                // The tree node of the requested folder is fetched before any leaf is added. It is
                // used later as the insertion parent when the study leaf has no node of its own.
                var originalNode = GetApplicationExplorer.Value.GetEctdNode(model.ApplicationID, model.SubmissionID, model.FolderObjectID);

                if (folderObject == null)
                {
                    return await Task.FromResult(result);
                }

                // Kept for comparison with validCurrentFolder.LeafPath at the end of the append
                // path, to detect that the leaf went into a different folder.
                string leafPath = folderObject.LeafPath;

                // A submission with no ELNEREN version of its own falls back to the first DTD not
                // marked outdated. The same fallback appears in ModiyStudyTitle and
                // ELNERENFrameworkCommonLogic.
                string elnerenDtdVersion = submission.ElnerenVersion;
                if (string.IsNullOrEmpty(elnerenDtdVersion))
                {
                    elnerenDtdVersion = trsApplicationLogic.ElnerenDtdInfos.FirstOrDefault(t => !t.IsOutDateDtd)?.ElnerenDTDVersion;
                }

                IElnerenFuncDtd elnerenFuncDtd = null;
                // When submission is null, elnerenFuncDtd stays null. The branches below then
                // dereference elnerenBusiness without a null check.
                if (submission != null)
                {
                    // The MEF package is looked up by the resolved DTD version and cast directly
                    // to IClientMefPackage; its CommonElnerenFuncDtd creates ELNEREN objects and
                    // templates below.
                    IClientMefPackage clientPackage = (IClientMefPackage)trsApplicationLogic.FindElnerenMefPackage(elnerenDtdVersion);
                    elnerenFuncDtd = clientPackage.CommonElnerenFuncDtd;
                }

                string elnerenTitle = folderObject.Title;
                if (elnerenTitle.IndexOf("${") >= 0)
                {
                    elnerenTitle = folderObject.NodeGroup.ReplaceMetadata(elnerenTitle);
                }

                //get exact study leaf
                CoreInterface.ILeafObject studyLeaf = null;
                // When duplicate study files are allowed, the explorer looks for a study leaf tied
                // to this folder. Otherwise, or if that finds nothing, GetStudyLeaf picks one from
                // earlier submissions.
                if (ELNERENFrameworkCommonLogic(submission?.ElnerenVersion).IsDuplicateSTFsAllowed())
                {
                    studyLeaf = GetApplicationExplorer.Value.GetStudyLeaf(folderObject, model.StudyID, submission, application);
                }
                if (studyLeaf == null)
                {
                    studyLeaf = GetStudyLeaf(model.StudyID, submission, application);
                }

                CoreInterface.IFolderObject validCurrentFolder = null;
                if (studyLeaf != null)
                {
                    // Finds the folder in the current submission where a life-cycle entry for this
                    // study leaf can go.
                    validCurrentFolder = FrameworkCommonLogic.GetValidCurrentFolder(submission, studyLeaf);
                }
                if (validCurrentFolder == null && studyLeaf != null)
                {
                    GetApplicationExplorer.Value.GetEctdNode(model.ApplicationID, model.SubmissionID, studyLeaf.ID);
                    // When no valid folder exists yet, CreateNodeExtensions builds the node
                    // extensions for the study leaf and returns the folder through its out
                    // parameter.
                    FrameworkCommonLogic.CreateNodeExtensions(studyLeaf, true, out validCurrentFolder, submission);
                }

                EctdTreeNode studyLeafNode = null;
                if (studyLeaf != null)
                {
                    studyLeafNode = GetApplicationExplorer.Value.GetEctdNode(model.ApplicationID, model.SubmissionID, studyLeaf.ID);
                    if (studyLeafNode != null)
                    {
                        // The study leaf's parent node carries the LifeCycleFolder, which is
                        // checked for delete or replace operations on that leaf.
                        LifeCycleFolder newFolder = studyLeafNode.ParentNode.Tag as LifeCycleFolder;

                        // A life cycle that already deletes or replaces the study leaf cannot take
                        // another append, so clearing studyLeaf sends control to the create path
                        // below.
                        if (newFolder.HasDeleteInLifeCycle(studyLeaf) || newFolder.HasLifeCycleReplaceOrDelete(submission, studyLeaf, false))
                        {
                            studyLeaf = null; // Disable to get the upper most leaf
                        }
                    }
                }

                //Create leaf for the First Application in a life cycle
                if (studyLeaf == null || validCurrentFolder == null)
                {
                    IElneren elnerenBusiness = null;
                    if (elnerenFuncDtd != null)
                    {
                        elnerenBusiness = elnerenFuncDtd.CreateElneren(folderObject);
                    }

                    elnerenBusiness.Title = model.StudyTitle;
                    elnerenBusiness.StudyID = model.StudyID;

                    IClientMefPackage elnerenDtdPackage = (IClientMefPackage)trsApplicationLogic.FindElnerenMefPackage(elnerenDtdVersion);
                    // Leaves are created as LeafType.Document through the package's factory
                    // delegate.
                    CoreInterface.ILeafObject leaf = elnerenDtdPackage.EctdElnerenDtd.CreateLeafObjectWithParam.Invoke(LeafType.Document);
                    leaf.Name = model.Title;
                    leaf.Description = model.Title;
                    leaf.Operation = VELTATIA.TRS.Common.Data.Interface.Enums.Operation.New;
                    leaf.ModifiedFile = string.Empty;
                    leaf.ParentFolder = folderObject;

                    // Starts one past the largest sort order among the folder's leaves, e.g.
                    // leaves at 1, 2 and 3 give 4.
                    leaf.SortOrder = ((CoreLogic.LeafObjectCollection)folderObject.GetLeafNodes()).MaxSortOrder + 1;

                    //Sortorder need to bigger than the directory.
                    if (folderObject.SubFolders != null && folderObject.SubFolders.Count > 0)
                    {
                        var maxDirectorySortOrder = folderObject.SubFolders.Cast<CoreInterface.IFolderObject>().Max(o => o.NodeGroup.SortOrder);
                        // Example: leaf order 4 and subfolder node groups at 2 and 6 give a
                        // maximum of 6, which is at least 4, so the leaf gets 7.
                        if (maxDirectorySortOrder >= leaf.SortOrder)
                        {
                            leaf.SortOrder = maxDirectorySortOrder + 1;
                        }
                    }

                    // NodeGroupKey links the leaf to the ELNEREN object just created.
                    leaf.NodeGroupKey = elnerenBusiness.ID;
                    // The href is built with the caller's naming-convention bypass flag, and the
                    // resulting xlinkHref is copied into HRef before the leaf is stored.
                    leaf.PrepareHref(string.Empty, model.IsByPassNamingConvention);
                    leaf.HRef = leaf.xlinkHref;
                    // The audit entry, the folder insertion and model.Id all read leaf.ID after
                    // this InsertDb call.
                    leaf.InsertDb();

                    serviceHelperLogic.AuditTrailService.Audit(new VELTATIA.TRS.Common.AuditTrail.Base.TrsHistory(leaf.ID, 4, "AuditTrail.Leaf.ElnerenCreated.1", elnerenBusiness.StudyID));

                    folderObject.InsertLeaf(leaf);

                    model.Id = leaf.ID;

                    // Tells the application explorer about the new leaf so it can react to the new
                    // ELNEREN.
                    this.GetApplicationExplorer.Value.OnElnerenCreated(leaf, elnerenBusiness.StudyID, submission, application);
                }
                else
                {
                    // Append path: the new leaf continues the study leaf's life cycle in
                    // validCurrentFolder.
                    VELTATIA.TRS.eCTD.ELNEREN.Base.Interface.IClientElnerenDtd ectdElnerenDtd = ((IClientMefPackage)trsApplicationLogic.FindElnerenMefPackage(elnerenDtdVersion)).EctdElnerenDtd;
                    // The existing study's ELNEREN supplies the title and StudyID that the new
                    // ELNEREN inherits below.
                    IElneren studyElneren = ectdElnerenDtd.ElnerenLogic.Invoke().GetElneren(studyLeaf);
                    IElneren elnerenBusiness = null;
                    IEctdTemplate elnerenTemplate = null;
                    if (elnerenFuncDtd != null)
                    {
                        // The template comes from the category's TemplateNodeId and is only used
                        // when categories are cloned.
                        elnerenTemplate = elnerenFuncDtd.GetElnerenTemplate(GetElnerenCategory().TemplateNodeId);
                        elnerenBusiness = elnerenFuncDtd.CreateElneren(validCurrentFolder);
                    }

                    // set title and study ID for IElneren
                    elnerenBusiness.Title = studyElneren.Title;
                    elnerenBusiness.StudyID = studyElneren.StudyID;

                    VELTATIA.TRS.Common.Configuration.Interface.IConfig config = this.ConfigService.Value.GetConfig(ELNERENContentsConfigName, CarryContentsForELNERENValueName);
                    // Categories are only cloned when the "ELNERENContents" / "Carry Contents For ELNEREN"
                    // setting compares equal to "true" under StringHelper.Equals. A missing
                    // setting skips the cloning.
                    if (config != null && (StringHelper.Equals(config.StringValue, "true", true, true, true)))
                    {
                        elnerenBusiness.CloneCategories(studyElneren, elnerenTemplate);
                    }
                    CoreInterface.ILeafObject leaf = ectdElnerenDtd.CreateLeafObjectWithParam.Invoke(LeafType.Document);

                    // If the study leaf still has the study's default title, that title is reused;
                    // otherwise its custom name carries over.
                    if (studyLeaf.Name == studyElneren.DefaultTitle)
                    {
                        leaf.Name = leaf.Description = studyElneren.DefaultTitle;
                    }
                    else
                    {
                        leaf.Name = leaf.Description = studyLeaf.Name;
                    }

                    // NoModification plus ModifiedFile set to the study leaf's LeafIdPath marks
                    // the leaf as a reference to the earlier study leaf, and LifeCycleOrigin keeps
                    // both leaves in one life cycle.
                    leaf.Operation = VELTATIA.TRS.Common.Data.Interface.Enums.Operation.NoModification;
                    leaf.ModifiedFile = studyLeaf.LeafIdPath;
                    leaf.LifeCycleOrigin = studyLeaf.LifeCycleOrigin;
                    leaf.ParentFolder = validCurrentFolder;
                    // -- sortOrder
                    leaf.SortOrder = ((CoreLogic.LeafObjectCollection)validCurrentFolder.GetLeafNodes()).MaxSortOrder + 1;

                    //Sortorder need to bigger than the directory.
                    if (validCurrentFolder.SubFolders != null && validCurrentFolder.SubFolders.Count > 0)
                    {
                        // Same rule as on the create path: the leaf's sort order must be above
                        // every subfolder's node group order.
                        var maxDirectorySortOrder = validCurrentFolder.SubFolders.Cast<CoreInterface.IFolderObject>().Max(o => o.NodeGroup.SortOrder);
                        if (maxDirectorySortOrder >= leaf.SortOrder)
                        {
                            leaf.SortOrder = maxDirectorySortOrder + 1;
                        }
                    }

                    //End Sort Order
                    leaf.NodeGroupKey = elnerenBusiness.ID;
                    // Unlike the create path, the naming convention is never bypassed here.
                    leaf.PrepareHref(string.Empty, false);
                    leaf.HRef = leaf.xlinkHref;
                    leaf.InsertDb();

                    serviceHelperLogic.AuditTrailService.Audit(new VELTATIA.TRS.Common.AuditTrail.Base.TrsHistory(leaf.ID, 4, "AuditTrail.Leaf.ElnerenCreated.1", studyElneren.StudyID));
                    // Two history entries are written here: one for the ELNEREN creation and one for
                    // the life-cycle append, which passes "N/A" as its last argument.
                    serviceHelperLogic.AuditTrailService.Audit(new VELTATIA.TRS.Common.AuditTrail.Base.TrsHistory(leaf.ID, 4, "AuditTrail.LifeCycle.Append.3", leaf.Name, leaf.LeafID, "N/A"));

                    model.Id = leaf.ID;
                    EctdTreeNode studyNode = GetApplicationExplorer.Value.GetEctdNode(model.ApplicationID, model.SubmissionID, studyLeaf.ID);
                    //集成模式修正逻辑，将新增的STFLeaf增加到应该增加的位置上（STF存在folderObject下面的child的情况下，stfleaf会增加到studyLeaf的lifecycle集合中）
                    if (studyNode != null)
                    {
                        CoreLogic.FolderObject lifeCycleFolder = (studyNode.ParentNode.Tag as LifeCycleFolder);
                        // The leaf goes into the study leaf's LifeCycleFolder so it shows up in
                        // that life cycle and not as a separate entry.
                        lifeCycleFolder.InsertLeaf(leaf);
                    }
                    else
                    {
                        // With no tree node for the study leaf, the leaf goes under the folder
                        // node captured at the start.
                        var parentFolder = (originalNode.Tag as CoreInterface.IFolderObject);
                        parentFolder.InsertLeaf(leaf);
                    }
                    // If the leaf went into a folder other than the requested one, the localized
                    // message names that folder's path and full title. parentId returns its ID so
                    // the caller can show where the leaf went.
                    if (leafPath != validCurrentFolder.LeafPath)
                    {
                        message = string.Format(EctdLocalizer["Msg.ELNEREN.Appended"].Value, validCurrentFolder.LeafPath, validCurrentFolder.FullTitle);
                        parentId = validCurrentFolder.ID;
                    }

                    this.GetApplicationExplorer.Value.OnElnerenCreated(leaf, elnerenBusiness.StudyID, submission, application);
                }

                trsApplicationLogic = null;
                serviceHelperLogic = null;
                // Success result. For example, an append into folder 57 from a different requested
                // folder returns isSuccess true, the appended message and nodeKey 57.
                result = new
                {
                    isSuccess = true,
                    message = message,
                    nodeKey = parentId
                };
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown, so callers never receive an isSuccess
                // false result from a failure.
                Log.Error("AddElneren throw exception", ex);
                throw;
            }
            return await Task.FromResult(result);
        }

        /// <summary>
        /// ModifyStudyTitle.
        /// </summary>
        /// <param name="model">ELNERENViewModel</param>
        /// <returns>ELNERENViewModel</returns>
        public async Task<bool> ModiyStudyTitle(List<ElnerenViewModel> models, string newStudyTitle)
        {
            bool result = false;
            try
            {
                ITrsApplication trsApplicationLogic = TrsApplication.Value;
                var serviceHelperLogic = this.GetServiceHelperFunc();
                // Convert.ToBoolean turns a missing app setting (null) into false, so study leaf
                // names are left alone unless KeepStudyLeafTitleSame is set to true.
                bool keepStudyTitle = Convert.ToBoolean(ConfigurationManager.AppSettings.Get("KeepStudyLeafTitleSame"));
                // An empty list or a zero ApplicationID on the first model returns false before
                // anything is loaded.
                if (!models.Any())
                {
                    return await Task.FromResult(result);
                }

                if (models[0].ApplicationID == 0)
                {
                    return await Task.FromResult(result);
                }

                // Only the first model's application is loaded; every model in the list is
                // resolved against it.
                var application = await this.GetApplicationFunc.Value.GetApplication(models[0].ApplicationID, true);
                foreach (ElnerenViewModel model in models)
                {
                    var submission = application.Submissions.Cast<CoreInterface.ISubmission>().Where(x => x.ID == model.SubmissionID).FirstOrDefault();
                    CoreInterface.IFolderObject folderObject = application.GetFolderObject(submission, model.FolderObjectID);
                    CoreInterface.ILeafObject leaf = null;

                    // Each model's DTD version falls back to the first DTD not marked outdated, as
                    // in AddElneren.
                    string elnerenDtdVersion = submission.ElnerenVersion;
                    if (string.IsNullOrEmpty(elnerenDtdVersion))
                    {
                        elnerenDtdVersion = trsApplicationLogic.ElnerenDtdInfos.FirstOrDefault(t => !t.IsOutDateDtd)?.ElnerenDTDVersion;
                    }

                    VELTATIA.TRS.eCTD.ELNEREN.Base.Interface.IClientElnerenDtd selectElnerenDtdVersion = ((IClientMefPackage)trsApplicationLogic.FindElnerenMefPackage(elnerenDtdVersion)).EctdElnerenDtd;
                    // The leaf is fetched by the model's Id, and its ParentFolder is set before
                    // GetElneren receives it.
                    leaf = this.CreateObjectGenerator.Invoke().GetLeafInfo(model.Id);
                    leaf.ParentFolder = folderObject;
                    IElneren theStudyElneren = selectElnerenDtdVersion.ElnerenLogic.Invoke().GetElneren(leaf);
                    // The new title is trimmed before use, e.g. " Study A " becomes "Study A".
                    theStudyElneren.Title = newStudyTitle.Trim();
                    if (keepStudyTitle)
                    {
                        theStudyElneren.StudyLeaf.Name = newStudyTitle.Trim();
                    }
                    // UpdateDb runs on the study leaf for every model, even when keepStudyTitle is
                    // false and its name was not changed.
                    theStudyElneren.StudyLeaf.UpdateDb();
                }

                trsApplicationLogic = null;
                // True only after every model is processed; any exception is logged and rethrown
                // instead.
                result = true;
            }
            catch (Exception ex)
            {
                Log.Error("ModiyStudyTitle throw exception", ex);
                throw;
            }
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Picks the study leaf from the latest earlier submission. For example, with the current
        /// sequence number 5 and study leaves in sequences 1, 3, 5 and 7, sequence 5 is skipped as
        /// the current one, 7 is later than the current one, and 3 wins over 1.
        /// </summary>
        private CoreInterface.ILeafObject GetStudyLeaf(string studyID, CoreInterface.ISubmission submission, CoreInterface.IEctdApplication application)
        {
            CoreInterface.ILeafObject result = null;
            foreach (CoreInterface.ILeafObject studyLeaf in this.GetApplicationExplorer.Value.GetStudyLeafCollectionByStudyID(studyID, submission, application))
            {
                if (studyLeaf != null)
                {
                    // Leaves in the current submission are ignored; only other submissions are
                    // candidates.
                    if (studyLeaf.Submission.SequenceNumber != submission.SequenceNumber)
                    {
                        // A candidate replaces the current pick only if its sequence number is
                        // higher, so the most recent qualifying submission wins.
                        if (result == null || result.Submission.SequenceNumber < studyLeaf.Submission.SequenceNumber)
                        {
                            if (studyLeaf.Submission.SequenceNumber <= submission.SequenceNumber)
                            {
                                result = studyLeaf;
                            }
                        }
                    }
                }
            }
            // Null when no study leaf comes from a submission at or before the current one, other
            // than the current one itself.
            return result;
        }

        /// <summary>
        /// This can return null when no package matches the DTD version or the package's EctdElnerenDtd
        /// is not a ClientElnerenDtd.
        /// </summary>
        protected FrameworkCommon ELNERENFrameworkCommonLogic(string elnerenDtdVersion)
        {
            if (string.IsNullOrEmpty(elnerenDtdVersion))
            {
                // An empty version falls back to the first DTD not marked outdated, the same rule
                // as AddElneren, so callers may pass a null submission version.
                elnerenDtdVersion = TrsApplication.Value.ElnerenDtdInfos.FirstOrDefault(t => !t.IsOutDateDtd)?.ElnerenDTDVersion;
            }
            // Each step uses a null-conditional or as-cast, so a missing package or a different
            // DTD type gives null instead of an exception.
            return ((((TrsApplication.Value.FindElnerenMefPackage(elnerenDtdVersion) as IClientMefPackage)))?.EctdElnerenDtd as ClientElnerenDtd)?.ElnerenFrameworkCommonLogic;
        }

        /// <summary>
        /// Format Study Id
        /// Remove space at the beginning and end
        /// </summary>
        /// <param name="studyId"></param>
        /// <returns></returns>
        public async Task<string> FormatStudyId(string studyId)
        {
            // studyId must not be null because it is trimmed before FormatTitle. The 56 is passed
            // through to FormatTitle unchanged.
            return await Task.FromResult(new DmsDocumentHelper().FormatTitle(studyId.Trim(), 56, false));
        }

        /// <summary>
        /// Format Folder name
        /// Remove space at the beginning and end
        /// </summary>
        /// <param name="studyId"></param>
        /// <returns></returns>
        public async Task<string> FormatFolderName(string studyId)
        {
            // Same as FormatStudyId except for the numeric argument, 64, given to FormatTitle; the
            // input must not be null.
            return await Task.FromResult(new DmsDocumentHelper().FormatTitle(studyId.Trim(), 64, false));
        }

        /// <summary>
        /// Result Study Files from Study folder
        /// </summary>
        /// <param name="strStudyPath">study path to get result files</param>
        /// <returns>Results Files</returns>
        public Task<IList<ElnerenContentViewModel>> GetStudyFiles(string strStudyPath, string region, long applicationID, long submissionID, long selectedNodeKey, StudyFileFormat studyFileFormat = StudyFileFormat.PDF)
        {
            IList<ElnerenContentViewModel> studyContentFiles = new List<ElnerenContentViewModel>();
            // Files are read from strStudyPath for the given format (PDF by default) and region,
            // then each becomes one view model.
            IEnumerable<IStudyFile> studyFiles = this.StudyFileLogic.Value.GetStudyFiles(strStudyPath, studyFileFormat, region);

            foreach (IStudyFile studyFile in studyFiles)
            {
                ElnerenContentViewModel model = new ElnerenContentViewModel();
                // Every model carries the total number of files found, not its own position.
                model.StudyFilesCount = studyFiles.Count();

                model.FileName = studyFile.FileName;
                model.FullFileName = studyFile.FullFileName;
                model.StudyID = studyFile.StudyID;
                model.RegionName = studyFile.RegionName;
                model.SiteId = studyFile.SiteID;
                model.FileTagValue = studyFile.FileTag;

                // The application, submission and selected node IDs come from the caller, not from
                // the file, so every model in one call shares them.
                model.ApplicationID = applicationID;
                model.SubmissionID = submissionID;
                model.ParentID = selectedNodeKey;
                // Draft only when a DMS file exists and its status label is exactly "DRAFT"; files
                // without a DMS record count as not draft.
                model.DraftDocument = studyFile.DmsFile?.TrsStatusLabel == "DRAFT" ? true : false;

                // The display name prefers the DMS document's name and falls back to the file name
                // when there is no DMS file or no name.
                model.Name = studyFile.DmsFile?.Name ?? studyFile.FileName;

                studyContentFiles.Add(model);
            }

            // The work runs synchronously; the list is only wrapped in a completed Task.
            return Task.FromResult(studyContentFiles);
        }

        /// <summary>
        /// Rebuilds an IStudyFile from a view model, copying the same fields GetStudyFiles fills,
        /// so a model from that list maps back to a study file in the chosen format.
        /// </summary>
        public IStudyFile CreateStudyFileWithFormat(ElnerenContentViewModel studyFileModel, StudyFileFormat studyFileFormat)
        {
            // The factory takes the file name, format and region; the other fields are set
            // afterwards from the model.
            IStudyFile studyFile = this.CreateStudyFile(studyFileModel.FileName, studyFileFormat, studyFileModel.RegionName);
            studyFile.FullFileName = studyFileModel.FullFileName;
            studyFile.RegionName = studyFileModel.RegionName;
            studyFile.StudyID = studyFileModel.StudyID;
            studyFile.SiteID = studyFileModel.SiteId;
            studyFile.FileTag = studyFileModel.FileTagValue;
            return studyFile;
        }
    }
}

/*
 * Manages the leaves of an eCTD application: finding the leaf that matches a DMS document,
 * creating and updating leaves, pointing a leaf at a new file, and working out file names, hrefs,
 * sort orders and referenced folders. Most public methods first load the application by key
 * through ApplicationLogic, work on the in-memory leaf object it returns, and then save changes
 * with InsertDb or UpdateDb on that object. Unity injects the collaborators as Lazy or Func
 * properties; a Func property is called again each time a helper is needed, while
 * FrameworkCommonLogic and EctdFrameworkCommonLogic keep the first instance they get. Creating,
 * updating and replacing leaves also write audit entries, refresh explorer caches or lifecycle
 * folders, and rewrite virtual links and bookmarks when a leaf's rendition changes.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Core.Logic.Vlm;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using IEctdApplication = VELTATIA.TRS.Common.Core.Interface.IEctdApplication;
using VELTATIA.TRS.Common.Integration.Core.Model;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// Leaf-level business logic built on BaseLogic; Dispose at the end clears some of the injected
    /// factories after the base cleanup.
    /// </summary>
    public class LeafObject : BaseLogic
    {
        /// <summary>
        /// Key under which the chosen language code is saved through SaveLanguageProperty, in both
        /// ReplaceLeafFile and UpdateLanguageLeaf.
        /// </summary>
        private const string _VALUE_KEY = "VELTATIA.TRS.Common.Win.UI.Dialogs.FileUploadDialog.LanguageCodeSelected";
        /// <summary>
        /// Name of the config list passed to GetConfigList; the collection it returns is handed to
        /// title formatting so the underscore rules are applied to file names.
        /// </summary>
        private const string IgnoreUnderscoreForFiles = "Ignore Underscore For Files";
        /// <summary>
        /// Audit message keys passed to TrsHistory; SetAuditTrailForNewLeaf picks among the
        /// created, append and replace keys by the leaf's Operation.
        /// </summary>
        private const string AUDIT_LEAF_CREATED = "AuditTrail.Leaf.Created.3";
        private const string AUDIT_LIFECYCLE_APPEND = "AuditTrail.LifeCycle.Append.3";
        private const string AUDIT_LIFECYCLE_REPLACE = "AuditTrail.LifeCycle.Replace.3";
        /// <summary>
        /// Placeholder audit key; only the modified variant is used, by
        /// SetAuditTrailForUpdatingLeaf.
        /// </summary>
        private const string AUDIT_PLACEHOLDER_CREATED = "AuditTrail.PlaceholderLeaf.Created.3";
        private const string AUDIT_PLACEHOLDER_MODIFIED = "AuditTrail.PlaceholderLeaf.Modified.3";
        /// <summary>
        /// Written by SetAuditTrailInvalidFileTypeLeaf, in addition to the normal creation entry,
        /// when the model flags an invalid file type.
        /// </summary>
        private const string AUDIT_INVALIDFILETYPE_LEAF_CREATED = "AuditTrail.Leaf.Created.InvalidFileType.2";

        /// <summary>
        /// Receives the exceptions caught by the privilege check and the audit helpers, which would
        /// otherwise be lost.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [global::Unity.Dependency]
        public Lazy<VELTATIA.TRS.Common.Package.Interface.ITrsApplication> TrsApplication { get; set; }
        [global::Unity.Dependency]
        public Lazy<Business.Application> ApplicationLogic { get; set; }
        [global::Unity.Dependency]
        public Lazy<DmsDocumentHelper> DmsDocumentHelper { get; set; }
        [global::Unity.Dependency]
        public Lazy<PathHelper> PathHelper { get; set; }
        [global::Unity.Dependency]
        public Lazy<IAuditTrailManager> AuditTrailService { get; set; }
        [global::Unity.Dependency]
        public Lazy<VELTATIA.TRS.Common.Configuration.Interface.IConfig> ConfigLogic { get; set; }
        [global::Unity.Dependency]
        public Lazy<ApplicationExplorer> ApplicationExplorerLogic { get; set; }
        [global::Unity.Dependency]
        public Lazy<VELTATIA.TRS.Common.Security.Interface.ILoginService> LoginService { get; set; }
        /// <summary>
        /// Factory property: each call returns an instance from the container, so every rendition
        /// lookup in this class asks for its own IDmsRendition.
        /// </summary>
        [global::Unity.Dependency]
        public Func<IDmsRendition> GetDmsRendition { get; set; }
        [global::Unity.Dependency]
        public Func<VlmLink> CreateVcmLink { get; set; }
        [global::Unity.Dependency]
        public Func<VlmBookmark> CreateVcmBookmark { get; set; }
        [global::Unity.Dependency]
        public Func<Business.FolderObject> GetFolderObjectLogic { get; set; }
        [global::Unity.Dependency]
        public Func<EctdTreeNode> CreateEctdTreeNode { get; set; }
        [global::Unity.Dependency]
        public Lazy<ApplicationExplorer> GetApplicationExplorer { get; set; }
        [global::Unity.Dependency]
        public Func<VELTATIA.TRS.eCTD.Core.Base.FrameworkCommon> GetFrameworkCommonLogic { get; set; }
        /// <summary>
        /// Backing field for the lazily created framework helper; it stays null until
        /// FrameworkCommonLogic is first read.
        /// </summary>
        private VELTATIA.TRS.eCTD.Core.Base.FrameworkCommon _frameworkCommonLogic;
        /// <summary>
        /// Creates the helper on first access and reuses it afterwards; it returns null if no
        /// factory was injected, so GetMaxHref would then fail on the call.
        /// </summary>
        protected VELTATIA.TRS.eCTD.Core.Base.FrameworkCommon FrameworkCommonLogic
        {
            get
            {
                if (_frameworkCommonLogic == null && GetFrameworkCommonLogic != null)
                {
                    _frameworkCommonLogic = GetFrameworkCommonLogic();
                }

                return _frameworkCommonLogic;
            }
        }
        [global::Unity.Dependency]
        public Func<EctdFrameworkCommon> GetEctdFrameworkCommon { get; set; }
        private EctdFrameworkCommon _ectdFrameworkCommonLogic;
        /// <summary>
        /// Same lazy caching as FrameworkCommonLogic; used for language codes and EAEU properties,
        /// so those calls need GetEctdFrameworkCommon to be injected.
        /// </summary>
        protected EctdFrameworkCommon EctdFrameworkCommonLogic
        {
            get
            {
                if (_ectdFrameworkCommonLogic == null && GetEctdFrameworkCommon != null)
                {
                    _ectdFrameworkCommonLogic = GetEctdFrameworkCommon();
                }

                return _ectdFrameworkCommonLogic;
            }
        }
        
        /// <summary>
        /// Returns the ID of the first leaf whose document matches dmsInfo, or -1. A positive
        /// leafNodeKey is tried first as a hint, so a known leaf skips the full scan. Otherwise
        /// every leaf of every submission is compared in collection order. Example: with
        /// leafNodeKey 0 the hint block is skipped and the scan starts at the first submission.
        /// </summary>
        public async Task<long> IsDocumentBelongToApplication(long applicationKey, DmsVlmDoc dmsInfo, DocView docView, long leafNodeKey = 0)
        {
            IEctdApplication app = await ApplicationLogic.Value.GetApplication(applicationKey);
            if (leafNodeKey > 0)
            {
                ILeafObject leaf = app.GetLeaf(leafNodeKey);
                if (leaf != null)
                {
                    // If the hinted leaf does not match, control falls through to the full scan,
                    // which will compare that same leaf again.
                    var leafNodeKeyComparison = await CompareLeafInfo(leaf, applicationKey, dmsInfo, docView);
                    if (leafNodeKeyComparison > 0)
                    {
                        return await Task.FromResult(leafNodeKeyComparison);
                    }
                }
            }

            // The first positive ID ends the search, so a document bound to leaves in several
            // submissions reports only the earliest one in AllSubmissions order.
            foreach (ISubmission submission in app.AllSubmissions)
            {
                foreach (ILeafObject leaf in submission.Leaves)
                {
                    var res = await CompareLeafInfo(leaf, applicationKey, dmsInfo, docView);
                    if (res > 0)
                    {
                        return await Task.FromResult(res);
                    }
                }
            }

            return await Task.FromResult(-1);
        }

        /// <summary>
        /// Returns leaf.ID on a match and -1 otherwise, and every comparison ignores case. A
        /// non-compiled leaf is compared through its own rendition and must also match the version
        /// (BindVersion against dmsInfo.Version). A compiled leaf is compared through the document
        /// that docView returns, and the version is not checked. Callers accept only results above
        /// zero.
        /// </summary>
        private async Task<long> CompareLeafInfo(ILeafObject leaf, long applicationKey, DmsVlmDoc dmsInfo, DocView docView)
        {

            if (!leaf.IsCompiled)
            {
                // A leaf with no rendition can never match on this branch.
                var dmsRendition = leaf.DmsRendition;

                if (dmsRendition != null && string.Compare(dmsRendition.Dms, dmsInfo.Dms, true) == 0 &&
                 string.Compare(dmsRendition.Volume, dmsInfo.Volume, true) == 0 &&
                 string.Compare(dmsRendition.ContentType, dmsInfo.ContentType, true) == 0 &&
                 string.Compare(leaf.BindVersion, dmsInfo.Version, true) == 0 &&
                 string.Compare(dmsRendition.InitialID, dmsInfo.InitialID, true) == 0)
                {
                    return await Task.FromResult(leaf.ID);
                }
            }
            else
            {
                // Compiled leaves need one awaited docView call each, so a scan over many compiled
                // leaves makes one call per leaf.
                DocumentInfo docInfo = await docView.GetDocument(applicationKey, leaf.ID);
                if (string.Compare(docInfo.Dms, dmsInfo.Dms, true) == 0 &&
                   string.Compare(docInfo.Volume, dmsInfo.Volume, true) == 0 &&
                   string.Compare(docInfo.ContentType, dmsInfo.ContentType, true) == 0 &&
                   string.Compare(docInfo.InitialID, dmsInfo.InitialID, true) == 0)
                {
                    return await Task.FromResult(leaf.ID);
                }
            }

            return await Task.FromResult(-1);
        }

        /// <summary>
        /// Direct lookup through the loaded application; the result is whatever GetLeaf returns for
        /// the key.
        /// </summary>
        public async Task<ILeafObject> GetLeafObject(long applicationKey, long leafNodeKey)
        {
            var application = await ApplicationLogic.Value.GetApplication(applicationKey);
            return application.GetLeaf(leafNodeKey);
        }

        /// <summary>
        /// Creates and saves a leaf in the folder named by model.FolderNodeKey. The order is: build
        /// the data model, insert it to obtain an ID, then (if an ID was assigned) copy the
        /// generated LeafID back, attach the leaf to its folder, set the application version and
        /// save again. Replace and append leaves also rebuild the explorer cache, and a leaf in a
        /// group reference folder refreshes the enclosing lifecycle folder.
        /// </summary>
        public async Task<ILeafObject> CreateLeaf(long applicationKey, EctdLeafNodeModel model)
        {
            var app = await ApplicationLogic.Value.GetApplication(applicationKey);
            var parentFolder = app.GetFolderObject(app, model.FolderNodeKey);
            var leafObject = parentFolder.CreateLeafObject();
            leafObject.ParentFolder = parentFolder;
            // Null strings in the model become empty strings, a null NodeGroupKey becomes 0, and
            // IsDeleted is always 0 for a new leaf.
            leafObject.DataModel = new EctdLeafnode
            {
                FolderNodeKey = model.FolderNodeKey,
                SubmissionKey = model.SubmissionKey,
                Title = model.Title,
                SortOrder = model.SortOrder,
                DmsRenditionKey = model.DmsRenditionKey,
                Checksum = model.Checksum ?? string.Empty,
                LeafId = model.LeafId,
                Operation = model.Operation,
                ModifiedFile = model.ModifiedFile,
                XlinkHref = model.XlinkHref,
                LifecycleOrigin = model.LifecycleOrigin,
                LeafNodeStatus = model.LeafNodeStatus,
                ReferenceLeafNodeKey = model.ReferenceLeafNodeKey,
                NodeGroupKey = model.NodeGroupKey ?? 0,
                LeafType = model.LeafType,
                FileTag = model.FileTag ?? string.Empty,
                SiteId = model.SiteId ?? string.Empty,
                IsDeleted = 0,
                FileLocator = model.FileLocator,
                PropertyKey = model.PropertyKey
            };
            // The insert must come first: the ID and the generated LeafID used below exist only
            // after it.
            leafObject.InsertDb();
            // An ID of 0 means the insert produced no row. In that case the folder attach,
            // version, cache and audit steps are skipped, but the group-reference refresh below
            // still runs and the unsaved object is still returned.
            if (leafObject.ID != 0)
            {
                // The generated LeafID is copied into the data model before UpdateDb so that it is
                // saved with the row.
                leafObject.DataModel.LeafId = leafObject.LeafID;
                parentFolder.InsertLeaf(leafObject);
                // This call must come after InsertDb, because SetApplicationVersion does nothing
                // for a leaf whose ID is 0.
                SetApplicationVersion(leafObject, model.ApplicationVersion);
                leafObject.UpdateDb();

                var subCollection = app.Submissions as SubmissionCollection;
                // Operation is compared with the lowercase strings "replace" and "append"; any
                // other value, including a different casing, skips the cache rebuild.
                if (leafObject.DataModel.Operation == "replace" || leafObject.DataModel.Operation == "append")
                {
                    // Without a submission key no cache is rebuilt; the `?? 0` below only unwraps
                    // the value already checked for null.
                    if (model.SubmissionKey != null)
                    {
                        var submissionKey = model.SubmissionKey ?? 0;
                        var sub = subCollection.GetSubmission(submissionKey);
                        // The tree node is built from the application's root lifecycle, refreshed
                        // for the submission and saved as that submission's root cache, so the
                        // lifecycle view picks up the new leaf.
                        var node = CreateEctdTreeNode();
                        var rootLifeCycle = app.GetRootLifeCycle();
                        node.Initialize(rootLifeCycle, true);
                        node.Refresh(sub, true);
                        GetApplicationExplorer.Value.SaveRootCache(app.ID, submissionKey, node);
                    }
                }

                if (model.IsInvalidFileType)
                {
                    SetAuditTrailInvalidFileTypeLeaf(leafObject);
                }

                // The creation audit runs for every saved leaf, whether or not the
                // invalid-file-type entry was written above.
                SetAuditTrailForNewLeaf(leafObject);
            }

            // For leaves placed under a group reference, the explorer node of the parent folder is
            // looked up so the lifecycle folder that shows the reference can be refreshed.
            if (parentFolder.FolderType == FolderType.GroupReference)
            {
                var parentNode = this.ApplicationExplorerLogic.Value.GetEctdNode(applicationKey, leafObject.Submission.ID, parentFolder.ID, false);

                // The variable is declared as null first so the lambda can call itself
                // recursively.
                Func<EctdTreeNode, EctdTreeNode> getNodeToRefresh = null;
                // Walks up the tree to the first ancestor that is a lifecycle folder. If that
                // folder's own parent is also a lifecycle folder (a replace on a reference), the
                // grandparent is returned. If the grandparent exists but has no folder object (a
                // new reference), the lifecycle folder is returned. Any other shape returns null.
                getNodeToRefresh = node =>
                {
                    if (node == null)
                    {
                        return null;
                    }
                    if (node.ParentNode != null)
                    {
                        if (node.ParentNode.FolderObject.FolderType == FolderType.LifeCycleFolder)
                        {
                            if (node.ParentNode.ParentNode != null && node.ParentNode.ParentNode.FolderObject != null)
                            {
                                if (node.ParentNode.ParentNode.FolderObject.FolderType == FolderType.LifeCycleFolder)
                                {
                                    return node.ParentNode.ParentNode; //Replace operation on reference => refresh the original ref node
                                }
                            }
                            else if (node.ParentNode.ParentNode != null && node.ParentNode.ParentNode.FolderObject == null)
                            {
                                return node.ParentNode; //New ref => return the lifecycle folder to refresh
                            }

                            return null;
                        }

                        return getNodeToRefresh(node.ParentNode);
                    }
                    // Reached only when node.ParentNode is null, so at the top of the tree this
                    // returns null.
                    return node.ParentNode;
                };

                var refNode = getNodeToRefresh(parentNode);
                // Only a node whose Tag is an ILifeCycleFolder is refreshed; a null or any other
                // result leaves the tree as it is.
                if (refNode != null && refNode.Tag is ILifeCycleFolder)
                {
                    ((ILifeCycleFolder)refNode.Tag).Refresh();
                }
            }

            return leafObject;
        }

        /// <summary>
        /// Replaces the leaf's whole data model with values from the model instead of merging them,
        /// keeping only the key. Any field the model leaves unset takes the EctdLeafnode default.
        /// Returns null when the leaf is not found.
        /// </summary>
        public async Task<ILeafObject> UpdateLeaf(long applicationKey, long leafNodeKey, EctdLeafNodeModel model)
        {
            var app = await ApplicationLogic.Value.GetApplication(applicationKey);
            var leafObject = app.GetLeaf(leafNodeKey);
            if (leafObject == null)
            {
                return null;
            }

            // The old model is kept so the audit can compare the old and new href and leaf type
            // after the replacement.
            EctdLeafnode oldData = leafObject.DataModel;

            leafObject.DataModel = new EctdLeafnode
            {
                LeafNodeKey = leafNodeKey,
                FolderNodeKey = model.FolderNodeKey,
                SubmissionKey = model.SubmissionKey,
                Title = model.Title,
                SortOrder = model.SortOrder,
                DmsRenditionKey = model.DmsRenditionKey,
                Checksum = model.Checksum ?? string.Empty,
                LeafId = model.LeafId,
                Operation = model.Operation,
                ModifiedFile = model.ModifiedFile,
                XlinkHref = model.XlinkHref,
                LifecycleOrigin = model.LifecycleOrigin,
                LeafNodeStatus = model.LeafNodeStatus,
                ReferenceLeafNodeKey = model.ReferenceLeafNodeKey,
                NodeGroupKey = model.NodeGroupKey ?? 0,
                LeafType = model.LeafType,
                FileTag = model.FileTag ?? string.Empty,
                SiteId = model.SiteId ?? string.Empty,
                IsDeleted = 0,
                FileLocator = model.FileLocator,
                PropertyKey = model.PropertyKey
            };

            // The version is set before UpdateDb so that it is saved in the same write.
            SetApplicationVersion(leafObject, model.ApplicationVersion);

            // The synchronous database update runs on the thread pool so this async method does
            // not block while it waits.
            await Task.Run(() =>
            {
                leafObject.UpdateDb();
            });

            SetAuditTrailForUpdatingLeaf(leafObject, oldData);

            // Placeholder leaves also promote matching ELNEREN placeholders, reload their
            // rendition from the model's key (null becomes 0) and take its version label as the
            // bind version. If any step fails, the leaf is returned as it stands, with the
            // database already updated above.
            if (model.IsPlaceholderLeaf)
            {
                try
                {
                    var submission = app.GetSubmissionBySubmissionKey(Convert.ToInt64(model.SubmissionKey));
                    UpdatePlaceholderElneren(leafObject, submission);
                    leafObject.DmsRendition = GetDmsRendition().GetByRenditionKey(model.DmsRenditionKey ?? 0);
                    leafObject.BindVersion = leafObject.DmsRendition.VersionLabel;
                }
                catch
                {
                    return leafObject;
                }
            }

            return leafObject;
        }

        /// <summary>
        /// Returns true only when the leaf exists, its status is Normal, it belongs to a
        /// submission, and that submission grants the delete privilege for the leaf's module: M2
        /// through M5 and Other map to ComponentDeleteM21 through ComponentDeleteM25. Any other
        /// module, or any exception (which is logged), gives false.
        /// </summary>
        public async Task<bool> IsHasDeleteAccessPrivilege(long applicationKey, long leafNodeKey)
        {
            bool hasDeleteAccess = false;
            try
            {
                var application = await ApplicationLogic.Value.GetApplication(applicationKey);
                var leaf = application.GetLeaf(leafNodeKey);
                if (leaf != null && leaf.LeafNodeStatus == LeafStatus.Normal && leaf.Submission != null)
                {
                    var privileges = leaf.Submission.Privileges;
                    switch (leaf.Module)
                    {
                        case Modules.M2:
                            hasDeleteAccess = privileges.GetPrivilege(AccessPrivileges.ComponentDeleteM21);
                            break;
                        case Modules.M3:
                            hasDeleteAccess = privileges.GetPrivilege(AccessPrivileges.ComponentDeleteM22);
                            break;
                        case Modules.M4:
                            hasDeleteAccess = privileges.GetPrivilege(AccessPrivileges.ComponentDeleteM23);
                            break;
                        case Modules.M5:
                            hasDeleteAccess = privileges.GetPrivilege(AccessPrivileges.ComponentDeleteM24);
                            break;
                        case Modules.Other:
                            hasDeleteAccess = privileges.GetPrivilege(AccessPrivileges.ComponentDeleteM25);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            return hasDeleteAccess;
        }

        /// <summary>
        /// Points a leaf at a different file. With CopyFolder set, the source DMS file is copied
        /// into the submission's output folders and the leaf is bound to the copy with FileLocator
        /// Metac. Without it, the rendition key and bind version come from the model and the
        /// locator becomes Native_Side. Both paths then apply the language, save, and update
        /// virtual links. Returns null if the leaf or a folder cannot be resolved.
        /// </summary>
        public async Task<ApiResult> ReplaceLeafFile(long applicationKey, long leafNodeKey, ReplaceLeafFile model)
        {
            ApiResult result = new ApiResult();

            var app = await ApplicationLogic.Value.GetApplication(applicationKey);
            var leafObject = app.GetLeaf(leafNodeKey);
            if (leafObject == null)
            {
                return null;
            }

            ISubmission sub = leafObject.Submission;
            var originalData = leafObject.DataModel;
            // The rendition key is captured before any change;
            // UpdateVlmForRenditionChangeForReplaceLeaf compares it with the new key to decide
            // whether links need rewriting.
            var orgRenditionKey = leafObject.DmsRenditionKey;

            if (model.CopyFolder != null)
            {
                var copyFolder = this.ApplicationExplorerLogic.Value.CopyFolder(sub, model.CopyFolder);

                if (copyFolder == null)
                {
                    return null;
                }

                if (copyFolder != null)
                {
                    var parentFolder = leafObject.ParentFolder;
                    // The copy folder returned by CopyFolder is passed through
                    // CreateMetadataFolders with the leaf's parent and operation, and the result
                    // becomes the copy destination.
                    copyFolder = this.ApplicationExplorerLogic.Value.CreateMetadataFolders(sub, copyFolder, parentFolder, leafObject, leafObject.Operation);

                    if (copyFolder == null)
                    {
                        return null;
                    }

                    // The volume is resolved from the file's full path, and the source file is
                    // then loaded by its native ID after logging on to that volume.
                    var volume = ServiceHelper.DmsManager.GetDmsVolumeFromFullPath(model.dmsContent.DmsFile.FullPath);
                    DmsFile sourceDmsFile = null;
                    using (var dmsmeta = ServiceHelper.GetDmsMetaRepository())
                    {
                        dmsmeta.VolumeTryLogin(dmsmeta.LoggedOnUser, volume);
                        sourceDmsFile = dmsmeta.VolumeGetDmsObjectFromID(volume, model.dmsContent.DmsFile.NativeObjectID) as DmsFile;
                    }
                    DmsContent sourceContent = new DmsContent(sourceDmsFile, model.dmsContent.ContentType);
                    string sourceExt = string.Empty;
                    using (var dmsmeta = ServiceHelper.GetDmsMetaRepository())
                    {
                        // The content type is turned into a DOS-style file extension, which is
                        // used both for the title and for the destination content.
                        sourceExt = dmsmeta.VolumeContentType2DosExt(sourceDmsFile.Volume, model.dmsContent.ContentType);
                    }
                    // The extension is appended only when missing. Example: name "report" with
                    // extension "pdf" gives "report.pdf", while "report.pdf" stays as it is.
                    string title = sourceDmsFile.Name;
                    if (!title.EndsWith("." + sourceExt))
                    {
                        title = title + "." + sourceExt;
                    }
                    // The title is formatted to at most 64 characters, with the extension present,
                    // using the leaf's underscore and naming-check options.
                    title = new VELTATIA.TRS.Common.Core.Logic.Helper.DmsDocumentHelper().FormatTitle(title, 64, true, model.IgnoreUnderscores, leafObject.EctdConfigs as VELTATIA.TRS.Common.Configuration.Logic.ConfigCollection, model.EnableNamingCheck);

                    // If the title already exists in the output folder and the caller did not set
                    // IgnoreExistedFile, nothing is copied. A confirmation message carrying the
                    // folder path and title is returned with Success false, so the caller can ask
                    // the user and call again with the flag set.
                    if (!model.IgnoreExistedFile && this.ApplicationExplorerLogic.Value.FileExistsInOutputFolder(sub, title, copyFolder))
                    {
                        result.Messages.Add(new ErrorMessage { Message = "Message.Confirm.AddFile.1", Type = MessageType.Confirmation, Params = new List<string> { parentFolder.LeafPath + "/" + title } });
                        result.Success = false;
                        return result;
                    }

                    // The rendition resolved for the copied file's content supplies the new
                    // rendition key, and the copy's version label becomes the bind version.
                    var dmsFile = this.ApplicationExplorerLogic.Value.CopyFilesToDestination(sub, copyFolder, sourceContent, title, sourceExt);
                    DmsContent destContent = new DmsContent(dmsFile, sourceExt);
                    var dmsRendition = GetDmsRendition().GetByDmsContent(destContent);
                    leafObject.DataModel.DmsRenditionKey = dmsRendition.DataModel.DmsRenditionKey;
                    leafObject.FileLocator = FileLocator.Metac;
                    leafObject.BindVersion = dmsFile.VersionLabel;
                    leafObject.IgnoreUnderscores = model.IgnoreUnderscores;
                    leafObject.EnableIchNamingCheck = model.EnableNamingCheck;
                }
            }
            else
            {
                // A zero rendition key or a null bind version means keep the current value, so the
                // caller can change either one alone.
                if (model.DmsRenditionKey != 0)
                {
                    leafObject.DataModel.DmsRenditionKey = model.DmsRenditionKey;
                }

                if (model.BindVersion != null)
                {
                    leafObject.BindVersion = model.BindVersion;
                }

                leafObject.FileLocator = FileLocator.Native_Side;
            }

            // when select none language code, can not continue update language code.
            if (model.LanguageCode != null)
            {
                // The chosen code is saved as the remembered selection before it is applied to the
                // leaf.
                EctdFrameworkCommonLogic.SaveLanguageProperty(_VALUE_KEY, model.LanguageCode);
                await EctdFrameworkCommonLogic.SetLanguageCode(leafObject, model.LanguageCode);
            }

            // A single UpdateDb saves the changes made by either branch and by the language step.
            leafObject.UpdateDb();

            // Passing true limits link and bookmark updates to this leaf and its submission; only
            // a non-empty message is passed back to the caller.
            var updateVlmResult = UpdateVlmForRenditionChangeForReplaceLeaf(leafObject, orgRenditionKey, true);
            if (!String.IsNullOrEmpty(updateVlmResult.Message))
            {
                result.Messages.Add(updateVlmResult);
            }

            return result;
        }

        /// <summary>
        /// Copies the leaf's properties into a flat API model, with Operation turned into a string
        /// and the submission reduced to its ID. A null leaf gives null.
        /// </summary>
        public async Task<LeafObjectModel> ToModel(ILeafObject leafObject)
        {
            if (leafObject == null)
            {
                return null;
            }

            return await Task.Run(() =>
            {
                return new LeafObjectModel
                {
                    ID = leafObject.ID,
                    LeafID = leafObject.LeafID,
                    HRef = leafObject.HRef,
                    Title = leafObject.Title,
                    FileLocator = leafObject.FileLocator,
                    BindVersion = leafObject.BindVersion,
                    DmsRenditionKey = leafObject.DmsRenditionKey,
                    IsPlaceholder = leafObject.IsPlaceholder,
                    FolderNodeKey = leafObject.FolderNodeKey,
                    LeafNodeStatus = leafObject.LeafNodeStatus,
                    LeafIdPath = leafObject.LeafIdPath,
                    ReferenceLeafNodeKey = leafObject.ReferenceLeafNodeKey,
                    xlinkHref = leafObject.xlinkHref,
                    XlinkType = leafObject.XlinkType,
                    Module = leafObject.Module,
                    SubmissionKey = leafObject.Submission.ID,
                    LifeCycleOrigin = leafObject.LifeCycleOrigin,
                    ApplicationVersion = leafObject.ApplicationVersion,
                    CompiledPdfVersion = leafObject.CompiledPdfVersion,
                    ModifiedFile = leafObject.ModifiedFile,
                    Operation = leafObject.Operation.ToString(),
                    SortOrder = leafObject.SortOrder,
                    LeafType = leafObject.LeafType,
                    ModifiedFileID = leafObject.ModifiedFileID
                };
            });
        }

        /// <summary>
        /// Formats a file name and then strips invalid file-name characters. The result's Key is
        /// the flag returned by FormatTitle; its Value pairs the cleaned name with the integer
        /// FormatTitle returned, passed through unchanged. The underscore config list is loaded
        /// again on every call.
        /// </summary>
        public async Task<KeyValuePair<bool, KeyValuePair<string, int>>> FormatFileName(string fileName, bool hasExtension, bool ignoreUnderscore,
         bool enableNamingChecking, int fileNameMaxLengh, bool fileNameTruncated = false)
        {
            var ectdConfigs = await Task.Run(() => ConfigLogic.Value.GetConfigList(IgnoreUnderscoreForFiles) as VELTATIA.TRS.Common.Configuration.Logic.ConfigCollection);
            var result = DmsDocumentHelper.Value.FormatTitle(fileName, fileNameMaxLengh, hasExtension, ignoreUnderscore,
             ectdConfigs, enableNamingChecking, fileNameTruncated);

            var fileNameWithoutInvalidChars = new VELTATIA.TRS.Common.Core.Logic.Helper.DmsDocumentHelper().RemoveInvalidFileNameChars(result.Value.Key);

            var newValue = new KeyValuePair<string, int>(fileNameWithoutInvalidChars, result.Value.Value);
            return new KeyValuePair<bool, KeyValuePair<string, int>>(result.Key, newValue);
        }

        /// <summary>
        /// The maximum href length is looked up by the name of the template of the submission's
        /// regional node group.
        /// </summary>
        public async Task<int> GetMaxHref(ISubmission submission)
        {
            return await Task.Run(() => FrameworkCommonLogic.GetMaxHrefLength(submission.RegionalNodeGroup.Template.Name));
        }

        /// <summary>
        /// Removes characters that are not valid in XML; 512 is passed to the helper along with the
        /// name.
        /// </summary>
        public string FormatTitle(string fileName)
        {
            return fileName.RemoveInvalidXMLCharacters(512);
        }

        /// <summary>
        /// Builds a leaf object that is never inserted, only so that PrepareHref can work out the
        /// href a real leaf would get in this folder, with this rendition, leaf type, file name and
        /// naming options.
        /// </summary>
        public async Task<string> GetHref(long applicationKey, long folderKey, long leafType, long renditionKey, string fileName, bool ignoreUnderscore, bool enableNamingChecking)
        {
            var application = await ApplicationLogic.Value.GetApplication(applicationKey);

            IFolderObject folder = application.GetFolderObject(application, folderKey);
            ILeafObject leafObject = folder.CreateLeafObject();
            var ectdConfigs = await Task.Run(() => ConfigLogic.Value.GetConfigList(IgnoreUnderscoreForFiles) as VELTATIA.TRS.Common.Configuration.Logic.ConfigCollection);
            leafObject.DataModel = new EctdLeafnode
            {
                FolderNodeKey = folderKey,
                SubmissionKey = folder.Submission.ID,
                DmsRenditionKey = renditionKey,
                LeafType = leafType
            };

            leafObject.ParentFolder = folder;
            leafObject.IgnoreUnderscores = ignoreUnderscore;
            leafObject.EnableIchNamingCheck = enableNamingChecking;
            leafObject.EctdConfigs = ectdConfigs;
            leafObject.PrepareHref(fileName);

            return leafObject.xlinkHref;
        }

        /// <summary>
        /// Works out where new leaves go in a folder. The target can be a folder or a leaf; for a
        /// leaf, its parent folder is used and the leaf itself is the anchor. A target in another
        /// submission is mapped to the matching folder of the given submission. The alphabetical
        /// mode returns a single position with increment -1; otherwise the gap after or before the
        /// anchor is split for newNodesCount nodes.
        /// </summary>
        public async Task<LeafSortOrderModel> GetLeafSortOrder(ISubmission submission, INodeObject targetNodeObject, bool insertAlphabetically, bool insertBefore, int newNodesCount, string leafTitle)
        {
            IFolderObject currentFolder = null;

            ILeafObject leafObject = targetNodeObject as ILeafObject;
            IFolderObject targetFolderObject = targetNodeObject as IFolderObject;

            LeafSortOrderModel leafSortOrder = new LeafSortOrderModel();

            var folderLogic = GetFolderObjectLogic();

            if (targetFolderObject == null)
            {
                targetFolderObject = leafObject.ParentFolder;
            }

            // Folders are matched across submissions by folder key through the folder logic,
            // because a target from a previous sequence is not the folder the new leaves go into.
            if (targetFolderObject.Submission.ID != submission.ID)
            {
                currentFolder = await folderLogic.GetCurrentFolderObjectByFolderKey(submission.Application.ID, submission.ID, targetFolderObject.ID);
            }
            else
            {
                currentFolder = targetFolderObject;
            }

            if (insertAlphabetically)
            {
                leafSortOrder.SortOrder = GetSortOrderValueByAlphabetical(currentFolder, leafTitle);
                leafSortOrder.SortOrderIncrement = -1;
            }
            else
            {
                leafSortOrder = await GetSortOrderValues(currentFolder, insertBefore, newNodesCount, leafObject);
            }

            return leafSortOrder;
        }

        /// <summary>
        /// Returns the IDs of the leaves in the leaf's ReferencedLeafs collection, or an empty list
        /// when the leaf is not found.
        /// </summary>
        public async Task<List<long>> GetReferenceLeaves(long applicationKey, long leafNodeKey)
        {
            var application = await ApplicationLogic.Value.GetApplication(applicationKey);
            ILeafObject leafObject = application.GetLeaf(leafNodeKey);

            List<long> referenceLeavesIds = new List<long>();

            if (leafObject != null)
            {
                foreach (ILeafObject leaf in leafObject.ReferencedLeafs)
                {
                    referenceLeavesIds.Add(leaf.ID);
                }
            }

            return referenceLeavesIds;
        }

        /// <summary>
        /// For each leaf that references the given leaf, takes its parent folder (climbing past
        /// group reference folders to a normal one) and records its TemplateNodeID. It then finds
        /// the folder with the same TemplateNodeID in the current submission, skips duplicates, and
        /// trims the list so that nested folders fold into their ancestors. Returns the IDs of the
        /// remaining folders.
        /// </summary>
        public async Task<List<long>> GetReferencedParentNodes(long applicationKey, long currentSubmissionId, long leafNodeKey)
        {
            var application = await ApplicationLogic.Value.GetApplication(applicationKey);
            var leafObject = application.GetLeaf(leafNodeKey);
            var currentSubmission = application.GetSubmissionBySubmissionKey(currentSubmissionId);
            List<string> templateNodeIDs = new List<string>();
            List<IFolderObject> referencedNodes = new List<IFolderObject>();
            if (leafObject != null)
            {
                foreach (ILeafObject leaf in leafObject.ReferencedLeafs)
                {
                    var parent = leaf.ParentFolder;

                    if (parent.FolderType == FolderType.GroupReference)
                    {
                        parent = GetNormalParentFolderObject(parent);
                    }

                    templateNodeIDs.Add(parent.TemplateNodeID);
                }
            }

            if (templateNodeIDs.Count > 0)
            {
                foreach (var templateNodeID in templateNodeIDs)
                {
                    // Folders are matched by template node ID instead of by key, because the
                    // referencing leaves may live in other submissions with different folder keys.
                    var parentFolder = FindParentFolderInCurrentSubmission(currentSubmission, templateNodeID);
                    if (parentFolder != null && !referencedNodes.Contains(parentFolder))
                    {
                        referencedNodes.Add(parentFolder);
                    }
                }
            }

            OptimizeParentReferencedList(application, referencedNodes);

            return referencedNodes.Select(x => x.ID).ToList();
        }

        /// <summary>
        /// Iterates over a copy so entries can be removed from the list during the loop. Null
        /// entries are dropped, and a folder is dropped when another folder's TemplateNodeID is a
        /// substring of its own. Example: with "m2" and "m2.3" both present, "m2.3" contains "m2"
        /// and is removed, leaving "m2".
        /// </summary>
        private void OptimizeParentReferencedList(IEctdApplication app, List<IFolderObject> list)
        {
            var tempList = new List<IFolderObject>(list);
            foreach (var node in tempList)
            {
                if (node == null)
                {
                    list.Remove(node);
                    continue;
                }

                if (!String.IsNullOrEmpty(node.TemplateNodeID))
                {
                    var matchNode = list.Select(x => x.TemplateNodeID).Where(x => node.TemplateNodeID.Contains(x) && x != node.TemplateNodeID)
                        .FirstOrDefault();

                    if (matchNode != null)
                    {
                        list.Remove(node);
                    }
                }
            }
        }

        /// <summary>
        /// Searches the whole tree under the root folder of the submission's root node group.
        /// </summary>
        public IFolderObject FindParentFolderInCurrentSubmission(ISubmission sub, string templateNodeID)
        {
            return CompareFolderTemplateNodeID(sub.RootNodeGroup.RootFolder, templateNodeID);
        }

        /// <summary>
        /// Pre-order depth-first search: the folder itself is checked before its subfolders, the
        /// first exact match is returned, and null is returned when no folder in the subtree
        /// matches.
        /// </summary>
        public IFolderObject CompareFolderTemplateNodeID(IFolderObject parent, string teamplateNodeID)
        {
            if (parent.TemplateNodeID == teamplateNodeID)
            {
                return parent;
            }

            var folders = parent.SubFolders;
            foreach (IFolderObject obj in folders)
            {
                var parentFolder = CompareFolderTemplateNodeID(obj, teamplateNodeID);
                if (parentFolder != null)
                {
                    return parentFolder;
                }
            }

            return null;
        }

        /// <summary>
        /// Climbs past any number of group reference folders to the nearest normal one; it returns
        /// null for a null input or when the chain of group references ends without a parent.
        /// </summary>
        public IFolderObject GetNormalParentFolderObject(IFolderObject folder)
        {
            if (folder == null)
            {
                return null;
            }

            if (folder.FolderType == FolderType.GroupReference)
            {
                if (folder.ParentFolder != null)
                {
                    return GetNormalParentFolderObject(folder.ParentFolder);
                }
                return null;
            }

            return folder;
        }

        /// <summary>
        /// Writes one creation audit entry chosen by the leaf's Operation; any other operation
        /// writes nothing. The file name is the part of the href after the last '/'. For example
        /// "m1/eu/cover.pdf" gives "cover.pdf", and an href with no slash is used whole because -1
        /// + 1 is 0. Any exception, such as a null href, is logged and the caller carries on.
        /// </summary>
        private void SetAuditTrailForNewLeaf(ILeafObject leafObject)
        {
            try
            {
                string originFileName = leafObject.xlinkHref.Substring(leafObject.xlinkHref.LastIndexOf('/') + 1);
                var currentUserName = LoginService.Value.User?.Name;
                switch (leafObject.Operation)
                {
                    case Operation.New:
                        AuditTrailService.Value.AuditAsync(new TrsHistory(currentUserName, leafObject.ID, 4, AUDIT_LEAF_CREATED, leafObject.Name, leafObject.LeafID, originFileName));
                        break;
                    case Operation.Append:
                        AuditTrailService.Value.AuditAsync(new TrsHistory(currentUserName, leafObject.ID, 4, AUDIT_LIFECYCLE_APPEND, leafObject.Name, leafObject.LeafID, originFileName));
                        break;
                    case Operation.Replace:
                        AuditTrailService.Value.AuditAsync(new TrsHistory(currentUserName, leafObject.ID, 4, AUDIT_LIFECYCLE_REPLACE, leafObject.Name, leafObject.LeafID, originFileName));
                        break;

                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }
        }

        /// <summary>
        /// Audits only the change of a placeholder leaf into a non-placeholder leaf; other updates
        /// write nothing here. Both the old and the new file names are cut from the text after the
        /// last '/' of each href.
        /// </summary>
        private void SetAuditTrailForUpdatingLeaf(ILeafObject updatedLeaf, EctdLeafnode origin)
        {
            try
            {
                string currentFilename = updatedLeaf.xlinkHref.Substring(updatedLeaf.xlinkHref.LastIndexOf('/') + 1);
                string originFilename = origin.XlinkHref.Substring(origin.XlinkHref.LastIndexOf('/') + 1);
                var currentUserName = LoginService.Value.User?.Name;
                if (origin.LeafType.GetValueOrDefault() == (long)LeafType.Placeholder && updatedLeaf.LeafType != LeafType.Placeholder)
                {
                    string parentFolderPath = string.Empty;
                    IFolderObject parentFolder = updatedLeaf.ParentFolder;
                    // Under a group reference, the path is the grandparent's TemplateNodeID joined
                    // with the parent's full title by '/'; otherwise it is just the parent's
                    // TemplateNodeID.
                    parentFolderPath = parentFolder.FolderType == FolderType.GroupReference ? parentFolder.ParentFolder.TemplateNodeID + "/" + parentFolder.FullTitle : parentFolder.TemplateNodeID;
                    //placholder leaf then audit message here
                    AuditTrailService.Value.AuditAsync(new TrsHistory(currentUserName, updatedLeaf.ID, 4, AUDIT_PLACEHOLDER_MODIFIED, updatedLeaf.Title, originFilename + "' to '" + currentFilename + "'", parentFolderPath));
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }
        }

        /// <summary>
        /// Records the invalid-file-type creation; the current user name is passed both as the user
        /// and as the first message parameter, followed by the file name from the href.
        /// </summary>
        private void SetAuditTrailInvalidFileTypeLeaf(ILeafObject leafObject)
        {
            try
            {
                string currentFileName = leafObject.xlinkHref.Substring(leafObject.xlinkHref.LastIndexOf('/') + 1);
                var currentUserName = LoginService.Value.User?.Name;
                AuditTrailService.Value.AuditAsync(new TrsHistory(currentUserName, leafObject.ID, 4, AUDIT_INVALIDFILETYPE_LEAF_CREATED, currentUserName, currentFileName));
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }
        }

        /// <summary>
        /// Sorts the folder's children and asks CustomLeafSort for the value that places leafTitle
        /// in alphabetical order; a null folder uses an empty collection.
        /// </summary>
        private double GetSortOrderValueByAlphabetical(IFolderObject currentFolder, string leafTitle)
        {
            CustomLeafSort customLeafSort = null;
            if (currentFolder != null)
            {
                customLeafSort = new CustomLeafSort(currentFolder.GetSortedChildren(true, currentFolder.Submission));
            }
            else
            {
                customLeafSort = new CustomLeafSort(new LeafObjectCollection());
            }
            return customLeafSort.GetSortOrderValueByAlphabetical(leafTitle);
        }

        /// <summary>
        /// Spreads the new nodes evenly across the gap next to the anchor. CustomLeafSort supplies
        /// the sort order around the anchor for the submission's sequence, and the gap is split
        /// into newNodesCount + 1 equal steps. Example: orders 10 and 20 with 3 new nodes give an
        /// increment of 2.5, so the first node gets 12.5 and callers step on to 15 and 17.5. A null
        /// folder gives 0 and 0.
        /// </summary>
        private Task<LeafSortOrderModel> GetSortOrderValues(IFolderObject currentFolder, bool insertBefore, int newNodesCount, ILeafObject leafObject = null)
        {
            double sortOrder = 0;
            double sortOrderIncrement = 0;
            if (currentFolder != null)
            {
                CustomLeafSort customLeafSort = new CustomLeafSort(currentFolder.GetSortedChildren(true, currentFolder.Submission));
                double nextSortOrder;
                customLeafSort.GetSortOrderValues(leafObject, currentFolder.Submission.SequenceNumber, insertBefore, out sortOrder, out nextSortOrder);
                sortOrderIncrement = (nextSortOrder - sortOrder) / (newNodesCount + 1);
            }

            return Task.FromResult(new LeafSortOrderModel
            {
                SortOrder = sortOrder + sortOrderIncrement,
                SortOrderIncrement = sortOrderIncrement
            });
        }

        /// <summary>
        /// Does nothing for a null leaf or one not yet saved (ID 0). Otherwise a non-empty version
        /// is stored as given, and if removing "PDF " leaves a value from 1.4 to 1.7 it is also
        /// stored as CompiledPdfVersion. Example: "PDF 1.6" sets "1.6", while "PDF 1.3" or "2.0"
        /// leaves CompiledPdfVersion unchanged.
        /// </summary>
        private void SetApplicationVersion(ILeafObject leaf, string applicationVersion)
        {
            if (leaf == null || leaf.ID == 0)
            {
                return;
            }

            if (!string.IsNullOrEmpty(applicationVersion))
            {
                leaf.ApplicationVersion = applicationVersion ?? string.Empty;

                // Extracting pdf version number required for compiled region leafs
                var version = applicationVersion.Replace("PDF ", string.Empty);
                var rgx = new Regex("^1\\.[4-7]$");
                if (rgx.IsMatch(version))
                {
                    leaf.CompiledPdfVersion = version;
                }
            }
        }

        /// <summary>
        /// Runs only when both rendition keys are non-zero, they differ, and the leaf has a file
        /// object. Virtual links and bookmarks pointing at the old rendition are moved to the new
        /// one, and their destination names are updated. When specificOnly is set, the updates are
        /// limited to this leaf ID and a submission-scoped application key. Returns an empty
        /// message unless something changed, in which case it returns a warning.
        /// </summary>
        private ErrorMessage UpdateVlmForRenditionChangeForReplaceLeaf(ILeafObject leaf, long oldDmsRenditionKey, bool specificOnly)
        {
            var ret = new ErrorMessage();
            if (leaf.DmsRenditionKey != 0 && oldDmsRenditionKey != 0 && leaf.DmsRenditionKey != oldDmsRenditionKey)
            {
                var doc = leaf.FileObject;
                if (doc != null)
                {
                    bool changed = false;
                    var parentLeafNodeKey = specificOnly ? leaf.ID : 0;
                    var destAppKey = specificOnly ? string.Format("EXCTDXP\\SubmissionKey\\{0}", leaf.Submission.ID) : string.Empty;
                    var vcm = CreateVcmLink();
                    // The results are combined with a non-short-circuit | so that every update
                    // runs even after an earlier one has reported a change.
                    changed = changed | vcm.UpdateDocumentKey(oldDmsRenditionKey, leaf.DmsRenditionKey, parentLeafNodeKey, destAppKey);
                    // Within each pair, || makes the generic rename run only when the scoped
                    // rename reports no change.
                    changed = changed | (vcm.UpdateDestDocKeyName(oldDmsRenditionKey, leaf.DmsRenditionKey, doc.ReferencePath, parentLeafNodeKey, destAppKey) || vcm.UpdateDestDocKeyNameGeneric(oldDmsRenditionKey, leaf.DmsRenditionKey, doc.ReferencePath));
                    var vcmbMark = CreateVcmBookmark();
                    changed = changed | vcmbMark.UpdateDocumentKey(oldDmsRenditionKey, leaf.DmsRenditionKey, parentLeafNodeKey, destAppKey);
                    changed = changed | (vcmbMark.UpdateDestDocKeyName(oldDmsRenditionKey, leaf.DmsRenditionKey, doc.ReferencePath, parentLeafNodeKey, destAppKey) || vcmbMark.UpdateDestDocKeyNameGeneric(oldDmsRenditionKey, leaf.DmsRenditionKey, doc.ReferencePath));

                    if (changed)
                    {
                        ret.Message = "AutoRename.VirtualLinkBookmarkUpdated";
                        ret.Type = MessageType.Warning;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// The code is always saved as the remembered selection, even when it is "none", but it is
        /// applied to the leaf only for other values. Returns null when the leaf is not found.
        /// </summary>
        public async Task<ILeafObject> UpdateLanguageLeaf(long applicationKey, long leafNodeKey, string languageCode)
        {
            IEctdApplication app = await ApplicationLogic.Value.GetApplication(applicationKey);
            ILeafObject leafObject = app.GetLeaf(leafNodeKey);
            if (leafObject == null)
            {
                return null;
            }

            EctdFrameworkCommonLogic.SaveLanguageProperty(_VALUE_KEY, languageCode);
            if (languageCode != "none")
            {
                await EctdFrameworkCommonLogic.SetLanguageCode(leafObject, languageCode);
            }

            return leafObject;
        }

        /// <summary>
        /// Passes the EAEU properties to the framework helper for the leaf that was found; returns
        /// null when the leaf is not found.
        /// </summary>
        public async Task<ILeafObject> UpdateEAEULeaf(long applicationKey, long leafNodeKey, EAEUPropertyLeaf eaeuPropertyLeaf)
        {
            IEctdApplication app = await ApplicationLogic.Value.GetApplication(applicationKey);
            ILeafObject leafObject = app.GetLeaf(leafNodeKey);
            if (leafObject == null)
            {
                return null;
            }

            await EctdFrameworkCommonLogic.SetEAEULeaf(leafObject, eaeuPropertyLeaf);

            return leafObject;
        }

        /// <summary>
        /// For each ELNEREN referencing this leaf, placeholder study leaves that hold its content
        /// become normal leaves, and each one is saved and audited. Exceptions are swallowed so
        /// UpdateLeaf carries on with the rendition.
        /// </summary>
        private void UpdatePlaceholderElneren(ILeafObject leaf, ISubmission sub)
        {
            try
            {
                var stfs = this.ApplicationExplorerLogic.Value.GetElnerenByReferenceLeafID(sub, leaf.ID);
                // Only entries whose study leaf is still a PlaceholderElneren and that hold this
                // leaf's content are converted; other entries are left as they are.
                for (int i = 0; i <= stfs.Length - 1; i++)
                {
                    if (stfs[i].StudyLeaf.LeafType == LeafType.PlaceholderElneren && stfs[i].HasDocContent(leaf))
                    {
                        stfs[i].StudyLeaf.LeafType = LeafType.Leaf;
                        stfs[i].StudyLeaf.UpdateDb();
                        AuditTrailService.Value.AuditAsync(new TrsHistory(stfs[i].StudyLeaf.ID, 4, "AuditTrail.PlaceholderLeaf.ElnerenModified.1", stfs[i].StudyID));
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// After the base cleanup, the application reference and the rendition, link and bookmark
        /// factories are cleared; other injected properties are kept.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            TrsApplication = null;
            GetDmsRendition = null;
            CreateVcmLink = null;
            CreateVcmBookmark = null;
        }
    }
}

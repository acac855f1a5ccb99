#region using
using VELTATIA.TRS.Common.FirstDoc;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.ICH.Base.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using Unity;
using Unity;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Data.Interface;
using static VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Commands.IPrimarySubmissionLogic;
using VELTATIA.TRS.Common.Integration.Core.Model;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
using LogManager = log4net.LogManager;
#endregion

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
   /// <summary>
   /// Decides whether leaves or folders in a submission can be auto-titled, then renames them
   /// through the region or ICH auto-title module and collects the user messages.
   /// </summary>
   public class AutoTitle : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private ITrsApplication _trsApplication;
        private FrameworkCommon _frameworkCommonLogic;
        private EctdFrameworkCommon _ectdFrameworkCommonLogic;

        [Dependency]
        public Func<ITrsApplication> GetTrsApplication { get; set; }

        protected ITrsApplication TrsApplication
        {
            get
            {
                // The factory result is cached only when it is non-null. A null result is
                // requested again on the next access.
                if (_trsApplication == null && GetTrsApplication != null)
                {
                    _trsApplication = GetTrsApplication.Invoke();
                }
                return _trsApplication;
            }
        }

        [Dependency]
        public Func<FrameworkCommon> GetFrameworkCommonLogic { get; set; }

        protected FrameworkCommon FrameworkCommonLogic
        {
            get
            {
                if (_frameworkCommonLogic == null && GetFrameworkCommonLogic != null)
                {
                    _frameworkCommonLogic = GetFrameworkCommonLogic.Invoke();
                }
                return _frameworkCommonLogic;
            }
        }

        [Dependency]
        public Func<EctdFrameworkCommon> GetEctdFrameworkCommon { get; set; }

        protected EctdFrameworkCommon EctdFrameworkCommonLogic
        {
            get
            {
                if (_ectdFrameworkCommonLogic == null && GetEctdFrameworkCommon != null)
                {
                    _ectdFrameworkCommonLogic = GetEctdFrameworkCommon.Invoke();
                }
                return _ectdFrameworkCommonLogic;
            }
        }

        [Dependency]
        public Func<LeafPropertiesLogic> GetLeafPropertiesLogic { get; set; }

        public async Task<bool> IsEnabledLeafFolderView(IEctdApplication application, long leafKey)
        {
            ILeafObject leaf = null;
            bool result = false;
            try
            {
                leaf = application.GetLeaf(leafKey, null);
                // Lookup or check failures are logged and reported as false.
                result = IsAbleToAutoTitle(leaf);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return await Task.FromResult(result);
        }

        public async Task<RenameTitleResult> RunFolder(IEctdApplication application, string submissionNumber, long folderKey)
        {
            var result = new RenameTitleResult();
            // Convert.ToInt32 throws on a non-numeric number, and a null string becomes submission
            // 0.
            var submission = application.GetSubmission(Convert.ToInt32(submissionNumber));
            if (submission == null)
            {
                return result;
            }
            var folder = application.GetFolderObject(submission, folderKey);
            if (folder == null)
            {
                return result;
            }
            var leavesList = folder.Leaves as LeafObjectCollection;
            // An empty folder returns a blank result with no messages and ParentLeavesId left at
            // its default.
            if (leavesList != null && leavesList.Count != 0)
            {
                var autoRenameModule = GetAutoTitleModule(folder.Module, submission.Region, submission.Version, submission.IchVersion);
                result = Rename(leavesList, autoRenameModule);
                result.ParentLeavesId = folder.ID;
                autoRenameModule.Dispose();
            }
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Runs the leaves.
        /// </summary>
        /// <param name="leafKeys">The leaf keys.</param>
        public async Task<RenameTitleResult> RunLeaves(IEctdApplication application, IEnumerable<long> leafKeys)
        {
            var result = new RenameTitleResult();
            var leaves = new LeafObjectCollection();
            foreach (long leafkey in leafKeys)
            {
                ILeafObject leaf = null;
                try
                {
                    leaf = application.GetLeaf(leafkey, null);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                if (leaf != null)
                {
                    leaves.Add(leaf);
                }
            }
            if (leaves != null && leaves.Count != 0)
            {
                var leaf = leaves.GetFirst();
                if (leaf == null)
                {
                    return result;
                }
                // The whole batch uses the module, region and versions of the first leaf. The
                // returned parent ID is also taken from that leaf's folder.
                var autoRenameModule = GetAutoTitleModule(leaf.Module, leaf.Submission.Region, leaf.Submission.Version, leaf.Submission.IchVersion);
                result = Rename(leaves, autoRenameModule);
                result.ParentLeavesId = leaf.ParentFolder.ID;
                var leafPropertiesLogic = GetLeafPropertiesLogic.Invoke();
                leafPropertiesLogic.SelectedSubmission = leaf.Submission;
                // Only the first leaf's title, read after renaming, is written as the EAEU
                // regulatory document name.
                if (leafPropertiesLogic.EAEUProperties)
                {
                    var properties = new EAEUPropertyLeaf();
                    properties.RegDocName = leaf.Title;
                    await EctdFrameworkCommonLogic.SetEAEULeaf(leaf, properties);
                }
                autoRenameModule.Dispose();
            }
            return await Task.FromResult(result);
        }

        private IAutoTitleModule GetAutoTitleModule(Modules module, string region, string dtdVersion, string ichVersion)
        {
            // Every module except Regional goes to the ICH package, which is looked up by ICH
            // version only. Region and DTD version matter only for Regional.
            switch (module == Modules.Regional ? "REGIONAL" : "ICH")
            {
                case "REGIONAL":
                    var regionFramework = TrsApplication.FindRegionMefPackage(region, dtdVersion) as IClientMefPackage;
                    if (regionFramework == null)
                    {
                        // Returns null when the package or its DTD is missing, and callers receive
                        // that null.
                        return null;
                    }
                    var regionDtd = regionFramework.EctdRegionDtd;
                    if (regionDtd == null)
                    {
                        return null;
                    }
                    return regionDtd.AutoTitleLogic.Invoke();
                case "ICH":
                    var ichFramework = TrsApplication.FindIchMefPackage(ichVersion) as VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;
                    if (ichFramework == null)
                    {
                        return null;
                    }
                    return ichFramework.EctdIchDtd?.AutoTitleLogic.Invoke();
                default:
                    return null;
            }
        }


        /// <summary>
        /// if this function return false that means not support the auto title
        /// </summary>
        /// <param name="leaf"></param>
        /// <returns></returns>
        public bool IsAbleToAutoTitle(ILeafObject leaf)
        {
            if (leaf == null)
            {
                return false;
            }
            // Only leaves with status None qualify.
            if (leaf.LeafNodeStatus != LeafStatus.None)
            {
                return false;
            }
            // Only PDF, FirstDoc, CM and TIFF leaves qualify. Any other leaf type returns false
            // before the folder and submission checks run.
            if (leaf.LeafType != LeafType.Pdf && leaf.LeafType != LeafType.FirstDoc && leaf.LeafType != LeafType.CM && leaf.LeafType != LeafType.Tiff)
            {
                return false;
            }
            var folder = leaf.GetExtentionParentFolder();
            // The leaf's extension parent folder must have a non-empty AutoTitle value, or the
            // leaf cannot be auto-titled.
            if (folder == null || folder.AutoTitle == null || folder.AutoTitle == string.Empty)
            {
                return false;
            }
            if (leaf.Submission != null)
            {
                var regionMefPackage = (IClientMefPackage)TrsApplication.FindRegionMefPackage(leaf.Submission.Region, leaf.Submission.Version);
                var primaryLogic = regionMefPackage.EctdPrimarySubmissionLogic;
                // Comparing with "== false" means only an explicit false blocks the rename. A
                // missing primary-submission logic lets the leaf through.
                if (primaryLogic?.IsPrimarySubmission(leaf.Submission) == false)
                {
                    return false;
                }
            }
            return true;
        }

        private RenameTitleResult Rename(LeafObjectCollection leaves, IAutoTitleModule autoTitleModule)
        {
            var result = new RenameTitleResult();
            if (leaves == null || leaves.Count == 0)
            {
                return result;
            }
            int successCount = 0, errorCount = 0;
            string errorMsg = string.Empty;
            LeafObjectCollection modifyLeaf = new LeafObjectCollection();
            string guidelineName;
            string proposeName;
            bool isSameOriginal = false;
            bool invalidFileType = false;
            bool isInvalidStatus = false;
            // Each list starts with a "{0}" placeholder and then gets one leaf name per CRLF line.
            // For leaves "a" and "b" the text is "{0}a\r\nb\r\n".
            StringBuilder sameOriginalBuilder = new StringBuilder("{0}");
            StringBuilder fileTypeBuilder = new StringBuilder("{0}");
            StringBuilder leafStatedBuilder = new StringBuilder("{0}");
            FrameworkCommonLogic.GetMaxHrefLength(leaves.GetFirst().Submission.RegionalNodeGroup.Template.Name);
            IList<long> errorLeaves = new List<long>();
            foreach (ILeafObject leaf in leaves)
            {
                // The success flag stays true when no name is proposed or the proposal equals the
                // current title. Such leaves are reported as already named, not renamed.
                var success = true;
                if (!IsAbleToAutoTitle(leaf))
                {
                    leafStatedBuilder.Append(leaf.Name + "\r\n");
                    isInvalidStatus = true;
                    continue;
                }
                guidelineName = autoTitleModule.GetGuidelineName(leaf);
                if (guidelineName == null)
                {
                    fileTypeBuilder.Append(leaf.Name + "\r\n");
                    invalidFileType = true;
                    continue;
                }
                var oldTitle = leaf.Name;
                proposeName = autoTitleModule.GenerateProperName(leaf, guidelineName, oldTitle);
                if (proposeName != null && oldTitle != proposeName)
                {
                    success = false;
                    modifyLeaf.Add(leaf);
                }
                if (success)
                {
                    sameOriginalBuilder.Append(oldTitle + "\r\n");
                    isSameOriginal = true;
                    continue;
                }
                if (proposeName != null)
                {
                    var message = autoTitleModule.CheckNameOccupied(leaf, proposeName, leaves, ref errorLeaves);
                    if (message != string.Empty)
                    {
                        errorMsg += (++errorCount) + ") " + message;
                        // The first naming conflict stops the loop. Leaves renamed before it keep
                        // their new titles, and later leaves are neither renamed nor listed.
                        // Because of this break, errorCount never goes above 1.
                        break;
                    }
                    else
                    {
                        autoTitleModule.ChangeTitle(leaf, proposeName);
                        successCount++;
                    }
                }
            }
            if (isSameOriginal)
            {
                var renemaWarning = new RenameTitleMessage();
                renemaWarning.Title = TrsProducts.eCTD.ToString();
                renemaWarning.ResourceKey = "AutoTitle.LeavesAlreadyNamed";
                renemaWarning.Type = MessageType.Warning;
                // The already-named list is the only message whose text gets "<" and ">" replaced
                // with HTML entities; the invalid-type and invalid-status lists are passed on
                // unchanged.
                renemaWarning.Message = sameOriginalBuilder.ToString().Replace("<", "&lt;").Replace(">", "&gt;"); ;
                result.Messages.Add(renemaWarning);
            }
            if (invalidFileType)
            {
                var renameWarning = new RenameTitleMessage();
                renameWarning.Title = TrsProducts.eCTD.ToString();
                renameWarning.ResourceKey = "AutoTitle.LeavesWithInvalidFileType";
                renameWarning.Type = MessageType.Warning;
                renameWarning.Message = fileTypeBuilder.ToString();
                result.Messages.Add(renameWarning);
            }
            if (isInvalidStatus)
            {
                var renameWarning = new RenameTitleMessage();
                renameWarning.Title = TrsProducts.eCTD.ToString();
                renameWarning.ResourceKey = "AutoTitle.LeafWithInvalidStatus";
                renameWarning.Type = MessageType.Warning;
                renameWarning.Message = leafStatedBuilder.ToString();
                result.Messages.Add(renameWarning);
            }
            if (successCount > 0)
            {
                var renameMessage = new RenameTitleMessage();
                renameMessage.Title = TrsProducts.eCTD.ToString();
                // The Single or Multi resource key is chosen by count, and the count itself is
                // passed as the only parameter.
                if (successCount > 1)
                {
                    renameMessage.ResourceKey = "AutoTitle.Success.Multi";
                }
                else
                {
                    renameMessage.ResourceKey = "AutoTitle.Success.Single";
                }
                renameMessage.Type = MessageType.Success;
                renameMessage.Params.Add(successCount.ToString());
                renameMessage.Message = "{0}";
                result.Messages.Add(renameMessage);
            }
            if (errorMsg != string.Empty)
            {
                var renameMessage = new RenameTitleMessage();
                renameMessage.Title = TrsProducts.eCTD.ToString();
                renameMessage.ResourceKey = "AutoTitle.LeafInvalid";
                renameMessage.Message = "{0}" + errorMsg;
                renameMessage.Type = MessageType.Failed;
                result.Messages.Add(renameMessage);
                result.InvalidLeaves = errorLeaves;
            }
            return result;
        }

        private bool IsNodeOutdatedDtd(Modules module, string region, string dtdVersion, string ichVersion)
        {
            switch (module == Modules.Regional ? "REGIONAL" : "ICH")
            {
                case "REGIONAL":
                    // A region and version pair, or an ICH version, that has no entry counts as
                    // not outdated. The cast throws if the application is not the Win interface,
                    // and HasPrivilege turns that into false.
                    var submissionInfo = ((VELTATIA.TRS.Common.Package.Interface.ITrsApplication)TrsApplication).RegionDtdInfos.FirstOrDefault(x => x.RegionName == region && x.RegionDTDVersion == dtdVersion);
                    if (submissionInfo == null)
                    {
                        return false;
                    }
                    return submissionInfo.IsOutdatedDTD;
                case "ICH":
                    var ichDtd = TrsApplication.IchDtdInfos.FirstOrDefault(x => x.IchDTDVersion == ichVersion);
                    if (ichDtd == null)
                    {
                        return false;
                    }
                    return ichDtd.IsOutDateDtd;
                default:
                    return false;
            }
        }
        private bool HasPrivilegeOnModule(Modules module, IPrivileges priv)
        {
            bool hasPriv = (priv.GetPrivilege(AccessPrivileges.Insert) | priv.GetPrivilege(AccessPrivileges.Edit));
            switch (module)
            {
                case Modules.CoverSheet:
                    hasPriv &= priv.GetPrivilege(AccessPrivileges.ModuleCoverSheet);
                    break;

                case Modules.Lifecycle:
                    hasPriv &= priv.GetPrivilege(AccessPrivileges.ModuleLifecycle);
                    break;
                case Modules.SubmissionUnit:
                    hasPriv &= priv.GetPrivilege(AccessPrivileges.ModuleSubmissionUnit);
                    break;
                case Modules.Ich:
                    hasPriv &= priv.GetPrivilege(AccessPrivileges.ModuleICH);
                    break;

                case Modules.Regional:
                    hasPriv &= priv.GetPrivilege(AccessPrivileges.ModuleRegional);
                    break;
            }
            return hasPriv;
        }

        public bool HasPrivilege(IEctdApplication application, long submissionKey, EctdTreeNode selectedNode)
        {
            try
            {
                var submissionCollection = application.Submissions as SubmissionCollection;
                var selSub = submissionCollection.GetSubmission(submissionKey);
                if (selSub != null)
                {
                    // The primary-submission check uses the submission selected by key. Like the
                    // leaf check, it blocks only on an explicit false.
                    var regionMefPackage = (IClientMefPackage)TrsApplication.FindRegionMefPackage(selSub.Region, selSub.Version);
                    var primaryLogic = regionMefPackage.EctdPrimarySubmissionLogic;
                    if (primaryLogic?.IsPrimarySubmission(selSub) == false)
                    {
                        return false;
                    }
                }
                var privilege = selSub.Privileges;
                if (privilege == null)
                {
                    return false;
                }
                if (selectedNode == null)
                {
                    return false;
                }
                // The node's module is read from the leaf or the folder through its enum name. If
                // it cannot be parsed, or it belongs to an outdated schema, auto-titling is
                // disabled.
                if (!Enum.TryParse(selectedNode.IsLeaf ? selectedNode.LeafObject?.Module.ToString() : selectedNode.FolderObject?.Module.ToString(), out Modules modules) || IsNodeOutdatedDtd(modules, selSub.Region, selSub.Version, selSub.IchVersion))
                {
                    return false;
                }
                if (selectedNode.IsLeaf)
                {
                    // When the leaf belongs to another submission, both that submission and its
                    // privileges replace the selected one. This keeps the sequence-number check in
                    // IsEnableAutoRename matching.
                    if (selectedNode.LeafObject.Submission.ID != selSub.ID)
                    {
                        selSub = selectedNode.LeafObject.Submission;
                        privilege = selSub.Privileges;
                    }
                    if (selectedNode.LeafObject.LeafNodeStatus != LeafStatus.None)
                    {
                        return false;
                    }
                }
                else
                {
                    if (selectedNode.FolderObject == null)
                    {
                        return false;
                    }
                    if (selectedNode.FolderObject.FolderNodeStatus != FolderStatus.None)
                    {
                        return false;
                    }
                }
                return IsEnableAutoRename(selectedNode, privilege, selSub);
            }
            catch (Exception ex)
            {
                Log.Error("HasPrivilege throw an error: ", ex);
                return false;
            }
        }

        private bool GetModule(EctdTreeNode selectedNode, out Modules result)
        {
            bool hasResult = Enum.TryParse(selectedNode.IsLeaf ? selectedNode.LeafObject?.Module.ToString() : selectedNode.FolderObject?.Module.ToString(), out Modules modules);
            result = modules;
            return hasResult;
        }

        private bool IsEnableAutoRename(EctdTreeNode selNode, IPrivileges priv, ISubmission submission)
        {
            if (!GetModule(selNode, out Modules module))
            {
                return false;
            }
            // Insert or Edit is always required. For the five listed modules, the matching module
            // right is required as well; other modules need only Insert or Edit.
            bool hasPriv = (priv.GetPrivilege(AccessPrivileges.Insert) | priv.GetPrivilege(AccessPrivileges.Edit));

            switch (module)
            {
                case Modules.CoverSheet:
                    hasPriv &= priv.GetPrivilege(AccessPrivileges.ModuleCoverSheet);
                    break;

                case Modules.Lifecycle:
                    hasPriv &= priv.GetPrivilege(AccessPrivileges.ModuleLifecycle);
                    break;
                case Modules.SubmissionUnit:
                    hasPriv &= priv.GetPrivilege(AccessPrivileges.ModuleSubmissionUnit);
                    break;
                case Modules.Ich:
                    hasPriv &= priv.GetPrivilege(AccessPrivileges.ModuleICH);
                    break;

                case Modules.Regional:
                    hasPriv &= priv.GetPrivilege(AccessPrivileges.ModuleRegional);
                    break;
            }
            if (hasPriv)
            {
                if (selNode == null)
                {
                    return false;
                }
                else if (selNode.IsLeaf)
                {
                    if (selNode.LeafObject == null)
                    {
                        return false;
                    }
                    if (submission.SequenceNumber != selNode.LeafObject.Submission.SequenceNumber)
                    {
                        return false;
                    }
                    if (!IsAbleToAutoTitle(selNode.LeafObject))
                    {
                        return false;
                    }
                    if (submission != null)
                    {
                        var regionMefPackage = (IClientMefPackage)TrsApplication.FindRegionMefPackage(submission.Region, submission.Version);
                        var primaryLogic = regionMefPackage?.EctdPrimarySubmissionLogic;
                        if (primaryLogic?.IsPrimarySubmission(submission) == false)
                        {
                            return false;
                        }
                    }
                    return true;
                }
                else
                {
                    var folder = selNode.FolderObject;
                    bool isSupportAutoTitle = false;
                    // A folder is enabled if at least one of its leaves can be auto-titled, so a
                    // folder with no leaves is disabled.
                    foreach (ILeafObject leaf in folder.Leaves)
                    {
                        if (IsAbleToAutoTitle(leaf))
                        {
                            isSupportAutoTitle = true;
                            break;
                        }
                    }
                    return isSupportAutoTitle;
                }
            }
            else
            {
                return hasPriv;
            }
        }

        public void Dispose()
        {
            // Clears only the application and framework-common references and their factories.
            _trsApplication = null;
            GetTrsApplication = null;
            _frameworkCommonLogic = null;
            GetFrameworkCommonLogic = null;
        }
    }
}

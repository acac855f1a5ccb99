/*
 * Looks up eCTD folder objects for an application and turns them into a flat FolderObjectModel.
 * The application comes from the injected Application logic. A folder is found in one of two ways:
 * by walking the lifecycle folder tree from the root to the lifecycle folder whose versions carry
 * the folder node key, then picking the version for one submission; or by asking the
 * IEctdApplication directly. Folder paths come from the ICH framework logic of the DTD that
 * matches the folder's submission. The dependencies are Lazy and injected by Unity, so each one is
 * resolved the first time its Value is read.
 */
#region Imports

using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;

using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.eCTD.ICH.Base.Interface;
using VELTATIA.TRS.eCTD.ICH.Base.Logic;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using log4net;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using IClientIchDtd = VELTATIA.TRS.eCTD.ICH.Base.Interface.IClientIchDtd;
using IClientMefPackage = VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;
using LogManager = log4net.LogManager;


#endregion



namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{

    public class FolderObject : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Property

        /// <summary>
        /// Unity injects this property. GetIchDtd reads it to list the DTD infos and find MEF
        /// packages, and Dispose sets it to null.
        /// </summary>
        [Dependency]
        public Lazy<VELTATIA.TRS.Common.Package.Interface.ITrsApplication> TrsApplication { get; set; }

        [Dependency]
        public Lazy<Application> ApplicationLogic { get; set; }

        [Dependency]
        public Lazy<ApplicationExplorer> ApplicationExplorerLogic { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns null when no lifecycle folder holds the node key, or when none of that folder's
        /// versions belongs to submissionKey.
        /// </summary>
        public async Task<IFolderObject> GetCurrentFolderObjectByFolderKey(long applicationKey, long submissionKey, long folderNodeKey)
        {

            var app = await ApplicationLogic.Value.GetApplication(applicationKey);
            ILifeCycleFolder rootFolder = app.GetRootLifeCycle();
            
            // The search begins with the root's subfolders, so the root lifecycle folder itself is
            // never matched.
            ILifeCycleFolder targetLifeCycleFolder = GetLifeCycleFolderByFolderNodeKey(folderNodeKey, rootFolder);
            if (targetLifeCycleFolder == null) return await Task.FromResult<IFolderObject>(null);
            // If several versions share the submission ID, the first one in FolderVersions order
            // is returned.
            return await Task.FromResult<IFolderObject>((from x in targetLifeCycleFolder.FolderVersions.Cast<IFolderObject>()
                                                        where x.Submission.ID == submissionKey
                                                        select x).FirstOrDefault());
        }



        /// <summary>
        /// There is no submission filter here, unlike GetCurrentFolderObjectByFolderKey. The
        /// application's own GetFolderObject resolves the key on a thread-pool thread.
        /// </summary>
        public async Task<IFolderObject> GetFolderObjectByFolderKey(long applicationKey, long folderNodeKey)
        {

            var app = await ApplicationLogic.Value.GetApplication(applicationKey);

            IEctdApplication ectdApp = app;


            return await Task.Run(() => ectdApp.GetFolderObject(ectdApp, folderNodeKey));
        }



        public async Task<string> GetFolderPath(long applicationKey, long folderNodeKey)
        {
            IFolderObject folderObject = null;

            var app = await ApplicationLogic.Value.GetApplication(applicationKey);

            IEctdApplication ectdApp = app;
            folderObject = null;
            folderObject = await Task.Run(() => ectdApp.GetFolderObject(ectdApp, folderNodeKey));

            // The null-conditional gives null when no ICH framework logic is found for the
            // submission's ICH version.
            return GetICHFrameworkCommonLogic(folderObject.Submission)?.ResetFolderPathForProducts(folderObject);
        }


        /// <summary>
        /// A null folder gives a null model. Otherwise the copy runs on a thread-pool thread.
        /// </summary>
        public async Task<FolderObjectModel> ToModel(IFolderObject folderObject)
        {

            if (folderObject == null)
            {
                return null;
            }

            return await Task.Run(() =>
            {
                FolderObjectModel folderObjectModel = new FolderObjectModel();

                //设置节点的NodeGroupKey
                folderObjectModel.NodeGroupKey = folderObject.NodeGroupKey;
                //设置节点的SubmissionKey
                if (folderObject.NodeGroup != null)
                {

                    // When NodeGroup is null, SubmissionKey and NodeGroup keep their default
                    // values.
                    folderObjectModel.SubmissionKey = folderObject.NodeGroup.OwnerSubmission.ID;

                    // init child nodeGroup
                    Models.NodeGroup nodeGroup = new Models.NodeGroup();
                    nodeGroup.Id = folderObject.NodeGroup.ID;
                    nodeGroup.SortOrder = folderObject.NodeGroup.SortOrder;
                    nodeGroup.FirstChildSortOrder = folderObject.NodeGroup.FirstChildSortOrder;
                    nodeGroup.LastChildSortOrder = folderObject.NodeGroup.LastChildSortOrder;
                    folderObjectModel.NodeGroup = nodeGroup;
                }

                folderObjectModel.ID = folderObject.ID;
                folderObjectModel.TemplateNodeID = folderObject.TemplateNodeID;
                folderObjectModel.Title = folderObject.Title;
                // Enum values are stored as their names through ToString.
                folderObjectModel.FolderNodeStatus = folderObject.FolderNodeStatus.ToString();
                folderObjectModel.ExtendedTitle = folderObject.ExtendedTitle;
                folderObjectModel.FullTitle = folderObject.FullTitle;
                folderObjectModel.Name = folderObject.Name;
                folderObjectModel.OriginalTitle = folderObject.OriginalTitle;
                folderObjectModel.FolderType = folderObject.FolderType.ToString();
                folderObjectModel.Module = folderObject.Module.ToString();
                folderObjectModel.CanHaveLeaf = folderObject.CanHaveLeaf;
                folderObjectModel.CanHaveElneren = folderObject.CanHaveElneren;
                folderObjectModel.CanHaveNodeExtension = folderObject.CanHaveNodeExtension;
                folderObjectModel.CanHaveLabel = folderObject.CanHaveLabel;
                folderObjectModel.Za32 = folderObject.IsZA32RNodeExtensionFolder;
                folderObjectModel.LeafPath = folderObject.LeafPath;
                folderObjectModel.AlternateTitle = folderObject.AlternateTitle;
                folderObjectModel.OriginalTitle = folderObject.OriginalTitle;
                if (folderObject.NodeGroup != null)
                {
                    // The metadata-name check needs the owning submission's region type and
                    // version. It only runs when there is a NodeGroup, and otherwise the flag
                    // keeps its default.
                    folderObjectModel.IsValidMetadataFolderName = folderObject.HasMetadataFolderName(folderObject.NodeGroup.OwnerSubmission.RegionType, folderObject.NodeGroup.OwnerSubmission.RegionVersion);
                }
                folderObjectModel.IsSpecialParam = folderObject.IsSpecialParam();
                // ParentID is 0 when the folder has no parent.
                folderObjectModel.ParentID = folderObject.ParentFolder != null ? folderObject.ParentFolder.ID : 0;
                
                return folderObjectModel;
            });

        }

        private FrameworkCommon GetICHFrameworkCommonLogic(ISubmission submission)
        {
            // The as-cast gives null for any DTD that is not a ClientIchDtd, and the method then
            // returns null.
            ClientIchDtd clientIchDtd = this.GetIchDtd(submission.IchVersion) as ClientIchDtd;
            return clientIchDtd?.ICHFrameworkCommonLogic;
        }

        private IClientIchDtd GetIchDtd(string ichDtdVersion)
        {
            // An empty version falls back to the first DTD info, in IchDtdInfos order, that is not
            // marked outdated. If every DTD is outdated, the version stays null.
            if (string.IsNullOrEmpty(ichDtdVersion))
            {
                ichDtdVersion = TrsApplication.Value.IchDtdInfos
                                    .Where(t => !t.IsOutDateDtd)
                                    .FirstOrDefault()?.IchDTDVersion;
            }

            // Returns null when no package is found or the package is not an IClientMefPackage.
            return (TrsApplication.Value.FindIchMefPackage(ichDtdVersion) as IClientMefPackage)?.EctdIchDtd;
        }


        /// <summary>
        /// The search is depth-first over the subfolders and collects matches into a list. The
        /// result is the first match in pre-order, or null when nothing matched.
        /// </summary>
        public ILifeCycleFolder GetLifeCycleFolderByFolderNodeKey(long folderNodeKey, ILifeCycleFolder lifeCycleFolder)
        {
            ArrayList targetLifeCycleFolder = new ArrayList();
            foreach (ILifeCycleFolder tempLifeCycleFolder in lifeCycleFolder.SubFolders)
            {
                GetLifeCycleFolderByFolderNodeKey(folderNodeKey, tempLifeCycleFolder, targetLifeCycleFolder);
            }
            return ((targetLifeCycleFolder.Count > 0) ? (targetLifeCycleFolder[0] as ILifeCycleFolder) : null);
        }

        private void GetLifeCycleFolderByFolderNodeKey(long folderNodeKey, ILifeCycleFolder lifeCycleFolder, ArrayList targetLifeCycleFolder)
        {
            // A folder matches when any of its versions has a data model with this FolderNodeKey.
            // The subfolders of a matching folder are not searched, but its siblings still are, so
            // the list can hold more than one match.
            if (((from x in (lifeCycleFolder.FolderVersions as FolderObjectCollection).ToArray()
                  where x.DataModel.FolderNodeKey == folderNodeKey
                  select x)).FirstOrDefault() != null)
            {
                targetLifeCycleFolder.Add(lifeCycleFolder);
                return;
            }
            foreach (ILifeCycleFolder tempLifeCycleFolder in lifeCycleFolder.SubFolders)
            {
                GetLifeCycleFolderByFolderNodeKey(folderNodeKey, tempLifeCycleFolder, targetLifeCycleFolder);
            }
        }

        /// <summary>
        /// 清空资源
        /// </summary>
        public void Dispose()
        {

            // Only TrsApplication is released; the other Lazy dependencies stay referenced.
            TrsApplication = null;

        }
        #endregion
    }
}

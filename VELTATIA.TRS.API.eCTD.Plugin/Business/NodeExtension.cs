using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Logic;
using VELTATIA.TRS.Common.ELNEREN.Package.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using log4net;
using System.Reflection;
using Unity;
using Unity;
using VELTATIA.TRS.Common.Data.Interface;
using System.IO;
using System.Linq;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Package.Interface;
using System.Collections;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Domain;
using MetaDataCollection = VELTATIA.TRS.Common.Core.Logic.MetaDataCollection;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class NodeExtension : IDisposable
    {
        [Dependency]
        public Func<IEctdApplication> GetEctdApplicationFunc { get; set; }

        [Dependency]
        public Func<ITrsApplication> GetTrsApplicationFunc { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelperFunc { get; set; }

        [Dependency]
        public Func<IFileObject> GetFileObjectService { get; set; }

        [Dependency]
        public Func<DmsDocumentHelper> GetDmsDocumentHelper { get; set; }

        [Dependency]
        public Lazy<ApplicationExplorer> GetApplicationExplorer { get; set; }

        [Dependency]
        public Lazy<Application> GetApplicationFunc { get; set; }

        [Dependency]
        public Func<FolderObject> GetFolderObject { get; set; }

        [Dependency]
        public Lazy<EctdFrameworkCommon> GetEctdFrameworkCommonFunc { get; set; }

        [Dependency]
        public Func<IConfig> CreateConfig { get; set; }

        [Dependency]
        public Func<EctdDragDrop> GetEctdDragDrop { get; set; }

        private EctdDragDrop _ectdDragDrop;
        protected EctdDragDrop EctdDragDrop
        {
            get
            {
                if (_ectdDragDrop == null && GetEctdDragDrop != null)
                {
                    _ectdDragDrop = GetEctdDragDrop();
                }
                return _ectdDragDrop;
            }
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private ApplicationExplorerLogic LogicElnerenInstance(ISubmission selectedSubmission, string elnerenVersion)
        {
            ApplicationExplorerLogic appExplorerLogic = null;
            var elnerenPackage = GetTrsApplicationFunc().FindElnerenMefPackage(elnerenVersion) as VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage;
            if (elnerenPackage != null)
            {
                appExplorerLogic = (elnerenPackage.EctdElnerenDtd as ClientElnerenDtd)?.ELNERENApplicationExplorerLogic();
            }
            else
            {
                Log.Error("Target ELNEREN MEF Package not found!");
            }

            return appExplorerLogic;
        }

        public async Task<bool> AddNodeExtension(NodeExtensionViewModel model)
        {
            bool isSuccess = false;
            try
            {
                ITrsApplication trsApplicationLogic = GetTrsApplicationFunc.Invoke();
                IServiceHelper serviceHelperLogic = GetServiceHelperFunc.Invoke();

                var app = await GetApplicationFunc.Value.GetApplication(model.ApplicationID);
                var sub = app.Submissions.Cast<ISubmission>().Where(x => x.ID == model.SubmissionID).FirstOrDefault();
                var parentFolder = app.GetFolderObject(sub, model.ParentFolderID);
                if (parentFolder == null)
                {
                    return false;
                }

                double sortOrder = 0;
                if (parentFolder.NodeGroup.NodeGroups != null)
                {
                    foreach (INodeGroup group in parentFolder.NodeGroup.NodeGroups)
                    {
                        if (group.ParentTemplateNodeID == parentFolder.TemplateNodeID &&
                            group.IsNodeExtension &&
                            group.SortOrder > sortOrder)
                        {
                            sortOrder = group.SortOrder;
                        }
                    }
                }

                foreach (ILeafObject leaf in parentFolder.Leaves)
                {
                    if (leaf.SortOrder > sortOrder)
                    {
                        sortOrder = leaf.SortOrder;
                    }
                }

                INodeGroup newNodeExtension = null;
                sortOrder = ++sortOrder;
                if (parentFolder.Module == Modules.eCTD)
                {
                    VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage package = trsApplicationLogic.FindRegionMefPackage(parentFolder.Submission.RegionType, parentFolder.Submission.RegionVersion) as VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
                    if (package != null)
                    {
                        newNodeExtension = package.AddNodeExtensionCommandLogic.CreateNodeGroupNodeExtension(parentFolder, model.Param, model.Title, model.FolderName, parentFolder.LeafPath, model.AsSubFolder, sortOrder);
                    }
                }
                else
                {
                    VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage package = trsApplicationLogic.FindIchMefPackage(parentFolder.Submission.IchVersion) as VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;
                    if (package != null)
                    {
                        newNodeExtension = package.AddNodeExtensionCommandLogic.CreateNodeGroupNodeExtension(parentFolder, model.Param, model.Title, model.FolderName, parentFolder.LeafPath, model.AsSubFolder, sortOrder);
                    }
                }

                string fileName = model.FolderName == string.Empty ? string.Format("'{0}'", model.Title) : string.Format("'{0}'/'{1}'", model.Title, model.FolderName);

                serviceHelperLogic.AuditTrailService.AuditAsync(new TrsHistory(parentFolder.ID, (int)AuditTrailActionType.Create, "AuditTrail.Folder.NodeExtensionCreated.2", new string[] { fileName, parentFolder.FullTitle }));
                ((NodeGroupCollection)newNodeExtension.ParentGroup.NodeGroups).Add(newNodeExtension);
                newNodeExtension.ParentGroup.RefreshRelation();

                var currentEctdNode = GetApplicationExplorer.Value.GetEctdNode(model.ApplicationID, model.SubmissionID, model.ParentFolderID, false);
                if (currentEctdNode.Tag is ILifeCycleFolder)
                {
                    ((ILifeCycleFolder)currentEctdNode.Tag).Refresh();
                }

                trsApplicationLogic = null;
                serviceHelperLogic = null;
                isSuccess = true;

            }

            catch (Exception exception)
            {
                Log.Error("AddNodeExtension throw exception", exception);
                throw;
            }

            return await Task.FromResult(isSuccess);
        }

        public async Task<string> RemoveInvalidXMLCharacters(NodeExtensionViewModel model)
        {
            string validString = string.Empty;
            try
            {
                validString = GetFileObjectService.Invoke().RemoveInvalidXMLCharacters(model.Title, 512);
            }

            catch (Exception exception)
            {
                Log.Error("RemoveInvalidXMLCharacters throw exception", exception);
                throw;
            }

            return await Task.FromResult(validString);
        }

        public async Task<string> FormatFolderName(NodeExtensionViewModel model)
        {
            string validString = string.Empty;
            try
            {
                validString = GetDmsDocumentHelper.Invoke().FormatTitle(model.FolderName, 64, false);
            }

            catch (Exception exception)
            {
                Log.Error("FormatFolderName throw exception", exception);
                throw;
            }

            return await Task.FromResult(validString);
        }

        public async Task<bool> IsFolderAlreadyExisted(long applicationID, long submissionID, long folderID, string folderName)
        {
            bool bFound = false;
            try
            {
                var app = await GetApplicationFunc.Value.GetApplication(applicationID);
                var sub = app.Submissions.Cast<ISubmission>().Where(x => x.ID == submissionID).FirstOrDefault();
                var currentEctdFolder = app.GetFolderObject(sub, folderID);
                var subFolders = currentEctdFolder.SubFolders;
                IMetaData metaDataIsNodeExtension = null;
                IMetaData metaDataTitle = null;
                IMetaData metaDataFolderName = null;

                foreach (IFolderObject folderObj in subFolders)
                {
                    metaDataIsNodeExtension = ((MetaDataCollection)folderObj.NodeGroup.Properties).GetMetaData("IsSubFolder");
                    metaDataTitle = ((MetaDataCollection)folderObj.NodeGroup.Properties).GetMetaData("Title");
                    metaDataFolderName = ((MetaDataCollection)folderObj.NodeGroup.Properties).GetMetaData("FolderName");

                    if (folderObj.ID != currentEctdFolder.ID)
                    {
                        if (metaDataIsNodeExtension != null)
                        {
                            if (folderName == metaDataFolderName.Value)
                            {
                                bFound = true;
                            }
                        }

                        else if (metaDataTitle != null && folderName == metaDataTitle.Value)
                        {
                            bFound = true;
                        }

                        if (bFound)
                        {
                            break;
                        }
                    }
                }
            }

            catch (Exception exception)
            {
                Log.Error("IsFolderAlreadyExisted throw exception", exception);
                throw;
            }

            return await Task.FromResult(bFound);
        }

        public async Task<(bool, string)> AddNodeExtensionAsSibling(NodeExtensionViewModel model)
        {
            bool result = false;
            string errorCode = string.Empty;
            try
            {
                ITrsApplication trsApplicationLogic = GetTrsApplicationFunc.Invoke();
                IServiceHelper serviceHelperLogic = GetServiceHelperFunc.Invoke();

                IEctdApplication app = await GetApplicationFunc.Value.GetApplication(model.ApplicationID);
                ISubmission sub = app.Submissions.Cast<ISubmission>().Where(x => x.ID == model.SubmissionID).FirstOrDefault();
                IFolderObject selectedFolder = app.GetFolderObject(sub, model.ParentFolderID);
                var selectedEctdNode = GetApplicationExplorer.Value.GetEctdNode(model.ApplicationID, model.SubmissionID, model.ParentFolderID, false);
                IFolderObject parentFolder = selectedFolder.ParentFolder;
                if (parentFolder == null)
                {
                    return await Task.FromResult((false, "NodeExtension.ParentFolderNotFound"));
                }

                double selectedNodeExtensionSortOrder = selectedFolder.NodeGroup.SortOrder;
                bool insertBefore = model.InsertBefore;
                bool insertAfter = model.InsertAfter;

                INodeGroup newNodeExtension = null;
                IFolderObject parentParentFolder = null;
                EctdTreeNode parentNode = null;
                double sortOrder = 0;

                List<EctdTreeNode> allSiblings = selectedEctdNode.ParentNode.Nodes.Where(node => node.IsCurrentSubmission).ToList();
                int selectedNodeIdx = allSiblings.IndexOf(selectedEctdNode);
                if (insertAfter)
                {
                    if (selectedNodeIdx == allSiblings.Count - 1)
                    {
                        sortOrder = selectedEctdNode.FolderObject.NodeGroup.SortOrder + 1;
                        parentNode = selectedEctdNode;
                    }
                    else
                    {
                        parentNode = allSiblings[selectedNodeIdx + 1];
                    }
                }
                else
                {
                    if (selectedNodeIdx == 0)
                    {
                        sortOrder = selectedFolder.NodeGroup.SortOrder / 2;
                        parentNode = selectedEctdNode;
                    }
                    else
                    {
                        parentNode = allSiblings[selectedNodeIdx - 1];
                    }
                }

                if (parentNode == null)
                {
                    return await Task.FromResult((false, "NodeExtension.NoNextOrPreviousNodeFound"));
                }

                if (sortOrder == 0)
                {
                    parentParentFolder = parentNode.FolderObject;
                    if (parentParentFolder == null)
                    {
                        sortOrder = parentNode.LeafObject.SortOrder;
                    }
                    else
                    {
                        sortOrder = parentParentFolder.NodeGroup.SortOrder;
                    }

                    sortOrder = (sortOrder + selectedNodeExtensionSortOrder) / 2;
                }

                if (selectedFolder.Module == Modules.eCTD)
                {
                    VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage package = trsApplicationLogic.FindRegionMefPackage(parentFolder.Submission.RegionType, parentFolder.Submission.RegionVersion) as VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
                    if (package != null)
                    {
                        if (package.EctdTemplate?.GetNodeExtensionTemplate() == null)
                        {
                            return await Task.FromResult((result, "NodeExtension.NodeGroupTemplateNotFound"));
                        }
                        newNodeExtension = package.AddNodeExtensionCommandLogic.CreateNodeGroupNodeExtension(parentFolder, model.Param, model.Title, model.FolderName, parentFolder.LeafPath, model.AsSubFolder, sortOrder);
                    }
                }
                else
                {
                    VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage package = trsApplicationLogic.FindIchMefPackage(parentFolder.Submission.IchVersion) as VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;
                    if (package != null)
                    {
                        if (package.EctdTemplate?.GetNodeExtensionTemplate() == null)
                        {
                            return await Task.FromResult((result, "NodeExtension.NodeGroupTemplateNotFound"));
                        }

                        newNodeExtension = package.AddNodeExtensionCommandLogic.CreateNodeGroupNodeExtension(parentFolder, model.Param, model.Title, model.FolderName, parentFolder.LeafPath, model.AsSubFolder, sortOrder);
                    }
                }

                string fileName = model.FolderName == string.Empty ? string.Format("'{0}'", model.Title) : string.Format("'{0}'/'{1}'", model.Title, model.FolderName);

                serviceHelperLogic.AuditTrailService.Audit(new TrsHistory(parentFolder.ID, (int)AuditTrailActionType.Create, "AuditTrail.Folder.NodeExtensionCreated.2", new string[] { fileName, parentFolder.FullTitle }));
                ((NodeGroupCollection)newNodeExtension.ParentGroup.NodeGroups).Add(newNodeExtension);
                newNodeExtension.ParentGroup.RefreshRelation();

                if (selectedEctdNode.ParentNode.Tag is ILifeCycleFolder)
                {
                    ((ILifeCycleFolder)selectedEctdNode.ParentNode.Tag).Refresh();
                }

                trsApplicationLogic = null;
                serviceHelperLogic = null;
                result = true;
            }
            catch (Exception exception)
            {
                Log.Error("AddNodeExtensionAsSibling throw exception", exception);
                throw;
            }

            return await Task.FromResult((result, errorCode));
        }

        public async Task<(bool, string)> EditNodeExtension(NodeExtensionViewModel model)
        {
            bool result = false;
            ITrsApplication trsApplicationLogic = GetTrsApplicationFunc.Invoke();
            IServiceHelper serviceHelperLogic = GetServiceHelperFunc.Invoke();
            Application application = GetApplicationFunc.Value;
            ApplicationExplorer applicationExplorerLogic = GetApplicationExplorer.Value;
            EctdFrameworkCommon frameworkCommonLogic = GetEctdFrameworkCommonFunc.Value;
            try
            {
                IEctdApplication app = await application.GetApplication(model.ApplicationID);
                ISubmission sub = app.Submissions.Cast<ISubmission>().Where(x => x.ID == model.SubmissionID).FirstOrDefault();
                IFolderObject selectedFolder = app.GetFolderObject(sub, model.ParentFolderID);
                var selectedEctdNode = applicationExplorerLogic.GetEctdNode(model.ApplicationID, model.SubmissionID, model.ParentFolderID, false);

                if (selectedFolder == null)
                {
                    return await Task.FromResult((false, ""));
                }

                string currentValue = string.Empty;
                string newFolderName = model.FolderName;
                string title = model.Title;
                bool asSubFolder = model.AsSubFolder;
                bool isFolderNameChanged = model.IsFolderNameChanged;

                INodeGroup nodeGroup = selectedFolder.NodeGroup;
                if (nodeGroup == null)
                {
                    return await Task.FromResult((false, "Edit.NodeExtension.NodeGroupRequired"));
                }

                bool isSuccess = false;
                if (selectedFolder.Module == Modules.eCTD)
                {
                    VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage package = trsApplicationLogic.FindRegionMefPackage(selectedFolder.Submission.RegionType, selectedFolder.Submission.RegionVersion) as VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
                    if (package != null)
                    {
                        isSuccess = package.EditNodeExtensionCommandLogic.EditNodeExtension(sub, selectedFolder, selectedFolder.NodeGroup, title, model.FolderName, model.Param, asSubFolder, isFolderNameChanged);
                    }
                }
                else
                {
                    VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage package = trsApplicationLogic.FindIchMefPackage(selectedFolder.Submission.IchVersion) as VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;
                    if (package != null)
                    {
                        isSuccess = package.EditNodeExtensionCommandLogic.EditNodeExtension(sub, selectedFolder, selectedFolder.NodeGroup, title, model.FolderName, model.Param, asSubFolder, isFolderNameChanged);
                    }
                }

                if (!string.Equals(selectedFolder.FullTitle, title))
                {
                    VELTATIA.TRS.Common.Core.Logic.FolderObject selectedFolderObject = selectedFolder as VELTATIA.TRS.Common.Core.Logic.FolderObject;
                    if (selectedFolderObject != null)
                    {
                        selectedFolderObject.FullTitle = title;
                    }
                }

                if (isSuccess && isFolderNameChanged)
                {
                    selectedEctdNode.Text = model.Title;
                    string fileName = string.Empty;
                    string href = string.Empty;
                    string docRefHref = string.Empty;

                    foreach (ILeafObject leaf in selectedFolder.Leaves)
                    {
                        if (leaf.LeafType != LeafType.StforBackLink)
                        {
                            href = leaf.HRef;
                            fileName = Path.GetFileName(href);
                            if (leaf.IsPlaceholder)
                            {
                                leaf.PrepareHref((leaf.ParentFolder.LeafPath + "/" + fileName), false);
                            }
                            else if (ValidToUpdateHref(leaf))
                            {
                                leaf.PrepareHref(fileName, false);
                                leaf.HRef = leaf.xlinkHref;

                                docRefHref = frameworkCommonLogic.ResetHrefForProducts(leaf);
                                leaf.HRef = docRefHref == string.Empty ? leaf.HRef : docRefHref;

                                docRefHref = GetDocContentHref(leaf, fileName, sub);
                                leaf.HRef = leaf.HRef.Replace(leaf.HRef, leaf.GetNewHref(docRefHref));

                                EctdDragDrop.MoveFileToHref(leaf, href);
                                EctdDragDrop.MoveCompiledFileToHref(leaf, href);

                                if (leaf.FileObject != null)
                                {
                                    leaf.FileObject.UpdateDb();
                                }

                                leaf.UpdateDb();
                                serviceHelperLogic.AuditTrailService.AuditAsync(new TrsHistory(leaf.ID, (int)AuditTrailActionType.Edit, "AuditTrail.Leaf.Modified.3", new string[] { "XLink:Href", "Href: " + href, "Href: " + leaf.HRef }));
                                leaf.UpdateHrefOfReferenceLeafs();
                            }
                        }
                    }
                }

                nodeGroup.ParentGroup.RefreshRelation();

                if (selectedEctdNode.ParentNode.Tag is ILifeCycleFolder)
                {
                    ((ILifeCycleFolder)selectedEctdNode.ParentNode.Tag).Refresh();
                }

                result = true;
            }
            catch (Exception exception)
            {
                Log.Error("EditNodeExtension throw exception", exception);
                throw;
            }

            finally
            {
                trsApplicationLogic = null;
                serviceHelperLogic = null;
                application = null;
            }

            return await Task.FromResult((result, ""));
        }

        private bool ValidToUpdateHref(ILeafObject leaf)
        {
            EctdFrameworkCommon frameworkCommonLogic = GetEctdFrameworkCommonFunc.Value;
            ApplicationExplorer applicationExplorerLogic = GetApplicationExplorer.Value;
            try
            {
                ILeafObject docContentLeaf = frameworkCommonLogic.DocContentInElneren(leaf, false);
                if (docContentLeaf == null)
                {
                    return true;
                }
                else
                {
                    var stfs = applicationExplorerLogic.GetElnerenByReferenceLeafID(leaf.Submission, leaf.ID);
                    foreach (IElneren elneren in stfs)
                    {
                        if (elneren.StudyLeaf.ParentFolder == leaf.ParentFolder && !StringHelper.IsNullOrEmpty(docContentLeaf.FileTag, true) && CreateConfig().ConfigExists("ELNEREN Folder Mapping", docContentLeaf.FileTag))
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error("ValidToUpdateHref throw exception", exception);
                throw;
            }

            finally
            {
                frameworkCommonLogic = null;
                applicationExplorerLogic = null;
            }

            return true;
        }

        private string GetDocContentHref(ILeafObject leaf, string fileName, ISubmission sub)
        {
            ApplicationExplorer applicationExplorerLogic = GetApplicationExplorer.Value;
            try
            {
                string linkOfDocContent = leaf.HRef;
                string leafPath = leaf.ParentFolder.LeafPath;

                if (leaf.LeafType == LeafType.Elneren) // if StudyLeaf (ELNEREN) do nothing
                {
                    return linkOfDocContent;
                }

                if (leaf.LeafType == LeafType.Report)
                {
                    return linkOfDocContent;
                }

                var stfs = applicationExplorerLogic.GetElnerenByReferenceLeafID(sub, leaf.ID);
                IMetaData metaDataIsNodeExtension = ((MetaDataCollection)leaf.ParentFolder.NodeGroup.Properties).GetMetaData("IsSubFolder");
                if (metaDataIsNodeExtension != null)
                {
                    leafPath = ((MetaDataCollection)leaf.ParentFolder.NodeGroup.Properties).GetMetaData("LeafPath").Value;
                }

                bool hrefIsUpdated = false;
                for (int i = 0; i <= stfs.Length - 1; i++)
                {
                    if (stfs[i].StudyLeaf.LeafType == LeafType.Elneren) //retrieve elneren leaf children nodes
                    {
                        foreach (ILeafObject leafNode in stfs[i].NodeGroup.RootFolder.GetLeafNodes(true))
                        {
                            if (leafNode.ReferenceLeaf != null && leafNode.ReferenceLeaf.ID == leaf.ID)
                            {
                                linkOfDocContent = Path.Combine(leafPath, stfs[i].StudyID);
                                if (!StringHelper.IsNullOrEmpty(leafNode.SiteId, true))
                                {
                                    linkOfDocContent = Path.Combine(linkOfDocContent, leafNode.SiteId);
                                }

                                linkOfDocContent = Path.Combine(linkOfDocContent, fileName);
                                hrefIsUpdated = true;
                                break;
                            }
                        }

                        if (hrefIsUpdated)
                        {
                            break;
                        }
                    }
                }

                return linkOfDocContent;
            }

            catch (Exception exp)
            {
                Log.Error("GetDocContentHref throw exception", exp);
                throw exp;
            }

            finally
            {
                applicationExplorerLogic = null;
            }
        }

        public async Task<NodeExtensionViewModel> GetNodeExtensionInfo(long appID, long subID, long selectedFolderID)
        {
            Application application = GetApplicationFunc.Value;
            try
            {
                NodeExtensionViewModel nodeExtension = new NodeExtensionViewModel();
                IEctdApplication app = await application.GetApplication(appID);
                ISubmission subm = app.Submissions.Cast<ISubmission>().Where(x => x.ID == subID).FirstOrDefault();
                IFolderObject selFolder = app.GetFolderObject(subm, selectedFolderID);
                
                nodeExtension.Title = ((MetaDataCollection)selFolder.NodeGroup.Properties).GetMetaData("Title").Value;
                nodeExtension.FolderName = ((MetaDataCollection)selFolder.NodeGroup.Properties).GetMetaDataValue("FolderName");
                nodeExtension.Param = selFolder.GetSpecialParam();

                IMetaData metaDataIsSubMainFolder = ((MetaDataCollection)selFolder.NodeGroup.Properties).GetMetaData("IsSubFolder");
                if (metaDataIsSubMainFolder == null)
                {
                    nodeExtension.AsSubFolder = false;
                }
                else
                {
                    nodeExtension.AsSubFolder = true;
                }

                return await Task.FromResult(nodeExtension);
            }

            catch (Exception exception)
            {
                Log.Error("GetNodeExtensionInfo throw exception", exception);
                throw (exception);
            }

            finally
            {
                application = null;
            }
        }

        public async Task<(bool, string)> DeleteNodeExtension(NodeExtensionViewModel model)
        {
            try
            {
                ITrsApplication trsApplicationLogic = GetTrsApplicationFunc.Invoke();
                IServiceHelper serviceHelperLogic = GetServiceHelperFunc.Invoke();
                string errorCode = string.Empty;
                IEctdApplication app = await GetApplicationFunc.Value.GetApplication(model.ApplicationID);
                ISubmission subm = app.Submissions.Cast<ISubmission>().Where(x => x.ID == model.SubmissionID).FirstOrDefault();
                IFolderObject selFolder = app.GetFolderObject(subm, model.SelectedFolderID);
                var selEctdNode = GetApplicationExplorer.Value.GetEctdNode(model.ApplicationID, model.SubmissionID, model.SelectedFolderID, false);
                if (selFolder == null || selEctdNode == null)
                {
                    errorCode = "NodeExtension.SelectedFolder.NotFound";
                    return await Task.FromResult((false, errorCode));
                }

                if (GetTotalLeaves(selFolder) > 0)
                {
                    errorCode = "Delete.NodeExtension.CannotDelete";
                    return await Task.FromResult((false, errorCode));
                }

                string fileName = string.Format("{0}/{1}", ((MetaDataCollection)selFolder.NodeGroup.Properties).GetMetaDataValue("Title"), ((MetaDataCollection)selFolder.NodeGroup.Properties).GetMetaDataValue("FolderName"));

                RemoveNodeBelowParent(selFolder);
                if (selEctdNode.FolderObject != selFolder && selEctdNode.FolderObject.ID == selFolder.ID)
                {
                    RemoveNodeBelowParent(selEctdNode.FolderObject);
                }
                selFolder.NodeGroup.DeleteDb();
                serviceHelperLogic.AuditTrailService.AuditAsync(new TrsHistory(selFolder.ParentFolder.ID, (int)AuditTrailActionType.Create, "AuditTrail.Folder.NodeExtensionRemoved.2", new string[] { fileName, selFolder.ParentFolder.FullTitle }));
                selFolder.ParentFolder.NodeGroup.RefreshRelation();

                if (selEctdNode.ParentNode.Tag is ILifeCycleFolder)
                {
                    ((ILifeCycleFolder)selEctdNode.ParentNode.Tag).Refresh();
                }

                return await Task.FromResult((true, string.Empty));
            }

            catch (Exception exception)
            {
                Log.Error("DeleteNodeExtension throw exception", exception);
                throw exception;
            }
        }

        internal static void RemoveNodeBelowParent(IFolderObject folder)
        {
            var list = folder.ParentFolder.NodeGroup.NodeGroups as NodeGroupCollection;
            if (list != null)
            {
                list.Remove(folder.NodeGroup);
                folder.ParentFolder.NodeGroup.NodeGroups = list;
            }
        }

        private int GetTotalLeaves(IFolderObject folder)
        {
            int totalLeaves = 0;
            foreach (IFolderObject subFolder in folder.SubFolders)
            {
                totalLeaves += GetTotalLeaves(subFolder);
            }

            totalLeaves += folder.GetLeafNodes().Count;

            return totalLeaves;
        }

        private int CountValidNode(IList<EctdTreeNode> selectedNodes)
        {
            int selectedNodeCount = -1;
            foreach (EctdTreeNode selectedNode in selectedNodes)
            {
                if (selectedNode.FolderObject != null)
                {
                    selectedNodeCount++;
                }
                else { break; }
            }

            return selectedNodeCount;
        }

        public async Task<bool> CheckNodeExtensionIsRequired(long applicationKey, long submissionKey)
        {
            IEctdApplication app = await GetApplicationFunc.Value.GetApplication(applicationKey);
            ISubmission subm = app.Submissions.Cast<ISubmission>().Where(x => x.ID == submissionKey).FirstOrDefault();
            return await Task.FromResult(GetEctdFrameworkCommonFunc.Value.IsNodeExtensionRequired(subm.RegionConfiguration));
        }

        public async Task<bool> InheritNodeExtension(long appKey, long currentSubKey, long parentFolderId, long targetNodeKey, bool isLeaf)
        {
            bool hasNodeExtension = false;
            try
            {
                IEctdApplication app = await GetApplicationFunc.Value.GetApplication(appKey);
                ISubmission subm = app.Submissions.Cast<ISubmission>().Where(x => x.ID == currentSubKey).FirstOrDefault();
                IFolderObject targetFolder = null;
                if (isLeaf)
                {
                    ILeafObject leaf = app.GetLeaf(targetNodeKey, null);
                    hasNodeExtension = GetEctdFrameworkCommonFunc.Value.CreateNodeExtensions(leaf, true, out targetFolder, subm);
                }
                else
                {
                    targetFolder = app.GetFolderObject(app, targetNodeKey);
                    hasNodeExtension = GetEctdFrameworkCommonFunc.Value.InheritNodeExtensions(subm, targetFolder);
                }

                if (hasNodeExtension)
                {
                    app.GetFolderObject(app, parentFolderId).NodeGroup.RefreshRelation();
                    var currentEctdNode = GetApplicationExplorer.Value.GetEctdNode(appKey, currentSubKey, parentFolderId, false);
                    if (currentEctdNode?.Tag is ILifeCycleFolder)
                    {
                        ILifeCycleFolder root = app.GetRootLifeCycle();
                        ILifeCycleFolder lifeCycleFolder = GetFolderObject().GetLifeCycleFolderByFolderNodeKey(parentFolderId, root);
                        currentEctdNode.Tag = lifeCycleFolder;
                    }
                }
            }

            catch (Exception exception)
            {
                Log.Error("InheritNodeExtension throw exception", exception);
                throw exception;
            }

            return await Task.FromResult(hasNodeExtension);
        }

        public void Dispose()
        {
            GetEctdApplicationFunc = null;
            GetApplicationExplorer = null;
            GetApplicationFunc = null;
            GetDmsDocumentHelper = null;
            GetFileObjectService = null;
            GetServiceHelperFunc = null;
            GetTrsApplicationFunc = null;
        }
    }
}

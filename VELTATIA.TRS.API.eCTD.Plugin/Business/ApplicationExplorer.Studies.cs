using VELTATIA.TRS.API.Core.Enums;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Configuration.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.API.Core.Services;
using Unity;
using log4net;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Logic;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using VELTATIA.TRS.eCTD.ICH.Base.Logic;
using System.Collections;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using Newtonsoft.Json;
using VELTATIA.TRS.Common.Package.Interface;
using Microsoft.Extensions.Localization;
using VELTATIA.TRS.Common.Logging.Timer;
using System.IO;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
using Path = VELTATIA.TRS.Common.Win.IO.Path;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business;

/// <summary>
/// the model for eCTD that cabable to communication with client application
/// </summary>
public partial class ApplicationExplorer : IDisposable
{
    /// <summary>
    /// Add ELNEREN to active submission
    /// </summary>
    /// <param name="mainLeaf"></param>
    public void AddStudy(ISubmission sub, IEctdApplication ectdApp, IFolderObject folderObject,
        IStudyFile studyFile, ILeafObject mainLeaf, double studySortOrder, Hashtable ectdMappings, bool isPlaceHolderleaf,
        bool applyAttrMapToPlaceHolderleaf, Hashtable _ectdMappings, out ErrorMessage msg)
    {
        var setDefaultElnerenName = new ConvertHelper().ToBoolean(System.Configuration.ConfigurationManager.AppSettings["SetDefaultElnerenName"]);
        var folder = folderObject.GetCurrentFolder(sub);
        IElneren elneren;
        string studyID, studyTitle;

        studyID = studyTitle = string.Empty;
        msg = null;
        var elnerenLogic = LogicElnerenInstance(sub);
        var mappingLogic = elnerenLogic.MappingLogic;
        mappingLogic.BypassICHNamingChecking = !mainLeaf.EnableIchNamingCheck;
        mappingLogic.IgnoreUnderscores = mainLeaf.IgnoreUnderscores;
        mappingLogic.ConfigCollection = mainLeaf.EctdConfigs;
        if (ectdMappings != null && ectdMappings.Count > 0)
        {
            studyID = mappingLogic.StudyID(ectdMappings);
            studyTitle = mappingLogic.StudyTitle(ectdMappings);
        }
        // Check if there is a case when EctdFileInfo not available in DB yet.
        // NOTE: Its only work based on filename and specified module save in db.
        if (FrameworkCommonLogic.DocContentInElneren(mainLeaf, false) != null)
        {
            return;
        }
        // A study ID from the mappings takes priority over the one on the study file.
        studyID = studyID == string.Empty ? studyFile.StudyID : studyID;
        // Without a study ID, or further on when the region needs no ELNEREN, only the mapped
        // attributes are applied; placeholder leaves are skipped unless mapping to them is
        // enabled.
        if (studyID == string.Empty)
        {
            if ((!isPlaceHolderleaf || applyAttrMapToPlaceHolderleaf) &&
                mappingLogic.UpdateFileWithMappedValues(ref mainLeaf, _ectdMappings, EctdDragDrop.Value.MoveFileToHref))
            {
                mainLeaf.UpdateDb();
            }
            return;
        }
        if (!FrameworkCommonLogic.IsELNERENRequired(mainLeaf.Submission.RegionConfiguration))
        {
            if ((!isPlaceHolderleaf || applyAttrMapToPlaceHolderleaf) &&
                mappingLogic.UpdateFileWithMappedValues(ref mainLeaf, _ectdMappings, EctdDragDrop.Value.MoveFileToHref))
            {
                mainLeaf.UpdateDb();
            }
            return;
        }

        ILeafObject studyLeaf= null, newStudyLeaf = null;
        // Folder-scoped lookup comes first only when duplicate STFs are allowed; otherwise, or
        // when it finds nothing, the application-wide latest leaf is used.
        if (elnerenLogic.ElnerenFrameworkCommonLogic.IsDuplicateSTFsAllowed())
        {
            studyLeaf = this.GetStudyLeaf(folder, studyID, sub, ectdApp);
        }
        if (studyLeaf == null)
        {
            studyLeaf = this.GetStudyLeaf(studyID, sub, ectdApp);
        }
        IConfig localStfsetting = GetConfig.Value.GetConfig("ELNERENContents", "Carry Contents For ELNEREN");
        IElneren originalElneren = null;
        if (localStfsetting != null && StringHelper.Equals(localStfsetting.StringValue, "true", true, true, true) &&
            studyLeaf != null)
        {
            originalElneren = elnerenLogic.GetElneren(studyLeaf);
        }
        // A new study leaf is created when none exists or when the found one belongs to an earlier
        // sequence; a leaf from the same sequence is reused as is.
        if (studyLeaf == null || studyLeaf.Submission.SequenceNumber < sub.SequenceNumber)
        {
            newStudyLeaf = elnerenLogic.CreateStudyLeaf();
            newStudyLeaf.LeafType = LeafType.UsFdaAnnotatedCrf;
            EctdTreeNode node = null;
            if (studyLeaf != null)
            {
                node = this.GetEctdNode(ectdApp.ID, sub.ID, studyLeaf.ID, false);
                if (node != null)
                {
                    var lcFolderObject = node.ParentNode.Tag as ILifeCycleFolder;
                    // A leaf already deleted or replaced in its life cycle cannot be the target of
                    // a Replace, so it is dropped and a fresh ELNEREN is created in the current folder
                    // instead.
                    if (lcFolderObject.HasDeleteInLifeCycle(studyLeaf) || lcFolderObject.HasLifeCycleReplaceOrDelete(sub, studyLeaf, false))
                    {
                        studyLeaf = null;
                    }
                }
            }
            if (studyLeaf != null)
            {
                var currentFolder = FrameworkCommonLogic.GetValidCurrentFolder(sub, studyLeaf);
                if (currentFolder == null)
                {
                    if (node == null)
                    {
                        node = this.GetEctdNode(ectdApp.ID, sub.ID, studyLeaf.ID, false);
                    }
                    FrameworkCommonLogic.CreateNodeExtensions(node.LeafObject, true, out currentFolder, sub);
                }
                // No valid folder to append to, or the old leaf is only a folder-type ELNEREN, so a
                // fresh ELNEREN is built in the drop folder rather than replacing the old one.
                if (currentFolder == null || studyLeaf.LeafType == LeafType.ElnerenFolder)
                {
                    elneren = elnerenLogic.CreateElneren(folder, studyID, studyTitle, false);
                    if (elneren == null)
                    {
                        return;
                    }
                    newStudyLeaf.Name = elnerenLogic.GetDefaultElnerenTitle(ref elneren, setDefaultElnerenName);
                    newStudyLeaf.Description = elneren.Title;
                    newStudyLeaf.ParentFolder = folder;
                    newStudyLeaf.SortOrder = studySortOrder;
                    newStudyLeaf.NodeGroupKey = elneren.ID;
                    var fileName = Path.GetFileName(newStudyLeaf.HRef);
                    newStudyLeaf.PrepareHref(fileName);
                    newStudyLeaf.HRef = newStudyLeaf.xlinkHref;
                }
                else
                {
                    // create the elneren leaf in the valid current folder
                    // copy contents of the elneren from latest elneren in the list
                    elneren = elnerenLogic.CreateElneren(currentFolder, studyID, studyTitle, false);
                    if (elneren == null)
                    {
                        return;
                    }

                    newStudyLeaf.Name = elnerenLogic.GetDefaultElnerenTitle(ref elneren, setDefaultElnerenName);
                    newStudyLeaf.Description = elneren.Title;

                    var latestElneren = elnerenLogic.GetElneren(studyLeaf);
                    elneren.Title = latestElneren.Title;
                    // Name and description are overwritten with the previous leaf's name so the
                    // Replace keeps the same title; the defaults set just above only serve to
                    // initialise elneren.
                    newStudyLeaf.Name = newStudyLeaf.Description = studyLeaf.Name;
                    // Replace plus ModifiedFile and LifeCycleOrigin tie the new leaf into the old
                    // leaf's life cycle.
                    newStudyLeaf.Operation = Operation.Replace;
                    newStudyLeaf.ModifiedFile = studyLeaf.LeafIdPath;
                    newStudyLeaf.LifeCycleOrigin = studyLeaf.LifeCycleOrigin;

                    newStudyLeaf.ParentFolder = currentFolder;
                    newStudyLeaf.SortOrder = studySortOrder;
                    newStudyLeaf.NodeGroupKey = elneren.ID;

                    newStudyLeaf.PrepareHref(string.Empty);
                    newStudyLeaf.HRef = newStudyLeaf.xlinkHref;

                    // An information message is raised only when the ELNEREN lands in a folder other
                    // than the one the document was dropped into; its presence later triggers the
                    // append audit entry.
                    if (folderObject.LeafPath != currentFolder.LeafPath)
                    {
                        msg = new ErrorMessage
                        {
                            Message = "Information.STFwasAppened",
                            Params = new List<string> { currentFolder.LeafPath, currentFolder.FullTitle },
                            Type = MessageType.Information
                        };
                    }
                    // Categories are carried over from the prior ELNEREN only when the "Carry Contents
                    // For ELNEREN" setting is true and a prior ELNEREN was read before the leaf was
                    // replaced.
                    if (localStfsetting != null && originalElneren != null && StringHelper.Equals(localStfsetting.StringValue, "true", true, true, true))
                    {
                        var template = elnerenLogic.GetElnerenCategoryTemplate();
                        elneren.CloneCategories(originalElneren, template);
                    }
                }
            }
            else
            {
                elneren = elnerenLogic.CreateElneren(folder, studyID, studyTitle, false);
                if (elneren == null)
                {
                    return;
                }
                newStudyLeaf.Name = elnerenLogic.GetDefaultElnerenTitle(ref elneren, setDefaultElnerenName);
                newStudyLeaf.Description = elneren.Title;
                newStudyLeaf.ParentFolder = folder;
                newStudyLeaf.SortOrder = studySortOrder;
                newStudyLeaf.NodeGroupKey = elneren.ID;
                var fileName = Path.GetFileName(newStudyLeaf.HRef);
                newStudyLeaf.PrepareHref(fileName);
                newStudyLeaf.HRef = newStudyLeaf.xlinkHref;
            }
            newStudyLeaf.InsertDb();
            using (var timer = LogTimerFactory.DMSTimer(Log,
                $"AuditTrailService.AuditAsync - AuditTrail.Leaf.ElnerenCreated.1 (AddStudy) - elneren.StudyID: {elneren.StudyID}"))
            {
                AuditTrailService.AuditAsync(new TrsHistory(newStudyLeaf.ID, EntityValue.Leaf,
                    "AuditTrail.Leaf.ElnerenCreated.1", new[] { elneren.StudyID }));
            }
            folderObject.InsertLeaf(newStudyLeaf);
            // Adds the new leaf to a freshly built collection that is not kept, so later lookups
            // still rely on the database.
            OnElnerenCreated(newStudyLeaf, elneren.StudyID, sub, ectdApp);
            studyLeaf = newStudyLeaf;
        }
        // From here studyLeaf is either the reused leaf or the one just created, so an ELNEREN is
        // always looked up for it.
        elneren = elnerenLogic.GetElneren(studyLeaf);
        elneren.IsDefaultTitleRequired = setDefaultElnerenName;

        if (mappingLogic.UpdateFileWithMappedValues(elneren, ref mainLeaf, ectdMappings, ref studyFile, EctdDragDrop.Value.MoveFileToHref))
        {
            mainLeaf.UpdateDb();
            elneren.StudyLeaf.UpdateDb();
        }

        // The document is moved under the ELNEREN category path only when it sits in the same template
        // folder as the study leaf; folder leaves are never moved.
        if (folder.TemplateNodeID == studyLeaf.ParentFolder.TemplateNodeID &&
            mainLeaf.LeafType != LeafType.Folder)
        {
            var category = elneren.ResolveFolderMapping(elneren, studyFile.FileTag, studyFile.SiteID).ToLower();
            var fileName = Path.GetFileName(mainLeaf.HRef);
            // The file name is cut to 64 characters under the same ICH naming and underscore rules
            // as the leaf.
            fileName = new DmsDocumentHelper().FormatTitle(fileName, 64, true, mainLeaf.IgnoreUnderscores, mainLeaf.EctdConfigs as ConfigCollection, mainLeaf.EnableIchNamingCheck);
            category = Path.Combine(category, fileName);
            var oldFileName = mainLeaf.HRef;
            // Hrefs use forward slashes, so Windows separators from Path.Combine are converted.
            category = category.Replace('\\', '/');
          mainLeaf.HRef = category;
            this.EctdDragDrop.Value.MoveFileToHref(mainLeaf, oldFileName);
            mainLeaf.FileObject.UpdateDb();
            mainLeaf.UpdateDb();
        }

        elneren.AddDocContent(mainLeaf.ID, mainLeaf.Name, studyFile.FileTag, studyFile.SiteID);
        // Once a document is attached, a folder-type ELNEREN leaf is turned into a regular ELNEREN leaf
        // and saved.
        if (elneren.StudyLeaf != null && elneren.StudyLeaf.LeafType == LeafType.ElnerenFolder)
        {
            elneren.StudyLeaf.LeafType = LeafType.UsFdaAnnotatedCrf;
            elneren.StudyLeaf.UpdateDb();
        }
        // msg is set only in the replace branch, so newStudyLeaf is non-null here.
        if (msg != null)
        {
            var fileName = Path.GetFileName(newStudyLeaf.HRef);
            using var timer = LogTimerFactory.DMSTimer(Log,
                $"AuditTrailService.AuditAsync - AuditTrail.Leaf.LifeCycle.Append.3 (AddStudy) - leaf.Name: {((INamedObject)newStudyLeaf).Name}");
            AuditTrailService.AuditAsync(new TrsHistory(((IIdObject)newStudyLeaf).ID, EntityValue.Leaf, "AuditTrail.LifeCycle.Append.3", new[] { ((INamedObject)newStudyLeaf).Name, newStudyLeaf.LeafID, fileName }));
        }
    }

    /// <summary>
    /// Adds the document of a study folder's file (the leaf studyFileModel.Id, put in folder ParentID) to its
    /// study through AddStudy: the ELNEREN of the file's study id is found or created and the document becomes
    /// its content. Returns AddStudy's message (the ELNEREN was appended elsewhere), else null.
    /// </summary>
    public async Task<ErrorMessage> AddStudyFolderNew(Models.ElnerenContentViewModel studyFileModel, StudyFileFormat studyFileFormat, System.Threading.CancellationToken token)
    {
        var ectdApp = await GetApplication(studyFileModel.ApplicationID);
        var sub = ectdApp?.GetSubmissionBySubmissionKey(studyFileModel.SubmissionID);
        var folder = sub == null ? null : ectdApp.GetFolderObject(ectdApp, studyFileModel.ParentID);
        var mainLeaf = folder == null ? null : ectdApp.GetLeaf(studyFileModel.Id);
        if (mainLeaf == null || token.IsCancellationRequested)
            return null;
        IStudyFile studyFile;
        using (var elnerenLogic = GetELNERENFunc())
        {
            studyFile = elnerenLogic.CreateStudyFileWithFormat(studyFileModel, studyFileFormat);
        }
        AddStudy(sub, ectdApp, folder, studyFile, mainLeaf, studyFileModel.SortOrder, new Hashtable(), false, false, new Hashtable(), out ErrorMessage msg);
        return msg;
    }

    public VELTATIA.TRS.Common.Core.Interface.ILeafObject GetStudyLeaf(IFolderObject folder, string studyId,
        ISubmission submission, IEctdApplication application)
    {
        foreach (ILeafObject leaf in GetStudyLeafCollectionByStudyID(studyId, submission, application))
        {
            if (leaf.Submission.ID == submission.ID)
            {
                if (folder != null)
                {
                    // With a folder given, only a leaf in that exact folder of the same submission
                    // counts; without one, the first leaf of the same submission is returned.
                    if (leaf.FolderNodeKey != folder.ID) continue;
                    return leaf;
                }
                return leaf;
            }
        }

        return null;
    }

    public ILeafObject GetStudyLeaf(string studyID, ISubmission submission, IEctdApplication application)
    {
        var leafcollection = GetStudyLeafCollectionByStudyID(studyID, submission, application);
        ILeafObject latestLeaf = null;
        foreach (ILeafObject leafObject in leafcollection)
        {
            // Keeps the leaf with the highest sequence number that is not above the given
            // submission's, so later sequences never win; returns null when the collection is
            // empty or all are later.
            if (latestLeaf == null || latestLeaf.Submission.SequenceNumber < leafObject.Submission.SequenceNumber)
            {
                if (leafObject.Submission.SequenceNumber <= submission.SequenceNumber)
                {
                    latestLeaf = leafObject;
                }
            }
        }
        return latestLeaf;
    }

    public LeafObjectCollection GetStudyLeafCollectionByStudyID(string studyID, ISubmission submission, IEctdApplication application)
    {
        LeafObjectCollection leafObjects = new LeafObjectCollection();
        var logic = GetApplicationExplorerLogic(submission.Region, submission.Version);
        var keyValues = logic.GetLeafandFolderKeyCollection(studyID, submission.Application.ID);
        // Each pair is folder key to leaf key; the folder's tree node is loaded on demand and
        // searched for the matching leaf.
        foreach (KeyValuePair<long, long> keyValue in keyValues)
        {
            var leafKey = keyValue.Value;
            var folderKey = keyValue.Key;
            var viewLcFolder = GetLCFolderByFolderID(folderKey, submission, application);
            var lcTreeNode = GetTreeNodeFromLCFolderObject(viewLcFolder, submission, application);
            if (lcTreeNode != null)
            {
                if (lcTreeNode != null && !lcTreeNode.ChildInitialized())
                {
                    GetApplicationControllerService.Value.LoadFolder(lcTreeNode, true, false);
                }
                foreach (EctdTreeNode node in lcTreeNode.Nodes)
                {
                    if (node.LeafObject != null)
                    {
                        if (node.LeafObject.ID == leafKey)
                        {
                            leafObjects.Add(node.LeafObject);
                            break;
                        }
                    }
                }
            }
        }

        return leafObjects;
    }

    public EctdTreeNode GetTreeNodeFromLCFolderObject(ILifeCycleFolder viewLcFolder, ISubmission submission, IEctdApplication application)
    {
        if (viewLcFolder == null)
        {
            return null;
        }
        IFolderObject folderObject = viewLcFolder.GetCurrentFolder(submission);
        if (folderObject == null)
        {
            // Falls back to the folder with no submission when the submission has no current
            // folder.
            folderObject = viewLcFolder.GetCurrentFolder(null);
            if (folderObject == null)
            {
                return null;
            }
        }
        return GetEctdNode(application.ID, submission.ID, folderObject.ID, false);
    }

    public ILifeCycleFolder GetLCFolderByFolderID(long folderID, ISubmission submission, IEctdApplication application)
    {
        var rootLifeCycle = application.GetRootLifeCycle();
        var appExplorerLogic = GetApplicationExplorerLogic(submission.Region, submission.Version);
        return appExplorerLogic.GetLCFolderByFolderID(rootLifeCycle, folderID);
    }

    public void OnElnerenCreated(ILeafObject leaf, string studyID, ISubmission submission, IEctdApplication application)
    {
        GetStudyLeafCollectionByStudyID(studyID, submission, application).Add(leaf);
    }

    /// <summary>
    /// Check file existence in folder.
    /// </summary>
    /// <returns></returns>
    public bool FileExistsInFolder(IFolderObject folder, string fileName)
    {
        VELTATIA.TRS.eCTD.Region.Core.Base.Logic.ApplicationExplorerLogic logic;
        logic = LogicRegionalInstance(folder.Submission);
        bool ret = logic.FileExistsInFolder(fileName, folder, folder.Submission);
        if (!ret)
        {
            // When the regional check finds nothing, M3 is also checked through the ICH logic and
            // M4 and M5 through the ELNEREN logic against the folder hrefs.
            switch (folder.Module)
            {
                case Modules.M3:
                    {
                        FolderObjectCollection folders;
                        folders = logic.GetFolders(folder.Module, folder.LeafPath, folder.Submission);
                        ret = this.LogicIchInstance(folder.Submission).FileExistInFolder(folder.GetCurrentFolder(folder.Submission), folders, fileName);
                        break;
                    }
                case Modules.M5:
                case Modules.M4:
                    {
                        var arFolderHref = logic.GetFolderXlinkHrefs(folder.GetCurrentFolder(folder.Submission));
                        ret = LogicElnerenInstance(folder.Submission).FileExistsInFolder(folder, folder.Submission, arFolderHref, fileName);
                    }
                    break;
            }
        }
        return ret;
    }

    /// <summary>
    /// Add suffix to file name
    /// </summary>
    /// <returns></returns>
    public string AddSuffixToFileName(IFolderObject folder, string fileName, int maxLength)
    {
        VELTATIA.TRS.eCTD.Region.Core.Base.Logic.ApplicationExplorerLogic logic;
        logic = LogicRegionalInstance(folder.Submission);
        // Throws when the name has no dot, as LastIndexOf returns -1.
        string extn = fileName.Substring(fileName.LastIndexOf("."));
        fileName = logic.RecentlyAddedFileName(folder, fileName, maxLength, folder.Submission);
        int extnLength = 4;
        if (extn != null && extn.Length > 0)
        {
            extnLength = extn.Length;
        }
        // Reads the three digits before the extension as the current suffix; when they do not
        // parse, TryParse leaves 0, so the suffix becomes 1.
        string upperpart = fileName.Substring(0, maxLength - extnLength);
        string lastThree = upperpart.Substring(upperpart.Length - 3, 3);
        int sufFix = -1;
        Int32.TryParse(lastThree, out sufFix);
        sufFix = sufFix == -1 ? 1 : sufFix + 1;
        // Keeps maxLength minus 4 minus the extension, then adds "-" and a three-digit suffix;
        // with maxLength 64 and ".pdf", 56 characters plus "-002.pdf" give 64.
        fileName = string.Format("{0}-{1}{2}", fileName.Substring(0, maxLength - 4 - extnLength), sufFix.ToString("000"), extn);
        return fileName;
    }

    /// <summary>
    /// Get leaf map for reference leafid like xml file
    /// </summary>
    public LeafObjectCollection GetLeafCollectionByReferenceLeafID(ISubmission sub, long leafid)
    {
        DataSet dataSet = this.LeafObjectInstance(sub, Business.ApplicationExplorer.RegionType.Regional).GetReferenceLeafNodes(leafid, sub?.ID ?? 0);
        LeafObjectCollection leafObjects = new LeafObjectCollection();
        foreach (DataRow row in dataSet.Tables[0].Rows)
        {
            var leafkey = Convert.ToInt64(row[0]);
            var folderKey = Convert.ToInt64(row[1]);
            var viewLcFolder = this.GetLCFolderByFolderID(folderKey, sub, sub.Application);
            var lcTreeNode = this.GetTreeNodeFromLCFolderObject(viewLcFolder, sub, sub.Application);
            if (lcTreeNode != null)
            {
                foreach (EctdTreeNode node in lcTreeNode.Nodes)
                {
                    if (node.LeafObject != null)
                    {
                        if (node.LeafObject.ID == leafkey)
                        {
                            leafObjects.Add(node.LeafObject);
                            break;
                        }
                    }
                }
            }
        }
        return leafObjects;
    }

    public IElneren[] GetElnerenByReferenceLeafID(ISubmission sub, long leafid)
    {
        var lstf = new List<IElneren>();
        foreach (ILeafObject leaf in GetLeafCollectionByReferenceLeafID(sub, leafid))
        {
            var elnerenLogic = LogicElnerenInstance(sub);
            var elneren = elnerenLogic.GetElneren(leaf);
            // An ELNEREN whose root folder has ID 0 is reloaded from the leaf of the full application.
            if (elneren.NodeGroup?.RootFolder?.ID == 0)
            {
                var appLeaf = GetApplication(leaf.Submission.Application.ID, true).Result.GetLeaf(leaf.ID);
                elneren = elnerenLogic.GetElneren(appLeaf);
            }
            lstf.Add(elneren);
        }
        return lstf.ToArray();
    }

    public ConfigCollection GetEctdConfiguration()
    {
        return GetConfig.Value.GetConfigList(IgnoreUnderscoreForFiles) as ConfigCollection;
    }

    public async Task<bool> AreNodesValidToRemove(ISubmission submission, IEnumerable<long> nodeKeys, bool checkConcurrent, bool throwErrorException)
    {
        var primarySubmissionLogic = (TrsApplication.Value.FindRegionMefPackage(submission.Region, submission.Version) as IClientMefPackage)?.EctdPrimarySubmissionLogic;
        // Nodes can be removed only from a primary submission when the region defines that logic;
        // any missing node or failed check makes the whole set invalid.
        if (primarySubmissionLogic != null && !primarySubmissionLogic.IsPrimarySubmission(submission))
        {
            return await Task.FromResult(false);
        }

        foreach (long node in nodeKeys)
        {
            var ectdNode = GetEctdNode(submission.Application.ID, submission.ID, node, false);
            if (ectdNode == null)
            {
                return await Task.FromResult(false);
            }

            if (!FrameworkCommonLogic.IsNodeValidToRemove(submission, ectdNode, checkConcurrent, throwErrorException))
            {
                return await Task.FromResult(false);
            }
        }
        return true;
    }

    public DmsFolder CopyFolder(ISubmission selectedSubmission, string fullPath)
    {
        return LogicRegionalInstance(selectedSubmission).CopyFolder(fullPath);
    }

    public DmsFolder CreateMetadataFolders(ISubmission selectedSubmission, DmsFolder copyFolder, IFolderObject targetFolder, ILeafObject leafObject, Operation operation)
    {
        return LogicIchInstance(selectedSubmission).CreateMetadataFolders(copyFolder, targetFolder, leafObject, operation, selectedSubmission, false);
    }

    /// <summary>
    /// Creates the metadata folders of the leaf's output location in the given copy folder (the
    /// submission's own copy folder when none is given); the full path of the folder the leaf's file
    /// goes to, or null when the leaf or the copy folder is not found.
    /// </summary>
    public Task<string> CreateMetadataFolders(Models.CreateMetadataFolderRequestModel model)
    {
        var leaf = GetEctdNode(model.ApplicationKey, model.SubmissionKey, model.LeafKey)?.LeafObject;
        if (leaf == null)
        {
            return Task.FromResult<string>(null);
        }
        var submission = leaf.Submission;
        var copyFolder = CopyFolder(submission, string.IsNullOrEmpty(model.CopyFolder) ? GetCopyFolder(leaf, submission) : model.CopyFolder);
        var folder = copyFolder == null ? null : CreateMetadataFolders(submission, copyFolder, leaf.ParentFolder, leaf, leaf.Operation);
        return Task.FromResult(folder?.FullPath);
    }

    public bool FileExistsInOutputFolder(ISubmission submision, string newFileName, DmsFolder copyFolder)
    {
        return LogicRegionalInstance(submision).FileExistsInOutputFolder(newFileName, copyFolder);
    }

    public DmsFile CopyFilesToDestination(ISubmission submission, DmsFolder destinationLocation, DmsContent srcContent, string fileName, string fileContentType)
    {
        return LogicRegionalInstance(submission).CopyFilesToDestination(destinationLocation, srcContent, fileName, fileContentType);
    }

    public IEnumerable<string> GetCountries(ISubmission submission)
    {
        var indications = new List<string>();
        if (submission == null)
        {
            return indications;
        }
        var applicationLogic = LogicRegionalInstance(submission);
        // RootNode contains all groups TOC information.
        // looping through each root nodes, retrieve all regional nodes
        foreach (INodeGroup tocNode in submission.RootNodeGroup.NodeGroups)
        {
            // Only REGIONAL groups hold country information.
            if (!string.Equals(tocNode.Template.Category, "REGIONAL", System.StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            foreach (INodeGroup ttNode in tocNode.NodeGroups)
            {
                string tocTemplateID = string.Empty;
                string regionInfoTag = string.Empty;
                // retrieve top level regional templeteid
                applicationLogic.SetTemplateandCountry(ref tocTemplateID, ref regionInfoTag);
                // Regions that give no template ID or property tag add no countries.
                if (!string.IsNullOrEmpty(tocTemplateID) && !string.IsNullOrEmpty(regionInfoTag))
                {
                    // from template id retrieve the nodegroups;
                    foreach (INodeGroup node in ttNode.FindChildrenByTemplateNodeID(tocTemplateID))
                    {
                        foreach (IMetaData itemInfo in node.Properties)
                        {
                            if (string.Equals(itemInfo.Name, regionInfoTag, System.StringComparison.OrdinalIgnoreCase))
                            {
                                indications.Add(itemInfo.Value);
                            }
                        }
                    }
                }
            }
        }
        return indications;
    }

    /// <summary>
    /// The submission's folder that the mapped folder-element-name names (by element name, else template node
    /// id); of several, the first whose full title holds every other mapped value (substance, product, ...),
    /// else the first. Null when nothing is mapped or no folder matches.
    /// </summary>
    public IFolderObject GetFolderFromAttributeMapping(IEnumerable<Models.NameValueModel> ectdMappings, ISubmission submission)
    {
        var elementName = ectdMappings?.FirstOrDefault(m => StringHelper.Equals(m.Name, FORM_ELEMENT_NAME_ATTR, true))?.Value;
        if (submission?.Application == null || string.IsNullOrEmpty(elementName))
            return null;
        var values = ectdMappings.Where(m => !StringHelper.Equals(m.Name, FORM_ELEMENT_NAME_ATTR, true) && !string.IsNullOrEmpty(m.Value)).Select(m => m.Value).ToList();
        var matches = new List<IFolderObject>();
        CollectMappedFolders(submission.Application.GetRootLifeCycle(submission), submission, elementName, matches);
        return matches.FirstOrDefault(f => values.All(v => (f.FullTitle ?? string.Empty).IndexOf(v, StringComparison.OrdinalIgnoreCase) >= 0)) ?? matches.FirstOrDefault();
    }

    private static void CollectMappedFolders(ILifeCycleFolder lifeCycleFolder, ISubmission submission, string elementName, List<IFolderObject> matches)
    {
        foreach (ILifeCycleFolder subFolder in lifeCycleFolder?.SubFolders ?? new ArrayList())
        {
            var folder = subFolder.GetCurrentFolder(submission);
            if (folder != null && string.Equals(folder.ElementName ?? folder.TemplateNodeID, elementName, StringComparison.OrdinalIgnoreCase))
                matches.Add(folder);
            CollectMappedFolders(subFolder, submission, elementName, matches);
        }
    }

    /// <summary>
    /// The languages the submission's region offers for an upload ("SupportLanguageCode"; null when it lists
    /// none). With valueCheck, none when the region limits languages to sections and the target folder's
    /// section (node extensions skipped) is not one of them.
    /// </summary>
    public async Task<List<VELTATIA.TRS.eCTD.Core.Base.Model.Language>> GetLanguages(long applicationId, long submissionId, bool valueCheck, long targetNodeId)
    {
        var ectdApp = await GetApplication(applicationId);
        var sub = ectdApp?.GetSubmissionBySubmissionKey(submissionId);
        if (sub == null)
            return null;
        var frameworkCommon = GetEctdFrameworkCommon();
        var sections = frameworkCommon.GetSupportLanguageCodeForSection(sub.RegionConfiguration);
        if (valueCheck && sections != null && sections.Count > 0)
        {
            var folder = ectdApp.GetFolderObject(sub, targetNodeId);
            while (folder != null && folder.ElementName == "node-extension")
                folder = folder.ParentFolder;
            if (!sections.Contains(folder?.ElementName ?? folder?.TemplateNodeID))
                return new List<VELTATIA.TRS.eCTD.Core.Base.Model.Language>();
        }
        return frameworkCommon.GetSupportLanguageCode(sub.RegionConfiguration);
    }

    public async Task<(List<long>, List<long>)> GetExtendedAccess(IEctdApplication ectdApp, long securityKey, bool isCombined = false)
    {
        int numberOfGroupAssigned = GetNumberOfGroupAssignedToUser(securityKey);
        return ectdApp.GetExtendedAccess(securityKey, isCombined, numberOfGroupAssigned);
    }
    // Recursively collects the IDs of all descendants (folders and leaves) under the given node.
    // Folders and leaves are collected separately for the caller to use as needed.
    private void CollectAllDescendants(EctdTreeNode node, System.Collections.Generic.HashSet<long> folderIds, System.Collections.Generic.HashSet<long> leafIds)
    {
        foreach (EctdTreeNode child in node.Nodes)
        {
            // Leaves are counted without recursion; folders are recorded and walked, and other
            // group nodes are walked without being recorded.
            if (child.IsLeaf || child.Tag is ILeafObject)
            {
                leafIds.Add(child.ID);
            }
            else if (child.Tag is IFolderObject)
            {
                folderIds.Add(child.ID);
                CollectAllDescendants(child, folderIds, leafIds);
            }
            else
            {
                // Group node — recurse through it
                CollectAllDescendants(child, folderIds, leafIds);
            }
        }
    }
}

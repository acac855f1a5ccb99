/*
 * Checks a study file against a submission before it is placed there, and creates or reuses a
 * study leaf to which a document leaf is then attached. Each async check loads the application by
 * ID and picks the submission by ID. It then resolves the tree node from ParentID and works on
 * that node's folder, or on the parent folder when the node is a leaf. A check returns a path when
 * it finds a clash and an empty string otherwise. AddStudyFromLeaf finds or builds the study leaf
 * for a study ID, maps and moves the main leaf's file, and records it as study content.
 * GetValidCurrentFolder matches a leaf's folder to an equivalent folder in a submission.
 */
using System.IO;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    #region Namespaces

    using VELTATIA.TRS.API.eCTD.Plugin.Models;
    using VELTATIA.TRS.Cache;
    using VELTATIA.TRS.Common.AuditTrail.Base;
    using VELTATIA.TRS.Common.AuditTrail.Interface;
    using VELTATIA.TRS.Common.Core.Interface;
    using VELTATIA.TRS.Common.Core.Logic;
    using VELTATIA.TRS.Common.Core.Logic.Helper;
    using VELTATIA.TRS.Common.Data.Interface;
    using VELTATIA.TRS.Common.Data.Interface.Enums;
    using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
    using VELTATIA.TRS.Common.Utility.Helper;
    using VELTATIA.TRS.Common.Configuration.Interface;
    using VELTATIA.TRS.Common.Win.IO;
    using VELTATIA.TRS.Common.Win.Interface;
    using VELTATIA.TRS.eCTD.Core.Base;
    using VELTATIA.TRS.eCTD.Core.Interface;
    using VELTATIA.TRS.eCTD.ICH.Base.Logic;
    using VELTATIA.TRS.eCTD.Main.Logic;
    using VELTATIA.TRS.eCTD.ELNEREN.Base.Logic;
    using VELTATIA.TRS.Common.ICH.Package.Interface;
    using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
    using VELTATIA.TRS.Common.Security.Interface;
    using VELTATIA.TRS.WCF.DB.Objects;
    using VELTATIA.TRS.WCF.DMS.Domain;
    using VELTATIA.TRS.WCF.DMS.Repository.Interface;
    using Microsoft.Extensions.DependencyInjection;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Configuration;
    using System.Threading.Tasks;
    using MetaDataCollection = VELTATIA.TRS.Common.Core.Logic.MetaDataCollection;


    #endregion

    /// <summary>
    /// ELNEREN Logic to be used in ELNEREN Web Service
    /// </summary>
    public partial class Elneren : IDisposable
    {
        #region Non-Public Methods

        /// <summary>
        /// Validates if the XlinkHref of to-be moved ELNEREN is already exists inCurrentFolder
        /// </summary>
        public async Task<string> isXlinkHrefExists(ElnerenContentViewModel studyFileModel)
        {
            // Returns the lowercased, slash-separated mapped path of the file when the current
            // folder already holds that xlink href, and an empty string otherwise. After the
            // awaited application lookup, the result is only wrapped with Task.FromResult.
            string fileName = string.Empty;
            IEctdApplication currenTRSApplication = await GetApplicationFunc.Value.GetApplication(studyFileModel.ApplicationID);
            // FirstOrDefault yields null when no submission in the application has the requested
            // ID.
            ISubmission currentSubmission = currenTRSApplication.Submissions.Cast<ISubmission>().Where(x => x.ID == studyFileModel.SubmissionID).FirstOrDefault();
            fileName = studyFileModel.FileName;
            EctdTreeNode ectdNode = null;
            VELTATIA.TRS.eCTD.ELNEREN.Base.Logic.ApplicationExplorerLogic logic = GetApplicationExplorer.Value.LogicElnerenInstance(currentSubmission);
            ectdNode = GetApplicationExplorer.Value.GetEctdNode(studyFileModel.ApplicationID, studyFileModel.SubmissionID, studyFileModel.ParentID);
            if (ectdNode != null)
            {
                // When the selected node is a leaf, its parent node's tag is used, so the check
                // targets a folder; the as-cast gives null when the tag is not an
                // ILifeCycleFolder.
                var targetFolder = (ectdNode.IsLeaf ? ectdNode.ParentNode.Tag : ectdNode.Tag) as ILifeCycleFolder;
                IFolderObject curFolder = targetFolder.GetCurrentFolder(currentSubmission);
                ILeafObject leafObject = null;
                // When duplicate study files are allowed, the study leaf is first searched only
                // within the current folder. If nothing is found there, or duplicates are not
                // allowed, the lookup by study ID across the submission below is used.
                if (logic.ElnerenFrameworkCommonLogic.IsDuplicateSTFsAllowed())
                {
                    leafObject = GetApplicationExplorer.Value.GetStudyLeaf(curFolder.GetCurrentFolder(currentSubmission), studyFileModel.StudyID, currentSubmission, currenTRSApplication);
                }
                if (leafObject == null)
                {
                    leafObject = GetApplicationExplorer.Value.GetStudyLeaf(studyFileModel.StudyID, currentSubmission, currenTRSApplication);
                }
                if (leafObject != null)
                {
                    var elnerenLogic = logic.GetElneren(leafObject);
                    var existingFolderMappingPath = string.Empty;
                    // The folder mapping resolved from the file tag and site ID gives the
                    // study-relative folder, and the file name is appended to it.
                    existingFolderMappingPath = elnerenLogic.ResolveFolderMapping(elnerenLogic, studyFileModel.FileTagValue, studyFileModel.SiteId);
                    existingFolderMappingPath = VELTATIA.TRS.Common.Win.IO.Path.Combine(existingFolderMappingPath, fileName);
                    // Normalizes the path before the comparison; for example
                    // "Site01\CRF\Report.PDF" becomes "site01/crf/report.pdf".
                    existingFolderMappingPath = existingFolderMappingPath.ToLower().Replace('\\', '/');
                    // A hit returns the normalized path so the caller can show which href clashes.
                    if (GetApplicationExplorer.Value.IsXlinkHrefExists(curFolder.GetCurrentFolder(currentSubmission), existingFolderMappingPath, currentSubmission))
                        return await Task.FromResult<string>(existingFolderMappingPath);
                }
            }
            // An empty string also results when the tree node or the study leaf could not be
            // found.
            return await Task.FromResult<string>(string.Empty);
        }

        /// <summary>
        /// Validates if source File already exists in output folder
        /// </summary>
        public async Task<string> FileExistsInOutputFolder(ElnerenContentViewModel studyFileModel)
        {
            string fileName = string.Empty;
            DmsFolder folder = null;
            EctdTreeNode ectdNode = null;
            DmsFolder copyFolder = null;
            IEctdApplication currenTRSApplication = await GetApplicationFunc.Value.GetApplication(studyFileModel.ApplicationID);
            ISubmission currentSubmission = currenTRSApplication.Submissions.Cast<ISubmission>().Where(x => x.ID == studyFileModel.SubmissionID).FirstOrDefault();
            fileName = studyFileModel.FileName;
            VELTATIA.TRS.eCTD.Region.Core.Base.Logic.ApplicationExplorerLogic logicRegion = GetApplicationExplorer.Value.LogicRegionalInstance(currentSubmission);
            VELTATIA.TRS.eCTD.ICH.Base.Logic.ApplicationExplorerLogic logicICH = GetApplicationExplorer.Value.LogicIchInstance(currentSubmission);
            GetApplicationExplorer.Value.GetDmsFolderBusiness.Invoke();
            // Without a copy folder path no output folder can be resolved, so the method falls
            // through to the empty result.
            if (!string.IsNullOrWhiteSpace(studyFileModel.CopyFolderPath))
                copyFolder = logicRegion.CopyFolder(studyFileModel.CopyFolderPath);
            if (copyFolder != null)
            {
                ectdNode = GetApplicationExplorer.Value.GetEctdNode(studyFileModel.ApplicationID, studyFileModel.SubmissionID, studyFileModel.ParentID);
                if (ectdNode != null)
                {
                    // As in the other checks, a leaf node is replaced by its parent folder; a tag
                    // that is not an ILifeCycleFolder gives null here.
                    var targetFolder = (ectdNode.IsLeaf ? ectdNode.ParentNode.Tag : ectdNode.Tag) as ILifeCycleFolder;
                    IFolderObject curFolder = targetFolder.GetCurrentFolder(currentSubmission);
                    // The metadata folder under the copy folder that corresponds to the current
                    // folder is the one searched for the file name.
                    folder = logicICH.CreateMetadataFolders(copyFolder, curFolder, currentSubmission);
                    // For example, LeafPath "m5/53-clin-stud-rep" and file "a.pdf" produce
                    // "m5/53-clin-stud-rep/a.pdf".
                    if (logicRegion.FileExistsInOutputFolder(fileName, folder))
                        return await Task.FromResult<string>(curFolder.LeafPath + "/" + fileName);
                }
            }
            return await Task.FromResult<string>(string.Empty);
        }

        /// <summary>
        /// Validates the source file is already added or not. 
        /// </summary>
        /// <param name="studyFileModel">The study file model.</param>
        public async Task<string> FileExists(ElnerenContentViewModel studyFileModel)
        {
            string fileName = string.Empty;
            EctdTreeNode ectdNode = null;
            IEctdApplication currenTRSApplication = await GetApplicationFunc.Value.GetApplication(studyFileModel.ApplicationID);
            ISubmission currentSubmission = currenTRSApplication.Submissions.Cast<ISubmission>().Where(x => x.ID == studyFileModel.SubmissionID).FirstOrDefault();
            fileName = studyFileModel.FileName;
            VELTATIA.TRS.eCTD.Region.Core.Base.Logic.ApplicationExplorerLogic logicRegion = GetApplicationExplorer.Value.LogicRegionalInstance(currentSubmission);
            VELTATIA.TRS.eCTD.ELNEREN.Base.Logic.ApplicationExplorerLogic logicELNEREN1 = GetApplicationExplorer.Value.LogicElnerenInstance(currentSubmission);
            VELTATIA.TRS.eCTD.ICH.Base.Logic.ApplicationExplorerLogic logicICH = GetApplicationExplorer.Value.LogicIchInstance(currentSubmission);
            ectdNode = GetApplicationExplorer.Value.GetEctdNode(studyFileModel.ApplicationID, studyFileModel.SubmissionID, studyFileModel.ParentID);
            if (ectdNode != null)
            {
                var targetFolder = (ectdNode.IsLeaf ? ectdNode.ParentNode.Tag : ectdNode.Tag) as ILifeCycleFolder;
                var fileExists = false;
                IFolderObject curFolder = targetFolder.GetCurrentFolder(currentSubmission);
                // The generic folder check runs for every module; the switch below is reached only
                // on a miss.
                fileExists = logicRegion.FileExistsInFolder(fileName, curFolder, currentSubmission);
                if (!fileExists)
                {
                    // Modules other than Ich, Elneren and Elneren1 get no second check, so the
                    // generic result stands.
                    switch (curFolder.Module)
                    {
                        case Modules.Ich:
                            // For Ich, all folders of the same module and leaf path are gathered,
                            // and the file is searched among them.
                            var folders = logicRegion.GetFolders(curFolder.Module, curFolder.LeafPath, currentSubmission);
                            fileExists = logicICH.FileExistInFolder(curFolder.GetCurrentFolder(currentSubmission), folders, fileName);
                            break;
                        case Modules.Elneren:
                        case Modules.Elneren1:
                            // For both Elneren modules the folder's xlink hrefs are collected and
                            // passed, with the file name, to that module's check.
                            ArrayList folderXlinkHrefs = logicRegion.GetFolderXlinkHrefs(curFolder.GetCurrentFolder(currentSubmission));
                            fileExists = logicELNEREN1.FileExistsInFolder(curFolder, currentSubmission, folderXlinkHrefs, fileName);
                            break;
                    }
                }
                // The returned path uses the current folder's LeafPath whichever check matched.
                if (fileExists)
                    return await Task.FromResult<string>(curFolder.LeafPath + "/" + fileName);
            }
            return await Task.FromResult<string>(string.Empty);
        }

        /// <summary>
        /// Validates the Source content is already added.
        /// </summary>
        public async Task<List<string>> ValidateSourceContentAlreadyAdded(ElnerenContentViewModel studyFileModel)
        {
            List<string> selectedFileNames = new List<string>();
            IEctdApplication currenTRSApplication = await GetApplicationFunc.Value.GetApplication(studyFileModel.ApplicationID);
            ISubmission currentSubmission = currenTRSApplication.Submissions.Cast<ISubmission>().Where(x => x.ID == studyFileModel.SubmissionID).FirstOrDefault();
            // Only the model's full file name is looked up, so the result concerns that single
            // source file.
            string[] fileNames = new string[] { studyFileModel.FullFileName };
            DmsContent[] dmsObjects = EctdDragDrop.Value.GetDmsObjects(fileNames);
            // The first DMS object from the lookup is checked for existing source documents in the
            // submission, and the matches are returned as strings.
            return await Task.FromResult<List<string>>(GetApplicationExplorer.Value.GetExistingSourceDocuments(dmsObjects[0], String.Empty, currentSubmission).Cast<string>().ToList());
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// This method either gets the Valid Leaf folder from valid "node input folder" or performs "valid node extensions folder creation" if it is required.
        /// </summary>
        /// <param name="submission">Current active submission in eCTD.</param>
        /// <param name="sourceLeaf">Leaf that has been dropped.</param>
        /// <returns>Returns Valid "node input folder" or performs "valid node extensions folder creation" if it is required.</returns>
        public IFolderObject GetValidCurrentFolder(ISubmission submission, ILeafObject sourceLeaf)
        {
            // A null result means either no leaf was given or no matching folder was found.
            if (sourceLeaf == null)
            {
                return null;
            }
            var sourceLeafTargetFolder = sourceLeaf.ParentFolder;
            var sourceLeafTargetParentFolder = default(IFolderObject);
            var isNodeExtension = false;
            // For a leaf inside a node extension, matching uses the extension's parent folder. The
            // extension itself is kept so its counterpart can be found among the matched folder's
            // subfolders.
            if (sourceLeafTargetFolder.FolderType == FolderType.NodeExtension)
            {
                sourceLeafTargetParentFolder = sourceLeafTargetFolder;
                sourceLeafTargetFolder = sourceLeafTargetFolder.ParentFolder;
                isNodeExtension = true;
            }
            var icFrameworkCommonLogic = this.GetICHFrameworkCommonLogic(submission);
            // Candidates are the submission folders created from the same template node as the
            // source folder.
            var folders = submission.FindFolders(sourceLeafTargetFolder.TemplateNodeID.ToString());
            foreach (var folder in folders)
            {
                // A candidate qualifies only when it has a leaf path, is not a country folder, has
                // matching metadata and has an equal full title. The first qualifying folder is
                // returned directly when no node extension is involved.
                var targetFolderIsNotEmpty = !StringHelper.IsNullOrEmpty(folder.LeafPath);
                var isNotCountryFolder = folder.FolderType != FolderType.Country;
                if (targetFolderIsNotEmpty && isNotCountryFolder
                    && icFrameworkCommonLogic.IsMetadataMatches(sourceLeafTargetFolder, folder)
                    && StringHelper.Equals(sourceLeafTargetFolder.FullTitle, folder.FullTitle))
                {
                    if (isNodeExtension)
                    {
                        // Title, folder name and level from the source extension's metadata
                        // identify its counterpart.
                        var sourceNodeExtension = (sourceLeafTargetParentFolder.NodeGroup.Properties as MetaDataCollection);
                        var title = sourceNodeExtension.GetMetaDataValue(GetNodeExtensionVariable.Value.Title);
                        var folderName = sourceNodeExtension.GetMetaDataValue(GetNodeExtensionVariable.Value.FolderName);
                        var level = sourceNodeExtension.GetMetaDataValue(GetNodeExtensionVariable.Value.Level);
                        foreach (IFolderObject subFolder in folder.SubFolders)
                        {
                            var targetNodeExtension = (subFolder.NodeGroup.Properties as MetaDataCollection);
                            var targetLevel = targetNodeExtension.GetMetaDataValue(GetNodeExtensionVariable.Value.Level);
                            // A subfolder at the same level must also match title and folder name,
                            // and a mismatch moves on to the next subfolder. A subfolder at
                            // another level is searched recursively, and the first hit wins.
                            if (StringHelper.Equals(level, targetLevel))
                            {
                                var targetTitle = targetNodeExtension.GetMetaDataValue(GetNodeExtensionVariable.Value.Title);
                                var targetFolderName = targetNodeExtension.GetMetaDataValue(GetNodeExtensionVariable.Value.FolderName);
                                if (StringHelper.Equals(title, targetTitle) && StringHelper.Equals(folderName, targetFolderName))
                                {
                                    return subFolder;
                                }
                            }
                            else
                            {
                                var validTargetFolder = icFrameworkCommonLogic.RecValidNodeExtensionFolder(sourceLeafTargetParentFolder, subFolder);
                                if (validTargetFolder != null)
                                {
                                    return validTargetFolder;
                                }
                            }
                        }
                    }
                    else
                    {
                        return folder;
                    }
                }
            }
            // Reached when no candidate qualifies or, for node extensions, no subfolder of any
            // qualifying folder matches.
            return null;
        }

        /// <summary>
        /// Gets the ICH framework common logic.
        /// </summary>
        /// <param name="submission">The TRS submission.</param>
        /// <returns></returns>
        protected FrameworkCommon GetICHFrameworkCommonLogic(ISubmission submission)
        {
            // The submission's ICH version is used; when it is empty, the first DTD info not
            // flagged as outdated supplies it.
            var ichVersion = submission.IchVersion;
            if (string.IsNullOrEmpty(ichVersion))
            {
                ichVersion = TrsApplication.Value.IchDtdInfos?.FirstOrDefault(t => !t.IsOutDateDtd)?.IchDTDVersion;
            }
            // The version selects the MEF package, whose client ICH DTD carries the framework
            // common logic returned.
            var ichMefPackage = (TrsApplication.Value.FindIchMefPackage(ichVersion) as IClientMefPackage)?.EctdIchDtd as ClientIchDtd;
            return ichMefPackage.ICHFrameworkCommonLogic;
        }

        /// <summary>
        /// Determines whether a study can be created from the specified leaf.
        /// </summary>
        /// 
        public bool CanCreateStudyFromLeaf(ILeafObject leaf)
        {
            // A leaf without a rendition key (0) can never create a study.
            if (leaf.DmsRenditionKey == 0)
                return false;

            // An unloaded version (ID 0 with a key set) is fetched by its key and stored on the
            // rendition, so later checks see a populated object.
            if (leaf.DmsRendition.Version.ID == 0 && leaf.DmsRendition.DmsVersionKey > 0)
                leaf.DmsRendition.Version = DmsVersionLogic.Value.GetByVersionKey(leaf.DmsRendition.DmsVersionKey.Value);

            // The document is loaded the same way, by its key, when its ID is still 0.
            if (leaf.DmsRendition.Version.Document.ID == 0 && leaf.DmsRendition.Version.DmsDocumentKey > 0)
                leaf.DmsRendition.Version.Document = DmsDocumentLogic.Value.GetDmsDocument(leaf.DmsRendition.Version.DmsDocumentKey.Value);

            var elnerenLogic = GetLogicElneren(leaf.Submission);

            // Without logic for the leaf's submission the answer is false.
            if (elnerenLogic == null)
                return false;

            return elnerenLogic.ElnerenFrameworkCommonLogic.CanCreateStudy(leaf);
        }
        /// <summary>
        /// Creates the ELNEREN leaf and adds into the specified folder
        /// </summary>
        /// <param name="currentSubmission">The current submission.</param>
        /// <param name="folderObject">The folderObject.</param>
        /// <param name="studyFile">The study file.</param>
        /// <param name="mainLeaf">The Main Leaf.</param>
        /// <param name="studySortOrder">The sort order of the study leaf.</param>
        /// <param name="mappingLogic">The mapping logic.</param>
        /// <param name="ectdMappings">The ectd mappings.</param>
        /// <returns>True, if the ELNEREN leaf is created; otherwise false</returns>
        public bool AddStudyFromLeaf(ISubmission currentSubmission, IFolderObject folderObject, IStudyFile studyFile,
            ILeafObject mainLeaf, double studySortOrder, IMapping mappingLogic, Hashtable ectdMappings)
        {
            // Every argument except ectdMappings is required; ectdMappings may be null or empty.
            if (currentSubmission == null)
            {
                throw new ArgumentNullException("currentSubmission");
            }
            if (studyFile == null)
            {
                throw new ArgumentNullException("studyFile");
            }
            if (mainLeaf == null)
            {
                throw new ArgumentNullException("mainLeaf");
            }
            if (folderObject == null)
            {
                throw new ArgumentNullException("folderObject");
            }
            if (mappingLogic == null)
            {
                throw new ArgumentNullException("mappingLogic");
            }
            
            var curFolder = folderObject.GetCurrentFolder(currentSubmission);
            IElneren elnerenLogic;
            var elnerenApplicationExplorerLogic = GetLogicElneren(currentSubmission);
            var frameworkCommonLogic = ELNERENFrameworkCommonLogic(currentSubmission.ElnerenVersion);
            var studyId = string.Empty;
            var studyTitle = string.Empty;
            var isStudyLeafUpdated = false;
            // The SetDefaultElnerenName app setting is applied both when titling a new study leaf
            // and through IsDefaultTitleRequired further down.
            var setDefaultElnerenName = new VELTATIA.TRS.Common.Utility.Helper.ConvertHelper().ToBoolean(System.Configuration.ConfigurationManager.AppSettings["SetDefaultElnerenName"]);
            // Study ID and title are read from the mappings only when some exist; otherwise they
            // stay empty.
            if (ectdMappings != null && ectdMappings.Count > 0)
            {
                studyId = mappingLogic.StudyID(ectdMappings);
                studyTitle = mappingLogic.StudyTitle(ectdMappings);
            }
            // When DocContentInElneren finds an entry for the main leaf, nothing is added and
            // false is returned.
            if (DocContentInElneren(frameworkCommonLogic, mainLeaf) != null)
            {
                return false;
            }
            // A mapped study ID wins over the file's. For example, an empty mapped ID and a file
            // ID "S-001" give "S-001"; if both are empty the method returns false.
            studyId = studyId == string.Empty ? studyFile.StudyID : studyId;
            if (studyId == string.Empty)
            {
                return false;
            }
            // Returns false when the region configuration of the main leaf's submission does not
            // require this kind of study leaf.
            if (!FrameworkCommonLogic.IsELNERENRequired(mainLeaf.Submission.RegionConfiguration))
            {
                return false;
            }
            ILeafObject elnerenLeaf = null;
            ILeafObject studyLeaf = null;
            var isStudyLeafInDb = false;
            // Uses the same lookup order as isXlinkHrefExists: the current folder first when
            // duplicates are allowed, then the whole submission.
            if (frameworkCommonLogic.IsDuplicateSTFsAllowed())
            {
                elnerenLeaf = GetStudyLeaf(currentSubmission, curFolder, studyId);
            }
            if (elnerenLeaf == null)
            {
                elnerenLeaf = GetStudyLeaf(currentSubmission, studyId);
            }
            // When the carry-over setting is "true" (case-insensitive) and an earlier leaf exists,
            // that leaf's logic is kept so its categories can be cloned into a replacement.
            var carryOverELNERENContentsConfig = ConfigService.Value.GetConfig(ELNERENContentsConfigName, CarryContentsForELNERENValueName);
            VELTATIA.TRS.Common.ELNEREN.Base.Interface.IElneren existingElnerenLogic = null;
            if (carryOverELNERENContentsConfig != null && StringHelper.Equals(carryOverELNERENContentsConfig.StringValue, "true", true)
                && elnerenLeaf != null)
            {
                existingElnerenLogic = elnerenApplicationExplorerLogic.GetElneren(elnerenLeaf);
            }
            // A new study leaf is built when none exists or the found one is from an earlier
            // sequence. For example, a leaf from sequence 3 with the current sequence 5 is
            // replaced. A leaf already in sequence 5 skips this block and is reused as it is.
            if (elnerenLeaf == null || elnerenLeaf.Submission.SequenceNumber < currentSubmission.SequenceNumber)
            {
                studyLeaf = elnerenApplicationExplorerLogic.CreateStudyLeaf();
                studyLeaf.LeafType = LeafType.StudyDoc;
                var existingLeafLogic = default(EctdTreeNode);
                if (elnerenLeaf != null)
                {
                    // The earlier leaf is dropped and a fresh study is built when its tree node's
                    // lifecycle folder is missing, or when that folder shows the leaf as deleted,
                    // replaced or deleted in the lifecycle.
                    existingLeafLogic = GetApplicationExplorer.Value.GetEctdStudyNode(currentSubmission.Application.ID, currentSubmission.ID, elnerenLeaf.ID);
                    if (existingLeafLogic != null)
                    {
                        var lcFolder = existingLeafLogic.ParentNode.Tag as Common.Core.Interface.ILifeCycleFolder;
                        if (lcFolder == null || lcFolder.HasDeleteInLifeCycle(elnerenLeaf) ||
                            lcFolder.HasLifeCycleReplaceOrDelete(currentSubmission, elnerenLeaf, false))
                        {
                            elnerenLeaf = null;
                        }
                    }
                }
                    
                if (elnerenLeaf != null)
                {
                    // For a still-valid earlier leaf, an equivalent folder in this submission is
                    // looked up; if there is none, node extensions are created to obtain one.
                    var targetFolder = FrameworkCommonLogic.GetValidCurrentFolder(currentSubmission, elnerenLeaf);
                    // Marks that insertion must go through the tree node of the study leaf's own
                    // parent folder rather than folderObject.
                    isStudyLeafInDb = true;
                    if (targetFolder == null)
                    {
                        if (existingLeafLogic == null)
                        {
                            existingLeafLogic = GetApplicationExplorer.Value.GetEctdNode(currentSubmission.Application.ID, currentSubmission.ID, elnerenLeaf.ID);
                        }
                        FrameworkCommonLogic.CreateNodeExtensions(elnerenLeaf, true, out targetFolder, currentSubmission);
                    }
                    // With no target folder, or with an earlier leaf of type StudyDocNone, a fresh
                    // study is created in the current folder just as when no earlier leaf exists.
                    if (targetFolder == null || elnerenLeaf.LeafType == LeafType.StudyDocNone)
                    {
                        elnerenLogic = elnerenApplicationExplorerLogic.CreateElneren(curFolder, studyId, studyTitle);
                        if (elnerenLogic == null)
                        {
                            return false;
                        }

                        studyLeaf.Name = elnerenApplicationExplorerLogic.GetDefaultElnerenTitle(ref elnerenLogic, setDefaultElnerenName);
                        studyLeaf.Description = elnerenLogic.Title;
                        studyLeaf.ParentFolder = curFolder;
                        studyLeaf.SortOrder = studySortOrder;
                        studyLeaf.NodeGroupKey = elnerenLogic.ID;
                        // The file name of the current href seeds PrepareHref, and HRef then takes
                        // the prepared xlinkHref.
                        var path = Path.GetFileName(studyLeaf.HRef);
                        studyLeaf.PrepareHref(path);
                        studyLeaf.HRef = studyLeaf.xlinkHref;
                    }
                    else
                    {
                        // Otherwise the new leaf replaces the earlier one in the target folder,
                        // with operation Replace and ModifiedFile pointing at the earlier leaf's
                        // LeafIdPath.
                        elnerenLogic = elnerenApplicationExplorerLogic.CreateElneren(targetFolder, studyId, studyTitle);
                        if (elnerenLogic == null)
                        {
                            return false;
                        }
                        studyLeaf.Name = elnerenApplicationExplorerLogic.GetDefaultElnerenTitle(ref elnerenLogic, setDefaultElnerenName);
                        studyLeaf.Description = elnerenLogic.Title;
                        var existingElnerenLogic1 = elnerenApplicationExplorerLogic.GetElneren(elnerenLeaf);
                        // The earlier study's title overrides the default title just computed for
                        // the new study.
                        elnerenLogic.Title = existingElnerenLogic1.Title;
                        // Name and description both take the earlier leaf's name, replacing the
                        // values set above.
                        studyLeaf.Name = studyLeaf.Description = elnerenLeaf.Name;
                        studyLeaf.Operation = Operation.Replace;
                        studyLeaf.ModifiedFile = elnerenLeaf.LeafIdPath;
                        studyLeaf.LifeCycleOrigin = elnerenLeaf.LifeCycleOrigin;
                        studyLeaf.ParentFolder = targetFolder;
                        studyLeaf.SortOrder = studySortOrder;
                        studyLeaf.NodeGroupKey = elnerenLogic.ID;
                        studyLeaf.PrepareHref(string.Empty);
                        studyLeaf.HRef = studyLeaf.xlinkHref;
                        // Causes the lifecycle append audit entry to be written after the document
                        // content is added.
                        isStudyLeafUpdated = true;
                        // Categories of the earlier study are cloned only when the carry-over
                        // setting is enabled.
                        if (carryOverELNERENContentsConfig != null && existingElnerenLogic != null &&
                            StringHelper.Equals(carryOverELNERENContentsConfig.StringValue, "true", true))
                        {
                            var template = elnerenApplicationExplorerLogic.GetElnerenCategoryTemplate();
                            elnerenLogic.CloneCategories(existingElnerenLogic, template);
                        }
                    }

                }
                else
                {
                    // With no usable earlier leaf, a fresh study is created in the current folder;
                    // a null result aborts with false.
                    elnerenLogic = elnerenApplicationExplorerLogic.CreateElneren(curFolder, studyId, studyTitle);
                    if (elnerenLogic == null)
                    {
                        return false;
                    }

                    studyLeaf.Name = elnerenApplicationExplorerLogic.GetDefaultElnerenTitle(ref elnerenLogic, setDefaultElnerenName);
                    studyLeaf.Description = elnerenLogic.Title;
                    studyLeaf.ParentFolder = curFolder;
                    studyLeaf.SortOrder = studySortOrder;
                    studyLeaf.NodeGroupKey = elnerenLogic.ID;
                    var path = Path.GetFileName(studyLeaf.HRef);
                    studyLeaf.PrepareHref(path);
                    studyLeaf.HRef = studyLeaf.xlinkHref;
                }
                // The leaf is saved before the audit entry, which records studyLeaf.ID.
                studyLeaf.InsertDb();
                AuditTrailService.Value.AuditAsync(new TrsHistory(LoginService.Value.User.Name
                                               , studyLeaf.ID, (int)AuditTrailLocation.Leaf, "AuditTrail.Leaf.ElnerenCreated.1", elnerenLogic.StudyID));
                // A replacement leaf may live in a target folder other than folderObject, so it is
                // inserted through the lifecycle folder of its own parent's tree node.
                if (isStudyLeafInDb)
                {
                    (GetApplicationExplorer.Value.GetEctdNode(currentSubmission.Application.ID,
                          currentSubmission.ID, studyLeaf.ParentFolder.ID).Tag as Common.Core.Interface.ILifeCycleFolder).InsertLeaf(studyLeaf);
                }
                else
                {
                    folderObject.InsertLeaf(studyLeaf);
                }
                // From here on, elnerenLeaf always refers to the leaf the document is added to,
                // whether it was new or reused.
                elnerenLeaf = studyLeaf;
            }
            
            
            // The study logic is reloaded from the final leaf, whether it is new or reused from
            // the current sequence.
            elnerenLogic = elnerenApplicationExplorerLogic.GetElneren(elnerenLeaf);
            elnerenLogic.IsDefaultTitleRequired = setDefaultElnerenName;
            // When the mapping changes the file with mapped values, using MoveFileToHref for the
            // move, both the main leaf and the study leaf are saved.
            if (mappingLogic.UpdateFileWithMappedValues(elnerenLogic, ref mainLeaf, ectdMappings, ref studyFile, EctdDragDrop.Value.MoveFileToHref))
            {
                mainLeaf.UpdateDb();
                elnerenLogic.StudyLeaf.UpdateDb();
            }

            // The main leaf's file is moved under the mapped subfolder only when the study leaf's
            // folder comes from the same template as the current folder and the main leaf is not
            // itself a study document.
            if (curFolder.TemplateNodeID == elnerenLeaf.ParentFolder.TemplateNodeID 
                && mainLeaf.LeafType != LeafType.StudyDoc)
            {
                // The mapped folder is lowercased, but the file name from the next lines keeps its
                // case. For example, "Site01\CRF" with "Report.pdf" ends up as
                // "site01/crf/Report.pdf".
                var folder = elnerenLogic.ResolveFolderMapping(elnerenLogic, studyFile.FileTag, studyFile.SiteID).ToLower();
                var mainLeafText = Path.GetFileName(mainLeaf.HRef);
                // The file name is passed through FormatTitle with 64 as the length argument and
                // the leaf's underscore and ICH naming options.
                mainLeafText = new DmsDocumentHelper().FormatTitle(mainLeafText, 64, true, mainLeaf.IgnoreUnderscores, mainLeaf.EctdConfigs as VELTATIA.TRS.Common.Configuration.Logic.ConfigCollection, mainLeaf.EnableIchNamingCheck);
                folder = Path.Combine(folder, mainLeafText);
                // The old href is kept so MoveFileToHref can move the file from there to the new
                // href before the file object and the leaf are saved.
                var xlinkHref = mainLeaf.HRef;
                folder = folder.Replace('\\', '/');
                mainLeaf.HRef = folder;
                EctdDragDrop.Value.MoveFileToHref(mainLeaf, xlinkHref);
                mainLeaf.FileObject.UpdateDb();
                mainLeaf.UpdateDb();
            }
            // Registers the main leaf as content of the study under its file tag and site ID.
            elnerenLogic.AddDocContent(mainLeaf.ID, mainLeaf.Name, studyFile.FileTag, studyFile.SiteID);
            if (elnerenLogic.StudyLeaf != null)
            {
                // A study leaf still typed StudyDocNone is switched to StudyDoc once it holds
                // content.
                if (elnerenLogic.StudyLeaf.LeafType == LeafType.StudyDocNone)
                {
                    elnerenLogic.StudyLeaf.LeafType = LeafType.StudyDoc;
                    elnerenLogic.StudyLeaf.UpdateDb();
                }
            }
            if (isStudyLeafUpdated)
            {
                // The file name of the study leaf's href is recorded in the append audit entry
                // together with its name and leaf ID.
                var leafId = Path.GetFileName(studyLeaf.HRef);
                AuditTrailService.Value.AuditAsync(new TrsHistory(LoginService.Value.User.Name
                   , studyLeaf.ID, (int)AuditTrailLocation.Leaf, "AuditTrail.LifeCycle.Append.3", studyLeaf.Name, studyLeaf.LeafID, leafId));
            }
            return true;
        }

        /// <summary>
        /// Gets the ELNEREN mapping logic.
        /// </summary>
        /// <param name="currentSubmission">The current submisison.</param>
        /// <param name="enableNamingChecking">if set to <c>true</c> [enable naming checking].</param>
        /// <param name="ignoreUnderscore">if set to <c>true</c> [ignore underscore].</param>
        /// <returns></returns>
        public IMapping GetElnerenMappingLogic(ISubmission currentSubmission, bool enableNamingChecking, bool ignoreUnderscore)
        {
            // Fetches the submission's mapping logic and configures it with the naming and
            // underscore flags and the IgnoreUnderscoreForFiles config list.
            if (currentSubmission == null)
            {
                throw new ArgumentNullException("currentSubmission");
            }
            IMapping logic = GetLogicElneren(currentSubmission).MappingLogic;
            CollectionBase configList = ConfigService.Value.GetConfigList(IgnoreUnderscoreForFiles);
            // Enabling naming checking clears the bypass flag, and disabling it sets the flag.
            logic.BypassICHNamingChecking = !enableNamingChecking;
            logic.IgnoreUnderscores = ignoreUnderscore;
            logic.ConfigCollection = configList;
            return logic;
        }
        /// <summary>
        /// Gets the study leaf collection by study ID.
        /// </summary>
        /// <param name="currentSubmission">The current submission.</param>
        /// <param name="studyID">The study ID.</param>
        /// <returns></returns>
        public LeafObjectCollection GetStudyLeafCollectionByStudyID(ISubmission currentSubmission, string studyID)
        {
            LeafObjectCollection leafObjectCollection = new LeafObjectCollection();
            IEctdApplication application = currentSubmission.Application;
            // Each pair maps a folder key (Key) to a leaf key (Value); leaves the application
            // cannot resolve are skipped.
            foreach (var kvp in GetLogicRegional(currentSubmission).GetLeafandFolderKeyCollection(studyID, currentSubmission.Application.ID))
            {
                var leafKey = kvp.Value;
                var folderKey = kvp.Key;
                var studyLeaf = (application.GetLeaf(leafKey) as ILeafObject);
                if (studyLeaf != null)
                {
                    leafObjectCollection.Add(studyLeaf);
                }
            }
            return leafObjectCollection;
        }
        #endregion
    }
}

/*
 * Handles the document contents of study-file leaves (Elneren) in an eCTD application tree. It
 * renames and moves the files those contents reference, creates a new lifecycle copy of a study in
 * another submission, finds the content leaf for a source leaf, and lists the study files across
 * submissions. Most public methods load the application through GetApplicationFunc, pick the
 * submission by ID and resolve the study for a leaf through CreateElneren(sub).GetElneren. File
 * moves always follow the same order: keep the old href, assign the new HRef, call MoveFileToHref
 * and MoveCompiledFileToHref with the old href, then write the leaf and its file object to the
 * database. The async methods log any exception and rethrow it, so callers either get a result or
 * an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Configuration.AppSetting;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Package.Logic;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.ELNEREN.Package;
using VELTATIA.TRS.Common.ELNEREN.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Main.Logic;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Logic;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using Newtonsoft.Json;
using VelvovoDmsdocument = VELTATIA.TRS.Common.Data.Domain.VelvovoDmsdocument;
using System.IO;
using IClientMefPackage = VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public partial class Elneren : IDisposable
    {
        #region Public Method

        /// <summary>
        /// Update contents for the study file
        /// </summary>
        /// <param name="applicationKey"></param>
        /// <param name="submissionKey"></param>
        /// <param name="leafNodeKey"></param>
        /// <param name="documentContents"></param>
        /// <returns></returns>
        public async Task<bool> UpdateDocumentContent(long applicationKey, long submissionKey, long leafNodeKey, ElnerenContentViewModel[] documentContents)
        {
            // Because the catch block rethrows, the method either returns true or throws; false is
            // never returned to a caller.
            var result = false;
            try
            {
                var app = await GetApplicationFunc.Value.GetApplication(applicationKey);
                // FirstOrDefault yields null when no submission has this ID, and that null is
                // passed on to CreateElneren as it is.
                var sub = app.Submissions.Cast<ISubmission>().Where(x => x.ID == submissionKey).FirstOrDefault();
                // If the leaf key is not found, nothing is changed and the method still returns
                // true.
                var leaf = app.GetLeaf(leafNodeKey);
                // Declared outside the loop, so it keeps the value from an earlier item; an item
                // with no usable reference leaf still triggers UpdateHrefOfReferenceLeafs on the
                // previous item's leaf.
                ILeafObject referenceLeaf = null;
                if (leaf != null)
                {
                    var elneren = CreateElneren(sub).GetElneren(leaf);
                    if (elneren != null)
                    {
                        foreach (var documentContent in documentContents)
                        {
                            var docContent = app.GetLeaf(documentContent.Id);
                            if (docContent.ReferenceLeaf != null && docContent.ReferenceLeaf.LeafType != LeafType.Folder)
                            {
                                referenceLeaf = docContent.ReferenceLeaf;
                                // Reduces the href to the directory part below the parent folder.
                                // For example, LeafPath "m5/" and HRef "m5/s1/a.pdf" give
                                // "s1/a.pdf", and removing "a.pdf" leaves "s1/". Replace removes
                                // every occurrence of the file name, not just the trailing one.
                                var oldHrefPath = referenceLeaf.HRef.Replace(referenceLeaf.ParentFolder.LeafPath, string.Empty);
                                var fileName = VELTATIA.TRS.Common.Win.IO.Path.GetFileName(oldHrefPath);
                                if (!string.IsNullOrEmpty(fileName))
                                {
                                    oldHrefPath = oldHrefPath.Replace(fileName, string.Empty);
                                }
                                // Only files stored under a sub-path that contains the study ID
                                // are renamed and moved. All other contents are just removed from
                                // the study below.
                                if (oldHrefPath.IndexOf(elneren.StudyID) != -1)
                                {
                                    //If not active, then ignore
                                    if (referenceLeaf.LeafNodeStatus != LeafStatus.Normal)
                                    {
                                        continue;
                                    }
                                    // The old rendition key and href must be captured before HRef
                                    // is reassigned: the file moves need the old href to find the
                                    // file, and the VLM update compares against the old key.
                                    var oldDmsRenditionKey = referenceLeaf.DmsRenditionKey;
                                    var existingHref = referenceLeaf.HRef;
                                    var leafFileName = GetFileNameFromHref(existingHref);
                                    referenceLeaf.IgnoreUnderscores = IgnoreUnderScores(referenceLeaf);
                                    referenceLeaf.EnableIchNamingCheck = referenceLeaf.IsValidHref(referenceLeaf.HRef);
                                    // The file name is reformatted with the eCTD configuration and
                                    // the two flags set just above. It is then joined directly to
                                    // the parent folder path, so the study-ID sub-path found above
                                    // is dropped from the new href.
                                    leafFileName = new DmsDocumentHelper().FormatTitle(leafFileName, 64, true, referenceLeaf.IgnoreUnderscores, GetApplicationExplorer.Value.GetEctdConfiguration(), referenceLeaf.EnableIchNamingCheck);
                                    // On Windows, Path.Combine inserts a backslash, so "m5" and
                                    // "a.pdf" become "m5\a.pdf"; the replace turns this into
                                    // "m5/a.pdf" so the href uses only forward slashes.
                                    referenceLeaf.HRef = System.IO.Path.Combine(referenceLeaf.ParentFolder.LeafPath, leafFileName).Replace('\\', '/');
                                    var moveFile = CreateEctdDragDrop();
                                    // Both the source file and its compiled copy are moved from
                                    // the old href to the new one before the leaf is saved.
                                    moveFile.MoveFileToHref(referenceLeaf, existingHref);

                                    moveFile.MoveCompiledFileToHref(referenceLeaf, existingHref);
                                    referenceLeaf.UpdateDb();
                                    // The file object and the VLM rendition data are only updated
                                    // when the file is located in the database.
                                    if (referenceLeaf.FileObject != null && referenceLeaf.FileLocator == FileLocator.Db)
                                    {
                                        referenceLeaf.FileObject.UpdateDb();
                                        LeafPropertiesLogic.Value.UpdateVlmForRenditionChange(referenceLeaf, oldDmsRenditionKey);
                                    }
                                }
                            }
                            if (referenceLeaf != null)
                            {
                                referenceLeaf.UpdateHrefOfReferenceLeafs();
                            }
                            // Runs for every item that was not skipped, including items whose
                            // reference leaf is a folder or whose path did not contain the study
                            // ID.
                            elneren.RemoveDocContent(docContent);
                        }
                    }
                }
                result = true;
            }
            catch (Exception ex)
            {
                Log.Error($"UpdateDocumentContent throw exception", ex);
                throw;
            }
            // FromResult wraps a value that is already computed, so this await completes
            // immediately.
            return await Task<bool>.FromResult(result);
        }

        /// <summary>
        /// Update file tags for docContent
        /// </summary>
        /// <param name="applicationKey"></param>
        /// <param name="submissionKey"></param>
        /// <param name="leafNodeKey"></param>
        /// <param name="documentContents"></param>
        /// <returns></returns>
        public async Task<bool> UpdateFileTag(long applicationKey, long submissionKey, long leafNodeKey, ElnerenContentViewModel[] documentContents)
        {
            var result = false;
            try
            {
                var application = TrsApplication.Value;
                var serviceHelperLogic = GetServiceHelperFunc();
                var app = await GetApplicationFunc.Value.GetApplication(applicationKey);
                var sub = app.Submissions.Cast<ISubmission>().Where(x => x.ID == submissionKey).FirstOrDefault();
                var leaf = app.GetLeaf(leafNodeKey);
                // The tree node for the study leaf's folder is fetched so that its child nodes can
                // be updated in place further down; it is null when the leaf is missing.
                var ectdNode = leaf != null ? GetApplicationExplorer.Value.GetEctdNode(applicationKey, submissionKey, leaf.FolderNodeKey, false) : null;
                if (leaf != null)
                {
                    var elneren = CreateElneren(sub).GetElneren(leaf);
                    if (elneren != null)
                    {
                        foreach (var documentContent in documentContents)
                        {
                            var docContent = app.GetLeaf(documentContent.Id);
                            if (docContent.ReferenceLeaf != null)
                            {
                                // The trimmed title is used only when a single content is updated;
                                // with more than one, the untrimmed title is used instead. The
                                // site ID is trimmed in both cases.
                                var docTitle = documentContent.Title.Trim();
                                var siteID = documentContent.SiteId.Trim();
                                if (documentContents.Count() > 1)
                                {
                                    docTitle = documentContent.Title;
                                }
                                // Stores the new title, file tag and site ID on the content and
                                // writes one audit entry per content, with the content name and
                                // the study ID.
                                elneren.UpdateDocContent(docContent, docTitle, documentContent.FileTagValue, siteID);
                                var audit = new TrsHistory(elneren.StudyLeaf.ID,
                                  TrsLeafDB.Modify,
                                  "AuditTrail.Leaf.ElnerenModified.2",
                                  new string[]
                                  {
                                    docContent.Name,
                                    elneren.StudyID
                                  });
                                serviceHelperLogic.AuditTrailService.Audit(audit);
                                var referenceLeaf = docContent.ReferenceLeaf;
                                // The href is only re-resolved when the referenced file sits in
                                // the same folder as the study leaf, meaning the template node ID
                                // and the folder path (compared by StringHelper.Equals) both
                                // match.
                                if (elneren.StudyLeaf.ParentFolder.TemplateNodeID == referenceLeaf.ParentFolder.TemplateNodeID &&
                                    StringHelper.Equals(elneren.StudyLeaf.ParentFolder.LeafPath, referenceLeaf.ParentFolder.LeafPath, true, true, true))
                                {
                                    if (referenceLeaf.LeafType != LeafType.Folder)
                                    {
                                        // Skipped when another study in the same folder already
                                        // claims this file's path through its study ID, unless the
                                        // AllowStudyFileHrefChange setting is "1".
                                        if (!LeafAlreadyReferenced(docContent.ReferenceLeaf, elneren, sub) || AllowStudyFileHrefChange)
                                        {
                                            var oldDmsRenditionKey = referenceLeaf.DmsRenditionKey;
                                            var existingHref = referenceLeaf.HRef;
                                            // ResolveFolderMapping gives the folder part of the
                                            // new href from the file tag and site ID; the
                                            // reformatted file name is appended below.
                                            var href = CreateElneren(sub).ResolveFolderMapping(elneren, documentContent.FileTagValue, siteID);
                                            
                                            var leafFileName = GetFileNameFromHref(referenceLeaf.HRef);
                                            referenceLeaf.IgnoreUnderscores = IgnoreUnderScores(referenceLeaf);
                                            referenceLeaf.EnableIchNamingCheck = referenceLeaf.IsValidHref(referenceLeaf.HRef);
                                            leafFileName = new DmsDocumentHelper().FormatTitle(leafFileName, 64, true, referenceLeaf.IgnoreUnderscores, GetApplicationExplorer.Value.GetEctdConfiguration(), referenceLeaf.EnableIchNamingCheck);
                                            // For example, a mapped folder "m5/x" and the name
                                            // "a.pdf" give "m5/x/a.pdf".
                                            href = System.IO.Path.Combine(href, leafFileName).Replace('\\', '/');
                                            referenceLeaf.HRef = href;

                                            // Tree nodes are matched by leaf ID, not by reference,
                                            // so the matching node's tag is updated separately to
                                            // carry the same href and name as referenceLeaf.
                                            foreach (EctdTreeNode tn in ectdNode?.Nodes ?? new List<EctdTreeNode>())
                                            {
                                                if ((tn.Tag as ILeafObject)?.ID == referenceLeaf.ID)
                                                {
                                                    (tn.Tag as ILeafObject).HRef = href;
                                                    (tn.Tag as ILeafObject).Name = docTitle;
                                                    break;
                                                }
                                            }

                                            var dragDropLogic = CreateEctdDragDrop();
                                            dragDropLogic.MoveFileToHref(referenceLeaf, existingHref);
                                            dragDropLogic.MoveCompiledFileToHref(referenceLeaf, existingHref);
                                            // Here the file object is written before the leaf
                                            // itself, and the reference leafs' hrefs are updated
                                            // right after the leaf is saved.
                                            if (referenceLeaf.FileObject != null && referenceLeaf.FileLocator == FileLocator.Db)
                                            {
                                                referenceLeaf.FileObject.UpdateDb();
                                                LeafPropertiesLogic.Value.UpdateVlmForRenditionChange(referenceLeaf, oldDmsRenditionKey);
                                            }
                                            referenceLeaf.UpdateDb();
                                            referenceLeaf.UpdateHrefOfReferenceLeafs();
                                            var auditStudy = new TrsHistory(elneren.StudyLeaf.ID,
                                            TrsLeafDB.Modify,
                                            "AuditTrail.Leaf.ElnerenModified.1",
                                            new string[]
                                            {
                                    elneren.StudyID
                                            });
                                            serviceHelperLogic.AuditTrailService.Audit(auditStudy);
                                            string titlePath = string.Empty;
                                            // Finds the source DMS document of the moved leaf,
                                            // which is used for the folder cleanup that follows.
                                            var dmsDocument = ELNERENFrameworkCommonLogic(sub?.ElnerenVersion).GetSourceDmsDocument(referenceLeaf, false, out titlePath);
                                            if (dmsDocument != null)
                                            {
                                                try
                                                {
                                                    DmsFolder referenceFolder = null;
                                                    // After the move, if the DMS folder that held the
                                                    // source document now has no children, that folder
                                                    // is deleted with cascade from its volume. Each
                                                    // repository is opened for a single call and
                                                    // disposed right after.
                                                    using (LogTimerFactory.DMSTimer(Log, "btnModifyContent_Click"))
                                                    {
                                                        using (var dmsRepositoryMeta = serviceHelperLogic.GetDmsMetaRepository())
                                                        {
                                                            referenceFolder = dmsRepositoryMeta.ObjectGetParent(dmsDocument) as DmsFolder;
                                                        }
                                                        if (referenceFolder != null)
                                                        {
                                                            bool folderIsEmpty = false;
                                                            using (var dmsRepositoryMeta = serviceHelperLogic.GetDmsMetaRepository())
                                                            {
                                                                var childList = dmsRepositoryMeta.FolderGetChildren(referenceFolder);
                                                                // A null child list gives null here, not zero, so
                                                                // the folder is then treated as not empty and is
                                                                // kept.
                                                                if (childList?.Count == 0)
                                                                {
                                                                    folderIsEmpty = true;
                                                                }

                                                            }
                                                            
                                                            if (folderIsEmpty)
                                                            {
                                                                using (var dmsRepositoryMeta = serviceHelperLogic.GetDmsMetaRepository())
                                                                {
                                                                    dmsRepositoryMeta.VolumeDeleteWithCascade(referenceFolder.Volume, referenceFolder, false);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    // The exception is logged here and again by the
                                                    // outer catch before it reaches the caller.
                                                    if (Log.IsErrorEnabled)
                                                    {
                                                        Log.Error("btnModifyContent_Click threw exception: ", ex);
                                                    }
                                                    throw;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                result = true;
            }
            catch (Exception ex)
            {
                Log.Error($"UpdateFileTag throw exception", ex);
                throw;
            }
            return await Task<bool>.FromResult(result);
        }

        /// <summary>
        /// Decide to ignore underscore or not
        /// </summary>
        /// <param name="leaf"></param>
        /// <returns></returns>
        private bool IgnoreUnderScores(ILeafObject leaf)
        {
            // True when the href contains at least one underscore: "a_b.pdf" gives true and
            // "ab.pdf" gives false.
            return leaf.HRef.IndexOf('_') == -1 ? false : true;
        }

        /// <summary>
        /// Client Elneren Mef Package
        /// </summary>
        /// <param name="elnerenVersion"></param>
        /// <returns></returns>
        private IClientMefPackage GetClientELNERENMefPackage(string elnerenVersion)
        {
            // Casting through object lets the cast compile between these types; if the found
            // package does not implement the client interface, it throws InvalidCastException at
            // runtime.
            return (IClientMefPackage)(object)TrsApplication.Value.FindElnerenMefPackage(elnerenVersion);
        }

        /// <summary>
        /// Get file name from href
        /// </summary>
        /// <param name="href"></param>
        /// <returns></returns>
        private string GetFileNameFromHref(string href)
        {
            // Splits on both kinds of separator and keeps the last token: "m5/x\a.pdf" gives
            // "a.pdf", and "m5/x/" gives an empty name. Split always returns at least one token,
            // so an empty href gives an empty name.
            char[] charStop = { '\\', '/' };
            string[] tokens = href.Split(charStop);
            string leafFileName = string.Empty;
            int index1 = tokens.Length - 1;
            if (index1 >= 0)
            {
                leafFileName = tokens[index1];
            }
            return leafFileName;
        }

        /// <summary>
        /// Value in the application settings
        /// </summary>
        private bool AllowStudyFileHrefChange
        {
            get
            {
                // The setting is read on every access. Only the exact value "1" enables it; a
                // missing setting or any other value, such as "true", gives false.
                if (System.Configuration.ConfigurationManager.AppSettings["AllowStudyFileHrefChange"] != null)
                {
                    return (System.Configuration.ConfigurationManager.AppSettings.Get("AllowStudyFileHrefChange") == "1") ? true : false;
                }
                return false;
            }
        }

        /// <summary>
        /// Check whether the leaf is exist
        /// </summary>
        /// <param name="draggedLeaf"></param>
        /// <param name="elneren"></param>
        /// <param name="sub"></param>
        /// <returns></returns>
        private bool LeafAlreadyReferenced(ILeafObject draggedLeaf, IElneren elneren, ISubmission sub)
        {
            // st is reassigned to each study found in the loop, so GetElneren is then called on
            // the previously found study rather than on a fresh instance.
            IElneren st = CreateElneren(sub);
            ILeafObject leaf = null;
            // Walks the sorted children of the file's folder. For every study-file leaf that
            // belongs to a different study ID, it checks whether that study's ID appears in the
            // directory part of the file's href. For example, parent "m5/" and href "m5/s2/a.pdf"
            // give "s2/", which matches a study with ID "s2" and returns true.
            foreach (INodeObject dirNode in draggedLeaf.ParentFolder.GetSortedChildren(true, draggedLeaf.Submission))
            {
                if (dirNode is ILeafObject)
                {
                    leaf = dirNode as ILeafObject;
                    if (leaf.LeafType == LeafType.StudyFile || leaf.LeafType == LeafType.StudyFileWithData)
                    {
                        st = st.GetElneren(leaf);
                        if (!StringHelper.Equals(elneren.StudyID, st.StudyID, true, true, true))
                        {
                            //check if string is referenced to any 1 of the file names in the folder
                            var relativeDraggedLeafFileName = draggedLeaf.HRef.Replace(draggedLeaf.ParentFolder.LeafPath, string.Empty);
                            if (relativeDraggedLeafFileName.Replace(VELTATIA.TRS.Common.Win.IO.Path.GetFileName(relativeDraggedLeafFileName), string.Empty).IndexOf(st.StudyID) != -1)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Create Lifecycle ELNEREN
        /// </summary>
        /// <param name="currentSubmission"></param>
        /// <param name="mainLeaf"></param>
        /// <returns></returns>
        public CreateLifeCycleElnerenResultModel CreateLifecycleELNEREN(ISubmission currentSubmission, ILeafObject mainLeaf)
        {
            // Returns null for a null leaf or for a leaf outside modules M4 and M5. Callers must
            // tell this null apart from a result that carries only a Message.
            if (mainLeaf == null)
            {
                return null;
            }
            if (mainLeaf.Module != Modules.M4 && mainLeaf.Module != Modules.M5)
            {
                return null;
            }
            bool allowLeafDragDropRules = false;
            try
            {
                // The bypass flag is a per-user property. Any exception while reading it falls
                // back to false, so naming rules then stay in force.
                string key = $"ElnerenBypassNamingConvention.{LoginService.Value.User.Name}";
                allowLeafDragDropRules = GetPropertyService.Value.GetProperty(key, false);
            }
            catch
            {
                allowLeafDragDropRules = false;
            }

            var result = new CreateLifeCycleElnerenResultModel();

            IElneren elnerenStudy = null;
            // Both logic objects are chosen by the submission's Elneren version.
            ApplicationExplorerLogic elnerenLogic = GetLogicElneren(currentSubmission);
            FrameworkCommon elnerenFrameworkCommonLogic = ELNERENFrameworkCommonLogic(currentSubmission.ElnerenVersion);
            if (mainLeaf.LeafType == LeafType.StudyFile ||
              mainLeaf.LeafType == LeafType.StudyFileWithData)
            {
                elnerenStudy = elnerenLogic.GetElneren(mainLeaf);
            }
            else
            {
                // For a non-study leaf, the study is found through the study file whose contents
                // include this leaf. If none is found, elnerenStudy stays null and an empty result is
                // returned.
                this.DocContentInElneren(elnerenFrameworkCommonLogic, mainLeaf, false, out elnerenStudy);
            }

            if (elnerenStudy != null)
            {
                var leafFrom = elnerenStudy.StudyLeaf;
                var fldTo = default(IFolderObject);

                // Looks for a destination folder in the current submission that matches the study
                // leaf's folder, and creates the folder extension when none exists.
                fldTo = FrameworkCommonLogic.GetValidCurrentFolder(currentSubmission, leafFrom) as IFolderObject;
                if (fldTo == null)
                {
                    if (mainLeaf != null)
                    {
                        FrameworkCommonLogic.CreateNodeExtensions(leafFrom, true, out fldTo, currentSubmission);
                    }
                }

                if (fldTo == null)
                {
                    // Null is returned when the destination folder could neither be found nor
                    // created.
                    return null;
                }
                else
                {
                    ILifeCycleFolder lifeCycleFolderDestination = null;
                    EctdTreeNode currentTreeNode = GetApplicationExplorer.Value.GetEctdNode(
                        currentSubmission.Application.ID,
                        currentSubmission.ID,
                        fldTo.ID,
                        false);
                    if (currentTreeNode != null)
                    {
                        lifeCycleFolderDestination = currentTreeNode.Tag as ILifeCycleFolder;
                        // If the destination already holds a delete lifecycle for this study leaf,
                        // only a warning is returned and no leaf is created, so
                        // LifeCycleELNERENLeafKey stays unset.
                        if (lifeCycleFolderDestination != null && lifeCycleFolderDestination.HasDeleteInLifeCycle(leafFrom))
                        {
                            var message = new ErrorMessage()
                            {
                                Message = $"Warning.ElnerenAlreadyHasDeleteLifeCycle.1",
                                Type = MessageType.Warning,
                                Params = new List<string> { elnerenStudy.StudyID }
                            };
                            result.Message = message;
                            return result;
                        }
                    }

                    var template = elnerenLogic.GetElnerenCategoryTemplate();
                    // The new study keeps the source's study ID and title. Its categories are
                    // cloned only when the contents configuration value equals "true".
                    var newElnerenStudy = elnerenLogic.CreateElneren(fldTo, elnerenStudy.StudyID, elnerenStudy.Title, allowLeafDragDropRules);

                    var cfgElnerenContents = ConfigService.Value.GetConfig(ELNERENContentsConfigName, CarryContentsForELNERENValueName);
                    if (cfgElnerenContents != null && StringHelper.Equals(cfgElnerenContents.StringValue, "true", true, true, true))
                    {
                        newElnerenStudy.CloneCategories(elnerenStudy, template);
                    }

                    var newLeafStudy = elnerenLogic.CreateStudyLeaf();
                    newLeafStudy.LeafType = Common.Data.Interface.Enums.LeafType.StudyFile;
                    if (leafFrom.Name == elnerenStudy.DefaultTitle)
                    {
                        newLeafStudy.Name = newLeafStudy.Description = elnerenStudy.DefaultTitle;
                    }
                    else
                    {
                        newLeafStudy.Name = newLeafStudy.Description = leafFrom.Name;
                    }

                    // A new-operation leaf with ModifiedFile set to the source leaf's ID path and
                    // the same lifecycle origin, which ties the copy to the source leaf.
                    newLeafStudy.Operation = Common.Data.Interface.Enums.Operation.New;
                    newLeafStudy.ModifiedFile = leafFrom.LeafIdPath;
                    newLeafStudy.LifeCycleOrigin = leafFrom.LifeCycleOrigin;
                    newLeafStudy.ParentFolder = fldTo;
                    // Places the leaf after the existing ones: a maximum sort order of 7 gives 8.
                    // If the folder's leaf nodes are not a LeafObjectCollection, the null result
                    // falls back to 1.
                    newLeafStudy.SortOrder = (fldTo.GetLeafNodes() as LeafObjectCollection)?.MaxSortOrder + 1 ?? 1;
                    newLeafStudy.NodeGroupKey = newElnerenStudy.ID;
                    // PrepareHref builds xlinkHref, which is copied to HRef before InsertDb so
                    // that the row is saved with its href.
                    newLeafStudy.PrepareHref(string.Empty, allowLeafDragDropRules);
                    newLeafStudy.HRef = newLeafStudy.xlinkHref;
                    newLeafStudy.InsertDb();
                    // The leaf is inserted through the lifecycle folder from the tree node when
                    // there is one, otherwise directly into the destination folder.
                    if (lifeCycleFolderDestination != null)
                    {
                        lifeCycleFolderDestination.InsertLeaf(newLeafStudy);
                    }
                    else
                    {
                        fldTo.InsertLeaf(newLeafStudy);
                    }
                    result.LifeCycleELNERENLeafKey = newLeafStudy.ID;
                    // The tasks returned by AuditAsync are not awaited, so the method does not
                    // wait for the audit entries to be written.
                    AuditTrailService.Value.AuditAsync(
                        new TrsHistory(
                          LoginService.Value.User.Name,
                          newLeafStudy.ID,
                          TrsLeafDB.Modify,
                          "AuditTrail.Leaf.ElnerenCreated.1",
                            new string[]
                            {
                            newElnerenStudy.StudyID
                            }));
                    AuditTrailService.Value.AuditAsync(
                      new TrsHistory(
                          LoginService.Value.User.Name,
                          newLeafStudy.ID,
                          TrsLeafDB.Modify,
                          "AuditTrail.LifeCycle.Append.3",
                            new string[]
                            {
                            newLeafStudy.Name,
                            newLeafStudy.LeafID,
                            "N/A"
                            }));
                    // When the source study's folder template differs from the main leaf's folder
                    // template, an informational warning naming the destination folder is added;
                    // the result still carries the new leaf key.
                    if (!StringHelper.Equals(mainLeaf.ParentFolder.TemplateNodeID, leafFrom.ParentFolder.TemplateNodeID, true, true, true))
                    {
                        var message = new ErrorMessage()
                        {
                            Message = $"Info.ElnerenAppendedToFolder.2",
                            Type = MessageType.Warning,
                            Params = new List<string> { fldTo.LeafPath, fldTo.FullTitle }
                        };
                        result.Message = message;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Get Doc content from elneren
        /// </summary>
        /// <param name="currentSubmission"></param>
        /// <param name="sourceLeaf"></param>
        /// <returns></returns>
        public ILeafObject GetDocContentLeaf(ISubmission currentSubmission, ILeafObject sourceLeaf)
        {
            // Returns null when there is no framework logic for the submission's Elneren version;
            // otherwise it returns the content leaf found for the source leaf.
            FrameworkCommon commonLogic = this.ELNERENFrameworkCommonLogic(currentSubmission.ElnerenVersion);
            if (commonLogic != null)
            {
                return DocContentInElneren(commonLogic, sourceLeaf, false);
            }
            return null;
        }

        public async Task<ElnerenViewModel[]> GetAllStfs(long applicationKey, long submissionKey, CancellationToken token)
        {
            IList<ElnerenViewModel> results = new List<ElnerenViewModel>();
            try
            {
                var application = TrsApplication.Value;
                var serviceHelperLogic = GetServiceHelperFunc();
                var openedApp = await GetApplicationFunc.Value.GetApplication(applicationKey);
                var currentSubmission = openedApp.Submissions.Cast<ISubmission>().Where(x => x.ID == submissionKey).FirstOrDefault();
                // Collects studies from the chosen submission and from every submission with an
                // equal or higher sequence number.
                var submissions = openedApp.Submissions.Cast<ISubmission>().Where(x => x.SequenceNumber >= currentSubmission.SequenceNumber).ToList();
                foreach (var sub in submissions)
                {
                    // On a cache miss, the submission tree is loaded and the cache is read again.
                    // If it is still empty, that submission adds nothing.
                    var rootNode = GetApplicationExplorer.Value.GetRootCache(applicationKey, sub.ID);
                    if (rootNode == null)
                    {
                        await GetApplicationExplorer.Value.GetSubmissionRootTree(openedApp, sub.ID, true, false, token);
                        rootNode = GetApplicationExplorer.Value.GetRootCache(applicationKey, sub.ID);
                    }
                    ArrayList elnerenList = new ArrayList();
                    if (rootNode != null)
                    {
                        foreach (EctdTreeNode regionNode in rootNode.Nodes)
                        {
                            // Walks each region subtree and fills elnerenList with the studies
                            // found for this submission.
                            RecGetAllElneren(regionNode, elnerenList, sub.SequenceNumber, sub);
                        }

                        foreach (IElneren elneren in elnerenList)
                        {
                            // Only studies whose study leaf has Normal status are listed.
                            if (elneren.StudyLeaf.LeafNodeStatus == LeafStatus.Normal)
                            {
                                ElnerenViewModel model = new ElnerenViewModel
                                {
                                    Id = elneren.StudyLeaf.ID,
                                    StudyTitle = elneren.Title,
                                    StudyID = elneren.StudyID,
                                    FolderObjectID = elneren.StudyLeaf.FolderNodeKey
                                };
                                // Duplicates are removed by study leaf ID and the first occurrence
                                // is kept, so results follow the order of the submission list.
                                if (!results.Any(x => x.Id == model.Id))
                                {
                                    results.Add(model);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"GetAllStfs throw exception", ex);
                throw;
            }
            return await Task<ElnerenViewModel[]>.FromResult(results.ToArray());
        }

        #endregion Public Method
    }
}

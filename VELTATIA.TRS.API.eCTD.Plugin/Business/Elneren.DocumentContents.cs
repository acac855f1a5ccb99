/*
 * Reads and changes the ELNEREN attached to a leaf: its categories, its list of document entries
 * and their sort order, whether it may be edited, and its audit history. Most methods follow one
 * path: load the application by key, pick the submission by ID from its Submissions, resolve the
 * leaf, and build the ELNEREN with CreateElneren(submission).GetElneren(leaf). Methods that need
 * the DTD take the submission's ELNEREN version, fall back to the first DTD not marked out of
 * date, and get IElnerenFuncDtd from the matching MEF package. Sort order changes are saved on the
 * leaf with UpdateDb, and ELNEREN changes are written through the audit trail service. Every
 * method except CheckElnerenIsRequired logs and rethrows any exception.
 */
using GARVANEX.License.Interface;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic.Helper;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.eCTD.Framework.Logic;
using VELTATIA.TRS.eCTD.Main.Logic;
using VELTATIA.TRS.WCF.DMS.Domain;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public partial class Elneren : IDisposable
    {
        #region Methods

        /// <summary>
        /// Removes every given name/value pair from the ELNEREN of the leaf; InfoType of each entry
        /// is not used here. Returns true whenever no exception occurs, including when the leaf is
        /// not found, so the result does not show whether anything was removed.
        /// </summary>
        public async Task<bool> UpdateCategoryForElneren(long applicationKey, long submissionKey, long leafNodeKey, Models.ElnerenCategoryViewModel[] categories)
        {
            bool blnResult = false;

            try
            {
                var trsApplicationLogic = TrsApplication.Value;
                var serviceHelperLogic = GetServiceHelperFunc.Invoke();
                var application = await GetApplicationFunc.Value.GetApplication(applicationKey);
                // The submission is picked by ID from the loaded application; FirstOrDefault
                // yields null when no submission matches.
                var currentSubmission = application.Submissions.Cast<ISubmission>().Where(x => x.ID == submissionKey).FirstOrDefault();

                var leaf = application.GetLeaf(leafNodeKey);
                if (leaf != null)
                {
                    var elneren = CreateElneren(currentSubmission).GetElneren(leaf);
                    // Each entry is removed by its name and value together; what happens for a
                    // pair that is not present is decided by RemoveCategory.
                    foreach (var item in categories)
                    {
                        elneren.RemoveCategory(item.Name, item.Value);
                    }
                }

                blnResult = true;
            }
            catch (Exception ex)
            {
                // The exception is logged with the method name and rethrown unchanged, so callers
                // still see the original error and stack.
                Log.Error("UpdateCategoryForElneren throw exception", ex);
                throw;
            }

            // Task.FromResult wraps a value that is already known, so this await completes at
            // once.
            return await Task.FromResult(blnResult);
        }

        /// <summary>
        /// add elneren category for study leaf
        /// </summary>
        public async Task<bool> AddCategoryForElneren(long applicationKey, long submissionKey, long leafNodeKey, Models.ElnerenCategoryViewModel[] categories)
        {
            // Only categories[0] is read, so the array must hold at least one entry. result
            // becomes true only when a category is actually added; a duplicate or a missing leaf
            // leaves it false.
            bool result = false;

            try
            {
                var trsApplicationLogic = TrsApplication.Value;
                var serviceHelperLogic = GetServiceHelperFunc.Invoke();
                var application = await GetApplicationFunc.Value.GetApplication(applicationKey);
                var currentSubmission = application.Submissions.Cast<ISubmission>().Where(x => x.ID == submissionKey).FirstOrDefault();


                // When the submission has no ELNEREN DTD version of its own, the first DTD not marked
                // out of date is used instead.
                string elnerenDTDVersion = currentSubmission.ElnerenVersion;
                if (string.IsNullOrEmpty(elnerenDTDVersion))
                {
                    // Where keeps the order of ElnerenDtdInfos, so the earliest usable entry wins;
                    // if every DTD is out of date, elnerenDtd is null and a null version is passed
                    // on to the package lookup.
                    var elnerenDtd = trsApplicationLogic.ElnerenDtdInfos.Where(t => !t.IsOutDateDtd).FirstOrDefault();
                    elnerenDTDVersion = elnerenDtd?.ElnerenDTDVersion;
                }

                VELTATIA.TRS.Common.ELNEREN.Base.Interface.IElnerenFuncDtd elnerenFunc = null;
                if (currentSubmission != null)
                {
                    // The package is looked up by DTD version and cast to the ELNEREN client
                    // package interface, whose CommonElnerenFuncDtd supplies the template used for
                    // new categories.
                    var elnerenPackage = (VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage)trsApplicationLogic.FindElnerenMefPackage(elnerenDTDVersion);
                    elnerenFunc = elnerenPackage.CommonElnerenFuncDtd;
                }
                // The ELNEREN template comes from the DTD package for the chosen version. elnerenFunc is
                // set only when the submission is found.
                var elnerenTemplate = elnerenFunc.GetElnerenTemplate(GetElnerenCategory().TemplateNodeId);

                var leaf = application.GetLeaf(leafNodeKey);
                // unmatched_category is set to true when an existing category already has the same
                // name and value, and in that case it blocks the add.
                var unmatched_category = false;
                if (leaf != null)
                {
                    var elneren = CreateElneren(currentSubmission).GetElneren(leaf);
                    // An ELNEREN with no categories takes the first requested category without any
                    // duplicate check.
                    if (elneren.ElnerenCategories.Count == 0)
                    {
                        string infoType = categories[0].InfoType;
                        elneren.AddCategory(categories[0].Name, infoType, categories[0].Value, elnerenTemplate);
                        result = true;
                    }
                    else
                    {
                        // Both name and value must match to block the add. Example: with an
                        // existing category (X, 1), a request for (X, 1) sets the flag and result
                        // stays false, while a request for (X, 2) is added.
                        foreach (IElnerenCategory item in elneren.ElnerenCategories)
                        {
                            if (item.Name == categories[0].Name && item.Value == categories[0].Value)
                            {
                                unmatched_category = true;
                                break;
                            }
                        }

                        if (!unmatched_category)
                        {
                            string infoType = categories[0].InfoType;
                            elneren.AddCategory(categories[0].Name, infoType, categories[0].Value, elnerenTemplate);
                            result = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("AddCategoryForElneren throw exception", ex);
                throw;
            }

            return await Task.FromResult(result);
        }

        /// <summary>
        /// Check Category is existed.
        /// </summary>
        public async Task<bool> CheckCategoryIsExisted(long applicationKey, long submissionKey, long leafNodeKey, Models.ElnerenCategoryViewModel[] categories)
        {
            // result is true only when the leaf exists and one of its ELNEREN categories equals
            // categories[0] in both name and value; a missing leaf gives false.
            bool result = false;

            try
            {
                var trsApplicationLogic = TrsApplication.Value;
                var serviceHelperLogic = GetServiceHelperFunc.Invoke();
                var application = await GetApplicationFunc.Value.GetApplication(applicationKey);
                var currentSubmission = application.Submissions.Cast<ISubmission>().Where(x => x.ID == submissionKey).FirstOrDefault();

                string elnerenDTDVersion = currentSubmission.ElnerenVersion;
                if (string.IsNullOrEmpty(elnerenDTDVersion))
                {
                    var elnerenDtd = trsApplicationLogic.ElnerenDtdInfos.Where(t => !t.IsOutDateDtd).FirstOrDefault();
                    elnerenDTDVersion = elnerenDtd?.ElnerenDTDVersion;
                }

                VELTATIA.TRS.Common.ELNEREN.Base.Interface.IElnerenFuncDtd elnerenFunc = null;
                if (currentSubmission != null)
                {
                    var elnerenPackage = (VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage)trsApplicationLogic.FindElnerenMefPackage(elnerenDTDVersion);
                    elnerenFunc = elnerenPackage.CommonElnerenFuncDtd;
                }
                var elnerenTemplate = elnerenFunc.GetElnerenTemplate(GetElnerenCategory().TemplateNodeId);

                var leaf = application.GetLeaf(leafNodeKey);
                if (leaf != null)
                {
                    var elneren = CreateElneren(currentSubmission).GetElneren(leaf);
                    if (elneren.ElnerenCategories.Count == 0)
                    {
                        result = false;
                    }
                    else
                    {
                        // Only the first category's name and value are checked against the ELNEREN. An
                        // ELNEREN with no categories always reports false.
                        foreach (IElnerenCategory item in elneren.ElnerenCategories)
                        {
                            if (item.Name == categories[0].Name && item.Value == categories[0].Value)
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetStudyLeaf throw exception", ex);
                throw;
            }

            return await Task.FromResult(result);
        }

        /// <summary>
        /// Get Document Contents
        /// </summary>
        public async Task<Models.ElnerenContentViewModel[]> GetDocumentContents(long applicationKey, long submissionKey, long leafNodeKey, bool autoSort)
        {
            // Builds one view model per leaf node under the ELNEREN's root folder, in list order,
            // skipping nodes hidden from the user. An empty array is returned when the leaf or its
            // ELNEREN is not found.
            var results = new List<Models.ElnerenContentViewModel>();
            try
            {
                var serviceHelperLogic = GetServiceHelperFunc.Invoke();
                var user = serviceHelperLogic.LoginService.User;

                var application = await GetApplicationFunc.Value.GetApplication(applicationKey, true, null);
                var currentNumberOfGroup = this.ApplicationExplorer.Invoke().GetNumberOfGroupAssignedToUser();
                // GetExtendedAccess takes the user ID and the number of groups assigned to that
                // user; its Item2 holds the keys of leaves hidden from this user and is used in
                // the loop below.
                var hideNodeKey = application?.GetExtendedAccess(user.ID, true, currentNumberOfGroup);
                var submission = (application.Submissions.Cast<ISubmission>()).Where(x => x.ID == submissionKey).FirstOrDefault();
                var currentSubmission = submission;

                ILeafObject leafObject;
                // A non-primary submission does not own the leaf. The submission that does own it
                // is resolved from the leaf's stored SubmissionKey, and the leaf is loaded through
                // that submission's application. File tags and the ELNEREN are then taken from that
                // owning submission, not from the requested one.
                if (submission.IsNonPrimarySubmission())
                {
                    // GetLeafInfo loads the leaf's stored data by key; its SubmissionKey must have
                    // a value here, since .Value is read directly.
                    var leaf = CreateObjectGenerator().GetLeafInfo(leafNodeKey);
                    currentSubmission = submission.GetSubmission(leaf.DataModel.SubmissionKey.Value);
                    leafObject = await this.LeafObjectBusiness().GetLeafObject(currentSubmission.ApplicationKey, leafNodeKey);
                }
                else
                {
                    leafObject = application.GetLeaf(leafNodeKey);
                }

                // File tags are fetched for the owning submission's region, so the tag names shown
                // match that submission rather than the requested one.
                var fileTags = await this.GetFileTags(currentSubmission.Region, currentSubmission);
                if (leafObject != null)
                {
                    var elneren = CreateElneren(currentSubmission).GetElneren(leafObject);
                    if (elneren != null)
                    {
                        // The nodes come back in their stored order unless autoSort is set.
                        var leafNodes = elneren.NodeGroup.RootFolder.GetLeafNodes();
                        if (autoSort)
                        {
                            // The comparer is given ElnerenUtility before Sort runs; Sort reorders
                            // leafNodes in place, and the numbering below follows that new order.
                            var comparer = new VELTATIA.TRS.API.eCTD.Plugin.Business.Comparers.LeafElnerenLifeCycleOriginComparer();
                            comparer.ElnerenUtility = ElnerenUtility.Value;
                            leafNodes.Sort(comparer);
                        }

                        // Index start at 1 as default
                        int index = 1;
                        foreach (ILeafObject n in leafNodes)
                        {
                            long? leafId = n.ReferenceLeaf?.ID;
                            // Hidden keys are compared with the reference leaf ID by their string
                            // form. A skipped node gets no index and keeps its stored SortOrder,
                            // so numbering of visible nodes has no gaps.
                            if (hideNodeKey?.Item2 != null && hideNodeKey?.Item2.Any(k => k.ToString() == leafId.ToString()) == true)
                            {
                                continue;
                            }

                            var elnerenContent = new Models.ElnerenContentViewModel()
                            {
                                Id = n.ID,
                                ApplicationID = applicationKey,
                                SubmissionID = submissionKey,
                            };

                            // A node without a reference leaf shows its own name; otherwise the
                            // referenced leaf's name is shown.
                            if (n.ReferenceLeaf == null)
                            {
                                elnerenContent.Title = n.Name;
                            }
                            else
                            {
                                elnerenContent.Title = n.ReferenceLeaf.Name;
                            }
                            // Non-placeholder nodes are shown bold; placeholders keep the model's
                            // default.
                            if (!n.IsPlaceholder)
                            {
                                elnerenContent.IsBold = true;
                            }
                            string tmpName = "";
                            string tmpValue = "";
                            string fileTag = string.Empty;
                            foreach (var item in fileTags)
                            {
                                // The node tag randomisations-scheme is compared as
                                // randomisation-scheme so it can match that file tag; the mapping
                                // depends only on the node, not on the current file tag.
                                fileTag = n.FileTag == "randomisations-scheme" ? "randomisation-scheme" : n.FileTag;

                                if (item.Name == fileTag)
                                {
                                    // On a match the display name comes from the file tag's
                                    // ToString and the value from its Name.
                                    tmpName = item.ToString();
                                    tmpValue = item.Name;
                                    break;
                                }
                            }
                            elnerenContent.SiteId = n.SiteId;
                            // With no matching file tag, both name and value fall back to the
                            // node's raw FileTag. Example: a node tag x with no match gives
                            // FileTagName x and FileTagValue x.
                            elnerenContent.FileTagName = StringHelper.IsNullOrEmpty(tmpName) ? (n.FileTag) : tmpName;
                            elnerenContent.FileTagValue = StringHelper.IsNullOrEmpty(tmpValue) ? (n.FileTag) : tmpValue;

                            if (autoSort)
                            {
                                // Save sort order for display documents on UI
                                n.SortOrder = index;
                                // Every visible node is saved and audited on each call with
                                // autoSort, even if its place did not change. Example: three
                                // visible nodes get 1, 2 and 3 in sorted order. Each node adds its
                                // own audit entry against the same study leaf, and the AuditAsync
                                // task is not awaited.
                                n.UpdateDb();

                                // Update audit on document
                                serviceHelperLogic.AuditTrailService.AuditAsync(new TrsHistory(elneren.StudyLeaf.ID, (int)Modules.Leaf, "AuditTrail.Leaf.ElnerenModified.1", new string[] { elneren.StudyID }));
                                index++;
                            }

                            // SortOrder is read after the update, so it holds the new index when
                            // autoSort is set and the stored value otherwise.
                            elnerenContent.SortOrder = n.SortOrder;

                            results.Add(elnerenContent);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Error("GetDocumentContents throw exception", ex);
                throw;
            }

            return await Task.FromResult(results.ToArray());
        }

        /// <summary>
        /// Check ELNEREN is required of study leaf or not
        /// </summary>
        public async Task<bool> CheckElnerenIsRequired(long applicationKey, long submissionKey)
        {
            // This method has no catch block, so errors reach the caller without being logged
            // here.
            var trsApplicationLogic = TrsApplication.Value;
            var serviceHelperLogic = GetServiceHelperFunc.Invoke();
            var application = await GetApplicationFunc.Value.GetApplication(applicationKey, true);
            var currentSubmission = application.Submissions.Cast<ISubmission>().Where(x => x.ID == submissionKey).FirstOrDefault();

            // Whether an ELNEREN is required is decided by the submission's region configuration
            // alone.
            return await Task.FromResult(this.FrameworkCommonLogic.IsELNERENRequired(currentSubmission.RegionConfiguration));
        }

        /// <summary>
        /// Check action 'Edit ELNEREN' is enabled or not
        /// </summary>
        public async Task<bool> CanEditElnerenAsync(long applicationKey, long submissionKey, long leafNodeKey)
        {
            // Editing is allowed only when the DTD permits it, the leaf exists in Normal state,
            // the user holds the privilege for the leaf's module, the parent section is not locked
            // by another user, and, where the region package offers primary-submission logic, the
            // submission is primary. Any failed check leaves false.
            bool result = false;

            try
            {
                var trsApplicationLogic = TrsApplication.Value;
                var serviceHelperLogic = GetServiceHelperFunc.Invoke();
                var application = await GetApplicationFunc.Value.GetApplication(applicationKey, true, null);
                var currentSubmission = application.Submissions.Cast<ISubmission>().Where(x => x.ID == submissionKey).FirstOrDefault();

                string elnerenDTDVersion = currentSubmission.ElnerenVersion;
                if (string.IsNullOrEmpty(elnerenDTDVersion))
                {
                    var elnerenDtd = trsApplicationLogic.ElnerenDtdInfos.Where(t => !t.IsOutDateDtd).FirstOrDefault();
                    elnerenDTDVersion = elnerenDtd?.ElnerenDTDVersion;
                }

                VELTATIA.TRS.Common.ELNEREN.Base.Interface.IElnerenFuncDtd elnerenFunc = null;
                if (currentSubmission != null)
                {
                    var elnerenPackage = (VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage)trsApplicationLogic.FindElnerenMefPackage(elnerenDTDVersion);
                    elnerenFunc = elnerenPackage.CommonElnerenFuncDtd;
                }
                // A null elnerenFunc skips the DTD check rather than denying editing; a DTD with
                // CanEditElneren false denies it before the leaf is even loaded.
                if (elnerenFunc != null)
                {
                    if (!elnerenFunc.CanEditElneren)
                    {
                        return false;
                    }
                }
                var leaf = application.GetLeaf(leafNodeKey);
                if (leaf != null)
                {
                    // The privilege depends on the leaf's module: Module5 leaves need
                    // EditModule5Elneren. Study leaves, and any other module, need EditStudyElneren.
                    AccessPrivileges accessPrivileges = AccessPrivileges.EditStudyElneren;
                    switch (leaf.Module)
                    {
                        case VELTATIA.TRS.Common.Data.Interface.Enums.Modules.Study:
                            accessPrivileges = AccessPrivileges.EditStudyElneren;
                            break;
                        case VELTATIA.TRS.Common.Data.Interface.Enums.Modules.Module5:
                            accessPrivileges = AccessPrivileges.EditModule5Elneren;
                            break;
                    }

                    bool isSectionLocked = false;
                    // Lock section
                    if (leaf.ParentFolder != null)
                    {
                        // Only the direct parent folder's ID is checked; a leaf with no parent
                        // folder counts as unlocked.
                        isSectionLocked = this.LockSectionBusiness.IsSectionLockedByAnotherUser(new List<long> { leaf.ParentFolder.ID });
                    }

                    // The privilege is read from the leaf's own submission, which can differ from
                    // the requested submission.
                    bool canEdit_Lifecycle = leaf.Submission.Privileges.GetPrivilege(accessPrivileges);
                    result = (leaf.LeafNodeStatus == LeafStatus.Normal) && canEdit_Lifecycle && !isSectionLocked;
                    if (result && leaf.Submission != null)
                    {
                        // The region package is found by the submission's region and version. When
                        // it offers primary-submission logic, that answer replaces result, which
                        // is already true at this point.
                        var primarySubmissionLogic = ((VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage)trsApplicationLogic.FindRegionMefPackage(currentSubmission.Region, currentSubmission.Version)).EctdPrimarySubmissionLogic;
                        if (primarySubmissionLogic != null)
                        {
                            result = primarySubmissionLogic.IsPrimarySubmission(currentSubmission);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("CanEditElnerenAsync throw exception", ex);
                throw;
            }

            return await Task.FromResult(result);
        }

        /// <summary>
        /// Modify sort order of Document Content
        /// </summary>
        public async Task<bool> ModifyDocumentContentSortOrder(Models.ElnerenContentViewModel model)
        {
            // Writes model.SortOrder to the leaf with model.Id in the model's application and
            // saves it; no other node is renumbered. Returns false only when the leaf is not
            // found.
            bool result = false;

            try
            {
                var trsApplicationLogic = TrsApplication.Value;
                var serviceHelperLogic = GetServiceHelperFunc.Invoke();
                var application = await GetApplicationFunc.Value.GetApplication(model.ApplicationID, true, null);

                var leafObject = application.GetLeaf(model.Id);
                if (leafObject != null)
                {
                    leafObject.SortOrder = model.SortOrder;
                    leafObject.UpdateDb();

                    result = true;
                }
            }
            catch (Exception ex)
            {
                Log.Error("ModifyDocumentContentSortOrder throw exception", ex);
                throw;
            }

            return await Task.FromResult(result);
        }

        /// <summary>
        /// Add audit history of modify ELNEREN
        /// </summary>
        public async Task<bool> AddAuditElnerenModified(Models.ElnerenViewModel model)
        {
            // Writes an audit entry only; no ELNEREN data is changed. The leaf is loaded by
            // model.Id and given the folder from model.FolderObjectID before the ELNEREN is looked
            // up.
            bool isSucceed = false;

            try
            {
                var serviceHelperLogic = GetServiceHelperFunc.Invoke();
                var application = await GetApplicationFunc.Value.GetApplication(model.ApplicationID);
                var currentSubmission = application.Submissions.Cast<ISubmission>().Where(x => x.ID == model.SubmissionID).FirstOrDefault();

                // Add audit trail for modified ELNEREN
                var leaf = CreateObjectGenerator().GetLeafInfo(model.Id);
                // The folder is looked up within the requested submission.
                var folder = application.GetFolderObject(currentSubmission, model.FolderObjectID);
                leaf.ParentFolder = folder;

                var elneren = CreateElneren(currentSubmission).GetElneren(leaf);
                // The audit entry is recorded against the ELNEREN's study leaf and carries the study
                // ID as its only argument.
                serviceHelperLogic.AuditTrailService.AuditAsync(new TrsHistory(elneren.StudyLeaf.ID, (int)Modules.Leaf, "AuditTrail.Leaf.ElnerenModified.1", new string[] { elneren.StudyID }));
                // isSucceed is set once the audit call has been started; the returned task is not
                // awaited.
                isSucceed = true;
            }
            catch (Exception ex)
            {
                Log.Error("AddAuditElnerenModified throw exception", ex);
                throw;
            }

            return await Task.FromResult(isSucceed);
        }

        /// <summary>
        /// Remove document contents of ELNEREN whose referenced leaf no longer exists
        /// </summary>
        public async Task<bool> ValidateDocumentContent(Models.ElnerenViewModel model)
        {
            // Returns true whenever no exception occurs, including when no ELNEREN is found and
            // nothing is checked.
            bool result = false;

            try
            {
                var trsApplicationLogic = TrsApplication.Value;
                var application = await GetApplicationFunc.Value.GetApplication(model.ApplicationID);
                var currentSubmission = application.Submissions.Cast<ISubmission>().Where(x => x.ID == model.SubmissionID).FirstOrDefault();

                // The parent folder is attached here as well so that GetElneren can find the ELNEREN that
                // holds this leaf.
                var leafNode = CreateObjectGenerator().GetLeafInfo(model.Id);
                var folder = application.GetFolderObject(currentSubmission, model.FolderObjectID);
                leafNode.ParentFolder = folder;

                var elneren = CreateElneren(currentSubmission).GetElneren(leafNode);
                if (elneren != null)
                {
                    // Only the leaf nodes returned for the ELNEREN's root folder are considered.
                    foreach (ILeafObject item in elneren.NodeGroup.RootFolder.GetLeafNodes())
                    {
                        // Only ELNEREN document entries are checked. An entry is removed when it has
                        // no reference leaf, or when its reference leaf ID no longer resolves to a
                        // leaf object.
                        if (item.LeafType == LeafType.ELNEREN_Document)
                        {
                            if(item.ReferenceLeaf == null)
                            {
                                elneren.RemoveDocContent(item);
                            }
                            else if (item.GetLeafObject(item.ReferenceLeaf.ID) == null)
                            {
                                elneren.RemoveDocContent(item);
                            }
                        }
                    }
                }

                result = true;
            }
            catch (Exception ex)
            {
                Log.Error("ValidateDocumentContent throw exception", ex);
                throw;
            }

            return await Task.FromResult(result);
        }
        #endregion
    }
}

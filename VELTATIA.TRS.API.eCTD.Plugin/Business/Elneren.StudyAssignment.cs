/*
 * Handles assigning documents to studies and tagging them inside a study. Lookups find the leaves
 * that reference a document, the study that already holds it, and the right study leaf for a
 * submission by study ID and sequence number. The validators return an ErrorMessage instead of
 * acting. AssignToStudy and AssignFileTagToDocContentLeaf throw these messages as
 * ErrorMessageException while the matching nullable accept flag is null, so the caller can ask the
 * user and retry with an answer. Only after validation does AssignLeafToStudy add the doc content,
 * flip the study leaf's type, write audit entries and let UpdateHrefForStudyFile recompute the
 * referenced document's href.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Exceptions;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Logic.Helper;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Main.Logic;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Logic;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using Path = VELTATIA.TRS.Common.Win.IO.Path;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public partial class Elneren : IDisposable
    {
        /// <summary>
        /// Get all leaf that contain reference leaf ID
        /// </summary>
        /// <param name="leafId">Reference leaf ID</param>
        public LeafObjectCollection GetLeafCollectionByReferenceLeafId(Common.Core.Interface.ISubmission currentSubmission, long leafId)
        {
            // Starts empty and is returned as is when the query yields no dataset or no tables, so
            // callers get an empty collection rather than null.
            LeafObjectCollection list = new LeafObjectCollection() { };
            var app = currentSubmission.Application;
            var set = GetLogicRegional(currentSubmission).GetLeafObject().GetReferenceLeafNodes(leafId, currentSubmission?.ID ?? 0);
            // A null dataset or one without tables leaves the result empty; only the first table
            // is read.
            if ( set != null && set.Tables.Count > 0)
            {
                foreach (DataRow row in set.Tables[0].Rows)
                {
                    // Column 0 of each row holds the ID of a leaf that references leafId, and it
                    // is resolved through the submission's application.
                    var leafid = Convert.ToInt64(row[0]);
                    var nodekeyid = Convert.ToInt64(row[1]);
                    // Rows whose leaf the application cannot resolve are skipped, so the result
                    // can be shorter than the row count.
                    var leaf = app.GetLeaf(leafid);
                    if (leaf != null)
                    {
                        list.Add(leaf);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Get Elneren that contain reference leaf ID
        /// </summary>
        /// <param name="sub">Submission view object</param>
        /// <param name="leafid">Reference leaf ID</param>
        public List<IElneren> GetElnerenByReferenceLeafID(Common.Core.Interface.ISubmission sub, long leafid)
        {
            List<IElneren> list = new List<IElneren>();
            // The study logic is resolved once for the submission and reused for every referencing
            // leaf.
            var logic = GetLogicElneren(sub);
            foreach (Common.Core.Interface.ILeafObject leafObject in GetLeafCollectionByReferenceLeafId(sub, leafid))
            {
                var elneren = logic.GetElneren(leafObject);
                // The study is added even when GetElneren returns null, so callers may receive null
                // entries.
                list.Add(elneren);
            }
            return list;
        }

        /// <summary>
        /// Collects the studies that reference the leaf and lets the framework logic pick the doc
        /// content leaf, deleting it when delete is true; with no framework logic it returns null
        /// without querying.
        /// </summary>
        public Common.Core.Interface.ILeafObject DocContentInElneren(FrameworkCommon elnerenFrameworkCommon, Common.Core.Interface.ILeafObject leaf, bool delete = false)
        {
            if (elnerenFrameworkCommon != null)
            {
                List<IElneren> stfsContainsLeaf = this.GetElnerenByReferenceLeafID(leaf.Submission, leaf.ID);
                return elnerenFrameworkCommon.DocContentInElneren(leaf, delete, stfsContainsLeaf, out bool elnerenFlag);
            }
            return null;
        }

        public IElneren GetElnerenFromDocContentReferenceLeaf(Common.Core.Interface.ILeafObject mainLeaf, Common.Core.Interface.ISubmission submission)
        {
            // The framework logic is chosen by the submission's ElnerenVersion, while the
            // reference lookup inside uses mainLeaf's own submission and ID.
            FrameworkCommon elnerenFrameworkCommon = this.ELNERENFrameworkCommonLogic(submission.ElnerenVersion);
            // Used only for its out parameter. The returned doc-content leaf is not used, and
            // foundElneren stays null when no framework logic exists for the version.
            DocContentInElneren(elnerenFrameworkCommon, mainLeaf, false, out IElneren foundElneren);
            return foundElneren;
        }

        /// <summary>
        /// Same lookup as the overload above, but it also reports which study holds the document as
        /// doc content.
        /// </summary>
        public Common.Core.Interface.ILeafObject DocContentInElneren(FrameworkCommon elnerenFrameworkCommon, Common.Core.Interface.ILeafObject leaf, bool delete, out IElneren elnerenLeafContainsDocContent)
        {
            // Reset first so the out value is null whenever framework logic is missing or the
            // framework finds nothing.
            elnerenLeafContainsDocContent = null;
            if (elnerenFrameworkCommon != null)
            {
                List<IElneren> stfsContainsLeaf = this.GetElnerenByReferenceLeafID(leaf.Submission, leaf.ID);
                return elnerenFrameworkCommon.DocContentInElneren(
                    leaf: leaf,
                    delete: delete,
                    listOfElneren: stfsContainsLeaf,
                    elnerenFlag: out bool elnerenFlag,
                    elnerenLeafContainsDocContent: out elnerenLeafContainsDocContent
                );
            }
            return null;
        }
        
        /// <summary>
        /// Get study leaf by study ID.
        /// </summary>
        /// <param name="selectedSubmission">The submission we want to search study leaf.</param>
        public Common.Core.Interface.ILeafObject GetStudyLeaf(Common.Core.Interface.ISubmission selectedSubmission, string studyID)
        {
            // Keeps the study leaf from the highest sequence number that does not exceed the
            // selected submission's. For example, with leaves in sequences 1, 3 and 5 and the
            // selected sequence 4: 1 is taken, 3 replaces it, and 5 is rejected, so the leaf from
            // sequence 3 is returned.
            LeafObjectCollection listStudyLeaf = GetStudyLeafCollectionByStudyID(selectedSubmission, studyID);
            Common.Core.Interface.ILeafObject studyLeaf = null;
            foreach (Common.Core.Interface.ILeafObject leaf in listStudyLeaf)
            {
                // A strict less-than means that with equal sequence numbers the leaf met first is
                // kept; null is returned when every leaf lies above the selected sequence.
                if (studyLeaf == null || studyLeaf.Submission.SequenceNumber < leaf.Submission.SequenceNumber)
                {
                    if (leaf.Submission.SequenceNumber <= selectedSubmission.SequenceNumber)
                    {
                        studyLeaf = leaf;
                    }
                }
            }
            return studyLeaf;
        }

        /// <summary>
        /// Get the leaf created in the submission by study ID.
        /// </summary>
        public Common.Core.Interface.ILeafObject GetStudyLeafInSubmission(Common.Core.Interface.ISubmission selectedSubmission, string studyID)
        {
            LeafObjectCollection listStudyLeaf = GetStudyLeafCollectionByStudyID(selectedSubmission, studyID);
            Common.Core.Interface.ILeafObject studyLeaf = null;
            foreach (Common.Core.Interface.ILeafObject leaf in listStudyLeaf)
            {
                // Only a leaf created in exactly this submission counts, and the first such leaf
                // wins even if several match.
                if (leaf.Submission.ID == selectedSubmission.ID)
                {
                    studyLeaf = leaf;
                    break;
                }
            }
            return studyLeaf;
        }

        /// <summary>
        /// Gets Study File
        /// </summary>
        /// <param name="fileName">File Name</param>
        /// <param name="region">Region</param>
        /// <returns>Study File</returns>
        public IStudyFile GetStudyFile(string fileName, string region)
        {
            // Delegates to the lazily created study file logic with the file name and region
            // unchanged.
            return StudyFileLogic.Value.GetStudyFile(fileName,region);
        }

        /// <summary>
        /// Get study leaf by study ID.
        /// </summary>
        public Common.Core.Interface.ILeafObject GetStudyLeaf(Common.Core.Interface.ISubmission selectedSubmission, Common.Core.Interface.IFolderObject folder, string studyId)
        {
            // Only leaves of the selected submission qualify. With a folder given, the leaf must
            // also sit in it, checked by FolderNodeKey equal to the folder ID, and non-matching
            // leaves let the search continue. With a null folder, the first leaf of the submission
            // is returned.
            foreach (Common.Core.Interface.ILeafObject leaf in GetStudyLeafCollectionByStudyID(selectedSubmission, studyId))
            {
                if (leaf.Submission.ID == selectedSubmission.ID)
                {
                    if (folder != null)
                    {
                        if (leaf.FolderNodeKey == folder.ID)
                        {
                            return leaf;
                        }
                        continue;
                    }
                    return leaf;
                }
            }
            return null;
        }

        /// <summary>
        /// The function will check the target leaf is validate to assign File Tag
        /// </summary>
        public bool IsTargetLeafValidToAssignFileTag(Common.Core.Interface.ILeafObject leaf)
        {
            // A null leaf gives false without any logic lookup.
            if (leaf != null)
            {
                // Whether a study is required comes from the region configuration of the leaf's
                // submission and is passed on so the logic can decide validity.
                var elnerenRequired = FrameworkCommonLogic.IsELNERENRequired(leaf.Submission.RegionConfiguration);
                return this.GetLogicElneren(leaf.Submission).IsTargetLeafValidToAssignFileTag(leaf, elnerenRequired);
            }
            return false;
        }
        public System.Threading.Tasks.Task<IEnumerable<WCF.DB.Objects.DescriptiveObject>> GetFileTags(string region, Common.Core.Interface.ISubmission submission)
        {
            // The additional realm narrows the file tags. A null submission or an empty realm
            // yields a null filter, and the region is lower-cased before the lookup.
            var realm = FrameworkCommonLogic.GetAdditionalRealmValue(submission?.RegionConfiguration);
            return Task.FromResult(ElnerenUtility.Value.GetFileTags(region.ToLower(), string.IsNullOrEmpty(realm) ? null : new List<string> { realm }).Cast<WCF.DB.Objects.DescriptiveObject>());
        }

        /// <summary>
        /// Three outcomes: the document is already in the current study and the same file is not
        /// allowed, giving a Warning; it is already in the current study and allowed, giving null;
        /// or it belongs to another study, giving a Confirm that names that study's ID. All three
        /// studies and leaves are required.
        /// </summary>
        public ErrorMessage ValidateDocContentLeafAlreadyAddToElneren(IElneren currentElneren, Common.Core.Interface.ILeafObject docContentLeaf, IElneren elnerenWithDocContent, bool allowSameFile)
        {
            if (currentElneren == null)
            {
                throw new ArgumentNullException(nameof(currentElneren));
            }
            if (docContentLeaf == null)
            {
                throw new ArgumentNullException(nameof(docContentLeaf));
            }
            if (elnerenWithDocContent == null)
            {
                throw new ArgumentNullException(nameof(elnerenWithDocContent));
            }

            // The doc content leaf only wraps the document, so the file name shown in the messages
            // comes from its ReferenceLeaf's href.
            Common.Core.Interface.ILeafObject leafReference = docContentLeaf.ReferenceLeaf;
            var fileName = ((Func<string, string>)leafReference.GetFileNameFromHref)(leafReference.HRef);

            // Case add same file to ELNEREN
            if (currentElneren.HasDocContent(leafReference))
            {
                if (!allowSameFile)
                {
                    return new ErrorMessage
                    {
                        MessageSubject = "DocContentAlreadyExistsInELNEREN",
                        Message = "Message.Warning.ELNEREN.DocContentAlreadyExistsInELNEREN.2",
                        Params = new List<string> { fileName, currentElneren.DefaultTitle },
                        Type = MessageType.Warning,
                    };
                }
            }

            // Case add file belong to other ELNEREN
            else
            {
                return new ErrorMessage
                {
                    MessageSubject = "CheckConfirmationRequired",
                    Message = "Message.Confirm.ELNEREN.DocContentBelongToOtherELNEREN.2",
                    Params = new List<string> { fileName, elnerenWithDocContent.StudyID },
                    Type = MessageType.Confirm,
                };
            }

            return null;
        }

        /// <summary>
        /// Finds which study already holds the source leaf as doc content; when none does, there is
        /// no conflict and null is returned.
        /// </summary>
        public ErrorMessage ValidateDocContentLeafAlreadyAddToElneren(Common.Core.Interface.ILeafObject sourceLeaf, IElneren currentElneren, bool allowSameFile)
        {
            IElneren elnerenWithDocContent = null;
            FrameworkCommon frameworkCommongLogic = this.ELNERENFrameworkCommonLogic(sourceLeaf.Submission.ElnerenVersion);
            // elnerenWithDocContent is only filled when the document is already content of some study.
            // It is passed on only when docContentLeaf is non-null, which satisfies the null
            // checks in the overload.
            Common.Core.Interface.ILeafObject docContentLeaf = DocContentInElneren(frameworkCommongLogic, sourceLeaf, false, out elnerenWithDocContent);

            ApplicationExplorerLogic logic = this.GetLogicElneren(sourceLeaf.Submission);
            if (docContentLeaf != null)
            {
                return ValidateDocContentLeafAlreadyAddToElneren(currentElneren, docContentLeaf, elnerenWithDocContent, allowSameFile);
            }

            return null;
        }
        /// <summary>
        /// Scans the leaves in the current study's root folder and compares each referenced
        /// document's file name with the source's, ignoring case. The first match gives a Confirm
        /// whose message depends on the existing entry: no file tag gives variant .2, a tag without
        /// a site ID gives .3 with the tag description, and both give .4 with the site ID too. No
        /// match gives null.
        /// </summary>
        public ErrorMessage ValidateFileNameAlreadyExistsInElneren(Common.Core.Interface.ILeafObject sourceLeaf, IElneren currentElneren, Func<string, string> getFileTagDescription)
        {
            if (sourceLeaf == null)
            {
                throw new ArgumentNullException(nameof(sourceLeaf));
            }
            if (currentElneren == null)
            {
                throw new ArgumentNullException(nameof(currentElneren));
            }
            if (getFileTagDescription == null)
            {
                throw new ArgumentNullException(nameof(getFileTagDescription));
            }

            // The source leaf's own extraction method is used for every name, so both sides of the
            // comparison follow the same rule.
            Func<string, string> getFileNameFromHref = sourceLeaf.GetFileNameFromHref;
            string currentSourceFileName = getFileNameFromHref.Invoke(sourceLeaf.HRef);

            foreach (Common.Core.Interface.ILeafObject item in currentElneren.NodeGroup.RootFolder.GetLeafNodes() as LeafObjectCollection)
            {
                // Entries without a referenced document have no file name to compare and are
                // skipped.
                if (item.ReferenceLeaf == null)
                {
                    continue;
                }

                string fileName = getFileNameFromHref.Invoke(item.ReferenceLeaf.HRef);
                if (StringHelper.Equals(fileName, currentSourceFileName, ignoreCase: true))
                {
                    // With trim, a whitespace-only tag counts as missing and picks the shortest
                    // message.
                    if (StringHelper.IsNullOrEmpty(item.FileTag, trim: true))
                    {
                        return new ErrorMessage
                        {
                            MessageSubject = "CheckConfirmationRequired",
                            Message = "Message.Confirm.ELNEREN.DocContentFileNameAlreadyExistsInELNEREN.2",
                            Params = new List<string> { fileName, currentElneren.DefaultTitle },
                            Type = MessageType.Confirm,
                        };
                    }

                    if (StringHelper.IsNullOrEmpty(item.SiteId, trim: true))
                    {
                        return new ErrorMessage
                        {
                            MessageSubject = "CheckConfirmationRequired",
                            Message = "Message.Confirm.ELNEREN.DocContentFileNameAlreadyExistsInELNEREN.3",
                            Params = new List<string> { fileName, currentElneren.DefaultTitle, getFileTagDescription.Invoke(item.FileTag) },
                            Type = MessageType.Confirm,
                        };
                    }

                    return new ErrorMessage
                    {
                        MessageSubject = "CheckConfirmationRequired",
                        Message = "Message.Confirm.ELNEREN.DocContentFileNameAlreadyExistsInELNEREN.4",
                        Params = new List<string> { fileName, currentElneren.DefaultTitle, getFileTagDescription.Invoke(item.FileTag), item.SiteId },
                        Type = MessageType.Confirm,
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Convenience overload that supplies the file tag description from the submission's study
        /// logic; when no logic exists, the check is skipped and null is returned.
        /// </summary>
        public ErrorMessage ValidateFileNameAlreadyExistsInElneren(Common.Core.Interface.ILeafObject sourceLeaf, IElneren currentElneren)
        {
            if (sourceLeaf == null)
            {
                throw new ArgumentNullException(nameof(sourceLeaf));
            }
            if (currentElneren == null)
            {
                throw new ArgumentNullException(nameof(currentElneren));
            }
            ApplicationExplorerLogic logic = GetLogicElneren(sourceLeaf.Submission);

            if(logic == null)
            {
                return null;
            }

            return ValidateFileNameAlreadyExistsInElneren(sourceLeaf, currentElneren, logic.GetFileTagDescription);
        }

        /// <summary>
        /// Gets ELNEREN information from a study leaf. </br>
        /// </summary>
        /// <returns>Study File object.</returns>
        public IElneren GetElnerenInfoFromStudyLeaf(Common.Core.Interface.ILeafObject leaf, Common.Core.Interface.ISubmission currentSubmission)
        {
            if (leaf == null)
            {
                throw new ArgumentNullException(nameof(leaf));
            }
            if (currentSubmission == null)
            {
                throw new ArgumentNullException(nameof(currentSubmission));
            }
            // Only document and study leaves can belong to a study; any other type gives null.
            if (leaf.LeafType != LeafType.Doc && leaf.LeafType != LeafType.Study)
            {
                return null;
            }

            ApplicationExplorerLogic logic = this.GetLogicElneren(currentSubmission);
            // First step: find the study the given leaf belongs to.
            IElneren elneren = logic.GetElneren(leaf);
            if (elneren == null)
            {
                return null;
            }

            // Second step: find that study's leaf in the current submission and in the given
            // leaf's folder, so the result describes the study leaf rather than the document.
            leaf = GetStudyLeaf(currentSubmission, leaf.ParentFolder, elneren.StudyID);
            if (leaf == null)
            {
                return null;
            }

            return logic.GetElneren(leaf);
        }

        /// <summary>
        /// Assign a leaf to a study
        /// </summary>
        public async Task<Common.Core.Interface.ILeafObject> AssignToStudy(Common.Core.Interface.ILeafObject sourceLeaf, IElneren currentElneren, bool allowSameFile, bool? acceptAssignToOtherELNEREN, bool? acceptSameFileName)
        {
            // The accept flags are tri-state. Null means the user has not been asked yet, so the
            // check runs and any message is thrown for the caller to confirm. True or false means
            // the user has answered, and the check is skipped. For example, a document in another
            // study first throws a Confirm, and a retry with false returns null below while a
            // retry with true goes on to assign.
            if(!acceptAssignToOtherELNEREN.HasValue)
            {
                var allowELNERENState = this.ValidateDocContentLeafAlreadyAddToElneren(sourceLeaf, currentElneren, allowSameFile);
                if(allowELNERENState != null)
                {
                    throw new ErrorMessageException(allowELNERENState);
                }
            }

            // Same pattern for duplicate file names; here an answer of false only skips the check,
            // and the assignment continues.
            if(!acceptSameFileName.HasValue)
            {
                var fileNameExistState = this.ValidateFileNameAlreadyExistsInElneren(sourceLeaf, currentElneren);
                if(fileNameExistState != null)
                {
                    throw new ErrorMessageException(fileNameExistState);
                }
            }

            // The user declined moving the document from another study, so nothing is assigned.
            if (acceptAssignToOtherELNEREN == false
                && this.ValidateDocContentLeafAlreadyAddToElneren(sourceLeaf, currentElneren, allowSameFile)?.Type == MessageType.Confirm)
            {
                // The check is rerun here, and only a Confirm result stops the assignment; a
                // same-file Warning falls through.
                return null;
            }

            // The third argument is forced to true when the other-study question was answered, or
            // the same file is not allowed, while the href-change setting is on.
            if ((acceptAssignToOtherELNEREN.HasValue || !allowSameFile) && this.AllowStudyFileHrefChange)
            {
                return await AssignLeafToStudy(sourceLeaf, currentElneren, true);
            }
            return await AssignLeafToStudy(sourceLeaf, currentElneren, allowSameFile);
        }

        public async Task<bool> AssignFileTagToDocContentLeaf(IElneren currentElneren, Common.Core.Interface.ILeafObject docContentLeaf, string fileTag, string siteId, bool? acceptOverwriteFileTag, bool? acceptOverwriteSiteId)
        {
            // Nothing changes and false is returned when there is no doc content leaf or its
            // referenced document is not in Normal status; the status check reads ReferenceLeaf
            // without a null test.
            if (docContentLeaf == null || docContentLeaf.ReferenceLeaf.LeafNodeStatus != LeafStatus.Normal)
            {
                return false;
            }
            // No change required
            if (docContentLeaf.FileTag == fileTag
                && docContentLeaf.SiteId == siteId)
            {
                // This equality is exact and case-sensitive, unlike the validators below, which
                // ignore case.
                return true;
            }

            // The file tag conflict is checked before the site ID conflict. Either one still
            // unanswered throws, and either declined answer returns false before anything is
            // changed. For example, a leaf tagged A given tag B with a null acceptOverwriteFileTag
            // throws a Confirm; a true answer moves on to the site ID check.
            ErrorMessage state = ValidateFileTagAlreadyAssigned(docContentLeaf, fileTag);

            if (state != null)
            {
                if (!acceptOverwriteFileTag.HasValue)
                {
                    throw new ErrorMessageException(state);
                }

                if (!acceptOverwriteFileTag.Value)
                {
                    return false;
                }
            }

            state = ValidateSiteIdAlreadyAssigned(docContentLeaf, siteId);

            if (state != null)
            {
                if (!acceptOverwriteSiteId.HasValue)
                {
                    throw new ErrorMessageException(state);
                }

                if (!acceptOverwriteSiteId.Value)
                {
                    return false;
                }
            }

            // The steps run in order: update the doc content, write the audit entry, then refresh
            // the href. An exception is logged and turned into false, and steps already done are
            // not rolled back.
            try
            {
                currentElneren.UpdateDocContent(docContentLeaf, docContentLeaf.Name, fileTag, siteId);
                AuditTrailService.Value.AuditAsync(new TrsHistory(LoginService.Value.User.Name, currentElneren.StudyLeaf.ID,
                    AuditAction.Update, "AuditTrail.Leaf.ElnerenModified.2", new string[] { docContentLeaf.Name, currentElneren.StudyID }));
                // Passing true makes the href logic check references against this study only, and
                // the document's current folder serves as the folder to compare against the study
                // leaf's.
                await UpdateHrefForStudyFile(docContentLeaf, currentElneren, docContentLeaf.ReferenceLeaf.ParentFolder, true, fileTag, siteId);
                return true;
            }
            catch (Exception e)
            {
                Log.Fatal(e);
            }

            return false;
        }
        /// <summary>
        /// A Confirm is raised only when the leaf already has a non-blank file tag that differs,
        /// ignoring case, from the new one. The descriptions fall back to the raw tag when there is
        /// no logic or no description.
        /// </summary>
        public ErrorMessage ValidateFileTagAlreadyAssigned(Common.Core.Interface.ILeafObject docContentLeaf, string fileTag)
        {
            if (docContentLeaf == null)
            {
                return null;
            }

            ApplicationExplorerLogic logic = this.GetLogicElneren(docContentLeaf.Submission);

            if (!StringHelper.IsNullOrEmpty(docContentLeaf.FileTag, trim: true)
                && !StringHelper.Equals(docContentLeaf.FileTag, fileTag, ignoreCase: true))
            {
                return new ErrorMessage
                {
                    Message = "Message.Confirm.ELNEREN.FileTagAlreadyAssigned.3",
                    Params = new List<string>
                    {
                        docContentLeaf.Name,
                        logic?.GetFileTagDescription(docContentLeaf.FileTag) ?? docContentLeaf.FileTag,
                        logic?.GetFileTagDescription(fileTag) ?? fileTag,
                    },
                    Type = MessageType.Confirm,
                };
            }

            return null;
        }

        /// <summary>
        /// The logic reports invalid categories as one comma-separated string through its out
        /// parameter. An empty result gives an empty sequence; otherwise "A,B" becomes ["A","B"]
        /// with no trimming around the parts.
        /// </summary>
        public async Task<IEnumerable<string>> GetInvalidElnerenCategories(Common.Core.Interface.ILeafObject elnerenLeaf, string folderPath)
        {
            this.GetLogicElneren(elnerenLeaf.Submission).AreElnerenCategoriesInValid(elnerenLeaf, folderPath, out string invalidCategories);
            IEnumerable<string> invalidCategoryList = Enumerable.Empty<string>();

            if (!string.IsNullOrEmpty(invalidCategories))
            {
                invalidCategoryList = invalidCategories.Split(',');
            }

            return await System.Threading.Tasks.Task.FromResult(invalidCategoryList);
        }

        /// <summary>
        /// A Confirm is raised when the leaf has a non-blank file tag and its site ID differs,
        /// ignoring case, from the new one. A leaf without a file tag gives null whatever its site
        /// ID.
        /// </summary>
        public ErrorMessage ValidateSiteIdAlreadyAssigned(Common.Core.Interface.ILeafObject docContentLeaf, string siteId)
        {
            if (docContentLeaf == null)
            {
                return null;
            }

            ApplicationExplorerLogic logic = this.GetLogicElneren(docContentLeaf.Submission);

            if (!StringHelper.IsNullOrEmpty(docContentLeaf.FileTag, trim: true)
                && !StringHelper.Equals(docContentLeaf.SiteId, siteId, ignoreCase: true))
            {
                return new ErrorMessage
                {
                    Message = "Message.Confirm.ELNEREN.SiteIdAlreadyAssigned.4",
                    Params = new List<string>
                    {
                        docContentLeaf.Name,
                        logic?.GetFileTagDescription(docContentLeaf.FileTag) ?? docContentLeaf.FileTag,
                        docContentLeaf.SiteId,
                        siteId,
                    },
                    Type = MessageType.Confirm,
                };
            }

            return null;
        }

        /// <summary>
        /// The file tag and site ID default to empty and are passed both to the new doc content and
        /// to the href mapping.
        /// </summary>
        private async Task<Common.Core.Interface.ILeafObject> AssignLeafToStudy(Common.Core.Interface.ILeafObject sourceLeaf, IElneren currentElneren, bool allowSameFile, string fileTag = "", string siteId = "")
        {
            if (sourceLeaf == null)
            {
                throw new ArgumentNullException(nameof(sourceLeaf));
            }
            if (currentElneren == null)
            {
                throw new ArgumentNullException(nameof(currentElneren));
            }

            // Get previous folder before ref leaf is added to ELNEREN
            Common.Core.Interface.IFolderObject currentFolder = sourceLeaf.ParentFolder;
            // The doc content leaf created here references the source leaf by ID; it is returned,
            // and its referenced document's href is refreshed below.
            Common.Core.Interface.ILeafObject docContentLeaf = currentElneren.AddDocContent(sourceLeaf.ID, sourceLeaf.Name, fileTag, siteId);

            bool saveLeafToDB = false;
            // A study leaf still typed Study holds no document yet. A placeholder source is only
            // audited, and the type stays Study. Any other source switches the type to Doc, saves
            // it and audits it, so later assignments to the same study skip this block.
            if (currentElneren.StudyLeaf.LeafType == LeafType.Study)
            {
                // Add to audit trail when document leaf is placeholder
                if (sourceLeaf.LeafType == LeafType.Placeholder)
                {
                    AuditTrailService.Value.AuditAsync(new TrsHistory(LoginService.Value.User.Name, currentElneren.StudyLeaf.ID,
                                      AuditAction.Update, "AuditTrail.PlaceholderLeaf.AddedToElneren.2", new string[] { sourceLeaf.Name, currentElneren.StudyID }));
                }

                saveLeafToDB = true;
            }

            if (saveLeafToDB && sourceLeaf.LeafType != LeafType.Placeholder)
            {
                currentElneren.StudyLeaf.LeafType = LeafType.Doc;
                currentElneren.StudyLeaf.UpdateDb();

                AuditTrailService.Value.AuditAsync(new TrsHistory(LoginService.Value.User.Name, currentElneren.StudyLeaf.ID,
                                      AuditAction.Update, "AuditTrail.PlaceholderLeaf.ElnerenModified.1", new string[] { currentElneren.StudyID }));
            }

            // The folder captured before AddDocContent decides below whether the href is updated
            // at all.
            await UpdateHrefForStudyFile(docContentLeaf, currentElneren, currentFolder, false, fileTag, siteId);
            
            return docContentLeaf;
        }

        private async Task UpdateHrefForStudyFile(Common.Core.Interface.ILeafObject docContentLeaf, IElneren currentElneren, Common.Core.Interface.IFolderObject currentFolder, bool isUpdateFileTag, string fileTag = "", string siteId = "")
        {
            Common.Core.Interface.ILeafObject leafReference = docContentLeaf.ReferenceLeaf;
            // Only update for ELNEREN which is on the flow of leaf originally
            if (currentFolder != null && StringHelper.Equals(currentFolder.LeafPath, currentElneren.StudyLeaf.ParentFolder.LeafPath, ignoreCase: true))
            {
                // Read straight from the application settings: a missing key or any value other
                // than "1" means false.
                bool isStudyFileHrefChange = false;
                if (ConfigurationManager.AppSettings["AllowStudyFileHrefChange"] != null)
                {
                    isStudyFileHrefChange = ConfigurationManager.AppSettings.Get("AllowStudyFileHrefChange") == "1" ? true : false;
                }                

                // The referenced document is placed back into the captured folder before the
                // template comparison.
                leafReference.ParentFolder = currentFolder;

                // Only a folder with the same template node as the study leaf's folder gets a new
                // href.
                if (currentElneren.StudyLeaf.ParentFolder.TemplateNodeID == leafReference.ParentFolder.TemplateNodeID)
                {

                    ApplicationExplorerLogic logic = this.GetLogicElneren(leafReference.Submission);

                    bool elnerenFlag = false;

                    if (isUpdateFileTag)
                    {
                        // With a file tag update, the reference is checked against this study;
                        // otherwise it is checked against any study.
                        elnerenFlag = logic.LeafAlreadyReferenced(leafReference, currentElneren);
                    }
                    else
                    {
                        elnerenFlag = logic.LeafAlreadyReferenced(leafReference);
                    }

                    // A document that is already referenced keeps its href unless href changes are
                    // enabled in the settings.
                    if (elnerenFlag && !isStudyFileHrefChange) return;

                    string leafReferenceFileName = leafReference.GetFileNameFromHref(leafReference.HRef);
                    // Only update when leaf is not Study File
                    if (leafReference.LeafType != LeafType.StudyFile)
                    {
                        // The target folder is resolved from the study, file tag and site ID, so a
                        // changed tag or site can move the file.
                        string folderMapping = logic.ResolveFolderMapping(currentElneren, fileTag, siteId);

                        // Apply case change (ignore or not, as configured), based on the length limit
                        // Apply case change in the displaying of Study File path, if all following conditions are met:
                        // -1) Ignore change for Uppercase is set to False
                        // -2) Leaf Title has '_' in text (except the leading and/or trailing cases)
                        bool ignoreNameCaseChange = false;
                        // The name case change is set to be ignored when the leaf ignores
                        // underscores or its file name has an underscore at any position.
                        if (leafReference.IgnoreUnderscores)
                        {
                            ignoreNameCaseChange = true;
                        }
                        else if (leafReferenceFileName.IndexOf("_") != -1)
                        {
                            ignoreNameCaseChange = true;
                        }
                        // The ICH naming check is enabled only when the current href passes the
                        // leaf's own validity test; the stored flag steers both the title
                        // formatting and the lower-casing below.
                        leafReference.EnableIchNamingCheck = leafReference?.IsValidHref(
                            leafReference.HRef
                        ) ?? false;
                        // The file name is formatted to a 64-character limit with the case rule
                        // and the leaf's eCTD configuration.
                        string validatedFileName = new DmsDocumentHelper().FormatTitle(
                            leafReferenceFileName, 64, true, ignoreNameCaseChange,
                            leafReference.EctdConfigs as Common.Configuration.Logic.ConfigCollection,
                            leafReference.EnableIchNamingCheck
                        );
                        folderMapping = Path.Combine(folderMapping, validatedFileName);
                        // Backslashes become forward slashes, and the ICH check also lower-cases
                        // the path: "a\B.pdf" becomes "a/b.pdf" with the check and "a/B.pdf"
                        // without it.
                        string newLeafHref = leafReference.EnableIchNamingCheck ?
                            folderMapping.ToLower().Replace('\\', '/') :
                            folderMapping.Replace('\\', '/');

                        // The new href is applied through the study so that the doc content leaf
                        // and the study stay consistent.
                        await SetNewHref(currentElneren, docContentLeaf, newLeafHref);
                    }
                }
            }
        }

        /// <summary>
        /// A null or empty value gives the Enter error, and a value the utility rejects gives the
        /// InvalidChars error. Both are Warnings with "Site ID" as the parameter, and a valid value
        /// gives null. Whitespace-only input is left to IsValidSiteID.
        /// </summary>
        public ErrorMessage ValidateSiteId(string siteId)
        {
            string errorCode = string.Empty;
            if (string.IsNullOrEmpty(siteId))
            {
                errorCode = "Message.Error.Enter.1";
            }
            else if (!ElnerenUtility.Value.IsValidSiteID(siteId))
            {
                errorCode = "Message.Error.InvalidChars.1";
            }

            if (!string.IsNullOrEmpty(errorCode))
            {
                return new ErrorMessage
                {
                    Message = errorCode,
                    Params = new List<string> { "Site ID" },
                    Type = MessageType.Warning, 
                };
            }

            return null;
        }
    }
}

/*
 * Holds three public operations and a Dispose for the Elneren class.
 * ImportStudyPlaceholderTemplate loads a placeholder template and saves its leaves either under a
 * new ELNEREN with a study leaf or under a new node group folder. RemoveDocumentContents chooses
 * one of two submission services by application name. AssignDocumentContentToElneren runs two
 * confirmation checks before assigning a leaf to a study. The import reads the TrsApplication and
 * GetApplicationExplorer members, which Dispose sets to null, so the import has to run before
 * Dispose.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Exceptions;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.FirstDoc.Services;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.PDF.Vlm;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Framework.Logic;
using VELTATIA.TRS.eCTD.Placeholder.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Logic;
using VELTATIA.TRS.Job.Logic;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public partial class Elneren : IDisposable
    {
        /// <summary>
        /// One static logger per type, named from the declaring type found by reflection; each
        /// catch below logs to it before rethrowing.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
		/// Imports the ELNEREN placeholder file and creates an ELNEREN.
		/// </summary>
		/// <param name="model">The ELNEREN data and the template to be imported from which the ELNEREN is created.</param>
		/// <param name="dictMessage">The localized messages used for the result.</param>
		/// <returns>The import result holding the success flag and a message string.</returns>
		public async Task<ImportPlaceholderElnerenTemplateResult> ImportStudyPlaceholderTemplate(ElnerenViewModel model, Dictionary<string, string> dictMessage)
        {
            // Two paths. Without node extension, this creates an ELNEREN and its study leaf, then
            // saves the template's placeholder leaves under that ELNEREN. With node extension, it
            // creates a node group folder and saves the leaves there without an ELNEREN. Every
            // dictMessage key used below must be present, since the Dictionary indexer throws on a
            // missing key.
            var result = new ImportPlaceholderElnerenTemplateResult();
            // Declared outside the try so the finally block can reset both on every exit.
            XmlDocument doc = null;
            XmlNode placeholderNode = null;
            try
            {
                // Supplies the ELNEREN DTD list and the MEF package lookups used below.
                var trsApplicationLogic = TrsApplication.Value;
                var serviceHelper = GetServiceHelperFunc.Invoke();
                var application = await GetApplicationFunc.Value.GetApplication(model.ApplicationID);

                // The submission is picked from the application's submissions by
                // model.SubmissionID.
                var submission = application.Submissions.Cast<ISubmission>().Where(x => x.ID == model.SubmissionID).FirstOrDefault();
                var explorerLogic = GetApplicationExplorer.Value;
                // ectdNode gives two things: FolderObject, which becomes the parent of every new
                // leaf or folder, and Tag, which is used for the in-memory insert and refresh.
                EctdTreeNode ectdNode = explorerLogic.GetEctdNode(model.ApplicationID, model.SubmissionID, model.FolderObjectID, false);

                IElneren newElneren = null;

                var elnerenVersion = submission.ElnerenVersion;
                // A submission without its own ELNEREN version falls back to the first DTD info not
                // marked outdated. If there is none, elnerenVersion stays null.
                if (string.IsNullOrEmpty(elnerenVersion))
                {
                    elnerenVersion = trsApplicationLogic.ElnerenDtdInfos.Where(t => !t.IsOutDateDtd).FirstOrDefault()?.ElnerenDTDVersion;
                }
                // A null doc returns before anything is created.
                doc = await GetImportTemplate().LoadTemplate(model.ElnerenTemplate);
                if (doc == null)
                {
                    result.Message = dictMessage["Placeholder.Import.Template.ELNERENTemplate.NotAvailable"];
                    return await Task.FromResult(result);
                }
                if (!model.IsCreateNodeExtension)
                {
                    // If the region configuration does not require an ELNEREN, the caller gets the
                    // ElnerenNotSupported message and nothing is created.
                    if (FrameworkCommonLogic.IsELNERENRequired(submission.RegionConfiguration))
                    {
                        IElnerenFuncDtd elnerenFuncDtd = null;
                        if (submission != null)
                        {
                            elnerenFuncDtd = ((VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage)trsApplicationLogic.FindElnerenMefPackage(elnerenVersion)).CommonElnerenFuncDtd;
                        }
                        newElneren = elnerenFuncDtd.CreateElneren(ectdNode.FolderObject);
                        if (newElneren == null)
                        {
                            result.Message = dictMessage["Placeholder.Import.Template.ELNERENTemplate.NotAvailable"];
                            return await Task.FromResult(result);
                        }
                        // StudyTitle and StudyID are stored trimmed here. The node extension path
                        // passes them to CreateNodeExtension untrimmed.
                        newElneren.Title = model.StudyTitle.Trim();
                        newElneren.IsByPassNamingConvention = model.IsByPassNamingConvention;
                        newElneren.StudyID = model.StudyID.Trim();
                        var newStudyLeaf = ((VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage)trsApplicationLogic.FindElnerenMefPackage(elnerenVersion)).EctdElnerenDtd.CreateLeafObjectWithParam(LeafType.Study);
                        // One title is computed from the trimmed StudyID and Title plus the
                        // default-title and naming-convention flags, and it is used as both Name
                        // and Description.
                        string newTitle = CommonService.GetNewTitle(model.StudyID.Trim(), model.Title.Trim(), model.IsDefaultTitleRequired, model.IsByPassNamingConvention);
                        newStudyLeaf.Name = newStudyLeaf.Description = newTitle;
                        newStudyLeaf.Operation = Operation.New;
                        newStudyLeaf.ModifiedFile = "";
                        newStudyLeaf.ParentFolder = ectdNode.FolderObject;
                        // Each new study leaf goes after the existing leaves of the folder. For
                        // example, a MaxSortOrder of 3 gives the leaf a SortOrder of 4.
                        double maxSortOrder = (ectdNode.FolderObject.GetLeafNodes() as LeafObjectCollection).MaxSortOrder;
                        newStudyLeaf.SortOrder = maxSortOrder + 1d;
                        // NodeGroupKey ties the study leaf to the new ELNEREN through its ID.
                        newStudyLeaf.NodeGroupKey = newElneren.ID;

                        // PrepareHref fills xlinkHref, which is copied into HRef before InsertDb
                        // so that the inserted leaf carries the link.
                        newStudyLeaf.PrepareHref(string.Empty, model.IsByPassNamingConvention);
                        newStudyLeaf.HRef = newStudyLeaf.xlinkHref;
                        newStudyLeaf.InsertDb();
                        // The audit entry is keyed by the new leaf's ID, which exists only after
                        // InsertDb, and it records the trimmed StudyID.
                        serviceHelper.AuditTrailService.Audit(new TrsHistory(newStudyLeaf.ID, 4, "AuditTrail.PlaceholderLeaf.ElnerenCreated.1", newElneren.StudyID));

                        // When Tag is not an IFolderObject, the leaf is only written to the
                        // database and is not added to the in-memory folder.
                        var tmFolder = ectdNode.Tag as IFolderObject;
                        if (tmFolder != null)
                        {
                            tmFolder.InsertLeaf(newStudyLeaf);
                        }

                        // Links the ELNEREN to its study leaf, matching the NodeGroupKey set on
                        // the leaf.
                        newElneren.StudyLeaf = newStudyLeaf;
                    }
                    else
                    {
                        result.Message = dictMessage["PlaceholderElneren.Import.Template.ElnerenNotSupported"];
                        return await Task.FromResult(result);
                    }
                }

                //Get Template doc file
                var templateSummary = doc.SelectNodes("/ectdxpress-placeholder/placeholders/placeholder")[0];
                // XmlNodeList's indexer returns null when nothing matches, so a template without a
                // placeholder element yields null here and not an exception.
                placeholderNode = templateSummary;
                var bResult = false;
                // Three cases. A placeholder is present and there is no extension: save under the
                // new ELNEREN. Extension: save under the new folder, whatever templateSummary
                // holds. Neither: the formatted failure message.
                if (templateSummary != null && !model.IsCreateNodeExtension)
                {
                    if (newElneren == null)
                    {
                        result.Message = dictMessage["PlaceholderElneren.Import.Template.ImportPlaceholderElnerenNotSupported"];
                        return await Task.FromResult(result);
                    }
                    bResult = CommonService.SavePlaceHolderLeaves(templateSummary, ectdNode.FolderObject, submission, newElneren);
                }
                else if (model.IsCreateNodeExtension)
                {
                    // Unlike the ELNEREN path, the title and ID go to CreateNodeExtension without
                    // trimming, and the module folder name is empty.
                    var elnerenTemplateTitle = model.StudyTitle;
                    var elnerenTemplateId = model.StudyID;
                    var folderModuleFolderName = string.Empty;
                    var createNodeGroupExtension = true;
                    IFolderObject newFolder = null;
                    var elnerenLogic = ELNERENFrameworkCommonLogic(elnerenVersion);
                    // A null node group skips the save, so bResult stays false and the caller gets
                    // the FailedXml message.
                    var iNodeGroup = elnerenLogic.CreateNodeExtension(ectdNode.FolderObject, createNodeGroupExtension, elnerenTemplateTitle, elnerenTemplateId, folderModuleFolderName);
                    if (iNodeGroup != null)
                    {
                        // The lifecycle folder is refreshed so that its subfolders include the
                        // folder just created for the node group.
                        if (ectdNode.Tag is ILifeCycleFolder)
                        {
                            ((ILifeCycleFolder)ectdNode.Tag).Refresh();
                        }
                        var folderObjectInstance = GetFolderObjectInstance(submission);
                        // Looks up the folder that belongs to the new node group by its ID.
                        newFolder = folderObjectInstance.GetFolderObjectFromNodeGroup(iNodeGroup.ID, string.Empty);
                        // There is one possibility no ELNEREN created, return empty back. 
                        if (newFolder == null)
                        {
                            // Returns with no message set and ImportSuccess left at its default.
                            return await Task.FromResult(result);
                        }

                        // Taking newly created ELNEREN folder
                        foreach (IFolderObject sf in ectdNode.FolderObject.SubFolders)
                        {
                            // Swaps in the matching instance from ectdNode.FolderObject.SubFolders
                            // so the leaves attach to the object held by that folder. If no ID
                            // matches, the looked-up folder is kept.
                            if (newFolder.ID == sf.ID)
                            {
                                newFolder = sf;
                                break;
                            }
                        }

                        // Passing null for the ELNEREN means the leaves are saved with no ELNEREN
                        // attached.
                        bResult = CommonService.SavePlaceHolderLeaves(templateSummary, newFolder, submission, null);
                    }
                }
                else
                {
                    // Reached only without node extension after an ELNEREN was created, since the
                    // earlier branches return otherwise, so newElneren.StudyID can be read here.
                    result.Message = string.Format(dictMessage["PlaceholderElneren.Import.Template.ImportPlaceholderElnerenFailed"], newElneren.StudyID);
                    return await Task.FromResult(result);
                }
                // Success is reported only when SavePlaceHolderLeaves returned true; every other
                // outcome gets the FailedXml message.
                if (bResult == true)
                {
                    result.Message = dictMessage["PlaceholderElneren.Import.Template.ImportPlaceholderElnerenSuccess"];
                    result.ImportSuccess = true;
                    return await Task.FromResult(result);
                }
                result.Message = dictMessage["PlaceholderElneren.Import.Template.ImportPlaceholderElnerenFailedXml"];
                return await Task.FromResult(result);
            }
            catch (Exception ex)
            {
                Log.Error($"ImportStudyPlaceholderTemplate throw exception", ex);
                // A bare throw rethrows the exception with its stack trace unchanged after
                // logging.
                throw;
            }
            finally
            {
                // Runs after every return and every throw in the try block.
                placeholderNode = null;
                doc = null;
            }
        }

        /// <summary>
        /// leafNodeKeys is a JSON array of leaf IDs, such as "[12,15]", deserialized into a list of
        /// longs. The returned array comes from whichever submission service is chosen.
        /// </summary>
        public async Task<long[]> RemoveDocumentContents(long applicationKey, long submissionKey, string leafNodeKeys)
        {
            var submission = (await GetApplicationFunc.Value.GetApplication(applicationKey)).Submissions.Cast<ISubmission>().Where(x => x.ID == submissionKey).FirstOrDefault();
            var lstLeafKeys = JsonConvert.DeserializeObject<List<long>>(leafNodeKeys);
            // The three exact application names shown here send the leaves back to their module
            // folder; any other name removes the document contents.
            if (submission.Application.Name == "API" || submission.Application.Name == "MHRA" || submission.Application.Name == "Health Canada")
            {
                return await CommonService.SubmissionCommonService().MoveBackFilesToModuleFolder(submission, lstLeafKeys);
            }
            else
            {
                return await CommonService.SubmissionCommonService().RemoveDocumentContents(submission, lstLeafKeys);
            }
        }

        /// <summary>
        /// allowSameFile is used both by the other-ELNEREN validation and by the final assignment.
        /// The two nullable flags carry the user's answers to the prompts raised by earlier calls.
        /// </summary>
        public async Task<ILeafObject> AssignDocumentContentToElneren(ILeafObject sourceLeaf, IElneren currentElneren, bool allowSameFile = false, bool? acceptAssignToOtherELNEREN = null, bool? acceptSameFileName = null)
        {
            // Both checks below follow the same protocol. A NeedToAccept message with a null flag
            // throws ErrorMessageException carrying the prompt. A false flag returns null without
            // assigning, and true continues. Any other message type always throws. The other-ELNEREN
            // check runs first, so a retry after the file name prompt must pass
            // acceptAssignToOtherELNEREN again.
            IElneren elneren = null;
            // The framework logic is chosen by the ELNEREN version of the source leaf's
            // submission.
            var frameworkCommon = ELNERENFrameworkCommonLogic(sourceLeaf.Submission.ElnerenVersion);
            // elneren receives the ELNEREN that already holds this content. A null result skips the first
            // check.
            var docContentInOtherElnerenResult = DocContentInElneren(frameworkCommon, sourceLeaf, false, out elneren);
            // The explorer logic provides GetFileTagDescription, which the file name check
            // receives as a delegate.
            var applicationExplorerLogic = GetLogicElneren(sourceLeaf.Submission);
            if (docContentInOtherElnerenResult != null)
            {
                // Checks whether the content already held by elneren may also go to
                // currentElneren. A null result means there is nothing to confirm.
                var validateResult = ValidateDocContentLeafAlreadyAddToElneren(currentElneren, docContentInOtherElnerenResult, elneren, allowSameFile);
                if (validateResult != null)
                {
                    if (validateResult.Type == MessageType.NeedToAccept)
                    {
                        if (!acceptAssignToOtherELNEREN.HasValue)
                        {
                            throw new ErrorMessageException(validateResult);
                        }
                        // No to reject assign same file leaf to other ELNEREN.
                        else if (!acceptAssignToOtherELNEREN.Value)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        throw new ErrorMessageException(validateResult);
                    }
                }
            }
            // This check runs even when the first one found nothing, and it compares the leaf's
            // file name against the names already in currentElneren.
            var validateSameFilename = ValidateFileNameAlreadyExistsInElneren(sourceLeaf, currentElneren, applicationExplorerLogic.GetFileTagDescription);
            if (validateSameFilename != null)
            {
                if (validateSameFilename.Type == MessageType.NeedToAccept)
                {
                    if (!acceptSameFileName.HasValue)
                    {
                        throw new ErrorMessageException(validateSameFilename);
                    }
                    // No to reject assign same file leaf to other ELNEREN.
                    else if (!acceptSameFileName.Value)
                    {
                        return null;
                    }
                }
                else
                {
                    throw new ErrorMessageException(validateSameFilename);
                }
            }
            // Reached only after each check either found nothing or was accepted with a true flag;
            // the assignment itself is done by AssignLeafToStudy.
            return await AssignLeafToStudy(sourceLeaf, currentElneren, allowSameFile);
        }

        /// <summary>
        /// Sets six injected dependency members to null. After this, the import cannot reach
        /// TrsApplication or GetApplicationExplorer.
        /// </summary>
        public void Dispose()
        {
            GetApplicationExplorer = null;
            TrsApplication = null;
            CreateLifeCycleFolder = null;
            GetElnerenCategory = null;
            CreateEctdDragDrop = null;
            CreateStudyFile = null;
        }
    }
}

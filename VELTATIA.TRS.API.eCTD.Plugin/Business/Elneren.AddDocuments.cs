/*
 * Collects, links and creates ELNEREN study leaves in an eCTD application, and checks placeholder
 * templates before import. RecGetAllElneren walks the eCTD tree and gathers the study files and
 * placeholders the user may edit. AddToElneren attaches a document to a study and may rename and
 * move the document's file into the mapped folder. The lookup methods report whether a document is
 * already in a study or shares a file name with one of its references. AddPlaceholderElneren
 * creates a new study with a placeholder leaf, and the two template methods validate placeholder
 * XML. The public async methods that take an application key load it through GetApplicationFunc,
 * find the submission by ID, and resolve an IElneren from it; errors are logged and rethrown, and
 * results are wrapped with Task.FromResult after synchronous work.
 */
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using LeafType = VELTATIA.TRS.Common.Data.Interface.Enums.LeafType;
using Microsoft.Extensions.Localization;
using VELTATIA.TRS.API.eCTD.Integration;
using VELTATIA.TRS.Common.Configuration.AppSetting;
using VELTATIA.TRS.Common.Configuration.Logic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.PDF.Vlm;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Main.Logic;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using log4net;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.ICH.Package;
using VELTATIA.TRS.API.Core;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using System.IO;
using Path = VELTATIA.TRS.Common.Win.IO.Path;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public partial class Elneren : IDisposable
    {
        /// <summary>
        /// Recursively gathers editable study files and placeholders under a node into elnerenList.
        /// </summary>
        public void RecGetAllElneren(EctdTreeNode node, ArrayList elnerenList, int currentSeqNumber, ISubmission submission)
        {
            // Study nodes are rejected both here and before each recursive call, so study subtrees
            // are never descended.
            if (node is EctdStudyTreeNode) return;

            var leaf = node.LeafObject;
            if (leaf != null)
            {
                // Only ELNEREN files and placeholders from the current or a later sequence
                // qualify. Other leaves fall through to the child walk.
                if (((leaf.LeafType == LeafType.ELNEREN_File) || (leaf.LeafType == LeafType.Placeholder))
                    && (leaf.Submission.SequenceNumber >= currentSeqNumber))
                {
                    // The leaf's own submission must grant Write or Delete. Without either, the
                    // leaf is not collected but its children are still searched.
                    if (leaf.Submission.Privileges.GetPrivilege(AccessPrivileges.Write) ||
                        leaf.Submission.Privileges.GetPrivilege(AccessPrivileges.Delete))
                    {
                        var ectdMainApp = TrsApplication.Value;

                        // Falls back to the first DTD not marked outdated when the submission has
                        // no ELNEREN version; if none exists, dtd stays null.
                        string dtd = submission.ElnerenVersion;
                        if (string.IsNullOrEmpty(dtd))
                        {
                            dtd = ectdMainApp.ElnerenDtdInfos.FirstOrDefault(t => !t.IsOutDateDtd)?.ElnerenDTDVersion;
                        }

                        // The package is chosen by DTD version alone, so every leaf found in one
                        // walk is resolved through the same ELNEREN logic.
                        var packageInfo = (ectdMainApp.FindElnerenMefPackage(dtd) as VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage);
                        var elneren = packageInfo.EctdElnerenDtd.ElnerenLogic().GetElneren(leaf);
                        // A qualifying leaf ends this branch whether or not it is added. Studies
                        // whose submission is non-primary are dropped rather than collected.
                        if (elneren.Submission != null && elneren.Submission.IsNonPrimarySubmission())
                        {
                            return;
                        }
                        elnerenList.Add(elneren);
                        return;
                    }
                }
            }

            // Reached only when the node itself did not qualify, so children of an added study
            // leaf are not visited.
            foreach (EctdTreeNode childNode in node.Nodes)
            {
                if (childNode is EctdStudyTreeNode) continue;
                RecGetAllElneren(childNode, elnerenList, currentSeqNumber, submission);
            }
        }

        /// <summary>
        /// Records the document in the study and, when both share a template folder, moves the
        /// document to the mapped href. The result is true on every path that does not throw,
        /// including the early returns.
        /// </summary>
        public async Task<bool> AddToElneren(ElnerenContentViewModel documentContent)
        {
            bool result = false;
            try
            {
                var ectdMainApp = TrsApplication.Value;
                var serviceHelperLogic = GetServiceHelperFunc();
                IApplication appLogic = await this.GetApplicationFunc.Value.GetApplication(documentContent.ApplicationID);
                ISubmission submission = appLogic.Submissions.Cast<ISubmission>().Where(x => x.ID == documentContent.SubmissionID).FirstOrDefault();

                FrameworkCommon frameworkCommon = ELNERENFrameworkCommonLogic(submission.ElnerenVersion);

                string title = documentContent.Title;
                string fileTagValue = documentContent.FileTagValue;
                string siteId = documentContent.SiteId.Trim();

                ILeafObject documentLeaf = appLogic.GetLeaf(documentContent.Id);
                // documentLeaf is the document being attached; modifiedLeaf is the study leaf
                // named by ElnerenModel.Id.
                ILeafObject modifiedLeaf = appLogic.GetLeaf(documentContent.ElnerenModel.Id);

                // The href is captured before any rename so MoveFileToHref can later find the file
                // at its previous location.
                string oldHref = documentLeaf?.HRef;

                IElneren elneren = null;
                bool allowStudyFileHrefChange = this.AllowStudyFileHrefChange;
                if (documentLeaf != null)
                {
                    elneren = CreateElneren(submission).GetElneren(modifiedLeaf);
                    // The document content is recorded in the study before any href change, so it
                    // is kept even when the move below is skipped.
                    elneren.AddDocContent(documentLeaf.ID, title, fileTagValue, siteId);

                    // A placeholder study becomes a real ELNEREN file once an actual document, not
                    // a placeholder reference, is attached. The change is saved at once.
                    if (elneren.StudyLeaf.LeafType == LeafType.Placeholder && documentLeaf.LeafType != LeafType.PlaceholderReference)
                    {
                        elneren.StudyLeaf.LeafType = LeafType.ELNEREN_File;
                        elneren.StudyLeaf.UpdateDb();
                    }

                    // Renaming and moving happen only when the study and the document sit under
                    // the same template node; otherwise only the content record above is made.
                    if (elneren.StudyLeaf.ParentFolder.TemplateNodeID == documentLeaf.ParentFolder.TemplateNodeID)
                    {

                        // An already referenced document is left where it is unless href changes
                        // are allowed. Terminology references are never moved in either case.
                        if (LeafAlreadyReferenced(documentLeaf, elneren, submission) && !allowStudyFileHrefChange)
                        {
                            return await Task.FromResult(true);
                        }
                        else
                        {
                            if (documentLeaf.LeafType == LeafType.TerminologyReference)
                            {
                                return await Task.FromResult(true);
                            }
                        }

                        #region Mapping document to other folder
                        // The target folder href is derived from the file tag value and the
                        // trimmed site id.
                        var mappingFolderHref = CreateElneren(submission).ResolveFolderMapping(elneren, fileTagValue, siteId);
                        #endregion

                        var newHref = "";
                        bool ignoreUnderScore = false;

                        // The file name is taken from the current href and then reformatted below.
                        newHref = elneren.CreateLeafObjectInstance().GetFileNameFromHref(documentLeaf.HRef);
                        // Underscores are kept when the leaf asks for it or when the current name
                        // already has one; for example "report_v1.pdf" sets ignoreUnderScore to
                        // true.
                        if (documentLeaf.IgnoreUnderscores)
                        {
                            ignoreUnderScore = true;
                        }
                        else if (newHref.IndexOf("_") != -1)
                        {
                            ignoreUnderScore = true;
                        }
                        // The ICH naming check is enabled only when the current href already
                        // passes IsValidHref. The same flag later decides whether the new href is
                        // lowercased.
                        documentLeaf.EnableIchNamingCheck = elneren.CreateLeafObjectInstance().IsValidHref(documentLeaf.HRef);
                        // Reformats the name with a length argument of 64 and the leaf's eCTD
                        // configuration, honouring the underscore and naming-check flags.
                        newHref = new DmsDocumentHelper().FormatTitle(newHref, 64, true, ignoreUnderScore, documentLeaf.EctdConfigs as ConfigCollection, documentLeaf.EnableIchNamingCheck);
                        // Path.Combine may insert a backslash, so the next lines convert every
                        // backslash to a forward slash.
                        mappingFolderHref = System.IO.Path.Combine(mappingFolderHref, newHref);
                        // The old rendition key is saved before the href changes so the VLM update
                        // can refer to the rendition being replaced.
                        var oldDmsRenditionKey = documentLeaf.DmsRenditionKey;
                        // For example, folder "m5/53" and name "Report.pdf" with the naming check
                        // on become "m5/53/report.pdf"; with it off, case is kept.
                        documentLeaf.HRef = documentLeaf.EnableIchNamingCheck ? mappingFolderHref.ToLower().Replace('\\', '/') : mappingFolderHref.Replace('\\', '/');
                        // The file is moved before the database update, using the href saved at
                        // the start as the source.
                        CreateEctdDragDrop().MoveFileToHref(documentLeaf, oldHref);
                        documentLeaf.UpdateDb();

                        // Only internal files that have a file object get their file record and
                        // VLM rendition updated.
                        if (documentLeaf.FileObject != null && documentLeaf.FileLocator == FileLocator.Internal)
                        {
                            documentLeaf.FileObject.UpdateDb();
                            LeafPropertiesLogic.Value.UpdateVlmForRenditionChange(documentLeaf, oldDmsRenditionKey);
                        }

                        // update reference leaf
                        documentLeaf.UpdateHrefOfReferenceLeafs();

                        // The audit entry is written only when the attached document is itself an
                        // ELNEREN file, and the asynchronous call is not awaited.
                        if (documentLeaf.LeafType == LeafType.ELNEREN_File)
                        {
                            serviceHelperLogic.AuditTrailService.AuditAsync(new TrsHistory(elneren.StudyLeaf.ID, (int)ActionInfo.Modified, "AuditTrail.Leaf.ElnerenModified.1", new string[] { elneren.StudyID }));
                        }
                    }
                }
                result = true;
            }
            catch (Exception err)
            {
                Log.Error("AddToElneren throw exception", err);
                throw;
            }
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Returns document content only when the study already holds a content record for this
        /// document, and null otherwise or when the document leaf is missing.
        /// </summary>
        public async Task<ElnerenContentViewModel> GetSameDocumentInElneren(long applicationKey, long submissionKey, long documentLeafId, long studyLeafId)
        {
            ElnerenContentViewModel result = null;
            try
            {
                var appLogic = await this.GetApplicationFunc.Value.GetApplication(applicationKey);
                var submission = appLogic.Submissions.Cast<ISubmission>().Where(x => x.ID == submissionKey).FirstOrDefault();

                var documentLeaf = appLogic.GetLeaf(documentLeafId);
                var studyLeaf = appLogic.GetLeaf(studyLeafId);
                IElneren elneren = null;
                if (documentLeaf != null)
                {
                    elneren = CreateElneren(submission).GetElneren(studyLeaf);

                    if (elneren.HasDocContent(documentLeaf))
                    {
                        result = CreateDocumentContent(documentLeaf, elneren);
                        // The file name is taken from the href with the study's own file-name
                        // logic.
                        result.FileName = elneren.CreateLeafObjectInstance().GetFileNameFromHref(documentLeaf.HRef);
                    }
                }
            }
            catch (Exception err)
            {
                Log.Error("GetSameDocumentInElneren throw exception", err);
                throw;
            }
            return await Task.FromResult(result);
        }

        public async Task<bool> CheckDocumentReferenced(long applicationKey, long submissionKey, long documentLeafId)
        {
            bool result = false;
            try
            {
                var appLogic = await this.GetApplicationFunc.Value.GetApplication(applicationKey);
                var submission = appLogic.Submissions.Cast<ISubmission>().Where(x => x.ID == submissionKey).FirstOrDefault();
                var frameworkCommon = ELNERENFrameworkCommonLogic(submission.ElnerenVersion);

                var documentLeaf = appLogic.GetLeaf(documentLeafId);
                IElneren elneren;
                // True when the document is referenced by any study in the submission's ELNEREN
                // framework.
                if (documentLeaf != null && DocContentInElneren(frameworkCommon, documentLeaf, false, out elneren) != default(ILeafObject))
                {
                    result = true;
                }
            }
            catch (Exception err)
            {
                Log.Error("CheckDocumentReferenced throw exception", err);
                throw;
            }
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Returns document content when any leaf in the study's root folder references a file with
        /// the same name as the document, and null otherwise.
        /// </summary>
        public async Task<ElnerenContentViewModel> GetLeafObjectSameReferenceHref(long applicationKey, long submissionKey, long documentLeafId, long studyLeafId)
        {
            ElnerenContentViewModel result = null;
            try
            {
                IEctdApplication appLogic = await this.GetApplicationFunc.Value.GetApplication(applicationKey);
                var submission = appLogic.Submissions.Cast<ISubmission>().Where(x => x.ID == submissionKey).FirstOrDefault();

                var documentLeaf = appLogic.GetLeaf(documentLeafId);
                var studyLeaf = appLogic.GetLeaf(studyLeafId);
                IElneren elneren = null;
                if (documentLeaf != null)
                {
                    elneren = CreateElneren(submission).GetElneren(studyLeaf);
                    // File names from each leaf's reference href are compared with the document's
                    // file name ignoring case. The first match fills the result and the loop
                    // stops.
                    foreach (ILeafObject lf in (from ILeafObject lfRes in (elneren.NodeGroup.RootFolder.GetLeafNodes() as LeafObjectCollection)
                                                where String.Compare(elneren.CreateLeafObjectInstance().GetFileNameFromHref(lfRes.ReferenceLeaf.HRef),
                                                                     elneren.CreateLeafObjectInstance().GetFileNameFromHref(documentLeaf.HRef), true) == 0
                                                select lfRes))
                    {
                        result = CreateDocumentContent(documentLeaf, elneren);
                        // Here the file name comes from Path.GetFileName on the href rather than
                        // the study's file-name logic.
                        result.FileName = Path.GetFileName(documentLeaf.HRef);
                        break;
                    }
                }
            }
            catch (Exception err)
            {
                Log.Error("GetLeafObjectSameReferenceHref throw exception", err);
                throw;
            }
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Builds the view model used by the lookup methods. The title comes from the reference
        /// leaf when one exists, otherwise from the leaf itself.
        /// </summary>
        private ElnerenContentViewModel CreateDocumentContent(ILeafObject dcLeaf, IElneren elneren = null)
        {
            var documentContent = new ElnerenContentViewModel
            {
                Id = dcLeaf.ID,
                ApplicationID = dcLeaf.Submission.ApplicationKey,
                SubmissionID = dcLeaf.Submission.ID
            };

            if (dcLeaf.ReferenceLeaf == null)
            {
                documentContent.Title = dcLeaf.Name;
            }
            else
            {
                documentContent.Title = dcLeaf.ReferenceLeaf.Name;
            }

            // Study details are added only when a study is passed in; otherwise ElnerenModel is
            // left unset.
            if (elneren != null)
            {
                documentContent.ElnerenModel = new ElnerenViewModel
                {
                    Id = elneren.StudyLeaf.ID,
                    StudyTitle = elneren.Title,
                    StudyID = elneren.StudyID,
                    FolderObjectID = elneren.StudyLeaf.FolderNodeKey,
                    DefaultTitle = elneren.DefaultTitle,
                };
            }

            return documentContent;
        }

        /// <summary>
        /// Creates a new study in the given folder together with its placeholder leaf, then returns
        /// the model with the new leaf id. The result is null when the folder cannot be found.
        /// </summary>
        public async Task<ElnerenViewModel> AddPlaceholderElneren(ElnerenViewModel model)
        {
            ElnerenViewModel result = null;
            try
            {
                var ectdMainApp = TrsApplication.Value;
                var serviceHelperLogic = GetServiceHelperFunc();
                IEctdApplication appLogic = await this.GetApplicationFunc.Value.GetApplication(model.ApplicationID);
                ISubmission submission = appLogic.Submissions.Cast<ISubmission>().Where(x => x.ID == model.SubmissionID).FirstOrDefault();
                EctdTreeNode parentEctdNode = GetApplicationExplorer.Value.GetEctdNode(model.ApplicationID, model.SubmissionID, model.FolderObjectID, false);
                if (parentEctdNode != null && parentEctdNode.FolderObject != null)
                {
                    // Uses the same DTD fallback as RecGetAllElneren: the submission's version,
                    // else the first DTD not marked outdated.
                    string dtd = submission.ElnerenVersion;
                    if (string.IsNullOrEmpty(dtd))
                    {
                        dtd = ectdMainApp.ElnerenDtdInfos.FirstOrDefault(t => !t.IsOutDateDtd)?.ElnerenDTDVersion;
                    }

                    var elnerenFuncDtd = submission != null ?
                        (ectdMainApp.FindElnerenMefPackage(dtd) as VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage).CommonElnerenFuncDtd : null;

                    IElneren elneren = null;

                    if (elnerenFuncDtd != null)
                    {
                        elneren = elnerenFuncDtd.CreateElneren(parentEctdNode.FolderObject);
                    }

                    // If no ELNEREN package is found, elneren stays null here and this assignment throws.
                    elneren.Title = model.StudyTitle;
                    elneren.IsByPassNamingConvention = model.IsByPassNamingConvention;
                    elneren.StudyID = model.StudyID;

                    // The placeholder leaf is created from the same DTD package as the study, so
                    // both follow one ELNEREN version.
                    ILeafObject lf = (ectdMainApp.FindElnerenMefPackage(dtd) as VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage).EctdElnerenDtd.CreateLeafObjectWithParam(LeafType.Placeholder);
                    lf.Name = model.Title;
                    lf.Description = model.Title;
                    lf.Operation = Operation.Default;
                    lf.ModifiedFile = "";
                    lf.ParentFolder = parentEctdNode.FolderObject;
                    // The new leaf is placed after the last leaf and, when subfolders exist, after
                    // the highest subfolder sort order. For example, a leaf maximum of 3 gives 4,
                    // and a subfolder maximum of 5 then raises it to 6.
                    lf.SortOrder = (parentEctdNode.FolderObject.GetLeafNodes() as LeafObjectCollection).MaxSortOrder + 1;
                    if (parentEctdNode.FolderObject.SubFolders != null && parentEctdNode.FolderObject.SubFolders.Count > 0)
                    {
                        var maxSortOrder = parentEctdNode.FolderObject.SubFolders.Cast<IFolderObject>().Max(o => o.NodeGroup.SortOrder);

                        if (maxSortOrder >= lf.SortOrder)
                        {
                            lf.SortOrder = maxSortOrder + 1;
                        }
                    }
                    // The leaf is tied to the new study through its node group key.
                    lf.NodeGroupKey = elneren.ID;
                    // The href is generated with an empty name argument and the naming-convention
                    // bypass flag, then copied from xlinkHref.
                    lf.PrepareHref(string.Empty, model.IsByPassNamingConvention);
                    lf.HRef = lf.xlinkHref;
                    // The database insert comes first because the audit entry and the returned
                    // model both need the new leaf id.
                    lf.InsertDb();
                    serviceHelperLogic.AuditTrailService.Audit(new TrsHistory(lf.ID, (int)ActionInfo.Modified, "AuditTrail.PlaceholderLeaf.ElnerenCreated.1", new string[] { elneren.StudyID }));
                    // The leaf is also added to the folder's own collection so later reads of the
                    // folder include it.
                    parentEctdNode.FolderObject.InsertLeaf(lf);
                    model.Id = lf.ID;
                    // The explorer is told about the new study after the leaf has been saved and
                    // added.
                    GetApplicationExplorer.Value.OnElnerenCreated(lf, elneren.StudyID, submission, appLogic);
                    result = model;
                }
            }
            catch (Exception err)
            {
                Log.Error("AddPlaceholderElneren throw exception", err);
                throw;
            }
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Checks a placeholder template before import. Templates whose path starts with "http",
        /// ignoring case, skip every check and get the default result.
        /// </summary>
        public async Task<ImportPlaceholderElnerenTemplateResult> CheckImportStudyTemplateValid(ElnerenViewModel model, Dictionary<string, string> dictMessage)
        {
            ImportPlaceholderElnerenTemplateResult rs = new ImportPlaceholderElnerenTemplateResult();
            try
            {
                string templatePath = model.ElnerenTemplate;
                if (!templatePath.ToLower().StartsWith("http"))
                {
                    var serviceHelperLogic = GetServiceHelperFunc();
                    IApplication appLogic = await this.GetApplicationFunc.Value.GetApplication(model.ApplicationID);
                    ISubmission submission = appLogic.Submissions.Cast<ISubmission>().Where(x => x.ID == model.SubmissionID).FirstOrDefault();
                    EctdTreeNode parentEctdNode = GetApplicationExplorer.Value.GetEctdNode(model.ApplicationID, model.SubmissionID, model.FolderObjectID, false);
                    var folderObject = parentEctdNode.FolderObject;
                    // A missing folder object stops the check with a not-found message and no XML
                    // is loaded.
                    if (folderObject == null)
                    {
                        rs.Message = dictMessage["Placeholder.Import.Template.CurrenteCTDSubmission.NotFound"];
                        return await Task.FromResult(rs);
                    }

                    XmlDocument xmlDoc = null;
                    try
                    {
                        xmlDoc = await GetImportTemplate().LoadTemplate(templatePath, null);
                        if (xmlDoc != null)
                        {
                            // Only nodes at /ectdxpress-placeholder/placeholders/placeholder are
                            // checked.
                            rs.ValidPlaceHolderXml = CheckImportPlaceholderElnerenTemplate(xmlDoc.SelectNodes("/ectdxpress-placeholder/placeholders/placeholder"), ref rs, folderObject, dictMessage);

                            // An invalid placeholder section blocks import; a valid one leaves
                            // AllowImport as the checker set it.
                            if (!rs.ValidPlaceHolderXml)
                            {
                                rs.AllowImport = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                        rs.Message = string.Format(dictMessage["PlaceholderElneren.Import.Template.InvalidXml"], ex.Message);
                        rs.AllowImport = false;
                        return await Task.FromResult(rs);
                    }
                    finally
                    {
                        xmlDoc = null;
                    }
                }
            }
            catch (Exception err)
            {
                Log.Error("CheckImportStudyTemplateValid throw exception", err);
                throw;
            }
            return await Task.FromResult(rs);
        }

        /// <summary>
        /// Reads only the first placeholder node. It returns false when that node is missing or the
        /// folder cannot hold leaves, and true otherwise, even when the type is rejected.
        /// </summary>
        private bool CheckImportPlaceholderElnerenTemplate(XmlNodeList xmlNodes, ref ImportPlaceholderElnerenTemplateResult result, IFolderObject folderObject, Dictionary<string, string> dictMessage)
        {
            // XmlNodeList returns null for an index beyond its range, so an empty list takes this
            // branch.
            var pLogicNode = xmlNodes[0];
            if (pLogicNode == null)
            {
                result.Message = dictMessage["PlaceholderElneren.Import.Template.InvalidPlaceholderXml"];
                return false;
            }

            result.PlaceholderElneren.PlaceholderElnerenLeaf = new PlaceholderElnerenLeafModel[xmlNodes.Count];
            PlaceholderElnerenLeafModel elnerenLeaf = new PlaceholderElnerenLeafModel();
            elnerenLeaf.Title = this.CommonService.GetAttributeValue(pLogicNode, "title");
            elnerenLeaf.FileName = this.CommonService.GetAttributeValue(pLogicNode, "fileName");
            // An empty title falls back to the file name without its extension; for example,
            // fileName "study-report.xml" gives the title "study-report".
            elnerenLeaf.Title = elnerenLeaf.Title == string.Empty ? Path.GetFileNameWithoutExtension(elnerenLeaf.FileName) : elnerenLeaf.Title;

            result.PlaceholderElneren.Type = this.CommonService.GetAttributeValue(pLogicNode, "type");

            #region Check Parent can have leaf
            // A folder that cannot hold leaves fails the check without setting a message.
            if (!folderObject.CanHaveLeaf)
            {
                return false;
            }
            #endregion

            // Only "elneren" and "NodeExtension" types, case-insensitive, are accepted; any other type
            // blocks import but the template still counts as valid XML.
            if (string.Compare(result.PlaceholderElneren.Type, "elneren", true) == 0 || string.Compare(result.PlaceholderElneren.Type, "NodeExtension", true) == 0)
            {
                result.PlaceholderElneren.StudyId = this.CommonService.GetAttributeValue(pLogicNode, "studyid");
                result.PlaceholderElneren.StudyTitle = this.CommonService.GetAttributeValue(pLogicNode, "studytitle");
            }
            else
            {
                result.Message = dictMessage["PlaceholderElneren.Import.Template.InvalidType"];
                result.AllowImport = false;
            }

            // NodeExtension templates also set CheckNodeExtension in addition to the study id and
            // title read above.
            if (string.Compare(result.PlaceholderElneren.Type, "NodeExtension", true) == 0)
            {
                result.CheckNodeExtension = true;
            }

            return true;
        }
    }
}

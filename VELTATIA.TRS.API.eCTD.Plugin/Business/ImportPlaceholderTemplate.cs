/*
 * Imports placeholder leaves into an eCTD submission from one or more XML template files.
 * `ImportPlaceholderTemplateCommand` checks that the submission and its root cache exist, then
 * hands off to `ImportTemplateholder`. That method builds the list of template paths, checks each
 * one, loads it into the shared `_doc` of `ImportPlaceholderTemplateLogic` and passes the
 * placeholder nodes it yields to `ImportPlaceholders`. `ImportPlaceholders` creates a leaf (or an
 * Elneren study through `AddNewElneren`) in every matching folder, skips leaves that already exist
 * and writes audit entries. Each processed file adds one summary message to the result.
 */
using GARVANEX.License.Interface;
using VELTATIA.TRS.API.Core;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.ELNEREN.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.eCTD.ICH.Base.Logic;
using VELTATIA.TRS.eCTD.Main;
using VELTATIA.TRS.eCTD.Main.Logic;
using VELTATIA.TRS.eCTD.Placeholder.Logic;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using Microsoft.Extensions.Configuration;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Permissions;
using System.Security.Principal;
using System.Text;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Xsl;
using Unity.Lifetime;
using static VELTATIA.TRS.API.eCTD.Plugin.Business.ImportPlaceholderTemplate;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    using CoreLeafObject = VELTATIA.TRS.Common.Core.Logic.LeafObject;
    using FileInfo = System.IO.FileInfo;
    using IPrimarySubmissionLogic = VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Commands.IPrimarySubmissionLogic;
    public class ImportPlaceholderTemplate
    {
        /// <summary>
        /// Cached instance behind the `ImportPlaceholderTemplateLogic` property; it is created once
        /// per object and then reused, so the `_doc` set on it stays shared between template
        /// loading and node extraction.
        /// </summary>
        private ImportPlaceholderTemplateLogic _importPlaceholderTemplateLogic;

        [global::Unity.Dependency]
        public Lazy<Application> GetApplication { get; set; }
        [global::Unity.Dependency]
        public Lazy<ApplicationExplorer> ApplicationExplorerLogic { get; set; }
        [global::Unity.Dependency]
        public Lazy<EctdFrameworkCommon> ectdFrameworkCommonLogic { get; set; }
        /// <summary>
        /// Factory for new leaf objects; `AddNewElneren` calls it once for each study leaf it
        /// builds.
        /// </summary>
        [global::Unity.Dependency]
        public Func<CoreLeafObject> CreateLeafObject { get; set; }
        [global::Unity.Dependency]
        public Lazy<VELTATIA.TRS.Common.Package.Interface.ITrsApplication> TrsApplication { get; set; }
        /// <summary>
        /// Factory for the logic object; the property below invokes it only on first use, and only
        /// if the container injected it.
        /// </summary>
        [global::Unity.Dependency]
        public Func<ImportPlaceholderTemplateLogic> GetImportPlaceholderTemplateLogic { get; set; }

        /// <summary>
        /// Lazily created on first read. It stays null when no factory was injected, and every
        /// later call through it would then fail.
        /// </summary>
        protected ImportPlaceholderTemplateLogic ImportPlaceholderTemplateLogic
        {
            get
            {
                if (_importPlaceholderTemplateLogic == null && GetImportPlaceholderTemplateLogic != null)
                {
                    _importPlaceholderTemplateLogic = GetImportPlaceholderTemplateLogic.Invoke();
                }

                return _importPlaceholderTemplateLogic;
            }
        }

        [global::Unity.Dependency]
        public Func<ImportTemplate> GetImportTemplateLogic { get; set; }

        private ImportTemplate _importTemplateLogic;
        /// <summary>
        /// Same lazy, create-once pattern as `ImportPlaceholderTemplateLogic`; it is used only to
        /// load templates picked by the user rather than ones found by placeholder check.
        /// </summary>
        protected ImportTemplate ImportTemplateLogic
        {
            get
            {
                if (_importTemplateLogic == null && GetImportTemplateLogic != null)
                {
                    _importTemplateLogic = GetImportTemplateLogic.Invoke();
                }

                return _importTemplateLogic;
            }
        }


        [global::Unity.Dependency]
        public Lazy<IServiceHelper> _serviceHelper { get; set; }

        /// <summary>
        /// Enables the command only for an open application and a primary submission on which the
        /// user holds the Create or Modify privilege.
        /// </summary>
        public bool IsEnabledImportPlaceholderTemplateCommand(IEctdApplication application, string selectedSubmissionNumber)
        {
            if (application == null || !application.IsOpen())
                return false;

            // `Convert.ToInt32` throws on a non-numeric number and turns a null string into 0.
            var selectedSubmission = application.GetSubmission(Convert.ToInt32(selectedSubmissionNumber));
            var privileges = selectedSubmission?.Privileges;
            if (privileges == null)
                return false;

            var mefPackage = TrsApplication.Value.FindRegionMefPackage(selectedSubmission.Region, selectedSubmission.Version);
            // The region package must implement the client package interface, or this cast throws.
            IPrimarySubmissionLogic primarySubmissionLogic = ((VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage)(object)mefPackage).EctdPrimarySubmissionLogic;

            // Only an explicit false denies; when the package has no primary-submission logic, the
            // null result does not block the command.
            if (primarySubmissionLogic?.IsPrimarySubmission(selectedSubmission) == false)
                return false;

            return privileges != null 
                && (privileges.GetPrivilege(AccessPrivileges.Create) 
                || privileges.GetPrivilege(AccessPrivileges.Modify));
        }

        /// <summary>
        /// Returns an empty result with no messages when the submission is not found, and an error
        /// when its root cache is missing; otherwise the result comes from `ImportTemplateholder`.
        /// </summary>
        public async Task<ImportPlaceholderTemplateResult> ImportPlaceholderTemplateCommand(long applicationKey, SubmissionPlaceholder info, Dictionary<string, string> dictMessage)
        {
            ImportPlaceholderTemplateResult result = new ImportPlaceholderTemplateResult();

            IEctdApplication application = await GetApplication.Value.GetApplication(applicationKey);
            ISubmission submission = application.GetSubmission(Convert.ToInt32(info.SubmissionNumber));
            if (submission == null)
            {
                return result;
            }

            // The root cache is looked up by `SubmissionId`, while the submission itself is looked
            // up by `SubmissionNumber`; both must match.
            if (ApplicationExplorerLogic.Value.GetRootCache(applicationKey, info.SubmissionId) == null)
            {
                result.Messages.Add(new ImportPlaceholderTemplateMessage(0, TrsProducts.None.ToString(), dictMessage["Placeholders.Submission.Error"], ImportPlaceholderTemplateMessageType.Error));
                return await Task.FromResult(result);
            }

            result = await ImportTemplateholder(info, applicationKey, info.IscheckPlaceholder, info.FilePathInput, dictMessage);

            return await Task.FromResult(result);
        }

        /// <summary>
        /// With `ischeckPlaceholder` set, the template paths come from the submission through
        /// `CombineFilePath`. Otherwise a single user-given path is used and must name a file that
        /// exists in the document store. Every file that loads adds one message; the first load or
        /// import failure ends the method.
        /// </summary>
        public async Task<ImportPlaceholderTemplateResult> ImportTemplateholder(SubmissionPlaceholder info, long applicationKey, bool ischeckPlaceholder, string filePathInput, Dictionary<string, string> dictMessage)
        {
            ImportPlaceholderTemplateResult result = new ImportPlaceholderTemplateResult();
            string templateFilename = string.Empty;

            // A manual import with no path has nothing to load, so it fails at once before any
            // lookup.
            if (!ischeckPlaceholder && string.IsNullOrEmpty(filePathInput))
            {
                result.Messages.Add(new ImportPlaceholderTemplateMessage(0, TrsProducts.None.ToString(), dictMessage["Placeholder.Import.Template.Invalid.Xml"], ImportPlaceholderTemplateMessageType.Error));
                return result;
            }

            IEctdApplication application = await GetApplication.Value.GetApplication(applicationKey);
            ISubmission submission = application.GetSubmission(Convert.ToInt32(info.SubmissionNumber));

            if (submission == null)
            {
                return result;
            }

            string region = submission.Region;
            var template = submission.RegionalNodeGroup.Template;
            string templateVersion = template.Version;
            ArrayList templateFilenames = new ArrayList();
            if (ischeckPlaceholder)
            {
                // Fills `templateFilenames` and returns one more path through `templateFilename`,
                // which is appended after the list and so is processed last.
                ImportPlaceholderTemplateLogic.CombineFilePath(submission, out templateFilename, ref templateFilenames);
            }
            else
            {
                templateFilename = info.FilePathInput.Trim();
            }

            // For a manual import the list holds only the trimmed input path.
            templateFilenames.Add(templateFilename);

            string filename = string.Empty;
            FileIOPermission writePermission = null;
            // Files that fail a check add a warning and `continue`, so the remaining files are
            // still tried.
            for (int fileIndex = 0; fileIndex <= templateFilenames.Count - 1; fileIndex++)
            {
                filename = templateFilenames[fileIndex].ToString();

                // Names starting with "http" (any case, which includes "https") skip all local
                // checks and go straight to loading.
                if (!filename.ToLower().StartsWith("http"))
                {
                    if (ischeckPlaceholder)
                    {
                        try
                        {
                            // The permission is created and asserted only for the first local path
                            // reached; later files run under that same assertion. If creating or
                            // asserting throws, a warning naming the path is added and the file is
                            // skipped.
                            if (writePermission == null)
                            {
                                writePermission = new FileIOPermission(FileIOPermissionAccess.Read, filename);
                                writePermission.AllFiles = FileIOPermissionAccess.Read;
                                writePermission.Assert();
                            }
                        }
                        catch (Exception)
                        {
                            string message = string.Format(dictMessage["Placeholder.Import.Template.Invalid.Path"], filename);
                            result.Messages.Add(new ImportPlaceholderTemplateMessage(0, TrsProducts.None.ToString(), message, ImportPlaceholderTemplateMessageType.Warning));
                            continue;
                        }

                        if (!new FileInfo(filename).Exists)
                        {
                            var message = dictMessage["Placeholder.Import.Template.NotFound"];
                            result.Messages.Add(new ImportPlaceholderTemplateMessage(0, TrsProducts.None.ToString(), message, ImportPlaceholderTemplateMessageType.Warning));
                            continue;
                        }
                    }
                    else
                    {
                        // Returns null when the path is not in a document store volume or no
                        // stored file matches it, so the empty check below also covers manual
                        // paths.
                        filename = CheckFileExist(filename, info.ContentType);
                    }

                    if (string.IsNullOrEmpty(filename))
                    {
                        var message = dictMessage["Placeholder.Import.Template.NotFound"];
                        result.Messages.Add(new ImportPlaceholderTemplateMessage(0, TrsProducts.None.ToString(), message, ImportPlaceholderTemplateMessageType.Warning));
                        continue;
                    }
                }

                // A new document is needed for each file. Whitespace is kept, which is why
                // `ImportPlaceholders` skips whitespace and text nodes.
                ImportPlaceholderTemplateLogic._doc = new XmlDocument();
                ImportPlaceholderTemplateLogic._doc.PreserveWhitespace = true;

                try
                {
                    if (ischeckPlaceholder)
                    {
                        // Placeholder-check files are loaded straight from the path or URL.
                        ImportPlaceholderTemplateLogic._doc.Load(filename);
                    }
                    else
                    {
                        var logic = ImportPlaceholderTemplateLogic;
                        // Manual templates are loaded through `ImportTemplateLogic` with the given
                        // content type, and the result replaces the `_doc` just created.
                        logic._doc = await ImportTemplateLogic.LoadTemplate(filename, info.ContentType);
                        logic = null;
                    }

                    // `GetPlaceholderNodes` reads the `_doc` loaded above, so it must run after
                    // the load. Region and template version pick which nodes apply.
                    var msg = ImportPlaceholders(application, submission, ImportPlaceholderTemplateLogic.GetPlaceholderNodes(region, templateVersion), dictMessage);
                    result.Messages.Add(msg);
                }
                catch
                {
                    var message = dictMessage["Placeholder.Import.Template.NotFoundOrCorrupted"];
                    result.Messages.Add(new ImportPlaceholderTemplateMessage(0, TrsProducts.None.ToString(), message, ImportPlaceholderTemplateMessageType.Error));
                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// Confirms that a path lies in a document store volume and that a file exists there. It
        /// returns the separator-normalized path, or null when either lookup fails.
        /// </summary>
        private string CheckFileExist(string path, string contentTypeFile)
        {
            // Alternate separators are turned into the platform separator first, so volume
            // matching and the relative part use one form.
            path = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            var volume = _serviceHelper.Value.DmsManager.GetDmsVolumeFromFullPath(path);

            if (volume == null)
            {
                return null;
            }

            string contentType = string.Empty;
            if (!string.IsNullOrEmpty(contentTypeFile))
            {
                contentType = contentTypeFile;
            }
            else
            {
                // With no explicit content type, the extension without its dot is used; for
                // example ".../tpl/a.xml" gives "xml".
                contentType = Path.GetExtension(path).Replace(".", "");
            }

            string content;

            var nameVolume = volume.Name.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            var tt = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            // The volume name is found inside the path and everything after it becomes the path
            // relative to the volume. For example, with volume "Vol1", "\\srv\Vol1\tpl\a.xml"
            // gives "\tpl\a.xml".
            var index = tt.IndexOf(nameVolume);

            content = path.Substring(index + volume.Name.Length);

            // The repository is disposed right after the single lookup.
            using (var dmsMetaRepository = _serviceHelper.Value.GetDmsMetaRepository())
            {
                if (dmsMetaRepository.VolumeGetDmsFileFromPath(volume, content, contentType) == null)
                {

                    return null;
                }
            }

            return path;
        }

        /// <summary>
        /// Walks the placeholder nodes and adds leaves to every folder that matches each node's
        /// `templatenodeid`. It counts added and skipped leaves and returns one Success message
        /// with a summary, or an Error message when the application or submission is missing or an
        /// Elneren cannot be created.
        /// </summary>
        private ImportPlaceholderTemplateMessage ImportPlaceholders(IEctdApplication application, ISubmission submission, IEnumerable xmlNodes, Dictionary<string, string> dictMessage)
        {
            ImportPlaceholderTemplateMessage msg = new ImportPlaceholderTemplateMessage();

            //1.check current eCTD submission
            IEctdApplication currenteCTDApplication = application;
            ISubmission currenteCTDSubmission = submission;
            if (currenteCTDApplication == null || currenteCTDSubmission == null)
            {
                string message_sub = dictMessage["Placeholder.Import.Template.CurrenteCTDSubmission.NotFound"];
                return new ImportPlaceholderTemplateMessage(0, TrsProducts.None.ToString(), message_sub, ImportPlaceholderTemplateMessageType.Error);
            }

            // Running totals and the list of skipped leaf paths, reported in the final message.
            int leafAdded = 0;
            int leafSkipped = 0;
            StringBuilder leafExist = new StringBuilder();
            string leafType = null;
            string fileName = null;
            string filepath = null;
            string title = null;
            string country = null;
            string language = null;
            string doctype = null;
            bool isICH = false;
            // Set from the first element node only; that node alone decides `isICH` and so the
            // module label in the summary.
            string templateNodeID = string.Empty;

            foreach (XmlNode node in xmlNodes)
            {
                // These nodes come from the whitespace kept on load and carry no attributes.
                if (node is XmlWhitespace || node is XmlText)
                    continue;

                title = ImportPlaceholderTemplateLogic.CreateCommon.Invoke().GetAttributeValue(node, "title");
                fileName = ImportPlaceholderTemplateLogic.CreateCommon.Invoke().GetAttributeValue(node, "fileName");

                // An empty title falls back to the file name without its extension; for example
                // "cover-letter.pdf" gives "cover-letter".
                title = (title == string.Empty) ? Path.GetFileNameWithoutExtension(fileName) : title;
                leafType = ImportPlaceholderTemplateLogic.CreateCommon.Invoke().GetAttributeValue(node, "type");
                country = ImportPlaceholderTemplateLogic.CreateCommon.Invoke().GetAttributeValue(node, "country");
                language = ImportPlaceholderTemplateLogic.CreateCommon.Invoke().GetAttributeValue(node, "language");
                doctype = ImportPlaceholderTemplateLogic.CreateCommon.Invoke().GetAttributeValue(node, "doctype");
                var folderLocation = ImportPlaceholderTemplateLogic.CreateCommon.Invoke().GetAttributeValue(node, "templatenodeid");
                // Every folder matching the location gets the placeholder, so one node can add
                // several leaves.
                IFolderObject[] folderNodes = submission.FindFolders(folderLocation);
                if (string.IsNullOrEmpty(templateNodeID))
                {
                    templateNodeID = folderLocation;
                    if (folderLocation.StartsWith("ich"))
                    {
                        isICH = true;
                    }
                }

                foreach (IFolderObject folderNode in folderNodes)
                {
                    bool leafExists = false;

                    if (!folderNode.CanHaveLeaf)
                        continue;

                    // Nodes of type "elneren" create a study instead of a template leaf and then
                    // move on to the next folder.
                    if (string.Compare(leafType, "elneren", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        string studyId = ImportPlaceholderTemplateLogic.CreateCommon.Invoke().GetAttributeValue(node, "studyid");
                        string studytitle = ImportPlaceholderTemplateLogic.CreateCommon.Invoke().GetAttributeValue(node, "studytitle");

                        // A study with the same ID already in the folder counts as skipped, and
                        // `break` stops the search in the other matching folders for this node.
                        var oldLeaf = ImportPlaceholderTemplateLogic.CreateCommon.Invoke().ValidateFolders(folderNode, studyId, LeafType.Study);
                        if (oldLeaf != null)
                        {
                            leafExist.Append(Path.Combine(folderNode.LeafPath, studyId) + "\r\n");
                            leafExists = true;
                        }

                        if (leafExists)
                        {
                            leafSkipped++;
                            break;
                        }

                        IElneren elneren = null;

                        // When Elneren is not supported, no study is created, yet
                        // `SavePlaceHolderLeaves` below still runs with a null `elneren` and the
                        // leaf is still counted.
                        if (ImportPlaceholderTemplateLogic._isElnerenSupported)
                        {
                            // The callback passed here does nothing; the caller only uses the
                            // returned object.
                            elneren = AddNewElneren(currenteCTDApplication, currenteCTDSubmission, studyId, studytitle, folderNode, (leaf, id) => { });

                            // A failed creation ends the whole import at once, and the counts
                            // gathered so far are not reported.
                            if (elneren is null)
                            {
                                string message_elneren = dictMessage["Placeholder.Import.Template.ELNERENTemplate.NotAvailable"];
                                return new ImportPlaceholderTemplateMessage(0, TrsProducts.None.ToString(), message_elneren, ImportPlaceholderTemplateMessageType.Error);
                            }

                            // The audit entry is keyed on the study leaf that `AddNewElneren`
                            // created and stored in the database.
                            ImportPlaceholderTemplateLogic.GetServiceHelper.Invoke().AuditTrailService.Audit(new TrsHistory(elneren.StudyLeaf.ID, AuditType.ImportETPlaceholders, "AuditTrail.PlaceholderLeaf.ElnerenCreated.1", new string[] { elneren.StudyID }));
                        }

                        ImportPlaceholderTemplateLogic.CreateCommon.Invoke().SavePlaceHolderLeaves(node, folderNode, currenteCTDSubmission, elneren);

                        leafAdded++;
                        continue;
                    }//end of ELNEREN

                    // Set when the folder uses country/language/doctype filtering, so only the
                    // first matching folder receives the leaf.
                    bool bCheckPiDocCountryFolder = false;
                    if (ImportPlaceholderTemplateLogic.IsSupportCheckPiDocCountryFolder(folderNode))
                    {
                        // Folders whose country, language or doctype do not match this node are
                        // skipped without being counted.
                        if (!ImportPlaceholderTemplateLogic.IsPiDocCountryFolder(folderNode, country, language, doctype, folderLocation))
                        {
                            continue;
                        }
                        bCheckPiDocCountryFolder = true;
                    }

                    IFolderObject folder = folderNode;

                    //show file name and title before check region
                    ImportPlaceholderTemplateLogic.GetFileNameAndTitleForSpecificRegion(folder, node, ref fileName, ref title);

                    // A template leaf with the same file name already in the folder is recorded
                    // under "Leaf exists:" and counted as skipped.
                    var oldFile = ImportPlaceholderTemplateLogic.CreateCommon.Invoke().ValidateFolders(folderNode, fileName, LeafType.Template);
                    if (oldFile != null)
                    {
                        leafExist.Append("Leaf exists: " + Path.Combine(folderNode.LeafPath, fileName) + "\r\n");
                        leafExists = true;
                    }
                    if (leafExists)
                    {
                        leafSkipped++;
                    }
                    else
                    {
                        filepath = folderNode.LeafPath;
                        // The new leaf takes the folder's leaf path, then is inserted into the
                        // folder and audited with the title, the file name and the folder name for
                        // the audit trail.
                        ILeafObject newleaf = ImportPlaceholderTemplateLogic.CreateCommon.Invoke().AddNewleaf(title, filepath, fileName, folderNode);

                        //Audit trail log
                        if (folderNode != null)
                        {
                            folderNode.InsertLeaf(newleaf);

                            var ff = ectdFrameworkCommonLogic.Value.GetFolderNameForAuditTrail(folderNode);
                            ImportPlaceholderTemplateLogic.GetServiceHelper.Invoke().AuditTrailService.Audit(new TrsHistory(newleaf.ID, AuditType.ImportETPlaceholders, "AuditTrail.PlaceholderLeaf.Created.3", new string[] { title, fileName, ff }));
                        }

                        leafAdded++;

                        // For filtered folders, one added leaf is enough, and the remaining
                        // folders for this node are not visited.
                        if (bCheckPiDocCountryFolder)
                        {
                            break;
                        }
                    }
                }
            }

            string stringFolderLocation = "";
            // For example, an ICH first node with 3 added and 1 skipped gives the values "M2-M5",
            // 3 and 1 for the completed text.
            if (isICH)
                stringFolderLocation = "M2-M5";
            else
                stringFolderLocation = "M1";

            var message = string.Format(dictMessage["Placeholder.Import.Template.Completed"], stringFolderLocation, leafAdded, leafSkipped);

            // The skipped paths follow after a blank line, one per line.
            message += "\r\n\r\n" + string.Format(dictMessage["Placeholder.Import.Template.Skip"], leafExist.ToString());

            // The number of leaves added travels with the message as its count.
            return new ImportPlaceholderTemplateMessage(leafAdded, TrsProducts.None.ToString(), message, ImportPlaceholderTemplateMessageType.Success);
        }

        /// <summary>
        /// Creates an Elneren for a folder with the submission's Elneren version, or, when that is
        /// empty, the first DTD version not marked outdated. It builds a study leaf that points to
        /// it and saves that leaf to the database, then links the leaf back to the study. It
        /// returns null when the package cannot create the Elneren.
        /// </summary>
        public IElneren AddNewElneren(IEctdApplication application, ISubmission submission, string studyId, string studytitle, IFolderObject folder, Action<ILeafObject, string> onELNERENCreated)
        {
            var submissionElnerenVersion = submission.ElnerenVersion;

            if (string.IsNullOrEmpty(submissionElnerenVersion))
            {
                submissionElnerenVersion = TrsApplication.Value.ElnerenDtdInfos.FirstOrDefault(t => !t.IsOutDateDtd)?.ElnerenDTDVersion;
            }

            IElnerenFuncDtd commonElnerenFuncDtd = null;
            if (submission is not null)
            {
                // The package found for the version must implement the Elneren client package
                // interface, or the cast below throws.
                var mefPackage = TrsApplication.Value.FindElnerenMefPackage(submissionElnerenVersion);

                commonElnerenFuncDtd = ((VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage)(object)mefPackage).CommonElnerenFuncDtd;
            }


            IElneren elneren = commonElnerenFuncDtd.CreateElneren(folder);
            if (elneren != null)
            {
                elneren.Title = studytitle;
                elneren.StudyID = studyId;

                // The leaf name and description come from the study ID and title through
                // `GetNewTitle`.
                string thenewtitle = ImportPlaceholderTemplateLogic.CreateCommon.Invoke().GetNewTitle(studyId, studytitle, true);
                var leaf = CreateLeafObject.Invoke();
                leaf.LeafType = LeafType.Elneren;
                leaf.Name = leaf.Description = thenewtitle;
                leaf.Operation = Operation.New;
                leaf.ModifiedFile = "";
                leaf.ParentFolder = folder;
                // The leaf goes after the folder's existing leaves; for example, a highest sort
                // order of 4 gives 5. It gets 1 when the folder's leaves are not a
                // `LeafObjectCollection`.
                leaf.SortOrder = (folder.GetLeafNodes() is LeafObjectCollection fff) ? fff.MaxSortOrder + 1 : 1;
                // The node-group key is what ties this leaf to the Elneren's ID.
                leaf.NodeGroupKey = elneren.ID;
                leaf.PrepareHref(string.Empty, false);
                // `PrepareHref` must run first, because it produces the `xlinkHref` that is copied
                // into `HRef`.
                leaf.HRef = leaf.xlinkHref;
                // The leaf is saved before it becomes the study leaf, so its ID is in place for
                // the audit entry the caller writes.
                leaf.InsertDb();

                elneren.StudyLeaf = leaf;
                onELNERENCreated(leaf, elneren.StudyID);

                return elneren;
            }

            return null;
        }
    }

}

/*
 * Builds the lazily expanded folder tree of a dossier's DMS archive as LeafNode items.
 * GetRootFolder returns one root node of type Backbone, and GetChildNodes lists the DMS content
 * under an expanded node, removes submissions or modules the user may not access, and turns each
 * folder and file into a node through the two CreateFolderNode and CreateFileNode pairs. A folder
 * node's type and submission come from its parent node: under a Backbone parent, an accessible
 * submission name becomes a Submission node, and deeper nodes inherit the parent's submission. For
 * the vault archive type, folder names and document titles of the form "CHARACTERISTIC:value" are
 * swapped for type, subtype or classification names from a per-dossier cached DMS query. Sequence
 * subtype labels are appended to submission names as gray HTML.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    using VELTATIA.TRS.API.Viewer.Plugin.Business.Outline;
    using VELTATIA.TRS.API.eCTD.Plugin.Business.Comparers;
    using DmsFile = VELTATIA.TRS.Viewer.DmsUtility.DmsFile;
    using DmsFolder = VELTATIA.TRS.Viewer.DmsUtility.DmsFolder;
    using VELTATIA.TRS.API.Viewer.Plugin.Models.Common;
    using VELTATIA.TRS.API.Viewer.Plugin.Models.FolderStructure;
    using VELTATIA.TRS.API.Viewer.Plugin.Models.OutlineTree;
    using VELTATIA.TRS.Cache;
    using VELTATIA.TRS.Common.Core.Interface;
    using VELTATIA.TRS.Viewer.Administration.Entity;
    using VELTATIA.TRS.Viewer.Administration.Interface;
    using VELTATIA.TRS.Viewer.Common.DataAccess;
    using VELTATIA.TRS.Viewer.Configuration;
    using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
    using VELTATIA.TRS.Viewer.Dossier.Interface;
    using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
    using VELTATIA.TRS.Viewer.DmsUtility;
    using VELTATIA.TRS.Viewer.Ectd.Entity;
    using VELTATIA.TRS.Viewer.Entity;
    using VELTATIA.TRS.Viewer.Entity.DossierView;
    using VELTATIA.TRS.Viewer.Plugin;
    using VELTATIA.TRS.Viewer.UserManagement.Entity;
    using VELTATIA.TRS.Viewer.Utilities;
    using VELTATIA.TRS.WCF.DMS.Domain;
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;
    using System.Web;
    using global::Unity;
    using VeltatiaFolderRootInfo = VELTATIA.TRS.Viewer.DmsUtility.DmsFolder;
    using FolderType = VELTATIA.TRS.Viewer.Entity.FolderType;
    using NodeType = VELTATIA.TRS.Viewer.Entity.DossierView.NodeType;
    using Win = VELTATIA.TRS.Common.Win;

    public class FolderStructure : ViewerBaseBusiness
    {
        #region Variables
        /// <summary>
        /// One logger shared by all instances; each failure path below logs here and swallows the
        /// exception.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(FolderStructure));
        /// <summary>
        /// Empty means "not loaded yet"; EAEUIndexFilename fills it on first read.
        /// </summary>
        private string _eaeuIndexFileName = string.Empty;
        /// <summary>
        /// Resolved on first use with transaction mode on and then reused for the life of this
        /// instance.
        /// </summary>
        private IDossierDBAccess _dossierDBAccessWithTransaction;
        /// <summary>
        /// Resolved on first use with transaction mode off and then reused for the life of this
        /// instance.
        /// </summary>
        private IDossierDBAccess _dossierDBAccessWithoutTransaction;
        private readonly OutlineTreeBusiness _outlineTreeBusiness;
        /// <summary>
        /// Resolved from the container when the instance is created; only
        /// CheckPrivilegeDownloadFile uses it.
        /// </summary>
        private DownloadBusiness _rfmDownloadBusiness = DIContainerAccess.Instance.Resolve<DownloadBusiness>(null);
        private DossierManager _dossierManager;
        #endregion
        public FolderStructure(
            OutlineTreeBusiness outlineTreeBusiness,
            DossierManager dossierManager)
        {
            _outlineTreeBusiness = outlineTreeBusiness;
            _dossierManager = dossierManager;
        }
        /// <summary>
        /// Factory injected by property; getCorrespondenceTortenex calls it on every lookup to
        /// reach the cache manager.
        /// </summary>
        [Dependency]
        public Func<ICacheFactory> GetCacheFactory { get; set; }
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        /// <summary>
        /// The single bool in the resolve argument list picks the transaction mode, and the "??"
        /// with assignment stores the first resolved instance, so later calls with the same flag
        /// get the same object.
        /// </summary>
        protected IDossierDBAccess GetDossierDBAccess(
            bool isTransaction = false)
        {
            if (isTransaction)
            {
                return _dossierDBAccessWithTransaction ?? (_dossierDBAccessWithTransaction = DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object> { true }));
            }

            return _dossierDBAccessWithoutTransaction ?? (_dossierDBAccessWithoutTransaction = DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object> { false }));
        }

        protected IDossierManagerBusiness GetDossierManagerBusiness(
            bool isTransaction = false)
        {
            // A new manager is resolved on every call, but it shares the cached DB access for the
            // requested mode and carries the current user.
            return DIContainerAccess.Instance.Resolve<IDossierManagerBusiness>(new List<object>
            {
                GetDossierDBAccess(isTransaction),
                CurrentUser
            });
        }
        /// <summary>
        /// Reads the setting only while the cached value is empty, so a setting that is itself
        /// empty is read again on every access.
        /// </summary>
        protected string EAEUIndexFilename
        {
            get
            {
                if (string.IsNullOrEmpty(_eaeuIndexFileName))
                {
                    _eaeuIndexFileName = ViewerAppSettings.GetEAEUIndexFileName();
                }

                return _eaeuIndexFileName;
            }
        }
        #region General functions

        /// <summary>
        /// Adds a Submission node for each accessible non-primary submission under parentId,
        /// replacing an existing Submission node whose Name equals the bare sequence number. Nodes
        /// whose Name already carries a gray metadata suffix do not match and stay in the list.
        /// </summary>
        public void BuildNonPrimarySubmissionFolder(
            Collection<LeafNode> folderNodes,
            Dossier dossierFromSession,
            string parentId,
            Dictionary<string, string> seqMetadataList,
            long dossierKey)
        {
            try
            {
                // Dossiers that are not an EctdApplication add nothing.
                var application = dossierFromSession as EctdApplication;
                if (application != null)
                    foreach (var submission in application.Submissions.Values
                        .Where(s => s.CanAccess == true && s.GroupedSubmissionType == GroupedSubmissionType.NonPrimary))
                    {
                        var node = new LeafNode();

                        // With metadata the name carries an HTML suffix; for example sequence
                        // "0003" with metadata "Variation" becomes "0003 <font
                        // color='gray'>[Variation]</font>", while NodeName keeps the bare "0003".
                        node.Name = (!seqMetadataList.ContainsKey(submission.SequenceNumber)) ? submission.SequenceNumber : (submission.SequenceNumber + " <font color='gray'>[" + seqMetadataList[submission.SequenceNumber] + "]</font>");
                        node.NodeType = FolderType.Submission.ToString();
                        node.FullPath = submission.SubmissionPath;
                        node.NodeName = submission.SequenceNumber;
                        node.ParentId = parentId;
                        node.Submission = submission.SequenceNumber;
                        node.SubmissionKey = submission.SubmissionKey;
                        node.Groupedsubmissiontype = submission.GroupedSubmissionType.ToString();
                        node.DossierKey = dossierKey;
                        var previosleNode = folderNodes.Where(w => w.Name == submission.SequenceNumber && w.NodeType == FolderType.Submission.ToString()).FirstOrDefault();
                        if (previosleNode != null)
                        {
                            folderNodes.Remove(previosleNode);
                        }
                        folderNodes.Add(node);
                    }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to BuildNonPrimarySubmissionFolder", ex);
            }
        }

        /// <summary>
        /// Handles only DmsFile contents, so folders passed in by GetChildNodes fall through.
        /// Index, checksum and regional backbone files are skipped, and the region is lower-cased
        /// first because the backbone names are matched exactly. A null from the public builder,
        /// meaning an error or denied access, adds nothing.
        /// </summary>
        private void CreateFileNode(IDmsObject content,
                                    Collection<LeafNode> fileNodes,
                                    Dossier dossierFromSession,long dossierKey,
                                    string submission)
        {
            var dmsFile = content as DmsFile;
            if (dmsFile != null && !IsBackBoneOrChecksumFile(dmsFile, dossierFromSession.Region.ToLower()))
            {
                var node = CreateFileNode(content, dmsFile, dossierFromSession, submission);
                if (node != null)
                {
                    node.DossierKey = dossierKey;
                    fileNodes.Add(node);
                }
            }
        }
        /// <summary>
        /// Builds a file node from the DMS file, resolving its submission from the argument or the
        /// content path. For the vault archive type it also fills a correspondence title and, for a
        /// non-hierarchy repository, the matching leaf by checksum. Returns null on any exception
        /// or when that leaf is not accessible to the user.
        /// </summary>
        public LeafNode CreateFileNode(IDmsObject content, DmsFile dmsFile, Dossier dossierFromSession,string submission)
        {
            LeafNode fileNode = null;
            var application = dossierFromSession as EctdApplication;
            try
            {
                fileNode = new LeafNode();
                fileNode.NodeName = dmsFile.Name;
                fileNode.FullPath = dmsFile.FullPath;
                fileNode.NodeName = Win.IO.Path.GetFileNameWithoutExtension(dmsFile.FullPath);
                // Name and NodeName are the file name without extension; for example
                // "...\m1\cover.pdf" gives "cover".
                fileNode.Name = Win.IO.Path.GetFileNameWithoutExtension(dmsFile.FullPath);
                fileNode.HasChildren = false;

                var nodePath = dmsFile.FullPath;
                // The extension is stored without its dot. A path without an extension borrows the
                // content type, and only the path used for the link gets it appended: "report"
                // with content type "pdf" links as "report.pdf" while FullPath stays "report".
                var ext = Win.IO.Path.GetExtension(dmsFile.FullPath).TrimStart('.');
                if (string.IsNullOrEmpty(ext))
                {
                    ext = dmsFile.ContentType;
                    nodePath = nodePath + "." + ext;
                }

                fileNode.IsFolderStructureNode = true;

                var dmsObjId = dmsFile.DmsFileObjectId;
                var uncPath = BuildFileUNCPathOfNodetAttribute(nodePath, dmsObjId);
                // The href uses forward slashes, so "m1\eu\cover.pdf" becomes "m1/eu/cover.pdf".
                var xlinkHref = dmsFile.FileID.Replace("\\", "/");

                fileNode.XlinkHref = xlinkHref;
                fileNode.Extension = ext;
                fileNode.TemplateNodeId = Guid.NewGuid().ToString();
                fileNode.NodeType = NodeType.File.ToString();
                fileNode.DmsObjId = dmsObjId;
                fileNode.Version = dmsFile.VersionLabel;


                // The sequence is parsed from the content path (eCTD4 paths parsed differently)
                // and kept only if the application has a submission under that key.
                var dossierInfo = StringHelper.ParseDossierInformation(content.FullPath, dossierFromSession.DossierType == "eCTD4");
                var foundSubmissionkeyValue = String.Empty;
                if (dossierInfo is { Success: true })
                {
                    var sequence = dossierInfo.Sequence;
                    if (application.Submissions.ContainsKey(sequence))
                    {
                        foundSubmissionkeyValue = sequence;
                    }
                }

                // An explicit submission argument wins over the parsed one. The lookup yields a
                // default pair with a null Value when no key matches, which leaves SubmissionKey
                // unset.
                fileNode.Submission = !string.IsNullOrEmpty(submission) ? submission : foundSubmissionkeyValue;
                var subMissionValue = application.Submissions.FirstOrDefault(x => x.Key == fileNode.Submission);
                if (subMissionValue.Value != null)
                {
                    fileNode.SubmissionKey = subMissionValue.Value.SubmissionKey;
                }

                // For the vault archive type, the document's folder path below the dossier is
                // mapped to a title through the correspondence types.
                if (dossierFromSession.ArchiveType == "TortenexVault")
                {
                    var leafId = BuildFolderPathOfDocument(content, dossierFromSession);
                    fileNode.DocTitle = BuildCorrespondenceDocTitle(leafId, dossierFromSession);
                }

                // The UNC builder returns an empty string on error, and in that case no path is
                // set.
                if (!string.IsNullOrEmpty(uncPath))
                {
                    fileNode.UncPath = uncPath;
                }

                if (!string.IsNullOrEmpty(dmsObjId))
                {
                    fileNode.DmsObjId = dmsObjId;
                }

                if (dossierFromSession.ArchiveType == "TortenexVault")
                {
                    // Non-hierarchy vault: the full dossier is loaded for the file's checksum and
                    // searched for a matching leaf. An accessible leaf in a permitted module
                    // supplies the leaf id, submission and UNC path. A matching but inaccessible
                    // leaf returns null so the caller drops the file. No match keeps the node as
                    // built.
                    if (application.Repository.NonHierarchyStructure is true)
                    {
                        fileNode.Checksum = dmsFile.CheckSum;
                        var fulldoss = _dossierManager.GetFullEctdDossier(dossierFromSession.DossierKey, EctdProcessMode.XmlDocumentBuild, "", "", application.Submissions.Keys.ToArray(), fileNode.Checksum);
                        var leaf = GetLeafByCheckSum(fulldoss, fileNode);
                        if (leaf != null)
                        {
                            if (leaf.Submission != null && leaf.Submission.CanAccess &&
                                PrivilegeHelper.GetAccessModulePrivilege(leaf.Submission.ModulePrivilege).Contains(leaf.Module))
                            {
                                fileNode.LeafId = leaf.LeafId;
                                if (leaf.Submission != null)
                                {
                                    fileNode.SubmissionKey = leaf.Submission.SubmissionKey;
                                }
                                fileNode.Submission = leaf.SequenceNumber;
                                fileNode.UncPath = leaf.FileUncPath;
                            }
                            else
                            {
                                return null;
                            }
                        }
                    }
                }
                return fileNode;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to CreateFileNode", ex);
            }

            return null;
        }
        /// <summary>
        /// Scans submissions in key order and each of their content lists, returning the first Leaf
        /// whose checksum equals the node's; null when none matches.
        /// </summary>
        private Leaf GetLeafByCheckSum(EctdApplication dossier, LeafNode fileNode)
        {
            Leaf result = null;
            foreach (var submissionKey in dossier.Submissions.Keys.ToArray())
            {
                foreach (List<IContent> items in dossier.Submissions[submissionKey].AllNodeContent.Values)
                {
                    result = (Leaf)items.FirstOrDefault(
                                    content => content is Leaf && ((Leaf)content).Checksum == fileNode.Checksum);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Rebuilds a backslash-separated folder path with display titles. Each non-empty segment
        /// is URL-decoded. A segment without a "CHARACTERISTIC:" prefix is kept as is. A TYPE,
        /// SUBTYPE or CLASSIFICATION segment is replaced by the matching correspondence field, or
        /// kept decoded when none matches. A segment with any other characteristic is left out of
        /// the result.
        /// </summary>
        private string BuildCorrespondenceDocTitle(string leafId, Dossier dossierFromSession)
        {
            var result = string.Empty;
            var linkfolders = leafId.Split("\\");
            var lstCorrespondenceTortenex = getCorrespondenceTortenex(dossierFromSession) ?? new List<CorrespondenceTortenex>();
            foreach (var item in linkfolders)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    var text = HttpUtility.UrlDecode(item);
                    string docTitle = string.Empty;
                    // The characteristic is the text before the first colon, and only when that
                    // colon is not at position 0. Value is the upper-cased text after the last
                    // colon, or empty when there is no colon.
                    var characteristic = (text.IndexOf(":") > 0) ? text.Substring(0, text.IndexOf(":")).Trim() : "";
                    var Value = text.LastIndexOf(":") >= 0 ? text.Substring(text.LastIndexOf(":") + 1).Trim().ToUpper() : "";

                    if (string.IsNullOrEmpty(characteristic))
                    {
                        result += text + "\\";
                        continue;
                    }

                    if (!string.IsNullOrEmpty(characteristic))
                    {

                        // This check is case-sensitive, so a lower-case "type:" prefix falls
                        // through and the segment is not added.
                        if (new[] { "TYPE", "SUBTYPE", "CLASSIFICATION" }.Contains(characteristic))
                        {
                            // The first region code found anywhere in Value is split off with a
                            // hyphen. For example "TYPE: Correspondence EU" gives Value
                            // "CORRESPONDENCE EU", which becomes "CORRESPONDENCE -EU", and
                            // CheckMatchTitle then matches a Type of "Correspondence" because
                            // Value contains "CORRESPONDENCE".
                            var arrRegion = new string[] { "CA", "CN", "CH", "EU", "GCC", "JO", "JP", "ROW", "US", "UPS" };
                            if (!string.IsNullOrEmpty(arrRegion.FirstOrDefault(s => Value.Contains(s))))
                            {
                                var region = arrRegion.FirstOrDefault(s => Value.Contains(s));
                                Value = Value.Substring(0, Value.IndexOf(region)) + "-" + region;
                            }

                            var objType = lstCorrespondenceTortenex.Count > 0 ? lstCorrespondenceTortenex.Where(CheckMatchTitle(Value, characteristic)).FirstOrDefault() : null;
                            switch (characteristic.ToUpper())
                            {
                                case "TYPE":
                                    docTitle = objType == null ? "" : objType.Type;
                                    break;
                                case "SUBTYPE":
                                    docTitle = objType == null ? "" : objType.SubType;
                                    break;
                                case "CLASSIFICATION":
                                    docTitle = objType == null ? "" : objType.Classification;
                                    break;
                                default:
                                    docTitle = "";
                                    break;
                            }

                            if (!string.IsNullOrEmpty(docTitle))
                            {
                                result += docTitle + "\\";
                            }
                            else
                            {
                                result += HttpUtility.UrlDecode(item) + "\\";
                            }
                        }
                    }
                }
            }

            // Leading and trailing separators are removed; a path without segments yields an empty
            // string.
            result = result.Trim('\\');

            return result;
        }
        /// <summary>
        /// Strips the repository archive path and then the dossier's relative path from the content
        /// path, both case-insensitively and with leading backslashes trimmed, then drops the
        /// trailing document name. For example "A\R\M\doc.pdf" with archive path "A" and relative
        /// path "R" goes "\R\M\doc.pdf", "R\M\doc.pdf", "\M\doc.pdf", "\M\". On an exception the
        /// value reached so far is returned.
        /// </summary>
        private string BuildFolderPathOfDocument(
            IDmsObject content,
            Dossier dossierFromSession)
        {
            string foldersPathOfDocument = string.Empty;
            try
            {
                foldersPathOfDocument = content.FullPath;

                foldersPathOfDocument = RemovePathPrefix(foldersPathOfDocument, dossierFromSession.Repository.ArchivePath);
                foldersPathOfDocument = RemovePathPrefix(foldersPathOfDocument.TrimStart('\\'), dossierFromSession.RelativePath.TrimStart('\\'));
                if (!string.IsNullOrEmpty(content.Name) && foldersPathOfDocument.EndsWith(content.Name, StringComparison.Ordinal))
                {
                    foldersPathOfDocument = foldersPathOfDocument.Substring(0, foldersPathOfDocument.Length - content.Name.Length);
                }
            }
            catch (Exception ex)
            {
                _log.ErrorFormat($"Error at {nameof(BuildFolderPathOfDocument)}()", ex);
            }

            return foldersPathOfDocument;
        }
        /// <summary>
        /// An empty prefix or a value that does not start with the prefix, ignoring case, returns
        /// the value unchanged.
        /// </summary>
        private static string RemovePathPrefix(string value, string prefix)
        {
            if (!string.IsNullOrEmpty(prefix) && value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return value.Substring(prefix.Length);
            }

            return value;
        }

        /// <summary>
        /// Turns the file path into a virtual path and appends the object id, URL-encoded, plus the
        /// open source marker, for example "&lt;virtual
        /// path&gt;?r_object_id=abc&amp;openSource=FolderStructureTree". Returns an empty string on
        /// any error.
        /// </summary>
        private string BuildFileUNCPathOfNodetAttribute(
            string fullPath,
            string objectId)
        {
            try
            {
                var dynamicPath = PathUtil.GetVDPath(Win.IO.Path.Combine(Win.IO.Path.GetDirectoryName(fullPath),
                                                                         Win.IO.Path.GetFileName(fullPath)));
                var query = "{0}?{1}={2}&{3}={4}";

                dynamicPath = string.Format(query,
                                            dynamicPath,
                                            "r_object_id",
                                            WebUtility.UrlEncode(objectId),
                                            "openSource",
                                            OpenSource.FolderStructureTree.ToString());

                return dynamicPath;
            }
            catch (Exception ex)
            {
                _log.ErrorFormat($"Error at {nameof(BuildFileUNCPathOfNodetAttribute)}()", ex);
            }

            return string.Empty;
        }
        /// <summary>
        /// True when the file name exactly matches, case included, one of the fixed backbone names
        /// or a region-prefixed regional file; for region "eu" these include "eu-regional.xml" and
        /// "eu-regional-index.txt".
        /// </summary>
        private bool IsBackBoneOrChecksumFile(DmsFile dmsFile, string region)
        {
            var backBoneFileNameList = new List<string>()
            {
                "index.xml",
                "index.txt",
                "index-md5.txt",
                EAEUIndexFilename,
                "submissionunit.xml",
                string.Format("{0}{1}", region,"-regional.xml"),
                string.Format("{0}{1}", region, "-regional.txt"),
                string.Format("{0}{1}", region, "-regional-index.xml"),
                string.Format("{0}{1}", region, "-regional-index.txt"),
            };

            // Files whose type is carried by the content type are matched on the name combined
            // with that content type instead of the raw name.
            if (TortenexUtil.IsTortenexWithContentType(dmsFile.Driver, dmsFile.ContentType))
            {
                return backBoneFileNameList.Contains(TortenexUtil.NameContentType2Extension(dmsFile.ContentType, dmsFile.Name));
            }
            else
            {
                return backBoneFileNameList.Contains(dmsFile.Name);
            }
        }

        /// <summary>
        /// Lists the DMS folder's direct content using this instance's DMS credential; an object
        /// id, when given, is passed on with the path.
        /// </summary>
        protected List<IDmsObject> GetDmsFolderContent(
            string folderPath,
            TrsVwrUser vwrUser, string dmsObjId = "")
        {
            var result = DmsAccessUtil.GetFolderContent(this.DmsCredential, folderPath, false, dmsObjId);

            return result;
        }

        /// <summary>
        /// Maps a node-type string to FolderType. Null, empty or undefined names give Folder; the
        /// match is case-sensitive, so "Submission" gives FolderType.Submission but "submission"
        /// gives Folder. If parsing throws, the initial Backbone value is returned.
        /// </summary>
        public FolderType GetTypeOfFolderNode(
            string folderType)
        {
            var typeOfFolder = FolderType.Backbone;
            try
            {
                if (string.IsNullOrEmpty(folderType) || !Enum.IsDefined(typeof(FolderType), folderType))
                {
                    return FolderType.Folder;
                }

                typeOfFolder = (FolderType)Enum.Parse(typeof(FolderType), folderType);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to GetTypeOfFolderNode", ex);
            }

            return typeOfFolder;
        }

        /// <summary>
        /// Removes contents whose Name equals the key of a submission the user cannot access. A
        /// dossier that is not an EctdApplication throws inside the try, which is logged, and the
        /// list is left unchanged.
        /// </summary>
        public void RemoveUnprivilegeSubmissions(
            List<IDmsObject> contents,
            Dossier dossierFromSession)
        {
            try
            {
                var unprivilegeSubmissionKeys = (dossierFromSession as EctdApplication)
                                                     .Submissions
                                                     .Where(x => !x.Value.CanAccess)
                                                     .Select(x => x.Key)
                                                     .ToList();

                contents.RemoveAll(x => unprivilegeSubmissionKeys.Contains(x.Name));
            }
            catch (Exception ex)
            {
                _log.Error("Failed to RemoveUnprivilegeSubmissions", ex);
            }
        }

        /// <summary>
        /// Keeps only contents named after a module the privilege of the first submission with this
        /// sequence allows, compared case-insensitively. Non-hierarchy vault repositories compare
        /// the module name derived from each content name instead. If the helper yields no modules,
        /// nothing is removed.
        /// </summary>
        public void RemoveUnprivilegeModules(
            List<IDmsObject> contents,
            Dossier dossier,
            string sequenceNumber)
        {
            try
            {
                var modulePrivilege = GetModulePrivilgeBySequence(dossier as EctdApplication, sequenceNumber).FirstOrDefault();
                var privilegeModules = PrivilegeHelper.GetAccessModulePrivilege(modulePrivilege);
                if (privilegeModules != null && privilegeModules.Count > 0)
                {
                    if (TortenexUtil.IsTortenexNonHierarchy(dossier))
                    {
                        contents.RemoveAll(x => !privilegeModules.Contains(TortenexUtil.GetTortenexModuleName(x.Name), StringComparer.InvariantCultureIgnoreCase));
                    }
                    else
                    {
                        contents.RemoveAll(x => !privilegeModules.Contains(x.Name, StringComparer.InvariantCultureIgnoreCase));
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to RemoveUnprivilegeModules", ex);
            }
        }

        public List<ModulePrivilege> GetModulePrivilgeBySequence(EctdApplication application, string sequenceNumber)
        {
            // Exact, case-sensitive match on the sequence number; a null sequenceNumber throws.
            return application
                       .Submissions
                       .Where(s => sequenceNumber.Equals(s.Value.SequenceNumber))
                       .Select(x => x.Value.ModulePrivilege).ToList();
        }

        /// <summary>
        /// Returns the dossier's distinct type, subtype and classification triples from the DMS,
        /// cached per dossier key. A cache hit is stored again permanently and returned. A miss
        /// runs the query, and only a non-empty result is cached, so an empty answer queries again
        /// next time. Exceptions are logged at info level and give null or the list built so far.
        /// </summary>
        private List<CorrespondenceTortenex> getCorrespondenceTortenex(Dossier dossierFromSession)
        {
            List<CorrespondenceTortenex> lstResult = null;
            string _cachekey = $"Viewer_getCorrespondenceTortenex_{dossierFromSession.DossierKey}";
            try
            {
                var cacheManager = this.GetCacheFactory().GetCacheManager(nameof(FolderStructure), typeof(FolderStructure).FullName);
                lstResult = cacheManager.GetData(_cachekey) as List<CorrespondenceTortenex>;

                if (lstResult != null)
                {
                    cacheManager.AddOrUpdatePermanently(_cachekey, lstResult);

                    return lstResult;
                }

                var ds = CreateDmsCredential();

                // Selects type, subtype and classification of the related documents of the active
                // application whose name equals the dossier name, leaving out the two submission
                // types.
                var cmd = @"SELECT  name__v, (SELECT  type__v, subtype__v, classification__v FROM document_applications__vr WHERE type__v <> 'Submissions Archive'  AND  type__v <> 'Submissions' ) FROM application__v where name__v = '" + EscapeQueryValue(dossierFromSession.Name) + "' AND status__v = 'active__v' ";

                var dt = DmsAccessUtil.ExecuteQuery(dossierFromSession.Repository.ArchivePath, cmd, ds);
                if (dt != null && dt.Rows.Count > 0)
                {
                    lstResult = new List<CorrespondenceTortenex>();
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Each result row holds a nested table of related records, and each of
                        // those rows holds a further "data" table with the actual values.
                        var prop = dr["document_applications__vr"] as DataTable;
                        if (prop != null)
                        {
                            foreach (DataRow drprop in prop.Rows)
                            {
                                var dtData = drprop["data"] as DataTable;
                                if (dtData != null && dtData.Rows.Count > 0)
                                {
                                    // The volume name is fetched once per non-empty data table and
                                    // stamped on every entry added from it.
                                    var volumeName = DmsAccessUtil.GetVolumeName(dossierFromSession.Repository.ArchivePath, ds);
                                    foreach (DataRow dr1 in dtData.Rows)
                                    {
                                        string Type = dr1["type__v"] != null ? dr1["type__v"].ToString() : "";
                                        string Subtype = dr1["subtype__v"] != null ? dr1["subtype__v"].ToString() : "";
                                        string Classification = dr1["classification__v"] != null ? dr1["classification__v"].ToString() : "";

                                        // "Submissions" rows are skipped here as well as being
                                        // excluded in the query.
                                        if (Type == "Submissions")
                                        {
                                            continue;
                                        }

                                        // A triple is added only once; the first volume name seen
                                        // for it is kept.
                                        if (lstResult == null ||
                                            lstResult.Count <= 0 ||
                                            lstResult.Where(w => w.Classification == Classification &&
                                                                 w.Type == Type &&
                                                                 w.SubType == Subtype).FirstOrDefault() == null)
                                        {
                                            lstResult.Add(new CorrespondenceTortenex()
                                            {
                                                Volume = volumeName,
                                                Type = Type,
                                                SubType = Subtype,
                                                Classification = Classification
                                            });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (lstResult != null && lstResult.Count() > 0)
                {
                    cacheManager.AddOrUpdatePermanently(_cachekey, lstResult);
                }
            }
            catch (Exception ex)
            {
                _log.Info(ex);
            }

            return lstResult;
        }

        /// <summary>
        /// Backslashes are doubled before quotes get a backslash, so the backslash added before a
        /// quote is not doubled again; "O'Neil" becomes "O\'Neil". Null stays null.
        /// </summary>
        private static string EscapeQueryValue(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Handles only DmsFolder contents, skipping a folder named "util". The public builder adds
        /// the node to folderNodes, and this method then adds the metadata suffix and sets the
        /// submission from the argument or from a "&lt;dossier name&gt;\&lt;1 to 4 digits&gt;" path
        /// segment. For the vault archive type it renames "CHARACTERISTIC:value" folders to
        /// correspondence titles.
        /// </summary>
        private void CreateFolderNode(IDmsObject content,
            LeafNode currentNode,
            Collection<LeafNode> folderNodes,
            Dossier dossierFromSession,
            Dictionary<string, string> seqMetadataList,
            long DossierKey,
            string submission = "")
        {
            var dmsFolder = content as DmsFolder;
            if (dmsFolder != null && dmsFolder.Name != "util")
            {
                var node = new LeafNode();
                node = CreateFolderNode(currentNode, folderNodes, dmsFolder, dossierFromSession);
                node.DossierKey = DossierKey;
                if (node.NodeName != string.Empty)
                {
                    node.NodeName = dmsFolder.Name;
                    // The metadata lookup uses the submission set by the builder, either the
                    // submission folder's own name or the inherited one, before it is reset below.
                    node.Name = (!seqMetadataList.ContainsKey(node.Submission)) ? dmsFolder.Name : dmsFolder.Name + " <font color='gray'> [" + seqMetadataList[node.Submission] + "] </font>";
                    // The submission is cleared and then set only from the argument or from the
                    // path, when that sequence exists in the application.
                    node.Submission = "";

                    if (!string.IsNullOrEmpty(submission))
                    {
                        node.Submission = submission;
                    }
                    else
                    {
                        // For example with dossier name "MyDossier" and path
                        // "...\MyDossier\0002\m1", the match is "MyDossier\0002" and the
                        // submission becomes "0002".
                        Match seqMatch = Regex.Match(dmsFolder.FullPath, dossierFromSession.Name + "\\\\([0-9]{1,4})");
                        if (seqMatch != null && seqMatch.Success)
                        {
                            var application = dossierFromSession as EctdApplication;
                            submission = seqMatch.ToString().Replace(dossierFromSession.Name + "\\", "");
                            if (!string.IsNullOrEmpty(submission) && application is not null && application.Submissions is not null && application.Submissions.ContainsKey(submission))
                            {
                                node.Submission = submission;
                            }
                        }
                    }
                }

                if (dossierFromSession.ArchiveType == "TortenexVault")
                {
                    var docTitle = string.Empty;
                    // The characteristic and Value come from the folder name by the same rules as
                    // in BuildCorrespondenceDocTitle.
                    var characteristic = (dmsFolder.Name.IndexOf(":") > 0) ? dmsFolder.Name.Substring(0, dmsFolder.Name.IndexOf(":")).Trim() : "";
                    var Value = dmsFolder.Name.LastIndexOf(":") >= 0 ? dmsFolder.Name.Substring(dmsFolder.Name.LastIndexOf(":") + 1).Trim().ToUpper() : "";

                    // Folders without a characteristic prefix keep their names; returning here
                    // skips only the renaming.
                    if (string.IsNullOrEmpty(characteristic))
                    {
                        return;
                    }

                    if (!string.IsNullOrEmpty(characteristic))
                    {
                        if (new[] { "TYPE", "SUBTYPE", "CLASSIFICATION" }.Contains(characteristic))
                        {
                            var lstCorrespondenceTortenex = getCorrespondenceTortenex(dossierFromSession) ?? new List<CorrespondenceTortenex>();

                            var arrRegion = new string[] { "CA", "CN", "CH", "EU", "GCC", "JO", "JP", "ROW", "US", "UPS" };
                            if (!string.IsNullOrEmpty(arrRegion.FirstOrDefault(s => Value.Contains(s))))
                            {
                                var region = arrRegion.FirstOrDefault(s => Value.Contains(s));
                                Value = Value.Substring(0, Value.IndexOf(region)) + "-" + region;
                            }

                            var objType = lstCorrespondenceTortenex.Count > 0 ? lstCorrespondenceTortenex.Where(CheckMatchTitle(Value, characteristic)).FirstOrDefault() : null;
                            switch (characteristic.ToUpper())
                            {
                                case "TYPE":
                                    docTitle = objType == null ? "" : objType.Type;
                                    break;
                                case "SUBTYPE":
                                    docTitle = objType == null ? "" : objType.SubType;
                                    break;
                                case "CLASSIFICATION":
                                    docTitle = objType == null ? "" : objType.Classification;
                                    break;
                                default:
                                    docTitle = "";
                                    break;
                            }
                            if (node != null)
                            {
                                // When no correspondence entry matches, the raw folder name,
                                // including its prefix, is restored, which also drops any metadata
                                // suffix added above.
                                node.NodeName = !string.IsNullOrEmpty(docTitle) ? docTitle : dmsFolder.Name;
                                node.Name = !string.IsNullOrEmpty(docTitle) ? docTitle : dmsFolder.Name;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a predicate over the field named by type: that field, with spaces removed and
        /// upper-cased, must equal value or be contained in it, and an empty field never matches.
        /// Any other type gives null.
        /// </summary>
        private Func<CorrespondenceTortenex, bool> CheckMatchTitle(string value, string type)
        {
            type = type.ToUpper();
            if (type == "TYPE")
            {
                return (w => !string.IsNullOrEmpty(w.Type) && (w.Type.Replace(" ", "").ToUpper() == value || value.Contains(w.Type.Replace(" ", "").ToUpper())));
            }
            else if (type == "SUBTYPE")
            {
                return (w => !string.IsNullOrEmpty(w.SubType) && (w.SubType.Replace(" ", "").ToUpper() == value || value.Contains(w.SubType.Replace(" ", "").ToUpper())));
            }
            else if (type == "CLASSIFICATION")
            {
                return (w => !string.IsNullOrEmpty(w.Classification) && (w.Classification.Replace(" ", "").ToUpper() == value || value.Contains(w.Classification.Replace(" ", "").ToUpper())));
            }
            return null;
        }

        /// <summary>
        /// Creates a folder node, adds it to folderNodes and returns it. Under a Backbone parent, a
        /// folder named after an accessible submission key becomes a Submission node with that key,
        /// and other folders become Folder nodes. Under any other parent the node inherits the
        /// parent's submission and key. On an exception the partly filled node is returned and may
        /// not have been added.
        /// </summary>
        public LeafNode CreateFolderNode(LeafNode currentNode,
                                         Collection<LeafNode> folderNodes,
                                         DmsFolder dmsFolder,
                                         Dossier dossierFromSession)
        {
            LeafNode folderNode = null;
            try
            {
                folderNode = new LeafNode();
                folderNode.NodeName = dmsFolder.Name;
                folderNode.FullPath = dmsFolder.FullPath;
                folderNode.DmsObjId = dmsFolder.ReferenceDmsFolder.NativeObjectID;
                folderNode.Name = dmsFolder.Name;

                // The parent node's type string drives the branch below; unknown or empty types
                // count as Folder.
                var type = GetTypeOfFolderNode(currentNode.NodeType);

                folderNode.HasChildren = true;
                folderNode.NodeType = NodeType.Folder.ToString();
                folderNode.TemplateNodeId = Guid.NewGuid().ToString();
                folderNode.ParentId = currentNode.Id;

                folderNode.Submission = !string.IsNullOrEmpty(currentNode.Submission) ? currentNode.Submission : "";
                if (type == FolderType.Backbone)
                {
                    var submissionKeys = (dossierFromSession as EctdApplication).Submissions.Where(x => x.Value.CanAccess).Select(x => x.Key).ToList();
                    if (submissionKeys.Contains(dmsFolder.Name))
                    {
                        folderNode.NodeType = FolderType.Submission.ToString();
                        folderNode.Submission = dmsFolder.Name;
                        folderNode.SubmissionKey = (dossierFromSession as EctdApplication).Submissions.FirstOrDefault(x => x.Key == folderNode.Submission).Value.SubmissionKey;
                    }
                    else
                    {
                        folderNode.NodeType = FolderType.Folder.ToString();
                    }
                }
                else
                {
                    folderNode.SubmissionKey = currentNode.SubmissionKey;
                    folderNode.Submission = currentNode.Submission ?? string.Empty;
                }

                folderNode.IsFolderStructureNode = true;
                folderNodes.Add(folderNode);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to CreateFolderNode", ex);
            }


            return folderNode;
        }

        /// <summary>
        /// Returns a list with one root node for the dossier, or an empty list when the key is
        /// unknown. Only when downloads are enabled is the root's DmsObjId set, from the parent id
        /// of the first DmsFolder in the archive location or, without one, from that folder's
        /// native id minus its last segment.
        /// </summary>
        public List<LeafNode> GetRootFolder(
            GetRootFolderParams model)
        {
            var rootNodes = new List<LeafNode>();
            Dossier dossier = _dossierManager.GetDossierEntityByKey(model.DossierKey);

            if (dossier != null)
            {
                LeafNode node = new LeafNode();
                node.NodeName = dossier.Name;
                node.Name = dossier.Name;
                node.NodeType = FolderType.Backbone.ToString();
                node.FullPath = dossier.ArchiveLocation;
                node.HasChildren = true;
                node.TemplateNodeId = Guid.NewGuid().ToString();
                if (dossier.IsEnableDownload)
                {
                    var rootContent = GetDmsFolderContent(dossier.ArchiveLocation, this.CurrentUser);
                    if (rootContent != null && rootContent.Count > 0)
                    {
                        var dmsFolder = rootContent.FirstOrDefault(e => e is VeltatiaFolderRootInfo);

                        if (dmsFolder != null)
                        {
                            var rootInfo = dmsFolder as VeltatiaFolderRootInfo;
                            if (rootInfo != null)
                            {
                                if (rootInfo.ReferenceDmsFolder != null)
                                {
                                    if (!string.IsNullOrEmpty(rootInfo.ReferenceDmsFolder.ParentObjectId))
                                    {
                                        node.DmsObjId = rootInfo.ReferenceDmsFolder.ParentObjectId;
                                    }
                                    else
                                    {
                                        // For example "\A\B\C" is trimmed to "A\B\C", split into
                                        // A, B and C, and becomes "A\B\"; a single segment "C"
                                        // gives just "\".
                                        var parts = rootInfo.ReferenceDmsFolder.NativeObjectID?.Trim('\\')?.Split("\\");
                                        if (parts != null && parts.Length > 0)
                                        {
                                            node.DmsObjId = String.Join("\\", parts.SkipLast(1)) + "\\";
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                node.DossierKey = dossier.DossierKey;
                node.IsFolderStructureNode = true;

                rootNodes.Add(node);
            }
            return rootNodes;
        }

        /// <summary>
        /// Returns the description part of a code/description label, trying four hyphen spacings in
        /// order and starting at the description group. "MA - Variation" fails the first two and
        /// matches " - ", giving "Variation"; "MD01-Renewal" matches only the last, giving
        /// "Renewal". With no match or on error the whole item is returned.
        /// </summary>
        private string GetSubTypeDescriptionEU(string item)
        {
            var result = string.Empty;
            int idx = -1;

            try
            {
                Match match = Regex.Match(item, @"(?<Code>[\S]+) -(?<Desc>[\S]+)");
                if (match == null || !match.Success)
                {
                    match = Regex.Match(item, @"(?<Code>[\S]+)- (?<Desc>[\S]+)");
                }

                if (match == null || !match.Success)
                {
                    match = Regex.Match(item, @"(?<Code>[\S]+) - (?<Desc>[\S]+)");
                }

                if (match == null || !match.Success)
                {
                    match = Regex.Match(item, @"(?<Code>[\S]+)-(?<Desc>[\S]+)");
                }

                if (match != null && match.Success)
                {
                    idx = match.Groups["Desc"].Index;
                    result = item.Substring(idx);
                    return result;
                }

                result = item;
            }
            catch (Exception ex)
            {
                result = item;
                _log.Error(ex);
            }

            return result;
        }

        /// <summary>
        /// Expands one node: lists its DMS folder content, loads the application in a form that
        /// depends on the node type, filters by privilege and builds folder nodes followed by file
        /// nodes. Backbone nodes also get sequence metadata and, at the top level, non-primary
        /// submission nodes. Returns null when the application cannot be loaded.
        /// </summary>
        public ExpandNodeResultModel GetChildNodes(GetChildNodesParams model)
        {
            var result = new ExpandNodeResultModel { NextPage = -1, LeafNodes = new List<LeafNode>() };

            string selectedSequenceNo = "";
            EctdApplication ectdApplication = null;
            int seqInt;
            // A non-numeric NodeText leaves seqInt at 0, and the value is formatted with four
            // digits, so "3" becomes "0003".
            int.TryParse(model.NodeText, out seqInt);
            string sequence = seqInt.ToString("0000");
            Dictionary<string, string> seqMetadataList = new Dictionary<string, string>();

            List<IDmsObject> contents = GetDmsFolderContent(model.FolderPath, this.CurrentUser, model.FolderObjectId);

            if (GetTypeOfFolderNode(model.FolderType) == FolderType.Backbone)
            {
                // The Backbone level loads the application without a sequence filter and with the
                // false flag.
                ectdApplication = _dossierManager.GetDBEctdApplication(model.DossierKey, null, false);
                if (ectdApplication == null)
                {
                    return null;
                }
                seqMetadataList = GetSequenceMetadata(ectdApplication.DossierKey, ectdApplication, contents);
                //Different handling back the description of the SubType for EU.
                if (ectdApplication.Region == "EU" || ectdApplication.Region == "BA")
                {
                    // Only for eCTD dossiers or submissions is the label cut down to its
                    // description part, so "MA - Variation" shows as "Variation".
                    foreach (var submission in ectdApplication.Submissions.Values)
                    {
                        if (seqMetadataList.ContainsKey(submission.SequenceNumber))
                        {
                            if (submission.DossierType == "eCTD" || ectdApplication.DossierType == "eCTD")
                            {
                                seqMetadataList[submission.SequenceNumber] = GetSubTypeDescriptionEU(seqMetadataList[submission.SequenceNumber]);
                            }
                        }
                    }
                }
            }
            else if (GetTypeOfFolderNode(model.FolderType) == FolderType.Submission)
            {
                int intNode;
                // A numeric NodeText is taken as the selected sequence; otherwise the sequence
                // comes from the model's Submission.
                bool isNumeric = int.TryParse(model.NodeText, out intNode);
                Match m = Regex.Match(sequence, "([0-9]{4})");
                if (m.Success && isNumeric)
                {
                    selectedSequenceNo = model.NodeText;
                    ectdApplication = _dossierManager.GetDBEctdApplication(model.DossierKey, new[] { selectedSequenceNo }, true);
                }
                else
                {
                    selectedSequenceNo = model.Submission;
                    ectdApplication = _dossierManager.GetDBEctdApplication(model.DossierKey, new[] { selectedSequenceNo }, true);
                }
            }
            else
            {
                // Other node types load the whole application without a sequence filter.
                ectdApplication = _dossierManager.GetDBEctdApplication(model.DossierKey, null, true);
            }

            if (ectdApplication != null)
            {
                // The Backbone level hides inaccessible submission folders, and the Submission
                // level hides modules outside the privilege of the selected sequence.
                if (GetTypeOfFolderNode(model.FolderType) == FolderType.Backbone)
                {
                    RemoveUnprivilegeSubmissions(contents, ectdApplication);
                }
                else if (GetTypeOfFolderNode(model.FolderType) == FolderType.Submission)
                {
                    RemoveUnprivilegeModules(contents, ectdApplication, selectedSequenceNo);
                }
                var folder = new Collection<LeafNode>();
                var files = new Collection<LeafNode>();
                // Every content item goes to both builders, and each one ignores the kind it does
                // not handle.
                foreach (var content in contents)
                {
                    CreateFolderNode(content, model.Node, folder, ectdApplication, seqMetadataList, model.DossierKey, model.Submission);
                    CreateFileNode(content, files, ectdApplication, model.DossierKey, model.Submission);
                }

                // Only a node without a parent, the dossier root, receives the non-primary
                // submission nodes.
                if (model.Node.ParentId == null)
                {
                    BuildNonPrimarySubmissionFolder(folder, ectdApplication, model.Node.Id, seqMetadataList, model.DossierKey);
                }

                // All content is returned at once; NextPage just advances the page number that was
                // passed in.
                result.NextPage = model.PageData + 1;
                // Folder nodes come before file nodes in the union.
                result.LeafNodes = folder.Union(files).ToList();

                if (GetTypeOfFolderNode(model.FolderType) == FolderType.Backbone && result.LeafNodes != null && result.LeafNodes.Count > 0)
                {
                    // At the Backbone level, nodes are ordered by Name with the default string
                    // comparer, and the natural comparer only orders nodes whose names compare
                    // equal.
                    result.LeafNodes = result.LeafNodes.OrderBy(str => str.Name).ThenBy(str => str.Name, new NaturalStringComparer()).ToList();
                }
            }
            else
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Returns null when the dossier cannot be loaded as an eCTD application; otherwise the
        /// download business decides.
        /// </summary>
        public object CheckPrivilegeDownloadFile(GetRootFolderParams model)
        {
            var ectdApplication = _dossierManager.GetDBEctdApplication(model.DossierKey, null, false);
            if (ectdApplication == null)
            {
                return null;
            }

            return _rfmDownloadBusiness.ProcessCheckPrivilegeDownloadFile(ectdApplication);
        }

        /// <summary>
        /// Picks one subtype label per sequence from the dossier service's metadata. A single label
        /// is used as is. With several labels, if one is a strict prefix of another, every label
        /// containing it is dropped unless that leaves none. Then the first label detected as
        /// English wins, falling back to the first label. For example ["MD", "MD01", "Renewal"]
        /// leaves ["Renewal"].
        /// </summary>
        private Dictionary<string, string> GetSequenceMetadata(
            long dossierKey,
            EctdApplication dossier,
            IList<IDmsObject> contents)
        {
            var sequenceMetadatList = new Dictionary<string, string>();

            var subTypelist = DIContainerAccess.Instance.ResolveFunc<IDossierService, Dictionary<string, List<string>>>(
                    e => e.GetSequenceMetadataAttribute(dossierKey));

            // Detection is limited to these four languages, so "eng" is chosen only against them.
            LanguageDetection.LanguageDetector detector = new LanguageDetection.LanguageDetector();
            detector.AddLanguages(new string[] { "eng", "ukr", "jpn", "zho" });

            foreach (var submissionModel in dossier.Submissions.Values)
            {
                if (subTypelist.ContainsKey(submissionModel.SequenceNumber))
                {
                    var subTypeList = subTypelist[submissionModel.SequenceNumber];
                    if (subTypeList != null && subTypeList.Count > 0)
                    {
                        var preferredSubTypeValue = subTypeList.FirstOrDefault();

                        if (subTypeList.Count > 1)
                        {
                            try
                            {
                                var preferredSubType = subTypeList.FirstOrDefault(x => subTypeList.FirstOrDefault(i => i.StartsWith(x) && x.Length != i.Length) != null);//Handle SubType(MD/MD01)

                                if (preferredSubType != null)
                                {
                                    var otherSubType = subTypeList.Where(other => !other.Contains(preferredSubType)).ToList();
                                    subTypeList = otherSubType.Count > 0 ? otherSubType : subTypeList;
                                }

                                foreach (var subType in subTypeList)
                                {
                                    if (!string.IsNullOrWhiteSpace(subType) && detector.Detect(subType) == "eng")
                                    {
                                        preferredSubTypeValue = subType;
                                        break;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // If filtering or detection throws, the first label of the list as
                                // it stands at that point is used.
                                preferredSubTypeValue = subTypeList.FirstOrDefault();
                            }
                        }
                        
                        sequenceMetadatList[submissionModel.SequenceNumber] = preferredSubTypeValue;
                    }
                }
            }

            return sequenceMetadatList;
        }
        #endregion
    }
}

/*
 * Decides whether the current viewer user may read or download a folder path, using folder rules
 * read from the RemoteFileManager section of the application's config file. Paths under a
 * DeniedFolder entry are refused, and paths under a ViewerRepository entry are matched to a
 * dossier and checked against the user's submission access and dossier privilege. Any other path
 * is allowed. Each answer is an ErrorMessage whose Success flag decides, and whose Message holds
 * one of the key constants or a sentence, sometimes with Params. The config file is re-read from
 * disk on every check, and exceptions during a check are logged and turned into a LacksReadAccess
 * refusal.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.PDF.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Unity;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using System.Configuration;
using VELTATIA.TRS.Viewer.Plugin;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    public class FileManagerBusiness : ViewerBaseBusiness
    {

        /// <summary>
        /// Resolved once in the constructor; it loads the eCTD application of a dossier and answers
        /// the dossier privilege question.
        /// </summary>
        private DossierManager _dossierManager;
        IGrantedObjectBusiness _grantedBusiness;
        private static ILog _log = LogManager.GetLogger(typeof(FileManagerBusiness));
        /// <summary>
        /// These two values are also compared with the FolderType of the config folders, so they
        /// must match the element names used in the RemoteFileManager section.
        /// </summary>
        public const string DeniedFolderConfig = "DeniedFolder";
        public const string ViewerRepositoryConfig = "ViewerRepository";
        public const string CannotDownloadRepository = "Cannot_Download_Repository";
        public const string NotAnApplication = "not_an_application";
        public const string LacksReadAccess = "lacks_read_access";
        public const string LacksReadAccessAllSubmissions = "lacks_read_access_all_submissions";
        public const string LacksReadAccessDossier = "lacks_read_access_dossier";
        public const string LacksReadAccessSubmission = "lacks_read_access_submissions";
        public FileManagerBusiness()
        {
            _dossierManager = DIContainerAccess.Instance.Resolve<DossierManager>();
        }
        public ErrorMessage HasAccessRight(string fullPath, bool ignoreRepoLevel = false)
        {
            try
            {
                if (string.IsNullOrEmpty(fullPath))
                {
                    return new ErrorMessage() { Success = false, Message = "Full path is empty." };
                }
                List<ConfigFolderModel> configFolders = GetRFMConfigFolders();
                // The denial rule runs before the repository rule, so a path covered by both kinds
                // of entry is always refused.
                if (IsBelongedToFolderConfig(fullPath, DeniedFolderConfig, configFolders))
                {
                    return new ErrorMessage() { Success = false, Message = DeniedFolderConfig };
                }
                // With ignoreRepoLevel set, a repository path is allowed here without any dossier
                // or submission check.
                if (IsBelongedToFolderConfig(fullPath, ViewerRepositoryConfig, configFolders) && ignoreRepoLevel == false)
                {
                    return CheckSubmissionAccessRight(fullPath, ViewerRepositoryConfig, configFolders);
                }
                return new ErrorMessage() { Success = true, Message = "The folder is not in restricted area." };
            }
            catch (Exception ex)
            {
                if (_log.IsErrorEnabled)
                {
                    _log.Error("HasAccessRight threw an exception: ", ex);
                }
            }
            // Reached only after an exception, so a failure while checking counts as no access.
            return new ErrorMessage() { Success = false, Message = LacksReadAccess };
        }

        /// <summary>
        /// Checks the parent folder first and then each selected child folder, returning the first
        /// refusal found; success means every item passed.
        /// </summary>
        public ErrorMessage HasAccessRightOnMultipleItems(DownloadDmsInfo downloadDmsInfo)
        {
            try
            {
                string parentFolderPath = downloadDmsInfo.FolderInfo.FilePath;

                // Repository checks are skipped for the parent, so the repository root itself can
                // be the parent of the selected items instead of failing with
                // CannotDownloadRepository.
                ErrorMessage errorMessage = HasAccessRight(parentFolderPath, true); // Check the parent's level
                if (errorMessage.Success == false)
                {
                    return errorMessage;
                }

                foreach (string folderName in downloadDmsInfo.FolderList)
                {
                    // The trim avoids a doubled separator, e.g. parent "D:\Repo\App1\" and folder
                    // "0001" give "D:\Repo\App1\0001\".
                    string fullItemPath = parentFolderPath.TrimEnd('\\') + "\\" + folderName + "\\";
                    errorMessage = HasAccessRight(fullItemPath);
                    if (errorMessage.Success == false)
                    {
                        return errorMessage;
                    }
                }
                return new ErrorMessage() { Success = true, Message = "The folder is not in restricted area." };
            }
            catch (Exception ex)
            {
                if (_log.IsErrorEnabled)
                {
                    _log.Error("HasAccessRight threw an exception: ", ex);
                }
            }
            return new ErrorMessage() { Success = false, Message = LacksReadAccess };
        }

        private ErrorMessage CheckSubmissionAccessRight(string fullPath, string folderType, List<ConfigFolderModel> configFolders)
        {
            try
            {
                Dictionary<string, string> accessibleSubmissions = new Dictionary<string, string>();
                List<string> accessibleSubmissionsList = new List<string>();
                // Unlike IsBelongedToFolderConfig, this prefix match is case-sensitive and uses
                // the paths without normalizing them.
                var repo = configFolders.Where(f => f.FolderType == folderType && fullPath.StartsWith(f.FolderPath)).ToList().FirstOrDefault();
                // Only an exact match with the configured repository root is refused; a trailing
                // backslash on one side makes the strings differ.
                if (repo.FolderPath == fullPath)
                {
                    return new ErrorMessage() { Success = false, Message = CannotDownloadRepository, Params = new List<string> { folderType } };
                }
                Dossier dossier = DIContainerAccess.Instance.ResolveFunc<IDossierService, Dossier>(e => e.GetDossierByRfmPath(fullPath));
                if (dossier == null)
                {
                    // A path inside a repository that maps to no dossier is allowed.
                    return new ErrorMessage() { Success = true, Message = NotAnApplication };
                }

                EctdApplication ectdApplication = _dossierManager.GetDBEctdApplication(dossier.DossierKey);
                // Litigation-category submissions are left out of both the accessible list and the
                // total used below.
                var subs = ectdApplication.Submissions.Values.Where(e => e.GroupedSubmissionType != GroupedSubmissionType.LitigationCategory).ToList();
                foreach (var sub in subs.Where(e => e.CanAccess))
                {
                    // The dictionary keeps one path per sequence number, while the list keeps
                    // every accessible sequence number in order.
                    accessibleSubmissions[sub.SequenceNumber] = sub.SubmissionPath;
                    accessibleSubmissionsList.Add(sub.SequenceNumber);
                }

                // A user with no accessible submission and no dossier privilege is refused before
                // the kind of path is even looked at.
                if (accessibleSubmissionsList.Any() == false && _dossierManager.CheckDossierPrivilege(dossier) == false)
                {
                    return new ErrorMessage() { Success = false, Message = LacksReadAccess };
                }

                string requestPath = new PathHelper().GetDirectoryName(fullPath);
                // The request is for the dossier's archive root itself; a trailing backslash on
                // the request is ignored.
                if (ectdApplication.ArchiveLocation == fullPath.TrimEnd('\\'))
                {
                    if (accessibleSubmissionsList.Count == subs.Count)
                    {
                        return new ErrorMessage { Success = true, Message = "User has Read access to all submissions." };
                    }

                    // With dossier privilege, archive items that do not lie under any submission
                    // path (lifecycle folders) are also offered, identified by name.
                    if (_dossierManager.CheckDossierPrivilege(dossier))
                    {
                        var dmsContents = GetDmsFolderContent(ectdApplication.ArchiveLocation, CurrentUser);
                        if (dmsContents != null && dmsContents.Count > 0)
                        {
                            var lifecycleFolders = dmsContents.Where(e => subs.Any(a => a.SubmissionPath.StartsWith(e.FullPath.TrimEnd('\\'))) == false).ToList();
                            if (lifecycleFolders != null && lifecycleFolders.Count > 0)
                            {
                                accessibleSubmissionsList.AddRange(lifecycleFolders.Select(e => e.Name).ToList());
                            }
                        }
                    }

                    if (accessibleSubmissionsList.Any() == false)
                    {
                        return new ErrorMessage { Success = false, Message = LacksReadAccessAllSubmissions };
                    }
                    // Params lists what the user may take, e.g. with submissions 0001, 0002 and
                    // 0003 and access to the first two only, Params is ["0001","0002"].
                    return new ErrorMessage { Success = true, Message = "User has Read access to some submissions.", Params = accessibleSubmissionsList };
                }
                else if (subs.Any(e => requestPath.StartsWith(e.SubmissionPath)))
                {
                    if (accessibleSubmissions == null || accessibleSubmissions.Values.Any(fullPath.StartsWith) == false)
                    {
                        return new ErrorMessage { Success = false, Message = LacksReadAccessSubmission };
                    }
                    return new ErrorMessage { Success = true, Message = "User has Read access to the submission." };
                }
                else
                {
                    // Any other path inside the dossier needs dossier privilege, whatever the
                    // submission rights are.
                    if (!_dossierManager.CheckDossierPrivilege(dossier))
                    {
                        return new ErrorMessage() { Success = false, Message = LacksReadAccessDossier };
                    }

                    return new ErrorMessage() { Success = true, Message = "User has Read access to the dossier." };
                }
            }
            catch (Exception ex)
            {
                if (_log.IsErrorEnabled)
                {
                    _log.Error("CheckSubmissionAccessRight threw an exception: ", ex);
                }
            }
            return new ErrorMessage() { Success = false, Message = LacksReadAccess };
        }

        /// <summary>
        /// Reads the executable's config file from disk on each call; if there is no
        /// RemoteFileManager element, the result is null and the caller's loop throws.
        /// </summary>
        public XmlElement GetRFMSection()
        {
            string configPath = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath;
            XmlDocument document = new XmlDocument();
            document.Load(configPath);
            return document.DocumentElement["RemoteFileManager"];
        }

        /// <summary>
        /// Walks two levels: each child of the section is a group, and each grandchild element
        /// becomes a folder entry. Its element name, name attribute and format attribute are passed
        /// to ConfigFolderModel. Entries without a name are skipped, and errors are logged and
        /// rethrown.
        /// </summary>
        public List<ConfigFolderModel> GetRFMConfigFolders()
        {
            List<ConfigFolderModel> configFolders = new List<ConfigFolderModel>();
            try
            {
                XmlElement section = GetRFMSection();
                foreach (XmlElement node in section.ChildNodes.OfType<XmlElement>())
                {
                    foreach (XmlElement folderNode in node.ChildNodes.OfType<XmlElement>())
                    {
                        string folderName = folderNode.GetAttribute("name");
                        string folderFormat = folderNode.GetAttribute("format");
                        if (!string.IsNullOrEmpty(folderName))
                        {
                            configFolders.Add(new ConfigFolderModel(folderNode.Name, folderName, folderFormat));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("GetRFMConfigFolders throw exception: ", ex);
                throw;
            }
            return configFolders;
        }

        /// <summary>
        /// Both paths are normalized by PathHelper and compared case-insensitively, so "d:\repo\x"
        /// belongs to a configured "D:\Repo" of that type.
        /// </summary>
        private bool IsBelongedToFolderConfig(string fullPath, string folderType, List<ConfigFolderModel> configFolders)
        {
            var pathHelper = new PathHelper();
            string targetPath = pathHelper.NormalizeFolderPath(fullPath);
            var definedPaths = configFolders.Where(f => f.FolderType == folderType && targetPath.StartsWith(pathHelper.NormalizeFolderPath(f.FolderPath), StringComparison.OrdinalIgnoreCase)).ToList();
            return definedPaths.Count() > 0;
        }

        /// <summary>
        /// Lists the DMS items in the folder using the shared DmsCredential of the base class.
        /// </summary>
        protected List<IDmsObject> GetDmsFolderContent(string folderPath, TrsVwrUser vwrUser, string dmsObjId = "")
        {
            return DmsAccessUtil.GetFolderContent(DmsCredential, folderPath, false, dmsObjId);
        }
    }
}

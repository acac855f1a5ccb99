using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Viewer.Plugin.Models.NoneOutlineTree;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.NonEctdDossier.Service.Contract;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
using VELTATIA.TRS.Viewer.Utilities;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    /// <summary>
    /// Business layer of the non-eCTD outline: opening a non-eCTD dossier (by key or by name), its
    /// folder tree, and the repository address and RFM privilege of one of its documents. A failed
    /// check answers with Success false and the message subjects the controller localizes: the
    /// first a format, the second (when there is one) its argument.
    /// </summary>
    public class NoneOutlineTreeBussiness : ViewerBaseBusiness
    {
        private static ILog _log = LogManager.GetLogger(typeof(NoneOutlineTreeBussiness));
        private const string NonEctd = "Non-eCTD";

        #region Private members
        private IUserPrivilegesBusiness UserPrivilegesBusiness
        {
            get
            {
                IAclEntryDBAccess aclEntryDBAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object>() { false });
                return DIContainerAccess.Instance.Resolve<IUserPrivilegesBusiness>(new List<object>() { aclEntryDBAccess });
            }
        }

        private IUserGroupBusiness CreateUserGroupBusiness()
        {
            IUserGroupDBAccess userGroupDBAccess = DIContainerAccess.Instance.Resolve<IUserGroupDBAccess>(new List<object>() { false });
            return DIContainerAccess.Instance.Resolve<IUserGroupBusiness>(new List<object>() { userGroupDBAccess });
        }

        private NonEctdApplication NonEctdApplication
        {
            get { return DIContainerAccess.Instance.Resolve<NonEctdApplication>(new List<object> { CurrentUser }); }
        }

        private bool HasAccessRightToDossier(long dossierKey)
        {
            return DIContainerAccess.Instance.ResolveFunc<IUserManagementService, bool>(service => service.HasAccessRightToDossier(CurrentUser.ID, dossierKey));
        }

        private static ApiResult Fail(ApiResult result, params string[] messageSubjects)
        {
            result.Success = false;
            result.Messages = messageSubjects.Select(subject => new ErrorMessage { MessageSubject = subject, Type = MessageType.Info }).ToList();
            return result;
        }
        #endregion

        #region Dossier
        /// <summary>
        /// The dossier is found by its key, or by its name when the key is 0 (the name must match
        /// exactly one non-eCTD dossier the user is granted). Then, in this order: it must exist, be
        /// a non-eCTD dossier, be granted to the user, sit in a supported DMS and in a location the
        /// user's DMS mappings reach. The opened dossier gets its last-opened date and an audit
        /// entry. Result holds the NoneOutlineModel with the flag of each check passed.
        /// </summary>
        public ApiResult GetInitialDossier(string dossierKey, string dossierName)
        {
            var result = new ApiResult();
            var model = new NoneOutlineModel { DossierName = dossierName, DossierKey = long.TryParse(dossierKey, out long key) ? key : 0 };
            result.Result.Add(model);

            if (model.DossierKey <= 0)
            {
                if (string.IsNullOrEmpty(dossierName))
                {
                    return Fail(result, "OutlineTree.GetDossier.URLInvalid");
                }
                var dossiers = DIContainerAccess.Instance.ResolveFunc<INonEctdDossierService, List<Dossier>>(service => service.GetDossierListFromDBByName(dossierName, CurrentUser))
                    .Where(d => d.DossierType == NonEctd).ToList();
                model.NumberDossierNameMatch = dossiers.Count;
                if (dossiers.Count != 1)
                {
                    return Fail(result, dossiers.Count == 0 ? "OutlineTree.GetDossier.InvalidInput" : "OutlineTree.GetDossier.DuplicateName", dossierName);
                }
                model.DossierKey = dossiers[0].DossierKey;
            }
            model.IsValidInput = true;

            var dossier = DIContainerAccess.Instance.ResolveFunc<INonEctdDossierService, Dossier>(service => service.GetInitialDossier(model.DossierKey));
            if (dossier == null)
            {
                return Fail(result, "OutlineTree.GetDossier.InAccessible");
            }
            model.CanGetDossier = true;
            model.DossierName = dossier.Name;
            model.IsNonEctdDossier = dossier.DossierType == NonEctd;
            model.IsEctdDossier = !model.IsNonEctdDossier;
            if (model.IsEctdDossier)
            {
                return Fail(result, "NonEctdDossier.GetDossier.NotNonEctd", dossier.Name);
            }

            if (!HasAccessRightToDossier(dossier.DossierKey))
            {
                return Fail(result, "Common.Error.AccessDenied");
            }
            model.CanAccessDossier = true;

            if (!IsDmsTypeSupported(dossier.ArchiveType))
            {
                return Fail(result, "OutlineTree.GetDossier.NotSupportDmsType", dossier.ArchiveType);
            }
            model.IsDmsTypeSupport = true;
            model.IsSupportedDossier = true;

            if (!CanAccessVolume(dossier.ArchiveLocation, dossier.ArchiveType))
            {
                return Fail(result, "NotMapping", dossier.ArchiveLocation);
            }
            model.CanAccessVolume = true;
            model.CanAccessDossierLocation = true;
            model.IsEnableDownload = dossier.IsEnableDownload;
            model.DossierEntity = dossier;

            try
            {
                DIContainerAccess.Instance.ResolveFunc<INonEctdDossierService>(service => service.UpdateDossierLastOpenedDate(dossier.DossierKey, DateTime.Now));
                LogOpeningDossiersAction(dossier);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to UpdateDossierLastOpenedDate", ex);
            }
            return result;
        }

        /// <summary>
        /// Whether the user is granted the dossier (a non-numeric key throws).
        /// </summary>
        public async Task<bool> CheckIfUserHasPrivileges(string dossierKey)
        {
            return await Task.FromResult(HasAccessRightToDossier(long.Parse(dossierKey)));
        }
        #endregion

        #region Tree
        /// <summary>
        /// The dossier's root folder with its first level; no nodes for a dossier the user is not
        /// granted.
        /// </summary>
        public async Task<NonEctdTreeNodeModel> LoadTreeNonEctdApplication(long dossierKey, string isChangeAppearance, bool isTitle)
        {
            var result = new NonEctdTreeNodeModel { IsTitle = isTitle, NonEctdLeafs = new List<NonEctdLeaf>() };
            if (HasAccessRightToDossier(dossierKey))
            {
                result.NonEctdLeafs = NonEctdApplication.LoadNonEctdApplication(dossierKey, isChangeAppearance, isTitle);
            }
            return await Task.FromResult(result);
        }

        /// <summary>
        /// The folders and files under the node; none for a dossier the user is not granted.
        /// </summary>
        public async Task<List<NonEctdLeaf>> TreeViewNodeExpand(long dossierKey, NonEctdLeaf currentNode, string isChangeAppearance, bool isTitle)
        {
            var result = new List<NonEctdLeaf>();
            if (HasAccessRightToDossier(dossierKey))
            {
                result = NonEctdApplication.TreeViewNodeExpand(dossierKey, currentNode, isChangeAppearance, isTitle);
            }
            return await Task.FromResult(result);
        }
        #endregion

        #region Documents
        /// <summary>
        /// The repository address of a document node: its folder's address in the DMS (empty where
        /// the DMS has none) and the file path. A volume the user's mappings do not reach or a file
        /// the DMS does not hold fails.
        /// </summary>
        public ApiResult GetUrlRepository(NonEctdLeaf currentNode)
        {
            var result = new ApiResult();
            string filePath = currentNode?.FileUncPath;
            if (string.IsNullOrEmpty(filePath) || !CanAccessVolume(filePath))
            {
                return Fail(result, "NotMapping", filePath ?? string.Empty);
            }

            try
            {
                result.Result = new List<object> { new LeafFolderPath().GetFolderPath(filePath, currentNode.DmsObjectId), filePath };
            }
            catch (Exception ex)
            {
                _log.Error("Error at GetUrlRepository.", ex);
                return Fail(result, "FileNotFound", currentNode.Name ?? filePath);
            }
            return result;
        }

        /// <summary>
        /// CreateRFM may come from the user or from any of their groups; without it the result
        /// fails before anything is read. The document's path is returned twice, with a message
        /// when its volume is not mapped or the file is missing.
        /// </summary>
        public ApiResult GetPrivOpenRFMNonEctd(NonEctdLeaf currentNode, long userId)
        {
            ApiResult apiResult = new ApiResult();
            apiResult.Success = HasCreateRFM(userId) || CreateUserGroupBusiness().GetGroupofUser(userId).Any(group => HasCreateRFM(group.ID));
            if (!apiResult.Success)
            {
                return apiResult;
            }

            string documentPath = currentNode?.FileUncPath;
            if (string.IsNullOrEmpty(documentPath))
            {
                return apiResult;
            }

            apiResult.Result = new List<object> { documentPath, documentPath };
            if (!CanAccessVolume(documentPath))
            {
                apiResult.Messages = new List<ErrorMessage> { new ErrorMessage { MessageSubject = "NotMapping", Type = MessageType.Error } };
                return apiResult;
            }

            if (DmsAccessUtil.GetFile(documentPath, DmsCredential) == null)
            {
                apiResult.Messages = new List<ErrorMessage> { new ErrorMessage { MessageSubject = "FileNotFound", Type = MessageType.Error } };
            }
            return apiResult;
        }

        private bool HasCreateRFM(long userOrGroupKey)
        {
            long privilegesValue = UserPrivilegesBusiness.GetUserVELVOVOAdminPrivileges(userOrGroupKey, 4L, false);
            return PrivilegeHelper.LoadPrivileges(typeof(VELVOVOAdminPrivileges), privilegesValue).GetPrivilege(VELVOVOAdminPrivileges.CreateRFM);
        }
        #endregion
    }
}

/*
 * Exposes user, group, privilege, licence, preference, user-mapping and password-setting
 * operations as HTTP endpoints under api/viewer/UserManagement. Most actions follow one pattern:
 * map the request model onto an entity where needed, run one business call inside a task started
 * with Task.Factory.StartNew, await it, and return Ok with the call's result. Any exception that
 * reaches an action's catch block becomes a 502 status. The injected UserPrivilegeBusiness and
 * UserManagementBussiness are held for the controller's lifetime. The ACL, user-group,
 * user-mapping and config services are resolved from DIContainerAccess with a DB-access object
 * built from a transaction flag. Actions that act on the caller take the user ID from
 * CurrentVwrUser, supplied by ViewerBaseController.
 */
using VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator;
using VELTATIA.TRS.API.Viewer.Plugin.Models.UserManegerment;
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Administration.Interface;
using VELTATIA.TRS.Viewer.Common.DataAccess;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using log4net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ModulePrivilege = VELTATIA.TRS.API.Viewer.Plugin.Models.UserManegerment.ModulePrivilege;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers
{
    /// <summary>
    /// The [controller] token resolves to the class name without its Controller suffix, so every
    /// relative route below is prefixed with api/viewer/UserManagement.
    /// </summary>
    [Route("api/viewer/[controller]")]
    public class UserManagementController : ViewerBaseController
    {
        /// <summary>
        /// Static, so one logger is shared by every controller instance; only some actions write to
        /// it before returning their error status.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(UserManagementController));
        /// <summary>
        /// Injected privilege service used for viewer-admin privileges, licence counts and
        /// feature-licence checks, as opposed to the per-call UserPrivilegesBusiness property.
        /// </summary>
        private readonly UserPrivilegeBusiness _privBusiness;
        /// <summary>
        /// Injected service used only by the preference actions, both to save preference lists and
        /// to pull one config value out of a loaded preference set.
        /// </summary>
        private readonly UserManagementBussiness _userManagementBussiness;
        /// <summary>
        /// The accessor goes to ViewerBaseController, which is assumed to expose CurrentVwrUser;
        /// the two business services are kept as they are supplied.
        /// </summary>
        public UserManagementController(Microsoft.AspNetCore.Http.IHttpContextAccessor httpContextAccessor, UserPrivilegeBusiness privBusiness, UserManagementBussiness userManagementBussiness) : base(httpContextAccessor)
        {
            _privBusiness = privBusiness;
            _userManagementBussiness = userManagementBussiness;
        }

        /// <summary>
        /// Each read resolves a fresh IAclEntryDBAccess and a fresh IUserAuthenticateBusiness, so
        /// nothing is cached between calls.
        /// </summary>
        protected IUserAuthenticateBusiness UserAuthenticateBusiness
        {
            get
            {
                // The single false argument matches the isTransaction flag that
                // CreateGrantedObjectBusiness passes, so this DB access is built the same way as
                // CreateGrantedObjectBusiness(false).
                IAclEntryDBAccess aclEntryDBAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object> { false });
                // The business object is resolved with the DB access as its only resolution
                // argument, binding it to that data-access instance.
                return DIContainerAccess.Instance.Resolve<IUserAuthenticateBusiness>(new List<object> { aclEntryDBAccess });
            }
        }
        /// <summary>
        /// Built the same way as UserAuthenticateBusiness: a new non-transactional ACL DB access
        /// wrapped in a newly resolved IUserPrivilegesBusiness on every read.
        /// </summary>
        protected IUserPrivilegesBusiness UserPrivilegesBusiness
        {
            get
            {
                IAclEntryDBAccess aclEntryDBAccess = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object> { false });
                return DIContainerAccess.Instance.Resolve<IUserPrivilegesBusiness>(new List<object> { aclEntryDBAccess });
            }
        }

        #region User Mapping and Validation Credentials
        /// <summary>
        /// Checks a user name and password, passing the request's IsEncrypt flag through to the
        /// authentication service along with the credentials.
        /// </summary>
        [HttpPost]
        [Route("VerifyUserWithEncrypt")]
        public async Task<IActionResult> VerifyUserWithEncrypt([Microsoft.AspNetCore.Mvc.FromBody] User model)
        {
            // If the body does not bind, model is null and the property access inside the task
            // throws; the await rethrows it here and it becomes a 502.
            try
            {
                // Filled in by the lambda below; the await guarantees the assignment has finished
                // before the value is returned.
                IActionResult result = null;
                // Queues the blocking authentication call as a separate task so the action can
                // await it.
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(UserAuthenticateBusiness.VerifyUserWithEncrypt(model.UserName, model.Password, model.IsEncrypt));
                });
                return result;
            }
            catch (Exception ex)
            {
                // Exceptions from the task or from reading the model are not logged here; the
                // caller only sees a 502.
                return (StatusCode(502));
            }
        }
        #endregion

        /// <summary>
        /// Same flow as VerifyUserWithEncrypt, but passes the Domain field instead of the
        /// encryption flag.
        /// </summary>
        [HttpPost]
        [Route("VerifyUser")]
        public async Task<IActionResult> VerifyUser([Microsoft.AspNetCore.Mvc.FromBody] User model)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(UserAuthenticateBusiness.VerifyUser(model.UserName, model.Password, model.Domain));
                });
                return result;
            }
            catch (Exception ex)
            {
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Computes the granted access for an object from a list of access entries in the request
        /// body.
        /// </summary>
        [HttpPut]
        [Route("FindUserGrantedAccess")]
        public async Task<IActionResult> FindUserGrantedAccess([Microsoft.AspNetCore.Mvc.FromBody] User model)
        {
            try
            {
                // Each incoming entry is copied field by field into a new ObjectAccess with six
                // fields: Key, Privilege, ProductKey, TypeCode, ObjectKey and UserKey.
                List<ObjectAccess> userAccesses = new List<ObjectAccess>();
                // If ObjectAccess is null this throws before any task starts; the catch still
                // turns it into a 502.
                model.ObjectAccess.ForEach(item =>
                    {
                        userAccesses.Add(new ObjectAccess() { Key = item.Key, Privilege = item.Privilege, ProductKey = item.ProductKey, TypeCode = item.TypeCode, ObjectKey = item.ObjectKey, UserKey = item.UserKey });
                    }
                );
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    // The request's Type, ObjectKey, UserKey and IsCombined values go straight to
                    // the ACL service, with a fixed 0L as the last argument.
                    result = Ok(CreateGrantedObjectBusiness(false).FindUserGrantedAccess(userAccesses, model.Type, model.ObjectKey, model.UserKey, model.IsCombined, 0L));
                });
                return result;
            }
            catch (Exception ex)
            {
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Dossier variant of FindUserGrantedAccess; it takes the dossier identity instead of a
        /// single object key.
        /// </summary>
        [HttpPut]
        [Route("FindUserGrantedAccessForDossier")]
        public async Task<IActionResult> FindUserGrantedAccessForDossier([Microsoft.AspNetCore.Mvc.FromBody] User model)
        {
            try
            {
                // Copies the same six fields per entry as FindUserGrantedAccess.
                List<ObjectAccess> userAccesses = new List<ObjectAccess>();
                model.ObjectAccess.ForEach(item =>
                    {
                        userAccesses.Add(new ObjectAccess() { Key = item.Key, Privilege = item.Privilege, ProductKey = item.ProductKey, TypeCode = item.TypeCode, ObjectKey = item.ObjectKey, UserKey = item.UserKey });
                    }
                );

                // Builds the dossier identity from four flat request fields; Repository and
                // Connection are new objects that carry only their Key.
                VELTATIA.TRS.Viewer.Ectd.Entity.EctdApplicationInfo ectdApplicationInfo = new VELTATIA.TRS.Viewer.Ectd.Entity.EctdApplicationInfo()
                {
                    DossierKey = model.DossierKey,
                    Repository = new ArchiveRepository()
                    {
                        Key = model.RepositoryKey
                    },
                    Connection = new EctdConnection()
                    {
                        Key = model.ConnectionKey
                    },
                    DossierType = model.DossierType
                };
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    // The dossier info replaces the object key of FindUserGrantedAccess; Type,
                    // UserKey and IsCombined are passed as received.
                    result = Ok(CreateGrantedObjectBusiness(false).FindUserGrantedAccessForDossier(userAccesses, ectdApplicationInfo, model.Type, model.UserKey, model.IsCombined));
                });
                return result;
            }
            catch (Exception ex)
            {
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Submission variant; unlike the dossier variant it is bound to POST rather than PUT.
        /// </summary>
        [HttpPost]
        [Route("FindUserGrantedAccessForSubmission")]
        public async Task<IActionResult> FindUserGrantedAccessForSubmission([Microsoft.AspNetCore.Mvc.FromBody] User model)
        {
            try
            {
                // Copies only TypeCode, ObjectKey and UserKey per entry; Key, Privilege and
                // ProductKey stay at their defaults.
                List<ObjectAccess> userAccesses = new List<ObjectAccess>();
                model.ObjectAccess.ForEach(item =>
                {
                    userAccesses.Add(new ObjectAccess() { TypeCode = item.TypeCode, ObjectKey = item.ObjectKey, UserKey = item.UserKey });
                }
                );
                // The nested initialisers set Key on the Repository and Connection objects the
                // EctdApplicationInfo constructor already provides, instead of creating new ones,
                // so those properties must be non-null after construction.
                VELTATIA.TRS.Viewer.Ectd.Entity.EctdApplicationInfo ectdApplicationInfo = new VELTATIA.TRS.Viewer.Ectd.Entity.EctdApplicationInfo()
                {
                    DossierKey = model.DossierKey,
                    Repository = { Key = model.RepositoryKey },
                    Connection = { Key = model.ConnectionKey },
                    DossierType = model.DossierType
                };
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    // SubmissionKey selects the submission inside the dossier described by
                    // ectdApplicationInfo.
                    result = Ok(CreateGrantedObjectBusiness(false).FindUserGrantedAccessForSubmission(userAccesses, ectdApplicationInfo, model.SubmissionKey, model.UserKey, model.IsCombined));
                });
                return result;
            }
            catch (Exception ex)
            {
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Returns the caller's access to one object; objectType arrives as a numeric string in the
        /// route.
        /// </summary>
        [HttpGet]
        [Route("GetUserAccess/{objectKey}/{objectType}/{productID}")]
        public async Task<IActionResult> GetUserAccess(long objectKey, string objectType, long productID)
        {
            try
            {
                // The zero initial value is always overwritten on the next line.
                ObjectType objType = 0;
                // A non-numeric string makes Convert.ToInt32 throw, which yields a 502.
                // Enum.ToObject does not check that the value is defined, so "99" gives ObjectType
                // 99 even without a named member.
                objType = (ObjectType)Enum.ToObject(typeof(ObjectType), Convert.ToInt32(objectType));
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    // Access is computed for the signed-in user, not for a user given in the
                    // request.
                    result = Ok(CreateGrantedObjectBusiness(false).GetUserAccess(CurrentVwrUser.ID, objectKey, objType, productID));
                });
                return result;
            }
            catch (Exception ex)
            {
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Returns every access granted to the signed-in user for the product; isCombined is passed
        /// through unchanged.
        /// </summary>
        [HttpGet]
        [Route("GetUserGrantedAccess/{productID}/{isCombined}")]
        public async Task<IActionResult> GetUserGrantedAccess(long productID, bool isCombined)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(CreateGrantedObjectBusiness(false).GetUserGrantedAccess(CurrentVwrUser.ID, productID, isCombined));
                });
                return result;
            }
            catch (Exception ex)
            {
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Same numeric-string-to-ObjectType conversion as GetUserAccess, then asks for the
        /// caller's privilege on the object.
        /// </summary>
        [HttpGet]
        [Route("GetViewerAccessPrivilege/{type}/{objectKey}/{isCombined}")]
        public async Task<IActionResult> GetViewerAccessPrivilege(string type, long objectKey, bool isCombined)
        {
            try
            {
                // The cast of 0 is replaced on the next line; a malformed type string throws and
                // ends as a 502.
                var objType = (ObjectType)0;
                objType = (ObjectType)Enum.ToObject(typeof(ObjectType), Convert.ToInt32(type));
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(CreateGrantedObjectBusiness(false).GetUserPrivilege(CurrentVwrUser.ID, objType, objectKey, isCombined));
                });
                return result;
            }
            catch (Exception ex)
            {
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Dossier-only access check for the signed-in user.
        /// </summary>
        [HttpGet]
        [Route("HasAccessRightToDossier/{objectKey}")]
        public async Task<IActionResult> HasAccessRightToDossier(long objectKey)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    // Fixes the object type to Dossier and passes true as the last argument, so
                    // the client supplies only the dossier key.
                    result = Ok(CreateGrantedObjectBusiness(false).HasAccessRight(CurrentVwrUser.ID, ObjectType.Dossier, objectKey, true));
                });
                return result;
            }
            catch (Exception ex)
            {
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Loads privileges for the ObjectAccesses list in the body, passed through without
        /// copying.
        /// </summary>
        [HttpPost]
        [Route("LoadViewerAccessPrivileges")]
        public async Task<IActionResult> LoadViewerAccessPrivileges([Microsoft.AspNetCore.Mvc.FromBody] ViewerAccessPrivileges model)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(CreateGrantedObjectBusiness(false).LoadViewerAccessPrivileges(model.ObjectAccesses));
                });
                return result;

            }
            catch (Exception ex)
            {
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Revokes the privileges of one ACL entry identified by its key; this is bound to GET
        /// although it changes data.
        /// </summary>
        [HttpGet]
        [Route("RevokePrivileges/{aclEntryKey}")]
        public async Task<IActionResult> RevokePrivileges(long aclEntryKey)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(CreateGrantedObjectBusiness(false).RevokePrivileges(aclEntryKey));
                });
                return result;
            }
            catch (Exception ex)
            {
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Revokes all privileges tied to a submission.
        /// </summary>
        [HttpPut]
        [Route("RevokeSubmissionPrivileges")]
        public async Task<IActionResult> RevokeSubmissionPrivileges([Microsoft.AspNetCore.Mvc.FromBody] Submission submission)
        {
            try
            {
                // Only SubmissionKey is carried from the API model into the Ectd entity; other
                // submission fields keep their defaults.
                var submissionEntity = new VELTATIA.TRS.Viewer.Ectd.Entity.Submission();
                submissionEntity.SubmissionKey = submission.SubmissionKey;
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(CreateGrantedObjectBusiness(false).RevokeSubmissionPrivileges(submissionEntity));
                });
                return result;
            }
            catch (Exception ex)
            {
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Stores a privilege flag for the signed-in user on one object; type uses the same
        /// numeric-string conversion as GetUserAccess.
        /// </summary>
        [HttpGet]
        [Route("SaveViewerAccessPrivilege/{objectkey}/{type}/{privFlag}")]
        public async Task<IActionResult> SaveViewerAccessPrivilege(long objectkey, string type, long privFlag)
        {
            try
            {
                var objType = (ObjectType)0;
                objType = (ObjectType)Enum.ToObject(typeof(ObjectType), Convert.ToInt32(type));
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {

                    // privFlag is passed as received; the ACL service decides how its bits are
                    // read.
                    result = Ok(CreateGrantedObjectBusiness(false).SaveViewerAccessPrivilege(objectkey, objType, CurrentVwrUser.ID, privFlag));
                });
                return result;
            }
            catch (Exception ex)
            {
                // From this action on, most failures are logged under the action name before the
                // 502 is returned.
                _log.Error(nameof(SaveViewerAccessPrivilege), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Returns the viewer-admin privileges of any user ID given in the route, not only the
        /// caller's.
        /// </summary>
        [HttpGet]
        [Route("GetUserViewerAdminPrivileges/{userId}/{isCombined}")]
        public async Task<IActionResult> GetUserViewerAdminPrivileges(long userId, bool isCombined)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    // The result is a name-to-flag dictionary, which serialises as a JSON object
                    // with one boolean per privilege name.
                    IDictionary<string, bool> privileges = _privBusiness.GetUserViewerAdminPrivileges(userId, isCombined);

                    result = Ok(privileges);
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(GetUserViewerAdminPrivileges), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Reads the caller's VLM privileges through a freshly resolved IUserPrivilegesBusiness.
        /// </summary>
        [HttpGet]
        [Route("GetVLMPrivileges/{productID}/{isCombined}")]
        public async Task<IActionResult> GetVLMPrivileges(long productID, bool isCombined)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(UserPrivilegesBusiness.GetVLMPrivileges(CurrentVwrUser.ID, productID, isCombined));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(GetVLMPrivileges), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Writes a privilege value for the signed-in user and product; privilege is a long passed
        /// through unchanged.
        /// </summary>
        [HttpPost]
        [Route("SaveUserViewerAdminPrivileges/{productID}/{privilege}")]
        public async Task<IActionResult> SaveUserViewerAdminPrivileges(long productID, long privilege)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(UserPrivilegesBusiness.SaveUserViewerAdminPrivileges(CurrentVwrUser.ID, productID, privilege));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(SaveUserViewerAdminPrivileges), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Same as SaveUserViewerAdminPrivileges but stores the VELVOVO admin privilege set.
        /// </summary>
        [HttpPost]
        [Route("SaveUserVELVOVOAdminPrivileges/{productID}/{privilege}")]
        public async Task<IActionResult> SaveUserVELVOVOAdminPrivileges(long productID, long privilege)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(UserPrivilegesBusiness.SaveUserVELVOVOAdminPrivileges(CurrentVwrUser.ID, productID, privilege));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(SaveUserVELVOVOAdminPrivileges), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Shares its C# name with the route-parameter overload above but is reached by the
        /// separate SaveViewerAdminPrivileges route with a JSON body.
        /// </summary>
        [HttpPost]
        [Route("SaveViewerAdminPrivileges")]
        public async Task<IActionResult> SaveUserViewerAdminPrivileges([Microsoft.AspNetCore.Mvc.FromBody] ViewerAdministratorPrivileges model)
        {
            // Model-binding or validation errors stop the request with 400 before any save is
            // attempted.
            if (!ModelState.IsValid)
            {
                return BadRequest();
            }
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    // Blocks the task until the save finishes. A failure surfaces as an
                    // AggregateException from Wait, which still reaches the catch and becomes a
                    // 502.
                    _privBusiness.SaveViewerAdminPrivileges(model).Wait();

                    // Returns an empty 200; the save's own result, if any, is not sent back.
                    result = Ok();
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("SaveViewerAdminPrivileges", ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Writes VLM privileges for the signed-in user and product.
        /// </summary>
        [HttpPost]
        [Route("SaveVLMPrivileges/{productID}/{privilege}")]
        public async Task<IActionResult> SaveVLMPrivileges(long productID, long privilege)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(UserPrivilegesBusiness.SaveVLMPrivileges(CurrentVwrUser.ID, productID, privilege));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(SaveVLMPrivileges), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// The privilege route segment binds to the VELVOVOAdminPrivileges enum, which ASP.NET Core
        /// accepts as a member name or a number.
        /// </summary>
        [HttpGet]
        [Route("HasISMAdminPrivilege/{productKey}/{isCombined}/{privilege}")]
        public async Task<IActionResult> HasISMAdminPrivilege(long productKey, bool isCombined, VELVOVOAdminPrivileges privilege)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    // Checks the ISM admin privilege for the signed-in user only; productKey and
                    // isCombined are passed as received.
                    result = Ok(UserPrivilegesBusiness.HasISMAdminPrivilege(CurrentVwrUser.ID, productKey, isCombined, privilege));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(HasISMAdminPrivilege), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Same as HasISMAdminPrivilege but checks a ViewerAdminPrivileges value.
        /// </summary>
        [HttpGet]
        [Route("HasAdminPrivilege/{productKey}/{isCombined}/{privilege}")]
        public async Task<IActionResult> HasAdminPrivilege(long productKey, bool isCombined, ViewerAdminPrivileges privilege)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(UserPrivilegesBusiness.HasAdminPrivilege(CurrentVwrUser.ID, productKey, isCombined, privilege));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(HasAdminPrivilege), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Asks the privilege service whether the licence count allows this user, with no feature
        /// name or privilege supplied.
        /// </summary>
        [HttpGet]
        [Route("IsValidNumberofLicenses/{userId}")]
        public async Task<IActionResult> IsValidNumberofLicenses(long userId)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(_privBusiness.IsValidNumberofLicenses(userId));

                });
                return result;
            }
            catch (Exception ex)
            {
                // This and the following licence and check actions log under the HasAdminPrivilege
                // name, so log entries do not identify the failing action.
                _log.Error(nameof(HasAdminPrivilege), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// The route is given on the verb attribute; the check uses the fixed feature name
        /// ViewerVLM with the VLM privilege.
        /// </summary>
        [HttpGet("isValidNumberOfVlmLicenses/{userId}")]
        public async Task<IActionResult> IsValidNumberofVlmLicenses(long userId)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(_privBusiness.IsValidNumberOfLicenses(userId, "ViewerVLM", ViewerAdminPrivileges.ViewerVlmPrivilege));

                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(HasAdminPrivilege), ex);
                return (StatusCode(502));
            }
        }
        /// <summary>
        /// Generic licence check in which the feature string picks the privilege and is also passed
        /// on as the licence name.
        /// </summary>
        [HttpGet("isValidNumberOfFeatureLicenses/{userId}/{feature}")]
        public async Task<IActionResult> isValidNumberOfFeatureLicenses(long userId, string feature)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    // Default for any feature not matched below. For example, feature "Other"
                    // checks ViewerEctdValidationPrivilege under the name "Other".
                    ViewerAdminPrivileges priviledge = ViewerAdminPrivileges.ViewerEctdValidationPrivilege;
                    // The match is case-sensitive: "eStar" maps to ViewerEStarPrivilege, while
                    // "estar" falls back to the validation default.
                    switch (feature)
                    {
                        case "eStar":
                            priviledge = ViewerAdminPrivileges.ViewerEStarPrivilege;
                            break;
                        case "eCopy":
                            priviledge = ViewerAdminPrivileges.ViewerECopyPrivilege;
                            break;
                        case "ESGNextGen":
                            priviledge = ViewerAdminPrivileges.ViewerEsgNextGenPrivilege;
                            break;
                        case "TaskAssignment":
                            priviledge = ViewerAdminPrivileges.TaskAssignmentPrivilege;
                            break;
                    }
                    result = Ok(_privBusiness.IsValidNumberOfLicenses(userId, feature, priviledge));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(HasAdminPrivilege), ex);
                return (StatusCode(502));
            }
        }
        /// <summary>
        /// Returns a bare bool rather than an IActionResult and has no catch, so an exception from
        /// the licence check propagates to the ASP.NET Core pipeline instead of becoming a 502.
        /// </summary>
        [HttpGet("IsValidNumberOfValidationLicenses/{userId}")]
        public async Task<bool> IsValidNumberOfValidationLicenses(long userId)
        {
            return await Task.Factory.StartNew(() =>
            {
                // Uses the fixed feature name ViewerValidation with the eCTD validation privilege,
                // the same pair the feature-licence action uses as its default.
                return _privBusiness.IsValidNumberOfLicenses(userId, "ViewerValidation", ViewerAdminPrivileges.ViewerEctdValidationPrivilege);
            });
        }
        /// <summary>
        /// Checks whether the signed-in user holds a VLM licence; the service takes no user
        /// argument, so it must find the current user itself.
        /// </summary>
        [HttpGet]
        [Route("checkVlmLicenseOfUser")]
        public async Task<IActionResult> CheckVlmLicenseOfUser()
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(_privBusiness.CheckVlmLicenseOfUser());

                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(HasAdminPrivilege), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Checks the ESGNextGen feature licence, the same feature name the feature-licence action
        /// maps to ViewerEsgNextGenPrivilege.
        /// </summary>
        [HttpGet]
        [Route("checkEsgPrivilegesOfUser")]
        public async Task<IActionResult> CheckPrivilegesOfUser()
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(_privBusiness.CheckFeatureLicenseOfUser("ESGNextGen"));

                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(HasAdminPrivilege), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Reports whether the current user may download files; unlike most actions it answers 500
        /// on failure.
        /// </summary>
        [HttpGet("check-privilege-download-file")]
        public async Task<IActionResult> CheckPrivilegeDownloadFile()
        {
            try
            {
                // The task returns the OkObjectResult directly, so no captured result variable is
                // needed.
                return await Task.Factory.StartNew(() =>
                {
                    return Ok(_privBusiness.CheckPriviledgeDownloadFile());
                });
            }
            catch (Exception ex)
            {
                _log.Error(nameof(CheckPrivilegeDownloadFile), ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Has a route but no HTTP verb attribute, so it matches any method, and with no catch any
        /// exception goes to the pipeline.
        /// </summary>
        [Route("get-workflow-review-edit")]
        public async Task<IActionResult> GetReviewAndEditWorkflowLicense()
        {
            return await Task.Run(() => Ok(_privBusiness.GetReviewAndEditWorkflow()));
        }

        /// <summary>
        /// Selects the review or the edit workflow licence from the boolean route segment and
        /// checks it for the given user.
        /// </summary>
        [HttpGet("IsValidWorkflowLicenses/{userId}/{isReviewLicense}")]
        public async Task<IActionResult> IsValidWorkflowLicenses(long userId, bool isReviewLicense = false)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    // true checks WorkflowReview with the review privilege; false checks
                    // WorkflowEdit with the edit privilege.
                    if (isReviewLicense)
                    {
                        result = Ok(_privBusiness.IsValidNumberOfLicenses(userId, "WorkflowReview", ViewerAdminPrivileges.ViewerWorkflowReviewPrivilege));
                    }
                    else
                    {
                        result = Ok(_privBusiness.IsValidNumberOfLicenses(userId, "WorkflowEdit", ViewerAdminPrivileges.ViewerWorkflowEditPrivilege));
                    }

                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("IsValidNumberofWorkflowLicenses", ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Awaits the business call directly instead of wrapping it in StartNew, which suggests the
        /// service method returns Task&lt;bool&gt;.
        /// </summary>
        [HttpGet("check-task-assignment-privilege")]
        public async Task<IActionResult> CheckTaskAssignmentPrivilege()
        {
            try
            {
                bool result = await _privBusiness.CheckPriviledgeTaskAssignment();
                return Ok(result);
            }
            catch (Exception ex)
            {
                _log.Error(nameof(CheckTaskAssignmentPrivilege), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Returns all users; the route flag controls whether deleted users are included.
        /// </summary>
        [HttpGet]
        [Route("GetAllUser/{includeDeletedUsers}")]
        public async Task<IActionResult> GetAllUser(bool includeDeletedUsers)
        {
            try
            {
                // The lookup runs on the request thread before the task; only the Ok wrapping
                // happens inside StartNew.
                var users = CreateUserGroupBusiness(false).GetAllUser(includeDeletedUsers);
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(users);
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(GetAllUser), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Returns all groups; failures are logged under the GetAllUser name.
        /// </summary>
        [HttpGet]
        [Route("GetAllGroup")]
        public async Task<IActionResult> GetAllGroup()
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(CreateUserGroupBusiness(false).GetAllGroup());
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(GetAllUser), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// userKey has no route segment, so it binds from the query string and defaults to 0 when
        /// absent.
        /// </summary>
        [HttpGet]
        [Route("GetUserGroup")]
        public async Task<IActionResult> GetUserGroup(long userKey)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(CreateUserGroupBusiness(false).GetUserGroup(userKey));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(GetUserGroup), ex);
                return (StatusCode(502));
            }

        }

        /// <summary>
        /// Creates a user from the request body after copying it into the persistence entity.
        /// </summary>
        [HttpPost]
        [Route("AddUser")]
        public async Task<IActionResult> AddUser([Microsoft.AspNetCore.Mvc.FromBody] User user)
        {
            try
            {
                // Copies twelve fields into the new entity; the request's UserName becomes Name.
                // Fields not listed, such as ID, keep their defaults.
                var trsVwrUser = new TrsVwrUser();
                trsVwrUser.Passwords = user.Passwords;
                trsVwrUser.UserGroupType = user.UserGroupType;
                trsVwrUser.Name = user.UserName;
                trsVwrUser.Description = user.Description;
                trsVwrUser.IsSystem = user.IsSystem;
                trsVwrUser.Status = user.Status;
                trsVwrUser.FirstName = user.FirstName;
                trsVwrUser.MiddleInitial = user.MiddleInitial;
                trsVwrUser.LastName = user.LastName;
                trsVwrUser.Email = user.Email;
                trsVwrUser.Domain = user.Domain;
                trsVwrUser.UserType = user.UserType;
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(CreateUserGroupBusiness(false).AddUser(trsVwrUser));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(AddUser), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Uses the same twelve-field mapping as AddUser, but passes the entity to UpdateUser.
        /// </summary>
        [HttpPut]
        [Route("UpdateUser")]
        public async Task<IActionResult> UpdateUser([Microsoft.AspNetCore.Mvc.FromBody] User user)
        {
            try
            {
                var trsVwrUser = new TrsVwrUser();
                trsVwrUser.Passwords = user.Passwords;
                trsVwrUser.UserGroupType = user.UserGroupType;
                trsVwrUser.Name = user.UserName;
                trsVwrUser.Description = user.Description;
                trsVwrUser.IsSystem = user.IsSystem;
                trsVwrUser.Status = user.Status;
                trsVwrUser.FirstName = user.FirstName;
                trsVwrUser.MiddleInitial = user.MiddleInitial;
                trsVwrUser.LastName = user.LastName;
                trsVwrUser.Email = user.Email;
                trsVwrUser.Domain = user.Domain;
                trsVwrUser.UserType = user.UserType;

                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(CreateUserGroupBusiness(false).UpdateUser(trsVwrUser));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(UpdateUser), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Creates a group from five copied fields: UserGroupType, Name, IsSystem, Status and
        /// Description.
        /// </summary>
        [HttpPost]
        [Route("AddGroup")]
        public async Task<IActionResult> AddGroup([Microsoft.AspNetCore.Mvc.FromBody] Group group)
        {
            try
            {
                var trsVwrGroup = new TrsVwrGroup();
                trsVwrGroup.UserGroupType = group.UserGroupType;
                trsVwrGroup.Name = group.Name;
                trsVwrGroup.IsSystem = group.IsSystem;
                trsVwrGroup.Status = group.Status;
                trsVwrGroup.Description = group.Description;
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(CreateUserGroupBusiness(false).AddGroup(trsVwrGroup));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(AddGroup), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Same five-field mapping as AddGroup, passed to UpdateGroup.
        /// </summary>
        [HttpPut]
        [Route("UpdateGroup")]
        public async Task<IActionResult> UpdateGroup([Microsoft.AspNetCore.Mvc.FromBody] Group group)
        {
            try
            {
                var trsVwrGroup = new TrsVwrGroup();
                trsVwrGroup.UserGroupType = group.UserGroupType;
                trsVwrGroup.Name = group.Name;
                trsVwrGroup.IsSystem = group.IsSystem;
                trsVwrGroup.Status = group.Status;
                trsVwrGroup.Description = group.Description;
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(CreateUserGroupBusiness(false).UpdateGroup(trsVwrGroup));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(UpdateGroup), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Deletes by the signed-in user's ID and the ObjectType in the route, using a business
        /// object resolved with the transaction flag set.
        /// </summary>
        [HttpDelete]
        [Route("RemoveUserGroupByKeyAndUserType/{userType}")]
        public async Task<IActionResult> RemoveUserGroupByKeyAndUserType(ObjectType userType)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(CreateUserGroupBusiness(true).RemoveUserGroupByKeyAndUserType(CurrentVwrUser.ID, userType));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(RemoveUserGroupByKeyAndUserType), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Adds a set of groups to one user; the business object is resolved with isTransaction
        /// true.
        /// </summary>
        [HttpPost]
        [Route("AddGroup2User")]
        public async Task<IActionResult> AddGroup2User([FromBody] UserGroupKey model)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {

                    result = Ok(CreateUserGroupBusiness(true).AddGroup2User(model.UserKey, model.GroupKeys));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Group2User", ex);
                return (StatusCode(502));
            }


        }

        /// <summary>
        /// Mirror of AddGroup2User that adds many users to one group; GroupKey and UserKeys come
        /// from the User body model.
        /// </summary>
        [HttpPost]
        [Route("AddUser2Group")]
        public async Task<IActionResult> AddUser2Group([FromBody] User model)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(CreateUserGroupBusiness(true).AddUser2Group(model.GroupKey, model.UserKeys));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(AddUser2Group), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Removes groups from one user with a transactional business object; the keys come from
        /// the request body of a DELETE.
        /// </summary>
        [HttpDelete]
        [Route("RemoveGroupFromUser")]
        public async Task<IActionResult> RemoveGroupFromUser([Microsoft.AspNetCore.Mvc.FromBody] UserGroupKey model)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(CreateUserGroupBusiness(true).RemoveGroupFromUser(model.UserKey, model.GroupKeys));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(RemoveGroupFromUser), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Removes users from one group; unlike RemoveGroupFromUser it resolves the business object
        /// with isTransaction false.
        /// </summary>
        [HttpDelete]
        [Route("RemoveUserFromGroup")]
        public async Task<IActionResult> RemoveUserFromGroup([FromBody] User model)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(CreateUserGroupBusiness(false).RemoveUserFromGroup(model.GroupKey, model.UserKeys));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(RemoveUserFromGroup), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Removes a user or group by key, with userKey taken from the query string and a
        /// transactional business object.
        /// </summary>
        [HttpDelete]
        [Route("RemoveUserGroup")]
        public async Task<IActionResult> RemoveUserGroup(long userKey)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {

                    result = Ok(CreateUserGroupBusiness(true).RemoveUserGroup(userKey));
                });
                return result;

            }
            catch (Exception ex)
            {
                _log.Error(nameof(RemoveUserGroup), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Lists the groups of a user; userKey binds from the query string.
        /// </summary>
        [HttpGet]
        [Route("GetGroupofUser")]
        public async Task<IActionResult> GetGroupofUser(long userKey)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(CreateUserGroupBusiness(false).GetGroupofUser(userKey));
                });
                return result;

            }
            catch (Exception ex)
            {
                _log.Error(nameof(GetGroupofUser), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Lists the users of a group identified by the route's groupKey.
        /// </summary>
        [HttpGet]
        [Route("GetUserofGroup/{groupKey}")]
        public async Task<IActionResult> GetUserOfGroup(long groupKey)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {

                    result = Ok(CreateUserGroupBusiness(false).GetUserofGroup(groupKey));
                });
                return result;

            }
            catch (Exception ex)
            {
                _log.Error(nameof(GetUserOfGroup), ex);
                return (StatusCode(502));
            }

        }

        /// <summary>
        /// Reports whether the user given in the query string belongs to an admin group.
        /// </summary>
        [HttpGet]
        [Route("IsUserInAdminGroup")]
        public async Task<IActionResult> IsUserInAdminGroup(long userKey)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {

                    result = Ok(CreateUserGroupBusiness(false).IsUserInAdminGroup(userKey));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(IsUserInAdminGroup), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Looks up a single user by the name in the route.
        /// </summary>
        [HttpGet]
        [Route("GetUserByName/{userName}")]
        public async Task<IActionResult> GetUserByName(string userName)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(CreateUserGroupBusiness(false).GetUserbyName(userName));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(GetUserByName), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Searches groups by the name in the route; matching is done by the business layer.
        /// </summary>
        [HttpGet]
        [Route("SearchGroupbyName/{groupName}")]
        public async Task<IActionResult> SearchGroupbyName(string groupName)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(CreateUserGroupBusiness(false).SearchGroupbyName(groupName));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(SearchGroupbyName), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Returns either every user or only the caller, depending on whether the caller holds the
        /// given admin privilege for the product.
        /// </summary>
        [HttpGet]
        [Route("GetUsers/{includeDeletedUsers}/{productKey}/{isCombined}/{privileges}")]
        public async Task<IActionResult> GetUsers(bool includeDeletedUsers, long productKey, bool isCombined, ViewerAdminPrivileges privileges)
        {
            try
            {
                // The privilege check is for the signed-in user, not for any user in the list.
                var privToTest = UserPrivilegesBusiness.HasAdminPrivilege(CurrentVwrUser.ID, productKey, true, privileges);
                var users = new List<TrsVwrUser>();
                // With the privilege the full list is loaded, including deleted users when
                // includeDeletedUsers is true.
                if (privToTest)
                {
                    users = CreateUserGroupBusiness(false).GetAllUser(includeDeletedUsers);
                    
                }
                else
                {
                    // Without the privilege the reply is a one-item list holding only the caller's
                    // ID and Name; other fields stay at their defaults.
                    var user = new TrsVwrUser() { ID = CurrentVwrUser.ID, Name = CurrentVwrUser.Name };
                    users.Add(user);
                }

                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(users);
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(GetUsers), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Active users for one product; isIncludedISM and isCombined are passed as received, and
        /// the product key is an int here, unlike the long used elsewhere.
        /// </summary>
        [HttpGet]
        [Route("GetActiveUsersByProductKey/{isIncludedISM}/{isCombined}/{productKey}")]
        public async Task<IActionResult> GetActiveUsersByProductKey(bool isIncludedISM, bool isCombined, int productKey)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(CreateUserGroupBusiness(false).GetActiveUsersByProductKey(isIncludedISM, isCombined, productKey));
                });
                return result;

            }
            catch (Exception ex)
            {
                _log.Error(nameof(GetActiveUsersByProductKey), ex);
                return (StatusCode(502));
            }
        }

        #region User Account Expiration
        /// <summary>
        /// Active users across products, with the same two flags as the product-scoped variant.
        /// </summary>
        [HttpGet]
        [Route("GetActiveUsers/{isIncludedISM}/{isCombined}")]
        public async Task<IActionResult> GetActiveUsers(bool isIncludedISM, bool isCombined)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(CreateUserGroupBusiness(false).GetActiveUsers(isIncludedISM, isCombined));
                });
                return result;

            }
            catch (Exception ex)
            {
                _log.Error(nameof(GetActiveUsers), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Activity check for any user key from the query string.
        /// </summary>
        [HttpGet]
        [Route("IsActiveUser")]
        public async Task<IActionResult> IsActiveUser(long userKey)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(CreateUserGroupBusiness(false).IsActiveUser(userKey));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(IsActiveUser), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Activity check for the signed-in user within one product.
        /// </summary>
        [HttpGet]
        [Route("IsActiveUserByProductKey/{productKey}")]
        public async Task<IActionResult> IsActiveUserByProductKey(int productKey)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(CreateUserGroupBusiness(false).IsActiveUserByProductKey(CurrentVwrUser.ID, productKey));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(IsActiveUserByProductKey), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Activity check for a group by key.
        /// </summary>
        [HttpGet]
        [Route("IsActiveGroup/{groupKey}")]
        public async Task<IActionResult> IsActiveGroup(long groupKey)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(CreateUserGroupBusiness(false).IsActiveGroup(groupKey));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(IsActiveGroup), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Activity check for a group within one product.
        /// </summary>
        [HttpGet]
        [Route("IsActiveGroupByProductKey/{groupKey}/{productKey}")]
        public async Task<IActionResult> IsActiveGroupByProductKey(long groupKey, int productKey)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(CreateUserGroupBusiness(false).IsActiveGroupByProductKey(groupKey, productKey));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(IsActiveGroupByProductKey), ex);
                return (StatusCode(502));
            }
        }
        #endregion

        #region Preference

        /// <summary>
        /// Loads preferences for a user, with userKey taken from the query string.
        /// </summary>
        [HttpGet]
        [Route("GetUserPreferences")]
        public async Task<IActionResult> GetUserPreferences(long userKey)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    // A missing or zero userKey falls back to the signed-in user. For example,
                    // ?userKey=0 loads the caller's own preferences, while ?userKey=42 loads those
                    // of user 42.
                    userKey = userKey == 0 ? CurrentVwrUser.ID : userKey;
                    result = Ok(CreateUserGroupBusiness(false).GetUserPreferences(userKey));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(GetUserPreferences), ex);
                return (StatusCode(502));
            }
        }
        /// <summary>
        /// Returns one preference value of the caller, looked up by config name.
        /// </summary>
        [HttpGet]
        [Route("GetPreferencesByconfigName")]
        public async Task<IActionResult> GetUserPreferencesByconfigName(string configName)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    // First loads the caller's preference entries for the config name.
                    var userPreferences = CreateUserGroupBusiness(false).GetUserPreferencesByconfigName(CurrentVwrUser.ID, configName);
                    // Then UserManagementBussiness extracts the value for configName from those
                    // entries, so this action returns a value rather than the entries.
                    result = Ok(_userManagementBussiness.GetConfigValueForUserPreference(userPreferences, configName));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(GetUserPreferences), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Saves one preference for the caller from query-string values, although the route is
        /// bound to GET.
        /// </summary>
        [HttpGet]
        [Route("SavePreferencesByconfigName")]
        public async Task<IActionResult> SavePreferencesByconfigName(string configName, string configValue)
        {
            try
            {
                IActionResult result = null;
                // A null configValue is stored as an empty string, and UserKey is always the
                // caller, so a client cannot write another user's preference through this action.
                List<UserPreference> userPrefs = new List<UserPreference>() { 
                    new UserPreference(){ ConfigName = configName, ConfigValue = configValue ?? "", UserKey = CurrentVwrUser.ID } };

                await Task.Factory.StartNew(() =>
                {                    
                    result = Ok(_userManagementBussiness.SaveUserPreferences(userPrefs));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(GetUserPreferences), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Saves the UserPrefs list from the body as sent, including whatever UserKey each entry
        /// carries.
        /// </summary>
        [HttpPost]
        [Route("SaveUserPreferences")]
        public async Task<IActionResult> SaveUserPreferences([Microsoft.AspNetCore.Mvc.FromBody] User userPrefParams)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(_userManagementBussiness.SaveUserPreferences(userPrefParams.UserPrefs));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(SaveUserPreferences), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// List variant that has no [FromBody], so ASP.NET Core's default binding sources apply to
        /// the list.
        /// </summary>
        [HttpPost]
        [Route("SaveUserPreferencesList")]
        public async Task<IActionResult> SaveUserPreferencesList(List<UserPreference> UserPreferenceList)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    // Overwrites every entry's UserKey with the caller's ID before saving, unlike
                    // SaveUserPreferences.
                    UserPreferenceList.ForEach(x => x.UserKey = CurrentVwrUser.ID);
                    result = Ok(_userManagementBussiness.SaveUserPreferences(UserPreferenceList));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(SaveUserPreferences), ex);
                return (StatusCode(502));
            }
        }
        #endregion

        #region Factory methods
        /// <summary>
        /// Resolves a new user-group DB access with the transaction flag, then a business object
        /// bound to it; nothing is cached, so each call gets its own pair.
        /// </summary>
        protected IUserGroupBusiness CreateUserGroupBusiness(bool isTransaction = false)
        {
            var dao = DIContainerAccess.Instance.Resolve<IUserGroupDBAccess>(new List<object>() { isTransaction });
            return DIContainerAccess.Instance.Resolve<IUserGroupBusiness>(new List<object>() { dao });
        }
        /// <summary>
        /// Same two-step resolution for the ACL business; every granted-access action above calls
        /// this with false.
        /// </summary>
        protected IGrantedObjectBusiness CreateGrantedObjectBusiness(bool isTransaction = false)
        {
            var dao = DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object>() { isTransaction });
            return DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object>() { dao });
        }

        #endregion

        #region User Mapping
        /// <summary>
        /// Cached non-transactional mapping DB access, created on first use and reused for the rest
        /// of this controller instance.
        /// </summary>
        private IUserMappingControlDBAccess _userMappingControlDBAccessWithoutTransaction = null;
        /// <summary>
        /// Transactional counterpart, kept apart so the two kinds of access never share an
        /// instance.
        /// </summary>
        private IUserMappingControlDBAccess _userMappingControlDBAccessWithTransaction = null;
        /// <summary>
        /// The transaction flag selects which cached field is used; the ?? assignment resolves the
        /// DB access only when that field is still null.
        /// </summary>
        private IUserMappingControlDBAccess GetUserMappingControlDBAccess(bool isTransaction = false)
        {
            if (isTransaction)
            {
                return this._userMappingControlDBAccessWithTransaction
                    ?? (this._userMappingControlDBAccessWithTransaction = DIContainerAccess.Instance.Resolve<IUserMappingControlDBAccess>(new List<object>() { true }));
            }
            else
            {
                return this._userMappingControlDBAccessWithoutTransaction
                    ?? (this._userMappingControlDBAccessWithoutTransaction = DIContainerAccess.Instance.Resolve<IUserMappingControlDBAccess>(new List<object>() { false }));
            }
        }
        /// <summary>
        /// Business objects are not cached: each call resolves a new one around the cached DB
        /// access for the chosen flag.
        /// </summary>
        private IUserMappingControlBusiness GetUserMappingControlBusiness(bool isTransaction = false)
        {
            return DIContainerAccess.Instance.Resolve<IUserMappingControlBusiness>(new List<object>() { this.GetUserMappingControlDBAccess(isTransaction) });
        }
        /// <summary>
        /// Lists the mappings of the user given in the query string.
        /// </summary>
        [HttpGet]
        [Route("GetUserMappings")]
        public async Task<IActionResult> GetUserMappings(long userKey)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(this.GetUserMappingControlBusiness().GetUserMappings(userKey));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(GetUserMappings), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Returns the signed-in user's mappings for one DMS driver name taken from the route.
        /// </summary>
        [HttpGet]
        [Route("GetUserMappingsWithDmsDriver/{dmsDriver}")]
        private async Task<IActionResult> GetUserMappingsWithDmsDriver(string dmsDriver)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(this.GetUserMappingControlBusiness().GetUserMappingsWithDmsDriver(CurrentVwrUser.ID, dmsDriver));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(GetUserMappingsWithDmsDriver), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Fetches one mapping by its key.
        /// </summary>
        [HttpGet]
        [Route("GetUserMappingByKey/{key}")]
        public async Task<IActionResult> GetUserMappingByKey(long key)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(this.GetUserMappingControlBusiness().GetUserMappingByKey(key));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(GetUserMappingByKey), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Deletes one mapping by key through the non-transactional DB access.
        /// </summary>
        [HttpDelete]
        [Route("DeleteUserMapping/{key}")]
        public async Task<IActionResult> DeleteUserMapping(long key)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(this.GetUserMappingControlBusiness().DeleteUserMapping(key));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(DeleteUserMapping), ex);
                return (StatusCode(502));
            }
        }

        /// <summary>
        /// Updates a mapping from the body's UserId, Dms, Volume, UserName, Password and
        /// LoggedinUserName.
        /// </summary>
        [HttpPut]
        [Route("UpdateUserMapping")]
        public async Task<IActionResult> UpdateUserMapping([Microsoft.AspNetCore.Mvc.FromBody] User model)
        {
            try
            {
                // Only ID is set on the user entity; the credentials and target travel as separate
                // arguments.
                var user = new TrsVwrUser();
                user.ID = model.UserId;
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(GetUserMappingControlBusiness(false).UpdateUserMapping(user, model.Dms, model.Volume, model.UserName, model.Password,model.LoggedinUserName));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error(nameof(UpdateUserMapping), ex);
                return (StatusCode(502));
            }
        }
        #endregion

        #region User Mapping and Validation Credentials
        /// <summary>
        /// Builds the password-settings business on the cached config DB access for the given flag.
        /// </summary>
        private IPasswordSettingsBusiness GetPasswordSettingsBusiness(bool isTransaction = false)
        {
            try
            {
                IConfigDBAccess configDBAccess = GetConfigDBAccess(isTransaction);
                IPasswordSettingsBusiness result = DIContainerAccess.Instance.Resolve<IPasswordSettingsBusiness>(new List<object>() { configDBAccess });
                return result;
            }
            catch (Exception ex)
            {
                // Logs the failure, then throws it again so the calling action's catch can turn it
                // into a 502.
                _log.Error("Cannot Get Password Settings Business.", ex);
                throw ex;
            }
        }
        /// <summary>
        /// Per-instance cache of the non-transactional config DB access, used the same way as the
        /// user-mapping cache above.
        /// </summary>
        private IConfigDBAccess _configDBAccessWithoutTransaction = null;
        /// <summary>
        /// Transactional counterpart, filled only when GetConfigDBAccess is called with true.
        /// </summary>
        private IConfigDBAccess _configDBAccessWithTransaction = null;
        /// <summary>
        /// The same lazy ?? assignment as GetUserMappingControlDBAccess: each flag resolves its DB
        /// access at most once per controller instance.
        /// </summary>
        private IConfigDBAccess GetConfigDBAccess(bool isTransaction = false)
        {
            if (isTransaction)
            {
                return this._configDBAccessWithTransaction
                    ?? (this._configDBAccessWithTransaction = DIContainerAccess.Instance.Resolve<IConfigDBAccess>(new List<object>() { true }));
            }
            else
            {
                return this._configDBAccessWithoutTransaction
                    ?? (this._configDBAccessWithoutTransaction = DIContainerAccess.Instance.Resolve<IConfigDBAccess>(new List<object>() { false }));
            }
        }
        /// <summary>
        /// Returns the configured password settings; failures are not logged here beyond what
        /// GetPasswordSettingsBusiness logs.
        /// </summary>
        [HttpGet]
        [Route("GetPasswordSettings")]
        public async Task<IActionResult> GetPasswordSettings()
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(this.GetPasswordSettingsBusiness().GetPasswordSettings());
                });
                return result;
            }
            catch (Exception ex)
            {

                return (StatusCode(502));
            }
        }

        #endregion

        /// <summary>
        /// Computes a module privilege from a list of user access entries and one module access
        /// entry sent in the body.
        /// </summary>
        [HttpPost]
        [Route("GetModulePrivilege")]
        public async Task<IActionResult> GetModulePrivilege([Microsoft.AspNetCore.Mvc.FromBody] ModulePrivilege modulePrivilege)
        {
            try
            {
                // Copies only TypeCode, ObjectKey and UserKey for each entry; a null UserAccesses
                // list throws here and becomes a 502.
                List<ObjectAccess> userAccesses = new List<ObjectAccess>();
                modulePrivilege.UserAccesses.ForEach(item =>
                {
                    userAccesses.Add(new ObjectAccess() { TypeCode = item.TypeCode, ObjectKey = item.ObjectKey, UserKey = item.UserKey });
                });
                // The module entry gets the same three fields; a null ModuleAccess also ends in a
                // 502.
                ObjectAccess moduleAccess = new ObjectAccess()
                {
                    TypeCode = modulePrivilege.ModuleAccess.TypeCode,
                    UserKey = modulePrivilege.ModuleAccess.UserKey,
                    ObjectKey = modulePrivilege.ModuleAccess.ObjectKey
                };

                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    // Passes null and false as the last two arguments, so only the two access
                    // inputs come from the request.
                    result = Ok(CreateGrantedObjectBusiness(false).GetModulePrivilege(userAccesses, moduleAccess, null, false));
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("GetModulePrivilege", ex);
                return (StatusCode(502));
            }
        }
    }
}

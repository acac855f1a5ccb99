/*
 * Manages the subtype configuration: listing, inserting, updating, toggling auto-match,
 * reordering, deleting, and a favourite check on non-eCTD dossiers. Listing goes through the
 * injected SubtypeConfigurationBusiness. The other operations use an ISubtypeManagerBusiness
 * resolved from DIContainerAccess on each call, built over an ISubTypeDBAccess that is cached per
 * controller instance. Each successful change adds an audit-trail entry through the inherited Add,
 * built from the subtype's type, its criteria with '|' replaced by ';', and its DNP level. Audit
 * failures are logged and swallowed so they never change the response. Action errors are logged
 * and answered with 502, except UpdateOrder, which uses InternalServer.
 */
using System;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Admin;
using VELTATIA.TRS.Viewer.AuditTrail.Entity;
using VELTATIA.TRS.Viewer.Common.DataAccess;
using VELTATIA.TRS.Viewer.Administration.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Administration.Interface;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using log4net;
using Microsoft.AspNetCore.Http;
using Subtype = VELTATIA.TRS.Viewer.Administration.Entity.Subtype;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers.Admin
{
    /// <summary>
    ///  Controller that manages Viewer Subtype configuration
    /// </summary>
    [Route("api/viewer/admin/[controller]")]
    public class SubtypeConfigurationController : ViewerBaseController
    {
        /// <summary>
        /// Static, so one logger serves every controller instance.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(SubtypeConfigurationController));

        private IConfigDBAccess _configDBAccessWithoutTransaction;
        private IConfigDBAccess _configDBAccessWithTransaction;
        private SubtypeConfigurationBusiness _subtypeConfigurationBusiness;
        /// <summary>
        /// Cache for the subtype data access built with false as its constructor argument. It stays
        /// null until first needed.
        /// </summary>
        private ISubTypeDBAccess _subTypeDBAccessWithoutTransaction;
        /// <summary>
        /// Cache for the variant built with true. It is kept separately so the two never share an
        /// instance.
        /// </summary>
        private ISubTypeDBAccess _subTypeDBAccessWithTransaction;

        /// <summary>
        /// The constructor of SubtypeConfigurationController with parameters.
        /// </summary>
        /// <param name="subtypeConfigurationBusiness"></param>
        public SubtypeConfigurationController(IHttpContextAccessor httpContextAccessor, SubtypeConfigurationBusiness subtypeConfigurationBusiness) : base(httpContextAccessor)
        {
            // Only the listing action uses this injected object; the other actions go through
            // GetSubtypeManagerBusiness.
            _subtypeConfigurationBusiness = subtypeConfigurationBusiness;
        }

        /// <summary>
        /// Configuration
        /// </summary>
        public IConfiguration Configuration { get; set; }

        private IConfigDBAccess GetConfigDBAccess(bool isTransaction = false)
        {
            if (isTransaction)
            {
                _configDBAccessWithTransaction ??= DIContainerAccess.Instance.Resolve<IConfigDBAccess>([true]);

                return _configDBAccessWithTransaction;
            }

            _configDBAccessWithoutTransaction ??= DIContainerAccess.Instance.Resolve<IConfigDBAccess>([false]);

            return _configDBAccessWithoutTransaction;
        }

        /// <summary>
        /// Resolves the data access lazily, passing the flag as its single constructor argument.
        /// Because of ??=, the container is asked only while the matching field is null, so later
        /// calls on the same controller instance return the same object.
        /// </summary>
        private ISubTypeDBAccess GetSubTypeDBAccess(bool isTransaction = false)
        {
            if (isTransaction)
            {
                _subTypeDBAccessWithTransaction ??= DIContainerAccess.Instance.Resolve<ISubTypeDBAccess>([true]);

                return _subTypeDBAccessWithTransaction;
            }

            _subTypeDBAccessWithoutTransaction ??= DIContainerAccess.Instance.Resolve<ISubTypeDBAccess>([false]);

            return _subTypeDBAccessWithoutTransaction;
        }

        /// <summary>
        /// Builds a new manager on every call without caching it. The manager is built over the
        /// cached data access, so several calls in one request share the same data access object.
        /// Without an argument it uses the non-transactional variant.
        /// </summary>
        private ISubtypeManagerBusiness GetSubtypeManagerBusiness(bool isTransaction = false)
        {
            try
            {
                return DIContainerAccess.Instance.Resolve<ISubtypeManagerBusiness>([GetSubTypeDBAccess(isTransaction)]);
            }
            catch (Exception ex)
            {
                // Logs the failure and rethrows, so the calling action's catch turns it into a
                // 502.
                _log.Error("Cannot Get Subtype Manager Business.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Gets the subtypes list
        /// </summary>
        [HttpGet]
        [Route("GetSubtypes")]
        public async Task<IActionResult> GetSubtypes()
        {
            try
            {
                IActionResult result = null;
                // A failure is answered with a bare 502.
                await Task.Factory.StartNew(() => { result = Ok(_subtypeConfigurationBusiness.GetSubtypes()); });
                // The delegate has run by the time the await completes, so result is already set
                // here.
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Subtypes.", ex);
                return StatusCode(502);
            }
        }

        /// <summary>
        /// Update subtype by subtype entity
        /// </summary>
        /// <param name="subtype"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("UpdateSubtype")]
        public async Task<IActionResult> UpdateSubtype([FromBody] VELTATIA.TRS.API.Viewer.Plugin.Models.Admin.Subtype subtype)
        {
            try
            {
                // Reads the stored subtype before the change so the audit entry can show old and
                // new values. If the key is unknown this yields null; the update is still
                // attempted, and the audit step then fails and is logged inside
                // LogUpdatingSubtypeAction.
                var beforeSubtype = GetSubtypeManagerBusiness().GetSubtype(subtype.Key);
                // Copies six fields from the API model onto the admin entity. Key is carried so
                // the update targets the existing row, and any field not copied keeps the entity's
                // default.
                Subtype subType = new Subtype();
                subType.Key = subtype.Key;
                subType.Order = subtype.Order;
                subType.IsAutoMatch = subtype.IsAutoMatch;
                subType.DNPLevel = subtype.DNPLevel;
                subType.Type = subtype.Type;
                subType.Criteria = subtype.Criteria;

                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    // A fresh manager is resolved here. The request's
                    // DeleteDossiersRelatedToSubType flag is passed straight through as the second
                    // argument.
                    bool isUpdateSuccess = GetSubtypeManagerBusiness().UpdateSubtype(subType, subtype.DeleteDossiersRelatedToSubType);
                    if (isUpdateSuccess)
                    {
                        // The audit entry is written only when the update reports success, and it
                        // uses the inherited CurrentVwrUser.
                        LogUpdatingSubtypeAction(beforeSubtype, subType, CurrentVwrUser);
                    }

                    // The body is the boolean result, so a failed update still answers 200 with
                    // false.
                    result = Ok(isUpdateSuccess);
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Update Subtype.", ex);
                return StatusCode(502);
            }
        }

        /// <summary>
        /// Update active subtype by subtype entity
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("ActiveSubtype")]
        public async Task<IActionResult> ActiveSubtype(int key, bool isAutoMatch)
        {
            try
            {
                // Reads the stored subtype first, because it is updated as a whole with only one
                // flag changed.
                var subType = GetSubtypeManagerBusiness().GetSubtype(key);
                if (subType == null)
                {
                    // Answers 400 for an unknown key before any update.
                    return BadRequest();
                }

                // The caller sends the current state and the stored value becomes its negation.
                // For example, isAutoMatch=true stores false, and the audit step then records a
                // disable.
                subType.IsAutoMatch = !isAutoMatch;
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    // Passes false as the argument that UpdateSubtype otherwise receives from
                    // DeleteDossiersRelatedToSubType, so a toggle never requests that.
                    bool isUpdateSuccess = GetSubtypeManagerBusiness().UpdateSubtype(subType, false);
                    if (isUpdateSuccess)
                    {
                        LogEnableDisableSubtypeAction(subType, CurrentVwrUser);
                    }

                    result = Ok(isUpdateSuccess);
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Update Subtype.", ex);
                return StatusCode(502);
            }
        }

        /// <summary>
        /// Risk limitation for exist Non Ectd Dossiers Set Favorite with relative value
        /// if the exist non ectd dossiers set favorite, return false to notice user
        /// else return true to set favorite
        /// </summary>
        /// <param name="subTypeKey"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("ExistNonEctdDossiersSetFavorite/{subTypeKey}")]
        public async Task<IActionResult> ExistNonEctdDossiersSetFavorite(int subTypeKey)
        {
            try
            {
                IActionResult result = null;
                // The manager's answer is returned as the 200 body unchanged.
                await Task.Factory.StartNew(() => { result = Ok(GetSubtypeManagerBusiness().ExistNonEctdDossiersSetFavorite(subTypeKey)); });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot check Exist NonEctd Dossiers Set Favorite.", ex);
                return StatusCode(502);
            }
        }

        /// <summary>
        /// Delete the subtype by id
        /// </summary>
        /// <param name="deleteTypeKey"></param>
        /// <returns></returns>
        [HttpDelete]
        [Route("DeleteSubtype/{deleteTypeKey}")]
        public async Task<IActionResult> DeleteSubtype(int deleteTypeKey)
        {
            try
            {
                // Reads the subtype before deleting it so the audit entry can describe the removed
                // row. If the key is unknown this is null, and building the audit parameters
                // throws and is logged, while the delete result is still returned.
                var subType = GetSubtypeManagerBusiness().GetSubtype(deleteTypeKey);
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    bool isDeleteSuccess = GetSubtypeManagerBusiness().DeleteSubtype(deleteTypeKey);
                    if (isDeleteSuccess)
                    {
                        try
                        {
                            var descTemplateElements = AuditTrailConfiguration.Instance.GetValueByName("subtype-configuration-delete");
                            // The audit parameters are type, criteria and DNP level joined by
                            // commas, with '|' inside the criteria turned into ';'. For example,
                            // Type T, Criteria a|b and DNP level 2 give "T,a;b,2".
                            string parameters = $"{subType.Type},{subType.Criteria.Replace('|', ';')},{subType.DNPLevel}";
                            // string.Format with no arguments returns its input, so Description
                            // holds the audit key name itself.
                            var description = string.Format("subtype-configuration-delete");

                            var auditTrail = new AuditTrailEntity()
                            {
                                ActionType = ActionType.Deleted,
                                AuditDateTime = DateTime.Now,
                                Description = description,
                                ObjectType = ObjectType.Subtype,
                                UserName = CurrentVwrUser.FullName,
                                Parameters = parameters,
                            };
                            // Any exception while building or adding the entry is caught just
                            // below, so the delete outcome still reaches the response.
                            Add(auditTrail);
                        }
                        catch (Exception ex)
                        {
                            _log.ErrorFormat("Failed to record the audit trail. Error message: {0}", ex.Message);
                        }
                    }

                    // The body is the boolean result, so a failed delete still answers 200 with
                    // false.
                    result = Ok(isDeleteSuccess);
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Delete Subtype.", ex);
                return StatusCode(502);
            }
        }

        /// <summary>
        /// Insert subtype
        /// </summary>
        /// <param name="subtype"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("InsertSubtype")]
        public async Task<IActionResult> InsertSubtype([FromBody] VELTATIA.TRS.API.Viewer.Plugin.Models.Admin.Subtype subtype)
        {
            try
            {
                // Key is not copied; the new subtype is built only from the other five fields.
                Subtype subType = new Subtype();
                subType.Order = subtype.Order;
                subType.IsAutoMatch = subtype.IsAutoMatch;
                subType.DNPLevel = subtype.DNPLevel;
                subType.Type = subtype.Type;
                subType.Criteria = subtype.Criteria;

                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    bool isInsertSuccess = GetSubtypeManagerBusiness().InsertSubtype(subType);
                    if (isInsertSuccess)
                    {
                        // The audit entry is written only when the insert reports success.
                        LogAddingSubtypeAction(subType, CurrentVwrUser);
                    }

                    // The body is the boolean result, so a failed insert still answers 200 with
                    // false.
                    result = Ok(isInsertSuccess);
                });
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Insert Subtype.", ex);
                return StatusCode(502);
            }
        }

        /// <summary>
        /// The subtype is looked up here, before the try, so the old order is known for the audit
        /// direction. An exception from this lookup is not caught in this method.
        /// </summary>
        [HttpGet]
        [Route("UpdateOrder")]
        public async Task<IActionResult> UpdateSubtypeOrder(int key, int order)
        {
            var subType = GetSubtypeManagerBusiness().GetSubtype(key);
            if (subType == null)
            {
                return null;
            }
            try
            {
                // Task<OkResult>.Factory gives a typed task. Its OkResult converts to
                // IActionResult after the await.
                return await Task<OkResult>.Factory.StartNew(() =>
                {
                    // The order update returns no result to check, so the audit entry below is
                    // written whenever this call does not throw.
                    GetSubtypeManagerBusiness().UpdateSubtypeOrder(key, order);

                    try
                    {
                        string descTemplate;
                        // The direction comes from comparing the new order with the order read
                        // before the update. For example, stored 5 and new 3 is recorded as
                        // move-up; new 7, or an unchanged 5, falls to move-down.
                        if (order < subType.Order)
                        {
                            var descTemplateElements = AuditTrailConfiguration.Instance.GetValueByName("subtype-configuration-move-up");
                            descTemplate = string.Format("subtype-configuration-move-up");
                        }
                        else
                        {
                            var descTemplateElements = AuditTrailConfiguration.Instance.GetValueByName("subtype-configuration-move-down");
                            descTemplate = string.Format("subtype-configuration-move-down");
                        }

                        // Uses the same type, criteria and DNP layout as the other audit entries,
                        // taken from the pre-update subtype.
                        string parameters = $"{subType.Type},{subType.Criteria.Replace('|', ';')},{subType.DNPLevel}";
                        var alEntity = new AuditTrailEntity()
                        {
                            ActionType = ActionType.Modified,
                            AuditDateTime = DateTime.Now,
                            Description = descTemplate,
                            ObjectType = ObjectType.Subtype,
                            UserName = CurrentVwrUser.FullName,
                            Parameters = parameters,
                        };
                        // Audit failures are caught just below, so the order change still answers
                        // 200.
                        Add(alEntity);
                    }
                    catch (Exception ex)
                    {
                        _log.ErrorFormat("Failed to record the audit trail. Error message: {0}", ex.Message);
                    }

                    return Ok();
                });
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Update Subtype Order.", ex);
                // Unlike the other actions here, failures are answered through the inherited
                // InternalServer with the exception rather than a bare 502.
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Records an Added entry for a new subtype. Every failure is logged and swallowed, so the
        /// caller's success result is never affected.
        /// </summary>
        private void LogAddingSubtypeAction(Subtype subType, TrsVwrUser loginUser)
        {
            try
            {
                var descTemplateElements = AuditTrailConfiguration.Instance.GetValueByName("subtype-configuration-add");
                string parameters = $"{subType.Type},{subType.Criteria.Replace('|', ';')},{subType.DNPLevel}";
                var description = string.Format("subtype-configuration-add");
                var auditTrail = new AuditTrailEntity()
                {
                    ActionType = ActionType.Added,
                    AuditDateTime = DateTime.Now,
                    Description = description,
                    ObjectType = ObjectType.Subtype,
                    UserName = loginUser.FullName,
                    Parameters = parameters,
                };
                Add(auditTrail);
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Failed to record the audit trail. Error message: {0}", ex.Message);
            }
        }

        private void LogUpdatingSubtypeAction(Subtype beforeSubtype, Subtype afterSubtype, TrsVwrUser loginUser)
        {
            try
            {
                var descTemplateElements = AuditTrailConfiguration.Instance.GetValueByName("subtype-configuration-new-modify");
                // Eight comma-separated values: the old type, criteria and DNP level, the new
                // type, criteria and DNP level, then the old and new IsAutoMatch. For example,
                // "A,x;y,1,A,x,2,True,False" records criteria x|y becoming x, DNP level 1 becoming
                // 2, and auto-match switched off.
                string parameters = string.Format("{0},{1},{2},{3},{4},{5},{6},{7}", 
                    beforeSubtype.Type, 
                    beforeSubtype.Criteria.Replace('|', ';'), 
                    beforeSubtype.DNPLevel, 
                    afterSubtype.Type, 
                    afterSubtype.Criteria.Replace('|', ';'),
                    afterSubtype.DNPLevel, 
                    beforeSubtype.IsAutoMatch, 
                    afterSubtype.IsAutoMatch);
                var description = string.Format("subtype-configuration-new-modify");
                var auditTrail = new AuditTrailEntity()
                {
                    ActionType = ActionType.Modified,
                    AuditDateTime = DateTime.Now,
                    Description = description,
                    ObjectType = ObjectType.Subtype,
                    UserName = loginUser.FullName,
                    Parameters = parameters,
                };
                Add(auditTrail);
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Failed to record the audit trail. Error message: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Builds both the enable and disable variants and then picks one by the subtype's
        /// IsAutoMatch after the toggle. True records Enabled with the enable key, and false
        /// records Disabled with the disable key. The parameter strings of the two variants are
        /// identical.
        /// </summary>
        private void LogEnableDisableSubtypeAction(Subtype subType, TrsVwrUser loginUser)
        {
            try
            {
                var enabledDescTemplateElements = AuditTrailConfiguration.Instance.GetValueByName("subtype-configuration-enable");
                var enabledDescTemplate = string.Format("subtype-configuration-enable");

                var enabledParameters = $"{subType.Type},{subType.Criteria.Replace('|', ';')},{subType.DNPLevel}";


                var disabledDescTemplateElements = AuditTrailConfiguration.Instance.GetValueByName("subtype-configuration-disable");
                var disabledDescTemplate = string.Format("subtype-configuration-disable");

                var disabledParameters = $"{subType.Type},{subType.Criteria.Replace('|', ';')},{subType.DNPLevel}";

                var auditTrail = new AuditTrailEntity()
                {
                    ActionType = subType.IsAutoMatch ? ActionType.Enabled : ActionType.Disabled,
                    AuditDateTime = DateTime.Now,
                    Description = subType.IsAutoMatch ? enabledDescTemplate : disabledDescTemplate,
                    ObjectType = ObjectType.Subtype,
                    UserName = loginUser.FullName,
                    Parameters = subType.IsAutoMatch ? enabledParameters : disabledParameters,
                };
                // Any exception here, including a null user or criteria, is logged below and does
                // not affect the toggle result.
                Add(auditTrail);
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Failed to record the audit trail. Error message: {0}", ex.Message);
            }
        }
    }
}

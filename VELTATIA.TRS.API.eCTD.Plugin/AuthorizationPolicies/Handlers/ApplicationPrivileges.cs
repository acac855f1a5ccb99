/*
 * Works out a user's effective access privileges for one application from granted-privilege rows,
 * merging the user's own grant with those of its related groups. GetPrivileges looks up the
 * application's regional object, and GetCombinedPrivileges fetches the privilege DataSet.
 * GetCombinedApplicationUserPrivilege then merges the per-principal results of
 * GetApplicationUserPrivilege. Each principal's grant comes from the most specific match: the
 * application first, then its regional key, then the regional object named All. Services come from
 * the plugin's Unity container.
 */
using VELTATIA.TRS.API.eCTD.Plugin.AuthorizationPolicies.Requirements;
using VELTATIA.TRS.API.eCTD.Plugin.Attributes;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Data;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.AuthorizationPolicies.Handlers
{
    public class ApplicationPrivileges
    {
        private EctdPluginPackage _pluginPackage;
        private global::Unity.IUnityContainer _unityContainer;
        /// <summary>
        /// Each service is resolved from the container only on first use of Value, so constructing
        /// this class does not resolve anything.
        /// </summary>
        private readonly Lazy<IGrantedEctdApplication> _grantedApplication;
        private readonly Lazy<IRegionalObject> _regionalObject;
        private readonly Lazy<IGrantedObject> _grantedObject;
        private readonly Lazy<IPrivileges> _privilegeService;

        public ApplicationPrivileges(EctdPluginPackage pluginPackage)
        {

            _pluginPackage = pluginPackage;
            _unityContainer = _pluginPackage.PluginContainer;

            _grantedApplication = new Lazy<IGrantedEctdApplication>(
                () => _unityContainer.Resolve<IGrantedEctdApplication>());
            _regionalObject = new Lazy<IRegionalObject>(
                () => _unityContainer.Resolve<IRegionalObject>());
            _grantedObject = new Lazy<IGrantedObject>(
                () => _unityContainer.Resolve<IGrantedObject>());
            _privilegeService = new Lazy<IPrivileges>(
                () => _unityContainer.Resolve<IPrivileges>());
        }

        public virtual IPrivileges? GetPrivileges(IUser user, long appId)
        {
           
            var regional = _regionalObject.Value.GetRegionalByApplicationID(appId);
            return GetCombinedPrivileges(user, appId, regional);
        }

        private IPrivileges? GetCombinedPrivileges(ISecurityObject user, long appId, IRegionalObject regional)
        {
            bool showAllApplication = true;

            var dsPriv = _grantedApplication.Value.GetAllPrivilgeDataSet(user, showAllApplication, appId);
            
            var priv = GetCombinedApplicationUserPrivilege(regional, dsPriv, appId, user);
            
            // When neither the user nor any group yields a grant, a privilege set loaded with 0
            // for AccessPrivileges is returned instead of null.
            if (priv == null)
                return (new VELTATIA.TRS.Common.Security.Base.Privileges()).LoadPrivileges(typeof(VELTATIA.TRS.Common.Data.Interface.Enums.AccessPrivileges), 0);
            else
                return priv;
        }
        public virtual IPrivileges? GetCombinedApplicationUserPrivilege(IRegionalObject regional, DataSet dsPriv, long appid, ISecurityObject secuObj)
        {

            var userPri = GetApplicationUserPrivilege(regional, dsPriv, appid, secuObj.ID);

            var objUser = secuObj as IUser;
            if (objUser != null)
            {
                // Groups come from GetRelations(true). Each group's grant is folded into the
                // running result with CombinePrivilege, and a null on either side is replaced by a
                // 0-valued AccessPrivileges set. With no relations, the user's own result is
                // returned unchanged, null included.
                foreach (ISecurityObject groups in objUser.GetRelations(true))
                {
                    var groupPriv = GetApplicationUserPrivilege(regional, dsPriv, appid, groups.ID);
                    userPri = _privilegeService.Value.CombinePrivilege(typeof(AccessPrivileges), userPri ?? _privilegeService.Value.LoadPrivileges(typeof(AccessPrivileges), 0), groupPriv ?? _privilegeService.Value.LoadPrivileges(typeof(AccessPrivileges), 0));
                }
            }
            return userPri;
        }

        public virtual IPrivileges? GetApplicationUserPrivilege(IRegionalObject regional, DataSet dsPriv, long appID, long secu)
        {
            var granted = _grantedObject.Value;
            DataTable granteddt = dsPriv.Tables[0];
            // FindRows searches on the sort columns in order, so each key triple below must be
            // given as (object type, object key, user key).
            granteddt.DefaultView.Sort = "objecttype, objectkey, userkey";
            // Application-level grants are looked up only for a positive appID.
            if (appID > 0)
            {
                DataRowView[] foundRow = granteddt.DefaultView.FindRows(new object[] { (int)DataObjectTypes.Application, appID, secu });
                // Only the concrete Privileges type is accepted here. Any other result becomes
                // null, and the lookup falls through to the regional key.
                var appPriv = granted.GetGrantedPrivilege(foundRow) as VELTATIA.TRS.Common.Security.Base.Privileges;
                if (appPriv != null)
                    return appPriv;
            }
            if (regional != null)
            {
                DataRowView[] foundRowReg = granteddt.DefaultView.FindRows(new object[] { (int)DataObjectTypes.RegionalKey, regional.ID, secu });
                var regionalPriv = granted.GetGrantedPrivilege(foundRowReg);
                if (regionalPriv != null)
                    return regionalPriv;
            }
            // Last fallback: grants on the All regional object for this principal. The result is
            // returned without a null check.
            var foundRowESOne = granteddt.DefaultView.FindRows(new object[] { (int)DataObjectTypes.RegionalKey, _regionalObject.Value.All.ID, secu });
            return granted.GetGrantedPrivilege(foundRowESOne);
        }
    }
}

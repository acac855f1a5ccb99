/*
 * Computes a user's or group's privileges on an application and submission using three data
 * services resolved from the plugin's Unity container. The public overload asks for the combined
 * view, which also draws on regional data; groups are always handled in the non-combined view. A
 * null result is replaced with a privilege set loaded from AccessPrivileges with 0, so callers
 * never get null.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using System;
using System.Data;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.AuthorizationPolicies.Handlers
{
    public class SubmissionPrivileges
    {
        private EctdPluginPackage _pluginPackage;
        private IUnityContainer _unityContainer;
        private Lazy<IGrantedSubmission> _grantedSubmission;
        private Lazy<IRegionalObject> _regionalObject;
        private Lazy<IGrantedObject> _grantedObject;

        public SubmissionPrivileges(EctdPluginPackage pluginPackage)
        {
            _pluginPackage = pluginPackage;
            _unityContainer = _pluginPackage.PluginContainer;
            // Services are resolved lazily and at most once per instance. The container itself is
            // captured now, so a later change to PluginContainer is not seen.
            _grantedSubmission = new Lazy<IGrantedSubmission>(() => { return _unityContainer.Resolve<IGrantedSubmission>(); });
            _regionalObject = new Lazy<IRegionalObject>(() => { return _unityContainer.Resolve<IRegionalObject>(); });
            _grantedObject = new Lazy<IGrantedObject>(() => { return _unityContainer.Resolve<IGrantedObject>(); });
        }

        protected virtual IPrivileges GetPrivileges(ISecurityObject secuObj, long appId, long subId, bool combined)
        {
            //if the secuObj is GroupModel, it should be admin view. In admin, if the combined be set as true, the privilege only comes 
            //from admin privilege.
            if (secuObj is IGroup)
            {
                // Forcing false means a group never takes the combined path, even when the public
                // overload asked for it.
                combined = false;
            }

            IPrivileges privilege = null;
            if (combined)
            {
                IRegionalObject regional = _regionalObject.Value.GetRegionalByApplicationID(appId);
                DataSet privilegeDS = _grantedSubmission.Value.GetAllPrivilgeDataSet(secuObj, combined, appId, subId);
                privilege = _grantedSubmission.Value.GetCombinedSubmissionPrivilege(regional, privilegeDS, appId, subId, secuObj);
            }
            else
            {
                DataSet privilegeDS = _grantedSubmission.Value.GetAllPrivilgeDataSet(secuObj, combined, appId, subId);
                // Only the rows of the first table feed the granted-privilege lookup in the
                // non-combined path.
                privilege = _grantedObject.Value.GetGrantedPrivilege(privilegeDS.Tables[0].Rows);
            }

            if (privilege == null)
            {
                privilege = new Privileges().LoadPrivileges(typeof(VELTATIA.TRS.Common.Data.Interface.Enums.AccessPrivileges), 0);
            }

            return privilege;
        }

        public virtual IPrivileges GetPrivileges(ISecurityObject secuObj, long appId, long subId)
        {
            return GetPrivileges(secuObj, appId, subId, true);
        }
    }
}

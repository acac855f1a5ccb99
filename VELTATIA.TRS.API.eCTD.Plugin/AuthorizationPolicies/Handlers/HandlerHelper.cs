/*
 * Resolves the current user's privileges for an application, a submission or the admin scope,
 * using the plugin package taken from the request's services. It checks lists of required access
 * or admin privileges against those privileges with AND or OR logic. It also maps eCTD tree nodes
 * to the keys that own them: a leaf or folder to its submission, a submission to its application,
 * and a leaf or folder to its module through template mappings and node-group ancestry. The class
 * keeps no state, and every lookup goes through repositories resolved from the plugin's Unity
 * container on each call.
 */
using VELTATIA.TRS.API.eCTD.Plugin.Attributes;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Unity;
using System;

namespace VELTATIA.TRS.API.eCTD.Plugin.AuthorizationPolicies.Handlers
{
    public class HandlerHelper
    {
        /// <summary>
        /// Returns null when there is no HTTP context. Otherwise it takes the logged-in user from
        /// the container's service helper and passes that user to SubmissionPrivileges. The
        /// handlers in this document get appId from GetApplicationKeyBySubmissionKey before
        /// calling.
        /// </summary>
        public IPrivileges GetSubmissionUserPrivileges(HttpContext httpContext, long appId, long submissionId)
        {
            IPrivileges privileges = null;
            if(httpContext == null)
            {
                return null;
            }
            // Requires EctdPluginPackage to be registered in the request's service provider,
            // because the next line reads it without a null check.
            EctdPluginPackage eCTDPluginPackage = httpContext.RequestServices.GetService<EctdPluginPackage>();
            IUser user = eCTDPluginPackage.PluginContainer.Resolve<IServiceHelper>().LoginService.User;
            SubmissionPrivileges submissionPrivileges = new SubmissionPrivileges(eCTDPluginPackage);
            privileges = submissionPrivileges.GetPrivileges(user, appId, submissionId);
            return privileges;
        }
        /// <summary>
        /// Works the same way as GetSubmissionUserPrivileges but scoped to the application alone.
        /// The user's privileges come from ApplicationPrivileges instead of SubmissionPrivileges.
        /// </summary>
        public IPrivileges GetApplicationUserPrivileges(HttpContext httpContext, long appId)
        {
            IPrivileges privileges = null;
            if(httpContext == null)
            {
                return null;
            }
            EctdPluginPackage eCTDPluginPackage = httpContext.RequestServices.GetService<EctdPluginPackage>();
            IUser user = eCTDPluginPackage.PluginContainer.Resolve<IServiceHelper>().LoginService.User;
            ApplicationPrivileges applicationPrivileges = new ApplicationPrivileges(eCTDPluginPackage);
            privileges = applicationPrivileges.GetPrivileges(user, appId);
            return privileges;
        }
        /// <summary>
        /// Returns the user's combined privileges for the "DEFAULT" scope with module id 1, not
        /// tied to any application or submission. Because the cast uses as, the result is null if
        /// the returned object is not a Privileges.
        /// </summary>
        public IPrivileges GetUserAdminPrivileges(HttpContext httpContext)
        {
            if(httpContext == null)
            {
                return null;
            }
            EctdPluginPackage eCTDPluginPackage = httpContext.RequestServices.GetService<EctdPluginPackage>();
            IUser user = eCTDPluginPackage.PluginContainer.Resolve<IServiceHelper>().LoginService.User;
            int eCTDModuleAppId = 1;
            return user.GetCombinedPrivileges("DEFAULT", "", eCTDModuleAppId) as Privileges;
        }
        /// <summary>
        /// An empty list grants access. A single entry is checked directly, whatever the operator.
        /// For two or more entries, AND needs every privilege and OR needs any one, and an operator
        /// that is neither leaves the result false. Example: [A, B] with OR where only B is
        /// configured: A gives false, B gives true, the loop breaks and the method returns true. A
        /// null array throws on Length.
        /// </summary>
        public bool HasAccessPrivilege(IPrivileges configuredPrivileges, AccessPrivileges[] accessPrivileges, PrivilegesOperator privilegesOperator = PrivilegesOperator.OR)
        {
            if(accessPrivileges.Length == 0)
            {
                return true;
            }
            else if(accessPrivileges.Length == 1)
            {
                return configuredPrivileges.GetPrivilege(accessPrivileges[0]);
            }
            else
            {
                bool isPrivilegeConfigured = false;
                if(privilegesOperator == PrivilegesOperator.AND)
                {
                    //Make it true to be used in && as here we are detecting & operator
                    isPrivilegeConfigured = true;
                    foreach(AccessPrivileges accessPrivilege in accessPrivileges)
                    {
                        isPrivilegeConfigured = isPrivilegeConfigured & configuredPrivileges.GetPrivilege(accessPrivilege);
                        if(!isPrivilegeConfigured)
                        {
                            //If anyone privilege is missing then Access denied
                            break;
                        }
                    }
                }
                else if(privilegesOperator == PrivilegesOperator.OR)
                {
                    foreach(AccessPrivileges accessPrivilege in accessPrivileges)
                    {
                        isPrivilegeConfigured = isPrivilegeConfigured | configuredPrivileges.GetPrivilege(accessPrivilege);
                        if(isPrivilegeConfigured)
                        {
                            //If anyone privilege is configured for resource then Access allowed
                            break;
                        }
                    }
                }

                return isPrivilegeConfigured;
            }
        }
        /// <summary>
        /// Mirrors HasAccessPrivilege for AdminPrivileges, with the same empty, single-entry and
        /// AND/OR rules. This method has no default operator, so every caller must pass one.
        /// </summary>
        public bool HasAdminPrivilege(IPrivileges configuredPrivileges, AdminPrivileges[] adminPrivileges, PrivilegesOperator privilegesOperator)
        {
            if(adminPrivileges.Length == 0)
            {
                return true;
            }
            else if(adminPrivileges.Length == 1)
            {
                return configuredPrivileges.GetPrivilege(adminPrivileges[0]);
            }
            else
            {
                bool isPrivilegeConfigured = false;
                if(privilegesOperator == PrivilegesOperator.AND)
                {
                    //Make it true to be used in && as here we are detecting & operator
                    isPrivilegeConfigured = true;
                    foreach(AdminPrivileges accessPrivilege in adminPrivileges)
                    {
                        isPrivilegeConfigured = isPrivilegeConfigured & configuredPrivileges.GetPrivilege(accessPrivilege);
                        if(!isPrivilegeConfigured)
                        {
                            //If anyone privilege is missing then Access denied
                            break;
                        }
                    }
                }
                else if(privilegesOperator == PrivilegesOperator.OR)
                {
                    foreach(AdminPrivileges accessPrivilege in adminPrivileges)
                    {
                        isPrivilegeConfigured = isPrivilegeConfigured | configuredPrivileges.GetPrivilege(accessPrivilege);
                        if(isPrivilegeConfigured)
                        {
                            //If anyone privilege is configured for resource then Access allowed
                            break;
                        }
                    }
                }

                return isPrivilegeConfigured;
            }
        }
        /// <summary>
        /// Handlers use the returned ApplicationKey as the appId for GetSubmissionUserPrivileges.
        /// </summary>
        public long GetApplicationKeyBySubmissionKey(EctdPluginPackage pluginPackage, long submissionKey)
        {
            IDBApplicationRepository dBApplicationRepository = pluginPackage.PluginContainer.Resolve<IDBApplicationRepository>();
            return dBApplicationRepository.GetApplicationBySubmissionKey(submissionKey).ApplicationKey;
        }

        public long GetSubmissionKeyByLeafKey(EctdPluginPackage pluginPackage, long leafKey)
        {
            IDBLeafNodeRepository dBLeafNodeRepository = pluginPackage.PluginContainer.Resolve<IDBLeafNodeRepository>();
            // SubmissionKey is read with .Value, so a leaf without a submission key throws instead
            // of returning 0.
            return dBLeafNodeRepository.Find(leafKey).SubmissionKey.Value;
        }

        public long GetSubmissionKeyByFolderKey(EctdPluginPackage pluginPackage, long folderKey)
        {
            IDBFolderNodeRepository dBFolderNodeRepository = pluginPackage.PluginContainer.Resolve<IDBFolderNodeRepository>();
            // Like the leaf lookup, this throws when the folder has no submission key.
            return dBFolderNodeRepository.Find(folderKey).SubmissionKey.Value;
        }

        /// <summary>
        /// Returns 0 and a null leafNode when the leaf is not found. Otherwise it returns the
        /// module of the leaf's parent folder and discards that folder.
        /// </summary>
        public Modules GetModuleByLeafKey(EctdPluginPackage pluginPackage, long leafKey, out EctdLeafnode leafNode)
        {
            IDBLeafNodeRepository dBLeafNodeRepository = pluginPackage.PluginContainer.Resolve<IDBLeafNodeRepository>();
            leafNode = dBLeafNodeRepository.Find(leafKey);
            if(leafNode == null)
            {
                //Invalid input
                return 0;
            }
            return GetModuleByFolderKey(pluginPackage, leafNode.FolderNodeKey, out EctdFoldernode folderNode);
        }

        /// <summary>
        /// Tries three sources in order. First, the mapping of the folder's own TemplateNodeId.
        /// Second, climbing node groups from the folder's group up to the first one with a
        /// ParentTemplateNodeId, then mapping that id. Third, if that mapping fails, a
        /// TemplateNodeId whose second dash-separated segment is "m1". If nothing matches, or the
        /// folder is missing, it returns 0.
        /// </summary>
        public Modules GetModuleByFolderKey(EctdPluginPackage pluginPackage, long folderKey, out EctdFoldernode folderNode)
        {
            // 0 marks "no module"; the GetInputInfo methods treat it as failure.
            Modules module = 0;
            IUnityContainer unityContainer = pluginPackage.PluginContainer;
            ITemplateMapping templateMapping = unityContainer.Resolve<ITemplateMapping>();
            IDBFolderNodeRepository dBFolderNodeRepository = unityContainer.Resolve<IDBFolderNodeRepository>();
            IDBNodeGroupRepository dBNodeGroupRepository = unityContainer.Resolve<IDBNodeGroupRepository>();
            folderNode = dBFolderNodeRepository.Find(folderKey);
            if(folderNode == null)
            {
                //Invalid input
                return module;
            }
            ITemplateMapping templateNodeMapping = null;
            string templateNodeID;
            if(!string.IsNullOrEmpty(folderNode.TemplateNodeId))
            {
                templateNodeID = folderNode.TemplateNodeId;
                templateNodeMapping = templateMapping.FromTemplateNodeID(templateNodeID);
            }

            if(templateNodeMapping != null)
            {
                module = templateNodeMapping.Module;
            }
            else
            {
                var nodeGroup = dBNodeGroupRepository.Find(folderNode.NodeGroupKey);
                // Each step reads ParentKey.Value, which throws if the chain reaches a group with
                // no ParentTemplateNodeId and no parent key. If the climb ends at a null group,
                // the "m1" fallback is not tried.
                while(nodeGroup != null && string.IsNullOrEmpty(nodeGroup.ParentTemplateNodeId))
                {
                    nodeGroup = dBNodeGroupRepository.Find(nodeGroup.ParentKey.Value);
                }
                if(nodeGroup != null)
                {
                    templateNodeMapping = templateMapping.FromTemplateNodeID(nodeGroup.ParentTemplateNodeId);
                    if(templateNodeMapping != null)
                    {
                        module = templateNodeMapping.Module;
                    }
                    else if(!string.IsNullOrEmpty(folderNode.TemplateNodeId))
                    {
                        // Example: "x-M1-y" splits into ["x", "M1", "y"]. nodes[1] matches "m1"
                        // ignoring case, so the module is REGION_M1.
                        string[] nodes = folderNode.TemplateNodeId.Split(new char[] { '-' });
                        if(nodes.Length >= 2 && string.Equals(nodes[1], "m1", System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            module = Modules.REGION_M1;
                        }
                    }
                }
            }
            return module;
        }
        /// <summary>
        /// Returns true only when both a module and a non-zero submission key are found. On every
        /// failure the outputs are 0.
        /// </summary>
        public bool GetInputInfoFromLeaf(EctdPluginPackage pluginPackage, long leafKey, out Modules module, out long submissionKey)
        {
            module = 0;
            submissionKey = 0;
            if(pluginPackage == null || leafKey <= 0)
            {
                return false;
            }

            EctdLeafnode leafNode;
            module = GetModuleByLeafKey(pluginPackage, leafKey, out leafNode);
            // A non-zero module means the leaf was found, so leafNode is not null below.
            if(module == 0)
            {
                return false;
            }
            // Throws if the leaf's SubmissionKey is null; the zero check below only catches a
            // stored 0.
            submissionKey = leafNode.SubmissionKey.Value;
            if(submissionKey == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Folder version of GetInputInfoFromLeaf, with the same false-and-zero results on invalid
        /// input.
        /// </summary>
        public bool GetInputInfoFromFolder(EctdPluginPackage pluginPackage, long folderKey, out Modules module, out long submissionKey)
        {
            module = 0;
            submissionKey = 0;
            if(pluginPackage == null || folderKey <= 0)
            {
                return false;
            }

            EctdFoldernode folderNode;
            module = GetModuleByFolderKey(pluginPackage, folderKey, out folderNode);
            if(module == 0)
            {
                return false;
            }
            // The folder was found, since the module is non-zero, so folderNode is safe to read.
            // SubmissionKey.Value still throws when it is null.
            submissionKey = folderNode.SubmissionKey.Value;
            if(submissionKey == 0)
            {
                return false;
            }
            return true;
        }
    }
}

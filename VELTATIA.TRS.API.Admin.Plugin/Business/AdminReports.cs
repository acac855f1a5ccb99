using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Win.Interface.Report;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using Unity;

namespace VELTATIA.TRS.API.Admin.Plugin.Business
{
    /// <summary>
    /// Admin operations on report permissions for a user or a group, resolved through
    /// GetSecurityObject by admin type and key.
    /// </summary>
    public class AdminReports : BaseAdminLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public System.Func<IReportManager> ReportManagerFunc { get; set; }

        [Dependency]
        public Func<NoticationService> _noticationService { get; set; }

        /// <summary>
        /// Returns an empty list when no security object matches the type and key; the manager is
        /// never called in that case.
        /// </summary>
        public async Task<ArrayList> GetReports(long adminType, long userKey, bool isCombined) 
        {
            ArrayList combinedReports = new ArrayList();
            var secObj = GetSecurityObject((UserGroupType)adminType, userKey.ToString());
            if (secObj != null)
            {
                combinedReports = ReportManagerFunc().GetReports(secObj.ID, isCombined);
            }


            return await Task.FromResult(combinedReports);
        }

        /// <summary>
        /// Writes every permission row in the model, then notifies users whose report privileges
        /// changed. Returns false only when the user or group cannot be resolved.
        /// </summary>
        public async Task<bool> SaveReports(long adminType, long userKey, IList<ReportModel> model)
        {
            bool result = false;
            ISecurityObject securityObject = GetSecurityObject((UserGroupType)adminType, userKey.ToString());
            if (securityObject != null) 
            {
                foreach (var item in model) 
                {
                    ReportManagerFunc().SaveReports(securityObject.ID, securityObject.Name, item.Key, item.ReportName, item.Checked);
                }
                result = true;

                // A user gets a single notification; any other admin type is treated as a group
                // and each activated member is notified.
                if (adminType == (int)UserGroupType.User)
                {
                    // notification refreshing user report privileges
                    await _noticationService().NotifyReportPrivilegesChange(securityObject.Name);
                }
                else
                {
                    List<Task> taskList = new List<Task>();
                    foreach (IUser user in GetUserGroupService().GetUserGroup(securityObject.ID).GetRelations(false))
                    {
                        if (user.IsActivated)
                        {
                            // notification refreshing user report privileges
                            taskList.Add(_noticationService().NotifyReportPrivilegesChange(user.Name));
                        }
                    }
                    // Blocks until every member notification finishes, so one failure surfaces
                    // here after the permission rows are already saved.
                    Task.WaitAll(taskList.ToArray());
                }
            }
            return await Task.FromResult(result);
        }
    }
}

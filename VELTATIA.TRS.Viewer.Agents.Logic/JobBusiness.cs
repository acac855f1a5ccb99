/*
 * Produces DMS credentials for job business logic by passing either a caller-supplied user or the
 * inherited CurrentUser to DmsUtility.DmsAccessUtil. Both overloads are virtual, so subclasses can
 * change how credentials are built.
 */
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Entity;

using VELTATIA.TRS.Viewer.JobView.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Agents.Discovery.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using System.Reflection;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.NonEctd.Entity;
using VELTATIA.TRS.Viewer.EctdDossier.Service.Contract;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
using VELTATIA.TRS.Viewer.Administration.Service.Contract;
using VELTATIA.TRS.Viewer.Agents.Interface;
using VELTATIA.TRS.Viewer.Agents.Logic;
using VELTATIA.TRS.Viewer.Job.Service.Configuration;

namespace VELTATIA.TRS.Viewer.Agents.Logic
{
    public class JobBusiness : BaseBusiness
    {
        /// <summary>
        /// The user is only forwarded to BaseBusiness; nothing else is set up here.
        /// </summary>
        public JobBusiness(TrsVwrUser user)
            : base(user)
        {

        }

        /// <summary>
        /// Public, so callers can get a credential for any user, not just CurrentUser.
        /// </summary>
        public virtual WCF.DMS.Domain.DmsCredential CreateDmsCredential(TrsVwrUser user)
        {
            return DmsUtility.DmsAccessUtil.CreateDmsCredential(user);
        }

        /// <summary>
        /// Bound to the inherited CurrentUser and reachable only from this class and subclasses.
        /// </summary>
        protected virtual WCF.DMS.Domain.DmsCredential CreateDmsCredential()
        {
            return DmsUtility.DmsAccessUtil.CreateDmsCredential(this.CurrentUser);
        }


        /// <summary>
        /// One logger shared by all instances, named after JobBusiness via reflection on the
        /// declaring type.
        /// </summary>
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger
                            (System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}

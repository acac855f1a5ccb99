using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using log4net;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Allows removal when the user may modify either the whole application or the selected
    /// submission.
    /// </summary>
    public class RemoveApplicationSubmissionCommand : BaseCommand, ICommand
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<Application> GetApplication { get; set; }

        private long ApplicationId { get; set; }

        private long SeletedSubmissionId { get; set; }

        public override string Name
        {
            get
            {
                return "RemoveApplicationSubmissionCommandService";
            }
        }

        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);

            // Missing IDs default to 0. Non-numeric text makes Convert.ToInt64 throw here, outside
            // any catch.
            this.ApplicationId = parameters.Length > 0 ? Convert.ToInt64(parameters[0]) : 0;
            this.SeletedSubmissionId = parameters.Length > 1 ? Convert.ToInt64(parameters[1]) : 0;
        }

        public override async Task<bool> HasPrivilege()
        {
            bool result = false;
            try
            {
                IEctdApplication logicApp = await GetApplication.Invoke().GetApplication(ApplicationId, true, null, false, false, false);
                VELTATIA.TRS.Common.Security.Interface.IPrivileges privilege = (logicApp != null) ? logicApp.Privileges : null;
                // An application that cannot be loaded, or that has no privileges, denies the
                // command.
                if (privilege == null)
                {
                    return await Task.FromResult(false);
                }

                // Modify rights on the application are enough. The submission is only looked up
                // when those are missing.
                if (privilege.GetPrivilege(AccessPrivileges.Modify))
                {
                    return await Task.FromResult(true);
                }


                var logicSubCollection = logicApp.Submissions as SubmissionCollection;
                var submission = logicSubCollection.GetSubmission(SeletedSubmissionId);
                if (submission != null)
                {
                    var subPriv = submission.Privileges as Privileges;

                    result = subPriv.GetPrivilege(AccessPrivileges.Modify);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and leaves the result false.
                Log.Error("Failed to check privilege of current user per creating new application.", ex);
            }

            return await Task.FromResult(result);
        }

        public override async Task<bool> Run()
        {
            return await Task.FromResult(true);
        }

        public override void Dispose()
        {
            // The factory is cleared before base disposal.
            this.GetApplication = null;
            base.Dispose();
        }
    }
}

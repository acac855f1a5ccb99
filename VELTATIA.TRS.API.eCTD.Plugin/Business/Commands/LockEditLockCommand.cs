/*
 * Decides whether the user may lock one or more leaves of a submission for editing. Initialize
 * parses the parameters into the application key, the submission key and the leaf ids, so it must
 * run before HasPrivilege. HasPrivilege rejects on invalid keys, on a leaf already present in
 * FolderNodeLocks, on a missing application, submission or privileges object, and on a submission
 * that is not primary. It then succeeds as soon as one leaf passes the section lock validation.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using Unity;
using VELTATIA.TRS.Common.Core.Logic;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    public class LockEditLockCommand : BaseCommand
    {
        public override string Name
        {
            get
            {
                return "LockEditLockCommandService";
            }
        }

        protected long ApplicationKey { get; set; }
        protected long SubmissionKey { get; set; }
        protected long[] LeafIds { get; set; }

        [Dependency]
        public Lazy<Application> GetApplication { get; set; }
        [Dependency]
        public Lazy<ITrsApplication> TrsApplication { get; set; }

        [Dependency]
        public Func<ApplicationExplorer> ApplicationExplorer { get; set; }

        [Dependency]
        public Func<SubmissionStatus> SubmissionStatusBusiness { get; set; }

        /// <summary>
        /// HasPrivilege
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> HasPrivilege()
        {
            #region --check parameters--

            // Keys stay zero when Initialize was not given enough parameters.
            if (ApplicationKey <= 0 || SubmissionKey <= 0)
            {
                return await Task.FromResult(false);
            }

            if (FolderNodeLocks != null && LeafIds != null)
            {
                foreach (var leafId in LeafIds)
                {
                    // If any requested leaf id already appears as a folder node key in
                    // FolderNodeLocks, the whole request is rejected.
                    if (FolderNodeLocks.Select(x => x.FolderNodekey.Equals(leafId)).Any(x => x))
                        return await Task.FromResult(false);
                }
            }
            #region --check privileges--

            //check privileges
            var application = await GetApplication.Value.GetApplication(ApplicationKey, true);
            if (application == null)
            {
                return await Task.FromResult(false);
            }

            var submission = (application.Submissions as SubmissionCollection).GetSubmission(SubmissionKey);
            if (submission == null)
            { return false; }

            // Privileges of any other type reject the request.
            var privileges = submission.Privileges as VELTATIA.TRS.Common.Security.Base.Privileges;
            if (privileges == null)
            { return false; }

            //Not all user can use submission
            var primarySubmissionLogic = ((IClientMefPackage)TrsApplication.Value.FindRegionMefPackage(submission.Region, submission.Version)).EctdPrimarySubmissionLogic;

            if (primarySubmissionLogic != null && !primarySubmissionLogic.IsPrimarySubmission(submission))
            {
                return false;
            }

            #endregion

            #region --business logic checking--
            //Get leaf id
            if (LeafIds == null)
            {
                return false;
            }

            // Returns true on the first leaf that validates. With leaf ids {5,6}, where 5 fails
            // and 6 passes, the result is true. The validation message is not used.
            foreach (var leafid in LeafIds)
            {
                string messageOut = string.Empty;
                var node = ApplicationExplorer().GetEctdNode(ApplicationKey, submission.ID, leafid);

                if (SubmissionStatusBusiness().ValidateLockEditSection(node, submission, ref messageOut))
                    return true; // can edit at least 1
            }

            #endregion


            return false;

            #endregion //-- CHECK CONDITIONS --
        }

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="parameters"></param>
        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);

            // Convert.ToInt64 throws on non-numeric text. For example, {"12","34","56","57"} gives
            // ApplicationKey 12, SubmissionKey 34 and LeafIds {56,57}.
            ApplicationKey = parameters.Length > 0 ? Convert.ToInt64(parameters[0]) : 0;
            SubmissionKey = parameters.Length > 1 ? Convert.ToInt64(parameters[1]) : 0;
            if (parameters.Length > 2)
                LeafIds = parameters.Skip(2).Select(l => Convert.ToInt64(l)).ToArray();
        }

        /// <summary>
        /// IsVisible
        /// </summary>
        /// <returns></returns>
        public override Task<bool> IsVisible()
        {
            // Defers to the base visibility rule.
            return base.IsVisible();
        }
    }
}

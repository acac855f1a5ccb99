using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Decides whether the selected leaves may be removed from a submission, honouring edit locks
    /// held by other users.
    /// </summary>
    public class RemoveFromSubmissionCommand : BaseCommand
    {

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private SubmissionStatus _submissionStatusBusiness;
        
        [Dependency]
        public Lazy<Application> ApplicationService { get; set; }

        [Dependency]
        public Lazy<ApplicationExplorer> AppExplorerService { get; set; }

        [Dependency("eCTDXPress")]
        public Lazy<GARVANEX.License.Interface.ILicense> License { get; set; }

        [Dependency]
        public Func<SubmissionStatus> GetSubmissionStatusBusiness { get; set; }

        /// <summary>
        /// Resolved from the injected factory on first use and then cached.
        /// </summary>
        protected SubmissionStatus SubmissionStatusBusiness
        {
            get
            {
                if (this._submissionStatusBusiness == null && this.GetSubmissionStatusBusiness != null)
                {
                    this._submissionStatusBusiness = this.GetSubmissionStatusBusiness.Invoke();
                }
                return this._submissionStatusBusiness;
            }
        }

        protected long ApplicationKey { get; set; }

        protected long SubmissionKey { get; set; }

        protected List<long> LeafKeys { get; set; }

        public override string Name { get; } = "RemoveFromSubmissionCommandService";


        /// <summary>
        /// The application and submission keys come from the Parameters property after
        /// base.Initialize. Leaf keys come from the argument from index 2 on, and non-numeric
        /// entries are skipped. A failure is logged and can leave LeafKeys null.
        /// </summary>
        public override void Initialize(string[] parameters)
        {
            try
            {
                base.Initialize(parameters);

                this.ApplicationKey = Parameters.Length > 0 ? Convert.ToInt64(Parameters[0]) : 0;
                this.SubmissionKey = Parameters.Length > 1 ? Convert.ToInt64(Parameters[1]) : 0;

                this.LeafKeys = new List<long>(parameters.Length);
                for (int i=2; i<parameters.Length; i++)
                {
                    long l = 0;
                    if (long.TryParse(parameters[i], out l))
                    {
                        this.LeafKeys.Add(l);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }


        public override async Task<bool> HasPrivilege()
        {
            try
            {
                //application
                var application = await ApplicationService.Value.GetApplication(ApplicationKey, true, null, false, false, false);
                if (application == null)
                {
                    return await Task.FromResult(false);
                }

                //submission
                var submission = application.Submissions.Cast<ISubmission>().FirstOrDefault(x => x.ID == SubmissionKey);
                if (submission == null)
                {
                    return await Task.FromResult(false);
                }

                // Locks are checked before the keys are validated. A single leaf locked for edit
                // by another user denies the whole selection.
                if (this.LeafKeys != null)
                {
                    foreach (var singleLeafId in this.LeafKeys)
                    {
                        EctdTreeNode node = AppExplorerService.Value.GetEctdNode(this.ApplicationKey, this.SubmissionKey, singleLeafId, false);
                        if (this.SubmissionStatusBusiness.IsSectionLockedEditByAnotherUser(node))
                        {
                            return false;
                        }
                    }
                }

                // Keys of zero or below, or an empty leaf list, deny. A null leaf list throws here
                // and the catch denies.
                if (this.ApplicationKey <= 0 || this.SubmissionKey <= 0 || !this.LeafKeys.Any())
                {
                    return await Task.FromResult(false);
                }

                // The final decision is made by the explorer's node-removal check, with both flags
                // false.
                return await AppExplorerService.Value.AreNodesValidToRemove(submission, this.LeafKeys, false, false);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return await Task.FromResult(false);
            }

        }

        /// <summary>
        /// Always visible.
        /// </summary>
        public override async Task<bool> IsVisible()
        {
            return true;
        }

        public override async Task<bool> Run()
        {
            return await Task.FromResult(true);
        }

    }
}

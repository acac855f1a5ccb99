using VELTATIA.TRS.Common.Utility.Helper;
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Decides whether the file behind a leaf may be replaced. It requires a DMS rendition, no lock
    /// by another user on the parent folder, and a passing removal check.
    /// </summary>
    public class ReplaceLeafCommand : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private LockSectionBusiness _lockSectionBusiness;
        [Dependency]
        public Func<Application> GetApplication { get; set; }

        [Dependency]
        protected Func<EctdFrameworkCommon> GetFrameworkCommon { get; set; }

        [Dependency]
        public Func<ApplicationExplorer> ApplicationExplorer { get; set; }

        [Dependency]
        public Func<LockSectionBusiness> GetLockSectionBusiness { get; set; }

        protected LockSectionBusiness LockSectionBusiness
        {
            get
            {
                if (this._lockSectionBusiness == null && this.GetLockSectionBusiness != null)
                {
                    this._lockSectionBusiness = GetLockSectionBusiness();
                }
                return this._lockSectionBusiness;
            }
        }

        protected EctdTreeNode SelectedNode { get; set; }

        protected long ApplicationId { get; set; }

        private long SubmissionId { get; set; }

        private long LeafId { get; set; }

        public override string Name
        {
            get
            {
                return "ReplaceLeafCommandService";
            }
        }

        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);

            // Missing IDs default to 0. An unparsable leaf ID leaves LeafId at 0 instead of
            // throwing, while the first two IDs throw on bad text.
            this.ApplicationId = parameters.Length > 0 ? Convert.ToInt64(parameters[0]) : 0;
            this.SubmissionId = parameters.Length > 1 ? Convert.ToInt64(parameters[1]) : 0;
            if(parameters.Length > 2) {
                var leafId = 0L;
                long.TryParse(parameters[2], out leafId);
                this.LeafId = leafId;
            }
		}

        public override async Task<bool> IsVisible()
        {
            // A missing setting gives false, because Convert.ToBoolean(null) returns false. Text
            // that is not a boolean throws.
            var isVisible = Convert.ToBoolean(ConfigurationManager.AppSettings["ReplaceLeafFile.Visible"]);
            return await Task.FromResult(isVisible);
        }

        public override async Task<bool> HasPrivilege()
        {
            // Both business objects are disposed when the check returns.
            using (var applicationLogic = this.GetApplication.Invoke())
            {
                //application
                var application = await applicationLogic.GetApplication(this.ApplicationId, true, null, false, false, false);
                if (application == null)
                {
                    return await Task.FromResult(false);
                }

                //submission
                var submission = (application.Submissions as VELTATIA.TRS.Common.Core.Logic.SubmissionCollection)?.GetSubmission(this.SubmissionId);
                if (submission == null)
                {
                    return await Task.FromResult(false);
                }

                //selected node
                using (var explorerLogic = this.ApplicationExplorer.Invoke())
                {
                    // The resolved node is kept in SelectedNode as a side effect of this check.
                    this.SelectedNode = explorerLogic.GetEctdNode(this.ApplicationId, this.SubmissionId, this.LeafId, false);
                    if (SelectedNode == null)
                    {
                        return await Task.FromResult(false);
                    }

                    var leaf = SelectedNode.LeafObject;

                    // A node with no leaf object, or a leaf with no DMS rendition, denies the
                    // command.
                    if(leaf?.DmsRendition == null)
                    {
                        return await Task.FromResult(false);
                    }

                    // The lock is checked on the leaf's parent folder, not on the leaf itself.
                    if (this.LockSectionBusiness.IsSectionLockedByAnotherUser(new List<long>() { leaf.ParentFolder.ID }))
                    {
                        return await Task.FromResult(false);
                    }

                    // Replacing requires the node to pass the same check used for removal, with
                    // both flags false.
                    return await Task.FromResult(this.GetFrameworkCommon.Invoke().IsNodeValidToRemove(submission, SelectedNode, false, false));
                }
            }
        }

        public override async Task<bool> Run()
        {
            return await Task.FromResult(true);
        }
        public override void Dispose()
        {
            base.Dispose();
            this.GetApplication = null;
            this.ApplicationExplorer = null;
            this.GetFrameworkCommon = null;
        }

    }
}

using System;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Decides whether the selected node may be renamed, with different rules for leaves and
    /// folders.
    /// </summary>
    public class RenameCommand : BaseCommand
    {
        private SubmissionStatus _submissionStatusBusiness;

        [Dependency]
        public Lazy<Application> GetApplication { get; set; }

        [Dependency]
        public Func<ApplicationExplorer> GetExplorer { get; set; }

        [Dependency]
        public Lazy<AutoRename> GetAutoRename { get; set; }

        [Dependency]
        public Func<SubmissionStatus> GetSubmissionStatusBusiness { get; set; }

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

        protected long NodeKey { get; set; }

        public override string Name { get; } = "RenameCommandService";

        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);

            // Missing IDs default to 0, which HasPrivilege rejects. Non-numeric text makes
            // Convert.ToInt64 throw.
            this.ApplicationKey = parameters.Length > 0 ? Convert.ToInt64(parameters[0]) : 0;
            this.SubmissionKey = parameters.Length > 1 ? Convert.ToInt64(parameters[1]) : 0;
            this.NodeKey = parameters.Length > 2 ? Convert.ToInt64(parameters[2]) : 0;
        }

        public override async Task<bool> HasPrivilege()
        {
            bool isEnabled = false;

            //validate property settings
            if (this.ApplicationKey <= 0 || this.SubmissionKey <= 0 || this.NodeKey <= 0)
            {
                return await Task.FromResult(isEnabled);
            }

            var application = await this.GetApplication.Value.GetApplication(this.ApplicationKey, true, null, false, false, false);
            if (application == null)
            {
                return await Task.FromResult(false);
            }

            var node = this.GetExplorer.Invoke().GetEctdNode(this.ApplicationKey, this.SubmissionKey, this.NodeKey, false);
            if (node == null)
            {
                return await Task.FromResult(false);
            }
            // A section locked for edit by another user blocks renaming.
            if (this.SubmissionStatusBusiness.IsSectionLockedEditByAnotherUser(node))
            {
                return false;
            }

            // A node without a parent cannot be renamed. The leaf check needs the parent folder's
            // ID.
            if (node == null || node.ParentNode == null)
            {
                return await Task.FromResult(isEnabled);
            }

            // Leaves are checked with their parent folder ID. Folders are checked on their own ID
            // only.
            if (node.IsLeaf)
            {
                isEnabled = this.GetAutoRename.Value.IsEnabledForLeaf(application, this.SubmissionKey, this.NodeKey, node.ParentNode.ID);
            }
            else
            {
                isEnabled = this.GetAutoRename.Value.IsEnabledForFolder(application, this.SubmissionKey, this.NodeKey);
            }

            return await Task.FromResult(isEnabled);
        }

        /// <summary>
        /// Run does nothing and always reports false.
        /// </summary>
        public override Task<bool> Run()
		{
			return Task.FromResult(false);
		}

        public override void Dispose()
        {
            // The lazy holders are cleared after base disposal.
            base.Dispose();
            this.GetApplication = null;
            this.GetAutoRename = null;
        }
    }
}

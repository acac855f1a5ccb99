using log4net;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Decides whether the selected node's title may be changed, honouring edit locks held by other
    /// users.
    /// </summary>
    public class RetitleCommand : BaseCommand
    {
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private SubmissionStatus _submissionStatusBusiness;

		[Dependency]
		public Lazy<Application> GetApplication { get; set; }

		[Dependency]
		public Func<ApplicationExplorer> GetExplorer { get; set; }

		[Dependency]
		public Lazy<AutoTitle> GetAutoTitle { get; set; }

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

        public override string Name { get; } = "TitleCommandService";

        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);

            // Missing IDs default to 0. Keys are not checked for being positive here, so the
            // lookups below decide. Non-numeric text makes Convert.ToInt64 throw.
            this.ApplicationKey = parameters.Length > 0 ? Convert.ToInt64(parameters[0]) : 0;
            this.SubmissionKey = parameters.Length > 1 ? Convert.ToInt64(parameters[1]) : 0;
            this.NodeKey = parameters.Length > 2 ? Convert.ToInt64(parameters[2]) : 0;
        }

        public override async Task<bool> HasPrivilege()
        {
			try
			{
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
                // A section locked for edit by another user blocks retitling.
                if (this.SubmissionStatusBusiness.IsSectionLockedEditByAnotherUser(node))
                {
                    return false;
                }
                // The final decision comes from AutoTitle, given the application, the submission
                // key and the node.
                return await Task.FromResult(GetAutoTitle.Value.HasPrivilege(application, this.SubmissionKey, node));
			}
			catch(Exception ex)
			{
				// Any failure is logged and denies the command.
				Log.Error("Failed to check enability of " + this.Name + " command.", ex);
				return await Task.FromResult(false);
			}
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
            base.Dispose();
            this.GetApplication = null;
            this.GetAutoTitle = null;
        }
    }
}

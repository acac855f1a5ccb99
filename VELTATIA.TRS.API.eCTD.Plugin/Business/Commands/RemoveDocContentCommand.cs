/*
 * Checks whether the document-content nodes selected in a submission may be removed. Initialize
 * parses the application, submission and node IDs from string parameters. HasPrivilege then loads
 * the application, finds the submission by ID, resolves each node ID through the explorer, and
 * passes the resolved nodes to EctdFrameworkCommon for the removal decision. Any exception is
 * logged, and in HasPrivilege it also denies. Run does nothing and reports true, so the command's
 * outcome rests on HasPrivilege. Dispose clears the injected dependencies after base disposal.
 */
using GARVANEX.License.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Base;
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
    /// Decides whether the selected document-content nodes may be removed from a submission.
    /// </summary>
    public class RemoveDocContentCommand : BaseCommand, ICommand
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency("eCTDXPress")]
        public Func<ILicense> License { get; set; }

        /// <summary>
        /// Lazy holders create their service on first Value access and reuse it on later calls.
        /// </summary>
        [Dependency]
        public Lazy<Application> GetApplicationFunc { get; set; }

        [Dependency]
        public Lazy<EctdFrameworkCommon> GetFrameworkCommon { get; set; }

        /// <summary>
        /// This factory is invoked once per node ID, so each node lookup asks it for an explorer.
        /// </summary>
        [Dependency]
        public Func<ApplicationExplorer> GetApplicationExplorer { get; set; }

        protected long ApplicationId { get; set; }

        private long SubmissionId { get; set; }

        private List<long> SelectedNodeIds { get; set; }

        public override string Name
        {
            get
            {
                return "RemoveDocContentCommandService";
            }
        }

        /// <summary>
        /// Parameter layout: [0] application ID, [1] submission ID, [2..] node IDs. Non-numeric
        /// node IDs are skipped. A bad application or submission ID is logged, and SelectedNodeIds
        /// then stays null.
        /// </summary>
        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);

            try
            {
                // Convert.ToInt64 on a null string returns 0, while non-numeric text throws a
                // FormatException that the catch below logs.
                this.ApplicationId = parameters.Length > 0 ? Convert.ToInt64(parameters[0]) : 0;
                this.SubmissionId = parameters.Length > 1 ? Convert.ToInt64(parameters[1]) : 0;
                this.SelectedNodeIds = new List<long>(parameters.Length);
                // Node IDs start at index 2. For example, {"10","20","5","x","7"} gives
                // SelectedNodeIds {5, 7}, and "x" is dropped.
                for (int i = 2; i < parameters.Length; i++)
                {
                    long l = 0;
                    if (long.TryParse(parameters[i], out l))
                    {
                        this.SelectedNodeIds.Add(l);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        public override async Task<bool> Run()
        {
            return await Task.FromResult(true);
        }

        public override async Task<bool> HasPrivilege()
        {
            try
            {
                // No node IDs means deny, and that includes a list never built because Initialize
                // failed.
                if (SelectedNodeIds == null || SelectedNodeIds.Count() <= 0)
                {
                    return await Task.FromResult(false);
                }

                //application
                var application = await GetApplicationFunc.Value.GetApplication(ApplicationId, true, null, false, false, false);
                if (application == null)
                {
                    return await Task.FromResult(false);
                }

                //submission
                var submission = application.Submissions.Cast<ISubmission>().FirstOrDefault(x => x.ID == SubmissionId);
                // A submission ID not found among the application's submissions, including the
                // default 0, denies the command.
                if (submission == null)
                {
                    return await Task.FromResult(false);
                }

                //nodes
                List<EctdTreeNode> list = new List<EctdTreeNode>();
                // Nodes that cannot be resolved are dropped. For example, IDs {5, 7} with 7
                // unknown pass only node 5 to the removal check.
                foreach (var id in SelectedNodeIds)
                {
                    var node = GetApplicationExplorer.Invoke().GetEctdStudyNode(ApplicationId, SubmissionId, id);
                    if (node != null)
                    {
                        list.Add(node);
                    }
                }
                // If no ID resolves, an empty list is passed, and the answer then depends only on
                // AreDocContentsValidToRemove.
                return await Task.FromResult(GetFrameworkCommon.Value.AreDocContentsValidToRemove(submission, list));
            }
            catch (Exception ex)
            {
                // This also covers calls made after Dispose, where the cleared dependencies throw
                // and the result is false.
                Log.Error(ex);
                return await Task.FromResult(false);
            }
        }

        /// <summary>
        /// Always visible.
        /// </summary>
        public override async Task<bool> IsVisible()
        {
            try
            {
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return await Task.FromResult(true);
        }

        public override void Dispose()
        {
            // Base disposal runs first, and the four dependency properties are set to null
            // afterwards.
            base.Dispose();
            GetApplicationFunc = null;
            GetApplicationExplorer = null;
            GetFrameworkCommon = null;
            License = null;
        }
    }
}

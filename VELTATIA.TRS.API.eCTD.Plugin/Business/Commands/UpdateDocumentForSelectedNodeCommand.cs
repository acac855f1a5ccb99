/*
 * Grants a document-update command for a selected node by combining the submission-wide UPDATE
 * right with a per-module right chosen by the node's folder. Initialize reads the application,
 * submission and node ids by position. HasPrivilege loads a simple application, finds the
 * submission, resolves the explorer node and its folder, and then checks privileges. A missing
 * submission, node or folder gives false, while exceptions inside the try are logged and rethrown.
 */
using System;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.eCTD.Framework.Logic;
using log4net;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    public class UpdateDocumentForSelectedNodeCommand : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Dependency_Inject
        [global::Unity.Dependency] public Func<Application> GetApplicationFunc { get; set; }
        [global::Unity.Dependency] public Func<ApplicationExplorer> GetApplicationExplorerFunc { get; set; }
        [global::Unity.Dependency] public Func<Application> GetApplication { get; set; }
        [global::Unity.Dependency] public Func<IEctdApplication> GetEctdApplicationService { get; set; }
        protected long ApplicationId { get; set; }
        private long SubmissionId { get; set; }
        private long NodeID { get; set; }
        #endregion
        public override string Name => "UpdateDocumentForSelectedNodeCommandService";

        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);
            ApplicationId = parameters.Length != 0 ? Convert.ToInt64(parameters[0]) : 0;
            SubmissionId = parameters.Length > 1 ? Convert.ToInt64(parameters[1]) : 0;
            // Missing positions default to 0. For example, {"4","8"} gives NodeID 0, which is then
            // passed to GetEctdNode.
            NodeID = parameters.Length > 2 ? Convert.ToInt64(parameters[2]) : 0;
        }

        public override async Task<bool> HasPrivilege()
        {
            // Both factories are resolved before the try block. The first result is discarded, and
            // a failure in either call propagates without being logged by the catch below.
            GetApplicationFunc();
            var applicationExplorer = GetApplicationExplorerFunc();
            try
            {
                // If the service is not an EctdApplication, the as-cast yields null and
                // LoadSimpleApp throws into the catch, which logs and rethrows.
                var application = GetEctdApplicationService() as VELTATIA.TRS.eCTD.Region.Core.Base.Logic.EctdApplication;
                var ectdApp = application.LoadSimpleApp(ApplicationId, false);

                var submission = ectdApp.Submissions.Cast<ISubmission>()
                    .FirstOrDefault(x => x.ID == SubmissionId);

                if (submission == null)
                {
                    return await Task.FromResult(false);
                }
                // The node is looked up by NodeID, which is 0 when fewer than three parameters
                // were given.
                var selectedNode = applicationExplorer.GetEctdNode(ApplicationId, SubmissionId, NodeID, false);
                if (selectedNode == null)
                {
                    // Only this refusal is logged. The other false results below are silent.
                    Log.Error("UpdateDocumentForSelectedNodeCommand cannot get selected node.");
                    return false;
                }
                // Only nodes whose Tag is an IFolderObject qualify. Any other tag refuses.
                var folderObjects = selectedNode.Tag as IFolderObject;
                if (folderObjects == null)
                {
                    return false;
                }

                // Because of the cast to the concrete Privileges type, any other implementation is
                // treated like having no privileges.
                var submissionPrivileges = submission.Privileges as Privileges;
                
                if (submissionPrivileges == null || !submissionPrivileges.GetPrivilege(AccessPrivileges.UPDATE))
                {
                    return await Task.FromResult(false);
                }
                
                // The folder's module picks the second right that is required. For example, a
                // folder in M3 needs both UPDATE and UPDATE3.
                switch (folderObjects.Module)
                {
                    case Modules.M1:
                        return await Task.FromResult(submissionPrivileges.GetPrivilege(AccessPrivileges.UPDATE1));
                    case Modules.M2:
                        return await Task.FromResult(submissionPrivileges.GetPrivilege(AccessPrivileges.UPDATE2));
                    case Modules.M3:
                        return await Task.FromResult(submissionPrivileges.GetPrivilege(AccessPrivileges.UPDATE3));
                    case Modules.M4:
                        return await Task.FromResult(submissionPrivileges.GetPrivilege(AccessPrivileges.UPDATE4));
                    case Modules.M5:
                        return await Task.FromResult(submissionPrivileges.GetPrivilege(AccessPrivileges.UPDATE5));
                }
                // A module outside M1 to M5 needs only the general UPDATE right checked above.
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Log.Error("UpdateDocumentCommandService", ex);

                throw ex;
            }

        }

        public override async Task<bool> Run()
        {
            return await Task.FromResult(true);
        }
    }
}

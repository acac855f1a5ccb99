/*
 * Enables a command on a folder node only when the user may add documents to the submission and
 * the folder already holds documents in some version. HasPrivilege first locates the node through
 * the application explorer, using the IDs parsed by Initialize. It then checks the submission's
 * privileges, rejects leaves and non-lifecycle folders, and finally scans the folder's versions.
 * Run always returns true, and Dispose clears the explorer factory after base cleanup.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using log4net;
using System.Reflection;
using VELTATIA.TRS.eCTD.ICH.Base.Logic;
using Unity;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;

public class ChkDocVersionAndRenditionInFolderCommand : BaseCommand
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    [Dependency] public Func<ApplicationExplorer> GetApplicationExplorerFunc { get; set; }

    [Dependency] public Func<Application> GetApplication { get; set; }

    [Dependency] public Func<IEctdApplication> GetEctdApplicationService { get; set; }


    protected long ApplicationId { get; set; } = 0;
    private long SubmissionId { get; set; } = 0;
    private long NodeID { get; set; } = 0;

    public override string Name { get; } = "ChkDocVersionAndRenditionInFolderCommandService";

    public override void Initialize(string[] parameters)
    {
        base.Initialize(parameters);
        // Uses the same positional parsing as the document-level check: missing entries become 0
        // and non-numeric ones throw.
        ApplicationId = parameters.Length > 0 ? Convert.ToInt64(parameters[0]) : 0;
        SubmissionId = parameters.Length > 1 ? Convert.ToInt64(parameters[1]) : 0;
        NodeID = parameters.Length > 2 ? Convert.ToInt64(parameters[2]) : 0;
    }


    public override async Task<bool> HasPrivilege()
    {
        var explorer = GetApplicationExplorerFunc();
        try
        {
            // A null node is logged as an error and denied before any application is loaded.
            var selectedNode = explorer.GetEctdNode(ApplicationId, SubmissionId, NodeID);
            if (selectedNode == null)
            {
                Log.Error($"{nameof(ChkDocVersionAndRenditionInFolderCommand)}: selectedNode is NULL");
                return await Task.FromResult(false);
            }

            // A null application throws on Submissions; that exception is logged and rethrown.
            var application = (GetEctdApplicationService() as EctdApplication).LoadSimpleApp(ApplicationId);
            var currentSubmission = application.Submissions.Cast<ISubmission>()
                .FirstOrDefault(x => x.ID == SubmissionId);

            if (currentSubmission == null)
                return await Task.FromResult(false);

            var privileges = currentSubmission.Privileges;
            
            if (privileges == null ||
                !privileges.GetPrivilege(AccessPrivileges.DocumentsAddPrivilege))
                return false;

            // Only folders qualify, so a leaf node is denied even when the add privilege is
            // present.
            if (selectedNode.IsLeaf)
                return await Task.FromResult(false);

            if (selectedNode.Tag is not ILifeCycleFolder lifeCycleFolder)
                return await Task.FromResult(false);

            // Returns true at the first version that holds at least one leaf. For example,
            // versions with 0 and 3 leaves give true, while all-empty versions fall through to
            // false.
            foreach (var version in lifeCycleFolder.FolderVersions)
                if (((IFolderObject)version).Leaves.Count > 0)
                    return await Task.FromResult(true);
        }
        catch (Exception ex)
        {
            Log.Error($"{nameof(ChkDocVersionAndRenditionInFolderCommand)}", ex);
            throw;
        }
        finally
        {
            // Clears only the local reference; the injected factory is kept until Dispose.
            explorer = null;
        }

        return await Task.FromResult(false);
    }

    public override async Task<bool> Run()
    {
        return await Task.FromResult(true);
    }

    public override void Dispose()
    {
        base.Dispose();
        GetApplicationExplorerFunc = null;
    }
}

/*
 * Decides whether the current user may add documents to one submission. Initialize reads the
 * application, submission and node IDs from positional string parameters. HasPrivilege then loads
 * the application, finds the submission and checks its DocumentsAddPrivilege. Run always returns
 * true, so the privilege check is what actually gates the command.
 */
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using log4net;
using System.Reflection;
using VELTATIA.TRS.Common.Core.Interface;
using Unity;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;

public class ChkDocVersionAndRenditionCommand : BaseCommand
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    [Dependency]
    public Func<ApplicationExplorer> GetApplicationExplorerFunc { get; set; }
    private IServiceHelper _serviceHelper;
    [Dependency]
    protected Func<IServiceHelper> ServiceHelperFunc { get; set; }

    /// <summary>
    /// Resolved on first access and then cached; a null factory leaves it null, and the next access
    /// tries again.
    /// </summary>
    public IServiceHelper ServiceHelper => _serviceHelper ??= ServiceHelperFunc?.Invoke();

    [Dependency]
    public Func<IEctdApplication> GetEctdApplicationService { get; set; }
    protected long ApplicationId { get; set; } = 0;
    private long SubmissionId { get; set; } = 0;
    private long NodeID { get; set; } = 0;

    public override string Name { get; } = "ChkDocVersionAndRenditionCommandService";

    public override void Initialize(string[] parameters)
    {
        base.Initialize(parameters);
        // Missing positions default to 0, and a non-numeric value makes Convert.ToInt64 throw. For
        // example, ["5","9"] gives application 5, submission 9 and node 0.
        ApplicationId = parameters.Length > 0 ? Convert.ToInt64(parameters[0]) : 0;
        SubmissionId = parameters.Length > 1 ? Convert.ToInt64(parameters[1]) : 0;
        NodeID = parameters.Length > 2 ? Convert.ToInt64(parameters[2]) : 0;
    }

    public override async Task<bool> HasPrivilege()
    {
        try
        {
            // If the injected service is not an EctdApplication, the cast yields null and the call
            // throws; the exception is logged and rethrown below.
            var application = (GetEctdApplicationService() as EctdApplication).LoadSimpleApp(ApplicationId);
            if (application == null) return await Task.FromResult(false);

            var currentSubmission = application.Submissions.Cast<ISubmission>().FirstOrDefault(x => x.ID == SubmissionId);
            if (currentSubmission == null) return await Task.FromResult(false);
            // Denies access when the submission's privileges are not a Privileges object or lack
            // the add-documents right.
            if (currentSubmission.Privileges is not Privileges privilege ||
                !privilege.GetPrivilege(AccessPrivileges.DocumentsAddPrivilege))
                return await Task.FromResult(false);
        }
        catch (Exception ex)
        {
            Log.Error($"{nameof(ChkDocVersionAndRenditionCommand)}", ex);
            // Unlike a plain denial, an exception is logged and rethrown, so callers see the
            // failure.
            throw;
        }
        return true;
    }

    public async override Task<bool> Run()
    {
        return await Task.FromResult(true);
    }
}

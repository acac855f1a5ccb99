/*
 * Gates the compile wizard. Initialize reads the application and submission IDs from positional
 * parameters, and HasPrivilege loads the application, looks up the submission and defers to
 * HasCompilePrivilege. Non-primary members of a group submission are always refused, and Run
 * always reports false.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using log4net;
using System.Reflection;
using Unity;
using System;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;

public partial class CompileWizardCommand : BaseCommand
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
    public override string Name { get; } = "CompileCommandService";

    /// <summary>
    /// Application Id
    /// </summary>
    public long ApplicationId { get; set; } = 0;

    /// <summary>
    /// Submission Id
    /// </summary>
    public long SubmissionId { get; set; } = 0;

    /// <summary>
    /// Lazy, so the application service is resolved on the first privilege check and reused after
    /// that.
    /// </summary>
    [Dependency]
    public Lazy<Application> GetApplication { get; set; }

    public override void Initialize(string[] parameters)
    {
        base.Initialize(parameters);
        // Missing entries default to 0; for example, ["7"] gives application 7 and submission 0.
        ApplicationId = parameters.Length > 0 ? Convert.ToInt64(parameters[0]) : 0;
        SubmissionId = parameters.Length > 1 ? Convert.ToInt64(parameters[1]) : 0;
    }

    public override Task<bool> Run()
    {
        return Task.FromResult(false);
    }

    public async override Task<bool> HasPrivilege()
    {
        try
        {
            var application = await GetApplication.Value.GetApplication(ApplicationId);
            // If Submissions is not a SubmissionCollection, the as-cast yields null and this line
            // throws, which the catch turns into false.
            var currentSubmission = (application.Submissions as SubmissionCollection).GetSubmission(SubmissionId);
            // A group submission that is not the primary one is refused here. A null submission
            // skips this test and is passed on as null.
            if (currentSubmission is not null && 
                currentSubmission.IsBelongToGroupSubmission && 
                currentSubmission.IsNonPrimarySubmission())
                return false;

            return HasCompilePrivilege(currentSubmission);
        }
        catch (Exception ex)
        {
            Log.Error($"Failed to check privilege of current user per creating job of compile wizard.", ex);
            return await Task.FromResult(false);
        }
    }

    public override void Dispose()
    {
        base.Dispose();
    }
}

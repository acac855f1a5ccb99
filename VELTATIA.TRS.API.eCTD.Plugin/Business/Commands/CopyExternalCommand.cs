/*
 * Checks copying for references to files across applications. Initialize and HasPrivilege work
 * like the plain copy command. IsVisible also shows the command only when the submission's region
 * configuration turns on the "EnableReferenceFilesAcrossApplications" setting. Run always
 * succeeds.
 */
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Logic;
using log4net;
using System.Reflection;
using Unity;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;

public class CopyExternalCommand : BaseCommand
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Allow access to the clipboard business.
    /// </summary>
    [Dependency]
    public Func<Clipboard> ClipboardBusiness { get; set; }

    [Dependency]
    public Lazy<Application> GetApplication { get; set; }

    public override string Name => "CopyExternalCommandService";

    protected long ApplicationKey { get; set; }
    protected string SubmissionNumber { get; set; }
    protected string SelectedLeaves { get; set; }
    protected long[] LeafIds { get; set; }
    public override void Initialize(string[] parameters)
    {
        base.Initialize(parameters);
        ApplicationKey = Parameters.Length > 0 ? Convert.ToInt64(Parameters[0]) : 0;
        SubmissionNumber = Parameters.Length > 1 ? Parameters[1] : string.Empty;
        if (parameters.Length > 2)
        {
            // Non-numeric leaf entries are dropped instead of failing Initialize; for example,
            // ["4","2","10","x","11"] yields leaves 10 and 11.
            LeafIds = parameters.Skip(2).Where(id => long.TryParse(id, out _)).Select(l => Convert.ToInt64(l)).ToArray();
        }
    }

    public override async Task<bool> HasPrivilege()
    {
        try
        {
            // The null-conditional turns a missing leaf list into a null node list, which the next
            // check denies.
            var nodes = LeafIds?.Select(l => new EctdNodeDataObject
            {
                ApplicationKey = ApplicationKey,
                SubmissionKey = Convert.ToInt64(SubmissionNumber),
                LeafId = l
            }).ToList();
            if(nodes == null || nodes.Count < 1)
            {
                return await Task.FromResult(false);
            }
            return await ClipboardBusiness().IsEnabledCopy(Convert.ToInt64(ApplicationKey), Convert.ToInt64(SubmissionNumber), nodes);
        }
        catch (Exception ex)
        {
            Log.Error("HasPrivilege throws exception", ex);
            return await Task.FromResult(false);
        }
    }

    public override async Task<bool> IsVisible()
    {
        // IsVisible has no try/catch, so a failing load or a non-numeric submission number
        // propagates to the caller.
        var app = await GetApplication.Value.GetApplication(ApplicationKey);
        if (app == null)
        {
            return await Task.FromResult(false);
        }

        // A Submissions value that is not a SubmissionCollection yields null here, and the command
        // is hidden.
        var submission = (app.Submissions as SubmissionCollection)?.GetSubmission(Convert.ToInt64(SubmissionNumber));
        if(submission == null)
        {
            return await Task.FromResult(false);
        }

        // Any null along the configuration chain, or a value that does not parse as a boolean,
        // hides the command. "True" and "false" parse, while "yes" does not.
        if (!bool.TryParse(submission.RegionConfiguration?.AppSettings?.Settings["EnableReferenceFilesAcrossApplications"]?.Value, out bool isVisible))
        {
            isVisible = false;
        }

        return await Task.FromResult(isVisible);
    }
    public override Task<bool> Run()
    {
        return Task.FromResult(true);
    }
}

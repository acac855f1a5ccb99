/*
 * Groups the current submission, an optional metadata service, a mapping name and the application
 * and submission IDs so they can be passed as one object. The IDs start at zero.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.ICH.Base.Interface.Services;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models;

public class InfApp
{
    public ISubmission CurrenSubmission { get; set; } = null;

    public IMetaDataService? MetaDataService { get; set; } = null!;

    public string MappingName { get; set; }
    public long ApplicationId { get; set; } = 0;
    public long SubmissionId { get; set; } = 0;
}

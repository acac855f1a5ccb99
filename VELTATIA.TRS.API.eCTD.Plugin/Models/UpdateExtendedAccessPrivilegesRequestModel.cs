#region

using System.ComponentModel.DataAnnotations;
using VELTATIA.TRS.Common.Core.Interface.Models;
using VELTATIA.TRS.Common.Security.Interface;

#endregion

namespace VELTATIA.TRS.API.eCTD.Plugin.Models;

/// <summary>
/// Changes extended privileges on an application or submission for the principal given by
/// SecurityType and SecurityKey. There are no validation attributes, so zero ids and a null Data
/// pass binding.
/// </summary>
public class UpdateExtendedAccessPrivilegesRequestModel
{
    /// <summary>
    ///     Application Id
    /// </summary>
    public long ApplicationId { get; set; }

    /// <summary>
    ///     Submission Id
    /// </summary>
    public long SubmissionId { get; set; }

    /// <summary>
    ///     SecurityType
    /// </summary>
    public UserGroupType SecurityType { get; set; }

    /// <summary>
    ///     Security Key
    /// </summary>
    public string SecurityKey { get; set; }

    /// <summary>
    /// Extended Access Privileges Model
    /// </summary>
    public ExtendedAccessPrivilegesModel Data { get; set; }

}

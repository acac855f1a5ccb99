/*
 * Names the eCTD authorization policies and defines three of them, each pairing one requirement
 * with the handler that evaluates it. Each policy class fills its Requirements list in the
 * constructor. It exposes its name through Policy and a handler through Handler, both members of
 * IPolicy.
 */
using VELTATIA.TRS.API.eCTD.Plugin.AuthorizationPolicies.Handlers;
using VELTATIA.TRS.API.eCTD.Plugin.AuthorizationPolicies.Requirements;
using VELTATIA.TRS.API.Package;
using Microsoft.AspNetCore.Authorization;
using System.Collections.Generic;
using System.Composition;

namespace VELTATIA.TRS.API.eCTD.Plugin.AuthorizationPolicies.Policies
{
    /// <summary>
    /// Each name equals its own constant's identifier. Only three of them are used by the policy
    /// classes below.
    /// </summary>
    public class PolicyNames
    {
        public const string EctdAdminPrivileges = "EctdAdminPrivileges";
        public const string EctdCommentPrivileges = "EctdCommentPrivileges";
        public const string EctdCompilePrivileges = "EctdCompilePrivileges";
        public const string EctdICHMetadaPrivileges = "EctdICHMetadaPrivileges";
        public const string EctdModulePrivileges = "EctdModulePrivileges";
        public const string EctdNodeStatusPrivileges = "EctdNodeStatusPrivileges";
        public const string EctdNodeFinalizePrivileges = "EctdNodeFinalizePrivileges";
        public const string EctdRegionalMetadataPrivileges = "EctdRegionalMetadataPrivileges";
        public const string EctdElnerenPrivileges = "EctdElnerenPrivileges";
        public const string EctdSubmissionPrivileges = "EctdSubmissionPrivileges";
    }
    public class RegionalMetadataPrivilegesPolicy : EctdPolicy, IPolicy
    {
        public RegionalMetadataPrivilegesPolicy()
        {
            // Each policy carries exactly one requirement, so it succeeds only when that
            // requirement's handler succeeds.
            Requirements = new List<IAuthorizationRequirement> { new RegionalMetadataPrivilegesRequirement() };
        }
        public string Policy => PolicyNames.EctdRegionalMetadataPrivileges;
        /// <summary>
        /// Every read of Handler creates a new handler instance, and the same applies to the other
        /// two policies.
        /// </summary>
        public IAuthorizationHandler Handler => new RegionalMetadataPrivilegesHandler();
    }
    public class ElnerenPrivilegesPolicy : EctdPolicy, IPolicy
    {
        public ElnerenPrivilegesPolicy()
        {
            Requirements = new List<IAuthorizationRequirement> { new ElnerenPrivilegesRequirement() };
        }
        public string Policy => PolicyNames.EctdElnerenPrivileges;
        public IAuthorizationHandler Handler => new ElnerenPrivilegesHandler();
    }
    public class SubmissionPrivilegePolicy : EctdPolicy, IPolicy
    {
        public SubmissionPrivilegePolicy()
        {
            Requirements = new List<IAuthorizationRequirement> { new SubmissionPrivilegesRequirement() };
        }
        public string Policy => PolicyNames.EctdSubmissionPrivileges;
        public IAuthorizationHandler Handler => new SubmissionPrivilegesHandler();
    }
}

/*
 * Describes a named authorization policy, its requirement list, and the handler that checks them.
 */
using Microsoft.AspNetCore.Authorization;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Package
{
    public interface IPolicy
    {
        string Policy { get; }
        IList<IAuthorizationRequirement> Requirements { get; }
        IAuthorizationHandler Handler { get; }
    }
}

/*
 * Declares the eCTD authorization policies. Each one pairs a fixed policy name string with a
 * one-item requirement list and a matching handler type. Every policy class gets its shared
 * Requirements list from EctdPolicy and implements IPolicy for the name and the handler. A new
 * policy follows the same pattern: add a requirement type, build the list in the constructor, and
 * return the name and a handler.
 */
using System.Collections.Generic;
using VELTATIA.TRS.API.Package;
using VELTATIA.TRS.API.eCTD.Plugin.AuthorizationPolicies.Handlers;
using VELTATIA.TRS.API.eCTD.Plugin.AuthorizationPolicies.Requirements;
using Microsoft.AspNetCore.Authorization;

namespace VELTATIA.TRS.API.eCTD.Plugin.AuthorizationPolicies.Policies
{
  public class AdminPrivilegesPolicy : EctdPolicy, IPolicy
  {

    public AdminPrivilegesPolicy()
    {
      // The list holds exactly one requirement, and that requirement's type says which privilege
      // is checked. The requirement carries no data of its own.
      this.Requirements = new List<IAuthorizationRequirement>()
      {
        new AdminPrivilegesRequirement()
      };
    }

    public string Policy => "EctdAdminPrivileges";

    /// <summary>
    /// The expression body builds a new handler on each read, so callers get a separate instance
    /// every time.
    /// </summary>
    public IAuthorizationHandler Handler => new AdminPrivilegesHandler();
  }

  public class CommentPrivilegesPolicy : EctdPolicy, IPolicy
  {

    public CommentPrivilegesPolicy()
    {
      this.Requirements = new List<IAuthorizationRequirement>()
      {
        new CommentPrivilegesRequirement()
      };
    }

    public string Policy => "EctdCommentPrivileges";

    public IAuthorizationHandler Handler => new CommentPrivilegesHandler();
  }

  public class CompilePrivilegesPolicy : EctdPolicy, IPolicy
  {

    public CompilePrivilegesPolicy()
    {
      this.Requirements = new List<IAuthorizationRequirement>()
      {
        new CompilePrivilegesRequirement()
      };
    }

    public string Policy => "EctdCompilePrivileges";

    public IAuthorizationHandler Handler => new CompilePrivilegesHandler();
  }

  /// <summary>
  /// Holds only the requirement list. The property is settable so each derived constructor can
  /// replace it, and it stays null until one does.
  /// </summary>
  public abstract class EctdPolicy
  {
    public IList<IAuthorizationRequirement> Requirements { get; set; }
  }

  public class ICHMetadataPrivilegesPolicy : EctdPolicy, IPolicy
  {

    public ICHMetadataPrivilegesPolicy()
    {
      this.Requirements = new List<IAuthorizationRequirement>()
      {
        new ICHMetadataPrivilegesRequirement()
      };
    }

    /// <summary>
    /// The name is returned exactly as spelled here, so any reference to this policy by name must
    /// use the same spelling.
    /// </summary>
    public string Policy => "EctdICHMetadaPrivileges";

    public IAuthorizationHandler Handler => new ICHMetadataPrivilegesHandler();
  }

  public class ModulePrivilegePolicy : EctdPolicy, IPolicy
  {

    public ModulePrivilegePolicy()
    {
      this.Requirements = new List<IAuthorizationRequirement>()
      {
        new ModulePrivilegesRequirement()
      };
    }

    public string Policy => "EctdModulePrivileges";

    public IAuthorizationHandler Handler => new ModulePrivilegesHandler();
  }

  public class NodeFinalizePrivilegesPolicy : EctdPolicy, IPolicy
  {

    public NodeFinalizePrivilegesPolicy()
    {
      this.Requirements = new List<IAuthorizationRequirement>()
      {
        new NodeFinalizePrivilegesRequirement()
      };
    }

    public string Policy => "EctdNodeFinalizePrivileges";

    public IAuthorizationHandler Handler => new NodeFinalizePrivilegesHandler();
  }

  public class NodeStatusPrivilegesPolicy : EctdPolicy, IPolicy
  {

    public NodeStatusPrivilegesPolicy()
    {
      this.Requirements = new List<IAuthorizationRequirement>()
      {
        new NodeStatusPrivilegesRequirement()
      };
    }

    public string Policy => "EctdNodeStatusPrivileges";

    public IAuthorizationHandler Handler => new NodeStatusPrivilegesHandler();
  }
}

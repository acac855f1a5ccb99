/*
 * Defines the requirement types used by the eCTD authorization policies. Every one derives from
 * EctdRequirement and adds no members, so the types differ only by their class.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.AuthorizationPolicies.Requirements
{
  public class AdminPrivilegesRequirement : EctdRequirement
  {

  }

  public class CommentPrivilegesRequirement : EctdRequirement
  {

  }

  public class CompilePrivilegesRequirement : EctdRequirement
  {

  }

  public class EctdRequirement : Microsoft.AspNetCore.Authorization.IAuthorizationRequirement
  {
    /// <summary>
    /// Returns the name of the eCTD member of TrsProducts as a string. It is computed on each read
    /// and is the same for every derived requirement.
    /// </summary>
    public string Product => VELTATIA.TRS.Common.Data.Interface.Enums.TrsProducts.eCTD.ToString();
  }

  public class ICHMetadataPrivilegesRequirement : EctdRequirement
  {

  }

  public class LicensedRequirement : EctdRequirement
  {

  }

  public class ModulePrivilegesRequirement : EctdRequirement
  {

  }

  public class NodeFinalizePrivilegesRequirement : EctdRequirement
  {

  }

  public class NodeStatusPrivilegesRequirement : EctdRequirement
  {

  }

  public class RegionalMetadataPrivilegesRequirement : EctdRequirement
  {

  }

  public class ElnerenPrivilegesRequirement : EctdRequirement
  {

  }

  public class SubmissionPrivilegesRequirement : EctdRequirement
  {

  }
}

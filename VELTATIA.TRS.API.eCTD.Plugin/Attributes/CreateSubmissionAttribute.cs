/*
 * Takes the same resource type, privilege list and operator as its base under the same
 * EctdSubmissionPrivileges policy; only its distinct type sets it apart.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.API.eCTD.Plugin.Attributes
{
    public class CreateSubmissionAttribute : SubmissionPrivilegesAttribute
    {
        public CreateSubmissionAttribute(ResourceTypes resourceType, AccessPrivileges[] accessPrivileges, PrivilegesOperator privilegesOperator = PrivilegesOperator.OR)
            : base(resourceType, accessPrivileges, privilegesOperator)
        { }
    }
}

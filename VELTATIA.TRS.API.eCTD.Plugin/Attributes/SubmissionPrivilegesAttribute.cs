/*
 * Marks an action for the EctdSubmissionPrivileges policy with the resource type whose id the
 * handler reads, the privileges required, and how they combine, OR by default. Several may stack
 * on one action, and the handler requires every Application or Submission one to pass.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System;

namespace VELTATIA.TRS.API.eCTD.Plugin.Attributes
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class SubmissionPrivilegesAttribute : EctdAuthorizationAttribute
    {
        public AccessPrivileges[] Privileges { get; private set; }
        public PrivilegesOperator Operator { get; private set; }
        public ResourceTypes ResourceType { get; private set; }

        public SubmissionPrivilegesAttribute(ResourceTypes resourceType, AccessPrivileges[] accessPrivileges, PrivilegesOperator privilegesOperator = PrivilegesOperator.OR)
            : base("EctdSubmissionPrivileges")
        {
            this.Privileges = accessPrivileges;
            this.Operator = privilegesOperator;
            this.ResourceType = resourceType;
        }
    }
}

/*
 * Marks an action for the EctdNodeFinalizePrivileges policy and records which resource type the
 * request identifies, fixed when the attribute is applied.
 */
using System;

namespace VELTATIA.TRS.API.eCTD.Plugin.Attributes
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class NodeFinalizePrivilegesAttribute : EctdAuthorizationAttribute
    {
        public ResourceTypes ResourceType { get; private set; }

        public NodeFinalizePrivilegesAttribute(ResourceTypes resourceType) : base("EctdNodeFinalizePrivileges")
        {
            this.ResourceType = resourceType;
        }
    }
}

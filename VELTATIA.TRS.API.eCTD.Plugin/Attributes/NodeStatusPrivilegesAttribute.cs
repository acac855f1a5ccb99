/*
 * Marks an action for the EctdNodeStatusPrivileges policy and records which resource type the
 * request identifies, fixed when the attribute is applied to it.
 */
using System;

namespace VELTATIA.TRS.API.eCTD.Plugin.Attributes
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class NodeStatusPrivilegesAttribute : EctdAuthorizationAttribute
    {
        public ResourceTypes ResourceType { get; private set; }

        public NodeStatusPrivilegesAttribute(ResourceTypes resourceType)
            : base("EctdNodeStatusPrivileges")
        {
            this.ResourceType = resourceType;
        }

    }
}

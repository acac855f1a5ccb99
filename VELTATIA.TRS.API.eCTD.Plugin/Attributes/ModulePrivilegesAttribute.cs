/*
 * Marks an action for the EctdModulePrivileges policy and records which resource type the request
 * identifies, fixed when the attribute is applied.
 */
using System;

namespace VELTATIA.TRS.API.eCTD.Plugin.Attributes
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ModulePrivilegesAttribute : EctdAuthorizationAttribute
    {
        public ResourceTypes ResourceType { get; private set; }

        public ModulePrivilegesAttribute(ResourceTypes resourceType)
            : base("EctdModulePrivileges")
        {
            this.ResourceType = resourceType;
        }
    }
}

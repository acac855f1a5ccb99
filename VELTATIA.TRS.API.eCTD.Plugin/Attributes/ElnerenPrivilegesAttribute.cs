/*
 * Marks an action for the EctdElnerenPrivileges policy; its handler only acts when ResourceType is
 * Leaf or Folder and skips any other value.
 */
using System;

namespace VELTATIA.TRS.API.eCTD.Plugin.Attributes
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ElnerenPrivilegesAttribute : EctdAuthorizationAttribute
    {
        public ResourceTypes ResourceType { get; private set; }

        public ElnerenPrivilegesAttribute(ResourceTypes resourceType) : base("EctdElnerenPrivileges")
        {
            this.ResourceType = resourceType;

        }
    }
}

/*
 * Marks an action as needing the EctdCompilePrivileges policy; it carries no data beyond its base
 * attribute.
 */
using System;

namespace VELTATIA.TRS.API.eCTD.Plugin.Attributes
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class CompilePrivilegesAttribute : EctdAuthorizationAttribute
    {
        public CompilePrivilegesAttribute()
            : base("EctdCompilePrivileges")
        {
        }
    }
}

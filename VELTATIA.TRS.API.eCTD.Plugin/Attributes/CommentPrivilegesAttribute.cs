/*
 * Marks an action as needing the EctdCommentPrivileges policy; it carries no data beyond its base
 * attribute.
 */
using System;

namespace VELTATIA.TRS.API.eCTD.Plugin.Attributes
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class CommentPrivilegesAttribute : EctdAuthorizationAttribute
    {
        public CommentPrivilegesAttribute()
            : base("EctdCommentPrivileges")
        {
        }
    }
}

/*
 * Attaches one or more admin privilege lists to controllers or actions under the
 * EctdAdminPrivileges policy, with Operator telling how the list combines; unlike the other
 * privilege attributes it derives straight from AuthorizeAttribute, so it has no GetParamValue.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System;

namespace VELTATIA.TRS.API.eCTD.Plugin.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class AdminPrivilegesAttribute : Microsoft.AspNetCore.Authorization.AuthorizeAttribute
    {
        public AdminPrivileges[] Privileges { get; private set; }


        public PrivilegesOperator Operator { get; set; }

        public AdminPrivilegesAttribute(AdminPrivileges[] adminPrivileges, PrivilegesOperator privilegesOperator = PrivilegesOperator.OR)
            : base("EctdAdminPrivileges")
        {
            Privileges = adminPrivileges;
            this.Operator = privilegesOperator;
        }
    }
}

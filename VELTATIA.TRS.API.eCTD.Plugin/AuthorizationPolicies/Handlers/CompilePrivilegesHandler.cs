/*
 * Decides whether the caller may compile a submission for a requested set of modules. For each
 * CompilePrivilegesAttribute it reads submissionid and a comma-separated modules list from the
 * request. It then finds the application that owns the submission, loads the caller's submission
 * privileges and requires the compile privilege of every listed module. A zero id, an empty module
 * list, an application key of 0, an unmapped module or a missing privilege fails the requirement.
 */
using VELTATIA.TRS.API.eCTD.Plugin.AuthorizationPolicies.Requirements;
using VELTATIA.TRS.API.eCTD.Plugin.Attributes;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.AuthorizationPolicies.Handlers
{
    public class CompilePrivilegesHandler : AttributeAuthorizationHandler<CompilePrivilegesRequirement, CompilePrivilegesAttribute>
    {
        /// <summary>
        /// Turns the modules parameter into distinct Modules values, matching names
        /// case-insensitively by upper-casing them. Example: "m1,M2,m1" gives [M1, M2].
        /// </summary>
        Modules[] GetModules(HttpContext httpContext, CompilePrivilegesAttribute att)
        {
            List<Modules> list = new List<Modules>();
            // RemoveEmptyEntries drops the empty pieces left by doubled or trailing commas, so
            // "M1,,M2," yields two entries.
            string[] array = att.GetParamValue<string>(httpContext, "modules").Split(',', StringSplitOptions.RemoveEmptyEntries);
            foreach (string item in array)
            {
                Modules outValue = 0;
                // The TryParse result is not checked. An entry that does not parse leaves outValue
                // at 0, and that value is added to the list like any other.
                Enum.TryParse<Modules>(item.ToUpper(), out outValue);
                if (!list.Contains(outValue))
                {
                    list.Add(outValue);
                }
            }

            return list.ToArray();
        }
        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, CompilePrivilegesRequirement requirement, IEnumerable<CompilePrivilegesAttribute> commentPrivilegesAttributes)
        {

            long submissionId = 0;
            long appId = 0;
            Modules[] modules;

            HttpContext httpContext = (context.Resource as AuthorizationFilterContext).HttpContext;
           

            HandlerHelper handlerHelper = new HandlerHelper();
            EctdPluginPackage pluginPackage = httpContext.RequestServices.GetService<EctdPluginPackage>();
            IPrivileges submissionUserPrivileges = null;


            bool flags = true;
            foreach (CompilePrivilegesAttribute commentPrivilegesAttribute in commentPrivilegesAttributes)
            {
                submissionId = commentPrivilegesAttribute.GetParamValue<long>(httpContext, "submissionid");

                if (submissionId == 0)
                {
                    flags = false;
                    break;
                }
                modules = GetModules(httpContext, commentPrivilegesAttribute);

                // An empty list, for example from a modules value made only of commas, refuses
                // access.
                if (modules.Length == 0)
                {
                    flags = false;
                    break;
                }
                appId = handlerHelper.GetApplicationKeyBySubmissionKey(pluginPackage, submissionId);

                if (appId == 0)
                {
                    flags = false;
                    break;
                }


                // The privileges are looked up per attribute, using that attribute's submission
                // and its application.
                submissionUserPrivileges = handlerHelper.GetSubmissionUserPrivileges(httpContext, appId, submissionId) as VELTATIA.TRS.Common.Security.Base.Privileges;

                List<AccessPrivileges> checkAccessPrivileges = new List<AccessPrivileges>();

                // Modules without a case add no privilege, so the request is refused below.
                foreach (Modules module in modules)
                {
                    switch (module)
                    {
                        case Modules.M1:
                            checkAccessPrivileges.Add(AccessPrivileges.S4_3_COMPILE);
                            break;
                        case Modules.M2:
                            checkAccessPrivileges.Add(AccessPrivileges.S4_3_COMPILE_M2);
                            break;
                        case Modules.M3:
                            checkAccessPrivileges.Add(AccessPrivileges.S4_3_COMPILE_M3);
                            break;
                        case Modules.M4:
                            checkAccessPrivileges.Add(AccessPrivileges.S4_3_COMPILE_M4);
                            break;
                        case Modules.M5:
                            checkAccessPrivileges.Add(AccessPrivileges.S4_3_COMPILE_M5);
                            break;

                    }
                }
                // The counts can be compared because GetModules has already removed duplicates.
                // The AND operator then requires every mapped privilege. Example: modules M1,M4
                // require both S4_3_COMPILE and S4_3_COMPILE_M4.
                if(checkAccessPrivileges.Count != modules.Length || !handlerHelper.HasAccessPrivilege(submissionUserPrivileges, checkAccessPrivileges.ToArray(), Attributes.PrivilegesOperator.AND))
                {
                    flags = false;
                    break;
                }
            }
            // With no attributes the loop never runs and the requirement succeeds.
            if (flags)
            {
                context.Succeed(requirement);
            }
            else
            {
                context.Fail();
            }
            return Task.FromResult(0);
        }
    }
}

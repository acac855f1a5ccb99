/*
 * Base for handlers whose decision depends on attributes placed on the endpoint. It collects every
 * TAttribute from the controller class and from the action method, and passes the combined list to
 * the derived class's three-argument HandleRequirementAsync. When the resource is not an
 * AuthorizationFilterContext with a ControllerActionDescriptor, the list passed on is empty.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.AuthorizationPolicies.Handlers
{
    public abstract class AttributeAuthorizationHandler<TRequirement, TAttribute> : AuthorizationHandler<TRequirement> where TRequirement : IAuthorizationRequirement where TAttribute : Attribute
    {
        protected abstract Task HandleRequirementAsync(AuthorizationHandlerContext context, TRequirement requirement, IEnumerable<TAttribute> attributes);

        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, TRequirement requirement)
        {
            List<TAttribute> list = new List<TAttribute>();
            if ((context.Resource as AuthorizationFilterContext)?.ActionDescriptor is ControllerActionDescriptor controllerActionDescriptor)
            {
                // Controller-level attributes come first, then method-level ones, and duplicates
                // are kept.
                list.AddRange(GetAttributes(controllerActionDescriptor.ControllerTypeInfo.UnderlyingSystemType));
                list.AddRange(GetAttributes(controllerActionDescriptor.MethodInfo));
            }
            return HandleRequirementAsync(context, requirement, list);
        }

        private static IEnumerable<TAttribute> GetAttributes(MemberInfo memberInfo)
        {
            // Because inherit is true, attributes from base classes or overridden base methods are
            // included as well.
            return (from a in memberInfo.GetCustomAttributes(typeof(TAttribute), inherit: true)
                    select (TAttribute)a).ToList();
        }
    }
}

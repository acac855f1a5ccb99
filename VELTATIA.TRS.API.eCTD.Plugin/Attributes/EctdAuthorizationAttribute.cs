/*
 * Serves as the base for the eCTD privilege attributes: it passes a policy name to the shared
 * authorization attribute and lets handlers read request parameters. Each GetParamValue call
 * builds a fresh AttributeHelper, so the request body is buffered and parsed again on every call.
 */
using log4net;
using System.Reflection;

namespace VELTATIA.TRS.API.eCTD.Plugin.Attributes
{
    public class EctdAuthorizationAttribute : VELTATIA.TRS.API.Core.Attributes.TrsAuthorizationAttribute, IDataExtractor
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public EctdAuthorizationAttribute(string policy) : base(policy)
        {
        }

        public EctdAuthorizationAttribute()
        {
        }

        public T GetParamValue<T>(Microsoft.AspNetCore.Http.HttpContext httpContext, string paramName)
        {
            AttributeHelper attributeHelper = new AttributeHelper();
            return attributeHelper.GetParamValue<T>(httpContext, paramName);
        }
    }
}

/*
 * Lets authorization code read a typed request parameter by name.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Attributes
{
    public interface IDataExtractor
    {
        T GetParamValue<T>(Microsoft.AspNetCore.Http.HttpContext httpContext, string paramName);
    }
}

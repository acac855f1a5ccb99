/*
 * Empty subclasses that expose the shared error and element-status types under this plugin's
 * Models namespace.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class ErrorObject : Common.Data.Logic.ErrorObject
    {
    }

    public class ElementStatus : Common.Data.Logic.ElementStatus
    {
    }
}

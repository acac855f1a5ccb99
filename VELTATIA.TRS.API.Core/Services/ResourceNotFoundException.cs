using System;

namespace VELTATIA.TRS.API.Core.Services
{
    /// <summary>
    /// A string id that no loaded resource table holds.
    /// </summary>
    public class ResourceNotFoundException : Exception
    {
        public ResourceNotFoundException(string message) : base(message)
        {
        }
    }
}

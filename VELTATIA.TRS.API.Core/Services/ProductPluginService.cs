/*
 * Exposes one static list of strings that is shared across the whole process.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Core.Services
{
    public static class ProductPluginService
    {
        public static List<string> ListProductPlugin { get; set; }
    }
}

/*
 * Wraps the application list, created empty so it is not null after construction.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class NeeSApplicationsModel
    {
        public List<NeeSApplicationModel> ListApplication { get; set; } = new List<NeeSApplicationModel>();
    }
}

/*
 * Tree root holding a type string and an application list created empty.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class NeeSTreeApplicationModel
    {
        public string type { get; set; }

        public NeeSApplicationsModel ListApplication { get; set; } = new NeeSApplicationsModel();
    }
}

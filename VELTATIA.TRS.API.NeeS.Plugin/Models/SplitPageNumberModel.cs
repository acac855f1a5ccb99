/*
 * Holds a page number with a name and a separate display form of that name.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class SplitPageNumberModel
    {
        public int PageNumber { get; set; }
        public string Name { get; set; }
        public string NameDisplay { get; set; }
    }
}

/*
 * Holds a tab template's ID and name; the parameterless constructor leaves ID at 0 and Name null.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class TabTemplateModel
    {
        public string Name {get; set; }
        public long ID { get; set; }

        public TabTemplateModel(long id, string name)
        {
            ID = id;
            Name = name;
        }

        public TabTemplateModel()
        {
        }
    }
}

/*
 * Holds a single output type name, which the only constructor requires.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class OutputTypeModel
    {
        public string Name { get; set; }

        public OutputTypeModel(string name)
        {
            Name = name;
        }
    }
}

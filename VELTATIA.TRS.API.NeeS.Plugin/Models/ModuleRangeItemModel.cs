/*
 * One module entry with name, number and active flag; the empty constructor leaves them at
 * defaults for binding.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class ModuleRangeItemModel
    {
        public string Name { get; set; }
        public bool Active { get; set; }
        public int Number { get; set; }
        public ModuleRangeItemModel()
        {
        }
        public ModuleRangeItemModel(string name, bool active, int number)
        {
            Name = name;
            Active = active;
            Number = number;
        }
    }
}

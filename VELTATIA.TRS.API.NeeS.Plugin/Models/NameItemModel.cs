/*
 * Lightweight name and ID pair; the name-only constructor leaves ID at 0.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class NameItemModel
    {
        public string Name { get; set; }
        public long ID { get; set; }
        public NameItemModel()
        {
        }
        public NameItemModel(long id, string name)
        {
            Name = name;
            ID = id;
        }
        public NameItemModel(string name)
        {
            Name = name;
        }
    }
}

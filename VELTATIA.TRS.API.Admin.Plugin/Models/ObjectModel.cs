using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// A granted object as the client sees it: its key, name and entity type name (for example
    /// "Publication"), and the object above it (publication, type, product, category, "All").
    /// </summary>
    public class ObjectModel : INamedObject
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string TypeName { get; set; }
        public ObjectModel ParentObject { get; set; }

        public ObjectModel()
        {
        }

        public ObjectModel(INamedObject namedObject)
        {
            ID = namedObject.ID;
            Name = namedObject.Name;
            TypeName = namedObject.GetType().Name;
        }
    }
}

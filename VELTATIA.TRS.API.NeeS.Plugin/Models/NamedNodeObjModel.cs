using VELTATIA.TRS.Common.Data.Interface;
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    /// <summary>
    /// Named object with only length limits, unlike NamedObjectModel, which also limits characters.
    /// </summary>
    public class NamedNodeObjModel : INamedObject
    {
        /// <summary>
        /// Gets or sets name.
        /// </summary>
        [StringLength(500)]
        public virtual string Name { get; set; }

        /// <summary>
        /// Gets or sets description.
        /// </summary>
        [StringLength(1024)]
        public virtual string Description { get; set; }

        /// <summary>
        /// Gets or sets id.
        /// </summary>
        public long ID { get; set; }

        public NamedNodeObjModel()
        {

        }

        /// <summary>
        /// A null source leaves Name, Description and ID at their defaults instead of throwing.
        /// </summary>
        public NamedNodeObjModel(INamedObject namedObject)
        {
            if (namedObject != null)
            {
                Name = namedObject.Name;
                ID = namedObject.ID;
                Description = namedObject.Description;
            }
        }
        /// <summary>
        /// Dispose the object.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

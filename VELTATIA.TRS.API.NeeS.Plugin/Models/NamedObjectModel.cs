using VELTATIA.TRS.Common.Data.Interface;
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    /// <summary>
    /// Base for named models. Any non-empty Name or Description may not contain a double quote, a
    /// single quote, or an angle bracket.
    /// </summary>
    public abstract class NamedObjectModel : INamedObject
    {
        /// <summary>
        /// Gets or sets name.
        /// </summary>
        [RegularExpression(@"^[^""'<>]*[^""'<>]$")]
        [StringLength(500)]
        public virtual string Name { get; set; }

        /// <summary>
        /// Gets or sets description.
        /// </summary>
        [RegularExpression(@"^[^""'<>]*[^""'<>]$")]
        [StringLength(1024)]
        public virtual string Description { get; set; }

        /// <summary>
        /// Gets or sets id.
        /// </summary>
        public long ID { get; set; }

        public NamedObjectModel()
        {

        }

        /// <summary>
        /// A null source leaves every field at its default.
        /// </summary>
        public NamedObjectModel(INamedObject namedObject)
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

/*
 * Base for template-backed models such as master pages: copies name, ID and description, then
 * wraps the template's document as a DmsRenditionModel only when both template and document exist.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public abstract class AbstractPublicationTemplaleModel : NamedObjectModel
    {
        public DmsRenditionModel DmsRenditionObject { get; set; }

        public AbstractPublicationTemplaleModel()
        {
        }

        public AbstractPublicationTemplaleModel(IPubTemplate pubTemplate) : base(pubTemplate)
        {
            if (pubTemplate != null && pubTemplate.Document != null)
            {
                DmsRenditionObject = new DmsRenditionModel(pubTemplate.Document);
            }
        }
    }
}

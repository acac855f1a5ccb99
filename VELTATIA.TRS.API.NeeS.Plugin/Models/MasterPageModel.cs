/*
 * One constructor copies from an IMasterPage including its document rendition; another sets only
 * ID and name, leaving DmsRenditionObject null.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class MasterPageModel : AbstractPublicationTemplaleModel
    {
        public MasterPageModel(IMasterPage masterPage) : base(masterPage)
        {
        }

        public MasterPageModel(long id, string name)
        {
            ID = id;
            Name = name;
        }

        public MasterPageModel()
        {
        }
    }
}

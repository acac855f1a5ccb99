/*
 * Copies a cover page's page-counting flag and master page type along with name, ID and
 * description, and wraps its master page only when one is set, leaving MasterPage null otherwise.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class CoverPageObjectModel : NamedObjectModel
    {
        public bool CountAsPage { get; set; }

        public MasterPageType MasterPageType { get; set; }

        public MasterPageModel MasterPage { get; set; }


        public CoverPageObjectModel()
        {
        }

        public CoverPageObjectModel(ICoverPage coverPage) : base(coverPage)
        {
            CountAsPage = coverPage.CountAsPage;
            MasterPageType = coverPage.MasterPageType;
            if (coverPage.MasterPage != null)
            {
                MasterPage = new MasterPageModel(coverPage.MasterPage);
            }
        }
    }
}

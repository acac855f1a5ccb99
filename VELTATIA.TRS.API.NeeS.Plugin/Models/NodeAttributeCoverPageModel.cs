/*
 * Attributes of a cover node: base node attributes plus page count and the cover page's settings.
 * The cover page comes from the node's volume when it has one, otherwise from the publication;
 * with neither, CountAsPage stays false and MasterPageType keeps its Left default.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class NodeAttributeCoverPageModel: AbstractNodeAttributeModel
    {
        public int PageCount { get; set; }

        public bool CountAsPage { get; set; }

        public MasterPageType MasterPageType { get; set; } = MasterPageType.Left;

        public NodeAttributeCoverPageModel()
        {
        }

        public NodeAttributeCoverPageModel(ICoverNode coverNode) : base(coverNode)
        {
            PageCount = coverNode.PageCount;

            // coverNode.Volume must be non-null; Publication is read only when the volume has no
            // cover page.
            ICoverPage coverPage = coverNode.Volume.CoverPage != null ? coverNode.Volume.CoverPage : coverNode.Publication.CoverPage;
            if (coverPage != null)
            {

                CountAsPage = coverPage.CountAsPage;

                // The master page is optional; without one, MasterPage stays null while
                // CountAsPage and MasterPageType are still copied.
                if (coverPage.MasterPage != null)
                {
                    MasterPage = new MasterPageModel(coverPage.MasterPage);
                }

                MasterPageType = coverPage.MasterPageType;
            }


        }
    }
}

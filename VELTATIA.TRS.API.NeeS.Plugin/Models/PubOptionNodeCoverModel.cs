/*
 * Holds node cover page settings; the constructor sets only CoverPage and CountCover, so
 * MasterPageID stays 0 and IsChange false until assigned.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class PubOptionNodeCoverModel
    {
        public string CoverPage { get; set; }
        public long MasterPageID { get; set; }
        public bool CountCover { get; set; }

        public bool IsChange { get; set; }

        public PubOptionNodeCoverModel(string coverPage, bool countCover)
        {
            CoverPage = coverPage;
            CountCover = countCover;
        }

        public PubOptionNodeCoverModel()
        {
        }
    }
}

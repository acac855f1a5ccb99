/*
 * Pairs a page index with the link annotation infos found on it.
 */
namespace VELTATIA.TRS.Common.PDF.Vlm.Models
{
    public class ReconcilePage
    {
        public int PageIndex { get; set; }
        public VELTATIA.TRS.Common.PDF.Logic.LinkAnnotInfo[] LinkInfos { get; set; }
    }
}

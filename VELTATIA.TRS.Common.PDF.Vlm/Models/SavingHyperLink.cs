/*
 * Extends HyperLinkBase with what saving a link needs: source submission key, history description,
 * handling and changed-item codes, and source and destination DMS info.
 */
using System.ComponentModel.DataAnnotations;
using VELTATIA.TRS.Common.PDF.Logic;

namespace VELTATIA.TRS.Common.PDF.Vlm.Models
{
    public class SavingHyperLink : HyperLinkBase
    {
        public string SourceDocSubmissionKey { get; set; }
        public string HistoryDescription { get; set; }
        public int HandlingType { get; set; }
        public int ChangedItem { get; set; }

        public DmsInfo SourceDoc { get; set; }
        public DmsInfo DestDoc { get; set; }
    }
}

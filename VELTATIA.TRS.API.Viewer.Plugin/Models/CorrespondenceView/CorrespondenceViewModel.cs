using System.Collections.Generic;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.CorrespondenceView
{
    /// <summary>
    /// The correspondence documents of a dossier and the archive type they come from.
    /// </summary>
    public class CorrespondenceViewModel
    {
        public string ArchiveType { get; set; }
        public bool? IsNonHierachy { get; set; }
        public List<CorrespondenceViewItem> Items { get; set; } = new List<CorrespondenceViewItem>();
    }
}

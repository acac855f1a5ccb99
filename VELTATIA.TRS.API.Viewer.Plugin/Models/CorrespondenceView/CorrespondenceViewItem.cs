using System;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.CorrespondenceView
{
    /// <summary>
    /// A correspondence document; the modified date is in the user's time zone, the strings in
    /// the user's format. Type, sub type, unit and classification are filled for the archives
    /// that have them.
    /// </summary>
    public class CorrespondenceViewItem
    {
        public string DocumentName { get; set; }
        public DateTime ModifiedDateTime { get; set; }
        public string ModifiedDateTimeString { get; set; }
        public string ModifiedDateTimeFilter { get; set; }
        public string DocumentType { get; set; }
        public string DocumentSubtype { get; set; }
        public string DocumentUnit { get; set; }
        public string DocumentClassify { get; set; }
        public string ObjectId { get; set; }
        public string Url { get; set; }
        public string Extension { get; set; }
        public string FolderPath { get; set; }
    }
}

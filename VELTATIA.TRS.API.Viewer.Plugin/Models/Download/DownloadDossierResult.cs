/*
 * Groups a dossier download result by dossier. Each GroupSubmissionDossierItem holds a dossier
 * key, its DmsInfo, and separate lists of folder and file names.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Common.PDF.Logic;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Download
{
    public class DownloadDossierResult
    {
        public List<GroupSubmissionDossierItem> GroupSubmissionDossiers { get; set; }
    }

    public class GroupSubmissionDossierItem
    {
        public long DossierKey { get; set; }
        public DmsInfo DmsInfo { get; set; }
        public List<string> FolderList { get; set; }
        public List<string> FileList { get; set; }
    }
}

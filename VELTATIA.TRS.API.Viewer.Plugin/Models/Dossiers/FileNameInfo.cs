/*
 * Lists file names together with a session id and the NextTOCSeq, NextLeaf, NextPage and
 * SubmissionNumber values that match fields on the export request models.
 */
using System.Collections.Generic;
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    public class FileNameInfo
    {
        public string SessionId { get; set; }
        public List<string> FileNames { get; set; }
        public int NextTOCSeq { get; set; }
        public bool IsNextSeq { get; set; }
        public int NextLeaf { get; set; }
        public int NextPage { get; set; }
        public string SubmissionNumber { get; set; }
    }
}

/*
 * Holds volume options: volume size and threshold as strings, a volume naming format, whether a
 * cover is inserted and which one, its master page ID, and whether the cover is counted. The
 * constructor sets all of these except IsChange, which stays false until set. Size and threshold
 * are not parsed here, so any text is accepted.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class PubOptionVolumeModel
    {
        public string VolumeSize { get; set; }
        public string Threshold { get; set; }
        public string VolumeFormat { get; set; }
        public bool InsertVolumeCover { get; set; }
        public string VolumeCover { get; set; }
        public long MasterPageID { get; set; }
        public bool CountCover { get; set; }
        public bool IsChange { get; set; }

        public PubOptionVolumeModel(string volumeSize, string threshold, string volumeFormat, bool insertVolumeCover,
            string volumeCover, long masterPageID , bool countCover) {
            VolumeSize = volumeSize;
            Threshold = threshold;
            VolumeFormat = volumeFormat;
            InsertVolumeCover = insertVolumeCover;
            VolumeCover = volumeCover;
            MasterPageID = masterPageID;
            CountCover = countCover;
        }

        public PubOptionVolumeModel()
        {
        }
    }
}

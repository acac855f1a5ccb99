/*
 * Serializable record of a grouped submission. It holds a group key, then dossier and submission
 * keys, dossier names and sequence numbers for a PR side and an NPR side, plus the NPR application
 * number and type. It holds data only.
 */
namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    [System.Serializable]
    public class GroupedSubmission
    {
        public long GroupSubKey { get; set; }
        public long PRDossierKey { get; set; }
        public long PRSubKey { get; set; }
        public long NPRDossierKey { get; set; }
        public long NPRSubKey { get; set; }
        public string NPRAppNumber { get; set; }
        public string NPRAppType { get; set; }

        public string NPRSeqNumber { get; set; }

        public string PRDossierName { get; set; }
          public string PRSequenceNumber { get; set; }

          public string NPRDossierName { get; set; }
          
          public string NPRSequenceNumer { get; set; }
    }
}

/*
 * Summary of one dossier for data contract serialization: identification, name, UID, description,
 * integer sequence number, submission type and region. Only members marked DataMember take part,
 * and DossierListResponse carries a list of these.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Common.Integration.Core.Model
{
    [DataContract]
    public class Dossier
    {
        [DataMember]
        public DossierIdentificationInfo DossierIdentificationInfo { get; set; }

        [DataMember]
        public string DossierName { get; set; }

        [DataMember]
        public string DossierUID { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public int SequenceNumber { get; set; }

        [DataMember]
        public string SubmissionType { get; set; }

        [DataMember]
        public string Region { get; set; }
    }
}

/*
 * Records one validation run of a submission: dossier and submission keys, sequence number,
 * validation key and date, user key, export flag, status and dossier type. ValidateSubmissionRes
 * carries a list of these records.
 */
using System;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    /// <summary>
    /// The class has no DataContract attribute, so DataContractSerializer treats it as a plain
    /// type, and the DataMember marks do not choose which members are written.
    /// </summary>
    public class ValidateSubmission
    {
        [DataMember(EmitDefaultValue = true)]
        public long Id { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public long DossierKey { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public long SubmissionKey { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public string SequenceNumber { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public long ValidationKey { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public DateTime ValidationDate { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public long UserKey { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public bool IsExportReport { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public string ValidationStatus { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public string DossierType { get; set; }
        [DataMember(EmitDefaultValue = true)]
        public string ApplicationNumber { get; set; }
    }
}
